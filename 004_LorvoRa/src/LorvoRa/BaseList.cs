using System;

using System.Drawing;

using System.Collections;

using System.Windows.Forms;



//  DESIGN: BaseList owns both the item list and the vertical scrollbar.

//          This way, no coordination needs to be done when the items are

//          adjusted and we need to update the vertical scrollbar.



namespace LorvoRa

{

    /// <summary>

    /// BaseList represents the base class of several list like controls.

    /// It is an alternative to Microsoft's ListView.

    /// </summary>
    public abstract class BaseList : Control

    {

        #region Members

        #region Container Members

        // the primary list of items

        ArrayList _listItems;

        #endregion



        #region Buffering Members

        // the osb bitmap

        protected int _topIndex;

        /// <summary>
        /// Created only by OnResize with a positive client size. OnPaint and OnMouseDown draw into
        /// it, so it must exist before they run.
        /// </summary>
        private Bitmap _bitmap;

        #endregion



        #region Scrollbar Members

        // vertical scroll bar related members

        bool _showVScrollbar;

        ScrollBar _vScroll;

        int _itemWidth = 0;



        // horizontal scroll bar related members

        bool _showHScrollbar;

        protected ScrollBar _hScroll;

        protected int _lockedColumnWidth = 0;

        protected int _horizontalExtent = 0;

        protected int _lastCount = 0;

        #endregion



        #region Settings for app

        private int _itemHeight = 11;

        protected int _selectedIndex = -1;



        /// <summary>
        /// These are placeholders. The constructor replaces them with the real scrollbar sizes.
        /// </summary>
        private int _VSCROLL_WIDTH = (int)16;

        private int _HSCROLL_HEIGHT = (int)16;



        #endregion // Settings for app

        #endregion // Members



        #region Events (and related)

        // The DrawItem event is triggered when the list is being drawn.

        // The SelectedIndexChanged event tells the hosting process

        // that we've changed item selections.

        public event DrawItemEventHandler DrawItem;

        public event System.EventHandler SelectedIndexChanged;

        #endregion // Events (and related)



        #region Init

        /// <summary>

        /// Initialize a new instance of the BaseList control.

        /// </summary>
        public BaseList()

        {

            _listItems = new ArrayList();

            _vScroll = new VScrollBar();

            _hScroll = new HScrollBar();



            _vScroll.Value = (int)0;

            _topIndex = (int)0;

            _vScroll.Hide();

            _hScroll.Hide();



            _vScroll.ValueChanged += new EventHandler(VScrollValueChanged);

            _hScroll.ValueChanged += new EventHandler(HScrollValueChanged);





            Controls.Add(_vScroll);

            Controls.Add(_hScroll);



            // The sizes are read after creating the scrollbars so layout uses the platform's
            // actual dimensions.
            _VSCROLL_WIDTH = _vScroll.Width;

            _HSCROLL_HEIGHT = _hScroll.Height;



            _itemWidth = Width;

        }

        #endregion // Init



        #region Properties

        /// <summary>

        /// Indicates whether or not the vertical scrollbar shows.

        /// </summary>

        public bool ShowVScrollbar

        {

            get { return _showVScrollbar; }

            set

            {

                // This only shows or hides the bar. OnPaint uses this flag, not the bar's
                // visibility, to decide whether to scroll.
                _showVScrollbar = value;



                _vScroll.Visible = _showVScrollbar;

            }

        }



        /// <summary>

        /// Indicates whether or not the horizontal scrollbar shows.

        /// </summary>

        public bool ShowHScrollbar

        {

            get { return _showHScrollbar; }

            set

            {

                _showHScrollbar = value;

                _hScroll.Visible = _showHScrollbar;

            }

        }



        /// <summary>

        /// Indicates the value of the horizontal scroll bar name.

        /// </summary>

        protected int HScrollPos

