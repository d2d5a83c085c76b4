using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using VelroVan;
using Xunit;
using static Tests.TestSupport;

namespace Tests
{
	/// <summary>
	/// The tool jobs on a connected virtual sensor, driven as a user's clicks drive them:
	/// the job opens its form, the form's own click handlers run, and a timer answers the dialogs
	/// (the category popup's OK, MessageDlg's Yes/OK). Needs a display: run under xvfb-run.
	/// </summary>
	public class ToolsTests
	{
		static ToolsTests()
		{
			// Runs once, before the first test of this class.
			BaseGlobals.InitBaseGlobals();
		}

		/// <summary>
		/// The user at the dialogs: notes each MessageDlg's text and presses its Yes or OK (a message
		/// without buttons is closed), and presses OK on the backup-restore category popup.
		/// </summary>
		private static System.Windows.Forms.Timer AnswerDialogs(List<string> messages)
		{
			// A WinForms timer ticks on this thread only while messages are pumped: during Pump,
			// DoEvents, or the loop of a modal dialog that a click has opened, so a click() that
			// blocks in a dialog still gets answered.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate (object sender, EventArgs e)
			{
				// A copy, since closing a form while enumerating Application.OpenForms would
				// change the collection.
				foreach (Form form in new List<Form>(OpenFormsList()))
				{
					if (!form.Visible)
					{
						continue;
					}
					if (form is MessageDlg)
					{
						MessageCtrl control = (MessageCtrl)Get(form, "_control");
						// A dialog is seen on several ticks before it closes, so a text equal to
						// the last one noted is not added again; the same message twice in a row
						// is noted once.
						if (messages.Count == 0 || messages[messages.Count - 1] != control.Message[0])
						{
							messages.Add(control.Message[0]);
						}
						Button button = FindButton(form, "Yes") ?? FindButton(form, "OK");
						if (button != null)
						{
							// BeginInvoke runs the click after this tick returns, not inside the
							// timer's handler.
							form.BeginInvoke((MethodInvoker)delegate { button.PerformClick(); });
						}
						else
						{
							form.Close();
						}
						// One dialog per tick; any other waits for the next tick.
						return;
					}
					foreach (Control control in form.Controls)
					{
						// Only once OK is enabled; the popup is a control on a form, not a form of
						// its own.
						if (control is BackupRestorePopup && ((Control)Get(control, "_okBtn")).Enabled)
						{
							Control popup = control;
							popup.BeginInvoke((MethodInvoker)delegate { Call(popup, "OkButtonClick", null, EventArgs.Empty); });
							return;
						}
					}
				}
			};
			timer.Enabled = true;
			return timer;
		}

		private static List<Form> OpenFormsList()
		{
			List<Form> forms = new List<Form>();
			foreach (Form form in Application.OpenForms)
			{
				forms.Add(form);
			}
			return forms;
		}

		/// <summary>
		/// Runs click() with the dialogs answered (see AnswerDialogs) until the expected message comes or the seconds pass.
		/// </summary>
		private static void ClickAnswered(List<string> messages, string expected, int seconds, ThreadStart click)
		{
			// Disposing the timer stops the answering before the assertion; running out of time
			// shows only as that assertion failing.
			using (System.Windows.Forms.Timer answer = AnswerDialogs(messages))
			{
				click();
				Pump(() => messages.Contains(expected), seconds);
			}
			Assert.Contains(expected, messages);
		}

