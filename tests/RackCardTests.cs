using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using Matrix;
using SSMXProtocol;
using VelroVan;
using Xunit;
using static Tests.TestSupport;

namespace Tests
{
	/// <summary>
	/// The Rack Card Tools (the Tools tile when no sensor is connected) on the rack-card
	/// stand-in (stubs/rackcard) over TCP, driven through the form's own click handlers.
	/// Needs a display: run under xvfb-run.
	/// </summary>
	public class RackCardTests
	{
		/// <summary>
		/// Subkey under RegistryBaseKeyName that holds the form's own port settings.
		/// </summary>
		private const string KEY = "Tools\\RackCard";

		/// <summary>
		/// Runs once, before any test in this class reads BaseGlobals.
		/// </summary>
		static RackCardTests()
		{
			BaseGlobals.InitBaseGlobals();
		}

		/// <summary>
		/// The form's port settings in the registry, as its settings popup saves them
		/// </summary>
		private static void SaveNetworkSettings(int port)
		{
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			// 0x80000001 is HKEY_CURRENT_USER's handle value in the Win32 registry API.
			registry.SetString(0x80000001, SSXDriver.RegistryBaseKeyName + KEY, "Type", "Network");
			registry.SetString(0x80000001, SSXDriver.RegistryBaseKeyName + KEY, "IP_Address", "127.0.0.1");
			registry.SetInt(0x80000001, SSXDriver.RegistryBaseKeyName + KEY, "IP_Port", port);
			registry.SetInt(0x80000001, SSXDriver.RegistryBaseKeyName + KEY, "Timeout", 300);
		}

		/// <summary>
		/// The home page's Tools tile clicked when no sensor is connected; the form starts on the program's
		/// virtual link (its network settings 10.1.2.3:10001)
		/// </summary>
		private static RackCardForm OpenRackCardForm(out HomepageForm home)
		{
			// Closes any port another test left open, so the form starts unconnected.
			SSXDriver.ClosePort();
			SSXDriver.ClearSensors();	// no sensor listed either: one left by another test's connect changes the search's messages
			Form none = null;
			home = new HomepageForm(ref none, new Point(0, 0), false, false, false);
			home.DoSplash = false;	// the home page's panels are not laid out: the form is not shown
			// These are the link values the search test expects to be restored once the form
			// closes.
			SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.SIMULATOR;
			SSMXProtocol.TelreRio.IpAddress = "10.1.2.3";
			SSMXProtocol.TelreRio.IpPort = 10001;
			Control tile = (Control)Get(home, "_toolsPanel");
			// A point inside the tile, 5 pixels in from its top-right corner.
			Click(tile, tile.Width - 5, 5);
			RackCardForm form = OpenForm<RackCardForm>();
			Assert.NotNull(form);
			return form;
		}

		private static void Close(RackCardForm form, HomepageForm home)
		{
			form.Close();
			// Stops the home form's communication job before the form is disposed.
			home._commJob.SystemExit();
			home.Dispose();
		}

		/// <summary>
		/// A click on a row of the device list, as DeviceView reports it
		/// </summary>
		private static void SelectRow(RackCardForm form, int row)
		{
			DeviceView view = (DeviceView)Get(form, "_deviceView");
			// RowSelected is set first, so the view and the handler agree on which row is chosen.
			view.RowSelected = row;
			Call(form, "DeviceViewRowSelectedChange", view, 0, row, new ArrayList());
		}

		/// <summary>
		/// Runs test(form) on the tools' form opened on the rack-card stand-in, its port opened over TCP; then
		/// closes the form and the stand-in.
		/// </summary>
		private static void OnStandIn(Action<RackCardForm> test)
		{
			int port = FreePort();
			Process standIn = StartStandIn("RackCardStandIn.exe", port.ToString());
			RackCardForm form = null;
			HomepageForm home = null;
			try
			{
				SaveNetworkSettings(port);
				form = OpenRackCardForm(out home);
				Call(form, "OpenCloseBtnClick", null, EventArgs.Empty);
				Assert.True(SSXDriver.IsOpen);
				test(form);
			}
			finally
			{
				// If opening failed, form is null and there is nothing to close.
				if (form != null)
				{
					Close(form, home);
				}
				standIn.Kill();
			}
		}

