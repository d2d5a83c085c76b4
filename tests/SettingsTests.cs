using System;
using System.Collections;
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
	/// The Settings job (SettingsForm) and the Setup form's thresholds on a connected virtual
	/// sensor, driven through their own handlers as a user's clicks are. Needs a display: run
	/// under xvfb-run. SSXDriver is static, so these tests run one after the other (one class).
	/// </summary>
	public class SettingsTests
	{
		static SettingsTests()
		{
			BaseGlobals.InitBaseGlobals();
		}

		/// <summary>
		/// Presses the given button on each message box that comes up (MessageDlg or MessageBox)
		/// and remembers its text.
		/// </summary>
		private static System.Windows.Forms.Timer Answer(string button, ArrayList shown)
		{
			// Polls every 200 ms. It acts on the first visible box only, and skips the tick if
			// that box lacks the button.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			timer.Tick += delegate (object sender, EventArgs e)
			{
				foreach (Form form in Application.OpenForms)
				{
					// MessageBox windows are matched by type name, since the form's type is not
					// referenced here.
					if ((form is MessageDlg || form.GetType().Name.Contains("MessageBox")) && form.Visible)
					{
						Button pressed = FindButton(form, button);
						if (pressed != null)
						{
							shown.Add(form.Text);
							pressed.PerformClick();
						}
						return;
					}
				}
			};
			timer.Enabled = true;
			return timer;
		}

		[Fact]
		public void Settings_SavedHeightAndLocation_AreReturnedByANewRead()
		{
			// The sensor's file starts with a presence update time of 80 in place of 100, so Undo
			// has a value to restore.
			string file = ConnectVirtualSensor("PresenceUpdateTime=100", "PresenceUpdateTime=80");
			Form home = CreateHomeForm();
			SettingsJob job = new SettingsJob(ref home);
			try
			{
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				SettingsForm form = OpenForm<SettingsForm>();
				// the General tab shows what the sensor holds
				Assert.Equal("ProtocolTest", ((Control)Get(form, "_locationBox")).Text.TrimEnd((char)0));
				Assert.Equal(20.0, ((IncDecBox)Get(form, "_sensorHeightBox")).FieldFloatValues[0], 1);
				// Undo puts an edited box back to what the sensor holds
				ComboBox presence = (ComboBox)Get(form, "_presenceUpdateTimeBox");
				Assert.Equal("80", (string)presence.SelectedItem);
				// Any other entry, so Undo has a change to put back.
				presence.SelectedIndex = 0;
				FindButton(form, "Undo").PerformClick();
				Assert.Equal("80", (string)presence.SelectedItem);

				((Control)Get(form, "_locationBox")).Text = "Elm St";
				((IncDecBox)Get(form, "_sensorHeightBox")).InputString = " 25.5 ";
				Assert.True(form.ChangesMade);
				FindButton(form, "Save").PerformClick();
				Application.DoEvents();
				Assert.False(job.Active);

				// read back over the link as the form's own messages do
				SensorHeightGetMsg height = new SensorHeightGetMsg(SSXDriver.CurrentSensor.DspVersion);
				Assert.True(height.Communicate(), "error " + SSXDriver.LastError);
				Assert.Equal(25.5, height.SensorHeight, 1);
				UserStringsGetMsg strings = new UserStringsGetMsg();
				Assert.True(strings.Communicate(), "error " + SSXDriver.LastError);
				Assert.Equal("Elm St", strings.Location.TrimEnd((char)0));

				// and SaveToFlash wrote them to the sensor's file, which the next search reads
				SensorInfo reread = PlayVirtualSensor(file);
				Assert.Equal(25.5, reread.Settings.Height, 1);
				Assert.Equal("Elm St", reread.Settings.Location.TrimEnd((char)0));
			}
			finally
			{
				// left unsaved after a failure, it asks "Close without saving changes?"
				System.Windows.Forms.Timer ok = Answer("OK", new ArrayList());
				job.QuitJob();
				ok.Enabled = false;
				home.Close();
				SSXDriver.ClosePort();
			}
		}

		[Fact]
		public void Settings_ResponseDelayAboveTheTimeout_RefusedWhenTheUserSaysNo()
		{
			ConnectVirtualSensor();
			Form home = CreateHomeForm();
			SettingsJob job = new SettingsJob(ref home);
			ArrayList shown = new ArrayList();
			System.Windows.Forms.Timer no = Answer("No", shown);
			try
			{
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				SettingsForm form = OpenForm<SettingsForm>();
				int delay = 50;
				Assert.True(SSXDriver.RxUserDelay < delay);
				((IncDecBox)Get(form, "_port1DelayBox")).InputString = delay.ToString("000");
				Assert.Equal(delay, int.Parse(((IncDecBox)Get(form, "_port1DelayBox")).InputString));

				FindButton(form, "Save").PerformClick();
				Application.DoEvents();

				// Only the warning came up. "No" keeps the job open, and the sensor's port 1 still
				// holds its delay of 10.
				Assert.Equal(new ArrayList { "Warning!" }, shown);
				Assert.True(job.Active);
				Assert.Equal(10, SSXDriver._simulator.VirtualSensor.Settings.Port[0].ResponseDelay);
			}
			finally
			{
				// "No" is stopped first, so the close prompt gets OK.
				no.Enabled = false;
				// leaving with the change unsaved asks "Close without saving changes?"
				System.Windows.Forms.Timer ok = Answer("OK", shown);
				job.QuitJob();
				ok.Enabled = false;
				home.Close();
				SSXDriver.ClosePort();
			}
		}

		[Fact]
		public void Setup_ThresholdsAreFetchedAdjustedAndSaved()
		{
			ConnectVirtualSensor();
			// a sensor whose thresholds the program has not read yet
			SSXDriver.CurrentSensor.Settings.ThresholdsReceived = false;
			int[][] onSensor = SSXDriver._simulator.VirtualSensor.Settings.Thresholds;
			// onSensor is the simulator's own array. Setting 9 gives the fetch a known value, and
			// the later save writes through to it.
			onSensor[3][12] = 9;
			// the Setup form opens on the tab it was left on: the lanes tab, where the thresholds button is
			new BaseRegistry(BaseGlobals.FullFramework).SetInt(BaseRegistry.CurrentUser, SSXDriver.RegistryBaseKeyName + "Setup", "CurrentTab", 1);
			Form home = CreateHomeForm();
			SetupJob job = new SetupJob(ref home);
			ArrayList shown = new ArrayList();
			System.Windows.Forms.Timer ok = Answer("OK", shown);
			try
			{
				Assert.Equal(1, job.StartJob(new Point(10, 10)));
				SetupForm form = OpenForm<SetupForm>();
				// the form is up when its tracker poll runs
				Pump(delegate () { return Get(form, "_fetchTrackers") != null; }, 20);
				Assert.NotNull(Get(form, "_fetchTrackers"));

				// the thresholds button: "Edit Thresholds?", then the fetch thread with its progress popup
				Call(form, "ThresholdsBtnClick", new object[] { null });
				Pump(delegate () { return SSXDriver.CurrentSensor.Settings.ThresholdsReceived; }, 20);
				Assert.True(shown.Contains("Edit Thresholds?"));
				Assert.True(SSXDriver.CurrentSensor.Settings.ThresholdsReceived);
				Assert.Equal(onSensor[3], SSXDriver.CurrentSensor.Settings.Thresholds[3]);

				// a click on beam 3, bin 12: the options dialog, "adjust" (1), the adjust dialog sets 11
				Polygon bin = ((Polygon[])((ArrayList)Get(form, "_thresholdPolys"))[3])[12];
				// Bin coordinates are unscaled, and the click is in pixels. A centre of (50, 80)
				// at zoom 1 and DPI factor 1.5 gives (75, 120).
				double factor = BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor;
				int x = (int)((bin.Left + bin.Right) / 2 * factor);
				int y = (int)((bin.Top + bin.Bottom) / 2 * factor);
				// The press position is set to the click point, as a click without a drag leaves
				// it.
				Set(form, "_mouseDownX", x);
				Set(form, "_mouseDownY", y);
				Call(form, "ThresholdsClick", new FPoint(x, y));
				Assert.NotNull(Get(form, "_thresholdOptionsDlg"));
				Call(form, "ThresholdsOptionsButtonClicked", form, 1);
				Assert.NotNull(Get(form, "_thresholdAdjustDlg"));
				Call(form, "ThresholdAdjustDlgValueChanged", 11, false);
				Assert.Equal(11, ((int[])((ArrayList)Get(form, "_thresholdCfg"))[3])[12]);

				// SaveThresholds writes to the simulator, which onSensor shows directly.
				Assert.True((bool)Call(form, "SaveThresholds"));
				Assert.Equal(11, onSensor[3][12]);
			}
			finally
			{
				// The OK timer stops before QuitJob, so nothing answers prompts once the test is
				// over.
				ok.Enabled = false;
				job.QuitJob();
				home.Close();
				SSXDriver.ClosePort();
			}
		}
	}
}
