/*
 * Declares the per-instance state of the setup form: image and icon resources, many boolean flags,
 * mouse coordinates, lane, zone, channel and threshold configuration, button, timer and dialog
 * references, and layout rectangles. Only fields appear here, so each field starts at its type's
 * default (false, zero, null or an all-zero struct) until other parts of the partial class assign
 * it. Several configuration fields come in same-typed pairs, such as two Zone[] fields, two
 * Channel[] fields and pairs of doubles, which lets one copy be kept alongside another.
 */
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using Timer = System.Windows.Forms.Timer;

namespace VelroVan
{
    public partial class SetupForm : BaseForm
    {
        private Bitmap _lanesImage;
        /// <summary>
        /// ContextMenu and the MenuItem fields further down come from the older Windows Forms menu
        /// API, not from ContextMenuStrip and ToolStripMenuItem.
        /// </summary>
        private ContextMenu _contextMenu;

        /// <summary>
        /// Every flag in this block starts false, so any flag that must begin true has to be set
        /// before it is first read.
        /// </summary>
        private bool _changesMade;
        private bool _loadFailure;
        private bool _overlayAutoCfg;
        private bool _overlaySavedCfg;
        private bool _overlayThreshold;
        private bool _overlayBlindSpots;        
        private bool _backgroundRetrieved;
        private bool _nodeMoved;
        private bool _popupClosed;
        private bool _sbMoved;
        private bool _undoFlag;
        private bool _zoneDrag;
        /// <summary>
        /// Array fields such as this one are null until allocated; indexing one before that throws
        /// NullReferenceException, and its length is set wherever it is created.
        /// </summary>
        private bool [] _zoneHighlight;
        private bool _saveFlash;
        private bool _drawClickMark;
        private bool _zoomedRegion;
        private bool _firstAdjust;
        private bool _laneClicked;
        private bool _laneMoved;
        private bool _showMeasurements;
        private bool _zonePointDrag;
        private bool _showApproach;
        private bool _plusClicked;
        private bool _minusClicked;
        private bool _dragAllowed;

        private BaseDlgBox.DlgBoxResult _lastDlgResult;

        private Icon _contractOverlayIcon;
        private Icon _expandOverlayIcon;
        private Icon _expandApproachIcon;
        private Icon _redNodeIcon;
        private Icon _blueNodeIcon;
        private Icon _redNodeIconSmall;
        private Icon _blueNodeIconSmall;

        private Icon _clickMark;

        private Icon _blueFlagIcon; 
        private Icon _redFlagIcon;
        private Icon _rulerIcon;
        private Icon _rulerOnIcon;
        private Icon _measurementFlagIcon;
        private Icon _laneBikeIcon;

        /// <summary>
        /// These collections are non-generic ArrayList, so elements are stored as object and must
        /// be cast back when read; a wrong cast fails at run time instead of at compile time.
        /// </summary>
        private ArrayList _thresholdCfg;
        private ArrayList _thresholdPolys;
        private ArrayList _adjustThresholds;
        private ArrayList _thresholdGrid;
        private ArrayList _undoThresholds;

        private int [] _clickXOffset;
        private int [] _clickYOffset;

        private int _currentTab;
        private int _zonePoint;

        private int _flagClick;

        private int _lanesX;
        private int _lanesY;

        private int _mouseDownX;
        private int _mouseDownY;
        private int _mouseMoveX;
        private int _mouseMoveY;

        private int _topZone;

        private int _connectionLost;
        private int _sensorLocation;
        private int _timerTicks;
        private int _zoneClicked;

        private double _sensorHeight;
        private int _prevHeartbeatInterval;

        private int _topBarPosition;

        private LaneList _savedLaneList;
        private LaneList _editLaneList;
        private LaneList _undoLaneList;
        private LaneList _autoLaneList;

        /// <summary>
        /// Point, like the Rectangle fields below, is a value type: it starts as (0, 0), and
        /// assigning it copies the value rather than sharing it.
        /// </summary>
        private Point _clickPoint;

        /// <summary>
        /// These FPoint fields have no initializers, so whether they start as null or as a zero
        /// value depends on whether FPoint is a class or a struct.
        /// </summary>
        private FPoint _nodeMouseOffset;
        private FPoint _groundZero;
        private FPoint _blueFlag;

        #region Buttons

        private IconButton _backBtn;    
        private IconButton _eraseBtn;
        private IconButton _expandContractBtn;
        private IconButton _moveSensorBtn;
        private IconButton _pausePlayBtn;
        private IconButton _restartBtn;
        private IconButton _saveBtn;
        private IconButton _thresholdsBtn;
        private IconButton _undoBtn;
        private IconButton _zoneBtn;
        private IconButton _channelsBtn;
        private IconButton _channelBtn;
        private IconButton _outputSettingsBtn;
        private IconButton _placeAutoZonesBtn;
        private IconButton _verifyChannelsBtn;
        private IconButton _shiftTopBarBtn1;
        private IconButton _shiftTopBarBtn2;
        private IconButton _helpBtn;
        #endregion

        #region Timers

        /// <summary>
        /// A Windows Forms timer does nothing until Enabled is set or Start is called, and its
        /// Interval must be positive before it is started.
        /// </summary>
        private Timer _mouseDownTimer;
        private Timer _trackerTimer;
        private Timer _channelTimer;
        private Timer _autoLaneTimer;
        private Timer _autoZoneTimer;
        #endregion

