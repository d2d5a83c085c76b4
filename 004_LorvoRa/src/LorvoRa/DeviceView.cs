/*
 * Implements a WinForms control that draws a multi-column list. Each column holds its own list of
 * strings, which are drawn row by row into an off-screen bitmap and then copied to the screen.
 * Column headers can show a truncated title, left and right arrows that shift the column's text
 * sideways, and a drag bar that resizes the column. Mouse presses are hit-tested by MouseClick
 * into a ClickType. OnMouseDown, OnMouseMove, OnMouseUp and a 100 ms timer update the per-column
 * flags and offsets that DrawColumns reads on the next Refresh. The first column's string count
 * sets the vertical scroll range, and the scroll bar's value shifts every column's rows up by
 * whole rows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace LorvoRa
{
	public class DeviceView : Control
	{
		/// <summary>
		/// Raised with the clicked column, the selected row (or -1) and the non-empty values of
		/// that row across all columns.
		/// </summary>
		public delegate void DeviceViewClickEvent(object sender, int column, int row, ArrayList details);
		public event DeviceViewClickEvent RowClick;
		public event DeviceViewClickEvent RowSelectedChange;
		private ColumnStruct[] _columns;
		private ContextMenu _popupMenu;
		private Font _rowFont;
		private int _selectedRow;
		private Bitmap _bitmap;
		private Font _titleFont;
		private int _dragWidth;
		private int _headerHeight;
		private int _rowHeight;
		private int _scrollArrowWidth;
		private Timer _timer;
		private VScrollBar _vScroll;

		public struct ColumnStruct
		{
			public ArrayList	_strings;			// column values, not tracked by device view
			public bool			_draggable;			// show drag bar
			public bool			_enabled;
			public bool			_hasHeader;			// show column headers
			public bool			_scrollable;		// show scroll arrows
			public bool			_selectable;		// enable row selection
			public bool			_rScrollPress;		// right scroll arrow is being pressed 
			public bool			_lScrollPress;		// left scroll arrow is being pressed
			public bool			_dragPress;			// drag bar is being pressed
			public int			_scrollPosition;	// horizontal offset of the column text
			public int			_width;				// column width, pixels
			public string		_title;				// title

			/// <summary>
			/// Starts a column enabled, with no header, arrows, drag bar or selection, an empty
			/// string list and no horizontal offset.
			/// </summary>
			public ColumnStruct(int width)
			{
				_strings = new ArrayList();
				_draggable = false;
				_enabled = true;
				_hasHeader = false;
				_scrollable = false;
				_selectable = false;
				_rScrollPress = false;
				_lScrollPress = false;
				_dragPress = false;
				_width = width;
				_title = "Column";
				_scrollPosition = 0;
			}
		}

		/// <summary>
		/// Result of hit-testing one point; column and row stay -1 and the type stays undefined
		/// when nothing matches.
		/// </summary>
		public struct ClickStruct
		{
			public Point		_point;
			public int			_column;
			public int			_row;
			public ClickType	_type;

			public ClickStruct(Point pt)
			{
				_point = pt;
				_column = -1;
				_row = -1;
				_type = ClickType.undefined;
			}
		}

		public enum ClickType
		{
			undefined,
			header,
			scrollLeft,
			scrollRight,
			drag,
			row
		}

		/// <summary>
		/// Sets the title font before placing the scroll bar, so the bar's top and height already
		/// account for the header height.
		/// </summary>
		public DeviceView()
		{
			_bitmap = new Bitmap(10, 10);
			TitleFont = new Font("Tahoma", 8.0f, FontStyle.Bold);
			RowFont = new Font("Tahoma", 8.0f, FontStyle.Bold);

			_timer = new Timer();
			_timer.Tick += new EventHandler(TimerTick);
			_selectedRow = -1;

			_vScroll = new VScrollBar();
			_vScroll.Visible = false;
			_vScroll.Left = Right - _vScroll.Width - 1;
			_vScroll.Height = Height - _headerHeight - 2;
			_vScroll.Top = _headerHeight + 1;
			_vScroll.ValueChanged += new EventHandler(VScrollValueChanged);
			Controls.Add(_vScroll);

			EnabledChanged += new System.EventHandler(DeviceViewEnabledChanged);
		}

		/// <summary>
		/// Creates the scroll bar before assigning Columns, because the Columns setter writes the
		/// scroll bar's Maximum.
		/// </summary>
		public DeviceView(ColumnStruct[] columns)
		{
			_vScroll = new VScrollBar();
			_vScroll.Visible = false;
			_vScroll.Left = Right - _vScroll.Width - 1;
			_vScroll.Height = Height - _headerHeight - 2;
			_vScroll.Top = _headerHeight + 1;
			_vScroll.ValueChanged += new EventHandler(VScrollValueChanged);
			Controls.Add(_vScroll);

			Columns = columns;
			TitleFont = new Font("Tahoma", 8.0f, FontStyle.Bold);
			RowFont = new Font("Tahoma", 8.0f, FontStyle.Bold);
			_bitmap = new Bitmap(10, 10);
			_selectedRow = -1;
			_timer = new Timer();
			_timer.Tick += new EventHandler(TimerTick);
			EnabledChanged += new System.EventHandler(DeviceViewEnabledChanged);
		}

		public ColumnStruct[] Columns		// sets the columns
		{
			get { return _columns; }
			// Copies the array itself, but each copied struct keeps a reference to the caller's
			// ArrayList, so later changes to those lists and ClearAll reach both sides. An empty
			// array is ignored and the previous columns stay.
			set
			{
				if(value.Length > 0)
				{
					_columns = new ColumnStruct[value.Length];
					for(int i=0; i<value.Length; i++)
						_columns[i] = value[i];
					try
					{
						// Any exception while setting the scroll range is swallowed, and the
						// columns stay assigned.
						_vScroll.Maximum = _columns[0]._strings.Count;
					}
					catch{}
				}
			}
		}

		public new int Width
		{
			get { return base.Width; }
			// Hides Control.Width, so it runs only when called through a DeviceView reference;
			// OnPaint still resizes the bitmap when the size was changed another way.
			set
			{
				if(_bitmap.Width != value)
					_bitmap = new Bitmap(value, _bitmap.Height);
				base.Width = value;
				// Keeps the vertical scroll bar pinned one pixel inside the right edge.
				_vScroll.Left = Right - _vScroll.Width - 1;
			}
		}

		public new int Height
		{
			get { return base.Height; }
			set
			{
				if(_bitmap.Height != value)
					_bitmap = new Bitmap(_bitmap.Width, value);
				base.Height = value;
				// Fits the scroll bar between the header and the bottom border.
				_vScroll.Height = Height - _headerHeight - 2;
				_vScroll.Top = _headerHeight + 1;
			}
		}

		public ContextMenu PopupMenu
		{
			get { return _popupMenu; }
			set { _popupMenu = value; }
		}

		public new Rectangle Bounds
		{
			get { return base.Bounds; }
			set
			{
				// Routed through the hiding Width and Height setters so the bitmap and scroll bar
				// follow the new size.
				Width = value.Width;
				Height = value.Height;
				Location = new Point(value.X, value.Y);
			}
		}

		public int RowSelected
		{
			get { return _selectedRow; }
			set { _selectedRow = value; }
		}

		public Font RowFont
		{
			get { return _rowFont; }
			set
			{
				// Only a change of size is stored; a font of the same size with another family or
				// style leaves the old font and row height in place.
				if(_rowFont == null || _rowFont.Size != value.Size)
				{
					_rowFont = value;
					Graphics g = CreateGraphics();
					// Row height is the measured height of a sample of tall and descending
					// letters, less the scaled value of 1, rounded. If the measure is 13.6 and the
					// adjustment returns 1, (int)(12.6 + 0.5) gives 13.
					_rowHeight = (int)(g.MeasureString("Wljpqgfy", _rowFont).Height - BaseGlobals.MultiAdjust(1, true, true) + 0.5f);
					g.Dispose();
				}
			}
		}
		
		public Font TitleFont
		{
			get { return _titleFont; }
			set
			{
				if(_titleFont == null || _titleFont.Size != value.Size)
				{
					_titleFont = value;
					Graphics g = CreateGraphics();
					// The header height, arrow width and drag bar width are all derived here;
					// DrawColumns recomputes the header height on every paint.
					_headerHeight = (int)g.MeasureString("Wljpqgfy", _titleFont).Height + 1;
					_scrollArrowWidth = BaseGlobals.MultiAdjust(8, true, true);
					_dragWidth = BaseGlobals.MultiAdjust(2, true, true) + 2;
					g.Dispose();
				}
			}
		}

		public int VScrollLargeChange
		{
			set
			{
				// Shows the scroll bar once the first column has more rows than one page, for
				// example 20 rows with a page of 10. It never hides the bar; AllowScrollBar does
				// that.
				_vScroll.LargeChange = value;
				if(_columns[0]._strings.Count > value)
					_vScroll.Visible = true;
			}
		}

		public bool AllowScrollBar
		{
			set
			{
				if(_vScroll != null)
					_vScroll.Visible = value;
			}
		}
		
		// clears out all the column strings for the view
		public void ClearAll()
		{
			// Resets the selection as well, so no highlight points at a row that no longer exists.
			RowSelected = -1;
			for(int i=0; i<_columns.Length; i++)
				_columns[i]._strings.Clear();
		}

		// re-paints when enabled value changes, so we can display it
		private void DeviceViewEnabledChanged(object sender, System.EventArgs e)
		{
			Refresh();
		}

		// the background is painted in OnPaint
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		// draws the control
		protected override void OnPaint(PaintEventArgs e)
		{
			// Rebuilds the buffer whenever the control size differs from it, including resizes
			// made through the base Width and Height.
			if(base.Width > 0 && base.Height > 0 && (_bitmap.Width != base.Width || _bitmap.Height != base.Height))
			{
				_bitmap.Dispose();
				_bitmap = new Bitmap(base.Width, base.Height);
			}
			Graphics g = Graphics.FromImage(_bitmap);
			if(Enabled)
				BackColor = CALDAVIOColors._ControlBackColor;
			else
				BackColor = CALDAVIOColors._ControlDisabledBackColor;
			// The back color is switched with Enabled on every paint, so an enable change only
			// needs the Refresh in DeviceViewEnabledChanged.
			g.Clear(BackColor);

			DrawColumns(g);
			g.DrawRectangle(new Pen(Color.Black), new Rectangle(0, 0, Width-1, Height-1));
			g.Dispose();

			// Copies only the invalidated rectangle, from the same position in the buffer to the
			// same position on screen.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			base.OnPaint (e);
		}

		// runs on a mouse click
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if(!Enabled)
				return;
			Focus();
			// The popup menu is attached only after a click selects a row, so a press that selects
			// nothing leaves no menu.
			if(ContextMenu != null)
				ContextMenu = null;
			ClickStruct click = MouseClick(new Point(e.X, e.Y));
			switch(click._type)
			{
				case ClickType.header:
					break;
				case ClickType.drag:
					_columns[click._column]._dragPress = true;
					Refresh();
					break;
				case ClickType.row:
					// Only the clicked column's flag decides whether the press selects; the row's
					// values are then gathered from every column.
					if(_columns[click._column]._selectable)
					{
						int previousRowSelected = _selectedRow;
						_selectedRow = click._row;
						ArrayList details = new ArrayList();
						for(int i=0; i<_columns.Length; i++)
						{
							string vals = "";
							// Columns shorter than the selected row, and empty cells, add nothing.
							if(_columns[i]._strings.Count > _selectedRow)
								vals = (string)_columns[i]._strings[_selectedRow];
							if(vals != "")
								details.Add(vals);
						}
						// A press below the last row gives no values, so it clears the selection.
						// With three rows, a press on row 5 sets the selection to -1.
						if(details.Count == 0)
							_selectedRow = -1;
						// RowClick fires on every press in a selectable row area, while
						// RowSelectedChange fires only when the index changes.
						if(RowClick != null)
							RowClick(this, click._column, _selectedRow, details);
						if(previousRowSelected != _selectedRow && RowSelectedChange != null)
							RowSelectedChange(this, click._column, _selectedRow, details);
						Refresh();
						if(_selectedRow >= 0)
							ContextMenu = PopupMenu;
					}
					break;
				case ClickType.scrollLeft:
					_columns[click._column]._lScrollPress = true;
					// Moves the text right by one scaled step, clamped at 0. From -4 with a step
					// of 3 the offset becomes -1; from -2 it becomes 0.
					if(_columns[click._column]._scrollPosition < 0)
					{
						int position = _columns[click._column]._scrollPosition;
						position += BaseGlobals.MultiAdjust(3, true, true);
						if(position > 0)
							position = 0;
						_columns[click._column]._scrollPosition = position;
					}
					Refresh();
					// The timer repeats the same step every 100 ms until OnMouseUp stops it.
					_timer.Interval = 100;
					_timer.Enabled = true;
					break;
				case ClickType.scrollRight:
					_columns[click._column]._rScrollPress = true;
					// Moves the text left by one step; how far it can go is set by DrawColumns,
					// which clears this flag once the right arrow is no longer drawn.
					int pos = _columns[click._column]._scrollPosition;
					pos -= BaseGlobals.MultiAdjust(3, true, true);
					if (pos > 0)
						pos = 0;
					_columns[click._column]._scrollPosition = pos;
					Refresh();
					_timer.Interval = 100;
					_timer.Enabled = true;
					break;
			}
			base.OnMouseDown(e);
		}
	
		// runs on mouse movement
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(!Enabled)
				return;
			for(int i=0; i<_columns.Length; i++)
			{
				if(_columns[i]._dragPress == true)
				{
					// The column's left edge is the sum of the stored widths before it, then
					// scaled as a whole.
					int left = 0;
					for(int j=0; j<i; j++)
						left += _columns[j]._width;
					int width = LargestStringLength(_columns[i]._strings, _rowFont);
					left = BaseGlobals.MultiAdjust(left, true, true);
					if(e.X > left && e.X < this.Width - 3)
					{
						// Turns the pointer distance back into stored units by dividing by zoom
						// times DPI and rounding. With left 100, X 180 and a factor of 2, the
						// width becomes 40.
						int newValue = (int)(((float)e.X - left) / (BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor) + 0.5);
						if(newValue > 5)
						{
							// If the column is scrolled and its text already ends inside the
							// column at the old width, the offset is set so the text's right end
							// meets the column's right edge.
							if(_columns[i]._scrollPosition < 0 && BaseGlobals.MultiAdjust(_columns[i]._width, true, true) - _columns[i]._scrollPosition >= width) 
								_columns[i]._scrollPosition = BaseGlobals.MultiAdjust(_columns[i]._width, true, true) - width;
							_columns[i]._width = newValue;
							Refresh();
							// Only one column can be dragged per move.
							break;
						}
					}
				}
			}
			base.OnMouseMove(e);
		}

		// runs on mouse up
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(!Enabled)
				return;
			// Stops any arrow repeat, then clears the first press flag found.
			_timer.Enabled = false;
			for(int i=0; i<_columns.Length; i++)
			{
				if(_columns[i]._lScrollPress == true)
				{
					_columns[i]._lScrollPress = false;
					Refresh();
					break;
				}
				if(_columns[i]._rScrollPress == true)
				{
					_columns[i]._rScrollPress = false;
					Refresh();
					break;
				}
				if(_columns[i]._dragPress)
				{
					_columns[i]._dragPress = false;
					Refresh();
					break;
				}
				Refresh();
			}
		}
		
		// changes based on where you click
		private ClickStruct MouseClick(Point pt)
		{
			ClickStruct click = new ClickStruct(pt);
			ColumnStruct col = new ColumnStruct();
			int x = pt.X;
			int y = pt.Y;
			int colWidth = 0;
			int right = 0;
			int colLeft = 0;
			// Walks the columns by scaled width; the last column takes any x past the others and
			// stretches to the control's right edge, matching DrawColumns.
			for(int i=0; i<_columns.Length; i++)
			{
				colWidth = BaseGlobals.MultiAdjust(_columns[i]._width, true, true);
				right += colWidth;
				if(x <= right || i == _columns.Length - 1)
				{
					click._column = i;
					col = _columns[i];
					if(i == _columns.Length - 1)
						colWidth = Width - colLeft;
					break;
				}
				colLeft += colWidth;
			}
			if(click._column > -1)
			{
				if(col._hasHeader && y < _headerHeight)
				{
					click._type = ClickType.header;
					// The left arrow area exists only while the text is scrolled, and is the first
					// arrow width of the column.
					if(col._scrollable && col._scrollPosition < 0)
					{
						if(x <= (colLeft + _scrollArrowWidth))
							click._type = ClickType.scrollLeft;
					}
					int largestString = LargestStringLength(col._strings, _rowFont);
					int scroll = col._scrollPosition;
					if(click._type == ClickType.header)
					{
						int dragWidth = 0;
						if(col._draggable)
							dragWidth = _dragWidth;
						// The right arrow sits just left of the drag bar, if any, and counts only
						// while the text still overflows the column.
						int rightLimit = colLeft + colWidth - _scrollArrowWidth - dragWidth;
						if(largestString + scroll > colWidth && col._scrollable && x > rightLimit && x <= rightLimit + _scrollArrowWidth)
							click._type = ClickType.scrollRight;
						else if(col._draggable && x > (rightLimit + _scrollArrowWidth) && x <= (rightLimit + _scrollArrowWidth + dragWidth))
							click._type = ClickType.drag;
					}
				}
				else
				{
					int top = 0;
					if(col._hasHeader)
						top += _headerHeight;
					if(_vScroll.Visible)
						top -= _vScroll.Value * _rowHeight;
					int i=0;
					// A zero row height would never advance, so it ends the search; a point below
					// the control's height matches no row.
					while(_rowHeight > 0 && top < Height)
					{
						top += _rowHeight;
						if(y <= top)
						{
							click._type = ClickType.row;
							click._row = i;
							break; 
						}
						i++;
					}
				}
			}
			return click;
		}

		// draws all the columns, with all their contents
		private void DrawColumns(Graphics g)
		{
			if(_columns != null)
			{
				bool last = false;
				SizeF size;
				int left = 0;

				int deltaPad = BaseGlobals.MultiAdjust(2, true, true);
				int deltaHWidth = BaseGlobals.MultiAdjust(3, true, true);
				int scrollArrowWidth = BaseGlobals.MultiAdjust(8, true, true);
				double stringHeight = BaseGlobals.MultiAdjust(0.7f, true, true);
				
				size = g.MeasureString("lgypqWGM", _titleFont);
				// The header height is remeasured here with the title font on every paint.
				_headerHeight = (int)size.Height + 1;
				for(int i=0; i<_columns.Length; i++)		// don't know how to access just the visible columns, so we recalculate each column every time
				{
					last = false;
					if(i == _columns.Length-1)
						last = true;
					string detail = "";
					int width = LargestStringLength(_columns[i]._strings, _rowFont);
					int colWidth = BaseGlobals.MultiAdjust(_columns[i]._width, true, true);
					// The last column fills whatever width remains, so its stored width is not
					// used.
					if(last)
						colWidth = Width - left;
					int leftClickable = 0;
					int rightClickable = 0;
					int arrowOffset = BaseGlobals.MultiAdjust(3, true, true);
					int scrollPos = _columns[i]._scrollPosition;
					int rightClickableSide = 0;
					int lClickableLeft = left;
					int lClickableRight = left + colWidth;
					int lClickableWidth = lClickableRight - lClickableLeft;
					int titleSize = 0;
					int rowTop = 1;

					Point[] lClickablePoints = new Point[]{new Point(0, 0), new Point(0, 0), new Point(0, 0)};
					Point[] rClickablePoints = new Point[]{new Point(0, 0), new Point(0, 0), new Point(0, 0)};
					Brush textBrush = new SolidBrush(Color.Black);
					Color backColor = CALDAVIOColors._ControlBackColor;
					Color foreColor = CALDAVIOColors._ControlForeColor;
					if(!Enabled)
						foreColor = CALDAVIOColors._ControlDisabledForeColor;

					if(_columns[i]._hasHeader)
					{
						detail = _columns[i]._title;
						if(detail != null && detail.Length > 0)
						{
							size = g.MeasureString(detail, _titleFont);
							titleSize = (int)size.Width + 1;		// so the letters don't get cut off
						}
						// The drag bar is never drawn on the last column and is hidden while
						// disabled; its width and each shown arrow shrink the area used for the
						// title.
						if(_columns[i]._draggable && !last && this.Enabled)
						{
							rightClickableSide = _dragWidth;
							lClickableRight -= rightClickableSide;
						}
						if(_columns[i]._scrollable && this.Enabled)
						{
							if(scrollPos < 0)
							{
								leftClickable = scrollArrowWidth;
								lClickableLeft += leftClickable;
							}
							if(width + scrollPos > colWidth)
							{
								rightClickable = scrollArrowWidth;
								lClickableRight -= rightClickable;
							}
							int midScrollHeight = (int)(_headerHeight/2f + 0.5f);
							int topLowerArrow = midScrollHeight - deltaHWidth;
							int botLowerArrow = midScrollHeight + deltaHWidth;
							// Each arrow is a triangle centered vertically in the header, pointing
							// outward from the column.
							lClickablePoints = new Point[]{new Point(left + deltaPad, midScrollHeight), new Point(left + deltaPad + arrowOffset, topLowerArrow), new Point(left + deltaPad + arrowOffset, botLowerArrow)};
							rClickablePoints = new Point[]{new Point(lClickableRight + deltaPad + arrowOffset, midScrollHeight), new Point(lClickableRight + deltaPad, topLowerArrow), new Point(lClickableRight + deltaPad, botLowerArrow)};
						}
						g.FillRectangle(new SolidBrush(CALDAVIOColors._ControlHeader), new Rectangle(left, 0, colWidth, _headerHeight));
						rowTop += _headerHeight;
						g.DrawRectangle(new Pen(foreColor), new Rectangle(left, 0, colWidth, _headerHeight));
						Pen arrowPen = new Pen(foreColor);
						textBrush = new SolidBrush(foreColor);
						if(leftClickable > 0 && colWidth > leftClickable + rightClickableSide && Enabled)
						{
							if(_columns[i]._lScrollPress)
							{
								arrowPen = new Pen(Color.White);
								textBrush = new SolidBrush(Color.White);
								g.FillRectangle(new SolidBrush(Color.Black), new Rectangle(left, 0, leftClickable, _headerHeight));
							}
							g.DrawPolygon(arrowPen, lClickablePoints);
							g.FillPolygon(textBrush, lClickablePoints);
						}
						else
							_columns[i]._lScrollPress = false;

						if(rightClickable > 0 && colWidth > leftClickable + rightClickable + rightClickableSide && Enabled)
						{
							arrowPen = new Pen(Color.Black);
							textBrush = new SolidBrush(Color.Black);
							if(_columns[i]._rScrollPress && Enabled)
							{
								arrowPen = new Pen(Color.White);
								textBrush = new SolidBrush(Color.White);
								g.FillRectangle(new SolidBrush(Color.Black), new Rectangle(lClickableRight, 0, rightClickable, _headerHeight));
							}
							g.DrawPolygon(arrowPen, rClickablePoints);
							g.FillPolygon(textBrush, rClickablePoints);
						}
						else
							_columns[i]._rScrollPress = false;

						if(rightClickableSide > 0)
						{
							Color dragColor = Color.White;
							if(_columns[i]._dragPress == true)
								dragColor = Color.FromArgb(128,255,255);
							g.FillRectangle(new SolidBrush(dragColor), new Rectangle(lClickableRight + rightClickable, 0, rightClickableSide, _headerHeight));
							arrowPen = new Pen(foreColor);
							g.DrawLine(arrowPen, lClickableRight + rightClickable, 0, lClickableRight + rightClickable, _headerHeight);
						}

						lClickableWidth = lClickableRight - lClickableLeft;

						// Builds the longest prefix of the title with "..." appended that still
						// fits: "T...", "Te...", and so on, keeping the last one that fits.
						if(titleSize >= lClickableWidth)
						{
							detail = "...";
							for(int j=0; j<_columns[i]._title.Length; j++)
							{
								string newChar = "";
								newChar += (_columns[i]._title[j]).ToString();
								string prevDetail = detail;
								detail = detail.Insert(j, newChar);
								titleSize = (int)(g.MeasureString(detail, _titleFont).Width);
								if(titleSize >= lClickableWidth)
								{
									detail = prevDetail;
									break;
								}
							}
						}
						size = g.MeasureString(detail, _titleFont);
						titleSize = (int)(size.Width);
						// Centers the title in the area left between the arrows and the drag bar;
						// a title still too wide is not drawn.
						int titleLeftOffset = (int)(((lClickableWidth) - titleSize)*0.5);
						if(titleLeftOffset < 0)
							titleLeftOffset = 0;
						if(titleSize <= lClickableWidth)
						{
							int stringFontOffset = 0;
							if(!BaseGlobals.FullFramework)
								stringFontOffset = 1;
							g.DrawString(detail, _titleFont, new SolidBrush(foreColor), lClickableLeft+titleLeftOffset + stringFontOffset, 1);
						}
					}

					// A column with no width ends drawing, so columns after it are not painted.
					if(colWidth <= 0)
						return;
					// Rows are drawn into a bitmap of the column's size, which clips long text at
					// the column edge.
					Bitmap b = new Bitmap(colWidth, Height - rowTop);
					Graphics gCol = Graphics.FromImage(b);

					if(!Enabled)
					{
						foreColor = CALDAVIOColors._ControlDisabledForeColor;
						backColor = CALDAVIOColors._ControlDisabledBackColor;
					}

					int rowOffset = (int)stringHeight;
					// Rows start a small scaled amount above the top, and the vertical scroll
					// value shifts them up by whole rows.
					int yPos = -rowOffset;
					if(_vScroll.Visible)
						yPos -= _vScroll.Value * _rowHeight;
					gCol.Clear(backColor);
					for(int j=0; j<_columns[i]._strings.Count; j++)
					{
						textBrush = new SolidBrush(foreColor);
						if(j == _selectedRow)
						{
							Color rowColor = SystemColors.Highlight;
							if(!Enabled)
								rowColor = SystemColors.ControlDark;
							gCol.FillRectangle(new SolidBrush(rowColor), new Rectangle(0, yPos + rowOffset, colWidth - 1, _rowHeight+1));
							textBrush = new SolidBrush(Color.White);
						}
						int columnStringFontOffset = 0;
						if(!BaseGlobals.FullFramework)
							columnStringFontOffset = 1;
						// The horizontal offset from the header arrows moves every row's text in
						// this column.
						gCol.DrawString((string)_columns[i]._strings[j], _rowFont, textBrush, _columns[i]._scrollPosition + columnStringFontOffset, yPos);
						yPos += _rowHeight;
					}
					gCol.DrawLine(new Pen(foreColor), colWidth-1, 0, colWidth-1, Height - rowTop);
					g.DrawImage(b, left+1, rowTop);
					gCol.Dispose();
					b.Dispose();

					left += colWidth;
				}
			}
		}

		// calculates the longest string length to set the amount allowed to drag the column bar
		private int LargestStringLength(ArrayList strings, Font font)
		{
			// Returns the widest measured string rounded to whole pixels, or 0 for an empty list;
			// it is called for each column on every paint and drag move.
			Graphics g = CreateGraphics();
			SizeF size;
			float longest = 0;
			for(int i=0; i<strings.Count; i++)
			{
				size = g.MeasureString((string)strings[i], font);
				if(size.Width > longest)
					longest = size.Width;
			}
			g.Dispose();
			return (int)(longest+0.5f);
		}

		// runs on the timer tick
		private void TimerTick(object sender, System.EventArgs e)
		{
			if(Columns.Length == 0)
				return;
			// Repeats the same single step as OnMouseDown for each column whose arrow is still
			// held.
			for(int i=0; i<Columns.Length; i++)
			{
				if(_columns[i]._lScrollPress == true)
				{
					if(_columns[i]._scrollPosition < 0)
					{
						int position = _columns[i]._scrollPosition;
						position += BaseGlobals.MultiAdjust(3, true, true);
						if(position > 0)
							position = 0;
						_columns[i]._scrollPosition = position;
					}
					Refresh();
				}
				else if(_columns[i]._rScrollPress)
				{
					int pos = _columns[i]._scrollPosition;
					pos -= BaseGlobals.MultiAdjust(3, true, true);
					if(pos > 0)
						pos = 0;
					_columns[i]._scrollPosition = pos;
					Refresh();
				}
			}
		}

		private void VScrollValueChanged(object sender, EventArgs e)
		{
			Refresh();
		}
        public override void Refresh()
        {
			// Updates the scroll range from the first column's row count before each repaint,
			// since rows can be added to the lists without the control knowing.
			if(_columns != null && _columns.Length > 0)
				_vScroll.Maximum = _columns[0]._strings.Count;
            base.Refresh();
        }
    }
}
