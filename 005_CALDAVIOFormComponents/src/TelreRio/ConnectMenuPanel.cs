/*
 * Lets the user choose a channel (a serial port, a network address or a folder of virtual sensor
 * files), search it for sensors, and connect to one of them. Worker threads (SearchComports,
 * Search, QuickAddDevices) report each sensor they find to AddSensorInfoMethod on the UI thread.
 * That method fills a separate sensor list for each channel and the three-column list view. A
 * final call marked finished closes the search, reports the count, and may resolve RF channel
 * conflicts or connect automatically. Connecting copies the panel's settings into
 * SSMXProtocol.TelreRio, opens the port through SSXDriver, broadcasts a StopPushMsg and confirms
 * the chosen ID with a SerialNumberGetMsg. The ConnectionType and ConnectionState setters, with
 * LoadControls and EnableInputs, decide which inputs, labels and channel images are visible or
 * enabled.
 */
namespace TelreRio {
    
    using System;
    using System.Threading;
    using System.Drawing;
    using System.Windows.Forms;
    using System.IO;
    using System.IO.Ports;
    using System.IO.Pipes;
    using System.Collections;
    using System.Collections.Generic;
    using LorvoRa;
    using SSMCommon;
    using SSMXProtocol;
    using wxInfo = WxCommunication;

    /// <summary>
    /// The constructor only creates the child controls and wires their events; LoadControls adds
    /// them to the panel and creates _timeoutBox and _tcpPortBox. So LoadControls must run, through
    /// Zoom or a ConnectionState change, before GetCommunicationSettings, EnableInputs or IpPort's
    /// getter are used, because those dereference the two boxes.
    /// </summary>
    public class ConnectMenuPanel : TextImagePanel {
        /// <summary>
        /// Item 0 of this combo is STR("Search") and the port names follow it, sorted by
        /// RetrieveCOMPortsFromRegistry. While that first item is showing, SearchCommPorts is true
        /// and a search tries every listed port.
        /// </summary>
        public SSMBaseComboBox _portCombo;
        /// <summary>
        /// Serial and network share one timeout box; TimeoutValueChange copies its first field into
        /// _serialTimeout or _ipTimeout, depending on ConnectionType at the moment of the change.
        /// </summary>
        IncDecBox _timeoutBox;
        SSMBaseTextBox _ipAddrBox;
        IncDecBox _tcpPortBox;
        BrowseCtrl _virtualBrowse;
        /// <summary>
        /// False until LoadControls has built every control, string item and image. Zoom clears it
        /// so that the next LoadControls rebuilds them at the new scale instead of only toggling
        /// their visibility.
        /// </summary>
        bool _loaded;
        /// <summary>
        /// Rows are appended in the same order as the current channel's list in Sensors, so a row
        /// index doubles as an index into Sensors. In virtual mode one extra trailing "&lt; new...
        /// &gt;" row may follow the sensors.
        /// </summary>
        SSMBaseListView _deviceView;
        public Button _connectBtn;
        Button _searchCancelBtn;
        SSMBaseRadioButton _fullSearchBtn;
        SSMBaseRadioButton _quickSearchBtn;

        /// <summary>
        /// Called with finished false for each sensor found and once more with finished true (or a
        /// null sensor) to close the search; AddSensorInfoMethod handles both.
        /// </summary>
        public delegate void AddSensorInfo (SensorInfo sensorInfo, bool finished);

        /// <summary>
        /// These private delegates exist so that worker threads can pass work to the UI thread
        /// through Invoke.
        /// </summary>
        private delegate
        void CancelDelegate ();
        private delegate void
        ConnectionDelegate (CommStatus connectionState);
        private delegate
        void EnableInputDelegate (bool enable);
        private delegate
        void InvokeDelegate (string text);

        /// <summary>
        /// The worker started by the last search; CancelSearch joins it before resetting the UI.
        /// </summary>
        Thread _searchThread;
        /// <summary>
        /// Set only while a SearchThread is running, so CancelSearch can stop it. It is reset to
        /// null once Run returns.
        /// </summary>
        SearchThread _search;
        /// <summary>
        /// The three lists persist when the channel changes, so switching back redisplays earlier
        /// results without a new search. Sensors returns whichever list belongs to ConnectionType.
        /// </summary>
        List<SensorInfo> _serialDevices;
        List<SensorInfo> _networkDevices;
        List<SensorInfo> _virtualDevices;
        CommStatus _connectionState;
        wxInfo.CommType _connectionType;
        StatusView _statusView;
        /// <summary>
        /// Last status text for each channel; the StatusMessage setter stores into the slot for the
        /// current ConnectionType and the ConnectionType setter restores it.
        /// </summary>
        string _serialStatusMessage;
        string _networkStatusMessage;
        string _virtualStatusMessage;
        /// <summary>
        /// Timeout values kept per channel, seeded from the global settings and written back by
        /// GetCommunicationSettings.
        /// </summary>
        int _ipTimeout;
        int _serialTimeout;

        public NewVirtualSensorDlg _newVirtualSensorDlg;
        /// <summary>
        /// The row clicked last. A second click on the same row opens the sensor info popup; -1
        /// means no earlier click.
        /// </summary>
        int _prevRowSelected;
        /// <summary>
        /// The row chosen on each channel; a search start resets the matching one to -1.
        /// </summary>
        int _serialRowSelected;
        int _networkRowSelected;
        int _virtualRowSelected;

        public SensorInfoDlg _sensorInfoDlg;

        /// <summary>
        /// Read by worker threads while the UI thread or the cancel thread sets it, so every access
        /// goes through the locked KillSearchThread property.
        /// </summary>
        bool _killSearchThread;
        private readonly object _killSearchLocker = new object ();
        /// <summary>
        /// Set by QuickStart. When the search finishes, it skips the RF conflict check and lets the
        /// finished handler select row 0 and connect by itself.
        /// </summary>
        bool _quickStart;
        /// <summary>
        /// UpdateDeviceView is static, so it reaches the list view through _deviceViewRef; each new
        /// panel overwrites that reference, and the lock serializes callers of UpdateDeviceView.
        /// </summary>
        static readonly object _deviceViewLocker = new object ();
        static SSMBaseListView _deviceViewRef;
        /// <summary>
        /// Cleared before a scan of all serial ports and set in SearchComports' finally block.
        /// Until it is true, AddSensorInfoMethod ignores any finished call during that scan, so a
        /// single port finishing cannot close the whole search.
        /// </summary>
        bool _searchCommPortsFinished;
        bool _showIpAddress;
        /// <summary>
        /// Set when CheckForValidVirtualPath replaced the stored folder. Together with
        /// _firstVirtualSearch it starts one automatic VirtualSearch at the end of the first full
        /// build in virtual mode.
        /// </summary>
        bool _virtualPathChange;
        /// <summary>
        /// Filled by CheckForValidVirtualPath. The "&lt; new... &gt;" row and
        /// CreateNewVirtualSensor compare the current folder with these paths and refuse new
        /// sensors there.
        /// </summary>
        string _protectedVirtualDirectory;
        string _rootObdelinDirectory;
        bool _firstVirtualSearch;
        /// <summary>
        /// Points at AddSensorInfoMethod; QuickAddDevices posts to it with BeginInvoke from its
        /// worker thread.
        /// </summary>
        public AddSensorInfo addSensorDelegate;

        public ConnectMenuPanel (Form form) {
            UseRefPt = true;
            Rect = new Rectangle (9, 5, 218, 259);
            Parent = form;
            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb (85, 85, 85);
            CropBackgroundImage = true;
            BackgroundImageEnabled = BackgroundImageType.Disabled;
            ShowBackgroundImage = true;
            BackgroundFillMouseDown = Color.FromArgb (234, 171, 0);
            Clickable = false;

            // The image items built in LoadControls are named "Serial", "Cloud" and "Virtual"; a
            // click on one of them reaches ConnectMenuImageItemClicked, which switches channel.
            PanelImageItemMouseDown += new PanelImageItemEvent (ConnectImageItemMouseDown);
            PanelImageItemMouseUp += new PanelImageItemEvent (ConnectImageItemMouseUp);
            PanelImageItemClick += new PanelImageItemEvent (ConnectMenuImageItemClicked);

            _showIpAddress = true;
            _loaded = false;
            _deviceView = new SSMBaseListView ();
            _deviceView.RowBackColors.Add (Color.SeaShell);
            _deviceView.RowBackColors.Add (Color.PowderBlue);
            _deviceView.EmptyFieldSortString = "";
            _deviceView.DownClick += new SSMBaseListView.ListViewClickEvent (DeviceViewRowClick);
            AddAutoViewColumns (_deviceView);
            // The static reference lets UpdateDeviceView, which has no instance, edit this list
            // view's rows.
            _deviceViewRef = _deviceView;

            _statusView = new StatusView ();

            _connectBtn = new Button ();
            _connectBtn.Enabled = false;
            _searchCancelBtn = new Button ();
            _fullSearchBtn = new SSMBaseRadioButton (1);
            _quickSearchBtn = new SSMBaseRadioButton (2);
            _portCombo = new SSMBaseComboBox ();
            _ipAddrBox = new SSMBaseTextBox ();
            _virtualBrowse = new BrowseCtrl (true);

            _connectBtn.Text = SSMMatrixStrings.STR ("Connect");
            _searchCancelBtn.Text = SSMMatrixStrings.STR ("Search");

            // All three per-channel slots start with the same prompt, so whichever channel is
            // shown first displays it.
            StatusMessage = _serialStatusMessage =
                                _networkStatusMessage = _virtualStatusMessage = SSMMatrixStrings.STR ("Press 'Search' to discover sensors.");
            addSensorDelegate = new AddSensorInfo (this.AddSensorInfoMethod);
            _serialDevices = new List<SensorInfo> ();
            _networkDevices = new List<SensorInfo> ();
            _virtualDevices = new List<SensorInfo> ();
            // The timeouts are copied from the global settings once here; later edits live in
            // these fields until GetCommunicationSettings writes them back.
            _ipTimeout = SSMXProtocol.TelreRio.IpTimeout;
            _serialTimeout = SSMXProtocol.TelreRio.SerialTimeout;
            // -1 everywhere means no row has been chosen yet, so the first click on any row is not
            // treated as a repeat click.
            _prevRowSelected = -1;
            _serialRowSelected = -1;
            _networkRowSelected = -1;
            _virtualRowSelected = -1;

            _connectBtn.Click += new EventHandler (ConnectBtnClick);
            _searchCancelBtn.Click += new EventHandler (SearchBtnClick);

            _fullSearchBtn.Click += new EventHandler (SearchRadioButtonsClick);
            _fullSearchBtn.LabelMouseDown += new SSMBaseRadioButton.RadioButtonEvent (RadioBtnMouseDown);
            _fullSearchBtn.LabelMouseUp += new SSMBaseRadioButton.RadioButtonEvent (RadioBtnMouseUp);
            _quickSearchBtn.Click += new EventHandler (SearchRadioButtonsClick);
            _quickSearchBtn.LabelMouseDown += new SSMBaseRadioButton.RadioButtonEvent (RadioBtnMouseDown);
            _quickSearchBtn.LabelMouseUp += new SSMBaseRadioButton.RadioButtonEvent (RadioBtnMouseUp);

            _portCombo.ComboBoxFocused += new SSMBaseComboBox.SSMBaseComboEvent (PortComboFocused);
            _virtualBrowse.BrowseDialogResults += new BrowseCtrl.BrowseCtrlEvent (VirtualBrowseNewDialogResults);

            // The protected and root paths stay empty until LoadControls calls
            // CheckForValidVirtualPath; until then the string comparisons that use them match
            // nothing useful.
            _virtualPathChange = false;
            _firstVirtualSearch = true;
            _protectedVirtualDirectory = "";
            _rootObdelinDirectory = "";
        }

        /// <summary>
        /// Raised after a successful connect, when the button already reads Disconnect, and on
        /// disconnect, when it already reads Connect. In the disconnect branch this panel neither
        /// closes the port nor changes ConnectionState.
        /// </summary>
        public event PanelEvent ConnectClick;
        public event PanelImageItemEvent SerialClick;
        public event PanelImageItemEvent CloudClick;
        public event PanelImageItemEvent VirtualClick;
        public event EventHandler VirtualSensorFilenameChanged;

