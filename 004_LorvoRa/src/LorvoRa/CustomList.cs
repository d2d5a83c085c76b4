/*
 * Owner-draws a multi-column list on top of BaseList, using a hidden ListView only for its column
 * header collection and painting each ListViewItem's subitems across those column widths, shifted
 * by the horizontal scroll position. When column 0 is locked, every row is first drawn scrolled
 * and then column 0 is painted again unscrolled over the top, so the other columns slide beneath
 * it. A left press on an item raises ShowListPopup with show=false and starts a timer that draws
 * growing red circles at the press point. Once PopupTimerTicks ticks pass, the popup is raised
 * with show=true; releasing earlier stops the timer and erases the circles. Column header lock,
 * resize and sort events arrive through ColumnLocked, ColumnResized and ColumnSorted, and sorting
 * wraps each item in a SortWrapper keyed on one column's text.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace LorvoRa
{
	public class CustomList : BaseList
	{
		public CustomList()
		{
			this.ShowVScrollbar = true;
			this.ShowHScrollbar = true;	
			this.ForeColor = Color.Black;
			// Starting row height; the Font setter can raise it but never lowers it under the full
			// framework.
			this.ItemHeight = 11;

			_timer.Tick += new EventHandler(timerTickExpired);
			// The ListView is never shown; only its Columns collection is used, as the source of
			// column widths and header data.
			_listView.Visible = false;

			_rowColorEven = Color.White;
			_rowColorOdd = Color.White;

			this.BackColor = Color.White;
		}

		//VARIABLES
		private const int _DRAW_OFFSET = 4;
		private ImageAttributes _imageAttr = new ImageAttributes();
		private ImageList _imageList;
		private bool _showRowLines = false;
		private bool _showColumnLines = false;
		private bool _lockColumn = false;
		/// <summary>
		/// Width of the locked column, used to blank that strip before column 0 is redrawn; the
		/// setter compares against it so the scrollbar is recomputed only when the width really
		/// changes.
		/// </summary>
		private int _lockedColumnWidth2;
		private bool _columnExpanding = false;
		private int _expandLocation = 0;
		private ListView _listView = new ListView();
		private Timer _timer = new Timer();
		/// <summary>
		/// Number of animation ticks before the popup is shown; with zero, OnMouseUp shows the
		/// popup as soon as the button is released on the same item.
		/// </summary>
		private int _timerTicks = 5;
		private int _timerTick = 0;
		private Point _mousePoint;
		private Rectangle _timerRect;
		private Color _rowColorEven;
		private Color _rowColorOdd;
		private bool _subSplitColumn = false;
		private int _subSplitWidth = 0;
		private int _imageColumn = 0;
		/// <summary>
		/// Item index at the moment of the press, compared on release so that ItemClick and the
		/// popup fire only when the press and the release land on the same item.
		/// </summary>
		private int _mouseClickedOn = 0;
		private Rectangle _selectedItemBounds;

		//PROPERTIES
		public int ImageColumn
		{
			get{return _imageColumn;}
			set{_imageColumn = value;}
		}
		public Color RowColorEven
		{
			set{_rowColorEven = value;}
			get{return _rowColorEven;}	
		}
		public Color RowColorOdd
		{
			set{_rowColorOdd = value;}
			get{return _rowColorOdd;}	
		}
		public ListView.ColumnHeaderCollection Columns
		{
			get{return _listView.Columns;}
		}
		public int LockedColumnWidth
		{
			set
			{
				// DrawColumnLines sets this to 0 on every paint while unlocked, so the change
				// check keeps those repeated writes from recomputing the scrollbars each time.
				if(_lockedColumnWidth2 != value)
				{
					_lockedColumnWidth2 = value;
					_lockedColumnWidth = value;
					AdjustScrollbars(this.HorizontalExtent);
				}
			}
		}
		public bool LockColumn
		{
			get{return _lockColumn;}
			set
			{ 
				_lockColumn = value;
				// Locking takes the current width of column 0; unlocking, or having no columns,
				// clears the locked width to 0.
				if(_lockColumn && this.Columns.Count > 0)
					this.LockedColumnWidth = this.Columns[0].Width;
				else
					this.LockedColumnWidth = 0;
			}
		}
		public int HorizontalExtent
		{
            get{
                // Scrollable width: the sum of all column widths, leaving out column 0 when locked
                // because it never scrolls. With widths 50, 80 and 100, that is 180 locked or 230
                // unlocked.
                int total = 0;

                for(int i = 0; i < this.Columns.Count; i++)
                {
                    if(i == 0 && _lockColumn)
                        continue;
                    else
                        total += this.Columns[i].Width;
                }
                return total;
            }
		}
		public bool ShowColumnLines
		{
			get{return _showColumnLines;}
			set{_showColumnLines = value;}
		}
		public bool ShowRowLines
		{
			get{return _showRowLines;}
			set{_showRowLines = value;}
		}
		public ImageList ImageList
		{
			get{return _imageList;}
			set{_imageList = value;}
		}
		public bool ColumnExpanding
		{
			get{return _columnExpanding;}
			set
			{
				// One-shot flag: setting it forces a repaint, and the next OnPaint draws one black
				// guide line at ExpandLocation and then clears the flag.
				_columnExpanding = value;
				if(_columnExpanding)
					this.Invalidate();
			}
		}
		public int ExpandLocation
		{
			get{return _expandLocation;}
			set{_expandLocation = value;}
		}
		public override Font Font
		{
			get{return base.Font;}
			set
			{
				base.Font = value;
				Graphics g = this.CreateGraphics();
				// Under the full framework the height becomes the measured height of "A" minus 2,
				// or the current height if that is larger; otherwise it is fixed at 16.
				if(BaseGlobals.FullFramework)
					this.ItemHeight = Math.Max((int)g.MeasureString("A", this.Font).Height - 2, this.ItemHeight);
				else
					this.ItemHeight = 16;
				g.Dispose();
			}
		}
		public bool SubSplitColumn
		{
			get{return _subSplitColumn;}
			set{_subSplitColumn = value;}
		}
		public int SubSplitWidth
		{
			get{return _subSplitWidth;}
			set{_subSplitWidth = value;}
		}

		//EVENTS
		public event CustomListEvent HorizontalScroll = null;
		public event CustomListPopupEvent ShowListPopup;
		public event CustomListPopupEvent ItemRightClick;
		public event CustomListPopupEvent ItemClick;

		public int PopupTimerTicks
		{
			get{return _timerTicks;}
			set{_timerTicks = value;}
		}

		//DELEGATES
		public delegate void CustomListEvent(int scrollPos);
		/// <summary>
		/// show is false for the early notification on press or for a right click with no item, and
		/// true when the popup or menu should actually appear.
		/// </summary>
		public delegate void CustomListPopupEvent(ListViewItem item, Point loc, bool show);

		protected override void OnPaint(PaintEventArgs e)
		{
			//this lets scrollbar know too expand
			this.HorizontalScrollExtent = this.HorizontalExtent;
			base.OnPaint(e);

			// Drawn after base painting so the column lines sit on top of the rows.
			this.DrawColumnLines(e.Graphics);

			if(_columnExpanding)
			{
				Rectangle rect = e.ClipRectangle;
				BaseGlobals.DrawLine(e.Graphics, Color.Black, _expandLocation, rect.Top, _expandLocation, rect.Height, false);
				_columnExpanding = false;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if(this._hScroll != null)
			{
				// Presses to the right of the horizontal scrollbar's right edge fall outside the
				// item area and are ignored.
				if(this._hScroll.Visible && e.X >= (this._hScroll.Width + this._hScroll.Left))
				{
					return;
				}
			}
			// With no item selected, a right press still raises ItemRightClick, with a null item
			// and show=false; a left press does nothing more.
			if(_selectedIndex == -1)
			{
				if(e.Button == MouseButtons.Right)
				{
					_mousePoint = new Point(e.X, e.Y);
					if(ItemRightClick != null)
						ItemRightClick(null, _mousePoint, false);
				}
				return;
			}
			_mouseClickedOn = _selectedIndex;

			if(e.Button == MouseButtons.Left)
			{
				// Popup position: X is 20 pixels right of the control, and Y replaces Location.Y
				// with an offset from the control's top. With ItemHeight 11, Height 110 and top
				// index 0, row 3 gives 33 ≤ 55, so Y = 44, just below the row; row 7 gives 77 >
				// 55, so Y = 88 − 66 = 22.
				Point loc = new Point(this.Location.X + 20, this.Location.Y + 0);
				if(((_selectedIndex - _topIndex)*ItemHeight) > this.Height/2)
					loc.Y = ((_selectedIndex + 1 - _topIndex)*ItemHeight) - (this.Height/2 + ItemHeight);
				else
					loc.Y = ((_selectedIndex - _topIndex)*ItemHeight) + ItemHeight;

				if(ShowListPopup != null && _selectedIndex < this.Items.Count && _selectedIndex >= 0)
					this.ShowListPopup(((ListViewItem)this.Items[_selectedIndex]), loc, false);

				// Arms the hold animation: the first tick comes after 200 ms, and timerTickExpired
				// then drops the interval to 100 ms.
				_mousePoint = new Point(e.X, e.Y);
				_timerTick = 0;
				_timer.Interval = 200;
				_timer.Enabled = true;
			}
			else if(e.Button == MouseButtons.Right)
			{
				if(_selectedIndex >= 0 && _selectedIndex < Items.Count)
				{
					_mousePoint = new Point(e.X, e.Y);
					if(ItemRightClick != null)
						ItemRightClick(((ListViewItem)this.Items[_selectedIndex]), _mousePoint, true);
				}
			}
		}//END METHOD	

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if(e.Button == MouseButtons.Left)
			{
				// ItemClick fires only when the release falls on the item that was pressed; the
				// index is checked again afterwards because the handler may change Items.
				if(this.Items.Count > 0 && _selectedIndex == _mouseClickedOn)
				{
					if(ItemClick != null)
					{
						this.ItemClick(((ListViewItem)this.Items[_selectedIndex]), new Point(e.X, e.Y), true);
						if(this.Items.Count > _selectedIndex && _selectedIndex >= 0)
							this.SelectItem = true;
					}
				}
			}

			// With PopupTimerTicks at zero the popup is shown here. Otherwise an early release
			// stops the timer and repaints the last circle's rectangle, grown by 2 pixels so the
			// pen's outer edge is erased as well.
			if(_timerTicks == 0 && _selectedIndex == _mouseClickedOn)
			{
				Point loc = new Point(this.Location.X + 20, this.Location.Y + 0);
				if(((_selectedIndex - _topIndex)*ItemHeight) > this.Height/2)
					loc.Y = ((_selectedIndex + 1 - _topIndex)*ItemHeight) - (this.Height/2 + ItemHeight);
				else
					loc.Y = ((_selectedIndex - _topIndex)*ItemHeight) + ItemHeight;

				if(ShowListPopup != null)
					this.ShowListPopup(((ListViewItem)this.Items[_selectedIndex]), loc, true);
			}
			else
			{
				_timer.Enabled = false;
				_timerTick = 0;
				_timerRect.Inflate(2, 2);
				this.Invalidate(_timerRect);
			}
		}//END method

		protected override void OnDrawItem(object sender, DrawItemEventArgs e)
		{
			// An index equal to Count passes this guard and gets its background painted, then
			// leaves at the second check below without drawing any text.
			if(this.Items.Count < e.Index || e.Index < 0)
				return;

			Color foreClr;
			Rectangle rect;
			Color backClr = SystemColors.Highlight;
			rect = e.Bounds;
			rect.X += _DRAW_OFFSET;

			// Only a state exactly equal to Selected takes the highlight path; any combined state
			// is painted as an ordinary alternating row.
			if(e.State == DrawItemState.Selected)
			{
				e.DrawBackground();
				foreClr = SystemColors.HighlightText;
				_selectedItemBounds = e.Bounds;
			}
			else
			{
				if((e.Index % 2) == 0)
					backClr = _rowColorEven;
				else
					backClr = _rowColorOdd;
				e.DrawBackground(backClr);
				foreClr = this.ForeColor;
			}

			if(e.Index >= this.Items.Count)
				return;

			// Bottom separator: highlight colour on selected rows, light gray when row lines are
			// on, and otherwise the row's own background, which covers any line drawn earlier.
			if(e.State == DrawItemState.Selected)
				BaseGlobals.DrawLine(e.Graphics, SystemColors.Highlight, 1, e.Bounds.Bottom, e.Bounds.Width, e.Bounds.Bottom,false);
			else
			{
				if(_showRowLines)
					BaseGlobals.DrawLine(e.Graphics, Color.LightGray, 1, e.Bounds.Bottom, e.Bounds.Width, e.Bounds.Bottom,false);
				else
					BaseGlobals.DrawLine(e.Graphics, backClr, 1, e.Bounds.Bottom, e.Bounds.Width, e.Bounds.Bottom, false);
			}

			ListViewItem item = (ListViewItem)this.Items[e.Index];
			Rectangle bounds;
			if(item.SubItems != null)
			{
				int left = rect.X;
				int top = rect.Y;
				int height = rect.Height;
				if(BaseGlobals.FullFramework && rect.Height < 12)
					top+=1;

				// Stops at whichever runs out first, subitems or columns.
				for (int i = 0; i < item.SubItems.Count && i < this.Columns.Count; i++)
				{
					int width = this.Columns[i].Width - _DRAW_OFFSET;
					// The image is drawn at the start of the ImageColumn cell and moves the text
					// right, taking its width out of the cell; this needs ImageList set whenever
					// an item has an ImageIndex.
					if(item.ImageIndex > -1 && _imageColumn == i)
					{
						Image image = _imageList.Images[item.ImageIndex];
						if(image != null)
						{
							_imageAttr = new ImageAttributes();
							if(!BaseGlobals.FullFramework)
								_imageAttr.SetColorKey(this.BackgroundImageColor(image), this.BackgroundImageColor(image));

							// Centres the image vertically using integer division. For an 11-pixel
							// row and a 16-pixel image, (11 − 16) / 2 truncates to −2, so the
							// image starts at top − 1.
							int y = (rect.Height - image.Height)/2 + top + 1;
							Rectangle imageRect = new Rectangle(left - 2 - this.HScrollPos, y, image.Width, image.Height);
							int imageWidth = image.Width;
							if(imageWidth > width)
							{
								imageWidth = width;
								imageRect.Width = imageWidth;
							}
							BaseGlobals.DrawImage(e.Graphics, image,
								imageRect.X, imageRect.Y, false);

							left += image.Width;
							width -= image.Width;
						}
					}

					bounds = new Rectangle(left , top, width,  height);
					// Column 0 stays unscrolled while locked; every other cell moves left by the
					// scroll position.
					if(i != 0 || _lockColumn == false)
						bounds.X = bounds.X - this.HScrollPos;
					string drawText = this.AdjustViewableText(item.SubItems[i].Text, width, e.Graphics);
					// In the last column, when the item has more subitems than there are columns,
					// each remaining subitem is drawn untruncated, SubSplitWidth apart. With 3
					// columns and 5 subitems, subitems 2, 3 and 4 start at X, X+w and X+2w.
					if(_subSplitColumn && i + 1 == this.Columns.Count && i + 1 < item.SubItems.Count)
					{
						//if in last column and subsplit is true,
						//consolidate all remaining subitems to this column
						for(int x = i; x < item.SubItems.Count; x++)
						{
							BaseGlobals.DrawString(e.Graphics, item.SubItems[x].Text, e.Font, foreClr, bounds.X, bounds.Y, false);
							bounds.X += _subSplitWidth;

						}
					}
					else
					{
						BaseGlobals.DrawString(e.Graphics, drawText, e.Font, foreClr, bounds.X, bounds.Y, false);
					}
					//adjust left for next guy
					left += BaseGlobals.MultiAdjust((width + _DRAW_OFFSET), true, true);
				}
			} //END SUBITEMS

			// Once scrolled, cells have moved under column 0, so the locked strip is refilled with
			// the row's background (highlight on selected rows) and column 0's image and text are
			// drawn again without the scroll offset.
			if(_lockColumn && this.HScrollPos > 0)
			{
				BaseGlobals.FillRectangle(e.Graphics, backClr, new Rectangle(e.Bounds.X, e.Bounds.Y+1, _lockedColumnWidth2, e.Bounds.Height), false);

				int width = this.Columns[0].Width - _DRAW_OFFSET;
				int left = rect.X;
				int top = rect.Y;
				int height = rect.Height + 1;
				if(BaseGlobals.FullFramework && rect.Height < 12)
					top+=1;
				if(item.ImageIndex > -1 && _imageColumn == 0)
				{
					Image image = _imageList.Images[item.ImageIndex];
					if(image != null)
					{
						_imageAttr = new ImageAttributes();
						if(!BaseGlobals.FullFramework)
							_imageAttr.SetColorKey(this.BackgroundImageColor(image), this.BackgroundImageColor(image));

						int y = (rect.Height - image.Height)/2 + top + 1;
						Rectangle imageRect = new Rectangle(left - 2, y, image.Width, image.Height);
						int imageWidth = image.Width;
						if(imageWidth > width)
						{
							imageWidth = width;
							imageRect.Width = imageWidth;
						}
						BaseGlobals.DrawImage(e.Graphics, image,
							imageRect.X, imageRect.Y, false);

						// Here the image width is passed through MultiAdjust before it moves the
						// text, unlike the scrolled pass above.
						left += BaseGlobals.MultiAdjust(image.Width, true, true);
						width -= BaseGlobals.MultiAdjust(image.Width, true, true);
					}
				}

				string drawText = this.AdjustViewableText(item.Text, width, e.Graphics);
				rect.Width = _lockedColumnWidth2;
				// This shift of rect.Y also moves the row's column lines drawn below, because they
				// start at rect.Top.
				if(rect.Height < 12)
					rect.Y += 1;

				bounds = new Rectangle(left , top, width, height);
				BaseGlobals.DrawString(e.Graphics, drawText, e.Font, foreClr, bounds.X, bounds.Y, false);
			}
			
			this.DrawColumnLines(rect.Top + 1, rect.Height, e.Graphics);
			base.OnDrawItem(sender, e);
		}

		protected override void HScrollValueChanged(object sender, EventArgs e)
		{
			// Listeners get the new scroll position before the base class handles the change.
			if(HorizontalScroll != null)
				this.HorizontalScroll(HScrollPos);
			base.HScrollValueChanged (sender, e);
		}

		public int SetRowCount(int count)
		{
			// Sizes the control to show exactly count rows, plus the horizontal scrollbar height
			// divided by the zoom factor. For example, 10 rows of 11 pixels give 110 plus that
			// bar. Returns the new height.
			this.Height = count * this.ItemHeight;
			if(this.ShowHScrollbar)
				this.Height += (int)(HSCROLLHEIGHT/BaseGlobals.ZoomFactor);
			return this.Height;
		}

		private Color BackgroundImageColor(Image image)
		{
			// Takes the image's top-left pixel as its background colour, making a Bitmap copy on
			// each call.
			Bitmap bitmap = new Bitmap(image);
			return bitmap.GetPixel(0, 0);
		}

		public void timerTickExpired(object sender, EventArgs e)
		{
			// Each tick draws a larger red circle whose bounding box has its bottom-right corner
			// at the press point; tick 3 gives a diameter of 6 before MultiAdjust. Earlier circles
			// stay on screen inside the newest one, so erasing _timerRect removes them all.
			if(_timerTick < _timerTicks)
			{
				_timerTick++;
				int diameter = BaseGlobals.MultiAdjust(_timerTick*2, true, true);
				Graphics g = this.CreateGraphics();
				_timerRect = new Rectangle(_mousePoint.X - diameter, _mousePoint.Y - diameter, diameter, diameter);
				g.DrawEllipse(new Pen(Color.Red), _timerRect);
				g.Dispose();
				_timer.Interval = 100;
				_timer.Enabled = true;
			}
			else
			{
				// If no valid item is selected at this point, the timer keeps running and this
				// check repeats on the next tick.
				if(_selectedIndex >= 0 && _selectedIndex < this.Items.Count)
				{
					_timer.Enabled = false;
					Point loc = new Point(this.Location.X + 20, this.Location.Y + 0);
					if(((_selectedIndex - _topIndex)*ItemHeight) > this.Height/2)
						loc.Y = ((_selectedIndex + 1 - _topIndex)*ItemHeight) - (this.Height/2 + ItemHeight);
					else
						loc.Y = ((_selectedIndex - _topIndex)*ItemHeight) + ItemHeight;
					
					if(ShowListPopup != null)
						this.ShowListPopup(((ListViewItem)this.Items[_selectedIndex]), loc, true);
				}
			}
		}

		/// <summary>
		/// Walks the cumulative right edges of the columns and draws full-height light gray lines
		/// wherever the edge lies at or beyond the locked width, so lines scrolled under the locked
		/// column are hidden. A dark gray divider marks column 0's edge while locked.
		/// </summary>
		private void DrawColumnLines(Graphics g)
		{
			int left = 0;
			int lineLeft = 0;

			for(int i = 0; i < this.Columns.Count; i++)
			{
				left += BaseGlobals.MultiAdjust(this.Columns[i].Width, true, true);
				lineLeft = left;
				if(i != 0 || _lockColumn == false)
					lineLeft -= this.HScrollPos;
				
				if(!_lockColumn)
					this.LockedColumnWidth = 0;

				if(_showColumnLines && lineLeft >= this._lockedColumnWidth)
					BaseGlobals.DrawLine(g, Color.LightGray, lineLeft, 1, lineLeft, this.Height - 2, false);
				if(i == 0 && _lockColumn == true)
					BaseGlobals.DrawLine(g, Color.DarkGray, lineLeft - 1, 1, lineLeft - 1, this.Height - 2, false);
			}			
		}
		/// <summary>
		/// Per-row form of the column lines, drawn from OnDrawItem between the given top and height
		/// so the row background doesn't cover them.
		/// </summary>
		private void DrawColumnLines(int top, int height, Graphics g)
		{
			int left = 0;
			int lineLeft = 0;

			for(int i = 0; i < this.Columns.Count; i++)
			{
				left += BaseGlobals.MultiAdjust(this.Columns[i].Width, true, true);
				lineLeft = left;
				if(i != 0 || _lockColumn == false)
					lineLeft -= this.HScrollPos;
				
				if(!_lockColumn)
					this.LockedColumnWidth = 0;

				if(_showColumnLines && lineLeft >= this._lockedColumnWidth)
					BaseGlobals.DrawLine(g, Color.LightGray, lineLeft, top, lineLeft, height, false);
				if(i == 0 && _lockColumn == true)
					BaseGlobals.DrawLine(g, Color.DarkGray, lineLeft - 1, top, lineLeft - 1, height, false);
			}			
		}
		/// <summary>
		/// Shortens text until it measures narrower than width. The first pass swaps the last 3
		/// characters for "...", and each later pass drops one more visible character, so
		/// "Description" becomes "Descript..." and then "Descrip...". Text of 4 or fewer characters
		/// becomes its first character plus "...", and the loop stops once the text is 4 characters
		/// or shorter. Empty text is returned unchanged.
		/// </summary>
		private string AdjustViewableText(string text, int width, Graphics g)
		{
			if(text.Length == 0)
				return text;

			int measWidth = (int)g.MeasureString(text, this.Font).Width;
			while(measWidth >= width)
			{
				if(text.EndsWith("..."))
					text = text.Substring(0, text.Length - 4) + "...";
				else
				if(text.Length <= 4)
					text = text.Substring(0, 1) + "...";
				else
					text = text.Substring(0, text.Length - 3) + "...";
				
				measWidth = (int)g.MeasureString(text, this.Font).Width;
				if(text.Length <= 4)
					break;
			}

			return text;
		}
		public void ColumnLocked(ColumnEventArgs e)
		{
			// Applies the header's lock state, resizes the horizontal scrollbar to the new
			// scrollable extent, and repaints.
			this.LockColumn = e.ColumnLocked;
			this.AdjustHScrollbar(this.HorizontalExtent);
			this.Invalidate();
		}
		public void ColumnResized(ColumnEventArgs e)
		{
			this.Columns[e.ColumnIndex].Width = e.ColumnWidth;
            // Resizing column 0 also updates the locked width; while unlocked, the next paint
            // resets it to 0.
            if (e.ColumnIndex == 0)
            {
                LockedColumnWidth = e.ColumnWidth;
                this.AdjustHScrollbar(this.HorizontalExtent);
            }
            this.AdjustScrollbars(this.HorizontalExtent);
			this.Invalidate();
		}
		public void ColumnSorted(ColumnEventArgs e)
		{
			// Wraps each item with the sort column, sorts the wrappers by text, and refills Items
			// in that order. ArrayList.Sort is not stable, so items with equal text may change
			// their relative order.
			int items = this.Items.Count;
			ArrayList sorted = new ArrayList();
			for(int i = 0; i < items; i++)
				sorted.Add(new SortWrapper((ListViewItem)this.Items[i], e.ColumnIndex));

			sorted.Sort(0, sorted.Count, new SortWrapper.SortComparer(e.SortAscending));
			this.Items.Clear();
			for(int i = 0; i < items; i++)
				this.Items.Add(((SortWrapper)sorted[i])._sortItem);
			this.Invalidate();
		}
    }//END CLASS

	public class SortWrapper
	{
		internal ListViewItem _sortItem;
		internal int _sortColumn;
		public SortWrapper(ListViewItem Item, int iColumn)
		{
			_sortItem = Item;
			_sortColumn = iColumn;
		}
		public string Text
		{
            // Throws if the item has fewer subitems than the sort column; the comparer instead
            // treats a missing subitem as an empty string.
            get{return _sortItem.SubItems[_sortColumn].Text;}
		}

		public class SortComparer : IComparer
		{
			private bool _ascending;
			public SortComparer(bool asc)
			{
				_ascending = asc;
			}
			public int Compare (object x, object y)
			{
				SortWrapper xC = (SortWrapper)x;
				SortWrapper yC = (SortWrapper)y;
				// A missing subitem counts as an empty string, so such items come first in
				// ascending order.
				string strA = xC._sortColumn < xC._sortItem.SubItems.Count ? xC._sortItem.SubItems[xC._sortColumn].Text : string.Empty;
				string strB = yC._sortColumn < yC._sortItem.SubItems.Count ? yC._sortItem.SubItems[yC._sortColumn].Text : string.Empty;

				// A culture-sensitive string comparison whose sign is flipped for descending
				// order.
				int retVal = strA.CompareTo(strB);
				return retVal * (_ascending ? 1 : -1);
			}
		}

	}
}