        {

            get

            {

                // This returns 0 while the bar is hidden, so a leftover Value never offsets
                // drawing.
                if (_hScroll.Visible)

                    return _hScroll.Value;

                else return 0;

            }

        }



        /// <summary>

        /// Indicates the number of items visible with the current control height.

        /// </summary>

        public int VisibleItemCount

        {

            get

            {

                // The row height is scaled to device units, and the count uses integer division.
                // For example, a client height of 160 with rows scaled to 22 gives 7 rows, or 6
                // when a 16-pixel horizontal bar takes space.
                int itemHeight = BaseGlobals.MultiAdjust(_itemHeight, true, true);

                if (_hScroll.Visible)

                    return (ClientSize.Height - _hScroll.Height) / itemHeight;

                else return ClientSize.Height / itemHeight;

            }

        }



        /// <summary>

        /// Indicates the horizontal pixel extent of the scrollbar that is visibile

        /// in the clientsize.

        /// </summary>

        public int ViewableExtent

        {

            get

            {

                Graphics g = this.CreateGraphics();

                // This is the width left for scrolling columns: the client width minus the locked
                // column and any visible vertical bar.
                int viewableExtent = ClientSize.Width - (this._lockedColumnWidth);



                if (_vScroll.Visible)

                    viewableExtent -= (this._VSCROLL_WIDTH);



                g.Dispose();

                return viewableExtent;

            }

        }



        /// <summary>

        /// Indicates the horizontal pixel extent of the scrollbar

        /// </summary>

        public int HSCROLLHEIGHT

        {

            get { return this._HSCROLL_HEIGHT; }

        }



        /// <summary>

        /// Indicates the index of the item at the top of the visible list

        /// </summary>

        public int TopIndex

        {

            get { return _topIndex; }

            set

            {

                // OnPaint recomputes _topIndex on every pass, from the scrollbar or as 0, so a
                // value set here holds only until the next paint.
                _topIndex = value;

                Invalidate();

            }

        }



        /// <summary>

        /// Indicates the array of items that are in the list

        /// </summary>

        public ArrayList Items

        {

            get { return _listItems; }

        }



        /// <summary>

        /// Indicates the "pixel height" of each item in the list.

        /// </summary>

        public int ItemHeight

        {

            get { return (int)_itemHeight; }

            // Nothing is relaid out or repainted here. The new height applies at the next layout
            // and paint.
            set { _itemHeight = value; }

        }



        /// <summary>

        /// Indicates the index of the currently selected item

        /// </summary>

        public int SelectedIndex

        {

            get { return _selectedIndex; }

            set

            {

                // When a selection exists, Items must hold ListViewItem objects, or this cast
                // throws. There is no range check, and the event fires even when the value is
                // unchanged.
                if (_selectedIndex >= 0)

                {

                    ((ListViewItem)_listItems[_selectedIndex]).Checked = false;

                }

                _selectedIndex = value;



                if (this.SelectedIndexChanged != null)

                {

                    this.SelectedIndexChanged(this, System.EventArgs.Empty);

                }



                Invalidate();

            }

        }



        /// <summary>

        /// Sets the check mark of the currently selected item

        /// </summary>

        public bool SelectItem

        {

            set { if (_selectedIndex >= 0)

                {

                    ((ListViewItem)_listItems[_selectedIndex]).Checked = value;

                } }

        }

        /// <summary>

        /// Indicates the width of the largest horizontal extent

        /// </summary>

        public int HorizontalScrollExtent

        {

            get { return _hScroll.Maximum; }

            set { _hScroll.Maximum = value; }

        }



        /// <summary>

        /// Indicates the number of items that would be drawn, given the current

        /// settings.

        /// </summary>

        protected int DrawCount

        {

            get

            {

                // This counts the rows from Value to the last one, or one full page. For example,
                // Maximum 19, Value 15 and LargeChange 7 gives 19 - 15 + 1 = 5.
                if ((_vScroll.Value + _vScroll.LargeChange) > (_vScroll.Maximum))

                    return (_vScroll.Maximum - _vScroll.Value + 1);

                else return _vScroll.LargeChange;

            }

        }