		[Fact]
		public void SearchThroughTheStandInListsItsRackCards()
		{
			OnStandIn(delegate(RackCardForm form)
			{
				Assert.Equal(WxCommunication.CommType.INTERNET, SSMXProtocol.TelreRio.CommunicationType);

				Call(form, "SearchBtnClick", null, EventArgs.Empty);
				// The search runs on its own thread, and the field is null again once it ends. The
				// assert below tells a finished search from a pump that gave up.
				Pump(delegate { return Get(form, "_searchThread") == null; }, 60);
				Assert.Null(Get(form, "_searchThread"));

				// the broadcast row, then the three rack cards; the Click! module that is not one is left out
				Assert.Equal(new object[] { 0x00FFFFFF, 5001, 5002, 5003 }, ((ArrayList)Get(form, "_idList")).ToArray());
				DeviceView.ColumnStruct[] columns = (DeviceView.ColumnStruct[])Get(form, "_columns");
				Assert.Equal(new object[] { "All Rack Cards", "Click! 114 Rack Card", "Click! 112 Rack Card", "Click! 104 Rack Card" },
					columns[1]._strings.ToArray());
				// Row 2 is card 5002. Its location is in column 3, and its version is at the same
				// index in _versionList.
				Assert.Equal("Cabinet slot 2", columns[3]._strings[2]);
				Assert.Equal("V1.03.0", ((ArrayList)Get(form, "_versionList"))[2]);

				// a card chosen from the list: its failsafe is read (no output data yet)
				SelectRow(form, 2);
				// No output data has reached the card yet. The output test shows the failsafe
				// reading OK after outputs are sent.
				Assert.Equal("Timeout (No data)", ((ArrayList)Get(form, "_failsafeList"))[2]);
			});
			// closed: the program's own link settings are back
			Assert.False(SSXDriver.IsOpen);
			Assert.Equal(WxCommunication.CommType.SIMULATOR, SSMXProtocol.TelreRio.CommunicationType);
			Assert.Equal("10.1.2.3", SSMXProtocol.TelreRio.IpAddress);
			Assert.Equal(10001, SSMXProtocol.TelreRio.IpPort);
		}

