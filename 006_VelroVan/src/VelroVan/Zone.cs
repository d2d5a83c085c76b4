/*
 * Provides two small popup panels for editing a zone polygon. ZoneDlg shows four arrow buttons
 * that shift every polygon point by one unit, a zone selector list and a counting checkbox. When
 * the current sensor supports it, ZoneDlg also shows delay and extend spinners. It writes changes
 * into the Zone it holds and raises events for its owner. ZoneNodeDlg offers the same four arrows
 * for a single polygon vertex. Both draw into the base class bitmap and hold the pressed arrow in
 * _bumperPressed from mouse-down to mouse-up; ZoneDlg's Zones setter must run before ChangeZone,
 * which uses the list it creates.
 */
using System;
using LorvoRa;
using TelreRio;
using SSMXProtocol;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using SSMCommon;

namespace VelroVan
{
    public class ZoneDlg : BaseDlgBox
    {
        private Font _font;
        private Icon _greenLedIcon;
        private Icon _grayLedIcon;
        private Icon _blueDownBumper;
        private Icon _blueDownBumperPressed;
        private Icon _blueUpBumper;
        private Icon _blueUpBumperPressed;
        private Icon _redDownBumper;
        private Icon _redDownBumperPressed;
        private Icon _redUpBumper;
        private Icon _redUpBumperPressed;
        private Icon _downBumper;
        private Icon _downBumperPressed;
        private Icon _upBumper;
        private Icon _upBumperPressed;
        private Icon _leftBumper;
        private Icon _leftBumperPressed;
        private Icon _rightBumper;
        private Icon _rightBumperPressed;
        private Zone _zone;
        /// <summary>
        /// Entry i tells whether channel i maps this zone, read from MappedZones at the zone's ID;
        /// ChangeZone refreshes it.
        /// </summary>
        private bool[] _channelCfg;
        private Rectangle[] _channelRect;
        private int _channelPressed;
        /// <summary>
        /// Arrow index 0 to 3 from the last mouse-down, or -1; 0 and 1 move Y by -1 and +1, 2 and 3
        /// move X by -1 and +1.
        /// </summary>
        private int _bumperPressed;
        private Rectangle[] _bumperRect;
        /// <summary>
        /// Repeats moves while an arrow is held: first tick after 500 ms, then every 100 ms.
        /// </summary>
        private Timer _bumperTimer;
        private ComboBox _zoneList;
        private IncDecBox _extendBox;
        private IncDecBox _delayBox;
        private SSMBaseLabel _delayLbl;
        private SSMBaseLabel _extendLbl;
        private SSMBaseCheckBox _countingCB;
        /// <summary>
        /// Read once in the constructor; when false the delay and extend spinners and labels are
        /// never created, so every use of them is guarded by this flag.
        /// </summary>
        private bool _supportsDelayExtend;

        public delegate void ZoneDlgEvent(object sender, int index);
        public delegate void OutputSettingsDlgEvent(object sender, double val);
        public delegate void CountingZoneStateChangedEvent(object sender, FPoint[] points);