		/// <summary>
		/// The form's log written to the given file: its logging switch clicked on, some seconds of logging, clicked off.
		/// </summary>
		private static void LogTo(Form form, string log)
		{
			Set(form, "_logFile", log);
			object loggingSwitch = Get(form, "_loggingSwitch");
			Call(loggingSwitch, "SwitchMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			Pump(4000);
			// The same call switches logging on and off; the 4000 ms of pumping between them lets
			// entries be written.
			Call(loggingSwitch, "SwitchMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
		}

		[Fact]
		public void Backup_RestoredIntoAChangedSensor_BringsTheOldValuesBack()
		{
			OnVirtualSensor(delegate(Form home, string file)
			{
				List<string> messages = new List<string>();
				BackupRestoreJob job = new BackupRestoreJob(ref home);
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				BackupRestoreForm form = OpenForm<BackupRestoreForm>();
				string backup = Path.Combine(Path.GetDirectoryName(file), "backup.mxc");
				ClickAnswered(messages, "Backup successful!", 20, delegate()
				{
					((TextBox)Get(form, "_backupFileTextBox")).Text = backup;
					Call(form, "BackupBtnClick", null, EventArgs.Empty);
				});
				Assert.Contains("Location=ProtocolTest", File.ReadAllText(backup));

				// the sensor is changed since the backup: the user restores the factory setup
				ClickAnswered(messages, "Restore defaults successful!", 20, delegate()
				{
					Call(form, "FactoryBtnClick", null, EventArgs.Empty);
				});
				Assert.Equal("Unknown", ((TextBox)Get(form, "_location")).Text);
				SensorSettings settings = SSXDriver._simulator.VirtualSensor.Settings;
				// Settings strings are padded with NUL characters, trimmed before comparing.
				Assert.Equal("Unknown", settings.Location.TrimEnd((char)0));

				ClickAnswered(messages, "Restore successful!", 30, delegate()
				{
					((TextBox)Get(form, "_restoreFileTextBox")).Text = backup;
					Call(form, "RestoreBtnClick", null, EventArgs.Empty);
				});
				settings = SSXDriver._simulator.VirtualSensor.Settings;
				Assert.Equal("ProtocolTest", settings.Location.TrimEnd((char)0));
				Assert.Equal("ProtocolTest", settings.Description.TrimEnd((char)0));
				// Compared to 1 decimal place: 20.04 passes, 20.06 rounds to 20.1 and fails.
				Assert.Equal(20.0, settings.Height, 1);
				Assert.Equal("ProtocolTest", ((TextBox)Get(form, "_location")).Text);
				job.QuitJob();
			});
		}

		[Fact]
		public void Restore_OfAFileThatIsNotABackup_IsRefused()
		{
			OnVirtualSensor(delegate(Form home, string file)
			{
				List<string> messages = new List<string>();
				BackupRestoreJob job = new BackupRestoreJob(ref home);
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				BackupRestoreForm form = OpenForm<BackupRestoreForm>();
				string notes = Path.Combine(Path.GetDirectoryName(file), "notes.mxc");
				File.WriteAllText(notes, "Location=Elsewhere\nsome notes, not a sensor backup\n");
				using (System.Windows.Forms.Timer answer = AnswerDialogs(messages))
				{
					((TextBox)Get(form, "_restoreFileTextBox")).Text = notes;
					Call(form, "RestoreBtnClick", null, EventArgs.Empty);
					// Waits for any message, then checks the last one noted.
					Pump(() => messages.Count > 0, 10);
				}
				Assert.Equal("Selected file contains no data to restore.", messages[messages.Count - 1]);
				Assert.Null(OpenForm<PopupForm>());
				Assert.Equal("ProtocolTest", SSXDriver._simulator.VirtualSensor.Settings.Location.TrimEnd((char)0));
				job.QuitJob();
			});
		}

		[Fact]
		public void SelfTest_ReportsItsResults_AndTheFailsafeStatusShows()
		{
			OnVirtualSensor(delegate(Form home, string file)
			{
				SensorDiagnosticsJob job = new SensorDiagnosticsJob(ref home);
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				SensorDiagnosticsForm form = OpenForm<SensorDiagnosticsForm>();
				// Waits for both the Finished status and the status timer stopped, so the timer no
				// longer runs while the fields below are read.
				Pump(() => (string)Get(form, "_testStatus") == "Finished" && !((System.Windows.Forms.Timer)Get(form, "_statusTimer")).Enabled, 20);
				Assert.Equal("Finished", (string)Get(form, "_testStatus"));
				SelfTestResultsMsg.SelfTestResult[] results = (SelfTestResultsMsg.SelfTestResult[])Get(form, "_testResults");
				Assert.Equal(SelfTestResultsMsg.SelfTestResult.Success, results[0]);
				Assert.Equal("Sensor Is NOT In Failsafe", (string)Get(form, "_failsafeSensorStatusString"));
				job.QuitJob();
			});
		}

		[Fact]
		public void TrackerLogFile_HoldsTheReplayedTrackers()
		{
			// a lane along x = 40 ft, where the simulator's default replay drives tracker 1
			string noLane = "Lane0.State=0\nLane0.NodeCount=0\n";
			// Two nodes at x = 40, from y = 135 down to y = 10, each 12 wide.
			string lane = "Lane0.State=1\nLane0.NodeCount=2\n"
				+ "Lane0Node0.LocationX=40\nLane0Node0.LocationY=135\nLane0Node0Width=12\n"
				+ "Lane0Node1.LocationX=40\nLane0Node1.LocationY=10\nLane0Node1Width=12\n";
			OnVirtualSensor(delegate(Form home, string file)
			{
				TrackerLoggingJob job = new TrackerLoggingJob(ref home);
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				TrackerLoggingForm form = OpenForm<TrackerLoggingForm>();
				string log = Path.Combine(Path.GetDirectoryName(file), "trackers.txt");

				// the logging switch clicked on, some seconds of replayed trackers, clicked off
				LogTo(form, log);
				// tracker 1 of the replay, in lane 0, driving along x = 40 ft
				Assert.Matches(@"\n\s+\d{4}-\d\d-\d\d\s+[\d:.]+\s+1\s+0\s+40\.0;", File.ReadAllText(log));

				// the log shown in the viewer
				Form none = null;
				// Opening the log in the viewer and closing it checks only that this throws
				// nothing.
				FileViewerForm viewer = new FileViewerForm(ref none, new Point(0, 0), false, false, false, log);
				viewer.Show();
				Application.DoEvents();
				viewer.Close();
				job.QuitJob();
			}, noLane, lane);
		}

		[Fact]
		public void DebugLogFile_IsWritten()
		{
			OnVirtualSensor(delegate(Form home, string file)
			{
				List<string> messages = new List<string>();
				DebugJob job = new DebugJob(ref home);
				DebugForm form;
				using (System.Windows.Forms.Timer answer = AnswerDialogs(messages))
				{
					// The texts noted so far go into the failure message, so a refused start shows
					// why; StartJob sits inside the using because it may open dialogs.
					Assert.True(job.StartJob(new Point(10, 10)) == 1, string.Join(" | ", messages.ToArray()));
					form = OpenForm<DebugForm>();
					Assert.NotNull(form);
					string log = Path.Combine(Path.GetDirectoryName(file), "engineering.ssd");
					LogTo(form, log);
					// FileInfo.Length throws FileNotFoundException when no log was made, which
					// also fails the test.
					Assert.True(new FileInfo(log).Length > 0);
				}
				job.QuitJob();
			});
		}
	}
}
