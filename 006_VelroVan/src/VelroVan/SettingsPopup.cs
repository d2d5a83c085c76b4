/*
 * Edits one connection as either serial (a COM port text and a baud rate from a fixed list) or
 * network (an IP address and a port), plus a timeout. The serial and network fields sit on the
 * same two rows. ShowTypeControls shows one pair, hides the other and relabels both rows whenever
 * the type combo changes. The constructor fills every field from its arguments, and the read-only
 * properties read the fields back at any time. OK only raises DlgBoxEventNotice with BUTTON_OK;
 * the click handler itself neither checks the values nor closes the popup.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMCommon;

namespace VelroVan
{
	/// <summary>
	/// The rack card tool's port settings: serial (COM port, speed) or network
	/// (IP address, port), and the timeout. OK raises DlgBoxEventNotice.
	/// </summary>
	public class SettingsPopup : BaseDlgBox
	{
		/// <summary>
		/// Hides the base class's event of the same name. OkBtnClick raises only this one, so a
		/// subscriber must attach through a SettingsPopup-typed reference to hear OK.
		/// </summary>
		public new event DlgBoxEvent DlgBoxEventNotice;

		private ComboBox _typeCombo;
		private SSMBaseLabel _portLbl;
		private SSMBaseLabel _speedLbl;
		private SSMBaseLabel _timeoutLbl;
		private TextBox _portBox;
		private ComboBox _speedCombo;
		private TextBox _ipAddressBox;
		private TextBox _ipPortBox;
		private TextBox _timeoutBox;
		private SSMBaseButton _okBtn;

		public SettingsPopup(string type, string comport, string baud, string ipAddress, int port, int timeout)
		{
			Title = SSMMatrixStrings.STR("Settings");
			ShowTitleBar = true;
			UseCloseBtn = false;

			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);

			_typeCombo = new ComboBox();
			_typeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_typeCombo.Items.Add(SSMMatrixStrings.STR("Serial"));
			_typeCombo.Items.Add(SSMMatrixStrings.STR("Network"));
			// The type is compared with the translated "Network" text, the same text the Type
			// property returns. Any other value, null included, selects Serial (index 0).
			_typeCombo.SelectedIndex = (type == SSMMatrixStrings.STR("Network")) ? 1 : 0;
			_typeCombo.Font = font;
			_typeCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(80, 20, 100, 17), true, true, false);
			_typeCombo.SelectedIndexChanged += new EventHandler(TypeComboChanged);
			Controls.Add(_typeCombo);

			// The port and speed labels get no text here; ShowTypeControls sets it, because both
			// rows change meaning with the type. All three labels are drawn in OnPaint.
			_portLbl = new SSMBaseLabel(new Rectangle(5, 45, 75, 16));
			_portLbl.TextFont = new Font("Tahoma", 8, FontStyle.Bold);
			_portLbl.TextColor = Color.Black;
			AddLabel(_portLbl);

			_speedLbl = new SSMBaseLabel(new Rectangle(5, 70, 75, 16));
			_speedLbl.TextFont = new Font("Tahoma", 8, FontStyle.Bold);
			_speedLbl.TextColor = Color.Black;
			AddLabel(_speedLbl);

			_timeoutLbl = new SSMBaseLabel(new Rectangle(5, 95, 75, 16));
			_timeoutLbl.TextFont = new Font("Tahoma", 8, FontStyle.Bold);
			_timeoutLbl.TextColor = Color.Black;
			_timeoutLbl.Text = SSMMatrixStrings.STR("Timeout:");
			AddLabel(_timeoutLbl);

			//serial
			_portBox = new TextBox();
			_portBox.Text = comport;
			_portBox.Font = font;
			_portBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(80, 45, 100, 17), true, true, false);
			Controls.Add(_portBox);

			_speedCombo = new ComboBox();
			_speedCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			// Only the number before the first space is compared, so a baud of "19200" or "19200
			// bps" selects index 1. A null baud, or one matching no entry, keeps 9600 at index 0.
			string[] speeds = { "9600 bps", "19200 bps", "38400 bps", "57600 bps", "115200 bps" };
			_speedCombo.Items.AddRange(speeds);
			_speedCombo.SelectedIndex = 0;
			for (int i = 0; i < speeds.Length; i++)
			{
				if (baud != null && speeds[i].Split(new Char[] { ' ' })[0] == baud.Split(new Char[] { ' ' })[0])
				{
					_speedCombo.SelectedIndex = i;
				}
			}
			_speedCombo.Font = font;
			_speedCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(80, 70, 100, 17), true, true, false);
			Controls.Add(_speedCombo);

			//network
			_ipAddressBox = new TextBox();
			_ipAddressBox.Text = ipAddress;
			_ipAddressBox.Font = font;
			// Uses the same bounds as _portBox, and _ipPortBox below uses those of _speedCombo.
			// ShowTypeControls keeps only one control of each pair visible.
			_ipAddressBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(80, 45, 100, 17), true, true, false);
			Controls.Add(_ipAddressBox);

			_ipPortBox = new TextBox();
			_ipPortBox.Text = port.ToString();
			_ipPortBox.Font = font;
			_ipPortBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(80, 70, 100, 17), true, true, false);
			Controls.Add(_ipPortBox);

			_timeoutBox = new TextBox();
			_timeoutBox.Text = timeout.ToString();
			_timeoutBox.Font = font;
			_timeoutBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(80, 95, 100, 17), true, true, false);
			Controls.Add(_timeoutBox);

			_okBtn = new SSMBaseButton();
			_okBtn.Text = SSMMatrixStrings.STR("OK");
			_okBtn.Font = font;
			_okBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(68, 122, 54, 17), true, true, false);
			_okBtn.BackColor = MatrixColors._DefaultControls;
			_okBtn.Click += new EventHandler(OkBtnClick);
			Controls.Add(_okBtn);

			// Must run after every field and label exists, since it sets their visibility and the
			// label texts.
			ShowTypeControls();

			Width = BaseGlobals.MultiAdjust(190, true, true);
			Height = BaseGlobals.MultiAdjust(147, true, true);
			DragAbility = DragState.disabled;
		}

		public string Type
		{
			// Returns the shown, translated text rather than an index; the constructor always
			// selects an item.
			get { return (string)_typeCombo.SelectedItem; }
		}

		public string COMPortStr
		{
			get { return _portBox.Text; }
		}

		/// <summary>
		/// Includes the unit, so this returns "38400 bps", not a bare number.
		/// </summary>
		public string SpeedStr
		{
			get { return (string)_speedCombo.SelectedItem; }
		}

		public string IPAddress
		{
			get { return _ipAddressBox.Text; }
		}

		public int IPPort
		{
			get
			{
				int port;
				// "10001" gives 10001, while empty or non-numeric text gives 0. There is no range
				// check, so "-5" comes back as -5.
				if (!Int32.TryParse(_ipPortBox.Text, out port))
					port = 0;
				return port;
			}
		}

		public int Timeout
		{
			get
			{
				int timeout;
				if (!Int32.TryParse(_timeoutBox.Text, out timeout))
					timeout = 0;
				return timeout;
			}
		}

		/// <summary>
		/// Shows the serial or the network fields, as the type says
		/// </summary>
		private void ShowTypeControls()
		{
			// Index 0 is Serial, as added in the constructor.
			bool serial = (_typeCombo.SelectedIndex == 0);
			_portBox.Visible = serial;
			_speedCombo.Visible = serial;
			_ipAddressBox.Visible = !serial;
			_ipPortBox.Visible = !serial;
			if (serial)
			{
				_portLbl.Text = SSMMatrixStrings.STR("Port:");
				_speedLbl.Text = SSMMatrixStrings.STR("Speed:");
			}
			else
			{
				_portLbl.Text = SSMMatrixStrings.STR("IP Address:");
				_speedLbl.Text = SSMMatrixStrings.STR("IP Port:");
			}
			// Forces a repaint so OnPaint redraws the labels with their new text.
			Invalidate();
		}

		private void TypeComboChanged(object sender, EventArgs e)
		{
			ShowTypeControls();
		}

		private void OkBtnClick(object sender, EventArgs e)
		{
			if (DlgBoxEventNotice != null)
			{
				DlgBoxEventNotice(this, DlgBoxResult.BUTTON_OK);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The labels are drawn into the inherited _bitmap before base.OnPaint runs. The
			// Graphics wrapping it is released afterwards.
			Graphics g = Graphics.FromImage(_bitmap);
			_portLbl.OnDraw(g, false);
			_speedLbl.OnDraw(g, false);
			_timeoutLbl.OnDraw(g, false);
			base.OnPaint(e);
			g.Dispose();
		}
	}
}
