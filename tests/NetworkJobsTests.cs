using System.Diagnostics;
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
	/// The jobs over the TCP sensor stand-in (stubs/sensor), as the program connects for
	/// "internet null null 127.0.0.1 PORT". Needs a display: run under xvfb-run.
	/// </summary>
	public class NetworkJobsTests
	{
		[Fact]
		public void Settings_OverTheStandIn_ShowsFourTabsAndSavesTheHeight()
		{
			string file = CopyVirtualFile();
			int port = FreePort();
			using (Process standIn = StartStandIn("SensorStandIn.exe", port + " \"" + file + "\""))
			{
				Form home = null;
				SettingsJob job = null;
				try
				{
					BaseGlobals.InitBaseGlobals();
					ProtocolTests.ConnectOverNetwork(port, 4242);
					// as the search lists the sensor: its serial number, version, then its whole configuration in one message
					SerialNumberGetMsg serial = new SerialNumberGetMsg();
					Assert.True(serial.Communicate(), "serial number: error " + SSXDriver.LastError);
					SSXDriver.CurrentSensor.SerialNumber = serial.SerialNumber;
					Assert.True(SSXDriver.CurrentSensor.GetVersionInfo(), "version: error " + SSXDriver.LastError);
					Assert.True(SSXDriver.CurrentSensor.GetConfig(), "config: error " + SSXDriver.LastError);
					// The copied file holds a height of 20.0. The Save below changes it to 25.5,
					// and the final read checks that value.
					Assert.Equal(20.0, SSXDriver.CurrentSensor.Settings.Height, 1);

					home = CreateHomeForm();
					job = new SettingsJob(ref home);
					Assert.Equal(1, job.StartJob(new Point(10, 10)));
					SettingsForm form = OpenForm<SettingsForm>();
					// General, Ports, Advanced and Weather: the sensor's firmware is new enough for all four
					Assert.Equal(4, ((Control)Get(form, "_settingsTabCtrl")).Controls.Count);
					Assert.Equal(20.0, ((IncDecBox)Get(form, "_sensorHeightBox")).FieldFloatValues[0], 1);

					((IncDecBox)Get(form, "_sensorHeightBox")).InputString = " 25.5 ";
					FindButton(form, "Save").PerformClick();
					// Lets the Save click's queued work run before job.Active is read.
					Application.DoEvents();
					Assert.False(job.Active);

					SensorHeightGetMsg height = new SensorHeightGetMsg(SSXDriver.CurrentSensor.DspVersion);
					Assert.True(height.Communicate(), "error " + SSXDriver.LastError);
					Assert.Equal(25.5, height.SensorHeight, 1);
				}
				finally
				{
					if (job != null)
					{
						job.QuitJob();
					}
					if (home != null)
					{
						home.Close();
					}
					SSXDriver.ClosePort();
					standIn.Kill();
				}
			}
		}
	}
}