        /// <summary>
        /// Changing the channel clears the list view and refills it from that channel's stored list
        /// without searching again. Setting the current value does nothing.
        /// </summary>
        public wxInfo.CommType ConnectionType {
            get { return _connectionType; }
            set {
                if (value != ConnectionType) {
                    _deviceView.ClearAll ();
                    _deviceView.Refresh ();
                    // The field is assigned before the branches, because they read ConnectionType
                    // and the StatusMessage setter picks its storage slot by it; each branch
                    // therefore writes the restored message back into its own slot.
                    _connectionType = value;

                    if (ConnectionType == wxInfo.CommType.serial) {
                        for (int i = 0; i < _serialDevices.Count; i++) {
                            AddSensor (_serialDevices [i]);
                        }
                        _prevRowSelected = -1;
                        StatusMessage = _serialStatusMessage;
                    } else if (ConnectionType == wxInfo.CommType.network) {
                        for (int i = 0; i < _networkDevices.Count; i++) {
                            AddSensor (_networkDevices [i]);
                        }
                        _prevRowSelected = -1;
                        StatusMessage = _networkStatusMessage;
                    } else {
                        for (int i = 0; i < _virtualDevices.Count; i++) {
                            AddSensor (_virtualDevices [i]);
                        }
                        // The "< new... >" row is added only when the folder already holds at
                        // least one sensor; with two sensors the rows are 0, 1 and the new-row
                        // entry at index 2.
                        if (_virtualDevices.Count > 0) {
                            string[] strings = new string[3];
                            strings [0] = SSMMatrixStrings.STR ("< new... >");
                            _deviceView.AddRow (strings);
                        }
                        _prevRowSelected = -1;
                        StatusMessage = _virtualStatusMessage;
                    }

                    // The list view has been cleared, so nothing is selected and Connect stays off
                    // until DeviceRow receives a valid row.
                    _connectBtn.Enabled = false;
                    _deviceView.Refresh ();
                }
            }
        }
        /// <summary>
        /// The new value is stored before anything else, so that LoadControls and EnableInputs see
        /// it. Nothing happens unless the value actually changes.
        /// </summary>
        public CommStatus ConnectionState {
            get { return _connectionState; }
            set {
                CommStatus presentConnectionState = _connectionState;
                _connectionState = value;

                if (presentConnectionState != value) {
                    // On the first change this builds all controls; after that it only shows,
                    // hides, enables or disables them for the current channel and state.
                    LoadControls (ConnectionType);

                    if (ConnectionState != CommStatus.Closed) {
                        EnableInputs (false);
                    } else {
                        EnableInputs (true);
                    }

                    StringPanelItem item = (StringPanelItem)Strings [0];
                    Strings [0] = item;

                    // Only the rectangle of an image whose state changed is invalidated, and the
                    // flag is cleared again for the next image.
                    bool invalidate = false;
                    ImagePanelItem imageItem = new ImagePanelItem ();
                    for (int i = 0; i < Images.Count; i++) {
                        imageItem = (ImagePanelItem)Images [i];
                        // A channel image stays usable when the connection is Closed or when it is
                        // the active channel. The others are disabled while a search or connection
                        // is Opening or Open, so the user cannot switch channel in the middle of
                        // it.
                        if (imageItem.Name == "Serial") {
                            if (ConnectionState == CommStatus.Closed || ConnectionType == wxInfo.CommType.serial) {
                                if (imageItem.State != ItemState.MouseUp) {
                                    imageItem.State = ItemState.MouseUp;
                                    invalidate = true;
                                }
                            } else {
                                if (imageItem.State != ItemState.Disabled) {
                                    imageItem.State = ItemState.Disabled;
                                    invalidate = true;
                                }
                            }
                        } else if (imageItem.Name == "Cloud") {
                            if (ConnectionState == CommStatus.Closed || ConnectionType == wxInfo.CommType.network) {
                                if (imageItem.State != ItemState.MouseUp) {
                                    imageItem.State = ItemState.MouseUp;
                                    invalidate = true;
                                }
                            } else {
                                if (imageItem.State != ItemState.Disabled) {
                                    imageItem.State = ItemState.Disabled;
                                    invalidate = true;
                                }
                            }
                        } else if (imageItem.Name == "Virtual") {
                            if (ConnectionState == CommStatus.Closed || ConnectionType == wxInfo.CommType.virtual_sensor) {
                                if (imageItem.State != ItemState.MouseUp) {
                                    imageItem.State = ItemState.MouseUp;
                                    invalidate = true;
                                }
                            } else {
                                if (imageItem.State != ItemState.Disabled) {
                                    imageItem.State = ItemState.Disabled;
                                    invalidate = true;
                                }
                            }
                        }

                        if (invalidate) {
                            Images [i] = imageItem;
                            Invalidate (((ImagePanelItem)Images [i]).GetImageRect ());
                            invalidate = false;
                        }
                    }

                    ((BaseForm)Parent).Refresh ();
                }
            }
        }
        /// <summary>
        /// Returns the text of the selected combo item; index 0 is the STR("Search") entry rather
        /// than a port name.
        /// </summary>
        public string ComPort {
            get {
                return _portCombo.GetItemText (_portCombo.Items [_portCombo.SelectedIndex]);
            }
        }

        /// <summary>
        /// The getter reads the status view. The setter also stores the text in the slot of the
        /// current ConnectionType, so it can be restored when the user switches back.
        /// </summary>
        public string StatusMessage {
            get {
                return _statusView.Message;
            }
            set {
                if (ConnectionType == wxInfo.CommType.serial) {
                    _serialStatusMessage = value;
                } else if (ConnectionType == wxInfo.CommType.network) {
                    _networkStatusMessage = value;
                } else {
                    _virtualStatusMessage = value;
                }

                _statusView.Message = value;
            }
        }
        public string IpAddress {
            get {
                return _ipAddrBox.Text;
            }
            set {
                _ipAddrBox.Text = value;
                Refresh ();
            }
        }
        /// <summary>
        /// Reads the first field of the port box. Before LoadControls has created the box it is
        /// null, and the empty catch in the setter absorbs the resulting exception.
        /// </summary>
        public int IpPort {
            get {
                return _tcpPortBox.FieldValues [0];
            }
            set {
                try {
                    _tcpPortBox.Text = value.ToString ();
                } catch {
                }
                Refresh ();
            }
        }
        /// <summary>
        /// Only stored here. LoadControls reads it to decide whether the address box, the port box
        /// and their labels are shown, and forces it to true when network mode is reloaded.
        /// </summary>
        public bool ShowIpAddress {
            get {
                return _showIpAddress;
            }
            set {
                _showIpAddress = value;
            }
        }
        /// <summary>
        /// Fed by list view row clicks. Any value from 0 to Sensors.Count counts as a selection;
        /// Sensors.Count itself is accepted so the trailing "&lt; new... &gt;" row can be picked.
        /// Two virtual sensors plus that row give a valid range of 0 to 2.
        /// </summary>
        public int DeviceRow {
            set {
                // Negative values, or values past the new-row index, clear the selection state.
                // The hint tells the user to pick a row or to search, depending on whether the
                // current channel has any sensors.
                if (value > Sensors.Count || value < 0) {
                    if (Sensors.Count > 0) {
                        StatusMessage = SSMMatrixStrings.STR ("Select a sensor or press 'Search'.");
                    } else {
                        StatusMessage = SSMMatrixStrings.STR ("Press 'Search' to discover sensors.");
                    }
                    _connectBtn.Enabled = false;
                } else {
                    _connectBtn.Enabled = true;
                    try {
                        // This check uses the global CommunicationType, which
                        // GetCommunicationSettings and LoadControls keep equal to the panel's
                        // channel. Choosing the "< new... >" row opens the creation dialog and
                        // keeps Connect disabled.
                        if (SSMXProtocol.TelreRio.CommunicationType == wxInfo.CommType.virtual_sensor &&
                        (string)_deviceView.Columns [0] ._strings [value] == SSMMatrixStrings.STR ("< new... >") ) {
                            _connectBtn.Enabled = false;
                            CreateNewVirtualSensor ();
                        } else if (_prevRowSelected == value) {
                            ShowSensorInfoPopup ((int)_deviceView.RowSelected, Sensors);
                        }

                        StatusMessage = SSMMatrixStrings.STR ("Press 'Connect' to establish connection.");
                    } catch (ArgumentOutOfRangeException) {

                    }
                }

                // Recorded for every value, including -1, so the next click is compared against
                // this one when detecting a repeat click.
                _prevRowSelected = value;
                if (ConnectionType == wxInfo.CommType.serial) {
                    _serialRowSelected = value;
                } else if (ConnectionType == wxInfo.CommType.network) {
                    _networkRowSelected = value;
                } else if (ConnectionType == wxInfo.CommType.virtual_sensor) {
                    _virtualRowSelected = value;
                }
                _deviceView.RowSelected = value;
            }
        }
        /// <summary>
        /// Locking on a private object makes each read and write of the flag atomic with respect to
        /// the others across the UI, worker and cancel threads.
        /// </summary>
        private bool KillSearchThread {
            get {
                lock (_killSearchLocker) {
                    return _killSearchThread;
                }
            }
            set {
                lock (_killSearchLocker) {
                    _killSearchThread = value;
                }
            }
        }
        /// <summary>
        /// True while the combo shows the STR("Search") entry, meaning "try every port" instead of
        /// one named port.
        /// </summary>
        private bool SearchCommPorts {
            get {
                return _portCombo.Text == SSMMatrixStrings.STR ("Search");
            }
        }
        public int DestID {
            get;
            set;
        }
        public int DestNet {
            get;
            set;
        }
        /// <summary>
        /// Returns the list object itself, not a copy; any channel other than serial or network
        /// uses the virtual list.
        /// </summary>
        public List<SensorInfo> Sensors {
            get {
                if (ConnectionType == wxInfo.CommType.serial) {
                    return _serialDevices;
                } else if (ConnectionType == wxInfo.CommType.network) {
                    return _networkDevices;
                } else {
                    return _virtualDevices;
                }
            }
        }

        protected override void OnMouseDown (MouseEventArgs e) {
            base.OnMouseDown (e);
        }

        protected override void OnMouseUp (MouseEventArgs e) {
            base.OnMouseUp (e);
        }

        /// <summary>
        /// Left empty so that the background is painted only into _bitmap by OnPaint, not
        /// separately onto the screen.
        /// </summary>
        protected override void OnPaintBackground (PaintEventArgs e) {
            //remove background color
        }

