/*
 * A popup dialog that edits one Channel: its AND/OR logic, which enabled zones it maps, its
 * channel type, its inverted flag and its min/max speed filters. The constructor builds the combo
 * boxes and labels, counts the enabled zones, and sizes the dialog from that count. OnPaint then
 * draws the zone LEDs and the parameter text into the inherited _bitmap, and it records each
 * zone's clickable rectangle as it goes. OnMouseDown marks a press and OnMouseUp acts on the
 * release, so zone clicks only work after at least one paint has filled _zoneRect. Edits are
 * written to the stored _channel and announced through ChannelChanged, and ChangeChannel points
 * the whole dialog at another channel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LorvoRa;
using SSMCommon;
using SSMXProtocol;

namespace VelroVan {
	/// <summary>
	/// Summary description for ChannelDlg
	/// </summary>
	public class ChannelDlg : BaseDlgBox {
		/// <summary>
		/// Locations of Matrix BaseDlgBox items.
		/// </summary>
		private enum eLocation : int {
			/// <summary>
			/// Fixed pixel positions that are cast to int where they are used; for example,
			/// CHANNEL_TYPE_MIN_X sets the left edge of the channel-type combo.
			/// </summary>
			CHANNEL_TYPE_MIN_X	= 20,
			CHANNEL_TYPE_MIN_Y	= 44,
			CHANNEL_MIN_SPEED_X = 30,
			CHANNEL_MIN_SPEED_Y = 75,
			TEXT_LABEL_HEIGHT	= 15
		};

		private Font _font;
		/// <summary>
		/// Hit area of the delay/extend block in adjusted (MultiAdjust) coordinates, which match
		/// mouse coordinates. It is used both for hit testing and for shading the block while it is
		/// pressed.
		/// </summary>
		private Rectangle _delayExtendRect;
		/// <summary>
		/// True from a mouse-down inside _delayExtendRect until the next mouse-up; OnPaint shades
		/// the block while it is set.
		/// </summary>
		private bool _dePressed;
		private Icon _greenLedIcon;
		private Icon _grayLedIcon;
		private Channel _channel;
		private Zone[] _zoneCfg;
		/// <summary>
		/// Number of zones that are non-null and not ZS_DISABLED, counted once at construction; it
		/// fixes the length of _zoneRect.
		/// </summary>
		private int _enabledZones;
		/// <summary>
		/// Extra dialog width for the zone area, at 14 pixels per column over two rows; the
		/// delay/extend/DI/phase labels are shifted right by this amount.
		/// </summary>
		private int _zoneOffset;
		/// <summary>
		/// Indexed by the ordinal of an enabled zone, not by its position in _zoneCfg; the entries
		/// are filled in by OnPaint.
		/// </summary>
		private Rectangle[] _zoneRect;
		/// <summary>
		/// Ordinal of the enabled zone under a mouse-down, or -1 when no zone is pressed.
		/// </summary>
		private int _zonePressed;
		private SSMBaseCheckBox _chanInvertCB;
		private SSMBaseLabel _andLbl, _orLbl, _naLbl, _delayLbl, _extendLbl, _diLbl, _phaseLbl, _delayDataLbl, _extendDataLbl, _diDataLbl, _phaseDataLbl, _chanTypeLbl, _chanInvertLbl, _chanMinLbl, _chanMaxLbl;
		private ComboBox _channelList, _channelTypeList, _channelMaxList, _channelMinList;

		// The ChannelDlg is custom-drawn to accommodate the variable number of zone icons.
		public delegate void ChannelDlgEvent(object sender, int channel);
		/// <summary>
		/// Raised with the channel ID whenever the mouse is released inside the delay/extend
		/// rectangle.
		/// </summary>
		public event ChannelDlgEvent ShowExtendDelay;
		/// <summary>
		/// Raised after a change to the logic, to a zone mapping or to the channel type.
		/// </summary>
		public event ChannelDlgEvent ChannelChanged;
		/// <summary>
		/// Raised with the newly selected index of the channel combo, which equals the zero-based
		/// channel ID.
		/// </summary>
		public event ChannelDlgEvent SelectChannel;

		/// <summary>
		/// These follow the order of the items added to _channelTypeList (Normal, Counting, Pulse);
		/// ChangeChannel uses the same 0/1/2 meaning.
		/// </summary>
		private const int CHANNEL_TYPE_INDEX_NORMAL = 0;
		private const int CHANNEL_TYPE_INDEX_COUNTING = 1;
		private const int CHANNEL_TYPE_INDEX_PULSED = 2;

		/// <summary>
		/// Speed values in mph, stored at the combo item index minus one because item 0 is "None".
		/// The min list holds 0..30 and the max list holds 5..35, each in steps of 5, so there are
		/// seven values per list.
		/// </summary>
		private List<int> _channelMinSpeedList;
		private List<int> _channelMaxSpeedList;
		private const int _minMinSpeed = 0;
		private const int _maxMinSpeed = 30;
		private const int _minMaxSpeed = 5;
		private const int _maxMaxSpeed = 35;
		private const int _speedStep = 5;
		private const string milesPerHour = "mph";
		private const string kmPerHour = "kph";
		/// <summary>
		/// Used for display only, and the stored speeds stay in mph steps. For example, 35 mph
		/// becomes 56.33, which is shown as "56 kph".
		/// </summary>
		private const double convertMphToKph = 1.60934;
		/// <summary>
		/// Last accepted indices, used to put back a min/max pick that fails the cross-check.
		/// </summary>
		private int _prevMaxSelectedIndex, _prevMinSelectedIndex;
		private bool _supportsInvertChannel;
		private BaseForm _parent;

		/// <summary>
		/// Default constructor
		/// </summary>
		public ChannelDlg (ref Channel channel, Zone[] zoneCfg, BaseForm parent) {
			_font = new Font ("Tahoma", 8, FontStyle.Bold);
			_channel = channel;
			_zoneCfg = zoneCfg;		
			_zonePressed = -1;
			_parent = parent;

			// Load the Zone LED icons.
			Assembly assembly = Assembly.GetExecutingAssembly ();

			// Both LED icons come from embedded resources and are requested at 9x10.
			Stream imageStream = assembly.GetManifestResourceStream ("VelroVan.SetupJob.Graphics.tinyGreenLED.ico");
			_greenLedIcon = new Icon (imageStream, 9, 10);
			assembly = Assembly.GetExecutingAssembly ();
			imageStream = assembly.GetManifestResourceStream ("VelroVan.SetupJob.Graphics.tinyGrayLED.ico");
			_grayLedIcon = new Icon (imageStream, 9, 10);

			// Setup the BaseDlgBox.
			BorderStyle = DlgBorderStyle.Single;
			BorderColor = Color.Gray;
			this.BackColor = MatrixColors._PopupDlgBackground;
			DragAbility = DragState.DragLocationMax;
	
			// This flag is read once here, whereas OnPaint queries ChannelSpeedFilters on every
			// paint.
			_supportsInvertChannel = SSXDriver.CurrentSensor.Supports.InvertedChannel;

			// Determine how many zones are enabled
			_enabledZones = 0;
			// This uses the same enabled test as OnPaint and OnMouseUp, and the three must agree
			// for zone ordinals to line up.
			for (int i = 0; i < _zoneCfg.Length; i++) {
				if ((_zoneCfg[i] != null) && (_zoneCfg[i].State != Zone.ZoneState.ZS_DISABLED)) {
					_enabledZones++;
				}
			}

			// Calculate the zone offset.  This will add more width to accommodate the additional zones.
			_zoneOffset = (int) Math.Ceiling(_enabledZones / 2.0) * 14;

			// Create the rectangles so we can check for mouseclicks
			_zoneRect = new Rectangle[_enabledZones];

			// At a minimum we need to show 2 rows of zones.  The edit box will always be offset by this amount.
			if (_zoneOffset == 0) {
				// This applies only when no zone is enabled, which leaves room for the N/A label.
				// A single enabled zone still gives an offset of 14.
				_zoneOffset = 28;
			}

			// Force the Delay/Extend clickable area and width of the window to be shifted
			_delayExtendRect = (new Rectangle (48 + _zoneOffset, 2, 70, 40)).MultiAdjust (true, true);
			
			#region Channels
			/***************************************************************
					Create the Channel number combo box
			***************************************************************/
			_channelList = new ComboBox ();

			// Set the size and location
			_channelList.Font = (new Font ("Tahoma", 7, FontStyle.Bold)).MultiAdjust ();
			_channelList.Bounds = (new Rectangle (1, 3, 29, 40)).MultiAdjust (true, true);
			// Widened after MultiAdjust, so the extra 15 pixels are not scaled.
			_channelList.Width = _channelList.Width + 15;

			// Add the channels to the list
			for (int i = 0; i < SSXDriver._channelCfg.Length; i++) {

				// There is one item per _channelCfg entry, labelled C1, C2 and so on, so an item's
				// index equals its zero-based channel ID.
				_channelList.Items.Add (SSMMatrixStrings.STR ("C") + (i + 1));
			}// End of "for all channels"

			// Set before the handler is attached, so the initial selection does not raise
			// SelectChannel.
			_channelList.SelectedIndex = channel.ID;
			_channelList.SelectedIndexChanged += new EventHandler (ChannelCboSelectedIndexChanged);
			
			this.Controls.Add (_channelList);
			_channelList.DropDownStyle = ComboBoxStyle.DropDownList;

			// Always leave this visible...regardless of the size of the form
			_channelList.Visible = true;
			#endregion

			/***************************************************************
				Create the text-labels
			***************************************************************/
			// Bold Tahoma-8 Font
			Font fillerFont = new Font ("Tahoma", 8, FontStyle.Bold);
			Font smallFont	= new Font ("Tahoma", 6, FontStyle.Bold);

			// AND and OR buttons
			_andLbl						= new SSMBaseLabel (new Rectangle (2, 21, 23, 10));
			// The AND and OR labels are stacked on top of each other. OnMouseDown hit-tests their
			// TextRect, and OnPaint highlights whichever one matches _channel.Logic.
			_andLbl.TextFont			= smallFont;
			_andLbl.TextColor			= Color.Black;
			_andLbl.TextAlign			= SSMBaseLabel.Alignment.CenterCenter;
			_andLbl.Text				= SSMMatrixStrings.STR ("AND");
			_andLbl.RectColor			= MatrixColors._AndOrLabelBackground;
			_andLbl.BackColor			= Color.Lime;
			AddLabel (_andLbl);

			_orLbl = new SSMBaseLabel (new Rectangle (2, 31, 23, 10));
			_orLbl.TextFont				= smallFont;
			_orLbl.TextColor			= Color.Black;
			_orLbl.TextAlign			= SSMBaseLabel.Alignment.CenterCenter;
			_orLbl.Text					= SSMMatrixStrings.STR ("OR");
			_orLbl.RectColor			= MatrixColors._AndOrLabelBackground;
			_orLbl.BackColor			= Color.Lime;
			AddLabel (_orLbl);

			// N/A reference
			_naLbl				= new SSMBaseLabel (new Rectangle (43, 2, 28, 41));
			// Drawn by OnPaint only when there are no enabled zones.
			_naLbl.TextFont		= fillerFont;
			_naLbl.TextColor	= Color.Red;
			_naLbl.TextAlign	= SSMBaseLabel.Alignment.MiddleCenter;
			_naLbl.Text			= SSMMatrixStrings.STR ("N/A");
			AddLabel (_naLbl);

			// Data labels
			Font smallFont7 = new Font ("Tahoma", 7, FontStyle.Bold);

			// Delay
			_delayLbl					= new SSMBaseLabel (new Rectangle (46 + _zoneOffset, 4, 28, 10));
			// The delay/extend/DI/phase labels are not passed to AddLabel; OnPaint sets their text
			// and draws them on every paint.
			_delayLbl.TextFont			= smallFont7;
			_delayLbl.TextColor			= Color.Black;
			_delayLbl.TextAlign			= SSMBaseLabel.Alignment.TopRight;
			_delayLbl.Text				= SSMMatrixStrings.STR ("D") + " = ";

			_delayDataLbl				= new SSMBaseLabel (new Rectangle (74 + _zoneOffset, 4, 45, 10));
			_delayDataLbl.TextFont		= smallFont7;
			_delayDataLbl.TextColor		= Color.Black;
			_delayDataLbl.TextAlign		= SSMBaseLabel.Alignment.TopLeft;
			_delayDataLbl.Text			= "0.0";

			// Extend
			_extendLbl					= new SSMBaseLabel (new Rectangle (46 + _zoneOffset, 13, 28, 10));
			_extendLbl.TextFont			= smallFont7;
			_extendLbl.TextColor		= Color.Black;
			_extendLbl.TextAlign		= SSMBaseLabel.Alignment.TopRight;
			_extendLbl.Text				= SSMMatrixStrings.STR ("E") + " = ";

			_extendDataLbl				= new SSMBaseLabel (new Rectangle (74 + _zoneOffset, 13, 45, 10));
			_extendDataLbl.TextFont		= smallFont7;
			_extendDataLbl.TextColor	= Color.Black;
			_extendDataLbl.TextAlign	= SSMBaseLabel.Alignment.TopLeft;
			_extendDataLbl.Text			= "0.0";

			// Digi Line
			_diLbl						= new SSMBaseLabel (new Rectangle (46 + _zoneOffset, 23, 28, 10));
			_diLbl.TextFont				= smallFont7;
			_diLbl.TextColor			= Color.Black;
			_diLbl.TextAlign			= SSMBaseLabel.Alignment.TopRight;
			_diLbl.Text					= SSMMatrixStrings.STR ("DI") + " = ";

			_diDataLbl					= new SSMBaseLabel (new Rectangle (74 + _zoneOffset, 23, 28, 10));
			_diDataLbl.TextFont			= smallFont7;
			_diDataLbl.TextColor		= Color.Black;
			_diDataLbl.TextAlign		= SSMBaseLabel.Alignment.TopLeft;
			_diDataLbl.Text				= "--";

			// Phase
			_phaseLbl					= new SSMBaseLabel (new Rectangle (46 + _zoneOffset, 32, 28, 10));
			_phaseLbl.TextFont			= smallFont7;
			_phaseLbl.TextColor			= Color.Black;
			_phaseLbl.TextAlign			= SSMBaseLabel.Alignment.TopRight;
			_phaseLbl.Text				= SSMMatrixStrings.STR ("Φ") + " = ";

			_phaseDataLbl				= new SSMBaseLabel (new Rectangle (74 + _zoneOffset, 32, 28, 10));
			_phaseDataLbl.TextFont		= smallFont7;
			_phaseDataLbl.TextColor		= Color.Black;
			_phaseDataLbl.TextAlign		= SSMBaseLabel.Alignment.TopLeft;
			_phaseDataLbl.Text			= "--";

			// Invert Channel
			_chanInvertLbl				= new SSMBaseLabel (new Rectangle (100, 45, 78, 15));
			_chanInvertLbl.TextFont		= smallFont7;
			_chanInvertLbl.TextColor	= Color.Black;
			_chanInvertLbl.TextAlign	= SSMBaseLabel.Alignment.TopLeft;
			_chanInvertLbl.Text			= SSMMatrixStrings.STR ("Invert");
			AddLabel (_chanInvertLbl);

			// Max Speed
			_chanMaxLbl					= new SSMBaseLabel (new Rectangle (82, 75, 56, 15));
			_chanMaxLbl.TextFont		= smallFont7;
			_chanMaxLbl.TextColor		= Color.Black;
			_chanMaxLbl.TextAlign		= SSMBaseLabel.Alignment.MiddleCenter;
			_chanMaxLbl.Text			= SSMMatrixStrings.STR ("Max Speed");
			AddLabel (_chanMaxLbl);

			// Max Speed Selection
			_channelMaxList = new ComboBox();
			_channelMaxList.Font = (new Font("Tahoma", 7, FontStyle.Bold)).MultiAdjust();
			_channelMaxList.Bounds = (new Rectangle(90, 90, _maxMaxSpeed, _maxMinSpeed )).MultiAdjust(true, true);
			_channelMaxList.Width = _channelMaxList.Width + 15;
			// The handler is attached before the initial selection below is set, so that
			// assignment already runs ChannelMaxSelectedIndexChanged.
			_channelMaxList.SelectedIndexChanged += new EventHandler(ChannelMaxSelectedIndexChanged);
			_channelMaxList.Items.Add(SSMMatrixStrings.STR("None"));
			_channelMaxSpeedList = new List<int>();
			// This adds 5, 10, ..., 35, giving seven speed items after "None" for a total of
			// eight.
			for (int i = _minMaxSpeed; i <= _maxMaxSpeed; i += _speedStep) {
				_channelMaxSpeedList.Add(i);
				if (SSXDriver.CurrentSensor.Settings.Units == MeasurementUnits.US) {
					_channelMaxList.Items.Add(i + " " + milesPerHour);
				} else {
					double temp = i * convertMphToKph;
					_channelMaxList.Items.Add(temp.ToString("F0") + " " + kmPerHour);
				}
			}
			this.Controls.Add(_channelMaxList);
			_channelMaxList.DropDownStyle = ComboBoxStyle.DropDownList;
			// The combo is hidden on sensors without speed filters, but it is still created and
			// still selected from the channel.
			if (SSXDriver.CurrentSensor.Supports.ChannelSpeedFilters) {
				_channelMaxList.Visible = true;
			} else {
				_channelMaxList.Visible = false;
			}

			// Min Speed
			_chanMinLbl					= new SSMBaseLabel (new Rectangle (22, 75, 55, 15));
			_chanMinLbl.TextFont		= smallFont7;
			_chanMinLbl.TextColor		= Color.Black;
			_chanMinLbl.TextAlign		= SSMBaseLabel.Alignment.MiddleCenter;
			_chanMinLbl.Text			= SSMMatrixStrings.STR ("Min Speed");
			AddLabel (_chanMinLbl);

			// Min Speed Selection
			_channelMinList = new ComboBox();
			_channelMinList.Font = (new Font("Tahoma", 7, FontStyle.Bold)).MultiAdjust();
			_channelMinList.Bounds = (new Rectangle(_maxMinSpeed, 90, _maxMaxSpeed, _maxMinSpeed)).MultiAdjust(true, true);
			_channelMinList.Width = _channelMinList.Width + 15;
			_channelMinList.SelectedIndexChanged += new EventHandler(ChannelMinSelectedIndexChanged);
			_channelMinList.Items.Add(SSMMatrixStrings.STR("None"));
			_channelMinSpeedList = new List<int>();
			// This adds 0, 5, ..., 30, giving seven speed items after "None".
			for (int i = _minMinSpeed; i <= _maxMinSpeed; i += _speedStep) {
				_channelMinSpeedList.Add(i);
				if (SSXDriver.CurrentSensor.Settings.Units == MeasurementUnits.US) {
					_channelMinList.Items.Add(i + " " + milesPerHour);
				} else {
					double temp = i * convertMphToKph;
					_channelMinList.Items.Add(temp.ToString("F0") + " " + kmPerHour);
				}
			}
			this.Controls.Add(_channelMinList);
			_channelMinList.DropDownStyle = ComboBoxStyle.DropDownList;
			if (SSXDriver.CurrentSensor.Supports.ChannelSpeedFilters) {
				_channelMinList.Visible = true;
			} else {
				_channelMinList.Visible = false;
			}

			// Set the speed selections based on what we read from the controller.
			if (channel.MaxSpeed == -1f) {
				_channelMaxList.SelectedIndex = 0;
			} else {
				// Integer division snaps the speed to a step. For example, MaxSpeed 20 gives
				// (20-5)/5+1 = 4, which is "20 mph", and 22 also gives 4. Because the handler is
				// already attached, this assignment writes the snapped value back into MaxSpeed.
				_channelMaxList.SelectedIndex = ((int)channel.MaxSpeed - _minMaxSpeed) / _speedStep + 1;
			}
			if (channel.MinSpeed == -1f) {
				_channelMinList.SelectedIndex = 0;
			} else {
				// For example, MinSpeed 20 gives (20-0)/5+1 = 5. Setting this runs the min
				// handler, and when both lists hold speeds, the min/max cross-check runs too.
				_channelMinList.SelectedIndex = ((int)channel.MinSpeed - _minMinSpeed) / _speedStep + 1;
			}
			// Recorded so that a rejected pick later reverts to these indices.
			_prevMinSelectedIndex = _channelMinList.SelectedIndex;
			_prevMaxSelectedIndex = _channelMaxList.SelectedIndex;

			// Invert Channel
			_chanInvertCB = new SSMBaseCheckBox ((uint) BaseCheckBoxOptions.CustomDrawChecked);
			_chanInvertCB.Text = "";
			_chanInvertCB.Bounds = (new Rectangle (110, 59, 12, 16)).MultiAdjust (true, true);
			_chanInvertCB.TextBounds = _chanInvertCB.Bounds;
			_chanInvertCB.BackColor = MatrixColors._PopupDlgBackground;
			_chanInvertCB.Font = smallFont7;
			// Reset here and then loaded from _channel.Inverted by the ChangeChannel call below.
			_chanInvertCB.Checked = false;
			_chanInvertCB.Click += new EventHandler (InvertChanClick);
			this.Controls.Add (_chanInvertCB);
			if (!_supportsInvertChannel) {
				_chanInvertCB.Hide ();
			}

			// Create the channel type dropdown box
			_chanTypeLbl					= new SSMBaseLabel (new Rectangle (22, 45, 78, (int) eLocation.TEXT_LABEL_HEIGHT));
			_chanTypeLbl.TextFont			= smallFont7;
			_chanTypeLbl.TextColor			= Color.Black;
			_chanTypeLbl.TextAlign			= SSMBaseLabel.Alignment.TopLeft;
			_chanTypeLbl.Text				= SSMMatrixStrings.STR ("Channel Type");

			_channelTypeList = new ComboBox();
			_channelTypeList.Font = (new Font("Tahoma", 7, FontStyle.Bold)).MultiAdjust();
			_channelTypeList.Bounds = (new Rectangle((int)eLocation.CHANNEL_TYPE_MIN_X, 59, 65, _maxMinSpeed)).MultiAdjust(true, true);
			_channelTypeList.Width = _channelTypeList.Width + 15;

			_channelTypeList.Items.Add(SSMMatrixStrings.STR("Normal"));
			_channelTypeList.Items.Add(SSMMatrixStrings.STR("Counting"));
			_channelTypeList.Items.Add(SSMMatrixStrings.STR("Pulse"));			
			// This must follow the creation of every control it touches. The type handler is
			// attached only afterwards, so loading the initial type does not rewrite State or
			// clear delay/extend.
			ChangeChannel(ref channel);

			_channelTypeList.SelectedIndexChanged += new EventHandler(ChangeChannelType);
			_channelTypeList.DropDownStyle = ComboBoxStyle.DropDownList;
			this.Controls.Add (_channelTypeList);

			// Set the width and height of the dialog
			this.Width = 132 + _zoneOffset;
			this.Height = 115;
		}

		/// <summary>
		/// The cross-check runs only when both lists hold a real speed; index 0 ("None") and -1 (no
		/// selection) skip it.
		/// </summary>
		void ChannelMinSelectedIndexChanged(object sender, EventArgs e) {
			if ((_channelMaxList.SelectedIndex != -1) && (_channelMinList.SelectedIndex != -1) &&
				(_channelMaxList.SelectedIndex != 0) && (_channelMinList.SelectedIndex != 0)) {

				int tempMinSpeed = _channelMinSpeedList[_channelMinList.SelectedIndex - 1];
				int tempMaxSpeed = _channelMaxSpeedList[_channelMaxList.SelectedIndex - 1];

				// For example, a min of 20 with a max of 15 is rejected: a message box is shown
				// over a rectangle built from the parent's location and size, and the min pick is
				// put back.
				if (tempMinSpeed >= tempMaxSpeed) {
					Rectangle parentScreenRect = new Rectangle(_parent.ActualLocation.X, _parent.ActualLocation.Y, _parent.Width, _parent.Height);
					MessageDlg errorMsg = new MessageDlg(SSMMatrixStrings.STR("Min speed must be less than max speed."), 6, true, parentScreenRect, 2500, 170, 80);
					errorMsg.Text = SSMMatrixStrings.STR("Invalid Selection");
					errorMsg.Icon = _parent.Icon;
					errorMsg.ShowDialog();
					// The revert assignment raises this handler again with the earlier index.
					_channelMinList.SelectedIndex = _prevMinSelectedIndex;
				} else {
					_channel.MinSpeed = tempMinSpeed;
					_prevMinSelectedIndex = _channelMinList.SelectedIndex;
				}
			} else {
				// When either side is "None", any value is accepted, and MinSpeed becomes -1f for
				// "None".
				_prevMinSelectedIndex = _channelMinList.SelectedIndex;
				if (_channelMinList.SelectedIndex == 0) {
					_channel.MinSpeed = -1f;
				} else {
					_channel.MinSpeed = _channelMinSpeedList[_channelMinList.SelectedIndex - 1];
				}
			}
		}

		/// <summary>
		/// Mirrors the min handler with the roles swapped.
		/// </summary>
		void ChannelMaxSelectedIndexChanged(object sender, EventArgs e) {
			if ((_channelMinList.SelectedIndex != -1) && (_channelMaxList.SelectedIndex != -1) &&
				(_channelMinList.SelectedIndex != 0) && (_channelMaxList.SelectedIndex != 0)) {

				int tempMinSpeed = _channelMinSpeedList[_channelMinList.SelectedIndex - 1];
				int tempMaxSpeed = _channelMaxSpeedList[_channelMaxList.SelectedIndex - 1];

				// Equal speeds are rejected as well; for example, a max of 10 against a min of 10
				// is refused.
				if (tempMaxSpeed <= tempMinSpeed) {
					Rectangle parentScreenRect = new Rectangle(_parent.ActualLocation.X, _parent.ActualLocation.Y, _parent.Width, _parent.Height);
					MessageDlg errorMsg = new MessageDlg(SSMMatrixStrings.STR("Max speed must be greater than min speed."), 6, true, parentScreenRect, 2500, 170, 80);
					errorMsg.Text = SSMMatrixStrings.STR("Invalid Selection");
					errorMsg.Icon = _parent.Icon;
					errorMsg.ShowDialog();
					_channelMaxList.SelectedIndex = _prevMaxSelectedIndex;
				} else {
					_channel.MaxSpeed = tempMaxSpeed;
					_prevMaxSelectedIndex = _channelMaxList.SelectedIndex;
				}
			} else {
				// When either side is "None", no comparison is made, and MaxSpeed becomes -1f for
				// "None".
				_prevMaxSelectedIndex = _channelMaxList.SelectedIndex;
				if (_channelMaxList.SelectedIndex == 0) {
					_channel.MaxSpeed = -1f;
				} else {
					_channel.MaxSpeed = _channelMaxSpeedList[_channelMaxList.SelectedIndex - 1];
				}
			}
		}

		/// <summary>
		/// Callback for OnPaint
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			// Everything is drawn into the inherited _bitmap, and base.OnPaint is called at the
			// end.
			Graphics g = Graphics.FromImage(_bitmap);
			SolidBrush backBrush = new SolidBrush (MatrixColors._PopupDlgBackground);
			Color blackColor = Color.Black;
			Color grayColor = Color.Gray;
			Pen rectPen = new Pen(Color.Gray);
			Pen borderPen = new Pen(Color.Black);

			// This is the white zone panel, whose width follows _zoneOffset.
			BaseGlobals.FillRectangle(g, Color.White, 41, 2, 5 + _zoneOffset, 41);

			// If there's a zone pressed, show that accordingly
			if (_zonePressed > -1) {
				// Shades the pressed zone cell before the border and icons are drawn over it.
				g.FillRectangle(new SolidBrush(MatrixColors._PopupDlgBackground), _zoneRect[_zonePressed]);
			}
			BaseGlobals.DrawRectangle(g, rectPen.Color, 41, 2, 5 + _zoneOffset, 41);

			if (_dePressed) {
				g.FillRectangle(new SolidBrush (MatrixColors._PopupDlgBackground), _delayExtendRect);
			} else {
				g.FillRectangle(new SolidBrush (Color.White), _delayExtendRect);
			}
			g.DrawRectangle (rectPen, _delayExtendRect);

			// Smaller font for the individual data
			Font smallerFont = new Font ("Tahoma", 6, FontStyle.Bold);

			// Delay data
			_delayDataLbl.Text = _channel.Delay.ToString ("0.0");
			_extendDataLbl.Text = _channel.Extend.ToString("0.0");
			// Counting channels show "--" for delay; ChangeChannelType zeroes delay for counting.
			// For example, a delay of 2.5 otherwise shows as "2.5 s".
			if ((_channel.State == Channel.ChannelState.CS_PULSED_COUNTING) || (_channel.State == Channel.ChannelState.CS_COUNTING)) {
				_delayDataLbl.Text = "--";
			}

			// Draw the parameter data
			_delayDataLbl.Text += (" " + SSMMatrixStrings.STR ("s"));
			_delayLbl.OnDraw (g);
			_delayDataLbl.OnDraw (g);

			// Extend data
			if ((_channel.State == Channel.ChannelState.CS_PULSED_COUNTING) ||
			    (_channel.State == Channel.ChannelState.CS_COUNTING) ||
			    (_channel.State == Channel.ChannelState.CS_PULSED_USED) ||
			    (_channel.State == Channel.ChannelState.CS_PULSED)) {
				_extendDataLbl.Text = "--";
			}
			_extendDataLbl.Text += (" " + SSMMatrixStrings.STR ("s"));
			_extendLbl.OnDraw (g);
			_extendDataLbl.OnDraw (g);

			// Digi Line
			_diDataLbl.Text = "--";
			// Zero or negative values are shown as "--".
			if (_channel.DetectorInput > 0) {
				_diDataLbl.Text = _channel.DetectorInput.ToString ();
			}
			_diDataLbl.OnDraw (g);
			_diLbl.OnDraw (g);

			// Phase
			_phaseDataLbl.Text = "--";
			if (_channel.Phase > 0) {
				_phaseDataLbl.Text = _channel.Phase.ToString ();
			}
			_phaseLbl.OnDraw (g);
			_phaseDataLbl.OnDraw (g);

			_chanTypeLbl.OnDraw (g);

			// A Logic value of 1 highlights AND, and any other value highlights OR.
			if (_channel.Logic == 1) {
				_andLbl.BackColor = Color.Lime;
				_andLbl.ShowRect = true;

				_orLbl.BackColor = MatrixColors._PopupDlgBackground;
				_orLbl.ShowRect = false;
			} else {
				_orLbl.BackColor = Color.Lime;
				_orLbl.ShowRect = true;

				_andLbl.BackColor = MatrixColors._PopupDlgBackground;
				_andLbl.ShowRect = false;
			}

			if (_supportsInvertChannel) {
				_chanInvertLbl.OnDraw(g);
			}
			
			// Checked on every paint, unlike _supportsInvertChannel.
			if (SSXDriver.CurrentSensor.Supports.ChannelSpeedFilters) {
				_chanMaxLbl.OnDraw(g);
				_chanMinLbl.OnDraw(g);
			}

			_andLbl.OnDraw(g);
			_orLbl.OnDraw(g);

			// Create artificial rows to handle multiple backgrounds
			int zoneLoc1 = 0;
			int zoneLoc2 = 0;

			// Zones
			for (int i = 0; i < _zoneCfg.Length; i++) {

				string prefix = "";
				// Labels from zone 10 onward show only the number, without the "Z" prefix.
				if (i < 9) {
					prefix = SSMMatrixStrings.STR ("Z");
				}

				SSMBaseLabel zoneLabel = new SSMBaseLabel();
				zoneLabel.TextFont = smallerFont;
				zoneLabel.TextColor = blackColor;
				zoneLabel.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
				zoneLabel.Text = prefix + (i + 1);

				if ((_zoneCfg[i] != null) && (_zoneCfg[i].State != Zone.ZoneState.ZS_DISABLED)) {
					// Handle the 2 rows
					if (zoneLoc1 * 14 < _zoneOffset) {
						
						// Store the clickable area for this spot
						_zoneRect[zoneLoc1] = (new Rectangle (43 + (zoneLoc1 * 14), 3, 14, 11 + 8)).MultiAdjust (true, true);
						
						// A green LED means the zone is mapped to this channel, and a gray LED
						// means it is not.
						if (_channel.MappedZones [i]) {
							BaseGlobals.DrawIcon (g, _greenLedIcon, 46 + (zoneLoc1 * 14), 4);
						} else {
							BaseGlobals.DrawIcon (g, _grayLedIcon, 46 + (zoneLoc1 * 14), 4);
						}
						
						zoneLabel.TextRect = new Rectangle (44 + (zoneLoc1 * 14), 14, 14, 9);
						zoneLabel.OnDraw (g);
					} else {

						// Store the clickable area for this spot
						_zoneRect[zoneLoc1] = (new Rectangle (43 + (zoneLoc2 * 14), 23, 14, 11 + 8)).MultiAdjust (true, true);

						if (_channel.MappedZones [i]) {
							BaseGlobals.DrawIcon (g, _greenLedIcon, 46 + (zoneLoc2 * 14), 24);
						} else {
							BaseGlobals.DrawIcon (g, _grayLedIcon, 46 + (zoneLoc2 * 14), 24);
						}

						zoneLabel.TextRect = new Rectangle (44 + (zoneLoc2 * 14), 34, 14, 9); 
						zoneLabel.OnDraw (g);

						zoneLoc2++;
					}
					zoneLoc1++;
				}
			}

			if (_enabledZones == 0) {
				_naLbl.OnDraw (g);
			} else {
				// Divider line between the two zone rows.
				BaseGlobals.DrawLine(g, rectPen.Color, 44, 22, 27 + _zoneOffset, 22);
			}

			base.OnPaint ( e );
			g.Dispose();
		} // End of function OnPaint.

		/// <summary>
		/// Callback for OnMouseDown
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown ( MouseEventArgs e ) {
			// Reset all of our flags
			_dePressed = false;
			// Reset first, so a press outside every region leaves nothing marked.
			_zonePressed = -1;

			// Check which region the user pressed
			if ( _delayExtendRect.Contains ( e.X, e.Y ) ) {
				_dePressed = true;
				Invalidate ( _delayExtendRect );
			} else if (_andLbl.TextRect.MultiAdjust(true, true).Contains(e.X, e.Y)) {
				if (_channel.Logic != 1) {
					// Logic changes on the press itself, and ChannelChanged is raised only when
					// the value actually changes.
					_channel.Logic = 1;
					ChannelChanged(this, _channel.ID);
				}
				Invalidate(_andLbl.TextRect.MultiAdjust(true, true));
				Invalidate(_orLbl.TextRect.MultiAdjust(true, true));
			} else if (_orLbl.TextRect.MultiAdjust(true, true).Contains(e.X, e.Y)) {
				if (_channel.Logic != 0) {
					_channel.Logic = 0;
					ChannelChanged(this, _channel.ID);
				}
				Invalidate(_andLbl.TextRect.MultiAdjust(true, true));
				Invalidate(_orLbl.TextRect.MultiAdjust(true, true));
			} else {		
				// Check zones last
				for (int i = 0; i < _zoneRect.Length; i++) {
					// Only marks the press; the mapping toggles on release in OnMouseUp.
					if (_zoneRect[i].Contains(e.X, e.Y)) {
						_zonePressed = i;
						Invalidate(_zoneRect[i]);
					}
				}
			}

			// The event reaches the base only when neither delay/extend nor a zone was hit, so
			// AND/OR presses still pass through.
			if ((!_dePressed) && (_zonePressed == -1)) {
				base.OnMouseDown ( e );
			}
		} // End of function OnMouseDown.

		/// <summary>
		/// Callback for OnMouseUp
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp ( MouseEventArgs e ) {
			// The base handling runs before the dialog's own release logic.
			base.OnMouseUp ( e );

			// Raised on any release inside the rectangle, regardless of where the press began.
			if ( _delayExtendRect.Contains ( e.X, e.Y ) ) {
				if ( ShowExtendDelay != null ) {
					ShowExtendDelay ( this, _channel.ID );
				}
			}

			// Check if the delay/extend button was pressed instead
			if (_dePressed) {
				_dePressed = false;
				Invalidate (_delayExtendRect);
			}
			
			// First find the zone that was pressed (if any)
			if (_zonePressed > -1) {
				// Check if the zone that was pressed as the same one that was released
				if (_zoneRect [_zonePressed].Contains (e.X, e.Y)) {

					// Maps the enabled ordinal back to its _zoneCfg index by recounting with the
					// same enabled test. For example, with zones [enabled, disabled, enabled],
					// ordinal 1 maps to k = 2.
					int currentZone = 0;
					for (int k = 0; k < _zoneCfg.Length; k++) {
						if ((_zoneCfg [k] != null) && (_zoneCfg [k].State != Zone.ZoneState.ZS_DISABLED)) {
							if (currentZone == _zonePressed) {
								_channel.MappedZones [k] = !_channel.MappedZones [k];
								if (ChannelChanged != null) {
									ChannelChanged (this, _channel.ID);
								}

								break;
							}
							currentZone++;
						}
					}
				}

				_zonePressed = -1;

				// Requires a repaint.
				Invalidate ();
			}
		} // End of function OnMouseUp.

		/// <summary>
		/// Used to repopulate the dlg information
		/// </summary>
		/// <param name="channel"></param>
		public void ChangeChannel(ref Channel channel) {
			_channel = channel;

			// Change the channel selection 
			_channelList.SelectedIndex = channel.ID;

			// Set the speed selections based on what we read from the controller.
			_channelMaxList.SelectedIndexChanged -= new EventHandler(ChannelMaxSelectedIndexChanged);
			_channelMinList.SelectedIndexChanged -= new EventHandler(ChannelMinSelectedIndexChanged);
			if (channel.MaxSpeed == -1f) {
				_channelMaxList.SelectedIndex = 0;
			} else {
				_channelMaxList.SelectedIndex = ((int)channel.MaxSpeed - _minMaxSpeed) / _speedStep + 1;
			}
			if (channel.MinSpeed == -1f) {
				_channelMinList.SelectedIndex = 0;
			} else {
				_channelMinList.SelectedIndex = ((int)channel.MinSpeed - _minMinSpeed) / _speedStep + 1;
			}
			_prevMinSelectedIndex = _channelMinList.SelectedIndex;
			_prevMaxSelectedIndex = _channelMaxList.SelectedIndex;
			// Reattached only after the previous indices are synced, so the next user pick is
			// checked against the new channel.
			_channelMaxList.SelectedIndexChanged += new EventHandler(ChannelMaxSelectedIndexChanged);
			_channelMinList.SelectedIndexChanged += new EventHandler(ChannelMinSelectedIndexChanged);

			// Set the channel type based on what we read from the controller.
			switch (channel.State) {
				case Channel.ChannelState.CS_NORMAL:
				case Channel.ChannelState.CS_NORMAL_USED:
				_channelTypeList.SelectedIndex = 0;
					break;
				
				case Channel.ChannelState.CS_COUNTING:
				case Channel.ChannelState.CS_PULSED_COUNTING:
				_channelTypeList.SelectedIndex = 1;
					break;

				case Channel.ChannelState.CS_PULSED:
				case Channel.ChannelState.CS_PULSED_USED:
				_channelTypeList.SelectedIndex = 2;
					break;
			}
			_chanInvertCB.Checked = _channel.Inverted;
			Invalidate();
			// Refresh paints immediately instead of waiting for the queued invalidation.
			this.Refresh();
		}

		/// <summary>
		/// Allows the user to select from the channel numbers available
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ChannelCboSelectedIndexChanged (Object sender, EventArgs e) {
			if (SelectChannel != null) {
				// Passes the combo index as the channel number.
				SelectChannel (this, _channelList.SelectedIndex);
			}
		} // End of function ChannelCboSelectedIndexChanged.

		/// <summary>
		/// Allows the user to select the channel type
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ChangeChannelType (Object sender, EventArgs e) {
			// Selected normal
			if (_channelTypeList.SelectedItem.Equals (SSMMatrixStrings.STR ("Normal"))) {
				// MappedZoneCount picks the variant: zero gives the plain state, and anything else
				// gives the _USED or pulsed-counting state.
				if (_channel.MappedZoneCount == 0) {
					_channel.State = Channel.ChannelState.CS_NORMAL;
				} else {
					_channel.State = Channel.ChannelState.CS_NORMAL_USED;
				}
			}
			// Selected counting
			else if (_channelTypeList.SelectedItem.Equals (SSMMatrixStrings.STR ("Counting"))) {
				if (_channel.MappedZoneCount == 0) {
					_channel.State = Channel.ChannelState.CS_COUNTING;
				} else {
					_channel.State = Channel.ChannelState.CS_PULSED_COUNTING;
				}

				// Wipe out the extend and delay values (for counting)
				_channel.Delay = 0.0f;
				_channel.Extend = 0.0f;
			} else if (_channelTypeList.SelectedItem.Equals (SSMMatrixStrings.STR ("Pulse"))) {
				if (_channel.MappedZoneCount == 0) {
					_channel.State = Channel.ChannelState.CS_PULSED;
				} else {
					_channel.State = Channel.ChannelState.CS_PULSED_USED;
				}

				// Wipe out the extend value (for pulse) as it isn't used
				_channel.Extend = 0.0f;
			}

			// Fire the callback so the parent can be notified
			if (ChannelChanged != null) {
				ChannelChanged (this, _channel.ID);
			}
			
			Invalidate();
			this.Refresh ();
		} // End of function ChangeChannelType.

		/// <summary>
		/// Sets the invert channel state
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void InvertChanClick (Object sender, EventArgs e) {
			// Copies the checkbox state into the channel without raising ChannelChanged.
			_channel.Inverted = _chanInvertCB.Checked;
		} // End of function InvertChanClick.

	} // End of class ChannelDlg

} // End of namespaces
