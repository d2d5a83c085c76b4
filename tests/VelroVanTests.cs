using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using VelroVan;
using Xunit;
using static Tests.TestSupport;

namespace Tests
{
	/// <summary>
	/// The VelroVan jobs on a connected virtual sensor: StartJob opens the job's form,
	/// QuitJob closes it, and a tool form's portal strip enters the other tools through
	/// the home page's PortalKeeper. Needs a display: run under xvfb-run.
	/// </summary>
	public class VelroVanTests
	{
		/// <summary>
		/// Runs once, before the first test of this class, so the globals are set before any job or
		/// form is built.
		/// </summary>
		static VelroVanTests()
		{
			BaseGlobals.InitBaseGlobals();     // as the program does at its start
		}

		/// <summary>
		/// Presses Yes (or OK) on each MessageDlg that comes up: the manufacturer's tool asks
		/// before it starts, and Settings asks before it closes when a box shows another value
		/// than the sensor holds (the test sensor's height 0 is below the height box's range).
		/// </summary>
		private static Timer AnswerYes()
		{
			// This Windows Forms timer ticks through the UI message loop, so it fires only while a
			// modal dialog's loop or DoEvents pumps messages.
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate (object sender, EventArgs e)
			{
				MessageDlg dlg = OpenForm<MessageDlg>();
				// With no dialog open the tick does nothing, and the timer keeps polling every 200
				// ms until it is disposed.
				Button yes = (dlg == null) ? null : (FindButton(dlg, "Yes") ?? FindButton(dlg, "OK"));
				if (yes != null)
				{
					yes.PerformClick();
				}
			};
			timer.Enabled = true;
			return timer;
		}

		/// <summary>
		/// On a connected virtual sensor, each job opens its form with StartJob and closes it with QuitJob.
		/// </summary>
		[Theory]
		[InlineData(typeof(SettingsJob), typeof(SettingsForm))]
		[InlineData(typeof(SetupJob), typeof(SetupForm))]
		[InlineData(typeof(BackupRestoreJob), typeof(BackupRestoreForm))]
		[InlineData(typeof(SensorDiagnosticsJob), typeof(SensorDiagnosticsForm))]
		[InlineData(typeof(TrackerLoggingJob), typeof(TrackerLoggingForm))]
		[InlineData(typeof(DebugJob), typeof(DebugForm))]
		public void Job_OpensAndClosesItsForm(Type jobType, Type formType)
		{
			OnVirtualSensor(delegate (Form home, string file)
			{
				// Disposing the timer stops it answering dialogs once this case is done.
				using (Timer answer = AnswerYes())
				{
					// as new SettingsJob(ref home) and the others
					BaseJob job = (BaseJob)Activator.CreateInstance(jobType, home);
					Assert.Equal(1, job.StartJob(new Point(10, 10)));
					Assert.True(job.IsActive);
					Assert.NotNull(OpenForm(formType));

					job.QuitJob();
					// Lets the close be processed before the form is looked up again.
					Application.DoEvents();
					Assert.False(job.IsActive);
					Assert.Null(OpenForm(formType));
				}
			});
		}

		[Fact]
		public void ToolPortalClick_EntersTheOtherToolThroughPortalKeeper()
		{
			OnVirtualSensor(delegate (Form home, string file)
			{
				Matrix.PortalKeeper keeper = new Matrix.PortalKeeper(ref home);
				keeper.EnterPortal("Portal7");
				BackupRestoreForm backup = OpenForm<BackupRestoreForm>();
				Assert.NotNull(backup);
				Assert.NotNull(backup._portals);
				// The tool entered from the strip is expected to open where this form stands.
				Point location = backup.ActualLocation;

				// the portal strip's click, as a mouse up on the Portal8 image raises it
				Call(backup._portals, "PortalClicked", "Portal8", 1);
				Application.DoEvents();

				SensorDiagnosticsForm diagnostics = OpenForm<SensorDiagnosticsForm>();
				Assert.NotNull(diagnostics);
				Assert.Equal(location, diagnostics.ActualLocation);
				// Both forms are closed so OpenForm in later tests does not find them.
				diagnostics.Close();
				backup.Close();
			});
		}
	}
}
