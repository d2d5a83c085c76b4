using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using TelreRio;
using Xunit;
using static Tests.TestSupport;

namespace Tests
{
	/// <summary>
	/// The connect menu's network search through the sensor stand-in playing two sensors
	/// on one link, both on the same radar channel, and the conflict resolution it offers.
	/// Run under xvfb-run.
	/// </summary>
	public class SearchTests
	{
		private static readonly string _dataDir = Path.Combine(DataDir, "Connection");

		/// <summary>
		/// Runs once, before any test in this class.
		/// </summary>
		static SearchTests()
		{
			SetProgramFilesFolders();
			BaseGlobals.InitBaseGlobals();
		}

		[Theory]
		[InlineData(SearchType.Quick)]
		[InlineData(SearchType.Full)]
		public void NetworkSearchFindsBothSensorsAndResolvesTheirRadarChannelConflict(SearchType method)
		{
			// North and South, both moved to radar channel 3
			string dir = Path.Combine(Path.GetTempPath(), "ssm-search-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string files = "";
			foreach (string name in new string[] { "North.vsf", "South.vsf" })
			{
				string file = Path.Combine(dir, name);
				string[] lines = File.ReadAllLines(Path.Combine(_dataDir, name));
				for (int i = 0; i < lines.Length; i++)
				{
					// Every RFChannel line gets the same value, 2. That shared channel is the
					// conflict the search must find.
					if (lines[i].StartsWith("RFChannel="))
						lines[i] = "RFChannel=2";
				}
				File.WriteAllLines(file, lines);
				// Each path is quoted, so a temp path containing spaces stays one argument.
				files += " \"" + file + "\"";
			}

			int port = FreePort();
			using (Process standIn = StartStandIn("SensorStandIn.exe", port + files))
			{
				try
				{
					// The search, its timers and its modal dialogs need a thread with a message
					// loop.
					RunOnUiThread(delegate()
					{
						SearchAndResolve(port, method);
					});
				}
				finally
				{
					standIn.Kill();
				}
			}
		}

		private static void SearchAndResolve(int port, SearchType method)
		{
			Form form;
			CommJob job = OpenCommJob(out form);

			// the Network settings of the connect menu, as the user typed them
			SSMXProtocol.TelreRio.VirtualFilePath = Path.GetTempPath();	// a folder the user chose before: no virtual search starts
			SSMXProtocol.TelreRio.IpAddress = "127.0.0.1";
			SSMXProtocol.TelreRio.IpPort = port;
			SSMXProtocol.TelreRio.IpTimeout = 1000;
			SSMXProtocol.TelreRio.SearchMethod = method;
			ConnectMenuPanel menu = job._connectMenuPanel;
			menu.LoadControls(WxCommunication.CommType.network);

			// the user answers "Resolve?" with Yes, then the OK of "resolved"
			List<string> answered = new List<string>();
			System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();
			answer.Interval = 100;
			// Modal dialogs block the test's code, but this timer still ticks inside their loop.
			// Each tick presses at most one button.
			answer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form open in Application.OpenForms)
				{
					MessageDlg dlg = open as MessageDlg;
					if (dlg == null || !dlg.Visible)
						continue;
					foreach (Control c in dlg.Controls)
					{
						foreach (Control b in c.Controls)
						{
							if (b is Button && b.Visible && (b.Text == "Yes" || b.Text == "OK"))
							{
								answered.Add(string.Join(" ", dlg.Message));
								((Button)b).PerformClick();
								return;
							}
						}
					}
				}
			};
			answer.Start();
			menu.SearchBtnClick(null, null);
			// a Full search takes four discovery periods
			Pump(delegate() { return answered.Count >= 2; }, 60);
			answer.Stop();

			List<string> serials = new List<string>();
			foreach (SensorInfo sensor in menu.Sensors)
				serials.Add(sensor.SerialNumber.TrimEnd((char)0));
			serials.Sort();
			Assert.Equal(new List<string> { "SS225V101001", "SS225V101002" }, serials);
			Assert.Equal(new List<string> { "Detected radar channel conflicts. Resolve?", "Radar channel conflicts were resolved." }, answered);

			// each sensor's channel read back from it
			Assert.Equal(1, SSXDriver.OpenPort());
			try
			{
				List<int> channels = new List<int>();
				foreach (SensorInfo sensor in menu.Sensors)
				{
					RadarChannelGetMsg get = new RadarChannelGetMsg();
					// Addresses the query to this one sensor on the shared link.
					get.ChangeCommID = sensor.ID;
					Assert.True(get.Communicate(), "error " + SSXDriver.LastError);
					channels.Add(get.Channel);
					Assert.Equal(sensor.Settings.RFChannel, get.Channel);
				}
				// One sensor kept channel 2, and the resolution moved the other one off it.
				Assert.Contains(2, channels);
				Assert.NotEqual(channels[0], channels[1]);
			}
			finally
			{
				SSXDriver.ClosePort();
			}
			form.Close();
		}
	}
}