        #endregion // Properties



        #region Override Methods

        /// <summary>

        /// Raises the SelectedIndexChanged event

        /// </summary>

        protected virtual void OnSelectedIndexChanged(System.EventArgs e)

        {

            if (this.SelectedIndexChanged != null)

            {

                this.SelectedIndexChanged(this, e);

            }

        }



        protected virtual void OnDrawItem(object sender, DrawItemEventArgs e)

        {

            if (this.DrawItem != null)

            {

                this.DrawItem(sender, e);

            }

        }



        /// <summary>

        /// Recreates the offscreen bitmap and adjusts the scrollbars

        /// </summary>

        protected override void OnResize(EventArgs e)

        {

            // At zero width or height the previous bitmap is kept.
            if (ClientSize.Width > 0)

            {

                if (ClientSize.Height > 0)

                {

                    _bitmap = new Bitmap(ClientSize.Width, ClientSize.Height);

                }

            }

            AdjustScrollbars(ClientSize.Width);

        }



        /// <summary>

        /// Suppresses background painting; the control paints itself from an offscreen bitmap

        /// </summary>

        protected override void OnPaintBackground(PaintEventArgs e)

        {

            // ignore request to paint the background

        }



        /// <summary>

        /// Handler for when the mouse is pressed.

        /// </summary>

        protected override void OnMouseDown(MouseEventArgs e)

        {

            if (_listItems.Count == 0)

            {

                return;

            }



            // With an empty list Maximum becomes -1, which lowers Minimum and Value to -1 as well,
            // so this is clamped before computing a row.
            if (_vScroll.Value < 0)

            {

                _vScroll.Value = 0;

            }



            // The field is assigned directly, so unlike the SelectedIndex setter this never
            // changes any item's Checked state.
            int oldSelectedIndex = _selectedIndex;

            int adjustedItemHeight = BaseGlobals.MultiAdjust(_itemHeight, true, true);

            // The hit row comes from the scroll position plus the click height divided by the
            // scaled row height. A click below the last item clears the selection to -1.
            _selectedIndex = _vScroll.Value + (e.Y / adjustedItemHeight);



            if (_selectedIndex > _listItems.Count - 1)

            {

                _selectedIndex = -1;

            }



            if (oldSelectedIndex != _selectedIndex)

            {

                OnSelectedIndexChanged(null);

            }



            Graphics g = Graphics.FromImage(_bitmap);



            if (oldSelectedIndex != -1)

            {

                PaintItem(g, oldSelectedIndex);

            }



            // When the selection was cleared, DrawItem is raised with index -1, so handlers must
            // accept it.
            PaintItem(g, _selectedIndex);

            DrawBorder(g);





            g.Dispose();

            // The changed rows are copied straight to the screen instead of waiting for an
            // invalidate.
            Graphics controlGraphics = this.CreateGraphics();
            controlGraphics.DrawImage(_bitmap, 0, 0);
            controlGraphics.Dispose();



            // take focus so we receive key notifications

            this.Focus();

        }





        public void EnsureVisible(int index)

        {
            // A Value of -1 only occurs with an empty list, so there is nothing to scroll.
            if (_vScroll.Value == -1)
            {

                Refresh();
                return;

            }

            if (index < _vScroll.Value)
            {

                _vScroll.Value = index;

                Refresh();

                return;

            }

            if (index >= _vScroll.Value + DrawCount)
            {

                // The target row becomes the bottom visible row. For example, DrawCount 7 and
                // index 10 give a top of 4, showing rows 4 to 10.
                int val = index - DrawCount + 1;



                // ScrollBar.Value throws outside Minimum to Maximum, so an out-of-range top is
                // skipped.
                if (val >= _vScroll.Minimum && val <= _vScroll.Maximum)
                {

                    _vScroll.Value = val;

                }



                Refresh();

            }

        }



