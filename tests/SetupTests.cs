using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using VelroVan;
using Xunit;
using static Tests.TestSupport;
using Timer = System.Windows.Forms.Timer;

namespace Tests
{
	/// <summary>
	/// The Setup job (006 SetupForm) on a connected virtual sensor: lanes added and saved, zones
	/// moved and channels mapped, zone templates, LaneList's checks. Needs a display: run under xvfb-run.
	/// </summary>
	public class SetupTests
	{
		/// <summary>
		/// Runs once, before any test in this class.
		/// </summary>
		static SetupTests()
		{
			BaseGlobals.InitBaseGlobals();
		}

		/// <summary>
		/// Opens the SetupForm as the Setup tile does, on the given tab.
		/// </summary>
		private static SetupForm OpenSetup(SetupJob job, int tab)
		{
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			// The form opens on the tab saved here, so the tab is written before StartJob.
			// 0x80000001 is HKEY_CURRENT_USER's handle value.
			registry.SetInt(0x80000001, SSXDriver.RegistryBaseKeyName + "Setup", "CurrentTab", tab);
			Assert.Equal(1, job.StartJob(new Point(10, 10)));
			SetupForm form = null;
			foreach (Form f in Application.OpenForms)
			{
				if (f is SetupForm)
					form = (SetupForm)f;
			}
			Assert.NotNull(form);
			// Lets the new form lay out before the test clicks on it.
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// Answers every MessageDlg that opens (Yes), keeping its text.
		/// </summary>
		private static Timer AnswerMessages(List<string> messages)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form form in Application.OpenForms)
				{
					MessageDlg dlg = form as MessageDlg;
					if (dlg != null && dlg.Visible)
					{
						messages.Add(string.Join(" ", dlg.Message));
						// Answers Yes through the dialog's own handler. Only one dialog is
						// answered per tick.
						Call(dlg, "YesNoBtnClick", dlg, true);
						break;
					}
				}
			};
			timer.Enabled = true;
			return timer;
		}

		/// <summary>
		/// A left click on the form, as the mouse gives it: down, then up.
		/// </summary>
		private static void Click(Form form, int x, int y)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
			Call(form, "OnMouseDown", e);
			// Pumps between down and up, so the form's handlers and timers run as they do for a
			// real click.
			Pump(50);
			Call(form, "OnMouseUp", e);
			Pump(50);
		}

		/// <summary>
		/// Runs inside() on the next modal popup (a PopupForm shown with ShowDialog) and then closes it.
		/// </summary>
		private static Timer OnModalPopup(Action<PopupForm> inside)
		{
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form form in Application.OpenForms)
				{
					PopupForm popup = form as PopupForm;
					if (popup != null && popup.Visible && popup.Modal)
					{
						// Stopped before inside() runs. MouseOn pumps messages, and those pumps
						// would otherwise re-enter this tick.
						timer.Enabled = false;
						try
						{
							inside(popup);
						}
						finally
						{
							// Closed even if inside() throws, so the caller's ShowDialog returns.
							popup.Close();
						}
						break;
					}
				}
			};
			timer.Enabled = true;
			return timer;
		}

		private static void MouseOn(Control control, string handler, int x, int y)
		{
			Call(control, handler, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			Pump(30);
		}

		/// <summary>
		/// The Auto Cfg overlay off, then a click in the beam opens the lane popup: Add Lane.
		/// </summary>
		private static void AddLane(SetupForm form)
		{
			// The click at (199, 41) turns the Auto Cfg overlay off, as the assert checks. (100,
			// 200) lies in the beam.
			Click(form, 199, 41);
			Assert.False(Get<bool>(form, "_overlayAutoCfg"));
			Click(form, 100, 200);
			LaneOptionsDlg laneDlg = Get<LaneOptionsDlg>(form, "_laneOptionsDlg");
			Assert.NotNull(laneDlg);
			// _button1 is the lane popup's Add Lane option.
			Call(laneDlg, "OptionButtonClicked", Get<object>(laneDlg, "_button1"), EventArgs.Empty);
			Pump(200);
		}

		/// <summary>
		/// Runs test(form, messages) on the SetupForm opened on the given tab, as the Setup tile opens it,
		/// on a connected virtual sensor (made ready by connected(file) if given), every MessageDlg answered
		/// and its text kept in messages; then quits the job.
		/// </summary>
		private static void OnSetupForm(int tab, Action<string> connected, Action<SetupForm, List<string>> test)
		{
			RunOnUiThread(delegate()
			{
				OnVirtualSensor(delegate(Form home, string file)
				{
					// Runs before the job starts, so the form opens on the prepared sensor.
					if (connected != null)
						connected(file);
					List<string> messages = new List<string>();
					Timer answer = AnswerMessages(messages);
					try
					{
						SetupJob job = new SetupJob(ref home);
						SetupForm form = OpenSetup(job, tab);
						test(form, messages);
						// Reached only when test() succeeds. The answer timer stops either way.
						job.QuitJob();
						Pump(200);
					}
					finally
					{
						answer.Enabled = false;
					}
				});
			}, 180);
		}

		[Fact]
		public void ZoneMovedAndChannelMapped_SavedAndReadBack()
		{
			OnSetupForm(2, null, delegate(SetupForm form, List<string> messages)
			{
				Pump(500);
				Zone[] zones = Get<Zone[]>(form, "_zoneCfg");
				// Z1 starts deactivated, parked outside the beam.
				Assert.Equal(Zone.ZoneState.Deactivated, zones[0].State);

				// Z1 dragged from its parking place into the beam
				Rectangle home1 = Get<Rectangle>(form, "_zoneHomeBounds");
				Point from = new Point(home1.X + home1.Width / 2, home1.Y + home1.Height / 2);
				MouseOn(form, "OnMouseDown", from.X, from.Y);
				for (int i = 1; i <= 10; i++)
					MouseOn(form, "OnMouseMove", from.X + (100 - from.X) * i / 10, from.Y + (150 - from.Y) * i / 10);
				MouseOn(form, "OnMouseUp", 100, 150);
				Assert.NotEqual(Zone.ZoneState.Deactivated, zones[0].State);
				// The placed polygon is kept, so its node count can be compared after reading it
				// back.
				FPoint[] placed = zones[0].Polygon;

				// channel 1 mapped to Z1 on the zone/channel map, by a click on its LED
				Timer map = OnModalPopup(delegate(PopupForm popup)
				{
					ChannelMapDlg dlg = (ChannelMapDlg)popup._control;
					// Scales the LED's rectangle the way the dialog draws it, so the click hits
					// LED [0, 0].
					Rectangle led = BaseGlobals.MultiAdjust(Get<Rectangle[,]>(dlg, "_ledRect")[0, 0], true, true, false);
					MouseOn(dlg, "OnMouseDown", led.X + led.Width / 2, led.Y + led.Height / 2);
					MouseOn(dlg, "OnMouseUp", led.X + led.Width / 2, led.Y + led.Height / 2);
				});
				// ChannelsBtnClick shows a modal dialog, so the map timer has to be running before
				// this call. It is stopped afterwards in case it never fired.
				Call(form, "ChannelsBtnClick", new object[] { null });
				map.Enabled = false;
				Channel[] channels = Get<Channel[]>(form, "_channelCfg");
				Assert.True(channels[0].MappedZones[0]);

				Call(form, "SaveBtnClick", new object[] { null });
				Pump(300);
				Assert.Contains("Configuration changes saved.", messages);

				ZoneConfigGetMsg zoneGet = new ZoneConfigGetMsg(0);
				Assert.True(zoneGet.Communicate());
				Assert.NotEqual(Zone.ZoneState.Deactivated, zoneGet.Zone.State);
				Assert.Equal(placed.Length, zoneGet.Zone.Polygon.Length);
				ChannelConfigGetMsg channelGet = new ChannelConfigGetMsg(0);
				Assert.True(channelGet.Communicate());
				Assert.True(channelGet.Channel.MappedZones[0]);
			});
		}

		[Fact]
		public void ZoneTemplate_WrittenToZntAndReadBack()
		{
			OnSetupForm(2, null, delegate(SetupForm form, List<string> messages)
			{
				// A fresh, empty folder, so the only template written into it is Mine.znt.
				string dir = Path.Combine(Path.GetTempPath(), "setup-znt-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(dir);

				// Edit on the built-in Default template of the auto zones dialog
				Call(form, "_autoZonesDlg_EditZone", Path.Combine(dir, "Default.znt"));
				ZoneTemplateDlg dlg = Get<ZoneTemplateDlg>(form, "_zoneTemplateDlg");
				Assert.NotNull(dlg);
				List<ZoneInfoUC> rows = Get<List<ZoneInfoUC>>(dlg, "_zoneInfoList");
				Assert.Single(rows);

				// a second zone added, the template saved under a new title
				Call(dlg, "_addZoneButton_Click", null, EventArgs.Empty);
				Assert.Equal(2, rows.Count);
				Get<Control>(dlg, "_titleDlg").Text = "Mine";
				Assert.True((bool)Call(dlg, "SaveFile"));
				string written = Path.Combine(dir, "Mine.znt");
				Assert.True(File.Exists(written));
				// The written file starts with its "v1" header line.
				Assert.Equal("v1", File.ReadAllLines(written)[0]);

				List<ZoneInfo> read = (List<ZoneInfo>)Call(form, "ReadZoneTemplate", written);
				Assert.Equal(2, read.Count);
				// The Default template is the reference for the first row's values. Clear must
				// read back with no zones.
				List<ZoneInfo> builtIn = (List<ZoneInfo>)Call(form, "ReadZoneTemplate", Path.Combine(dir, "Default.znt"));
				// Both lists are sorted, so the order of lane types does not affect the
				// comparison.
				builtIn[0].LaneTypes.Sort();
				read[0].LaneTypes.Sort();
				Assert.Equal(builtIn[0].LaneTypes, read[0].LaneTypes);
				Assert.Equal(builtIn[0].DistFromStop, read[0].DistFromStop);
				Assert.Equal(builtIn[0].ZoneLength, read[0].ZoneLength);
				Assert.Equal(rows[1].WriteInfo, read[1].WriteInfo);
				Assert.Empty((List<ZoneInfo>)Call(form, "ReadZoneTemplate", Path.Combine(dir, "Clear.znt")));

				// the auto zones dialog lists the written template in its folder
				new BaseRegistry(BaseGlobals.FullFramework).SetString(0x80000001, SSXDriver.RegistryBaseKeyName + "Setup", "DefaultTemplateLocation", dir);
				AddAutoZonesDlg autoZones = new AddAutoZonesDlg(false, written);
				Assert.Equal(written, autoZones.CurrentFileName);
				Assert.Equal("Mine", Get<ComboBox>(autoZones, "_zoneTemplateDropDown").Text);
			});
		}

		private static Node NodeAt(double x, double y)
		{
			Node node = new Node();
			node.Location = new FPoint(x, y);
			return node;
		}

		[Fact]
		public void LaneListWithOverlappingLanes_IsRefused()
		{
			Lane a = new Lane();
			a.ID = 0;
			a.State = Lane.LaneState.Through;
			// Lane a runs along y = 60 and lane b along x = 25, so they cross at (25, 60).
			a.Nodes = new Node[] { NodeAt(-10, 60), NodeAt(60, 60) };
			Lane b = a.Copy();
			b.ID = 1;
			b.Nodes = new Node[] { NodeAt(25, 20), NodeAt(25, 100) };
			LaneList list = new LaneList(new Lane[] { a, b }, LaneList.ListType.working);
			Assert.Equal(2, list.Count);

			Assert.False(list.AreLanesValid());
			Assert.Equal("Cannot save overlapping lanes!", list.ErrorString);
			Assert.True(list.LanesReadOnly[0].Overlapped && list.LanesReadOnly[1].Overlapped);
			// Clears the Overlapped flags that AreLanesValid set.
			Assert.True(list.ResetOverlappedLaneFlag());

			// far apart, the same lanes pass
			b.Nodes = new Node[] { NodeAt(-10, 120), NodeAt(60, 120) };
			Assert.True(new LaneList(new Lane[] { a, b }, LaneList.ListType.working).AreLanesValid());
		}

		[Fact]
		public void PhaseMapFromLanePopup_SavedAndReadBack()
		{
			string file = null;
			OnSetupForm(1, delegate(string connected)
			{
				file = connected;
				// a sensor of firmware 2.0 or later maps lanes to phases
				SSXDriver.CurrentSensor.DspVersion = SensorSupport.v202Rail;
				SSXDriver._simulator.VirtualSensor.DspVersion = SensorSupport.v202Rail;
			}, delegate(SetupForm form, List<string> messages)
			{
				Pump(300);
				AddLane(form);

				// a click on the new lane: its popup offers Phase Mapping as a fifth option
				Click(form, 100, 200);
				Click(form, 100, 200);
				LaneOptionsDlg laneDlg = Get<LaneOptionsDlg>(form, "_laneOptionsDlg");
				Assert.NotNull(laneDlg);
				// _button5Rect is the fifth option, Phase Mapping. It is pressed at its centre.
				Rectangle option = Get<Rectangle>(laneDlg, "_button5Rect");
				MouseOn(laneDlg, "OnMouseDown", option.X + option.Width / 2, option.Y + option.Height / 2);
				MouseOn(laneDlg, "OnMouseUp", option.X + option.Width / 2, option.Y + option.Height / 2);
				PhaseMappingDlg phaseDlg = Get<PhaseMappingDlg>(form, "_phaseMapDlg");
				Assert.NotNull(phaseDlg);
				// Index 3 and index 5 read back as phases 3 and 5.
				Get<ComboBox[]>(phaseDlg, "_protectedCombos")[0].SelectedIndex = 3;
				Get<ComboBox[]>(phaseDlg, "_permissiveCombos")[0].SelectedIndex = 5;

				Call(form, "SaveBtnClick", new object[] { null });
				Pump(300);
				Assert.Contains("Lane configuration changes saved.", messages);
				PhaseMapGetMsg get = new PhaseMapGetMsg();
				Assert.True(get.Communicate());
				Assert.Equal(3, get.ProtectedPhases[0]);
				Assert.Equal(5, get.PermissivePhases[0]);
				// saved to flash: the virtual sensor's file holds it
				Assert.Contains("Lane0.ProtectedPhase=3", File.ReadAllLines(file));
			});
		}

		[Fact]
		public void ChannelTypeAndOutputSettings_SavedAndReadBack()
		{
			OnSetupForm(2, null, delegate(SetupForm form, List<string> messages)
			{
				Pump(300);
				// Channel Settings (channel 16), then its delay/extend box opens the output settings
				Call(form, "ChannelBtnClick", new object[] { null });
				ChannelDlg channelDlg = Get<ChannelDlg>(form, "_channelDlg");
				Assert.NotNull(channelDlg);
				// "Pulse" reads back as CS_PULSED.
				Get<ComboBox>(channelDlg, "_channelTypeList").SelectedItem = "Pulse";
				// C16 from 30 to 35 mph, then C1 (at most 10 mph) picked in the channel list and C16 again: C1 keeps its speeds
				Get<ComboBox>(channelDlg, "_channelMaxList").SelectedIndex = 7;
				Get<ComboBox>(channelDlg, "_channelMinList").SelectedIndex = 7;
				Channel first = Get<Channel[]>(form, "_channelCfg")[0];
				// Set directly on the configuration. Switching to channel 1 and back must neither
				// rewrite it from C16's lists nor raise the speed message.
				first.MaxSpeed = 10;
				Get<ComboBox>(channelDlg, "_channelList").SelectedIndex = 0;
				Get<ComboBox>(channelDlg, "_channelList").SelectedIndex = 15;
				Assert.Equal(10, first.MaxSpeed);
				Assert.DoesNotContain("Max speed must be greater than min speed.", messages);
				// Started before the click that opens the modal output settings, because that
				// dialog blocks.
				Timer edit = OnModalPopup(delegate(PopupForm popup)
				{
					ChannelOutputSettingsDlg dlg = (ChannelOutputSettingsDlg)popup._control;
					Call(dlg, "DelayChanged", 0, 3, 3.5);
					Call(dlg, "ExtendChanged", 0, 2, 2.0);
					Call(dlg, "DetectorInputChanged", 0, 7, 7.0);
					Call(dlg, "PhaseChanged", 0, 4, 4.0);
				});
				Rectangle box = Get<Rectangle>(channelDlg, "_delayExtendRect");
				MouseOn(channelDlg, "OnMouseUp", box.X + box.Width / 2, box.Y + box.Height / 2);
				edit.Enabled = false;
				// the global output settings: minimum width and pulsed channels' pulse width
				Timer widths = OnModalPopup(delegate(PopupForm popup)
				{
					OutputSettingsDlg output = (OutputSettingsDlg)popup._control;
					Call(output, "MinPulseBoxChanged", 0, 3, 0.3);
					Call(output, "PulsedChanWidthBoxChanged", 0, 4, 0.4);
				});
				Call(form, "OutputSettingsBtnClick", new object[] { null });
				widths.Enabled = false;

				Call(form, "SaveBtnClick", new object[] { null });
				Pump(300);
				Assert.Contains("Configuration changes saved.", messages);
				ChannelConfigGetMsg get = new ChannelConfigGetMsg(15);
				Assert.True(get.Communicate());
				Assert.Equal(3.5, get.Channel.Delay, 1);
				Assert.Equal(2.0, get.Channel.Extend, 1);
				Assert.Equal(7, get.Channel.DetectorInput);
				Assert.Equal(4, get.Channel.Phase);
				Assert.Equal(Channel.ChannelState.CS_PULSED, get.Channel.State);
				// Both pulse widths are read back: 0.3 for the minimum width and 0.4 for pulsed
				// channels.
				foreach (SSXMsg.SystemPulseWidthSubIds type in new SSXMsg.SystemPulseWidthSubIds[] { SSXMsg.SystemPulseWidthSubIds.MIN_PULSE_WIDTH, SSXMsg.SystemPulseWidthSubIds.PULSED_CHANNEL_PULSE_WIDTH })
				{
					SystemPulseWidthGetMsg width = new SystemPulseWidthGetMsg();
					width.PulseType = type;
					Assert.True(width.Communicate());
					Assert.Equal(type == SSXMsg.SystemPulseWidthSubIds.MIN_PULSE_WIDTH ? 0.3 : 0.4, width.PulseWidth, 1);
				}
			});
		}

		[Fact]
		public void ChannelProps_ListTheMappedZonesBesideTheirLabel()
		{
			Channel channel = new Channel();
			channel.MappedZones[0] = true;
			ChannelPropsDlg dlg = new ChannelPropsDlg(channel);
			using (Bitmap drawn = new Bitmap(dlg.Width, dlg.Height))
			{
				dlg.DrawToBitmap(drawn, new Rectangle(0, 0, dlg.Width, dlg.Height));
				// "Z1" in the row of "Zones:" (y 148 to 162), right of it
				int dark = 0;
				for (int x = 67; x < 153; x++)
					for (int y = 148; y < 162; y++)
						if (drawn.GetPixel(x, y).GetBrightness() < 0.3f)
							dark++;
				Assert.True(dark > 10);
			}
			dlg.Dispose();
		}

		[Fact]
		public void Background_FetchedByResetAndShownFromTheContextMenu()
		{
			OnSetupForm(1, null, delegate(SetupForm form, List<string> messages)
			{
				Pump(300);
				// Menu items are keyed by their text, including the '&' accelerator mark.
				Dictionary<string, MenuItem> items = new Dictionary<string, MenuItem>();
				foreach (MenuItem item in Get<ContextMenu>(form, "_contextMenu").MenuItems)
					items[item.Text] = item;
				items["&Reset Background"].PerformClick();
				// The background is fetched in the background, so the test waits for the flag.
				Pump(() => Get<bool>(form, "_backgroundRetrieved"), 30);
				Assert.True(Get<bool>(form, "_backgroundRetrieved"));
				// Resetting fetches the background but does not show it. Only Show Background
				// turns the overlay on.
				Assert.False(Get<bool>(form, "_overlayBlindSpots"));
				items["&Show Background"].PerformClick();
				Assert.True(Get<bool>(form, "_overlayBlindSpots"));
			});
		}

		[Fact]
		public void LaneAddedAndSaved_SavedPathGetMsgReturnsIt()
		{
			OnSetupForm(1, null, delegate(SetupForm form, List<string> messages)
			{
				Pump(300);
				AddLane(form);
				LaneList edit = Get<LaneList>(form, "_editLaneList");
				Assert.Equal(1, edit.Count);
				Lane added = edit.LanesReadOnly[0];

				Call(form, "SaveBtnClick", new object[] { null });
				Pump(300);
				Assert.Contains("Lane configuration changes saved.", messages);

				SavedPathGetMsg get = new SavedPathGetMsg(added.ID);
				Assert.True(get.Communicate());
				Assert.Equal(added.State, get.Lane.State);
				Assert.Equal(added.NodeCount, get.Lane.NodeCount);
				for (int i = 0; i < added.NodeCount; i++)
				{
					// Node positions only need to agree to whole units.
					Assert.Equal(added.Nodes[i].Location.X, get.Lane.Nodes[i].Location.X, 0);
					Assert.Equal(added.Nodes[i].Location.Y, get.Lane.Nodes[i].Location.Y, 0);
				}
			});
		}
	}
}
