/*
 * Provides a borderless 240x320 base window that keeps two coordinate systems: the unzoomed size
 * and location that callers set, and the zoomed pixel size and screen position of the underlying
 * Form. Size changes reallocate an off-screen bitmap, which OnPaint copies over the painted
 * background, title bar and close button. Mouse presses go to the close button, the icon (which
 * shows the device taskbar), title-bar dragging on the full framework, or otherwise the label
 * collection. On the device build, P/Invoke drives SHFullScreen, SipShowIM and the taskbar window,
 * and the screen-mode mask built in the constructor is reapplied on every load and activation. One
 * popup is tracked at a time, and the form given as origin is shown again when this one closes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace LorvoRa
{
    /// <summary>
    /// Mirrors the Win32 RECT layout, which stores edges rather than a size, so it can sit inside
    /// SIPINFO for the native call.
    /// </summary>
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        /// <summary>
        /// Copies edges directly; Right and Bottom are X+Width and Y+Height, so a rectangle at X 10
        /// with Width 40 gives left 10 and right 50.
        /// </summary>
        public static RECT FromRectangle(Rectangle r)
        {
            RECT a;
            a.left = r.Left;
            a.top = r.Top;
            a.right = r.Right;
            a.bottom = r.Bottom;
            return a;
        }

        /// <summary>
        /// Writes back into the caller's rectangle through ref; size comes from edge differences,
        /// so left 10 and right 50 give Width 40.
        /// </summary>
        public void ToRectangle(ref Rectangle r)
        {
            r.X = left;
            r.Y = top;
            r.Width = right - left;
            r.Height = bottom - top;
        }
    }

    //BaseForm Class--------------------------------------------------------------------------
    public class BaseForm:Form
    {
        //Delegates -------------------------------------------------------------------------------
        public delegate void BaseFormPopupEvent(Object sender);

        //Declarations-----------------------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        public struct SIPINFO
        {
            /// <summary>
            /// Must hold the marshalled size of the struct before SipGetInfo is called;
            /// IsSIPVisible sets it with Marshal.SizeOf.
            /// </summary>
            public uint cbSize;
            /// <summary>
            /// Read by IsSIPVisible after the native call; only the values 1, 3 and 5 are treated
            /// as visible.
            /// </summary>
            public uint fdwFlags;
            public RECT rcVisibleDesktop;
            public RECT rcSipRect;
            public uint dwImDataSize;
            public IntPtr pvImData;
        }
        
        //variables--------------------------------------------------------------
        protected Bitmap _bitmap;
        /// <summary>
        /// _width and _height hold the unzoomed size given by callers, while base.Width and
        /// base.Height hold the zoomed pixel size.
        /// </summary>
        private int _width;
        private int _height;
        /// <summary>
        /// Unzoomed location, kept in step by both the Location and ActualLocation setters.
        /// </summary>
        private Point _location;
        /// <summary>
        /// Set while the close button is pressed; it picks the white or black close icon and
        /// decides in OnMouseUp whether a release closes the form.
        /// </summary>
        protected bool _closeMouseDown;
        /// <summary>
        /// True only between a title-bar press and the next mouse up, and only on the full
        /// framework.
        /// </summary>
        private bool _dragable;
        protected bool _minimized;
        /// <summary>
        /// A 1x1 child control that takes focus on every mouse down, moving focus off whatever
        /// control had it.
        /// </summary>
        private Control _focus;
        /// <summary>
        /// Shown and brought to front after this form closes, unless the close was cancelled.
        /// </summary>
        public Form _originForm;

        protected Icon _iconCE;
        /// <summary>
        /// Close icons at 16, 32 and 48 pixels; OnPaint picks one by the integer part of the zoom
        /// factor.
        /// </summary>
        private Icon _closeWhiteIcon;
        private Icon _closeBlackIcon;
        private Icon _closeWhiteIcon32;
        private Icon _closeBlackIcon32;
        private Icon _closeWhiteIcon48;
        private Icon _closeBlackIcon48;

        /// <summary>
        /// Counts mouse move events during a drag so the form moves only on every fifth event.
        /// </summary>
        private int _mouseMoveCnt;
        protected MainMenu _mainMenu;
        /// <summary>
        /// Client point where the drag started; it stays fixed for the whole drag.
        /// </summary>
        private Point _mousePoint;

        /// <summary>
        /// Combination of SHFS flags passed to SHFullScreen on load and on each activation; built
        /// once in the constructor.
        /// </summary>
        protected uint _screenModeMask;
        /// <summary>
        /// Set in the constructor to distinct single bits, so adding them gives the same mask as
        /// OR-ing them.
        /// </summary>
        protected uint SHFS_SHOWTASKBAR;
        protected uint SHFS_HIDETASKBAR;
        protected uint SHFS_SHOWSIPBUTTON;
        protected uint SHFS_HIDESIPBUTTON;
        protected uint SHFS_SHOWSTARTICON;
        protected uint SHFS_HIDESTARTICON;

        /// <summary>
        /// Child control holding the form's labels; it receives mouse down and up events that the
        /// close button or dragging do not take.
        /// </summary>
        protected BaseLabelCollection Labels;
        protected BaseLabelCollection _labels { get { return Labels; } } // the name the forms use

        /// <summary>
        /// Only the most recent popup is kept; CreatePopup disposes any earlier one.
        /// </summary>
        private PopupForm _popupForm;
        //---------------------------------------------------------------------
        public BaseForm(ref Form form, Point pos, bool startIcon,
            bool taskbar, bool sip)
        {
            AutoScaleMode = AutoScaleMode.Dpi;

            DrawBitmap = true;

            _originForm = form;

            // Hidden focus sink: a 1x1 control at the corner that OnMouseDown focuses.
            _focus = new Control();
            _focus.Bounds = new Rectangle(0, 0, 1, 1);
            _focus.BackColor = Color.LightGray;
            this.Controls.Add( _focus);
            // The SIP is hidden here and again after the mask is built; on the full framework both
            // calls do nothing.
            ShowSIP(false);

            // Each show/hide pair uses opposite bits, and exactly one of each pair goes into
            // _screenModeMask.
            SHFS_SHOWTASKBAR = 0x0001;
            SHFS_HIDETASKBAR = 0x0002;
            SHFS_SHOWSIPBUTTON = 0x0004;
            SHFS_HIDESIPBUTTON = 0x0008;
            SHFS_SHOWSTARTICON = 0x0010;
            SHFS_HIDESTARTICON = 0x0020;

            taskbar = false;

            // Worked example: start icon shown, taskbar hidden and SIP button shown give 0x10 +
            // 0x02 + 0x04 = 0x16.
            _screenModeMask = 0;
            if (startIcon)
                _screenModeMask += SHFS_SHOWSTARTICON;
            else
                _screenModeMask += SHFS_HIDESTARTICON;

            if (taskbar)
                _screenModeMask += SHFS_SHOWTASKBAR;
            else
                _screenModeMask += SHFS_HIDETASKBAR;

            // The SIP button is requested only on the device build; on the full framework the hide
            // flag is used instead.
            if (sip && !BaseGlobals.FullFramework)
            {
                //Puts a blank menu with no items on the form...if the menu
                //is null, the SIP button doesn't get put on the toolbar
                if (_mainMenu == null)
                    _mainMenu = new MainMenu();
                _screenModeMask += SHFS_SHOWSIPBUTTON;
            }
            else
                _screenModeMask += SHFS_HIDESIPBUTTON;

            _minimized = false;
            _closeMouseDown = false;
            // Defaults are close button drawn, background image used, title bar hidden and no drag
            // in progress.
            UseCloseBtn = true;
            UseBackgroundImage = true;
            ShowTitleBar = false;
            _dragable = false;
            _mouseMoveCnt = 0;
            _mousePoint = new Point(0, 0);

            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;

            // Goes through the new Size property, so Width and Height are zoomed and the
            // off-screen bitmap is allocated here.
            Size = new Size(240, 320);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.BackColor = SSMColors._FormBackground;
            this.Text = "Loading...";
            ShowSIP(false);
            System.Reflection.Assembly _assembly =
                    System.Reflection.Assembly.GetExecutingAssembly();
            // Icons are read from embedded resources by full manifest name, so renaming or moving
            // a file under graphics breaks these lookups.
            this.Icon = new Icon(_assembly.GetManifestResourceStream(
                "LorvoRa.graphics.ssmce.ico"));

            string[] _resource = _assembly.GetManifestResourceNames();

            _iconCE = new Icon(_assembly.GetManifestResourceStream(
                "LorvoRa.graphics.ssmceT.ico"),16,16);
            _closeWhiteIcon = new Icon(_assembly.GetManifestResourceStream(
                "LorvoRa.graphics.closeWhite.ico"),16,16);
            _closeBlackIcon = new Icon(_assembly.GetManifestResourceStream(
                "LorvoRa.graphics.closeBlack.ico"), 16,16);
            // The same close images are loaded again at 32 and 48 pixels for zoom factors 2 and 3.
            _closeWhiteIcon32 = new Icon(_assembly.GetManifestResourceStream(
                "LorvoRa.graphics.closeWhite.ico"), 32,32);
            _closeBlackIcon32 = new Icon(_assembly.GetManifestResourceStream(
                "LorvoRa.graphics.closeBlack.ico"), 32,32);
            _closeWhiteIcon48 = new Icon(_assembly.GetManifestResourceStream(
                "LorvoRa.graphics.closeWhite.ico"), 48, 48);
            _closeBlackIcon48 = new Icon(_assembly.GetManifestResourceStream(
                "LorvoRa.graphics.closeBlack.ico"), 48, 48);

            Graphics g = CreateGraphics();

            // On the full framework pos is an absolute screen position; on the device the form is
            // pinned to the top-left corner.
            if (BaseGlobals.FullFramework)
                ActualLocation = pos;
            else
                Location = new Point(0, 0);

            // The label collection is added after the focus sink, so it sits later in the Controls
            // collection.
            Labels = new BaseLabelCollection();
            Controls.Add(Labels);

            g.Dispose();
        }

        /// <summary>
        /// Base disposal runs first, then the form's own bitmap, focus control, icons, menu and
        /// popup are released; the labels are disposed only when they hold child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _bitmap.Dispose();
                _focus.Dispose();

                if (_iconCE != null)
                    _iconCE.Dispose();

                _closeWhiteIcon.Dispose();
                _closeBlackIcon.Dispose();
                _closeWhiteIcon32.Dispose();
                _closeBlackIcon32.Dispose();
                _closeWhiteIcon48.Dispose();
                _closeBlackIcon48.Dispose();

                if (_mainMenu != null)
                    _mainMenu.Dispose();

                if (_popupForm != null)
                    _popupForm.Dispose();

                if (Labels != null && Labels.Controls.Count > 0)
                    Labels.Dispose();
            }
        }

        //Properties----------------------------------------------------------
        public PopupForm BaseFormPopup
        {
            get { return _popupForm; }
        }

        public bool DrawBitmap { get; set; }

        /// <summary>
        /// Requires CreatePopup to have run first; until then _popupForm is null and both accessors
        /// throw NullReferenceException.
        /// </summary>
        public bool PopupVisible
        {
            get { return _popupForm.Visible; }
            set { _popupForm.Visible = value; }
        }

        /// <summary>
        /// Same precondition as PopupVisible: a popup must already exist.
        /// </summary>
        public Point PopupLocation 
        {
            get { return _popupForm.Location; }
            set { _popupForm.Location = value; }
        }

        /// <summary>
        /// Full unzoomed width; the height comes from the reference point's Y.
        /// </summary>
        public Rectangle TitleBarRect
        {
            get 
            {
                return new Rectangle( 0, 0, Width, BaseGlobals.ReferencePt.Y);
            }
        }

        /// <summary>
        /// Passed through BaseGlobals.Zoom, and OnMouseDown adjusts it again with MultiAdjust
        /// before hit testing.
        /// </summary>
        public Rectangle IconRect
        {
            get 
            {
                return BaseGlobals.Zoom(5, 5, 16, 16);
            }
        }

        /// <summary>
        /// Close button area; x is measured back from the unzoomed Width, and the same rectangle
        /// serves painting, invalidation and hit tests.
        /// </summary>
        public Rectangle XRect
        {
            get
            {
                return BaseGlobals.Zoom( Width - BaseGlobals.ReferencePt.X -18, 
                                BaseGlobals.ReferencePt.X + 2, 16, 16);
            }
        }

        /// <summary>
        /// Get returns the unzoomed value; set stores it, zooms it onto the real form and
        /// reallocates the off-screen bitmap when the pixel width no longer matches, disposing the
        /// old one.
        /// </summary>
        public new int Width 
        {
            get { return _width; }
            set 
            {
                _width = value;
                base.Width = BaseGlobals.Zoom(value);
                if (_bitmap == null || _bitmap.Width != base.Width)
                {
                    if (_bitmap != null)
                        _bitmap.Dispose();
                    // Uses the current base.Height, so when Size sets Width and then Height the
                    // bitmap may be rebuilt twice before both sides are final.
                    _bitmap = new Bitmap(base.Width, base.Height);
                }

            }
        }

        /// <summary>
        /// Mirrors Width for the vertical axis, reallocating the bitmap when the pixel height
        /// changes.
        /// </summary>
        public new int Height 
        {
            get { return _height; }
            set 
            {
                _height = value;
                base.Height = BaseGlobals.Zoom(value); ;
                if (_bitmap == null || _bitmap.Height != base.Height)
                {
                    if (_bitmap != null)
                        _bitmap.Dispose();
                    _bitmap = new Bitmap(base.Width, base.Height);
                }
            }
        }

        /// <summary>
        /// Width is applied before Height, and each setter may allocate a new bitmap.
        /// </summary>
        public new Size Size
        {
            get { return new Size(Width, Height); }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// Unzoomed area inside the frame: ReferencePt.X is removed from both sides horizontally,
        /// and X plus Y vertically; Width 240, Height 320 and a reference point of (5, 25) give 230
        /// x 290.
        /// </summary>
        public new Size ClientSize
        {
            get
            {
                return new Size(Width - BaseGlobals.ReferencePt.X * 2,
                    Height - BaseGlobals.ReferencePt.X - BaseGlobals.ReferencePt.Y);
            }
        }

   
        /// <summary>
        /// Location of form for SSMCE coordinate space
        /// </summary>
        public new Point Location
        {
            get { return _location; }
            set 
            {
                _location = value;
                // On the full framework the zoomed form is centred on the centre of the unzoomed
                // rectangle: with _width 240, _height 320, value (10, 20) and a zoomed size of 480
                // x 640, the centre is (130, 180) and base.Location becomes (-110, -140).
                if (BaseGlobals.FullFramework)
                {
                    Point center = new Point(value.X + _width / 2, value.Y + _height / 2);
                    base.Location = new Point(center.X - base.Width / 2, 
                        center.Y - base.Height / 2);
                }
                else
                    base.Location = new Point(0, 0);
            }
        }

        /// <summary>
        /// Location of form in absolute screen coordinates
        /// </summary>
        public Point ActualLocation
        {
            // Returns the real screen position, not the unzoomed one.
            get { return base.Location; }
            set 
            {
                // Sets the real position, then derives the unzoomed location by dividing by the
                // zoom factor, adding 0.5 and truncating, which rounds halves up for non-negative
                // values: x 101 at factor 2 gives 51 and y 50 gives 25.
                base.Location = value;
                int x = (int)(((float)value.X / BaseGlobals.ZoomFactor) + 0.5);
                int y = (int)(((float)value.Y / BaseGlobals.ZoomFactor) + 0.5);
                _location = new Point(x, y);
            }
        }

        /// <summary>
        /// Combines the real screen position with the unzoomed size from Bounds.
        /// </summary>
        public Rectangle ActualBounds
        {
            get 
            {
                Rectangle r = Bounds;
                r.X = ActualLocation.X;
                r.Y = ActualLocation.Y;
                return r;
            }
        }

        /// <summary>
        /// Location is set before Width and Height, so the centering in the Location setter uses
        /// the previous size.
        /// </summary>
        public new Rectangle Bounds
        {
            get { return new Rectangle(Location.X, Location.Y, Width, Height); }
            set 
            {
                Location = value.Location;
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// These three flags are read in OnPaintBackground and OnPaint to choose what gets drawn.
        /// </summary>
        public bool UseBackgroundImage { get; set; }

        public bool UseCloseBtn { get; set; }

        public bool ShowTitleBar { get; set; }

        public Icon IconCE 
        {
            get { return _iconCE; }
            set { _iconCE = value; }
        }

        //Drawing ------------------------------------------------------------
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Draws the shared background image at the origin, or clears to BackColor when the
            // image is turned off.
            if (UseBackgroundImage)
            {
                e.Graphics.DrawImage(SSMColors._darkBottom, 0, 0);
            }
            else
                e.Graphics.Clear(BackColor);

            //need everything to draw into e.Graphics for backgroundimage, etc...
            Color titleBarForeColor = Color.FromArgb(120, 120, 120);
            // Title bar: a solid fill, then a 22-line gradient across the bottom of TitleBarRect
            // whose channels drop by 4 per line, then the caption text at (24, 5).
            if (ShowTitleBar)
            {
                int gradientheight = 22;
                int color_fade = 4;
                BaseGlobals.FillRectangle(e.Graphics, titleBarForeColor,
                    TitleBarRect, false);

                for (int i = 0; i < gradientheight; i++)
                {
                    byte red = (byte)(titleBarForeColor.R - (byte)(color_fade * i));
                    if (red > titleBarForeColor.R) red = 0x00;
                    byte green = (byte)(titleBarForeColor.G - (byte)(color_fade * i));
                    if (green > titleBarForeColor.G) green = 0x00;
                    byte blue = (byte)(titleBarForeColor.B - (byte)(color_fade * i));
                    if (blue > titleBarForeColor.B) blue = 0x00;

                    BaseGlobals.DrawLine(e.Graphics,
                        Color.FromArgb(red, green, blue),
                        TitleBarRect.X,
                        (TitleBarRect.Bottom - gradientheight) + i,
                        TitleBarRect.Right,
                        (TitleBarRect.Bottom - gradientheight) + i, false);
                }
                BaseGlobals.DrawString(e.Graphics, Text, 8, Color.White,
                    24, 5, false);
            }

            // Two-pixel frame: a light gray outer rectangle and a dark gray one inset by one
            // pixel.
            BaseGlobals.DrawRectangle(e.Graphics, Color.LightGray, 0, 0, Width,
                Height, false);
            BaseGlobals.DrawRectangle(e.Graphics, Color.FromArgb(0x33, 0x33, 0x33), 1, 1, Width - 2,
                Height - 2, false);
            return;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ImageAttributes iA = new ImageAttributes();
            // Pixels of the key colour RGB(128, 0, 0) become transparent when the icon bitmaps are
            // copied to the screen.
            iA.SetColorKey(Color.FromArgb(128, 0, 0),
                Color.FromArgb(128, 0, 0));

            if (ShowTitleBar)
            {
                // The icon is drawn into a temporary bitmap first so the colour key can be applied
                // when that bitmap is drawn to the form.
                Bitmap tempConversion = new Bitmap(IconCE.Width, IconCE.Height);
                Graphics g = Graphics.FromImage(tempConversion);
                g.DrawIcon(this.IconCE, 0, 0);
                e.Graphics.DrawImage(tempConversion, new Rectangle(
                    BaseGlobals.MultiAdjust(4, true, true), 
                    BaseGlobals.MultiAdjust(4, true, true),
                                       tempConversion.Width, tempConversion.Height),
                    0, 0, tempConversion.Width, tempConversion.Height, 
                    GraphicsUnit.Pixel, iA);
                g.Dispose();
                tempConversion.Dispose();
            }

            if (UseCloseBtn)
            {
                // The pressed state uses the white icon and the released state uses the black one.
                if (_closeMouseDown)
                {
                    //draws focused icon-----------------
                    Bitmap tempConversion = new Bitmap(XRect.Width, XRect.Height);
                    Graphics g = Graphics.FromImage(tempConversion);

                    // Icon size follows the truncated zoom factor: 1 picks 16 px, 2 picks 32 px
                    // and 3 picks 48 px; any other factor leaves the temporary bitmap without an
                    // icon.
                    switch ((int)BaseGlobals.ZoomFactor)
                    {
                        case 1:
                            g.DrawIcon(_closeWhiteIcon, 0, 0);
                            break;
                        case 2:
                            g.DrawIcon(_closeWhiteIcon32, 0, 0);
                            break;
                        case 3:
                            g.DrawIcon(_closeWhiteIcon48, 0, 0);
                            break;
                    }
                    e.Graphics.DrawImage(tempConversion, XRect, 0, 0,
                        XRect.Width, XRect.Height, GraphicsUnit.Pixel, iA);
                    g.Dispose();
                    tempConversion.Dispose();
                }
                else
                {
                    Bitmap tempConversion = new Bitmap(XRect.Width, XRect.Height);
                    Graphics g = Graphics.FromImage(tempConversion);

                    switch ((int)BaseGlobals.ZoomFactor)
                    {
                        case 1:
                            g.DrawIcon(_closeBlackIcon, 0, 0);
                            break;
                        case 2:
                            g.DrawIcon(_closeBlackIcon32, 0, 0);
                            break;
                        case 3:
                            g.DrawIcon(_closeBlackIcon48, 0, 0);
                            break;
                    }
                    e.Graphics.DrawImage(tempConversion, XRect, 0, 0,
                         XRect.Width, XRect.Height, GraphicsUnit.Pixel, iA);
                    g.Dispose();
                    tempConversion.Dispose();
                }
            }

            iA.Dispose();
           
            // Copies the off-screen bitmap over the invalidated area at the same coordinates,
            // after the title bar icon and close button are drawn.
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
                e.ClipRectangle, GraphicsUnit.Pixel);
            
            // Raises Paint for subscribers after this class's own drawing.
            base.OnPaint(e);
            return;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _focus.Focus();
            Point pt = new Point(e.X, e.Y);
            // A press on the close button only marks the pressed state and repaints it at once;
            // closing waits for the mouse up.
            if (XRect.Contains(pt))
            {
                _closeMouseDown = true;
                Invalidate(XRect);
                Update();
            }
            else if (BaseGlobals.MultiAdjust(IconRect, true, true,false).Contains(pt))
            {
                ShowTaskbar();
                ScreenMode(SHFS_SHOWTASKBAR | SHFS_HIDESIPBUTTON | SHFS_SHOWSTARTICON);
            }
            else
            {
                // Any other press hides the taskbar, SIP button and start icon again.
                HideTaskbar();
                ScreenMode(SHFS_HIDETASKBAR | SHFS_HIDESIPBUTTON | SHFS_HIDESTARTICON);

                //dragable forms not supported in PocketPC due to need
                //for title bar
                if (BaseGlobals.FullFramework)
                {
                    // A title-bar press starts a drag and is not forwarded to the labels.
                    if (BaseGlobals.MultiAdjust(TitleBarRect, true, true, false).Contains(pt))
                    {
                        _dragable = true;
                        _mousePoint = new Point(e.X, e.Y);
                        return;
                    }
                }

                // All remaining presses go to the label collection.
                Labels.LabelMouseDown(e,0);
                
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            //Dragging-----unreliable-----------------------unreliable
            if (_dragable)
            {
                if (e.Button == MouseButtons.Left)
                {
                    int difX = 0;
                    int difY = 0;

                    // The counter starts at 0 and must exceed 3, so four events only count up and
                    // the fifth moves the form and resets the counter.
                    if (_mouseMoveCnt > 3)
                    {
                        _mouseMoveCnt = 0;
                        // Both branches reduce to the event point minus the start point: start
                        // (50, 10) and event (60, 8) give difX 10 and difY -2, moving the form
                        // right 10 and up 2 pixels.
                        if (e.X > _mousePoint.X)
                        {
                            difX = e.X - _mousePoint.X;
                        }
                        else
                            if (_mousePoint.X >= e.X)
                            {
                                difX = _mousePoint.X - e.X;
                                difX = 0 - difX;
                            }

                        if (e.Y > _mousePoint.Y)
                        {
                            difY = e.Y - _mousePoint.Y;
                        }
                        else
                            if (_mousePoint.Y >= e.Y)
                            {
                                difY = _mousePoint.Y - e.Y;
                                difY = 0 - difY;
                            }

                        // Goes through ActualLocation so the unzoomed location is recomputed from
                        // the new screen position.
                        ActualLocation = new Point(Left + difX, Top + difY);
                    }
                    else
                        _mouseMoveCnt++;
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            //Stop dragging
            _dragable = false;

            Point pt = new Point(e.X, e.Y);
            //Press Close----------------
            if (_closeMouseDown)
            {
                // Clears the pressed flag and repaints the button in its released colour before
                // deciding whether to close.
                _closeMouseDown = !_closeMouseDown;
                Invalidate(XRect);
                Update();

                // The form closes only if the release is still inside the button, so moving off
                // before release cancels the click.
                if (XRect.Contains(pt))
                    Close();
            }
            else
            {
                // Releases reach the labels only when the press did not start on the close button.
                Labels.LabelMouseUp(e,0);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Creates a bitmap only when no Width or Height setter has made one yet.
            if (_bitmap == null)
            {
                _bitmap = new Bitmap((int)(((float)ClientRectangle.Width / BaseGlobals.ZoomFactor) + 0.5),
                    (int)(((float)ClientRectangle.Width / BaseGlobals.ZoomFactor) + 0.5));
            }
            // Applies the stored screen mode before the base load runs.
            ScreenMode(_screenModeMask);
            base.OnLoad(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            // Reapplied on every activation, which restores the constructor's mask after
            // OnMouseDown has changed the taskbar state.
            ScreenMode(_screenModeMask);
            base.OnActivated(e);
        }

        /// <summary>
        /// Always false on the full framework. On the device, SIPINFO is zeroed, cbSize is set to
        /// its marshalled size and SipGetInfo fills it; only fdwFlags values 1, 3 and 5 report the
        /// input panel as visible.
        /// </summary>
        public bool IsSIPVisible()
        {
            if (!BaseGlobals.FullFramework)
            {
                SIPINFO sipInfo = new SIPINFO();
                sipInfo.cbSize = (uint)System.Runtime.InteropServices.Marshal
                    .SizeOf(sipInfo);
                sipInfo.dwImDataSize = (uint)0;
                sipInfo.pvImData = IntPtr.Zero;
                sipInfo.rcSipRect = new RECT();
                sipInfo.rcVisibleDesktop = new RECT();
                sipInfo.fdwFlags = 0;
                int err = System.Runtime.InteropServices.Marshal
                    .GetLastWin32Error();
                bool b = SipGetInfo(ref sipInfo);
                err = System.Runtime.InteropServices.Marshal
                    .GetLastWin32Error();
                if (sipInfo.fdwFlags == 1 || sipInfo.fdwFlags == 3
                    || sipInfo.fdwFlags == 5)
                    return true;
            }

            return false;
        }

        public void ShowSIP(bool show)
        {
            if (!BaseGlobals.FullFramework)
            {
                // Passes 1 to show and 0 to hide the input panel; does nothing on the full
                // framework.
                if (show)
                    SipShowIM(1);
                else
                    SipShowIM(0);
            }
        }

        protected void ScreenMode(uint mask)
        {
            if (!BaseGlobals.FullFramework)
            {
                // Capturing the mouse briefly makes GetCapture return this form's native window
                // handle, which SHFullScreen needs; capture is released before the call.
                this.Capture = true;
                IntPtr h = GetCapture();
                this.Capture = false;

                SHFullScreen(h, mask);
            }
        }

        //DRAWING Functions--------------------------------------------------------
        public void DrawString(Graphics g, string str, Font font, Color color, float x, float y)
        {
            //Adjust for reference point
            x = x + BaseGlobals.ReferencePt.X;
            y = y + BaseGlobals.ReferencePt.Y;

            //Draw String
            Brush brush = new SolidBrush(color);
            // Coordinates here are shifted by ReferencePt only, with no zoom, and the brush is
            // created and disposed on each call.
            g.DrawString(str, font, brush, x, y);
            brush.Dispose();
        }

        public void DrawLine(Graphics g, Color color, int xstart, int ystart, int xend, int yend)
        {
            //Adjust for reference point
            xstart = xstart + BaseGlobals.ReferencePt.X;
            xend = xend + BaseGlobals.ReferencePt.X;
            ystart = ystart + BaseGlobals.ReferencePt.Y;
            yend = yend + BaseGlobals.ReferencePt.Y;

            //Draw Line
            Pen pen = new Pen(color);
            // Both endpoints get the same offset, so the line's length and direction are
            // unchanged.
            g.DrawLine(pen, xstart, ystart, xend, yend);
            pen.Dispose();
        }

        public void DrawIcon(Graphics g, Icon icon, int x, int y)
        {
            //Adjust for reference point
            x = x + BaseGlobals.ReferencePt.X;
            y = y + BaseGlobals.ReferencePt.Y;

            //Draw Icon
            g.DrawIcon(icon, x, y);
        }

        public void DrawImage(Graphics g, Image image, int x, int y)
        {
            //Adjust for reference point
            x = x + BaseGlobals.ReferencePt.X;
            y = y + BaseGlobals.ReferencePt.Y;

            //Draw Image
            g.DrawImage(image, x, y);
        }

        public void DrawRectangle(Graphics g, Color color, int x, int y, int w, int h)
        {
            //Adjust for reference point
            x = x + BaseGlobals.ReferencePt.X;
            y = y + BaseGlobals.ReferencePt.Y;

            //Draw Rectangle
            Pen pen = new Pen(color);
            g.DrawRectangle(pen, x, y, w, h);
            pen.Dispose();
        }

        public void DrawPolygon(Graphics g, Color color, Point[] points)
        {
            //Adjust for reference point
            for (int i = 0; i < points.Length; i++)
            {
                int x = points[i].X + BaseGlobals.ReferencePt.X;
                int y = points[i].Y + BaseGlobals.ReferencePt.Y;
                // The caller's array is changed in place, so drawing the same array twice shifts
                // it by ReferencePt twice.
                points[i] = new Point(x, y);
            }

            //Draw Polygon
            Pen pen = new Pen(color);
            g.DrawPolygon(pen, points);
            pen.Dispose();
        }

        public void FillRectangle(Graphics g, Color color, int x, int y, int w, int h)
        {
            //Adjust for reference point
            x = x + BaseGlobals.ReferencePt.X;
            y = y + BaseGlobals.ReferencePt.Y;

            //Draw Filled Rectangle
            Brush brush = new SolidBrush(color);
            g.FillRectangle(brush, x, y, w, h);
            brush.Dispose();
        }

        public void FillPolygon(Graphics g, Color color, Point[] points)
        {
            //Adjust for reference point
            for (int i = 0; i < points.Length; i++)
            {
                int x = points[i].X + BaseGlobals.ReferencePt.X;
                int y = points[i].Y + BaseGlobals.ReferencePt.Y;
                // Writes to the array elements directly, with the same in-place effect on the
                // caller's array as DrawPolygon.
                points[i].X = x;
                points[i].Y = y;
            }

            //Draw Filled Polygon
            Brush brush = new SolidBrush(color);
            g.FillPolygon(brush, points);
            brush.Dispose();
        }

        public Point PtToSSMCEClient(Point p)
        {
            // Point is a value type, so p is a copy and only the returned point carries the shift;
            // reverses SSMCEClientToPt.
            p.X = p.X - BaseGlobals.ReferencePt.X;
            p.Y = p.Y - BaseGlobals.ReferencePt.Y;
            return p;
        }

        public void PtToSSMCEClient(ref int x, ref int y)
        {
            // The ref variant changes the caller's variables instead of returning a point.
            x = x - BaseGlobals.ReferencePt.X;
            y = y - BaseGlobals.ReferencePt.Y;
        }

        public Point SSMCEClientToPt(Point p)
        {
            // Inverse of PtToSSMCEClient: with a reference point of (5, 25), (10, 10) maps to (15,
            // 35).
            p.X = p.X + BaseGlobals.ReferencePt.X;
            p.Y = p.Y + BaseGlobals.ReferencePt.Y;
            return p;
        }

        public void SSMCEClientToPt(ref int x, ref int y)
        {
            x = x + BaseGlobals.ReferencePt.X;
            y = y + BaseGlobals.ReferencePt.Y;
        }

        //Events to pass to parent form ------------------------------------

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // An already cancelled close returns at once, without raising Closing through the base
            // class.
            if (e.Cancel == true)
                return;
            else
                base.OnClosing(e);
            
            // Handlers run by base.OnClosing may set Cancel, so it is checked again before the
            // origin form is shown.
            if (_originForm != null && !e.Cancel)
            {
                _originForm.Show();
                _originForm.BringToFront();
            }
        }

        //Popup forms-----------------------------------------------------------
        public void CreatePopup(BaseDlgBox dlg, string title, Icon icon, bool isModal)
        {
            // Any earlier popup is disposed before the new one replaces it.
            if (_popupForm != null)
            {
                _popupForm.Dispose();
                _popupForm = null;
            }

            _popupForm = new PopupForm(dlg, this);
            _popupForm.Icon = icon;
            _popupForm.Text = title;
            // DisposeOnClose is turned off on the dialog before the popup is shown.
            dlg.DisposeOnClose = false;

        
            // ShowDialog blocks until the popup closes, so when isModal is true BringToFront runs
            // only afterwards.
            if (isModal)
                _popupForm.ShowDialog();
            else
                _popupForm.Show();

            _popupForm.BringToFront();
        }

        public void CreatePopup(BaseDlgBox dlg, string title, bool isModal)
        {
            if (_popupForm != null)
            {
                _popupForm.Dispose();
                _popupForm = null;
            }

            dlg.DisposeOnClose = false;
            _popupForm = new PopupForm(dlg, this);
            // This overload reuses this form's own icon for the popup.
            _popupForm.Icon = Icon;
            _popupForm.Text = title;

            if (isModal)
                _popupForm.ShowDialog();
            else
                _popupForm.Show();

            _popupForm.BringToFront();
        }

        //Taskbar processing-----------------------------------------------
        public void ShowTaskbar()
        {
            // Acts only on the device when BaseGlobals.TaskbarVisible is set; the taskbar window
            // is found by its class name HHTaskBar.
            if (!BaseGlobals.FullFramework && BaseGlobals.TaskbarVisible)
            {
                IntPtr h = FindWindow("HHTaskBar", "");
                // 1 is SW_SHOW, and enabling the window lets it take input again.
                ShowWindow(h, 1);
                EnableWindow(h, true);
            }
        }

        public void HideTaskbar()
        {
            if (!BaseGlobals.FullFramework && BaseGlobals.TaskbarVisible)
            {
                IntPtr h = FindWindow("HHTaskBar", "");
                // 0 is SW_HIDE, and disabling the window stops it taking input while hidden.
                ShowWindow(h, 0);
                EnableWindow(h, false);
            }
 
        }

        //Native Platform Invoke methods------------------------------------
        [DllImport("coredll.dll")]
        protected static extern bool SipShowIM(int dwFlag);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the error set by this call.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool SipGetInfo(ref SIPINFO sip);
        
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        static extern bool EnableWindow(IntPtr hwnd, bool enabled);

        private const int SW_HIDE = 0x0;
        private const int SW_SHOW = 0x1;

        /// <summary>
        /// Every call in this class to these native functions sits inside a
        /// !BaseGlobals.FullFramework check.
        /// </summary>
        [DllImport("aygshell.dll")]
        static extern uint SHFullScreen(IntPtr hwndRequester, uint dwState);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetCapture();

        //Control Labels---------------------------------------
        protected void AddLabel(SSMBaseLabel label)
        {
            // Adds to the Labels child control, which receives the forwarded mouse events.
            Labels.Add(label);
        }

        protected void RemoveAllLabels()
        {
            // Clears the collection through its own RemoveAll.
            Labels.RemoveAll();
        }
    }
}
