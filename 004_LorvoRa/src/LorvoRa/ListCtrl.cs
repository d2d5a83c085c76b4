/*
 * Hosts a CustomList inside a Control and builds the HeaderControl on the first paint, when
 * CompleteInitialization sizes the columns, loads any saved widths and lock state from the
 * registry, and attaches the header to the list. Most properties pass straight through to the
 * inner CustomList. The list's popup, click and selection events are raised again as this
 * control's own events, and the header's lock, resize, sort and expand notices are passed back to
 * the list. Column widths and the lock state are written back to the registry on Dispose, but only
 * if the control has painted. Columns must be added before the first paint, because sizing and
 * header creation happen then.
 */
using System;
using LorvoRa.Language;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace LorvoRa
{
	public class ListCtrl : Control
	{
		private const int DRAW_OFFSET = 4;
		/// <summary>
		/// The predefined Windows root key value for HKEY_CURRENT_USER, passed to BaseRegistry on
		/// every read and write.
		/// </summary>
		private const uint HKEY_CURRENT_USER = 0x80000001;

		/// <summary>
		/// Null until the first paint that finds at least one column, which is why the members that
		/// use it check it for null first.
		/// </summary>
		protected HeaderControl	_header;
		private Font _headerFont;

		protected CustomList _custList;

		/// <summary>
		/// The requested lock state, copied to both list and header during initialization; when a
		/// registry path is set, the stored lock state replaces it afterwards.
		/// </summary>
		private bool _lockColumn;

		private bool _sorting;
		private ColumnHeaderStyle _headerStyle = ColumnHeaderStyle.Clickable;

		private bool _userToggleLock;

		private bool _horizontalScroll;

		private bool _expandingColumns;

		/// <summary>
		/// Chooses how CompleteInitialization sets the starting widths: from header text, from the
		/// widest cell, or left as they are (user); loading a saved width for column 0 switches it
		/// to user.
		/// </summary>
		private colSizing _columnSizing;

		/// <summary>
		/// Starts true and is overwritten when the registry is read, so with a registry path but no
		/// stored value the column ends up locked.
		/// </summary>
		private bool _lockedColumnRegistrySetting = true;

		/// <summary>
		/// Set by the first paint; Dispose saves settings only when this is true.
		/// </summary>
		private bool _painted;

		/// <summary>
		/// Registry subkey used for the settings; empty turns off both loading and saving, and a
		/// save clears it so the settings are written only once.
		/// </summary>
		private string _registrySettings = "";
        /// <summary>
        /// Remembered by SetRowCount so that InitRows knows how many blank rows to create.
        /// </summary>
        private int _rowCount;

        public event ListPopupEvent ShowListPopup;
		public event ListPopupEvent ItemRightClick;
		public event ListEvent SelectedIndexChanged;
        public event ListPopupEvent ItemClick;

        public enum colSizing
		{
			header,
			data,
			user
		}

		public delegate void ListPopupEvent(ListViewItem item, Point loc, bool show);
		public delegate void ListEvent(Object sender, EventArgs e);

		public ImageList Image_List
		{
			set
				{ _custList.ImageList = value; }
		}
		
		public int ImageColumn
		{
			get
				{ return _custList.ImageColumn; }
			
			set
				{ _custList.ImageColumn = value; }
		}
		
		public Font HeaderFont
		{
			get
				{ return _headerFont; }
			
			set
				{ _headerFont = value; }
		}
		
		public colSizing ColumnSizing
		{
			get
				{ return _columnSizing;	}
			
			set
				{ _columnSizing = value; }
		}

		public ColumnHeaderStyle HeaderStyle
		{
			get
				{ return _headerStyle; }
			
			set
				{ _headerStyle = value; }
		}
		public ListView.ColumnHeaderCollection Columns
		{
			get
				{ return _custList.Columns; }
		}
		
		public Color RowColorEven
		{
			get
				{ return _custList.RowColorEven; }
			
			set
				{ _custList.RowColorEven = value; }
		}
		
		public Color RowColorOdd
		{
			get
				{ return _custList.RowColorOdd; }
			
			set
				{ _custList.RowColorOdd = value; }
		}

		public ArrayList Items
		{
			get
				{ return _custList.Items; }
		}
		
		public bool LockColumn
		{
			get
				{ return _lockColumn; }
			
			set
				{ _lockColumn = value; }
		}
		
		public bool UserToggleLock
		{
			get
				{ return _userToggleLock; }
			
			set
				{ _userToggleLock = value; }
		}

		public bool ShowColumnLines
		{
			get
				{ return _custList.ShowColumnLines; }
			
			set
				{ _custList.ShowColumnLines = value; }
		}

		public bool ExpandingColumns
		{
			get
				{ return _expandingColumns; }
			
			set
				{ _expandingColumns = value; }
		}

		public bool ShowRowLines
		{
			get
				{ return _custList.ShowRowLines; }
			
			set
				{ _custList.ShowRowLines = value; }
		}

		public bool Sorting
		{
			get
				{ return _sorting; }
			
			set
				{
					_sorting = value;
					// Before the header exists, CompleteInitialization copies the value across
					// instead.
					if (_header != null)
						_header.Sorting = _sorting;
				}
		}
		
		public bool ShowHorizontalScrollbar
		{
			get
				{ return _horizontalScroll; }
			
			set
				{
					_horizontalScroll = value;
					if (_horizontalScroll == true)
					{
						_custList.ShowHScrollbar = true;
						// Keeps the header's horizontal position in step with the list's scrolling
						// through custList_HScroll.
						_custList.HorizontalScroll += new CustomList.CustomListEvent(custList_HScroll);
					}
					else
						_custList.ShowHScrollbar = false;
				}
		}
		
		public override Font Font
		{
			set
				{
					base.Font = value;
					// Reads back base.Font rather than value, so the list gets the font the base
					// Control actually resolved.
					_custList.Font = base.Font;
				}
			
			get
				{ return base.Font;	}
		}
		
		public int ItemHeight
		{
			get
				{ return _custList.ItemHeight; }
			
			set
				{ _custList.ItemHeight = value; }
		}
		
		public bool SubSplitColumn
		{
			get
				{ return _custList.SubSplitColumn ;	}
			
			set
				{ _custList.SubSplitColumn = value; }
		}
		
		public int SubSplitWidth
		{
			get
				{ return _custList.SubSplitWidth; }
			
			set
				{ _custList.SubSplitWidth = value; }
		}

		public int PopupTimerTicks
		{
			get
				{ return _custList.PopupTimerTicks; }
			
			set
				{ _custList.PopupTimerTicks = value; }
		}
		
		public int SelectedIndex
		{
			get
				{ return _custList.SelectedIndex; }
			
			set
				{ _custList.SelectedIndex = value; }
		}
        public ListCtrl()
		{
			_custList = new CustomList();
			_custList.ShowListPopup += new CustomList.CustomListPopupEvent(this.CustList_ShowPopup);
			_custList.ItemRightClick += new CustomList.CustomListPopupEvent(this.CustList_ItemRightClick);
			_custList.SelectedIndexChanged += new EventHandler(this.CustList_SelectedIndexChanged);
			_custList.ItemClick += new CustomList.CustomListPopupEvent(this.CustList_ItemClick);
		}

		public ListCtrl(bool useSS125)
		{
			_custList = new CustomList ();
			_custList.ShowListPopup += new CustomList.CustomListPopupEvent(this.CustList_ShowPopup);
			_custList.ItemRightClick += new CustomList.CustomListPopupEvent(this.CustList_ItemRightClick);
			_custList.SelectedIndexChanged += new EventHandler (this.CustList_SelectedIndexChanged);
			_custList.ItemClick += new CustomList.CustomListPopupEvent(this.CustList_ItemClick);

			// Preset appearance: locked, toggleable first column, column lines without row lines,
			// horizontal scrolling, expanding columns and alternating row colours.
			if (useSS125 == true)
			{
				LockColumn = true;
				UserToggleLock = true;
				ShowColumnLines = true;
				ShowRowLines = false;
				ShowHorizontalScrollbar = true;
				ExpandingColumns = true;
				RowColorEven = Color.SeaShell;
				RowColorOdd = Color.FromArgb(200, 208, 254);
			}
		}

		public ListCtrl (bool useSS125, string registry)
		{
			// Stored before anything else so that CompleteInitialization can load the saved
			// settings on the first paint.
			_registrySettings = registry;
			_custList = new CustomList ();
			_custList.ShowListPopup += new CustomList.CustomListPopupEvent(this.CustList_ShowPopup);
			_custList.ItemRightClick += new CustomList.CustomListPopupEvent(this.CustList_ItemRightClick);
			_custList.SelectedIndexChanged += new EventHandler (this.CustList_SelectedIndexChanged);
			_custList.ItemClick += new CustomList.CustomListPopupEvent(this.CustList_ItemClick);
			
			if (useSS125 == true)
			{
				LockColumn = true;
				UserToggleLock = true;
				ShowColumnLines = true;
				ShowRowLines = false;
				ShowHorizontalScrollbar = true;
				ExpandingColumns = true;
				RowColorEven = Color.SeaShell;
				RowColorOdd = Color.FromArgb(200, 208, 254);
			}
		}

        public int SetRowCount(int count)
        {
            _rowCount = count;
            return _custList.SetRowCount(count);
        }

        /// <summary>
        /// This and the next handlers raise the matching public event with the list's arguments,
        /// and do nothing if no one has subscribed.
        /// </summary>
        public void CustList_ShowPopup (ListViewItem item, Point loc, bool show)
		{
			if (ShowListPopup != null)
				ShowListPopup(item, loc, show);
		}

		public void CustList_ItemRightClick (ListViewItem item, Point loc, bool show)
		{
			if (ItemRightClick != null)
				ItemRightClick(item, loc, show);
		}

		public void CustList_ItemClick (ListViewItem item, Point loc, bool show)
		{
			if (ItemClick != null)
				ItemClick(item, loc, show);
		}

		private void CustList_SelectedIndexChanged (Object sender, EventArgs e)
		{
			// The sender is changed to this control, so subscribers never see the inner
			// CustomList.
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, e);
		}

		protected virtual void CompleteInitialization ()
		{
			// With no columns nothing is built and _header stays null, so OnPaint calls this again
			// on every paint until columns exist.
			if (Columns.Count <= 0) return;
			
			_header = new HeaderControl();
			_header.Sorting = Sorting;
			_header.UserToggleLock = _userToggleLock;
			_header.EnableExpand = _expandingColumns;

			// Runs before the sizing loop; if a width for column 0 is stored, ColumnSizing becomes
			// user and the loop leaves the restored widths alone.
			ListCtrlRegistrySettings(false);
			
			if (_headerFont != null)
				_header.Font = _headerFont;
			else
				_header.Font = Font;
			Graphics g = this.CreateGraphics();

			for (int counter = 0; counter < Columns.Count; counter++)
			{
				if (_columnSizing == colSizing.header)
				{			
					// Header sizing adds space for the sort icon and lock toggle, e.g. text 50
					// wide gives 50+10 = 60, then 80 with sorting, then 90 for column 0 when the
					// user can toggle the lock.
					Columns[counter].Width = (int) g.MeasureString (Columns[counter].Text, BaseGlobals.MultiAdjust(_header.Font, true, true)).Width + 10;
					if (_sorting == true)
						Columns[counter].Width += 20;
					if (_userToggleLock == true && counter == 0)
						Columns[counter].Width += 10;
				}
				else if (_columnSizing == colSizing.data)
				{
					// Data sizing keeps the widest of the header text and every row's cell in this
					// column, each plus 6; a row with too few subitems counts as an empty string.
					int max = (int)g.MeasureString(Columns[counter].Text, BaseGlobals.MultiAdjust(Font, true, true)).Width + 6;
					
					for (int i=0; i < Items.Count; i++)
					{
						ListViewItem colItem = (ListViewItem)Items[i];
						string colText = counter < colItem.SubItems.Count ? colItem.SubItems[counter].Text : "";
						int width = (int)g.MeasureString(colText, BaseGlobals.MultiAdjust(Font, true, true)).Width + 6;

						if (max < width)
							max = width;
					}
					Columns[counter].Width = max;
				}
			}

			// A first value taken from column 0; after Attach it is replaced by the header's own
			// locked width.
			_custList.LockedColumnWidth = Columns[0].Width;

			_custList.Location = new Point(0,0);
			_custList.Width = Width;
			_custList.Height = Height;
			_custList.LockColumn = _lockColumn;
			_header.LockColumn = _lockColumn;
			Controls.Add(_custList);
			_header.Attach (_custList, _headerStyle);
			// When locked, column 0 takes the width the header chose for it, which can differ from
			// the measured width.
			if (_lockColumn)
				_custList.Columns[0].Width = _header.LockedColumnWidth;
			_custList.LockedColumnWidth = _header.LockedColumnWidth;

			Controls.Add(_header);
			
			_header.ColumnLocked += new HeaderControl.ColumnChangeEvent(this.header_ColumnLocked);
			_header.ColumnResized += new HeaderControl.ColumnChangeEvent(this.header_ColumnResized);
			_header.ColumnSorted += new HeaderControl.ColumnChangeEvent(this.header_ColumnSorted);
			_header.ColumnSizing += new HeaderControl.ColumnChangeEvent(this.header_ColumnSizing);
		
			// With a registry path, the stored lock state replaces the LockColumn property on both
			// list and header.
			if (!_registrySettings.Equals(""))
			{
				_custList.LockColumn = _lockedColumnRegistrySetting;
				_header.LockColumn = _lockedColumnRegistrySetting;
			}

			g.Dispose();
		}

		protected override void Dispose (bool disposing)
		{
			// Saving needs the header's icon and toggle widths, so it is skipped if the header was
			// never built.
			if (_painted == true && _header != null)
				ListCtrlRegistrySettings(true);
			
			base.Dispose (disposing);
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			if (_header == null)
				CompleteInitialization();

			_painted = true;
			base.OnPaint (e);
		}

		/// <summary>
		/// Recalculates the list's scrollbars from its current horizontal extent, then repaints
		/// everything through Refresh.
		/// </summary>
		public void AdjustScrollbars ()
		{
			_custList.AdjustScrollbars(_custList.HorizontalExtent);
			Refresh();
		}

		public void header_ColumnLocked (ColumnEventArgs e)
		{
			_custList.ColumnLocked(e);
		}

		public void header_ColumnResized (ColumnEventArgs e)
		{
			_custList.ColumnResized(e);
		}

		public void header_ColumnSorted (ColumnEventArgs e)
		{
			_custList.ColumnSorted(e);
		}

		public void header_ColumnSizing (ColumnEventArgs e)
		{
			// Passes on where the expansion happens and marks the list as expanding a column.
			_custList.ExpandLocation = e.ExpandLocation;
			_custList.ColumnExpanding = true;
		}

		public void custList_HScroll(int scrollPos)
		{
			_header.HorizontalScroll(scrollPos);
		}

		/// <summary>
		/// With save true, writes the lock state as "true" or "false" and one width per column
		/// under LaneColumnWidth0, LaneColumnWidth1 and so on; with save false, reads them back
		/// into the columns.
		/// </summary>
		private void ListCtrlRegistrySettings (bool save)
		{
			if (_registrySettings.Equals(""))
				return;

			BaseRegistry reg = new BaseRegistry (BaseGlobals.FullFramework);
			
			if (save == true)
			{
				string lock_setting = "false";
				if (_custList.LockColumn)
					lock_setting = "true";

				reg.SetString(HKEY_CURRENT_USER,
						_registrySettings, "LaneColumnLocked", lock_setting);
				// This shrinks the live column 0, not just the stored number, so the saved width
				// leaves out the toggle area that the header adds back on load.
				if (_lockColumn)
					Columns[0].Width -= _header._TOGGLELOCKWIDTH;
				for (int i=0; i < Columns.Count; i++)
				{
					int colWidth = Columns[i].Width;
					if (_sorting == true)
						colWidth -= _header._SORTINGICONWIDTH;

					reg.SetInt(HKEY_CURRENT_USER,
							_registrySettings, 
							"LaneColumnWidth" + i, 
							colWidth);
				}
				// Clearing the path makes any later call return at once.
				_registrySettings = "";
			}
			else
			{
				string registry = reg.GetString(HKEY_CURRENT_USER,
						_registrySettings, "LaneColumnLocked");

				// Any stored text other than exactly "false" reads as locked.
				_lockedColumnRegistrySetting = registry.Equals("false") ? false : true;
				int registryWidth = reg.GetInt (HKEY_CURRENT_USER,
						_registrySettings, "LaneColumnWidth0");
				// A stored value of -1 or below leaves the width unchanged.
				Columns[0].Width = registryWidth > -1 ? registryWidth : Columns[0].Width;
				if (registryWidth > -1)
					ColumnSizing = colSizing.user;
				for (int i=1; i < Columns.Count; i++)
				{
					registryWidth = reg.GetInt (HKEY_CURRENT_USER,
							_registrySettings, 
							"LaneColumnWidth" + i);
					Columns[i].Width = registryWidth > -1 ? registryWidth : Columns[i].Width;

				}
			}
		}

		public override void Refresh()
		{
            Graphics g = CreateGraphics();

            // Only a single-column list with data sizing is measured again here; any other layout
            // keeps its widths.
            if (Columns.Count == 1)
            {
                for (int counter = 0; counter < Columns.Count; counter++)
                {
                    if (_columnSizing == colSizing.data)
                    {
                        int max = (int)g.MeasureString(Columns[counter].Text, BaseGlobals.MultiAdjust(Font, true, true)).Width + 6;

                        for (int i = 0; i < Items.Count; i++)
                        {
                            // Only each item's main text is measured, e.g. a widest text of 100
                            // gives 106 and then 126 after the extra 20 below, which the header
                            // also receives as its single-column width.
                            int width = (int)g.MeasureString(((ListViewItem)Items[i]).Text, BaseGlobals.MultiAdjust(Font, true, true)).Width + 6;

                            if (max < width)
                                max = width;
                        }
                        max += 20;
                        Columns[counter].Width = max;
                        if (_header != null)
                            _header.SingleColumnWidth = max;
                    }
                }

            }
            base.Refresh();

            if (_custList != null)
				_custList.Refresh();
            if (_header != null)
                _header.Refresh();
            g.Dispose();
        }
        
        /// <summary>
        /// Replaces all items with _rowCount blank rows; zero or a negative count leaves the list
        /// empty.
        /// </summary>
        public void InitRows()
        {
            Items.Clear();

            for (int i = _rowCount; i > 0; --i)
            {
                ListViewItem item = new ListViewItem("");
                Items.Add(item);
            }
        }

        public void EnsureVisible (int index)
        {
            if (_custList.Items.Count > 0)
            {
                // An index out of range falls back to the current selection; an empty list does
                // nothing.
                if ((index >= 0) && (index < _custList.Items.Count))
                    _custList.EnsureVisible(index);
                else
                    _custList.EnsureVisible(SelectedIndex);
            }
        }
    }
}
