/*
 * Shows a tabbed dialog for viewing and editing a connected sensor's configuration, and writes
 * changed values back to the sensor as protocol messages. The constructor builds four tab pages
 * and hides any controls and tabs the current sensor does not support. Only after that does it
 * call QueryCurrentSettings, which fetches the configuration if needed and copies it into the
 * controls. ChangesMade compares the controls with the cached _sensor.Settings, and Undo reloads
 * the controls from that cache. Save runs SaveCurrentSettings, which sends one set message per
 * changed value, records accepted values in the cache, and stores to flash when anything was
 * accepted. Closing the form goes through the same OK/Undo/Cancel handler, so unsaved edits can be
 * confirmed.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using SSMCommon;
using LorvoRa;
using SSMXProtocol;
using TelreRio;

namespace VelroVan
{
	/// <summary>
	/// Every setting lives in two places: in a control on one of the tab pages, and in
	/// _sensor.Settings, the cached copy of the sensor's configuration. Reading, undoing and saving
	/// all move values between those two places. A new setting therefore needs a control, a load
	/// line in QueryCurrentSettings and in the Undo branch, a comparison in ChangesMade and a save
	/// block in SaveCurrentSettings. The _bitmap buffer and ActualLocation used below come from
	/// BaseForm.
	/// </summary>
	public class SettingsForm : BaseForm
	{
		// controls
		private OKUndoCancel _buttons;
		// tabs
		private TabControl _settingsTabCtrl;
		/// <summary>
		/// All four tab pages are always created and filled. The Advanced and Other pages are added
		/// to the tab control only when the sensor supports washout time or snow algorithms. Their
		/// controls still exist either way, and ChangesMade still reads them.
		/// </summary>
		private SSMBaseTabPage _generalTab;
		private SSMBaseTabPage _commTab;
		private SSMBaseTabPage _advancedTab;
		private SSMBaseTabPage _weatherTab;
		// tab controls
		private Panel _tabCtrlPanel;
		// general
		private TextBox _serNumBox;
		private TextBox _idBox;
		private SSMBaseTextBox _descriptionBox;
		private SSMBaseTextBox _locationBox;
		private SSMBaseTextBox _approachBox;
		private ComboBox _rfChannelCombo;
		/// <summary>
		/// UnitsComboSelectedIndexChanged replaces this box with a new instance rather than editing
		/// it. Code must read this field at the time of use and must not keep its own reference to
		/// the box.
		/// </summary>
		private IncDecBox _sensorHeightBox;
		private ComboBox _unitsCombo;
		private SSMBaseLabel _serNumLbl;
		private SSMBaseLabel _subnetLbl;
		private SSMBaseLabel _descLbl;
		private SSMBaseLabel _locationLbl;
		private SSMBaseLabel _approachLbl;
		private SSMBaseLabel _rfChanLbl;
		private SSMBaseLabel _sensorHeightLbl;
		private SSMBaseLabel _unitsLbl;
		private SSMBaseLabel _sensorHeightUnitsLbl;
		// communication
		private IncDecBox _port1DelayBox;
		/// <summary>
		/// The item order is None, Port 1, Port 2, Both, and the selected index is cast straight to
		/// PushCfg in ChangesMade and SaveCurrentSettings. Reordering the items would change which
		/// PushCfg value is compared and sent.
		/// </summary>
		private ComboBox _pushCombo;
		private IncDecBox _port2DelayBox;
		private ComboBox _sourceCombo;
		private SSMBaseGroupBox _responseDelayBox;
		private SSMBaseLabel _port1Lbl;
		private SSMBaseLabel _port2Lbl;
		private SSMBaseLabel _pushLbl;
		private SSMBaseLabel _sourceLbl;
		// advanced
		private IncDecBox _washoutBox;
		private SSMBaseCheckBox _queueFormingCB;
		private ComboBox _presenceUpdateTimeBox;
		/// <summary>
		/// The index is cast to PushCfg the same way as the data push combo, but this list stops at
		/// index 2 and has no Both entry.
		/// </summary>
		private ComboBox _diagnosticPushPortBox;
		private SSMBaseLabel _washoutLbl;
		private SSMBaseLabel _washoutUnitsLbl;
		private SSMBaseLabel _queueFormingLbl;
		private SSMBaseLabel _presenceUpdateTimeLbl;
		private SSMBaseLabel _presenceUnitsLbl;
		private Label _diagnosticPushPortLbl;
		// weather
		private SSMBaseGroupBox _channelInactiveGroupBox;
		private SSMBaseCheckBox _snowAlgorithmCB;
		private SSMBaseCheckBox _blindSensorCB;
		private SSMBaseCheckBox _possiblyBlindCB;
		private SSMBaseCheckBox _noiseSuppressionCheckBox;
		private IncDecBox _trackHoldTime;
		private SSMBaseCheckBox _stopBarNewTrack;
		private SSMBaseCheckBox _channelInactiveCheckBox;
		private IncDecBox _channelInactiveTime;
		private IncDecBox _minDetectionTimeChannelInactive;
		private Label _snowAlgorithmsLbl;
		private Label _blindSensorLbl;
		private Label _possiblyBlindLbl;
		private Label _noiseSuppressionLbl;
		private Label _seeUserGuideLbl;
		private Label _trackHoldLbl;
		private Label _trackHoldUnits;
		private Label _stopBarNewTrackLbl;
		private Label _channelInactiveLbl;
		private Label _channelInactiveTimeLbl;
		private Label _channelInactiveTimeUnitsLbl;
		private Label _minDetectionTimeChannelInactiveLbl;
		private Label _minDetectionTimeChannelInactiveUnitsLbl;
		// mixed
		private int _curPortID;
		/// <summary>
		/// The units index the height box was last built for. UnitsComboSelectedIndexChanged
		/// returns early when the combo reports this same index, so reselecting the current units
		/// does not convert the height a second time.
		/// </summary>
		private int _lastUnits;
		/// <summary>
		/// A 16×16 arrow loaded from the embedded resources and drawn by CommTabPaint next to the
		/// active port's delay row.
		/// </summary>
		private Icon _iconCurPort;
		/// <summary>
		/// Set just before Close() on a confirmed close or a successful save. OnClosing cancels any
		/// close that arrives while this is still false after running the Cancel path.
		/// </summary>
		private bool _closeMe;
		/// <summary>
		/// True when QueryCurrentSettings failed inside the constructor. The creator reads it
		/// through LoadFailure after construction, since a constructor cannot return a status.
		/// </summary>
		private bool _loadFailure;
		/// <summary>
		/// The height in the units the box currently shows. It is rewritten each time the box is
		/// reloaded from the cache or rebuilt for new units.
		/// </summary>
		private double _sensorHeight;
		/// <summary>
		/// These support flags are read from the sensor in the constructor. SaveCurrentSettings and
		/// AdvancedTabPaint use them to skip settings the sensor does not offer. The first two are
		/// assigned again later from _sensor, which is set from SSXDriver.CurrentSensor just before
		/// that.
		/// </summary>
		private bool _supportsSnowBlindSensor;
		private bool _supportsPossiblyBlind;
		private bool _supportsQueuePresence;
		/// <summary>
		/// The level 2 check state as loaded by QueryCurrentSettings, after the rule that it is off
		/// whenever the blind sensor check is off has been applied.
		/// </summary>
		private bool _prevPossiblyBlindChecked;
		/// <summary>
		/// The sensor whose cached Settings both fill the controls and serve as the baseline for
		/// change detection. SaveCurrentSettings writes accepted values back into it, so after a
		/// save ChangesMade compares against the new values.
		/// </summary>
		private SensorInfo _sensor;
		/// <summary>
		/// The choices for the presence update time combo, shown with an (ms) label. The combo
		/// index is an index into this array, which is why ChangesMade and SaveCurrentSettings read
		/// the value as _presenceUpdateTimes[SelectedIndex]. The 11 entries rise in steps of 4 from
		/// 60 to 100.
		/// </summary>
		private int [] _presenceUpdateTimes = new int[]
		{
			60, 64, 68, 72, 76, 80, 84, 88, 92, 96, 100
		};
		// when units are imperial
		private const double _maxSensorHeightFt = 60;
		/// <summary>
		/// The feet box is limited to 10–60. The metric limits below cover about the same span: 10
		/// × 0.3048 = 3.048 m and 60 × 0.3048 = 18.288 m, given here as 3.1 and 18.2.
		/// </summary>
		private const double _minSensorHeightFt = 10;
		// when units are metric
		private const double _maxSensorHeightMeters = 18.2;
		private const double _minSensorHeightMeters = 3.1;
		/// <summary>
		/// A message id written into a StopPushMsg payload in place of the message's default
		/// whenever data push is set to Both.
		/// </summary>
		private const int _stopAllPushMsgId = 5;

		/// <summary>
		/// Builds every control at fixed coordinates scaled by BaseGlobals.Zoom or MultiAdjust and
		/// applies the sensor's feature flags. Only then does it load the sensor's values, because
		/// QueryCurrentSettings writes into controls that must already exist. A failed load sets
		/// _loadFailure and returns early, but the form is still fully built by then.
		/// </summary>
		public SettingsForm( ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip ) : base( ref parent, pos, startIcon, taskbar, sip )
		{
		  // The wait cursor covers control creation and the possible GetConfig round trip. Both
		  // exits at the end of the constructor put the default cursor back.
		  Cursor.Current = Cursors.WaitCursor;

			// Load bitmaps
			Assembly assm = Assembly.GetExecutingAssembly();
			System.IO.Stream st = assm.GetManifestResourceStream( "VelroVan.SettingsJob.Graphics.settingsT.ico" );
			// The form icon is built from settings.ico. IconCE is built from settingsT.ico at a
			// 16-pixel size adjusted for the display.
			Icon = new Icon( assm.GetManifestResourceStream("VelroVan.SettingsJob.Graphics.settings.ico") );
			st = assm.GetManifestResourceStream( "VelroVan.SettingsJob.Graphics.settings.ico" );
			IconCE = new Icon( assm.GetManifestResourceStream("VelroVan.SettingsJob.Graphics.settingsT.ico"), BaseGlobals.MultiAdjust( 16,true,true ),BaseGlobals.MultiAdjust( 16,true,true ));
			st = assm.GetManifestResourceStream( "VelroVan.SettingsJob.Graphics.arrow.ico" );
			_iconCurPort =	new Icon( st, 16,16 );

			ShowTitleBar = true;
			Width = 240;
			Height = 320;
    
			// These support flags are captured once here. The save code and AdvancedTabPaint use
			// the stored values, while the hide logic below and WeatherTabPaint ask
			// SSXDriver.CurrentSensor directly.
			_supportsQueuePresence = SSXDriver.CurrentSensor.Supports.QueueForming;
			_supportsSnowBlindSensor = SSXDriver.CurrentSensor.Supports.SnowAlgorithms;
			_supportsPossiblyBlind = SSXDriver.CurrentSensor.Supports.PossiblyBlindCheck;

			// Component initialization
			BackColor = SSMColors._FormBackground;

			Font font = BaseGlobals.Zoom( BaseGlobals.DpiAdjust( "Tahoma", 8, FontStyle.Bold ) );

			Text = SSMMatrixStrings.STR("Sensor Settings");

			// create objects
			_tabCtrlPanel = new Panel();
			// The panel holds the tab control and starts at the origin. When the full framework is
			// not in use, it is moved to (3,21) further down, before the tab control is added.
			_tabCtrlPanel.Size = new Size( BaseGlobals.MultiAdjust(234,true,true), BaseGlobals.MultiAdjust(250,true,true) );
			_tabCtrlPanel.Location = BaseGlobals.MultiAdjust( new Point(0,0), true,true,true );
			_settingsTabCtrl = new System.Windows.Forms.TabControl();
			_generalTab = new SSMBaseTabPage();
			_commTab = new SSMBaseTabPage();
			_advancedTab = new SSMBaseTabPage();
			_weatherTab = new SSMBaseTabPage();

			// general tab
			_generalTab.Paint += new PaintEventHandler(GeneralTabPaint);
			_generalTab.Enabled = true;
			_generalTab.Location = new Point(4, 4);
			_generalTab.Size = new Size( BaseGlobals.MultiAdjust(224,true,true), BaseGlobals.MultiAdjust(260,true,true) );
			_generalTab.Text = SSMMatrixStrings.STR("General");
			_generalTab.MouseDown+=new MouseEventHandler(TabControlMouseDown);
			// The serial number and sensor ID boxes are read-only and start as zero placeholders
			// as long as their MaxLength (16 and 7 characters). QueryCurrentSettings replaces them
			// with the sensor's values.
			_serNumBox = new TextBox();
			_serNumBox.ReadOnly = true;
			_serNumBox.Font = font;
			_serNumBox.MaxLength = 16;
			_serNumBox.Text = "0000000000000000";
			_serNumBox.Bounds = BaseGlobals.MultiAdjust(99,8,127,21,true,true,false);
			_generalTab.Controls.Add(_serNumBox);
			_idBox = new TextBox();
			_idBox.ReadOnly = true;
			_idBox.Font = font;
			_idBox.MaxLength = 7;
			_idBox.Text = "0000000";
			_idBox.Bounds = BaseGlobals.MultiAdjust(99,32,60,21,true,true,false);
			_generalTab.Controls.Add(_idBox);
			// Description and location accept up to 64 characters and approach up to 30. All three
			// are compared with the cached strings and sent together in one UserStringsSetMsg when
			// any of them differs.
			_descriptionBox = new SSMBaseTextBox();
			_descriptionBox.Bounds = BaseGlobals.Zoom( 99,56,127,21 );
			_descriptionBox.MaxLength = 64;
			_descriptionBox.Text = SSMMatrixStrings.STR("None");
			_descriptionBox.Font = font;
			_descriptionBox.DisplaySIP = true;
			_generalTab.Controls.Add( _descriptionBox );
			_locationBox = new SSMBaseTextBox();
			_locationBox.Bounds = BaseGlobals.Zoom( 99,80,127,21 );
			_locationBox.MaxLength = 64;
			_locationBox.Text = SSMMatrixStrings.STR("None");
			_locationBox.Font = font;
			_locationBox.DisplaySIP = true;
			_generalTab.Controls.Add( _locationBox );
			_approachBox = new SSMBaseTextBox();
			_approachBox.Bounds = BaseGlobals.Zoom( 99,104,127,21 );
			_approachBox.MaxLength = 30;
			_approachBox.Text = SSMMatrixStrings.STR("None");
			_approachBox.Font = font;
			_approachBox.DisplaySIP = true;
			_generalTab.Controls.Add( _approachBox );
			// Items "1" to "8" are display text only. The selected index, 0 to 7, is what is
			// loaded from and saved to Settings.RFChannel, so a cached channel of 0 shows as 1.
			_rfChannelCombo = new System.Windows.Forms.ComboBox();
			_rfChannelCombo.Bounds = BaseGlobals.Zoom( 99,128,127,21 );
			_rfChannelCombo.Font = font;
			_rfChannelCombo.Items.Add( "1" );
			_rfChannelCombo.Items.Add( "2" );
			_rfChannelCombo.Items.Add( "3" );
			_rfChannelCombo.Items.Add( "4" );
			_rfChannelCombo.Items.Add( "5" );
			_rfChannelCombo.Items.Add( "6" );
			_rfChannelCombo.Items.Add( "7" );
			_rfChannelCombo.Items.Add( "8" );
			_rfChannelCombo.SelectedIndex = 0;
			_rfChannelCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_generalTab.Controls.Add( _rfChannelCombo );
			// This first height box follows the global SSXDriver.MetricUnits flag, not the units
			// combo. Metric gives a 3.1–18.2 box and otherwise a 10–60 box, both with one decimal.
			// QueryCurrentSettings later overwrites the starting text with the sensor's height.
			if( SSXDriver.MetricUnits )
			{
				_sensorHeightBox = new IncDecBox(" 20 ");
				_sensorHeightBox.FieldMaxValues = new double[1]{_maxSensorHeightMeters};
				_sensorHeightBox.FieldMinValues = new double[1]{_minSensorHeightMeters};
				_sensorHeightBox.ReadOnly = false;
				_sensorHeightBox.Location = BaseGlobals.Zoom( 99,152 );
				_sensorHeightBox.PrecisionFields = new int[1]{1};
				_sensorHeightBox.InputString = " 03.0 ";
				_sensorHeightBox.WrapFields[0] = true;
				_sensorHeightBox.DisplaySIP = true;
				_generalTab.Controls.Add( _sensorHeightBox );
			}
			else
			{
				_sensorHeightBox = new IncDecBox(" 60 ");
				_sensorHeightBox.FieldMaxValues = new double[1]{_maxSensorHeightFt};
				_sensorHeightBox.FieldMinValues = new double[1]{_minSensorHeightFt};
				_sensorHeightBox.ReadOnly = false;
				_sensorHeightBox.Location = BaseGlobals.Zoom( 99,152 );
				_sensorHeightBox.PrecisionFields = new int[1]{1};
				_sensorHeightBox.InputString = " 10.0 ";
				_sensorHeightBox.WrapFields[0] = true;
				_sensorHeightBox.DisplaySIP = true;
				_generalTab.Controls.Add( _sensorHeightBox );
			}
			// Index 0 is Standard and 1 is Metric, and the index is cast to MeasurementUnits when
			// saved. The initial selection is made before the change handler is attached, so it
			// does not trigger a height conversion.
			_unitsCombo = new System.Windows.Forms.ComboBox();
			_unitsCombo.Bounds = BaseGlobals.Zoom( 99,176,127,21 );
			_unitsCombo.Font = font;
			_unitsCombo.Items.Add( SSMMatrixStrings.STR("Standard") );
			_unitsCombo.Items.Add( SSMMatrixStrings.STR("Metric") );
			_unitsCombo.SelectedIndex = 0;
			_unitsCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_unitsCombo.SelectedIndexChanged+=new EventHandler(UnitsComboSelectedIndexChanged);
			_generalTab.Controls.Add( _unitsCombo );
			_lastUnits = _unitsCombo.SelectedIndex;

			// The SSMBaseLabel objects below are registered with AddLabel rather than added as
			// child controls, and GeneralTabPaint draws them. Each new label of this kind needs a
			// matching OnDraw call there.
			Font f = new Font( "Tahoma", 8, FontStyle.Bold );
			_serNumLbl = new SSMBaseLabel( new Rectangle(0,8,91,20), false );
			_serNumLbl.TextFont = f;
			_serNumLbl.TextColor = Color.Black;
			_serNumLbl.Text = SSMMatrixStrings.STR("Serial Number");
			_serNumLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_serNumLbl.LabelForOjbect = SSMBaseLabel.LabelFor.textBox1;
			_generalTab.AddLabel( _serNumLbl );
			_subnetLbl = new SSMBaseLabel( new Rectangle(0,32,91,20), false );
			_subnetLbl.TextFont = f;
			_subnetLbl.TextColor = Color.Black;
			_subnetLbl.Text = SSMMatrixStrings.STR("Sensor ID");
			_subnetLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_subnetLbl.LabelForOjbect = SSMBaseLabel.LabelFor.textBox1;
			_generalTab.AddLabel( _subnetLbl );
			_descLbl = new SSMBaseLabel( new Rectangle(0,56,91,20), false );
			_descLbl.TextFont = f;
			_descLbl.TextColor = Color.Black;
			_descLbl.Text = SSMMatrixStrings.STR("Description");
			_descLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_descLbl.LabelForOjbect = SSMBaseLabel.LabelFor.textBox1;
			_generalTab.AddLabel( _descLbl );
			_locationLbl = new SSMBaseLabel( new Rectangle(0,80,91,20), false );
			_locationLbl.TextFont = f;
			_locationLbl.TextColor = Color.Black;
			_locationLbl.Text = SSMMatrixStrings.STR("Location");
			_locationLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_locationLbl.LabelForOjbect = SSMBaseLabel.LabelFor.textBox1;
			_generalTab.AddLabel( _locationLbl );
			_approachLbl = new SSMBaseLabel( new Rectangle(0,107,91,14), false );
			_approachLbl.TextFont = f;
			_approachLbl.TextColor = Color.Black;
			_approachLbl.Text = SSMMatrixStrings.STR("Approach");
			_approachLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_approachLbl.LabelForOjbect = SSMBaseLabel.LabelFor.textBox1;
			_generalTab.AddLabel( _approachLbl );
			_rfChanLbl = new SSMBaseLabel( new Rectangle(0,132,91,14), false );
			_rfChanLbl.TextFont = f;
			_rfChanLbl.TextColor = Color.Black;
			_rfChanLbl.Text = SSMMatrixStrings.STR("RF Channel");
			_rfChanLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_rfChanLbl.LabelForOjbect = SSMBaseLabel.LabelFor.comboBox1;
			_generalTab.AddLabel( _rfChanLbl );
			_sensorHeightLbl = new SSMBaseLabel( new Rectangle(0,155,91,14), false );
			_sensorHeightLbl.TextFont = f;
			_sensorHeightLbl.TextColor = Color.Black;
			_sensorHeightLbl.Text = SSMMatrixStrings.STR("Sensor Height");
			_sensorHeightLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_sensorHeightLbl.LabelForOjbect = SSMBaseLabel.LabelFor.textDisplayControl1;
			_generalTab.AddLabel( _sensorHeightLbl );
			_sensorHeightUnitsLbl = new SSMBaseLabel( new Rectangle(158,155,40,14), false );
			_sensorHeightUnitsLbl.TextFont = f;
			_sensorHeightUnitsLbl.TextColor = Color.Black;
			// The units caption follows the same MetricUnits flag as the first height box.
			// UnitsComboSelectedIndexChanged rewrites it whenever the box is rebuilt for other
			// units.
			if( SSXDriver.MetricUnits )
				_sensorHeightUnitsLbl.Text = "(" + SSMMatrixStrings.STR("m") + ")";
			else
				_sensorHeightUnitsLbl.Text = "(" + SSMMatrixStrings.STR("ft") + ")";
			_sensorHeightUnitsLbl.TextAlign = SSMBaseLabel.Alignment.Left;
			_sensorHeightUnitsLbl.LabelForOjbect = SSMBaseLabel.LabelFor.textDisplayControl1;
			_generalTab.AddLabel( _sensorHeightUnitsLbl );
			_unitsLbl = new SSMBaseLabel( new Rectangle(0,179,91,14), false );
			_unitsLbl.TextFont = f;
			_unitsLbl.TextColor = Color.Black;
			_unitsLbl.Text = SSMMatrixStrings.STR("Units");
			_unitsLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_unitsLbl.LabelForOjbect = SSMBaseLabel.LabelFor.comboBox1;
			_generalTab.AddLabel( _unitsLbl );

			// communication tab
			_commTab.Paint += new PaintEventHandler(CommTabPaint);
			_commTab.Enabled = true;
			_commTab.Location = BaseGlobals.MultiAdjust( new Point(4, 4),true,true,false );
			_commTab.Size = new Size( BaseGlobals.MultiAdjust(234,true,true), BaseGlobals.MultiAdjust(230,true,true) );
			_commTab.Text = SSMMatrixStrings.STR("Ports");
			_commTab.MouseDown+=new MouseEventHandler(TabControlMouseDown);
			// Both delay boxes start at 010. SaveCurrentSettings rejects any value below 10, and
			// OKUndoCancelClick warns when a changed delay exceeds SSXDriver.RxUserDelay.
			_port1DelayBox = new IncDecBox( "299" );
			_port1DelayBox.ReadOnly = false;
			_port1DelayBox.Location = BaseGlobals.Zoom( 142,39 );
			_port1DelayBox.InputString = "010";
			_port1DelayBox.FieldMinValues[0] = _minSensorHeightFt;
			_port1DelayBox.WrapFields[0] = true;
			_port1DelayBox.DisplaySIP = true;
			_commTab.Controls.Add( _port1DelayBox );
			_port2DelayBox = new IncDecBox( "299" );
			_port2DelayBox.ReadOnly = false;
			_port2DelayBox.Location = BaseGlobals.Zoom( 142,65 );
			_port2DelayBox.InputString = "010";
			_port2DelayBox.FieldMinValues[0] = _minSensorHeightFt;
			_port2DelayBox.WrapFields[0] = true;
			_port2DelayBox.DisplaySIP = true;
			_commTab.Controls.Add( _port2DelayBox );
			_pushCombo = new System.Windows.Forms.ComboBox();
			_pushCombo.Bounds = BaseGlobals.Zoom( 100,126,110,21 );
			_pushCombo.Font = font;
			_pushCombo.Items.Add( SSMMatrixStrings.STR("None") );
			_pushCombo.Items.Add( SSMMatrixStrings.STR("Port 1") );
			_pushCombo.Items.Add( SSMMatrixStrings.STR("Port 2") );
			_pushCombo.Items.Add( SSMMatrixStrings.STR("Both") );
			_pushCombo.SelectedIndex = 0;
			_pushCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_commTab.Controls.Add( _pushCombo );
			// Antenna, Replay and Diagnostic line up with DataSource values 0 to 2 while all three
			// items are present. QueryCurrentSettings removes Replay when it is not installed,
			// after which Diagnostic sits at index 1.
			_sourceCombo = new System.Windows.Forms.ComboBox();
			_sourceCombo.Bounds = BaseGlobals.Zoom( 100,151,110,21 );
			_sourceCombo.Font = font;
			_sourceCombo.Items.Add( SSMMatrixStrings.STR("Antenna") );
			_sourceCombo.Items.Add( SSMMatrixStrings.STR("Replay") );
			_sourceCombo.Items.Add( SSMMatrixStrings.STR("Diagnostic") );
			_sourceCombo.SelectedIndex = 0;
			_sourceCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_commTab.Controls.Add( _sourceCombo );
			// The group box only frames the two delay rows. Its caption label is registered with
			// AddLabel, and CommTabPaint draws the frame.
			_responseDelayBox = new SSMBaseGroupBox( new Rectangle(2,25,221,75), _commTab.BackColor );
			_responseDelayBox.TextFont = f;
			_responseDelayBox.Text = SSMMatrixStrings.STR("Response Delay (ms)");
			_commTab.AddLabel( _responseDelayBox.Label );
			_port1Lbl = new SSMBaseLabel( new Rectangle(5,42,120,14), false );
			_port1Lbl.TextFont = f;
			_port1Lbl.TextColor = Color.Black;
			_port1Lbl.Text = SSMMatrixStrings.STR("Port 1 (Control)");
			_port1Lbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_port1Lbl.LabelForOjbect = SSMBaseLabel.LabelFor.textDisplayControl1;
			_commTab.AddLabel( _port1Lbl );
			_port2Lbl = new SSMBaseLabel( new Rectangle(5,68,120,14), false );
			_port2Lbl.TextFont = f;
			_port2Lbl.TextColor = Color.Black;
			_port2Lbl.Text = SSMMatrixStrings.STR("Port 2 (Data)");
			_port2Lbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_port2Lbl.LabelForOjbect = SSMBaseLabel.LabelFor.textDisplayControl1;
			_commTab.AddLabel( _port2Lbl );
			_pushLbl = new SSMBaseLabel( new Rectangle(0,130,91,14), false );
			_pushLbl.TextFont = f;
			_pushLbl.TextColor = Color.Black;
			_pushLbl.Text = SSMMatrixStrings.STR("Data Push");
			_pushLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_pushLbl.LabelForOjbect = SSMBaseLabel.LabelFor.comboBox1;
			_commTab.AddLabel( _pushLbl );
			_sourceLbl = new SSMBaseLabel( new Rectangle(0,155,91,14), false );
			_sourceLbl.TextFont = f;
			_sourceLbl.TextColor = Color.Black;
			_sourceLbl.Text = SSMMatrixStrings.STR("Source");
			_sourceLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_sourceLbl.LabelForOjbect = SSMBaseLabel.LabelFor.comboBox1;
			_commTab.AddLabel( _sourceLbl );

			// advanced comm tab
			int loc = 142;
			if( BaseGlobals.ZoomFactor != 1 )
				loc = 144;
			_advancedTab.Paint += new PaintEventHandler(AdvancedTabPaint);
			_advancedTab.Enabled = true;
			_advancedTab.Location = BaseGlobals.MultiAdjust( new Point(4, 4),true,true,false );
			_advancedTab.Size = new Size( BaseGlobals.MultiAdjust(234,true,true), BaseGlobals.MultiAdjust(230,true,true) );
			_advancedTab.Text = SSMMatrixStrings.STR("Advanced");
			_advancedTab.MouseDown+=new MouseEventHandler(TabControlMouseDown);

			// washout time
			_washoutBox = new IncDecBox( "60" );
			// Washout is entered in minutes with a floor of 4. Its integer FieldValues[0] is
			// compared with and sent as Settings.WashoutTime.
			_washoutBox.InputString = "4";
			_washoutBox.ReadOnly = false;
			_washoutBox.Location = BaseGlobals.Zoom( loc+4,6 );
			_washoutBox.FieldMinValues[0] = 4;
			_washoutBox.WrapFields[0] = true;
      _washoutBox.DisplaySIP = true;
			_advancedTab.Controls.Add( _washoutBox );

			// queue forming
			_queueFormingCB = new SSMBaseCheckBox(2);
			_queueFormingCB.Text = "";
			_queueFormingCB.Bounds = BaseGlobals.MultiAdjust( new Rectangle(loc+4,34,12,12),true,true,false );
			_queueFormingCB.Checked = false;
			_advancedTab.Controls.Add( _queueFormingCB );

			// presence update time
			_presenceUpdateTimeBox = new System.Windows.Forms.ComboBox();
			// Items are added from _presenceUpdateTimes in order, so the item index and the array
			// index always coincide. The Bounds assignment after the items are added sets the
			// final position and size.
			_presenceUpdateTimeBox.Location = BaseGlobals.Zoom( loc+4,104 );
			for( int t = 0; t < _presenceUpdateTimes.Length; t++ )
				_presenceUpdateTimeBox.Items.Add( _presenceUpdateTimes[t].ToString() );
			_presenceUpdateTimeBox.SelectedIndex = 0;
			_presenceUpdateTimeBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_presenceUpdateTimeBox.Bounds = BaseGlobals.MultiAdjust( new Rectangle(loc+4,56,48,48),true,true,false );
			_advancedTab.Controls.Add( _presenceUpdateTimeBox );

			// advanced
			_trackHoldTime = new IncDecBox("357");
			// Track hold time in ms, limited to 0–5000. It is compared and saved only when the
			// sensor supports channel inactive.
			_trackHoldTime.InputString = "357";
			_trackHoldTime.ReadOnly = false;
			_trackHoldTime.Location = BaseGlobals.Zoom( loc+4,78 );
			_trackHoldTime.FieldMinValues[0] = 0;
			_trackHoldTime.FieldMaxValues[0] = 5000;
			_trackHoldTime.WrapFields[0] = true;
      _trackHoldTime.DisplaySIP = true;
			_advancedTab.Controls.Add( _trackHoldTime );
			// New tracks at stop bar is a plain on/off flag. It is saved through
			// NewTrackStopBarSetMsg inside the channel inactive block of SaveCurrentSettings.
			_stopBarNewTrack = new SSMBaseCheckBox(3);
			_stopBarNewTrack.Text = "";
			_stopBarNewTrack.Bounds = BaseGlobals.MultiAdjust( new Rectangle(loc+4,104,12,12),true,true,false );
			_stopBarNewTrack.Checked = false;
			_advancedTab.Controls.Add( _stopBarNewTrack );
			_diagnosticPushPortBox = new System.Windows.Forms.ComboBox();
			_diagnosticPushPortBox.Bounds = BaseGlobals.Zoom( loc+4,128,60,21 );
			_diagnosticPushPortBox.Font = font;
			_diagnosticPushPortBox.Items.Add( SSMMatrixStrings.STR("None") );
			_diagnosticPushPortBox.Items.Add( SSMMatrixStrings.STR("Port 1") );
			_diagnosticPushPortBox.Items.Add( SSMMatrixStrings.STR("Port 2") );
			_diagnosticPushPortBox.SelectedIndex = 0;
			_diagnosticPushPortBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_advancedTab.Controls.Add( _diagnosticPushPortBox );
			// Unsupported features hide their controls but keep the values loaded into them, so
			// ChangesMade still compares them. Several save blocks are also gated by support
			// flags.
			if( !SSXDriver.CurrentSensor.Supports.QueueForming )
			{
				_queueFormingCB.Hide();
			}
			if( !SSXDriver.CurrentSensor.Supports.PresenceUpdateTime )
			{
				_presenceUpdateTimeBox.Hide();
			}

			// Advanced-tab labels use a 7-point font. The washout units label below drops to 6
			// points at zoom factor 1 and keeps this font otherwise.
			font = new Font("Tahoma", 7, FontStyle.Bold );
			_washoutLbl = new SSMBaseLabel( new Rectangle(0,8,loc,14), false );
			_washoutLbl.TextFont = font;
			_washoutLbl.TextColor = Color.Black;
			_washoutLbl.Text = SSMMatrixStrings.STR("Wash-out Time");
			_washoutLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_washoutLbl.LabelForOjbect = SSMBaseLabel.LabelFor.textDisplayControl1;
			_advancedTab.AddLabel( _washoutLbl );
			if( BaseGlobals.ZoomFactor == 1 )
			{
				_washoutUnitsLbl = new SSMBaseLabel( new Rectangle(187,8,51,14), false );
        Font washoutFont = new Font("Tahoma", 6, FontStyle.Bold );
				_washoutUnitsLbl.TextFont = washoutFont;
			}
			else
			{
				_washoutUnitsLbl = new SSMBaseLabel( new Rectangle(180,8,51,14), false );
				_washoutUnitsLbl.TextAlign =  SSMBaseLabel.Alignment.Left;
				_washoutUnitsLbl.TextFont = font;
			}
			_washoutUnitsLbl.TextColor = Color.Black;
			_washoutUnitsLbl.Text = "(" + SSMMatrixStrings.STR("min.") + ")";
			_washoutUnitsLbl.TextAlign =  SSMBaseLabel.Alignment.Left;
			_washoutUnitsLbl.LabelForOjbect = SSMBaseLabel.LabelFor.textDisplayControl1;
			this._advancedTab.AddLabel( _washoutUnitsLbl );
			_queueFormingLbl = new SSMBaseLabel( new Rectangle(0,34,loc,14), false );
			_queueFormingLbl.TextFont = font;
			_queueFormingLbl.TextColor = Color.Black;
			_queueFormingLbl.Text = SSMMatrixStrings.STR("Queue Forming");
			_queueFormingLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_queueFormingLbl.LabelForOjbect = SSMBaseLabel.LabelFor.checkBox1;
			this._advancedTab.AddLabel( _queueFormingLbl );
			_presenceUpdateTimeLbl = new SSMBaseLabel( new Rectangle(0,56,loc,14), false );
			_presenceUpdateTimeLbl.TextFont = font;
			_presenceUpdateTimeLbl.TextColor = Color.Black;
			_presenceUpdateTimeLbl.Text = SSMMatrixStrings.STR("Presence Update Time");
			_presenceUpdateTimeLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_presenceUpdateTimeLbl.LabelForOjbect = SSMBaseLabel.LabelFor.checkBox1;
			this._advancedTab.AddLabel( _presenceUpdateTimeLbl );
			_presenceUnitsLbl = new SSMBaseLabel( new Rectangle(195,57,51,14), false );
			_presenceUnitsLbl.TextFont = font;
			_presenceUnitsLbl.TextColor = Color.Black;
			_presenceUnitsLbl.Text = SSMMatrixStrings.STR("(ms)");
			_presenceUnitsLbl.TextAlign =  SSMBaseLabel.Alignment.Left;
			_presenceUnitsLbl.LabelForOjbect = SSMBaseLabel.LabelFor.textDisplayControl1;
			this._advancedTab.AddLabel( _presenceUnitsLbl );
			// The plain Label controls from here on are real child controls rather than hand-drawn
			// labels. Their font is therefore zoomed and DPI-adjusted here instead of in a paint
			// handler.
			font = new Font("Tahoma", 7, FontStyle.Bold );
			font = BaseGlobals.Zoom( font );
			font = BaseGlobals.DpiAdjust( font );
			_trackHoldLbl = new Label();
			_trackHoldLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(-6,80,loc+6,14), true,true,false );
			_trackHoldLbl.Font = font;
			_trackHoldLbl.Text = SSMMatrixStrings.STR("Track Hold Time");
			_trackHoldLbl.TextAlign = ContentAlignment.MiddleRight;
			_advancedTab.Controls.Add( _trackHoldLbl );
			_trackHoldUnits = new Label();
			_trackHoldUnits.Bounds = BaseGlobals.MultiAdjust( new Rectangle(loc+43,80,32,14), true,true,false );
			_trackHoldUnits.Font = font;
			_trackHoldUnits.Text = SSMMatrixStrings.STR("(ms)");
			_trackHoldUnits.TextAlign = ContentAlignment.MiddleLeft;
			_advancedTab.Controls.Add( _trackHoldUnits );
			string mesg = SSMMatrixStrings.STR("How long a track will be held without a detection");
			// Each tooltip is attached to both the input and its label, so hovering over either
			// one shows the text.
			ToolTip ttTrackHold = new ToolTip();
			ttTrackHold.ShowAlways = true;
			ttTrackHold.SetToolTip( _trackHoldTime, mesg );
			ttTrackHold.SetToolTip( _trackHoldLbl, mesg );
			_stopBarNewTrackLbl = new Label();
			_stopBarNewTrackLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(-6,104,loc+6,14), true,true,false );
			_stopBarNewTrackLbl.Font = font;
			_stopBarNewTrackLbl.Text = SSMMatrixStrings.STR("New Tracks at Stop Bar");
			_stopBarNewTrackLbl.TextAlign = ContentAlignment.MiddleRight;
			_advancedTab.Controls.Add( _stopBarNewTrackLbl );
			mesg = SSMMatrixStrings.STR("Prevents a new detection at stop bar until it persists for 15 seconds.");
			ToolTip ttStopBar = new ToolTip();
			ttStopBar.ShowAlways = true;
			ttStopBar.SetToolTip( _stopBarNewTrack, mesg );
			ttStopBar.SetToolTip( _stopBarNewTrackLbl, mesg );
			_diagnosticPushPortLbl = new Label();
			_diagnosticPushPortLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(-6,128,loc+6,14), true,true,false );
			_diagnosticPushPortLbl.Font = font;
			_diagnosticPushPortLbl.Text = SSMMatrixStrings.STR("Diagnostic Push");
			_diagnosticPushPortLbl.TextAlign = ContentAlignment.MiddleRight;
			_advancedTab.Controls.Add( _diagnosticPushPortLbl );
			mesg = SSMMatrixStrings.STR("Sensor pushes diagnostic data over selected port.");
			ToolTip ttDiagPush = new ToolTip();
			ttDiagPush.ShowAlways = true;
			ttDiagPush.SetToolTip( _diagnosticPushPortBox, mesg );
			ttDiagPush.SetToolTip( _diagnosticPushPortLbl, mesg );
			// Track hold, new tracks at stop bar and diagnostic push are tied to the channel
			// inactive feature. They are hidden with their labels when it is absent, and
			// SaveCurrentSettings skips them in that case.
			if( !SSXDriver.CurrentSensor.Supports.ChannelInactive )
			{
				_trackHoldTime.Hide();
				_trackHoldLbl.Hide();
				_trackHoldUnits.Hide();
				_stopBarNewTrack.Hide();
				_stopBarNewTrackLbl.Hide();
				_diagnosticPushPortBox.Hide();
				_diagnosticPushPortLbl.Hide();
			}

			// weather
			_weatherTab.Paint += new PaintEventHandler(WeatherTabPaint);
			// This page is captioned Other and joins the tab control only when snow algorithms are
			// supported.
			_weatherTab.Enabled = true;
			_weatherTab.Location = BaseGlobals.MultiAdjust( new Point(4, 4),true,true,false );
			_weatherTab.Size = new Size( BaseGlobals.MultiAdjust(234,true,true), BaseGlobals.MultiAdjust(230,true,true) );
			_weatherTab.Text = SSMMatrixStrings.STR("Other");
			_weatherTab.MouseDown+=new MouseEventHandler(TabControlMouseDown);

			//snow algorithms
			_snowAlgorithmCB = new SSMBaseCheckBox(1);
			_snowAlgorithmCB.Bounds = BaseGlobals.MultiAdjust( new Rectangle(loc+4,6,12,12),true,true,false );
			_snowAlgorithmCB.Checked = false;
			_weatherTab.Controls.Add( _snowAlgorithmCB );
			//Blind Sensor
			_blindSensorCB = new SSMBaseCheckBox(2);
			_blindSensorCB.Text = SSMMatrixStrings.STR("Blind Sensor Triggers Failsafe");
			_blindSensorCB.Font = font;
			_blindSensorCB.Bounds = BaseGlobals.MultiAdjust( new Rectangle(loc+4,30,12,12),true,true,false );
			_blindSensorCB.Checked = false;
			_blindSensorCB.CheckStateChanged+=new SSMBaseCheckBox.CheckBoxEvent( OnBlindSensorCheckChange );
			_weatherTab.Controls.Add( _blindSensorCB );
			//possibly blind sensor
			font = new Font("Tahoma", 7, FontStyle.Bold );
			// Starts unchecked. After loading it is enabled only when the blind sensor check is
			// on, otherwise it is forced off.
			_possiblyBlindCB = new SSMBaseCheckBox(2);
			_possiblyBlindCB.Text = "";
			_possiblyBlindCB.Bounds = BaseGlobals.MultiAdjust( new Rectangle(loc+4,54,12,12),true,true,false );
			_possiblyBlindCB.Checked = false;
			_weatherTab.Controls.Add( _possiblyBlindCB );
			// noise supression
			_noiseSuppressionCheckBox = new SSMBaseCheckBox(1);
			_noiseSuppressionCheckBox.Bounds = BaseGlobals.MultiAdjust( new Rectangle(loc+4,78,12,12),true,true,false );
			_noiseSuppressionCheckBox.Checked = false;
			_weatherTab.Controls.Add( _noiseSuppressionCheckBox );
			// channel inactive failsafe
			_channelInactiveGroupBox = new SSMBaseGroupBox( new Rectangle(4,142,221,86), _weatherTab.BackColor );
			// The group caption uses the unzoomed 7-point font created just above. The labels
			// after it switch to a zoomed, DPI-adjusted font.
			_channelInactiveGroupBox.TextFont = font;
			_channelInactiveGroupBox.Text = SSMMatrixStrings.STR("Channel Inactive Failsafe");
			_weatherTab.AddLabel( _channelInactiveGroupBox.Label );
			font = new Font("Tahoma", 7, FontStyle.Bold );
			font = BaseGlobals.Zoom( font );
			font = BaseGlobals.DpiAdjust( font );
			_snowAlgorithmsLbl = new Label();
			_snowAlgorithmsLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(0,6,loc,14), true,true,false );
			_snowAlgorithmsLbl.Font = font;
			_snowAlgorithmsLbl.Text = SSMMatrixStrings.STR("Weather Optimizations");
			_snowAlgorithmsLbl.TextAlign = ContentAlignment.MiddleRight;
			_weatherTab.Controls.Add( _snowAlgorithmsLbl );
			string snowAlgMesg = SSMMatrixStrings.STR("Turns the fast updating background on/off. Used to allowsensor to quickly adapt to background changes from weather events");
			ToolTip ttSnowAlgCB = new ToolTip();
			ttSnowAlgCB.ShowAlways = true;
			ttSnowAlgCB.SetToolTip( _snowAlgorithmCB, snowAlgMesg );
			ttSnowAlgCB.SetToolTip( _snowAlgorithmsLbl, snowAlgMesg );
			_blindSensorLbl = new Label();
			_blindSensorLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(-6,30,loc+6,14), true,true,false );
			_blindSensorLbl.Font = font;
			_blindSensorLbl.Text = SSMMatrixStrings.STR("Blind Sensor Failsafe Check");
			_blindSensorLbl.TextAlign = ContentAlignment.MiddleRight;
			_weatherTab.Controls.Add( _blindSensorLbl );
			string blindSensorMesg = SSMMatrixStrings.STR("Turns the blind sensor failsafe check on/off");
			ToolTip ttBlindSensorCB = new ToolTip();
			ttBlindSensorCB.SetToolTip( _blindSensorCB, blindSensorMesg );
			ttBlindSensorCB.SetToolTip( _blindSensorLbl, blindSensorMesg );
			ttBlindSensorCB.ShowAlways = true;
			_possiblyBlindLbl = new Label();
			_possiblyBlindLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(-6,54,loc+6,14), true,true,false );
			_possiblyBlindLbl.Font = font;
			_possiblyBlindLbl.Text = SSMMatrixStrings.STR("Level 2 Blind Sensor Check");
			_possiblyBlindLbl.TextAlign = ContentAlignment.MiddleRight;
			_weatherTab.Controls.Add( _possiblyBlindLbl );
			string possiblyBlindMsg = SSMMatrixStrings.STR("Turns the possibly (level 2) blind sensor check on.");
			ToolTip ttPossiblyBlindCB = new ToolTip();
			ttPossiblyBlindCB.SetToolTip( _possiblyBlindCB, possiblyBlindMsg );
			ttPossiblyBlindCB.SetToolTip( _possiblyBlindLbl, possiblyBlindMsg );
			_noiseSuppressionLbl = new Label();
			_noiseSuppressionLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(0,78,loc,14), true,true,false );
			_noiseSuppressionLbl.Font = font;
			_noiseSuppressionLbl.Text = SSMMatrixStrings.STR("Noise Suppression");
			_noiseSuppressionLbl.TextAlign = ContentAlignment.MiddleRight;
			_weatherTab.Controls.Add( _noiseSuppressionLbl );
			string noiseSuppressionMsg = SSMMatrixStrings.STR("Turns the noise suppression filter on/off");
			ToolTip ttNoiseSuppressionCB = new ToolTip();
			ttNoiseSuppressionCB.SetToolTip( _noiseSuppressionCheckBox, noiseSuppressionMsg );
			ttNoiseSuppressionCB.SetToolTip( _noiseSuppressionLbl, noiseSuppressionMsg );

			// Warning message
			Font boldFont = new Font( "Tahoma", 12, FontStyle.Bold );
			// A red 12-point warning placed between the check boxes and the channel inactive
			// group. Its red border comes from _seeUserGuideLbl_Paint.
			_seeUserGuideLbl = new Label();
			_seeUserGuideLbl.ForeColor = Color.Red;
			_seeUserGuideLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(21, 92, 190, 42),true,true,false );
			_seeUserGuideLbl.Font = boldFont;
			_seeUserGuideLbl.Text = SSMMatrixStrings.STR("These settings should only be modified after referencing the Matrix User Guide or with assistance from Obdelin Support.");
			_seeUserGuideLbl.AutoSize = false;
			_seeUserGuideLbl.TextAlign = ContentAlignment.MiddleCenter;
			_weatherTab.Controls.Add( _seeUserGuideLbl );
			_seeUserGuideLbl.Paint += new PaintEventHandler(_seeUserGuideLbl_Paint);

			// The input column for the channel inactive group. The labels in the group span from 6
			// up to this offset.
			int ofset = 130;
			_channelInactiveCheckBox = new SSMBaseCheckBox(2);
			_channelInactiveCheckBox.Text = SSMMatrixStrings.STR("Channel Inactive Failsafe");
			_channelInactiveCheckBox.Font = font;
			_channelInactiveCheckBox.Bounds = BaseGlobals.MultiAdjust( new Rectangle(ofset+4,152,12,12),true,true,false );
			_channelInactiveCheckBox.Checked = false;
			_weatherTab.Controls.Add( _channelInactiveCheckBox );
			// The inactive timeout in seconds, 1–999, loaded with three digits such as 060.
			_channelInactiveTime = new IncDecBox("060");
			_channelInactiveTime.InputString = "060";
			_channelInactiveTime.ReadOnly = false;
			_channelInactiveTime.Location = BaseGlobals.Zoom( ofset+4,174 );
			_channelInactiveTime.FieldMinValues[0] = 1;
			_channelInactiveTime.FieldMaxValues[0] = 999;
			_channelInactiveTime.WrapFields[0] = true;
      _channelInactiveTime.DisplaySIP = true;
			_weatherTab.Controls.Add( _channelInactiveTime );
			// The minimum detection time in seconds, 0–99.9 with one decimal. ChangesMade treats
			// differences up to 0.1 as no change.
			_minDetectionTimeChannelInactive = new IncDecBox("01");
			_minDetectionTimeChannelInactive.ReadOnly = false;
			_minDetectionTimeChannelInactive.Location = BaseGlobals.Zoom( ofset+4,198 );
			_minDetectionTimeChannelInactive.FieldMinValues[0] = 0;
			_minDetectionTimeChannelInactive.FieldMaxValues[0] = 99.9;
			_minDetectionTimeChannelInactive.InputString = "01.0";
			_minDetectionTimeChannelInactive.PrecisionFields = new int[1]{1};
			_minDetectionTimeChannelInactive.WrapFields[0] = true;
      _minDetectionTimeChannelInactive.DisplaySIP = true;
			_weatherTab.Controls.Add( _minDetectionTimeChannelInactive );

			_channelInactiveLbl = new Label();
			_channelInactiveLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(6,150,ofset-6,14), true,true,false );
			_channelInactiveLbl.Font = font;
			_channelInactiveLbl.Text = SSMMatrixStrings.STR("Turn On");
			_channelInactiveLbl.TextAlign = ContentAlignment.MiddleRight;
			_weatherTab.Controls.Add( _channelInactiveLbl );
			string channelInactiveMesg = SSMMatrixStrings.STR("Turns the channel inactive failsafe feature on or off.");
			ToolTip ttInactiveCB = new ToolTip();
			ttInactiveCB.ShowAlways = true;
			ttInactiveCB.SetToolTip( _channelInactiveCheckBox, channelInactiveMesg );
			ttInactiveCB.SetToolTip( _channelInactiveLbl, channelInactiveMesg );
			_channelInactiveTimeLbl = new Label();
			_channelInactiveTimeLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(6,176,ofset-6,14), true,true,false );
			_channelInactiveTimeLbl.Font = font;
			_channelInactiveTimeLbl.Text = SSMMatrixStrings.STR("Inactive Timeout");
			_channelInactiveTimeLbl.TextAlign = ContentAlignment.MiddleRight;
			_weatherTab.Controls.Add( _channelInactiveTimeLbl );
			string inactiveTimeMesg = SSMMatrixStrings.STR("Sets the timeout for an inactive channel.");
			ToolTip ttInactiveTime = new ToolTip();
			ttInactiveTime.ShowAlways = true;
			ttInactiveTime.SetToolTip( _channelInactiveTime, inactiveTimeMesg );
			ttInactiveTime.SetToolTip( _channelInactiveTimeLbl, inactiveTimeMesg );
			_channelInactiveTimeUnitsLbl = new Label();
			_channelInactiveTimeUnitsLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(ofset+45,176,35,14), true,true,false );
			_channelInactiveTimeUnitsLbl.Font = font;
			_channelInactiveTimeUnitsLbl.Text = SSMMatrixStrings.STR("(secs)");
			_channelInactiveTimeUnitsLbl.TextAlign = ContentAlignment.MiddleLeft;
			_weatherTab.Controls.Add( _channelInactiveTimeUnitsLbl );
			ttInactiveTime.SetToolTip( _channelInactiveTimeUnitsLbl, inactiveTimeMesg );
			_minDetectionTimeChannelInactiveLbl = new Label();
			_minDetectionTimeChannelInactiveLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(6,200,ofset-6,14), true,true,false );
			_minDetectionTimeChannelInactiveLbl.Font = font;
			_minDetectionTimeChannelInactiveLbl.Text = SSMMatrixStrings.STR("Min Detection Time");
			_minDetectionTimeChannelInactiveLbl.TextAlign = ContentAlignment.MiddleRight;
			_weatherTab.Controls.Add( _minDetectionTimeChannelInactiveLbl );
			string minDetectionTimeMesg = SSMMatrixStrings.STR("Sets the minimum detection time for resetting the channel inactive timer.");
			ToolTip ttminDetectionTimeChannelInactive = new ToolTip();
			ttminDetectionTimeChannelInactive.ShowAlways = true;
			ttminDetectionTimeChannelInactive.SetToolTip( _minDetectionTimeChannelInactive, minDetectionTimeMesg );
			ttminDetectionTimeChannelInactive.SetToolTip( _minDetectionTimeChannelInactiveLbl, minDetectionTimeMesg );
			_minDetectionTimeChannelInactiveUnitsLbl = new Label();
			_minDetectionTimeChannelInactiveUnitsLbl.Bounds = BaseGlobals.MultiAdjust( new Rectangle(ofset+48,200,35,14), true,true,false );
			_minDetectionTimeChannelInactiveUnitsLbl.Font = font;
			_minDetectionTimeChannelInactiveUnitsLbl.Text = SSMMatrixStrings.STR("(secs)");
			_minDetectionTimeChannelInactiveUnitsLbl.TextAlign = ContentAlignment.MiddleLeft;
			_weatherTab.Controls.Add( _minDetectionTimeChannelInactiveUnitsLbl );
			ttminDetectionTimeChannelInactive.SetToolTip( _minDetectionTimeChannelInactiveUnitsLbl, minDetectionTimeMesg );
			// Snow algorithms also govern the blind sensor check, so both are hidden together.
			if( !SSXDriver.CurrentSensor.Supports.SnowAlgorithms )
			{
				_snowAlgorithmCB.Hide();
				_snowAlgorithmsLbl.Hide();
				_blindSensorCB.Hide();
				_blindSensorLbl.Hide();
			}
			if( !SSXDriver.CurrentSensor.Supports.PossiblyBlindCheck )
			{
				_possiblyBlindCB.Hide();
				_possiblyBlindLbl.Hide();
			}
			if( !SSXDriver.CurrentSensor.Supports.Oscillation )
			{
				_noiseSuppressionCheckBox.Hide();
				_noiseSuppressionLbl.Hide();
			}
			// Channel inactive support hides the whole failsafe group plus the track hold controls
			// already hidden earlier. Hiding a hidden control again has no further effect.
			if( !SSXDriver.CurrentSensor.Supports.ChannelInactive )
			{
				_channelInactiveCheckBox.Hide();
				_channelInactiveLbl.Hide();
				_channelInactiveTime.Hide();
				_channelInactiveTimeLbl.Hide();
				_channelInactiveTimeUnitsLbl.Hide();
				_minDetectionTimeChannelInactive.Hide();
				_minDetectionTimeChannelInactiveLbl.Hide();
				_minDetectionTimeChannelInactiveUnitsLbl.Hide();
				_trackHoldTime.Hide();
				_trackHoldLbl.Hide();
				_trackHoldUnits.Hide();
			}
	
			// tab control
			_settingsTabCtrl.Size = new Size( BaseGlobals.MultiAdjust(234,true,true), BaseGlobals.MultiAdjust(260,true,true) );
			// When the full framework is not in use, the panel is offset to (3,21) before scaling.
			// The OK/Undo/Cancel row below then sits at 245 instead of 253.
			if( !BaseGlobals.FullFramework )
			{
				_tabCtrlPanel.Location = BaseGlobals.MultiAdjust( new Point(3,21),true,true,false );
			}
			_settingsTabCtrl.Font = BaseGlobals.MultiAdjust( new Font( "Tahoma", 8, FontStyle.Bold ),true,true);
			_settingsTabCtrl.Controls.Add( _generalTab );
			_settingsTabCtrl.Controls.Add( _commTab );
			// General and Ports are always shown. The other two tabs depend on the WashoutTime and
			// SnowAlgorithms support flags.
			if( SSXDriver.CurrentSensor.Supports.WashoutTime )
			{
				_settingsTabCtrl.Controls.Add( _advancedTab );
			}
			if( SSXDriver.CurrentSensor.Supports.SnowAlgorithms )
			{
				_settingsTabCtrl.Controls.Add( _weatherTab );
			}
			_tabCtrlPanel.Controls.Add( _settingsTabCtrl );
			Controls.Add( _tabCtrlPanel );

			Point okPos;
			if( BaseGlobals.FullFramework )
			{
				okPos = BaseGlobals.RefPtAdjust( 21,253 );
			}
			else
			{
				okPos = BaseGlobals.RefPtAdjust( 21,245 );
			}
			// OKUndoCancel gets this form as its host and reports clicks through
			// OKUndoCancelClick. That handler also runs the Cancel that OnClosing simulates.
			_buttons = new OKUndoCancel( okPos, this );
			_buttons.OKUndoCancelClick += new OKUndoCancel.OKUndoCancelEvent(OKUndoCancelClick);

			// Query current port info
		  _sensor = SSXDriver.CurrentSensor;
			_supportsSnowBlindSensor = _sensor.Supports.SnowAlgorithms;
			_supportsPossiblyBlind = _sensor.Supports.PossiblyBlindCheck;
			_loadFailure = false;
			// Loading runs last because it fills the controls created above. A failure has already
			// shown its own message box before returning.
			if( !QueryCurrentSettings() )
			{
				_loadFailure = true;
			  Cursor.Current = Cursors.Default;
				return;
			}
		  Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Makes the level 2 blind check depend on the blind sensor check. Unchecking the blind
		/// sensor check also clears the level 2 check, so a save then sends it as off.
		/// </summary>
		private void OnBlindSensorCheckChange( object sender, EventArgs e )
		{
			_possiblyBlindCB.Enabled = _blindSensorCB.Checked;
			if( !_blindSensorCB.Checked )
				_possiblyBlindCB.Checked = false;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
		  base.Dispose( disposing );
		}

		/// <summary>
		/// Valid once the constructor returns; true means the form holds default values rather than
		/// the sensor's.
		/// </summary>
		public bool LoadFailure
		{
			get
			{
				return _loadFailure;
			}
		}

		/// <summary>
		/// Returns true when any control differs from the cached settings. Every comparison runs,
		/// with no early exit. The text fields are compared only when all three cached strings are
		/// non-null, and null characters are stripped from the cached strings first so padding in
		/// them does not count as an edit.
		/// </summary>
		public bool ChangesMade
		{
			get
			{
				bool ret = false;

				if( _sensor.Settings.Description != null && _sensor.Settings.Location != null && _sensor.Settings.Approach != null)
				{
					if( !_sensor.Settings.Description.Replace( "\0","" ).Equals( _descriptionBox.Text ) || !_sensor.Settings.Location.Replace( "\0","" ).Equals( _locationBox.Text ) || !_sensor.Settings.Approach.Replace( "\0","" ).Equals( _approachBox.Text) )
						ret = true;
				}
				if( _sensor.Settings.RFChannel != _rfChannelCombo.SelectedIndex )
					ret = true;
				if( _sensor.Settings.Source != SelectedDataSource )
					ret = true;
				// int.Parse reads the raw InputString of each delay box, which holds digits such
				// as 010.
				if( _sensor.Settings.Port[0].ResponseDelay != int.Parse(_port1DelayBox.InputString) || 
					_sensor.Settings.Port[1].ResponseDelay != int.Parse(_port2DelayBox.InputString) )
					ret = true;
				
				// The cache stores height in feet, so with Metric selected the metres in the box
				// are divided by 0.3048. For example, 6.1 m becomes 20.01 ft, and both sides are
				// compared as text rounded to one decimal: 20.0 against 20.0.
				double value = _sensorHeightBox.FieldFloatValues[0];
				if( _unitsCombo.SelectedIndex == 1 )
					value = (double)(_sensorHeightBox.FieldFloatValues[0] / 0.3048);
				if( _sensor.Settings.Height.ToString( "0.0" ) != value.ToString( "0.0" ) )
					ret = true;
				if( _sensor.Settings.WashoutTime != _washoutBox.FieldValues[0] )
					ret = true;

				PushCfg port = (PushCfg)_pushCombo.SelectedIndex;
				if( _sensor.Settings.DataPush != port )
					ret = true;
				if( (int)_sensor.Settings.Units != _unitsCombo.SelectedIndex )
					ret = true;
				if( _sensor.Settings.SnowAlgorithms != _snowAlgorithmCB.Checked )
					ret = true;
				if( _sensor.Settings.BlindSensor != _blindSensorCB.Checked )
					ret = true;
				if( _sensor.Settings.PossiblyBlindCheck != _possiblyBlindCB.Checked )
					ret = true;
				if( _sensor.Settings.QueueForming != _queueFormingCB.Checked )
					ret = true;
				if( _sensor.Settings.PresenceUpdateTime != _presenceUpdateTimes[_presenceUpdateTimeBox.SelectedIndex] )
					ret = true;
				if( _sensor.Settings.AdaptiveFilter != _noiseSuppressionCheckBox.Checked )
					ret = true;
				if( _sensor.Settings.ChannelInactiveFailsafe != _channelInactiveCheckBox.Checked )
					ret = true;
				if( _sensor.Settings.ChannelInactiveTime != _channelInactiveTime.FieldValues[0] )
					ret = true;
				// A difference of up to 0.1 s counts as equal. For example, a cached 0.95 against
				// a box value of 1.0 is not reported as a change.
				if( Math.Abs( _sensor.Settings.MinDetectionInactiveTime - _minDetectionTimeChannelInactive.FieldFloatValues[0] ) > 0.1 )
					ret = true;
				if( _sensor.Settings.TrackHoldTime != _trackHoldTime.FieldFloatValues[0] )
					ret = true;
				if( _sensor.Settings.NewTrackStopBar != _stopBarNewTrack.Checked )
					ret = true;
				port = (PushCfg)_diagnosticPushPortBox.SelectedIndex;
				if( _sensor.Settings.DiagnosticPush != port )
					ret = true;
				return ret;
			}
		}

		public DataSource SelectedDataSource
		{
			get
			{
				// Maps the combo's visible text back to a DataSource by comparing it with the same
				// localized strings used to fill the list. This works whether or not Replay was
				// removed, and any other text falls back to Antenna.
				if( _sourceCombo.Text == SSMMatrixStrings.STR("Antenna") )
					return DataSource.Antenna;
				else if( _sourceCombo.Text == SSMMatrixStrings.STR("Replay") )
					return DataSource.ReplayLog;
				else if( _sourceCombo.Text == SSMMatrixStrings.STR("Diagnostic") )
          return DataSource.Diagnostic;
				else
					return DataSource.Antenna;
			}
			// Positions the combo from _sensor.Settings.Source, and both callers pass that same
			// value. With Replay installed, the enum value is used directly as the index.
			// Otherwise Diagnostic goes to index 1 and everything else to 0, matching the
			// shortened list.
			set
			{
				if( _sensor.Settings.ReplayInstalled )
					_sourceCombo.SelectedIndex = (int)_sensor.Settings.Source;
				else
				{
					if( _sensor.Settings.Source == DataSource.Diagnostic )
						_sourceCombo.SelectedIndex = 1;
					else
						_sourceCombo.SelectedIndex = 0;
				}
			}
		}
		#region Event Handlers

		/// <summary>
		/// A close that does not come from the buttons first runs the Cancel path. That path may
		/// ask whether to discard changes and, if the user agrees, sets _closeMe and calls Close
		/// itself. Any close that leaves _closeMe false is cancelled.
		/// </summary>
		protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
		{
			if( !_closeMe )
			{
				OKUndoCancelClick( OKUndoCancel.OKUndoCancelResult.Cancel );
			}
			if( _closeMe )
			{
				base.OnClosing(e);
			}
			else
			{
				e.Cancel = true;
			}
			
		}

		/// <summary>
		/// Paints the background and the base content into the shared _bitmap, then copies only the
		/// clip rectangle to the screen. OnPaintBackground creates _bitmap, so it must have run
		/// before this method.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
		  Graphics graph = Graphics.FromImage(_bitmap);
		  PaintEventArgs ev = new PaintEventArgs( graph, e.ClipRectangle );
      
		  graph.Clear( BackColor );

      base.OnPaintBackground( ev );
		  base.OnPaint( ev );

		  // Source and destination use the same clip coordinates, so the bitmap region is copied
		  // one-to-one onto the form.
		  e.Graphics.DrawImage( _bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel );
      graph.Dispose();
		}

		/// <summary>
		/// The General tab's labels are not child controls, so this Paint handler is the only place
		/// they are drawn.
		/// </summary>
		private void GeneralTabPaint(object sender, PaintEventArgs e)
		{
			_serNumLbl.OnDraw( e.Graphics, false );
			_subnetLbl.OnDraw( e.Graphics, false );
			_descLbl.OnDraw( e.Graphics, false );
			_locationLbl.OnDraw( e.Graphics, false );
			_approachLbl.OnDraw( e.Graphics, false );
			_rfChanLbl.OnDraw( e.Graphics, false );
			_sensorHeightLbl.OnDraw( e.Graphics, false );
			_sensorHeightUnitsLbl.OnDraw( e.Graphics, false );
			_unitsLbl.OnDraw( e.Graphics, false );
		}

		/// <summary>
		/// Draws the Ports tab labels and group frame, then the arrow icon beside the delay row of
		/// the active port: y 41 for port index 0 and y 67 for index 1.
		/// </summary>
		private void CommTabPaint(object sender, PaintEventArgs e)
		{
			_port1Lbl.OnDraw( e.Graphics, false );
			_port2Lbl.OnDraw( e.Graphics, false );
			_pushLbl.OnDraw( e.Graphics, false );
			_sourceLbl.OnDraw( e.Graphics, false );
			_responseDelayBox.OnDraw( e.Graphics, false );
			switch( _curPortID )
			{
				case 0:
					BaseGlobals.DrawIcon( e.Graphics, _iconCurPort, 190, 41, false );
					break;
				case 1:
					BaseGlobals.DrawIcon( e.Graphics, _iconCurPort, 190, 67, false );
					break;
			}
		}

		/// <summary>
		/// The washout labels are always drawn. The presence and queue labels are drawn only when
		/// queue forming is supported.
		/// </summary>
		private void AdvancedTabPaint(object sender, PaintEventArgs e)
		{
			_washoutLbl.OnDraw( e.Graphics, false );
			_washoutUnitsLbl.OnDraw( e.Graphics, false );
			if( _supportsQueuePresence )
			{
				_presenceUpdateTimeLbl.OnDraw( e.Graphics, false );
				_presenceUnitsLbl.OnDraw( e.Graphics, false );
				_queueFormingLbl.OnDraw( e.Graphics, false );
			}
		}

		/// <summary>
		/// Draws the channel inactive group frame and caption only when the sensor supports that
		/// feature, matching the hidden controls.
		/// </summary>
		private void WeatherTabPaint(object sender, PaintEventArgs e)
		{
			if( SSXDriver.CurrentSensor.Supports.ChannelInactive )
			{
				_channelInactiveGroupBox.OnDraw( e.Graphics, false );	
			}
		}
		/// <summary>
		/// Creates _bitmap on first use, sized to the form's Width and Height at that moment, and
		/// lets the base paint the background into it rather than onto the screen.
		/// </summary>
		protected override void OnPaintBackground( PaintEventArgs e )
		{
			if( _bitmap == null )
				_bitmap = new Bitmap( Width, Height );
		
			Graphics graph = Graphics.FromImage( _bitmap );
			PaintEventArgs ev = new PaintEventArgs( graph, e.ClipRectangle );

			base.OnPaintBackground( ev );
			graph.Dispose();
		}


    #endregion

		#region Methods

		/// <summary>
		/// Fetches the configuration only if it has not been received yet, copies every cached
		/// setting into its control, then records the current port. On failure it shows a message
		/// box and returns false, and the controls keep whatever was loaded before the failure.
		/// </summary>
		private bool QueryCurrentSettings()
		{
			bool ret = true;

			if( !_sensor.ConfigurationReceived )
				ret = _sensor.GetConfig();
			if( ret )
			{
        		_descriptionBox.Text = _sensor.Settings.Description;
				_locationBox.Text = _sensor.Settings.Location;
				_approachBox.Text = _sensor.Settings.Approach;
				_serNumBox.Text = _sensor.SerialNumber;
				_rfChannelCombo.SelectedIndex = _sensor.Settings.RFChannel;
				_idBox.Text = _sensor.ID.ToString();
				// This removal runs once, from the constructor. The SelectedDataSource setter and
				// the Undo path rely on the shortened list that results.
				if( !_sensor.Settings.ReplayInstalled )
					_sourceCombo.Items.RemoveAt( 1 );
				// A source outside 0–2 leaves the combo on the constructor's default Antenna
				// selection.
				if( (int)_sensor.Settings.Source >= 0 && (int)_sensor.Settings.Source <= 2 )
					SelectedDataSource = _sensor.Settings.Source;
				_port1DelayBox.InputString = _sensor.Settings.Port[0].ResponseDelay.ToString();
				_port2DelayBox.InputString = _sensor.Settings.Port[1].ResponseDelay.ToString();
				// Setting the units index fires UnitsComboSelectedIndexChanged while _lastUnits
				// still holds the constructor's 0, so a Metric sensor rebuilds the height box
				// here. The height text written a few lines below then replaces the rebuilt box's
				// value.
				_unitsCombo.SelectedIndex = (int)_sensor.Settings.Units;
				_lastUnits = _unitsCombo.SelectedIndex;
				_washoutBox.InputString = _sensor.Settings.WashoutTime.ToString();
				if( SSXDriver.MetricUnits )
				{
					// The cached height is in feet and is multiplied by 0.3048 for metric display.
					// For example, 20 ft gives 6.096, which the " 00.0 " format shows as 06.1.
					_sensorHeightBox.InputString = (_sensor.Settings.Height * 0.3048).ToString( " 00.0 " );
					_sensorHeight = _sensor.Settings.Height * 0.3048;
				}
				else
				{
					_sensorHeightBox.InputString = _sensor.Settings.Height.ToString(" 00.0 ");
					_sensorHeight = _sensor.Settings.Height;
				}
				_snowAlgorithmCB.Checked	= _sensor.Settings.SnowAlgorithms;
				_blindSensorCB.Checked	= _sensor.Settings.BlindSensor;
				// The level 2 check takes its cached value only while the blind sensor check is
				// on. Otherwise it is forced off and disabled, the same rule
				// OnBlindSensorCheckChange applies later.
				if( _blindSensorCB.Checked )
				{
					_possiblyBlindCB.Checked = _sensor.Settings.PossiblyBlindCheck;
					_possiblyBlindCB.Enabled = true;
				}
				else
				{
					_possiblyBlindCB.Enabled = false;
					_possiblyBlindCB.Checked = false;
				}
				_prevPossiblyBlindChecked = _possiblyBlindCB.Checked;
				_pushCombo.SelectedIndex = (int)_sensor.Settings.DataPush;
				_diagnosticPushPortBox.SelectedIndex = (int)_sensor.Settings.DiagnosticPush;
				_queueFormingCB.Checked = _sensor.Settings.QueueForming;
				_noiseSuppressionCheckBox.Checked = _sensor.Settings.AdaptiveFilter;
				// Selects the first table entry that is not below the cached time. A cached 70
				// selects 72 (index 3), and 60 or less selects 60. A value above 100 finds nothing
				// and leaves the constructor's index 0.
				int offset = _sensor.Settings.PresenceUpdateTime;
				int index = 0;
				foreach( int presenceUpdateTime in _presenceUpdateTimes )
				{
					if( presenceUpdateTime >= offset )
					{
						_presenceUpdateTimeBox.SelectedIndex = index;
						break;
					}
					index++;
				}
				_channelInactiveCheckBox.Checked = _sensor.Settings.ChannelInactiveFailsafe;
				// The three-digit and one-decimal formats give the boxes the same shapes as their
				// starting text, for example 60 becomes 060 and 1 becomes 01.0.
				_channelInactiveTime.InputString = _sensor.Settings.ChannelInactiveTime.ToString( "000" );
				_minDetectionTimeChannelInactive.InputString = _sensor.Settings.MinDetectionInactiveTime.ToString( "00.0" );
				_trackHoldTime.InputString = _sensor.Settings.TrackHoldTime.ToString( "000" );
				_stopBarNewTrack.Checked = _sensor.Settings.NewTrackStopBar;
			}

			// query port info
			if( ret )
				ret = QueryCurrentPort();

			// Both a failed GetConfig and a failed port query end up here. The cursor is reset
			// before the modal dialog, which is placed using the form's current bounds.
			if( !ret )
			{
				Rectangle rect = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
				MessageDlg dlg = new MessageDlg( SSMMatrixStrings.STR("Failed to retrieve current sensor settings!"), Buttons.Ok, true, rect, 0,180,100 );
				dlg.Text = SSMMatrixStrings.STR("Query failed!");
				dlg.Icon = Icon;
				Cursor.Current = Cursors.Default;
				dlg.ShowDialog();
			}

			return ret;
		}

		/// <summary>
		/// Copies the current port into _curPortID for CommTabPaint. It makes no request to the
		/// sensor, so it always returns true.
		/// </summary>
		private bool QueryCurrentPort()
		{
			_curPortID = _sensor.Settings.CurrentPort;

			return true;
		}

		/// <summary>
		/// Close and Cancel both close the form, but only Cancel asks for confirmation when
		/// ChangesMade is true. Declining returns without setting _closeMe. Save may warn about
		/// long delays, then calls SaveCurrentSettings and closes only on success. Undo reloads
		/// every control from the cached settings.
		/// </summary>
		private void OKUndoCancelClick( OKUndoCancel.OKUndoCancelResult result )
		{
      if( result == OKUndoCancel.OKUndoCancelResult.Close || result == OKUndoCancel.OKUndoCancelResult.Cancel )
      {
				if( ChangesMade && result == OKUndoCancel.OKUndoCancelResult.Cancel )
				{
					Rectangle rect = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
					MessageDlg dlg = new MessageDlg( SSMMatrixStrings.STR("Close without saving changes?"), Buttons.OkCancel, true, rect );
					dlg.Text = SSMMatrixStrings.STR("Close?");
					dlg.Icon = Icon;
					dlg.ShowDialog();
					if( !dlg.Result )
						return;
				}
				_closeMe = true;
				Close();
      }
      else if( result == OKUndoCancel.OKUndoCancelResult.Save )
      {
				// The warning appears only when a delay actually changed and one of the new delays
				// is above SSXDriver.RxUserDelay. For example, with a limit of 100, changing port
				// 1 to 150 prompts, while an unchanged 150 does not.
				if( _sensor.Settings.Port[0].ResponseDelay != int.Parse(_port1DelayBox.InputString) || 
					_sensor.Settings.Port[1].ResponseDelay != int.Parse(_port2DelayBox.InputString) )
				{
					if( SSXDriver.RxUserDelay < int.Parse( _port1DelayBox.InputString ) || 
						SSXDriver.RxUserDelay < int.Parse( _port2DelayBox.InputString ) )
					{
						Rectangle rect = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
            MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Setting a Response Delay that exceeds the timeout may cause communcation issues. Save anyway?"), Buttons.YesNo, true, rect, 0, 180, 120 );
						messageDlg.Text = SSMMatrixStrings.STR("Warning!");
						messageDlg.Icon = Icon;
						if( messageDlg.ShowDialog() == DialogResult.No )
							return;
					}
				}

				bool saved = SaveCurrentSettings();
				// Clears the heartbeat suspension set by SaveCurrentSettings, including after its
				// early returns on a cancelled retry or a delay below 10.
				SSXDriver.SuspendHeartbeat = false;
				if( saved )
				{
					_closeMe = true;
					Close();
				}
      }
			else if( result == OKUndoCancel.OKUndoCancelResult.Undo )
			{
				// Delays are written back with three digits, for example 10 as 010, matching the
				// box's starting text.
				_port1DelayBox.InputString = string.Format("{0:000}", _sensor.Settings.Port[0].ResponseDelay );
				_port2DelayBox.InputString = string.Format("{0:000}", _sensor.Settings.Port[1].ResponseDelay );
				_rfChannelCombo.SelectedIndex = _sensor.Settings.RFChannel;
				_idBox.Text = _sensor.ID.ToString();
				_descriptionBox.Text = _sensor.Settings.Description;
				_locationBox.Text = _sensor.Settings.Location;
				_approachBox.Text = _sensor.Settings.Approach;
				_serNumBox.Text = _sensor.SerialNumber;
				if( (int)_sensor.Settings.Source >= 0 && (int)_sensor.Settings.Source <= 2 )
					SelectedDataSource = _sensor.Settings.Source;
				// Reselecting the units fires UnitsComboSelectedIndexChanged when they differ from
				// _lastUnits. That rebuilds the height box before the cached height is written
				// into it below.
				_unitsCombo.SelectedIndex = (int)_sensor.Settings.Units;
				if( SSXDriver.MetricUnits )
				{
					_sensorHeightBox.InputString = (_sensor.Settings.Height * 0.3048).ToString( " 00.0 " );
					_sensorHeight = _sensor.Settings.Height * 0.3048;
				}
				else
				{
					_sensorHeightBox.InputString = _sensor.Settings.Height.ToString( " 00.0 " );
					_sensorHeight = _sensor.Settings.Height;
				}
				_snowAlgorithmCB.Checked	= _sensor.Settings.SnowAlgorithms;
				_blindSensorCB.Checked	= _sensor.Settings.BlindSensor;
				if( _blindSensorCB.Checked )
				{
					_possiblyBlindCB.Checked = _sensor.Settings.PossiblyBlindCheck;
					_possiblyBlindCB.Enabled = true;
				}
				else
				{
					_possiblyBlindCB.Enabled = false;
					_possiblyBlindCB.Checked = false;
				}
				_queueFormingCB.Checked = _sensor.Settings.QueueForming;
				int presenceOffset = _sensor.Settings.PresenceUpdateTime;
				int i = 0;
				// Unlike QueryCurrentSettings, Undo selects only an exact match. A cached time
				// that is not in the table leaves the current selection unchanged.
				foreach( int presenceUpdateTime in _presenceUpdateTimes )
				{
					if( presenceUpdateTime == presenceOffset )
						_presenceUpdateTimeBox.SelectedIndex = i;
					i++;
				}
				_washoutBox.InputString = _sensor.Settings.WashoutTime.ToString( "00" );

				_pushCombo.SelectedIndex = (int)_sensor.Settings.DataPush;
				_diagnosticPushPortBox.SelectedIndex = (int)_sensor.Settings.DiagnosticPush;
				_noiseSuppressionCheckBox.Checked = _sensor.Settings.AdaptiveFilter;
				_trackHoldTime.InputString = _sensor.Settings.TrackHoldTime.ToString( "000" );
				_stopBarNewTrack.Checked = _sensor.Settings.NewTrackStopBar;
				_channelInactiveCheckBox.Checked = _sensor.Settings.ChannelInactiveFailsafe;
				_channelInactiveTime.InputString = _sensor.Settings.ChannelInactiveTime.ToString( "000" );
				_minDetectionTimeChannelInactive.InputString = _sensor.Settings.MinDetectionInactiveTime.ToString( "00.0" );
				// Repaints the whole form so the hand-drawn tab labels and the port arrow reflect
				// the restored values.
				Refresh();
			}
		}

		/// <summary>
		/// Sends one set message per changed setting in a fixed order, each inside a loop that
		/// retries while the dialog returns Yes. Cancelling at any step returns false at once, with
		/// earlier steps already applied to the sensor and the cache. If at least one step
		/// succeeded, the configuration is stored to flash and push may be stopped. Returns true
		/// when no step was cancelled, including when nothing changed.
		/// </summary>
		private bool SaveCurrentSettings()
		{
			bool accepted = false;

			// The heartbeat stays suspended for the whole save. Early returns leave it set, and
			// OKUndoCancelClick clears it after the call.
			SSXDriver.SuspendHeartbeat = true;

			// A delay below 10 aborts the save before anything is sent. Focus moves to the port 1
			// box if it is the low one, otherwise to the port 2 box.
			if( int.Parse( _port1DelayBox.InputString ) < 10 || int.Parse( _port2DelayBox.InputString ) < 10 )
			{
				Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
				MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Minimum Response Delay settings are 10"), Buttons.Ok, true, bouds );
				messageDlg.ShowDialog();
				if( int.Parse( _port1DelayBox.InputString ) < 10 )
				{
					_port1DelayBox.Focus();
				}
				else if( int.Parse( _port2DelayBox.InputString ) < 10 )
				{
					_port2DelayBox.Focus();
				}

				return false;
			}

			if( _sensor.Settings.Description != null && _sensor.Settings.Location != null && _sensor.Settings.Approach != null)
			{
				// All three user strings go out in one message whenever any of them differs. The
				// comparison is skipped when any cached string is null.
				if( !_sensor.Settings.Description.Replace( "\0","" ).Equals( _descriptionBox.Text ) || !_sensor.Settings.Location.Replace( "\0","" ).Equals( _locationBox.Text ) || !_sensor.Settings.Approach.Replace( "\0","" ).Equals( _approachBox.Text ) )
				{
					bool setDesc = true;
					while( setDesc )
					{
						// Refresh forces a synchronous repaint before Communicate blocks the UI
						// thread, and runs again on every retry.
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						UserStringsSetMsg downMsg = new UserStringsSetMsg();
						downMsg.Description = _descriptionBox.Text;
						downMsg.Location = _locationBox.Text;
						downMsg.ApproachName = _approachBox.Text;
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						// A missing or invalid response and a non-zero MessageResult both count as
						// failure. The loop repeats only when the dialog returns DialogResult.Yes,
						// and any other answer returns false.
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.Description = _descriptionBox.Text;
							_sensor.Settings.Location = _locationBox.Text;
							_sensor.Settings.Approach = _approachBox.Text;
							// After the sensor accepts the strings, the new location and approach
							// are also pushed to ConnectMenuPanel's device view.
							TelreRio.ConnectMenuPanel.UpdateDeviceView( _sensor.Settings.Location, _sensor.Settings.Approach );
							accepted = true;
							setDesc = false;
						}
					}
				}
			}

			//save rf channel
			if( _sensor.Settings.RFChannel != _rfChannelCombo.SelectedIndex )
			{
				// The RF channel message gets 400 added to its timeout. On success the cache takes
				// the channel from the message, and push is stopped afterwards.
				bool setDesc = true;
				while( setDesc )
				{
					Refresh();

					Cursor.Current = Cursors.WaitCursor;
					RadarChannelSetMsg downMsg = new RadarChannelSetMsg();
					downMsg.Channel = _rfChannelCombo.SelectedIndex;
                    downMsg.AddedTimeout += 400;
					downMsg.Communicate();

					Cursor.Current = Cursors.Default;
  
					if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
					{
						Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
						MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
						if( messageDlg.ShowDialog() != DialogResult.Yes )
						{
							setDesc = false;
							return setDesc;
						}
					}
					else
					{
						_sensor.Settings.RFChannel = downMsg.Channel;
						accepted = true;
						setDesc = false;
						// need to stop push to restart push
						StopPushMsg stopPushMsg = new StopPushMsg();
						// Each stop request uses a disabled comm id, a duration of 150 and
						// IgnoreError, and is sent twice 20 ms apart. When push is Both, the
						// payload id is replaced by _stopAllPushMsgId.
						stopPushMsg.Mode = SSXMsg.MsgMode.customCommID;
						stopPushMsg.ChangeCommID = (int)CommID.Disabled;
						stopPushMsg.Duration = 150;
						stopPushMsg.IgnoreError = true;
						if( _sensor.Settings.DataPush == PushCfg.Both )
						{
							stopPushMsg.RequestPacket.Payload.MsgID = _stopAllPushMsgId;
						}
						stopPushMsg.Communicate();
						System.Threading.Thread.Sleep( 20 );
						stopPushMsg.Communicate();
					}
				}
			}

			// save data source if connected, or not
			if( _sensor.Settings.Source != SelectedDataSource )
			{
				// The source is sent from SelectedDataSource, which reads the combo's text. On
				// success the cache takes the value echoed in the message, and push is stopped as
				// for the RF channel.
				bool setDesc = true;
				while( setDesc )
				{
					Refresh();
					Cursor.Current = Cursors.WaitCursor;
					DataSourceSetMsg downMsg = new DataSourceSetMsg();
					downMsg.Source = SelectedDataSource;
					downMsg.Communicate();
					Cursor.Current = Cursors.Default;

					if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
					{
						Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
						MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
						if( messageDlg.ShowDialog() != DialogResult.Yes )
						{
							setDesc = false;
							return setDesc;
						}
					}
					else
					{
						_sensor.Settings.Source = downMsg.Source;
						accepted = true;
						setDesc = false;
						// need to stop push to restart push
						StopPushMsg stopPushMsg = new StopPushMsg();
						stopPushMsg.Mode = SSXMsg.MsgMode.customCommID;
						stopPushMsg.ChangeCommID = (int)CommID.Disabled;
						stopPushMsg.Duration = 150;
						stopPushMsg.IgnoreError = true;
						if( _sensor.Settings.DataPush == PushCfg.Both )
						{
							stopPushMsg.RequestPacket.Payload.MsgID = _stopAllPushMsgId;
						}
						stopPushMsg.Communicate();
						// pause in the middle to give MicroChip the time to re-initialize
						System.Threading.Thread.Sleep( 20 );
						stopPushMsg.Communicate();
					}
				}
			}

			// save response delays
			if( _sensor.Settings.Port[0].ResponseDelay != int.Parse(_port1DelayBox.InputString) || 
				_sensor.Settings.Port[1].ResponseDelay != int.Parse(_port2DelayBox.InputString) )
			{
				bool setDesc = true;
				while( setDesc )
				{
					Refresh();

					Cursor.Current = Cursors.WaitCursor;
					ResponseDelaySetMsg downMsg = new ResponseDelaySetMsg();
					// Both delays go out in one message. The cached delays are assigned in the
					// same statements as the message fields, before the exchange.
					_sensor.Settings.Port[0].ResponseDelay = downMsg.Port0_Delay = 
						int.Parse(_port1DelayBox.InputString);
					_sensor.Settings.Port[1].ResponseDelay = downMsg.Port1_Delay = 
						int.Parse(_port2DelayBox.InputString);
					downMsg.Communicate();

					Cursor.Current = Cursors.Default;
  
					if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
					{
						Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
						MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
						if( messageDlg.ShowDialog() != DialogResult.Yes )
						{
							setDesc = false;
							return setDesc;
						}
					}
					else
					{
						accepted = true;
						setDesc = false;
					}
				}
			}

      // sensor height
			double value = _sensorHeightBox.FieldFloatValues[0];
			if( _unitsCombo.SelectedIndex == 1 )
				value = (double)(_sensorHeightBox.FieldFloatValues[0] / 0.3048);
			if( Math.Abs( _sensor.Settings.Height - value ) > 0.1 )
			{
				bool setDesc = true;
				while( setDesc )
				{
					Refresh();

					Cursor.Current = Cursors.WaitCursor;
					// The height message is built for the sensor's DSP version, gets 400 added to
					// its timeout and carries the height in feet.
					SensorHeightSetMsg downMsg = new SensorHeightSetMsg( SSXDriver.CurrentSensor.DspVersion );
					downMsg.SensorHeight = value;
                    downMsg.AddedTimeout += 400;
					downMsg.Communicate();
					Cursor.Current = Cursors.Default;
  
					if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
					{
						Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
						MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
						if( messageDlg.ShowDialog() != DialogResult.Yes )
						{
							setDesc = false;
							return setDesc;
						}
					}
					else
					{
						_sensor.Settings.Height = value;
						accepted = true;
						setDesc = false;
						// need to stop push to restart push
						StopPushMsg stopPushMsg = new StopPushMsg();
						stopPushMsg.Mode = SSXMsg.MsgMode.customCommID;
						stopPushMsg.ChangeCommID = (int)CommID.Disabled;
						stopPushMsg.Duration = 150;
						stopPushMsg.IgnoreError = true;
						if( _sensor.Settings.DataPush == PushCfg.Both )
						{
							stopPushMsg.RequestPacket.Payload.MsgID = _stopAllPushMsgId;
						}
						stopPushMsg.Communicate();
						// pause in the middle to give MicroChip the time to re-initialize
						System.Threading.Thread.Sleep( 20 );
						stopPushMsg.Communicate();
					}
				}
			}

			// The push combo index is cast to PushCfg, so None, Port 1, Port 2 and Both map to the
			// enum's first four values.
			PushCfg port = (PushCfg)_pushCombo.SelectedIndex;
			if( _sensor.Settings.DataPush != port )
			{
				bool setDesc = true;
				while( setDesc )
				{
					Refresh();

					Cursor.Current = Cursors.WaitCursor;
					DataPortSetMsg downMsg = new DataPortSetMsg();
					downMsg.DataPort = port;
					downMsg.Communicate();

					Cursor.Current = Cursors.Default;
  
					if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
					{
						Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
						MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
						if( messageDlg.ShowDialog() != DialogResult.Yes )
						{
							setDesc = false;
							return setDesc;
						}
					}
					else
					{
						// need to stop push to restart push
						if( _sensor.Settings.DataPush == PushCfg.Both )
						{
							// When push was Both and the new single port is not the one in use, a
							// StopAllPushMsg addressed to this sensor's ID is sent twice with zero
							// duration. That happens for Port1 while on port index 1, or Port2
							// while on index 0. The old value is checked before the cache is
							// updated below.
							if( ( downMsg.DataPort == PushCfg.Port1 && _sensor.Settings.CurrentPort == 1 ) ||
								( downMsg.DataPort == PushCfg.Port2 && _sensor.Settings.CurrentPort == 0 ) )
							{
								StopAllPushMsg stopPushMsg = new StopAllPushMsg();
								stopPushMsg.Duration = 0;
								stopPushMsg.ChangeCommID = _sensor.ID;
								stopPushMsg.Communicate();
								stopPushMsg.Communicate();
							}
						}
						_sensor.Settings.DataPush = downMsg.DataPort;
						accepted = true;
						setDesc = false;
					}
				}
			}

			if( (int)_sensor.Settings.Units != _unitsCombo.SelectedIndex )
			{
				// Units are sent as the combo index cast to MeasurementUnits. Height was already
				// sent in feet above, so this step does not change it.
				bool setUnits = true;
				while( setUnits )
				{
					Refresh();

					Cursor.Current = Cursors.WaitCursor;
					MeasurementUnitsSetMsg unitsMsg = new MeasurementUnitsSetMsg();
                    unitsMsg.Units = (MeasurementUnits)_unitsCombo.SelectedIndex;
					unitsMsg.Communicate();

					Cursor.Current = Cursors.Default;
  
					if( !unitsMsg.ValidResponse || unitsMsg.MessageResult != 0 )
					{
						Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
						MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
						if( messageDlg.ShowDialog() != DialogResult.Yes )
						{
							setUnits = false;
							return setUnits;
						}
					}
					else
					{
						_sensor.Settings.Units = unitsMsg.Units;
						accepted = true;
						setUnits = false;
					}
				}
			}

			// save washout time
			if( _sensor.Settings.WashoutTime != _washoutBox.FieldValues[0] )
			{
				bool setDesc = true;
				while( setDesc )
				{
					Refresh();

					Cursor.Current = Cursors.WaitCursor;
					WashoutTimeSetMsg downMsg = new WashoutTimeSetMsg( SSXDriver.CurrentSensor.DspVersion );
					// The old washout is kept so the cache can be restored if the exchange fails,
					// because the new value goes into the cache and the message in one statement.
					int washout = _sensor.Settings.WashoutTime;
					_sensor.Settings.WashoutTime = downMsg.WashoutTime = _washoutBox.FieldValues[0];
					downMsg.Communicate();
					Cursor.Current = Cursors.Default;
  
					if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
					{
						// restore original value
						_sensor.Settings.WashoutTime = washout;
						Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
						MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
						if( messageDlg.ShowDialog() != DialogResult.Yes )
						{
							setDesc = false;
							return setDesc;
						}
					}
					else
					{
						accepted = true;
						setDesc = false;
					}
				}
			}

			// save snow algorithm
			if( _supportsSnowBlindSensor )
			{
				// Snow algorithms are written only when the support flag captured in the
				// constructor is set, even though the checkbox value was loaded either way.
				if( _sensor.Settings.SnowAlgorithms != _snowAlgorithmCB.Checked )
				{
					bool setDesc = true;
					while( setDesc )
					{
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						SnowAlgorithmSetMsg downMsg = new SnowAlgorithmSetMsg();
						downMsg.SnowAlgorithm = 
							_snowAlgorithmCB.Checked;
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.SnowAlgorithms = downMsg.SnowAlgorithm;
							accepted = true;
							setDesc = false;
						}
					}
				}
			}

			// save blind sensor
			if( _supportsSnowBlindSensor )
			{
				// The blind sensor check is written with its own BlindSensorSetMsg, after the snow
				// step and under the same support flag.
				if( _sensor.Settings.BlindSensor != _blindSensorCB.Checked )
				{
					bool setDesc = true;
					while( setDesc )
					{
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						BlindSensorSetMsg downMsg = new BlindSensorSetMsg();
						downMsg.BlindSensor = 
							_blindSensorCB.Checked;
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.BlindSensor = downMsg.BlindSensor;
							accepted = true;
							setDesc = false;
						}
					}
				}			
			}

			// save possibly blind sensor
			if( _supportsPossiblyBlind )
			{
				if( _sensor.Settings.PossiblyBlindCheck != _possiblyBlindCB.Checked )
				{
					bool setDesc = true;
					while( setDesc )
					{
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						// The level 2 check reuses BlindSensorSetMsg. PossiblyBlindMsg selects the
						// possibly-blind failsafe setting, BlindSensor carries the checkbox state,
						// and the cache stores the result as PossiblyBlindCheck.
						BlindSensorSetMsg downMsg = new BlindSensorSetMsg();
						downMsg.PossiblyBlindMsg = (byte)PossiblyBlindVals.setPossiblyBlindFailsafe;
						downMsg.BlindSensor = 
							_possiblyBlindCB.Checked;
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.PossiblyBlindCheck = downMsg.BlindSensor;
							accepted = true;
							setDesc = false;
						}
					}
				}			
			}

			// save queue forming
			if( _supportsQueuePresence )
			{
				// Queue forming is written only when the sensor reported support for it, the same
				// flag that decides whether its labels are drawn.
				if( _sensor.Settings.QueueForming != _queueFormingCB.Checked )
				{
					bool setDesc = true;
					while( setDesc )
					{
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						QueueFormingSetMsg downMsg = new QueueFormingSetMsg();
						downMsg.QueueForming = 
							_queueFormingCB.Checked;
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.QueueForming = downMsg.QueueForming;
							accepted = true;
							setDesc = false;
						}
					}
				}
			}

			// save oscillation
			if( SSXDriver.CurrentSensor.Supports.Oscillation )
			{
				// The noise suppression checkbox maps to the sensor's adaptive filter and is
				// written only when oscillation is supported.
				if( _sensor.Settings.AdaptiveFilter != _noiseSuppressionCheckBox.Checked )
				{
					bool setDesc = true;
					while( setDesc )
					{
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						AdaptiveFilterSetMsg downMsg = new AdaptiveFilterSetMsg();
						downMsg.AdaptiveFilter = 
							_noiseSuppressionCheckBox.Checked;
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.AdaptiveFilter = downMsg.AdaptiveFilter;
							accepted = true;
							setDesc = false;
						}
					}
				}
			}
			// Save Channel Inactive Parameters
			if( _sensor.Supports.ChannelInactive )
			{
				// save track hold time
				if( _sensor.Settings.TrackHoldTime != _trackHoldTime.FieldValues[0] )
				{
					// Track hold time is compared and sent as the integer FieldValues[0], and the
					// cache takes the value echoed in the message.
					bool setDesc = true;
					while( setDesc )
					{
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						TrackHoldTimeSetMsg downMsg = new TrackHoldTimeSetMsg();
						downMsg.TrackHoldTime = 
							_trackHoldTime.FieldValues[0];
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.TrackHoldTime = downMsg.TrackHoldTime;
							accepted = true;
							setDesc = false;
						}
					}
				}            
				// save new track stop bar
				if( _sensor.Settings.NewTrackStopBar != _stopBarNewTrack.Checked )
				{
					bool setDesc = true;
					while( setDesc )
					{
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						NewTrackStopBarSetMsg downMsg = new NewTrackStopBarSetMsg();
						downMsg.NewTrackStopBar = 
							_stopBarNewTrack.Checked;
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.NewTrackStopBar = downMsg.NewTrackStopBar;
							accepted = true;
							setDesc = false;
						}
					}
				}            
				//save channel inactive failsafe
				if( _sensor.Settings.ChannelInactiveFailsafe != _channelInactiveCheckBox.Checked )
				{
					// This step toggles the failsafe alone. The timeout step that follows sends
					// the same flag again together with its parameters.
					bool setDesc = true;
					while( setDesc )
					{
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						ChannelInactiveSetMsg downMsg = new ChannelInactiveSetMsg();
						downMsg.ChannelInactive = 
							_channelInactiveCheckBox.Checked;
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.ChannelInactiveFailsafe = downMsg.ChannelInactive;
							accepted = true;
							setDesc = false;
						}
					}
				}            
				// save Channel Inactive parameters
				if( _sensor.Settings.ChannelInactiveTime != _channelInactiveTime.FieldValues[0] || _sensor.Settings.MinDetectionInactiveTime != _minDetectionTimeChannelInactive.FieldFloatValues[0] )
				{
					// Timeout and minimum detection time go out in one ChannelInactiveSetMsg that
					// also carries the current checkbox state, so it agrees with the toggle step
					// above. On success the cache takes all three values.
					bool setDesc = true;
					while( setDesc )
					{
						Refresh();
						Cursor.Current = Cursors.WaitCursor;
						ChannelInactiveSetMsg downMsg = new ChannelInactiveSetMsg();
						ChannelInactiveSettings cinact = new ChannelInactiveSettings();
						cinact.InactiveTime = _channelInactiveTime.FieldValues[0];
						cinact.MinDetectionTime = _minDetectionTimeChannelInactive.FieldFloatValues[0];
						downMsg.ChannelInactive = _channelInactiveCheckBox.Checked;
						downMsg.Settings = cinact;
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.ChannelInactiveTime = cinact.InactiveTime;
							_sensor.Settings.MinDetectionInactiveTime = cinact.MinDetectionTime;
							_sensor.Settings.ChannelInactiveFailsafe = downMsg.ChannelInactive;
							accepted = true;
							setDesc = false;
						}
					}
				}            
				// save diagnostic push port
				port = (PushCfg)_diagnosticPushPortBox.SelectedIndex;
				// Diagnostic push is sent as a PushCfg cast from the combo index, with 0–2 meaning
				// None, Port 1 and Port 2.
				if( _sensor.Settings.DiagnosticPush != port )
				{
					bool setDesc = true;
					while( setDesc )
					{
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						DiagnosticPushSetMsg downMsg = new DiagnosticPushSetMsg();
						downMsg.DiagnosticPush = port;
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.DiagnosticPush = downMsg.DiagnosticPush;
							accepted = true;
							setDesc = false;
						}
					}
				}
			}
			// save Presence Update Time
			if( _supportsQueuePresence )
			{
				// The presence time is looked up through the combo index into _presenceUpdateTimes
				// and saved only when queue forming is supported.
				if( _sensor.Settings.PresenceUpdateTime != this._presenceUpdateTimes[this._presenceUpdateTimeBox.SelectedIndex] )
				{

					bool setDesc = true;
					while( setDesc )
					{
						Refresh();

						Cursor.Current = Cursors.WaitCursor;
						PresenceUpdateTimeSetMsg downMsg = new PresenceUpdateTimeSetMsg();
						downMsg.PresenceUpdateTime = _presenceUpdateTimes[this._presenceUpdateTimeBox.SelectedIndex];
						downMsg.Communicate();

						Cursor.Current = Cursors.Default;
  
						if( !downMsg.ValidResponse || downMsg.MessageResult != 0 )
						{
							Rectangle bouds = new Rectangle( ActualLocation.X, ActualLocation.Y, Width, Height );
							MessageDlg messageDlg = new MessageDlg( SSMMatrixStrings.STR("Failed to save!"), Buttons.RetryCancel, true, bouds );
							if( messageDlg.ShowDialog() != DialogResult.Yes )
							{
								setDesc = false;
								return setDesc;
							}
						}
						else
						{
							_sensor.Settings.PresenceUpdateTime = downMsg.PresenceUpdateTime;
							accepted = true;
							setDesc = false;
						}
					}
				}
			}
			// Everything below runs only if no step was cancelled. The flash store and push stop
			// happen only when at least one write succeeded.
			Cursor.Current = Cursors.WaitCursor;
			// store everything to flash
			if( accepted )
			{
				StoreConfigToFlash();
				// After the flash store, push is stopped if data push is Both, or if data or
				// diagnostic push targets the port in use, where port index 0 pairs with Port1 and
				// 1 with Port2. Unlike the earlier stop requests, this one is sent twice with no
				// pause and without IgnoreError.
				if( SSXDriver.CurrentSensor.Settings.DataPush == PushCfg.Both ||
					( SSXDriver.CurrentSensor.Settings.CurrentPort == 0 && SSXDriver.CurrentSensor.Settings.DataPush == PushCfg.Port1 ) ||
					( SSXDriver.CurrentSensor.Settings.CurrentPort == 1 && SSXDriver.CurrentSensor.Settings.DataPush == PushCfg.Port2 ) ||
					( SSXDriver.CurrentSensor.Settings.CurrentPort == 0 && SSXDriver.CurrentSensor.Settings.DiagnosticPush == PushCfg.Port1 ) ||
					( SSXDriver.CurrentSensor.Settings.CurrentPort == 1 && SSXDriver.CurrentSensor.Settings.DiagnosticPush == PushCfg.Port2 ) )
				{
					StopPushMsg stopPushMsg = new StopPushMsg();
					if( _sensor.Settings.DataPush == PushCfg.Both )
					{
						stopPushMsg.RequestPacket.Payload.MsgID = _stopAllPushMsgId;
					}
					stopPushMsg.Mode = SSXMsg.MsgMode.customCommID;
					stopPushMsg.ChangeCommID = (int)CommID.Disabled;
					stopPushMsg.Duration = 150;
					stopPushMsg.Communicate();
					stopPushMsg.Communicate();
				}

			}
			SSXDriver.SuspendHeartbeat = false;
			Cursor.Current = Cursors.Default;
			return true;
		}

		/// <summary>
		/// Sends a single SaveToFlashMsg. Its response is not checked, so the result of the store
		/// does not affect what SaveCurrentSettings returns.
		/// </summary>
		private void StoreConfigToFlash()
		{
			Cursor.Current = Cursors.WaitCursor;
			SaveToFlashMsg msg = new SaveToFlashMsg();
			msg.Communicate();
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Maps true to 1 and false to 0.
		/// </summary>
		private int BoolToInt( bool state )
		{
			if( state )
				return 1;
			else
				return 0;
		}

		/// <summary>
		/// Forwards a mouse press on a tab page to the form's own OnMouseDown, so the form's mouse
		/// handling also sees clicks that land on the tabs.
		/// </summary>
		private void TabControlMouseDown(object sender, MouseEventArgs e)
		{
			OnMouseDown( e );
		}

		/// <summary>
		/// Rebuilds the height box for the newly selected units, so the new box gets the matching
		/// limits (10–60 ft or 3.1–18.2 m), and converts the shown value. For example, 20.0 ft
		/// switched to Metric gives 20.0 × 0.3048 = 6.096, shown as 06.1. Switching 6.1 m back to
		/// Standard gives 20.01, shown as 20.0.
		/// </summary>
		private void UnitsComboSelectedIndexChanged(object sender, EventArgs e)
		{
			if( _unitsCombo.SelectedIndex == _lastUnits )
				return;

			// The value is read before the old box is disposed, because the new box is filled from
			// it.
			double Height = _sensorHeightBox.FieldFloatValues[0];
			// The old box is removed from the tab before Dispose, so the tab never holds a
			// disposed child.
			_generalTab.Controls.Remove( _sensorHeightBox );
			_sensorHeightBox.Dispose();
			_sensorHeightBox = null;
			if( _unitsCombo.SelectedIndex == 0 )
			{
				_sensorHeightBox = new IncDecBox(" 99 ");
				_sensorHeightBox.FieldMaxValues = new double[1]{_maxSensorHeightFt};
				_sensorHeightBox.FieldMinValues = new double[1]{_minSensorHeightFt};
				_sensorHeightBox.ReadOnly = false;
        _sensorHeightBox.Location = BaseGlobals.Zoom( 99,152 );
 				_sensorHeightBox.PrecisionFields = new int[1]{1};
				_sensorHeight = Height / 0.3048;
				_sensorHeightBox.InputString = _sensorHeight.ToString( " 00.0 " );
				_sensorHeightBox.WrapFields[0] = true;
        _sensorHeightBox.DisplaySIP = true;
				_generalTab.Controls.Add( _sensorHeightBox );
				_sensorHeightUnitsLbl.Text = "(" + SSMMatrixStrings.STR("ft") + ")";
			}
			else if( _unitsCombo.SelectedIndex == 1 )
			{
				_sensorHeightBox = new IncDecBox(" 30 ");
				_sensorHeightBox.FieldMaxValues = new double[1]{_maxSensorHeightMeters};
				_sensorHeightBox.FieldMinValues = new double[1]{_minSensorHeightMeters};
				_sensorHeightBox.ReadOnly = false;
        _sensorHeightBox.Location = BaseGlobals.Zoom( 99,152 );
 				_sensorHeightBox.PrecisionFields = new int[1]{1};
				_sensorHeight = Height * 0.3048;
				_sensorHeightBox.InputString = _sensorHeight.ToString( " 00.0 " );
				_sensorHeightBox.WrapFields[0] = true;
        _sensorHeightBox.DisplaySIP = true;
				_generalTab.Controls.Add( _sensorHeightBox );
				_sensorHeightUnitsLbl.Text = "(" + SSMMatrixStrings.STR("m") + ")";
			}
			// _lastUnits is updated last, so from now on the early return above recognizes this
			// selection.
			_lastUnits = _unitsCombo.SelectedIndex;

			// Refreshing the tab repaints its hand-drawn units label, which is not a child control
			// and would otherwise keep its old text.
			_generalTab.Refresh();
			Refresh();
		}

		#endregion

		/// <summary>
		/// Frames the warning label with a solid red border around its display rectangle.
		/// </summary>
		private void _seeUserGuideLbl_Paint(object sender, PaintEventArgs e)
		{
			ControlPaint.DrawBorder( e.Graphics, _seeUserGuideLbl.DisplayRectangle, Color.Red, System.Windows.Forms.ButtonBorderStyle.Solid );
		}
	}
}
