/*
 * xUnit tests that run the home page form and related static settings on a UI thread through
 * RunOnUiThread. Several tests change shared state (registry values, the zoom factor, the
 * language, the virtual file path) and restore it in finally blocks or after the run. A test can
 * run isolated from the others only if those restores succeed. Poll lets a test act while
 * Application.Run or a modal dialog pumps messages. Private members are reached through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using LorvoRa;
using Matrix;
using Matrix.ErrorReports;
using SSMXProtocol;
using TelreRio;
using Xunit;
using static Tests.TestSupport;

namespace Tests
{
	/// <summary>
	/// The program SSM Matrix Rail (002): its home page on the virtual sensor, zoom and crash reports.
	/// </summary>
	public class AppTests
	{
		/// <summary>
		/// Includes Static so that the static HandleException can be found with the same flags.
		/// </summary>
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		static AppTests()
		{
			// Runs once, before the first test of this class.
			SetProgramFilesFolders();
		}

		// Calls fn on each tick of a WinForms timer (also inside modal dialogs) until it returns true
		private static System.Windows.Forms.Timer Poll(Func<bool> fn)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			// The timer is stopped before fn runs and restarted only if fn returns false. A fn
			// that opens a modal dialog therefore cannot be re-entered by this same timer while
			// the dialog is open.
			timer.Tick += delegate
			{
				timer.Enabled = false;
				if (!fn())
					timer.Enabled = true;
			};
			timer.Enabled = true;
			return timer;
		}

		[Fact]
		public void HomepageConnectsToTheVirtualSensorAndShowsItsFirmwareVersions()
		{
			string firmware = null;
			bool toolsMenuShown = false;
			int ticksOpen = 0;
			CommStatus status = CommStatus.disconnected;
			// Results are captured in locals and asserted only after RunOnUiThread returns.
			RunOnUiThread(delegate()
			{
				string dir = CopyVirtualFolder();
				string savedPath = SSMXProtocol.TelreRio.VirtualFilePath;
				// Points the virtual sensor at a throwaway copy. The old path is put back and
				// saved once Application.Run returns.
				SSMXProtocol.TelreRio.VirtualFilePath = dir;

				// as Main does for the argument "virtual"
				SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.VirtualSensor;
				SSMXProtocol.TelreRio.SaveSettingsToRegistry();
				Form form = null;
				HomepageForm hpf = new HomepageForm(ref form, new Point(100, 100), false, false, false);
				hpf.ConnectNow = true;
				hpf.DoSplash = false;

				// A 60-second limit: if the sensor never connects, the poll still ends the run,
				// and the status assert then fails.
				DateTime end = DateTime.Now.AddSeconds(60);
				bool asked = false;
				Poll(delegate()
				{
					status = hpf._commJob.ConnectionInfo._status;
					// The asked flag makes the tools click and the menu item fire only once,
					// although this poll ticks every 200 ms.
					if (firmware == null && status == CommStatus.connected && !asked)
					{
						asked = true;
						// the Tools tile, connected: the tools menu
						Control tools = Get<Control>(hpf, "_toolsPanel");
						// Clicks 5 pixels in from the tile's top-right corner.
						Click(tools, tools.Width - 5, 5);
						toolsMenuShown = Get<Control>(hpf, "_toolsMenuPanel").Visible;
						// the context menu's "Firmware Versions": a modal popup, closed by its X in the poll below
						Poll(delegate()
						{
							AboutVersionDlg dlg = FindVersionDlg();
							// Before the popup appears, this returns false; once it is gone after
							// being read, it returns true.
							if (dlg == null)
								return firmware != null;
							if (firmware == null)
							{
								firmware = (string)typeof(AboutVersionDlg).GetField("_message", Private).GetValue(dlg);
								Click(dlg, dlg.XRect.X + dlg.XRect.Width / 2, dlg.XRect.Y + dlg.XRect.Height / 2);
							}
							// Counts the ticks on which the popup is still found. If the X works,
							// the count stays at 1; at 10 ticks (about 2 s) the form is closed
							// directly and the final assert fails.
							if (++ticksOpen < 10)
								return false;
							dlg.FindForm().Close();		// still open: the X did nothing
							return true;
						});
						typeof(HomepageForm).GetMethod("ContextMenuItem4Click", Private).Invoke(hpf, new object[] { null, EventArgs.Empty });
					}
					if (firmware != null || DateTime.Now > end)
					{
						// Stops the comm job, closes the form, then ends the message loop so
						// Application.Run returns.
						hpf._commJob.SystemExit();
						hpf.Close();
						hpf.Dispose();
						Application.ExitThread();
						return true;
					}
					return false;
				});
				Application.Run(hpf);
				SSMXProtocol.TelreRio.VirtualFilePath = savedPath;
				SSMXProtocol.TelreRio.SaveSettingsToRegistry();
				Directory.Delete(dir, true);
			});

			Assert.Equal(CommStatus.connected, status);
			Assert.True(toolsMenuShown);
			Assert.NotNull(firmware);
			Assert.True(ticksOpen < 10, "the version popup's X did not close it");
			Assert.Contains("Sensor Version:", firmware);
			Assert.DoesNotContain("Data not available.", firmware);
		}

		private static AboutVersionDlg FindVersionDlg()
		{
			foreach (Form f in Application.OpenForms)
			{
				foreach (Control c in f.Controls)
				{
					if (c is AboutVersionDlg)
						return (AboutVersionDlg)c;
				}
			}
			return null;
		}

		[Fact]
		public void ZoomIsSavedInTheRegistryAndReadBackAsMainReadsIt()
		{
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			// Read before the test so it can be restored afterwards.
			int saved = registry.GetInt(0x80000001, SSXDriver.RegistryBaseKeyName + "Homepage", "Zoom");
			double zoom = BaseGlobals.ZoomFactor;
			int readBack = -1;
			RunOnUiThread(delegate()
			{
				Form form = null;
				HomepageForm hpf = new HomepageForm(ref form, new Point(100, 100), false, false, false);
				try
				{
					BaseGlobals.ZoomFactor = 2;
					typeof(HomepageForm).GetMethod("SaveZoomToRegistry", Private).Invoke(hpf, null);
					readBack = registry.GetInt(0x80000001, SSXDriver.RegistryBaseKeyName + "Homepage", "Zoom");
				}
				finally
				{
					BaseGlobals.ZoomFactor = zoom;
					// A saved value of 0 or less is treated as none, and the value is deleted.
					if (saved > 0)
						registry.SetInt(0x80000001, SSXDriver.RegistryBaseKeyName + "Homepage\\", "Zoom", saved);
					else
						registry.DeleteValue(0x80000001, SSXDriver.RegistryBaseKeyName + "Homepage\\", "Zoom");
					hpf._commJob.SystemExit();
					hpf.Dispose();
				}
			});
			Assert.Equal(2, readBack);
		}

		[Fact]
		public void ComponentVersionsShowTheBuildDate()
		{
			// the "M.m.*" numbers read as the build's date and time (days since 2000, seconds/2)
			object hpf = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(HomepageForm));
			GC.SuppressFinalize(hpf);	// never constructed: nothing to dispose
			DateTime built = File.GetLastWriteTime(typeof(BaseGlobals).Assembly.Location);
			string version = (string)typeof(HomepageForm).GetMethod("GetJobVersion", Private).Invoke(hpf, new object[] { "LorvoRa" });
			// Expects "1.0 ", then the month and day of the assembly file's write time, then the
			// years since 2000.
			Assert.StartsWith("1.0 " + built.ToString("MM-dd-") + (built.Year - 2000), version);
		}

		[Fact]
		public void GermanIsOfferedOnANormalStartAndLoadsTheStrings()
		{
			// Kept so the finally block can restore the language that was registered before the
			// test.
			string registered = SSMCommon.SSMMatrixStrings.RegisteredLanguage;
			try
			{
				Assert.False(SSMCommon.SSMMatrixStrings.TranslationBuild);
				Assert.Contains("Deutsch", SSMCommon.SSMMatrixStrings.LanguageNames.Cast<string>());
				// as LanguagePopup's OK does
				SSMCommon.SSMMatrixStrings.RegisterLanguage("Deutsch");
				SSMCommon.SSMMatrixStrings.LoadLanguage("Deutsch");
				// Registering the display name "Deutsch" stores "German".
				Assert.Equal("German", SSMCommon.SSMMatrixStrings.RegisteredLanguage);
				Assert.Equal("Einstellungen", SSMCommon.SSMMatrixStrings.STR("Settings"));
				// and back to English, which is offered too
				Assert.Contains("English", SSMCommon.SSMMatrixStrings.LanguageNames.Cast<string>());
				SSMCommon.SSMMatrixStrings.RegisterLanguage("English");
				SSMCommon.SSMMatrixStrings.LoadLanguage("English");
				Assert.Equal("English", SSMCommon.SSMMatrixStrings.RegisteredLanguage);
				Assert.Equal("Settings", SSMCommon.SSMMatrixStrings.STR("Settings"));
			}
			finally
			{
				SSMCommon.SSMMatrixStrings.RegisterLanguage(registered);
				SSMCommon.SSMMatrixStrings.LoadLanguage(registered);
			}
		}

		[Fact]
		public void CrashHandlerWritesAReportThatDeserializes()
		{
			string folder = Path.Combine(Path.GetTempPath(), "Obdelin", "ErrorReports");
			// Reports already present are listed first, so the new one is found by set difference.
			// Single fails on zero or several new files.
			List<string> before = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").ToList() : new List<string>();
			bool boxShown = false;
			RunOnUiThread(delegate()
			{
				// answer the crash dialog: send the report (the wininet stand-in is offline, so it stays on disk), no restart
				Poll(delegate()
				{
					ExceptionBox box = Application.OpenForms.OfType<ExceptionBox>().FirstOrDefault();
					if (box == null)
						return false;
					// Records that the box's defaults were to send the report and not restart,
					// before accepting it.
					boxShown = box.SendReport && !box.Restart;
					((Button)box.AcceptButton).PerformClick();
					return true;
				});
				try
				{
					throw new InvalidOperationException("AppTests crash");
				}
				catch (InvalidOperationException ex)
				{
					// HandleException is static, so it is invoked with a null target.
					typeof(HomepageForm).GetMethod("HandleException", Private).Invoke(null, new object[] { ex });
				}
			});

			Assert.True(boxShown);
			string report = Directory.GetFiles(folder, "*.xml").Except(before).Single();
			try
			{
				ExceptionDetails details;
				using (FileStream fs = new FileStream(report, FileMode.Open))
					details = (ExceptionDetails)new XmlSerializer(typeof(ExceptionDetails)).Deserialize(fs);
				Assert.Equal("AppTests crash", details.Exception.Message);
				Assert.Contains("CrashHandlerWritesAReportThatDeserializes", details.Exception.StackTrace);
				// what ExceptionDetails collects: the environment variables and the program files' versions
				Assert.Contains(details.Environment, pair => (string)pair.Key == "PATH" && !string.IsNullOrEmpty((string)pair.Value));
				Assert.Contains(details.FileVersions, pair => pair.Key == "Tests.dll" && pair.Value.FileName.EndsWith("Tests.dll"));
			}
			finally
			{
				// Deleted even when an assertion above fails.
				File.Delete(report);
			}
		}
	}
}