		[Fact]
		public void OutputTestSetsTheOutputsTheNextStateRequestReturns()
		{
			OnStandIn(delegate(RackCardForm form)
			{
				// "All Rack Cards", the Channel Outputs switch on, channels 1, 3 and 9 checked: no error logged
				SelectRow(form, 0);
				OnOffSwitch outputSwitch = (OnOffSwitch)Get(form, "_outputSwitch");
				Call(outputSwitch, "SwitchMouseDown", outputSwitch, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				Assert.True(outputSwitch.SwitchState);
				int errors = SSXDriver.Errors.ErrorCount;
				// Row 0, the broadcast row, is selected, so these clicks go to every card.
				foreach (string box in new string[] { "_chan9Checkbox", "_chan1Checkbox", "_chan3Checkbox" })
				{
					SSMBaseCheckBox checkBox = (SSMBaseCheckBox)Get(form, box);
					Call(checkBox, "OnClick", EventArgs.Empty);
				}
				Assert.Equal(errors, SSXDriver.Errors.ErrorCount);

				// the next output state request to a card returns them (the heartbeat's pair of messages)
				ContactClosureOutputStateRequestMsg request = new ContactClosureOutputStateRequestMsg();
				// One card is addressed here, not the broadcast ID, so the reply's SourceID can be
				// checked.
				request.RequestPacket.Header.DestID = 5002;
				request.Mode = SSXMsg.MsgMode.send;
				Assert.True(request.Communicate());
				// The state request is sent on its own. The result is then received as a separate
				// message in recv mode.
				Z4ContactClosureOutputStateResultMsg result = new Z4ContactClosureOutputStateResultMsg();
				result.Mode = SSXMsg.MsgMode.recv;
				Assert.True(result.Communicate(), "state: error " + SSXDriver.LastError);
				Assert.Equal(5002, result.ResponsePacket.Header.SourceID);
				Assert.Equal(0x05, result.ContactClosureStates);

				// the card gets output data, so its failsafe is OK
				ClickFailsafeGetMsg failsafe = new ClickFailsafeGetMsg();
				failsafe.RequestPacket.Header.DestID = 5002;
				Assert.True(failsafe.Communicate());
				Assert.Equal("OK", failsafe.Failsafe);
			});
		}

		[Fact]
		public void SettingsPopupSettingsAreSavedAndReadBack()
		{
			HomepageForm home;
			RackCardForm form = OpenRackCardForm(out home);
			// The zoom is raised only while the popup is built and restored right after. The
			// finally restores it again if the click throws.
			double zoom = BaseGlobals.ZoomFactor;
			try
			{
				// at 2x the popup holds its fields and OK
				BaseGlobals.ZoomFactor = 2;
				Call(form, "SettingsButtonClick", null, EventArgs.Empty);
				BaseGlobals.ZoomFactor = zoom;
				SettingsPopup popup = (SettingsPopup)Get(form, "_settingsPopup");
				Assert.NotNull(popup);
				// At 2x the OK button has to stay inside the popup's client area.
				Assert.True(popup.ClientRectangle.Contains(((Control)Get(popup, "_okBtn")).Bounds));
				((ComboBox)Get(popup, "_typeCombo")).SelectedIndex = 1;
				((TextBox)Get(popup, "_portBox")).Text = "COM3";
				((ComboBox)Get(popup, "_speedCombo")).SelectedIndex = 2;
				((TextBox)Get(popup, "_ipAddressBox")).Text = "192.168.1.40";
				((TextBox)Get(popup, "_ipPortBox")).Text = "10456";
				((TextBox)Get(popup, "_timeoutBox")).Text = "750";
				Call(popup, "OkBtnClick", null, EventArgs.Empty);
				// OK applies the settings and drops the popup, without a connect.
				Assert.Null(Get(form, "_settingsPopup"));
				Assert.Equal(WxCommunication.CommType.INTERNET, SSMXProtocol.TelreRio.CommunicationType);
				Assert.Equal("192.168.1.40", SSMXProtocol.TelreRio.IpAddress);
				Assert.Equal(750, SSMXProtocol.TelreRio.IpTimeout);
			}
			finally
			{
				BaseGlobals.ZoomFactor = zoom;
				Close(form, home);
			}
			// Closing the form puts the program's own link type back. The saved values stay in the
			// registry.
			Assert.Equal(WxCommunication.CommType.SIMULATOR, SSMXProtocol.TelreRio.CommunicationType);

			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			Assert.Equal("Network", registry.GetString(0x80000001, SSXDriver.RegistryBaseKeyName + KEY, "Type"));
			Assert.Equal("COM3", registry.GetString(0x80000001, SSXDriver.RegistryBaseKeyName + KEY, "Port"));
			// Speed index 2 is saved as its text, "38400 bps". Type index 1 is saved as "Network".
			Assert.Equal("38400 bps", registry.GetString(0x80000001, SSXDriver.RegistryBaseKeyName + KEY, "Baud"));
			Assert.Equal("192.168.1.40", registry.GetString(0x80000001, SSXDriver.RegistryBaseKeyName + KEY, "IP_Address"));
			Assert.Equal(10456, registry.GetInt(0x80000001, SSXDriver.RegistryBaseKeyName + KEY, "IP_Port"));
			Assert.Equal(750, registry.GetInt(0x80000001, SSXDriver.RegistryBaseKeyName + KEY, "Timeout"));

			// the next time the tools open, the popup shows them
			form = OpenRackCardForm(out home);
			try
			{
				Call(form, "SettingsButtonClick", null, EventArgs.Empty);
				SettingsPopup popup = (SettingsPopup)Get(form, "_settingsPopup");
				Assert.Equal("Network", popup.Type);
				Assert.Equal("COM3", popup.COMPortStr);
				Assert.Equal("38400 bps", popup.SpeedStr);
				Assert.Equal("192.168.1.40", popup.IPAddress);
				Assert.Equal(10456, popup.IPPort);
				Assert.Equal(750, popup.Timeout);
			}
			finally
			{
				Close(form, home);
			}
		}
	}
}
