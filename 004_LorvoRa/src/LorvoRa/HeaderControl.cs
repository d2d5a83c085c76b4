/*
 * Draws a row of column headers above a CustomList into an offscreen bitmap, and turns mouse
 * presses, drags and releases into resize, sort and lock events. Attach builds one Header per list
 * column, widens columns for the sort arrow and the lock toggle, moves the list below the header
 * strip and creates the bitmap, so it must run before painting or mouse handling. Mouse down marks
 * a column pushed or starts an edge drag, mouse move reports the drag line through ColumnSizing,
 * and mouse up commits the new width or flips the sort direction. HorizontalScroll shifts the
 * painted columns, except column 0 while it is locked.
 */
namespace LorvoRa
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;

    

    public class HeaderControl : System.Windows.Forms.Control
    {
        //icon sizes
        public int _TOGGLELOCKWIDTH = BaseGlobals.MultiAdjust(10);
        /// <summary>
        /// Width added to every column in Attach when Sorting is on, and reserved in OnPaint so the
        /// text stops before the arrow.
        /// </summary>
        public int _SORTINGICONWIDTH = BaseGlobals.MultiAdjust(20);
        /// <summary>
        /// Starting height; the Font setter can only grow it.
        /// </summary>
        public int HEADER_HEIGHT = BaseGlobals.MultiAdjust(14);

        // Displays
        private Color _textBrush;
        private Pen _borderPen;
        private Pen _altBorderPen;
        /// <summary>
        /// Three triangle vertices reused for every sort arrow, allocated once in the constructor
        /// so PrepareArrowpoints only assigns coordinates.
        /// </summary>
        internal FPoint[] _arrowPoints = new FPoint[3];
        /// <summary>
        /// Sort triangle size, 7 wide by 4 tall before scaling.
        /// </summary>
        private Size _dropArrowSize = new Size(BaseGlobals.MultiAdjust(7), BaseGlobals.MultiAdjust(4));

        /// <summary>
        /// Header objects in list column order; an index here is the ColumnIndex reported in
        /// events.
        /// </summary>
        private ArrayList _headerList;
        Color _backColor;
        Color _foreColor;
        /// <summary>
        /// Created in Attach at the control's size at that moment; OnPaint draws everything here
        /// and copies it to the screen once.
        /// </summary>
        private Graphics _gxOff; // Graphics object for OffScreen Bitmap
        private Bitmap _bitmapOff; // OffScreen Bitmap

        private bool _sorting;

        // Resizing
        private bool _enableExpand;
        private bool _expanding;
        private Point _mouseDown = new Point(0, 0);
        private int _expandLoc;

        /// <summary>
        /// When true, painting keeps column 0 in place while the other columns scroll.
        /// </summary>
        private bool _lockColumn;
        private int _lockedColumnWidth;
        private bool _userToggleLock;
        public delegate void ColumnChangeEvent(ColumnEventArgs e);
        public event ColumnChangeEvent ColumnResized;
        public event ColumnChangeEvent ColumnSorted;
        public event ColumnChangeEvent ColumnLocked;
        public event ColumnChangeEvent ColumnSizing;
        /// <summary>
        /// Exists only if Attach ran with UserToggleLock on; otherwise it stays null.
        /// </summary>
        private OnOffLock _onOffLock;
        /// <summary>
        /// Horizontal scroll offset in pixels, subtracted from column x positions in painting and
        /// hit testing.
        /// </summary>
        private int _hScrollPos;

        /***********************************************************************************
         * This Header Control is used in conjunction with the CustomList. Once attached to *
         * the CustomList, the CustomList will only allow manipulation on the individual    *
         * Header Controls.  This was due to the adjustments in scrolling ListItems. User   *
         * still has access to all the properties and events to the CustomList, but all    *
         * changes in header appearance, column sorting, click and resizing are adjusted on *
         * the CustomList's View and ColumnHeaders.  EnableExpand property set to TRUE      *
         * allows for resizing.  The user may choose to turn this off and provide the       *
         * users with the ability to resize more stringent setting in their coding.         *
         ***********************************************************************************/

        public HeaderControl()
        {
            _backColor = SystemColors.Control;
            _foreColor = SystemColors.ControlText;

            // The black pen draws the outer border and the resize guides; the white pen's color
            // draws the drag line.
            _borderPen = new Pen(Color.Black);
            _altBorderPen = new Pen(Color.White);
            _textBrush = _foreColor;
            
            _headerList = new ArrayList();

            Height = HEADER_HEIGHT;

            _arrowPoints[0] = new FPoint();
            _arrowPoints[1] = new FPoint();
            _arrowPoints[2] = new FPoint();
        }

        /***********************************************************************************
         * Only properties and events that are required by the CustomList are left as      *
         * public.  Although other properties are available, it is no recommended that      *
         * be used as it may cause the HeaderControl and CustomList to go out of sync.      *
         ***********************************************************************************/

        public int SingleColumnWidth
        {
            // Writes only the first header's width, so Attach must have filled the list first or
            // index 0 throws.
            set 
            {
                ((Header)_headerList[0]).Width = value; 
            }
        }

        public bool LockColumn
        {
            set
            {
                _lockColumn = value;
                // The null check lets LockColumn be set before Attach; afterwards the toggle's
                // displayed state follows.
                if (_onOffLock != null)
                    _onOffLock.LockState = _lockColumn; 
            }

            get 
            { 
                return _lockColumn; 
            }
        }

        public int LockedColumnWidth
        {
            // Filled in by Attach with column 0's width when the column is locked at attach time.
            set 
            { 
                _lockedColumnWidth = value; 
            }

            get 
            { 
                return _lockedColumnWidth; 
            }
        }

        /// <summary>
        /// Must be set before Attach, which decides from it whether to create the toggle and widen
        /// column 0.
        /// </summary>
        public bool UserToggleLock
        {
            set 
            { 
                _userToggleLock = value; 
            }

            get 
            { 
                return _userToggleLock; 
            }
        }

        public bool EnableExpand
        {
            set 
            { 
                _enableExpand = value; 
            }

            get 
            { 
                return _enableExpand; 
            }
        }

        /// <summary>
        /// Hides Control.BackColor; the stored value clears the offscreen image and fills the
        /// locked column, and the base property is left as it was.
        /// </summary>
        public Color BackColor
        {
            set 
            { 
                _backColor = value; 
            }

            get 
            { 
                return _backColor; 
            }
        }

        public new Color ForeColor
        {
            set 
            {
                if (_foreColor != value)
                {
                    _foreColor = value;
                    // The text color also fills the sort arrows.
                    _textBrush = _foreColor;
                }
            }

            get 
            { 
                return _foreColor; 
            }
        }

        /// <summary>
        /// Must be set before Attach, because Attach widens the columns for the arrow only if this
        /// is true.
        /// </summary>
        public bool Sorting
        {
            set 
            { 
                _sorting = value; 
            }

            get 
            { 
                return _sorting; 
            }
        }

        public override Font Font
        {
            set
            {
                base.Font = value;

                // Measures one line in the scaled font and adds 2; for a 16-pixel line the height
                // becomes the larger of 18 and the current height, so it never shrinks. Setting
                // the font after Attach leaves the bitmap at the old height.
                Graphics g = CreateGraphics();
                Height = Math.Max((int)g.MeasureString("A", BaseGlobals.MultiAdjust(base.Font)).Height + 2, Height);
                g.Dispose();
            }
            
            get
            {
                return base.Font;
            }
        }
 
        public void Attach(CustomList listView, System.Windows.Forms.ColumnHeaderStyle style)
        {
            // Clearing first means a second Attach rebuilds the headers from the list instead of
            // appending.
            _headerList.Clear();
            int wid = 0;
            int headerCount = 0;

            foreach (ColumnHeader lvHeader in listView.Columns)
            {
                Header header = new Header(lvHeader.Text);
                header.Width = lvHeader.Width;

                // A column of 80 becomes 100 with the default icon width, in both the list and the
                // header, so the two stay equal.
                if (_sorting)
                {
                    lvHeader.Width += _SORTINGICONWIDTH;
                    header.Width += _SORTINGICONWIDTH;
                }

                // A single column always spans the whole list, overriding the sort widening.
                if (listView.Columns.Count == 1)
                {
                    header.Width = listView.Width;
                    lvHeader.Width = listView.Width;
                }

                wid += lvHeader.Width;
                _headerList.Add(header);
                headerCount++;
            }

            // The toggle's width goes to column 0 and is written back to the list column so both
            // widths agree; its LockOn and LockOff events drive the handlers below.
            if (_userToggleLock)
            {
                ((Header)_headerList[0]).Width += _TOGGLELOCKWIDTH;
                listView.Columns[0].Width = ((Header)_headerList[0]).Width;
                _onOffLock = new OnOffLock(_lockColumn);
                _onOffLock.LockOff += onOffLock_LockOff;
                _onOffLock.LockOn += onOffLock_LockOn;
                Controls.Add(_onOffLock);
            }

            if (_lockColumn)
                _lockedColumnWidth = ((Header)_headerList[0]).Width;
            
            // The list moves up under the header's bottom scaled pixel so the borders overlap; at
            // scale 1 with Height 14 the list's Top becomes 13 and it loses 13 pixels of height.
            if (style != ColumnHeaderStyle.None)
            {
                listView.Top = Height - BaseGlobals.MultiAdjust(1);
                listView.Height -= Height - BaseGlobals.MultiAdjust(1);
            }
            
            // Covers the list's width, aligned with its left edge, at the parent's top.
            Width = listView.Width;
            Left = listView.Left;
            Top = 0;

            // The bitmap takes its size from the final Width and Height here, which is why Font
            // and height changes belong before Attach.
            _bitmapOff = new Bitmap(Width, Height);
            _gxOff = Graphics.FromImage(_bitmapOff);
         }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Drawing offscreen and copying once, together with the empty OnPaintBackground,
            // avoids the flicker of drawing straight to the screen.
            Graphics gr = _gxOff;
            gr.Clear(_backColor);

            Rectangle rect = Rectangle.Empty;
            Rectangle rect0 = Rectangle.Empty;
            int locx = 0;
            int scrollX = 0;
            string col0 = "";
            // locx is a column's unscrolled left edge and scrollX is where it is drawn.
            for (int i = 0; i < _headerList.Count; i++)
            {
                scrollX = locx;

                // A locked column 0 ignores the scroll; every other column moves left by
                // _hScrollPos.
                if (i != 0 || !_lockColumn)
                    scrollX -= _hScrollPos;
                
                
                int margin = BaseGlobals.MultiAdjust(4);
                Header header = (Header)_headerList[i];

                // Space left for text. At scale 1, a width of 100 with sorting on and no toggle
                // gives 100 - 4 - 20 = 76 pixels, and AdjustViewableText shortens the caption
                // until it is narrower.
                int columnWidth = BaseGlobals.MultiAdjust(header.Width) - margin;

                if (i == 0 && _userToggleLock)
                    columnWidth -= _TOGGLELOCKWIDTH;

                if (_sorting)
                    columnWidth -= _SORTINGICONWIDTH;
                
                string displayText = AdjustViewableText(header.Text, columnWidth, gr);

                SizeF sf = gr.MeasureString(displayText, BaseGlobals.MultiAdjust(Font));

                // The alignment rectangle uses the unscaled width less a fixed 20 for the arrow.
                int textAreaWidth = header.Width;
                if (_sorting)
                    textAreaWidth -= 20;

                // Half of the leftover height, plus 1, is the text's top; with Height 18 and
                // 14-pixel text the text sits at y = 3.
                int columnHeight = (int)(Height - sf.Height);

                // Outside the full framework the offset is forced to -6, putting the text at y =
                // -2.
                if (!BaseGlobals.FullFramework)
                    columnHeight = -6;

                // Center with a text area of 80 and text 40 wide starts at scrollX + 20; the Right
                // expression reduces to scrollX plus the text's width.
                switch (header.TextAlign)
                {
                    case HorizontalAlignment.Center:
                        {
                            rect = new Rectangle((int)(textAreaWidth - sf.Width) / 2 + scrollX,
                            columnHeight / 2 + 1, (int)sf.Width, (int)sf.Height);
                        }
                        break;
                    case HorizontalAlignment.Left:
                        {
                            rect = new Rectangle(scrollX + 4, columnHeight / 2 + 1,
                                textAreaWidth - margin, (int)sf.Height);
                        }
                        break;
                    case HorizontalAlignment.Right:
                        {
                            rect = new Rectangle((int)(textAreaWidth - ((textAreaWidth - sf.Width))) + scrollX,
                                columnHeight / 2 + 1, (int)sf.Width, (int)sf.Height);
                        }
                        break;
                }

                // A pressed column draws its text one pixel down and right.
                if (header.Pushed)
                {
                    rect.X++;
                    rect.Y++;
                }

                // Column 0's text and rectangle are kept so they can be redrawn over columns that
                // scrolled beneath it.
                if (i == 0)
                {
                    col0 = displayText;
                    rect0 = rect;
                }

                BaseGlobals.DrawString(gr, displayText, Font, _textBrush, rect.X, rect.Y);
                // Purple divider at each column's right edge, with a border-colored line one pixel
                // to its left when resizing is enabled.
                BaseGlobals.DrawLine(gr, Color.Purple, scrollX + header.Width, 0, scrollX + header.Width, Height);
                 
                if (_enableExpand)
                    BaseGlobals.DrawLine(gr, _borderPen.Color, scrollX + header.Width - 1, 0, scrollX + header.Width - 1, Height);

                // The drag guide follows _expandLoc in control pixels, whatever the column.
                if (_expanding)
                    gr.DrawLine(new Pen(_altBorderPen.Color, BaseGlobals.MultiAdjust(1, true, true)),
                        _expandLoc, 0, _expandLoc, Height);

                // Ascending columns get an upward arrow; the arrow's right tip lands 4 pixels left
                // of the text width plus 20, and columns narrower than the icon get none.
                if (_sorting && header.Width >= _SORTINGICONWIDTH)
                {
                    if (header._ascending)
                        PrepareArrowpoints(scrollX + rect.Width + 20, false);
                    else
                        PrepareArrowpoints(scrollX + rect.Width + 20, true);
                    
                    Point[] points = { _arrowPoints[0].Point, _arrowPoints[1].Point, _arrowPoints[2].Point };
                    gr.FillPolygon(new SolidBrush(_textBrush), points);
                }

                // Advances by the scaled width, the same step the mouse handlers use.
                locx += BaseGlobals.MultiAdjust(header.Width);
            }

            // Scrolled columns were painted under column 0, so its area is refilled with the
            // background and its caption and arrow drawn again on top.
            if (_lockColumn && _hScrollPos > 0)
            {
                BaseGlobals.FillRectangle(gr, _backColor, new Rectangle(0, 0,
                    ((Header)_headerList[0]).Width - 1, Height));

                BaseGlobals.DrawString(gr, col0, Font, _textBrush, rect0.X, rect0.Y);

                if (_sorting)
                {
                    int i = rect0.Width + 20;
                    
                    if (!_lockColumn)
                        i -= _hScrollPos;

                    if (((Header)_headerList[0])._ascending)
                        PrepareArrowpoints(i, false);                    
                    else
                        PrepareArrowpoints(i, true);

                    BaseGlobals.FillPolygon(gr, _textBrush, _arrowPoints);
                }
            }
            // The toggle sits next to column 0's text: with a text width of 60 it goes to x = 57
            // when sorting and 50 otherwise at scale 1, and it follows the scroll unless the
            // column is locked.
            if (_userToggleLock)
            {
                int o = rect0.Width;

                if (_sorting)
                    o -= 3;
                else
                    o -= _TOGGLELOCKWIDTH;

                if (!_lockColumn)
                    o -= _hScrollPos;
                
                _onOffLock.Location = new Point(o, rect0.Top + 2);
                _onOffLock.BackColor = _backColor;
            }
            // The border goes on last so no column line covers it.
            DrawBorder(gr);
            e.Graphics.DrawImage(_bitmapOff, 0, 0);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            _mouseDown.X = e.X;
            _mouseDown.Y = e.Y;

            int xPos = 0;

            // Hit testing shifts all columns by the scroll, including a locked column 0.
            xPos -= _hScrollPos;

            for (int i = 0; i < _headerList.Count; i++)
            {
                Header header = (Header)_headerList[i];
                int w = BaseGlobals.MultiAdjust(header.Width);

                // Top is 0 after Attach, so this rectangle matches client coordinates.
                Rectangle rect = new Rectangle(xPos, Top, w, Height);
                if (rect.Contains(e.X, e.Y))
                {
                    // 3-pixel strips at each edge. The left edge resizes the previous column, so
                    // it is ignored on column 0 and on column 1 while column 0 is locked; the
                    // right edge resizes this column unless it is the locked column 0.
                    Rectangle left = new Rectangle(xPos, Top, 3, Height);
                    Rectangle right = new Rectangle(xPos + w - 3, Top, 3, Height);

                    if (_enableExpand && left.Contains(e.X, e.Y))
                        if (i != 0)
                            if (!(i == 1 && _lockColumn))
                            {
                                _expanding = true;
                                _expandLoc = e.X;
                                ((Header)_headerList[i - 1]).Expanding = true;
                                Invalidate();
                                return;
                            }

                    if (_enableExpand && right.Contains(e.X, e.Y))
                        if (!(i == 0 && _lockColumn))
                        {
                            _expanding = true;
                            _expandLoc = e.X;
                            header.Expanding = true;
                            Invalidate();
                            return;
                        }

                    // A press away from the edges marks the column pushed; mouse up turns that
                    // into a sort.
                    header.Pushed = true;
                    Invalidate();
                    return;
                }
                // Columns left of the pressed one are unpushed; the return above leaves later
                // columns as they were.
                header.Pushed = false;
                xPos += w;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            int xPos = 0;
            xPos -= _hScrollPos;
            
            for(int i = 0; i < _headerList.Count; i++)
            {
                Header header = (Header)_headerList[i];

                // The new width is the drag line's distance from the column's left edge, unscaled:
                // with the column at 100, the line at 250 and combined factors of 1.5, the width
                // is 100, and never less than 5. A release without horizontal movement keeps the
                // width but still raises ColumnResized.
                if (header.Expanding)
                {
                    header.Expanding = false;
                    Invalidate();

                    if (_mouseDown.X != e.X)
                    {
                        header.Width = (int)((_expandLoc - xPos) /
                            (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
                        if (header.Width < 5)
                            header.Width = 5;
                    }
                        
                    ColumnEventArgs eResized = new ColumnEventArgs(i, header.Width);
                    ColumnResized(eResized);
                }

                // A pushed column is released; the sort direction flips only when Sorting is on.
                if (header.Pushed)
                {
                    header.Pushed = false;
                    Invalidate();

                    if (_sorting)
                        SortingHeader(i);
                    
                    return;
                }

                xPos += BaseGlobals.MultiAdjust(header.Width);
            }
            // Ends the drag once the loop has finished.
            _expanding = false;
            _expandLoc = 0;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            int x = 0;
            x -= _hScrollPos;
            bool invalidate = false;
            for (int i = 0; i < _headerList.Count; i++)
            {
                Header header = (Header)_headerList[i];

                // While dragging, the guide follows the pointer, but for the dragged column a
                // pointer at or left of its left edge pins the guide one pixel inside and reports
                // nothing.
                if (_expanding)
                {
                    _expandLoc = e.X;

                    if (header.Expanding)
                    {
                        if (e.X <= x)
                        {
                            _expandLoc = x + 1;
                            Invalidate();
                            return;
                        }
                        else
                            invalidate = true;
                    }

                    // Once set, invalidate stays true for the remaining iterations, so
                    // ColumnSizing is raised for the dragged column and again for each column
                    // after it.
                    if (invalidate)
                    {
                        Invalidate();
                        ColumnEventArgs ea = new ColumnEventArgs();
                        // Reported unscaled: a guide at 300 with combined factors of 1.5 gives
                        // 200.
                        ea.ExpandLocation = (int)(_expandLoc /
                            (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
                        ColumnSizing(ea);
                    }
                }
                x += BaseGlobals.MultiAdjust(header.Width);
            }   
        }


        /// <summary>
        /// OnPaint clears the whole bitmap, so skipping the erase loses nothing and avoids a blank
        /// frame.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
           //Ignore erase
        }

        /// <summary>
        /// Reports column 0 with ColumnLocked set to true; LockOff below sends the same event with
        /// it left false.
        /// </summary>
        public void onOffLock_LockOn()
        {
            _lockColumn = true;
            ColumnEventArgs ea = new ColumnEventArgs(0,((Header)_headerList[0]).Width);
            ea.ColumnLocked = true;
            ColumnLocked(ea);
            Invalidate();
        }

        public void onOffLock_LockOff()
        {
            _lockColumn = false;
            ColumnEventArgs ea = new ColumnEventArgs(0, ((Header)_headerList[0]).Width);
            ColumnLocked(ea);
            Invalidate();
        }

        /// <summary>
        /// Takes the list's scroll offset in pixels and repaints the columns shifted by it.
        /// </summary>
        public void HorizontalScroll(int scrollPos)
        {
            _hScrollPos = scrollPos;
            Invalidate();
        }

        private void DrawBorder(Graphics gr)
        {
            // One pixel less in each direction keeps the right and bottom edges of DrawRectangle
            // inside the client area.
            Rectangle rect = ClientRectangle;
            rect.Height--;
            rect.Width--;
            gr.DrawRectangle(_borderPen, rect);
        }

        /// <summary>
        /// Headers start descending, so the first click on a column reports SortAscending as true.
        /// </summary>
        private void SortingHeader(int column)
        {
            Header header = (Header)_headerList[column];

            header._ascending = !header._ascending;

            ColumnEventArgs eSorted = new ColumnEventArgs(column, header.Width);
            eSorted.SortAscending = header._ascending;
            ColumnSorted(eSorted);
        }
      
        /// <summary>
        /// Fills _arrowPoints with a triangle ending 4 pixels left of xPos, centered near the text
        /// line. At scale 1 with Height 18 and font size 8, the down arrow's top edge is at y = (18
        /// - 4 + 1) / 2 - 2 + 4 = 9, with points (xPos-11, 9), (xPos-4, 9) and apex (xPos-8, 13).
        /// The up arrow sits 4 pixels lower, is 2 wider, and has its apex above the base.
        /// </summary>
        private void PrepareArrowpoints(int xPos, bool arrowDown)
        {
            int onePx = BaseGlobals.MultiAdjust(1);
            int twoPx = BaseGlobals.MultiAdjust(2);

            if (arrowDown)
            {
                _arrowPoints[0].X = xPos - _dropArrowSize.Width - 4;
                _arrowPoints[0].Y = (Height - _dropArrowSize.Height + onePx) / 2 - twoPx +
                    (int)BaseGlobals.MultiAdjust(Font).Size / 2;

                _arrowPoints[1].X = _arrowPoints[0].X + _dropArrowSize.Width;
                _arrowPoints[1].Y = _arrowPoints[0].Y;

                _arrowPoints[2].X = _arrowPoints[0].X + _dropArrowSize.Width / 2;
                _arrowPoints[2].Y = _arrowPoints[0].Y + _dropArrowSize.Height;
            }
            else
            {
                _arrowPoints[0].X = xPos - _dropArrowSize.Width - 4;
                _arrowPoints[0].Y = (Height - _dropArrowSize.Height + onePx) / 2 + twoPx +
                    (int)BaseGlobals.MultiAdjust(Font).Size / 2;

                _arrowPoints[1].X = _arrowPoints[0].X + _dropArrowSize.Width + twoPx;
                _arrowPoints[1].Y = _arrowPoints[0].Y;

                _arrowPoints[2].X = _arrowPoints[0].X + _dropArrowSize.Width / 2 + onePx;
                _arrowPoints[2].Y = _arrowPoints[0].Y - _dropArrowSize.Height - onePx;
            }
        }
        
        /// <summary>
        /// Returns the text unchanged if it fits or is empty; otherwise it trims in steps. The
        /// first step replaces the last three characters with "...", and later steps remove one
        /// more character before the dots. "Quantity" goes to "Quant...", "Quan...", "Qua...",
        /// "Qu..." and "Q...", and the loop stops at four characters even if that is still too
        /// wide.
        /// </summary>
        private string AdjustViewableText(string text, int width, Graphics g)
        {
            if (text.Length == 0)
                return text;

            int len =  (int)g.MeasureString(text, (BaseGlobals.MultiAdjust(Font))).Width;

            while (len >= width)
            {
                if (text.EndsWith("..."))
                    text = text.Substring(0, text.Length - 4) + "...";
                else if (text.Length <= 4)
                    text = text.Substring(0, 1) + "...";
                else
                    text = text.Substring(0, text.Length - 3) + "...";
                
                len = (int)g.MeasureString(text, (BaseGlobals.MultiAdjust(Font))).Width;
                
                if (text.Length <= 4)
                    break;
            }

            return text;
        }
    }

    /// <summary>
    /// Holds one column's caption, unscaled width, alignment (Left unless changed), sort direction,
    /// and the pushed and dragging flags set by the mouse handlers.
    /// </summary>
    public class Header
    {
        string _text;
        internal bool _ascending;
        private int _width;
        internal bool Pushed;
        internal bool Expanding;
        private HorizontalAlignment _textAlign;

        public Header(string text)
        {
            _text = text;
            _ascending = false;
            _textAlign = HorizontalAlignment.Left;
        }

        public HorizontalAlignment TextAlign
        {
            set 
            { 
                _textAlign = value; 
            }

            get 
            { 
                return _textAlign; 
            }
        }

        /// <summary>
        /// Unscaled; painting and hit testing scale it with MultiAdjust, and mouse up divides the
        /// drag distance back down.
        /// </summary>
        public int Width
        {
            set 
            {
                _width = value;
            }

            get
            {
                return _width; 
            }
        }

        public string Text
        {
            set 
            { 
                _text = value; 
            }

            get 
            { 
                return _text; 
            }
        }
    }

    /// <summary>
    /// Carries the data for all four header events; each raise fills only its own fields, such as
    /// ExpandLocation for sizing or SortAscending for sorting, and the rest keep their defaults.
    /// </summary>
    public class ColumnEventArgs
    {
        private int _column;
        private int _width;
        private bool _lock;
        private int _expandLocation;
        private bool _sortAscending;

        public int ColumnIndex
        {
            set 
            { 
                _column = value; 
            }

            get 
            { 
                return _column; 
            }
        }
        
        public int ColumnWidth
        {
            set 
            { 
                _width = value; 
            }

            get 
            { 
                return _width; 
            }
        }
        
        public bool ColumnLocked
        {
            set 
            { 
                _lock = value; 
            }

            get 
            { 
                return _lock; 
            }
        }
        
        public int ExpandLocation
        {
            set 
            { 
                _expandLocation = value; 
            }

            get 
            { 
                return _expandLocation; 
            }
        }
        
        public bool SortAscending
        {
            set 
            { 
                _sortAscending = value; 
            }

            get 
            { 
                return _sortAscending; 
            }
        }
        public ColumnEventArgs()
        {
            _column = 0;
            _width = 0;
            _lock = false;
            _expandLocation = 0;
            _sortAscending = false;
        }

        /// <summary>
        /// Sets only the index and width; the lock flag, expand location and sort flag keep their
        /// default false or 0.
        /// </summary>
        public ColumnEventArgs(int column, int width)
        {
            _column = column;
            _width = width;
        }
    }
}