        /// <summary>
        /// Each channelCfg entry must have a MappedZones that can be indexed by zone.ID. A
        /// sensorPosition outside 0 to 3 leaves all eight arrow icon fields null.
        /// </summary>
        public ZoneDlg(ref Zone zone, Channel[] channelCfg, int sensorPosition)
        {
            _font = new Font("Tahoma", 8, FontStyle.Bold);

            _zone = zone;
            _channelCfg = new bool[channelCfg.Length];
            for (int i = 0; i < _channelCfg.Length; i++)
                _channelCfg[i] = channelCfg[i].MappedZones[zone.ID];

            _channelPressed = -1;
            _bumperPressed = -1;
            //Load the graphic
            Assembly asmbly = System.Reflection.Assembly.GetExecutingAssembly();
            Stream strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.tinyGreenLED.ico");
            _greenLedIcon = new Icon(strm, 9, 10);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.tinyGrayLED.ico");
            _grayLedIcon = new Icon(strm, 9, 10);

            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayDownBumper.ico");
            _downBumper = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayDownBumperPressed.ico");
            _downBumperPressed = new Icon(strm, 17, 17);

            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayUpBumper.ico");
            _upBumper = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayUpBumperPressed.ico");
            _upBumperPressed = new Icon(strm, 17, 17);

            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayLeftBumper.ico");
            _leftBumper = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayLeftBumperPressed.ico");
            _leftBumperPressed = new Icon(strm, 17, 17);

            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayRightBumper.ico");
            _rightBumper = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayRightBumperPressed.ico");
            _rightBumperPressed = new Icon(strm, 17, 17);

            // Picks arrow icons by sensor side. With 0, the first pair of buttons shows down and
            // up and the second pair shows left and right. With 1, left and right go on the first
            // pair and up and down on the second. Values 2 and 3 repeat 0 and 1 with each pair's
            // icons swapped.
            if (sensorPosition == 0) // bottom
            {
                _blueDownBumper = _downBumper;
                _blueDownBumperPressed = _downBumperPressed;
                _blueUpBumper = _upBumper;
                _blueUpBumperPressed = _upBumperPressed;
                _redDownBumper = _leftBumper;
                _redDownBumperPressed = _leftBumperPressed;
                _redUpBumper = _rightBumper;
                _redUpBumperPressed = _rightBumperPressed;
            }
            else if (sensorPosition == 1) // left
            {
                _blueDownBumper = _leftBumper;
                _blueDownBumperPressed = _leftBumperPressed;
                _blueUpBumper = _rightBumper;
                _blueUpBumperPressed = _rightBumperPressed;
                _redDownBumper = _upBumper;
                _redDownBumperPressed = _upBumperPressed;
                _redUpBumper = _downBumper;
                _redUpBumperPressed = _downBumperPressed;
            }
            else if (sensorPosition == 2) // top
            {
                _blueDownBumper = _upBumper;
                _blueDownBumperPressed = _upBumperPressed;
                _blueUpBumper = _downBumper;
                _blueUpBumperPressed = _downBumperPressed;
                _redDownBumper = _rightBumper;
                _redDownBumperPressed = _rightBumperPressed;
                _redUpBumper = _leftBumper;
                _redUpBumperPressed = _leftBumperPressed;
            }
            else if (sensorPosition == 3) // right
            {
                _blueDownBumper = _rightBumper;
                _blueDownBumperPressed = _rightBumperPressed;
                _blueUpBumper = _leftBumper;
                _blueUpBumperPressed = _leftBumperPressed;
                _redDownBumper = _downBumper;
                _redDownBumperPressed = _downBumperPressed;
                _redUpBumper = _upBumper;
                _redUpBumperPressed = _upBumperPressed;
            }
            BorderStyle = DlgBorderStyle.Cross;
            BorderColor = Color.Lime;
            BackColor = MatrixColors._ZoneFill;
            DragAbility = DragState.OnlyByFrame;
            _channelRect = new Rectangle[4];
            // Hit rectangles sit at the same 17-pixel spots OnPaint draws the icons at, passed
            // through MultiAdjust like the other control bounds.
            _bumperRect = new Rectangle[4];
            _bumperRect[0] = (BaseGlobals.MultiAdjust(new Rectangle(43, 5, 17, 17), true, true, false));
            _bumperRect[1] = (BaseGlobals.MultiAdjust(new Rectangle(61, 5, 17, 17), true, true, false));
            _bumperRect[2] = (BaseGlobals.MultiAdjust(new Rectangle(83, 5, 17, 17), true, true, false));
            _bumperRect[3] = (BaseGlobals.MultiAdjust(new Rectangle(101, 5, 17, 17), true, true, false));

            // Starts disabled; OnMouseDown enables it only when an arrow is hit.
            _bumperTimer = new Timer();
            _bumperTimer.Interval = 500;
            _bumperTimer.Tick += new EventHandler(BumperTimerTick);
            _bumperTimer.Enabled = false;

            Font f = new Font("Tahoma", 8, FontStyle.Bold);
            _supportsDelayExtend = SSXDriver.CurrentSensor.Supports.ZoneDelayExtend;

            // Height 90 leaves a row for the spinners at y 37 and their labels. Without them the
            // panel is 56 high and the checkbox moves up into that row.
            Width = 135;
            if (_supportsDelayExtend)
                Height = 90;
            else
                Height = 56;

            //Add a counting zone checkbox
            _countingCB = new SSMBaseCheckBox(1);
            // The check state is seeded from the zone before the handler is attached below, so
            // this assignment does not reach the handler.
            _countingCB.Checked = _zone.IsCounting;
            if (!_supportsDelayExtend)
            {
                _countingCB.Bounds = (BaseGlobals.MultiAdjust(5, 37, 125, 14, true, true, false));
                _countingCB.TextBounds = (new Rectangle(5, 37, 125, 14));
            }
            else
            {
                _countingCB.Bounds = (BaseGlobals.MultiAdjust(5, 67, 125, 14, true, true, false));
                _countingCB.TextBounds = (new Rectangle(5, 67, 125, 14));
            }
            _countingCB.Text = (SSMMatrixStrings.STR("Make small zone"));
            _countingCB.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(_countingCB_CheckStateChanged);
            _countingCB.BackColor = MatrixColors._ZoneFill;
            Controls.Add(_countingCB);
            AddLabel(_countingCB.Label);


            if (_supportsDelayExtend)
            {
                // Both spinners take a single field from 0 to 25 with one decimal and wrap at the
                // ends. Their text is seeded in the same "0.0 s" form, so 2.5 shows as "2.5 s".
                // Changed, Incremented and Decremented all call one handler.
                _delayBox = new IncDecBox("25");
                _delayBox.Location = (BaseGlobals.MultiAdjust(new Point(5, 37), true, true, false));
                _delayBox.FieldMaxValues = new double[] { 25 };
                _delayBox.WrapFields = new bool[] { true };
                _delayBox.FieldMinValues = new double[] { 0 };
                _delayBox.PrecisionFields = new int[] { 1 };
                _delayBox.InputString = (zone.Delay.ToString("0.0 s"));
                _delayBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(DelayChanged);
                _delayBox.Incremented += new IncDecBox.IncDecBoxEvent(DelayChanged);
                _delayBox.Decremented += new IncDecBox.IncDecBoxEvent(DelayChanged);
                _extendBox = new IncDecBox("25");
                _extendBox.Location = (BaseGlobals.MultiAdjust(new Point(72, 37), true, true, false));
                _extendBox.FieldMaxValues = new double[] { 25 };
                _extendBox.WrapFields = new bool[] { true };
                _extendBox.FieldMinValues = new double[] { 0 };
                _extendBox.PrecisionFields = new int[] { 1 };
                _extendBox.InputString = (zone.Extend.ToString("0.0 s"));
                _extendBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(ExtendChanged);
                _extendBox.Incremented += new IncDecBox.IncDecBoxEvent(ExtendChanged);
                _extendBox.Decremented += new IncDecBox.IncDecBoxEvent(ExtendChanged);
                Controls.Add(_delayBox);
                Controls.Add(_extendBox);

                // Labels sit above the spinners at y 22, drawn in OnPaint rather than added as
                // controls.
                Font f1 = new Font("Tahoma", 6, FontStyle.Bold);
                _delayLbl = new SSMBaseLabel(new Rectangle(0, 22, 55, 18));
                _delayLbl.TextFont = f1;
                _delayLbl.TextColor = Color.Black;
                _delayLbl.TextAlign = SSMBaseLabel.Alignment.Right;
                _delayLbl.Text = SSMMatrixStrings.STR("Delay (secs)");
                AddLabel(_delayLbl);

                _extendLbl = new SSMBaseLabel(new Rectangle(65, 22, 60, 18));
                _extendLbl.TextFont = f1;
                _extendLbl.TextColor = Color.Black;
                _extendLbl.TextAlign = SSMBaseLabel.Alignment.Right;
                _extendLbl.Text = SSMMatrixStrings.STR("Extend (secs)");
                AddLabel(_extendLbl);
            }
        }