        /// <summary>

        /// Handler for when the user presses a key.

        /// </summary>

        protected override void OnKeyDown(KeyEventArgs e)

        {

            Keys key = e.KeyCode;



            switch (key)

            {

                case Keys.Down:

                    // AdjustScrollbars sets Maximum to Count - 1, which caps Down at the last
                    // item. From -1, Down selects 0.
                    if (_selectedIndex < _vScroll.Maximum)

                    {

                        SelectedIndex = _selectedIndex + 1;
                        EnsureVisible(_selectedIndex);

                        Refresh();

                    }

                    break;



                case Keys.Up:

                    // Minimum is normally 0, so Up stops at the first item and does nothing while
                    // the selection is -1.
                    if (_selectedIndex > _vScroll.Minimum)
                    {

                        SelectedIndex = _selectedIndex - 1;
                        EnsureVisible(_selectedIndex);

                        Refresh();

                    }

                    break;



                case Keys.PageDown:

                    // Page moves jump by one page of rows, clamped to the scrollbar's range.
                    SelectedIndex = Math.Min((int)_vScroll.Maximum, _selectedIndex + DrawCount);

                    EnsureVisible(_selectedIndex);

                    Refresh();

                    break;



                case Keys.PageUp:

                    SelectedIndex = Math.Max((int)_vScroll.Minimum, _selectedIndex - DrawCount);

                    EnsureVisible(_selectedIndex);

                    Refresh();

                    break;



                case Keys.Home:

                    SelectedIndex = 0;

                    EnsureVisible(_selectedIndex);

                    Refresh();

                    break;



                case Keys.End:

                    // With an empty list this selects -1.
                    SelectedIndex = _listItems.Count - 1;

                    EnsureVisible(_selectedIndex);

                    Refresh();

                    break;



                default:

                    break;

            }



            base.OnKeyDown(e);

        }



        /// <summary>

        /// Paint the control

        /// </summary>

        protected override void OnPaint(PaintEventArgs e)

        {

            Graphics g = Graphics.FromImage(_bitmap);

            g.Clear(this.BackColor);



            int count = 0;



            // When scrolling is enabled the top row follows the scrollbar. Otherwise every item is
            // painted from row 0, and rows past the bottom are clipped by the bitmap.
            if (_showVScrollbar)
            {

                _topIndex = _vScroll.Value;

                count = DrawCount;



                if (_topIndex < 0)
                {

                    _topIndex = 0;

                }

            }
            else
            {

                _topIndex = 0;

                count = _listItems.Count;

            }



            // when the vertical scroll bar is visible, adjust the width of each item so that

            // any left hand text is still visible when the horizontal scrollbar is enabled

            if (_vScroll.Visible)

            {

                _itemWidth = Width - _vScroll.Width;

            }
            else
            {

                _itemWidth = Width;

            }





            // Each row is painted through PaintItem, which raises DrawItem.
            for (int i = _topIndex; i < count + _topIndex; i++)
            {

                PaintItem(g, i);

            }



            DrawBorder(g);

            g.Dispose();



            e.Graphics.DrawImage(_bitmap, 0, 0);

        }



        /// <summary>

        /// Draw a single border around the entire control

        /// </summary>

        private void DrawBorder(Graphics g)

        {

            // DrawRectangle with a 1-pixel pen covers width + 1 and height + 1 pixels, so both are
            // reduced by one to keep the border inside.
            Rectangle rect = ClientRectangle;

            rect.Height--; // to make sure last pixel isn't cut off

            rect.Width--;



            g.DrawRectangle(new Pen(Color.Black, 1), rect);

        }



        /// <summary>

        /// Paint a single item.

        /// </summary>

        private void PaintItem(Graphics graphics, int index)

