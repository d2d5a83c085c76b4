/*
 * Shows a live engineering-diagnostics view of the connected radar sensor and, when its switch is
 * on, logs engineering data to a file the user picks. The constructor asks for confirmation, then
 * reads the sensor's configuration with the heartbeat suspended, builds the coordinate mapping for
 * the sensor's corner orientation and starts a FetchMultiData poll. A 45 ms timer collects
 * finished results and invalidates the screen areas of old and new trackers, active channels and
 * zones; OnPaint then redraws the beam, lanes, zones, trackers, channel LEDs and status panel into
 * an off-screen bitmap. Logging follows the on/off switch: switching on rebuilds the fetcher with
 * a DebugLog attached and shows a progress popup, and when that popup completes a one-second
 * elapsed-time timer starts. Switching off, cancelling or closing restores the heartbeat settings
 * saved at construction.
 */
using System;
				using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using TelreRio;
using SSMXProtocol;
using SSMCommon;

namespace VelroVan
{
			/// <summary>
			/// A BaseForm whose constructor can return part way through, so callers must check
			/// LoadFailure before showing it. On a refused confirmation nothing beyond the saved
			/// heartbeat interval is set up, and on a failed sensor query the labels, beam geometry
			/// and channel arrays are never created.
			/// </summary>
			public class DebugForm : BaseForm
			{

							/// <summary>
							/// True between a mouse-down on the folder icon area and the next
							/// mouse-up; OnPaint shades the area turquoise while it is set, and
							/// OnMouseUp opens the save dialog only when it was set.
							/// </summary>
							private bool _folderClick;
							/// <summary>
							/// Set to true in OnClosing just before it is tested, so closing always
							/// goes through the stop-save-close branch.
							/// </summary>
							private bool _closeMe;
							/// <summary>
							/// Set when LoggingSwitchedOn fails; the next LogTimerTick consumes it
							/// by stopping the elapsed timer, turning the switch off and clearing
							/// the flag.
							/// </summary>
							private bool _loggingError;
							/// <summary>
							/// Backing field for LoadFailure; set on every early return from the
							/// constructor.
							/// </summary>
							private bool _loadFailure;
							/// <summary>
							/// Corner orientation 0–3, copied from the sensor settings by
							/// SetGroundZero, which replaces any value outside that range with 0;
							/// every TransformLocation overload, TransformLocationToSensor and
							/// DrawSensor switch on it.
							/// </summary>
							private int _sensorLocation;
							/// <summary>
							/// Index of the channel LED that ChannelLedClick last hit on
							/// mouse-down; ChannelLedClicked toggles that channel only if the
							/// mouse-up also lands inside the same LED rectangle.
							/// </summary>
							private int _channelLedClick;
							/// <summary>
							/// Heartbeat interval in effect when the form opened. Logging sets the
							/// interval to 1000, and both LoggingSwitchedOff and OnClosing put this
							/// value back.
							/// </summary>
							private int _prevHeartbeatInterval;
							/// <summary>
							/// A 50 ms UI timer that only invalidates the date/time area, so the
							/// clock text read in OnPaint stays current.
							/// </summary>
							private System.Windows.Forms.Timer _timeTimer;
							/// <summary>
							/// A 45 ms UI timer that polls _fetchTrackers. FetchTrackers disables
							/// it while it rebuilds the fetcher, and StopTrackers disables it too.
							/// </summary>
							private System.Windows.Forms.Timer _trackerTimer;
							public PortalsPanel _portals;
							private Icon _folderIcon;
							private Icon _channelOffIcon;
							private Icon _channelOnIcon;
							private OnOffSwitch _loggingSwitch;
							/// <summary>
							/// _span gains one second per LogTimerTick; _elapsedTime holds it as
							/// hh:mm:ss text, which OnPaint copies into the elapsed-time label on
							/// every paint.
							/// </summary>
							private TimeSpan _span;
							/// <summary>
							/// Path chosen through the folder icon. It stays empty until then, and
							/// LoggingSwitchedOn refuses to start logging while it is empty.
							/// </summary>
							private string _logFile;
							private string _elapsedTime;
							private SaveFileDialog _fileBrowser;
							/// <summary>
							/// Thread-pool timer that is created stopped. StateProgressHandler
							/// starts it at a one-second period once logging has really begun, and
							/// every stop path calls Change with Infinite.
							/// </summary>
							private System.Threading.Timer _timer;
							private FileViewerForm _fileViewerForm;
							private SensorInfo _sensorInfo;
							/// <summary>
							/// Exists only while logging. LoggingSwitchedOn creates it and hands it
							/// to the fetcher, and every stop path saves or disposes it and then
							/// sets it to null.
							/// </summary>
							private DebugLog _logger;
							/// <summary>
							/// Read only inside FetchTrackers, where a checked box adds the
							/// histogram request; a change therefore takes effect only at the next
							/// switch on or off.
							/// </summary>
							private SSMBaseCheckBox _fullCheckBox;
							/// <summary>
							/// The one active poller. FetchTrackers replaces it after cancelling
							/// the old one through StopTrackers, and TrackerTimerTick reads results
							/// from it.
							/// </summary>
							private FetchMultiData _fetchTrackers;
							/// <summary>
							/// The _new arrays hold copies of the trackers from the latest result,
							/// and DrawTrackers paints them. After painting they become the _old
							/// arrays, whose screen areas InvalidateTrackers marks for erasing when
							/// the next result arrives.
							/// </summary>
							private Tracker[] _oldConstrainedTrackers;
							private Tracker[] _newConstrainedTrackers;
							private Tracker[] _oldUnconstrainedTrackers;
							private Tracker[] _newUnconstrainedTrackers;
							/// <summary>
							/// Unscaled LED rectangles per channel. DrawChannelLeds fills them in
							/// only for the page currently shown, and hit tests and invalidation
							/// scale them with MultiAdjust.
							/// </summary>
							private Rectangle[] _channelRects;
							/// <summary>
							/// Unscaled screen position of the sensor's origin corner, set by
							/// SetGroundZero; every sensor-to-screen transform is measured from it.
							/// </summary>
							private FPoint _groundZero;
							/// <summary>
							/// Sensor-coordinate outlines built by SetGroundZero: the
							/// quarter-circle beam, and a frame around it that DrawPerimeter uses
							/// to mask drawing outside the beam.
							/// </summary>
							private Polygon _beamPoly;
							private Polygon _perimeterPoly;
							/// <summary>
							/// Zone polygons converted once in the constructor to scaled screen
							/// coordinates; DrawActiveZones divides the scaling back out before
							/// drawing them.
							/// </summary>
							private Polygon[] _zoneBounds;
							private SSMBaseLabel _dateTimeLbl;
							private SSMBaseLabel _dateLbl;
							private SSMBaseLabel _timeLbl;
							private SSMBaseLabel _elapsedTimeLbl;
							private SSMBaseLabel _fullCheckLbl;
							/// <summary>
							/// For each channel, whether the last result reported an ACTIVE-state
							/// channel as on; DrawChannelLeds shows the red LED icon for it.
							/// </summary>
							private bool[] _channelStateOn;
							/// <summary>
							/// For each zone, whether the last result reported it as on;
							/// highlighted zones get the active fill and a red border in
							/// DrawActiveZones.
							/// </summary>
							private bool[] _zoneHighlight;
							/// <summary>
							/// For each channel, whether the user has it selected in the top bar;
							/// only zones mapped to selected channels are drawn by DrawActiveZones.
							/// </summary>
							private bool[] _selectedChannel;
							private IconButton _shiftTopBarBtn1;
							private IconButton _shiftTopBarBtn2;
							/// <summary>
							/// Page of the top bar: 0 shows channels 1–8 and 1 shows channels 9
							/// onward. Either shift button toggles it.
							/// </summary>
							private int _topBarPosition;
							private Rectangle _topBarRect;
							private Rectangle _folderRect;
							private Rectangle _elapsedTimeRect;
							/// <summary>
							/// Progress popup that lives from LoggingSwitchedOn until
							/// StateProgressHandler or a cancel closes and disposes it;
							/// StateProgressHandler ignores progress while it is null.
							/// </summary>
							private DebugPopup _debugPopup;
							/// <summary>
							/// Matches StateProgressHandler's signature so the handler can
							/// re-invoke itself on the UI thread.
							/// </summary>
							private delegate void DebugPopupDelegate (int progress);
							/// <summary>
							/// Count used to build the per-beam sub-ID lists in FetchTrackers.
							/// Sub-IDs 0–15 form the first group, and the same values with bit 0x80
							/// set (0x80–0x8F) form the second.
							/// </summary>
							private const int numBeams = 16;


