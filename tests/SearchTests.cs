using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using TelreRio;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The connect menu's network search (J3) through the sensor stand-in playing two sensors
	/// on one link, both on the same radar channel, and the conflict resolution it offers (J4).
	/// Run under xvfb-run.
	/// </summary>
	public class SearchTests
	{
		private static readonly string _dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Connection");

		static SearchTests()
		{
			// Windows sets these; the connect menu puts its protected virtual sensor folder under them
			Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.GetTempPath());
			Environment.SetEnvironmentVariable("ProgramFiles", Path.GetTempPath());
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
					if (lines[i].StartsWith("RFChannel="))
						lines[i] = "RFChannel=2";
				}
				File.WriteAllLines(file, lines);
				files += " \"" + file + "\"";
			}

			int port = FreePort();
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SensorStandIn.exe");
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + port + files);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (Process standIn = Process.Start(start))
			{
				try
				{
					Assert.Contains("listening", standIn.StandardOutput.ReadLine());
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
			Form none = null;
			Form form = new BaseForm(ref none, new Point(0, 0), false, false, false);
			CommJob job = new CommJob(ref form);
			form.Controls.Add(job._connectMenuPanel);
			form.Controls.Add(job._connectPanel);
			form.Show();

			// the Network settings of the connect menu, as the user typed them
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
			Pump(delegate() { return answered.Count >= 2; });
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
					get.ChangeCommID = sensor.ID;
					Assert.True(get.Communicate(), "error " + SSXDriver.LastError);
					channels.Add(get.Channel);
					Assert.Equal(sensor.Settings.RFChannel, get.Channel);
				}
				Assert.Contains(2, channels);
				Assert.NotEqual(channels[0], channels[1]);
			}
			finally
			{
				SSXDriver.ClosePort();
			}
			form.Close();
		}

		// Runs a test on its own STA thread, as the program's WinForms code expects
		private static void RunOnUiThread(ThreadStart test)
		{
			Exception failure = null;
			Thread thread = new Thread(delegate()
			{
				try
				{
					test();
				}
				catch (Exception ex)
				{
					failure = ex;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(120000), "the UI test did not end");
			if (failure != null)
				throw new Exception(failure.GetType().Name + ": " + failure.Message, failure);
		}

		// Runs the message loop until done() or 60 s (a Full search takes four discovery periods)
		private static void Pump(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(60);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
