using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using VelroVan;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The VelroVan jobs on a connected virtual sensor: StartJob opens the job's form,
	/// QuitJob closes it, and a tool form's portal strip enters the other tools through
	/// the home page's PortalKeeper. Needs a display: run under xvfb-run.
	/// </summary>
	public class VelroVanTests
	{
		private static readonly string _dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

		static VelroVanTests()
		{
			BaseGlobals.InitBaseGlobals();     // as the program does at its start
		}

		/// <summary>
		/// As the virtual search and ConnectMenuPanel's connect do: the port opens, the listed sensor
		/// of a copy of ProtocolTest.vsf is the current one, and the simulator plays a sensor of its own
		/// loaded from the same file.
		/// </summary>
		private static void ConnectVirtualSensor()
		{
			string dir = Path.Combine(Path.GetTempPath(), "velrovan-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "ProtocolTest.vsf");
			File.Copy(Path.Combine(_dataDir, "ProtocolTest.vsf"), file);

			SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.SIMULATOR;
			// the list is emptied first, so that the port does not start the simulator on the sensor of a test before
			SSXDriver.ClearSensors();
			Assert.Equal(1, SSXDriver.OpenPort());
			SensorInfo listed = new SensorInfo(file);
			bool[] merge = new bool[4] { true, true, true, true };
			listed.LoadSensorConfig(file, ref merge, true);
			SSXDriver.AddSensor(listed);
			SSXDriver.SensorIndex = 0;
			SSXDriver._simulator.VirtualSensor = new SensorInfo(file);
			merge = new bool[4] { true, true, true, true };
			SSXDriver._simulator.VirtualSensor.LoadSensorConfig(file, ref merge, true);
		}

		private static Form CreateHomeForm()
		{
			Form none = null;
			Form home = new BaseForm(ref none, new Point(0, 0), false, false, false);
			home.Show();
			return home;
		}

		private static T OpenForm<T>() where T : Form
		{
			Application.DoEvents();
			foreach (Form form in Application.OpenForms)
			{
				if (form is T && form.Visible)
				{
					return (T)form;
				}
			}
			return null;
		}

		/// <summary>
		/// Presses Yes (or OK) on each MessageDlg that comes up: the manufacturer's tool asks
		/// before it starts, and Settings asks before it closes when a box shows another value
		/// than the sensor holds (the test sensor's height 0 is below the height box's range).
		/// </summary>
		private static Timer AnswerYes()
		{
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate (object sender, EventArgs e)
			{
				MessageDlg dlg = OpenForm<MessageDlg>();
				Button yes = (dlg == null) ? null : (FindButton(dlg, "Yes") ?? FindButton(dlg, "OK"));
				if (yes != null)
				{
					yes.PerformClick();
				}
			};
			timer.Enabled = true;
			return timer;
		}

		private static Button FindButton(Control parent, string text)
		{
			foreach (Control control in parent.Controls)
			{
				if (control is Button && control.Text == text)
				{
					return (Button)control;
				}
				Button found = FindButton(control, text);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static void CheckJob<T>(BaseJob job) where T : Form
		{
			Assert.Equal(1, job.StartJob(new Point(10, 10)));
			Assert.True(job.IsActive);
			Assert.NotNull(OpenForm<T>());

			job.QuitJob();
			Application.DoEvents();
			Assert.False(job.IsActive);
			Assert.Null(OpenForm<T>());
		}

		/// <summary>
		/// On a connected virtual sensor, the job made by make(home) opens its form with StartJob
		/// and closes it with QuitJob.
		/// </summary>
		private static void CheckJobOnVirtualSensor<T>(Func<Form, BaseJob> make) where T : Form
		{
			ConnectVirtualSensor();
			Form home = CreateHomeForm();
			try
			{
				using (Timer answer = AnswerYes())
				{
					BaseJob job = make(home);
					CheckJob<T>(job);
				}
			}
			finally
			{
				home.Close();
				SSXDriver.ClosePort();
			}
		}

		[Fact]
		public void SettingsJob_OpensAndClosesSettingsForm()
		{
			CheckJobOnVirtualSensor<SettingsForm>(delegate (Form home) { return new SettingsJob(ref home); });
		}

		[Fact]
		public void SetupJob_OpensAndClosesSetupForm()
		{
			CheckJobOnVirtualSensor<SetupForm>(delegate (Form home) { return new SetupJob(ref home); });
		}

		[Fact]
		public void BackupRestoreJob_OpensAndClosesBackupRestoreForm()
		{
			CheckJobOnVirtualSensor<BackupRestoreForm>(delegate (Form home) { return new BackupRestoreJob(ref home); });
		}

		[Fact]
		public void SensorDiagnosticsJob_OpensAndClosesSensorDiagnosticsForm()
		{
			CheckJobOnVirtualSensor<SensorDiagnosticsForm>(delegate (Form home) { return new SensorDiagnosticsJob(ref home); });
		}

		[Fact]
		public void TrackerLoggingJob_OpensAndClosesTrackerLoggingForm()
		{
			CheckJobOnVirtualSensor<TrackerLoggingForm>(delegate (Form home) { return new TrackerLoggingJob(ref home); });
		}

		[Fact]
		public void DebugJob_OpensAndClosesDebugForm()
		{
			CheckJobOnVirtualSensor<DebugForm>(delegate (Form home) { return new DebugJob(ref home); });
		}

		[Fact]
		public void ToolPortalClick_EntersTheOtherToolThroughPortalKeeper()
		{
			ConnectVirtualSensor();
			Form home = CreateHomeForm();
			try
			{
				Matrix.PortalKeeper keeper = new Matrix.PortalKeeper(ref home);
				keeper.EnterPortal("Portal7");
				BackupRestoreForm backup = OpenForm<BackupRestoreForm>();
				Assert.NotNull(backup);
				Assert.NotNull(backup._portals);
				Point location = backup.ActualLocation;

				// the portal strip's click, as a mouse up on the Portal8 image raises it
				MethodInfo portalClicked = typeof(PortalsPanel).GetMethod("PortalClicked", BindingFlags.NonPublic | BindingFlags.Instance);
				portalClicked.Invoke(backup._portals, new object[] { "Portal8", 1 });
				Application.DoEvents();

				SensorDiagnosticsForm diagnostics = OpenForm<SensorDiagnosticsForm>();
				Assert.NotNull(diagnostics);
				Assert.Equal(location, diagnostics.ActualLocation);
				diagnostics.Close();
				backup.Close();
			}
			finally
			{
				home.Close();
				SSXDriver.ClosePort();
			}
		}
	}
}