        /// <summary>
        /// Paints everything into the inherited _bitmap: the base background first, then a dark
        /// fill behind the active channel's image, then a strip in the container colour, then the
        /// base paint. Finally it copies the clipped region to the screen.
        /// </summary>
        protected override void OnPaint (PaintEventArgs e) {
            Graphics g = Graphics.FromImage (_bitmap);
            PaintEventArgs paintEventArgs = new PaintEventArgs (g, e.ClipRectangle);
            base.OnPaintBackground (paintEventArgs);

            // Starts as "Serial" so an unknown channel value still highlights an image.
            string name = "Serial";
            switch (ConnectionType) {
            case wxInfo.CommType.serial:
                name = "Serial";
                break;
            case wxInfo.CommType.network:
                name = "Cloud";
                break;
            case wxInfo.CommType.virtual_sensor:
                name = "Virtual";
                break;
            default:
                break;
            }

            for (int i = 0; i < Images.Count; i++) {
                ImagePanelItem item = (ImagePanelItem)Images [i];
                if (item != null && item.Name == name) {
                    // draw correct background    
                    g.FillRectangle (new SolidBrush (Color.FromArgb (80, 80, 80)), item.GetImageRect ());
                    break;
                }
            }

            //overlay backcolor rectangle over the image and strings when in sub menu
            g.FillRectangle (new SolidBrush (MatrixColors._ContainerBackground), BaseGlobals.MultiAdjust (1, 229, 216, 28, true, true, false));

            base.OnPaint (paintEventArgs);
            // Source and destination are both the clip rectangle, so only the invalidated part of
            // the buffer is copied to the screen.
            e.Graphics.DrawImage (_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose ();
        }

        /// <summary>
        /// Saves the settings, then forces a full rebuild so that fonts and bounds are recomputed
        /// for the new zoom. Inputs are enabled only while no connection is open or opening.
        /// </summary>
        public override void Zoom () {
            SSMXProtocol.TelreRio.SaveSettingsToRegistry ();
            _prevRowSelected = -1;
            _loaded = false;
            LoadControls (ConnectionType);
            if (ConnectionState != CommStatus.Closed) {
                EnableInputs (false);
            } else {
                // The selection is cleared only when the connection is Closed, so an open
                // connection keeps its sensor's row highlighted.
                _deviceView.RowSelected = -1;
                EnableInputs (true);
            }
            base.Zoom ();
        }

        private void ConnectImageItemMouseDown (string name, int index) {

        }

        private void ConnectImageItemMouseUp (string name, int index) {

        }

        private void SubPanelMouseDown (object sender, MouseEventArgs e) {
        }
        private void SubPanelMouseUp (object sender, MouseEventArgs e) {
        }

        private void AutoViewDownClick (object sender, int column, int row, ArrayList details, MouseButtons button) {

        }

        /// <summary>
        /// The button's text decides what a click means: Connect runs the full connection sequence
        /// below, anything else is handled as a disconnect. SensorInfoDlgConnectBtnClick and the
        /// quick-start path also call this with null arguments.
        /// </summary>
        public void ConnectBtnClick (object sender, EventArgs e) {
            if (_connectBtn.Text == SSMMatrixStrings.STR ("Connect")) {
                GetCommunicationSettings ();
                // If the chosen ID is not found in Sensors, index stays 0 and the first sensor's
                // port is used.
                int index = 0;
                try {
                    // Column 0 holds the ID as text. With no row selected (-1) this lookup throws
                    // ArgumentOutOfRangeException, which the outer catch absorbs, so the click has
                    // no effect.
                    int id = Convert.ToInt32 ((string)_deviceView.Columns [0] ._strings [(int)_deviceView.RowSelected]);

                    //try to connect
                    if (ConnectionType == wxInfo.CommType.serial && SearchCommPorts) {
                        for (int i = 0; i < Sensors.Count; i++) {
                            if (id == Sensors [i].ID) {
                                index = i;
                                break;
                            }
                        }
                        SSMXProtocol.TelreRio.SerialPortName = Sensors [index].CommPort;
                    }

                    // A return value of 1 counts as success; any other value leads to the failure
                    // messages further down.
                    if (SSXDriver.OpenPort () == 1) {

                        _connectBtn.Enabled = false;
                        ConnectionState = CommStatus.Opening;
                        _searchCancelBtn.Enabled = false;
                        StatusMessage = SSMMatrixStrings.STR ("Connecting");
                        SSXDriver.ClearSensors ();

                        // loop through sensors and index to the one we will connect to
                        for (int i = 0; i < Sensors.Count; i++) {
                            if (SSMXProtocol.TelreRio.CommunicationType != wxInfo.CommType.serial ||
                                    (SSMXProtocol.TelreRio.CommunicationType == wxInfo.CommType.serial &&
                                     Sensors [i].CommPort == Sensors [index].CommPort) ) {
                                SSXDriver.AddSensor (Sensors [i]);
                            }

                            if (id == Sensors [i].ID) {
                                SSXDriver.SensorIndex = i;
                            }
                        }
                        if (ConnectionType == wxInfo.CommType.virtual_sensor) { // the simulator plays the chosen file, in a sensor of its own
                            SSXDriver._simulator.VirtualSensor = new SensorInfo (SSXDriver.CurrentSensor.VirtualFile);
                            // All four merge flags start true; the array is passed by ref, so
                            // LoadSensorConfig may change them.
                            bool[] merge = new bool[4] { true, true, true, true };
                            SSXDriver._simulator.VirtualSensor.LoadSensorConfig (SSXDriver.CurrentSensor.VirtualFile, ref merge, true);
                        }

                        //send broadcast to change idIn
                        StopPushMsg stopPushMsg = new StopPushMsg ();
                        stopPushMsg.Mode = SSXMsg.MsgMode.Quiet;
                        stopPushMsg.ChangeCommID = 0xFFFFFF;
                        stopPushMsg.IgnoreError = true;
                        stopPushMsg.Duration = 30;
                        // Holding _commLock keeps other users of that lock from communicating
                        // between the five broadcasts; with the 50 ms pauses the lock is held for
                        // at least 250 ms.
                        lock (SSXDriver._commLock) {
                            for (int i = 0; i < 5; i++) {
                                stopPushMsg.Communicate ();
                                Thread.Sleep (50);
                            }
                        }
                        // The broadcasts ran with IgnoreError, so any error they left behind is
                        // cleared before the real request.
                        SSXDriver.LastError = 0;

                        //change id
                        SerialNumberGetMsg serialNumber = new SerialNumberGetMsg ();
                        // Network connections add 1000 to this request's timeout.
                        if (SSMXProtocol.TelreRio.CommunicationType == wxInfo.CommType.network) {
                            serialNumber.AddedTimeout = 1000;
                        }
                        // Asking the chosen ID for its serial number is the step that decides
                        // whether the connection succeeded.
                        serialNumber.ChangeCommID = id;
                        // Three outcomes follow: no reply closes the port and returns to Closed; a
                        // reply with a ConnectClick subscriber and a current sensor counts as
                        // connected; anything else reports an error and closes.
                        if (!serialNumber.Communicate ()) {
                            StatusMessage = SSMMatrixStrings.STR ("Failed to connect!");
                            _connectBtn.Text = SSMMatrixStrings.STR ("Connect");
                            SSXDriver.ClosePort ();

                            ConnectionState = CommStatus.Closed;
                            _searchCancelBtn.Enabled = true;
                            _connectBtn.Enabled = true;

                        } else if ((ConnectClick != null) && (SSXDriver.CurrentSensor != null)) {
                            // The driver's error log is cleared only after a successful connect,
                            // before the subscriber is told.
                            SSXDriver.DriverErrorLog.ClearErrorLog ();

                            StatusMessage = SSMMatrixStrings.STR ("You are connected!");
                            _connectBtn.Text = SSMMatrixStrings.STR ("Disconnect");
                            ConnectClick (this, new Point (0, 0));
                            _connectBtn.Enabled = true;
                        } else {
                            StatusMessage = SSMMatrixStrings.STR ("Error...");
                            _connectBtn.Text = SSMMatrixStrings.STR ("Connect");
                            _searchCancelBtn.Enabled = true;
                            _connectBtn.Enabled = true;
                            SSXDriver.ClosePort ();
                            ConnectionState = CommStatus.Closed;
                        }
                    } else {
                        _searchCancelBtn.Enabled = true;
                        if (ConnectionType == wxInfo.CommType.serial) {
                            StatusMessage = SSMMatrixStrings.STR ("Unable to open ") + SSMXProtocol.TelreRio.SerialPortName + ".";
                        } else if (ConnectionType == wxInfo.CommType.network) {
                            StatusMessage = SSMMatrixStrings.STR ("Unable to establish tcp/ip connection.");
                        } else {
                            StatusMessage = SSMMatrixStrings.STR ("Unable to open file");
                        }
                        _connectBtn.Text = SSMMatrixStrings.STR ("Connect");
                    }
                } catch (ArgumentOutOfRangeException) {

                }
            } else {
                // Disconnect branch: the button turns back into Connect and is left disabled, and
                // ConnectClick is raised so its handler can act on the disconnect.
                _connectBtn.Enabled = false;

                StatusMessage = SSMMatrixStrings.STR ("Disconnecting...");
                _connectBtn.Text = SSMMatrixStrings.STR ("Connect");
                if (ConnectClick != null) {
                    ConnectClick (this, new Point (0, 0));
                }
                _searchCancelBtn.Enabled = true;

                Refresh ();
            }
        }
        /// <summary>
        /// A toggle driven by the button's text. Search resets the selection and the driver's
        /// sensors, then starts a worker; Cancel stops the running worker. Settings are pushed to
        /// the global store first in both cases.
        /// </summary>
        public void SearchBtnClick (object sender, EventArgs e) {
            GetCommunicationSettings ();
            _connectBtn.Enabled = false;
            _deviceView.RowSelected = -1;
            if (_searchCancelBtn.Text == SSMMatrixStrings.STR ("Search")) {
                KillSearchThread = false;
                _prevRowSelected = -1;
                _deviceView.RowSelected = -1;
                SSXDriver.ClearSensors ();
                if (ConnectionType == wxInfo.CommType.serial) {
                    _serialRowSelected = -1;
                } else if (ConnectionType == wxInfo.CommType.network) {
                    _networkRowSelected = -1;
                } else {
                    _virtualRowSelected = -1;
                }

                //check comm type first
                if (ConnectionType == wxInfo.CommType.serial && SearchCommPorts) {
                    EnableInputs (false);
                    ConnectionState = CommStatus.Opening;
                    _deviceView.ClearAll ();
                    _deviceView.Refresh ();
                    _serialDevices.Clear ();
                    // Reset before the thread starts so that AddSensorInfoMethod ignores finished
                    // calls until the whole port scan is done.
                    _searchCommPortsFinished = false;
                    _searchThread = new Thread (SearchComports);
                    _searchThread.Start ();
                    _searchCancelBtn.Text = SSMMatrixStrings.STR ("Cancel");
                } else {
                    ConnectionState = CommStatus.Opening;
                    if (ConnectionType == wxInfo.CommType.serial) {
                        StatusMessage = SSMMatrixStrings.STR ("Searching") + " " +
                                        SSMXProtocol.TelreRio.SerialPortName + "...";
                    } else {
                        StatusMessage = SSMMatrixStrings.STR ("Searching for sensors...");
                    }
                    EnableInputs (false);
                    _deviceView.ClearAll ();
                    _deviceView.Refresh ();

                    if (ConnectionType == wxInfo.CommType.serial) {
                        _serialDevices.Clear ();
                    } else if (ConnectionType == wxInfo.CommType.network) {
                        _networkDevices.Clear ();
                    } else {
                        _virtualDevices.Clear ();

                        // A missing folder triggers a create prompt. If the user declines, the
                        // search is abandoned before any thread starts and the state returns to
                        // Closed.
                        if (!SimulationDirectoryExists ()) {
                            StatusMessage = SSMMatrixStrings.STR ("Search was canceled");
                            _searchCancelBtn.Enabled = true;
                            ConnectionState = CommStatus.Closed;
                            return;
                        }
                    }

                    // The same button becomes Cancel; the next click takes the cancel branch
                    // below.
                    _searchCancelBtn.Text = SSMMatrixStrings.STR ("Cancel");
                    Invalidate ();
                    this.Refresh ();
                    _searchThread = new Thread (Search);
                    _searchThread.Start ();
                }
            } else {
                // Cancelling runs on its own thread because CancelSearch joins the worker. Joining
                // on the UI thread would block while the worker waits in Invoke for that same
                // thread.
                _searchCancelBtn.Enabled = false;
                StatusMessage = SSMMatrixStrings.STR ("Canceling search...");
                Thread cancelThread = new Thread (CancelSearch);
                cancelThread.Start ();
            }
        }

        /// <summary>
        /// The virtual-folder part of SearchBtnClick, without the serial and network branches. It
        /// is run after the browse dialog, once after the first virtual build, and by the
        /// new-sensor dialog's SearchEvent; if a search is already running it cancels that search
        /// instead.
        /// </summary>
        private void VirtualSearch () {
            GetCommunicationSettings ();
            _connectBtn.Enabled = false;
            _deviceView.RowSelected = -1;
            if (_searchCancelBtn.Text == SSMMatrixStrings.STR ("Search")) {
                KillSearchThread = false;
                _prevRowSelected = -1;
                _deviceView.RowSelected = -1;
                SSXDriver.ClearSensors ();
                if (ConnectionType == wxInfo.CommType.serial) {
                    _serialRowSelected = -1;
                } else if (ConnectionType == wxInfo.CommType.network) {
                    _networkRowSelected = -1;
                } else {
                    _virtualRowSelected = -1;
                }

                ConnectionState = CommStatus.Opening;
                EnableInputs (false);
                _deviceView.ClearAll ();
                _deviceView.Refresh ();
                // The virtual list is cleared whatever the current channel, since this path
                // searches only a folder.
                _virtualDevices.Clear ();

                if (!SimulationDirectoryExists ()) {
                    StatusMessage = SSMMatrixStrings.STR ("Search was canceled");
                    _searchCancelBtn.Enabled = true;
                    ConnectionState = CommStatus.Closed;
                    return;
                }
                _searchCancelBtn.Text = SSMMatrixStrings.STR ("Cancel");
                Invalidate ();
                this.Refresh ();
                _searchThread = new Thread (Search);
                _searchThread.Start ();
            } else {
                _searchCancelBtn.Enabled = false;
                StatusMessage = SSMMatrixStrings.STR ("Canceling search...");
                Thread cancelThread = new Thread (CancelSearch);
                cancelThread.Start ();
            }
        }

        /// <summary>
        /// Runs on the cancel thread: it raises the kill flag, asks a running SearchThread to stop,
        /// and waits for the worker to end. An exception from Join, for example when no worker was
        /// started, is absorbed.
        /// </summary>
        private void CancelSearch () {
            KillSearchThread = true;
            if (_search != null) {
                _search.Cancel ();
            }
            try {
                _searchThread.Join ();
            } catch {
            }
            // Invoke waits until the UI thread has run the reset, so the cancel thread ends only
            // after the UI is consistent again.
            Invoke (new CancelDelegate (UpdateGraphicsCancel));
        }
        /// <summary>
        /// Runs on the UI thread. The cancel message is shown only when nothing was found, so the
        /// message of a partial result stays visible.
        /// </summary>
        private void UpdateGraphicsCancel () {
            _searchCancelBtn.Text = SSMMatrixStrings.STR ("Search");
            ConnectionState = CommStatus.Closed;
            if (Sensors.Count == 0) {
                StatusMessage = SSMMatrixStrings.STR ("Search was canceled");
            }
            _searchCancelBtn.Enabled = true;

            Invalidate ();
            this.Refresh ();
        }
        /// <summary>
        /// Worker body for a single port, address or folder. The port is closed and reopened so
        /// that the settings just saved take effect, then a SearchThread runs unless a cancel came
        /// first.
        /// </summary>
        private void Search () {
            SSXDriver.ClosePort ();
            if (SSXDriver.OpenPort () == 1) {
                try {
                    _search = new SearchThread (_fullSearchBtn.Checked, this);
                    if (!KillSearchThread) {
                        _search.Run ();
                    }
                } catch (SystemException) {
                }
                // Cleared so that a later CancelSearch does not try to cancel a search that has
                // already finished.
                _search = null;
            } else {
                // No message is set for a virtual folder that fails to open; only serial and
                // network get a text.
                if (ConnectionType == wxInfo.CommType.serial) {
                    Invoke (new InvokeDelegate (StatusMessageWorker),
                            new object [] { SSMMatrixStrings.STR ("Could not open ") + SSMXProtocol.TelreRio.SerialPortName + "." } );
                } else if (ConnectionType == wxInfo.CommType.network) {
                    Invoke (new InvokeDelegate (StatusMessageWorker),
                            new object [] { SSMMatrixStrings.STR ("Unable to establish tcp/ip connection.") } );
                }
                // The argument is passed but not used: ConnectionStateWorker sets Closed in every
                // case and turns the button back into Search.
                Invoke (new ConnectionDelegate (ConnectionStateWorker),
                        new object [] { CommStatus.Closed } );
            }
        }
        private void ConnectionStateWorker (CommStatus connectionState) {
            ConnectionState = CommStatus.Closed;
            _searchCancelBtn.Text = SSMMatrixStrings.STR ("Search");
            _searchCancelBtn.Enabled = true;
        }
        private void StatusMessageWorker (string text) {
            // Messages arriving after a cancel are dropped, so the "Canceling search..." text is
            // not overwritten by a late worker update.
            if (!KillSearchThread) {
                StatusMessage = text;
            }
        }
        /// <summary>
        /// Worker for a scan of all ports. It starts at item 1 to skip the STR("Search") entry, so
        /// items ["Search", "COM1", "COM3"] try COM1 and then COM3. Each port is closed, opened and
        /// searched, and a cancel is checked after each port.
        /// </summary>
        private void SearchComports () {
            try {
                for (int i = 1; i < _portCombo.Items.Count; i++) {
                    SSMXProtocol.TelreRio.SerialPortName = _portCombo.Items [i].ToString ();
                    SSXDriver.ClosePort ();

                    if (SSXDriver.OpenPort () == 1) {
                        Invoke (new InvokeDelegate (StatusMessageWorker),
                                new object [] { SSMMatrixStrings.STR ("Searching") + " " + _portCombo.Items [i].ToString () } );
                        // With auto-detect off and a list of IDs configured, each port is only
                        // asked for those IDs. QuickAddDevices keeps earlier ports' results while
                        // ports are being scanned, and its own finished post is ignored until
                        // _searchCommPortsFinished is set.
                        if (!SSMXProtocol.TelreRio.AutoDetect && SSMXProtocol.TelreRio.DeviceIDs.Length != 0) {
                            QuickAddDevices ();
                        } else {
                            _search = new SearchThread (_fullSearchBtn.Checked, this);
                            if (!KillSearchThread) {
                                _search.Run ();
                            }
                        }
                        _search = null;
                    } else {
                        // A port that will not open only updates the status; the loop moves on to
                        // the next port.
                        Invoke (new InvokeDelegate (StatusMessageWorker),
                                new object [] { SSMMatrixStrings.STR ("Could not open ") + SSMXProtocol.TelreRio.SerialPortName + "." } );
                    }
                    if (KillSearchThread) {
                        break;
                    }
                }
            } catch (SystemException) {
            } finally {
                // Set in finally so that even an exception lets the closing call below be accepted
                // by AddSensorInfoMethod's gate.
                _searchCommPortsFinished = true;
                if (!KillSearchThread) {
                    // A placeholder SensorInfo(0) marked finished closes the search; it is skipped
                    // after a cancel because UpdateGraphicsCancel already resets the UI.
                    Invoke (new AddSensorInfo (AddSensorInfoMethod),
                            new object [] { new SensorInfo (0), true } );
                }
            }
        }
        /// <summary>
        /// Copies the panel's inputs into the global SSMXProtocol.TelreRio settings and saves them.
        /// Only the fields of the current channel are written, and the timeout box must already
        /// exist.
        /// </summary>
        public void GetCommunicationSettings () {
            SSMXProtocol.TelreRio.CommunicationType = ConnectionType;
            if (_fullSearchBtn.Checked) {
                SSMXProtocol.TelreRio.SearchMethod = SearchType.Full;
            } else {
                SSMXProtocol.TelreRio.SearchMethod = SearchType.Quick;
            }
            if (ConnectionType == wxInfo.CommType.serial) {
                // The untranslated name is stored, either "Search" or a COM name, rather than the
                // combo's STR text.
                SSMXProtocol.TelreRio.SerialPortName = GetPortComboTextUntranslated ();
                SSMXProtocol.TelreRio.SerialTimeout = _timeoutBox.FieldValues [0];
            } else if (ConnectionType == wxInfo.CommType.network) {
                SSMXProtocol.TelreRio.IpTimeout = _timeoutBox.FieldValues [0];
                SSMXProtocol.TelreRio.IpAddress = _ipAddrBox.Text;
                SSMXProtocol.TelreRio.IpPort = _tcpPortBox.FieldValues [0];
            } else { //virtual file path
                SSMXProtocol.TelreRio.VirtualFilePath = _virtualBrowse.FilePath;
            }
            SSMXProtocol.TelreRio.SaveSettingsToRegistry ();
        }
        /// <summary>
        /// Builds all controls, panel strings and images on the first call after construction or
        /// Zoom. Later calls only change visibility and state for the given channel. The labels are
        /// added in a fixed order (serial Port, Network Address, Virtual Sensor File, Timeout,
        /// network Port), and the later branch relies on that order.
        /// </summary>
        public void LoadControls (wxInfo.CommType type) {
            // Setting ConnectionType first refills the list view from the stored list of that
            // channel.
            ConnectionType = type;
            SSMXProtocol.TelreRio.CommunicationType = type;
            Font sSMBaseLabelFont = BaseGlobals.MultiAdjust (new Font ("Tahoma", 8, FontStyle.Bold), true, true);
            if (!_loaded) {
                Controls.Clear ();
                Strings.Clear ();
                Images.Clear ();

                _deviceView.TitleFont = BaseGlobals.MultiAdjust (new Font ("Tahoma", 7, FontStyle.Bold), true, false);
                _deviceView.RowFont = BaseGlobals.MultiAdjust (new Font ("Tahoma", 7, FontStyle.Bold), true, false);
                _deviceView.Bounds = BaseGlobals.MultiAdjust (-1, 84, 214, 105, true, true, true);

                _statusView.Bounds = BaseGlobals.MultiAdjust (-1, 188, 214, 18, true, true, true);
                _statusView.MessageFont = _deviceView.TitleFont;

                // labels
                Font labelFont = sSMBaseLabelFont;
                _connectBtn.Font = labelFont;
                _connectBtn.BackColor = Color.LightGray;
                _searchCancelBtn.Font = labelFont;
                _searchCancelBtn.BackColor = Color.LightGray;

                Color backColor = MatrixColors._ContainerBackground;
                Font smallFont = new Font ("Tahoma", 7f, FontStyle.Bold);
                _fullSearchBtn.Text = SSMMatrixStrings.STR ("Full");
                _fullSearchBtn.Font = smallFont;
                _fullSearchBtn.ForeColor = SSMColors._DefaultText;
                _fullSearchBtn.BackColor = backColor;
                _fullSearchBtn.TextBounds = new Rectangle (BaseGlobals.ReferencePt.X + 80, BaseGlobals.ReferencePt.Y + 233, 60, 14);
                _quickSearchBtn.Text = SSMMatrixStrings.STR ("Quick");
                _quickSearchBtn.Font = smallFont;
                _quickSearchBtn.ForeColor = SSMColors._DefaultText;
                _quickSearchBtn.BackColor = backColor;
                _quickSearchBtn.TextBounds = new Rectangle (BaseGlobals.ReferencePt.X + 80, BaseGlobals.ReferencePt.Y + 247, 60, 14);

                Controls.Add (_connectBtn);
                Controls.Add (_searchCancelBtn);

                Controls.Add (_deviceView);
                Controls.Add (_statusView);

                //Comports
                _portCombo.Font = sSMBaseLabelFont;
                _portCombo.Width = BaseGlobals.MultiAdjust (74, true, true);
                _portCombo.Location = BaseGlobals.MultiAdjust (14, 84, true, true, false);
                if (type != wxInfo.CommType.serial) {
                    _portCombo.Visible = false;
                }
                // The combo is refilled and then set to the stored port name; if that name is not
                // listed, it stays on item 0, the search entry.
                RetrieveCOMPortsFromRegistry ();
                Controls.Add (_portCombo);
                _portCombo.SelectedIndex = 0;
                for (int i = 0; i < _portCombo.Items.Count; i++) {
                    if (SSMXProtocol.TelreRio.SerialPortName == _portCombo.GetItemText (_portCombo.Items [i])) {
                        _portCombo.SelectedIndex = i;
                        break;
                    }
                }

                //Timeout
                _timeoutBox = new IncDecBox ("9999 ms");
                _timeoutBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent (TimeoutValueChange);
                _timeoutBox.Font = sSMBaseLabelFont;
                _timeoutBox.InputString = "1000";
                // The timeout box's x position depends on zoom: 122 at factor 2.0, 125 at 3.0, and
                // 114 otherwise. The Timeout label's rectangle reuses the same x.
                int xLoc = 114;
                int yLoc = 84;
                if (BaseGlobals.ZoomFactor == 2.0)
                    xLoc = 122;
                if (BaseGlobals.ZoomFactor == 3.0)
                    xLoc = 125;
                _timeoutBox.Location = BaseGlobals.MultiAdjust (xLoc, yLoc, true, true, false);
                _timeoutBox.Visible = true;
                if (type == wxInfo.CommType.network) {
                    _timeoutBox.InputString = _ipTimeout.ToString ();
                } else if (type == wxInfo.CommType.serial) {
                    _timeoutBox.InputString = _serialTimeout.ToString ();
                } else {
                    _timeoutBox.Visible = false;
                    _timeoutBox.InputString = SSMXProtocol.TelreRio.SerialTimeout.ToString ();
                }
                _timeoutBox.DisplaySIP = true;
                Controls.Add (_timeoutBox);

                //TCP IP Address
                _ipAddrBox.ReadOnly = false;
                _ipAddrBox.Text = "";
                _ipAddrBox.Font = sSMBaseLabelFont;
                _ipAddrBox.Bounds = BaseGlobals.MultiAdjust (14, 46, 190, 20, true, true, false);
                if (type != wxInfo.CommType.network) {
                    _ipAddrBox.Visible = false;
                } else {
                    _ipAddrBox.Visible = ShowIpAddress;
                }
                _ipAddrBox.DisplaySIP = true;
                Controls.Add (_ipAddrBox);
                // The stored address is applied after the box has been added, replacing the empty
                // text set above.
                _ipAddrBox.Text = SSMXProtocol.TelreRio.IpAddress;

                //Port
                _tcpPortBox = new IncDecBox ("65535 ");
                _tcpPortBox.ReadOnly = false;
                _tcpPortBox.InputString = "10001";
                _tcpPortBox.BackColor = Color.FromArgb (5, 95, 135);
                // The port box shares the combo's location; one is shown only for network and the
                // other only for serial, so they never appear together.
                _tcpPortBox.Location = BaseGlobals.MultiAdjust (14, 84, true, true, false);
                if (type != wxInfo.CommType.network) {
                    _tcpPortBox.Visible = false;
                } else {
                    _tcpPortBox.Visible = ShowIpAddress;
                }
                _tcpPortBox.DisplaySIP = true;
                Controls.Add (_tcpPortBox);
                try {
                    _tcpPortBox.Text = SSMXProtocol.TelreRio.IpPort.ToString ();
                } catch {
                }

                //Virtual Sensor File
                _virtualBrowse.SaveFile = true;
                _virtualBrowse.Filter = SSMMatrixStrings.STR ("Matrix Virtual Sensor Directory") + " (*.vsf)|*.vsf";
                _virtualBrowse.Title = SSMMatrixStrings.STR ("Virtual Sensor Directory");
                _virtualBrowse.ParentForLocation = (Form)Parent;
                _virtualBrowse.Font = sSMBaseLabelFont;
                _virtualBrowse.Width = BaseGlobals.MultiAdjust (190, true, true);
                _virtualBrowse.Location = BaseGlobals.MultiAdjust (14, 69, true, true, false);
                // The stored folder is checked before it is shown. It may be replaced with the
                // protected folder, in which case _virtualPathChange is set and a first search
                // follows at the end of this build.
                SSMXProtocol.TelreRio.VirtualFilePath = CheckForValidVirtualPath (SSMXProtocol.TelreRio.VirtualFilePath);
                _virtualBrowse.FilePath = SSMXProtocol.TelreRio.VirtualFilePath;

                _virtualBrowse.FileMustExist = false;
                _virtualBrowse.FolderSelection = true;
                _virtualBrowse.ScrollToEnd ();
                if (type != wxInfo.CommType.virtual_sensor) {
                    _virtualBrowse.Visible = false;
                }
                Controls.Add (_virtualBrowse);

                // With no folder set, the full framework uses the current directory cut off at the
                // first "\Bin" or "\bin", so "C:\App\bin\Debug" becomes "C:\App". Other platforms
                // use "\My Documents". Either way "\Matrix Virtual Sensors" is appended.
                if (_virtualBrowse.FilePath == null || _virtualBrowse.FilePath == "") {
                    string tempString = "";
                    if (BaseGlobals.FullFramework) {
                        tempString = Directory.GetCurrentDirectory ();
                        if (tempString.IndexOf ("\\Bin") >= 0) {
                            int n = tempString.IndexOf ("\\Bin", 0);
                            if (n >= 0)
                                tempString = tempString.Remove (n, tempString.Length - n);
                        } else if (tempString.IndexOf ("\\bin") >= 0) {
                            int n = tempString.IndexOf ("\\bin", 0);
                            if (n >= 0)
                                tempString = tempString.Remove (n, tempString.Length - n);
                        }
                    } else {
                        tempString = "\\My Documents";
                    }
                    tempString += "\\Matrix Virtual Sensors";
                    _virtualBrowse.FilePath = tempString;
                }

                //string items
                StringPanelItem item;
                SSMBaseLabel label;
                Color textColor = Color.White;
                Color textColor2 = Color.Gray;

                //Port
                label = new SSMBaseLabel {
                    Text = SSMMatrixStrings.STR ("Port"),
                    TextFont = new Font ("Tahoma", 8, FontStyle.Bold),
                    TextRect = new Rectangle (14, 68, 80, 16),
                    ShowDots = true,
                    TextAlign = SSMBaseLabel.Alignment.Center
                };

                // Labels for other channels are still added, but in the Hidden state, so the order
                // of Strings stays the same whatever channel the build starts on.
                if (type != wxInfo.CommType.serial) {
                    item = new StringPanelItem (label, textColor, textColor2, textColor) {
                        State = ItemState.Hidden
                    };
                    AddString (item);
                } else {
                    item = new StringPanelItem (label, textColor, textColor2, textColor);
                    AddString (item);
                }

                //Network Address
                label = new SSMBaseLabel () {
                    Text = SSMMatrixStrings.STR ("Network Address"),
                    TextFont = new Font ("Tahoma", 8, FontStyle.Bold),
                    TextRect = new Rectangle (9, 30, 203, 16),
                    ShowDots = true,
                    TextAlign = SSMBaseLabel.Alignment.Center
                };
                // The network address label shows only in network mode and only while
                // ShowIpAddress is true; the network Port label below follows the same rule.
                if (type != wxInfo.CommType.network || !ShowIpAddress) {
                    item = new StringPanelItem (label, textColor, textColor2, textColor) {
                        State = ItemState.Hidden
                    };
                    AddString (item);
                } else {
                    item = new StringPanelItem (label, textColor, textColor2, textColor);
                    AddString (item);
                }

                //virutal sensor file path
                label = new SSMBaseLabel () {
                    Text = SSMMatrixStrings.STR ("Virtual Sensor File"),
                    TextFont = new Font ("Tahoma", 8, FontStyle.Bold),
                    TextRect = new Rectangle (9, 53, 193, 16),
                    ShowDots = true,
                    TextAlign = SSMBaseLabel.Alignment.Center
                };
                if (type != wxInfo.CommType.virtual_sensor) {
                    item = new StringPanelItem (label, textColor, textColor2, textColor) {
                        State = ItemState.Hidden
                    };
                    AddString (item);
                } else {
                    item = new StringPanelItem (label, textColor, textColor2, textColor);
                    AddString (item);
                }

                //timeout
                label = new SSMBaseLabel () {
                    Text = SSMMatrixStrings.STR ("Timeout"),
                    TextFont = new Font ("Tahoma", 8, FontStyle.Bold),
                    TextRect = new Rectangle (xLoc, 69, 80, 16),
                    ShowDots = true,
                    TextAlign = SSMBaseLabel.Alignment.Center
                };
                // The Timeout label is hidden only for virtual sensors, because only serial and
                // network use a timeout.
                if (type == wxInfo.CommType.virtual_sensor) {
                    item = new StringPanelItem (label, textColor, textColor2, textColor) {
                        State = ItemState.Hidden
                    };
                    AddString (item);
                } else {
                    item = new StringPanelItem (label, textColor, textColor2, textColor);
                    AddString (item);
                }

                //Port for Ethernet IP
                label = new SSMBaseLabel () {
                    Text = SSMMatrixStrings.STR ("Port"),
                    TextFont = new Font ("Tahoma", 8, FontStyle.Bold),
                    TextRect = new Rectangle (9, 69, 82, 16),
                    ShowDots = true,
                    TextAlign = SSMBaseLabel.Alignment.Center
                };
                if (type != wxInfo.CommType.network || !ShowIpAddress) {
                    item = new StringPanelItem (label, textColor, textColor2, textColor) {
                        State = ItemState.Hidden
                    };
                    AddString (item);
                } else {
                    item = new StringPanelItem (label, textColor, textColor2, textColor);
                    AddString (item);
                }

                //Images
                ArrayList resourceList = new ArrayList ();
                resourceList.Add ("TelreRio.graphics.SerialS.png");
                resourceList.Add ("TelreRio.graphics.SerialM.png");
                resourceList.Add ("TelreRio.graphics.SerialL.png");
                resourceList.Add ("TelreRio.graphics.SerialDisabledS.png");
                resourceList.Add ("TelreRio.graphics.SerialDisabledM.png");
                resourceList.Add ("TelreRio.graphics.SerialDisabledL.png");
                ImagePanelItem imageItem = new ImagePanelItem ("Serial", new SSMBaseImage (resourceList), new Point (5, 4));
                imageItem.Clickable = true;
                imageItem.ShowClickRect = true;
                imageItem.MouseDownRectColor = Color.Gold;
                AddImage (imageItem);

                resourceList = new ArrayList ();
                resourceList.Add ("TelreRio.graphics.CloudS.png");
                resourceList.Add ("TelreRio.graphics.CloudM.png");
                resourceList.Add ("TelreRio.graphics.CloudL.png");
                resourceList.Add ("TelreRio.graphics.CloudDisabledS.png");
                resourceList.Add ("TelreRio.graphics.CloudDisabledM.png");
                resourceList.Add ("TelreRio.graphics.CloudDisabledL.png");
                imageItem = new ImagePanelItem ("Cloud", new SSMBaseImage (resourceList), new Point (35, 4));
                imageItem.Clickable = true;
                imageItem.ShowClickRect = true;
                imageItem.MouseDownRectColor = Color.Gold;
                AddImage (imageItem);

                resourceList = new ArrayList ();
                resourceList.Add ("TelreRio.graphics.VirtualS.png");
                resourceList.Add ("TelreRio.graphics.VirtualM.png");
                resourceList.Add ("TelreRio.graphics.VirtualL.png");
                resourceList.Add ("TelreRio.graphics.VirtualDisabledS.png");
                resourceList.Add ("TelreRio.graphics.VirtualDisabledM.png");
                resourceList.Add ("TelreRio.graphics.VirtualDisabledL.png");
                imageItem = new ImagePanelItem ("Virtual", new SSMBaseImage (resourceList), new Point (65, 4));
                imageItem.Clickable = true;
                imageItem.ShowClickRect = true;
                imageItem.MouseDownRectColor = Color.Gold;
                AddImage (imageItem);

                _connectBtn.Bounds = BaseGlobals.MultiAdjust (128, 235, 78, 17, true, true, false);
                _searchCancelBtn.Bounds = BaseGlobals.MultiAdjust (2, 235, 64, 17, true, true, false);

                // The radio buttons start from the stored search method; SearchRadioButtonsClick
                // keeps exactly one of them checked afterwards.
                if (SSMXProtocol.TelreRio.SearchMethod == SearchType.Full) {
                    _fullSearchBtn.Checked = true;
                } else {
                    _quickSearchBtn.Checked = true;
                }
                _fullSearchBtn.Bounds = BaseGlobals.MultiAdjust (70, 207, 50, 14, true, true, true);
                _quickSearchBtn.Bounds = BaseGlobals.MultiAdjust (70, 221, 50, 14, true, true, true);
                Controls.Add (_fullSearchBtn);
                Controls.Add (_quickSearchBtn);
                if (type == wxInfo.CommType.virtual_sensor) {
                    _fullSearchBtn.Visible = false;
                    _quickSearchBtn.Visible = false;
                }

                // Marked as loaded before the possible VirtualSearch: that call sets
                // ConnectionState, which calls LoadControls again, and it must reach the lighter
                // branch rather than rebuild.
                _loaded = true;

                // Runs only once per panel, and only when the stored folder had to be replaced and
                // this build is in virtual mode.
                if (_virtualPathChange && _firstVirtualSearch) {
                    _firstVirtualSearch = false;
                    if (type == wxInfo.CommType.virtual_sensor)
                        VirtualSearch ();
                }
            } else {
                //change background color of comports to show which communication type is selected
                StringPanelItem item;
                ImagePanelItem imageItem;

                // Serial shows the port combo and sets the serial Port and Timeout labels by
                // connection state. Any other channel hides the combo and the serial Port label.
                if (type == wxInfo.CommType.serial) {
                    //serial
                    _portCombo.Visible = true;
                    for (int i = 0; i < Strings.Count; i++) {
                        item = (StringPanelItem)Strings [i];
                        // The test on index 0 tells the serial Port label apart from the network
                        // Port label, which has the same text but was added later.
                        if ((i == 0 && item.Text == SSMMatrixStrings.STR ("Port")) || item.Text == SSMMatrixStrings.STR ("Timeout")) {
                            if (ConnectionState == CommStatus.Closed) {
                                item.State = ItemState.MouseUp;
                            } else {
                                item.State = ItemState.Disabled;
                            }
                            Strings [i] = item;
                        }
                    }
                } else {
                    //network
                    _portCombo.Visible = false;

                    for (int i = 0; i < Strings.Count; i++) {
                        item = (StringPanelItem)Strings [i];
                        if (i == 0 && item.Text == SSMMatrixStrings.STR ("Port")) {
                            item.State = ItemState.Hidden;
                            Strings [i] = item;
                        }
                    }
                }

                // Network forces ShowIpAddress on, shows the address and port boxes, and enables
                // or disables their labels and Timeout by connection state; other channels hide
                // all of them.
                if (type == wxInfo.CommType.network) {
                    //network
                    ShowIpAddress = true;
                    _ipAddrBox.Visible = ShowIpAddress;
                    _tcpPortBox.Visible = ShowIpAddress;
                    for (int i = 0; i < Strings.Count; i++) {
                        item = (StringPanelItem)Strings [i];
                        // The i > 0 test picks the network Port label rather than the serial one
                        // at index 0.
                        if ((item.Text == SSMMatrixStrings.STR ("Network Address") && ShowIpAddress) || (i > 0 && item.Text == SSMMatrixStrings.STR ("Port") && ShowIpAddress) || item.Text == SSMMatrixStrings.STR ("Timeout") ) {
                            if (ConnectionState == CommStatus.Closed) {
                                item.State = ItemState.MouseUp;
                            } else {
                                item.State = ItemState.Disabled;
                            }
                            Strings [i] = item;
                        }
                    }
                } else {
                    _ipAddrBox.Visible = false;
                    _tcpPortBox.Visible = false;
                    for (int i = 0; i < Strings.Count; i++) {
                        item = (StringPanelItem)Strings [i];
                        if ((item.Text == SSMMatrixStrings.STR ("Network Address")) || (i > 0 && item.Text == SSMMatrixStrings.STR ("Port"))) {
                            item.State = ItemState.Hidden;
                            Strings [i] = item;
                        }
                    }
                }

                //Timeout will only be visible if doing a serial or IP connection
                if (type == wxInfo.CommType.serial || type == wxInfo.CommType.network) {
                    _timeoutBox.Visible = true;

                    if (SSMXProtocol.TelreRio.CommunicationType == wxInfo.CommType.serial) {
                        _timeoutBox.InputString = _serialTimeout.ToString ();
                    } else {
                        _timeoutBox.InputString = _ipTimeout.ToString ();
                    }
                    _fullSearchBtn.Visible = true;
                    _quickSearchBtn.Visible = true;
                }

                // Virtual mode shows the browse control, hides the timeout box and the search
                // radios, and enables its file label only while Closed.
                if (type == wxInfo.CommType.virtual_sensor) {
                    _virtualBrowse.Visible = true;
                    _timeoutBox.Visible = false;
                    _fullSearchBtn.Visible = false;
                    _quickSearchBtn.Visible = false;

                    for (int i = 0; i < Strings.Count; i++) {
                        item = (StringPanelItem)Strings [i];
                        if (item.Text == SSMMatrixStrings.STR ("Virtual Sensor File")) {
                            if (ConnectionState == CommStatus.Closed) {
                                item.State = ItemState.MouseUp;
                            } else {
                                item.State = ItemState.Disabled;
                            }
                            Strings [i] = item;
                        } else if (item.Text == SSMMatrixStrings.STR ("Timeout")) {
                            item.State = ItemState.Hidden;
                        }
                    }
                    for (int i = 0; i < Images.Count; i++) {
                        imageItem = (ImagePanelItem)Images [i];
                        if (imageItem.Name == "Phonebook") {
                            imageItem.State = ItemState.Hidden;
                            Images [i] = imageItem;
                        }
                    }
                } else {
                    _virtualBrowse.Visible = false;
                    for (int i = 0; i < Strings.Count; i++) {
                        item = (StringPanelItem)Strings [i];
                        if ((item.Text == SSMMatrixStrings.STR ("Virtual Sensor File"))) {
                            item.State = ItemState.Hidden;
                            Strings [i] = item;
                        }
                    }
                    for (int i = 0; i < Images.Count; i++) {
                        imageItem = (ImagePanelItem)Images [i];
                        if (imageItem.Name == "Phonebook") {
                            imageItem.State = ItemState.MouseUp;
                            Images [i] = imageItem;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Decides which folder to show. The stored one is kept if it exists, is not the program
        /// root folder, and its access control can be read. Otherwise the protected sample folder
        /// is returned and _virtualPathChange is set. Both reference paths are recorded for later
        /// checks.
        /// </summary>
        private string CheckForValidVirtualPath (string _virtualPath) {
            bool valid = true;

            // ** This bit of code is a way to get ahold of the correct Program Files directory.
            string programFilesDirectory;
            const string obdelin = "Obdelin";
            // A 64-bit process (pointer size 8), or a 32-bit process under WOW64 where
            // PROCESSOR_ARCHITEW6432 is set, takes the "ProgramFiles(x86)" variable; otherwise
            // "ProgramFiles" is used.
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty (Environment.GetEnvironmentVariable ("PROCESSOR_ARCHITEW6432")))) {
                programFilesDirectory = Environment.GetEnvironmentVariable ("ProgramFiles(x86)");
            } else {
                programFilesDirectory = Environment.GetEnvironmentVariable ("ProgramFiles");
            }

            string obdelinDir = Path.Combine (programFilesDirectory, obdelin);
            string protectedDir = Path.Combine(obdelinDir, "Matrix Virtual Sensors");

            _rootObdelinDirectory = obdelinDir;
            _protectedVirtualDirectory = protectedDir;

            if (!Directory.Exists (_virtualPath)) {
                valid = false;
            }
            // This is an exact string comparison, so the same folder written with a trailing
            // separator does not match here.
            if (_virtualPath == obdelinDir) {
                valid = false;
            }
            try {
                if (valid) {
                    // Reading the access control list serves as a permission probe:
                    // UnauthorizedAccessException marks the folder invalid, while
                    // PlatformNotSupportedException leaves it valid.
                    Directory.GetAccessControl (_virtualPath);
                }
            } catch (UnauthorizedAccessException) {
                valid = false;
            } catch (PlatformNotSupportedException) { // Mono: no access control lists to read
            }

            if (!valid) {
                _virtualPathChange = true;
                return protectedDir;
            } else {
                return _virtualPath;
            }
        }

        /// <summary>
        /// Builds a folder name from the driver's version string, using the second character of the
        /// first dot-separated part and the whole second part; "V3.12.0" would give "SSM Matrix
        /// v3.12". The string needs a dot and a first part of at least two characters, otherwise
        /// indexing throws IndexOutOfRangeException.
        /// </summary>
        string GetCurrentVersionPath(string obdelinRootFolder)
        {
            string version = SSXDriver.SSMSystemVersion.ToString();
            string[] versions = version.Split('.');

            return Path.Combine(obdelinRootFolder, $"SSM Matrix v{versions[0][1]}.{versions[1]}");
        }

        /// <summary>
        /// Can be called from worker threads; it re-invokes itself on the UI thread first. It then
        /// enables or disables every input and applies the channel-image rule that the
        /// ConnectionState setter also uses.
        /// </summary>
        private void EnableInputs (bool enable) {
            if (InvokeRequired) {
                Invoke (new EnableInputDelegate (EnableInputs), new object [] { enable } );
                return;
            }
            _portCombo.Enabled = enable;
            _timeoutBox.Enabled = enable;
            _ipAddrBox.Enabled = enable;
            _tcpPortBox.Enabled = enable;
            _virtualBrowse.Enabled = enable;
            _deviceView.Enabled = enable;
            _fullSearchBtn.Enabled = enable;
            _quickSearchBtn.Enabled = enable;

            ItemState newState = ItemState.MouseUp;
            if (!enable) {
                newState = ItemState.Disabled;
            }

            for (int i = 0; i < Strings.Count; i++) {
                StringPanelItem item = (StringPanelItem)Strings [i];
                if (item.State != newState) {
                    // Only labels in the MouseUp or Disabled state are flipped, so labels hidden
                    // for another channel stay hidden.
                    if (item.State == ItemState.MouseUp || item.State == ItemState.Disabled) {
                        item.State = newState;
                        Strings [i] = item;
                    }
                }
            }

            for (int i = 0; i < Images.Count; i++) {
                ImagePanelItem item = (ImagePanelItem)Images [i];
                if (item.Name == "Serial" || item.Name == "Cloud" || item.Name == "Virtual") {
                    if (ConnectionState == CommStatus.Closed) {
                        item.State = ItemState.MouseUp;
                    } else {
                        item.State = ItemState.Disabled;
                        if (item.Name == "Serial" && ConnectionType == wxInfo.CommType.serial) {
                            item.State = ItemState.MouseUp;
                        } else if (item.Name == "Cloud" && ConnectionType == wxInfo.CommType.network) {
                            item.State = ItemState.MouseUp;
                        } else if (item.Name == "Virtual" && ConnectionType == wxInfo.CommType.virtual_sensor) {
                            item.State = ItemState.MouseUp;
                        }
                    }

                    Images [i] = item;
                }
            }
            Refresh ();
        }
        /// <summary>
        /// The port list is re-read each time the combo gets focus, so ports that appear while the
        /// panel is open are offered.
        /// </summary>
        private void PortComboFocused (object sender, EventArgs e) {
            RetrieveCOMPortsFromRegistry ();
        }
        /// <summary>
        /// Reads the port names from SerialPort.GetPortNames and inserts each one in order: shorter
        /// names come first, and names of equal length use CompareTo. ["COM10", "COM2", "COM1"]
        /// becomes ["COM1", "COM2", "COM10"], and STR("Search") is then put at index 0.
        /// </summary>
        private void RetrieveCOMPortsFromRegistry () {
            string[] theseCOMPorts = SerialPort.GetPortNames ();

            //sort order
            ArrayList comports = new ArrayList ();
            for (int i = 0; i < theseCOMPorts.Length; i++) {
                bool added = false;
                for (int j = 0; j < comports.Count; j++) {
                    if (theseCOMPorts [i].Length == ((string)comports [j]).Length) {
                        //length of character string is the same
                        if (theseCOMPorts [i].CompareTo (comports [j]) < 0) {
                            comports.Insert (j, theseCOMPorts [i]);
                            added = true;
                            break;
                        } else {
                            continue;
                        }
                    } else if (theseCOMPorts [i].Length < ((string)comports [j]).Length) {
                        comports.Insert (j, theseCOMPorts [i]);
                        added = true;
                        break;
                    } else {
                        continue;
                    }
                }
                if (!added) {
                    comports.Add (theseCOMPorts [i]);
                }
            }
            comports.Insert (0, SSMMatrixStrings.STR ("Search"));

            // add ports to combo
            if (_portCombo != null) {
                _portCombo.Items.Clear ();
                for (int i = 0; i < comports.Count; i++) {
                    _portCombo.Items.Add (comports [i]);
                }
            }

            _portCombo.Invalidate ();
            Refresh ();
        }
        /// <summary>
        /// Clicking another channel's image loads that channel, repaints, and raises the matching
        /// event; clicking the image of the channel already active hides the panel and raises no
        /// event.
        /// </summary>
        private void ConnectMenuImageItemClicked (string name, int index) {
            if (name == "Serial") {
                if (ConnectionType != wxInfo.CommType.serial) {
                    LoadControls (wxInfo.CommType.serial);
                    Invalidate ();
                } else {
                    Hide ();
                    return;
                }

                if (SerialClick != null) {
                    SerialClick (name, index);
                }
            }
            if (name == "Cloud") {
                if (ConnectionType != wxInfo.CommType.network) {
                    LoadControls (wxInfo.CommType.network);
                    Invalidate ();
                } else {
                    Hide ();
                    return;
                }

                if (CloudClick != null) {
                    CloudClick (name, index);
                }
            }
            if (name == "Virtual") {
                if (ConnectionType != wxInfo.CommType.virtual_sensor) {
                    LoadControls (wxInfo.CommType.virtual_sensor);
                    Invalidate ();
                } else {
                    Hide ();
                    return;
                }

                if (VirtualClick != null) {
                    VirtualClick (name, index);
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread, through Invoke or BeginInvoke. A sensor with finished false is
        /// appended to the current channel's list and to the list view. A finished call (or a null
        /// sensor) ends the search, unless a scan of all serial ports is still running.
        /// </summary>
        public void AddSensorInfoMethod (SensorInfo sensorInfo, bool finished) {
            if (finished || sensorInfo == null) {
                if (_connectionType != wxInfo.CommType.serial ||
                    (_connectionType == wxInfo.CommType.serial && !SearchCommPorts) ||
                    (_connectionType == wxInfo.CommType.serial && SearchCommPorts && _searchCommPortsFinished) ) {
                    //add < new... > at the end of the list
                    if (SSMXProtocol.TelreRio.CommunicationType == wxInfo.CommType.virtual_sensor &&
                            SSMXProtocol.TelreRio.VirtualFilePath != _protectedVirtualDirectory &&
                            SSMXProtocol.TelreRio.VirtualFilePath != _rootObdelinDirectory &&
                            !SSMXProtocol.TelreRio.VirtualFilePath.Contains("Matrix Virtual Sensors")) {

                        string[] strings = new string[3];
                        strings [0] = SSMMatrixStrings.STR ("< new... >");
                        _deviceView.AddRow (strings);
                    }

                    ConnectionState = CommStatus.Closed;
                    _searchCancelBtn.Text = SSMMatrixStrings.STR ("Search");
                    // The count produces messages such as "1 sensor found. Select a sensor." or "3
                    // sensors found. Select a sensor."
                    int sensorCount = Sensors.Count;
                    if (sensorCount > 0) {
                        string str = sensorCount.ToString () + " ";
                        if (sensorCount > 1) {
                            str += SSMMatrixStrings.STR ("sensors");
                        } else {
                            str += SSMMatrixStrings.STR ("sensor");
                        }

                        StatusMessage = str + SSMMatrixStrings.STR (" found. Select a sensor.");
                        // RF channel conflicts are checked only for real sensors and only after a
                        // manual search; a quick start skips the check.
                        if (SSMXProtocol.TelreRio.CommunicationType != wxInfo.CommType.virtual_sensor && !_quickStart) {
                            RFChannelResolution rfResolution = new RFChannelResolution (Sensors);
                            if (rfResolution.RFChannelConflicts) {
                                BaseForm parent = (BaseForm)Parent;
                                // The dialogs are positioned relative to the parent form's
                                // location and size.
                                Rectangle greater = new Rectangle (parent.ActualLocation.X, parent.ActualLocation.Y, parent.Width, parent.Height);
                                MessageDlg msgDlg = new MessageDlg (SSMMatrixStrings.STR ("Detected radar channel conflicts. Resolve?"),
                                                                    3, true, greater, 0, 160, 100);
                                msgDlg.Text = SSMMatrixStrings.STR ("RF Conflicts");
                                msgDlg.Icon = parent.Icon;
                                msgDlg.BringToFront ();
                                // Conflicts are resolved only when the user answers Yes. A wait
                                // cursor is shown while that runs, and either a success or a
                                // failure dialog follows.
                                if (msgDlg.ShowDialog () == DialogResult.Yes) {
                                    Cursor.Current = Cursors.WaitCursor;
                                    if (rfResolution.ResolveRFChannelConflicts ()) {
                                        Cursor.Current = Cursors.Default;
                                        MessageDlg successDlg = new MessageDlg (SSMMatrixStrings.STR ("Radar channel conflicts were resolved."),
                                                4, true, greater, 0, 160, 100);
                                        successDlg.Text = SSMMatrixStrings.STR ("Conflicts resolved");
                                        successDlg.Icon = parent.Icon;
                                        successDlg.ShowDialog ();
                                    } else {
                                        Cursor.Current = Cursors.Default;
                                        MessageDlg failedDlg = new MessageDlg (SSMMatrixStrings.STR ("Failed to resolve radar channel conflicts."),
                                                4, true, greater, 0, 160, 100);
                                        failedDlg.Text = SSMMatrixStrings.STR ("Failure");
                                        failedDlg.Icon = parent.Icon;
                                        failedDlg.ShowDialog ();
                                    }
                                }
                            }
                        }

                        _searchCancelBtn.Enabled = true;
                        // A quick start connects by itself when auto-detect is off or auto-upgrade
                        // is on, and no cancel has happened. DeviceRow selects row 0 and enables
                        // Connect, and the flag is cleared before ConnectBtnClick runs.
                        if ( _quickStart && (!SSMXProtocol.TelreRio.AutoDetect || SSMXProtocol.TelreRio.AutoUpgrade) && !KillSearchThread ) {
                            this.DeviceRow = 0;
                            _quickStart = false;
                            this.ConnectBtnClick ( null, null );
                        }
                    } else {
                        // A disabled Search button here means a cancel is in progress, since a
                        // cancel click disables the button; in that case the message reads as a
                        // cancel rather than as an empty result.
                        if (_searchCancelBtn.Enabled) {
                            StatusMessage = SSMMatrixStrings.STR ("No sensors found.");
                        } else {
                            StatusMessage = SSMMatrixStrings.STR ("Search was canceled");
                            _searchCancelBtn.Enabled = true;
                        }
                        // Cleared even when nothing was found, so a later manual search does not
                        // connect by itself.
                        _quickStart = false;
                    }
                }
            } else {
                // The list and the row are appended together, which keeps each row index equal to
                // the sensor's index in Sensors.
                if (ConnectionType == wxInfo.CommType.serial) {
                    _serialDevices.Add (sensorInfo);
                } else if (ConnectionType == wxInfo.CommType.network) {
                    _networkDevices.Add (sensorInfo);
                } else {
                    _virtualDevices.Add (sensorInfo);
                }

                string[] strings = new string[3];
                strings [0] = sensorInfo.ID.ToString ();
                strings [1] = sensorInfo.Settings.Location;
                strings [2] = sensorInfo.Settings.Approach;
                _deviceView.AddRow (strings);
                _deviceView.Refresh ();
            }
        }
        /// <summary>
        /// Adds a row only and leaves the lists unchanged; used when stored lists are redisplayed
        /// and after a new virtual sensor is saved.
        /// </summary>
        private void AddSensor (SensorInfo sensorInfo) {
            string[] strings = new string[3];
            strings [0] = sensorInfo.ID.ToString ();
            strings [1] = sensorInfo.Settings.Location;
            strings [2] = sensorInfo.Settings.Approach;
            _deviceView.AddRow (strings);
            _deviceView.Refresh ();
        }
        /// <summary>
        /// Converts the combo text into the value stored in settings. STR("Search"),
        /// STR("Auto-detect") and STR("AutoDetect") become "Search", any text containing "COM" is
        /// returned as it is, and everything else, including an empty combo, gives "Search". "COM4"
        /// stays "COM4"; "ttyS0" becomes "Search".
        /// </summary>
        public string GetPortComboTextUntranslated () {
            if (_portCombo != null && _portCombo.Items != null && _portCombo.Items.Count > 0) {
                bool preDefined = false;
                string text = _portCombo.Text;
                for (int i = 0; i < _portCombo.Items.Count; i++) {
                    if (text == (string)_portCombo.Items [i]) {
                        if (text == SSMMatrixStrings.STR ("Search") ||
                                text == SSMMatrixStrings.STR ("Auto-detect") ||
                                text == SSMMatrixStrings.STR ("AutoDetect") ) {
                            text = "Search";
                            preDefined = true;
                            break;
                        } else if (text.IndexOf ("COM") >= 0) {
                            preDefined = true;
                            break;
                        } else {
                            continue;
                        }
                    }
                }

                if (!preDefined && text.IndexOf ("COM") >= 0) {
                    preDefined = true;
                }

                if (preDefined) {
                    return text;
                }
            }
            return "Search";
        }
        /// <summary>
        /// Applies an address book entry whose Type matches STR("Serial") or STR("Internet"); other
        /// types are ignored. Serial switches channel if needed and selects the entry's port, which
        /// gives index -1 if the port is not listed. Internet copies the address and port unless
        /// isSearch is set.
        /// </summary>
        public void AddUpdatedwxInfoFromAddressItem (AddressBookItem item, bool isSearch) {
            if (item.Type == SSMMatrixStrings.STR ("Serial")) {
                if (ConnectionType != wxInfo.CommType.serial) {
                    LoadControls (wxInfo.CommType.serial);
                    Invalidate ();
                }
                _portCombo.SelectedIndex = _portCombo.Items.IndexOf (item.COM_Port);
            } else if (item.Type == SSMMatrixStrings.STR ("Internet")) {
                if (ConnectionType != wxInfo.CommType.network) {
                    LoadControls (wxInfo.CommType.network);
                    Invalidate ();
                }
                if (!isSearch) {
                    _ipAddrBox.Text = item.IP_Address;
                    _tcpPortBox.Text = item.IP_Port;
                }
            }
        }

        /// <summary>
        /// On OK with a different folder, the global path is updated and
        /// VirtualSensorFilenameChanged is raised. VirtualSearch then runs whatever the result; its
        /// GetCommunicationSettings call copies _virtualBrowse.FilePath into the same setting in
        /// virtual mode.
        /// </summary>
        private void VirtualBrowseNewDialogResults (DialogResult result, string curFilename) {
            if ( result == DialogResult.OK && curFilename != SSMXProtocol.TelreRio.VirtualFilePath ) {
                SSMXProtocol.TelreRio.VirtualFilePath = curFilename;
                if ( VirtualSensorFilenameChanged != null ) {
                    VirtualSensorFilenameChanged ( this, null );
                }
            }
            VirtualSearch ();
        }

        /// <summary>
        /// Returns true when the folder exists. Otherwise it asks whether to create it: declining
        /// returns false, agreeing attempts creation. After the access-denied message the method
        /// still returns true.
        /// </summary>
        bool SimulationDirectoryExists () {
            string virtualDir = SSMXProtocol.TelreRio.VirtualFilePath;
            if (!Directory.Exists (virtualDir)) {
                BaseForm parent = (BaseForm)Parent;
                string message = SSMMatrixStrings.STR ("Directory specified does not exist. Create new directory?");
                Rectangle greater = new Rectangle (parent.ActualLocation.X, parent.ActualLocation.Y, parent.Width, parent.Height);
                MessageDlg msgDlg = new MessageDlg (message, 3, true,
                                                    greater, 0, 160, 100);
                msgDlg.Text = SSMMatrixStrings.STR ("Create directory?");
                msgDlg.ShowDialog ();
                msgDlg.BringToFront ();
                // The dialog's Result property decides, not the value returned by ShowDialog.
                if (!msgDlg.Result) {
                    return false;
                } else {
                    try {
                        Directory.CreateDirectory (virtualDir);
                    } catch (UnauthorizedAccessException ) {
                        MessageBox.Show ( "You have insufficient rights to create a new folder at" +
                                         string.Format ("{0}{1}\"{2}\".", Environment.NewLine, Environment.NewLine, virtualDir),
                                          "Unauthorized Access Notification");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The three columns ID, Location and Approach are 59, 85 and 71 wide, 215 in all; the ID
        /// column is locked.
        /// </summary>
        private void AddAutoViewColumns (SSMBaseListView listView) {
            SSMBaseListView.ColumnStruct column = new SSMBaseListView.ColumnStruct (SSMMatrixStrings.STR ("ID"));
            column._width = 59;
            column._locked = true;
            listView.AddColumn (column);
            column = new SSMBaseListView.ColumnStruct (SSMMatrixStrings.STR ("Location"));
            column._width = 85;
            listView.AddColumn (column);
            column = new SSMBaseListView.ColumnStruct (SSMMatrixStrings.STR ("Approach"));
            column._width = 71;
            listView.AddColumn (column);
        }

        /// <summary>
        /// Keeps the two search radios mutually exclusive by hand; clicking a button that is
        /// already checked leaves it checked.
        /// </summary>
        private void SearchRadioButtonsClick (object sender, EventArgs e) {
            if (sender == _quickSearchBtn) {
                _fullSearchBtn.Checked = false;
                if (!_quickSearchBtn.Checked)
                    _quickSearchBtn.Checked = true;
            } else if (sender == _fullSearchBtn) {
                _quickSearchBtn.Checked = false;
                if (!_fullSearchBtn.Checked)
                    _fullSearchBtn.Checked = true;
            }
            return;
        }

        private void RadioBtnMouseDown (MouseEventArgs e, int uID) {
            return;
        }
        private void RadioBtnMouseUp (MouseEventArgs e, int uID) {
            return;
        }

        /// <summary>
        /// Any channel other than serial writes into _ipTimeout, including virtual mode, where the
        /// box is hidden.
        /// </summary>
        private void TimeoutValueChange (int field, int val, double fval) {
            if (ConnectionType == wxInfo.CommType.serial) {
                _serialTimeout = _timeoutBox.FieldValues [0];
            } else {
                _ipTimeout = _timeoutBox.FieldValues [0];
            }
        }

        /// <summary>
        /// Forwards every row click to DeviceRow, which handles selection, repeat clicks and the
        /// "&lt; new... &gt;" row.
        /// </summary>
        private void DeviceViewRowClick (object sender, int column, int row, ArrayList details, MouseButtons button) {
            DeviceRow = row;
        }

        /// <summary>
        /// Closes any open popup on the full framework, or disposes an earlier dialog otherwise. It
        /// then opens the new-sensor dialog for the current folder and wires its OK, Cancel and
        /// Search events.
        /// </summary>
        private void CreateNewVirtualSensor () {
            BaseForm parent = (BaseForm)Parent;
            if ( BaseGlobals.FullFramework ) {
                if ( parent.BaseFormPopup != null ) {
                    parent.BaseFormPopup.Close ();
                }
            } else {
                if ( _newVirtualSensorDlg != null ) {
                    _newVirtualSensorDlg.Dispose ();
                    _newVirtualSensorDlg = null;
                }
            }


            // Contains blocks the protected folder and any path containing it; the program root
            // folder is blocked by exact match.
            if (!SSMXProtocol.TelreRio.VirtualFilePath.Contains (_protectedVirtualDirectory) && SSMXProtocol.TelreRio.VirtualFilePath != _rootObdelinDirectory) {
                _newVirtualSensorDlg = new NewVirtualSensorDlg (parent, SSMXProtocol.TelreRio.VirtualFilePath);
                _newVirtualSensorDlg.OKEvent += new NewVirtualSensorDlg.SensorInfoDlgEvent (NewVirtualSensorDlgOKEvent);
                _newVirtualSensorDlg.CancelEvent += new NewVirtualSensorDlg.SensorInfoDlgEvent (NewVirtualSensorDlgCancelEvent);
                _newVirtualSensorDlg.SearchEvent += new NewVirtualSensorDlg.SensorInfoDlgEvent (VirtualSearch);
                parent.CreatePopup (_newVirtualSensorDlg, SSMMatrixStrings.STR ("New Virtual Sensor"), false);
            } else {
                MessageBox.Show ( string.Format ("Cannot create a new sensor in protected directory{0}\"{1}\"", Environment.NewLine, _protectedVirtualDirectory) );
            }
        }
        /// <summary>
        /// Removes the trailing "&lt; new... &gt;" entry from all three columns, builds and saves a
        /// sensor file in the browse folder, adds the sensor only if the save succeeds, closes the
        /// dialog, and puts the "&lt; new... &gt;" row back at the end.
        /// </summary>
        private void NewVirtualSensorDlgOKEvent () {
            BaseForm parent = (BaseForm)Parent;
            if (_newVirtualSensorDlg != null) {
                _deviceView.Columns [0] ._strings.RemoveAt (_deviceView.Columns [0] ._strings.Count - 1);
                _deviceView.Columns [1] ._strings.RemoveAt (_deviceView.Columns [1] ._strings.Count - 1);
                _deviceView.Columns [2] ._strings.RemoveAt (_deviceView.Columns [2] ._strings.Count - 1);

                string path = _virtualBrowse.FilePath;
                string trackerFile = _newVirtualSensorDlg.TrackerFile;
                DateTime time = DateTime.Now;
                // The ID is built from the current minutes, seconds and fraction digits with
                // trailing zeros dropped: 07:45.120 gives "074512", which parses to 74512. The
                // largest possible value is 5959999.
                int id = int.Parse (time.ToString ("mmssFFF"));
                SensorInfo tempSensor = new SensorInfo (id);
                tempSensor.TrackerLogFile = trackerFile;
                tempSensor.Settings.Location = _newVirtualSensorDlg.FileName;
                tempSensor.Settings.Description = _newVirtualSensorDlg.FileName;
                // The serial number is the product model, then "V10", then the ID; the sensor file
                // is the chosen name with ".vsf" in the browse folder.
                string serialNumber = SSXDriver.ProductModel + "V10" + tempSensor.ID;
                tempSensor.SerialNumber = serialNumber;
                tempSensor.VirtualFile = Path.Combine (path, _newVirtualSensorDlg.FileName + ".vsf");
                tempSensor.Version = SSXDriver.SSMSystemVersion;
                tempSensor.DspVersion = SSXDriver.SSMDspCodeVersion;
                tempSensor.FpgaVersion = SSXDriver.SSMFpgaCodeVersion;
                tempSensor.FpaaVersion = SSXDriver.SSMFpaaCodeVersion;
                tempSensor.Supports.VersionInfo = SSXDriver.SSMDspCodeVersion;
                tempSensor.ConfigurationReceived = true;

                // The simulator takes the new sensor before the save, so it holds that sensor even
                // when saving fails.
                SSXDriver._simulator.VirtualSensor = tempSensor;
                if ( tempSensor.SaveConfigToFile ( tempSensor.VirtualFile ) ) {
                    _virtualDevices.Add (tempSensor);
                    AddSensor (tempSensor);
                }

                _newVirtualSensorDlg.Close ();
                _newVirtualSensorDlg.Dispose ();
                _newVirtualSensorDlg = null;
                if (parent.BaseFormPopup != null) {
                    parent.BaseFormPopup.Close ();
                }
                _connectBtn.Enabled = true;

                string[] strings = new string[3];
                strings [0] = SSMMatrixStrings.STR ("< new... >");
                _deviceView.AddRow (strings);
                _deviceView.Refresh ();
            }
        }
        /// <summary>
        /// Disposes the dialog and closes the popup; the list view keeps its "&lt; new... &gt;" row
        /// because nothing was removed.
        /// </summary>
        private void NewVirtualSensorDlgCancelEvent () {
            BaseForm parent = (BaseForm)Parent;
            if (_newVirtualSensorDlg != null) {
                _newVirtualSensorDlg.Dispose ();
                _newVirtualSensorDlg = null;
                if (parent.BaseFormPopup != null) {
                    parent.BaseFormPopup.Close ();
                }
            }
        }

        /// <summary>
        /// Opens the info popup for a valid row. It first closes the previous popup (full
        /// framework) or disposes the previous dialog, then wires the dialog's connect, previous,
        /// next and update events.
        /// </summary>
        public void ShowSensorInfoPopup (int row, List<SensorInfo> sensorList) {
            BaseForm parent = (BaseForm)Parent;
            if (row >= 0 && sensorList.Count > row) {
                if (BaseGlobals.FullFramework) {
                    if (parent.BaseFormPopup != null) {
                        parent.BaseFormPopup.Close ();
                    }
                } else {
                    if (_sensorInfoDlg != null) {
                        _sensorInfoDlg.Dispose();
                        _sensorInfoDlg = null;
                    }
                }

                _sensorInfoDlg = new SensorInfoDlg (parent, sensorList, row);
                _sensorInfoDlg.ConnectBtnClickEvent += new SensorInfoDlg.SensorInfoDlgEvent (SensorInfoDlgConnectBtnClick);
                _sensorInfoDlg.PrevSensorSelectedEvent += new SensorInfoDlg.SensorInfoDlgEvent (SensorInfoDlgPrevSensorSelected);
                _sensorInfoDlg.NextSensorSelectedEvent += new SensorInfoDlg.SensorInfoDlgEvent (SensorInfoDlgNextSensorSelected);
                _sensorInfoDlg.UpdateSensorInfoEvent += new SensorInfoDlg.SensorInfoDlgEvent (SensorInfoDlgUpdateSensorInfoEvent);
                parent.CreatePopup ( _sensorInfoDlg, SSMMatrixStrings.STR ("Sensor Info"), true );
            }
        }
        /// <summary>
        /// Selects the row shown in the dialog while the dialog still exists, closes it, and then
        /// runs the normal connect, which reads that selection.
        /// </summary>
        public void SensorInfoDlgConnectBtnClick () {
            Cursor.Current = Cursors.WaitCursor;
            _deviceView.RowSelected = _sensorInfoDlg.SelectedIndex;    // the sensor the dialog shows, after its previous/next

            BaseForm parent = (BaseForm)Parent;
            if (BaseGlobals.FullFramework) {
                _sensorInfoDlg.Close();
                parent.BaseFormPopup.Close ();
            } else {
                if ( _sensorInfoDlg != null ) {
                    _sensorInfoDlg.Close ();
                    _sensorInfoDlg.Dispose ();
                    _sensorInfoDlg = null;
                }
            }
            ConnectBtnClick (null, null);
        }

        public void SensorInfoDlgPrevSensorSelected () {

        }
        public void SensorInfoDlgNextSensorSelected () {

        }

        public void SensorInfoDlgUpdateSensorInfoEvent () {
            if (_sensorInfoDlg != null) {
                wxInfo.CommType comType = SSMXProtocol.TelreRio.CommunicationType;
            }
        }

        /// <summary>
        /// Clears the list view and only the current channel's list, then restores the starting
        /// prompt.
        /// </summary>
        public void ClearDevices () {
            _deviceView.ClearAll ();
            if (ConnectionType == wxInfo.CommType.serial) {
                _serialDevices.Clear ();
            } else if (ConnectionType == wxInfo.CommType.network) {
                _networkDevices.Clear ();
            } else {
                _virtualDevices.Clear ();
            }
            StatusMessage = SSMMatrixStrings.STR ("Press 'Search' to discover sensors.");
        }

        /// <summary>
        /// Starts a search that may connect by itself. With auto-detect off and IDs configured,
        /// only those IDs are queried, on SearchComports for a scan of all serial ports or on
        /// QuickAddDevices otherwise. Any other setup falls back to a normal search, whose finished
        /// call then connects because _quickStart is set.
        /// </summary>
        public void QuickStart () {
            _quickStart = true;
            if (!SSMXProtocol.TelreRio.AutoDetect && SSMXProtocol.TelreRio.DeviceIDs.Length != 0) {
                _searchCancelBtn.Text = SSMMatrixStrings.STR ("Cancel");
                GetCommunicationSettings ();
                _connectBtn.Enabled = false;
                // Setting DeviceRow to -1 disables Connect and sets the select or search hint
                // before the search starts.
                this.DeviceRow = -1;
                _deviceView.RowSelected = -1;
                _prevRowSelected = -1;
                _deviceView.RowSelected = -1;

                if (ConnectionType == wxInfo.CommType.serial) {
                    _serialRowSelected = -1;
                } else if (ConnectionType == wxInfo.CommType.network) {
                    _networkRowSelected = -1;
                } else {
                    // A missing virtual folder leads to the create prompt; declining restores the
                    // Search button and the Closed state.
                    if (!SimulationDirectoryExists ()) {
                        _searchCancelBtn.Text = SSMMatrixStrings.STR ("Search");
                        ConnectionState = CommStatus.Closed;
                        return;
                    }
                    _virtualRowSelected = -1;
                }

                //check comm type first
                if (ConnectionType == wxInfo.CommType.serial && SearchCommPorts) {
                    EnableInputs (false);
                    ConnectionState = CommStatus.Opening;
                    _deviceView.ClearAll ();
                    _deviceView.Refresh ();
                    _serialDevices.Clear ();
                    _searchCommPortsFinished = false;
                    _searchThread = new Thread (SearchComports);
                    _searchThread.Start ();
                } else {
                    // The port is reopened on the UI thread here, unlike Search, which opens it on
                    // the worker. QuickAddDevices then communicates over that open port.
                    SSXDriver.ClosePort ();
                    if (SSXDriver.OpenPort () == 1) {

                        ConnectionState = CommStatus.Opening;
                        if (ConnectionType == wxInfo.CommType.serial) {
                            StatusMessage = SSMMatrixStrings.STR ("Searching") + " " +
                                            SSMXProtocol.TelreRio.SerialPortName + "...";
                        } else {
                            StatusMessage = SSMMatrixStrings.STR ("Searching for sensors...");
                        }
                        EnableInputs (false);
                        _deviceView.ClearAll ();
                        _deviceView.Refresh ();


                        _searchThread = new Thread(QuickAddDevices);
                        _searchThread.Start();
                    } else {
                        if (ConnectionType == wxInfo.CommType.serial) {
                            StatusMessage = SSMMatrixStrings.STR("Could not open ") + SSMXProtocol.TelreRio.SerialPortName + ".";
                        } else if (ConnectionType == wxInfo.CommType.network) {
                            StatusMessage = SSMMatrixStrings.STR("Unable to establish tcp/ip connection.");
                        }
                    }
                }
            } else {
                SearchBtnClick ( null, null );
            }
        }

        /// <summary>
        /// Runs on a worker thread. It broadcasts twice, 10 ms apart, then asks each configured ID
        /// for its serial number. Each ID that answers becomes a SensorInfo with its configuration
        /// and port, posted with BeginInvoke. At the end the port is closed and a finished call is
        /// posted after the sensors.
        /// </summary>
        public void QuickAddDevices () {
            // During a scan of all serial ports the serial list is not cleared, so results from
            // several ports add up.
            if (ConnectionType == wxInfo.CommType.serial) {
                if (!SearchCommPorts) {
                    _serialDevices.Clear ();
                }
            } else if (ConnectionType == wxInfo.CommType.network) {
                _networkDevices.Clear ();
            } else {
                _virtualDevices.Clear ();
            }

            //send broadcast to change idIn
            StopPushMsg stopPushMsg = new StopPushMsg ();
            stopPushMsg.ChangeCommID = 0xFFFFFF;
            stopPushMsg.IgnoreError = true;
            stopPushMsg.Mode = SSXMsg.MsgMode.Quiet;
            stopPushMsg.Duration = 150; // milliseconds
            //send broadcast command to address all sensors to be ready
            for (int i = 0; i < 2; i++) {
                stopPushMsg.Communicate ();
                Thread.Sleep (10);
            }

            // The kill flag is checked only after a sensor has answered, so IDs that do not answer
            // are all tried even after a cancel.
            foreach (int id in SSMXProtocol.TelreRio.DeviceIDs) {
                SerialNumberGetMsg serialNumber = new SerialNumberGetMsg ();
                serialNumber.ChangeCommID = id;
                if (serialNumber.Communicate ()) {
                    SensorInfo sensor = new SensorInfo (id);
                    sensor.SerialNumber = serialNumber.SerialNumber;
                    sensor.GetConfig ();
                    sensor.CommPort = SSMXProtocol.TelreRio.SerialPortName;
                    // BeginInvoke queues the call without waiting; calls run on the UI thread in
                    // the order they were posted, so the finished post below arrives after every
                    // sensor.
                    _ = BeginInvoke(addSensorDelegate, new object [] { sensor, false });
                    if ( KillSearchThread ) {
                        break;
                    }
                }
            }
            SSXDriver.ClosePort ();
            _ = BeginInvoke(addSensorDelegate, new object [] { null, true });
        }

        /// <summary>
        /// Rewrites the Location and Approach cells of row SSXDriver.SensorIndex in the list view
        /// of the most recently constructed panel. Nothing changes unless that view has at least
        /// three columns and the index fits both columns' string lists. The stored SensorInfo
        /// objects are not touched.
        /// </summary>
        public static void UpdateDeviceView (string location, string approach) {
            lock (_deviceViewLocker) {
                if (_deviceViewRef != null &&
                        _deviceViewRef.Columns.Length >= 3 &&
                        SSXDriver.SensorIndex >= 0 && 
                        SSXDriver.SensorIndex < _deviceViewRef.Columns [1] ._strings.Count && 
                        SSXDriver.SensorIndex < _deviceViewRef.Columns [2] ._strings.Count
                   ) {
                    _deviceViewRef.Columns [1] ._strings [SSXDriver.SensorIndex] = location;
                    _deviceViewRef.Columns [2] ._strings [SSXDriver.SensorIndex] = approach;
                    _deviceViewRef.Refresh ();
                }
            }
        }
    }
}
