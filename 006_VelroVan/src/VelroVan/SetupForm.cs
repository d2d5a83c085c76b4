/*
 * Builds the sensor setup form. The constructor loads icons from embedded resources and creates
 * the bottom-row icon buttons, the timers, the context menu and the labels. It then reads channel,
 * lane, sensor height and zone configuration from the current sensor through SSXDriver. While it
 * works, the driver heartbeat is suspended and set to a 1000 ms interval; the suspension is
 * released at the normal end and on both early exits. If the firmware is too old or the
 * configuration cannot be fetched, the constructor returns early with _loadFailure set. What
 * happens after the configuration load depends on CurrentTab: the paused state, the tracker fetch,
 * the tab labels and the auto-zone timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SSMCommon;
using LorvoRa;
using SSMXProtocol;

namespace VelroVan
{
    public partial class SetupForm : BaseForm
    {
        /// <summary>
        /// Readonly, so every lock statement that uses it works on the same instance.
        /// </summary>
        private readonly object  _killThresholdLocker = new object ();
        /// <summary>
        /// Sixteen slots, each null until a list is assigned, because allocating an array of List
        /// does not create the lists themselves.
        /// </summary>
        private List<int[]>[] _smallZoneNodes    = new List<int[]>[16];
        private float  _minThresh          = 63;

        /// <summary>
        /// Buttons and the mouse-down, tracker and channel timers are created before the firmware
        /// and configuration checks. An early return therefore leaves those objects built, but no
        /// lanes, zones, menu items or labels loaded.
        /// </summary>
        public SetupForm(ref Form parent, Point pos, Boolean startIcon, Boolean taskbar, Boolean sip)
                                                           : base(ref parent, pos, startIcon, taskbar, sip)
        {
            // The wait cursor covers resource loading and sensor queries. It is set back to the
            // default before the configuration-failure dialog, after the undo button is set up,
            // and at the end.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            _parentForm = parent;

            // KeyPreview makes KeyboardDown see key presses before the focused child control does.
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(KeyboardDown);

            // Stays suspended for the whole constructor; each return path and the normal end set
            // it back to false.
            SSXDriver.SuspendHeartbeat = true;

            // The old interval is kept so it can be put back; the configuration-failure branch
            // does this before returning.
            _prevHeartbeatInterval = SSXDriver.HeartbeatInterval;
            SSXDriver.HeartbeatInterval = 1000;
            
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The Icon(Stream, width, height) constructor picks the image in the resource closest
            // to the requested size. That is why the 9x9 and 7x7 node icons come from separate
            // resources.
            System.IO.Stream myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.redNode.ico");
            _redNodeIcon = new Icon(myStream, 9, 9);

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.redNodeSmall.ico");
            _redNodeIconSmall = new Icon(myStream, 7, 7);

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.blueNode.ico");
            _blueNodeIcon = new Icon(myStream, 9, 9);

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.blueNodeSmall.ico");
            _blueNodeIconSmall = new Icon(myStream, 7, 7);
            
            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.setupT.ico");
            // This form icon is also given to the MessageDlg boxes shown on failure here, in
            // LaneMoved and in LaneOptionsButtonClicked.
            Icon SetupIconT= new Icon(myStream, 32,32);
            this.Icon = SetupIconT;

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.setup.ico");
            // Unlike the fixed icon sizes around it, this size goes through MultiAdjust.
            base.IconCE = new Icon(myStream, 
                             BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));
            
            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.clickMark.ico");
            _clickMark = new Icon(myStream, 13, 13);

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.blueFlag.ico");
            _blueFlagIcon = new Icon(myStream, 10, 10);

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.redFlag.ico");
            _redFlagIcon = new Icon(myStream, 10, 10);

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.ruler.ico");
            _rulerIcon = new Icon(myStream, 32, 10);

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.rulerOn.ico");
            _rulerOnIcon = new Icon(myStream, 32, 15);

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.measurementFlag.ico");
            _measurementFlagIcon = new Icon(myStream, 10, 10);

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.expandApproach.ico");
            _expandApproachIcon = new Icon(myStream, 10, 8);

            myStream = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.laneBikeSmall.ico");
            _laneBikeIcon = new Icon(myStream, 18, 12);
        
            this.Text = SSMMatrixStrings.STR("Sensor Setup");
            this.BackColor = MatrixColors._ContainerBackground;
            // Control positions below use coordinates inside this 240 by 320 size, such as y 270
            // for the bottom row, and go through RefPtAdjust.
            this.Width = 240;
            this.Height = 320;
            this.ShowTitleBar = true;
            
            //--- Create zone and channel objects
            _zoneCfg = new Zone[16];
            // Sixteen slots each. InvalidateHighlightedZones and InvalidateHighlightedChannels
            // index _zoneCfg and _channelCfg up to the length of their input arrays, so those
            // inputs must not be longer than 16.
            for (int i = 0; i < _zoneCfg.Length; i++)
                _zoneCfg[i] = new Zone();
            
            _channelCfg = new Channel[16];
            for (int i = 0; i < _channelCfg.Length; i++)
                _channelCfg[i] = new Channel();

            _thresholdCfg = new ArrayList(16);
            for (int i = 0; i < _thresholdCfg.Count; i++)
                _thresholdCfg.Add(new int[80]);
            
            // -1 means no zone point, zone or flag is selected. FlagClick resets _flagClick to -1
            // on every call and returns it unchanged when nothing is hit.
            _zonePoint = -1;
            _zoneNumber = -1;
            _flagClick = -1;
            
            _thresholdSelection = new ArrayList();
            
            System.IO.Stream BackIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.back.ico");
            Icon[] localSetupIcons = { new Icon(BackIcon, 16, 16) };
            // Bottom-row buttons are 24 reference units apart in x: back at 16, then save 40, undo
            // 64, erase 88, move sensor 112, restart 136, thresholds 160 and pause/play 184.
            _backBtn = new IconButton(localSetupIcons, null);
            _backBtn.Location = BaseGlobals.RefPtAdjust(16, 270);
            _backBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(BackBtnClick);
            this.Controls.Add(_backBtn);

            System.IO.Stream saveIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.save.ico");
            Icon[] saveIcons = { new Icon(saveIcon, 16, 16) };
            _saveBtn = new IconButton(saveIcons, null);
            _saveBtn.Location = BaseGlobals.RefPtAdjust(40, 270);
            _saveBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(SaveBtnClick);
            this.Controls.Add(_saveBtn);

            System.IO.Stream UndoIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.undo.ico");
            System.IO.Stream RedoIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.redo.ico");
            System.IO.Stream UndoInactiveIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.inactiveUndo.ico");
            // Icon order matters: index 0 is undo, 1 redo, 2 inactive. Both this constructor and
            // LaneMoved disable the button and show index 2.
            Icon[] undoIcons = { new Icon(UndoIcon, 16, 16), new Icon(RedoIcon, 16, 16), 
                                 new Icon(UndoInactiveIcon, 16, 16) };
            _undoBtn = new IconButton(undoIcons, null);
            _undoBtn.Location = BaseGlobals.RefPtAdjust(64, 270);
            _undoBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(UndoBtnClick);
            this.Controls.Add(_undoBtn);

            System.IO.Stream eraseIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.erase.ico");
            Icon[] eraseIcons = { new Icon(eraseIcon, 16, 16) };
            _eraseBtn = new IconButton(eraseIcons, null);
            _eraseBtn.Location = BaseGlobals.RefPtAdjust(88, 270);
            _eraseBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(EraseBtnClick);
            this.Controls.Add(_eraseBtn);

            System.IO.Stream move1Icon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.blbeam.ico");
            System.IO.Stream move2Icon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.tlbeam.ico");
            System.IO.Stream move3Icon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.trbeam.ico");
            System.IO.Stream move4Icon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.brbeam.ico");
            Icon[] move1Icons = { new Icon(move1Icon, 18, 18), new Icon(move2Icon, 18, 18),
                                  new Icon(move3Icon, 18, 18), new Icon(move4Icon, 18, 18) };
            _moveSensorBtn = new IconButton(move1Icons, null);
            // Each click runs MoveSensorBtnClick, which increments SensorLocation, clears _tracks,
            // resets the mouse coordinates to -1 and refreshes the form.
            _moveSensorBtn.CycleIcons = true;
            _moveSensorBtn.Location = BaseGlobals.RefPtAdjust(112, 270);
            _moveSensorBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(MoveSensorBtnClick);
            this.Controls.Add(_moveSensorBtn);

            System.IO.Stream restartIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.restart.ico");
            Icon[] restartIcons = { new Icon(restartIcon, 18, 18) };
            _restartBtn = new IconButton(restartIcons, null);
            _restartBtn.Location = BaseGlobals.RefPtAdjust(136, 270);
            _restartBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(RestartBtnClick);
            this.Controls.Add(_restartBtn);

            System.IO.Stream threshIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.thresholds.ico");
            System.IO.Stream threshIcon2 = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.normalBeam.ico");
            Icon[] threshIcons = { new Icon(threshIcon, 18, 18), new Icon(threshIcon2, 18, 18) };
            _thresholdsBtn = new IconButton(threshIcons, null);
            _thresholdsBtn.Location = BaseGlobals.RefPtAdjust(160, 270);
            _thresholdsBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(ThresholdsBtnClick);
            this.Controls.Add(_thresholdsBtn);

            System.IO.Stream pauseIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.pause.ico");
            System.IO.Stream playIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.play.ico");
            // Index 0 is pause and 1 is play. The tab 2 branch below sets index 1 because that tab
            // starts paused.
            Icon[] pausePlayIcons = { new Icon(pauseIcon, 18, 18), new Icon(playIcon, 18, 18) };
            _pausePlayBtn = new IconButton(pausePlayIcons, null);
            _pausePlayBtn.CycleIcons = true;
            _pausePlayBtn.Location = BaseGlobals.RefPtAdjust(184, 270);
            _pausePlayBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(PausePlayBtnClick);
            this.Controls.Add(_pausePlayBtn);

            System.IO.Stream placeAutoZonesIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.autoZone.ico");
            Icon[] placeAutoZonesIcons = { new Icon(placeAutoZonesIcon, 18, 18)};
            _placeAutoZonesBtn = new IconButton(placeAutoZonesIcons, null);
            _placeAutoZonesBtn.CycleIcons = true;
            _placeAutoZonesBtn.Location = BaseGlobals.RefPtAdjust(184, 270);
            _placeAutoZonesBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(PlaceAutoZonesBtnClick);
            this.Controls.Add(_placeAutoZonesBtn);

            System.IO.Stream expandIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.expand.ico");
            System.IO.Stream contractIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.contract.ico");
            Icon[] expandIcons = {new Icon(expandIcon, 10, 12), new Icon(contractIcon, 10, 12)};
            // Both shift-top-bar buttons reuse this icon pair. They start hidden, showing index 1,
            // the contract icon.
            _expandContractBtn = new IconButton(expandIcons, null);
            _expandContractBtn.Width = BaseGlobals.MultiAdjust(12, true, true);
            _expandContractBtn.Height = BaseGlobals.MultiAdjust(14, true, true);
            _expandContractBtn.CycleIcons = true;
	        _expandContractBtn.Location = BaseGlobals.RefPtAdjust(208, 274);
            _expandContractBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(ExpandContractBtnClick);
            _expandContractBtn.ButtonClickAbort += new LorvoRa.IconButton.ButtonEvent(ExpandContractBtnClickAbort);
            this.Controls.Add(_expandContractBtn);

            _shiftTopBarBtn1 = new IconButton(expandIcons, null);
            _shiftTopBarBtn1.Width = BaseGlobals.MultiAdjust(12, true, true);
            _shiftTopBarBtn1.Height = BaseGlobals.MultiAdjust(14, true, true);
            _shiftTopBarBtn1.CycleIcons = true;
            _shiftTopBarBtn1.Location = BaseGlobals.RefPtAdjust(17, 22);
            _shiftTopBarBtn1.ButtonClick += new LorvoRa.IconButton.ButtonEvent(ShiftTopBarBtnClick);
            _shiftTopBarBtn1.IconIndex = 1;
            _shiftTopBarBtn1.Visible = false;
            this.Controls.Add(_shiftTopBarBtn1);

            _shiftTopBarBtn2 = new IconButton(expandIcons, null);
            _shiftTopBarBtn2.Width = BaseGlobals.MultiAdjust(12, true, true);
            _shiftTopBarBtn2.Height = BaseGlobals.MultiAdjust(14, true, true);
            _shiftTopBarBtn2.CycleIcons = true;
            _shiftTopBarBtn2.Location = BaseGlobals.RefPtAdjust(17, 22);
            _shiftTopBarBtn2.ButtonClick += new LorvoRa.IconButton.ButtonEvent(ShiftTopBarBtnClick);
            _shiftTopBarBtn2.IconIndex = 1;
            _shiftTopBarBtn2.Visible = false;
            this.Controls.Add(_shiftTopBarBtn2);

            // One label per zone the sensor reports. Indices 0 to 8 get the translated "Z" prefix,
            // so i=0 gives "Z1", while i=9 gives just "10".
            string[] strings = new string[SSXDriver.CurrentSensor.Zones.Count];
            for (int i = 0; i < strings.Length; i++)
            {
                string zero = "";
                if (i < 9)
                    zero = SSMMatrixStrings.STR("Z");

                strings[i] = zero + (i + 1);
            }
            _zoneBtn = new IconButton(null, strings);
            _zoneBtn.UseStrings = true;
            _zoneBtn.CycleStrings = true;
            _zoneBtn.StringsColor = Color.Green;
            _zoneBtn.Location = BaseGlobals.RefPtAdjust(74, 270);
            _zoneBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(ZoneBtnClick);
            this.Controls.Add(_zoneBtn);

            System.IO.Stream channelsIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.channelMap.ico");
            Icon[] channelsIcons = { new Icon(channelsIcon, 18, 18)};
            _channelsBtn = new IconButton(channelsIcons, null);
            _channelsBtn.Location = BaseGlobals.RefPtAdjust(98, 270);
            _channelsBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(ChannelsBtnClick);
            this.Controls.Add(_channelsBtn);

            // Channel labels are fixed at sixteen: "C1" through "C9" with the translated prefix,
            // then "10" through "16".
            strings = new string[16];
            for (int i = 0; i < strings.Length; i++)
            {
                string zero = "";
                if (i < 9)
                    zero = SSMMatrixStrings.STR("C");

                strings[i] = zero + (i + 1);
            }
            _channelBtn = new IconButton(null, strings);
            _channelBtn.Location = BaseGlobals.RefPtAdjust(122, 270);
            _channelBtn.UseStrings = true;
            _channelBtn.CycleStrings = true;
            _channelBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(ChannelBtnClick);
            this.Controls.Add(_channelBtn);

            System.IO.Stream outSetIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.outputSettings.ico");
            Icon[] outSetIcons = {new Icon(outSetIcon, 18, 18)};
            _outputSettingsBtn = new IconButton(outSetIcons, null);
            _outputSettingsBtn.Location = BaseGlobals.RefPtAdjust(146, 270);
            _outputSettingsBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(OutputSettingsBtnClick);
            this.Controls.Add(_outputSettingsBtn);

            // Reuses the output-settings icon set and sits at x 160 on the bottom row.
            _verifyChannelsBtn = new IconButton(outSetIcons, null);
            _verifyChannelsBtn.Location = BaseGlobals.RefPtAdjust(160, 270);
            _verifyChannelsBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(VerifyChannelsBtnClick);
            this.Controls.Add(_verifyChannelsBtn);

            System.IO.Stream helpIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.help.ico");
            Icon[] helpIcons = {new Icon(helpIcon, 8, 13)};
            _helpBtn = new IconButton(helpIcons, null);
            _helpBtn.Location = BaseGlobals.RefPtAdjust(30, 270);
            _helpBtn.ButtonClick += new LorvoRa.IconButton.ButtonEvent(HelpBtnClick);
            this.Controls.Add(_helpBtn);

            System.IO.Stream sensorDiagsIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.sensorDiagnostics.ico");
            System.IO.Stream sensorDiagsDisabledIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.sensorDiagnosticsDisabled.ico");
            Icon[] sensorDiagsIcons = {new Icon(sensorDiagsIcon, 8, 13), new Icon(sensorDiagsDisabledIcon, 8, 13)};
            System.IO.Stream expandOverIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.expandOverlay.ico");
            _expandOverlayIcon = new Icon(expandOverIcon, 8, 10);

            System.IO.Stream contractOverIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.contractOverlay.ico");
            _contractOverlayIcon = new Icon(contractOverIcon, 8, 10);

            // Starting states for sixteen channels and zones. InvalidateHighlightedChannels and
            // InvalidateHighlightedZones compare new states index by index against _channelStateOn
            // and _zoneHighlight. They invalidate only the entries that differ, then replace the
            // arrays with ones as long as their input.
            _selectedChannel    = new bool[16];
            _channelRects     = new Rectangle[16];
            _channelStateOn     = new bool[16];
            _zoneHighlight      = new bool[16];
            _prevLaneRect     = new Rectangle(0, 0, 1, 1);

            System.IO.Stream myChannelOffIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.mdGrayLED.ico");
            _channelOffIcon = new Icon(myChannelOffIcon, 18, 18);
            
            System.IO.Stream myChannelOnIcon = myAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.mdRedLED.ico");
            _channelOnIcon = new Icon(myChannelOnIcon, 18, 18);

            _changesMade = false;

            _overlayAutoCfg = true;
            _overlaySavedCfg = false;

            _clickXOffset = new int[5];
            _clickYOffset = new int[5];
            _clickXOffset[0] = _clickYOffset[0] = 999;
            
            // Set before the version and configuration checks, because their message boxes are
            // placed using base.ActualLocation. LaneMoved and LaneOptionsButtonClicked also build
            // parent rectangles from it.
            this.ActualLocation = pos;
            _regionRect = new Rectangle(0, 0, 0, 0);
            // Insets the client area by 5 on the left, 19 on top, 10 in width and 25 in height.
            // For example, a ClientRectangle of (0,0,240,300) gives (5,19,230,275).
            _clientRect = new Rectangle(this.ClientRectangle.X + 5, this.ClientRectangle.Y + 19, 
                                        this.ClientRectangle.Width - 10, this.ClientRectangle.Height - 25);

            _savedOverlayRect = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(6, 35, 63, 13));                                       
            _autoOverlayRect = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(170, 35, 59, 13));                            
            
            // MouseDownTimerTick counts 100 ms ticks. On the fourth tick the count passes 3, is
            // set to -2 and the form is invalidated. The same tick then resets the count to 0 and
            // disables the timer. After that it opens channel properties on tab 3 when
            // _channelLedClick is above -1, or allows dragging on tab 1.
            _mouseDownTimer = new Timer();
            _mouseDownTimer.Interval = 100;  // 100 is the default
            _mouseDownTimer.Tick += new EventHandler(MouseDownTimerTick);
            _mouseDownTimer.Enabled = false;

            _trackerTimer = new Timer();
            _trackerTimer.Interval = 60;
            _trackerTimer.Tick += new EventHandler(TrackerTimerTick);
            _trackerTimer.Enabled = false;

            _channelTimer = new Timer();
            _channelTimer.Interval = 40;
            _channelTimer.Tick += new EventHandler(ChannelTimerTick);
            _channelTimer.Enabled = false;
            
            _nodeMouseOffset = new FPoint(0, 0);

            _loadFailure = false;
            // A sensor reporting 1.0 fails this test because its minor number is below 1, while
            // 1.1 passes. On failure a message is shown, _loadFailure is set and the heartbeat
            // suspension is released before returning.
            if (SSXDriver.CurrentSensor.Version._major <= 1 && SSXDriver.CurrentSensor.Version._minor < 1)
            {
                _loadFailure = true;
                Rectangle rect = new Rectangle(base.ActualLocation.X, base.ActualLocation.Y, base.Width, base.Height);
                MessageDlg aMD = new MessageDlg(SSMMatrixStrings.STR("Cannot open sensor setup because sensor's firmware is earlier than version 1.1.0"), MessageDlg.Buttons.OK, true, 
                               rect, 0, 180, 115);
                aMD.Text = SSMMatrixStrings.STR("Query failed!");
                aMD.Icon = this.Icon;
                aMD.ShowDialog();
                SSXDriver.SuspendHeartbeat = false;
                return;
            }

            // The configuration is requested only if none has been received yet. If GetConfig
            // returns false, the heartbeat interval is restored and the suspension released, and
            // the constructor returns with _loadFailure set.
            if (!SSXDriver.CurrentSensor.ConfigurationReceived)
            {
                if (!SSXDriver.CurrentSensor.GetConfig())
                {
                    _loadFailure = true;

                    System.Windows.Forms.Cursor.Current = Cursors.Default;
                    Rectangle loc = new Rectangle(base.ActualLocation.X, base.ActualLocation.Y, base.Width,
                                   base.Height);
                    MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Failed to retrieve configuration!"),
                        MessageDlg.Buttons.OK, true, loc, 0, 180, 100);
                    dlg.Text = SSMMatrixStrings.STR("Query failed!");
                    dlg.Icon = this.Icon;
                    dlg.ShowDialog();
                    System.Windows.Forms.Cursor.Current = Cursors.Default;

                    SSXDriver.HeartbeatInterval = _prevHeartbeatInterval;
                    SSXDriver.SuspendHeartbeat = false;
                    return;
                }
            }

            // Channels in state ON, OFF_PRESENCE or OFF_LANE_TRACKING start selected. The loop
            // writes into the sixteen-slot _selectedChannel, so the sensor's channel count must
            // not exceed 16.
            for (int i = 0; i < SSXDriver.CurrentSensor.Channels.Count; i++)
            {
                if (SSXDriver.CurrentSensor.Channels[i].State == Channel.ChannelState.ON ||
                    SSXDriver.CurrentSensor.Channels[i].State == Channel.ChannelState.OFF_PRESENCE ||
                    SSXDriver.CurrentSensor.Channels[i].State == Channel.ChannelState.OFF_LANE_TRACKING)
                {
                    _selectedChannel[i] = true;
                }
            }

            // SensorLocation is set to 0 between the configuration fetches and InitZonesArray.
            // MoveSensorBtnClick later increments it from that value.
            FetchChannelConfig();
            FetchLaneConfig();
            FetchSensorHeight();
            FetchZoneConfig();
            SensorLocation = 0;
            InitZonesArray();
            // The auto lane list starts empty. A click that LaneClicked tests against the auto
            // list therefore matches no lane, and newLaneNumber stays -1.
            _autoLaneList = new LaneList(new Lane[0], LaneList.ListType.auto);
            FetchPrefsFromRegistry();
            _initPaused = false;

            _contextMenu = new ContextMenu();
            _refreshBackgroundCMenu = new MenuItem();
            // In MenuItem text, the "&" makes the next character, here the first letter of the
            // translated text, the item's access key.
            _refreshBackgroundCMenu.Text = "&" + SSMMatrixStrings.STR("Refresh Background");
            _refreshBackgroundCMenu.Click += new EventHandler(this.RefreshBackground);
            _refreshBackgroundCMenu.Enabled = true;
            _contextMenu.MenuItems.Add(_refreshBackgroundCMenu);
            
            _resetBackgroundCMenu = new MenuItem();
            _resetBackgroundCMenu.Text = "&" + SSMMatrixStrings.STR("Reset Background");
            _resetBackgroundCMenu.Click += new EventHandler(this.ResetBackground);
            _resetBackgroundCMenu.Enabled = true;
            _contextMenu.MenuItems.Add(_resetBackgroundCMenu);

            _backgroundCMenu = new MenuItem();
            _backgroundCMenu.Text = "&" + SSMMatrixStrings.STR("Show Background");
            _backgroundCMenu.Click += new EventHandler(this.ShowHideBackground);
            _backgroundCMenu.Enabled = true;
            _contextMenu.MenuItems.Add(_backgroundCMenu);
            _contextMenu.MenuItems.Add("-");

            _zoneLabelsCMenu = new MenuItem();
            // _showZoneLabels is read after FetchPrefsFromRegistry has run. The item text offers
            // the opposite of the current setting.
            if (_showZoneLabels)
                _zoneLabelsCMenu.Text = "&" + SSMMatrixStrings.STR("Hide zone labels");
            else
                _zoneLabelsCMenu.Text = "&" + SSMMatrixStrings.STR("Show zone labels");
            _zoneLabelsCMenu.Click += new EventHandler(this.ShowHideZoneLabels);
            _zoneLabelsCMenu.Enabled = true;
            _contextMenu.MenuItems.Add(_zoneLabelsCMenu);

            // Outside tab 2, trackers are fetched, the display runs unpaused and the zone-labels
            // item is disabled. Tab 2 starts paused with the play icon showing.
            if (_currentTab != 2)
            {
                FetchTrackers(true);
                _paused = false;
                _zoneLabelsCMenu.Enabled = false;
            }
            else
            {
                _pausePlayBtn.IconIndex = 1;
                _paused = true;
            }

            IconButtonsSwitch();

            _undoFlag = false;
            // Undo starts disabled with the inactive icon at index 2, matching _undoFlag being
            // false.
            _undoBtn.Enabled = false;
            _undoBtn.IconIndex = 2;

            System.Windows.Forms.Cursor.Current = Cursors.Default;

            AdjustForActiveZones();
            _saveOnClose = true;
            
            // Fonts are defined up here even for Tab 3 because it uses them below
            Font TahomaBold8 = new Font("Tahoma", 8, FontStyle.Bold);
            // Both bold Tahoma fonts are shared by several labels below; the clear-tracks label
            // gets its own regular-weight font instead.
            Font TahomaBold7 = new Font("Tahoma", 7, FontStyle.Bold);

            _parkedZoneLabel = new SSMBaseLabel(new Rectangle(1, 6, 25, 14));
            _parkedZoneLabel.TextFont = TahomaBold8;
            _parkedZoneLabel.TextColor = MatrixColors._ZoneBorder;
            _parkedZoneLabel.TextAlign = SSMBaseLabel.Alignment.CENTER_CENTER;
            _parkedZoneLabel.Text = SSMMatrixStrings.STR("Z");
            _parkedZoneLabel.ShowDots = false;

            _savedCfgLbl = new SSMBaseLabel(new Rectangle(6, 34, 53, 14));
            _savedCfgLbl.TextFont = TahomaBold7;
            _savedCfgLbl.TextColor = Color.White;
            _savedCfgLbl.TextAlign = SSMBaseLabel.Alignment.CENTER_CENTER;
            _savedCfgLbl.Text = SSMMatrixStrings.STR("Saved Cfg");

            _autoCfgLbl = new SSMBaseLabel(new Rectangle(168, 34, 51, 14));
            _autoCfgLbl.TextFont = TahomaBold7;
            _autoCfgLbl.TextColor = Color.White;
            _autoCfgLbl.TextAlign = SSMBaseLabel.Alignment.CENTER_CENTER;
            _autoCfgLbl.Text = SSMMatrixStrings.STR("Auto Cfg");

            _clearTracksLbl = new SSMBaseLabel(new Rectangle(88, 35, 61, 14));
            _clearTracksLbl.TextFont = new Font("Tahoma", 7, FontStyle.Regular);
            _clearTracksLbl.TextColor = Color.Black;
            _clearTracksLbl.TextAlign = SSMBaseLabel.Alignment.CENTER_CENTER;
            _clearTracksLbl.Text = SSMMatrixStrings.STR("Clear Tracks");

            _tab1Lbl =  new SSMBaseLabel(new Rectangle(5, 7, 129, 14));
            _tab1Lbl.TextFont = TahomaBold8;
            _tab1Lbl.TextColor = MatrixColors._SetupTabText;
            _tab1Lbl.TextAlign = SSMBaseLabel.Alignment.CENTER_CENTER;
            _tab1Lbl.Text = SSMMatrixStrings.STR("1-Lanes & Stop Bars");

            _tab2Lbl =  new SSMBaseLabel(new Rectangle(53, 7, 129, 14));
            _tab2Lbl.TextFont = TahomaBold8;
            _tab2Lbl.TextColor = MatrixColors._SetupTabText;
            _tab2Lbl.TextAlign = SSMBaseLabel.Alignment.CENTER_CENTER;
            _tab2Lbl.Text = SSMMatrixStrings.STR("2-Zones & Channels");

            _tab3Lbl =  new SSMBaseLabel(new Rectangle(100, 7, 129, 14));
            _tab3Lbl.TextFont = TahomaBold8;
            _tab3Lbl.TextColor = MatrixColors._SetupTabText;
            _tab3Lbl.TextAlign = SSMBaseLabel.Alignment.CENTER_CENTER;
            _tab3Lbl.Text = SSMMatrixStrings.STR("3-Verification");

            // The text follows SSXDriver.MetricUnits, giving "(m)" or "(ft)" with the unit string
            // translated.
            _unitsLbl = new SSMBaseLabel(new Rectangle(120, 43, 40, 14), false);
            if (SSXDriver.MetricUnits)
                _unitsLbl.Text = "(" + SSMMatrixStrings.STR("m") + ")";
            else
                _unitsLbl.Text = "(" + SSMMatrixStrings.STR("ft") + ")";
            _unitsLbl.TextFont = TahomaBold7;
            _unitsLbl.TextColor = MatrixColors._SetupUnitsText;
            _unitsLbl.TextAlign = SSMBaseLabel.Alignment.CENTER_RIGHT;

            // Only the current tab's labels are added. Tab 1 also gets the clear-tracks and both
            // overlay labels.
            if (CurrentTab == 1)
            {
                base.AddLabel(_tab1Lbl);
                base.AddLabel(_clearTracksLbl);
                base.AddLabel(_autoCfgLbl);
                base.AddLabel(_savedCfgLbl);
            }

            if (CurrentTab == 2)
            {
                base.AddLabel(_tab2Lbl);
                // _autoZoneTimer is created only on tab 2 and runs every 200 ms from the start.
                _autoZoneTimer = new Timer();
                _autoZoneTimer.Interval = 200;  // 100 is the default
                _autoZoneTimer.Tick += new EventHandler(AutoZoneTimerTick);
                _autoZoneTimer.Enabled = true;
                base.AddLabel(_unitsLbl);
            }

            if (CurrentTab == 3)
            {
                base.AddLabel(_tab3Lbl);
            }

            // Two 10 by 10 flags, 12 units apart. FlagClick returns 2 plus the flag index, so a
            // hit on the second flag returns 3, after the red flag (0) and blue flag (1).
            _measurementFlagRect = new Rectangle[] {new Rectangle(72, 24, 10, 10),
                                                    new Rectangle(84, 24, 10, 10)};

             // Created disabled with a 4000 ms interval; TimerTick runs once it is enabled.
             _timer = new Timer();
            _timer.Interval = 4000;
            _timer.Enabled = false;
            _timer.Tick += new EventHandler(TimerTick);
            
            System.Windows.Forms.Cursor.Current = Cursors.Default;
            
            // Sixteen rows of 80 floats, all zero because of the array allocation.
            _histMode = new float[16][];
            for (int i = 0; i < 16; i++)
                _histMode[i] = new float[80];
                
            // The suspension is released only after everything is built; the 1000 ms heartbeat
            // interval set earlier remains in effect.
            SSXDriver.SuspendHeartbeat = false;
        }

    }    

}
