/*
 * Keeps named address books of network entries (IP address, port, location, description), loads
 * them from the registry, shows the selected book in a grid and writes every book back when the
 * form closes. A one-shot timer loads the books just after construction, filling three lists that
 * run in parallel: combo items, book names and one Hashtable of entries per book, where index 0 is
 * a "new book" placeholder. Icons painted on the form act as buttons: OnMouseDown records which
 * one was pressed and OnMouseUp runs its action. Add, edit and new-book work goes through one
 * AddressDlg child control, whose ButtonClicked handler applies the result.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using LorvoRa;
using CALDAVIOCommon;
using SSMXProtocol;
namespace TelreRio {
	/// <summary>
	/// Address book window. Each grid row is found again in its book's Hashtable through a key
	/// built from the IP, port and hidden index columns joined by "-".
	/// </summary>
	public class AddressBookForm : BaseGroupForm {
		/// <summary>
		/// Predefined Win32 root handle value for HKEY_CURRENT_USER, passed to every BaseRegistry
		/// call below.
		/// </summary>
		private const uint			HKEY_CURRENT_USER = 0x80000001;

		private Button				_selectBtn;
		private Button				_closeBtn;
		private ComboBox			_bookCombo;
		/// <summary>
		/// Fires once after construction and then disables itself, so the registry load happens
		/// after the form exists.
		/// </summary>
		private Timer				_dataTimer;
		private DeviceView			_addressView;
		/// <summary>
		/// Each action icon has an enabled and a disabled image; OnPaint picks between them from
		/// the current selection state.
		/// </summary>
		private Icon				_removeBookIcon, _removeBookDisabledIcon;
		private Icon				_importBookIcon, _exportBookIcon;
		private Icon				_addSensorIcon, _addSensorDisabledIcon;
		private Icon				_editSensorIcon, _editSensorDisabledIcon;
		private Icon				_removeSensorIcon, _removeSensorDisabledIcon;
		/// <summary>
		/// Set on mouse-down over an active icon and cleared on the next left mouse-up, so an
		/// action runs only when press and release hit the same icon.
		/// </summary>
		private bool				_clickRemoveBook, _clickImportBook, _clickExportBook;
		private bool				_clickAddSensor, _clickEditSensor, _clickRemoveSensor;
		/// <summary>
		/// The one child dialog currently shown; it is removed and replaced each time a new add or
		/// edit dialog opens.
		/// </summary>
		private AddressDlg			_addressDlg;
		/// <summary>
		/// Kept parallel to _bookCombo.Items: index i in both lists belongs to combo item i, so
		/// every add and remove must touch all three at the same index.
		/// </summary>
		private ArrayList			_addressBookNames, _addressBookInfo;
		/// <summary>
		/// Combo index to return to when the new-book dialog is cancelled.
		/// </summary>
		private int					_prevSelection;
		/// <summary>
		/// Item handed in by the caller, replaced by a fresh item when the add dialog opens and by
		/// the chosen item on Select; exposed through FormItem.
		/// </summary>
		private AddressBookItem		_item;
		private ContextMenu			_contextMenu;
		private MenuItem			_cmenuEdit, _cmenuAdd, _cmenuRemove;
		/// <summary>
		/// True when the last right click landed on a row, which adds Edit and Remove to the
		/// context menu.
		/// </summary>
		private bool				_onItem;
		/// <summary>
		/// While true, clicking a row never enables the Select button.
		/// </summary>
		private bool				_connected;
		private ComboBox.ObjectCollection _comPorts;
		private string[]			_connectionTypes;

		/// <summary>
		/// Loads the icons from embedded resources, builds the combo box, the five-column grid and
		/// the Select and Close buttons, then starts the loading timer. Select stays disabled until
		/// a row click enables it.
		/// </summary>
		public AddressBookForm(ref Form parent, AddressBookItem item, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip) {
			Assembly		a;
			Stream			s;
			Font			fnt = LorvoRa.BaseGlobals.MultiAdjust("Tahoma", 8, FontStyle.Bold, true, true);

			Text = CALDAVIOMatrixStrings.STR("Address Book");
			_item = item;
			ShowTitleBar = true;
			a = Assembly.GetExecutingAssembly();
			s = a.GetManifestResourceStream("TelreRio.graphics.addrbk.ico");
			Icon = new Icon(s);
			s = a.GetManifestResourceStream("TelreRio.graphics.addrbkT.ico");
			IconCE = new Icon(s,BaseGlobals.MultiAdjust(16,true,true), BaseGlobals.MultiAdjust(16,true,true));
			s = a.GetManifestResourceStream("TelreRio.graphics.RemoveAddressBook.ico");
			_removeBookIcon = new Icon(s, 16, 16);
			s = a.GetManifestResourceStream("TelreRio.graphics.RemoveAddressBookDisabled.ico");
			_removeBookDisabledIcon = new Icon(s, 16, 16);
			s = a.GetManifestResourceStream("TelreRio.graphics.ImportAddressBook.ico");
			_importBookIcon = new Icon(s, 16, 16);
			s = a.GetManifestResourceStream("TelreRio.graphics.ExportAddressBook.ico");
			_exportBookIcon = new Icon(s, 16, 16);

			s = a.GetManifestResourceStream("TelreRio.graphics.addSensor.ico");
			_addSensorIcon = new Icon(s, 16, 16);
			s = a.GetManifestResourceStream("TelreRio.graphics.addSensorDisabled.ico");
			_addSensorDisabledIcon = new Icon(s, 16, 16);
			s = a.GetManifestResourceStream("TelreRio.graphics.editSensor.ico");
			_editSensorIcon = new Icon(s, 16, 16);
			s = a.GetManifestResourceStream("TelreRio.graphics.editSensorDisabled.ico");
			_editSensorDisabledIcon = new Icon(s, 16, 16);
			s = a.GetManifestResourceStream("TelreRio.graphics.removeSensor.ico");
			_removeSensorIcon = new Icon(s, 16, 16);
			s = a.GetManifestResourceStream("TelreRio.graphics.removeSensorDisabled.ico");
			_removeSensorDisabledIcon = new Icon(s, 16, 16);

			DefaultColor = LorvoRa.CALDAVIOColors._FormBackground;
			BackColor = DefaultColor;
			_bookCombo = new ComboBox();
			_bookCombo.Font = fnt;
			// The combo's x position differs by one unit depending on whether the app runs on the
			// full framework.
			if (BaseGlobals.FullFramework)	{
				_bookCombo.Bounds = BaseGlobals.MultiAdjust(5,8,140,17,true,true,true);
			}
			else	{
				_bookCombo.Bounds = BaseGlobals.MultiAdjust(4,8,140,17,true,true,true);
			}
			_bookCombo.SelectedIndexChanged += new System.EventHandler(BookComboSelectedIndexChanged);
			_bookCombo.MouseDown += new MouseEventHandler(BookCombo_MouseDown);
			Controls.Add(_bookCombo);
 
			_addressView = new DeviceView();
			_addressView.RowClick += new DeviceView.DeviceViewClickEvent(AddressViewRowClick);
			DeviceView.ColumnStruct cs1;
			// IP Address
			cs1 = new DeviceView.ColumnStruct();
			cs1._title = CALDAVIOMatrixStrings.STR("IP Address");
			cs1._width = 59;
			// The IP column is drawn wider when not on the full framework.
			if (!BaseGlobals.FullFramework)	{
				cs1._width = 66;
			}
			cs1._selectable = true;
			cs1._draggable = true;
			cs1._hasHeader = true;
			cs1._scrollable = true;
			cs1._enabled = true;
			cs1._strings = new ArrayList();
			// Port
			DeviceView.ColumnStruct cs2;
			cs2 = new DeviceView.ColumnStruct();
			cs2._title = CALDAVIOMatrixStrings.STR("Port");
			cs2._width = 35;
			cs2._strings = new ArrayList();
			cs2._selectable = true;
			cs2._draggable = true;
			cs2._hasHeader = true;
			cs2._scrollable = true;
			cs2._enabled = true;
			// Location
			DeviceView.ColumnStruct cs3;
			cs3 = new DeviceView.ColumnStruct();
			cs3._title = CALDAVIOMatrixStrings.STR("Location");
			cs3._width = 70;
			cs3._strings = new ArrayList();
			cs3._selectable = true;
			cs3._draggable = true;
			cs3._hasHeader = true;
			cs3._scrollable = true;
			cs3._enabled = true;
			// Description
			DeviceView.ColumnStruct cs4;
			cs4 = new DeviceView.ColumnStruct();
			cs4._title = CALDAVIOMatrixStrings.STR("Description");
			cs4._width = 71;
			cs4._strings = new ArrayList();
			cs4._selectable = true;
			cs4._draggable = false;
			cs4._hasHeader = true;
			cs4._scrollable = true;
			cs4._enabled = true;
			// Extra --- hidden column for hashing references
			DeviceView.ColumnStruct cs5;
			cs5 = new DeviceView.ColumnStruct();
			cs5._strings = new ArrayList();
			cs5._selectable = false;
			cs5._draggable = false;
			cs5._hasHeader = false;
			cs5._scrollable = false;
			cs5._enabled = false;
			// Column order matters: indexes 0, 1 and 4 form the lookup key, and 0 to 3 are filled
			// from item fields in this order everywhere.
			_addressView.Columns = new DeviceView.ColumnStruct[5] {cs1,cs2,cs3,cs4,cs5};
			_addressView.VScrollLargeChange = 8;
			_addressView.AllowScrollBar = true;
			Controls.Add(_addressView);
			_addressView.TitleFont = BaseGlobals.MultiAdjust(new Font("Tahoma",7F,FontStyle.Bold), true, false);
			_addressView.RowFont = BaseGlobals.MultiAdjust(new Font("Tahoma",7F,FontStyle.Bold), true, false);
			_addressView.Bounds = BaseGlobals.MultiAdjust(4,30,226,180,true,true,true);
			// Closing, by either button or the window frame, runs FormClosed, which saves every
			// book to the registry.
			Closed +=new EventHandler(this.FormClosed);
 
			_selectBtn = new Button();
			_selectBtn.Text = CALDAVIOMatrixStrings.STR("Select");
			_selectBtn.Font = fnt;
			_selectBtn.Bounds = BaseGlobals.MultiAdjust(50,251,64,17,true,true,true);
			_selectBtn.BackColor = MatrixColors._DefaultControls;
			_selectBtn.Click +=new System.EventHandler(this.SelectBtnClick);
			_selectBtn.Enabled = false;
			_closeBtn = new Button();
			_closeBtn.Text = CALDAVIOMatrixStrings.STR("Close");
			_closeBtn.Font = fnt;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(121,251,64,17,true,true,true);
			_closeBtn.BackColor = MatrixColors._DefaultControls;
			_closeBtn.Click +=new System.EventHandler(this.CloseBtnClick);
			Controls.Add(_selectBtn);
			Controls.Add(_closeBtn);

			_dataTimer = new Timer();
			// The 30 ms delay only defers loading past construction; the tick handler turns the
			// timer off at once.
			_dataTimer.Interval = 30;
			_dataTimer.Tick +=new EventHandler(this.DataTimerTick);
			_dataTimer.Enabled = true;
			_clickRemoveBook = false;
			_clickImportBook = false;
			_clickExportBook = false;
			_clickAddSensor = false;
			_clickEditSensor = false;
			_clickRemoveSensor = false;
			// Menu items are rebuilt on every popup, so the menu always matches _onItem.
			_contextMenu = new ContextMenu();
			_contextMenu.Popup += new EventHandler(this.ContextMenuPopup);
			_onItem = false;
		}

		protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

		public AddressBookItem FormItem {
			get { return _item; }
			set { _item = value; }
		}

		/// <summary>
		/// Setting true opens the add-entry dialog right away; the flag also keeps Select disabled
		/// on later row clicks.
		/// </summary>
		public bool Connected {
			set {
				_connected = value;
				if (_connected) {
					NewBtnClick();
				}
			}
		}

		public string Description {
			set { _item.Description = value; }
		}

		public string LocationString {
			set { _item.Location = value; }
		}

		public ComboBox.ObjectCollection ComPorts {
			get { return _comPorts; }
			set { _comPorts = value; }
		}

		/// <summary>
		/// Copies the given array element by element; a null or empty array leaves any earlier
		/// value in place.
		/// </summary>
		public string[] ConnectionTypes {
			set {
				if (value != null && value.Length != 0) 	{
					_connectionTypes = new string[value.Length];
					for (int j = 0; j < _connectionTypes.Length; j++) {
						_connectionTypes[j] = value[j];
					}
				}
			}
		}

		/// <summary>
		/// Applies the add dialog: on OK the new entry goes into the selected book and becomes a
		/// new last row; on Cancel the dialog is only hidden.
		/// </summary>
		private void AddressDlgAddButtonClicked(object sender, bool result) {
			if (result) {
				// If the loading timer has not fired yet, loads now so _addressBookInfo exists;
				// disabling the timer first keeps the load from running twice.
				if (_dataTimer.Enabled) {
					_dataTimer.Enabled = false;
					RetrieveAddressBooks();
				}
				AddressBookItem item;
				Hashtable hash;
				// Index 0 is the placeholder and -1 means nothing is selected; neither has a
				// Hashtable of entries, so the dialog closes without adding.
				if (_bookCombo.SelectedIndex < 1) {
					_addressDlg.Hide();
					return;
				}
				item = _addressDlg.Item;
				hash = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				// Raises _idx until the item's Id_Tag is not already a key. For example, adding a
				// second entry with the same IP and port as an entry at _idx 0 stores the new one
				// with _idx 1.
				while (hash.ContainsKey(item.Id_Tag)) {
					item._idx++;
				}
				hash.Add(item.Id_Tag,item);
				// One value goes to each of the five columns so that all column lists stay the
				// same length and row indexes stay aligned.
				_addressView.Columns[0]._strings.Add (item.IP_Address);
				_addressView.Columns[1]._strings.Add (item.IP_Port);
				_addressView.Columns[2]._strings.Add (item.Location);
				_addressView.Columns[3]._strings.Add (item.Description);
				_addressView.Columns[4]._strings.Add ("" + item._idx);
				_addressView.Refresh();
			}
			_addressDlg.Hide();
		}

		/// <summary>
		/// Applies the edit dialog. The old entry is found through the selected row's key and
		/// removed, then the dialog's item is stored under its possibly new Id_Tag and the same row
		/// is rewritten in place.
		/// </summary>
		private void AddressDlgEditButtonClicked(object sender, bool result) {
			if (result) {
				string		id_Tag;
				Hashtable	hash;
				AddressBookItem item;

				hash = (Hashtable) _addressBookInfo[_bookCombo.SelectedIndex];
				id_Tag = _addressView.Columns[0]._strings[_addressView.RowSelected]
					+ "-" + (string)_addressView.Columns[1]._strings[_addressView.RowSelected]
					+ "-" + (string)_addressView.Columns[4]._strings[_addressView.RowSelected];
				item = (AddressBookItem)hash[id_Tag];
				// Removing first keeps the entry from colliding with its own old key when the IP
				// and port are unchanged.
				hash.Remove(item.Id_Tag);
				item = _addressDlg.Item;
				while (hash.ContainsKey(item.Id_Tag)) {
					item._idx++;
				}
				hash.Add(item.Id_Tag,item);
				_addressView.Columns[0]._strings[_addressView.RowSelected] = item.IP_Address;
				_addressView.Columns[1]._strings[_addressView.RowSelected] = item.IP_Port;
				_addressView.Columns[2]._strings[_addressView.RowSelected] = item.Location;
				_addressView.Columns[3]._strings[_addressView.RowSelected] = item.Description;
				_addressView.Columns[4]._strings[_addressView.RowSelected] = "" + item._idx;
				_addressView.Refresh();
			}
			_addressDlg.Hide();
		}

		/// <summary>
		/// Handles the new-book dialog. OK with a non-blank name appends the book to all three
		/// parallel lists and selects it; a blank name adds nothing; Cancel returns the combo to
		/// the book chosen before.
		/// </summary>
		private void AddressDlgNewBookClicked(object sender, bool result) {
			if (result) {
				if (_addressDlg.Description.Trim().Length > 0) {
					int index = _bookCombo.Items.Add(_addressDlg.Description);
					_addressBookNames.Add(_addressDlg.Description);
					_addressBookInfo.Add(new Hashtable());
					// Selecting the new index raises BookComboSelectedIndexChanged, which clears
					// the grid and loads the empty book.
					_bookCombo.SelectedIndex = index;
					_addressView.ClearAll();
				}
			}
			else {
				_bookCombo.SelectedIndex = _prevSelection;
			}
			_addressDlg.Hide();
		}

		/// <summary>
		/// Runs once: the timer is switched off before loading, and a wait cursor shows during the
		/// registry reads.
		/// </summary>
		private void DataTimerTick(object sender, EventArgs e) {
			_dataTimer.Enabled = false;
			Cursor.Current = Cursors.WaitCursor;
			RetrieveAddressBooks();
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Left empty so the form is not erased separately; OnPaint clears and fills the off-screen
		/// bitmap itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) {
		}

		/// <summary>
		/// Draws everything into _bitmap and copies it to the screen in one step. All icons are
		/// drawn in their enabled state first and then overdrawn according to state: with no book
		/// selected the book and entry icons show as disabled and the grid is disabled, and with a
		/// book but no row selected only remove and edit entry show as disabled.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			Graphics	g = Graphics.FromImage(_bitmap);
			PaintEventArgs	pe = new PaintEventArgs(g, e.ClipRectangle);

			g.Clear(BackColor);
			base.OnPaintBackground(pe);
			base.OnPaint(pe);
			BaseGlobals.DrawIcon(g, _removeBookIcon, 150, 10, true);
			BaseGlobals.DrawIcon(g, _importBookIcon, 170, 10, true);
			BaseGlobals.DrawIcon(g, _exportBookIcon, 190, 10, true);
			BaseGlobals.DrawIcon(g, _addSensorIcon, 6, 213, true);
			BaseGlobals.DrawIcon(g, _removeSensorIcon, 25, 212, true);
			BaseGlobals.DrawIcon(g, _editSensorIcon, 45, 212, true);
			if (_bookCombo.SelectedIndex >= 0) {
				BaseGlobals.DrawIcon(g, _removeBookIcon, 150, 10, true);
				if (_addressView.RowSelected >= 0) {
					BaseGlobals.DrawIcon(g, _removeSensorIcon, 25, 212, true);
					BaseGlobals.DrawIcon(g, _editSensorIcon, 45, 212, true);
				}
				else {
					BaseGlobals.DrawIcon(g, _removeSensorDisabledIcon, 25, 212, true);
					BaseGlobals.DrawIcon(g, _editSensorDisabledIcon, 45, 212, true);
				}
				_addressView.Enabled = true;
			}
			else {
				BaseGlobals.DrawIcon(g, _addSensorDisabledIcon, 5, 212, true);
				BaseGlobals.DrawIcon(g, _removeBookDisabledIcon, 150, 10, true);
				BaseGlobals.DrawIcon(g, _removeSensorDisabledIcon, 25, 212, true);
				BaseGlobals.DrawIcon(g, _editSensorDisabledIcon, 45, 212, true);
				_addressView.Enabled = false;
			}
			e.Graphics.DrawImage(_bitmap, 0, 0);
			g.Dispose();
		}

		/// <summary>
		/// Saves the books before disposing, so registry writes happen while the combo and lists
		/// are still intact.
		/// </summary>
		private void FormClosed(object sender, EventArgs e) {
			StoreAddressBooks();
			Dispose(true);
		}

		/// <summary>
		/// Shows a pressed look under the left button and remembers which icon was pressed. Remove
		/// book, export and add entry need a real book (index above 0), remove and edit entry need
		/// a selected row, and import is always available. Only the first matching icon is handled.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			// Clears the menu set by a right click on a row, so later clicks elsewhere do not pop
			// it up.
			ContextMenu = null;
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left) {
				Graphics g = CreateGraphics();
				Rectangle rectRemoveBook = new Rectangle(150,10,17,17);
				Rectangle rectImportBook = new Rectangle(170,10,17,17);
				Rectangle rectExportBook = new Rectangle(190,10,17,17);
				Rectangle rectAddSensor = new Rectangle(5,212,17,17);
				Rectangle rectRemoveSensor = new Rectangle(25,212,17,17);
				Rectangle rectEditSensor = new Rectangle(45,212,17,17);
				// Hit rectangles are given in base units and scaled with MultiAdjust to compare
				// with mouse pixels.
				if(BaseGlobals.MultiAdjust(rectRemoveBook,true,true,true).Contains(e.X, e.Y) && _bookCombo.SelectedIndex > 0) {
					// Pressed look: the icon moves by one unit, the right and bottom edges are
					// drawn black and the top and left white.
					BaseGlobals.FillRectangle(g, DefaultColor, rectRemoveBook, true);
					BaseGlobals.DrawIcon(g, _removeBookIcon, 151, 11, true);
					BaseGlobals.DrawLine(g, Color.Black, 167, 10, 167, 27, true);
					BaseGlobals.DrawLine(g, Color.Black, 150, 27, 167, 27, true);
					BaseGlobals.DrawLine(g, Color.White, 150, 10, 167, 10, true);
					BaseGlobals.DrawLine(g, Color.White, 150, 10, 150, 27, true);
					_clickRemoveBook = true;
				}
				else if(BaseGlobals.MultiAdjust(rectImportBook,true,true,true).Contains(e.X, e.Y)) {
					BaseGlobals.FillRectangle(g, DefaultColor, rectImportBook, true);
					BaseGlobals.DrawIcon(g, _importBookIcon, 171, 11, true);
					BaseGlobals.DrawLine(g, Color.Black, 187, 10, 187, 27, true);
					BaseGlobals.DrawLine(g, Color.Black, 170, 27, 187, 27, true);
					BaseGlobals.DrawLine(g, Color.White, 170, 10, 187, 10, true);
					BaseGlobals.DrawLine(g, Color.White, 170, 10, 170, 27, true);
					_clickImportBook = true;
				}
				else if(BaseGlobals.MultiAdjust(rectExportBook,true,true,true).Contains(e.X, e.Y) && _bookCombo.SelectedIndex > 0) {
					BaseGlobals.FillRectangle(g, DefaultColor, rectExportBook, true);
					BaseGlobals.DrawIcon(g, _exportBookIcon, 191, 11, true);
					BaseGlobals.DrawLine(g, Color.Black, 207, 10, 207, 27, true);
					BaseGlobals.DrawLine(g, Color.Black, 190, 27, 207, 27, true);
					BaseGlobals.DrawLine(g, Color.White, 190, 10, 207, 10, true);
					BaseGlobals.DrawLine(g, Color.White, 190, 10, 190, 27, true);
					_clickExportBook = true;
				}
				else if(BaseGlobals.MultiAdjust(rectAddSensor,true,true,true).Contains(e.X, e.Y) && _bookCombo.SelectedIndex > 0) {
					BaseGlobals.FillRectangle(g, DefaultColor, rectAddSensor, true);
					BaseGlobals.DrawIcon(g, _addSensorIcon, 6, 213, true);
					BaseGlobals.DrawLine(g, Color.Black, 22, 212, 22, 229, true);
					BaseGlobals.DrawLine(g, Color.Black, 5, 229, 22, 229, true);
					BaseGlobals.DrawLine(g, Color.White, 5, 212, 22, 212, true);
					BaseGlobals.DrawLine(g, Color.White, 5, 212, 5, 229, true);
					_clickAddSensor = true;
				}
				else if(BaseGlobals.MultiAdjust(rectRemoveSensor,true,true,true).Contains(e.X, e.Y) && _addressView.RowSelected > -1) {
					BaseGlobals.FillRectangle(g, DefaultColor, rectRemoveSensor, true);
					BaseGlobals.DrawIcon(g, _removeSensorIcon, 26, 213, true);
					BaseGlobals.DrawLine(g, Color.Black, 42, 212, 42, 229, true);
					BaseGlobals.DrawLine(g, Color.Black, 25, 229, 42, 229, true);
					BaseGlobals.DrawLine(g, Color.White, 25, 212, 42, 212, true);
					BaseGlobals.DrawLine(g, Color.White, 25, 212, 25, 229, true);
					_clickRemoveSensor = true;
				}
				else if(BaseGlobals.MultiAdjust(rectEditSensor,true,true,true).Contains(e.X, e.Y) && _addressView.RowSelected > -1) {
					BaseGlobals.FillRectangle(g, DefaultColor, rectEditSensor, true);
					BaseGlobals.DrawIcon(g, _editSensorIcon, 46, 213, true);
					BaseGlobals.DrawLine(g, Color.Black, 62, 212, 62, 229, true);
					BaseGlobals.DrawLine(g, Color.Black, 45, 229, 62, 229, true);
					BaseGlobals.DrawLine(g, Color.White, 45, 212, 62, 212, true);
					BaseGlobals.DrawLine(g, Color.White, 45, 212, 45, 229, true);
					_clickEditSensor = true;
				}
				g.Dispose();
			}
		}

		/// <summary>
		/// Runs the pressed icon's action only if the button is released inside that icon; the flag
		/// is always cleared and the area invalidated so OnPaint restores the normal icon.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left) {
				// Release rectangles start one unit earlier and are 19 units wide, slightly larger
				// than the 17-unit press areas.
				var rectRemoveBook = BaseGlobals.MultiAdjust(150,9,19,19,true,true,true);
				var rectImportBook = BaseGlobals.MultiAdjust(170,9,19,19,true,true,true);
				var rectExportBook = BaseGlobals.MultiAdjust(190,9,19,19,true,true,true);
				var rectAddSensor = BaseGlobals.MultiAdjust(5,211,19,19,true,true,true);
				var rectRemoveSensor = BaseGlobals.MultiAdjust(25,211,19,19,true,true,true);
				var rectEditSensor = BaseGlobals.MultiAdjust(45,211,19,19,true,true,true);

				if (_clickRemoveBook) {
					if (rectRemoveBook.Contains(e.X, e.Y)) {
						RemoveBook();
					}
					_clickRemoveBook = false;
					Invalidate(rectRemoveBook);
				}
				else if (_clickImportBook) {
					if (rectImportBook.Contains(e.X, e.Y)) {
						ImportBook();
					}
					_clickImportBook = false;
					Invalidate(rectImportBook);
				}
				else if (_clickExportBook) {
					if (rectExportBook.Contains(e.X, e.Y)) {
						ExportBook();
					}
					_clickExportBook = false;
					Invalidate(rectExportBook);
				}
				else if (_clickAddSensor) {
					if (rectAddSensor.Contains(e.X, e.Y)) {
						NewBtnClick();
					}
					_clickAddSensor = false;
					Invalidate(rectAddSensor);
				}
				else if (_clickRemoveSensor) {
					if (rectRemoveSensor.Contains(e.X, e.Y)) {
						RemoveBtnClick();
					}
					_clickRemoveSensor = false;
					Invalidate(rectRemoveSensor);
				}
				else if (_clickEditSensor) {
					if (rectEditSensor.Contains(e.X, e.Y)) {
						EditBtnClick();
					}
					_clickEditSensor = false;
					Invalidate(rectEditSensor);
				}
			}
		}

		/// <summary>
		/// Disposes the grid before Close; Close still raises Closed, so the books are saved.
		/// </summary>
		private void CloseBtnClick(object sender, EventArgs e) {
			_addressView.Dispose();
			Close();
		}

		/// <summary>
		/// With no row selected nothing happens and the form stays open.
		/// </summary>
		private void SelectBtnClick(object sender, System.EventArgs e) {
		// Get the address from the selected line and return it as the dialogs' return code.
			if (_addressView.RowSelected > -1)	{
				string strKey = _addressView.Columns[0]._strings[_addressView.RowSelected]
					+ "-" + (string)_addressView.Columns[1]._strings[_addressView.RowSelected]
					+ "-" + (string)_addressView.Columns[4]._strings[_addressView.RowSelected];
				var hs = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				AddressBookItem item = (AddressBookItem)hs[strKey];
				// The chosen entry becomes FormItem, which the caller can read once the dialog
				// returns OK.
				_item = item;
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Opens the add-entry dialog, filled in with the IP address and port taken from
		/// SSMXProtocol.TelreRio. _item is replaced by this new item even if the dialog is later
		/// cancelled.
		/// </summary>
		private void NewBtnClick() {
			if (_addressDlg != null) {
				Controls.Remove(_addressDlg);
			}
			_addressDlg = new AddressDlg(AddressDlg.Style.new_address);
			_addressDlg.Bounds = BaseGlobals.MultiAdjust(7, 28, 220, 145, true, true, true);
			_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgAddButtonClicked);
			AddressBookItem item = new AddressBookItem();
			item.IP_Address = SSMXProtocol.TelreRio.IpAddress;
			item.IP_Port = SSMXProtocol.TelreRio.IpPort.ToString();
			_item = item;
			_addressDlg.Item = item;
			Controls.Add(_addressDlg);
			_addressDlg.Show();
			_addressDlg.BringToFront();
		}

		/// <summary>
		/// Opens the edit dialog when show is true.
		/// </summary>
		private void AddressViewShowListPopup(ListViewItem item, Point loc, bool show) {
			if (show) {
				EditBtnClick();
			}
		}

		/// <summary>
		/// Finds the selected row's entry through its key and opens an edit dialog on it; the
		/// taller bounds (240 against 145 for add) fit the edit style.
		/// </summary>
		private void EditBtnClick() {
			if (_addressView.RowSelected > -1) {
				string strKey;
				Hashtable hash;
				AddressBookItem item;

				hash = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				strKey = _addressView.Columns[0]._strings[_addressView.RowSelected]
					+ "-" + (string)_addressView.Columns[1]._strings[_addressView.RowSelected]
					+ "-" + (string)_addressView.Columns[4]._strings[_addressView.RowSelected];
				item = (AddressBookItem)hash[strKey];
				if (_addressDlg != null) {
					Controls.Remove(_addressDlg);
				}
				_addressDlg = new AddressDlg(AddressDlg.Style.edit_address);
				_addressDlg.Bounds = BaseGlobals.MultiAdjust(7, 28, 220, 240, true, true, true);
				_addressDlg.Item = item;
				_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgEditButtonClicked);
				Controls.Add(_addressDlg);
				_addressDlg.Show();
				_addressDlg.BringToFront();
			}
		}

		/// <summary>
		/// Deletes the selected entry from its book and from every column, hidden one included,
		/// then keeps the selection inside the rows. For example, with 3 rows and row 2 removed, 2
		/// rows remain and RowSelected becomes 1; removing the only row leaves -1.
		/// </summary>
		private void RemoveBtnClick() {
			if (_addressView.RowSelected > -1)	{
				string strKey = _addressView.Columns[0]._strings[_addressView.RowSelected]
					+ "-" + (string)_addressView.Columns[1]._strings[_addressView.RowSelected]
					+ "-" + (string)_addressView.Columns[4]._strings[_addressView.RowSelected];
				Hashtable hash = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				hash.Remove((string)strKey);
				for (int i = 0; i < _addressView.Columns.Length; i++) 	{
					_addressView.Columns[i]._strings.RemoveAt(_addressView.RowSelected);
				}
				if (_addressView.RowSelected >= _addressView.Columns[0]._strings.Count) 	{
					_addressView.RowSelected = _addressView.Columns[0]._strings.Count - 1;
				}
				_addressView.Refresh();
			}
		}

		/// <summary>
		/// After a Yes, deletes the selected book's registry subkey and removes it at the same
		/// index from all three parallel lists. The grid is cleared first, and index 1 is selected
		/// if any real book remains.
		/// </summary>
		private void RemoveBook() {
			Rectangle parentRect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
			MessageDlg mdlg = new MessageDlg(CALDAVIOMatrixStrings.STR("The selected Address Book will be deleted. Continue?"),
											3,true,parentRect);
			mdlg.Text = CALDAVIOMatrixStrings.STR("Warning!");
			mdlg.Icon = Icon;
			if (mdlg.ShowDialog() == DialogResult.Yes)	{
				_addressView.ClearAll();
				_addressView.Refresh();
				int selection = _bookCombo.SelectedIndex;
				var reg = new BaseRegistry(BaseGlobals.FullFramework);
				reg.DeleteKey(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks\" + (string)_addressBookNames[selection]);
				_addressBookInfo.RemoveAt(selection);
				_addressBookNames.RemoveAt(selection);
				_bookCombo.Items.RemoveAt(selection);
				// Count above 1 means at least one real book besides the placeholder at index 0.
				if (_bookCombo.Items.Count > 1) {
					_bookCombo.SelectedIndex = 1;
				}
				RefreshButtons();
			}
		}

		/// <summary>
		/// Imports an .abf file as a book named after the file. For example, a file
		/// "C:\books\Office.abf" gives the folder "C:\books\" (stored with its trailing separator
		/// as LastImportLocation) and the book name "Office". A name matching an existing combo
		/// item asks before replacing; any answer other than Yes cancels the import.
		/// </summary>
		private void ImportBook() {
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			Form parent = this;
			OpenSaveDialog osd = new OpenSaveDialog(ref parent,
											ActualLocation,
											true,true,true,
											CALDAVIOMatrixStrings.STR("Address Book Files") + " (*.abf)|*.abf");
			osd.IconCE = IconCE;
			osd.Icon = Icon;
			string importLocation = reg.GetString(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks", "LastImportLocation");
			osd.FileName = importLocation; // Set initial directory
			if (osd.ShowDialog() == DialogResult.OK) {
				string fileName = osd.FileName;
				int	indx = fileName.LastIndexOf(Path.DirectorySeparatorChar)+1;
				importLocation = fileName.Substring(0, indx);
				int	len  = fileName.LastIndexOf(".") - indx;
				fileName = fileName.Substring(indx, len);
				reg.SetString(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks", "LastImportLocation", importLocation);
				bool replace = false;
				int replaceIndx = -1;
				for (int i = 0; i < _bookCombo.Items.Count; i ++) {
					if (((string)_bookCombo.Items[i]).Equals(fileName)) 	{
						Rectangle parentRect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
						MessageDlg mdlg = new MessageDlg(CALDAVIOMatrixStrings.STR("Replace the existing address book named: ") + fileName,
										3,true,parentRect);
						mdlg.Text = CALDAVIOMatrixStrings.STR("Replace");
						mdlg.Icon = Icon;
						if (mdlg.ShowDialog() != DialogResult.Yes)	{
							return; // Don't import
						}
						replace = true;
						replaceIndx = i;
						break;
					}
				}
				StreamReader sr;
				try	{
					// Any failure opening the file shows a message and imports nothing; the lists
					// have not been touched yet at this point.
					sr = new StreamReader(osd.FileName);
				}
				catch	{
					Rectangle parentRect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
					MessageDlg mdlg = new MessageDlg(CALDAVIOMatrixStrings.STR("Cannot open address book file!"),
										4,true,parentRect);
					mdlg.Text = CALDAVIOMatrixStrings.STR("Cannot open");
					mdlg.Icon = Icon;
					mdlg.ShowDialog();
					return;
				}
				Hashtable hash = null;
				// Replacing clears the existing Hashtable in place, so its index in the parallel
				// lists stays valid; a new book is appended to all three.
				if (replace)	{
					hash = (Hashtable)_addressBookInfo[replaceIndx];
					hash.Clear();
				}
				else {
					hash = new Hashtable();
					_addressBookInfo.Add(hash);
					_addressBookNames.Add(fileName);
					replaceIndx = _bookCombo.Items.Add(fileName);
				}
				for(;;) {
					string str = sr.ReadLine();
					if (str == null) {
						break;
					}
					// Only lines starting with "Matrix" become entries; any other line is skipped.
					if (str.StartsWith("Matrix"))	{
						AddressBookItem item = new AddressBookItem(str);
						// Duplicate keys inside the file are kept as separate entries by raising
						// _idx, the same way as the add dialog does.
						while (hash.ContainsKey(item.Id_Tag)) {
							item._idx++;
						}
						hash.Add(item.Id_Tag,item);
					}
				}
				sr.Close();
				// Selecting the imported book reloads the grid through
				// BookComboSelectedIndexChanged.
				_bookCombo.SelectedIndex = replaceIndx;
			}
		}

		/// <summary>
		/// Writes every entry of the selected book to a file, one item.toString() line each,
		/// overwriting any existing file. Line order follows Hashtable enumeration, not the grid
		/// order.
		/// </summary>
		private void ExportBook() {
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			// Export needs a real book; index 0 or none selected shows a prompt instead.
			if (_bookCombo.SelectedIndex < 1) {
				Rectangle parentRect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
				MessageDlg mdlg = new MessageDlg(CALDAVIOMatrixStrings.STR("Please select an address book"),
												1,true,parentRect);
				mdlg.Text = CALDAVIOMatrixStrings.STR("Select");
				mdlg.Icon = Icon;
				mdlg.ShowDialog();
				return;
			}
			Form parent = this;
			OpenSaveDialog osd = new OpenSaveDialog(ref parent,
											ActualLocation,
											true,true,true,
											CALDAVIOMatrixStrings.STR("Address Book Files") + " (*.abf)|*.abf");
			osd.Icon = Icon;
			osd.IconCE = IconCE;
			osd.FileName = (string)_bookCombo.Items[_bookCombo.SelectedIndex]+ ".abf"; // Save initial file name
			string importLocation = reg.GetString(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks", "LastExportLocation");
			osd.FolderSelection = true;
			osd.FileName = importLocation; // Set initial directory
			if (osd.ShowDialog() == DialogResult.OK) {
				StreamWriter sw;
				try	{
					sw = new StreamWriter(osd.FileName, false);
				}
				catch	{
					Rectangle parentRect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
					MessageDlg mdlg = new MessageDlg(CALDAVIOMatrixStrings.STR("Cannot open address book file!"),
										4,true,parentRect);
					mdlg.Text = CALDAVIOMatrixStrings.STR("Cannot open");
					mdlg.Icon = Icon;
					mdlg.ShowDialog();
					return;
				}
				Hashtable hash = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				IEnumerator e = hash.GetEnumerator();
				while (e.MoveNext()) {
					DictionaryEntry pair = (DictionaryEntry)e.Current;
					AddressBookItem item = (AddressBookItem)pair.Value;
					sw.WriteLine(item.toString());
				}
				sw.Close();
				// The folder is stored without a trailing separator, unlike the import location.
				importLocation = osd.FileName.Substring(0, osd.FileName.LastIndexOf(Path.DirectorySeparatorChar));
				reg.SetString(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks", "LastExportLocation", importLocation);
			}
		}

		/// <summary>
		/// Select is enabled only when a row is selected and the form is not in connected mode; the
		/// icons are then repainted to match.
		/// </summary>
		private void AddressViewRowClick(object sender, int column, int row, ArrayList details) {
			if (_addressView.RowSelected > -1 && !_connected) {
				_selectBtn.Enabled = true;
				_selectBtn.Refresh();
			}
			else {
				_selectBtn.Enabled = false;
				_selectBtn.Refresh();
			}
			RefreshButtons();
		}

		/// <summary>
		/// Writes the active index, then each real book as value "Book"+i (i from 1) with its
		/// entries under a subkey named after the book as entry0, entry1 and so on.
		/// </summary>
		private void StoreAddressBooks() {
			var reg = new BaseRegistry(BaseGlobals.FullFramework);
			reg.SetInt(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks", "ActiveBook", _bookCombo.SelectedIndex);
			int last = 0;
			for (int i = 1; i < _bookCombo.Items.Count; i ++)	{
				reg.SetString(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks", "Book"+i, (string)_bookCombo.Items[i]);
				Hashtable hash = (Hashtable)_addressBookInfo[i];
				IEnumerator e = hash.GetEnumerator();
				int j = 0;
				while (e.MoveNext()) {
					DictionaryEntry pair = (DictionaryEntry)e.Current;
					AddressBookItem item = (AddressBookItem)pair.Value;
					string data = item.toString();
					reg.SetString(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks\" + (string)_bookCombo.Items[i], "entry"+j, data);
					j ++;
				}
				// Deletes leftover values past the new count while DeleteValue returns 0. For
				// example, a book once saved with 5 entries and now holding 3 rewrites entry0 to
				// entry2, deletes entry3 and entry4, and stops when entry5 is not found.
				while (reg.DeleteValue(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks\" + (string)_bookCombo.Items[i], "entry" + j) == 0)	{
					j++;
				}
				last = i;
			}
			// The same cleanup for book names: with 2 books, Book3, Book4 and so on are deleted
			// until one is missing, so the numbering read back stays contiguous.
			do {
				last ++;
			} while (reg.DeleteValue(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks",
							"Book" + last) == 0);
		}

		/// <summary>
		/// Builds the parallel lists from the registry. Index 0 holds the placeholder in all three
		/// lists, and books are read as Book1, Book2 and so on until an empty name. Because reading
		/// stops at the first gap, the contiguous numbering that StoreAddressBooks writes is
		/// required.
		/// </summary>
		private void RetrieveAddressBooks() {
			var reg = new BaseRegistry(BaseGlobals.FullFramework);
			_addressBookNames = new ArrayList();
			_addressBookNames.Add(CALDAVIOMatrixStrings.STR("New"));
			_bookCombo.Items.Add(CALDAVIOMatrixStrings.STR("<< New Book >>"));
			// Also initizlie a ArrayList of Hashtables to parallel the address book names.
			_addressBookInfo = new ArrayList();
			// The placeholder slot holds an ArrayList, not a Hashtable; index 0 opens the new-book
			// dialog and is never used as a book.
			_addressBookInfo.Add(new ArrayList());
			int i = 0;
			while (true) {
				i ++;
				string name = reg.GetString(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks", "Book" + i);
				if (name.Equals("")) {
					break;
				}
				_bookCombo.Items.Add(name);
				_addressBookNames.Add(name);
				// Called right after the name is added so the Hashtable lands at the same index as
				// the name.
				RetrieveAddressBookInfo(name);
			}
			int activeBook = reg.GetInt(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks", "ActiveBook");
			// Setting the saved index raises SelectedIndexChanged, which fills the grid; 0 or no
			// saved value leaves nothing selected.
			if (activeBook > 0) {
				_bookCombo.SelectedIndex = activeBook;
				_prevSelection = activeBook;
			}
			// Only the placeholder is present, so an empty default book is created and selected.
			if (_bookCombo.Items.Count == 1) {
				// CreateDefaultBook
				CreateDefaultBook();
			}
			_addressView.Refresh();
			RefreshButtons();
		}

		/// <summary>
		/// Appends a new Hashtable for the book, then reads entry0, entry1 and so on until an empty
		/// string, resolving duplicate keys by raising _idx.
		/// </summary>
		private void RetrieveAddressBookInfo(string bookName) {
			var reg = new BaseRegistry(BaseGlobals.FullFramework);
			Hashtable hash = new Hashtable();
			_addressBookInfo.Add(hash);
			int i = 0;
			while (true) {
				string data = reg.GetString(HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + @"AddressBooks\" + bookName, "entry"+i);
				if (data.Equals("")) {
					break;
				}
				AddressBookItem item = new AddressBookItem(data);
				while (hash.ContainsKey(item.Id_Tag)) {
					item._idx++;
				}
				hash.Add(item.Id_Tag, item);
				i ++;
			}
		}

		/// <summary>
		/// Index 0 opens the new-book dialog, a real book reloads the grid, and -1 (after a book is
		/// removed) only repaints. In every case the row selection is reset.
		/// </summary>
		private void BookComboSelectedIndexChanged(object sender, EventArgs e) {
			if (_bookCombo.SelectedIndex == 0) {
				_addressDlg = new AddressDlg(AddressDlg.Style.new_book);
				_addressDlg.Location = BaseGlobals.MultiAdjust(30, 25, true, true, true);
				_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgNewBookClicked);
				Controls.Add(_addressDlg);
				_addressDlg.Show();
				_addressDlg.BringToFront();
			}
			else if (_bookCombo.SelectedIndex > 0) {
				_addressView.ClearAll();
				UpdateAddressView();
			}
			RefreshButtons();
			_addressView.RowSelected = -1;
			_addressView.Refresh();
		}

		/// <summary>
		/// Adds one row per entry of the selected book in Hashtable enumeration order, so row order
		/// can differ from insertion order; null values are skipped.
		/// </summary>
		private void UpdateAddressView() {
			IEnumerator e = ((Hashtable)_addressBookInfo[_bookCombo.SelectedIndex]).GetEnumerator();
			while (e.MoveNext()) {
				DictionaryEntry pair = (DictionaryEntry)e.Current;
				AddressBookItem item = (AddressBookItem)pair.Value;
				if (item != null) 	{
					_addressView.Columns[0]._strings.Add(item.IP_Address);
					_addressView.Columns[1]._strings.Add(item.IP_Port);
					_addressView.Columns[2]._strings.Add(item.Location);
					_addressView.Columns[3]._strings.Add(item.Description);
					_addressView.Columns[4]._strings.Add("" + item._idx);
				}
			}
		}

		/// <summary>
		/// Records the selection before the user opens the list, so a cancelled new-book dialog can
		/// return to it.
		/// </summary>
		private void BookCombo_MouseDown(object sender, MouseEventArgs e) {
			_prevSelection = _bookCombo.SelectedIndex;
		}

		/// <summary>
		/// Add is always offered; Edit and Remove appear only when the right click was on a row.
		/// </summary>
		private void ContextMenuPopup(object sender, EventArgs e) {
			_contextMenu.MenuItems.Clear();
			_cmenuAdd = new MenuItem();
			_cmenuAdd.Text = "&" + CALDAVIOMatrixStrings.STR("Add");
			_cmenuAdd.Enabled = true;
			_cmenuAdd.Click +=new EventHandler(ContextMenuAddClick);
			_contextMenu.MenuItems.Add(_cmenuAdd);
			if (_onItem) {
				_cmenuEdit = new MenuItem();
				_cmenuEdit.Text = "&" + CALDAVIOMatrixStrings.STR("Edit");
				_cmenuEdit.Enabled = true;
				_cmenuEdit.Click += new EventHandler(ContextMenuEditClick);
				_contextMenu.MenuItems.Add(_cmenuEdit);
				_cmenuRemove = new MenuItem();
				_cmenuRemove.Text = "&" + CALDAVIOMatrixStrings.STR("Remove");
				_cmenuRemove.Enabled = true;
				_cmenuRemove.Click += new EventHandler(ContextMenuRemoveClick);
				_contextMenu.MenuItems.Add(_cmenuRemove);
			}
		}

		private void ContextMenuEditClick(object sender, EventArgs e) {
			EditBtnClick();
		}

		private void ContextMenuAddClick(object sender, EventArgs e) {
			NewBtnClick();
		}

		private void ContextMenuRemoveClick(object sender, EventArgs e) {
			RemoveBtnClick();
		}

		/// <summary>
		/// Attaches the menu to the form and fills it right away; the next mouse-down clears it
		/// again.
		/// </summary>
		private void AddressViewItemRightClick(ListViewItem item, Point loc, bool onItem) {
			ContextMenu = _contextMenu;
			_onItem = onItem;
			this.ContextMenuPopup(_addressView, null);
		}

		/// <summary>
		/// Invalidates the top icon strip and the bottom icon strip so OnPaint redraws their
		/// enabled or disabled images.
		/// </summary>
		private void RefreshButtons() {
			Invalidate(BaseGlobals.MultiAdjust(150, 10, 80, 20, true, true, true)); // Remove Book, Import Book, Export Book
			Invalidate(BaseGlobals.MultiAdjust(8,206,60,20, true, true, true)); // Add Sensor, Remove Sensor, Edit Sensor
		}

		/// <summary>
		/// Appends an empty "Default Book" to all three parallel lists and selects it, which clears
		/// the grid through the selection handler.
		/// </summary>
		public void CreateDefaultBook () {
			int index = _bookCombo.Items.Add(CALDAVIOMatrixStrings.STR("Default Book"));
			_addressBookNames.Add(CALDAVIOMatrixStrings.STR("Default Book"));
			_addressBookInfo.Add(new Hashtable());
			_bookCombo.SelectedIndex = index;
		}
	}
}
