/*
 * A custom-drawn dialog base control. It paints a border, an optional title bar and a close box
 * into an offscreen bitmap, then copies the damaged region to the screen. It tracks presses on the
 * close box and on the body, and, depending on DragAbility, either moves itself, reports drag
 * distances to a listener, or stays put. Closing raises DlgBoxEventNotice and then disposes or
 * hides the control. OnPaintBackground rebuilds the bitmap before OnPaint adds the close box and
 * title on top, so both rely on the Width and Height setters keeping the bitmap sized to the
 * control.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using LorvoRa.Time;
using Timer = LorvoRa.Time.Timer;

namespace LorvoRa
{
    public class BaseDlgBox : Control
    {
        /// <summary>
        /// Windows CE soft input panel call, reached only through ShowSIP, which skips it on the
        /// full framework.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SipShowIM")]
        protected static extern bool SipShowIM(int dwFlag);


        public delegate void DlgBoxEvent(object sender, DlgBoxResult result);
        public delegate void DlgBoxMouseEvent(object sender, int x, int y);
        
        /// <summary>
        /// Most members are aliases with the same underlying value as one of the first four.
        /// Comparing against OK, Ok or Yes is the same test as yesClick, and a switch cannot list
        /// two aliases of one value as separate cases.
        /// </summary>
        public enum DlgBoxResult { xClick, yesClick, noClick, close,
            NoResult, Delete, // no result yet, the delete button
            ok = xClick, OK = yesClick, Ok = yesClick, DLG_OK = yesClick, BUTTON_OK = yesClick, Yes = yesClick,
            Cancel = noClick, CANCEL = noClick, Close = close, Closed = xClick };
        /// <summary>
        /// Only three behaviours exist: each alias equals enabled, disabled or overridden. For
        /// example, TitleBarOnly and HorizontalOnly drag exactly like enabled, and the disabled
        /// aliases make OnMouseMove move nothing.
        /// </summary>
        public enum DragState { enabled, disabled, overridden,
            // other spellings callers use: no drag, the dialog moves itself, the host window moves
            Disbale = disabled, NONE = disabled, DRAG_NONE = disabled, ForbidDrag = disabled,
            On = enabled, FullDrag = enabled, dragAll = enabled, Both = enabled, OnlyThis = enabled, OnlyByFrame = enabled,
            TitleBarOnly = enabled, HorizontalOnly = enabled, BottomRightOnly = enabled, DragLocationMax = enabled,
            NoDragOutside = enabled, Viewport = enabled,
            Dialog = overridden, DIALOG_DRAG_ONLY = overridden, FullScreen = overridden };
        /// <summary>
        /// Cross gets no special handling in BorderAdjustments or painting, so it draws only the
        /// outer BorderColor rectangle and the larger close box.
        /// </summary>
        public enum DlgBorderStyle { standard, single, Cross, // Cross: the plain one-line border
            Single = single };
        public class DlgButtons : MessageDlgButtons { } // the message box styles

        /// <summary>
        /// Raised with close from Close, and with xClick when the close box is released over
        /// itself; a handler may set CancelClose during the xClick call to keep the dialog open.
        /// </summary>
        public event DlgBoxEvent DlgBoxEventNotice;
        /// <summary>
        /// Raised with the pointer offset from the press point, only while DragAbility is
        /// overridden; the listener decides what to move.
        /// </summary>
        public event DlgBoxMouseEvent DragDlg;

        #region private data members
        private Timer _timer;
        /// <summary>
        /// Offscreen buffer in control pixels; the Width and Height setters replace it whenever the
        /// size changes, and both paint overrides draw into it.
        /// </summary>
        protected Bitmap _bitmap;
        private bool _mouseDown;
        private Point _mousePoint;
        /// <summary>
        /// Counts mouse-move events during a drag so that only every fifth one applies a move.
        /// </summary>
        private int _mouseMoveCnt;
        private DragState _dragability;
        private DlgBorderStyle _border;
        protected BaseLabelCollection _labels;
        #endregion

        /// <summary>
        /// No auto-hide timer, drag reported through DragDlg, and a 50 by 50 placeholder bitmap
        /// until a size is set.
        /// </summary>
        public BaseDlgBox()
        {
            DisposeOnClose = true;
            ShowSIP(false);
            BackColor = Color.White;
            UseCloseBtn = true;
            _bitmap = new Bitmap(50, 50);
            _mouseDown = false;
            _mousePoint = new Point(0, 0);
            _mouseMoveCnt = 0;
            _dragability = DragState.overridden;
            DrawBitmap = true;
            // With the default standard style this sets BorderColor to black.
            BorderAdjustments();
            _labels = new BaseLabelCollection(this);
            Controls.Add(_labels);
        }

        /// <summary>
        /// Same setup, plus a timer that hides the dialog once after interval elapses.
        /// </summary>
        public BaseDlgBox(int interval)
        {
            DisposeOnClose = true;
            ShowSIP(false);
            BackColor = Color.White;
            UseCloseBtn = true;
            _timer = new Timer();
            _timer.IntervalExpired += new Timer.TimerEvent(TimerIntervalExpired);
            _timer.Interval = interval;
            _timer.Go();
            _bitmap = new Bitmap(50, 50);
            _mouseMoveCnt = 0;
            _dragability = DragState.overridden;
            BorderAdjustments();
            DrawBitmap = true;

            _labels = new BaseLabelCollection();
            Controls.Add(_labels);
        }
        #region public properties
        public bool UseCloseBtn { get; set; }
        public bool CloseMouseDown { get; set; }
        public bool CancelClose { get; set; }
        public DragState DragAbility
        {
            get { return _dragability; }
            set { _dragability = value; }
        }
        public bool DrawBitmap { get; set; }
        public bool ShowTitleBar { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Setting the style reapplies BorderAdjustments at once, so choosing single also switches
        /// the title bar off.
        /// </summary>
        public DlgBorderStyle BorderStyle { get { return _border; } set { _border = value; BorderAdjustments(); } }
        public Color BorderColor { get; set; }
        /// <summary>
        /// Hides Control.Width so a width change also rebuilds the bitmap, and a non-positive
        /// Height is forced to 10 so the new bitmap gets no zero height. Example: on a control with
        /// Height 0, Width = 200 leaves a 200 by 10 bitmap. Assignments through a Control-typed
        /// reference call the base property instead and do not touch the bitmap.
        /// </summary>
        public new int Width
        {
            get { return base.Width; }
            set
            {
                base.Width = value;
                if (base.Height <= 0)
                {
                    base.Height = 10;
                }
                if (_bitmap == null || _bitmap.Width != value)
                {
                    if (_bitmap != null)
                    {
                        _bitmap.Dispose();
                    }
                    _bitmap = new Bitmap(base.Width, base.Height);
                }
            }
        }
        /// <summary>
        /// Mirror of Width: it fixes a non-positive width to 10 and rebuilds the bitmap when the
        /// height changes.
        /// </summary>
        public new int Height
        {
            get { return base.Height; }
            set
            {
                base.Height = value;
                if (base.Width <= 0)
                {
                    base.Width = 10;
                }
                if (_bitmap == null || _bitmap.Height != value)
                {
                    if (_bitmap != null)
                    {
                        _bitmap.Dispose();
                    }
                    _bitmap = new Bitmap(base.Width, base.Height);
                }
            }
        }
        /// <summary>
        /// Routes through both setters, so the bitmap may be rebuilt twice, once per dimension.
        /// </summary>
        public new Size Size
        {
            get { return base.Size; }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }
        /// <summary>
        /// When false, Close hides the control instead of disposing it, so it can be shown again.
        /// </summary>
        public bool DisposeOnClose { get; set; }

        /// <summary>
        /// Close-box hit area in control pixels. Its size and Y come from BaseGlobals.Zoom, and X
        /// is recomputed so the box sits one zoomed border width from the right edge; that border
        /// width is 1 for single and 4 otherwise.
        /// </summary>
        public Rectangle XRect
        {
            get
            {
                int bw = 4;
                if (_border == DlgBorderStyle.single) bw = 1;
                Rectangle r = BaseGlobals.Zoom(299, bw, 16, 16);
                r.X = Width - r.Width - BaseGlobals.Zoom(bw);
                return r;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Notifies subscribers first, then disposes or hides. Every step swallows exceptions, so a
        /// failing handler still lets the dialog close.
        /// </summary>
        public virtual void Close()
        {
            try
            {
                //raise event if anyone subscribed
                if (DlgBoxEventNotice != null)
                {
                    try
                    {
                        DlgBoxEventNotice(this, DlgBoxResult.close);
                    }
                    catch
                    {
                    }
                }
                //try to kill or hide
                if (DisposeOnClose)
                {
                    try { base.Dispose(); }
                    catch { }
                }
                else
                {
                    try { Hide(); }
                    catch { }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region overrides
        /// <summary>
        /// Re-running BorderAdjustments here resets BorderColor to black on every resize while the
        /// style is standard.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            BorderAdjustments();
            base.OnResize(e);
        }
        /// <summary>
        /// Single suppresses the title bar, standard forces a black border colour, and Cross leaves
        /// both untouched.
        /// </summary>
        private void BorderAdjustments()
        {
            if (_border == DlgBorderStyle.single)
            {
                ShowTitleBar = false;
            }
            else if(_border == DlgBorderStyle.standard)
            {
                BorderColor = Color.Black;
            }
        }
        /// <summary>
        /// Rebuilds the bitmap from scratch: it clears to BackColor, draws the outer border and,
        /// for standard, four inset frames. Coordinates are the bitmap size divided by ZoomFactor
        /// times DpiFactor; for example, a 480-pixel bitmap at a combined zoom of 2 gives bW 240.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics gBmp = Graphics.FromImage(_bitmap);
            double zoom = BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor;
            int bW = (int)((float)_bitmap.Width / zoom);
            int bH = (int)((float)_bitmap.Height / zoom);
            gBmp.Clear(BackColor);
            //border 
            BaseGlobals.DrawRectangle(gBmp, BorderColor, 0, 0, bW, bH, false);
            if(_border == DlgBorderStyle.standard)
            {
                BaseGlobals.DrawRectangle(gBmp, Color.FromArgb(128, 128, 128), 1, 1, bW - 2, bH - 2, false);
                BaseGlobals.DrawRectangle(gBmp, Color.FromArgb(192, 192, 192), 2, 2, bW-4, bH-4, false);
                BaseGlobals.DrawRectangle(gBmp, Color.FromArgb(250, 247, 175), 3, 3, bW-6, bH-6, false);
                BaseGlobals.DrawRectangle(gBmp, Color.FromArgb(250, 247, 175), 4, 4, bW - 8, bH - 8, false);
            }
            gBmp.Dispose();
        }

        /// <summary>
        /// Overrride of OnPaint method
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            //describe drawing onto bitmap
            Graphics gBmp = Graphics.FromImage(_bitmap);
            // Draws over the bitmap left by OnPaintBackground, which runs first in the paint
            // sequence, so the border stays beneath the close box and title.
            double zoom = BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor;
            int bW = (int)((float)_bitmap.Width / zoom);
            int bH = (int)((float)_bitmap.Height / zoom);
            //draw close button if needed
            if (UseCloseBtn)
            {
                // The close box is normally dark with a white cross and turns yellow with a black
                // cross while pressed. The single style uses a smaller box at the top edge; the
                // other styles use a framed box inside the thicker border.
                Color c1 = Color.FromArgb(10, 10, 10);
                Color c2 = Color.White;
                //draw button
                if (CloseMouseDown)
                {
                    c1 = Color.Yellow;
                    c2 = Color.Black;
                }
                if (_border == DlgBorderStyle.single)
                {
                    BaseGlobals.FillRectangle(gBmp, c1, bW - 12, 1, 11, 10, false);
                    BaseGlobals.DrawLine(gBmp, c2, bW - 10, 3, bW - 5, 8, false);
                    BaseGlobals.DrawLine(gBmp, c2, bW - 9, 3, bW - 4, 8, false);
                    BaseGlobals.DrawLine(gBmp, c2, bW - 4, 3, bW - 9, 8, false);
                    BaseGlobals.DrawLine(gBmp, c2, bW - 5, 3, bW - 10, 8, false);
                }
                else
                {
                    BaseGlobals.DrawRectangle(gBmp, Color.White, bW - 18, 3, 15, 14, false);
                    BaseGlobals.FillRectangle(gBmp, c1, bW - 17, 4, 13, 12, false);
                    BaseGlobals.DrawLine(gBmp, c2, bW - 14, 7, bW - 9, 12, false);
                    BaseGlobals.DrawLine(gBmp, c2, bW - 13, 7, bW - 8, 12, false);
                    BaseGlobals.DrawLine(gBmp, c2, bW - 8, 7, bW - 13, 12, false);
                    BaseGlobals.DrawLine(gBmp, c2, bW - 9, 7, bW - 14, 12, false);
                }

            }
            //draw title bar if needed
            if (ShowTitleBar)
            {
                // The title band stops 20 units short of the right edge to leave room for the
                // close box, with a wider strip drawn under it.
                BaseGlobals.FillRectangle(gBmp, Color.FromArgb(255, 255, 170), 3, 3, bW - 20, 13, false);
                BaseGlobals.FillRectangle(gBmp, Color.FromArgb(255, 255, 170), 3, 16, bW - 6, 2, false);
                BaseGlobals.DrawString(gBmp, Title, 8, Color.Black, 4, 3, false);
            }
            if (DrawBitmap)
            {
                // Copies only the invalidated region of the bitmap to the same spot on screen, so
                // Invalidate(XRect) redraws just the close box.
                e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            }
            gBmp.Dispose();
            base.OnPaint(e);
        }
        /// <summary>
        /// A press on the close box marks it pressed and repaints it at once; a press elsewhere
        /// records the start point for dragging. If the close box is hit while UseCloseBtn is
        /// false, the method returns early, so neither the base handlers nor the labels see the
        /// press.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            //check label press or drag. label press only from this context to maintain press state and largest area 
            Focus();
            BringToFront();
            ShowSIP(false);
            CloseMouseDown = false;
            //check mouse down on and repaint close button
            if (XRect.Contains(e.X, e.Y))
            {
                if (UseCloseBtn)
                {
                    CloseMouseDown = true;
                    Invalidate(XRect);
                    // Update forces the paint now, so the pressed colours show before the button
                    // is released.
                    Update();
                }
                else return;
            }
            else
            {
                _mouseDown = true;
                _mousePoint = new Point(e.X, e.Y);
            }
            base.OnMouseDown(e);
            //labels
            _labels.LabelMouseDown(e, 0);
        }
        /// <summary>
        /// The offset from the stored press point is applied on every fifth move event. Because e.X
        /// and e.Y are relative to the control, the offset still holds after the control itself
        /// moves. Example: press at (10,10) and the pointer reaches (15,7), giving xDist 5 and
        /// yDist -3, so an enabled dialog moves right 5 and up 3.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_mouseDown)
            {
                if (e.Button == MouseButtons.Left)
                {
                    int xDist = 0;
                    int yDist = 0;
                    if (_mouseMoveCnt > 3)
                    {
                        _mouseMoveCnt = 0;
                        //move 
                        if (e.X > _mousePoint.X) xDist = (int)(e.X - _mousePoint.X);
                        else if (e.X < _mousePoint.X)
                        {
                            xDist = (int)(_mousePoint.X - e.X);
                            xDist = 0 - xDist;
                        }
                        if (e.Y > _mousePoint.Y) yDist = (int)(e.Y - _mousePoint.Y);
                        else if (e.Y < _mousePoint.Y)
                        {
                            yDist = (int)(_mousePoint.Y - e.Y);
                            yDist = 0 - yDist;
                        }

                        // Overridden with no DragDlg subscriber does nothing, and disabled fails
                        // both tests.
                        if (DragAbility == DragState.overridden && DragDlg != null)
                        {
                            DragDlg(this, xDist, yDist);
                        }
                        else if (DragAbility == DragState.enabled)
                        {
                            Left += xDist;
                            Top += yDist;
                        }
                    }
                    else _mouseMoveCnt += 1;
                }
            }
            base.OnMouseMove(e);
        }
        /// <summary>
        /// A release after a close-box press repaints the box unpressed and, if the pointer is
        /// still inside XRect, treats it as a close click. With a subscriber, the xClick notice
        /// goes out first and a CancelClose set by the handler stops here. On the full framework,
        /// Close is not called here and the release continues to the base handler and the labels.
        /// Without a subscriber the dialog closes directly, and Close then sends its own close
        /// notice.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (CloseMouseDown)
            {
                CloseMouseDown = false;
                Invalidate(XRect);
                Update();
                if (XRect.Contains(e.X, e.Y))
                {
                    CancelClose = false;
                    if(DlgBoxEventNotice != null)
                    {
                        DlgBoxEventNotice(this, DlgBoxResult.xClick);
                        if (CancelClose) return;
                        if (!BaseGlobals.FullFramework)
                        {
                            Close();
                            return;
                        }
                    }
                    else
                    {
                        base.OnMouseUp(e);
                        Close();
                        return;
                    }
                }
            }
            else if (_mouseDown)
            {
                // Ends the drag; the move counter is not reset, so the next drag begins partway
                // through its count.
                _mouseDown = false;
            }
            
            base.OnMouseUp(e);
            //label events 
            _labels.LabelMouseUp(e, 0);
        }
        #endregion
        #region misc
        /// <summary>
        /// Acts only off the full framework: 1 shows the input panel and 0 hides it.
        /// </summary>
        public void ShowSIP(bool show)
        {
            if (!BaseGlobals.FullFramework)
            {
                if (show)
                {
                    SipShowIM(1);
                }
                else SipShowIM(0);
            }
        }

        /// <summary>
        /// Stopping the timer first means the dialog is hidden once, not on every later interval.
        /// </summary>
        private void TimerIntervalExpired()
        {
            _timer.Stop();
            Hide();
        }

        /// <summary>
        /// Labels go into the collection control added in the constructor, which also receives this
        /// dialog's mouse down and up events.
        /// </summary>
        protected void AddLabel(SSMBaseLabel label)
        {
            _labels.Add(label);
        }
        protected void RemoveAllLabels()
        {
            _labels.RemoveAll();
        }
        #endregion
    }
}
