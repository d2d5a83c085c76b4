using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using VelroVan;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The tool jobs (J27-J31) on a connected virtual sensor, driven as a user's clicks drive them:
	/// the job opens its form, the form's own click handlers run, and a timer answers the dialogs
	/// (the category popup's OK, MessageDlg's Yes/OK). Needs a display: run under xvfb-run.
	/// </summary>
	public class ToolsTests
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		private static readonly string _dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

		static ToolsTests()
		{
			BaseGlobals.InitBaseGlobals();
		}

		/// <summary>
		/// As the virtual search and ConnectMenuPanel's connect do: the current sensor and the simulator's own
		/// sensor are both loaded from a copy of ProtocolTest.vsf (with oldText replaced by newText);
		/// returns the folder of the copy, for the test's own files.
		/// </summary>
		private static string ConnectVirtualSensor(string oldText = null, string newText = null)
		{
			string dir = Path.Combine(Path.GetTempPath(), "tools-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "ProtocolTest.vsf");
			File.Copy(Path.Combine(_dataDir, "ProtocolTest.vsf"), file);
			if (oldText != null)
			{
				File.WriteAllText(file, File.ReadAllText(file).Replace(oldText, newText));
			}

			SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.SIMULATOR;
			Assert.Equal(1, SSXDriver.OpenPort());
			// the search lists the file's sensor, loaded through the simulator; the connect gives the simulator a sensor of its own
			SensorInfo listed = new SensorInfo(file);
			SSXDriver._simulator.VirtualSensor = listed;
			bool[] merge = new bool[4] { true, true, true, true };
			listed.LoadSensorConfig(file, ref merge, true);
			SSXDriver.ClearSensors();
			SSXDriver.AddSensor(listed);
			SSXDriver.SensorIndex = 0;
			SSXDriver._simulator.VirtualSensor = new SensorInfo(file);
			merge = new bool[4] { true, true, true, true };
			SSXDriver._simulator.VirtualSensor.LoadSensorConfig(file, ref merge, true);
			return dir;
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

		private static object Get(object target, string field)
		{
			return target.GetType().GetField(field, Private).GetValue(target);
		}

		private static void Call(object target, string method, params object[] args)
		{
			target.GetType().GetMethod(method, Private).Invoke(target, args);
		}

		private static void Pump(Func<bool> done, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		private static Control FindButton(Control parent, string text)
		{
			foreach (Control control in parent.Controls)
			{
				if (control is Button && control.Visible && control.Text == text)
				{
					return control;
				}
				Control found = FindButton(control, text);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The user at the dialogs: notes each MessageDlg's text and presses its Yes or OK (a message
		/// without buttons is closed), and presses OK on the backup-restore category popup.
		/// </summary>
		private static System.Windows.Forms.Timer AnswerDialogs(List<string> messages)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate (object sender, EventArgs e)
			{
				foreach (Form form in new List<Form>(OpenFormsList()))
				{
					if (!form.Visible)
					{
						continue;
					}
					if (form is MessageDlg)
					{
						MessageCtrl control = (MessageCtrl)Get(form, "_control");
						if (messages.Count == 0 || messages[messages.Count - 1] != control.Message[0])
						{
							messages.Add(control.Message[0]);
						}
						Control button = FindButton(form, "Yes") ?? FindButton(form, "OK");
						if (button != null)
						{
							form.BeginInvoke((MethodInvoker)delegate { ((Button)button).PerformClick(); });
						}
						else
						{
							form.Close();
						}
						return;
					}
					foreach (Control control in form.Controls)
					{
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

		[Fact]
		public void Backup_RestoredIntoAChangedSensor_BringsTheOldValuesBack()
		{
			string dir = ConnectVirtualSensor();
			Form home = CreateHomeForm();
			List<string> messages = new List<string>();
			try
			{
				BackupRestoreJob job = new BackupRestoreJob(ref home);
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				BackupRestoreForm form = OpenForm<BackupRestoreForm>();
				string backup = Path.Combine(dir, "backup.mxc");
				using (System.Windows.Forms.Timer answer = AnswerDialogs(messages))
				{
					((TextBox)Get(form, "_backupFileTextBox")).Text = backup;
					Call(form, "BackupBtnClick", null, EventArgs.Empty);
					Pump(() => messages.Contains("Backup successful!"), 20);
				}
				Assert.Contains("Backup successful!", messages);
				Assert.Contains("Location=ProtocolTest", File.ReadAllText(backup));

				// the sensor is changed since the backup: the user restores the factory setup
				using (System.Windows.Forms.Timer answer = AnswerDialogs(messages))
				{
					Call(form, "FactoryBtnClick", null, EventArgs.Empty);
					Pump(() => messages.Contains("Restore defaults successful!"), 20);
				}
				Assert.Contains("Restore defaults successful!", messages);
				Assert.Equal("Unknown", ((TextBox)Get(form, "_location")).Text);
				SensorSettings settings = SSXDriver._simulator.VirtualSensor.Settings;
				Assert.Equal("Unknown", settings.Location.TrimEnd((char)0));

				using (System.Windows.Forms.Timer answer = AnswerDialogs(messages))
				{
					((TextBox)Get(form, "_restoreFileTextBox")).Text = backup;
					Call(form, "RestoreBtnClick", null, EventArgs.Empty);
					Pump(() => messages.Contains("Restore successful!"), 30);
				}
				Assert.Contains("Restore successful!", messages);
				settings = SSXDriver._simulator.VirtualSensor.Settings;
				Assert.Equal("ProtocolTest", settings.Location.TrimEnd((char)0));
				Assert.Equal("ProtocolTest", settings.Description.TrimEnd((char)0));
				Assert.Equal(20.0, settings.Height, 1);
				Assert.Equal("ProtocolTest", ((TextBox)Get(form, "_location")).Text);
				job.QuitJob();
			}
			finally
			{
				home.Close();
				SSXDriver.ClosePort();
			}
		}

		[Fact]
		public void Restore_OfAFileThatIsNotABackup_IsRefused()
		{
			string dir = ConnectVirtualSensor();
			Form home = CreateHomeForm();
			List<string> messages = new List<string>();
			try
			{
				BackupRestoreJob job = new BackupRestoreJob(ref home);
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				BackupRestoreForm form = OpenForm<BackupRestoreForm>();
				string notes = Path.Combine(dir, "notes.mxc");
				File.WriteAllText(notes, "Location=Elsewhere\nsome notes, not a sensor backup\n");
				using (System.Windows.Forms.Timer answer = AnswerDialogs(messages))
				{
					((TextBox)Get(form, "_restoreFileTextBox")).Text = notes;
					Call(form, "RestoreBtnClick", null, EventArgs.Empty);
					Pump(() => messages.Count > 0, 10);
				}
				Assert.Equal("Selected file contains no data to restore.", messages[messages.Count - 1]);
				Assert.Null(OpenForm<PopupForm>());
				Assert.Equal("ProtocolTest", SSXDriver._simulator.VirtualSensor.Settings.Location.TrimEnd((char)0));
				job.QuitJob();
			}
			finally
			{
				home.Close();
				SSXDriver.ClosePort();
			}
		}

		[Fact]
		public void SelfTest_ReportsItsResults_AndTheFailsafeStatusShows()
		{
			ConnectVirtualSensor();
			Form home = CreateHomeForm();
			try
			{
				SensorDiagnosticsJob job = new SensorDiagnosticsJob(ref home);
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				SensorDiagnosticsForm form = OpenForm<SensorDiagnosticsForm>();
				Pump(() => (string)Get(form, "_testStatus") == "Finished" && !((System.Windows.Forms.Timer)Get(form, "_statusTimer")).Enabled, 20);
				Assert.Equal("Finished", (string)Get(form, "_testStatus"));
				SelfTestResultsMsg.SelfTestResult[] results = (SelfTestResultsMsg.SelfTestResult[])Get(form, "_testResults");
				Assert.Equal(SelfTestResultsMsg.SelfTestResult.Success, results[0]);
				Assert.Equal("Sensor Is NOT In Failsafe", (string)Get(form, "_failsafeSensorStatusString"));
				job.QuitJob();
			}
			finally
			{
				home.Close();
				SSXDriver.ClosePort();
			}
		}

		[Fact]
		public void TrackerLogFile_HoldsTheReplayedTrackers()
		{
			// a lane along x = 40 ft, where the simulator's default replay drives tracker 1
			string dir = ConnectVirtualSensor("Lane0.State=0\nLane0.NodeCount=0\n", "Lane0.State=1\nLane0.NodeCount=2\n"
				+ "Lane0Node0.LocationX=40\nLane0Node0.LocationY=135\nLane0Node0Width=12\n"
				+ "Lane0Node1.LocationX=40\nLane0Node1.LocationY=10\nLane0Node1Width=12\n");
			Form home = CreateHomeForm();
			try
			{
				TrackerLoggingJob job = new TrackerLoggingJob(ref home);
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				TrackerLoggingForm form = OpenForm<TrackerLoggingForm>();
				string log = Path.Combine(dir, "trackers.txt");
				form.GetType().GetField("_logFile", Private).SetValue(form, log);

				// the logging switch clicked on, some seconds of replayed trackers, clicked off
				object loggingSwitch = Get(form, "_loggingSwitch");
				Call(loggingSwitch, "SwitchMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				Pump(() => false, 4);
				Call(loggingSwitch, "SwitchMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				// tracker 1 of the replay, in lane 0, driving along x = 40 ft
				Assert.Matches(@"\n\s+\d{4}-\d\d-\d\d\s+[\d:.]+\s+1\s+0\s+40\.0;", File.ReadAllText(log));

				// the log shown in the viewer
				Form none = null;
				FileViewerForm viewer = new FileViewerForm(ref none, new Point(0, 0), false, false, false, log);
				viewer.Show();
				Application.DoEvents();
				viewer.Close();
				job.QuitJob();
			}
			finally
			{
				home.Close();
				SSXDriver.ClosePort();
			}
		}

		[Fact]
		public void DebugLogFile_IsWritten()
		{
			string dir = ConnectVirtualSensor();
			Form home = CreateHomeForm();
			List<string> messages = new List<string>();
			try
			{
				DebugJob job = new DebugJob(ref home);
				DebugForm form;
				using (System.Windows.Forms.Timer answer = AnswerDialogs(messages))
				{
					Assert.True(job.StartJob(new Point(10, 10)) == 1, string.Join(" | ", messages.ToArray()));
					form = OpenForm<DebugForm>();
					Assert.NotNull(form);
					string log = Path.Combine(dir, "engineering.ssd");
					form.GetType().GetField("_logFile", Private).SetValue(form, log);

					object loggingSwitch = Get(form, "_loggingSwitch");
					Call(loggingSwitch, "SwitchMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
					Pump(() => false, 4);
					Call(loggingSwitch, "SwitchMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
					Assert.True(new FileInfo(log).Length > 0);
				}
				job.QuitJob();
			}
			finally
			{
				home.Close();
				SSXDriver.ClosePort();
			}
		}
	}
}
