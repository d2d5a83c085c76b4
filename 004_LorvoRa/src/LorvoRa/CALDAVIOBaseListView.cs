/*
 * Draws a scrollable, multi-column table itself, painting into an off-screen bitmap and copying it
 * to the screen. Each ColumnStruct holds its own ArrayList of cell strings, so row r is index r in
 * every column's list, and NumRows is the length of the longest visible column. Mouse handlers
 * pass every press through MouseClick, which classifies it as a header, scroll-arrow, resizer or
 * row hit. The handlers then change shared state (scroll offsets, selection, press and drag flags)
 * that OnPaint reads when it draws the columns, the locked first column and the header, in that
 * order. Sorting, reordering columns by dragging headers, a column-visibility popup and saving the
 * column layout to the registry all change the same column array, and an optional
 * NumericInputStandalone child can be placed over a row for numeric entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using LorvoRa.Language;

namespace LorvoRa
{
	public class CALDAVIOBaseListView : System.Windows.Forms.Control
	{
		/// <summary>
		/// Builds the control with bold row text and variable fonts off; _variableFonts is left
		/// null, so the per-row font paths in AddRow, ChangeFontForRow and the sorts do nothing.
		/// </summary>
		public CALDAVIOBaseListView()
		{
			// The 10x10 bitmap is only a first back buffer; the Width and Height setters, AddRow
			// and RemoveRow replace it with one sized to the control or to the content.
			_bitmap = new System.Drawing.Bitmap(10, 10);

			// set defaults
			this.TitleFont = new Font("Tahoma", 8, FontStyle.Bold);
			this.RowFont = new Font("Tahoma", 8, FontStyle.Bold);
			// _scrollTimer repeats scroll-arrow steps while an arrow stays pressed; OnMouseDown
			// sets its interval and enables it, and OnMouseUp disables it.
			_scrollTimer = new Timer();
			_scrollTimer.Tick += new EventHandler(ScrollTimerTick);
			// _clickHoldTimer fires one second after a left press on a header and then opens the
			// column popup; OnMouseDown only starts it when BaseGlobals.FullFramework is false.
			_clickHoldTimer = new Timer();
			_clickHoldTimer.Interval = 1000;
			_clickHoldTimer.Tick += new EventHandler(ClickHoldTimerTick);
			_headerMouseX = 0;
			_headerClickXOffset = 0;
			_headerLeftX = 0;
			_headerRightX = 0;
			_listviewMouseDown = false;
			_listviewMouseX = 0;
			_listviewMouseY = 0;
			_listviewXOffset = _listviewYOffset = 0;
			// -1 is the "no row selected" value that every selection path checks for.
			_rowSelected = -1;
			_hilightBackColor = SystemColors.Highlight;
			_hilightForeColor = SystemColors.HighlightText;

			_initialColumnOrder = new ArrayList();

			// popup
			_contextPopupEnabled = true;
			// Row, header and disabled colors all depend on Enabled, so the control repaints
			// whenever it changes.
			this.EnabledChanged += new EventHandler(ListViewEnabledChanged);
			_rowHeightAdjustment = 0;
            _hasVariableFont = false;
		}

		/// <summary>
		/// Variable-font variant: rows use a regular font by default and _variableFonts holds one
		/// style name per row, parallel to the cell lists; DrawColumns draws a row in the regular
		/// style only when its entry is "regular" and in bold otherwise.
		/// </summary>
		public CALDAVIOBaseListView(bool hasVariableFont)
		{
			_bitmap = new System.Drawing.Bitmap(10, 10);

			// set defaults
			this.TitleFont = new Font("Tahoma", 8, FontStyle.Bold);
			this.RowFont = new Font("Tahoma", 8, FontStyle.Regular);
			_scrollTimer = new Timer();
			_scrollTimer.Tick += new EventHandler(ScrollTimerTick);
			_clickHoldTimer = new Timer();
			_clickHoldTimer.Interval = 1000;
			_clickHoldTimer.Tick += new EventHandler(ClickHoldTimerTick);
			_headerMouseX = 0;
			_headerClickXOffset = 0;
			_headerLeftX = 0;
			_headerRightX = 0;
			_listviewMouseDown = false;
			_listviewMouseX = 0;
			_listviewMouseY = 0;
			_listviewXOffset = _listviewYOffset = 0;
			_rowSelected = -1;
			_hilightBackColor = SystemColors.Highlight;
			_hilightForeColor = SystemColors.HighlightText;

			_initialColumnOrder = new ArrayList();

			// popup
			_contextPopupEnabled = true;
			this.EnabledChanged += new EventHandler(ListViewEnabledChanged);
			_rowHeightAdjustment = 0;
            _hasVariableFont = hasVariableFont;
			_variableFonts = new ArrayList();
		}


		/// <summary>
		/// Builds the control around a given column array. The Columns setter copies it, and the
		/// header-drag and list-drag fields not set here keep the C# default of zero.
		/// </summary>
		public CALDAVIOBaseListView(ColumnStruct[] columns)
		{
			this.Columns = columns;

			// set defaults
			this.TitleFont = new Font("Tahoma", 8, FontStyle.Bold);
			this.RowFont = new Font("Tahoma", 8, FontStyle.Bold);
			_bitmap = new System.Drawing.Bitmap(10, 10);
			_listviewXOffset = _listviewYOffset = 0;
			_initialColumnOrder = new ArrayList();
			_rowSelected = -1;
			_hilightBackColor = SystemColors.Highlight;
			_hilightForeColor = SystemColors.HighlightText;
			_scrollTimer = new Timer();
			_scrollTimer.Tick += new EventHandler(ScrollTimerTick);
			_clickHoldTimer = new Timer();
			_clickHoldTimer.Interval = 1000;
			_clickHoldTimer.Tick += new EventHandler(ClickHoldTimerTick);

			// popup
			_contextPopupEnabled = true;
			this.EnabledChanged += new EventHandler(ListViewEnabledChanged);
            _hasVariableFont = false;
		}

		// constructor w/ maxControlValue for input control
		public CALDAVIOBaseListView(int maxVal)
		{
			_bitmap = new System.Drawing.Bitmap(10, 10);

			// set defaults
			this.TitleFont = new Font("Tahoma", 8, FontStyle.Bold);
			this.RowFont = new Font("Tahoma", 8, FontStyle.Bold);
			_scrollTimer = new Timer();
			_scrollTimer.Tick += new EventHandler(ScrollTimerTick);
			_clickHoldTimer = new Timer();
			_clickHoldTimer.Interval = 1000;
			_clickHoldTimer.Tick += new EventHandler(ClickHoldTimerTick);
			_headerMouseX = 0;
			_headerClickXOffset = 0;
			_headerLeftX = 0;
			_headerRightX = 0;
			_listviewMouseDown = false;
			_listviewMouseX = 0;
			_listviewMouseY = 0;
			_listviewXOffset = _listviewYOffset = 0;
			_rowSelected = -1;
			_hilightBackColor = SystemColors.Highlight;
			_hilightForeColor = SystemColors.HighlightText;

			_initialColumnOrder = new ArrayList();

			// popup
			_contextPopupEnabled = true;
			this.EnabledChanged += new EventHandler(ListViewEnabledChanged);
			_rowHeightAdjustment = 0;
            // The maximum is passed as text to the numeric input; a maximum of 37 makes
            // ResetInputControl replace the minimum given here with its own limits.
            this.ResetInputControl((double)maxVal, 2, false);
			_invalidRowValueIndex = -1;
			// Key presses reach the numeric input through the list because the input is created
			// with TabStop false, and Enter raises NumInputBoxChanged.
			this.KeyPress += new KeyPressEventHandler(InputKeyPress);
			_hasVariableFont = false;
		}

		// constructor w/ maxControlValue & minControlValue for input control
		public CALDAVIOBaseListView(int maxVal, int minVal, bool negative)
		{
			_bitmap = new System.Drawing.Bitmap(10, 10);

			// set defaults
			this.TitleFont = new Font("Tahoma", 8, FontStyle.Bold);
			this.RowFont = new Font("Tahoma", 8, FontStyle.Bold);
			_scrollTimer = new Timer();
			_scrollTimer.Tick += new EventHandler(ScrollTimerTick);
			_clickHoldTimer = new Timer();
			_clickHoldTimer.Interval = 1000;
			_clickHoldTimer.Tick += new EventHandler(ClickHoldTimerTick);
			_headerMouseX = 0;
			_headerClickXOffset = 0;
			_headerLeftX = 0;
			_headerRightX = 0;
			_listviewMouseDown = false;
			_listviewMouseX = 0;
			_listviewMouseY = 0;
			_listviewXOffset = _listviewYOffset = 0;
			_rowSelected = -1;
			_hilightBackColor = SystemColors.Highlight;
			_hilightForeColor = SystemColors.HighlightText;

			_initialColumnOrder = new ArrayList();

			// popup
			_contextPopupEnabled = true;
			this.EnabledChanged += new EventHandler(ListViewEnabledChanged);
			_rowHeightAdjustment = 0;
            this.ResetInputControl((double)maxVal, (double)minVal, negative);
			_invalidRowValueIndex = -1;
			this.KeyPress += new KeyPressEventHandler(InputKeyPress);
			_hasVariableFont = false;
		}


		#region public properties

		/// <summary>
		/// Counts the columns whose _visible flag is set. Unlike NumVisibleColumns, it reads
		/// _columns without a null check.
		/// </summary>
		public int ColumnsVisible
		{
			get
			{
				int count = 0;
                for (int i = 0; i < _columns.Length; i++)
                {
                    if (_columns[i]._visible)
                    {
                        count++;
                    }
                }
				return count;
			}
		}

		public bool ClickHandled
		{
			get
			{
				return _clickHandled;
			}
			set
			{
				_clickHandled = value;
			}
		}

		/// <summary>
		/// The getter returns the live array, so writing a struct back by index changes the control
		/// directly. The setter makes a new array and copies each ColumnStruct by value, but each
		/// copy still shares its _strings ArrayList with the caller's element. A null value clears
		/// the columns, while an empty array is ignored and the previous columns stay.
		/// </summary>
		public ColumnStruct[] Columns
		{
			get
			{
				return _columns;
			}
			set
			{
                if (value == null)
                {
                    _columns = value;
                    return;
                }
                if (value.Length > 0)
                {
                    _columns = new ColumnStruct[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        _columns[i] = value[i];
                    }
                }
			}
		}

		public bool ContextPopupEnabled
		{
			get
			{
				return _contextPopupEnabled;
			}
			set
			{
				_contextPopupEnabled = value;
			}
		}

		public string EmptyFieldSortString
		{
			get
			{
				return _emptyFieldSortString;
			}
			set
			{
				_emptyFieldSortString = value;
			}
		}

		/// <summary>
		/// The lock state is stored in column 0's struct. Unlocking also drops _firstColumnBitmap,
		/// so DrawLockedColumn stops drawing an old copy of the column at x 0.
		/// </summary>
		public bool FirstColumnLocked
		{
			get
			{
				if (_columns != null && _columns[0]._locked)
				{
					return true;
				}
				return false;
			}
			set
			{
				if (_columns != null)
				{
					_columns[0]._locked = value;
				}
				if (!_columns[0]._locked)
				{
					_firstColumnBitmap = null;
				}
			}
		}

		/// <summary>
		/// Locking every column disables the context popup. Unlocking turns the popup back on even
		/// if ContextPopupEnabled had been set to false before.
		/// </summary>
		public bool AllColumnsLocked
		{
			get
			{
				return _allLocked;
			}
			set
			{
				_allLocked = value;
				_contextPopupEnabled = true;
				if (_allLocked)
				{
					_contextPopupEnabled = false;
				}
			}
		}

		/// <summary>
		/// Hides Control.Width with new, not override, so the back buffer is resized only when the
		/// width is set through this type; setting it through a Control reference changes the
		/// control without resizing _bitmap.
		/// </summary>
		public new int Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				if (_bitmap.Width != value)
				{
					_bitmap = new System.Drawing.Bitmap(value, _bitmap.Height);
				}
				base.Width = value;
			}
		}

		public new int Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				if (_bitmap.Height != value)
				{
					_bitmap = new System.Drawing.Bitmap(_bitmap.Width, value);
				}
				base.Height = value;
			}
		}

		public int HeaderHeight
		{
			get
			{
				return _headerHeight;
			}
		}

		public int RowHeight
		{
			get
			{
				return _rowHeight;
			}
		}

		/// <summary>
		/// The setter recomputes _rowHeight as the measured height of the sample string in _rowFont
		/// plus the adjusted value. For example, a measured 13.6 plus an adjusted 2 gives (int)15.6
		/// = 15 pixels.
		/// </summary>
		public int RowHeightAdjustment
		{
			get
			{
				return _rowHeightAdjustment;
			}
			set
			{
				_rowHeightAdjustment = value;
				Graphics g = this.CreateGraphics();
				_rowHeight = (int)(g.MeasureString("Wljpqgfy", _rowFont).Height + BaseGlobals.MultiAdjust(_rowHeightAdjustment));
				g.Dispose();
			}
		}

		public ContextMenu PopupMenu
		{
			get
			{
				return _popupMenu;
			}
			set
			{
				_popupMenu = value;
			}
		}

		public ContextMenu RowsPopupMenu
		{
			get
			{
				return _rowsPopupMenu;
			}
			set
			{
				_rowsPopupMenu = value;
			}
		}

		public Color HilightBackColor
		{
			get
			{
				return _hilightBackColor;
			}
			set
			{
				_hilightBackColor = value;
			}
		}

		public Color HilightForeColor
		{
			get
			{
				return _hilightForeColor;
			}
			set
			{
				_hilightForeColor = value;
			}
		}

		/// <summary>
		/// Created on first read with one white entry per row existing at that time. DrawColumns
		/// wraps its index, so a list shorter than the row count repeats; two entries, for example,
		/// give alternating stripes.
		/// </summary>
		public ArrayList RowBackColors
		{
			get
			{
				if (_rowBackColors == null)
				{
					_rowBackColors = new ArrayList();
					for (int i = 0; i < NumRows; i++)
					{
						_rowBackColors.Add(Color.White);
					}
				}
				return _rowBackColors;
			}
			set
			{
				_rowBackColors = value;
			}
		}

		public ArrayList RowForeColors
		{
			get
			{
				if (_rowForeColors == null)
				{
					_rowForeColors = new ArrayList();
					for (int i = 0; i < NumRows; i++)
					{
						_rowForeColors.Add(SystemColors.WindowText);
					}
				}
				return _rowForeColors;
			}
			set
			{
				_rowForeColors = value;
			}
		}

		public ArrayList DisabledRowBackColors
		{
			get
			{
				if (_disabledRowBackColors == null)
				{
					_disabledRowBackColors = new ArrayList();
					for (int i = 0; i < NumRows; i++)
					{
						_disabledRowBackColors.Add(SystemColors.ControlLight);
					}
				}
				return _disabledRowBackColors;
			}
			set
			{
				_disabledRowBackColors = value;
			}
		}

		public ArrayList DisabledRowForeColors
		{
			get
			{
				if (_disabledRowForeColors == null)
				{
					_disabledRowForeColors = new ArrayList();
					for (int i = 0; i < NumRows; i++)
					{
						_disabledRowForeColors.Add(SystemColors.GrayText);
					}
				}
				return _disabledRowForeColors;
			}
			set
			{
				_disabledRowForeColors = value;
			}
		}

		/// <summary>
		/// Goes through this class's Width and Height setters so the back buffer follows the new
		/// size before the control moves.
		/// </summary>
		public new System.Drawing.Rectangle Bounds
		{
			get
			{
				return base.Bounds;
			}
			set
			{
				this.Width = value.Width;
				this.Height = value.Height;
				this.Location = new Point(value.X, value.Y);
			}
		}

		/// <summary>
		/// Sets the index as given, with no range check, repaint or RowSelectedChange event;
		/// callers must Refresh themselves.
		/// </summary>
		public int RowSelected
		{
			get
			{
				return _rowSelected;
			}
			set
			{
				_rowSelected = value;
			}
		}

		/// <summary>
		/// A new font is only taken when the field is null or the size differs, so a font of the
		/// same size but a different style is ignored. DrawColumns sets _rowFont to null before
		/// assigning for exactly this reason.
		/// </summary>
		public Font RowFont
		{
			get
			{
				return _rowFont;
			}
			set
			{
				if (_rowFont == null || _rowFont.Size != value.Size)
				{
					_rowFont = value;
					Graphics g = this.CreateGraphics();
					_rowHeight = (int)(g.MeasureString("Wljpqgfy", _rowFont).Height + BaseGlobals.MultiAdjust(_rowHeightAdjustment));
					g.Dispose();
				}
			}
		}

		public bool Sortable
		{
			get
			{
				return _sortable;
			}
			set
			{
				_sortable = value;
			}
		}

		/// <summary>
		/// Same rule as RowFont. On a change, the header height becomes the truncated measured
		/// height plus MultiAdjust(2), and the scroll-arrow and resizer widths used by MouseClick
		/// and DrawHeader are recomputed.
		/// </summary>
		public Font TitleFont
		{
			get
			{
                return _titleFont;
			}
			set
			{
				if (_titleFont == null || _titleFont.Size != value.Size)
				{
					_titleFont = value;
                    Graphics g = this.CreateGraphics();
                    _headerHeight = (int)g.MeasureString("Wljpqgfy", _titleFont).Height + BaseGlobals.MultiAdjust(2);
                    _scrollArrowWidth = BaseGlobals.MultiAdjust(8);
                    _resizerWidth = BaseGlobals.MultiAdjust(2) + 2;
                    g.Dispose();
                }
            }
		}

		public int NumVisibleColumns
		{
			get
			{
				int numVisible = 0;
				if (_columns != null)
				{
					for (int i = 0; i < _columns.Length; i++)
					{
						if (_columns[i]._visible)
						{
							numVisible++;
						}
					}
				}
				return numVisible;
			}
		}

		/// <summary>
		/// Row count is the longest visible column's list. Hidden columns are ignored, and shorter
		/// columns are only padded with "" by PadColumnStrings when a sort runs.
		/// </summary>
		public int NumRows
		{
			get
			{
				int numRows = 0;
				if (_columns != null)
				{
					for (int i = 0; i < _columns.Length; i++)
					{
						if (_columns[i]._visible && _columns[i]._strings.Count > numRows)
						{
							numRows = _columns[i]._strings.Count;
						}
					}
				}
				return numRows;
			}
		}

		#endregion


		#region public methods


        /// <summary>
        /// Appends row[j] to column j for as many values as both the row and the columns allow.
        /// Extra values are dropped, and columns past the end of a short row get nothing, so list
        /// lengths can diverge. The back buffer is then rebuilt at the larger of the content height
        /// and the control height; for example, 20 rows of 14 pixels under a 16-pixel header gives
        /// 296.
        /// </summary>
        public void AddRow(string[] row)
        {

            if (_columns != null && row != null)
            {
                for (int j = 0; j < _columns.Length && j < row.Length; j++)
                {
                    _columns[j]._strings.Add(row[j]);
                }
            }

            int newHeight = NumRows * _rowHeight + _headerHeight;
            if (newHeight < Height)
            {
                newHeight = Height;
            }
            _bitmap = new System.Drawing.Bitmap(_bitmap.Width, newHeight);
        }

        /// <summary>
        /// Same as AddRow, but in variable-font mode it also appends the row's style name so
        /// _variableFonts stays parallel to the rows, and it disposes the old back buffer before
        /// replacing it.
        /// </summary>
        public void AddRow(string[] row, string variableFont)
        {

            if (_columns != null && row != null)
            {
                for (int j = 0; j < _columns.Length && j < row.Length; j++)
                {
                    _columns[j]._strings.Add(row[j]);
                }
                if (_hasVariableFont)
                {
                    _variableFonts.Add(variableFont);
                }
            }

            int newHeight = NumRows * _rowHeight + _headerHeight;
            if (newHeight < Height)
            {
                newHeight = Height;
            }
            int tempWidth = _bitmap.Width;
			_bitmap.Dispose();
			_bitmap = new System.Drawing.Bitmap(tempWidth, newHeight);
        }

        /// <summary>
        /// Removes the index from every column long enough to hold it, then clears the selection if
        /// it now points past the last row. When the list is scrolled down, the vertical offset
        /// moves one row back toward zero: with 14-pixel rows, -30 becomes -16, while -10 becomes 4
        /// and is clamped to 0.
        /// </summary>
        public void RemoveRow(int index)
        {
            if (NumRows > index)
            {
                for (int j = 0; j < _columns.Length; j++)
                {
                    if (_columns[j]._strings.Count > index)
                    {
                        _columns[j]._strings.RemoveAt(index);
                    }
                }
                if (_rowSelected >= NumRows)
                {
                    _rowSelected = -1;
                }
            }

            int newHeight = NumRows * _rowHeight + _headerHeight;
            if (newHeight < Height)
            {
                newHeight = Height;
            }
            if (_listviewYOffset < 0)
            {
                _listviewYOffset += _rowHeight;
                if (_listviewYOffset > 0)
                {
                    _listviewYOffset = 0;
                }
            }
            _bitmap = new System.Drawing.Bitmap(_bitmap.Width, newHeight);

            if (_hasVariableFont && _variableFonts != null)
            {
                _variableFonts.RemoveAt(index);
            }
        }

        /// <summary>
        /// Returns the cells at that index from every column that has one, hidden columns included,
        /// in column order. Returns null when the index is not below NumRows.
        /// </summary>
        public System.Collections.ArrayList GetRow(int index)
        {
            if (NumRows > index)
            {
                ArrayList newRow = new ArrayList();
                for (int j = 0; j < _columns.Length; j++)
                {
                    if (_columns[j]._strings.Count > index)
                    {
                        newRow.Add(_columns[j]._strings[index]);
                    }
                }

                return newRow;
            }
            return null;
        }

        /// <summary>
        /// Inserts only into columns whose list is already longer than the index, and falls back to
        /// AddRow when the list is empty. When the insert lands at or above the selected row, the
        /// selection moves down one so the same data stays selected.
        /// </summary>
        public void InsertRow(string[] row, int index)
        {
            bool reselect = false;
            if (_rowSelected >= 0)
            {
                reselect = false;
            }
			if (_columns != null && row != null)
            {
                if (NumRows > 0)
                {
                    for (int j = 0; j < _columns.Length && j < row.Length; j++)
                    {
                        if (_columns[j]._strings.Count > index)
                        {
                            _columns[j]._strings.Insert(index, row[j]);
                            if (index <= _rowSelected)
                            {
                                reselect = true;
                            }
                        }
                    }
                }
                else
                {
                    AddRow(row);
                }
            }
            if (reselect)
            {
                _rowSelected++;
            }
        }

        /// <summary>
        /// Grows the column array by one and puts the new column last. With null or empty Columns
        /// the result is a one-element array holding just the new column.
        /// </summary>
        public void AddColumn(ColumnStruct column)
        {
            int newLength = 0;
            ColumnStruct[] newColumns = new ColumnStruct[1];
            if (this.Columns != null)
            {
                newLength = this.Columns.Length;
                if (this.Columns.Length > 0)
                {
                    newLength++;
                    newColumns = this.Columns;
                }
                else
                {
                    newLength = 1;
                }
            }
            if (newLength <= 0)
            {
                newLength = 1;
            }
            _columns = new ColumnStruct[newLength];
            if (newColumns != null)
            {
                for (int i = 0; i < newColumns.Length && i < _columns.Length; i++)
                {
                    _columns[i] = newColumns[i];
                }
            }
            _columns[newLength - 1] = column;
        }

        /// <summary>
        ///  Clear out all the columns of data
        /// </summary>
        public void ClearAll()
        {
			// Keeps the columns, widths and visibility but empties every cell list, clears the
			// selection and scrolls back to the top; the back buffer keeps its size.
			RowSelected = -1;
			_listviewYOffset = 0;
            for (int j = 0; j < _columns.Length; j++)
            {
                _columns[j]._strings.Clear();
            }
			if (_hasVariableFont && _variableFonts != null)
			{
				_variableFonts.Clear();
			}
        }

        #endregion

        #region internal methods

        private void ListViewEnabledChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }

        #endregion

        #region event overrides

        /// <summary>
        /// Left empty because OnPaint fills the whole back buffer itself and copies it over the
        /// clip area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            ;  // deliberately do nothing to defeat flicker
        }


        /// <summary>
        /// Drawing order matters. DrawColumns clears the buffer, draws the scrolled columns and
        /// captures the first column's image; DrawLockedColumn then covers x 0 with that unscrolled
        /// image; DrawHeader draws the headers; and the dragged header and the locked header image
        /// are drawn last so they stay on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
			if (this.Enabled)
			{
				this.BackColor = SystemColors.Window;
			}
			else
			{
				this.BackColor = SystemColors.Control;
			}

			// If the horizontal offset is larger than the current total width (for example after
			// columns were hidden), it resets to 0 so some content is always in view.
			if (Math.Abs(_listviewXOffset) > GetListViewWidth())
			{
				_listviewXOffset = 0;
			}

			Graphics bitmapG = Graphics.FromImage(_bitmap);
			DrawColumns(bitmapG);
			DrawLockedColumn(bitmapG);
			DrawHeader(bitmapG);
			DrawDraggingHeader();
			if (_draggingHeader && _draggingHeaderBitmap != null)
			{
				bitmapG.DrawImage(_draggingHeaderBitmap, _headerLeftX, 0);
			}
			if (_firstColHeaderBitmap != null && _firstColHeaderBitmap.Width > 1)
			{
				bitmapG.DrawImage(_firstColHeaderBitmap, 0, 0);
			}
			// The locked-column and locked-header images are disposed after every paint;
			// DrawColumns and DrawHeader build them again on the next paint before they are used.
			if (_firstColumnBitmap != null)
			{
				_firstColumnBitmap.Dispose();
			}
			if (_firstColHeaderBitmap != null)
			{
				_firstColHeaderBitmap.Dispose();
			}
			bitmapG.DrawRectangle(new Pen(Color.Black), new Rectangle(0, 0, this.Width - 1,  this.Height - 1));
			// Only the clip rectangle is copied, at the same coordinates in both the buffer and
			// the screen.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			bitmapG.Dispose();
        }

        /// <summary>
        /// Saves the press point, takes focus, drops any leftover menus, and stores MouseClick's
        /// hit result in _lastClick, which OnMouseMove, OnMouseUp, DrawHeader and the popup
        /// handlers all read later.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            _lastMouseDownPt = new Point(e.X, e.Y);

            if (!this.Enabled)
            {
                return;
            }

            Focus();

            if (this.ContextMenu != null)
            {
                this.ContextMenu = null;
            }
            
            if (this.PopupMenu != null)
            {
                this.PopupMenu = null;
            }

            _lastClick = MouseClick(new Point(e.X, e.Y));

            if (_lastClick._type == ClickType.header )
            {
                if (_allLocked)
                {
                    return;
                }

                // bring up menu on right button down
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    // Marks the header as pressed; OnMouseMove turns this into a drag after 10
                    // pixels of movement, and DrawHeader paints the pressed color while it is set.
                    _headerMouseDown = true;

					_headerMouseX = e.X;
                    _headerLeftX = 0;
                    for (int i = 0; i < _lastClick._column; i++)
                    {
                        if (_columns[i]._visible)
                        {
							_headerLeftX += _columns[i]._width;
                        }
                    }
					// The left edge is the sum of the raw widths of the visible columns before
					// this one, passed once through MultiAdjust, plus the horizontal scroll. For
					// example, raw widths 50 and 60 with an offset of -20 give MultiAdjust(110) -
					// 20.
					_headerLeftX = BaseGlobals.MultiAdjust(_headerLeftX) + _listviewXOffset;
					_headerRightX = _headerLeftX + BaseGlobals.MultiAdjust(_columns[_lastClick._column]._width);
                    // How far into the header the press landed; OnMouseMove subtracts it from the
                    // pointer so the dragged header keeps the same grab point.
                    _headerClickXOffset = _headerMouseX - _headerLeftX;
					// The column's original span is kept in _lastClick so OnMouseUp can tell
					// whether the dragged header fully left it.
					_lastClick._columnLeftX = _headerLeftX;
					_lastClick._columnRightX = _headerRightX;

					// Press-and-hold opens the column popup only when FullFramework is false;
					// _clickHoldArgs keeps the press so ClickHoldTimerTick can place the menu
					// there and end the press.
					if (!BaseGlobals.FullFramework)
					{
						_clickHoldTimer.Enabled = true;
						_clickHoldArgs = e;
					}

                    Refresh();
                }
                else if (e.Button == System.Windows.Forms.MouseButtons.Right && this._contextPopupEnabled)
                {
                    // The popup is rebuilt on every right press so check marks match the current
                    // visibility and lock state. It is attached only while Show runs and removed
                    // again afterwards.
                    _popupMenu = new ContextMenu();
                    PopupContextMenu();
					this.ContextMenu = _popupMenu;
					this.ContextMenu.Show (this, new Point(e.X, e.Y));
					this.ContextMenu = null;
                }
            }
            else if (_lastClick._type == ClickType.resize)
            {
                // Sets the resize flag; while it stays set, OnMouseMove turns pointer movement
                // into a new width for this column.
                _columns[_lastClick._column]._resizePress = true;
                Refresh();
            }
            else if (_lastClick._type == ClickType.row)
            {
                // A row press saves the pointer and both scroll offsets as the anchor; OnMouseMove
                // measures drags from these stored values, not from the last move.
                _listviewMouseDown = true;
                _listviewMouseX = e.X;
                _listviewMouseY = e.Y;
                _prevListviewXOffset = _listviewXOffset;
                _prevListviewYOffset = _listviewYOffset;
                _selectedRowDownClick = -1;

                // Notes whether the content's right edge is already inside the control;
                // OnMouseMove then refuses to move the offset when dragging left.
                if (GetListViewWidth() + 1 + _listviewXOffset < this.Width)
                {
                    _rightSideVisible = true;
                }

                int prevRowSelected = _rowSelected;
                // Selection changes on the press itself. It is cleared when there are no rows, or
                // when every visible cell of the row is empty, since GetRowSelectedDetails skips
                // "" cells and returns an empty list.
                _rowSelected = _lastClick._row;

                if (this.NumRows < 1)
                {
                    _rowSelected = -1;
                }

                ArrayList rowDetails = GetRowSelectedDetails();
                if (rowDetails != null && rowDetails.Count == 0)
                {
                    _rowSelected = -1;
                }

				// DownClick is raised for every row press. RowSelectedChange is raised only when
				// the selection actually changes. A press on the row that was already selected is
				// saved in _selectedRowDownClick so OnMouseUp can raise SelectedRowClick.
				if (DownClick != null)
                {
                    DownClick(this, _lastClick._column, _rowSelected, rowDetails, e.Button);
                }

                if (prevRowSelected != _rowSelected)
                {
                    this.Refresh();

                    if (RowSelectedChange != null)
                    {
                        RowSelectedChange(this, _lastClick._column, _rowSelected, rowDetails, e.Button);
                    }
                }
                else
                {
                    // clicked on the already selected row, delay calling SelectedRowClick event until mouse up
                    _selectedRowDownClick = _rowSelected;
                }

				// A right press with a row menu shows it at the pointer and then calls OnMouseUp
				// directly, so the press and drag state is reset and the release logic runs once
				// the menu has closed.
				if (e.Button == MouseButtons.Right && this._rowsPopupMenu != null)
				{
					this.ContextMenu = _rowsPopupMenu;
					this.ContextMenu.Show (this, new Point(e.X, e.Y));
					this.ContextMenu = null;
                    this.OnMouseUp(e);
				}
            }
            else if (_lastClick._type == ClickType.scrollLeft)
            {
                // The left arrow moves the text back toward its start: the negative scroll
                // position grows by MultiAdjust(3) per step and is clamped at 0. For example, with
                // a step of 3, -5 becomes -2 and then 0.
                _columns[_lastClick._column]._lScrollPress = true;
                if (_columns[_lastClick._column]._scrollPosition < 0)
                {
                    int scrollPosition = _columns[_lastClick._column]._scrollPosition;
					scrollPosition += BaseGlobals.MultiAdjust(3);
                    if (scrollPosition > 0)
                    {
                        scrollPosition = 0;
                    }
                    _columns[_lastClick._column]._scrollPosition = scrollPosition;
                }
                Refresh();

                // The first step happens right away; the timer then repeats it every 100 ms until
                // OnMouseUp disables the timer.
                _scrollTimer.Interval = 100;
                _scrollTimer.Enabled = true;
            }
            else if (_lastClick._type == ClickType.scrollRight)
            {
                // The right arrow makes the scroll position more negative, so the clamp at 0 does
                // not stop it. It stops once the longest string fits, because DrawHeader then
                // clears _rScrollPress and ScrollTimerTick skips the column.
                _columns[_lastClick._column]._rScrollPress = true;

                int scrollPosition = _columns[_lastClick._column]._scrollPosition;
				scrollPosition -= BaseGlobals.MultiAdjust(3);
                if (scrollPosition > 0)
                {
                    scrollPosition = 0;
                }
                _columns[_lastClick._column]._scrollPosition = scrollPosition;
                Refresh();

                _scrollTimer.Interval = 100;
                _scrollTimer.Enabled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Point pt = new Point(e.X, e.Y);

            if (!this.Enabled)
            {
                return;
            }

            // handle dragging/sorting header column
            if (_headerMouseDown && !_allLocked)
            {
                // The first column's header starts a drag only when moved more than 10 pixels to
                // the right and only while it is not locked; other headers need 10 pixels in
                // either direction.
                if (_lastClick._column == 0)
                {
                    // dragging first column header requires additional threshold to keep from
                    // inadvertantly messing up the locked first column just by clicking a little bit
                    if (e.X > _headerMouseX + 10 && !_draggingHeader && !FirstColumnLocked)
                    {
                        _draggingHeader = true;
                    }
                }
				else if (e.X >= _headerMouseX + 10 || e.X <= _headerMouseX - 10)
                {
                    if (!_draggingHeader)
                    {
                        _draggingHeader = true;
                    }
                }

                // With the first column locked and only two columns visible, the other column has
                // nowhere to go, so no drag starts.
                if (_draggingHeader && this.NumVisibleColumns == 2 && FirstColumnLocked)
                {
                    _draggingHeader = false;
                }

                if (_draggingHeader)
                {
                    // The floating header keeps its width and follows the pointer, less the grab
                    // offset saved at the press.
                    int width = _headerRightX - _headerLeftX;
                    _headerLeftX = e.X - _headerClickXOffset;
                    _headerRightX = _headerLeftX + width;
                    Refresh();
                }
            }

            // handle dragging list up/down/left/right
            if (_listviewMouseDown)
            {
                // Total content width: the raw widths of the visible columns, summed and then
                // passed through MultiAdjust.
                int viewWidth = 0;
                for (int i = 0; i < _columns.Length; i++)
                {
                    if (_columns[i]._visible)
                    {
                        viewWidth += _columns[i]._width;
                    }
                }
                viewWidth = BaseGlobals.MultiAdjust(viewWidth);

                int prevListviewXOffset = _listviewXOffset;
                int prevListviewYOffset = _listviewYOffset;

                // handle left/right
                int xDelta = e.X - _listviewMouseX;
                // handle up/down
                int yDelta = e.Y - _listviewMouseY;

				// use a little threshold instead of tiny movements
				if ((xDelta > 10 || yDelta > 10 || xDelta < -10 || yDelta < -10) || _dragging)
                {
                    // Movement must pass 10 pixels in some direction before the list scrolls.
                    // After that, _dragging stays set for the rest of the press, and OnMouseUp
                    // then skips the row-click logic.
                    _dragging = true;
                    bool limit = false;

                    // When the content fits or the drag would pull its right edge inside the
                    // control, a leftward drag pins the right edge 5 pixels inside. For example,
                    // with width 200, content 300, start offset -90 and delta -20: 300-110+5 = 195
                    // <= 200, so the offset becomes 200-300-5 = -105. If the right side was
                    // already visible at the press, the offset stays where it is.
                    if (viewWidth <= this.Width || viewWidth + (_prevListviewXOffset + xDelta + 5) <= this.Width)
                    {
                        if (xDelta < 0)
                        {
                            if (!_rightSideVisible)
                            {
                                _listviewXOffset = this.Width - viewWidth - 5;
                            }
                            limit = true;
                        }
                    }
                    // Dragging left also stops once the content would move more than its own width
                    // minus 10 pixels out of view.
                    if (xDelta < 0 && _prevListviewXOffset + xDelta < 0 - viewWidth + 10)
                    {
                        limit = true;
                    }

                    if (!limit)
                    {
                        _listviewXOffset = _prevListviewXOffset + xDelta;
                    }

                    // don't move right past start
                    if (_listviewXOffset > 0)
                    {
                        _listviewXOffset = 0;
                    }

                    // Dragging up never lifts the content's bottom above the control's bottom. For
                    // example, with content 400 high, control 300, start offset -80 and delta -50:
                    // 400-130 < 300, so the delta becomes 300-400+80 = -20 and the offset becomes
                    // -100.
                    if (yDelta < 0 && (this.GetListViewHeight() + (_prevListviewYOffset + yDelta) < this.Height))
                    {
                        yDelta = this.Height - this.GetListViewHeight() - _prevListviewYOffset;
                    }

                    _listviewYOffset = _prevListviewYOffset + yDelta;

                    // don't move down past start
                    if (_listviewYOffset > 0)
                    {
                        _listviewYOffset = 0;
                    }

					if (prevListviewXOffset != _listviewXOffset || prevListviewYOffset != _listviewYOffset)
                    {
                        Refresh();
                    }
                }
            }
            else
            {
                // convert x and y to within-view coordinates
                pt.X = pt.X - _listviewXOffset;
                pt.Y = pt.Y - _listviewYOffset;
            }
        
            // check for changing column widths (resizing) using offset coordinates
            for (int i = 0; i < _columns.Length; i++)
            {
                // Outside a list drag, pt has been moved into content coordinates by subtracting
                // both offsets; during a list drag it stays in screen coordinates.
                if (_columns[i]._visible)
                {
                    if (_columns[i]._resizePress && this.Enabled)
                    {
                        // The locked first column is drawn without horizontal scroll, so its
                        // resize is measured in screen coordinates. Offsets are added back, and
                        // moves within MultiAdjust(5) of the right edge are ignored.
                        if (i == 0 && FirstColumnLocked)
                        {
                            if (pt.X >= this.Width - BaseGlobals.MultiAdjust(5))
                            {
                                break;
                            }
                            else
                            {
                                pt.X += _listviewXOffset;
                                pt.Y += _listviewYOffset;
                            }
                        }

                        // Left edge of column i in raw units, summed over the visible columns
                        // before it and then adjusted.
                        int totalOffset = 0;
                        for (int j = 0; j < i; j++)
                        {
                            if (_columns[j]._visible)
                            {
                                totalOffset += _columns[j]._width;
                            }
                        }

                        int largestStringLength = LargestStringLength(_columns[i]._strings, _rowFont);
                        totalOffset = BaseGlobals.MultiAdjust(totalOffset);
                        // firstColOffsetX is the left limit for resizing other columns:
                        // MultiAdjust(2) normally, or the locked column's adjusted width plus 3
                        // raw units when it is locked, so a resize cannot reach under it.
                        int firstColOffsetX = BaseGlobals.MultiAdjust(2);
                        if (FirstColumnLocked)
                        {
                            firstColOffsetX = BaseGlobals.MultiAdjust(_columns[0]._width + 3);
                        }
                        if (i == 0 || (pt.X > totalOffset && e.X > firstColOffsetX))
                        {
                            // The pixel distance from the column's left edge is converted back to
                            // raw width by dividing by ZoomFactor times DpiFactor, rounded, then
                            // increased by one. With both factors at 1, a pointer 73 pixels past
                            // the edge gives 73 + 1 = 74. Widths of 5 or less are rejected.
                            int newVal = (int)(((float)(pt.X - totalOffset) / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)) + 0.5);
                            newVal++;   // for rounding
                            if (newVal > 5)
                            {
                                // When the column is scrolled and shrinking, the scroll position
                                // is set to the adjusted current width minus the longest string.
                                // For example, width 50, longest 80 and scroll -40 give 50+40 >=
                                // 80, so the scroll becomes -30.
                                if (_columns[i]._scrollPosition < 0)
                                {
                                    // if scrolled inside a column and allowing the column to shrink, make a little room
									if (BaseGlobals.MultiAdjust(_columns[i]._width) - _columns[i]._scrollPosition >= largestStringLength)
                                    {
		    							_columns[i]._scrollPosition = BaseGlobals.MultiAdjust(_columns[i]._width) - largestStringLength;
                                    }
                                }

                                _columns[i]._width = newVal;
                                Refresh();
                                return;
                            }
                        }
                        else if (e.X < firstColOffsetX)
                        {
                            // A pointer to the left of the limit sets the width from the limit
                            // itself, so the column shrinks no further than firstColOffsetX.
                            int newVal = (int)(((float)(firstColOffsetX - totalOffset) / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)) + 0.5);
                            newVal++;   // for rounding
                            if (newVal > 5)
                            {
                                if (_columns[i]._scrollPosition < 0)
                                {
                                    // if scrolled inside a column and allowing the column to shrink, make a little room
									if (BaseGlobals.MultiAdjust(_columns[i]._width) - _columns[i]._scrollPosition >= largestStringLength)
                                    {
		    							_columns[i]._scrollPosition = BaseGlobals.MultiAdjust(_columns[i]._width) - largestStringLength;
                                    }
                                }
                                _columns[i]._width = newVal;
                                Refresh();
                                return;
                            }
                        }
                    }
                }
            }
        }
        
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Release always ends header presses, list presses and arrow repeats, even while the
            // control is disabled.
            _headerMouseDown = false;
            _listviewMouseDown = false;
            _rightSideVisible = false;
            _listviewMouseX = 0;
            _listviewMouseY = 0;
            _scrollTimer.Enabled = false;

			CALDAVIOBaseListView.ClickStruct newClick;
            int newColumnIndex;

			if (!this.Enabled)
			{
				_dragging = false;
				return;
			}

            // A header press that never became a drag is a sort request, but only if the release
            // is still on the same sortable header and inside the control.
            if (_lastClick._type == ClickType.header && !_draggingHeader)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    newClick = MouseClick(new Point(e.X, e.Y));
                    if (newClick._column == _lastClick._column && newClick._type == ClickType.header && e.X > 0 && e.Y > 0 && _columns[newClick._column]._sortable)
                    {
                        SortByColumn(newClick._column);

						// see if row selected is visible after sort, if not adjust offset to show the row selected
						if (RowSelected >= 0)
                        {
                            // Bottom of the selected row in list-area coordinates. For example,
                            // with 14-pixel rows, row 20, offset 0, control height 200 and header
                            // 16: 294 > 184, so the offset becomes 184-294 = -110 and the row's
                            // bottom sits at the bottom edge.
                            int listViewSelectedRowY = (RowSelected + 1) * this.RowHeight + _listviewYOffset;
                            int listViewHeight = this.Height - this._headerHeight;  // calc the listview height based on datarows only
                            if (listViewSelectedRowY > listViewHeight)
                            {
                                // scroll the list view to show the selected row
                                _listviewYOffset = listViewHeight - listViewSelectedRowY + _listviewYOffset;
                                this.Refresh();
                            }
                            else if (listViewSelectedRowY < this._rowHeight)
                            {
                                // When the selected row is above the visible area, the offset is
                                // raised so the row's bottom lands one row below the header, which
                                // shows the whole row.
                                _listviewYOffset = _listviewYOffset - listViewSelectedRowY + this._rowHeight;
                                this.Refresh();
                            }
                        }
					}
				}
			}


			newColumnIndex = -1;
            if (this._draggingHeader)
            {
                // A new position is computed only when the dragged header has fully left its
                // original span. Otherwise newColumnIndex stays -1, and ReindexColumn ignores it.
                if (this._headerLeftX > _lastClick._columnRightX || this._headerRightX < _lastClick._columnLeftX)
                {
                    newColumnIndex = this.GetNewDraggedColumnIndex();
                }
                if (newColumnIndex != _lastClick._column)
                {
                    ReindexColumn(_lastClick._column, newColumnIndex);
                }
                this._draggingHeader = false;
                _headerClickXOffset = 0;
                _headerLeftX = 0;
                _headerMouseX = 0;
                _headerRightX = 0;
            }

            // A finished row click counts only when the list was not dragged and the column under
            // the press is selectable. Selection is set again from the press row and cleared if
            // the row has no non-empty visible cells.
            if (!_dragging && _lastClick._type == ClickType.row && this._columns[_lastClick._column]._selectable)
            {
                int prevRowSelected = _rowSelected;
                _rowSelected = _lastClick._row;
                ArrayList rowDetails = GetRowSelectedDetails();
                if (rowDetails == null || rowDetails.Count == 0)
                {
                    _rowSelected = -1;
                }

				// SelectedRowClick requires three things: the press landed on the row that was
				// already selected, the selection did not change on press, and it still holds on
				// release.
				if (prevRowSelected == _selectedRowDownClick && _selectedRowDownClick == _rowSelected && _rowSelected >= 0)
                {
                    // clicked same row as mouse down event, call SelectedRowClick
                    if (SelectedRowClick != null)
                    {
                        SelectedRowClick(this, _lastClick._column, _rowSelected, rowDetails, e.Button);
                    }
                }
            }

            // Only the first pressed flag found is cleared, because a single press sets at most
            // one of the arrow or resize flags on one column.
            _dragging = false;
            for (int i = 0; i < _columns.Length; i++)
            {
                if (_columns[i]._visible)
                {
                    if (_columns[i]._lScrollPress)
                    {
                        _columns[i]._lScrollPress = false;
                        break;
                    }
                    else if (_columns[i]._rScrollPress)
                    {
                        _columns[i]._rScrollPress = false;
                        break;
                    }
                    else if (_columns[i]._resizePress)
                    {
                        _columns[i]._resizePress = false;
                        break;
                    }
                }
            }

            this.Refresh();
        }

		/// <summary>
		/// Hit test. x is converted to content coordinates and the visible columns are walked,
		/// adding their adjusted widths until one contains x; the locked first column is tested
		/// with screen x instead. A point past the last column returns column -1 and type
		/// undefined.
		/// </summary>
		private CALDAVIOBaseListView.ClickStruct MouseClick(Point pt)
		{
            ColumnStruct column = new ColumnStruct();

            ClickStruct cs = new ClickStruct(pt);

            int xPos = pt.X - _listviewXOffset;
            int yPos = pt.Y - _listviewYOffset;
            int columnClick = xPos;
            int columnOffset = 0;
            int columnRight = 0;

			int totalOffset = 0;
            for (int i = 0; i < _columns.Length; i++)
            {
                if (_columns[i]._visible)
                {
                    columnOffset = BaseGlobals.MultiAdjust(_columns[i]._width);
                    columnRight += columnOffset;
                    // The locked first column is drawn at x 0 no matter how far the list is
                    // scrolled, so it takes any screen x within its width. columnClick then holds
                    // screen x, which the resize test below uses.
                    if (i == 0 && FirstColumnLocked && pt.X <= columnOffset)
                    {
                        columnClick = pt.X;
                        cs._column = i;
						column = _columns[i];
						break;
                    }
                    if (xPos <= columnRight)
                    {
                        cs._column = i;
						column = _columns[i];
						break;
                    }
					totalOffset += columnOffset;
                }
            }

            if (cs._column > -1)
            {
                // In the header band the type defaults to header. A scrolled, scrollable column
                // first claims the leftmost _scrollArrowWidth pixels as the left arrow.
                if (column._hasHeader && pt.Y < _headerHeight)
                {
                    // click was in the header
                    cs._type = ClickType.header;
                    // left scroll arrow
                    if (column._scrollable && column._scrollPosition < 0)
                    {
						if (xPos <= totalOffset + _scrollArrowWidth)
                        {
                            cs._type = ClickType.scrollLeft;
                        }
                    }
                    int largestStringLength = LargestStringLength(column._strings, _rowFont);
                    int scrollPosition = column._scrollPosition;
                    if (cs._type == ClickType.header)
                    {
                        // width of resizer area for column resizing at the end of each column
                        int resizeOffsetWidth = 0;
                        if (column._resizable)
                        {
                            resizeOffsetWidth = _resizerWidth;
                        }

                        // right scroll arrow
                        int rightArrowOffsetX = totalOffset + columnOffset - _scrollArrowWidth - resizeOffsetWidth;
                        // The right end of a header is laid out as [right arrow][resizer]. For a
                        // column at 0 with width 100, arrow 8 and resizer 4, the arrow covers 88
                        // to 96 and the resizer 96 to 100.
                        if (column._resizable)
                        {
                            // The first test handles screen-x clicks such as the locked column,
                            // and the second handles content-x clicks; either marks a resize.
                            if (columnClick == pt.X && 
                                columnClick > rightArrowOffsetX + _scrollArrowWidth && 
                                columnClick <= rightArrowOffsetX + _scrollArrowWidth + resizeOffsetWidth)
                            {
                                cs._type = ClickType.resize;
                            }
                            else if (xPos > rightArrowOffsetX + _scrollArrowWidth && 
                                     xPos <= rightArrowOffsetX + _scrollArrowWidth + resizeOffsetWidth)
                            {
                                cs._type = ClickType.resize;
                            }
                        }
						// The right arrow is tested last, so it wins over resize, and only while
						// the longest string still overflows the column.
						if (largestStringLength + scrollPosition > columnOffset &&
                            column._scrollable &&
							xPos > rightArrowOffsetX && xPos <= rightArrowOffsetX + _scrollArrowWidth)
                        {
                            cs._type = ClickType.scrollRight;
                        }
                    }
                }
                else
                {
                    // must be a content row
                    int yOffset = 0;
                    if (column._hasHeader)
                    {
                        yOffset += _headerHeight;
                    }
		            // Below the header, rows are found by stepping down one row height at a time
		            // until yPos falls inside. The row index can pass the end of the data, so
		            // callers compare it with NumRows. A row height of 0 skips the loop and leaves
		            // the type undefined.
		            for (int i = 0; _rowHeight > 0; i++)
                    {
                        yOffset += _rowHeight;
                        if (yPos <= yOffset)
                        {
                            cs._type = ClickType.row;
                            cs._row = i;
                            break;
                        }
                    }
                }
            }

            return cs;
        }
        
		#endregion



		#region keyboard processing

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Page Up, plus, numeric-pad Add and period move the selection up one row; the next
			// block maps Page Down, comma, minus and Subtract to down. Each change repaints and
			// raises RowSelectedChange with the last clicked column and a left button.
			if (e.KeyCode == Keys.Prior || e.KeyValue == (int)Keys.Oemplus || e.KeyValue == (int)Keys.Add || e.KeyValue == (int)Keys.OemPeriod)
			{
				if (_rowSelected - 1 >= 0)
				{
					_rowSelected--;
					Refresh();
					if (RowSelectedChange != null)
					{
						RowSelectedChange(this, _lastClick._column, _rowSelected, GetRowSelectedDetails(), MouseButtons.Left);
					}
				}
			}
			if (e.KeyCode == Keys.Next || e.KeyValue == (int)Keys.Oemcomma || e.KeyValue == (int)Keys.OemMinus || e.KeyValue == (int)Keys.Subtract)
			{
				if (_rowSelected + 1 < NumRows)
				{
					_rowSelected++;
					Refresh();
					if (RowSelectedChange != null)
					{
						RowSelectedChange(this, _lastClick._column, _rowSelected, GetRowSelectedDetails(), MouseButtons.Left);
					}
				}
			}

			if (e.KeyCode == Keys.Home)
			{
				if (_rowSelected != 0 && NumRows > 0)
				{
					_rowSelected = 0;
					Refresh();
					if (RowSelectedChange != null)
					{
						RowSelectedChange(this, _lastClick._column, _rowSelected, GetRowSelectedDetails(), MouseButtons.Left);
					}
				}
			}

			if (e.KeyCode == Keys.End)
			{
				// With no rows, NumRows - 1 is -1, so End clears any selection and still raises
				// the event.
				if (_rowSelected != NumRows - 1)
				{
					_rowSelected = NumRows - 1;
					Refresh();
					if (RowSelectedChange != null)
					{
						RowSelectedChange(this, _lastClick._column, _rowSelected, GetRowSelectedDetails(), MouseButtons.Left);
					}
				}
			}

			// see if row selected is visible, if not adjust offset to show the row selected
			if (RowSelected >= 0)
            {
                // Same scroll-into-view arithmetic as after a sort in OnMouseUp, so keyboard moves
                // keep the selected row visible.
                int listViewSelectedRowY = (RowSelected + 1) * this.RowHeight + _listviewYOffset;
                int listViewHeight = this.Height - this._headerHeight;  // calc the listview height based on datarows only
                if (listViewSelectedRowY > listViewHeight)
                {
                    // scroll the list view to show the selected row
                    _listviewYOffset = listViewHeight - listViewSelectedRowY + _listviewYOffset;
                    this.Refresh();
                }
                else if (listViewSelectedRowY < this._rowHeight)
                {
                    _listviewYOffset = _listviewYOffset - listViewSelectedRowY + this._rowHeight;
                    this.Refresh();
                }
            }
            base.OnKeyDown(e);
		}

		#endregion




		#region internal methods

		/// <summary>
		/// Only visible columns are read, and empty strings are skipped, so the list can be shorter
		/// than the visible column count and its positions need not match columns. Returns null
		/// when no valid row is selected.
		/// </summary>
		private ArrayList GetRowSelectedDetails()
		{
			if (_rowSelected >= 0 && _rowSelected < NumRows)
			{
				ArrayList details = new ArrayList();

				for (int i = 0; i < _columns.Length; i++)
				{
					if (_columns[i]._visible)
					{
						string detail = "";
						if (_columns[i]._strings.Count > _rowSelected)
						{
							detail = (string)_columns[i]._strings[_rowSelected];
						}
						if (detail != "")
						{
							details.Add(detail);
						}
					}
				}

				return details;
			}

			return null;
		}

		private void InputKeyPress(Object sender, KeyPressEventArgs e)
		{
			// Every key goes to the numeric input first. Enter then reports the selected field's
			// integer and float values through NumInputBoxChanged, or hides the input when the
			// field index is past its values.
			_numInput.InputKeyPress(e);

			if (e.KeyChar == (char)13 && _numInput.Visible && _numInput.FieldSelected >= 0)
			{
				int field = _numInput.FieldSelected;
				if (_numInput.FieldValues.Length > field)
				{
					if (this.NumInputBoxChanged != null)
					{
						this.NumInputBoxChanged(field, _numInput.FieldValues[field], _numInput.FieldFloatValues[field]);
					}
				}
				else
				{
					_numInput.Visible = false;
				}
			}
		}

		/// <summary>
		/// Draws each visible column's header left to right at its content x plus the horizontal
		/// offset. When locked, the first header is drawn instead into its own bitmap at x 0, which
		/// OnPaint places over the scrolled headers.
		/// </summary>
		private void DrawHeader(Graphics g)
		{
            if (_columns == null)
            {
                return;
            }

            Color fontColor = SystemColors.ControlText;
            if (!Enabled)
            {
                fontColor = SystemColors.GrayText;
            }
			int totalOffset = 0;   
            int arrowXOffset = BaseGlobals.MultiAdjust(2);
            int arrowHalfHeight = BaseGlobals.MultiAdjust(3);
			int arrowHeight = BaseGlobals.MultiAdjust(4);
			int arrowEnd = BaseGlobals.MultiAdjust(5);
			int arrowTip = BaseGlobals.MultiAdjust(6);
			int arrowThickness = BaseGlobals.MultiAdjust(7);
			int scrollWidth = BaseGlobals.MultiAdjust(8);
			int scrollXOffset = BaseGlobals.MultiAdjust(9);
			double resizerXOffset = BaseGlobals.MultiAdjust(0.4f);   //offset points from left/right client area
			double resizerYOffset = BaseGlobals.MultiAdjust(0.7f);
			SizeF stringSize = g.MeasureString("lgypqWGM", _titleFont);

            // header section
            for (int i = 0; i < _columns.Length; i++)
            {
                if (_columns[i]._visible)
                {
                    string displayString = "";
                    int maxStringLength = LargestStringLength(_columns[i]._strings, _rowFont);
					int columnOffset = BaseGlobals.MultiAdjust(_columns[i]._width);
                    int firstCharXOffset = 0;
                    int lastCharXOffset = 0;
                    int arrowLength = BaseGlobals.MultiAdjust(3);
                    int scrollX = _columns[i]._scrollPosition;
                    int resizerX = 0;
                    int startX = totalOffset;
                    int endX = totalOffset + columnOffset;
                    int textWidth = endX - startX;
                    int stringWidth = 0;
                    int baseLineY = 1;
                    bool hasScroll = false;
					Point[] leftArrow = new Point[3];
					Point[] rightArrow = new Point[3];
					Brush arrowBrush = new SolidBrush(Color.Black);
							
					Color backColor = Color.White;
					Graphics bitmapG = null;
					bool locked = false;

					// draw lock section of header into its own bitmap
					if (i == 0)
					{
						// The locked header bitmap is created new on each paint and is one pixel
						// taller than the header so its bottom border fits.
						if (this.FirstColumnLocked)
						{
							_firstColHeaderBitmap = new System.Drawing.Bitmap(columnOffset, _headerHeight + 1);
							bitmapG = Graphics.FromImage(_firstColHeaderBitmap);
							locked = true;
						}
						else if (_firstColHeaderBitmap != null)
						{
							_firstColHeaderBitmap.Dispose();
							_firstColHeaderBitmap = null;
						}
					}

					// draw header
					if (!hasScroll && _columns[i]._hasHeader)
                    {
                        // stringWidth includes one extra pixel so a title exactly as wide as the
                        // space counts as too long and is shortened below.
                        displayString = _columns[i]._title;
                        if (displayString != null && displayString.Length > 0)
                        {
                            stringSize = g.MeasureString(displayString, _titleFont);
                            stringWidth = (int)stringSize.Width + 1;
                        }
                        // The resizer strip is cut from the right side of the text area, and only
                        // while the column is resizable and the control is enabled.
                        if (_columns[i]._resizable && this.Enabled)
                        {
                            resizerX = _resizerWidth;
                            endX -= resizerX;
						}
						Color headerBackColor = SystemColors.Control;

                        // Arrow space is taken from the left when the text is scrolled and from
                        // the right while the longest cell still overflows; endX and startX shrink
                        // by that much so the title stays between the arrows.
                        if (_columns[i]._scrollable && this.Enabled)
                        {
                            if (scrollX < 0)
                            {
                                firstCharXOffset = scrollWidth;
                                startX += firstCharXOffset;
                            }
                            if (maxStringLength + scrollX > columnOffset)
                            {
                                lastCharXOffset = scrollWidth;
                                endX -= lastCharXOffset;
                            }
                            // Arrows are centered on half the header height, rounded; a 17-pixel
                            // header gives a center line at 9.
                            int halfHeight = (int)((_headerHeight / 2.0) + 0.5);
                            int arrowTopOffsetY = halfHeight - arrowHalfHeight;
                            int arrowBottomOffsetY = halfHeight + arrowHalfHeight;

							// The locked header bitmap starts at x 0, so its arrows leave out the
							// horizontal offset; unlocked headers add it.
							if (locked)
							{
								leftArrow = new Point[]
									{
										new Point(totalOffset + arrowXOffset, halfHeight), 
										new Point(totalOffset + arrowXOffset + arrowLength, arrowTopOffsetY), 
										new Point(totalOffset + arrowXOffset + arrowLength, arrowBottomOffsetY)
									};
								rightArrow = new Point[]
									{
										new Point(endX + arrowXOffset + arrowLength, halfHeight), 
										new Point(endX + arrowXOffset, arrowTopOffsetY), 
										new Point(endX + arrowXOffset, arrowBottomOffsetY)
									};
							}
							else
							{
								leftArrow = new Point[]
									{
										new Point(totalOffset + arrowXOffset + _listviewXOffset, halfHeight), 
										new Point(totalOffset + arrowXOffset + arrowLength + _listviewXOffset, arrowTopOffsetY), 
										new Point(totalOffset + arrowXOffset + arrowLength + _listviewXOffset, arrowBottomOffsetY)
									};
								rightArrow = new Point[]
									{
										new Point(endX + arrowXOffset + arrowLength + _listviewXOffset, halfHeight), 
										new Point(endX + arrowXOffset + _listviewXOffset, arrowTopOffsetY), 
										new Point(endX + arrowXOffset + _listviewXOffset, arrowBottomOffsetY)
									};
							}
						}

						// A pressed header gets a fixed RGB color, and ControlDark while it is
						// being dragged.
						if (i == _lastClick._column && _lastClick._type == ClickType.header && _headerMouseDown)
						{
							headerBackColor = Color.FromArgb(255, 227, 145);
							if (_draggingHeader)
							{
								headerBackColor = SystemColors.ControlDark;
							}
						}
						if (locked)
						{
							bitmapG.FillRectangle(new SolidBrush(headerBackColor), new Rectangle(0, 0, columnOffset, _headerHeight));
						}
						else
						{
							g.FillRectangle(new SolidBrush(headerBackColor), new Rectangle(totalOffset + _listviewXOffset, 0, columnOffset, _headerHeight));
						}
						baseLineY += _headerHeight;    // move display line down

						if (!locked)
						{
							g.DrawRectangle(new Pen(fontColor), new Rectangle(totalOffset + _listviewXOffset, 0, columnOffset, _headerHeight));
						}

						Pen scrollPen = new Pen(fontColor);
                        arrowBrush = new SolidBrush(fontColor);
                        
                        // left scroll arrow
                        if (firstCharXOffset > 0 && columnOffset > firstCharXOffset + resizerX && this.Enabled)
                        {
                            // A pressed left arrow is drawn as a white arrow on a black box. When
                            // there is no room for the arrow, its press flag is cleared, which
                            // also stops ScrollTimerTick for this column.
                            if (_columns[i]._lScrollPress)
                            {
                                scrollPen = new Pen(Color.White);
                                arrowBrush = new SolidBrush(Color.White);
								if (locked)
								{
									bitmapG.FillRectangle(new SolidBrush(Color.Black), new Rectangle(0, 0, firstCharXOffset, _headerHeight));
								}
								else
								{
									g.FillRectangle(new SolidBrush(Color.Black), new Rectangle(totalOffset + _listviewXOffset, 0, firstCharXOffset, _headerHeight));
								}
                            }
							if (locked)
							{
								bitmapG.DrawPolygon(scrollPen, leftArrow);
								bitmapG.FillPolygon(arrowBrush, leftArrow);
							}
							else
							{
								g.DrawPolygon(scrollPen, leftArrow);
								g.FillPolygon(arrowBrush, leftArrow);
							}
                        }
                        else
                        {
                            _columns[i]._lScrollPress = false;
                        }

                        // right scroll arrow
                        if (lastCharXOffset > 0 && columnOffset > firstCharXOffset + lastCharXOffset + resizerX && this.Enabled)
                        {
                            // Clearing _rScrollPress when the arrow is not drawn is what stops a
                            // held right arrow once the text fits.
                            scrollPen = new Pen(Color.Black);
                            arrowBrush = new SolidBrush(Color.Black);
                            if (_columns[i]._rScrollPress && this.Enabled)
                            {
                                scrollPen = new Pen(Color.White);
                                arrowBrush = new SolidBrush(Color.White);
								if (locked)
								{
									bitmapG.FillRectangle(new SolidBrush(Color.Black), new Rectangle(endX, 0, lastCharXOffset, _headerHeight));
								}
								else
								{
									g.FillRectangle(new SolidBrush(Color.Black), new Rectangle(endX, 0, lastCharXOffset, _headerHeight));
								}
                            }
							if (locked)
							{
								bitmapG.DrawPolygon(scrollPen, rightArrow);
								bitmapG.FillPolygon(arrowBrush, rightArrow);
							}
							else
							{
								g.DrawPolygon(scrollPen, rightArrow);
								g.FillPolygon(arrowBrush, rightArrow);
							}
                        }
                        else
                        {
                            _columns[i]._rScrollPress = false;
                        }

                        // resizer
                        if (resizerX > 0)
                        {
                            // The resizer strip is white normally and a fixed light RGB color
                            // while pressed.
                            Color resizerColor = Color.White;
							if (_columns[i]._resizePress)
							{
								resizerColor = Color.FromArgb(128, 255, 255);
							}
							if (locked)
							{
								bitmapG.FillRectangle(new SolidBrush(resizerColor), new Rectangle(endX + lastCharXOffset, 0, resizerX, _headerHeight - 1));
								scrollPen = new Pen(fontColor);
								bitmapG.DrawLine(scrollPen, endX + lastCharXOffset, 0, endX + lastCharXOffset, _headerHeight);
							}
							else
							{
								g.FillRectangle(new SolidBrush(resizerColor), new Rectangle(endX + lastCharXOffset + _listviewXOffset, 0, resizerX, _headerHeight - 1));
								scrollPen = new Pen(fontColor);
								g.DrawLine(scrollPen, endX + lastCharXOffset + _listviewXOffset, 0, endX + lastCharXOffset + _listviewXOffset, _headerHeight);
							}
                        }

                        // finally draw the string
                        textWidth = endX - startX;
						// shorten title string and add ... if it's too long
						if (stringWidth >= textWidth)
						{
							// Shortening starts from "..." and inserts title characters one at a
							// time before the dots, keeping the last version that still fits. A
							// title that fits nowhere ends as "...".
							displayString = "...";
							for (int j = 0; j < _columns[i]._title.Length; j++)
							{
								string ch = "";
								ch += _columns[i]._title[j].ToString();
								string lastValue = displayString;
								displayString = displayString.Insert(j, ch);
								stringWidth = (int)g.MeasureString(displayString, _titleFont).Width;
								if (stringWidth >= textWidth)
								{
									displayString = lastValue;
									break;
								}
							}
						}

						stringSize = g.MeasureString(displayString, _titleFont);
                        stringWidth = (int)stringSize.Width;
						// The title is centered in the space between the arrows and the resizer;
						// if even the shortened text is wider than that space, it is not drawn.
						int leftX = (int)(((float)textWidth - (float)stringWidth) / 2.0);
						if (leftX < 0) 
						{ 
							leftX = 0; 
						}
						if (stringWidth <= textWidth)
						{
                            // col1cor moves text one pixel right when FullFramework is false;
                            // DrawColumns and DrawDraggingHeader use the same shift.
                            int col1cor = 0;
                            if (!BaseGlobals.FullFramework)
                            {
                                col1cor = 1;
                            }
                            if (locked)
                            {
                                bitmapG.DrawString(displayString, _titleFont, new SolidBrush(fontColor),
								    leftX + col1cor, 1);
                            }
                            else
                            {
                                g.DrawString(displayString, _titleFont, new SolidBrush(fontColor),
                                    startX + leftX + col1cor + _listviewXOffset, 1);
                            }
						}
					}
					if (locked)
					{
						bitmapG.DrawRectangle(new Pen(fontColor), new Rectangle(0, 0, columnOffset - 1, _headerHeight));
					}
					if (bitmapG != null)
					{
						bitmapG.Dispose();
					}
					// end draw header
					totalOffset += columnOffset;
                }
            }
		}

        private void DrawColumns(Graphics g)
        {
            if (_columns == null)
            {
                return;
            }

            Color backColor = SystemColors.WindowText;
            if (this.Enabled)
            {
                this.BackColor = SystemColors.Window;
            }
            else
            {
                this.BackColor = SystemColors.Control;
                backColor = SystemColors.GrayText;
            }
			// The whole back buffer is cleared here, so this must run first in OnPaint.
			g.Clear(this.BackColor);

            int totalOffset = 0;   
            double nameXOffset = BaseGlobals.MultiAdjust(0.7f);   //offset points from left client area
            // draw separately into a bitmap that can be offset by listview scrollbar variables
			SizeF stringSize = g.MeasureString("lgypqWGM", _titleFont);

            for (int i = 0; i < _columns.Length; i++)
            {
                if (_columns[i]._visible)
                {
					int columnOffset = BaseGlobals.MultiAdjust(_columns[i]._width);
                    // The column bitmap starts under the header, moved by the vertical scroll;
                    // with a negative offset it starts higher and is taller by that amount, so
                    // rows stay at fixed places inside it.
                    int headerBottomOffsetY = _headerHeight + _listviewYOffset;
					// lockedColumn starts false and is never changed, so every visible column
					// takes the drawing branch below.
					bool lockedColumn = false;

                    Brush fontBrush = new SolidBrush(Color.Black);
					Color backFillColor = Color.White;

					// A column whose adjusted width is 0 or less ends the whole drawing pass, so
					// columns after it are not drawn.
					if (columnOffset <= 0)
					{
						return;
					}

                    Bitmap offsetColumnBitmap = new System.Drawing.Bitmap(columnOffset, GetListViewHeight() - headerBottomOffsetY);
                    Graphics offsetG = Graphics.FromImage(offsetColumnBitmap);

                    // draw unlocked columns into our offset'able bitmap
                    if (!lockedColumn || (i == 0 && FirstColumnLocked))
                    {
                        if (!Enabled)
                        {
                            backColor = SystemColors.GrayText;
                            backFillColor = SystemColors.ControlLight;
                        }

						// The text baseline starts a little above the row top, by the adjusted
						// 0.7, and moves down one row height per row.
						int baseLineY = - (int)nameXOffset;
						offsetG.Clear(backFillColor);

                        // content with colors
                        int rowForeColorIndex = 0;
                        int rowBackColorIndex = 0;
                        int disabledRowForeColorIndex = 0;
                        int disabledRowBackColorIndex = 0;
                        for (int j = 0; j < NumRows; j++)
                        {
                            // Each color list is indexed with wrap-around, so rows past the end of
                            // a list reuse its colors from the start.
                            if (rowForeColorIndex >= this.RowForeColors.Count)
                            {
                                rowForeColorIndex = 0;
                            }
                            if (rowBackColorIndex >= this.RowBackColors.Count)
                            {
                                rowBackColorIndex = 0;
                            }
                            Color rowColor = (Color)this.RowForeColors[rowForeColorIndex++];
                            Color rowBackColor = (Color)this.RowBackColors[rowBackColorIndex++];
                            if (!Enabled)
                            {
                                if (disabledRowForeColorIndex >= this.DisabledRowForeColors.Count)
                                {
                                    disabledRowForeColorIndex = 0;
                                }
                                if (disabledRowBackColorIndex >= this.DisabledRowBackColors.Count)
                                {
                                    disabledRowBackColorIndex = 0;
                                }
                                rowColor = (Color)this.DisabledRowForeColors[disabledRowForeColorIndex++];
                                rowBackColor = (Color)this.DisabledRowBackColors[disabledRowBackColorIndex++];
                            }
                            // set bkgrnd and text colors in case this is a selected row
                            offsetG.FillRectangle(new SolidBrush(rowBackColor), new Rectangle(0, _rowHeight*j, columnOffset - 1, _rowHeight));
                            fontBrush = new SolidBrush(rowColor);
                            // The selected row is painted over its normal colors with the
                            // highlight colors, and with ControlDark as background when disabled.
                            if (j == this._rowSelected)
                            {
                                Color hilightBack = this.HilightBackColor;
                                if (!Enabled)
                                {
                                    hilightBack = SystemColors.ControlDark;
                                }
                                offsetG.FillRectangle(new SolidBrush(hilightBack), new Rectangle(0, _rowHeight*j, columnOffset - 1, _rowHeight));
                                fontBrush = new SolidBrush(this.HilightForeColor);
                            }

                            int col1cor = 0;
                            if (!BaseGlobals.FullFramework)
                            {
                                col1cor = 1;
                            }

                            // draw it
                            if (j < _columns[i]._strings.Count)
                            {
                                // Rows _invalidRowValueIndex and the one above it are drawn red,
                                // but only when a numeric input exists; ValueOutOfOrder sets that
                                // index and UpdateInputControl resets it to -1.
                                if (j == this._invalidRowValueIndex - 1 || j == this._invalidRowValueIndex)
                                {
                                    if (this._numInput != null)
                                    {
                                        fontBrush = new SolidBrush(Color.Red);
                                    }
                                }

								// The per-row style is switched through the RowFont property, with
								// _rowFont set to null first so the same-size check lets the new
								// font in. The bold font is put back the same way after each cell,
								// and each switch measures text again to update _rowHeight.
								if (_hasVariableFont)
								{
									// temporarily switch the row font style
									Font font = new Font(_rowFont.Name, _rowFont.Size, FontStyle.Bold);
									if ((string)_variableFonts[j] == "regular")
									{
										Font font2 = new Font(_rowFont.Name, _rowFont.Size, FontStyle.Regular);
										_rowFont = null;
										RowFont = font2;
									}

									offsetG.DrawString((string)_columns[i]._strings[j], _rowFont, fontBrush,
										_columns[i]._scrollPosition + col1cor, baseLineY);
                                    
                                    _rowFont = null;
                                    RowFont = font;
								}
								else
								{
                                    offsetG.DrawString((string)_columns[i]._strings[j], _rowFont, fontBrush,
                                        _columns[i]._scrollPosition + col1cor, baseLineY);
								}
                            }
                            
                            // adjust to next row
                            baseLineY += _rowHeight;
                        }

                        if (!lockedColumn)
                        {
                            // A vertical line on the column's last pixel separates it from the
                            // next one. The bitmap is placed one pixel right of the column's
                            // content x, plus the horizontal offset.
                            offsetG.DrawLine(new Pen(backColor), columnOffset - 1, 0, columnOffset - 1, GetListViewHeight() - headerBottomOffsetY);

                            // finally draw this bitmap on our visible Form Graphics
                            g.DrawImage(offsetColumnBitmap, totalOffset + 1 + _listviewXOffset, headerBottomOffsetY);
                        }

						// The locked first column is copied before the temporary bitmap is
						// disposed; DrawLockedColumn then draws the copy at x 0 over the scrolled
						// image.
						if (i == 0 && FirstColumnLocked)
						{
							_firstColumnBitmap = new Bitmap(offsetColumnBitmap);
						}

                        offsetG.Dispose();
                        offsetColumnBitmap.Dispose();
                    }

					totalOffset += columnOffset;
                }
            }
		}


        /// <summary>
        /// Draws the saved first column at x 0 and at the current vertical offset, so it scrolls up
        /// and down with the rows but not sideways.
        /// </summary>
        private void DrawLockedColumn(Graphics g)
        {
            if (this.FirstColumnLocked && _firstColumnBitmap != null && _firstColumnBitmap.Width > 1)
            {
                g.DrawImage(_firstColumnBitmap, 0, this._headerHeight + _listviewYOffset);
            }
        }

        /// <summary>
        /// Builds a floating copy of the dragged column's header at its own origin; OnPaint draws
        /// it at _headerLeftX, which follows the pointer.
        /// </summary>
        private void DrawDraggingHeader()
        {
            if (!_draggingHeader || _columns == null)
            {
                return;
            }

            ColumnStruct column = _columns[_lastClick._column];

			int columnOffset = BaseGlobals.MultiAdjust(column._width);
			_draggingHeaderBitmap = new System.Drawing.Bitmap(columnOffset + 1, this._headerHeight);
			Graphics g = Graphics.FromImage(_draggingHeaderBitmap);
            g.Clear(Color.Pink);

            Color fontColor = SystemColors.ControlText;
            if (!Enabled)
            {
                fontColor = SystemColors.GrayText;
            }
            int arrowXOffset = BaseGlobals.MultiAdjust(2);
            int arrowHalfHeight = BaseGlobals.MultiAdjust(3);
			int arrowHeight = BaseGlobals.MultiAdjust(4);
			int arrowEnd = BaseGlobals.MultiAdjust(5);
			int arrowTip = BaseGlobals.MultiAdjust(6);
			int arrowThickness = BaseGlobals.MultiAdjust(7);
			int scrollWidth = BaseGlobals.MultiAdjust(8);
			int scrollXOffset = BaseGlobals.MultiAdjust(9);
			double resizerXOffset = BaseGlobals.MultiAdjust(0.4f);   //offset points from left/right client area
			double resizerYOffset = BaseGlobals.MultiAdjust(0.7f);
			SizeF stringSize = g.MeasureString("lgypqWGM", _titleFont);

            string displayString = "";
            int maxStringLength = LargestStringLength(column._strings, _rowFont);
			int columnWidth = BaseGlobals.MultiAdjust(column._width);
            int firstCharXOffset = 0;
            int lastCharXOffset = 0;
            int arrowLength = BaseGlobals.MultiAdjust(3);
            int scrollX = column._scrollPosition;
            int resizerX = 0;
            int startX = 0;
            int endX = columnWidth;
            int textWidth = endX - startX;
            int stringWidth = 0;
            int baseLineY = 1;
			Point[] leftArrow = new Point[3];
			Point[] rightArrow = new Point[3];
			Brush arrowBrush = new SolidBrush(Color.Black);
			Color backColor = Color.White;
					
			// draw header
			if (column._hasHeader)
            {
                displayString = column._title;
                if (displayString != null && displayString.Length > 0)
                {
                    stringSize = g.MeasureString(displayString, _titleFont);
                    stringWidth = (int)stringSize.Width + 1;
                }
                if (column._resizable && this.Enabled)
                {
                    resizerX = _resizerWidth;
                    endX -= resizerX;
				}
                if (column._scrollable && this.Enabled)
                {
                    if (scrollX < 0)
                    {
                        firstCharXOffset = scrollWidth;
                        startX += firstCharXOffset;
                    }
                    if (maxStringLength + scrollX > columnWidth)
                    {
                        lastCharXOffset = scrollWidth;
                        endX -= lastCharXOffset;
                    }
                    int halfHeight = (int)((this._headerHeight / 2.0) + 0.5);
                    int arrowTopOffsetY = halfHeight - arrowHalfHeight;
                    int arrowBottomOffsetY = halfHeight + arrowHalfHeight;

					leftArrow = new Point[]
						{
							new Point(arrowXOffset, halfHeight), 
							new Point(arrowXOffset + arrowLength, arrowTopOffsetY), 
							new Point(arrowXOffset + arrowLength, arrowBottomOffsetY)
						};
					rightArrow = new Point[]
						{
							new Point(endX + arrowXOffset + arrowLength, halfHeight), 
							new Point(endX + arrowXOffset, arrowTopOffsetY), 
							new Point(endX + arrowXOffset, arrowBottomOffsetY)
						};
				}

				// Always uses the pressed-header color, since this image exists only while a
				// header is being dragged.
				g.FillRectangle(new SolidBrush(Color.FromArgb(255, 227, 145)), new Rectangle(0, 0, columnWidth, _headerHeight));
                baseLineY += _headerHeight;    // move display line down
				g.DrawRectangle(new Pen(fontColor), new Rectangle(0, 0, columnWidth, _headerHeight - 1));

                // left scroll arrow
                if (firstCharXOffset > 0 && columnWidth > firstCharXOffset + resizerX && this.Enabled)
                {
                    g.DrawPolygon(new Pen(fontColor), leftArrow);
					g.FillPolygon(new SolidBrush(fontColor), leftArrow);
                }

                // right scroll arrow
                if (lastCharXOffset > 0 && columnWidth > firstCharXOffset + lastCharXOffset + resizerX && this.Enabled)
                {
                    g.DrawPolygon(new Pen(Color.Black), rightArrow);
                    g.FillPolygon(new SolidBrush(Color.Black), rightArrow);
                }

                // resizer
                if (resizerX > 0)
                {
					g.FillRectangle(new SolidBrush(Color.White), new Rectangle(endX + lastCharXOffset, 0, resizerX, _headerHeight));
					Pen scrollPen = new Pen(fontColor);
					g.DrawLine(scrollPen, endX + lastCharXOffset, 0, endX + lastCharXOffset, _headerHeight);
                }

                // finally draw the string
                textWidth = endX - startX;
				// shorten title string and add ... if it's too long
				if (stringWidth >= textWidth)
				{
					displayString = "...";
					for (int j = 0; j < column._title.Length; j++)
					{
						string ch = "";
						ch += column._title[j].ToString();
						string lastValue = displayString;
						displayString = displayString.Insert(j, ch);
						stringWidth = (int)g.MeasureString(displayString, _titleFont).Width;
						if (stringWidth >= textWidth)
						{
							displayString = lastValue;
							break;
						}
					}
				}

				stringSize = g.MeasureString(displayString, _titleFont);
                stringWidth = (int)stringSize.Width;
				int leftX = (int)(((float)textWidth - (float)stringWidth) / 2.0);
				if (leftX < 0) 
				{ 
					leftX = 0; 
				}
				if (stringWidth <= textWidth)
				{
                    int col1cor = 0;
                    if (!BaseGlobals.FullFramework)
                    {
                        col1cor = 1;
                    }
					g.DrawString(displayString, _titleFont, new SolidBrush(fontColor),
						startX + leftX + col1cor, 1);
				}
			}
            // end draw header
			g.Dispose();
        }

        /// <summary>
        /// Content height is rows times row height, plus one pixel, plus the header, and never less
        /// than the control height or 1. For example, 10 rows of 14 plus 1 plus 16 gives 157, which
        /// becomes 200 in a 200-pixel control.
        /// </summary>
        private int GetListViewHeight()
        {
            int height = 0;
            if (_columns != null && _columns.Length > 0)
            {
            height = this.NumRows * _rowHeight + 1 + _headerHeight;
            }
            if (height < this.Height)
            {
                height = this.Height;
            }
            if (height < 1)
            {
                height = 1;
            }
            return height;
        }

        /// <summary>
        /// Sum of the adjusted widths of the visible columns, at least 1 so comparisons with the
        /// scroll offset never use 0.
        /// </summary>
        private int GetListViewWidth()
        {
            int width = 0;
            if (_columns != null && _columns.Length > 0)
            {
                for (int i = 0; i < _columns.Length; i++)
                {
                    if (_columns[i]._visible)
                    {
                        width += BaseGlobals.MultiAdjust(_columns[i]._width);
                    }
                }
            }

            if (width < 1)
            {
                width = 1;
            }
            return width;
        }

        /// <summary>
        /// Measures each cell with a new Graphics object and returns the widest width rounded to
        /// the nearest pixel, or 0 for an empty list. It is called on every paint and hit test, so
        /// its cost grows with the number of rows.
        /// </summary>
        private int LargestStringLength(ArrayList strings, Font font)
        {
            Graphics g = this.CreateGraphics();
            float largest = 0;
            for (int i = 0; i < strings.Count; i++)
            {
                SizeF s = g.MeasureString((string)strings[i], font);
                if (s.Width > largest)
                {
                    largest = s.Width;
                }
            }
            g.Dispose();
            return (int)(largest + 0.5);
        }

        private void ScrollTimerTick(Object sender, EventArgs e)
        {
            // Runs every 100 ms while enabled and steps each column whose arrow is pressed, using
            // the same step and clamp as OnMouseDown. It repaints only when some arrow is pressed.
            bool changed = false;
            if (this.Columns.Length > 0)
            {
                for (int i = 0; i < this.Columns.Length; i++)
                {
                    if (_columns[i]._lScrollPress)
                    {
                        if (_columns[i]._scrollPosition < 0)
                        {
                            int scrollPosition = _columns[i]._scrollPosition;
					        scrollPosition += BaseGlobals.MultiAdjust(3);
                            if (scrollPosition > 0)
                            {
                                scrollPosition = 0;
                            }
                            _columns[i]._scrollPosition = scrollPosition;
                        }
                        changed = true;
                    }
                    else if (_columns[i]._rScrollPress)
                    {
                        int scrollPosition = _columns[i]._scrollPosition;
				        scrollPosition -= BaseGlobals.MultiAdjust(3);
                        if (scrollPosition > 0)
                        {
                            scrollPosition = 0;
                        }
                        _columns[i]._scrollPosition = scrollPosition;
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                this.Refresh();
            }
        }

		private void ClickHoldTimerTick(Object sender, EventArgs e)
		{
			// The timer is disabled at once, so the popup opens at most once per press.
			_clickHoldTimer.Enabled = false;
			if (_headerMouseDown && !_draggingHeader)
            {

				_popupMenu = new ContextMenu();
                PopupContextMenu();
                this.ContextMenu = _popupMenu;
                this.ContextMenu.Show (this, new Point(_clickHoldArgs.X, _clickHoldArgs.Y));
                this.ContextMenu = null;
                // OnMouseUp runs with the saved press so the header press ends after the popup
                // closes; otherwise the later real release would still be read as a header click.
                this.OnMouseUp(_clickHoldArgs);
                return;
            }
		}


		/// <summary>
		/// Also repaints the embedded numeric input so it stays drawn over the freshly painted
		/// list.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			if (this._numInput != null)
			{
				_numInput.Refresh();
			}
		}

        private void HideColumn(int column)
        {
            ;
        }

        private void ToggleFirstColumnLock()
        {
            ;
        }

        private void ShowAllColumns()
        {
            ;
        }

		/// <summary>
		/// Marks one row to be drawn in the regular style; it works only in variable-font mode and
		/// repaints at once.
		/// </summary>
		public void ChangeFontForRow(int row)
		{
			if (!_hasVariableFont || _variableFonts == null)
			{
				// error
				return;
			}
			else
			{
				_variableFonts[row] = "regular";
				Refresh();
			}
		}

		/// <summary>
		/// Compares each value with the one before it using Compare. The list counts as sorted only
		/// when no pair is in descending order, so empty and one-row lists are sorted.
		/// </summary>
		private bool Sorted(int column)
		{
            List<string> a = new List<string>();

            // convert to generic
            foreach (string value in _columns[column]._strings)
            {
                a.Add(value);
            }

            bool sorted = true;
            for (int i = 1; i < a.Count; i++)
            {
                string key = a[i];

                int j = i - 1;
                if (j >= 0 && Compare(a[j], key) > 0)
                {
                    sorted = false;
                    break;
                }
            }

            return sorted;
        }

        /// <summary>
        /// Both values are compared as dates when both parse with DateTime.Parse; if either fails,
        /// the exception leads to the ordinary string CompareTo on the raw text.
        /// </summary>
        int Compare(string comparable, string pivot)
        {
            try
            {
                DateTime comparableDate = DateTime.Parse(comparable);
                DateTime pivotDate = DateTime.Parse(pivot);
                return comparableDate.CompareTo(pivotDate);
            }
            catch (Exception)
            {
                // not a datetime, probably a string
                return comparable.CompareTo(pivot);
            }
        }

		/// <summary>
		/// Reverses every cell list and the font list together, so rows stay whole. A sorted column
		/// clicked again comes out descending, and since that is no longer sorted, the next click
		/// runs the insertion sort back to ascending.
		/// </summary>
		private void InversionSort()
		{
			if  (!_hasVariableFont || _variableFonts == null)
			{
				// error
				return;
			}
			else
			{
				// simple reversal
				ColumnStruct[] cols = _columns;
				for (int c = 0; c < cols.Length; c++)
				{
					cols[c]._strings.Reverse();
				}
				_variableFonts.Reverse();
			}
		}

		/// <summary>
		/// Stable insertion sort on one column that moves whole rows: every column's cell and the
		/// row's font name shift together. For example, [c, a, b] becomes [a, c, b] after row 1 and
		/// [a, b, c] after row 2. Each column must have at least as many cells as the sorted one.
		/// </summary>
		private void InsertionSort(int column)
		{
			if  (!_hasVariableFont || _variableFonts == null)
			{
				// error
				return;
			}
			else
			{

				// Comparisons use this copy of the sorted column; it shifts in step with the real
				// lists so the two stay equal.
				List<string> values = new List<string>();

				// convert to generic
				foreach (string value in _columns[column]._strings)
				{
					values.Add(value);
				}

				for (int i = 1; i < values.Count; i++)
				{
					string firstValue = values[i];  // store row key value

					List<string> allValues = new List<string>();

					// foreach over the struct array gives copies, but each copy's _strings is the
					// same ArrayList, so writes through col._strings change the control's data.
					foreach (ColumnStruct col in _columns)
					{
						allValues.Add((string)col._strings[i]);
					}
					// The row being inserted is saved across all columns and its font before
					// larger rows are shifted right over its slot.
					string savedFont = (string)_variableFonts[i];

					// Move all the values that are larger than the current value
					// to the right side
					int j = i - 1; // The right most element
					while (j >= 0 && Compare(values[j], firstValue) > 0) // while value should be moved to the right
					{
						values[j + 1] = values[j]; // Move the element to the right

						foreach (ColumnStruct col in _columns)
						{
							col._strings[j + 1] = col._strings[j];
						}
						_variableFonts[j + 1] = _variableFonts[j]; // move the font along with the row

						// moving to the left
						j--;
					}

					// store the current value at position j + 1
					values[j + 1] = firstValue;

					int sj = 0;
					foreach (ColumnStruct col in _columns)
					{
						col._strings[j + 1] = allValues[sj++];
					}
					_variableFonts[j + 1] = savedFont;
				}
			}
		}

		/// <summary>
		/// In variable-font mode the click toggles between ascending insertion sort and reversal,
		/// with a wait cursor, and returns. Otherwise the column is sorted by the two-pass method
		/// below.
		/// </summary>
		private void SortByColumn(int column)
		{
			if  (_hasVariableFont)
			{
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                if (!Sorted(column))
                {
                    // is unsorted
                    InsertionSort(column);
                }
                else
                {
                    InversionSort();
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				return;
			}



            
            // compare values we will treat as strings, but check to see if all values
            // can be cast as numerics, so we can sort accordingly
            string compareable = "";
            string pivot = "";
            int pivotOriginalRowIndex = 0;
            // numStrings is the last index of the clicked column, not its count.
            int numStrings = _columns[column]._strings.Count - 1;

            // Column._sortedRowOrder contains the order of the row indices
            _sortedRowOrder = new ArrayList(numStrings + 1);

            // _sortedRowOrder starts as the identity and each move of a value is mirrored in it,
            // so afterwards entry i holds the original row index of the value now at position i.
            for (int i = 0; i <= numStrings; i++)
            {
                _sortedRowOrder.Add(i);
            }
            // Padding ensures every column has a cell for each row, so the cycle reordering of the
            // other columns below can index them.
            PadColumnStrings();

            // The column is compared as decimals only when every non-null value other than
            // _emptyFieldSortString parses with Decimal.Parse; the first failure, or any null,
            // switches to string comparison.
            bool numeric = true;
            for (int i = 0; i <= numStrings; i++)
            {
                string val = (string)_columns[column]._strings[i];
                if (val != null)
                {
                    if (!val.Equals(_emptyFieldSortString))
                    {
                        try
                        {
                            Decimal.Parse(val);
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine(e.Message);
                            numeric = false;
                            break;
                        }
                    }
                }
                else
                {
                    numeric = false;
                    break;
                }
            }

            // sort "a's" and "z's" breaking immediately after the first pass through the strings
            bool zSortBroke = false;
            // Pass 1 sorts ascending and notes whether any pair was out of order. If none was, the
            // column was already ascending, and pass 2 runs with every comparison flipped, which
            // gives descending order, so a second click reverses the column.
            int sortAttempts = 0;
            while (!zSortBroke && sortAttempts < 2)
            {
                sortAttempts++;
                // Implementation of Selection Sort
                for (int i = 0; i <= numStrings; i++)
                {
                    // For each position i, j scans from the end down toward i. At the first value
                    // that should come before value i, value i moves to just after it and the same
                    // position is checked again. A null or non-string cell at j also makes value i
                    // move behind it.
                    if (_columns[column]._strings[i] != null && _columns[column]._strings[i].GetType() == compareable.GetType())
                    {
                        compareable = (string)_columns[column]._strings[i];
                        pivotOriginalRowIndex = (int)_sortedRowOrder[i];

                        for (int j = numStrings; j > i; j--)
                        {
                            if (_columns[column]._strings[j] != null && _columns[column]._strings[j].GetType() == compareable.GetType())
                            {
                                pivot = (string)_columns[column]._strings[j];

                                int cmp = 0;
                                if (!compareable.Equals(pivot))
                                {
                                    // Values equal to _emptyFieldSortString compare as greater
                                    // than everything else, and this is not flipped in pass 2, so
                                    // empty-marked cells end up last in both directions.
                                    if (compareable.Equals(_emptyFieldSortString))
                                    {
                                        cmp = 1;
                                    }
                                    else if (pivot.Equals(_emptyFieldSortString))
                                    {
                                        cmp = -1;
                                    }
                                    else
                                    {
                                        if (numeric)
                                        {
                                            // Numeric order differs from text order: "10" against
                                            // "9" gives 10 > 9, so cmp is 1, where CompareTo on
                                            // the text would put "10" first.
                                            decimal compDecimal = Convert.ToDecimal(compareable);
                                            decimal pivotDecimal = Convert.ToDecimal(pivot);
                                            if (compDecimal < pivotDecimal)
                                            {
                                                cmp = -1;
                                                if (sortAttempts == 2 && !zSortBroke)
                                                {
                                                    // flip it to do z's
                                                    cmp = 1;
                                                }
                                            }
                                            if (compDecimal > pivotDecimal)
                                            {
                                                cmp = 1;
                                                if (sortAttempts == 2 && !zSortBroke)
                                                {
                                                    // flip it to do z's
                                                    cmp = -1;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            cmp = compareable.CompareTo(pivot);
                                            if (sortAttempts == 2 && !zSortBroke)
                                            {
                                                // flip it to do z's
                                                if (cmp > 0)
                                                {
                                                    cmp = -1;
                                                }
                                                else if (cmp < 0)
                                                {
                                                    cmp = 1;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Any out-of-order pair in the first pass means this pass did real
                                // sorting, so no descending pass follows.
                                if (sortAttempts == 1 && cmp > 0)
                                {
                                    zSortBroke = true;
                                }

                                // Insert at j+1 (or append when j is last), then remove at i;
                                // since j > i, the removal moves the inserted value back to j. For
                                // example, [c, a, b] with i 0 and j 2 becomes [c, a, b, c] and
                                // then [a, b, c], and index 0 is checked again.
                                if (cmp > 0)
                                {
                                    if (j == numStrings)
                                    {
                                        _columns[column]._strings.Add(compareable);
                                        _sortedRowOrder.Add(pivotOriginalRowIndex);
                                    }
                                    else
                                    {
                                        _columns[column]._strings.Insert(j + 1, compareable);
                                        _sortedRowOrder.Insert(j + 1, pivotOriginalRowIndex);
                                    }
                                    _columns[column]._strings.RemoveAt(i);
                                    _sortedRowOrder.RemoveAt(i);

                                    // step back to recheck on new string inserted
                                    i--;
                                    break;
                                }
                            }
                            else
                            {
                                if (j == numStrings)
                                {
                                    _columns[column]._strings.Add(compareable);
                                    _sortedRowOrder.Add(pivotOriginalRowIndex);
                                }
                                else
                                {
                                    _columns[column]._strings.Insert(j + 1, compareable);
                                    _sortedRowOrder.Insert(j + 1, pivotOriginalRowIndex);
                                }
                                _columns[column]._strings.RemoveAt(i);
                                _sortedRowOrder.RemoveAt(i);

                                // step back to recheck on new string inserted
                                i--;
                                break;
                            }
                        }
                    }
                }

                if (zSortBroke)
                {
                    break;
                }
            }

            // determine if the sorting changed the order, and adjust other data columns accordingly
            bool changed = false;
            foreach (int rowIndex in _sortedRowOrder)
            {
                if ((int)_sortedRowOrder[rowIndex] != rowIndex)
                {
                    changed = true;
                    break;
                }
            }
            if (changed)
            {
                // see if the user's selection changed
                if (_rowSelected >= 0)
                {
                    // The selection follows its data: the new position is the one whose original
                    // row index equals the old selection.
                    for (int i = 0; i < _sortedRowOrder.Count; i++)
                    {
                        if ((int)_sortedRowOrder[i] == _rowSelected)
                        {
                            _rowSelected = i;
                            break;
                        }
                    }
                }

                // reorder the other columns based on the row order recorded in _sortedRowOrder
                for (int i = 0; i < _columns.Length; i++)
                {
                    // don't do anything for the column that was intentially sorted
                    if (i == column)
                    {
                        continue;
                    }
                    else
                    {
                        // Each other column is permuted in place by following cycles: carry a
                        // cell, drop it at the position whose original index is searchIndex, pick
                        // up the cell found there, and continue from that position. For example,
                        // order [2, 0, 1] turns [x, y, z] into [z, x, y]. strDisplaced marks
                        // filled slots, and the loop ends when every slot is marked.
                        bool[] strDisplaced = new bool[numStrings + 1];
                        bool ordered = false;
                        int searchIndex = 0;
                        string firstStr = (string)_columns[i]._strings[0];
                        while (!ordered)
                        {
                            ordered = true;
                            for (int j = 0; j < _sortedRowOrder.Count; j++)
                            {
                                if ((int)_sortedRowOrder[j] == searchIndex && !strDisplaced[j])
                                {
                                    string nextStr = (string)_columns[i]._strings[j];
                                    _columns[i]._strings[j] = firstStr;
                                    searchIndex = j;
                                    firstStr = nextStr;
                                    strDisplaced[j] = true;
                                    ordered = false;
                                    break;
                                }
                            }
                            if (ordered)
                            {
                                searchIndex++;
                                if (searchIndex >= _columns[i]._strings.Count)
                                {
                                    searchIndex = 0;
                                }
                                firstStr = (string)_columns[i]._strings[searchIndex];
                            }
                            foreach (bool disp in strDisplaced)
                            {
                                if (!disp)
                                {
                                    ordered = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Puts columns into a given order of former positions by swaps. Each column is first
		/// tagged with its current index; then, for each slot i, the column tagged order[i] is
		/// swapped into it. For example, order [2, 0, 1] turns [A, B, C] into [C, A, B]. Entries
		/// must be distinct.
		/// </summary>
		private void ReorderColumns(ArrayList order)
		{
            // give all the columns an initial order
            for (int i = 0; i < _columns.Length; i++)
                {
                _columns[i]._initialIndex = i;
            }

			for (int i = 0; i < order.Count; i++)
			{
				int index = (int)order[i];
				for (int j = 0; j < _columns.Length; j++)
				{
					if (_columns[j]._initialIndex == index)
					{
						ColumnStruct column = _columns[j];
						_columns[j] = _columns[i];
						_columns[i] = column;
						break;
					}
				}
			}
		}

        private int GetNewDraggedColumnIndex()
        {
            int newIndex = -1;
            // The dragged header fully left of its old span: the target is the first visible
            // column before it whose cumulative right edge (starting from -1, adjusted, plus
            // offset) reaches the header's right edge. Index 0 is refused while the first column
            // is locked.
            if (_headerRightX <= _lastClick._columnLeftX)
            {
                bool found = false;
                int lastColumnRight = -1;
                for (int i = 0; i < _lastClick._column; i++)
                {
                    if (_columns[i]._visible)
                    {
                        lastColumnRight += _columns[i]._width;
                        if (_headerRightX <= BaseGlobals.MultiAdjust(lastColumnRight) + _listviewXOffset)
                        {
                            newIndex = i;
                            found = true;
                        }
                    }
                    if (newIndex >= _lastClick._column)
                    {
                        newIndex = -1;
                        found = false;
                    }

                    // don't drag first column, its locked
                    if (newIndex == 0 && FirstColumnLocked)
                    {
                        newIndex = -1;
                        found = false;
                    }

                    if (found == true)
                    {
                        break;
                    }
                }
            }
            else if (_headerLeftX >= _lastClick._columnRightX)
            {
                // The dragged header fully right of its old span: the target is one past the last
                // visible column whose cumulative right edge lies at or left of the header's left
                // edge.
                int lastColumnRight = -1;
                for (int i = 0; i < _columns.Length; i++)
                {
                    if (_columns[i]._visible)
                    {
                        lastColumnRight += _columns[i]._width;
                        if (_headerLeftX >= BaseGlobals.MultiAdjust(lastColumnRight) + _listviewXOffset)
                        {
                            newIndex = i + 1;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // A target not past the dragged column's own index means no move, reported as -1.
                if (newIndex <= _lastClick._column)
                {
                    newIndex = -1;
                }
            }
            return newIndex;
        }

        /// <summary>
        /// Moves one column as if removed and reinserted, shifting the ones between. For example,
        /// [A, B, C, D] from 1 to 3 gives [A, C, D, B], and from 3 to 0 gives [D, A, B, C]. Equal
        /// or out-of-range indices leave the array as it is.
        /// </summary>
        private void ReindexColumn(int prevIndex, int newIndex)
        {
            if (prevIndex == newIndex || prevIndex < 0 || newIndex < 0 || prevIndex > _columns.Length - 1 || newIndex > _columns.Length - 1)
            {
                return;
            }

            ColumnStruct tempColumn = _columns[prevIndex];

            if (prevIndex < newIndex)
            {
                for (int i = prevIndex; i < _columns.Length && i < newIndex; i++)
                {
                    _columns[i] = _columns[i + 1];
                }
                _columns[newIndex] = tempColumn;
            }
            else
            {
                for (int i = prevIndex; i > 0 && i > newIndex; i--)
                {
                    _columns[i] = _columns[i - 1];
                }
                _columns[newIndex] = tempColumn;
            }
        }

        /// <summary>
        /// Gives null lists a new list and pads short lists with "" up to NumRows; NumRows counts
        /// only visible columns, so a longer hidden column is left as it is.
        /// </summary>
        private void PadColumnStrings()
        {
            // make sure our strings list has the same number of rows in all columns
            for (int i = 0; i < _columns.Length; i++)
            {
                if (_columns[i]._strings == null)
                {
                    _columns[i]._strings = new ArrayList(NumRows);
                    for (int j = 0; j < NumRows; j++)
                    {
                        string foo = "";
                        _columns[i]._strings.Add(foo);
                    }
                }
                else
                {
                    int count = NumRows - _columns[i]._strings.Count;
                    for (int j = 0; j < count; j++)
                    {
                        string foo = "";
                        _columns[i]._strings.Add(foo);
                    }
                }
            }
        }

        private void PopupContextMenu()
        {

            _popupMenu.MenuItems.Clear();
            MenuItem item = new MenuItem();

            // The popup for column 0 starts with the lock toggle, which puts every column item one
            // place later; ContextMenuItemClick takes one from the item index to undo this.
            if (_lastClick._column == 0 && !this.AllColumnsLocked)
            {
                 item.Text = "&" + BaseStrings.STR("Lock Column");
                 item.Enabled = true;
                 item.Click += new EventHandler(ContextMenuItemClick);
                 if (FirstColumnLocked)
                 {
                     item.Checked = true;
                 }
                 _popupMenu.MenuItems.Add(item);
                 item = new MenuItem();
            }
            for (int i = 0; i < _columns.Length; i++)
            {
                item = new MenuItem();
                // Only columns with a title and a positive width get an item. Checked means
                // visible, and the last visible column and the locked first column are disabled so
                // they cannot be hidden.
                if (_columns[i]._title != "" && _columns[i]._width > 0)
                {
                    item.Text = "&" + _columns[i]._title;
                    item.Enabled = true;
                    item.Click += new EventHandler(ContextMenuItemClick);
                    if (_columns[i]._visible)
                    {
                        item.Checked = true;
                        if (ColumnsVisible == 1)
                        {
                            item.Enabled = false;
                        }
                    }
                    if (i == 0 && FirstColumnLocked)
                    {
                        item.Enabled = false;
                    }
                    _popupMenu.MenuItems.Add(item);
                }
            }
            // If building the menu finds no column visible, the first column is made visible so
            // the list always shows something.
            if (this.ColumnsVisible == 0 && this.Columns.Length > 0)
            {
                _columns[0]._visible = true;
            }
        }

        private void ContextMenuItemClick(Object sender, EventArgs e)
        {

            // The clicked item's position in the menu is used as the column index in the default
            // handling below.
            int menuItemIndex = -1;
            bool refresh = false;
            _clickHandled = false;
            for (int i = 0; i < _popupMenu.MenuItems.Count; i++)
            {
                if ((MenuItem)sender == _popupMenu.MenuItems[i])
                {
                    menuItemIndex = i;
                    break;
                }
            }

            // raise popup click event
            if (this.ContextMenuClick != null)
            {
                // Outside handlers receive the column, the item index and the MenuItem itself, and
                // can set ClickHandled to true to skip the default toggling.
                ArrayList newDetails = new ArrayList(1);
                newDetails.Add((MenuItem)sender);
                this.ContextMenuClick(this, _lastClick._column, menuItemIndex, newDetails, System.Windows.Forms.MouseButtons.Right);

                // if the calling program says we handled the context menu, exit here
                if (ClickHandled)
                {
                    return;
                }
            }

			// default behavior
            if (_lastClick._column == 0)
            {
                // Item 0 of the column-0 menu toggles the lock. Unlocking also scrolls back to the
                // left edge, since the first column will scroll again.
                if (menuItemIndex == 0 && !this.AllColumnsLocked)
                {
                    refresh = true;
                    if (FirstColumnLocked)
                    {
                        FirstColumnLocked = false;
                        _listviewXOffset = 0;
                    }
                    else
                    {
                        FirstColumnLocked = true;
                    }
                }
                menuItemIndex--;
            }

            if (menuItemIndex >= 0)
            {
                // Toggles visibility but never hides the last visible column. If the visible
                // content would then sit less than 10 pixels inside the control, the horizontal
                // scroll is reset.
                if (_columns[menuItemIndex]._visible && this.ColumnsVisible > 1)
                {
                    _columns[menuItemIndex]._visible = false;
                }
                else
                {
                    _columns[menuItemIndex]._visible = true;
                }

                int viewWidth = 0;
                for (int i = 0; i < _columns.Length; i++)
                {
                    if (_columns[i]._visible)
                    {
                        viewWidth += _columns[i]._width;
                    }
                }
                viewWidth = BaseGlobals.MultiAdjust(viewWidth);
                if (viewWidth + _listviewXOffset < 10)
                {
                    _listviewXOffset = 0;
                }
                refresh = true;
            }

            if (refresh)
            {
                Refresh();
            }
		}

		/// <summary>
		/// Loads a layout written by SaveListviewStateToRegistry: lock state, horizontal offset
		/// (never positive), then "C{i}Visible", "C{i}Header" and "C{i}Width" entries. Saved titles
		/// are matched to columns, and each match gets its width and visibility.
		/// </summary>
		public void RetrieveListviewStateFromRegistry(UInt32 rootKey, string keyName)
		{
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);

			ArrayList titles = new ArrayList();
			ArrayList widths = new ArrayList();
			ArrayList visibilities = new ArrayList();
			ArrayList order = new ArrayList();

			string strVal = "null";
			int intVal = 0;
			string boolVal = "null";
			string keyVal = "";

			// get lock state
			if (reg.GetString(rootKey, keyName, "FirstColumnLocked") == "Locked")
			{
				FirstColumnLocked = true;
			}
			else
			{
				FirstColumnLocked = false;
			}

			// A positive saved offset would push content right of the origin, which the drag code
			// never allows, so it is clamped to 0.
			_listviewXOffset = reg.GetInt(rootKey, keyName, "ListviewXOffset");
			if (_listviewXOffset > 0)
			{
				_listviewXOffset = 0;
			}

			// get visibilities
			int i = 0;
			// Reads visibility entries until one comes back as the empty string; only "True" and
			// "False" add entries.
			while (boolVal != "")
			{
				keyVal = "C" + i.ToString() + "Visible";
				boolVal = reg.GetString(rootKey, keyName, keyVal);
				if (boolVal == "True")
				{
					visibilities.Add(true);
				}
				else if (boolVal == "False")
				{
					visibilities.Add(false);
				}
				i++;
			}

			// get strings
			for (i = 0; i < visibilities.Count; i++)
			{
				// One title is read for each visibility found, so the title list and the
				// visibility list line up by saved index.
				keyVal = "C" + i.ToString() + "Header";
				strVal = reg.GetString(rootKey, keyName, keyVal);
				titles.Add(strVal);
			}

			// get widths
			i = 0;
			// Widths are read until a negative value comes back.
			while (intVal >= 0)
			{
				keyVal = "C" + i.ToString() + "Width";
				intVal = reg.GetInt(rootKey, keyName, keyVal);
				if (intVal >= 0)
				{
					widths.Add(intVal);
				}
				i++;
			}

			// Nothing is applied if the saved layout lists more entries than the control has
			// columns.
			if (_columns != null && _columns.Length >= titles.Count &&  
				_columns.Length >= widths.Count && _columns.Length >= visibilities.Count)
			{
				for (int j = 0; j < titles.Count; j++)
				{
					for (int k = 0; k < _columns.Length; k++)
					{
						// Columns are matched by title, and the first column with that title wins,
						// so two saved entries with the same title both land on that column.
						if ((string)titles[j] == _columns[k]._title)
						{
							// found the matching column, add to the order
							order.Add(k);
							// set width
							_columns[k]._width = (int)widths[j];
							// set visibilitiy
							_columns[k]._visible = (bool)visibilities[j];
							break;
						}
					}
				}
			}

			// only reorder when every column was matched
			if (order.Count == _columns.Length)
			{
				ReorderColumns(order);
			}
		}

		/// <summary>
		/// Writes the lock state, the horizontal offset and, in the current column order, each
		/// column's title, width and "True" or "False" visibility under "C{i}" names;
		/// RetrieveListviewStateFromRegistry rebuilds the order from that sequence.
		/// </summary>
		public void SaveListviewStateToRegistry(UInt32 rootKey, string keyName)
        {
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);

			if (FirstColumnLocked)
			{
				reg.SetString(rootKey, keyName, "FirstColumnLocked", "Locked");			
			}
			else
			{
				reg.SetString(rootKey, keyName, "FirstColumnLocked", "Unlocked");			
			}

			reg.SetInt(rootKey, keyName, "ListviewXOffset", _listviewXOffset);

			string keyVal = "";
			for (int i = 0; i < _columns.Length; i++)
			{
				// header strings
				keyVal = "C" + i.ToString() + "Header";
				reg.SetString(rootKey, keyName, keyVal, _columns[i]._title);

				// widths
				keyVal = "C" + i.ToString() + "Width";
				reg.SetInt(rootKey, keyName, keyVal, _columns[i]._width);

				// visibilities
				keyVal = "C" + i.ToString() + "Visible";
				if (_columns[i]._visible)
				{
					reg.SetString(rootKey, keyName, keyVal, "True");			
				}
				else
				{
					reg.SetString(rootKey, keyName, keyVal, "False");			
				}
			}
		}

		/// <summary>
		/// Clears the red-row marker and places the numeric input over the given row, loaded with
		/// column 1's text for that row. The last entry of column 1 and any out-of-range row hide
		/// the input instead.
		/// </summary>
		public void UpdateInputControl(int row)
		{
            _invalidRowValueIndex = -1; // invalid row indicator, starts off invalid
			_numInput.ValueOutOfOrder = false;
			if (row >= 0 && row < Columns[1]._strings.Count - 1)
			{
				_numInput.Visible = true;
				_numInput.CurrentString = (string)Columns[1]._strings[row];
                // The position is built from fixed offsets and a fixed 13-pixel step per row,
                // passed through MultiAdjust and then nudged when MultiAdjust(1) is 2 or 3. For
                // example, row 3 gives y = 3*13+16 = 55 under FullFramework and 55 - 4 = 51
                // otherwise.
                int xOffset = (int)BaseGlobals.ZoomFactor > 1 ? 21 : 22;
                int yOffset = BaseGlobals.FullFramework ? (row * 13 + 16) : (row * 13 + 16 - (row + 1));
                Point newPoint = BaseGlobals.MultiAdjust(new Point(xOffset, yOffset), true, true, false);
                if (BaseGlobals.MultiAdjust(1) == 2 || BaseGlobals.MultiAdjust(1) == 3)
                {
                    newPoint.X += BaseGlobals.MultiAdjust(1) - 1;
                    if (BaseGlobals.MultiAdjust(1) == 3)
                    {
                        newPoint.X -= 1;
                    }
                }
	            _numInput.Location = newPoint;
				_numInput.ClearSelections(null, null);
			}
			else
			{
				_numInput.Visible = false;
			}
			_numInput.ShowSip(false);
            Refresh();
		}

        /// <summary>
        /// Same as UpdateInputControl(int), but a false visible hides the input even for a valid
        /// row.
        /// </summary>
        public void UpdateInputControl(int row, bool visible)
        {
            _invalidRowValueIndex = -1; // invalid row indicator, starts off invalid
            _numInput.ValueOutOfOrder = false;
            if (row >= 0 && row < Columns[1]._strings.Count - 1 && visible)
            {
                _numInput.Visible = true;
				_numInput.CurrentString = (string)Columns[1]._strings[row];
                int xOffset = (int)BaseGlobals.ZoomFactor > 1 ? 21 : 22;
                int yOffset = BaseGlobals.FullFramework ? (row * 13 + 16) : (row * 13 + 16 - (row + 1));
                Point newPoint = BaseGlobals.MultiAdjust(new Point(xOffset, yOffset), true, true, false);
                if (BaseGlobals.MultiAdjust(1) == 2 || BaseGlobals.MultiAdjust(1) == 3)
                {
                    newPoint.X += BaseGlobals.MultiAdjust(1) - 1;
                    if (BaseGlobals.MultiAdjust(1) == 3)
                    {
                        newPoint.X -= 1;
                    }
                }
                _numInput.Location = newPoint;
                _numInput.ClearSelections(null, null);
            }
            else
            {
                _numInput.Visible = false;
            }
            _numInput.ShowSip(false);
            Refresh();
        }

        /// <summary>
        /// Replaces any existing numeric input with a new hidden one sized for maxControlValue,
        /// sets the minimum of field 0 to 2, and adds it as a child control.
        /// </summary>
        public void ResetInputControl(double maxControlValue)
		{

			// dump the current control if we have one
			if (this.Controls.Contains(_numInput))
			{
				this.Controls.Remove(_numInput);
			}

            _numInput = new LorvoRa.NumericInputStandalone(maxControlValue.ToString(), false);

            int zoomM = (int)BaseGlobals.ZoomFactor;
            Point newPoint = BaseGlobals.MultiAdjust(new Point(zoomM > 1 ? 21 : 22, 29), true, true, false);
            if (zoomM > 1)
            {
                newPoint.X += zoomM - 1;
                if (zoomM == 3)
                {
                    newPoint.X -= 1;
                }
            }
			_numInput.Location = newPoint;
			_numInput.TabStop = false;
			_numInput.Enabled = true;
			_numInput.Visible = false;
			_numInput.MouseDown += new MouseEventHandler(NumInputMouseDown);
			_numInput.FieldMinimums[0] = 2;
			// With a maximum of exactly 37, the input gets one precision field and field 0's
			// maximum and minimum are replaced by fixed values.
			if (maxControlValue == 37)
			{
				_numInput.PrecisionFields = new int[] {1};
				_numInput.FieldMaximums[0] = 36.4;
				_numInput.FieldMinimums[0] = 0.2;
            }
            this.Controls.Add(_numInput);
        }

        /// <summary>
        /// Same as the single-value version, but with the caller's minimum; negative marks every
        /// field of the input as able to take negative values.
        /// </summary>
        public void ResetInputControl(double maxControlValue, double minControlValue, bool negative)
        {

			// dump the current control if we have one
			if (this.Controls.Contains(_numInput))
			{
				this.Controls.Remove(_numInput);
			}

			_numInput = new LorvoRa.NumericInputStandalone(maxControlValue.ToString(), false);
            if (negative)
            {
                int negativeCount = _numInput.NegativeFields.Length;
                bool[] negatives = new bool[negativeCount];
                for (int i = 0; i < negativeCount; i++)
                {
                    negatives[i] = true;
                }
                _numInput.NegativeFields = negatives;
            }

            int zoomM = (int)BaseGlobals.ZoomFactor;
            Point newPoint = BaseGlobals.MultiAdjust(new Point(zoomM > 1 ? 21 : 22, 29), true, true, false);
            if (zoomM > 1)
            {
                newPoint.X += zoomM - 1;
                if (zoomM == 3)
                {
                    newPoint.X -= 1;
                }
            }
			_numInput.Location = newPoint;
			_numInput.TabStop = false;
			_numInput.Enabled = true;
			_numInput.Visible = false;
			_numInput.MouseDown += new MouseEventHandler(NumInputMouseDown);
			_numInput.FieldMinimums[0] = minControlValue;
			if (maxControlValue == 37)
			{
				_numInput.PrecisionFields = new int[] {1};
				_numInput.FieldMaximums[0] = 36.4;
				_numInput.FieldMinimums[0] = 0.2;
            }
            this.Controls.Add(_numInput);
		}

		/// <summary>
		/// Records the row so DrawColumns paints it and the row above it red. The input is flagged
		/// only when the selection is on one of those two rows.
		/// </summary>
		public void ValueOutOfOrder(int row)
		{
			_invalidRowValueIndex = row;
			_numInput.ClearSelections(null, null);
			if (RowSelected == row || RowSelected == row - 1)
			{
				_numInput.ValueOutOfOrder = true;
			}
		}

		/// <summary>
		/// Reads field 0's float value from the current numeric input; ResetInputControl must have
		/// run first.
		/// </summary>
		public double GetInputControlValue()
		{
			return _numInput.FieldFloatValues[0];
		}

		/// <summary>
		/// A tap on the input first focuses the list, since the list's KeyPress handler forwards
		/// keys to the input, and then calls ShowSip(true).
		/// </summary>
		private void NumInputMouseDown(object sender, MouseEventArgs e)
		{
			if (!this.Focused)
			{
				this.Focus();
			}
			_numInput.ShowSip(true);
		}

		#endregion

        #region member variables

		/// <summary>
		/// A value type: assigning or enumerating it makes copies, but every copy shares the same
		/// _strings list. Flag changes therefore have to be written back through _columns[i] to
		/// take effect.
		/// </summary>
		public struct ColumnStruct
        {
			public ColumnStruct(String title)
			{
				_allowPopup = true;
				_lockable = false;
				_locked = false;
				_initialIndex = -1;
                _strings = new ArrayList();
                _resizable = true;
                _enabled = true;
                _hasHeader = true;
                _scrollable = true;
                _selectable = true;
                _sortable = true;
                _rScrollPress = false;
                _lScrollPress = false;
                _resizePress = false;
                _visible = true;
                _color = Color.White;
                _width = 50;
                _title = title;
                _scrollPosition = 0;
			}

			/// <summary>
			/// Same defaults as the title constructor, with the given width and the title looked up
			/// from BaseStrings.STR("Column").
			/// </summary>
			public ColumnStruct(int width)
			{
				_allowPopup = true;
				_lockable = false;
				_locked = false;
				_initialIndex = -1;
                _strings = new ArrayList();
                _resizable = true;
                _enabled = true;
                _hasHeader = true;
                _scrollable = true;
                _selectable = true;
                _sortable = true;
                _rScrollPress = false;
                _lScrollPress = false;
                _resizePress = false;
                _visible = true;
                _color = Color.White;
                _width = width;
                _title = LorvoRa.Language.BaseStrings.STR("Column");
                _scrollPosition = 0;
            }

            public bool _allowPopup;
            public bool _lockable;
            public bool _locked;    // this column is currently locked
            /// <summary>
            /// Temporary tag used only by ReorderColumns to find where each column started.
            /// </summary>
            public int _initialIndex;
            /// <summary>
            /// Cell text for this column, one entry per row; row r is index r in every column's
            /// list.
            /// </summary>
            public ArrayList _strings;
            public bool _resizable;
            public bool _lScrollPress;  // left scroll arrow pressed
            public bool _rScrollPress;  // right scroll arrow pressed
            public bool _resizePress;   // resizer pressed
            public bool _enabled;
            public bool _hasHeader;
            public bool _scrollable;
            public bool _selectable;
            public bool _sortable;
            public bool _visible;

            public Color _color;
            /// <summary>
            /// Horizontal scroll of the text inside the column, in pixels, 0 or negative; it is
            /// added to each cell's x, and the left arrow clamps it at 0.
            /// </summary>
            public int _scrollPosition;
            /// <summary>
            /// Raw width; every pixel use passes it through BaseGlobals.MultiAdjust, and mouse
            /// resizing divides by ZoomFactor times DpiFactor to store it back.
            /// </summary>
            public int _width;
            public string _title;
		}

		/// <summary>
		/// Result of MouseClick. A column or row of -1 means nothing was hit, and the column edges
		/// are filled in only for header presses.
		/// </summary>
		public struct ClickStruct
        {
			public ClickStruct(Point pt)
			{
				_point = pt;
				_column = -1;
				_columnLeftX = -1;
				_columnRightX = -1;
				_row = -1;
				_type = ClickType.undefined;
			}

			public int _column;
			public int _row; 
			public ClickType _type; 
			public Point _point;
            public int _columnLeftX;
            public int _columnRightX;
        }

		public enum ClickType
		{
			undefined = 0,
			header = 1,
			scrollLeft = 2,
			scrollRight = 3,
			resize = 4,
			row = 5,
			drag = 6
		}

        #endregion

		#region custom events

		/// <summary>
		/// Shared signature for the row and popup events; details is the row's non-empty visible
		/// cells, or for ContextMenuClick the clicked MenuItem.
		/// </summary>
		public delegate void ListViewClickEvent(Object sender, int column, int row, ArrayList details, System.Windows.Forms.MouseButtons button);
		public event ListViewClickEvent DownClick;
		public event ListViewClickEvent RowSelectedChange;
		public event ListViewClickEvent SelectedRowClick;
		public event ListViewClickEvent ContextMenuClick;

		/// <summary>
		/// Raised on Enter in the numeric input with the field index and its integer and float
		/// values.
		/// </summary>
		public delegate void NumInputEvent(int field, int val, double fval);
		public event NumInputEvent NumInputBoxChanged;

		#endregion

		// BaseListView properties
        private ArrayList _rowBackColors;
        private ArrayList _rowForeColors;
        private ArrayList _disabledRowBackColors;
        private ArrayList _disabledRowForeColors;
        private ArrayList _initialColumnOrder;
        /// <summary>
        /// Permutation recorded by SortByColumn: original row index for each sorted position.
        /// </summary>
        private ArrayList _sortedRowOrder;
		/// <summary>
		/// Per-row style names, parallel to the cell lists; only "regular" changes how a row is
		/// drawn.
		/// </summary>
		private ArrayList _variableFonts;
        /// <summary>
        /// Back buffer that OnPaint draws everything into before copying it to the screen.
        /// </summary>
        private Bitmap _bitmap;
        private Bitmap _draggingHeaderBitmap;
        private Bitmap _firstColumnBitmap;
        private Bitmap _firstColHeaderBitmap;
        private bool _clickHandled;
        private bool _allLocked;
        private bool _contextPopupEnabled;
        private bool _dragging;
        private bool _draggingHeader;
        private bool _headerMouseDown;
        private bool _listviewMouseDown;
        private bool _sortable;
        private bool _rightSideVisible;
		private bool _hasVariableFont;
        private string _emptyFieldSortString;
        /// <summary>
        /// Hit result of the most recent press, read by later mouse, key, paint and popup code.
        /// </summary>
        private ClickStruct _lastClick;
        private Color _hilightBackColor;
        private Color _hilightForeColor;
        private ColumnStruct[] _columns;
        private ContextMenu _popupMenu;
        private ContextMenu _rowsPopupMenu;
        private Font _rowFont;
        private Font _titleFont;
        private int _resizerWidth;
        private int _headerHeight;
        private int _headerMouseX;
		private int _headerClickXOffset;
        private int _headerLeftX;
        private int _headerRightX;
        private int _listviewMouseX;
        private int _listviewMouseY;
        /// <summary>
        /// Scroll offsets of the content, 0 or negative: -40 in X means the content is drawn 40
        /// pixels further left.
        /// </summary>
        private int _listviewXOffset;
        private int _listviewYOffset;
        private int _prevListviewXOffset;
        private int _prevListviewYOffset;
        private int _rowHeight;
        private int _rowHeightAdjustment;
        private int _rowSelected;
        /// <summary>
        /// The row that was already selected when the press landed, or -1; OnMouseUp needs it to
        /// decide on SelectedRowClick.
        /// </summary>
        private int _selectedRowDownClick;
		private int _scrollArrowWidth;
        private MouseEventArgs _clickHoldArgs;
        private Point _lastMouseDownPt;
		private Timer _scrollTimer;
		private Timer _clickHoldTimer;

		// NumericInput
		private NumericInputStandalone _numInput;
		/// <summary>
		/// Row marked out of order by ValueOutOfOrder, or -1; DrawColumns paints it and the row
		/// above it red.
		/// </summary>
		private int _invalidRowValueIndex;
        private const int ENTER_KEY = (char)13;
    }

	// callers use the SSMBase name for the same list view
	public class SSMBaseListView : CALDAVIOBaseListView { }
}