        {

            // The row offset uses the unscaled _itemHeight relative to _topIndex.
            Rectangle bounds = new Rectangle(

                0,

                (index - _topIndex) * _itemHeight,

                _itemWidth,

                _itemHeight);



            DrawItemState state;

            if (index == _selectedIndex)

            {

                state = DrawItemState.Selected;

            }
            else
            {

                state = DrawItemState.None;

            }



            DrawItemEventArgs e = new DrawItemEventArgs(

                graphics,

                this.Font,

                bounds,

                index,

                state);



            OnDrawItem(this, e);

        }



        private void VScrollValueChanged(object sender, EventArgs e)

        {

            Refresh();

        }



        protected virtual void HScrollValueChanged(object sender, EventArgs e)

        {

            Refresh();

        }



        protected override void OnParentChanged(EventArgs e)

        {

        }

        #endregion  // Override Methods



        #region Public Methods

        /// <summary>

        /// Return true if the supplied index is one that is currently visible

        /// </summary>

        protected bool IsVisibleItem(int index)

        {

            // The visible range is half-open, from _topIndex up to, but not including, _topIndex +
            // VisibleItemCount.
            if (index >= _topIndex && index < _topIndex + this.VisibleItemCount)

                return true;



            return false;

        }



        /// <summary>
        /// Adjust the scrollbars based on the settings of this control.

        /// </summary>

        public void AdjustScrollbars(int extent)

        {

            // Relayout is skipped when the item count is unchanged since the last pass, the
            // horizontal bar's bottom check passes and no width is reserved for the vertical bar.
            if (_listItems.Count == _lastCount && _hScroll.Bottom + _hScroll.Height + 5 >= this.Bottom &&

                _itemWidth == Width)

            {

                return;

            }

            // The count is recorded before layout so the next call can take the early return.
            _lastCount = _listItems.Count;





            // preset just in case ClientSize.Width or ClientSize.Height are zero

            int width = (this.ClientSize.Width >= 20) ? this.ClientSize.Width : 40;

            int height = (this.ClientSize.Height >= 20) ? this.ClientSize.Height : 40;



            // the _vScroll object is the vertical scrollbar

            AdjustVScrollbar();



            // the _hScroll object is the horizontal hScrollbar

            AdjustHScrollbar(extent);



            // now position the controls

            int visibleItemCount = this.VisibleItemCount > 0 ? this.VisibleItemCount : _listItems.Count;



            // This repeats the geometry set by AdjustVScrollbar and AdjustHScrollbar with a
            // 1-pixel inset, and these later values win.
            int controlLeft = width - _VSCROLL_WIDTH - 1;

            int controlTop = 1;

            int controlWidth = _VSCROLL_WIDTH;

            int controlHeight = height - 1;

            _vScroll.Bounds = new Rectangle(controlLeft, controlTop, controlWidth, controlHeight);



            controlLeft = _lockedColumnWidth + 1;

            controlTop = height - _HSCROLL_HEIGHT - 1;

            controlWidth = width - _lockedColumnWidth - 1;



            controlHeight = _HSCROLL_HEIGHT;



            _hScroll.Bounds = new Rectangle(controlLeft, controlTop, controlWidth, controlHeight);



            // adjust vertical scroll bar

            if (_listItems.Count > visibleItemCount)

            {

                _vScroll.Visible = true;

                // A page equals one screen of rows, and DrawCount depends on this value.
                _vScroll.LargeChange = visibleItemCount;

                _itemWidth = this.Width - _vScroll.Width;

            }
            else
            {

                _vScroll.Visible = false;



                // With no items the bar's values are left untouched, and Maximum below then drops
                // to -1.
                if (_listItems.Count > 0)

                {

                    _vScroll.Value = 0;

                    _vScroll.LargeChange = _listItems.Count;

                    _itemWidth = this.Width;

                }

            }



            // adjust horizontal scroll bar

            if (_showHScrollbar && extent > this.ViewableExtent)

            {

                _hScroll.Visible = true;



                Graphics g = this.CreateGraphics();

                // A negative LargeChange makes ScrollBar throw, so a negative viewable width
                // leaves the previous value.
                if (ViewableExtent >= 0) _hScroll.LargeChange = ViewableExtent;



                // One arrow click scrolls about the width of one character in the current font.
                _hScroll.SmallChange = (int)g.MeasureString("A", this.Font).Width;

                g.Dispose();
            }
            else
            {

                _hScroll.Visible = false;

                _hScroll.Value = 0;

            }



            // adjust to allow the horizontal scrollbar

            if (_hScroll.Visible)

                _vScroll.Height -= _hScroll.Height;



            // adjust to reveal the vertical scrollbar

            if (_vScroll.Visible)

                _hScroll.Width -= _vScroll.Width;



            // Maximum is set last, after LargeChange, and an empty list gives -1.
            _vScroll.Maximum = _listItems.Count - 1;

        }