        /// <summary>
        /// Builds the selector with one item "Z" plus ID+1 for each zone that is not Hidden, so ID
        /// 0 shows as Z1. Every set creates and adds a new ComboBox.
        /// </summary>
        public Zone[] Zones
        {
            set
            {
                //Add a zone dropdown control
                _zoneList = new ComboBox();
                _zoneList.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 7, FontStyle.Bold), true, true );
                _zoneList.Bounds = BaseGlobals.MultiAdjust(new Rectangle(1, 1, 29, 26), true, true, false);
                _zoneList.Width += (15);
                for (int z = 0; z < value.Length; z++)
                {
                        if (value[z].State != Zone.ZoneState.Hidden)
                            _zoneList.Items.Add(SSMMatrixStrings.STR("Z") + (value[z].ID + 1).ToString());
                }

                // Selects the current zone by its text; a hidden zone gives -1 and no selection.
                // This runs before the handler is attached, so building the list raises no
                // SelectZone.
                _zoneList.SelectedIndex = (_zoneList.Items.IndexOf(SSMMatrixStrings.STR("Z") + (_zone.ID + 1).ToString()));
   
                _zoneList.DropDownStyle = ComboBoxStyle.DropDownList;
                _zoneList.SelectedIndexChanged += ZoneCboSelectedIndexChanged ;
                Controls.Add(_zoneList);
                _zoneList.Visible = true;
            }
        }

        public event ZoneDlgEvent MoveZone;
        public event ZoneDlgEvent SelectZone;
        public event OutputSettingsDlgEvent ZoneEvent;
        public event CountingZoneStateChangedEvent CountEvent;

        /// <summary>
        /// Passes the zone's polygon to CountEvent and leaves IsCounting untouched here.
        /// </summary>
        private void _countingCB_CheckStateChanged(object sender, EventArgs e)
        {
            if (CountEvent != null)
                CountEvent.Invoke(this, _zone.Polygon);
        }

        /// <summary>
        /// Stores the spinner's numeric value as float. ZoneEvent always carries 0, so listeners
        /// learn only that a setting changed. DelayChanged does the same for Delay.
        /// </summary>
        private void ExtendChanged(int field, int val, double fval)
        {
            _zone.Extend = (float)fval;
            if (ZoneEvent != null)
                ZoneEvent.Invoke(this, 0);
        }

        private void DelayChanged(int field, int val, double fval)
        {
            _zone.Delay = (float)fval;
            if (ZoneEvent != null)
                ZoneEvent.Invoke(this, 0);
        }

        /// <summary>
        /// Draws into the base class _bitmap rather than e.Graphics, then calls base.OnPaint, and
        /// disposes its Graphics last. Each arrow shows its pressed icon only while _bumperPressed
        /// equals its index.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            SolidBrush textColor = new SolidBrush(MatrixColors._PopupDlgBackground);
            Brush fillColor = new SolidBrush(Color.Lime);
            Brush dashColor = new SolidBrush(Color.Black);
            Color borderColor = Color.Lime;
            Pen borderPen = new Pen(Color.Black);
            //Border and little fill rectangle
            BaseGlobals.FillRectangle(g, Color.White, 41, 2, 78, 21, false);
            BaseGlobals.DrawRectangle(g, borderColor, 41, 2, 78, 21, false);

            Font f2 = new Font("Tahoma", 6, FontStyle.Bold);
            if (_supportsDelayExtend)
            {
                _delayLbl.OnDraw(g, false);
                _extendLbl.OnDraw(g, false);
            }
           
            if (_bumperPressed == 0)
                BaseGlobals.DrawIcon(g, _blueDownBumperPressed, 43, 5, false);
            else
                BaseGlobals.DrawIcon(g, _blueDownBumper, 43, 5, false);

            if (_bumperPressed == 1)
                BaseGlobals.DrawIcon(g, _blueUpBumperPressed, 61, 5, false);
            else
                BaseGlobals.DrawIcon(g, _blueUpBumper, 61, 5, false);

            if (_bumperPressed == 2)
                BaseGlobals.DrawIcon(g, _redDownBumperPressed, 83, 5, false);
            else
                BaseGlobals.DrawIcon(g, _redDownBumper, 83, 5, false);

            if (_bumperPressed == 3)
                BaseGlobals.DrawIcon(g, _redUpBumperPressed, 101, 5, false);
            else
                BaseGlobals.DrawIcon(g, _redUpBumper, 101, 5, false);

            base.OnPaint(e);
            g.Dispose();
        }

        /// <summary>
        /// Runs while an arrow is held. It disables the timer first and re-enables it last, so the
        /// next tick is timed from after this move. Each tick shifts every point one unit and
        /// raises MoveZone with the zone ID, then drops the interval to 100 ms. Holding button 3
        /// moves the zone at about 500, 600 and 700 ms, and so on, each time adding 1 to every X.
        /// Without a MoveZone listener, nothing moves but the timer keeps running.
        /// </summary>
        private void BumperTimerTick(object sender, EventArgs e)
        {
            _bumperTimer.Enabled = false;
            if (_bumperPressed >= 0)
            {
                if (MoveZone != null)
                {
                    //move the whole zone
                    int dx = 0;
                    int dy = 0;
                    switch (_bumperPressed)
                    {
                        case 0: dy = -1; break;
                        case 1: dy = 1; break;
                        case 2: dx = -1; break;
                        case 3: dx = 1; break;
                    }
                    // The shifted array is written back through the Polygon setter before MoveZone
                    // fires, so the handler sees the moved zone.
                    FPoint[] pts = _zone.Polygon;
                    for (int i = 0; i < pts.Length; i++)
                    {
                        pts[i].X += dx;
                        pts[i].Y += dy;
                    }
                    _zone.Polygon = pts;

                    MoveZone.Invoke(this, _zone.ID);
                }
                if (_bumperTimer.Interval > 100)
                    _bumperTimer.Interval = 100;
                _bumperTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Records the arrow under the cursor and repaints just that arrow. A hit starts the repeat
        /// timer, and only a press outside every arrow reaches the base class handling.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            _channelPressed = -1;
            _bumperPressed = -1;
            for (int i = 0; i < _bumperRect.Length; i++)
            {
                if (_bumperRect[i].Contains(e.X, e.Y))
                {
                    _bumperPressed = i;
                    Invalidate(_bumperRect[i]);
                }
            }
            if (_bumperPressed >= 0)
                _bumperTimer.Enabled = true;
            if ((_channelPressed == -1) && (_bumperPressed == -1))
                base.OnMouseDown(e);
        }

        /// <summary>
        /// Stops repeating and resets the interval to 500 ms, so the next hold waits again. A
        /// release inside the pressed arrow moves one more step, so a quick click moves exactly one
        /// unit. A release elsewhere adds nothing, and the pressed state is cleared in both cases.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _bumperTimer.Enabled = false;
            _bumperTimer.Interval = 500;

            if (_bumperPressed > -1)
            {
                if ((_bumperRect[_bumperPressed].Contains(e.X, e.Y)) && (MoveZone != null))
                {
                    int dx = 0;
                    int dy = 0;
                    switch (_bumperPressed)
                    {
                        case 0: dy = -1; break;
                        case 1: dy = 1; break;
                        case 2: dx = -1; break;
                        case 3: dx = 1; break;
                    }
                    FPoint[] pts = _zone.Polygon;
                    for (int i = 0; i < pts.Length; i++)
                    {
                        pts[i].X += dx;
                        pts[i].Y += dy;
                    }
                    _zone.Polygon = pts;
                    MoveZone.Invoke(this, _zone.ID);
                }
                // The index is kept before clearing so that arrow is repainted in its unpressed
                // icon.
                int index = _bumperPressed;
                _bumperPressed = -1;
                Invalidate(_bumperRect[index]);
            }
        }
        
        /// <summary>
        /// Retargets the panel to another zone. It needs the Zones setter to have run and
        /// channelCfg shaped as in the constructor. Setting SelectedIndex to a different entry
        /// raises SelectedIndexChanged, so SelectZone fires back to the owner.
        /// </summary>
        public void ChangeZone(ref Zone zone, Channel[] channelCfg)
        {
            _zone = zone;
            _zoneList.SelectedIndex = (_zoneList.Items.IndexOf(SSMMatrixStrings.STR("Z") + (zone.ID + 1).ToString()));
            if (_supportsDelayExtend)
            {
                _delayBox.InputString = zone.Delay.ToString("0.0 s");
                _extendBox.InputString = zone.Extend.ToString("0.0 s");
            }
            for (int i = 0; i < _channelCfg.Length; i++)
                _channelCfg[i] = channelCfg[i].MappedZones[_zone.ID];

            _countingCB.Checked = _zone.IsCounting;

            // Invalidates a strip to the right of the arrows; Refresh then repaints the whole
            // panel.
            Invalidate(BaseGlobals.MultiAdjust(new Rectangle(115, 2, 75, 21), true, true, false)); 
             
            this.Refresh();
        }

        /// <summary>
        /// Passes the position in the list of visible zones, not the zone ID; they differ when an
        /// earlier zone is hidden. With zones 0 to 2 and zone 1 hidden, picking Z3 gives 1.
        /// </summary>
        private void ZoneCboSelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectZone != null)
                SelectZone(this, _zoneList.SelectedIndex);
        }
    }

    /// <summary>
    /// One-vertex editor. _nodeID is used directly as an index into the zone polygon and chooses
    /// the label color.
    /// </summary>
    public class ZoneNodeDlg : BaseDlgBox
    {
        private Font _font;
        private Icon _blueDownBumper;
        private Icon _blueDownBumperPressed;
        private Icon _blueUpBumper;
        private Icon _blueUpBumperPressed;
        private Icon _redDownBumper;
        private Icon _redDownBumperPressed;
        private Icon _redUpBumper;
        private Icon _redUpBumperPressed;
        private Zone _zone;
        private int _nodeID;
        private int _bumperPressed;
        private Rectangle[] _bumperRect;

        /// <summary>
        /// Carries the zone ID and the index of the moved vertex.
        /// </summary>
        public delegate void ZoneDlgEvent(object sender, int zoneIndex, int nodeIndex);

        /// <summary>
        /// Arrow icons are fixed as down, up, left and right with no sensor-side mapping. Hit
        /// rectangles are not passed through MultiAdjust, matching the raw coordinates OnPaint
        /// draws at.
        /// </summary>
        public ZoneNodeDlg(ref Zone zone, int node)
        {
            _font = new Font("Tahoma", 8, FontStyle.Bold);

            _zone = zone;
            _nodeID = node;
            _bumperPressed = -1;
            //Load the graphic
            Assembly asmbly = System.Reflection.Assembly.GetExecutingAssembly();
            Stream strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayDownBumper.ico");
            _blueDownBumper = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayDownBumperPressed.ico");
            _blueDownBumperPressed = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayUpBumper.ico");
            _blueUpBumper = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayUpBumperPressed.ico");
            _blueUpBumperPressed = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayLeftBumper.ico");
            _redDownBumper = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayLeftBumperPressed.ico");
            _redDownBumperPressed = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayRightBumper.ico");
            _redUpBumper = new Icon(strm, 17, 17);
            strm = asmbly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayRightBumperPressed.ico");
            _redUpBumperPressed = new Icon(strm, 17, 17);

            BorderStyle = DlgBorderStyle.Cross;
            BorderColor = Color.Lime;
            BackColor = MatrixColors._ZoneFill;
            DragAbility = DragState.OnlyByFrame;
            _bumperRect = new Rectangle[4];
            _bumperRect[0] = new Rectangle(23, 5, 17, 17);
            _bumperRect[1] = new Rectangle(41, 5, 17, 17);
            _bumperRect[2] = new Rectangle(63, 5, 17, 17);
            _bumperRect[3] = new Rectangle(81, 5, 17, 17);

            Width = 164;
            Height = 26;
        }

        public event ZoneDlgEvent MoveNode;

        /// <summary>
        /// Nodes 0 to 3 color the zone label blue, red, orange or violet; any other node keeps
        /// lime. Drawing goes through Graphics directly on _bitmap, then base.OnPaint runs.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            
            SolidBrush vioTextColor = new SolidBrush(MatrixColors._PopupDlgBackground);

            Brush textColor = new SolidBrush(Color.Lime);
            switch (_nodeID)
            {
                case (0): textColor = new SolidBrush(Color.Blue); break;
                case (1): textColor = new SolidBrush(Color.Red); break;
                case (2): textColor = new SolidBrush(Color.Orange); break;
                case (3): textColor = new SolidBrush(Color.Violet); break;
            }                           
            Brush fillColor = new SolidBrush(Color.Black);
            Pen borderColor = new Pen(Color.Lime);
            Pen borderPen = new Pen(Color.Black);
            //Border, little fill rectangle, and small Zone Number Label
            g.FillRectangle(new SolidBrush(Color.White), 21, 2, 128, 21);
            g.DrawRectangle(borderColor, 21, 2, 128, 21);
            Font f = new Font("Tahoma", 6, FontStyle.Bold);
            g.DrawString(SSMMatrixStrings.STR("Z") +  (_zone.ID + 1).ToString(), _font, textColor, 3, 6);
            if (_bumperPressed == 0)
                g.DrawIcon(_blueDownBumperPressed, 23, 5);
            else
                g.DrawIcon(_blueDownBumper, 23, 5);

            if (_bumperPressed == 1)
                g.DrawIcon(_blueUpBumperPressed, 41, 5);
            else
                g.DrawIcon(_blueUpBumper, 41, 5);

            if (_bumperPressed == 2)
                g.DrawIcon(_redDownBumperPressed, 63, 5);
            else
                g.DrawIcon(_redDownBumper, 63, 5);

            if (_bumperPressed == 3)
                g.DrawIcon(_redUpBumperPressed, 81, 5);
            else
                g.DrawIcon(_redUpBumper, 81, 5);


            // Centers the fixed text on x 125 by subtracting half its measured width.
            SizeF sz = g.MeasureString("200,200", _font);
            g.DrawString("200,200", _font, fillColor, 125 - sz.Width/2, 6);
            base.OnPaint(e);
            g.Dispose();
            
        }

        /// <summary>
        /// Same hit test as ZoneDlg, but no timer is started, so holding an arrow does not repeat.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            _bumperPressed = -1;
            for (int i = 0; i < _bumperRect.Length; i++)
            {
                if (_bumperRect[i].Contains(e.X, e.Y))
                {
                    _bumperPressed = i;
                    Invalidate(_bumperRect[i]);
                }
            }
            if (_bumperPressed == -1)
                base.OnMouseDown(e);
        }

        /// <summary>
        /// Moves only the vertex at _nodeID, one unit for each release inside the pressed arrow.
        /// _nodeID must be a valid index into the polygon.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_bumperPressed > -1)
            {
                if ((_bumperRect[_bumperPressed].Contains(e.X, e.Y)) && (MoveNode != null))
                {
                    int dx = 0;
                    int dy = 0;
                    switch (_bumperPressed)
                    {
                        case 0: dy = -1; break;
                        case 1: dy = 1; break;
                        case 2: dx = -1; break;
                        case 3: dx = 1; break;
                    }
                    FPoint[] pts = _zone.Polygon;
                    pts[_nodeID].X += dx;
                    pts[_nodeID].Y += dy;
                    _zone.Polygon = pts;
                    MoveNode.Invoke(this, _zone.ID, _nodeID);
                }
                int index = _bumperPressed;
                _bumperPressed = -1;
                Invalidate(_bumperRect[index]);
            }
        }

        /// <summary>
        /// Invalidates only the right part, x 99 to 149; Refresh then repaints the whole panel with
        /// the new zone label and color.
        /// </summary>
        public void ChangeNode(ref Zone zone, int node)
        {
            _zone = zone;
            _nodeID = node;
            Invalidate(new Rectangle(99, 2, 50, 21));
            this.Refresh();
        }
    }
}