							/// <summary>
							/// Runs the whole setup synchronously on the UI thread: confirmation,
							/// sensor queries, geometry, controls and the first poll. Every early
							/// return sets _loadFailure. Every failure after the heartbeat has been
							/// suspended releases it again before returning.
							/// </summary>
							public DebugForm (ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
							{
											ActualLocation = pos;

											Rectangle rect = new Rectangle (ActualLocation.X, ActualLocation.Y, Width, Height);
											// The user must confirm before anything else happens;
											// the dialog is placed using the form's own location
											// and size.
											MessageDlg dlg = new MessageDlg (SSMCommon.SSMMatrixStrings.STR("Used to collect data for engineering analysis.") + " " + SSMCommon.SSMMatrixStrings.STR("Continue?"), (int)BaseDlgBox.DlgButtons.YesNo, true, rect, 0, 150, 125) {Text = SSMCommon.SSMMatrixStrings.STR("Continue?"), Icon = this.Icon};
											dlg.ShowDialog ();

											// Saved before the confirmation result is examined, so
											// the value exists even when the form is abandoned
											// right away.
											_prevHeartbeatInterval = SSXDriver.HeartbeatInterval;

											if (dlg.Result == false) {
																_loadFailure = true;
																return;
											}

											Cursor.Current = Cursors.WaitCursor;

											System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly ();

											// Icons come from embedded resources. The CE icon is
											// sized through MultiAdjust so it follows the display
											// scaling, while the title icon is a fixed 32×32.
											System.IO.Stream stream = assembly.GetManifestResourceStream ("VelroVan.ToolsJob.Graphics.tracker_loggingT.ico");
											Icon buttonIcon = new Icon (stream, 32, 32);
											this.Icon = buttonIcon;
											stream = assembly.GetManifestResourceStream ("VelroVan.ToolsJob.Graphics.tracker_logging.ico");
											this.IconCE = new Icon (stream, BaseGlobals.MultiAdjust (16, true, true), BaseGlobals.MultiAdjust (16, true, true));

											this.Text = SSMCommon.SSMMatrixStrings.STR("Manufacturer's Diagnostic Tool");
											this.BackColor = SSMColors._FormBackground;
											this.ShowTitleBar = true;

											FetchPrefsFromRegistry ();

											_folderIcon = new Icon (assembly.GetManifestResourceStream ("VelroVan.ToolsJob.Graphics.folderOpen.ico"), 21, 21);
											// Due time and period are both Infinite, so the timer
											// is not running; LogTimerTick fires only after
											// StateProgressHandler calls Change(1000, 1000).
											_timer = new System.Threading.Timer (new TimerCallback (LogTimerTick), null, Timeout.Infinite, Timeout.Infinite);

											// The logging switch drives the whole logging
											// lifecycle through LoggingSwitchedOn and
											// LoggingSwitchedOff. Its label joins the form's label
											// list, and its label mouse events are forwarded
											// through LabelMouseDown and LabelMouseUp.
											_loggingSwitch = new OnOffSwitch (1);
											_loggingSwitch.Location = BaseGlobals.MultiAdjust (new Point (38, 267), true, true, true);
											_loggingSwitch.TextBounds = new Rectangle (43 + BaseGlobals.ReferencePt.X, 267 + BaseGlobals.ReferencePt.Y, 50, 20);
											_loggingSwitch.BackColor = Color.White;
											_loggingSwitch.SwitchedOn += new OnOffSwitch.SwitchEvent (LoggingSwitchedOn);
											_loggingSwitch.SwitchedOff += new OnOffSwitch.SwitchEvent (LoggingSwitchedOff);
											_loggingSwitch.Visible = true;
											_loggingSwitch.LabelMouseDown += new OnOffSwitch.SwitchLabelEvent (LabelMouseDown);
											_loggingSwitch.LabelMouseUp += new OnOffSwitch.SwitchLabelEvent (LabelMouseUp);
											this.AddLabel (_loggingSwitch.Label);
											_elapsedTime = "00:00:00";
											Controls.Add (_loggingSwitch);

											// Runs freely for the life of the form; see
											// TimeTimerTick.
											_timeTimer = new System.Windows.Forms.Timer ();
											_timeTimer.Interval = 50;
											_timeTimer.Tick += new EventHandler (TimeTimerTick);
											_timeTimer.Enabled = true;


											_fileBrowser = new SaveFileDialog ();
											_fileBrowser.Filter = "ssd files (*.ssd)|*.ssd|All files (*.*)|*.*";
											_fileBrowser.Title = SSMCommon.SSMMatrixStrings.STR("Select Diagnostics File");
											_fileBrowser.RestoreDirectory = true;
											_logFile = "";
											// These rectangles are kept in unscaled layout units
											// and go through MultiAdjust wherever they are used
											// for hit testing or invalidation.
											_folderRect = new Rectangle (8, 265, 27, 23);
											_elapsedTimeRect = new Rectangle (87, 271, 55, 14);

											_fullCheckBox = new SSMBaseCheckBox (2);
											_fullCheckBox.Text = "";
											_fullCheckBox.Bounds = BaseGlobals.MultiAdjust (new Rectangle (150, 294, 12, 12), true, true, false);
											_fullCheckBox.Checked = false;
											Controls.Add (_fullCheckBox);


											// Created disabled; FetchTrackers enables it only
											// after a fetcher exists, so no tick sees a half-built
											// fetcher.
											_trackerTimer = new System.Windows.Forms.Timer ();
											_trackerTimer.Interval = 45;
											_trackerTimer.Tick += new EventHandler (TrackerTimerTick);
											_trackerTimer.Enabled = false;


											_sensorInfo = SSMXProtocol.SSXDriver.CurrentSensor;
											// The heartbeat stays suspended while the
											// configuration queries run. It is released on the
											// first failure, or after setup completes further
											// down.
											SSMXProtocol.SSXDriver.SuspendHeartbeat = true;

											// Six queries run in a fixed order and stop at the
											// first failure: configuration, thresholds, antenna
											// coefficients, serial number, RF hardware info and
											// DSP hardware info. Each failure shows the same
											// message and leaves the form marked as failed.
											if (!_sensorInfo.GetConfig ()) {
																Cursor.Current = Cursors.Default;
																_loadFailure = true;
																Rectangle r = new Rectangle (ActualLocation.X, ActualLocation.Y, Width, Height);
																MessageDlg d = new MessageDlg (SSMCommon.SSMMatrixStrings.STR("Failed to retrieve sensor configuration!"), (int)BaseDlgBox.DlgButtons.OK, true, r, 0, 180, 100) {Text = SSMCommon.SSMMatrixStrings.STR("Query failed!"), Icon = this.Icon};
																d.ShowDialog();
																SSMXProtocol.SSXDriver.SuspendHeartbeat = false;
																Cursor.Current = Cursors.Default;
																return;
											}

											if (!_sensorInfo.GetThresholds ()) {
																Cursor.Current = Cursors.Default;
																_loadFailure = true;
																Rectangle r = new Rectangle (ActualLocation.X, ActualLocation.Y, Width, Height);
																MessageDlg d = new MessageDlg (SSMCommon.SSMMatrixStrings.STR("Failed to retrieve sensor configuration!"), (int)BaseDlgBox.DlgButtons.OK, true, r, 0, 180, 100) {Text = SSMCommon.SSMMatrixStrings.STR("Query failed!"), Icon = this.Icon};
																d.ShowDialog();
																SSMXProtocol.SSXDriver.SuspendHeartbeat = false;
																Cursor.Current = Cursors.Default;
																return;
											}

											if (!_sensorInfo.GetAntennaCoefficients ()) {
																Cursor.Current = Cursors.Default;
																_loadFailure = true;
																Rectangle r = new Rectangle (ActualLocation.X, ActualLocation.Y, Width, Height);
																MessageDlg d = new MessageDlg (SSMCommon.SSMMatrixStrings.STR("Failed to retrieve sensor configuration!"), (int)BaseDlgBox.DlgButtons.OK, true, r, 0, 180, 100) {Text = SSMCommon.SSMMatrixStrings.STR("Query failed!"), Icon = this.Icon};
																d.ShowDialog();
																SSMXProtocol.SSXDriver.SuspendHeartbeat = false;
																Cursor.Current = Cursors.Default;
																return;
											}

											// The serial number comes from its own message and is
											// copied into the sensor info, which the DebugLog
											// receives later in LoggingSwitchedOn.
											SerialNumberGetMsg serMsg = new SerialNumberGetMsg ();
											if (!serMsg.Communicate ()) {
																Cursor.Current = Cursors.Default;
																_loadFailure = true;
																Rectangle r = new Rectangle (ActualLocation.X, ActualLocation.Y, Width, Height);
																MessageDlg d = new MessageDlg (SSMCommon.SSMMatrixStrings.STR("Failed to retrieve sensor configuration!"), (int)BaseDlgBox.DlgButtons.OK, true, r, 0, 180, 100) {Text = SSMCommon.SSMMatrixStrings.STR("Query failed!"), Icon = this.Icon};
																d.ShowDialog();
																SSMXProtocol.SSXDriver.SuspendHeartbeat = false;
																Cursor.Current = Cursors.Default;
																return;
											}
											_sensorInfo.SerialNumber = serMsg.SerialNumber;

											if (!_sensorInfo.GetRfHardwareInfo ()) {
																Cursor.Current = Cursors.Default;
																_loadFailure = true;
																Rectangle r = new Rectangle (ActualLocation.X, ActualLocation.Y, Width, Height);
																MessageDlg d = new MessageDlg (SSMCommon.SSMMatrixStrings.STR("Failed to retrieve sensor configuration!"), (int)BaseDlgBox.DlgButtons.OK, true, r, 0, 180, 100) {Text = SSMCommon.SSMMatrixStrings.STR("Query failed!"), Icon = this.Icon};
																d.ShowDialog();
																SSMXProtocol.SSXDriver.SuspendHeartbeat = false;
																Cursor.Current = Cursors.Default;
																return;
											}

											if (!_sensorInfo.GetDspHardwareInfo ()) {
																Cursor.Current = Cursors.Default;
																_loadFailure = true;
																Rectangle r = new Rectangle (ActualLocation.X, ActualLocation.Y, Width, Height);
																MessageDlg d = new MessageDlg (SSMCommon.SSMMatrixStrings.STR("Failed to retrieve sensor configuration!"), (int)BaseDlgBox.DlgButtons.OK, true, r, 0, 180, 100) {Text = SSMCommon.SSMMatrixStrings.STR("Query failed!"), Icon = this.Icon};
																d.ShowDialog();
																SSMXProtocol.SSXDriver.SuspendHeartbeat = false;
																Cursor.Current = Cursors.Default;
																return;
											}


											// Must run before anything that calls
											// TransformLocation, including the zone-bounds
											// conversion further down, because it sets _groundZero
											// and _sensorLocation.
											SetGroundZero ();

											// The status-panel labels are drawn by hand in
											// OnPaint. Their rectangles are in unscaled layout
											// units inside the panel that spans y 258–294.
											Font f = new Font ("Tahoma", 7f, FontStyle.Regular);

											_dateTimeLbl = new SSMBaseLabel (new Rectangle (180, 258, 53, 12), false);
											_dateTimeLbl.TextFont = f;
											_dateTimeLbl.TextColor = Color.Black;
											_dateTimeLbl.Text = SSMCommon.SSMMatrixStrings.STR("Date/Time");
											_dateTimeLbl.TextAlign = SSMBaseLabel.Alignment.UpperCenter;
											this.AddLabel (_dateTimeLbl);

											_dateLbl = new SSMBaseLabel (new Rectangle (180, 270, 53, 12), false);
											_dateLbl.TextFont = f;
											_dateLbl.TextColor = Color.Black;
											_dateLbl.Text = "";
											_dateLbl.TextAlign = SSMBaseLabel.Alignment.UpperCenter;
											this.AddLabel (_dateLbl);

											_timeLbl = new SSMBaseLabel (new Rectangle (180, 281, 53, 12), false);
											_timeLbl.TextFont = f;
											_timeLbl.TextColor = Color.Black;
											_timeLbl.Text = "";
											_timeLbl.TextAlign = SSMBaseLabel.Alignment.UpperCenter;
											this.AddLabel (_timeLbl);

											_elapsedTimeLbl = new SSMBaseLabel (new Rectangle (87, 269, 55, 17), false);
											_elapsedTimeLbl.TextFont = new Font ("Tahoma", 8f, FontStyle.Bold);
											_elapsedTimeLbl.TextColor = Color.Black;
											_elapsedTimeLbl.Text = "";
											_elapsedTimeLbl.TextAlign = SSMBaseLabel.Alignment.UpperCenter;
											this.AddLabel (_elapsedTimeLbl);

											_fullCheckLbl = new SSMBaseLabel (new Rectangle (160, 271, 45, 14), false);
											_fullCheckLbl.TextFont = new Font ("Tahoma", 8f, FontStyle.Regular);
											_fullCheckLbl.TextColor = Color.Black;
											_fullCheckLbl.Text = SSMCommon.SSMMatrixStrings.STR("Full");
											_fullCheckLbl.TextAlign = SSMBaseLabel.Alignment.UpperLeft;
											_fullCheckLbl.LabelForOjbect = SSMBaseLabel.LabelFor.NONE;
											this.AddLabel (_fullCheckLbl);

											stream = assembly.GetManifestResourceStream ("VelroVan.SetupJob.Graphics.mdGrayLED.ico");
											_channelOffIcon = new Icon (stream, 18, 18);
											stream = assembly.GetManifestResourceStream ("VelroVan.SetupJob.Graphics.mdRedLED.ico");
											_channelOnIcon = new Icon (stream, 18, 18);

											// A channel starts selected unless its state is one of
											// the three INACTIVE states, and the selection decides
											// which zones DrawActiveZones shows.
											_selectedChannel = new bool[SSXDriver.CurrentSensor.Channels.Count];
											for (int i = 0; i < _selectedChannel.Length; i++) {
																if (_sensorInfo.Channels [i].State != Channel.ChannelState.INACTIVE_INVERSION && _sensorInfo.Channels [i].State != Channel.ChannelState.INACTIVE_PRESENCE && _sensorInfo.Channels [i].State != Channel.ChannelState.INACTIVE_OCCUPANCY)
																					{_selectedChannel [i] = true;}
											}
											// LED rectangles, LED states and zone highlights are
											// sized from the sensor's channel and zone counts.
											// Each result later replaces the state arrays with
											// arrays of the length the sensor reports.
											_channelRects = new Rectangle[SSMXProtocol.SSXDriver.CurrentSensor.Channels.Count];
											_channelStateOn = new bool[SSMXProtocol.SSXDriver.CurrentSensor.Channels.Count];
											_zoneHighlight = new bool[SSMXProtocol.SSXDriver.CurrentSensor.Zones.Count];
											// Both shift buttons share the expand/contract icon
											// pair and start on index 1. DrawChannelLeds moves
											// them sideways on every paint, so the shared starting
											// location does not last.
											Icon[] topBarBtnIcons = new Icon[2];
											stream = assembly.GetManifestResourceStream ("VelroVan.SetupJob.Graphics.expand.ico");
											topBarBtnIcons [0] = new Icon (stream, 10, 12);
											stream = assembly.GetManifestResourceStream ("VelroVan.SetupJob.Graphics.contract.ico");
											topBarBtnIcons [1] = new Icon (stream, 10, 12);
											_shiftTopBarBtn1 = new IconButton (topBarBtnIcons, null);
											_shiftTopBarBtn1.Width = BaseGlobals.MultiAdjust (12, true, true);
											_shiftTopBarBtn1.Height = BaseGlobals.MultiAdjust (14, true, true);
											_shiftTopBarBtn1.CycleIcons = true;

											_shiftTopBarBtn1.Location = BaseGlobals.RefPtAdjust (17, 6);
											_shiftTopBarBtn1.ButtonClick += new IconButton.ButtonEvent (ShiftTopBarBtnClick);
											_shiftTopBarBtn1.IconIndex = 1;
											_shiftTopBarBtn1.Visible = true;
											Controls.Add (_shiftTopBarBtn1);

											_shiftTopBarBtn2 = new IconButton (topBarBtnIcons, null);
											_shiftTopBarBtn2.Width = BaseGlobals.MultiAdjust (12, true, true);
											_shiftTopBarBtn2.Height = BaseGlobals.MultiAdjust (14, true, true);
											_shiftTopBarBtn2.CycleIcons = true;

											_shiftTopBarBtn2.Location = BaseGlobals.RefPtAdjust (17, 6);
											_shiftTopBarBtn2.ButtonClick += new IconButton.ButtonEvent (ShiftTopBarBtnClick);
											_shiftTopBarBtn2.IconIndex = 1;
											_shiftTopBarBtn2.Visible = true;
											Controls.Add (_shiftTopBarBtn2);

											// Each zone polygon is converted to scaled screen
											// coordinates once here; the conversion relies on the
											// _groundZero just set.
											_zoneBounds = new Polygon[SSXDriver.CurrentSensor.Zones.Count];
											for (int i = 0; i < _zoneBounds.Length; i++) {
																_zoneBounds [i] = new Polygon (SensorToScreen (_sensorInfo.Zones [i].Polygon));
											}

											// Setup is complete, so the heartbeat resumes before
											// polling starts.
											SSXDriver.SuspendHeartbeat = false;

											// Starts a first poll without logging, so trackers and
											// channel states appear straight away.
											FetchTrackers ();

											Cursor.Current = Cursors.Default;
											Refresh ();
							}

							/// <summary>
							/// Releases the heartbeat and cancels polling before the base disposal.
							/// StopTrackers accepts null fields, so this also works for a form
							/// whose constructor returned early.
							/// </summary>
							protected override void Dispose (bool disposing)
							{
											SSXDriver.SuspendHeartbeat = false;
											StopTrackers ();
											base.Dispose (disposing);
							}

							/// <summary>
							/// True when the constructor stopped early because the user declined or
							/// a sensor query failed.
							/// </summary>
							public bool LoadFailure {
											get{ return _loadFailure; }
							}

							#region GRAPH FUNCTIONS

							/// <summary>
							/// Maps a lane's perimeter to screen coordinates, fills it in the given
							/// colour and outlines it in white. A lane with no perimeter draws
							/// nothing.
							/// </summary>
							private void DrawLaneComponents (Graphics g, Color color, Lane lane)
							{
											if (lane.Perimeter != null) {
																FPoint[] points = TransformLocation (lane.Perimeter.FPoints);
																BaseGlobals.FillPolygon (g, color, points, false);
																BaseGlobals.DrawPolygon (g, Color.White, points, false);
											}
											return;
							}

							/// <summary>
							/// Returns the point that lies distance units along the line, measured
							/// from the endpoint with the smaller X. When that endpoint is PointB,
							/// the distance is re-expressed as length minus distance. Sloped lines
							/// split the distance as deltaX = d / sqrt(1 + m²) and deltaY = m ×
							/// deltaX. Example: from (0,0) to (6,8) the slope is 4/3; for d = 5,
							/// deltaX = 5 × 0.6 = 3 and deltaY = 4, giving (3,4).
							/// </summary>
							private FPoint FindPointOnLine (Line line, double distance)
							{
											FPoint lPoint = new FPoint ();
											int axis = 1;

											FPoint end;
											if (line.PointA.X <= line.PointB.X) {
																end = line.PointA;
											} else {
																end = line.PointB;
																distance = line.FLength - distance;
											}

											// For a vertical line the X values are equal, so the
											// chosen end is always PointA. The axis becomes −1
											// when PointA lies at a greater Y than PointB, so the
											// step still moves toward PointB. The vertical and
											// horizontal cases truncate the moved coordinate to an
											// integer.
											if (Double.IsInfinity (line.Slope) || (line.PointA.X == line.PointB.X)) {
																if (end.Y > line.PointB.Y) {
																					axis = -1;
																}
																lPoint = new FPoint (end.X, (int)(end.Y + distance * axis));
											} else if (line.Slope == 0 || line.PointA.Y == line.PointB.Y) {
																lPoint = new FPoint ((int)(end.X + distance), end.Y);
											} else {
																double deltaX = distance * Math.Sqrt (1 / (1 + Math.Pow (line.Slope, 2.0)));
																double deltaY = line.Slope * deltaX;

																lPoint = new FPoint (end.X + deltaX, end.Y + deltaY);
											}

											return lPoint;
							}

							/// <summary>
							/// Copies the point and passes it to TransformLocationToSensor, which
							/// removes the zoom/DPI scaling and the orientation mapping.
							/// </summary>
							private FPoint ScreenToSensor (FPoint pt)
							{
											pt = new FPoint (pt.X, pt.Y);
											return TransformLocationToSensor (pt);
							}

							/// <summary>
							/// True when the point in sensor coordinates has non-negative X and Y
							/// and lies within 140 of the origin; it is converted from screen first
							/// when convert is set. 140 is the radius of the beam arc (100 × 1.4 in
							/// SetGroundZero). Example: (100, 90) is about 134.5 away and inside,
							/// while (100, 100) is about 141.4 away and outside.
							/// </summary>
							private bool IsPointInBeam (FPoint lPt, bool convert)
							{
											FPoint pt = lPt;
											if (convert)
																pt = ScreenToSensor (lPt);

											if (pt.X < 0 || pt.Y < 0)
																return false;

											double distance = Math.Sqrt (Math.Pow (pt.Point.X, 2.0) + Math.Pow (pt.Point.Y, 2.0));

											if (distance <= 140 && distance >= 0)
																return true;

											return false;
							}

							/// <summary>
							/// Draws a direction arrow at each end of the lane. The arrow's shape
							/// comes from the lane state; each arrow is rotated to its end segment
							/// and placed beside the end node. An arrow is filled only if the point
							/// 8 units in from that end lies in the beam. DISABLED lanes draw
							/// nothing, and the lane needs at least two nodes.
							/// </summary>
							private void DrawLaneDirection (Graphics g, Lane lane, Color color, bool selected)
							{
											Node[] nodes = lane.Nodes;
											Color front = color;
											Color back = color;
											int arrowHeadOffset = 15;

											if (lane.State == Lane.LaneState.DISABLED)
																return;

											// Every shape is padded to 16 points by repeating its
											// last vertex, so one fixed-size array and one
											// rotation loop serve all the states.
											int pointCount = 16;
											FPoint[] arrowHead = new FPoint[pointCount];
											FPoint[] polyPoints = new FPoint[pointCount];
											int xOffset = 6;

											switch (lane.State) {
											case Lane.LaneState.OUTBOUND:
																arrowHead [0] = new FPoint (-6, 0);
																arrowHead [1] = new FPoint (-2, -4);
																arrowHead [2] = new FPoint (-2, -1);
																arrowHead [3] = new FPoint (3, -1);
																arrowHead [4] = new FPoint (3, -4);
																arrowHead [5] = new FPoint (7, 0);
																arrowHead [6] = new FPoint (3, 4);
																arrowHead [7] = new FPoint (3, 1);
																arrowHead [8] = new FPoint (-2, 1);
																arrowHead [9] = new FPoint (-2, 4);
																arrowHead [10] = new FPoint (-2, 4);
																arrowHead [11] = new FPoint (-2, 4);
																arrowHead [12] = new FPoint (-2, 4);
																arrowHead [13] = new FPoint (-2, 4);
																arrowHead [14] = new FPoint (-2, 4);
																arrowHead [15] = new FPoint (-2, 4);
																break;
											case Lane.LaneState.LANE:
																arrowHead [0] = new FPoint (-7, -3);
																arrowHead [1] = new FPoint (3, -3);
																arrowHead [2] = new FPoint (3, -6);
																arrowHead [3] = new FPoint (7, -2);
																arrowHead [4] = new FPoint (3, 2);
																arrowHead [5] = new FPoint (3, -1);
																arrowHead [6] = new FPoint (-2, -1);
																arrowHead [7] = new FPoint (-2, 2);
																arrowHead [8] = new FPoint (1, 2);
																arrowHead [9] = new FPoint (-3, 6);
																arrowHead [10] = new FPoint (-7, 2);
																arrowHead [11] = new FPoint (-4, 2);
																arrowHead [12] = new FPoint (-4, -1);
																arrowHead [13] = new FPoint (-7, -1);
																arrowHead [14] = new FPoint (-7, -1);
																arrowHead [15] = new FPoint (-7, -1);
																break;
											case Lane.LaneState.INBOUND:
																arrowHead [0] = new FPoint (-6, -3);
																arrowHead [1] = new FPoint (4, -3);
																arrowHead [2] = new FPoint (4, 2);
																arrowHead [3] = new FPoint (7, 2);
																arrowHead [4] = new FPoint (3, 6);
																arrowHead [5] = new FPoint (-1, 2);
																arrowHead [6] = new FPoint (2, 2);
																arrowHead [7] = new FPoint (2, -1);
																arrowHead [8] = new FPoint (-6, -1);
																arrowHead [9] = new FPoint (-6, -1);
																arrowHead [10] = new FPoint (-6, -1);
																arrowHead [11] = new FPoint (-6, -1);
																arrowHead [12] = new FPoint (-6, -1);
																arrowHead [13] = new FPoint (-6, -1);
																arrowHead [14] = new FPoint (-6, -1);
																arrowHead [15] = new FPoint (-6, -1);
																break;
											case Lane.LaneState.DIAGONAL_1:
																arrowHead [0] = new FPoint (-7, 1);
																arrowHead [1] = new FPoint (-4, 1);
																arrowHead [2] = new FPoint (-4, -2);
																arrowHead [3] = new FPoint (-7, -2);
																arrowHead [4] = new FPoint (-3, -6);
																arrowHead [5] = new FPoint (1, -2);
																arrowHead [6] = new FPoint (-2, -2);
																arrowHead [7] = new FPoint (-2, 1);
																arrowHead [8] = new FPoint (3, 1);
																arrowHead [9] = new FPoint (3, -2);
																arrowHead [10] = new FPoint (7, 2);
																arrowHead [11] = new FPoint (3, 6);
																arrowHead [12] = new FPoint (3, 3);
																arrowHead [13] = new FPoint (-7, 3);
																arrowHead [14] = new FPoint (-7, 3);
																arrowHead [15] = new FPoint (-7, 3);
																break;
											case Lane.LaneState.DIAGONAL_N1:
																arrowHead [0] = new FPoint (-6, 1);
																arrowHead [1] = new FPoint (2, 1);
																arrowHead [2] = new FPoint (2, -2);
																arrowHead [3] = new FPoint (-1, -2);
																arrowHead [4] = new FPoint (3, -6);
																arrowHead [5] = new FPoint (7, -2);
																arrowHead [6] = new FPoint (4, -2);
																arrowHead [7] = new FPoint (4, 3);
																arrowHead [8] = new FPoint (-6, 3);
																arrowHead [9] = new FPoint (-6, 3);
																arrowHead [10] = new FPoint (-6, 3);
																arrowHead [11] = new FPoint (-6, 3);
																arrowHead [12] = new FPoint (-6, 3);
																arrowHead [13] = new FPoint (-6, 3);
																arrowHead [14] = new FPoint (-6, 3);
																arrowHead [15] = new FPoint (-6, 3);
																break;
											default:
																arrowHead [0] = new FPoint (-5, -1);
																arrowHead [1] = new FPoint (3, -1);
																arrowHead [2] = new FPoint (3, -4);
																arrowHead [3] = new FPoint (7, 0);
																arrowHead [4] = new FPoint (3, 4);
																arrowHead [5] = new FPoint (3, 1);
																arrowHead [6] = new FPoint (-5, 1);
																arrowHead [7] = new FPoint (-5, 1);
																arrowHead [8] = new FPoint (-5, 1);
																arrowHead [9] = new FPoint (-5, 1);
																arrowHead [10] = new FPoint (-5, 1);
																arrowHead [11] = new FPoint (-5, 1);
																arrowHead [12] = new FPoint (-5, 1);
																arrowHead [13] = new FPoint (-5, 1);
																arrowHead [14] = new FPoint (-5, 1);
																arrowHead [15] = new FPoint (-5, 1);
																break;
											}
											// First end: the segment from node 0 toward node 1 in
											// screen space. The arrow is centred on the midpoint
											// of the first 15 units (arrowHeadOffset) of that
											// segment, and theta is the direction measured from
											// node 1 back to node 0.
											Line lanePerimeter = new Line (TransformLocation (nodes [0].Location), TransformLocation (nodes [1].Location));
											FPoint pointA = lanePerimeter.PointA;
											FPoint pointB = lanePerimeter.FindPointOnLine (arrowHeadOffset);
											FPoint midpoint = new Line (pointA, pointB).Midpoint;
											double theta = Math.Atan2 (lanePerimeter.PointA.Y - lanePerimeter.PointB.Y, lanePerimeter.PointA.X - lanePerimeter.PointB.X);

											xOffset = 6;
											// Each vertex is shifted by xOffset, mirrored in X,
											// rotated by theta through polar form and then moved
											// to the midpoint. Example with theta = 0: vertex
											// (−6,0) becomes (0,0) and sits on the midpoint, and
											// vertex (7,0) becomes (−13,0) relative to it.
											for (int i = 0; i < arrowHead.Length; i++) {
																polyPoints [i] = new FPoint (arrowHead [i].X + xOffset, arrowHead [i].Y);
																polyPoints [i].X *= -1;
																double radius = Math.Sqrt (polyPoints [i].X * polyPoints [i].X + polyPoints [i].Y * polyPoints [i].Y);
																double angle = Math.Atan2 (polyPoints [i].Y, polyPoints [i].X);
																polyPoints [i].X = radius * Math.Cos (angle + theta);
																polyPoints [i].Y = radius * Math.Sin (angle + theta);
											}
											for (int i = 0; i < polyPoints.Length; i++) {
																polyPoints [i].X = polyPoints [i].X + midpoint.X;
																polyPoints [i].Y = polyPoints [i].Y + midpoint.Y;
											}

											// The beam test uses the raw node locations, which are
											// in sensor coordinates, so convert is false.
											Line endSegment = new Line (nodes [0].Location, nodes [1].Location);
											if (IsPointInBeam (FindPointOnLine (endSegment, 8), false))
																BaseGlobals.FillPolygon (g, front, polyPoints, false);

											// Second end: the same construction from the last node
											// toward the one before it, but with xOffset −4 and a
											// Y mirror in place of the X mirror.
											lanePerimeter = new Line (TransformLocation (nodes [nodes.Length - 1].Location), TransformLocation (nodes [nodes.Length - 2].Location));
											pointA = lanePerimeter.PointA;
											pointB = lanePerimeter.FindPointOnLine (arrowHeadOffset);
											midpoint = new Line (pointB, pointA).Midpoint;
											theta = Math.Atan2 (lanePerimeter.PointA.Y - lanePerimeter.PointB.Y, lanePerimeter.PointA.X - lanePerimeter.PointB.X);

											xOffset = -4;
											for (int i = 0; i < arrowHead.Length; i++) {
																polyPoints [i] = new FPoint (arrowHead [i].X + xOffset, arrowHead [i].Y);
																polyPoints [i].Y *= -1;
																double radius = Math.Sqrt (polyPoints [i].X * polyPoints [i].X + polyPoints [i].Y * polyPoints [i].Y);
																double angle = Math.Atan2 (polyPoints [i].Y, polyPoints [i].X);
																polyPoints [i].X = radius * Math.Cos (angle + theta);
																polyPoints [i].Y = radius * Math.Sin (angle + theta);
											}
											for (int i = 0; i < polyPoints.Length; i++) {
																polyPoints [i].X = polyPoints [i].X + midpoint.X;
																polyPoints [i].Y = polyPoints [i].Y + midpoint.Y;
											}

											endSegment = new Line (nodes [nodes.Length - 1].Location, nodes [nodes.Length - 2].Location);
											if (IsPointInBeam (FindPointOnLine (endSegment, 8), false))
																BaseGlobals.FillPolygon (g, back, polyPoints, false);

											return;
							}

							/// <summary>
							/// Draws each lane whose state is not DISABLED and whose numeric state
							/// is below 7: first the perimeter fill. For every such state except
							/// OUTBOUND it then draws a stopbar, when the stopbar status is
							/// EXT_NO_OVERRIDE and its polygon is not empty, and the Cornsilk
							/// direction arrows.
							/// </summary>
							private void DrawLanes (Graphics g)
							{
											Color laneColor = MatrixColors._Lane;

											if (_sensorInfo.Lanes.Count > 0) {
																for (int i = 0; i < _sensorInfo.Lanes.Count; i++) {
																					if (_sensorInfo.Lanes [i].State != Lane.LaneState.DISABLED && (int)_sensorInfo.Lanes [i].State < 7) {

																										DrawLaneComponents (g, laneColor, _sensorInfo.Lanes [i]);
																										if (_sensorInfo.Lanes [i].State != Lane.LaneState.DISABLED && _sensorInfo.Lanes [i].State != Lane.LaneState.OUTBOUND) {
																															if (_sensorInfo.Lanes [i].StopbarStatus == Lane.StopbarState.EXT_NO_OVERRIDE && _sensorInfo.Lanes [i].StopbarPolygon.Length != 0) {
																																				FPoint[] stopbar = TransformLocation (_sensorInfo.Lanes [i].StopbarPolygon);
																																				BaseGlobals.FillPolygon (g, MatrixColors._Stopbar, stopbar, false);
																																				BaseGlobals.DrawPolygon (g, MatrixColors._Border, stopbar, false);
																															}
																															DrawLaneDirection (g, _sensorInfo.Lanes [i], Color.Cornsilk, false);
																										}
																					}
																}
											}
											return;
							}
							#endregion

							#region REGISTRY PROCEDURES

							/// <summary>
							/// Creates a BaseRegistry for the current framework flag and reads no
							/// values from it.
							/// </summary>
							private void FetchPrefsFromRegistry ()
							{
											BaseRegistry registry = new BaseRegistry (LorvoRa.BaseGlobals.FullFramework);
							}
							#endregion

							/// <summary>
							/// Rebuilds the poller from scratch. It stops the tracker timer,
							/// cancels any current FetchMultiData, builds the engineering log
							/// requests that the sensor's Supports flags allow, adds the tracker
							/// requests and restarts the timer. It runs at construction and on
							/// every logging switch change, so the Full checkbox and the capability
							/// flags are re-read each time.
							/// </summary>
							private void FetchTrackers ()
							{
											_trackerTimer.Enabled = false;
											_newConstrainedTrackers = null;
											_newUnconstrainedTrackers = null;

											if (_fetchTrackers != null)
																StopTrackers ();

											SSXMsg[] msgs;

											// logMsgs and subsetMsgs are parallel lists: entry i
											// of subsetMsgs holds the sub-ID bytes to request for
											// logMsgs[i]. logInfoMsgs and subsetInfoMsgs pair up
											// the same way, so every Add to one list needs a
											// matching Add to its partner.
											List<SSXMsg> logMsgs = new List<SSXMsg> ();
											List<SSXMsg> logInfoMsgs = new List<SSXMsg> ();
											List<List<byte>> subsetMsgs = new List<List<byte>> ();
											List<List<byte>> subsetInfoMsgs = new List<List<byte>> ();

											List<byte> selectedSubset;

											// A request with a single part carries one sub-ID, 0.
											logMsgs.Add (new SSMXProtocol.FailsafeStatusMsg ());
											selectedSubset = new List<byte> ();
											selectedSubset.Add (0);
											subsetMsgs.Add (selectedSubset);

											logMsgs.Add (new SSMXProtocol.EngErrorLogGetMsg ());
											selectedSubset = new List<byte> ();
											selectedSubset.Add (0);
											subsetMsgs.Add (selectedSubset);

											logMsgs.Add (new SSMXProtocol.EngMissedPulsesGetMsg ());
											selectedSubset = new List<byte> ();
											selectedSubset.Add (0);
											subsetMsgs.Add (selectedSubset);

											if (_sensorInfo.Supports.Oscillation) {
																logMsgs.Add (new SSMXProtocol.EngOscillationMsg ());
																selectedSubset = new List<byte> ();
																selectedSubset.Add (0);
																subsetMsgs.Add (selectedSubset);
											}

											// Thresholds are requested for both groups, 0–15
											// followed by 0x80–0x8F (i | 0x80), 32 sub-IDs in all.
											logMsgs.Add (new SSMXProtocol.EngThresholdsGetMsg ());
											selectedSubset = new List<byte> ();
											for (int i = 0; i < numBeams; i++) {
																selectedSubset.Add ((byte)i);
											}
											for (int i = 0; i < numBeams; i++) {
																selectedSubset.Add ((byte)(i | 0x80));
											}
											subsetMsgs.Add (selectedSubset);

											if (_sensorInfo.Supports.SnowAlgorithms) {
																logMsgs.Add (new SSMXProtocol.EngClutterMapGetMsg ());
																selectedSubset = new List<byte> ();
																for (int i = 0; i < numBeams; i++) {
																					selectedSubset.Add ((byte)i);
																}
																subsetMsgs.Add (selectedSubset);
											}

											if (_sensorInfo.Supports.HistMode) {
																logMsgs.Add (new SSMXProtocol.EngHistModeGetMsg ());
																selectedSubset = new List<byte> ();
																for (int i = 0; i < numBeams; i++) {
																					selectedSubset.Add ((byte)i);
																}
																if (_sensorInfo.Supports.SlowHistogram) {
																					for (int i = 0; i < numBeams; i++) {
																										selectedSubset.Add ((byte)(i | 0x80));
																					}
																}
																subsetMsgs.Add (selectedSubset);
											}

											// Only even indices are requested, 0, 2, … 14, which
											// makes eight sub-IDs.
											if (_sensorInfo.Supports.DominantActiveBinMsg) {
																logMsgs.Add (new SSMXProtocol.EngDominantActiveBinGetMsg ());
																selectedSubset = new List<byte> ();
																for (int i = 0; i < numBeams; i=i+2) {
																					selectedSubset.Add ((byte)i);
																}
																subsetMsgs.Add (selectedSubset);
											}

											// Sensors with ChannelInactive support get the
											// single-image request, with one sub-ID equal to
											// numBeams (16). Other sensors get the per-beam image
											// request with sub-IDs 0–15.
											if (_sensorInfo.Supports.RadarImage) {
																selectedSubset = new List<byte> ();
																if (_sensorInfo.Supports.ChannelInactive) {
																					logMsgs.Add (new SSMXProtocol.EngSingleRadarImageGetMsg ());
																					selectedSubset.Add (numBeams);
																} else {												
																					logMsgs.Add (new SSMXProtocol.EngRadarImageGetMsg ());
																					for (int i = 0; i < numBeams; i++) {
																										selectedSubset.Add ((byte)i);
																					}
																}												
																subsetMsgs.Add (selectedSubset);
											}

											// Raw-data request for the RF channel set in the
											// sensor's settings.
											logInfoMsgs.Add (new SSMXProtocol.EngRawDataGetMsg (SSMXProtocol.SSXDriver.CurrentSensor.Settings.RFChannel));
											selectedSubset = new List<byte> ();
											selectedSubset.Add (0);
											subsetInfoMsgs.Add (selectedSubset);

											// With CW raw data supported, two more raw-data
											// requests are added. The first size is numBeams ×
											// (NumDownSamps + 256); for NumDownSamps 64 that is 16
											// × 320 = 5120.
											if (_sensorInfo.Supports.CwRawData) {
																logInfoMsgs.Add (new SSMXProtocol.EngRawDataGetMsg (numBeams * (SSMXProtocol.SSXDriver.CurrentSensor.Settings.NumDownSamps + 256), numBeams, SSMXProtocol.SSXDriver.CurrentSensor.Settings.NumDownSamps, (float)(24.125)));
																selectedSubset = new List<byte> ();
																selectedSubset.Add (0);
																subsetInfoMsgs.Add (selectedSubset);
																logInfoMsgs.Add (new SSMXProtocol.EngRawDataGetMsg (4096, 32, 0, (float)(24.125)));
																selectedSubset = new List<byte> ();
																selectedSubset.Add (0);
																subsetInfoMsgs.Add (selectedSubset);
											}

											if (_sensorInfo.Supports.SysTimeStamp) {
																logInfoMsgs.Add (new SSMXProtocol.EngSysTimeStampMsg ());
																selectedSubset = new List<byte> ();
																selectedSubset.Add (0);
																subsetInfoMsgs.Add (selectedSubset);
											}

											if (_sensorInfo.Supports.BlindSensor) {
																logInfoMsgs.Add (new SSMXProtocol.EngBrightClutterMsg ());
																selectedSubset = new List<byte> ();
																selectedSubset.Add (0);
																subsetInfoMsgs.Add (selectedSubset);
											}

											logInfoMsgs.Add (new SSMXProtocol.EngPgaGetMsg ());
											selectedSubset = new List<byte> ();
											selectedSubset.Add (0);
											subsetInfoMsgs.Add (selectedSubset);

											// With Full checked, the histogram request carries
											// 1280 zero sub-IDs, or 2560 when slow histograms are
											// supported.
											if (_fullCheckBox.Checked) {
																logInfoMsgs.Add (new SSMXProtocol.EngHistogramGetMsg ());
																selectedSubset = new List<byte> ();
																for (int i = 0; i < 1280; i++) {
																					selectedSubset.Add (0);
																}
																if (_sensorInfo.Supports.SlowHistogram) {
																					for (int i = 0; i < 1280; i++) {
																										selectedSubset.Add (0);
																					}
																}
																subsetInfoMsgs.Add (selectedSubset);
											}

											// The tracker source depends on the sensor: either one
											// combined tracks/zones/channels message, or the
											// output-state and unconstrained-tracker pair plus a
											// ghost-tracks log entry. TrackerTimerTick branches on
											// the same Supports flag to decode whichever was set
											// up here, so both places must change together.
											if (_sensorInfo.Supports.TrackZonesChannelMsg) {
																msgs = new SSXMsg[1];
																TrackZonesChannelsGetMsg trackMsg = new TrackZonesChannelsGetMsg (_sensorInfo.Lanes);
																msgs [0] = trackMsg;
																_fetchTrackers = new FetchMultiData (msgs, 0, false, 0, logMsgs, subsetMsgs, logInfoMsgs, subsetInfoMsgs, true);
											} else {
																logInfoMsgs.Add (new SSMXProtocol.GhostTracksGetMsg ());
																selectedSubset = new List<byte> ();
																selectedSubset.Add (0);
																subsetInfoMsgs.Add (selectedSubset);
																msgs = new SSXMsg[2];
																OutputStateWithTrackersGetMsg trackMsg = new OutputStateWithTrackersGetMsg (SSMXProtocol.SSXDriver.CurrentSensor.Settings.UseConstrainedTracks);
																UnconstrainedTrackersGetMsg unconstrainedMsg = new UnconstrainedTrackersGetMsg (SSXDriver.CurrentSensor.DspVersion);
																msgs [0] = trackMsg;
																msgs [1] = unconstrainedMsg;
																_fetchTrackers = new FetchMultiData (msgs, 100, true, 0, logMsgs, subsetMsgs, logInfoMsgs, subsetInfoMsgs, false);
											}

											// Progress events may be raised off the UI thread;
											// StateProgressHandler moves them onto it.
											_fetchTrackers.StateProgress += new FetchMultiData.StateEvent (StateProgressHandler);

											// Enabled last, so the first tick sees a fully built
											// fetcher with its handler attached.
											_trackerTimer.Enabled = true;
							}

							/// <summary>
							/// Reacts to the fetcher's progress only while the logging popup
							/// exists. With StartLogging still set, progress below 100 just moves
							/// the bar, and progress of 100 or more closes the popup, resets the
							/// elapsed time and starts the one-second timer. With StartLogging
							/// cleared, at any progress, it tears logging down: switch off, timer
							/// stopped, logger disposed and popup closed.
							/// </summary>
							private void StateProgressHandler (int progress)
							{
											if (InvokeRequired) {
																// Invoke blocks the calling thread until the UI
																// thread has run the handler with the same progress
																// value.
																Invoke (new DebugPopupDelegate (StateProgressHandler), new object[]{progress});
																return;
											}

											if (_debugPopup != null) {
																_debugPopup.Progress = progress;
																_debugPopup.Invalidate ();
																_debugPopup.Refresh ();

																if (progress >= 100) {
																					// StartLogging cleared at completion means logging
																					// did not begin, so the same teardown as the lower
																					// branch runs here.
																					if (!_fetchTrackers.StartLogging) {
																										SSXDriver.SuspendHeartbeat = false;
																										_loggingSwitch.SwitchState = false;
																										_loggingSwitch.Refresh ();
																										_timer.Change (Timeout.Infinite, Timeout.Infinite);
																										_elapsedTime = "00:00:00";
																										Invalidate (BaseGlobals.MultiAdjust (_elapsedTimeRect, true, true, true));
																										_fetchTrackers.StartLogging = false;
																										if (_logger != null) _logger.Dispose ();
																										if (_logger != null)
																															{_logger = null;}

																										BaseFormPopup.Close ();
																										_debugPopup.Invalidate ();
																										_debugPopup.Dispose ();
																										_debugPopup = null;

																										Invalidate ();
																										Refresh ();
																										return;
																					}

																					// Logging has begun: the popup goes away, and the
																					// elapsed count restarts from zero with a tick every
																					// 1000 ms.
																					BaseFormPopup.Close ();
																					_debugPopup.Invalidate ();
																					_debugPopup.Dispose ();
																					_debugPopup = null;

																					Invalidate ();
																					Refresh ();
																					_span = new TimeSpan (0);
																					_elapsedTime = "00:00:00";
																					Invalidate (BaseGlobals.MultiAdjust (_elapsedTimeRect, true, true, true));
																					_timer.Change (1000, 1000);

																					Update ();
																} else if (!_fetchTrackers.StartLogging) {
																					SSXDriver.SuspendHeartbeat = false;
																					_loggingSwitch.SwitchState = false;
																					_loggingSwitch.Refresh ();
																					_timer.Change (Timeout.Infinite, Timeout.Infinite);
																					_elapsedTime = "00:00:00";
																					Invalidate (BaseGlobals.MultiAdjust (_elapsedTimeRect, true, true, true));
																					_fetchTrackers.StartLogging = false;
																					if (_logger != null) _logger.Dispose ();
																					if (_logger != null)
																										{_logger = null;}

																					BaseFormPopup.Close ();
																					_debugPopup.Invalidate ();
																					_debugPopup.Dispose ();
																					_debugPopup = null;

																					Invalidate ();
																					Refresh ();
																					return;
																}
											}
							}

							/// <summary>
							/// Drops the reference to the file viewer form when that form is the
							/// one closing; other senders are ignored.
							/// </summary>
							void FormClosed (object sender, EventArgs e)
							{
											if (sender == _fileViewerForm)
																_fileViewerForm = null;
							}

							/// <summary>
							/// Restores the heartbeat interval saved at construction and releases
							/// the heartbeat. It then stops the elapsed timer, writes out any open
							/// log with SaveFile and lets the base class close.
							/// </summary>
							protected override void OnClosing (CancelEventArgs e)
							{
											SSXDriver.HeartbeatInterval = _prevHeartbeatInterval;
											SSXDriver.SuspendHeartbeat = false;
											_closeMe = true;
											if (_closeMe) {
																_timer.Change (Timeout.Infinite, Timeout.Infinite);
																if (_logger != null)
																					{_logger.SaveFile ();}
																SavePrefsToRegistry ();

																base.OnClosing (e);
											}
											else {e.Cancel = true;}
							}

							/// <summary>
							/// Marks the folder area as pressed so OnPaint shades it, and records
							/// which LED the press hit. The full Refresh happens only when the
							/// press hit no LED.
							/// </summary>
							protected override void OnMouseDown (MouseEventArgs e)
							{
											Rectangle shadeRect = BaseGlobals.MultiAdjust (_folderRect, true, true, true);
											Point pt = new Point (e.X, e.Y);

											if (shadeRect.Contains (e.X, e.Y)) {
																_folderClick = true;
																Invalidate (shadeRect);
											}

											if (!ChannelLedClick (pt))
																Refresh ();
											base.OnMouseDown (e);
							}

							/// <summary>
							/// The save dialog opens only when the press started on the folder area
							/// and the release is still inside it. A left-button release then lets
							/// ChannelLedClicked toggle the LED pressed earlier.
							/// </summary>
							protected override void OnMouseUp (MouseEventArgs e)
							{
											FPoint lPt = new FPoint (e.X, e.Y);

											if (_folderClick) {
																Rectangle shadeRect = BaseGlobals.MultiAdjust (_folderRect, true, true, true);
																if (shadeRect.Contains (e.X, e.Y))
																					if (_fileBrowser.ShowDialog (this) == DialogResult.OK)
																										{_logFile = _fileBrowser.FileName;}
																_folderClick = false;
																Invalidate (shadeRect);
											}

											if (e.Button == MouseButtons.Left) {
																ChannelLedClicked (lPt);
																Refresh ();
											}

											base.OnMouseUp (e);
							}

							/// <summary>
							/// Paints everything into the off-screen _bitmap, which
							/// OnPaintBackground creates when null, then copies just the clip
							/// rectangle to the screen, so small invalidations redraw only their
							/// regions. Draw order matters: the perimeter mask follows the lanes to
							/// blank whatever lies outside the beam arc, and zones, trackers, LEDs
							/// and the sensor icon go on top.
							/// </summary>
							protected override void OnPaint (PaintEventArgs e)
							{
											Graphics g = Graphics.FromImage (_bitmap);
											PaintEventArgs pe = new PaintEventArgs (g, e.ClipRectangle);
											g.Clear (this.BackColor);

											base.OnPaintBackground (pe);
											base.OnPaint (pe);

											//draw the backround
											BaseGlobals.FillRectangle (g, SSMColors._FormBackground, -1, 0, 236, 296, true);

											DrawBeam (g);
											DrawLanes (g);
											DrawPerimeter (g);
											DrawActiveZones (g);
											DrawTrackers (g);
											DrawChannelLeds (g);
											DrawSensor (g);

											// Status panel along the bottom: the folder icon
											// (shaded while pressed), the elapsed-time box, the
											// Full label and the date/time labels.
											BaseGlobals.FillRectangle (g, Color.White, new Rectangle (1, 258, 232, 36), true);
											BaseGlobals.DrawRectangle (g, Color.Gray, new Rectangle (1, 258, 232, 36), true);
											if (_folderClick)
																BaseGlobals.FillRectangle (g, Color.Turquoise, _folderRect, true);
											BaseGlobals.DrawIcon (g, _folderIcon, 11, 269, true);

											Font f = new Font ("Tahoma", 7f, FontStyle.Regular);
											Font f2 = new Font ("Tahoma", 8f, FontStyle.Bold);

											BaseGlobals.FillRectangle (g, MatrixColors._DefaultControls, new Rectangle (87, 269, 55, 17), true);
											BaseGlobals.DrawRectangle (g, Color.Black, new Rectangle (87, 269, 55, 17), true);
											BaseGlobals.DrawLine (g, Color.Gray, 87, 286, 142, 286, true);
											BaseGlobals.DrawLine (g, Color.Gray, 142, 269, 142, 286, true);

											//TIMER - changed on timer tick event... need to update this every paint to keep time current
											_elapsedTimeLbl.Text = _elapsedTime;
											_elapsedTimeLbl.OnDraw (g, true);
											_fullCheckLbl.OnDraw (g, true);

											//draw date and time
											_dateTimeLbl.OnDraw (g, true);
											// Date and time are read at paint time; TimeTimerTick
											// invalidates this area every 50 ms so the seconds
											// stay current.
											_dateLbl.Text = DateTime.Now.ToString (SSMCommon.SSMMatrixStrings.STR("MM-dd-yy"));
											_timeLbl.Text = DateTime.Now.ToString ("HH:mm:ss");
											_dateLbl.OnDraw (g, true);
											_timeLbl.OnDraw (g, true);

											Update ();

											e.Graphics.DrawImage (_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
											g.Dispose ();
							}

							/// <summary>
							/// Creates the off-screen bitmap at the form's size on first use, and
							/// lets the base class paint its background into the bitmap rather than
							/// onto the screen.
							/// </summary>
							protected override void OnPaintBackground (PaintEventArgs e)
							{
											if (_bitmap == null)
																_bitmap = new Bitmap (this.Width, this.Height);
											Graphics g = Graphics.FromImage (_bitmap);
											PaintEventArgs tempPe = new PaintEventArgs (g, e.ClipRectangle);
											base.OnPaintBackground (tempPe);
											g.Dispose ();
											return;
							}

							#region REGISTRY

							/// <summary>
							/// Creates a BaseRegistry for the current framework flag and writes
							/// nothing to it.
							/// </summary>
							private void SavePrefsToRegistry ()
							{
											BaseRegistry registry = new BaseRegistry (LorvoRa.BaseGlobals.FullFramework);
							}
							#endregion



							/// <summary>
							/// Transforms a copy of the sensor-coordinate beam outline to screen
							/// coordinates and fills it with the beam colour.
							/// </summary>
							private void DrawBeam (Graphics g)
							{
											Color beamColor = MatrixColors._BeamNoOyerlay;

											FPoint[] beamPoly = new FPoint[_beamPoly.FPoints.Length];
											_beamPoly.FPoints.CopyTo (beamPoly, 0);
											beamPoly = TransformLocation (beamPoly);
											BaseGlobals.FillPolygon (g, beamColor, beamPoly, false);
							}

							/// <summary>
							/// Fills the frame polygon from SetGroundZero with the form background
							/// colour. The polygon runs along the beam arc and then around a square
							/// from −7 to 147 (−5 and 105 scaled by 1.4). The fill therefore covers
							/// the band between arc and square and hides any lane drawing that
							/// extends beyond the beam.
							/// </summary>
							private void DrawPerimeter (Graphics g)
							{
											Color bColor = SSMColors._FormBackground;
											Color pColor = SSMColors._FormBackground;
											FPoint[] offBeamPoly = new FPoint[_perimeterPoly.Points.Length];
											_perimeterPoly.FPoints.CopyTo (offBeamPoly, 0);
											offBeamPoly = TransformLocation (offBeamPoly);
											BaseGlobals.FillPolygon (g, bColor, offBeamPoly, false);
							}

							/// <summary>
							/// Draws the small sensor icon at the corner that matches the
							/// orientation. 0 is bottom left (y 241–255 after the offset of 12), 1
							/// top left, 2 top right and 3 bottom right, both measured back from
							/// the form width. The same nine-vertex shape is mirrored for each
							/// corner, and SetGroundZero's clamping keeps the orientation within
							/// these four cases.
							/// </summary>
							private void DrawSensor (Graphics g)
							{
											Color border = Color.DarkGray;
											Color fill = Color.White;
											double offset = 12;
											FPoint[] points = new FPoint[]{new FPoint (10, 229 + offset), new FPoint (12, 229 + offset), new FPoint (21, 238 + offset), new FPoint (21, 240 + offset), new FPoint (18, 243 + offset), new FPoint (17, 243 + offset), new FPoint (7, 233 + offset), new FPoint (7, 232 + offset), new FPoint (10, 229 + offset)};
											int location = _sensorLocation;
											switch (location) {
											case 0:
																BaseGlobals.FillPolygon (g, fill, points, true);
																BaseGlobals.DrawPolygon (g, border, points, true);
																break;
											case 1:
																points [0] = new FPoint (10, 38 + offset);
																points [1] = new FPoint (12, 38 + offset);
																points [2] = new FPoint (21, 29 + offset);
																points [3] = new FPoint (21, 27 + offset);
																points [4] = new FPoint (18, 24 + offset);
																points [5] = new FPoint (17, 24 + offset);
																points [6] = new FPoint (7, 34 + offset);
																points [7] = new FPoint (7, 35 + offset);
																points [8] = new FPoint (10, 38 + offset);
																BaseGlobals.FillPolygon (g, fill, points, true);
																BaseGlobals.DrawPolygon (g, border, points, true);
																break;
											case 2:
																points [0] = new FPoint (base.Width - 16, 38 + offset);
																points [1] = new FPoint (base.Width - 18, 38 + offset);
																points [2] = new FPoint (base.Width - 27, 29 + offset);
																points [3] = new FPoint (base.Width - 27, 27 + offset);
																points [4] = new FPoint (base.Width - 24, 24 + offset);
																points [5] = new FPoint (base.Width - 23, 24 + offset);
																points [6] = new FPoint (base.Width - 13, 34 + offset);
																points [7] = new FPoint (base.Width - 13, 35 + offset);
																points [8] = new FPoint (base.Width - 16, 38 + offset);
																BaseGlobals.FillPolygon (g, fill, points, true);
																BaseGlobals.DrawPolygon (g, border, points, true);
																break;
											case 3:
																points [0] = new FPoint (base.Width - 16, 229 + offset);
																points [1] = new FPoint (base.Width - 18, 229 + offset);
																points [2] = new FPoint (base.Width - 27, 238 + offset);
																points [3] = new FPoint (base.Width - 27, 240 + offset);
																points [4] = new FPoint (base.Width - 24, 243 + offset);
																points [5] = new FPoint (base.Width - 23, 243 + offset);
																points [6] = new FPoint (base.Width - 13, 233 + offset);
																points [7] = new FPoint (base.Width - 13, 232 + offset);
																points [8] = new FPoint (base.Width - 16, 229 + offset);
																BaseGlobals.FillPolygon (g, fill, points, true);
																BaseGlobals.DrawPolygon (g, border, points, true);
																new Rectangle (0, 0, 50, 50);
																break;
											}
							}

							#region Button Events

							/// <summary>
							/// Runs on a thread-pool thread, so it re-posts itself to the UI thread
							/// with BeginInvoke, which does not block, before touching controls. A
							/// pending _loggingError stops the timer and turns the switch off.
							/// Otherwise one second is added and formatted with total hours: after
							/// 3725 ticks the text is 01:02:05, and after 90000 ticks it is
							/// 25:00:00 rather than wrapping.
							/// </summary>
							private void LogTimerTick (object stateinfo)
							{
											if (InvokeRequired) {
																BeginInvoke (new TimerCallback (LogTimerTick), new object[]{stateinfo});
																return;
											}
											if (_loggingError) {
																_timer.Change (Timeout.Infinite, Timeout.Infinite);
																_loggingSwitch.SwitchState = false;
																_loggingSwitch.Invalidate ();
																_loggingError = false;
											} else {
																_span = _span.Add (new TimeSpan (0, 0, 0, 1));
																_elapsedTime = String.Format ("{0:00}:{1:00}:{2:00}", (int)_span.TotalHours, _span.Minutes, _span.Seconds);
																Invalidate (BaseGlobals.MultiAdjust (_elapsedTimeRect, true, true, true));
											}
							}

							/// <summary>
							/// Invalidates the date/time region, scaled through MultiAdjust, so
							/// OnPaint redraws the clock.
							/// </summary>
							private void TimeTimerTick (object sender, EventArgs e)
							{
											Invalidate (BaseGlobals.MultiAdjust (new Rectangle (188, 270, 60, 26), true, true, true));
							}

							/// <summary>
							/// Starts a logging session. It suspends the heartbeat unless the
							/// DataPort setting is on and requires a chosen file, with confirmation
							/// before overwriting. It then rebuilds the fetcher, opens the DebugLog
							/// with its header and sensor configuration, sets the heartbeat
							/// interval to 1000 and shows the progress popup. The session counts as
							/// running only once StateProgressHandler sees progress reach 100.
							/// </summary>
							public void LoggingSwitchedOn ()
							{
											if (!(SSXDriver.CurrentSensor.Settings.DataPort))
																SSMXProtocol.SSXDriver.SuspendHeartbeat = true;

											try {
																if (_logFile == "") {
																					_loggingSwitch.SwitchState = false;
																					_loggingSwitch.Refresh ();
																					Rectangle rect = new Rectangle (base.ActualLocation.X, base.ActualLocation.Y, base.Width, base.Height);
																					MessageDlg dlg = new MessageDlg (SSMCommon.SSMMatrixStrings.STR("Please select a log file name."), (int)BaseDlgBox.DlgButtons.OK, true, rect);
																					dlg.ShowDialog ();
																					return;
																}
																// An existing file is overwritten only after a Yes;
																// No turns the switch back off and leaves everything
																// else as it was.
																if (System.IO.File.Exists (_logFile)) {
																					Rectangle rect = new Rectangle (base.ActualLocation.X, base.ActualLocation.Y, base.Width, base.Height);
																					MessageDlg dlg = new MessageDlg (SSMCommon.SSMMatrixStrings.STR("The selected file already exists. Overwrite?"), (int)BaseDlgBox.DlgButtons.YesNo, true, rect, 0, 200, 100) {Icon = this.Icon, Text = SSMCommon.SSMMatrixStrings.STR("Overwrite?")};
																					dlg.ShowDialog ();
																					if (dlg.Result == false) {
																										_loggingSwitch.SwitchState = false;
																										_loggingSwitch.Refresh ();
																										return;
																					}
																}

																// FetchTrackers has to come before the logger is
																// attached, because it replaces _fetchTrackers with
																// a new instance.
																FetchTrackers ();

																_logger = new DebugLog (_logFile, _sensorInfo);
																_logger.PrintHeaderToLog ();
																_logger.WriteSensorConfigToLog ();

																SSXDriver.HeartbeatInterval = 1000;

																// These flags go on the new fetcher.
																// StateProgressHandler later reads StartLogging back
																// to tell a successful start from an abort.
																_fetchTrackers.Logger = _logger;
																_fetchTrackers.FirstTime = true;
																_fetchTrackers.StartLogging = true;

																_debugPopup = new DebugPopup ();
																_debugPopup.Width = BaseGlobals.Zoom (_debugPopup.Width);
																_debugPopup.Height = BaseGlobals.Zoom (_debugPopup.Height);
																_debugPopup.EventNotice += new DebugPopup.PopupEvent (PopupDlgBoxEventNotice);

																CreatePopup (_debugPopup, SSMCommon.SSMMatrixStrings.STR("Retrieving sensor state."), true);
											} catch {
																SSMXProtocol.SSXDriver.SuspendHeartbeat = false;
																_logger = null;
																Rectangle rect = new Rectangle (base.ActualLocation.X, base.ActualLocation.Y, base.Width, base.Height);
																MessageDlg dlg = new MessageDlg (SSMCommon.SSMMatrixStrings.STR("Cannot open log file!"), (int)BaseDlgBox.DlgButtons.OK, true, rect);
																dlg.ShowDialog ();
																_loggingError = true;
																_loggingSwitch.SwitchState = false;
																_loggingSwitch.Refresh ();
											}
							}

							/// <summary>
							/// Stops the elapsed timer, rebuilds the fetcher without a logger,
							/// saves and drops any open log, and restores the heartbeat interval
							/// and state. The fetcher that was logging is cancelled inside
							/// FetchTrackers, and the new one has StartLogging cleared.
							/// </summary>
							public void LoggingSwitchedOff ()
							{
											_timer.Change (Timeout.Infinite, Timeout.Infinite);
											_elapsedTime = "00:00:00";
											Invalidate (BaseGlobals.MultiAdjust (_elapsedTimeRect, true, true, true));
											FetchTrackers ();
											_fetchTrackers.StartLogging = false;
											if (_logger != null) {
																_logger.SaveFile ();
																_logger = null;
											}
											SSXDriver.HeartbeatInterval = _prevHeartbeatInterval;
											SSXDriver.SuspendHeartbeat = false;
							}
							#endregion

							#region Tracker Functions
							/// <summary>
							/// Disables the poll timer and cancels the current fetcher. Either
							/// field may be null, which is why Dispose can call it after the
							/// constructor returned early.
							/// </summary>
							private void StopTrackers ()
							{
											if (_trackerTimer != null)
																_trackerTimer.Enabled = false;
											if (_fetchTrackers != null) {
																_fetchTrackers.Cancel ();
																_fetchTrackers = null;
											}
							}

							/// <summary>
							/// Every 45 ms, once the fetcher reports results ready, decodes the
							/// tracker response in the format FetchTrackers set up and invalidates
							/// the affected screen areas. If anything was invalidated it calls
							/// Update, so the changes are painted at once.
							/// </summary>
							private void TrackerTimerTick (object sender, EventArgs e)
							{
											bool dirty = false;
											bool dirty2 = false;
											bool doneDirtyThresholds = false;
											bool doneDirtyZones = false;

											if (_fetchTrackers != null) {
																if (_fetchTrackers.ResultsReady ()) {
																					Tracker[] trackers, trackers2;

																					// One response packet yields constrained and
																					// unconstrained trackers plus channel and zone
																					// states. A null state array leaves the matching
																					// highlights as they were.
																					if (_sensorInfo.Supports.TrackZonesChannelMsg) {
																										TrackZonesChannelsGetMsg msg = new TrackZonesChannelsGetMsg (_sensorInfo.Lanes);
																										msg.ResponsePacket = _fetchTrackers.ResponsePacket;

																										trackers = msg.ConstrainedTrackers;
																										dirty = InvalidateTrackers (trackers, true);
																										trackers = msg.UnconstrainedTrackers;
																										dirty2 = InvalidateTrackers (trackers, false);

																										bool[] channels = msg.ChannelState;
																										bool[] zones = msg.ZoneState;
																										if (channels != null) {
																															doneDirtyThresholds = InvalidateHighlightedChannels (channels);
																										}
																										if (zones != null) {
																															doneDirtyZones = InvalidateHighlightedZones (zones);
																										}

																					} else {
																										// Two-message format: DataList[0] is read as
																										// output-state packets and DataList[1] as
																										// unconstrained-tracker packets, matching the order
																										// of msgs in FetchTrackers. In the first list,
																										// sub-ID 0 packets carry channel and zone states,
																										// and sub-ID 1 packets carry trackers, which are
																										// gathered across all packets.
																										OutputStateWithTrackersGetMsg tMsg1 = new OutputStateWithTrackersGetMsg (SSXDriver.CurrentSensor.Settings.UseConstrainedTracks);
																										UnconstrainedTrackersGetMsg tMsg2 = new UnconstrainedTrackersGetMsg (SSXDriver.CurrentSensor.DspVersion);
																										bool[] sChannels = new bool[SSXDriver.CurrentSensor.Channels.Count];
																										bool[] sZones = new bool[SSXDriver.CurrentSensor.Zones.Count];

																										List<Packet>[] packets = new List<Packet>[2];
																										ArrayList tList = new ArrayList ();
																										packets = _fetchTrackers.DataList;
																										int messageNumber = 0;

																										//poll output state for trackers
																										for (int i = 0; i < packets [messageNumber].Count; i++) {
																															tMsg1.ResponsePacket = packets [messageNumber] [i];

																															if (tMsg1.ResponsePacket.Payload.MsgSubID == 0) {
																																				sChannels = tMsg1.ChannelState;
																																				sZones = tMsg1.ZoneState;
																																				// Null states become all-false arrays. When no
																																				// sub-ID 0 packet arrives, or its states are null,
																																				// the highlight update below still runs and turns
																																				// off any lit LEDs or zones.
																																				if (sChannels == null)
																																									sChannels = new bool[SSXDriver.CurrentSensor.Channels.Count];
																																				if (sZones == null)
																																									sZones = new bool[SSXDriver.CurrentSensor.Zones.Count];
																															} else if (tMsg1.ResponsePacket.Payload.MsgSubID == 1) {
																																				Tracker[] temp = tMsg1.Trackers;
																																				if (temp != null) {
																																									for (int j = 0; j < temp.Length; j++) {
																																															tList.Add (temp [j]);
																																									}
																																				}
																															}
																					
																										}
																					
																										trackers = new Tracker[tList.Count];
																										for (int i = 0; i < trackers.Length; i++) {
																															trackers [i] = (Tracker)tList [i];

																															FPoint[] points = trackers [i].Points;
																															for (int j = 0; j < points.Length; j++) {
																																				FPoint pt = new FPoint (points [j].X, points [j].Y);
																															}
																															trackers [i].Points = points;
																										}
																					
																										dirty = InvalidateTrackers (trackers, true);

																										bool[] channels = sChannels;
																										bool[] zones = sZones;

																										doneDirtyThresholds = InvalidateHighlightedChannels (channels);
																										doneDirtyZones = InvalidateHighlightedZones (zones);

																										//poll unconstrained trackers
																										messageNumber++;
																										// Each unconstrained packet carries its own list,
																										// and the lists are joined into one before
																										// conversion.
																										tList = new ArrayList ();

																										for (int i = 0; i < packets [messageNumber].Count; i++) {
																															tMsg2.ResponsePacket = packets [messageNumber] [i];
																															ArrayList convertTrackers = tMsg2.TrackerList;
																															for (int j = 0; j < convertTrackers.Count; j++) {
																																				tList.Add (convertTrackers [j]);
																															}
																										}

																										trackers2 = new Tracker[tList.Count];
																										for (int i = 0; i < trackers2.Length; i++) {
																															trackers2 [i] = (Tracker)tList [i];
																															FPoint pt = new FPoint (trackers2 [i].Location.X, trackers2 [i].Location.Y);
																															trackers2 [i].Location = pt;
																										}
																										dirty2 = InvalidateTrackers (trackers2, false);
																					}
																}
											}

											// Update paints the regions invalidated above right
											// away, instead of waiting for the next message-loop
											// paint.
											if (dirty || dirty2 || doneDirtyThresholds || doneDirtyZones)
																Update ();
							}

							/// <summary>
							/// Marks for repaint both the areas of the previously painted trackers
							/// and those of the new ones, and stores copies of the new trackers for
							/// DrawTrackers. Constrained single-point trackers use a square of
							/// TRACKER_SIZE_PIXELS + 1 at the width-offset position, and
							/// multi-point ones go through InvalidateTracker. Unconstrained
							/// trackers use squares of markerSize + 1 for old ones and track._size
							/// + 1 for new ones. Returns true whenever any old or new tracker
							/// exists.
							/// </summary>
							private bool InvalidateTrackers (Tracker[] trackers, bool constrained)
							{
											bool dirty = false;
											//remove old trackers

											if (constrained) {
																if (_oldConstrainedTrackers != null) {
																					for (int i = 0; i < _oldConstrainedTrackers.Length; i++) {
																										if (_oldConstrainedTrackers [i].Points.Length == 1) {
																															FPoint pt = TransformLocation (_oldConstrainedTrackers [i].Location, Tracker.TRACKER_SIZE_PIXELS);
																															Invalidate (BaseGlobals.Zoom (pt.Point.X, pt.Point.Y, Tracker.TRACKER_SIZE_PIXELS + 1, Tracker.TRACKER_SIZE_PIXELS + 1));
																															dirty = true;
																										} else {
																															InvalidateTracker (_oldConstrainedTrackers [i]);
																															dirty = true;
																										}
																					}
																}

																// The stored copies are what DrawTrackers paints.
																// Painting moves them into the _old arrays, so the
																// next call erases exactly what was drawn.
																_newConstrainedTrackers = new Tracker[trackers.Length];

																//draw new trackers
																if (trackers != null) {
																					for (int i = 0; i < trackers.Length; i++) {
																										if (trackers [i].Points.Length == 1) {
																															FPoint pt = TransformLocation (trackers [i].Location, Tracker.TRACKER_SIZE_PIXELS);
																															_newConstrainedTrackers [i] = trackers [i].Copy ();
																															Invalidate (BaseGlobals.Zoom (pt.Point.X, pt.Point.Y, Tracker.TRACKER_SIZE_PIXELS + 1, Tracker.TRACKER_SIZE_PIXELS + 1));
																															dirty = true;
																										} else {
																															_newConstrainedTrackers [i] = trackers [i].Copy ();
																															InvalidateTracker (trackers [i]);
																															dirty = true;
																										}
																					}
																}
											} else {
																int markerSize = 4;

																if (_oldUnconstrainedTrackers != null) {
																					for (int i = 0; i < _oldUnconstrainedTrackers.Length; i++) {
																										FPoint point = TransformLocation (_oldUnconstrainedTrackers [i].Location, markerSize);
																										Rectangle rec = new Rectangle (point.Point.X, point.Point.Y, markerSize + 1, markerSize + 1);
																										Invalidate (BaseGlobals.Zoom (rec));
																										dirty = true;
																					}
																}

																_newUnconstrainedTrackers = new Tracker[trackers.Length];
																if (trackers != null) {
																					for (int i = 0; i < trackers.Length; i++) {
																										_newUnconstrainedTrackers [i] = trackers [i].Copy ();
																										Tracks track = new Tracks ();
																										track._point = TransformLocation (_newUnconstrainedTrackers [i].Location, track._size);
																										track._id = _newUnconstrainedTrackers [i].ID;

																										FPoint point = track._point;
																										Rectangle rec = new Rectangle (point.Point.X, point.Point.Y, track._size + 1, track._size + 1);
																										Invalidate (BaseGlobals.Zoom (rec));
																										dirty = true;
																					}
																}
											}
											return dirty;
							}

							/// <summary>
							/// Invalidates each perimeter ellipse, padded by 4 and scaled, and each
							/// perimeter polygon's transformed and scaled bounds, widened by
							/// offsets of 10 and 20 layout units after scaling. A null tracker is
							/// ignored.
							/// </summary>
							private void InvalidateTracker (Tracker tracker)
							{
											if (tracker != null) {
																Rectangle[] ellipses = tracker.PerimeterEllipses;
																Polygon[] polys = tracker.PerimeterPolygons;

																//ellipses
																for (int i = 0; i < ellipses.Length; i++) {
																					FPoint pt = TransformLocation (new FPoint (ellipses [i].X, ellipses [i].Y), ellipses [i].Width + 4);
																					Rectangle screenRect = BaseGlobals.MultiAdjust (new Rectangle ((int)pt.X, (int)pt.Y, ellipses [i].Width + 4, ellipses [i].Height + 4), true, true, false);
																					Invalidate (screenRect);
																}

																//polys
																for (int i = 0; i < polys.Length; i++) {
																					Polygon poly = new Polygon (BaseGlobals.MultiAdjust (TransformLocation (polys [i].FPoints), true, true, false));
																					int offsetX = BaseGlobals.MultiAdjust (10, true, true);
																					int offsetY = BaseGlobals.MultiAdjust (20, true, true);
																					Rectangle screenRect = new Rectangle ((int)(poly.Left - offsetX), (int)(poly.Top + offsetX), (int)(poly.Right - poly.Left + offsetY), (int)(poly.Bottom - poly.Top - offsetY));
																					Invalidate (screenRect);
																}
											}
							}

							/// <summary>
							/// Builds the new LED states: a channel counts as on only when the
							/// result says so and its configured state is one of the three ACTIVE
							/// states. LEDs whose state flipped are invalidated, and the new array
							/// replaces _channelStateOn even when nothing changed. channels must be
							/// no longer than the sensor's channel list, _channelStateOn and
							/// _channelRects.
							/// </summary>
							private bool InvalidateHighlightedChannels (bool[] channels)
							{
											bool dirty = false;
											bool[] newChannelStateOn = new bool[channels.Length];

											for (int i = 0; i < channels.Length; i++) {
																if (_sensorInfo.Channels [i].State == Channel.ChannelState.ACTIVE_OCCUPANCY || _sensorInfo.Channels [i].State == Channel.ChannelState.ACTIVE_PRESENCE || _sensorInfo.Channels [i].State == Channel.ChannelState.ACTIVE_INVERSION) {
																					if (channels [i])
																										newChannelStateOn [i] = true;
																					if (_channelStateOn [i] != newChannelStateOn [i]) {
																										Invalidate (BaseGlobals.MultiAdjust (_channelRects [i], true, true, true));
																										dirty = true;
																					}
																}
											}
											_channelStateOn = newChannelStateOn;
											return dirty;
							}

							/// <summary>
							/// Same pattern for zones: a zone can be on only if it is not DISABLED.
							/// A zone whose highlight flipped is invalidated using its transformed,
							/// scaled polygon bounds with a margin of 5. zones must be no longer
							/// than the sensor's zone list and _zoneHighlight.
							/// </summary>
							private bool InvalidateHighlightedZones (bool[] zones)
							{
											bool dirty = false;
											bool[] newZoneHighlight = new bool[zones.Length];

											for (int i = 0; i < zones.Length; i++) {
																if (_sensorInfo.Zones [i].State != Zone.ZoneState.DISABLED) {
																					if (zones [i])
																										newZoneHighlight [i] = true;

																					Polygon p = new Polygon (TransformLocation (_sensorInfo.Zones [i].Polygon));
																					p = new Polygon (BaseGlobals.MultiAdjust (p.FPoints, true, true, false));

																					if (_zoneHighlight [i] != newZoneHighlight [i]) {
																										Invalidate (new Rectangle ((int)(p.Left - 5), (int)(p.Bottom - 5), (int)(p.Right - p.Left + 10), (int)(p.Top - p.Bottom + 10)));
																										dirty = true;
																					}
																}
											}
											_zoneHighlight = newZoneHighlight;
											return dirty;
							}
							#endregion

							/// <summary>
							/// Maps a sensor point to unscaled screen coordinates as the
							/// one-argument overload does, then moves it up and left by width /
							/// 1.4285715, which is 2.8 for width 4. Callers draw their width-sized
							/// markers from that corner. Example, orientation 0: (70, 35) with
							/// width 4 gives (gx + 100 − 2.8, gy − 50 − 2.8), where (gx, gy) is
							/// _groundZero.
							/// </summary>
							private FPoint TransformLocation (FPoint point, int width)
							{
											FPoint pt = new FPoint ();

											if (_sensorLocation == 0) {
																pt.X = _groundZero.X + point.X * 1.4285714626312256 - width / 1.4285715f;
																pt.Y = _groundZero.Y - point.Y * 1.4285714626312256 - width / 1.4285715f;
											} else if (_sensorLocation == 1) {
																pt.X = _groundZero.X + point.Y * 1.4285714626312256 - width / 1.4285715f;
																pt.Y = _groundZero.Y + point.X * 1.4285714626312256 - width / 1.4285715f;
											} else if (_sensorLocation == 2) {
																pt.X = _groundZero.X - point.X * 1.4285714626312256 - width / 1.4285715f;
																pt.Y = _groundZero.Y + point.Y * 1.4285714626312256 - width / 1.4285715f;
											} else if (_sensorLocation == 3) {
																pt.X = _groundZero.X - point.Y * 1.4285714626312256 - width / 1.4285715f;
																pt.Y = _groundZero.Y - point.X * 1.4285714626312256 - width / 1.4285715f;
											}
											return pt;
							}

							/// <summary>
							/// Scales sensor coordinates by about 1.4286 and places them relative
							/// to _groundZero by orientation. 0: sensor X to the right, Y upward.
							/// 1: Y to the right, X downward. 2: X to the left, Y downward. 3: Y to
							/// the left, X upward. Example, orientation 1: (70, 35) maps to (gx +
							/// 50, gy + 100).
							/// </summary>
							private FPoint TransformLocation (FPoint point)
							{
											FPoint pt = new FPoint ();

											if (_sensorLocation == 0) {
																pt.X = _groundZero.X + point.X * 1.4285714626312256;
																pt.Y = _groundZero.Y - point.Y * 1.4285714626312256;
											} else if (_sensorLocation == 1) {
																pt.X = _groundZero.X + point.Y * 1.4285714626312256;
																pt.Y = _groundZero.Y + point.X * 1.4285714626312256;
											} else if (_sensorLocation == 2) {
																pt.X = _groundZero.X - point.X * 1.4285714626312256;
																pt.Y = _groundZero.Y + point.Y * 1.4285714626312256;
											} else if (_sensorLocation == 3) {
																pt.X = _groundZero.X - point.Y * 1.4285714626312256;
																pt.Y = _groundZero.Y - point.X * 1.4285714626312256;
											}
											return pt;
							}

							/// <summary>
							/// Returns a new array of transformed copies and leaves the input
							/// points unchanged, so callers can pass stored polygons directly.
							/// </summary>
							private FPoint[] TransformLocation (FPoint[] points)
							{
											FPoint[] translatedPoints = new FPoint[points.Length];
											for (int i = 0; i < points.Length; i++) {
																translatedPoints [i] = TransformLocation (new FPoint (points [i].X, points [i].Y));
											}
											return translatedPoints;
							}

							/// <summary>
							/// Undoes the one-argument TransformLocation for a scaled screen point:
							/// it first divides by ZoomFactor × DpiFactor, then reverses the
							/// orientation mapping. Example, orientation 0 with both factors 1:
							/// screen (gx + 100, gy − 50) returns (70, 35). The width offset of the
							/// two-argument overload is not undone.
							/// </summary>
							private FPoint TransformLocationToSensor (FPoint point)
							{
											point = new FPoint (point.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor), point.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
											FPoint trans = new FPoint ();
											if (_sensorLocation == 0) {
																trans.X = (point.X - _groundZero.X) / 1.4285714626312256;
																trans.Y = (point.Y - _groundZero.Y) / -1.4285714626312256;
											} else if (_sensorLocation == 1) {												
																trans.X = (point.Y - _groundZero.Y) / 1.4285714626312256;
																trans.Y = (point.X - _groundZero.X) / 1.4285714626312256;
											} else if (_sensorLocation == 2) {
																trans.X = (point.X - _groundZero.X) / -1.4285714626312256;
																trans.Y = (point.Y - _groundZero.Y) / 1.4285714626312256;
											} else if (_sensorLocation == 3) {
																trans.X = (point.Y - _groundZero.Y) / -1.4285714626312256;
																trans.Y = (point.X - _groundZero.X) / -1.4285714626312256;
											}
											return trans;
							}

							/// <summary>
							/// Reads the orientation, falling back to 0 when it is out of range,
							/// and puts the sensor origin at one corner of the drawing area through
							/// RefPtAdjust. The corners are (17, 245), (17, 45), (217, 45) and
							/// (217, 245) for orientations 0–3. It then builds the beam and frame
							/// outlines in sensor coordinates and ends with Refresh. Every
							/// transform depends on this having run.
							/// </summary>
							private void SetGroundZero ()
							{
											int offsetY = 45;
											_sensorLocation = 0;
											_sensorLocation = _sensorInfo.Settings.Orientation;
											if (_sensorLocation < 0 || _sensorLocation > 3)
																_sensorLocation = 0;
											//Get the orientation of the sensor
											switch (_sensorLocation) {
											case 0:
																_groundZero = BaseGlobals.RefPtAdjust (new FPoint (17, offsetY + 200));
																break;
											case 1:
																_groundZero = BaseGlobals.RefPtAdjust (new FPoint (17, offsetY));
																break;
											case 2:
																_groundZero = BaseGlobals.RefPtAdjust (new FPoint (217, offsetY));
																break;
											case 3:
																_groundZero = BaseGlobals.RefPtAdjust (new FPoint (217, offsetY + 200));
																break;
											}

											// The beam points trace a quarter circle of radius 100
											// from (100, 0) to (0, 100) and close at the origin.
											// The frame points follow the same arc, then go around
											// the square from −5 to 105 and back to the origin.
											FPoint[] beamPoints = new FPoint[]{new FPoint (100, 0.000), new FPoint (99.514, 9.852), new FPoint (98.077, 19.517), new FPoint (95.703, 28.998), new FPoint (92.395, 38.252), new FPoint (88.211, 47.105), new FPoint (83.154, 55.547), new FPoint (77.289, 63.454), new FPoint (70.711, 70.711), new FPoint (63.424, 77.314), new FPoint (55.547, 83.154), new FPoint (47.137, 88.194), new FPoint (38.271, 92.387), new FPoint (29.033, 95.693), new FPoint (19.510, 98.078), new FPoint (9.803, 99.518), new FPoint (0.000, 100.000), new FPoint (0.000, 0.000)};
											FPoint[] perimeterPoints = new FPoint[]{new FPoint (100, 0.000), new FPoint (99.514, 9.852), new FPoint (98.077, 19.517), new FPoint (95.703, 28.998), new FPoint (92.395, 38.252), new FPoint (88.211, 47.105), new FPoint (83.154, 55.547), new FPoint (77.289, 63.454), new FPoint (70.711, 70.711), new FPoint (63.424, 77.314), new FPoint (55.547, 83.154), new FPoint (47.137, 88.194), new FPoint (38.271, 92.387), new FPoint (29.033, 95.693), new FPoint (19.510, 98.078), new FPoint (9.803, 99.518), new FPoint (0.000, 100.000), new FPoint (0.000, -5.000), new FPoint (-5.000, -5.000), new FPoint (-5.000, 105.000), new FPoint (105.000, 105.000), new FPoint (105.000, -5.000), new FPoint (0.000, -5.000), new FPoint (0.000, 0.000)};
											// Scaling by 1.4 gives a radius of 140, the beam limit
											// that IsPointInBeam, DrawTrackers and KeepLineInBeam
											// also use.
											for (int i = 0; i < beamPoints.Length; i++) {
																beamPoints [i].X *= 1.399999976158142;
																beamPoints [i].Y *= 1.399999976158142;
											}
											for (int i = 0; i < perimeterPoints.Length; i++) {
																perimeterPoints [i].X *= 1.399999976158142;
																perimeterPoints [i].Y *= 1.399999976158142;
											}
											for (int i = 0; i < beamPoints.Length; i++) {
																beamPoints [i] = new FPoint (beamPoints [i].X, beamPoints [i].Y);
											}
											for (int i = 0; i < perimeterPoints.Length; i++) {
																perimeterPoints [i] = new FPoint (perimeterPoints [i].Point.X, perimeterPoints [i].Point.Y);
											}

											_beamPoly = new Polygon (beamPoints);
											_perimeterPoly = new Polygon (perimeterPoints);

											Refresh ();
							}

							/// <summary>
							/// Draws the zones that belong to selected channels. A zone is dominant
							/// when any selected channel maps to it, and dominant zones that the
							/// latest result highlights get the active fill. If any zone was
							/// filled, lane sidelines are redrawn in white on top, clipped to the
							/// beam square. Stopbars and the borders of every enabled dominant zone
							/// are then drawn over everything.
							/// </summary>
							private void DrawActiveZones (Graphics g)
							{
											Font nFont = new Font ("Tahoma", 7f, FontStyle.Bold);
											Color dActBorder = MatrixColors._ZoneBorder;
											Color dActFill = MatrixColors._ZoneFill;
											Color sActBorder = Color.Red;
											Color sActFill = MatrixColors._ZoneOnFill;

											bool[] dominant = new bool[SSXDriver.CurrentSensor.Zones.Count];
											// MappedZones is indexed by zone, so its length must
											// not exceed the sensor's zone count.
											for (int i = 0; i < _selectedChannel.Length; i++) {
																if (_selectedChannel [i]) {
																					for (int j = 0; j < _sensorInfo.Channels [i].MappedZones.Length; j++) {
																										if (_sensorInfo.Channels [i].MappedZones [j])
																															dominant [j] = true;
																					}
																}
											}

											bool zoneFound = false;
											for (int i = 0; i < _sensorInfo.Zones.Count; i++) {
																if (_sensorInfo.Zones [i].State != Zone.ZoneState.DISABLED) {
																					// _zoneBounds holds scaled screen coordinates;
																					// dividing by ZoomFactor × DpiFactor undoes that
																					// scaling before drawing.
																					Polygon p = new Polygon (UnadjustLocation (_zoneBounds [i].FPoints));

																					if (dominant [i]) {
																										Polygon update = p;
																										if (update.Points != null && update.Points.Length != 0) {
																															Color zoneColor = dActFill;
																															bool sActive = false;
																															if (i < _zoneHighlight.Length && _zoneHighlight [i]) {
																																				zoneColor = sActFill;
																																				sActive = true;
																															}
																															if (sActive) {
																																				BaseGlobals.FillPolygon (g, zoneColor, update.FPoints, false);
																																				zoneFound = true;
																															}
																										}
																					}
											}
						}
											if (zoneFound) {
																for (int i = 0; i < _sensorInfo.Lanes.Count; i++) {
																					Lane activeLane = _sensorInfo.Lanes [i];
																					// Sidelines come from GetPolySidelines for segments
																					// 0 to NodeCount − 2 and are clipped with
																					// KeepLineInBeam in sensor coordinates before the
																					// transform.
																					for (int j = 0; j < activeLane.NodeCount - 1; j++) {
																										Line[] sidelines = null;
																										sidelines = GetPolySidelines (activeLane, j);
																										if (sidelines != null && sidelines.Length != 0) {
																															for (int y = 0; y < sidelines.Length; y++) {
																																				FPoint pointA = new FPoint (sidelines [y].PointA.X, sidelines [y].PointA.Y);
																																				FPoint pointB = new FPoint (sidelines [y].PointB.X, sidelines [y].PointB.Y);
																																				KeepLineInBeam (ref pointA, ref pointB);
																																				BaseGlobals.DrawLine (g, Color.White, new Line (TransformLocation (pointA), TransformLocation (pointB)), true, true, false);
																															}
																										}
																					}
																}
											}

											//Just draw stopbar if active
											for (int i = 0; i < _sensorInfo.Lanes.Count; i++) {
																// Stopbars are drawn again over the zone fills so
																// they stay visible.
																if (_sensorInfo.Lanes [i].State != Lane.LaneState.DISABLED && _sensorInfo.Lanes [i].State != Lane.LaneState.OUTBOUND) {
																					if (_sensorInfo.Lanes [i].StopbarStatus == Lane.StopbarState.EXT_NO_OVERRIDE && _sensorInfo.Lanes [i].StopbarPolygon.Length != 0) {
																										FPoint[] stopbar = TransformLocation (_sensorInfo.Lanes [i].StopbarPolygon);
																										BaseGlobals.FillPolygon (g, MatrixColors._Stopbar, stopbar, false);
																										BaseGlobals.DrawPolygon (g, MatrixColors._Border, stopbar, false);
																					}
																}
											}

											//draw active too so border is solid
											for (int i = 0; i < _sensorInfo.Zones.Count; i++) {
																if (_sensorInfo.Zones [i].State != Zone.ZoneState.DISABLED) {
																					Polygon p = new Polygon (UnadjustLocation (_zoneBounds [i].FPoints));

																					if (dominant [i]) {
																										Polygon update = p;
																										if (update.Points != null && update.Points.Length != 0) {
																															FPoint[] drawLines = new FPoint[update.Points.Length];
																															for (int t = 0; t < drawLines.Length; t++) {
																																				drawLines [t] = new FPoint (update.FPoints [t].X + 1, update.FPoints [t].Y + 1);
																															}
																															Color borderColor = dActBorder;
																															if (i < _zoneHighlight.Length && _zoneHighlight [i])
																																				borderColor = sActBorder;
																															// A black copy of the outline, offset by +1 in X and
																															// Y, goes under the coloured border, which turns red
																															// for a highlighted zone.
																															BaseGlobals.DrawPolygon (g, Color.Black, drawLines, false);
																															BaseGlobals.DrawPolygon (g, borderColor, update.FPoints, false);
																										}
																					}
																}
											}
							}

							/// <summary>
							/// Draws the top bar with up to eight channel slots: page 0 shows
							/// channels 1–8 and page 1 shows channels 9 onward. Slots are 24 wide
							/// and spaced 23 apart, and the bar is 8 × 24 + 2 = 194 wide. The bar's
							/// start depends on orientation (20, 23, 17 or 20), and the shift
							/// buttons move to 13 units left of it and 195 units right of its start
							/// on every paint.
							/// </summary>
							private void DrawChannelLeds (Graphics g)
							{
											Color off = Color.Lime;
											Color groupOn = MatrixColors._LedOn;
											Color groupOff = Color.Black;
											Font f = new Font ("Tahoma", 8f, FontStyle.Bold);
											Font f2 = new Font ("Tahoma", 6f, FontStyle.Bold);
											int centerOffset = 23;
											switch (_sensorInfo.Settings.Orientation) {
											case 0:
																centerOffset = 20;
																break;
											case 1:
																centerOffset = 23;
																break;
											case 2:
																centerOffset = 17;
																break;
											case 3:
																centerOffset = 20;
																break;
											}
											int offset = 0;
											int yOffset = 3;
											_topBarRect = new Rectangle (centerOffset, yOffset - 1, 8 * 24 + 2, 38);
											BaseGlobals.FillRectangle (g, Color.White, _topBarRect, true);
											BaseGlobals.DrawRectangle (g, Color.Gray, _topBarRect, true);
											BaseGlobals.DrawRectangle (g, MatrixColors._DefaultControls, _topBarRect.X + 1, _topBarRect.Y + 1, _topBarRect.Width - 2, _topBarRect.Height - 2, true);
											_shiftTopBarBtn1.Left = BaseGlobals.MultiAdjust (centerOffset - 13 + BaseGlobals.ReferencePt.X, true, true);
											_shiftTopBarBtn2.Left = BaseGlobals.MultiAdjust (centerOffset + 195 + BaseGlobals.ReferencePt.X, true, true);

											if (_topBarPosition == 0) {
																// Only the rectangles of the visible page are
																// written here, and ChannelLedClick tests them.
																// Selected channels get a lime fill with an
																// LED-coloured border.
																for (int i = 0; i < _selectedChannel.Length && i < 8; i++) {
																					_channelRects [i] = new Rectangle (centerOffset + 5 + i * 23, yOffset, 24, 37);
																					if (_selectedChannel [i]) {
																										BaseGlobals.FillRectangle (g, off, _channelRects [i], true);
																										BaseGlobals.DrawRectangle (g, groupOn, _channelRects [i], true);
																					}
																					//PORTAL NUMBER
																					BaseGlobals.DrawString (g, "" + (i + 1), f, groupOff, centerOffset + 11 + i * 23 + offset, yOffset - 1, true);
																					//PORTAL STATE
																					string portalType;
																					// The type letter depends on the state family
																					// (inversion, presence or occupancy), whether active
																					// or inactive. An inverted channel has ",I" appended
																					// and its text shifted 3 units left.
																					if (_sensorInfo.Channels [i].State == Channel.ChannelState.INACTIVE_INVERSION || _sensorInfo.Channels [i].State == Channel.ChannelState.ACTIVE_INVERSION)
																										portalType = SSMCommon.SSMMatrixStrings.STR("N");
																					else if (_sensorInfo.Channels [i].State == Channel.ChannelState.ACTIVE_PRESENCE || _sensorInfo.Channels [i].State == Channel.ChannelState.INACTIVE_PRESENCE)
																										portalType = SSMCommon.SSMMatrixStrings.STR("C");
																					else if (_sensorInfo.Channels [i].State == Channel.ChannelState.ACTIVE_OCCUPANCY || _sensorInfo.Channels [i].State == Channel.ChannelState.INACTIVE_OCCUPANCY)
																										portalType = SSMCommon.SSMMatrixStrings.STR("P");
																					else
																										portalType = "";
																					//PORTAL DETECT (NORMAL, INVERT)
																					int invertOffset = 0;
																					if (_sensorInfo.Channels [i].Inverted) {
																										portalType += SSMCommon.SSMMatrixStrings.STR(",I");
																										invertOffset = -3;
																					}
																					BaseGlobals.DrawString (g, portalType, f2, groupOff, centerOffset + 12 + i * 23 + invertOffset, yOffset + 9, true);
																					//PORTAL LED
																					if (i < _channelStateOn.Length && _channelStateOn [i])
																										BaseGlobals.DrawIcon (g, _channelOnIcon, centerOffset + 8 + i * 23, yOffset + 18, true);
																					else
																					BaseGlobals.DrawIcon (g, _channelOffIcon, centerOffset + 8 + i * 23, yOffset + 18, true);
											}
						} else {
																for (int i = 8; i < _selectedChannel.Length; i++) {
																					_channelRects [i] = new Rectangle (centerOffset + 5 + (i - 8) * 23, yOffset, 24, 37);
																					if (_selectedChannel [i]) {
																										BaseGlobals.FillRectangle (g, off, _channelRects [i], true);
																										BaseGlobals.DrawRectangle (g, groupOn, _channelRects [i], true);
																					}
																					//PORTAL NUMBER
																					int invertOffset = 0;
																					// Two-digit channel numbers (10 and up) are drawn 4
																					// units further left.
																					if (i + 1 >= 10)
																										invertOffset = -4;
																					BaseGlobals.DrawString (g, "" + (i + 1), f, groupOff, centerOffset + 11 + (i - 8) * 23 + invertOffset, yOffset - 1, true);
																					//PORTAL STATE
																					string portalType;
																					if (_sensorInfo.Channels [i].State == Channel.ChannelState.INACTIVE_INVERSION || _sensorInfo.Channels [i].State == Channel.ChannelState.ACTIVE_INVERSION)
																										portalType = SSMCommon.SSMMatrixStrings.STR("N");
																					else if (_sensorInfo.Channels [i].State == Channel.ChannelState.ACTIVE_PRESENCE || _sensorInfo.Channels [i].State == Channel.ChannelState.INACTIVE_PRESENCE)
																										portalType = SSMCommon.SSMMatrixStrings.STR("C");
																					else if (_sensorInfo.Channels [i].State == Channel.ChannelState.ACTIVE_OCCUPANCY || _sensorInfo.Channels [i].State == Channel.ChannelState.INACTIVE_OCCUPANCY)
																										portalType = SSMCommon.SSMMatrixStrings.STR("P");
																					else
																										portalType = "";
																					//PORTAL DETECT (NORMAL, INVERT)
																					invertOffset = 0;
																					if (_sensorInfo.Channels [i].Inverted) {
																										portalType += ",I";
																										invertOffset = -3;
																					}
																					BaseGlobals.DrawString (g, portalType, f2, groupOff, centerOffset + 12 + (i - 8) * 23 + invertOffset, yOffset + 9, true);
																					if (i < _channelStateOn.Length && _channelStateOn [i])
																										BaseGlobals.DrawIcon (g, _channelOnIcon, centerOffset + 8 + (i - 8) * 23, yOffset + 18, true);
																					else
																					BaseGlobals.DrawIcon (g, _channelOffIcon, centerOffset + 8 + (i - 8) * 23, yOffset + 18, true);
											}
						}
							}

							/// <summary>
							/// Paints the stored constrained trackers: single-point ones as 4×4
							/// ellipses, the rest through DrawTrackerComponents. It then paints
							/// unconstrained trackers as green dots, skipping any 140 or more from
							/// the sensor origin. After each group is painted its _new array
							/// becomes the _old array, which the next InvalidateTrackers call
							/// erases.
							/// </summary>
							private void DrawTrackers (Graphics g)
							{
											if (_newConstrainedTrackers != null) {
																Color fill = MatrixColors._TrackerFill;
																Color border = MatrixColors._TrackerBorder;

																for (int i = 0; i < _newConstrainedTrackers.Length; i++) {
																					if (_newConstrainedTrackers [i] != null) {
																										if (_newConstrainedTrackers [i].Points.Length == 1) {
																															FPoint point = TransformLocation (_newConstrainedTrackers [i].Location, 4);
																															BaseGlobals.FillEllipse (g, fill, new Rectangle (point.Point.X, point.Point.Y, 4, 4), false);
																															BaseGlobals.DrawEllipse (g, border, new Rectangle (point.Point.X, point.Point.Y, 4, 4), false);
																										} else
																															DrawTrackerComponents (g, _newConstrainedTrackers [i]);
																					}
																}
											}

											_oldConstrainedTrackers = _newConstrainedTrackers;

											if (_newUnconstrainedTrackers != null) {
																Color outerColor = Color.FromArgb (100, 200, 0);

																for (int i = 0; i < _newUnconstrainedTrackers.Length; i++) {
																					// The distance is measured in sensor coordinates,
																					// where 140 is the beam radius.
																					double r = Math.Sqrt (_newUnconstrainedTrackers [i].Location.X * _newUnconstrainedTrackers [i].Location.X + _newUnconstrainedTrackers [i].Location.Y * _newUnconstrainedTrackers [i].Location.Y);
																					if (r < 140) {
																										Tracks t = new Tracks ();
																										t._point = TransformLocation (_newUnconstrainedTrackers [i].Location, t._size);
																										t._id = _newUnconstrainedTrackers [i].ID;
																										t._color = outerColor;

																										FPoint point = t._point;
																										Rectangle rec = new Rectangle (point.Point.X, point.Point.Y, t._size, t._size);
																										BaseGlobals.FillEllipse (g, t._color, rec, false);
																					}
																}
											}
											_oldUnconstrainedTrackers = _newUnconstrainedTrackers;

							}

							/// <summary>
							/// For each segment between consecutive tracker points, fills the
							/// polygon from GetPolygonAtNode. It then draws the border sidelines of
							/// the previous and the current segment, skipping a sideline when
							/// either end has X of −1 or less.
							/// </summary>
							private void DrawTrackerComponents (Graphics g, Tracker tracker)
							{
											Color fill = MatrixColors._TrackerFill;
											Color border = MatrixColors._TrackerBorder;

											for (int i = 0; i < tracker.Points.Length - 1; i++) {
																FPoint[] points = GetPolygonAtNode (tracker, i).FPoints;
																if (points != null && points.Length != 0) {
																					BaseGlobals.FillPolygon (g, fill, TransformLocation (points), false);

																					Line[] sidelines = null;
																					if (i > 0) {
																										sidelines = GetPolySidelines (tracker, i - 1);
																										if (sidelines != null && sidelines.Length != 0) {
																															for (int h = 0; h < sidelines.Length; h++) {
																																				FPoint pointA = new FPoint (sidelines [h].PointA.X, sidelines [h].PointA.Y);
																																				FPoint pointB = new FPoint (sidelines [h].PointB.X, sidelines [h].PointB.Y);
																																				if (pointA.X > -1 && pointB.X > -1)
																																									BaseGlobals.DrawLine (g, border, new Line (TransformLocation (pointA), TransformLocation (pointB)), true, true, false);
																															}
																										}
																					}
																					sidelines = GetPolySidelines (tracker, i);
																					if (sidelines != null && sidelines.Length != 0) {
																										for (int h = 0; h < sidelines.Length; h++) {
																															FPoint pointA = new FPoint (sidelines [h].PointA.X, sidelines [h].PointA.Y);
																															FPoint pointB = new FPoint (sidelines [h].PointB.X, sidelines [h].PointB.Y);
																															if (pointA.X > -1 && pointB.X > -1)
																																				BaseGlobals.DrawLine (g, border, new Line (TransformLocation (pointA), TransformLocation (pointB)), true, true, false);
																										}
																					}
																}
											}
							}

							/// <summary>
							/// Returns the outline to fill at a tracker node. Interior nodes of a
							/// path with more than two points get a joined polygon built from the
							/// preceding and following perimeter quadrilaterals. Node 0, and any
							/// path of two or fewer points, uses the first perimeter polygon; the
							/// last node uses the last one. A null tracker or an out-of-range node
							/// gives null. Each perimeter polygon is read as a quadrilateral whose
							/// long sides run 0→3 and 1→2.
							/// </summary>
							private Polygon GetPolygonAtNode (Tracker tracker, int node)
							{
											Polygon plg = null;
											if (tracker != null) {
																if (node >= 0 && node < tracker.Points.Length) {
																					if (tracker.Points.Length > 2 && node > 0 && node < tracker.Points.Length - 1) {
																										Polygon preceding = tracker.PerimeterPolygons [node - 1];
																										Polygon following = tracker.PerimeterPolygons [node];
																										ArrayList points = new ArrayList ();
																										FPoint pt = new FPoint ();
																										FPoint[] newPoly = null;
																										FPoint[] ptsA = preceding.FPoints;
																										FPoint[] ptsB = following.FPoints;

																										Line dA = new Line (ptsA [0], ptsA [3]);
																										Line dB = new Line (ptsA [1], ptsA [2]);
																										Line ddA = new Line (ptsB [0], ptsB [3]);
																										Line ddB = new Line (ptsB [1], ptsB [2]);

																										// Equal side slopes mean the path does not bend at
																										// this node, so the joined outline is just the
																										// preceding polygon's start edge plus the following
																										// polygon's end edge.
																										if (dA.Slope == ddA.Slope) {
																															points.Add (ptsA [0]);
																															points.Add (ptsA [1]);
																															points.Add (ptsB [2]);
																															points.Add (ptsB [3]);
																															newPoly = new FPoint[points.Count];
																															for (int i = 0; i < newPoly.Length; i++) {
																																				newPoly [i] = (FPoint)points [i];
																															}
																															return new Polygon (newPoly);
																										}

																										// When the following polygon contains a preceding
																										// side, that side gives way to the crossing between
																										// the preceding start edge and the following side;
																										// otherwise the preceding corner is kept.
																										if (following.Contains (dA)) {
																															dA = new Line (ptsA [0], ptsA [1]);
																															if (dA.Intersection (ddA, ref pt, true)) {
																																				points.Add (pt);
																															}
																						} else {
																															points.Add (ptsA [0]);
																										}
																										if (following.Contains (dB)) {
																															dB = new Line (ptsA [0], ptsA [1]);
																															if (dB.Intersection (ddB, ref pt, true))
																																				points.Add (pt);
																															} else {
																															points.Add (ptsA [1]);
																										}

																										// For the remaining corners each side pair is
																										// intersected. If the crossing lies on either line
																										// it becomes a single corner; otherwise both line
																										// ends are added. The following polygon's end
																										// corners are appended between the two pairs.
																										if (dA.Slope != ddA.Slope) {
																															bool insert = false;
																															dB.Intersection (ddB, ref pt, false);
																															if (preceding.Contains (ddB)) {
																																				insert = true;
																																				ddB = new Line (ptsB [2], ptsB [3]);
																																				ddB.Intersection (dB, ref pt, true);
																															}
																															if (dB.Contains (pt) || ddB.Contains (pt)) {
																																				points.Add (pt);
																															} else {
																																				points.Add (dB.PointB);
																																				points.Add (ddB.PointA);
																															}
																															if (!insert)
																																				points.Add (ptsB [2]);
																															points.Add (ptsB [3]);
																										
																															insert = false;
																															dA.Intersection (ddA, ref pt, false);
																															if (preceding.Contains (ddA)) {
																																				insert = true;
																																				ddA = new Line (ptsB [2], ptsB [3]);
																																				ddA.Intersection (dA, ref pt, true);
																															}
																															if (dA.Contains (pt) || ddA.Contains (pt)) {
																																				points.Add (pt);
																															} else {
																																				points.Add (ddA.PointA);
																																				points.Add (dA.PointB);
																															}
																										}
																										newPoly = new FPoint[points.Count];
																										for (int i = 0; i < newPoly.Length; i++) {
																															newPoly [i] = (FPoint)points [i];
																										}
																										plg = new Polygon (newPoly);
																					} else {
																										if (tracker.Points.Length > 2 && node > 0) {
																															if (node == tracker.Points.Length - 1) {
																																				return tracker.PerimeterPolygons [tracker.PerimeterPolygons.Length - 1];
																															}
																															return tracker.PerimeterPolygons [0];
																										} else {
																															return tracker.PerimeterPolygons [0];
																										}
																					}
																}
											}
											return plg;
							}

							/// <summary>
							/// Only a CANCEL result matters. It runs LoggingSwitchedOff, which
							/// saves and drops the log and restores the heartbeat, then resets the
							/// switch, the elapsed time and the fetcher flag, and closes and
							/// disposes the popup.
							/// </summary>
							void PopupDlgBoxEventNotice (object sender, BaseDlgBox.DlgBoxResult result)
							{
											if (result == BaseDlgBox.DlgBoxResult.CANCEL) {
																LoggingSwitchedOff ();
																SSXDriver.SuspendHeartbeat = false;
																_loggingSwitch.SwitchState = false;
																_loggingSwitch.Refresh ();
																_timer.Change (Timeout.Infinite, Timeout.Infinite);
																_elapsedTime = "00:00:00";
																Invalidate (BaseGlobals.MultiAdjust (_elapsedTimeRect, true, true, true));
																_fetchTrackers.StartLogging = false;
																if (_logger != null)
																					{_logger.Dispose (); _logger = null;}
																BaseFormPopup.Close ();
																_debugPopup.Invalidate ();
																_debugPopup.Dispose ();
																_debugPopup = null;
																Invalidate ();
																Refresh ();
											}
							}

							/// <summary>
							/// Returns the visible long sides of perimeter polygon polyIndex. Sides
							/// 0→3 and 1→2 are trimmed at their start where they cross the previous
							/// polygon and at their end where they cross the next. When the next
							/// polygon neither crosses nor contains a side, a connecting line from
							/// that polygon's corner to the side's end is added. A trimmed side is
							/// kept only if neither neighbour contains it, and null is returned for
							/// a null tracker or when no line remains.
							/// </summary>
							private Line[] GetPolySidelines (Tracker tracker, int polyIndex)
							{
											ArrayList points = new ArrayList ();
											if (tracker != null) {
																if (polyIndex < tracker.PerimeterPolygons.Length) {
																					Polygon ePoly = null;
																					Polygon mPoly = tracker.PerimeterPolygons [polyIndex];
																					Polygon dPoly = null;

																					if (polyIndex > 0)
																										ePoly = tracker.PerimeterPolygons [polyIndex - 1];

																					if (polyIndex + 1 < tracker.PerimeterPolygons.Length)
																										dPoly = tracker.PerimeterPolygons [polyIndex + 1];

																					Line temp = new Line (mPoly.FPoints [0], mPoly.FPoints [3]);
																					Line temp2 = new Line (mPoly.FPoints [1], mPoly.FPoints [2]);
																					FPoint aIntersection = temp.PointA;
																					FPoint bIntersection = temp.PointB;
																					FPoint aIntersection2 = temp2.PointA;
																					FPoint bIntersection2 = temp2.PointB;
																					FPoint[] intPoints = null;
																					if (ePoly != null) {
																										// Intersection returns the number of crossings and
																										// fills intPoints; only the first crossing is used.
																										if (ePoly.Intersection (temp, ref intPoints) > 0) {
																															aIntersection = intPoints [0];
																										}
																										if (ePoly.Intersection (temp2, ref intPoints) > 0) {
																															aIntersection2 = intPoints [0];
																										}
																					}
																					if (dPoly != null) {
																										if (dPoly.Intersection (temp, ref intPoints) > 0) {
																															bIntersection = intPoints [0];
																										} else if (!dPoly.Contains (temp)) {
																															points.Add (new Line (dPoly.FPoints [0], bIntersection));
																										}

																										if (dPoly.Intersection (temp2, ref intPoints) > 0) {
																															bIntersection2 = intPoints [0];
																										} else if (!dPoly.Contains (temp2)) {
																															points.Add (new Line (dPoly.FPoints [1], bIntersection2));
																										}
																					}

																					temp = new Line (aIntersection, bIntersection);
																					temp2 = new Line (aIntersection2, bIntersection2);
																					bool equal = true;
																					if (ePoly != null) {
																					if (ePoly.Contains (temp)) {
																											equal = false;
																					}
																										}
																					if (dPoly != null) {
																					if (dPoly.Contains (temp)) {
																											equal = false;
																					}
																										}
																					bool equal2 = true;
																					if (ePoly != null) {
																					if (ePoly.Contains (temp2)) {
																											equal2 = false;
																					}
																										}
																					if (dPoly != null) {
																					{
																											if (dPoly.Contains (temp2))
																																equal2 = false;
																										}
																										}

																					if (equal)
														{points.Add (new Line (aIntersection, bIntersection));}
																					if (equal2)
																										{points.Add (new Line (aIntersection2, bIntersection2));}

																					if (points.Count > 0) {
																											Line[] plinesNew = new Line[points.Count];
																										for (int i = 0; i < plinesNew.Length; i++) {
																												plinesNew [i] = (Line)points [i];
																										}
																				return plinesNew;
																					}
																} else {
																					Polygon mPoly = tracker.PerimeterPolygons [polyIndex];
																					Line temp = new Line (mPoly.FPoints [0], mPoly.FPoints [3]);
																					Line temp2 = new Line (mPoly.FPoints [1], mPoly.FPoints [2]);
																					return new Line[]{temp, temp2};
																}
											}
											return null;
							}

							/// <summary>
							/// Forwards the switch label's mouse events to the form's label
							/// collection, along with the label's ID.
							/// </summary>
							private void LabelMouseDown (MouseEventArgs e, int uID)
							{
											_labels.LabelMouseDown (e, uID);
							}

							private void LabelMouseUp (MouseEventArgs e, int uID)
							{
											_labels.LabelMouseUp (e, uID);
							}

							/// <summary>
							/// Toggles the top-bar page and sets both buttons' icon index to 0 if
							/// the clicking button shows 0, otherwise to 1, keeping the pair in
							/// step. Only the top bar is invalidated, and DrawChannelLeds lays out
							/// the new page.
							/// </summary>
							private void ShiftTopBarBtnClick (object sender)
							{
											if (_topBarPosition == 0)
																_topBarPosition = 1;
											else
																_topBarPosition = 0;
											if (((IconButton)sender).IconIndex == 0) {
											_shiftTopBarBtn1.IconIndex = 0;
											_shiftTopBarBtn2.IconIndex = 0;
						} else {
											_shiftTopBarBtn1.IconIndex = 1;
											_shiftTopBarBtn2.IconIndex = 1;
						}
											Invalidate (BaseGlobals.MultiAdjust (_topBarRect, true, true, true));
							}

							/// <summary>
							/// Hit-tests the mouse-down point against the scaled LED rectangles,
							/// starting at index 8 on page 1, and stores the first hit in
							/// _channelLedClick. Returns false when no LED was hit, leaving the
							/// previous index in place.
							/// </summary>
							private bool ChannelLedClick (Point pt)
							{
											bool changed = false;
											int limit = 0;
											if (_topBarPosition == 1)
																limit = 8;
											for (int i = limit; i < _channelRects.Length; i++) {
																if (BaseGlobals.MultiAdjust (_channelRects [i], true, true, true).Contains (pt)) {
																					_channelLedClick = i;
																					changed = true;
																					break;
																}
											}
											return changed;
							}

							/// <summary>
							/// Finishes an LED click: if the release lies inside the LED pressed on
							/// mouse-down, that channel's selection flips. Its LED and every
							/// enabled zone are then invalidated, because the set of zones
							/// DrawActiveZones shows follows the selection.
							/// </summary>
							private void ChannelLedClicked (FPoint pt)
							{
											if (_channelLedClick != -1) {
																if (BaseGlobals.MultiAdjust (_channelRects [_channelLedClick], true, true, true).Contains (pt.Point)) {
																					_selectedChannel [_channelLedClick] = !_selectedChannel [_channelLedClick];
																					Invalidate (BaseGlobals.MultiAdjust (_channelRects [_channelLedClick], true, true, true));
																					//invalidate the zones too

																					for (int i = 0; i < _sensorInfo.Zones.Count; i++) {
																										if (_sensorInfo.Zones [i].State != Zone.ZoneState.DISABLED) {
																															Polygon p = new Polygon (TransformLocation (_sensorInfo.Zones [i].Polygon));
																															p = new Polygon (BaseGlobals.MultiAdjust (p.FPoints, true, true, false));
																															Invalidate (new Rectangle ((int)(p.Left - 5), (int)(p.Bottom - 5), (int)(p.Right - p.Left + 10), (int)(p.Top - p.Bottom + 10)));
																										}
																					}
																}
											}
							}

							/// <summary>
							/// Divides each coordinate by ZoomFactor × DpiFactor into a new array;
							/// with a combined factor of 2, (200, 100) becomes (100, 50).
							/// </summary>
							private FPoint[] UnadjustLocation (FPoint[] points)
							{
											FPoint[] plg = new FPoint[points.Length];
											for (int i = 0; i < points.Length; i++) {
																plg [i] = new FPoint (points [i].X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor), points [i].Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
											}
											return plg;
							}

							/// <summary>
							/// Converts a sensor point to a scaled screen point: TransformLocation
							/// first, then MultiAdjust.
							/// </summary>
							private FPoint SensorToScreen (FPoint pt)
							{
											pt = new FPoint (pt.X, pt.Y);
											return BaseGlobals.MultiAdjust (TransformLocation (pt), true, true, false);
							}

							/// <summary>
							/// Only the rectangle's corner is transformed; its width and height
							/// keep their sensor-unit values going into MultiAdjust.
							/// </summary>
							private Rectangle SensorToScreen (Rectangle rect)
							{
											FPoint pt = new FPoint (rect.X, rect.Y);
											pt = TransformLocation (pt);
											return BaseGlobals.MultiAdjust (new Rectangle (pt.Point.X, pt.Point.Y, rect.Width, rect.Height), true, true, false);
							}

							/// <summary>
							/// Overwrites each element of the array it receives and returns that
							/// same array, so the caller's array holds screen points afterwards.
							/// </summary>
							private FPoint[] SensorToScreen (FPoint[] poly)
							{
											for (int i = 0; i < poly.Length; i++) {
																poly [i] = SensorToScreen (poly [i]);
											}
											return poly;
							}

							/// <summary>
							/// Applies the same trimming as the tracker overload to a lane's
							/// perimeter polygons; DrawActiveZones uses it to draw lane edges over
							/// filled zones.
							/// </summary>
							private Line[] GetPolySidelines (Lane lane, int polyIndex)
							{
											ArrayList points = new ArrayList ();
											if (lane != null) {
																if (polyIndex < lane.PerimeterPolygons.Length) {
																					Polygon ePoly = null;
																					Polygon mPoly = lane.PerimeterPolygons [polyIndex];
																					Polygon dPoly = null;

																					if (polyIndex > 0)
																										ePoly = lane.PerimeterPolygons [polyIndex - 1];

																					if (polyIndex + 1 < lane.PerimeterPolygons.Length)
																										dPoly = lane.PerimeterPolygons [polyIndex + 1];

																					Line temp = new Line (mPoly.FPoints [0], mPoly.FPoints [3]);
																					Line temp2 = new Line (mPoly.FPoints [1], mPoly.FPoints [2]);
																					FPoint aIntersection = temp.PointA;
																					FPoint bIntersection = temp.PointB;
																					FPoint aIntersection2 = temp2.PointA;
																					FPoint bIntersection2 = temp2.PointB;
																					FPoint[] intPoints = null;
																					if (ePoly != null) {
																										if (ePoly.Intersection (temp, ref intPoints) > 0) {
																															aIntersection = intPoints [0];
																										}
																										if (ePoly.Intersection (temp2, ref intPoints) > 0) {
																															aIntersection2 = intPoints [0];
																										}
																					}
																					if (dPoly != null) {
																										if (dPoly.Intersection (temp, ref intPoints) > 0) {
																															bIntersection = intPoints [0];
																										} else if (!dPoly.Contains (temp)) {
																															points.Add (new Line (dPoly.FPoints [0], bIntersection));
																										}

																										if (dPoly.Intersection (temp2, ref intPoints) > 0) {
																															bIntersection2 = intPoints [0];
																										} else if (!dPoly.Contains (temp2)) {
																															points.Add (new Line (dPoly.FPoints [1], bIntersection2));
																										}
																					}

																					temp = new Line (aIntersection, bIntersection);
																					temp2 = new Line (aIntersection2, bIntersection2);
																					bool equal = true;
																					if (ePoly != null) {
																					if (ePoly.Contains (temp)) {
																											equal = false;
																					}
																										}
																					if (dPoly != null) {
																					if (dPoly.Contains (temp)) {
																											equal = false;
																					}
																										}
																					bool equal2 = true;
																					if (ePoly != null) {
																					if (ePoly.Contains (temp2)) {
																											equal2 = false;
																					}
																										}
																					if (dPoly != null) {
																					{
																											if (dPoly.Contains (temp2))
																																equal2 = false;
																										}
																										}

																					if (equal)
														{points.Add (new Line (aIntersection, bIntersection));}
																					if (equal2)
																										{points.Add (new Line (aIntersection2, bIntersection2));}

																					if (points.Count > 0) {
																											Line[] plinesNew = new Line[points.Count];
																										for (int i = 0; i < plinesNew.Length; i++) {
																												plinesNew [i] = (Line)points [i];
																										}
																				return plinesNew;
																					}
																} else {
																					Polygon mPoly = lane.PerimeterPolygons [polyIndex];
																					Line temp = new Line (mPoly.FPoints [0], mPoly.FPoints [3]);
																					Line temp2 = new Line (mPoly.FPoints [1], mPoly.FPoints [2]);
																					return new Line[]{temp, temp2};
																}
											}
											return null;
							}

							/// <summary>
							/// Clips a sensor-coordinate segment to the square 0–140 on both axes
							/// that encloses the beam, one edge at a time: left, top, right,
							/// bottom. When both ends lie beyond the same edge, both are pinned to
							/// −1 or 141 on that axis. When only one end does, it is replaced by
							/// the crossing with that edge. Every crossing is taken against the
							/// segment as it was on entry, because temp is built before any
							/// clipping.
							/// </summary>
							private void KeepLineInBeam (ref FPoint ptA, ref FPoint ptB)
							{
											// Edge lines: L (x = 0) and R (x = 140) run
											// vertically, and T (y = 0) and B (y = 140) run
											// horizontally, each drawn 280 long.
											Line L = new Line (new FPoint (0, 0), new FPoint (0, 280));
											Line T = new Line (new FPoint (0, 0), new FPoint (280, 0));
											Line R = new Line (new FPoint (140, 0), new FPoint (140, 280));
											Line B = new Line (new FPoint (0, 140), new FPoint (280, 140));

											Line temp = new Line (ptA, ptB);

											// Example: for (−10, 50) to (30, 50) only the first
											// end is left of x = 0, so it is replaced by the
											// crossing with the left edge at (0, 50).
											if (ptA.X < 0 && ptB.X < 0) {
																ptA.X = -1;
																ptB.X = -1;
											} else if (ptA.X < 0) {
																if (L.Intersection (temp, ref ptA, true)) {

																}
											} else if (ptB.X < 0) {
																// When the second end lies left of x = 0 and the
																// left edge gives no crossing, the top edge is tried
																// instead.
																if (L.Intersection (temp, ref ptB, true)) {

																}
																else {
																					if (T.Intersection (temp, ref ptB, true)) {

																					}
																}
											}

											if (ptA.Y < 0 && ptB.Y < 0) {
																ptA.Y = -1;
																ptB.Y = -1;
											} else if (ptA.Y < 0) {
																if (T.Intersection (temp, ref ptA, true)) {

																}
											} else if (ptB.Y < 0) {
																if (T.Intersection (temp, ref ptB, true)) {

																}
											}

											if (ptA.X > 140 && ptB.X > 140) {
																ptA.X = 141;
																ptB.X = 141;
											} else if (ptA.X > 140) {
																if (R.Intersection (temp, ref ptA, true)) {

																}
											} else if (ptB.X > 140) {
																if (R.Intersection (temp, ref ptB, true)) {

																}
											}

											if (ptA.Y > 140 && ptB.Y > 140) {
																ptA.Y = 141;
																ptB.Y = 141;
											} else if (ptA.Y > 140) {
																if (B.Intersection (temp, ref ptA, true)) {

																}
											} else if (ptB.Y > 140) {
																if (B.Intersection (temp, ref ptB, true)) {

																}
											}
							}
			}
}