        #region Dialogs
        private PopupForm _thresholdPopupForm;
        private ThresholdZoomDlg _thresholdZoomDlg;
        private ThresholdAdjustDlg _thresholdAdjustDlg;
        private LaneOptionsDlg _laneOptionsDlg;
        private NodeOptionsDlg _nodeOptionsDlg;
        private ChannelMapDlg _channelMapDlg;
        private OutputSettingsDlg _outputSettingsDlg;
        private ChannelOutputSettingsDlg _channelOutputSettingsDlg;
        private ChannelDlg _channelDlg;
        private ZoneDlg _zoneDlg;
        private ChannelPropsDlg _channelPropsDlg;
        private ToolbarDlg _toolbarDlg;
        private ThresholdOptionsDlg _thresholdOptionsDlg;
        private RestartRebootDlg _restartRebootDlg;
        private ChannelVerifyDlg _verifyChannelsDlg;
        private AddAutoZonesDlg _autoZonesDlg;
        private HelpDlg _helpDlg;
        private PhaseMappingDlg _phaseMapDlg;
        private ZoneTemplateDlg _zoneTemplateDlg;
        #endregion

        private int[] _activeZoneIndex;

        private Point _zonePopupLoc;

        private bool _paused;
        private bool _initPaused;        
        private bool [] _selectedChannel;

        private int _channelLedClick;
        private Icon _channelOffIcon;
        private Icon _channelOnIcon;
        private bool [] _channelStateOn;

        private bool _showZoneLabels;
        private MenuItem _zoneLabelsCMenu;
        private MenuItem _backgroundCMenu;
        private MenuItem _refreshBackgroundCMenu;
        private MenuItem _resetBackgroundCMenu;
        private Zone[] _zoneCfg;

        private Zone[] _undoZones;
        
        private Channel[] _channelCfg;
        private Channel[] _undoChannels;

        #region Layout variables
        /// <summary>
        /// Unassigned Rectangle fields equal Rectangle.Empty, whose width and height are zero, so
        /// Contains on one is always false and a hit test against a layout area that was never set
        /// never succeeds.
        /// </summary>
        private Rectangle _oldLocation;
        private Rectangle _newLocation;
        private Rectangle _savedOverlayRect;
        private Rectangle _autoOverlayRect;
        private Rectangle _tab1Rect;
        private Rectangle _tab2Rect;
        private Rectangle _tab3Rect;
        private Rectangle _clientRect;
        private Rectangle _zoneHomeBounds;
        private Polygon[] _zoneBounds;
        private Rectangle[] _channelRects;
        private Rectangle _prevLaneRect;
        private Rectangle _regionRect;
        private Rectangle _redFlagRect;
        private Rectangle _blueFlagRect;
        private Rectangle[] _zoneMeasureRects;
        private Rectangle _zoneFlagMeasureRect;
        private Rectangle _zoneLineMeasureRect;
        private Rectangle[] _measurementFlagRect;
        private Rectangle _lineMeasureRect;
        private Rectangle _measureTextRect;
        private Rectangle _approachRect;
        private Rectangle _fullApproachRect;
        private Rectangle _plusZoneRect;
        private Rectangle _minusZoneRect;
        private Rectangle _topBarRect;
        private Polygon _beamPoly;
        private Polygon _perimeterPoly;
        #endregion
        private int _zoneNumber;        

        private FetchSensorData _fetchTrackers;
        private FetchSensorData _fetchAutoLanes;
        private FetchSensorData _fetchChannels;
        private Tracker[] _oldTrackers;
        private Tracker[] _newTrackers;
        private ArrayList _tracks;
        private int _fCount;
        private int _trackType;
        private bool _trackClick;

        private double _minPulseWidth;
        private double _undoMinPulseWidth;

        private double _pulsedChanPulseWidth;
        private double _undoPulsedChanPulseWidth;

        private Polygon _directionPoly1;
        private Polygon _directionPoly2;
        private Rectangle _directionRect1;
        private Rectangle _directionRect2;
        private bool _direction1Click;
        private bool _direction2Click;

        private bool _saveOnClose;
        private FPoint[] _lastValidZoneLocation;

        private ArrayList _thresholdSelection;        

        /// <summary>
        /// Declared outside the Timers region, this field still resolves through the alias to a
        /// Windows Forms timer.
        /// </summary>
        private Timer _timer;

        private SSMBaseLabel _parkedZoneLabel;

        private SSMBaseLabel _tab1Lbl;
        private SSMBaseLabel _tab2Lbl;
        private SSMBaseLabel _tab3Lbl;
        private SSMBaseLabel _clearTracksLbl;
        private SSMBaseLabel _savedCfgLbl;
        private SSMBaseLabel _autoCfgLbl;
        private SSMBaseLabel _unitsLbl;

        private bool _fetchThresholds;

        /// <summary>
        /// Const ints are compile-time values inlined at each use, so any other assembly that reads
        /// them keeps the old value until it is recompiled.
        /// </summary>
        private const int COUNTING_ZONE_WIDTH = 2;
        private const int NON_COUNTING_ZONE_WIDTH = 20;
        private const int NON_COUNTING_ZONE_WIDTH_SMALL = 3;

        
        private DebugPopup _thresholdPopup;

        /// <summary>
        /// A Thread does nothing until Start is called, and Start may be called only once per
        /// instance; a second call throws ThreadStateException, so running the work again needs a
        /// new Thread object.
        /// </summary>
        private Thread _thresholdsThread;
        private bool _killThresholdThread;

        private System.Windows.Forms.Form _parentForm;        

        private string _selectedZoneTemplate;

        /// <summary>
        /// A jagged array: the outer array and each inner float[] row are allocated separately, so
        /// rows may differ in length and any row can be null.
        /// </summary>
        private float[][] _histMode;
        /// <summary>
        /// Unlike every other member here, this is const, which makes it implicitly static and
        /// shared by all SetupForm instances; it cannot be changed at run time.
        /// </summary>
        private const float _initMinThresh = 63.0f;       
    }
}