        /// <summary>

        /// Adjust the vertical scrollbar

        /// </summary>

        protected void AdjustVScrollbar()

        {

            // preset just in case ClientSize.Width or ClientSize.Height are zero

            int width = (this.ClientSize.Width >= 20) ? this.ClientSize.Width : 40;

            int height = (this.ClientSize.Height >= 20) ? this.ClientSize.Height : 40;



            int visibleItemCount = this.VisibleItemCount > 0 ? this.VisibleItemCount : _listItems.Count;



            _vScroll.Bounds = new Rectangle(width - _VSCROLL_WIDTH, 1, _VSCROLL_WIDTH, height);



            if (_listItems.Count > visibleItemCount)

            {

                _vScroll.Visible = true;

                _vScroll.LargeChange = visibleItemCount;

                _itemWidth = this.Width - _vScroll.Width;

            }
            else
            {

                _vScroll.Visible = false;



                if (_listItems.Count > 0)

                {

                    _vScroll.Minimum = 0;

                    _vScroll.Value = 0;

                    _vScroll.LargeChange = _listItems.Count;

                    _itemWidth = this.Width;

                }

            }



            // The height is recomputed to a whole number of rows, overriding the height set above.
            // For example, 7 rows of 22 gives 154.
            _vScroll.Height = BaseGlobals.MultiAdjust(_itemHeight, true, true) * this.VisibleItemCount;



            if (_hScroll.Visible)

                _vScroll.Height -= _hScroll.Height;



            _vScroll.Maximum = _listItems.Count - 1;

        }



        protected void AdjustHScrollbar(int extent)

        {

            // preset just in case ClientSize.Width or ClientSize.Height are zero

            int width = (this.ClientSize.Width >= 20) ? this.ClientSize.Width : 40;

            int height = (this.ClientSize.Height >= 20) ? this.ClientSize.Height : 40;



            _hScroll.Bounds =

                new Rectangle(_lockedColumnWidth, height - this.HSCROLLHEIGHT,

                                    width - _lockedColumnWidth, this.HSCROLLHEIGHT);



            // adjust horizontal scroll bar

            if (_showHScrollbar && extent > ViewableExtent)

            {

                _hScroll.Visible = true;

                Graphics g = this.CreateGraphics();



                // The page size has a floor of 1, because ScrollBar rejects negative values.
                int vLargeChange = this.ViewableExtent > 0 ? ViewableExtent : 1;

                _hScroll.LargeChange = vLargeChange;

                _hScroll.SmallChange = (int)g.MeasureString("A", this.Font).Width;

                g.Dispose();
            }
            else
            {

                _hScroll.Visible = false;

                _hScroll.Value = 0;

            }



            // The horizontal bar stops short of the vertical bar so the two do not overlap.
            if (_vScroll.Visible)
            {

                _hScroll.Width = width - (_lockedColumnWidth + _vScroll.Width);

            }
            else
            {

                _hScroll.Width = width - _lockedColumnWidth;

            }



            _hScroll.Invalidate();

        }

        #endregion // Public Methods

    } // BaseList

} // namespace
