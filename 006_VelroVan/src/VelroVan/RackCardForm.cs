/*
 * Finds rack cards over the SSX driver and lets the user work with them. The Open button loads
 * this tool's registry settings into TelreRio and opens the port. Search starts a worker thread
 * that polls for card IDs and fills the device view. Selecting a row lets the user flash that
 * card's signal LEDs, drive its sixteen channel outputs, and read its failsafe status and firmware
 * version. Row-indexed state is shared between _idList, _versionList, _failsafeList and the four
 * column string lists, with row 0 holding the broadcast entry, and two WinForms timers resend the
 * output bits every second and a stop-push message every 30 seconds while the port is open. On
 * close the form stops any search, closes the port, saves its settings and restores the TelreRio
 * settings it found at construction.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Threading;
using System.Net.Sockets;

using SSMXProtocol;
using SSMCommon;
using WxCommunication;
using LorvoRa;

namespace VelroVan
{
   using TelreRio = SSMXProtocol.TelreRio; // the static class, not the TelreRio namespace
   public class RackCardForm : BaseGroupForm
   {
      /// <summary>
      /// Regular updates to keep the outputs active
      /// </summary>
      private System.Windows.Forms.Timer _timer;

      /// <summary>
      /// Regular updates to keep stop push alive
      /// </summary>
      private System.Windows.Forms.Timer _pushTimer;

      /// <summary>
      /// On/Off Switch for Signal LEDs
      /// </summary>
      private OnOffSwitch _signalSwitch;

      /// <summary>
      /// On/Off Switch for Channel outputs
      /// </summary>
      private OnOffSwitch _outputSwitch;

      /// <summary>
      /// Checkboxes for the Channel outputs
      /// </summary>
      private SSMBaseCheckBox _chan1Checkbox;
      /// <summary>
      /// Channels 2 to 16 follow the same pattern as channel 1. TimerTick packs channels 1 to 8
      /// into one output byte and 9 to 16 into the other, each checked box adding its own
      /// power-of-two bit.
      /// </summary>
      private SSMBaseCheckBox _chan2Checkbox;
      private SSMBaseCheckBox _chan3Checkbox;
      private SSMBaseCheckBox _chan4Checkbox;
      private SSMBaseCheckBox _chan5Checkbox;
      private SSMBaseCheckBox _chan6Checkbox;
      private SSMBaseCheckBox _chan7Checkbox;
      private SSMBaseCheckBox _chan8Checkbox;
      private SSMBaseCheckBox _chan9Checkbox;
      private SSMBaseCheckBox _chan10Checkbox;
      private SSMBaseCheckBox _chan11Checkbox;
      private SSMBaseCheckBox _chan12Checkbox;
      private SSMBaseCheckBox _chan13Checkbox;
      private SSMBaseCheckBox _chan14Checkbox;
      private SSMBaseCheckBox _chan15Checkbox;
      private SSMBaseCheckBox _chan16Checkbox;

      /// <summary>
      /// Close button of the window
      /// </summary>
      private SSMBaseButton _closeBtn;

      /// <summary>
      /// Search button.  Used for searching for items on the serial port.
      /// </summary>
      private SSMBaseButton _searchBtn;
      /// <summary>
      /// Re-reads the failsafe status of the selected card. It is enabled only while a card row (a
      /// row above 0) is selected, and every selection change or search disables it again.
      /// </summary>
      private SSMBaseButton _refreshFailsafeBtn;
      /// <summary>
      /// Re-reads the firmware version of the selected card; it is enabled and disabled together
      /// with the failsafe refresh button.
      /// </summary>
      private SSMBaseButton _refreshVersionBtn;

      /// <summary>
      /// List of IDs found on the serial port
      /// </summary>
      private ArrayList _idList;
      /// <summary>
      /// Version and failsafe text per device row. They are read with the device view's selected
      /// row as index, so they must stay aligned with _idList, where entry 0 is the broadcast row
      /// and starts as the N/A text.
      /// </summary>
      private ArrayList _versionList;
      /// <summary>
      /// DrawControls indexes this list by the selected row, and RefreshFailsafe overwrites the
      /// entry for a card row in place rather than appending.
      /// </summary>
      private ArrayList _failsafeList;


      /// <summary>
      /// Device view used for displaying items found on the serial port.
      /// </summary>
      private DeviceView _deviceView;

      /// <summary>
      /// Status view used to show messages to the user.
      /// </summary>
      private StatusView _statusView;

      /// <summary>
      /// Thread used for searching items off the serial port.
      /// </summary>
      private Thread _searchThread;

      /// <summary>
      /// Flag that stops the search thread.
      /// </summary>
      private bool _killSearchThread;

      /// <summary>
      /// Flag the is set to true when the serchthread is killed.
      /// </summary>
      private bool _searchThreadKilled;

      /// <summary>
      /// Lists of columns and strings used for the device list.
      /// </summary>
      private DeviceView.ColumnStruct[] _columns;

      /// <summary>
      /// Object that is used to identify the rack cards
      /// </summary>
      private FetchSensorData _identifyFetch;

      /// <summary>
      /// Used to keep track of the last row that was selected, for determining
      /// when the switch is turned off.
      /// </summary>
      private int _lastRowSelected;

      /// <summary>
      /// Rectangle that contains the signal switch and text
      /// </summary>
      private Rectangle _rectSignal;

      /// <summary>
      /// Rectangle that contains the switch, checkboxes and text for output
      /// </summary>
      private Rectangle _rectOutput;

      #region OpenClose settings controls
      /// <summary>
      /// The open/close button
      /// </summary>
      private SSMBaseButton _openCloseBtn;

      /// <summary>
      /// The settings button
      /// </summary>
      private SSMBaseButton _settingsBtn;

      /// <summary>
      /// The settings popup
      /// </summary>
      private SettingsPopup _settingsPopup;

      /// <summary>
      /// Current connection settings. FetchPrefsFromRegistry loads them, UpdateSerialSettings
      /// replaces them from the settings popup, OnPaint shows them in the info label and
      /// SavePrefsToRegistry writes them back.
      /// </summary>
      private string _comport;
      /// <summary>
      /// Kept as the display text, for example "9600 bps"; the numeric Baud value handed to
      /// TelreRio is parsed out of it wherever it is set.
      /// </summary>
      private string _baud;
      /// <summary>
      /// Holds either "Serial" or the network text; FetchPrefsFromRegistry turns any other stored
      /// value into "Serial".
      /// </summary>
      private string _type;
      private string _ipAddress;
      private int _port;
      /// <summary>
      /// One timeout shared by both transports; it is handed to TelreRio as the serial or the IP
      /// timeout depending on the communication type.
      /// </summary>
      private int _timeout;
      #endregion
              
      /// <summary>
      /// The search event handler
      /// </summary>
      public SearchEvent _searchDelegate;
      /// <summary>
      /// Are we in the process of closing?
      /// </summary>
      public bool _closing;

      /// <summary>
      /// To store communcation errors
      /// </summary>
      private string _communcationError;

      /// <summary>
      /// Label for the failsafe status
      /// </summary>
      private SSMBaseLabel _statusLbl;

      /// <summary>
      /// Label for the failsafe status (first line)
      /// </summary>
      private SSMBaseLabel _status1Lbl;

      /// <summary>
      /// Label for the failsafe status (second line)
      /// </summary>
      private SSMBaseLabel _status2Lbl;

      /// <summary>
      /// Label for the version
      /// </summary>
      private SSMBaseLabel _versionLbl;

      /// <summary>
      /// Label for the version
      /// </summary>
      private SSMBaseLabel _version2Lbl;

      /// <summary>
      /// The informational label that appears at the top
      /// </summary>
      private SSMBaseLabel _infoLbl;

      /// <summary>
      /// The initial communication type
      /// </summary>
      private CommType _initialCommType;

      /// <summary>
      /// The program's own port settings, put back on close as the communication type is
      /// </summary>
      private string _initialPortName;
      /// <summary>
      /// These fields are read only in OnClosing. They must be captured in the constructor before
      /// FetchPrefsFromRegistry runs, or they would hold this tool's own values instead of the
      /// program's.
      /// </summary>
      private SerialComm.Baud _initialBaud;
      private int _initialSerialTimeout;
      private string _initialIpAddress;
      private int _initialIpPort;
      private int _initialIpTimeout;

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="parent">The parent form</param>
      /// <param name="pos">The position of the form</param>
      /// <param name="startIcon">flag indicating whether parent is the start form</param>
      /// <param name="taskbar">flag indicating if the form shows in the taskbar</param>
      /// <param name="sip">adjust pos and size if SIP is showing</param>
      public RackCardForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base (ref parent, pos, startIcon, taskbar, sip)
      {
         // Both icons are read as embedded resource streams of this assembly; the second is sized
         // through BaseGlobals.MultiAdjust from a base of 16.
         Assembly myAssembly = Assembly.GetExecutingAssembly();

         //Icon for taskbar & titlebar - must be 32x32
         Stream iconTStream = myAssembly.GetManifestResourceStream("VelroVan.ToolsJob.Graphics.rackCardT.ico");
         Icon iconT = new Icon(iconTStream, 32, 32);
         this.Icon = iconT;

         Stream iconCEStream = myAssembly.GetManifestResourceStream("VelroVan.ToolsJob.Graphics.rackCard.ico");
         this.IconCE = new Icon(iconCEStream, BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));

         Text = SSMMatrixStrings.STR("Rack Card Tools");

         // Design size of the window; every control rectangle below is written for this 240 by 320
         // area and scaled through MultiAdjust when placed.
         Width = 240;
         Height = 320;
         this.ShowTitleBar = true;

         ActualLocation = pos;

         // One-second output refresh. It stays disabled until the output switch is turned on with
         // a valid row, and TimerTick switches it off while it is working.
         _timer = new System.Windows.Forms.Timer();
         _timer.Interval = 1000;
         _timer.Tick += new EventHandler(TimerTick);
         _timer.Enabled = false;

         Color groupColor = DefaultColor;

         // Row 0 of every list is the broadcast entry: ID 0x00FFFFFF with N/A version and failsafe
         // text, matching the All Rack Cards cells added to the columns below.
         _idList = new ArrayList();
         _idList.Add(0x00FFFFFF);
         _versionList = new ArrayList();
         _versionList.Add(SSMMatrixStrings.STR("N/A"));
         _failsafeList = new ArrayList();
         _failsafeList.Add(SSMMatrixStrings.STR("N/A"));

         Font smallFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 7, FontStyle.Bold), true, false);
         Font medFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, false);

         #region OpenClose Button and Settings Button
         _openCloseBtn = new SSMBaseButton();
         _openCloseBtn.Font = smallFont;
         _openCloseBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(5, 4, 44, 18), true, true, true);
         _openCloseBtn.Text = SSMMatrixStrings.STR("Open");
         _openCloseBtn.Click += new EventHandler(OpenCloseBtnClick);
         Controls.Add(_openCloseBtn);

         _settingsBtn = new SSMBaseButton();
         _settingsBtn.Font = smallFont;
         _settingsBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(170, 4, 59, 18), true, true, true);
         _settingsBtn.Text = SSMMatrixStrings.STR("Settings");
         _settingsBtn.Click += new EventHandler(SettingsButtonClick);
         Controls.Add(_settingsBtn);
         #endregion

         // Group box rectangles stay in unscaled coordinates; _rectOutput is scaled only when
         // DeviceViewRowSelectedChange invalidates it.
         _rectSignal = new Rectangle(4, 202, 93, 36);
         _rectOutput = new Rectangle(101, 202, 128, 91);

         GroupBoxes = new Rectangle[] { _rectSignal , _rectOutput };

         GroupColors = new Color[] { groupColor, groupColor };

         GroupHeadings = new string[] { SSMMatrixStrings.STR("Signal Cards") , SSMMatrixStrings.STR("Channel Outputs") };

         // Four columns (ID, Device, Description, Location). Each starts with the broadcast row's
         // cell so the column strings line up with _idList from the first row.
         _columns = new DeviceView.ColumnStruct[4];
         _columns[0] = new DeviceView.ColumnStruct(30);
         _columns[0]._draggable = false;
         _columns[0]._hasHeader = true;
         _columns[0]._scrollable = false;
         _columns[0]._title = SSMMatrixStrings.STR("ID");
         _columns[0]._selectable = true;
         _columns[0]._strings.Add("----");

         _columns[1] = new DeviceView.ColumnStruct(70);
         _columns[1]._draggable = true;
         _columns[1]._hasHeader = true;
         _columns[1]._scrollable = true;
         _columns[1]._title = SSMMatrixStrings.STR("Device");
         _columns[1]._selectable = true;
         _columns[1]._strings.Add(SSMMatrixStrings.STR("All Rack Cards"));

         _columns[2] = new DeviceView.ColumnStruct(60);
         _columns[2]._draggable = true;
         _columns[2]._hasHeader = true;
         _columns[2]._scrollable = true;
         _columns[2]._title = SSMMatrixStrings.STR("Description");
         _columns[2]._selectable = true;
         _columns[2]._strings.Add(SSMMatrixStrings.STR("Broadcast to all rack cards"));
      
         _columns[3] = new DeviceView.ColumnStruct(60);
         _columns[3]._draggable = false;
         _columns[3]._hasHeader = true;
         _columns[3]._scrollable = true;
         _columns[3]._title = SSMMatrixStrings.STR("Location");
         _columns[3]._selectable = true;
         _columns[3]._strings.Add("");

         // Row selection drives DeviceViewRowSelectedChange, which retargets the signal switch and
         // reads the selected card's failsafe status.
         _deviceView = new DeviceView(_columns);
         _deviceView.RowFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Regular), true, false);
         _deviceView.TitleFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, false);
         _deviceView.Bounds = BaseGlobals.MultiAdjust(new Rectangle(6, 24, 221, 82), true, true, true);
         _deviceView.VScrollLargeChange = 5;
         _deviceView.RowSelectedChange += new DeviceView.DeviceViewClickEvent(DeviceViewRowSelectedChange);
         _deviceView.AllowScrollBar = true;
         Controls.Add(_deviceView);

         // Status messages are addressed by index elsewhere: 0 search prompt, 1 searching, 2
         // select a card, 3 selected card, 4 open a port, 5 broadcast, 6 failsafe read, 7 firmware
         // read. Inserting or reordering entries shifts the meaning of every StatusIndex set in
         // this class.
         ArrayList messages = new ArrayList();
         messages.Add(SSMMatrixStrings.STR("Click 'Search' to find rack cards"));
         messages.Add(SSMMatrixStrings.STR("Searching"));
         messages.Add(SSMMatrixStrings.STR("Select a rack card"));
         messages.Add(SSMMatrixStrings.STR("Communicate with selected card"));
         messages.Add(SSMMatrixStrings.STR("Open a communication port"));
         messages.Add(SSMMatrixStrings.STR("Broadcast to all cards"));
         messages.Add(SSMMatrixStrings.STR("Getting Failsafe Status"));
         messages.Add(SSMMatrixStrings.STR("Getting Firmware Version"));

         _statusView = new StatusView();
         _statusView.Bounds = BaseGlobals.MultiAdjust(new Rectangle(6, 105, 221, 18), true, true, true);
         _statusView.MessageFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, false);
         _statusView.Messages = messages;
         // StatusIndex is 0 while Message is set directly to entry 4, so the view asks the user to
         // open a port until OpenCloseBtnClick changes it.
         _statusView.StatusIndex = 0;
         _statusView.Message = (string)messages[4];
         Controls.Add(_statusView);

         // The Search button's text toggles between Search and Stop, and SearchBtnClick and
         // OnClosing compare that text to tell whether a search is running.
         _searchBtn = new SSMBaseButton();
         _searchBtn.Text = SSMMatrixStrings.STR("Search");
         _searchBtn.Font = smallFont;
         _searchBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(7, 124, 54, 17), true, true, true);
         _searchBtn.Click += new EventHandler(SearchBtnClick);
         _searchBtn.GrowDirection = SSMBaseButton.Grow.GrowBothWays;
         _searchBtn.MaxWidth = 200;
         Controls.Add(_searchBtn);

         // Both refresh buttons start disabled and are enabled only by DeviceViewRowSelectedChange
         // for a card row.
         _refreshFailsafeBtn = new SSMBaseButton();
         _refreshFailsafeBtn.Text = SSMMatrixStrings.STR("Refresh");
         _refreshFailsafeBtn.Font = smallFont;
         _refreshFailsafeBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(175, 142, 54, 17), true, true, true);
         _refreshFailsafeBtn.Click += new EventHandler(RefreshFailsafeBtnClick);
         _refreshFailsafeBtn.Enabled = false;
         _refreshFailsafeBtn.GrowDirection = SSMBaseButton.Grow.GrowLeft;
         _refreshFailsafeBtn.MaxWidth = 80;
         Controls.Add(_refreshFailsafeBtn);

         _refreshVersionBtn = new SSMBaseButton();
         _refreshVersionBtn.Text = SSMMatrixStrings.STR("Refresh");
         _refreshVersionBtn.Font = smallFont;
         _refreshVersionBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(175, 167, 54, 17), true, true, true);
         _refreshVersionBtn.Click += new EventHandler(RefreshVersionBtnClick);
         _refreshVersionBtn.Enabled = false;
         _refreshVersionBtn.GrowDirection = SSMBaseButton.Grow.GrowLeft;
         _refreshVersionBtn.MaxWidth = 80;
         Controls.Add(_refreshVersionBtn);

         // The signal switch flashes the selected card's LEDs through SignalSwitchedOn and
         // SignalSwitchedOff. Its label is added to the form's labels so the label mouse handlers
         // below can route clicks to it.
         _signalSwitch = new OnOffSwitch(1);
         _signalSwitch.Location = BaseGlobals.MultiAdjust(new Point(33, 209), true, true, true);
         _signalSwitch.TextBounds = new Rectangle(33 + BaseGlobals.ReferencePt.X, 209 + 33 + BaseGlobals.ReferencePt.Y, 50, 20);
         _signalSwitch.BackColor = groupColor;
         _signalSwitch.SwitchedOn += new OnOffSwitch.SwitchEvent(SignalSwitchedOn);
         _signalSwitch.SwitchedOff += new OnOffSwitch.SwitchEvent(SignalSwitchedOff);
         _signalSwitch.Visible = true;
         _signalSwitch.LabelMouseDown += new OnOffSwitch.SwitchLabelEvent(LabelMouseDown);
         _signalSwitch.LabelMouseUp += new OnOffSwitch.SwitchLabelEvent(LabelMouseUp);
         AddLabel(_signalSwitch.Label);
         Controls.Add(_signalSwitch);

         // The output switch gates the one-second output timer through OutputSwitchedOn and
         // OutputSwitchedOff.
         _outputSwitch = new OnOffSwitch(2);
         _outputSwitch.Location = BaseGlobals.MultiAdjust(new Point(145, 209), true, true, true);
         _outputSwitch.TextBounds = new Rectangle(145 + BaseGlobals.ReferencePt.X, 206 + BaseGlobals.ReferencePt.Y, 50, 20);
         _outputSwitch.BackColor = groupColor;
         _outputSwitch.SwitchedOn += new OnOffSwitch.SwitchEvent(OutputSwitchedOn);
         _outputSwitch.SwitchedOff += new OnOffSwitch.SwitchEvent(OutputSwitchedOff);
         _outputSwitch.Visible = true;
         _outputSwitch.LabelMouseDown += new OnOffSwitch.SwitchLabelEvent(LabelMouseDown);
         _outputSwitch.LabelMouseUp += new OnOffSwitch.SwitchLabelEvent(LabelMouseUp);
         AddLabel(_outputSwitch.Label);
         Controls.Add(_outputSwitch);

         // Checkboxes are laid out in four columns of four, 15 units apart vertically. All share
         // ChanCheckboxCheckStateChanged, which resends the outputs at once while the output
         // switch is on.
         _chan1Checkbox = new SSMBaseCheckBox(3);
         _chan1Checkbox.BackColor = groupColor;
         _chan1Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(115, 229, 15, 15), true, true, true);
         _chan1Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan1Checkbox);

         _chan2Checkbox = new SSMBaseCheckBox(3);
         _chan2Checkbox.BackColor = groupColor;
         _chan2Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(115, 244, 15, 15), true, true, true);
         _chan2Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan2Checkbox);

         _chan3Checkbox = new SSMBaseCheckBox(3);
         _chan3Checkbox.BackColor = groupColor;
         _chan3Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(115, 259, 15, 15), true, true, true);
         _chan3Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan3Checkbox);

         _chan4Checkbox = new SSMBaseCheckBox(3);
         _chan4Checkbox.BackColor = groupColor;
         _chan4Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(115, 274, 15, 15), true, true, true);
         _chan4Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan4Checkbox);

         _chan5Checkbox = new SSMBaseCheckBox(4);
         _chan5Checkbox.BackColor = groupColor;
         _chan5Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(143, 229, 15, 15), true, true, true);
         _chan5Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan5Checkbox);

         _chan6Checkbox = new SSMBaseCheckBox(4);
         _chan6Checkbox.BackColor = groupColor;
         _chan6Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(143, 244, 15, 15), true, true, true);
         _chan6Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan6Checkbox);

         _chan7Checkbox = new SSMBaseCheckBox(4);
         _chan7Checkbox.BackColor = groupColor;
         _chan7Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(143, 259, 15, 15), true, true, true);
         _chan7Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan7Checkbox);

         _chan8Checkbox = new SSMBaseCheckBox(4);
         _chan8Checkbox.BackColor = groupColor;
         _chan8Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(143, 274, 15, 15), true, true, true);
         _chan8Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan8Checkbox);

         _chan9Checkbox = new SSMBaseCheckBox(5);
         _chan9Checkbox.BackColor = groupColor;
         _chan9Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(177, 229, 15, 15), true, true, true);
         _chan9Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan9Checkbox);

         _chan10Checkbox = new SSMBaseCheckBox(5);
         _chan10Checkbox.BackColor = groupColor;
         _chan10Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(177, 244, 15, 15), true, true, true);
         _chan10Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan10Checkbox);

         _chan11Checkbox = new SSMBaseCheckBox(5);
         _chan11Checkbox.BackColor = groupColor;
         _chan11Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(177, 259, 15, 15), true, true, true);
         _chan11Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan11Checkbox);

         _chan12Checkbox = new SSMBaseCheckBox(5);
         _chan12Checkbox.BackColor = groupColor;
         _chan12Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(177, 274, 15, 15), true, true, true);
         _chan12Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan12Checkbox);

         _chan13Checkbox = new SSMBaseCheckBox(6);
         _chan13Checkbox.BackColor = groupColor;
         _chan13Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(210, 229, 15, 15), true, true, true);
         _chan13Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan13Checkbox);

         _chan14Checkbox = new SSMBaseCheckBox(6);
         _chan14Checkbox.BackColor = groupColor;
         _chan14Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(210, 244, 15, 15), true, true, true);
         _chan14Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan14Checkbox);

         _chan15Checkbox = new SSMBaseCheckBox(6);
         _chan15Checkbox.BackColor = groupColor;
         _chan15Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(210, 259, 15, 15), true, true, true);
         _chan15Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan15Checkbox);

         _chan16Checkbox = new SSMBaseCheckBox(6);
         _chan16Checkbox.BackColor = groupColor;
         _chan16Checkbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(210, 274, 15, 15), true, true, true);
         _chan16Checkbox.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
         Controls.Add(_chan16Checkbox);

         _closeBtn = new SSMBaseButton();
         _closeBtn.Text = SSMMatrixStrings.STR("Close");
         _closeBtn.Font = medFont;
         _closeBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(3, 276, 54, 17), true, true, true);
         _closeBtn.Click += new EventHandler(CloseBtnClick);
         _closeBtn.GrowDirection = SSMBaseButton.Grow.GrowBothWays;
         _closeBtn.MaxWidth = 80;
         Controls.Add(_closeBtn);

         // The status and version labels are not child controls. They are added to the form's
         // labels and painted by DrawControls and OnPaint, with _status1Lbl and _status2Lbl
         // forming two lines for failsafe text.
         Font LblFont = new Font("Tahoma",8, FontStyle.Regular);
         _statusLbl = new SSMBaseLabel(new Rectangle(8, 143, 47, 14),false);
         _statusLbl.TextFont = LblFont;
         _statusLbl.TextColor = MatrixColors._RackCardToolText;
         _statusLbl.Text = SSMMatrixStrings.STR("Status") + ":";
         _statusLbl.TextAlign = SSMBaseLabel.Alignment.CENTER_LEFT;
         AddLabel(_statusLbl);

         _status1Lbl = new SSMBaseLabel(new Rectangle(54, 143, 110, 14), false);
         _status1Lbl.TextFont = LblFont;
         _status1Lbl.TextColor = MatrixColors._RackCardToolText;
         _status1Lbl.Text = "";
         _status1Lbl.TextAlign = SSMBaseLabel.Alignment.CENTER_LEFT;
         AddLabel(_status1Lbl);

         _status2Lbl = new SSMBaseLabel(new Rectangle(54, 154, 110, 14), false);
         _status2Lbl.TextFont = LblFont;
         _status2Lbl.TextColor = MatrixColors._RackCardToolText;
         _status2Lbl.Text = "";
         _status2Lbl.TextAlign = SSMBaseLabel.Alignment.CENTER_LEFT;
         AddLabel(_status2Lbl);

         _versionLbl = new SSMBaseLabel(new Rectangle(8, 168, 128, 14), false);
         _versionLbl.TextFont = LblFont;
         _versionLbl.TextColor = MatrixColors._RackCardToolText;
         _versionLbl.Text = SSMMatrixStrings.STR("Firmware Version") + ":";
         _versionLbl.TextAlign = SSMBaseLabel.Alignment.CENTER_LEFT;
         AddLabel(_versionLbl);

         _version2Lbl = new SSMBaseLabel(new Rectangle(54, 180, 110, 14), false);
         _version2Lbl.TextFont = LblFont;
         _version2Lbl.TextColor = MatrixColors._RackCardToolText;
         _version2Lbl.Text = "";
         _version2Lbl.TextAlign = SSMBaseLabel.Alignment.CENTER_LEFT;
         AddLabel(_version2Lbl);

         #region Settings info label
         Font rcTextFont = new Font("Tahoma", 7, FontStyle.Regular);

         // The info label shows the current port settings. OnPaint rebuilds its text on every
         // paint from _comport and _baud, or from _ipAddress and _port for the network type.
         _infoLbl = new SSMBaseLabel(new Rectangle(52, 5, 113, 14), false);
         _infoLbl.TextFont = rcTextFont;
         _infoLbl.BackColor = SSMColors._ControlBackColor;
         _infoLbl.RectColor = SSMColors._DefaultGroupBox;
         _infoLbl.ShowRect = true;
         _infoLbl.TextColor = Color.Black;
         _infoLbl.Text = "";
         _infoLbl.TextAlign = SSMBaseLabel.Alignment.CENTERED;
         AddLabel(_infoLbl);
         #endregion

         //remember what the communication type was
         _initialCommType = TelreRio.CommunicationType;
         // Together with the communication type read just before, the program's TelreRio settings
         // are saved here, ahead of FetchPrefsFromRegistry overwriting them, so that OnClosing can
         // put them back.
         _initialPortName = TelreRio.SerialPortName;
         _initialBaud = TelreRio.BaudRate;
         _initialSerialTimeout = TelreRio.SerialTimeout;
         _initialIpAddress = TelreRio.IpAddress;
         _initialIpPort = TelreRio.IpPort;
         _initialIpTimeout = TelreRio.IpTimeout;

         // Loads this tool's own settings into both the fields and TelreRio, so the info label
         // shows them before any port is opened.
         FetchPrefsFromRegistry(false);

         // Everything that talks to a card stays disabled until OpenCloseBtnClick reports the port
         // open.
         _deviceView.Enabled = false;
         _searchBtn.Enabled = false;
         _signalSwitch.Enabled = false;
         _outputSwitch.Enabled = false;

         // Created once so the search thread can marshal progress to SearchHandler on the UI
         // thread through Invoke.
         _searchDelegate = new SearchEvent(SearchHandler);
      }//RackCardForm

      /// <summary>
      /// Try and open the communication port
      /// </summary>
      private void EnableMessaging()
      {
         // Reloads the registry settings into TelreRio right before opening, so the port opened
         // uses whatever the settings popup last saved.
         if (!FetchPrefsFromRegistry(true))
         {
            return;
         }

         // Outgoing messages default to destination 0x00FFFFFF, the same ID the broadcast row
         // holds, with a source ID of 0.
         SSXDriver.DestID = 0x00FFFFFF;
         SSXDriver.SourceID = 0x0000;

         // OpenPort reports success as 1. Any other value shows the Port Error dialog and no push
         // timer is created.
         int status = SSXDriver.OpenPort();
         if (status == 1)
         {
            // The stop-push message with a Duration of 60 is sent four times, with pauses of 200,
            // 100 and 50 ms between sends, and no reply is awaited.
            StopPushMsg msg = new StopPushMsg();
            msg.ChangeCommID = 0x00FFFFFF;
            msg.Duration = 60;
            msg.Mode = SSXMsg.MsgMode.NO_RESPONSE;
            msg.Communicate();
            Thread.Sleep(200);
            msg.Communicate();
            Thread.Sleep(100);
            msg.Communicate();
            Thread.Sleep(50);
            msg.Communicate();

            // Every 30000 ms the push timer resends a stop-push through PushTimerTick.
            // SearchBtnClick uses this timer without a null check.
            _pushTimer = new System.Windows.Forms.Timer();
            _pushTimer.Interval = 30000;
            _pushTimer.Tick += new EventHandler(PushTimerTick);
            _pushTimer.Enabled = true;
         }
         else
         {
            Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
            MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Unable to open port"), 4, true,
                                            rect, 0, 150, 100);
            dlg.Text = SSMMatrixStrings.STR("Port Error");
            dlg.Icon = this.Icon;
            dlg.ShowDialog();
         }//else
      }

      /// <summary>
      /// Hide the settings popup
      /// </summary>
      private void HideSettingsPopup()
      {
         // The popup's values are applied and saved before it is disposed, so hiding it through
         // the Settings button, through OK or through OpenCloseBtnClick all keep the edits.
         if (_settingsPopup != null)
         {
            UpdateSerialSettings();
            _settingsPopup.Dispose();
            _settingsPopup = null;
         }
      }//HideSettingsPopup

      /// <summary>
      /// Handle the logic for the push timer tick to keep the rack cards from
      /// switching to their native mode
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      void PushTimerTick(object sender, EventArgs e)
      {
         // Sends only while the port is open, with a Duration of 47 and no reply awaited;
         // SearchBtnClick also calls it directly to send one at once.
         if (SSXDriver.IsOpen)
         {
            StopPushMsg msg = new StopPushMsg();
            msg.ChangeCommID = 0x00FFFFFF;
            msg.Duration = 47;
            msg.Mode = SSXMsg.MsgMode.NO_RESPONSE;
            msg.Communicate();
         }
      }//PushTimerTick

      /// <summary>
      /// In case the rack card had a push associated with the contact closure
      /// events, we have to keep resending the contact closure in case Matrix loses communications
      /// with the rack card.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      void TimerTick(object sender, EventArgs e)
      {
         // Disabled first so a slow send cannot run into further ticks. It is enabled again at the
         // end only while the port is open, so once the port closes the refresh cycle ends.
         _timer.Enabled = false;
         ContactClosureOutputMsg msg = new ContactClosureOutputMsg();
         msg.RequestPacket.Header.PayloadSz = 3;

         // Channels 1 to 8 map to bits 0 to 7 of output0. For example, channels 1 and 3 checked
         // give 1 + 4 = 5.
         byte output0 = 0x00;
         if (_chan1Checkbox.Checked == true)
         {
            output0++;
         }
         if (_chan2Checkbox.Checked == true)
         {
            output0+=2;
         }
         if (_chan3Checkbox.Checked == true)
         {
            output0+=4;
         }
         if (_chan4Checkbox.Checked == true)
         {
            output0+=8;
         }
         if (_chan5Checkbox.Checked == true)
         {
            output0+=16;
         }
         if (_chan6Checkbox.Checked == true)
         {
            output0+=32;
         }
         if (_chan7Checkbox.Checked == true)
         {
            output0+=64;
         }
         if (_chan8Checkbox.Checked == true)
         {
            output0+=128;
         }
         // Channels 9 to 16 map to bits 0 to 7 of output1. For example, channels 9 and 16 checked
         // give 1 + 128 = 129.
         byte output1 = 0x00;
         if (_chan9Checkbox.Checked == true)
         {
            output1++;
         }
         if (_chan10Checkbox.Checked == true)
         {
            output1+=2;
         }
         if (_chan11Checkbox.Checked == true)
         {
            output1+=4;
         }
         if (_chan12Checkbox.Checked == true)
         {
            output1+=8;
         }
         if (_chan13Checkbox.Checked == true)
         {
            output1+=16;
         }
         if (_chan14Checkbox.Checked == true)
         {
            output1+=32;
         }
         if (_chan15Checkbox.Checked == true)
         {
            output1+=64;
         }
         if (_chan16Checkbox.Checked == true)
         {
            output1+=128;
         }

         if (SSXDriver.IsOpen)
         {
            // With no selection (-1) or a row outside the ID list nothing is sent, but the timer
            // is still re-armed below.
            if (_deviceView.RowSelected >= 0 && _deviceView.RowSelected < _idList.Count)
            {
               // Row 0 sends to the broadcast ID; any other row sends to that card's own ID.
               int id = (int)_idList[_deviceView.RowSelected];
               msg.RequestPacket.Header.DestID = id;
               // The byte for channels 9 to 16 goes first, so with the examples above the array is
               // {129, 5}.
               msg.Output = new byte[2] { output1, output0 };
               msg.Mode = SSXMsg.MsgMode.NO_RESPONSE;
               msg.Communicate();

               // Each tick also re-reads the failsafe status with showStatus false, leaving the
               // status view and cursor alone; RefreshFailsafe does nothing for the broadcast row.
               RefreshFailsafe(false);
            }
            _timer.Enabled = true;
         }//if port is opened
      }//TimerTick

      /// <summary>
      /// Only passes disposal to the base form; the timers are stopped in OnClosing instead.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         base.Dispose (disposing);
      }//Dispose

      /// <summary>
      /// Handler for when the selected channels changes
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void ChanCheckboxCheckStateChanged(object sender, EventArgs e)
      {
         // Only acts while outputs are on. It sends the new bits at once through TimerTick instead
         // of waiting for the next tick, then repaints.
         if (_outputSwitch.SwitchState == true)
         {
            TimerTick(null, null);
            Invalidate();
            Update();
         }
      }//ChanCheckboxCheckedStateChanged

      /// <summary>
      /// Close button hit
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void CloseBtnClick(object sender, EventArgs e)
      {
         // Close runs OnClosing, which stops any search, closes the port and saves the settings.
         Close();
      }//CloseBtnClick

      /// <summary>
      /// Runs on every selection change; a negative row means nothing is selected and leaves the
      /// status at 2 (select a card).
      /// </summary>
      private void DeviceViewRowSelectedChange(object sender, int column, int row, ArrayList details)
      {
         // Refresh buttons are disabled first and re-enabled below only for a card row, so the
         // broadcast row never offers them.
         _refreshFailsafeBtn.Enabled = false;
         _refreshVersionBtn.Enabled = false;
         _statusView.StatusIndex = 2;
         _deviceView.Refresh();
         if (row >= 0)
         {
            //First turn all the switches off and we'll see if we need to turn them back
            //on
            if (_signalSwitch.SwitchState == true)
            {
               // Off then on moves the LED identify from the card at _lastRowSelected to the newly
               // selected row.
               SignalSwitchedOff();
               SignalSwitchedOn();
            }
            // Row 0, the broadcast row, keeps status 5. Card rows switch to 3 and fetch that
            // card's failsafe status at once.
            _statusView.StatusIndex = 5; //communicate
            if (row > 0)
            {
               _statusView.StatusIndex = 3;
               RefreshFailsafe(true);
               _refreshFailsafeBtn.Enabled = true;
               _refreshVersionBtn.Enabled = true;
            }
         }
         // Repaints the status and version area and the channel output group so DrawControls shows
         // the new row's values.
         Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 130, 173, 100), true, true, true));
         Invalidate(BaseGlobals.MultiAdjust(_rectOutput, true, true, true));
         _statusView.Refresh();
      }

      private void DrawControls(Graphics g)
      {
         Font font = new Font("Tahoma", 8, FontStyle.Regular);

         _statusLbl.OnDraw(g, true);
         _versionLbl.OnDraw(g, true);

         // Per-row values are drawn only when a row is selected, and the selected row must be a
         // valid index in both _failsafeList and _versionList.
         if (_deviceView.RowSelected >= 0)
         {
            string failsafeStatus = (string)_failsafeList[_deviceView.RowSelected];
            // Text beginning with OK or N/A is drawn as a normal state on the first line. Anything
            // else, including the Failed to retrieve text, becomes a red Failsafe heading with the
            // text on the second line.
            if (failsafeStatus.StartsWith(SSMMatrixStrings.STR("OK")) ||
                failsafeStatus.StartsWith(SSMMatrixStrings.STR("N/A")))
            {
               // The colour is reset here because the other branch leaves _status1Lbl red.
               _status1Lbl.TextColor = MatrixColors._RackCardToolText;
               _status1Lbl.Text = failsafeStatus;
               _status1Lbl.OnDraw(g, true);
               _status2Lbl.Text = "";
               _status2Lbl.OnDraw(g, true);
            }
            else
            {
               _status1Lbl.Text = SSMMatrixStrings.STR("Failsafe") + ":";
               _status1Lbl.TextColor = System.Drawing.Color.Red;               
               _status1Lbl.OnDraw(g, true);
               _status2Lbl.Text = failsafeStatus;
               _status2Lbl.OnDraw(g, true);
            }
            _version2Lbl.Text = (string)_versionList[_deviceView.RowSelected];
            _version2Lbl.OnDraw(g, true);
         }

         // Channel numbers 1 to 16 are drawn beside the four checkbox columns, using only the size
         // of the local font.
         BaseGlobals.DrawString(g, "1", font.Size, MatrixColors._RackCardToolText, 105, 228, true);
         BaseGlobals.DrawString(g, "2", font.Size, MatrixColors._RackCardToolText, 105, 243, true);
         BaseGlobals.DrawString(g, "3", font.Size, MatrixColors._RackCardToolText, 105, 258, true);
         BaseGlobals.DrawString(g, "4", font.Size, MatrixColors._RackCardToolText, 105, 273, true);

         BaseGlobals.DrawString(g, "5", font.Size, MatrixColors._RackCardToolText, 132, 228, true);
         BaseGlobals.DrawString(g, "6", font.Size, MatrixColors._RackCardToolText, 132, 243, true);
         BaseGlobals.DrawString(g, "7", font.Size, MatrixColors._RackCardToolText, 132, 258, true);
         BaseGlobals.DrawString(g, "8", font.Size, MatrixColors._RackCardToolText, 132, 273, true);

         BaseGlobals.DrawString(g, "9", font.Size, MatrixColors._RackCardToolText, 166, 228, true);
         BaseGlobals.DrawString(g, "10", font.Size, MatrixColors._RackCardToolText, 159, 243, true);
         BaseGlobals.DrawString(g, "11", font.Size, MatrixColors._RackCardToolText, 159, 258, true);
         BaseGlobals.DrawString(g, "12", font.Size, MatrixColors._RackCardToolText, 159, 273, true);

         BaseGlobals.DrawString(g, "13", font.Size, MatrixColors._RackCardToolText, 192, 228, true);
         BaseGlobals.DrawString(g, "14", font.Size, MatrixColors._RackCardToolText, 192, 243, true);
         BaseGlobals.DrawString(g, "15", font.Size, MatrixColors._RackCardToolText, 192, 258, true);
         BaseGlobals.DrawString(g, "16", font.Size, MatrixColors._RackCardToolText, 192, 273, true);

      }//DrawControls

      /// <summary>
      /// Retrieve the preferences from the registry
      /// </summary>
      /// <param name="validate">If we should validate the communication port</param>
      /// <returns>True is validation was opted for and message okay</returns>
      private bool FetchPrefsFromRegistry(bool validate)
      {
         //Fetch the preferences from the registry
         BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
         // Every value is read from the Tools\RackCard key below SSXDriver.RegistryBaseKeyName in
         // the same hive. A missing or unrecognised Type falls back to Serial.
         _type = registry.GetString(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "Type");
         if (_type == null || (_type != "Serial" && _type != SSMMatrixStrings.STR("Network")))
         {
            _type = "Serial";
         }
         // Anything other than Serial selects TCP, which after the check above can only be the
         // network text.
         if (_type == "Serial")
         {
            TelreRio.CommunicationType = CommType.SERIAL;
         }
         else
         {
            TelreRio.CommunicationType = CommType.TCP;
         }
         
         // The port string goes to TelreRio as stored; ValidateCommPort is a separate check for
         // the COMn form.
         string portStr = registry.GetString(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "Port");
         TelreRio.SerialPortName = portStr;
         _comport = portStr;

         _baud = registry.GetString(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "Baud");

         // A stored value such as "19200 bps" has trailing space, b, p and s characters trimmed to
         // "19200", which is cast to the Baud enum. A null or unparsable value throws inside the
         // try and lands in the catch, giving 9600.
         try
         {
            char[] charArr = { ' ', 'b', 'p', 's' };
            TelreRio.BaudRate = (SerialComm.Baud)Convert.ToInt32(_baud.TrimEnd(charArr));
         }
         catch
         {
            TelreRio.BaudRate = SerialComm.Baud._9600;
         }
         
         string ipAddress = registry.GetString(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "IP_Address");
         TelreRio.IpAddress = ipAddress;
         _ipAddress = ipAddress;

         int port = registry.GetInt(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "IP_Port");
         TelreRio.IpPort = port;
         _port = port;

         // The single timeout value goes to whichever transport the Type selected.
         _timeout = registry.GetInt(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "Timeout");
         if (TelreRio.CommunicationType == CommType.SERIAL)
         {
            TelreRio.SerialTimeout = _timeout;
         }
         else
         {
            TelreRio.IpTimeout = _timeout;
         }

         return (true);
      }//FetchPrefsFromRegistry

      /// <summary>
      /// Upper-cases _comport in place, then accepts it only as COM followed by an integer. For
      /// example, "com3" becomes "COM3" and passes, while "COMX" or "USB1" fails and shows the
      /// Invalid COM port dialog.
      /// </summary>
      public bool ValidateCommPort()
      {
         bool valid = true;
         _comport = _comport.ToUpper();
         if (!_comport.StartsWith(SSMMatrixStrings.STR("COM")))
         {
            valid = false;
         }
         else if (_comport.StartsWith(SSMMatrixStrings.STR("COM")))
         {
            try
            {
               int port = Int32.Parse(_comport.Substring(3));
            }
            catch
            {
               valid = false;
            }//catch
         }//else
         if (!valid)
         {
            Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
            MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Invalid COM port!"), 4, 
                                                  true,
                                                  rect);
            dlg.Text = SSMMatrixStrings.STR("Invalid port");
            dlg.Icon = this.Icon;
            dlg.ShowDialog();
         }
         return (valid);
      }//ValidateCommPort

      /// <summary>
      /// Open close button was hit
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OpenCloseBtnClick(object sender, EventArgs e)
      {
         //close the settings popup, if it's open
         HideSettingsPopup();

         // The settings popup has just been hidden, so any edits are already in TelreRio before
         // the port is opened or closed. The port state then picks the action: an open port is
         // closed, a closed one is opened.
         Cursor.Current = Cursors.WaitCursor;
         if (SSXDriver.IsOpen)
         {
            // Timers are stopped before the switches so no tick sends while the port is being
            // shut.
            if (_pushTimer != null)
            {
               _pushTimer.Enabled = false;
            }
            if (_timer != null)
            {
               _timer.Enabled = false;
            }
            // Setting SwitchState is followed by a direct call to the off handler, so the identify
            // is stopped and the output timer disabled explicitly.
            if (_signalSwitch.SwitchState == true)
            {
               _signalSwitch.SwitchState = false;
               SignalSwitchedOff();
               _signalSwitch.Refresh();
            }
            if (_outputSwitch.SwitchState == true)
            {
               _outputSwitch.SwitchState = false;
               OutputSwitchedOff();
               _outputSwitch.Refresh();
            }
            // A last stop-push with a Duration of 1 goes out before ClosePort.
            StopPushMsg msg = new StopPushMsg();
            msg.ChangeCommID = 0x00FFFFFF;
            msg.Duration = 1;
            msg.Mode = SSXMsg.MsgMode.NO_RESPONSE;
            msg.Communicate();
            // The form returns to its closed layout only when ClosePort reports 1, and only in
            // that state is the Settings button usable again.
            if (SSXDriver.ClosePort() == 1)
            {
               _openCloseBtn.Text = SSMMatrixStrings.STR("Open");
               _settingsBtn.Enabled = true;
               _deviceView.Enabled = false;
               _searchBtn.Enabled = false;
               _signalSwitch.Enabled = false;
               _outputSwitch.Enabled = false;
               _statusView.Message = (string)_statusView.Messages[4];
               _refreshFailsafeBtn.Enabled = false;
               _refreshVersionBtn.Enabled = false;
               _status1Lbl.Text = "";
               _status2Lbl.Text = "";
               _version2Lbl.Text = "";
               Invalidate();
            }
         }
         else
         {
            // Opening starts from a list holding only the broadcast row. Its cells are appended
            // again after ClearAll so the column strings match _idList[0].
            _deviceView.ClearAll();
            _idList.Clear();
            _versionList.Clear();
            _idList.Add(0x00FFFFFF);
            _versionList.Add(SSMMatrixStrings.STR("N/A"));
            _columns[0]._strings.Add("----");
            _columns[1]._strings.Add(SSMMatrixStrings.STR("All Rack Cards"));
            _columns[2]._strings.Add(SSMMatrixStrings.STR("Broadcast to all rack cards"));
            _columns[3]._strings.Add("");
            _deviceView.Refresh();
            // EnableMessaging shows its own dialog on failure; the controls are enabled only if
            // the driver reports the port open afterwards.
            EnableMessaging();
            if (SSXDriver.IsOpen)
            {
               _statusView.Message = (string)_statusView.Messages[0];
               _openCloseBtn.Text = SSMMatrixStrings.STR("Close");
               _settingsBtn.Enabled = false;
               _deviceView.Enabled = true;
               _searchBtn.Enabled = true;
               _signalSwitch.Enabled = true;
               _outputSwitch.Enabled = true;
               _refreshFailsafeBtn.Enabled = false;
               _refreshVersionBtn.Enabled = false;
               _status1Lbl.Text = "";
               _status2Lbl.Text = "";
               _version2Lbl.Text = "";
               Invalidate();
            }
         }
         Cursor.Current = Cursors.Default;
      }//OpenCloseBtnClick

      /// <summary>
      /// Closing so stop the search thread
      /// </summary>
      /// <param name="e"></param>
      protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
      {
         // Set first so SearchDataThread stops calling Invoke on a form that is going away.
         _closing = true;
         if (_identifyFetch != null)
         {
            _identifyFetch.Cancel();
            _identifyFetch = null;
         }

         Hide();
         // The Stop text means a search is running. It is stopped through SearchBtnClick, and the
         // UI thread keeps pumping messages in 300 ms steps until the worker sets
         // _searchThreadKilled, so no search is still sending when the port closes.
         if (_searchBtn.Text == SSMMatrixStrings.STR("Stop"))
         {
            SearchBtnClick(null, null);            
            while (_searchThreadKilled == false)
            {
               Application.DoEvents();
               Thread.Sleep(300);
            }
         }
         // Closing the port reuses the Close path, which also turns off both switches and sends
         // the final stop-push.
         if (SSXDriver.IsOpen)
         {
            OpenCloseBtnClick(null, null);
         }
         if (_timer != null)
         {
            _timer.Enabled = false;
         }
         if (_pushTimer != null)
         {
            _pushTimer.Enabled = false;
         }
         // Saves this tool's settings, then puts back the TelreRio values captured in the
         // constructor so the rest of the program keeps its own connection settings.
         SavePrefsToRegistry();
         TelreRio.CommunicationType = _initialCommType;
         TelreRio.SerialPortName = _initialPortName;
         TelreRio.BaudRate = _initialBaud;
         TelreRio.SerialTimeout = _initialSerialTimeout;
         TelreRio.IpAddress = _initialIpAddress;
         TelreRio.IpPort = _initialIpPort;
         TelreRio.IpTimeout = _initialIpTimeout;
         base.OnClosing(e);
      }//OnClosing

      protected override void OnMouseDown(MouseEventArgs e)
      {
         Point point = new Point(e.X, e.Y);
         MouseButtons flags = e.Button;

         base.OnMouseDown(e);
      }//OnMouseDown

      protected override void OnPaint(PaintEventArgs e)
      {
         // Composes the frame in the off-screen _bitmap that OnPaintBackground creates:
         // background, base painting, the drawn controls, then the info and dynamic labels.
         Graphics g = Graphics.FromImage(_bitmap);
         PaintEventArgs pea = new PaintEventArgs(g, e.ClipRectangle);
         g.Clear(BackColor);
      
         base.OnPaintBackground(pea);
         base.OnPaint(pea);
         DrawControls(g);

         // For example, port COM1 with "9600 bps" shows as "COM1 - 9600 bps"; with the network
         // type the IP address and port are shown instead.
         string settingsStr = _comport + " - " + _baud;
         if (_type == SSMMatrixStrings.STR("Network"))
         {
            settingsStr = _ipAddress + " - " + _port;
         }
         _infoLbl.Text = settingsStr;
         _infoLbl.OnDraw(g, true);
                  
         //Draw the dynamic labels - necessary to draw here because of failsafe status
         //and the back image we're adding
         _status1Lbl.OnDraw(g, true);
         _status2Lbl.OnDraw(g, true);
         _version2Lbl.OnDraw(g, true);

         // Copies only the clip rectangle from the bitmap to the same position on screen. The
         // bitmap's Graphics is disposed here, but the bitmap itself is kept for the next paint.
         e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
         g.Dispose();
      }//OnPaint

      protected override void OnPaintBackground(PaintEventArgs e)
      {
         // The bitmap is created once at the form's size on the first background paint and reused
         // afterwards; OnPaint depends on it already existing.
         if (_bitmap == null)
         {
            _bitmap = new Bitmap(Width, Height);
         }
                  
         Graphics g = Graphics.FromImage(_bitmap);
         PaintEventArgs pea = new PaintEventArgs(g, e.ClipRectangle);

         base.OnPaintBackground(pea);
         g.Dispose();
      }//OnPaintBackground

      /// <summary>
      /// Turn on the item to indentify rack cards
      /// </summary>
      public void SignalSwitchedOn()
      {
         // Needs a valid row. The identify message with a Duration of 16 goes to that row's ID, so
         // row 0 means the broadcast ID.
         if (_deviceView.RowSelected >= 0 && _deviceView.RowSelected < _idList.Count)
         {
            Z4IdentifyRackCardsMsg msg = new Z4IdentifyRackCardsMsg();
            msg.Duration = 16;
            msg.RequestPacket.Header.DestID = (int)_idList[_deviceView.RowSelected];
            msg.Mode = SSXMsg.MsgMode.NO_RESPONSE;
            // Remembered so SignalSwitchedOff sends its stop to the same card even after the
            // selection has moved.
            _lastRowSelected = _deviceView.RowSelected;
            // The message is handed to FetchSensorData, and the object is kept so
            // SignalSwitchedOff and OnClosing can Cancel it.
            _identifyFetch = new FetchSensorData(msg, FetchSensorData.FetchType.NO_CHANGE, 10000);
         }
         else
         {
            // Without a valid row the switch is flipped back off and the user is told to pick a
            // device.
            _signalSwitch.SwitchState = false;
            _signalSwitch.Refresh();
            Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
            MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Please select a device from the list."), 
                                                  4, true, rect, 0, 150, 100);
            dlg.Text = SSMMatrixStrings.STR("No Device");
            dlg.Icon = this.Icon;
            dlg.ShowDialog();
         }
      }//ItemSwitchedOn

      /// <summary>
      /// Show the settings popup
      /// </summary>
      private void ShowSettingsPopup()
      {
         // The popup is filled from the current fields and added as a child control. Its OK result
         // reaches SettingsPopupEventNotice, and its values are read back only when
         // HideSettingsPopup runs.
         _settingsPopup = new SettingsPopup(_type, _comport, _baud, _ipAddress, _port, _timeout);
         _settingsPopup.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(SettingsPopupEventNotice);
         _settingsPopup.Location = BaseGlobals.MultiAdjust(new Point(22, 20), true, true, true);
         Controls.Add(_settingsPopup);
         _settingsPopup.BringToFront();
         _settingsPopup.Show();
      }//ShowSettingsPopup

      /// <summary>
      /// Turn off the item to identity rack cards
      /// </summary>
      public void SignalSwitchedOff()
      {
         // Cancels the running fetch, then sends an identify message with a Duration of 0 to the
         // ID at _lastRowSelected. If the switch was never turned on, _lastRowSelected is still 0,
         // so the stop goes to the broadcast ID.
         if (_identifyFetch != null)
         {
            _identifyFetch.Cancel();
            _identifyFetch = null;
         }
         Z4IdentifyRackCardsMsg msg = new Z4IdentifyRackCardsMsg();
         msg.Duration = 0;
         msg.RequestPacket.Header.DestID = (int)_idList[_lastRowSelected];
         msg.Mode = SSXMsg.MsgMode.NO_RESPONSE;
         msg.Communicate();
      }//ItemSwitchedOff

      /// <summary>
      /// Turn Output on
      /// </summary>
      public void OutputSwitchedOn()
      {
         // Only arms the one-second timer; the first send happens on the first tick, or sooner if
         // a checkbox changes.
         if (_deviceView.RowSelected >= 0 && _deviceView.RowSelected < _idList.Count)
         {
            _timer.Enabled = true;
         }
         else
         {
            _outputSwitch.SwitchState = false;
            _outputSwitch.Refresh();
            Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
            MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Please select a device from the list."), 
                                                  4, true, 
                                                  rect, 0, 150, 100);
            dlg.Text = SSMMatrixStrings.STR("No Device");
            dlg.Icon = this.Icon;
            dlg.ShowDialog();
         }
      }//OutputSwitchedOn

      /// <summary>
      /// Turn output off
      /// </summary>
      public void OutputSwitchedOff()
      {
         // Stopping the timer ends the resends; no message is sent here to clear the outputs.
         _timer.Enabled = false;
      }//OutputSwitchedOff

      /// <summary>
      /// Refresh the failsafe button was cliked
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void RefreshFailsafeBtnClick(object sender, EventArgs e)
      {
         // The wait cursor stays up while the status is read.
         Cursor.Current = Cursors.WaitCursor;
         RefreshFailsafe(true);
         Cursor.Current = Cursors.Default;
      }//RefreshFailsafeBtnClick

      /// <summary>
      /// Retrieve the failsafe value from the rackcards
      /// </summary>
      private void RefreshFailsafe(bool showStatus)
      {
         // Only card rows (above 0) are read, so the broadcast row keeps its stored text. With
         // showStatus false, as from TimerTick, neither the status message nor the cursor changes.
         if (_deviceView.RowSelected > 0)
         {
            if (showStatus)
            {
               _statusView.StatusIndex = 6;
               _statusView.Refresh();
               Cursor.Current = Cursors.WaitCursor;
            }
         
            ClickFailsafeGetMsg msg = new ClickFailsafeGetMsg();
            msg.AddedTimeout = 300;
            msg.RequestPacket.Header.DestID = (int)_idList[_deviceView.RowSelected];
            // On success the card's failsafe text replaces the row's entry. On failure the row
            // gets the Failed to retrieve text, which DrawControls shows in red under a Failsafe
            // heading.
            if (msg.Communicate())
            {
               _failsafeList[_deviceView.RowSelected] = msg.Failsafe;
            }
            else
            {
               _failsafeList[_deviceView.RowSelected] = SSMMatrixStrings.STR("Failed to retrieve!");
            }

            if (showStatus)
            {
               Cursor.Current = Cursors.Default;
               _statusView.StatusIndex = 3;
               _statusView.Refresh();
            }
            // Invalidates the status and version area so the new text is painted.
            Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 142, 173, 70), true, true, true));
         }
      }//RefreshFailsafe

      /// <summary>
      /// Refresh the version button hit
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void RefreshVersionBtnClick(object sender, EventArgs e)
      {
         // Same flow as RefreshFailsafe but for the firmware version: status 7 while reading, then
         // back to 3.
         if (_deviceView.RowSelected > 0)
         {
            _statusView.StatusIndex = 7;
            _statusView.Refresh();
            Cursor.Current = Cursors.WaitCursor;
         
            ClickVersionGetMsg msg = new ClickVersionGetMsg();
            msg.AddedTimeout = 300;
            msg.RequestPacket.Header.DestID = (int)_idList[_deviceView.RowSelected];
            if (msg.Communicate())
            {
               _versionList[_deviceView.RowSelected] = msg.Version;
            }
            else
            {
               _versionList[_deviceView.RowSelected] = SSMMatrixStrings.STR("Failed to retrieve!");
            }

            Cursor.Current = Cursors.Default;
            _statusView.StatusIndex = 3;
            _statusView.Refresh();
            Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 142, 173, 70), true, true, true));
         }
      }//RefreshVersionBtnClick

      /// <summary>
      /// Save prefenreces to the registry
      /// </summary>
      private void SavePrefsToRegistry()
      {
         //Save the preferences to the registry
         BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
         // Writes the same key names that FetchPrefsFromRegistry reads, so a save followed by a
         // load round-trips the settings.
         registry.SetString(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "Type", _type);

         // An empty port or baud becomes COM1 or 9600, both in the field and in the registry.
         if (_comport == "")
         {
            _comport = "COM1";
         }
         registry.SetString(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "Port", _comport);

         if (_baud == "")
         {
            _baud = "9600";
            registry.SetString(0x80000001, 
               SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "Baud", _baud);
         }
         registry.SetString(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "Baud", _baud);
         

         registry.SetString(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "IP_Address", _ipAddress);

         registry.SetInt(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "IP_Port", _port);

         registry.SetInt(0x80000001, 
            SSXDriver.RegistryBaseKeyName + "Tools\\RackCard", "Timeout", _timeout);
      }//SavePrefsToRegistry

      #region Search Item Methods

      /// <summary>
      /// The search button was clicked
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void SearchBtnClick(object sender, EventArgs e)
      {
         // A search starts only when the button reads Search and no worker thread exists.
         // SearchDataThread clears _searchThread as its last step, which allows the next start.
         if (_searchBtn.Text == SSMMatrixStrings.STR("Search") &&
             _searchThread == null)
         {
            // Disabled during setup so a second click cannot start another thread before the text
            // changes to Stop.
            _searchBtn.Enabled = false;

            //turn off switches (if necessary) because we are searching
            if (_signalSwitch.SwitchState == true)
            {
               _signalSwitch.SwitchState = false;
               SignalSwitchedOff();
               _signalSwitch.Refresh();
            }
            if (_outputSwitch.SwitchState == true)
            {
               _outputSwitch.SwitchState = false;
               OutputSwitchedOff();
               _outputSwitch.Refresh();
            }
            // One stop-push is sent immediately with the push timer paused, followed by a 400 ms
            // pause before the search begins.
            _pushTimer.Enabled = false;
            PushTimerTick(null, null);
            _pushTimer.Enabled = true;
            Thread.Sleep(400);
            
            _searchBtn.Text = SSMMatrixStrings.STR("Stop");
            _searchBtn.Refresh();
            _statusView.StatusIndex = 1;
            _deviceView.Enabled = false;
            _statusView.Enabled = false;

            _deviceView.ClearAll();
            _deviceView.Refresh();
            _refreshFailsafeBtn.Enabled = false;
            _refreshVersionBtn.Enabled = false;

            Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 142, 173, 70), true, true, true));

            // The lists are reset to just the broadcast row; the worker appends card rows in step
            // with the column strings it adds.
            _idList.Clear();
            _versionList.Clear();
            _idList.Add(0x00FFFFFF);
            _versionList.Add(SSMMatrixStrings.STR("N/A"));

            // The flags are reset before Start so the worker does not see a stale stop request.
            // Open/Close is disabled so the port cannot be closed under the running search.
            _searchThread = new Thread(new ThreadStart(SearchDataThread));

            _killSearchThread = false;
            _searchThreadKilled = false;
            _openCloseBtn.Enabled = false;
            _searchThread.Start();
            _searchBtn.Enabled = true;
         }
         else if (_searchBtn.Text == SSMMatrixStrings.STR("Stop"))
         {
            // Stopping only raises the flag. The worker checks it between messages and invokes
            // SearchHandler(true) when it ends, which re-enables the button.
            _searchBtn.Enabled = false;
            _killSearchThread = true;
         }//else if
      }//SearchBtnClick

      /// <summary>
      /// Handles the search delegate
      /// </summary>
      /// <param name="complete"></param>
      private void SearchHandler(bool complete)
      {
         // Runs on the UI thread through Invoke. With complete false it only refreshes the device
         // view with the rows added so far; with true it restores the idle layout.
         if (complete == true)
         {
            _openCloseBtn.Enabled = true;
            _searchBtn.Text = SSMMatrixStrings.STR("Search");
            _searchBtn.Enabled = true;
            _statusView.StatusIndex = 0;
            _deviceView.Enabled = true;
            _statusView.Enabled = true;
            // More than one ID means at least one card was found besides the broadcast row, so the
            // user is prompted to select one.
            if (_idList.Count > 1)
            {
               _statusView.StatusIndex = 2;
            }

            // A hard communication error recorded by the worker is shown once the search ends;
            // timeouts are never recorded there.
            if (_communcationError.Length > 0)
            {
               Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
               MessageDlg dlg = new MessageDlg(_communcationError, 4, true, rect, 0, 150, 100);
               dlg.Text = SSMMatrixStrings.STR("Port Error");
               dlg.Icon = this.Icon;
               dlg.ShowDialog();
            }
         }//if complete
         _deviceView.Refresh();
      }//SearchHandler

      /// <summary>
      /// Search for rack cards on the serial port
      /// </summary>
      private void SearchDataThread()
      {
         // Runs on its own thread. The broadcast-on message is sent five times with pauses of 150,
         // 150, 300 and 50 ms, and twice more when the search ends.
         ClickTurnOnBroadcastMsg msg = new ClickTurnOnBroadcastMsg((byte)0x00);
         msg.Mode = SSXMsg.MsgMode.NO_RESPONSE;
         msg.Communicate();
         Thread.Sleep(150);
         msg.Communicate();
         Thread.Sleep(150);
         msg.Communicate();
         Thread.Sleep(300);
         msg.Communicate();
         Thread.Sleep(50);
         msg.Communicate();

         //Initialize the lists
         _columns[0]._strings.Add("----");
         // The broadcast row's cells are appended first, matching the _idList entry added by
         // SearchBtnClick.
         _columns[1]._strings.Add(SSMMatrixStrings.STR("All Rack Cards"));
         _columns[2]._strings.Add(SSMMatrixStrings.STR("Broadcast to all rack cards"));
         _columns[3]._strings.Add("");

         // Invoke is skipped once _closing is set, because OnClosing waits for this thread while
         // the form closes.
         if(!_closing)
         {	
            Invoke(_searchDelegate, new object[1] { false });			
         }

         // sources holds every ID seen in this search, so a card that answers in several passes is
         // queried only once.
         Hashtable sources = new Hashtable();
         // Cleared here, so SearchHandler reports only an error from this search.
         _communcationError = "";

         // Eight request passes. The byte passed to ClickRequestIDMsg is len for 0 to 3 and len /
         // 2 for 4 to 7, giving 0, 1, 2, 3, 2, 2, 3, 3.
         for (int len = 0; len < 8; len++)
         {
            int add = len;
            if (add > 3)
            {
               add /= 2;
            }
            if (_killSearchThread == true)
            {
               break;
            }
            ClickRequestIDMsg idMsg = new ClickRequestIDMsg((byte)add);
            idMsg.Mode = SSXMsg.MsgMode.NO_RESPONSE;
            idMsg.AddedTimeout = 400;
            ArrayList newIDs = new ArrayList();
            // Keeps requesting while replies arrive. After the first reply the message switches to
            // RESPONSE_EXPECTED, and SSXDriver.SequenceNum is stepped back by one before each
            // repeat; the first Communicate that returns false ends the pass.
            while (idMsg.Communicate() == true)
            {
               if (_killSearchThread == true)
               {
                  break;
               }
               if (sources.ContainsKey(idMsg.ResponsePacket.Header.SourceID) == false)
               {
                  newIDs.Add(idMsg.ResponsePacket.Header.SourceID);
                  sources.Add(idMsg.ResponsePacket.Header.SourceID, idMsg.ResponsePacket.Header.SourceID);
               }
               idMsg.Mode = SSXMsg.MsgMode.RESPONSE_EXPECTED;
               SSXDriver.SequenceNum--;
            }//while there are more sources
            // A WXERROR whose text mentions no timeout stops the whole search and keeps the error
            // for SearchHandler; a timeout only ends this pass.
            if (idMsg.LastErrorString.StartsWith("WXERROR") &&
               idMsg.LastErrorString.IndexOf("timeout") == -1 &&
               idMsg.LastErrorString.IndexOf("Timeout") == -1)
            {
               _communcationError = idMsg.LastErrorString;
               _killSearchThread = true;
               break;
            }//if hard failure on communication

            //Get the configuration on each source
            for (int i = 0; i < newIDs.Count; i++)
            {
               if (_killSearchThread == true)
               {
                  break;
               }
               // Each newly seen ID is asked for its configuration, and only matching module types
               // become rows.
               ClickConfigGetMsg msg2 = new ClickConfigGetMsg();
               msg2.AddedTimeout = 650;
               msg2.RequestPacket.Header.DestID = (int)newIDs[i];
               if (msg2.Communicate() == true)
               {
                  // Accepted when the module type begins with one of three fixed prefixes or
                  // contains Rack Card. Any other device only has broadcast turned off.
                  if (msg2.ModuleType.StartsWith("Click! 114") ||
                      msg2.ModuleType.StartsWith("Click! 112") ||
                      msg2.ModuleType.StartsWith("Click! 104") ||
                      msg2.ModuleType.IndexOf("Rack Card") >= 0)
                  {
                     // Column strings and _idList are appended together, and the version and
                     // failsafe entries below follow, so a device view row indexes the same card
                     // in every list.
                     _columns[0]._strings.Add(msg2.ResponsePacket.Header.SourceID.ToString());
                     _idList.Add(msg2.ResponsePacket.Header.SourceID);
                     _columns[1]._strings.Add(msg2.ModuleType);
                     _columns[2]._strings.Add(msg2.Description);
                     _columns[3]._strings.Add(msg2.Location);
                     // The column array is reassigned to the view from this thread, then
                     // SearchHandler(false) is invoked to repaint it.
                     _deviceView.Columns = _columns;
                     if(!_closing)
                     {	
                        Invoke( _searchDelegate, new object[1] { false } );			
                     }
                     //We have to turn off the broadcast mode or else we'll receive responses
                     //from the rack cards whenever there's a hit on one of their inputs
                     ClickTurnOffBroadcastMsg msg4 = new ClickTurnOffBroadcastMsg();
                     msg4.RequestPacket.Header.DestID = msg2.ResponsePacket.Header.SourceID;
                     msg4.Mode = SSXMsg.MsgMode.NO_RESPONSE;
                     msg4.Communicate();

                     //Get the version of the rack card
                     ClickVersionGetMsg msg5 = new ClickVersionGetMsg();
                     msg5.AddedTimeout = 300;
                     msg5.RequestPacket.Header.DestID = msg2.ResponsePacket.Header.SourceID;
                     // A failed version or failsafe read still appends a placeholder, keeping the
                     // lists aligned with _idList.
                     if (msg5.Communicate() == true)
                     {
                        _versionList.Add(msg5.Version);
                     }
                     else
                     {
                        _versionList.Add(SSMMatrixStrings.STR("Failed to retrieve!"));
                     }

                     //Get the failsafe on the rack card
                     ClickFailsafeGetMsg msg6 = new ClickFailsafeGetMsg();
                     msg6.AddedTimeout = 300;
                     msg6.RequestPacket.Header.DestID = msg2.ResponsePacket.Header.SourceID;
                     if (msg6.Communicate() == true)
                     {
                        _failsafeList.Add(msg6.Failsafe);
                     }
                     else
                     {
                        _failsafeList.Add(SSMMatrixStrings.STR("Failed to retrieve!"));
                     }
                  }
                  else
                  {
                     ClickTurnOffBroadcastMsg msg3 = new ClickTurnOffBroadcastMsg();
                     msg3.RequestPacket.Header.DestID = msg2.ResponsePacket.Header.SourceID;
                     msg3.Mode = SSXMsg.MsgMode.NO_RESPONSE;
                     msg3.Communicate();
                  }
               }
               else
               {
                  // A device that did not answer the config request is dropped from sources, so a
                  // later pass can find it again as new.
                  sources.Remove((int)newIDs[i]);
               }
            }//for loop (info on each source)
            newIDs.Clear();
         }//for

         // Broadcast-on is sent twice more before the thread marks itself finished.
         msg.Communicate();
         Thread.Sleep(150);
         msg.Communicate();
         // Set before the final Invoke, so OnClosing's wait loop can end even though the Invoke is
         // skipped while closing.
         _searchThreadKilled = true;

         if (!_closing)
         {	
            Invoke(_searchDelegate, new object[1] { true });			
         }

         // Cleared last so SearchBtnClick can start a new search.
         _searchThread = null;
      }//SearchDataThread

      #endregion        

      /// <summary>
      /// Settings button hit
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void SettingsButtonClick(object sender, EventArgs e)
      {
         // Toggles the popup; hiding it applies and saves its values.
         if (_settingsPopup == null)
         {
            ShowSettingsPopup();
         }
         else
         {
            HideSettingsPopup();
         }
      }//SettingsButtonClick

      /// <summary>
      /// Handler for the settings popup
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="result"></param>
      void SettingsPopupEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
      {
         // Only an OK result closes and applies the popup; any other result leaves it open.
         if (result == BaseDlgBox.DlgBoxResult.BUTTON_OK)
         {
            HideSettingsPopup();
         }
      }//SettingsPopupEventNotice

      /// <summary>
      /// Update the serial settings with those entered on the settings popup
      /// </summary>
      private void UpdateSerialSettings()
      {
         // Copies each popup value into both TelreRio and the matching field.
         if (_settingsPopup != null)
         {
            string portStr = _settingsPopup.COMPortStr;
            TelreRio.SerialPortName = portStr;
            _comport = portStr;

            // Speed text such as "19200 bps" is split on spaces and the first part converted,
            // giving 19200; the full text stays in _baud for display and saving.
            TelreRio.BaudRate = (SerialComm.Baud)Convert.ToInt32(_settingsPopup.SpeedStr.Split(new Char[]{' '})[0]);
            _baud = _settingsPopup.SpeedStr;

            int port = _settingsPopup.IPPort;
            TelreRio.IpPort = port;
            _port = port;

            string ipAddress = _settingsPopup.IPAddress;
            TelreRio.IpAddress = ipAddress;
            _ipAddress = ipAddress;

            //type
            _type = _settingsPopup.Type;
            _timeout = _settingsPopup.Timeout;

            // The timeout goes to the serial or IP slot depending on the chosen type.
            if (_type == SSMMatrixStrings.STR("Serial"))
            {
               TelreRio.CommunicationType = CommType.SERIAL;
               TelreRio.SerialTimeout = _timeout;
            }
            else
            {
               TelreRio.CommunicationType = CommType.TCP;
               TelreRio.IpTimeout = _timeout;
            }

         }//if
         // Saves even when no popup exists, in which case the current fields are written
         // unchanged.
         SavePrefsToRegistry();

         // Invalidates the info label's area so OnPaint redraws the new settings text.
         Invalidate(BaseGlobals.MultiAdjust(new Rectangle(52, 4, 113, 14), true, true, true));         
         Update();
      }//UpdateSerialSettings

      #region Label Mouse Handlers
      void LabelMouseDown(MouseEventArgs e, int uID)
      {
         // Label clicks from the switches are passed to the base form's label collection along
         // with the switch's ID.
         _labels.LabelMouseDown(e, uID);
      }
      void LabelMouseUp(MouseEventArgs e, int uID)
      {
         _labels.LabelMouseUp(e, uID);
      }
      #endregion

      /// <summary>
      /// false is sent for progress updates and true once the search thread finishes.
      /// </summary>
      public delegate void SearchEvent(bool complete);
   }//RackCardForm
}
