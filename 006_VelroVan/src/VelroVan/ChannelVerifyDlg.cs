/*
 * Shows a scrollable table with one row per channel: a trigger count, an LED, the channel number,
 * type, detector input, phase, delay and extend. The table also has a manual mode that sends
 * per-channel call flags to the current sensor. The constructor builds header labels and per-row
 * label arrays, and positions every row label relative to an off-screen list bitmap. OnPaint
 * renders that bitmap, copies a window of it at the scroll offset `_listPos`, and draws the result
 * into the dialog. UpdateChannel feeds the LED state and counts, mouse drag moves `_listPos`, and
 * the manual-mode button, its timer, the row clicks and Close all send UserChannelModeSetMsg.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using SSMXProtocol;
using LorvoRa;
using SSMCommon;

namespace VelroVan
{
    public class ChannelVerifyDlg : BaseDlgBox
    {
        /// <summary>
        /// Created with Tahoma 8pt bold in the constructor; no shown code draws with it.
        /// </summary>
        Font _font;

        /// <summary>
        /// LED images drawn over each row's icon column: red while `_channelHighlight` is set, gray
        /// otherwise.
        /// </summary>
        Icon _redLedIcon;
        Icon _grayLedIcon;
        /// <summary>
        /// Source data for the rows; its length fixes the size of every per-row array and list
        /// below.
        /// </summary>
        Channel[] _channels;


        SSMBaseListView _listView;

        SSMBaseLabel _countLbl;
        SSMBaseLabel _chLbl;
        SSMBaseLabel _chTypeLbl;
        SSMBaseLabel _diLbl;
        SSMBaseLabel _phaseLbl;
        SSMBaseLabel _delayLbl;
        SSMBaseLabel _extendLbl;
        SSMBaseLabel _manualOnOffLbl;

        /// <summary>
        /// Parallel per-row label arrays, indexed by zero-based channel position. Their X positions
        /// are shifted by -8 because they are drawn into `_listBmp`, which is blitted at x = 8.
        /// </summary>
        SSMBaseLabel[] _countLbls;
        SSMBaseLabel[] _iconLbls;
        SSMBaseLabel[] _chLbls;
        SSMBaseLabel[] _chTypeLbls;
        SSMBaseLabel[] _diLbls;
        SSMBaseLabel[] _phaseLbls;
        SSMBaseLabel[] _delayLbls;
        SSMBaseLabel[] _extendLbls;
        SSMBaseLabel[] _onLbls;
        SSMBaseLabel[] _offLbls;

        /// <summary>
        /// `_colX[i]` is the running sum of `_colWidth` starting at 6, so the header labels line up
        /// with the shifted row labels.
        /// </summary>
        int[] _colX;
        int[] _colWidth;
        Button _resetBtn;
        /// <summary>
        /// Unscaled border of the list area; every hit test and invalidation passes it through
        /// MultiAdjust first.
        /// </summary>
        Rectangle _listBorderRect;
        /// <summary>
        /// `_listBmp` holds all rows at 17 px each. `_listWindowBmp` is the fixed 136 px visible
        /// window that `_listBmp` is copied into at vertical offset `_listPos`.
        /// </summary>
        Bitmap _listBmp;
        Bitmap _listWindowBmp;
        /// <summary>
        /// Scroll offset, zero or negative; zero shows the first row at the top.
        /// </summary>
        int    _listPos;
        /// <summary>
        /// Per-channel number of "on" reports since the last Reset, shown as four digits.
        /// </summary>
        int[] _counts;
        /// <summary>
        /// Last on/off state reported for each channel; it drives both the LED and which half of
        /// the manual On/Off toggle is filled.
        /// </summary>
        bool[] _channelHighlight;
        SSMBaseLabel _unitsLbl;
        /// <summary>
        /// `_channelOnOffButton` holds the hit rectangles for row clicks in manual mode. The other
        /// three are drawing rectangles in list-bitmap coordinates. `_greenLines` holds stripes for
        /// even rows only.
        /// </summary>
        List<Rectangle> _channelOnOffButton;
        List<Rectangle> _greenLines;
        List<Rectangle> _onOffSelected;
        List<Rectangle> _onOffNotSelected;
        bool _isManualCall;
        /// <summary>
        /// Sixteen call flags sent as ChannelCalls; they are toggled by row clicks and cleared
        /// whenever manual mode is switched.
        /// </summary>
        bool[] _manualCalls;
        Button _manualCallBtn;

        /// <summary>
        /// (-1, -1) means no drag in progress; otherwise holds the press point with the scroll
        /// offset removed.
        /// </summary>
        Point _mouseDownPt;
        System.Windows.Forms.Timer _manualModeTimer;
        /// <summary>
        /// Duration requested with each manual-mode message; zero is sent to end the mode.
        /// </summary>
        const int _numManualSecs = 10;



        /// <summary>
        /// Builds every label, button, bitmap and the timer up front. Painting only changes texts
        /// and colors, so the channel count is fixed for the dialog's lifetime.
        /// </summary>
        public ChannelVerifyDlg(Channel[] channels)
        {
            _font = new Font("Tahoma", 8.0f, FontStyle.Bold);
            Title = SSMMatrixStrings.STR("Channel Info");
            ShowTitleBar = true;
            _isManualCall = false;
            _manualCalls = new bool[16];

            Width = 210;
            Height = 207;
            _channels = channels;

            Assembly asm = Assembly.GetExecutingAssembly();
            // The red and gray LED icons are loaded from embedded resources, at 17x17 and 16x17
            // respectively.
            Stream stm = asm.GetManifestResourceStream("VelroVan.SetupJob.Graphics.RedLED.ico");
            _redLedIcon = new Icon(stm, 17, 17);
            stm = asm.GetManifestResourceStream("VelroVan.SetupJob.Graphics.GrayLED.ico");
            _grayLedIcon = new Icon(stm, 16, 17);

            DragAbility = BaseDlgBox.DragState.HorizontalOnly;

            _listView = new SSMBaseListView();

            _colX = new int[8];
            _colWidth = new int[]{33, 18, 18, 18, 19, 18, 32, 39};

            Point loc = new Point();
            // set the col x positions
            _colX[0] = 6 ;
            // With widths {33,18,18,18,19,18,32,39} this yields X = 6, 39, 57, 75, 93, 112, 130,
            // 162 for the eight columns.
            for (int i = 1; i < _colWidth.Length; i++)
            {
                _colX[i] = _colX[i - 1] + _colWidth[i - 1];
            }

            Font lblFont = new Font("Tahoma", 7.0f, FontStyle.Bold);
            // Count
            loc.X = _colX[0];
            loc.Y = 31;
            _countLbl = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[0], 14));
            _countLbl.Location = loc;
            _countLbl.TextFont = lblFont;
            _countLbl.TextColor = Color.Black;
            _countLbl.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
            _countLbl.Text = SSMMatrixStrings.STR("Count");
            AddLabel(_countLbl);

            // Ch
            loc.X = _colX[2];
            _chLbl = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[2], 14));
            _chLbl.Location = loc;
            _chLbl.TextFont = lblFont;
            _chLbl.TextColor = Color.Black;
            _chLbl.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
            _chLbl.Text = SSMMatrixStrings.STR("Ch");
            AddLabel(_chLbl);

            // Ch Type
            loc.X = _colX[3];
            _chTypeLbl = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[3], 14));
            _chTypeLbl.Location = loc;
            _chTypeLbl.TextFont = lblFont;
            _chTypeLbl.TextColor = Color.Black;
            _chTypeLbl.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
            _chTypeLbl.Text = SSMMatrixStrings.STR("T");
            AddLabel(_chTypeLbl);

            // DI
            loc.X = _colX[4];
            _diLbl = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[4], 14));
            _diLbl.Location = loc;
            _diLbl.TextFont = lblFont;
            _diLbl.TextColor = Color.Black;
            _diLbl.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
            _diLbl.Text = SSMMatrixStrings.STR("DI");
            AddLabel(_diLbl);

            // Phase
            loc.X = _colX[5];
            _phaseLbl = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[5], 14));
            _phaseLbl.Location = loc;
            _phaseLbl.TextFont = lblFont;
            _phaseLbl.TextColor = Color.Black;
            _phaseLbl.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
            _phaseLbl.Text = SSMMatrixStrings.STR("Φ");
            AddLabel(_phaseLbl);

            // Placed at the same location as the phase header; OnPaint draws only one of the two,
            // depending on the mode.
            _manualOnOffLbl = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, 40, 14));
            _manualOnOffLbl.Location = loc;
            _manualOnOffLbl.TextFont = lblFont;
            _manualOnOffLbl.TextColor = Color.Black;
            _manualOnOffLbl.TextAlign = SSMBaseLabel.Alignment.MiddleLeft;
            _manualOnOffLbl.Text = SSMMatrixStrings.STR("On/Off");
            AddLabel(_manualOnOffLbl);

            // Delay
            loc.X = _colX[6];
            _delayLbl = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[6], 14));
            _delayLbl.Location = loc;
            _delayLbl.TextFont = lblFont;
            _delayLbl.TextColor = Color.Black;
            _delayLbl.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
            _delayLbl.Text = SSMMatrixStrings.STR("Delay");
            AddLabel(_delayLbl);

            // Extend
            loc.X = _colX[7];
            _extendLbl = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[7], 14));
            _extendLbl.Location = loc;
            _extendLbl.TextFont = lblFont;
            _extendLbl.TextColor = Color.Black;
            _extendLbl.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
            _extendLbl.Text = SSMMatrixStrings.STR("Extend");
            AddLabel(_extendLbl);


            Font unitsFont = new Font("Tahoma", 7.0f, FontStyle.Regular);
            // Drawn below the list next to the buttons; only painted outside manual mode, since
            // the row values it describes are hidden then.
            _unitsLbl = new SSMBaseLabel(new Rectangle(128, 185, 75, 14), false);
            _unitsLbl.TextFont = unitsFont;
            _unitsLbl.TextColor = Color.Black;
            _unitsLbl.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
            _unitsLbl.Text = SSMMatrixStrings.STR("Units = seconds");
            AddLabel(_unitsLbl);

            int chanCount = _channels.Length;
            _counts = new int[chanCount];
            _channelHighlight = new bool[chanCount];
            _countLbls = new SSMBaseLabel[chanCount];
            _iconLbls = new SSMBaseLabel[chanCount];
            _chLbls = new SSMBaseLabel[chanCount];
            _chTypeLbls = new SSMBaseLabel[chanCount];
            _diLbls = new SSMBaseLabel[chanCount];
            _phaseLbls = new SSMBaseLabel[chanCount];
            _delayLbls = new SSMBaseLabel[chanCount];
            _extendLbls = new SSMBaseLabel[chanCount];
            _onLbls = new SSMBaseLabel[chanCount];
            _offLbls = new SSMBaseLabel[chanCount];
            _channelOnOffButton = new List<Rectangle>(chanCount);
            _greenLines = new List<Rectangle>(chanCount);
            _onOffSelected = new List<Rectangle>(chanCount);
            _onOffNotSelected = new List<Rectangle>(chanCount);
            // Rows are laid out in list-bitmap coordinates starting at y = 0. For example, row 3
            // sits at y = 51, and its Ch label at x = 57 - 8 = 49, which lands at 57 once the
            // bitmap is drawn at x = 8.
            int initY = 0;
            int prefixOffset = -8;
            for (int i = 0; i < chanCount; i++)
            {
                loc.Y = initY + (int)(i * (((double)17.0f))) ;

                //Count 
                loc.X = _colX[0] + prefixOffset;
                _countLbls[i] = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[0], 17));
                _countLbls[i].Location = loc;
                _countLbls[i].TextFont = lblFont;
                _countLbls[i].TextColor = Color.Black;
                _countLbls[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
                _countLbls[i].Text = "--";
                AddLabel(_countLbls[i]);

                // Icon 
                loc.X = _colX[1] + prefixOffset;
                _iconLbls[i] = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[1], 17));
                _iconLbls[i].Location = loc;
                _iconLbls[i].TextFont = lblFont;
                _iconLbls[i].TextColor = SSMColors._DefaultText;
                _iconLbls[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
                // Holds the row index, but its position is what matters: OnPaint draws the LED
                // icon at this label's X.
                _iconLbls[i].Text = i.ToString();

                // Ch
                loc.X = _colX[2] + prefixOffset;
                _chLbls[i] = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[2], 17));
                _chLbls[i].Location = loc;
                _chLbls[i].TextFont = lblFont;
                _chLbls[i].TextColor = Color.Black;
                _chLbls[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
                _chLbls[i].Text = (i + 1).ToString();


                // Ch Type
                loc.X = _colX[3] + prefixOffset;
                _chTypeLbls[i] = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[3], 17));
                _chTypeLbls[i].Location = loc;
                _chTypeLbls[i].TextFont = lblFont;
                _chTypeLbls[i].TextColor = Color.Black;
                _chTypeLbls[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
                _chTypeLbls[i].Text = SSMMatrixStrings.STR("N");

                // DI
                loc.X = _colX[4] + prefixOffset;
                _diLbls[i] = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[4], 17));
                _diLbls[i].Location = loc;
                _diLbls[i].TextFont = lblFont;
                _diLbls[i].TextColor = Color.Black;
                _diLbls[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
                String diText = "--";
                // Zero or negative detector input and phase values are shown as "--".
                if (_channels[i].DetectorInput > 0)
                {
                    diText = _channels[i].DetectorInput.ToString();
                }
                _diLbls[i].Text = diText;


                // Phase
                loc.X = _colX[5] + prefixOffset;
                _phaseLbls[i] = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[5], 17));
                _phaseLbls[i].Location = loc;
                _phaseLbls[i].TextFont = lblFont;
                _phaseLbls[i].TextColor = Color.Black;
                _phaseLbls[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
                String phaseText = "--";
                if (_channels[i].Phase > 0)
                {
                    phaseText = _channels[i].Phase.ToString();
                }
                _phaseLbls[i].Text = phaseText;

                // The manual-mode On and Off labels occupy the phase column (x = 112 - 8 = 104),
                // with Off 20 px to the right at 124.
                _onLbls[i] = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[7], 17));
                _onLbls[i].Location = loc;
                _onLbls[i].TextFont = lblFont;
                _onLbls[i].TextColor = Color.Black;
                _onLbls[i].TextAlign = SSMBaseLabel.Alignment.MiddleLeft;
                _onLbls[i].Text = SSMMatrixStrings.STR("On");

                _offLbls[i] = new SSMBaseLabel(new Rectangle(loc.X + 20, loc.Y, _colWidth[7], 17));
                _offLbls[i].Location = new Point(loc.X + 20, loc.Y);
                _offLbls[i].TextFont = lblFont;
                _offLbls[i].TextColor = Color.Black;
                _offLbls[i].TextAlign = SSMBaseLabel.Alignment.MiddleLeft;
                _offLbls[i].Text = SSMMatrixStrings.STR("Off");

                // Delay
                loc.X = _colX[6] + prefixOffset;
                _delayLbls[i] = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[6], 17));
                _delayLbls[i].Location = loc;
                _delayLbls[i].TextFont = lblFont;
                _delayLbls[i].TextColor = Color.Black;
                _delayLbls[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
                // Delay and Extend are formatted to one decimal, e.g. 2.5 -> "2.5". The state
                // switch below may overwrite them with "--".
                _delayLbls[i].Text = _channels[i].Delay.ToString("0.0");


                // Extend
                loc.X = _colX[7] + prefixOffset;
                _extendLbls[i] = new SSMBaseLabel(new Rectangle(loc.X, loc.Y, _colWidth[7], 17));
                _extendLbls[i].Location = loc;
                _extendLbls[i].TextFont = lblFont;
                _extendLbls[i].TextColor = Color.Black;
                _extendLbls[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
                _extendLbls[i].Text = _channels[i].Extend.ToString("0.0");

                // handle the text of the type, delay and extend fields
                switch (_channels[i].State)
                {
                    case Channel.ChannelState.Detector:
                    case Channel.ChannelState.DetectorLock:
                        _chTypeLbls[i].Text = SSMMatrixStrings.STR("N");
                        break;

                    case Channel.ChannelState.Call:
                    case Channel.ChannelState.CallLock:
                        _chTypeLbls[i].Text = SSMMatrixStrings.STR("C");
                        _extendLbls[i].Text = ("--");
                        _delayLbls[i].Text = ("--");
                        break;

                    case Channel.ChannelState.Preempt:
                    case Channel.ChannelState.PreemptLock:
                        _chTypeLbls[i].Text = SSMMatrixStrings.STR("P");
                        _extendLbls[i].Text = ("--");
                        break;

                    default:
                        _chTypeLbls[i].Text = "?";
                        _extendLbls[i].Text = ("--");
                        _delayLbls[i].Text = ("--");
                        break;
                }

                // Even rows get the stripe color as label background. The icon label's text uses
                // the same color, so its index digits do not show against it.
                if (i % 2 == 0)
                {
                    _countLbls[i].BackColor = MatrixColors._ChannelCountRow;
                    _iconLbls[i].BackColor = MatrixColors._ChannelCountRow;
                    _iconLbls[i].TextColor = MatrixColors._ChannelCountRow;
                    _chLbls[i].BackColor = MatrixColors._ChannelCountRow;
                    _chTypeLbls[i].BackColor = MatrixColors._ChannelCountRow;
                    _diLbls[i].BackColor = MatrixColors._ChannelCountRow;
                    _phaseLbls[i].BackColor = MatrixColors._ChannelCountRow;
                    _delayLbls[i].BackColor = MatrixColors._ChannelCountRow;
                    _extendLbls[i].BackColor = MatrixColors._ChannelCountRow;

                    // Stripe rectangles are kept separately because the labels carrying the
                    // background color are not drawn in manual mode; OnPaint fills these instead.
                    Rectangle greenRect = BaseGlobals.MultiAdjust(0, 17 * i, 193, 17);

                    _greenLines.Add(greenRect);



                }

                // The hit rectangle uses unshifted X and Y offset by 44, the top of
                // `_listBorderRect`. This matches OnMouseDown, which compares it against the press
                // point with the scroll offset removed.
                _channelOnOffButton.Add(BaseGlobals.MultiAdjust(_colX[5], 44 + 17 * i, 40, 17));
                // The full 40 px toggle background plus a 20 px selected half. OnPaint moves the
                // half over either On or Off for each repaint.
                _onOffNotSelected.Add(BaseGlobals.MultiAdjust(_colX[5] + prefixOffset, 17 * i + 1, 40, 15));
                _onOffSelected.Add(BaseGlobals.MultiAdjust(_colX[5] + prefixOffset, 17 * i + 1, 20, 15));

            }


            // RESET BUTTON
            _resetBtn = new Button();
            _resetBtn.BackColor = MatrixColors._DefaultControls;
            _resetBtn.Bounds = BaseGlobals.MultiAdjust(7, 183, 45, 18);
            _resetBtn.Text = SSMMatrixStrings.STR("Reset");
            _resetBtn.Font = BaseGlobals.MultiAdjust(lblFont);
            _resetBtn.Click += new EventHandler(ResetBtnClick);
            Controls.Add(_resetBtn);

            // MANUAL MODE BUTTON
            _manualCallBtn = new Button();
            _manualCallBtn.BackColor = MatrixColors._DefaultControls;
            _manualCallBtn.Bounds = BaseGlobals.MultiAdjust(55, 183, 75, 18);
            _manualCallBtn.Text = SSMMatrixStrings.STR("Manual Mode");
            _manualCallBtn.Font = BaseGlobals.MultiAdjust(lblFont);
            _manualCallBtn.Click += new EventHandler(ManualCallBtnClick);
            Controls.Add(_manualCallBtn);


            // Manual mode is only offered when the connected sensor reports UserChannelMode
            // support; otherwise the button is both disabled and hidden.
            if (!SSXDriver.CurrentSensor.Supports.UserChannelMode)
            {
                _manualCallBtn.Enabled = false;
                _manualCallBtn.Visible = false;
            }


            // create the list window bmp
            _listWindowBmp = new Bitmap(BaseGlobals.MultiAdjust(193), BaseGlobals.MultiAdjust(136));

            // The list bitmap is never shorter than the 136 px window. For example, 5 channels
            // give 85, raised to 136, while 10 channels give 170.
            int bmpHeight = 17 * chanCount;
            if (bmpHeight < _listWindowBmp.Height)
            {
                bmpHeight = _listWindowBmp.Height;
            }

            _listBmp = new Bitmap(BaseGlobals.MultiAdjust(193), BaseGlobals.MultiAdjust(bmpHeight));
            
            // One pixel larger than the blitted window at (8,45), so the black outline surrounds
            // it.
            _listBorderRect = new Rectangle(7, 44, 195, 137);
            _listPos = 0;

            _mouseDownPt  = new Point(-1, -1);

            _manualModeTimer = new System.Windows.Forms.Timer();
            // Resends the manual request every 5 s, half the 10 s span carried in each message. It
            // stays disabled until manual mode is entered.
            _manualModeTimer.Interval = 5000;
            _manualModeTimer.Tick += new EventHandler(ManualModeTimerTick);
            _manualModeTimer.Enabled = false;
        }

        /// <summary>
        /// True while manual mode is active, as toggled by the Manual Mode / Sensor Mode button.
        /// </summary>
        public bool ManualMode
        {
            get
            {
                return _isManualCall;
            }
        }


        /// <summary>
        /// Composes in three layers. Headers are drawn straight into `_bitmap`, rows go into
        /// `_listBmp`, then the scrolled window of `_listBmp` is drawn into `_bitmap` before
        /// base.OnPaint. Normal mode shows counts and channel details; manual mode shows stripes
        /// and On/Off toggles. Channel numbers and LEDs appear in both modes.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);

            if (!_isManualCall)
            {
                _countLbl.OnDraw(g);
                _chTypeLbl.OnDraw(g);
                _diLbl.OnDraw(g);
                _phaseLbl.OnDraw(g);
                _delayLbl.OnDraw(g);
                _extendLbl.OnDraw(g);
                _unitsLbl.OnDraw(g);
                // Reset is shown or hidden here on every paint rather than when the mode changes;
                // ManualCallBtnClick triggers a Refresh so this runs right away.
                _resetBtn.Visible = true;
            }
            if (_isManualCall)
            {
                _resetBtn.Visible = false;
                _manualOnOffLbl.OnDraw(g);
            }
            _chLbl.OnDraw(g);

            Graphics lbGraphics = Graphics.FromImage(_listBmp);
            // The whole list is redrawn from scratch on each paint, so no stale rows survive a
            // mode switch.
            lbGraphics.Clear(Color.White);
            
            if (_isManualCall)
            {
                foreach (Rectangle rect in _greenLines)
                {
                    lbGraphics.FillRectangle(new SolidBrush(MatrixColors._ChannelCountRow), rect);
                }

                for (int i = 0; i < _onOffSelected.Count; i++)
                {
                    lbGraphics.FillRectangle(new SolidBrush(MatrixColors._ContainerBackground), _onOffNotSelected[i]);
                    Rectangle selectedRect = _onOffSelected[i];
                    // The filled half follows the last reported channel state, not the
                    // `_manualCalls` flag. Highlighted rows fill over "On" at `_colX[5]` - 8 with
                    // the On text inverted; others fill over "Off" at `_colX[5]` + 12.
                    if (_channelHighlight[i])
                    {
                        Point newPoint = BaseGlobals.MultiAdjust(_colX[5] - 8, 17 * i + 1);
                        selectedRect.Location = newPoint;
                        _onLbls[i].TextColor = MatrixColors._ContainerBackground ;
                        _offLbls[i].TextColor = MatrixColors._DefaultControls;
                    }
                    else
                    {
                        Point newPoint = BaseGlobals.MultiAdjust(_colX[5] + 12, 17 * i + 1);
                        selectedRect.Location = newPoint;
                        
                        _onLbls[i].TextColor = MatrixColors._DefaultControls;
                        _offLbls[i].TextColor = MatrixColors._ContainerBackground;
                    }
                    lbGraphics.FillRectangle(new SolidBrush(MatrixColors._DefaultControls), selectedRect);
                    _onLbls[i].OnDraw(lbGraphics);
                    _offLbls[i].OnDraw(lbGraphics);
                    
                }

            }


            for (int i = 0; i < _countLbls.Length; i++)
            {
                if (!_isManualCall)
                {
                    // Counts are re-rendered as four zero-padded digits on every paint, e.g. 7 ->
                    // "0007".
                    _countLbls[i].Text = _counts[i].ToString("0000");
                    _countLbls[i].OnDraw(lbGraphics);
                    _iconLbls[i].OnDraw(lbGraphics);
                    _chTypeLbls[i].OnDraw(lbGraphics);
                    _diLbls[i].OnDraw(lbGraphics);
                    _phaseLbls[i].OnDraw(lbGraphics);
                    _delayLbls[i].OnDraw(lbGraphics);
                    _extendLbls[i].OnDraw(lbGraphics);
                }
                _chLbls[i].OnDraw(lbGraphics);

            }


            for (int i = 0; i < _channels.Length; i++)
            {
                if (_channelHighlight[i] == true)
                {
                    // The LED is placed at the icon label's X and at the row's top, 17 * i, in
                    // list-bitmap coordinates.
                    BaseGlobals.DrawIcon(lbGraphics, _redLedIcon, _iconLbls[i].Location.X, (i * 17));
                }
                else
                {
                    BaseGlobals.DrawIcon(lbGraphics, _grayLedIcon, _iconLbls[i].Location.X, (i * 17));
                }
            }


            Graphics lbWinGraphics = Graphics.FromImage(_listWindowBmp);
            lbWinGraphics.Clear(Color.White);
            // A negative `_listPos` shifts the list up inside the window. For example, -34 hides
            // the first two rows.
            lbWinGraphics.DrawImage(_listBmp, 0, _listPos);
            g.DrawImage(_listWindowBmp, BaseGlobals.MultiAdjust(8), BaseGlobals.MultiAdjust(45));


            BaseGlobals.DrawRectangle(g, Color.Black, _listBorderRect);


            base.OnPaint(e);

            lbGraphics.Dispose();
            lbWinGraphics.Dispose();

            g.Dispose();
        }

        /// <summary>
        /// Presses outside the list go to the base class; presses inside start a scroll drag and,
        /// in manual mode, may toggle one channel's call.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            _mouseDownPt = new Point(-1, -1);
            if (BaseGlobals.MultiAdjust(_listBorderRect).Contains(e.X, e.Y))
            {
                // Stores the press with the current scroll removed, so OnMouseMove can compute a
                // new offset that keeps the grabbed row under the cursor.
                _mouseDownPt = new Point(e.X, e.Y - _listPos);
                if (_isManualCall)
                {
                    for (int i = 0; i < _channelOnOffButton.Count; i++)
                    {
                        if (_channelOnOffButton[i].Contains(_mouseDownPt))
                        {
                            // Each click flips one flag and immediately sends all flags with the
                            // 10 s duration, then repaints.
                            _manualCalls[i] = !_manualCalls[i];
                            SSXMsg pMsg = new UserChannelModeSetMsg();
                            ((UserChannelModeSetMsg)pMsg).NumberOfSec = _numManualSecs;
                            ((UserChannelModeSetMsg)pMsg).ChannelCalls = _manualCalls;
                            pMsg.Communicate();
                            Refresh();
                        }
                    }

                    return;
                }

            }
            else
            {
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// Before closing, sends a zero-duration request with 16 cleared flags and stops the resend
        /// timer, so closing always ends any manual calls.
        /// </summary>
        public override void Close ()
        {
            SSXMsg pMsg = new UserChannelModeSetMsg();
            ((UserChannelModeSetMsg)pMsg).NumberOfSec = 0;
            ((UserChannelModeSetMsg)pMsg).ChannelCalls = new bool[16];
            pMsg.Communicate();
            _manualModeTimer.Enabled = false;
            base.Close();
        }



        /// <summary>
        /// Scrolls only while a press inside the list is active. For example, after pressing at y =
        /// 100 with `_listPos` -20 (stored 120), moving to y = 80 gives -40.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_mouseDownPt.X != -1 && _mouseDownPt.Y != -1)
            {
                _listPos = e.Y - _mouseDownPt.Y;

                // Positive offsets snap to 0. When the list is exactly window height (the minimum
                // enforced in the constructor), scrolling is disabled.
                if (_listPos > 0 || _listWindowBmp.Height - _listBmp.Height == 0)
                {
                    _listPos = 0;
                }
                else if (_listPos < _listWindowBmp.Height - _listBmp.Height)
                {
                    // Dragging below the bottom limit (window height minus list height) sets the
                    // offset to the scaled value -136.
                    _listPos = BaseGlobals.MultiAdjust(-136);
                }

                // Only the list area is invalidated; the next paint redraws it at the new offset.
                Invalidate(BaseGlobals.MultiAdjust(_listBorderRect));
            }
            else
            {
                base.OnMouseMove(e);
            }
        }



        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Releasing the button ends any scroll drag before the base handler runs.
            _mouseDownPt = new Point(-1, -1);
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Zeroes every count but leaves the LED states. Invalidate plus Update repaints the list
        /// immediately.
        /// </summary>
        void ResetBtnClick(object sender, EventArgs e)
        {
            for (int i = 0; i < _counts.Length; i++)
            {
                _counts[i] = 0;
            }
            Invalidate(BaseGlobals.MultiAdjust(_listBorderRect));
            Update();
        }

        /// <summary>
        /// Each click flips the mode and clears all 16 call flags. Entering manual mode sends them
        /// with a 10 s duration and starts the resend timer; leaving sends a zero duration and
        /// stops the timer.
        /// </summary>
        void ManualCallBtnClick(object sender, EventArgs e)
        {
            _isManualCall = !_isManualCall;
            for (int i = 0; i < 16; i++)
            {
                _manualCalls[i] = false;
            }
            if (_isManualCall)
            {
                SSXMsg pMsg = new UserChannelModeSetMsg();
                ((UserChannelModeSetMsg)pMsg).NumberOfSec = _numManualSecs;
                ((UserChannelModeSetMsg)pMsg).ChannelCalls = _manualCalls;
                pMsg.Communicate();
                _manualCallBtn.Text = SSMMatrixStrings.STR("Sensor Mode");
                _manualModeTimer.Enabled = true;
            }
            else
            {
                SSXMsg pMsg = new UserChannelModeSetMsg();
                ((UserChannelModeSetMsg)pMsg).NumberOfSec = 0;
                ((UserChannelModeSetMsg)pMsg).ChannelCalls = _manualCalls;
                pMsg.Communicate();
                _manualCallBtn.Text = SSMMatrixStrings.STR("Manual Mode");
                _manualModeTimer.Enabled = false;
            }
            Refresh();
        }

        /// <summary>
        /// Records a channel report using a zero-based index into the channel arrays. Every call
        /// with `bOn` true adds one to the count, even if the channel was already on. Any call
        /// updates the LED state, and the list repaints synchronously.
        /// </summary>
        public void UpdateChannel(int chan, bool bOn)
        {
            if (bOn == true)
            {
                _counts[chan]++;
            }
            _channelHighlight[chan] = bOn;
                
            Invalidate(BaseGlobals.MultiAdjust(_listBorderRect));
            Update();
        }


        /// <summary>
        /// Repeats the current manual request with the 10 s duration, keeping the calls active
        /// while manual mode stays on.
        /// </summary>
        void ManualModeTimerTick(object sender, EventArgs e)
        {
            SSXMsg pMsg = new UserChannelModeSetMsg();
            ((UserChannelModeSetMsg)pMsg).NumberOfSec = _numManualSecs;
            ((UserChannelModeSetMsg)pMsg).ChannelCalls = _manualCalls;
            pMsg.Communicate();
        }



    }
}
