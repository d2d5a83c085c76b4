/*
 * Shows a small dialog with no title bar where the user can nudge a node's position or a stop
 * bar's distance with four arrow bumpers, edit the node width, and ask for deletion. Positions and
 * width arrive in feet and are held in meters while SSXDriver.MetricUnits is set. They are
 * converted back to feet whenever LocationChange is raised or a property is read. A press on a
 * bumper steps the value once, sets a pressed flag and starts _bumperTimer, whose ticks keep
 * stepping (first after 500 ms, then every 100 ms) until OnMouseUp clears the flag. The mode
 * decides which bumpers are hit-tested and drawn and which coordinate a step changes, while the
 * sensor location decides which arrow icon each bumper shows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Resources;
using System.Reflection;
using System.IO;

using LorvoRa;
using SSMCommon;
using SSMXProtocol;
using WxCommunication;
using TelreRio;


namespace VelroVan
{
    /// <summary>
    /// A dialog box for miscellaneous node operations.
    /// </summary>
    public class NodeOptionsDlg : BaseDlgBox
    {
        #region Variables
        /// <summary>
        /// Bold font used both to measure and to draw the location text in OnPaint.
        /// </summary>
        private Font _font;
        /// <summary>
        /// Holds a NodeMode value cast to int; it selects the layout, the hit tests, the bumpers
        /// drawn and which coordinate a step changes.
        /// </summary>
        private int _mode;
        /// <summary>
        /// Holds a SensorLocation value cast to int; SetupButtonIcons uses it to choose which arrow
        /// icon each bumper shows.
        /// </summary>
        private int _sensorLoc;
        /// <summary>
        /// Node X or stop bar distance, in feet, or in meters when SSXDriver.MetricUnits is set;
        /// metric steps are 0.1 and imperial steps are 1.
        /// </summary>
        private double _xLoc;
        /// <summary>
        /// Node Y in the same units as _xLoc; the stop bar branches never step it, and the
        /// StopbarDistance setter sets it to 0.
        /// </summary>
        private double _yLoc;
        /// <summary>
        /// Node width in feet, or in meters when metric; WidthBoxChanged refreshes it from the
        /// width box in the box's own units.
        /// </summary>
        private float _width;
        /// <summary>
        /// Zoomed hit rectangles for the bumpers, rebuilt by SetupRectangles; in the stop bar modes
        /// only the pair used by that mode is reassigned.
        /// </summary>
        private Rectangle _downBumperRect;
        private Rectangle _upBumperRect;
        private Rectangle _leftBumperRect;
        private Rectangle _rightBumperRect;
        /// <summary>
        /// Area around the drawn location text, measured in OnPaint and invalidated whenever the
        /// location changes, so only that text is redrawn.
        /// </summary>
        private Rectangle _locationRect;
        /// <summary>
        /// Icons actually drawn for each bumper; SetupButtonIcons points each one at one of the
        /// gray icons loaded below.
        /// </summary>
        private Icon _downBumperIcon;
        private Icon _upBumperIcon;
        private Icon _leftBumperIcon;
        private Icon _rightBumperIcon;
        private Icon _downBumperPressedIcon;
        private Icon _upBumperPressedIcon;
        private Icon _leftBumperPressedIcon;
        private Icon _rightBumperPressedIcon;
        /// <summary>
        /// Gray arrow icons loaded once from embedded resources in the constructor and not
        /// reassigned afterwards.
        /// </summary>
        private Icon _downIcon;
        private Icon _upIcon;
        private Icon _leftIcon;
        private Icon _rightIcon;
        private Icon _downPressedIcon;
        private Icon _upPressedIcon;
        private Icon _leftPressedIcon;
        private Icon _rightPressedIcon;
        /// <summary>
        /// Pressed flags; OnMouseDown sets at most one per click, BumperTimerTick keeps stepping
        /// while any is set, and OnMouseUp clears it.
        /// </summary>
        private bool _downPressed;
        private bool _upPressed;
        private bool _leftPressed;
        private bool _rightPressed;
        /// <summary>
        /// Raises DeleteNode; it is disabled when the constructor's allowDelete is false.
        /// </summary>
        private Button _deleteBtn;
        /// <summary>
        /// Width editor with a single field; it is only shown in MoveNode mode, but its value is
        /// read for every LocationChange raised by the bumpers.
        /// </summary>
        private IncDecBox _widthIncDec;
        /// <summary>
        /// Stop bar limits applied to _xLoc in the stop bar modes; both stay 0 until their setters
        /// run, so steps in those modes are clamped to 0 until then.
        /// </summary>
        private int _minStopbar;
        private int _maxStopbar;
        /// <summary>
        /// Auto-repeat timer; it waits 500 ms before its first tick and then repeats every 100 ms
        /// while a bumper is held.
        /// </summary>
        private Timer _bumperTimer;
        /// <summary>
        /// Localized width caption, drawn only in MoveNode mode.
        /// </summary>
        private SSMBaseLabel _widthLbl;

        /// <summary>
        /// Localized units caption spanning the full dialog width, drawn in every mode.
        /// </summary>
        private SSMBaseLabel _unitsLbl;
        #endregion


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeOptionsDlg"/> class.
        /// </summary>
        /// <param name="mode">The operating mode of the dialog window.</param>
        /// <param name="point">The node location.</param>
        /// <param name="width">The width of the node.</param>
        /// <param name="allowDelete">Whether deletion is allowed or not.</param>
        /// <param name="sensorLoc">The sensor location.</param>
        public NodeOptionsDlg(int mode, Point point, float width, bool allowDelete, int sensorLoc)
        {
            // Fixed 125 by 122 dialog; the bold font is kept for the location text.
            _font = new Font("Tahoma", 8, FontStyle.Bold);

            ShowTitleBar = false;
            Width = 125;
            Height = 122;
            _sensorLoc = sensorLoc;

            _mode = mode;
            _xLoc = point.X;
            _yLoc = point.Y;
            _width = width;
            // Inputs are always feet, so the metric branch converts them once; a node at (10, 20)
            // ft is stored as (3.048, 6.096) m and later displays as (3.0, 6.1).
            if (SSXDriver.MetricUnits)
            {
                _width *= 0.3048F; // feet into meters
                _xLoc = (point.X * 0.3048);
                _yLoc = (point.Y * 0.3048);
            }


            // Must run after _mode is assigned, because the hit rectangles depend on the mode.
            SetupRectangles();

            // Load the bumper icons
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Each resource stream is read into a 17 by 17 icon, the same size as the bumper
            // rectangles.
            Stream stream = assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayDownBumper.ico");
            _downIcon = new Icon(stream, 17, 17);
            stream = assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayUpBumper.ico");
            _upIcon = new Icon(stream, 17, 17);
            stream = assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayLeftBumper.ico");
            _leftIcon = new Icon(stream, 17, 17);
            stream = assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayRightBumper.ico");
            _rightIcon = new Icon(stream, 17, 17);
            stream = assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayDownBumperPressed.ico");
            _downPressedIcon = new Icon(stream, 17, 17);
            stream = assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayUpBumperPressed.ico");
            _upPressedIcon = new Icon(stream, 17, 17);
            stream = assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayLeftBumperPressed.ico");
            _leftPressedIcon = new Icon(stream, 17, 17);
            stream = assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.grayRightBumperPressed.ico");
            _rightPressedIcon = new Icon(stream, 17, 17);

            // Must follow the icon loading, because it only copies references to the icons just
            // loaded into the per-bumper fields.
            SetupButtonIcons();
           


            // Create buttons and labels
            _deleteBtn = new Button();
            // Bounds and font pass through BaseGlobals.Zoom, as the bumper hit rectangles do.
            _deleteBtn.Bounds = BaseGlobals.Zoom(12, 94, 101, 19);
            _deleteBtn.Font = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(new Font("Tahoma", 8, FontStyle.Bold)));
            _deleteBtn.Click += DeleteBtnClick;
            _deleteBtn.BackColor = SSMColors._InnerBevelMedium;
            // Disabled rather than hidden, so the button is still visible when deletion is not
            // allowed.
            if (!allowDelete)
                _deleteBtn.Enabled = false;

            Font smallFont = new Font("Tahoma", 8, FontStyle.Regular);
            _unitsLbl = new SSMBaseLabel(new Rectangle(0, 69, Width, 14), false);
            _unitsLbl.TextFont = smallFont;
            _unitsLbl.TextColor = Color.Black;
            _unitsLbl.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
            AddLabel(_unitsLbl);

            // Metric width box: one field with one decimal, limited to 1.2 to 10.9 and not
            // wrapping; InputString seeds it with the converted width, e.g. 3.6576 m shows as
            // 03.7.
            if (SSXDriver.MetricUnits)
            {
                _widthIncDec = new IncDecBox("11");
                _widthIncDec.Location = BaseGlobals.MultiAdjust(67, 34);
                _widthIncDec.WrapFields = new bool[1] { false };
                _widthIncDec.FieldMinValues = new double[1] { 1.2 };
                _widthIncDec.FieldMaxValues = new double[1] { 10.9 };
                _widthIncDec.PrecisionFields = new int[1] { 1 };
                // All three box events go to WidthBoxChanged, so both typed edits and arrow steps
                // report through LocationChange.
                _widthIncDec.IncDecBoxChanged += WidthBoxChanged;
                _widthIncDec.Incremented += WidthBoxChanged;
                _widthIncDec.Decremented += WidthBoxChanged;
                _widthIncDec.InputString = _width.ToString("00.0");
                _unitsLbl.Text = SSMMatrixStrings.STR("Units") + " = " + SSMMatrixStrings.STR("meters");
            }
            else
            {
                // Imperial width box: one whole-number field limited to 4 to 36 and not wrapping;
                // the width is padded with a space on each side, e.g. 12 ft becomes " 12 ".
                _widthIncDec = new IncDecBox(" 36 ");
                _widthIncDec.Location = BaseGlobals.MultiAdjust(67, 34);
                _widthIncDec.WrapFields = new bool[1] { false };
                _widthIncDec.FieldMinValues = new double[1] { 4 };
                _widthIncDec.FieldMaxValues = new double[1] { 36 };
                _widthIncDec.IncDecBoxChanged += WidthBoxChanged;
                _widthIncDec.Incremented += WidthBoxChanged;
                _widthIncDec.Decremented += WidthBoxChanged;
                _widthIncDec.InputString = " " + _width.ToString("00") + " ";
                _unitsLbl.Text = SSMMatrixStrings.STR("Units") + " = " + SSMMatrixStrings.STR("feet");
            }
                          

            // The width box is only added in MoveNode mode; ChangeMode adds or removes it later
            // when the mode changes.
            if (_mode == (int)NodeMode.MoveNode)
            {
                _deleteBtn.Text = SSMMatrixStrings.STR("Delete Node");
                Controls.Add(_widthIncDec);
            }
            else
                _deleteBtn.Text = SSMMatrixStrings.STR("Delete Stop Bar");

            Controls.Add(_deleteBtn);

            Font boldFont = new Font("Tahoma", 8, FontStyle.Bold);
            _widthLbl = new SSMBaseLabel(new Rectangle(62, 19, 58, 14), false);
            _widthLbl.TextFont = boldFont;
            _widthLbl.TextColor = Color.Black;
            _widthLbl.Text = SSMMatrixStrings.STR("Width");
            _widthLbl.TextAlign = SSMBaseLabel.Alignment.MiddleLeft;
            AddLabel(_widthLbl);

            // Presses that miss every bumper are passed on to base.OnMouseDown by OnMouseDown.
            DragAbility = DragState.FullDrag;

            // Created disabled; OnMouseDown enables it once a bumper has been pressed.
            _bumperTimer = new Timer();
            _bumperTimer.Interval = 500;
            _bumperTimer.Tick += BumperTimerTick;
            _bumperTimer.Enabled = false;
        }
        #endregion


        #region Properties
        /// <summary>
        /// Sets the operating mode.
        /// </summary>
        /// <value>The mode.</value>
        public int ChangeMode
        {
            // Rebuilds the hit rectangles and icons for the new mode and shows the width box only
            // in MoveNode mode; Refresh after Invalidate repaints at once instead of waiting for
            // the message loop.
            set
            {
                _mode = value;

                SetupRectangles();
                if (_mode == (int)NodeMode.MoveNode)
                    Controls.Add(_widthIncDec);
                else
                    Controls.Remove(_widthIncDec);
                SetupButtonIcons();
                this.Invalidate();
                this.Refresh();
            }
        }

        /// <summary>
        /// Sets the sensor location.
        /// </summary>
        /// <value>The driver's front bumper sensor location.</value>
        public int ChangeLocation
        {
            // Only the icon assignment depends on the sensor location, so bumper positions and hit
            // rectangles stay as they are.
            set
            {
                _sensorLoc = value;
                SetupButtonIcons();
                this.Invalidate();
                this.Refresh();
            }
        }

        /// <summary>
        /// Sets the max stopbar location.
        /// </summary>
        /// <value>The max stopbar location.</value>
        public int MaxStopbar
        {
            set
            {
                _maxStopbar = value;
            }
        }

        /// <summary>
        /// Sets the min stopbar location.
        /// </summary>
        /// <value>The min stopbar location.</value>
        public int MinStopbar
        {
            // Negative minimums are stored as 0, so the lower clamp applied on each step is at
            // least 0.
            set
            {
                _minStopbar = value;
                if (_minStopbar < 0)
                    _minStopbar = 0;
            }
        }

        /// <summary>
        /// Gets or sets the location of the node.
        /// </summary>
        public Point NodePoint
        {
            // Metric values go back to whole feet by dividing by 0.3048 and adding 0.5 before
            // truncating, e.g. 3.048 m gives about 10.5, so 10; imperial values are only
            // truncated.
            get
            {

                if (SSXDriver.MetricUnits)
                {
                    return new Point((int)((_xLoc / 0.3048) + 0.5), (int)((_yLoc / 0.3048) + 0.5));
                }
                else
                    return new Point((int)_xLoc, (int)_yLoc);
            }
            // Incoming points are in feet; the metric branch replaces them with meters for
            // stepping and display.
            set
            {
                _xLoc = value.X;
                _yLoc = value.Y;
                if (SSXDriver.MetricUnits)
                {
                    _xLoc = (value.X * 0.3048);
                    _yLoc = (value.Y * 0.3048);
                }
            }
        }

        /// <summary>
        /// Gets or sets the location of the stop bar.
        /// </summary>
        public int StopbarDistance
        {
            // Same conversion as NodePoint, applied to X only.
            get
            {
                if (SSXDriver.MetricUnits)
                {
                    return (int)((_xLoc / 0.3048) + 0.5);
                }
                else
                    return (int)_xLoc;
            }
            // Setting a stop bar distance zeroes Y, so Y stays 0 in the stop bar modes unless
            // NodePoint is set.
            set
            {
                _xLoc = value;
                _yLoc = 0;
                if (SSXDriver.MetricUnits)
                {
                    _xLoc = (value * 0.3048);
                }
            }
        }

        /// <summary>
        /// Gets or sets the width of the node.
        /// </summary>
        public float NodeWidth
        {
            // Returns feet: the metric branch divides the stored meters by 0.3048 and adds 0.5f,
            // e.g. 3.6576 m returns 12.5; the imperial branch returns the stored value.
            get
            {
                if (SSXDriver.MetricUnits)
                {
                    return (_width / 0.3048F) + 0.5f;
                }
                else
                    return _width;
            }
            set
            {
                _width = value;
                if (SSXDriver.MetricUnits)
                {
                    _width = (value * 0.3048F);
                }
            }
        }
        #endregion


        #region Delegates
        /// <summary>
        /// Delegate to handle node location change events.
        /// </summary>
        /// <param name="x">The new node X location.</param>
        /// <param name="y">The new node Y location.</param>
        /// <param name="width">The new node width.</param>
        public delegate void NodeChangedEvent(double x, double y, int width);
        #endregion


        #region Events
        /// <summary>
        /// Occurs on a delete node event.
        /// </summary>
        public event NodeChangedEvent DeleteNode;

        /// <summary>
        /// Occurs on a location change event.
        /// </summary>
        public event NodeChangedEvent LocationChange;
        #endregion


        #region Methods
        /// <summary>
        /// Raises the <see cref="Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Draws into _bitmap rather than e.Graphics, then calls base.OnPaint; g is disposed
            // only after that call returns.
            Graphics g = Graphics.FromImage(_bitmap);
            Color color = Color.Black;
            

            // display node location                                    
            string nodeLoc = "(" + _xLoc.ToString("0") + ", " + _yLoc.ToString("0") + ")";
            // Metric locations show one decimal and imperial ones none, e.g. (3.0, 6.1) against
            // (10, 20).
            if (SSXDriver.MetricUnits)
            {
                nodeLoc = "(" + _xLoc.ToString("0.0") + ", " + _yLoc.ToString("0.0") + ")";
            }
            // The measured size both centers the text and sizes _locationRect, which later
            // Invalidate calls use to redraw just the text.
            SizeF numSize = g.MeasureString(nodeLoc, _font);
            Rectangle rect = new Rectangle(0, 0, 1, 1);

            _unitsLbl.OnDraw(g, false);

            if (_mode == (int)NodeMode.MoveNode)
            {
                // Centers the text on x = 33; a 40 pixel wide string starts at 13, and its
                // invalidation rectangle runs from 11 to 55 with 2 pixels of padding on each side.
                int xPos = 33 - (int)(numSize.Width / 2);
                _locationRect = BaseGlobals.Zoom(xPos - 2, 25, (int)numSize.Width + 4, (int)numSize.Height + 4);

                _widthLbl.OnDraw(g, false);

                BaseGlobals.DrawString(g, nodeLoc, _font, color, xPos, 27);

                // All four bumpers are drawn in MoveNode mode, each with its pressed or normal
                // icon chosen by its flag.
                if (_downPressed)
                {
                    rect = GetArrowRect("down");
                    BaseGlobals.DrawIcon(g, _downBumperPressedIcon, rect.X, rect.Y);
                }
                else
                {
                    rect = GetArrowRect("down");
                    BaseGlobals.DrawIcon(g, _downBumperIcon, rect.X, rect.Y);
                }
                if (_upPressed)
                {
                    rect = GetArrowRect("up");
                    BaseGlobals.DrawIcon(g, _upBumperPressedIcon, rect.X, rect.Y);
                }
                else
                {
                    rect = GetArrowRect("up");
                    BaseGlobals.DrawIcon(g, _upBumperIcon, rect.X, rect.Y);
                }
                if (_leftPressed)
                {
                    rect = GetArrowRect("left");
                    BaseGlobals.DrawIcon(g, _leftBumperPressedIcon, rect.X, rect.Y);
                }
                else
                {
                    rect = GetArrowRect("left");
                    BaseGlobals.DrawIcon(g, _leftBumperIcon, rect.X, rect.Y);
                }
                if (_rightPressed)
                {
                    rect = GetArrowRect("right");
                    BaseGlobals.DrawIcon(g, _rightBumperPressedIcon, rect.X, rect.Y);
                }
                else
                {
                    rect = GetArrowRect("right");
                    BaseGlobals.DrawIcon(g, _rightBumperIcon, rect.X, rect.Y);
                }
            }

            else
            {
                // display node location
                nodeLoc = _xLoc.ToString("0");
                if (SSXDriver.MetricUnits)
                {
                    nodeLoc = _xLoc.ToString("0.0");
                }
                numSize = g.MeasureString(nodeLoc, _font);
                // Stop bar modes show only X, centered on x = 58 instead of 33.
                int xPos = 58 - (int)(numSize.Width / 2);
                _locationRect = BaseGlobals.Zoom(xPos - 2, 25, (int)numSize.Width + 4, (int)numSize.Height + 4);
                BaseGlobals.DrawString(g, nodeLoc, _font, color, xPos, 27);

                // Horizontal stop bar modes draw only the down and up bumpers and vertical ones
                // only left and right, at the same two positions.
                if (_mode == (int)NodeMode.MoveStopbarHorz || _mode == (int)NodeMode.OnlyMoveStopbarHorz)
                {
                    if (_downPressed)
                    {
                        rect = GetArrowRect("down");
                        BaseGlobals.DrawIcon(g, _downBumperPressedIcon, rect.X, rect.Y);
                    }
                    else
                    {
                        rect = GetArrowRect("down");
                        BaseGlobals.DrawIcon(g, _downBumperIcon, rect.X, rect.Y);
                    }

                    if (_upPressed)
                    {
                        rect = GetArrowRect("up");
                        BaseGlobals.DrawIcon(g, _upBumperPressedIcon, rect.X, rect.Y);
                    }
                    else
                    {
                        rect = GetArrowRect("up");
                        BaseGlobals.DrawIcon(g, _upBumperIcon, rect.X, rect.Y);
                    }

                }
                else if (_mode == (int)NodeMode.MoveStopbarVert || _mode == (int)NodeMode.OnlyMoveStopbarVert)
                {
                    if (_leftPressed)
                    {
                        rect = GetArrowRect("left");
                        BaseGlobals.DrawIcon(g, _leftBumperPressedIcon, rect.X, rect.Y);
                    }
                    else
                    {
                        rect = GetArrowRect("left");
                        BaseGlobals.DrawIcon(g, _leftBumperIcon, rect.X, rect.Y);
                    }

                    if (_rightPressed)
                    {
                        rect = GetArrowRect("right");
                        BaseGlobals.DrawIcon(g, _rightBumperPressedIcon, rect.X, rect.Y);
                    }
                    else
                    {
                        rect = GetArrowRect("right");
                        BaseGlobals.DrawIcon(g, _rightBumperIcon, rect.X, rect.Y);
                    }
                }
            }

            base.OnPaint(e);
            g.Dispose();
        }

        /// <summary>
        /// Auto-repeat step: the timer is disabled at the start and re-enabled at the end, so a
        /// step never overlaps the next tick, and repeats stop once no flag is set.
        /// </summary>
        private void BumperTimerTick(object sender, EventArgs e)
        {
            _bumperTimer.Enabled = false;

            if (_downPressed || _upPressed || _leftPressed || _rightPressed)
            {
                // MoveNode steps Y for down and up and X for left and right, by 0.1 m or 1 ft,
                // with no clamping.
                if (_mode == (int)NodeMode.MoveNode)
                {
                    if (_downPressed)
                    {
                        if (SSXDriver.MetricUnits)
                        {
                            _yLoc -= 0.1; // 10 centimeters
                        }
                        else
                            _yLoc--;
                    }
                    else if (_upPressed)
                    {
                        if (SSXDriver.MetricUnits)
                        {
                            _yLoc += 0.1; // 10 centimeters
                        }
                        else
                            _yLoc++;
                    }
                    else if (_leftPressed)
                    {
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc -= 0.1; // 10 centimeters
                        }
                        else
                            _xLoc--;
                    }
                    else if (_rightPressed)
                    {
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc += 0.1; // 10 centimeters
                        }
                        else
                            _xLoc++;
                    }
                }
                else if (_mode == (int)NodeMode.MoveStopbarHorz || _mode == (int)NodeMode.MoveStopbarVert)
                {
                    // In these stop bar modes every bumper acts on X: down and left lower it, up
                    // and right raise it.
                    if (_downPressed)
                    {
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc -= 0.1; // 10 centimeters
                        }
                        else
                            _xLoc--;
                    }
                    else if (_upPressed)
                    {
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc += 0.1; // 10 centimeters
                        }
                        else
                            _xLoc++;
                    }
                    else if (_leftPressed)
                    {
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc -= 0.1; // 10 centimeters
                        }
                        else
                            _xLoc--;
                    }
                    else if (_rightPressed)
                    {
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc += 0.1; // 10 centimeters
                        }
                        else
                            _xLoc++;
                    }
                }

                // After the first repeated step the rate goes from 500 to 100 ms; OnMouseUp
                // restores 500 for the next press.
                if (_bumperTimer.Interval > 100)
                    _bumperTimer.Interval = 100;

                // Stop bar distances are clamped after the step, e.g. with limits 0 to 50 a held
                // raising bumper stops at 50.
                if (_mode == (int)NodeMode.MoveStopbarHorz || _mode == (int)NodeMode.MoveStopbarVert
                        || _mode == (int)NodeMode.OnlyMoveStopbarHorz || _mode == (int)NodeMode.OnlyMoveStopbarVert)
                {
                    if (_xLoc > _maxStopbar)
                        _xLoc = _maxStopbar;
                    if (_xLoc < _minStopbar)
                        _xLoc = _minStopbar;
                }

                // Only the location text needs redrawing here, because the pressed icon is already
                // showing.
                Invalidate(_locationRect);

                if (LocationChange != null)
                {
                    // Width is reported in whole feet: the imperial value is rounded by adding
                    // 0.5, and the metric one is converted first, e.g. 2.4 m gives 7.87 + 0.5, so
                    // 8.
                    int width = (int)(_widthIncDec.FieldFloatValues[0] + .5);
                    double x = _xLoc;
                    double y = _yLoc;
                    if (SSXDriver.MetricUnits)
                    {
                        width = (int)((_widthIncDec.FieldFloatValues[0] / 0.3048) + .5);
                        // Coordinates go back to feet with 0.5 added, e.g. 3.048 m is sent as
                        // about 10.5.
                        x = ((_xLoc / 0.3048) + .5);
                        y = ((_yLoc / 0.3048) + .5);

                    }
                    LocationChange(x, y, width);
                }

                _bumperTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Reports the current location together with the new width through LocationChange, then
        /// stores the box's value in _width.
        /// </summary>
        private void WidthBoxChanged(int field, int val, double floatVal)
        {
            if (LocationChange != null)
            {
                int width = (val);
                double x = _xLoc;
                double y = _yLoc;
                // Imperial width is the field's whole value; metric converts floatVal to feet,
                // e.g. 1.2 m gives 3.94 + 0.5, so 4.
                if (SSXDriver.MetricUnits)
                {
                    width = (int)((floatVal / 0.3048) + .5);
                    x = ((_xLoc / 0.3048) + .5);
                    y = ((_yLoc / 0.3048) + .5);
                }

                LocationChange(x, y, width);
            }

            // Updated after the event is raised, from the box's own float value, so _width stays
            // in the box's units, feet or meters.
            _width = (float)_widthIncDec.FieldFloatValues[0];
        }

        /// <summary>
        /// Sets the zoomed hit rectangles for the current mode; before zooming they match the
        /// drawing positions in GetArrowRect, and in vertical stop bar modes left and right take
        /// the places of down and up.
        /// </summary>
        private void SetupRectangles()
        {
            if (_mode == (int)NodeMode.MoveNode)
            {
                _downBumperRect = BaseGlobals.Zoom(36, 42, 17, 17);
                _upBumperRect = BaseGlobals.Zoom(35, 10, 17, 17);
                _leftBumperRect = BaseGlobals.Zoom(14, 42, 17, 17);
                _rightBumperRect = BaseGlobals.Zoom(14, 10, 17, 17);
            }
            else if (_mode == (int)NodeMode.MoveStopbarHorz || _mode == (int)NodeMode.OnlyMoveStopbarHorz)
            {
                _downBumperRect = BaseGlobals.Zoom(51, 42, 17, 17);
                _upBumperRect = BaseGlobals.Zoom(51, 11, 17, 17);
            }
            else if (_mode == (int)NodeMode.MoveStopbarVert || _mode == (int)NodeMode.OnlyMoveStopbarVert)
            {
                _leftBumperRect = BaseGlobals.Zoom(51, 42, 17, 17);
                _rightBumperRect = BaseGlobals.Zoom(51, 11, 17, 17);
            }
            // Cleared until the next OnPaint measures the text for the new layout.
            _locationRect = new Rectangle(0, 0, 0, 0);
        }

        /// <summary>
        /// Raises the System.Windows.Forms.Control.MouseDown event.
        /// </summary>
        /// <param name="e">A System.Windows.Forms.MouseEventArgs that contains the
        /// event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only left presses act on the bumpers; any other button leaves every flag clear and
            // so reaches the base handler below.
            if (e.Button == MouseButtons.Left)
            {

                // Width and both coordinates are converted to feet first; each branch below then
                // recomputes only the axis it changed before raising LocationChange.
                int width = _widthIncDec.FieldValues[0];
                if (SSXDriver.MetricUnits)
                {
                    width = (int)((_widthIncDec.FieldFloatValues[0] / 0.3048) + .5);
                }

                double x = _xLoc;
                double y = _yLoc;
                if (SSXDriver.MetricUnits)
                {
                    x = ((_xLoc / 0.3048) + .5);
                    y = ((_yLoc / 0.3048) + .5);

                }

                // MoveNode: down and up step Y, left and right step X, with no clamping.
                if (_mode == (int)NodeMode.MoveNode)
                {
                    if (_downBumperRect.Contains(e.X, e.Y))
                    {
                        _downPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _yLoc -= 0.1; // 10 centimeters
                        }
                        else
                            _yLoc--;
                        y = _yLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            y = ((_yLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_downBumperRect);
                        Invalidate(_locationRect);
                    }
                    else if (_upBumperRect.Contains(e.X, e.Y))
                    {
                        _upPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _yLoc += 0.1; // 10 centimeters
                        }
                        else
                            _yLoc++;
                        y = _yLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            y = ((_yLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_upBumperRect);
                        Invalidate(_locationRect);
                    }
                    else if (_leftBumperRect.Contains(e.X, e.Y))
                    {
                        _leftPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc -= 0.1; // 10 centimeters
                        }
                        else
                            _xLoc--;
                        x = _xLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            x = ((_xLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_leftBumperRect);
                        Invalidate(_locationRect);
                    }
                    else if (_rightBumperRect.Contains(e.X, e.Y))
                    {
                        _rightPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc += 0.1; // 10 centimeters
                        }
                        else
                            _xLoc++;
                        x = _xLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            x = ((_xLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_rightBumperRect);
                        Invalidate(_locationRect);
                    }
                }
                else if (_mode == (int)NodeMode.MoveStopbarHorz)
                {
                    // MoveStopbarHorz: down lowers X but not below _minStopbar, up raises it but
                    // not above _maxStopbar; Y is reported unchanged.
                    if (_downBumperRect.Contains(e.X, e.Y))
                    {
                        _downPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc -= 0.1; // 10 centimeters
                        }
                        else
                            _xLoc--;
                        if (_xLoc < _minStopbar)
                            _xLoc = _minStopbar;
                        x = _xLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            x = ((_xLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_downBumperRect);
                        Invalidate(_locationRect);
                    }
                    else if (_upBumperRect.Contains(e.X, e.Y))
                    {
                        _upPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc += 0.1; // 10 centimeters
                        }
                        else
                            _xLoc++;
                        if (_xLoc > _maxStopbar)
                            _xLoc = _maxStopbar;
                        x = _xLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            x = ((_xLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_upBumperRect);
                        Invalidate(_locationRect);
                    }
                }
                else if (_mode == (int)NodeMode.MoveStopbarVert)
                {
                    // MoveStopbarVert does the same with left lowering X and right raising it.
                    if (_leftBumperRect.Contains(e.X, e.Y))
                    {
                        _leftPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc -= 0.1; // 10 centimeters
                        }
                        else
                            _xLoc--;
                        if (_xLoc < _minStopbar)
                            _xLoc = _minStopbar;
                        x = _xLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            x = ((_xLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_leftBumperRect);
                        Invalidate(_locationRect);
                    }
                    else if (_rightBumperRect.Contains(e.X, e.Y))
                    {
                        _rightPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc += 0.1; // 10 centimeters
                        }
                        else
                            _xLoc++;
                        if (_xLoc > _maxStopbar)
                            _xLoc = _maxStopbar;
                        x = _xLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            x = ((_xLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_rightBumperRect);
                        Invalidate(_locationRect);
                    }
                }
                else if (_mode == (int)NodeMode.OnlyMoveStopbarHorz)
                {
                    // OnlyMoveStopbarHorz reverses the direction used in MoveStopbarHorz: down
                    // raises X up to _maxStopbar, and up lowers it down to _minStopbar.
                    if (_downBumperRect.Contains(e.X, e.Y))
                    {
                        _downPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc += 0.1; // 10 centimeters
                        }
                        else
                            _xLoc++;
                        if (_xLoc > _maxStopbar)
                            _xLoc = _maxStopbar;
                        x = _xLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            x = ((_xLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_downBumperRect);
                        Invalidate(_locationRect);
                    }
                    else if (_upBumperRect.Contains(e.X, e.Y))
                    {
                        _upPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc -= 0.1; // 10 centimeters
                        }
                        else
                            _xLoc--;
                        if (_xLoc < _minStopbar)
                            _xLoc = _minStopbar;
                        x = _xLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            x = ((_xLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_upBumperRect);
                        Invalidate(_locationRect);
                    }
                }
                else if (_mode == (int)NodeMode.OnlyMoveStopbarVert)
                {
                    // OnlyMoveStopbarVert reverses it in the same way: left raises X and right
                    // lowers it.
                    if (_leftBumperRect.Contains(e.X, e.Y))
                    {
                        _leftPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc += 0.1; // 10 centimeters
                        }
                        else
                            _xLoc++;
                        if (_xLoc > _maxStopbar)
                            _xLoc = _maxStopbar;
                        x = _xLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            x = ((_xLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_leftBumperRect);
                        Invalidate(_locationRect);
                    }
                    else if (_rightBumperRect.Contains(e.X, e.Y))
                    {
                        _rightPressed = true;
                        if (SSXDriver.MetricUnits)
                        {
                            _xLoc -= 0.1; // 10 centimeters
                        }
                        else
                            _xLoc--;
                        if (_xLoc < _minStopbar)
                            _xLoc = _minStopbar;
                        x = _xLoc;
                        if (SSXDriver.MetricUnits)
                        {
                            x = ((_xLoc / 0.3048) + .5);
                        }
                        if (LocationChange != null)
                            LocationChange(x, y, width);
                        Invalidate(_rightBumperRect);
                        Invalidate(_locationRect);
                    }
                }


                // One step has already been applied above; the timer supplies the repeats while
                // the button is held.
                if (_downPressed || _upPressed || _leftPressed || _rightPressed)
                    _bumperTimer.Enabled = true;
            }

            // Presses that hit no bumper, and all presses with other buttons, are passed to the
            // base class.
            if (!_downPressed && !_upPressed && !_leftPressed && !_rightPressed)
                base.OnMouseDown(e);
        }

        /// <summary>
        /// Raises the <see cref="MouseUp"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The base handler runs first, before the timer and flags are reset.
            base.OnMouseUp(e);

            if (e.Button == MouseButtons.Left)
            {
                //
                // Reset timer
                //
                _bumperTimer.Enabled = false;
                // Restores the initial 500 ms delay that BumperTimerTick shortened to 100 ms.
                _bumperTimer.Interval = 500;

                // At most one flag is set, so clearing the first one found and redrawing its
                // bumper brings back the normal icon.
                if (_downPressed)
                {
                    _downPressed = false;
                    Invalidate(_downBumperRect);
                }
                else if (_upPressed)
                {
                    _upPressed = false;
                    Invalidate(_upBumperRect);
                }
                else if (_leftPressed)
                {
                    _leftPressed = false;
                    Invalidate(_leftBumperRect);
                }
                else if (_rightPressed)
                {
                    _rightPressed = false;
                    Invalidate(_rightBumperRect);
                }
            }
        }

        /// <summary>
        /// Event handler for the delete button.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">Event arguments.</param>
        private void DeleteBtnClick(object sender, EventArgs e)
        {
            // The delete event carries no position data, so all three arguments are zero.
            if (DeleteNode != null)
                DeleteNode(0, 0, 0);
        }

        /// <summary>
        /// Maps a direction name to the unzoomed drawing rectangle of that bumper for the current
        /// mode; the stop bar positions are shared, so left equals down and right equals up.
        /// </summary>
        private Rectangle GetArrowRect(string str)
        {
            if (_mode == (int)NodeMode.MoveNode)
            {
                if (str == "up")
                    return new Rectangle(35, 10, 17, 17);
                else if (str == "down")
                    return new Rectangle(36, 42, 17, 17);
                else if (str == "left")
                    return new Rectangle(14, 42, 17, 17);
                else if (str == "right")
                    return new Rectangle(14, 10, 17, 17);
            }
            else
            {
                if (str == "up")
                    return new Rectangle(51, 11, 17, 17);
                else if (str == "down")
                    return new Rectangle(51, 42, 17, 17);
                else if (str == "left")
                    return new Rectangle(51, 42, 17, 17);
                else if (str == "right")
                    return new Rectangle(51, 11, 17, 17);
            }
            // Any other name falls back to the MoveNode up position.
            return new Rectangle(35, 10, 17, 17);
        }


        /// <summary>
        /// Points each bumper's normal and pressed icon at one of the gray arrows according to the
        /// sensor location; bumper positions and what each bumper does stay the same.
        /// </summary>
        private void SetupButtonIcons()
        {
            // Front keeps each arrow on its own bumper; a sensor value that matches none of the
            // four branches leaves the current assignment unchanged.
            if (_sensorLoc == (int)SensorLocation.Front)
            {
                _upBumperIcon = _upIcon;
                _downBumperIcon = _downIcon;
                _leftBumperIcon = _leftIcon;
                _rightBumperIcon = _rightIcon;
                _upBumperPressedIcon = _upPressedIcon;
                _downBumperPressedIcon = _downPressedIcon;
                _leftBumperPressedIcon = _leftPressedIcon;
                _rightBumperPressedIcon = _rightPressedIcon;
            }
            else if (_sensorLoc == (int)SensorLocation.Right)
            {
                // Right: up shows the right arrow, down shows the left, left shows the up and
                // right shows the down.
                _upBumperIcon = _rightIcon;
                _downBumperIcon = _leftIcon;
                _leftBumperIcon = _upIcon;
                _rightBumperIcon = _downIcon;
                _upBumperPressedIcon = _rightPressedIcon;
                _downBumperPressedIcon = _leftPressedIcon;
                _leftBumperPressedIcon = _upPressedIcon;
                _rightBumperPressedIcon = _downPressedIcon;
            }
            else if (_sensorLoc == (int)SensorLocation.Back)
            {
                // Back swaps every arrow for its opposite.
                _upBumperIcon = _downIcon;
                _downBumperIcon = _upIcon;
                _leftBumperIcon = _rightIcon;
                _rightBumperIcon = _leftIcon;
                _upBumperPressedIcon = _downPressedIcon;
                _downBumperPressedIcon = _upPressedIcon;
                _leftBumperPressedIcon = _rightPressedIcon;
                _rightBumperPressedIcon = _leftPressedIcon;
            }
            else if (_sensorLoc == (int)SensorLocation.Left)
            {
                // Left: up shows the left arrow, down shows the right, left shows the down and
                // right shows the up.
                _upBumperIcon = _leftIcon;
                _downBumperIcon = _rightIcon;
                _leftBumperIcon = _downIcon;
                _rightBumperIcon = _upIcon;
                _upBumperPressedIcon = _leftPressedIcon;
                _downBumperPressedIcon = _rightPressedIcon;
                _leftBumperPressedIcon = _downPressedIcon;
                _rightBumperPressedIcon = _upPressedIcon;
            }
        }

        #endregion
    }
}
