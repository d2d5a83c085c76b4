using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using LorvoRa.Language;

namespace LorvoRa
{
	//
	// OpenSaveDialog
	// OpenSaveDialog allows the user to either select a file or save one
	public class OpenSaveDialog : BaseForm
	{
		
		// OpenSaveDialog actions supported
		//	open - open a file
		//  save - save a file
		public enum Action { open, save };

		// Navigation targets supported
		//  current - refresh the current folder
		//  parent  - move up one folder
		//  child   - move into a sub folder
		public enum Navigation { current, parent, child };

		private bool				_result;

		// Flag to notify us whether we are showing the OpenSaveDialog for the first time
		private bool				_onStartup;
		private CALDAVIOBaseButton   	_okBtn;
		private CALDAVIOBaseButton   	_cancelBtn;
		private ListCtrl	 		_fileView;

		// Internal variable to store the required action
		// evaluated from the constructor parameter string
		private Action				_action;

		// Internal variable to store the file extension to filter the list
		private string				_filter;
		private SSMBaseComboBox 	_folderCombo;
		private CALDAVIOBaseTextBox  	_fileName;
		private CALDAVIOBaseTextBox  	_newFolder;
		private BaseDlgBox			_newFolderDlg;
		private Icon				_upFolderIcon;
		private bool				_upFolderClick;
		private Rectangle			_upFolderRect;
		private Icon				_newFolderIcon;
		private bool				_newFolderClick;
		private Rectangle			_newFolderRect;
		private bool				_fileMustExist;
		private bool				_reset;
		private bool				_folderSelection;
		private string				_lastFileName;
		private SSMBaseLabel		_lookInLbl;
		private SSMBaseLabel		_fileLbl;
		private bool				_loaded;
		
		[DllImport("msvcrt.dll", EntryPoint="_spawnl")] private static extern int SpawnApp(int mode, string cmdname, string app, string arg1, string none);
		[DllImport("kernel32.dll", SetLastError=true)] private static extern int GetWindowsDirectory(StringBuilder sb, int maxSize);
		[DllImport("kernel32.dll", SetLastError=true)] private static extern int GetLogicalDriveStringsA(int nBufferLength, StringBuilder lpBuffer);


		//
		//OpenSaveDialog(parent, pos, startIcon, taskbar, sip, filter)
		//
		//  parent      - form that launched the dialog
		//  pos         - POINT object for X Y coordinates
		//  startIcon   - flag to display window icon
		//  taskbar     - flag to display task bar
		//  sip         - flag to display sip
		//  filter      - "filter strings" of form "label1|extension1|label2|extension2"
		//				    if more as one extension is specified for a filter the extensions
		//				    should be separated with a semicolon (;)
		// 					example: "Text|*.txt|Bitmap|*.bmp;*.dib"
		//
		public OpenSaveDialog(ref Form parent,
							  Point pos,
						      bool startIcon,
							  bool taskbar,
							  bool sip,
						      string filter) : base(ref parent, pos, startIcon, taskbar, sip)
		{

			_onStartup = true;

			// If window is initialized without an Action string
			// set it to open by default.
			_action = Action.open;

			// Initialize filter string with the passed in parameter.
			_filter = filter;

			Font dlgfont = new Font("Tahoma", 8, FontStyle.Bold);
		
			// adjust font sizes based on display
			if (BaseGlobals.FullFramework)
			{
				dlgfont = BaseGlobals.MultiAdjust(dlgfont,true,true);
			}

			this.Text = BaseStrings.STR("Select File");

			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream stream = null;

			//
			// Set the form icon
			//
			stream = assembly.GetManifestResourceStream("LorvoRa.graphics.logFile.ico");
			Icon  ico = new Icon(stream, 16, 16);
			this.Icon = ico;

			//
			// Set the form icon (the little one that appears next to signal strength)
			//
			this.IconCE = new Icon(assembly.GetManifestResourceStream("LorvoRa.graphics.ssmceT.ico"), 16, 16);


			//
			// Other set up stuff
			//

			// Show the title bar
			this.ShowTitleBar = true;

			// set up up folder icon graphic (always 16 x 16)
			stream = assembly.GetManifestResourceStream("LorvoRa.graphics.upFolder.ico");
			_upFolderIcon = new Icon(stream, 16, 16);
			_upFolderRect = new Rectangle(186, 0, 18, 18);

			// set up up new folder icon graphic (always 16 x 16)
			stream = assembly.GetManifestResourceStream("LorvoRa.graphics.newFolder.ico");
			_newFolderIcon = new Icon(stream, 16, 16);
			_newFolderRect = new Rectangle(207, 0, 18, 18);

			// Initialize the file view dialog
			this.BackColor = Color.LightGray;
			_fileView = new ListCtrl(false);
			_fileView.Font = new Font("Tahoma", 10, FontStyle.Regular);
			_fileView.ItemClick += new ListCtrl.ListPopupEvent(FileViewItemClick);
			_fileView.BackColor = Color.White;
			_fileView.ColumnSizing = ListCtrl.colSizing.header;
			_fileView.ShowHorizontalScrollbar = true;
			_fileView.SelectedIndexChanged += new ListCtrl.ListEvent(FileViewSelectedIndexChanged);

			int tmp = 10;
			if (BaseGlobals.FullFramework)
			{
				tmp = 11;
			}

			int rowCount = _fileView.SetRowCount(tmp);
			int listTop = 83;
			switch ((int)BaseGlobals.ZoomFactor)
			{
				case 1:
					rowCount = 187;
					listTop = 82;
					break;
				case 2:
					rowCount = 192;
					listTop = 77;
					break;
				case 3:
					rowCount = 193;
					listTop = 76;
					break;
				default:
					break;					
			}

			_fileView.Location = BaseGlobals.MultiAdjust(new Point(4, listTop), true, true, true);
			_fileView.Size = new Size(BaseGlobals.MultiAdjust(228, true, true), BaseGlobals.MultiAdjust(rowCount, true, true));

			_fileView.Columns.Add(BaseStrings.STR("Name"), 206, HorizontalAlignment.Left);

			// Turn on Sorting
			_fileView.Sorting = true;
			_fileView.UserToggleLock = false;

			// Don't allow the user to resize the columns
			_fileView.LockColumn = false;
			_fileView.ExpandingColumns = true;

			ImageList imglist = new ImageList();
			imglist.ImageSize = new Size(16, 16);
			stream = assembly.GetManifestResourceStream("LorvoRa.graphics.folder.ico");
			imglist.Images.Add(new Icon(stream, 16, 16));
			imglist.Images.Add(ico);
			_fileView.Image_List = imglist;
			_fileView.ImageColumn = 0;

			// Add the list view
			this.Controls.Add(_fileView);

			// Create the OK button
			_okBtn = new CALDAVIOBaseButton();
			_okBtn.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
			_okBtn.GrowDirection = CALDAVIOBaseButton.Grow.right;
			_okBtn.Text = BaseStrings.STR("OK");
			_okBtn.Font = dlgfont;
			_okBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(8, 275, 64, 17), true, true, true);
			_okBtn.BackColor = SystemColors.Control;
			_okBtn.Click += new EventHandler(OkBtnClick);

			// Create the Cancel button
			_cancelBtn = new CALDAVIOBaseButton();
			_cancelBtn.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
			_cancelBtn.GrowDirection = CALDAVIOBaseButton.Grow.left;;
			_cancelBtn.Text = BaseStrings.STR("Cancel");
			_cancelBtn.Font = dlgfont;
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(165, 275, 64, 17), true, true, true);
			_cancelBtn.BackColor = SystemColors.Control;
			_cancelBtn.Click += new EventHandler(CancelBtnClick);
			
			// Set up Desktop selection drop down
			Font cboFont = new Font("Tahoma", 8, FontStyle.Regular);
		
			// adjust font sizes based on display
			if (BaseGlobals.FullFramework)
			{
				cboFont = BaseGlobals.MultiAdjust(cboFont,true,true);
			}

			Font lblFont = new Font("Tahoma", 8, FontStyle.Regular);;

			_lookInLbl = new SSMBaseLabel(new Rectangle(4, 4, 180, 14));
			_lookInLbl.TextFont = lblFont;
			_lookInLbl.TextColor = Color.White;
			_lookInLbl.Text = BaseStrings.STR("Look in:");
			_lookInLbl.LabelForOjbect = SSMBaseLabel.LabelFor.ComboBox;
			_lookInLbl.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
			AddLabel(_lookInLbl);

			_fileLbl = new SSMBaseLabel(new Rectangle(7, 41, 218, 14));
			_fileLbl.TextFont = lblFont;
			_fileLbl.TextColor = Color.White;
			_fileLbl.Text = BaseStrings.STR("File name:");
			_fileLbl.LabelForOjbect = SSMBaseLabel.LabelFor.TextBox;
			_fileLbl.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
			AddLabel(_fileLbl);

			// Create the location combobox
			_folderCombo = new SSMBaseComboBox();
			_folderCombo.Font = cboFont;
			_folderCombo.Location = BaseGlobals.MultiAdjust(9, 18, true, true, true);
			_folderCombo.Width = BaseGlobals.MultiAdjust(220, true, true);
			_folderCombo.DisplayedTextChanged += new SSMBaseComboBox.SSMBaseComboEvent(FolderTextChanged);
			_folderCombo.SelectedIndexChanged += new SSMBaseComboBox.SSMBaseComboEvent(FolderSelectedIndexChanged);

			// Fill location combo with drive letters
			FillDriveCombo();

			// Create the file edit box
			_fileName = new CALDAVIOBaseTextBox();
			_fileName.Font = cboFont;
			_fileName.Text = "";
			_fileName.Bounds = BaseGlobals.MultiAdjust(new Rectangle(12, 55, 214, 20), true, true, true) ;
			// set up so it pops SIP
			_fileName.DisplaySIP = true;

			// returns get reset to current contents of directory always reset them to documents or desktop
			if (BaseGlobals.FullFramework)
			{
				_folderCombo.Text = BaseGlobals.CurrentDirectory;
			}
			else
			{
				_folderCombo.Text = @"\My Documents";
			}

			Navigate(Navigation.current, _folderCombo.Text);

			// By default if the user selects a valid filematch, this
			// return dialog with a valid file name, despite the fact that it does
			// not exist
			_fileMustExist = false;

		} // OpenSaveDialog(parent, pos, startIcon, taskbar, sip, filter)

		//
		//DialogAction
		//
		// Allows the user to set the dialog to select a file or 
		// save a file 
		//
		public Action DialogAction
		{
			get { 
				return (_action);
			}
			set {
				_action = value;
			}
		}

		//
		//Result
		//
		// Did the user cancel the dialog?
		//
		public bool Result 
		{
			get {
				return (_result);
			}
		}

		//
		//FileName
		//
		// Add a filename to the dialog box or retrieve one
		//
		public string FileName
		{
			get {
				if (_folderSelection)
				{
					if (_fileName.Text.Trim() != "")
					{
						return(_folderCombo.Text + Path.DirectorySeparatorChar + _fileName.Text);
					}
					else
					{
						return(_folderCombo.Text);
					}
				}
				else if (_fileName.Text != "")
				{
					if (_folderCombo.Text.EndsWith(Path.DirectorySeparatorChar.ToString()))
					{
						return (_folderCombo.Text + _fileName.Text);
					}
					else
					{
						return(_folderCombo.Text + Path.DirectorySeparatorChar + _fileName.Text);
					}
				}
				else
				{
					return ("");
				}

			}
			set {
				string tmp = value;
				if (_folderSelection)
				{
					_folderCombo.Text = value;
				}
				else if (tmp.IndexOf(Path.DirectorySeparatorChar) >= 0)
				{
					_folderCombo.Text = tmp.Substring(0,tmp.LastIndexOf(Path.DirectorySeparatorChar));
					
					if (_folderCombo.Text.Length > 0)
					{
						int len = _folderCombo.Text.Length - 1;
						if ( _folderCombo.Text[len] == ':')
						{
							_folderCombo.Text = _folderCombo.Text + "\\";
						}
					}
				
					_fileName.Text = tmp.Substring(tmp.LastIndexOf(Path.DirectorySeparatorChar) + 1);
				}
				else
				{
					if (BaseGlobals.FullFramework)
					{
						_folderCombo.Text = BaseGlobals.CurrentDirectory;
					}
					_fileName.Text = tmp;
				}
				
				_reset = true;
				Navigate(Navigation.current, _folderCombo.Text);
				_onStartup = false;
			}
		}

		//
		//Filter
		//
		// Set the filter string for files
		//
		public string Filter
		{
			set {
				_filter = value;
			}
		}

		//
		//FileMustExist
		//
		// check to see if the file exists in the file system
		// if it doesn't don't accept as a choice. This is useful
		// in the case of opening files that don't exist versus 
		// a save versus save as scenario
		//
		public bool FileMustExist
		{
			set {
				_fileMustExist = value;
				_fileName.ReadOnly = value;
			}
		}

		//
		//FolderSelection
		//
		// if FolderSelection is set to true, only a folder may be
		// selected, no files are selected and the return value of
		// the FileName property is a folder.
		//
		public bool FolderSelection
		{
			set {
				_folderSelection = value;
				_fileLbl.Text = BaseStrings.STR("File name:");
				if (_folderSelection)
				{
					_fileLbl.Text = BaseStrings.STR("Folder:");
				}
			}
		}

		// this facilitates the Show an Icon on the forms name/title bar
		protected override void OnPaint(PaintEventArgs e)
		{
			
			Graphics g = Graphics.FromImage(_bitmap);

			// call the base draw procedures to set up form backgound, icon and text
			PaintEventArgs pea = new PaintEventArgs(g, e.ClipRectangle);

			// Draw background
			g.Clear(this.BackColor);
			base.OnPaintBackground(pea); 

			// draw base form with title, icon and signal bar
			base.OnPaint(pea);

			// Draw up and New Folder icon
			if (_upFolderClick)
			{
				BaseGlobals.DrawIcon(g, _upFolderIcon, 188, 2, true);
			}
			else
			{
				BaseGlobals.DrawIcon(g, _upFolderIcon, 187, 1, true);
			}
			if (_newFolderClick)
			{
				BaseGlobals.DrawIcon(g, _newFolderIcon, 209, 2, true);
			}
			else
			{
				BaseGlobals.DrawIcon(g, _newFolderIcon, 208, 1, true);
			}

			_lookInLbl.OnDraw(g, true);

			_fileLbl.OnDraw(g, true);

			g.Dispose();

			// always draw to screen
			e.Graphics.DrawImage(_bitmap, 0, 0);

			// Adding controls on the first paint, as these controls
			// won't paint correctly otherwise
			if (!_loaded)
			{
				_loaded = true;
				this.Controls.Add(_folderCombo);
				this.Controls.Add(_fileName);
				this.Controls.Add(_newFolder);
				this.Controls.Add(_okBtn);
				this.Controls.Add(_cancelBtn);
			}
		}

		// OnPaintBackground()
		// Draws the background
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			
			if (_bitmap == null)
			{
				_bitmap = new Bitmap(this.Width, this.Height);
			}

			Graphics g = Graphics.FromImage(_bitmap);
			
			PaintEventArgs pea = new PaintEventArgs(g, e.ClipRectangle);

			base.OnPaintBackground(pea); 

			g.Dispose();
		} // OnPaintBackround()


		// FileViewKeyDown()
		// Called when the user presses a key in the file view list
		private void FileViewKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Move the index up by one if the user has selected a file from the file view
			if (e.KeyCode == Keys.Up)
			{
				if (_fileView.SelectedIndex > 0)
				{
					_fileView.SelectedIndex--;
				}
				
			}

			// Move the index down by one if the user has selected a file from the file view
			if (e.KeyCode == Keys.Down)
			{
				if ((_fileView.SelectedIndex >= 0) && (_fileView.SelectedIndex < (_fileView.Items.Count - 1)))
				{
					_fileView.SelectedIndex++;
				}
			}

			// Execute the OK button if the user has pressed the return key
			if (e.KeyCode == Keys.Return)
			{
				OkBtnClick(null, null);
			}
			
			base.OnKeyDown (e);
		} // FileViewKeyDown()


		// OnMouseDown()
		// Called when the mouse button is first down on the form
		protected override void OnMouseDown (MouseEventArgs e)
		{
			_upFolderClick = false;
			_newFolderClick = false;

			if (e.Button == MouseButtons.Left)
			{
				Rectangle scaledRect = BaseGlobals.MultiAdjust(_upFolderRect, true, true, true);
				if (scaledRect.Contains(e.X, e.Y))
				{
					_upFolderClick = true;
					this.Invalidate(scaledRect);
				}
				scaledRect = BaseGlobals.MultiAdjust(_newFolderRect, true, true, true);
				if (scaledRect.Contains(e.X, e.Y))
				{
					_newFolderClick = true;
					this.Invalidate(scaledRect);
				}
			}


			base.OnMouseDown (e);
		} // OnMouseDown()


		// OnMouseUp() 
		// Called when a mouse button goes up
		protected override void OnMouseUp (MouseEventArgs e)
		{
			// Check whether one of the folder icons was clicked
			if (e.Button == MouseButtons.Left)
			{

				if (_upFolderClick)
				{
					Rectangle scaledRect = BaseGlobals.MultiAdjust(_upFolderRect, true, true, true);

					if(scaledRect.Contains(e.X, e.Y))
					{
						Navigate(Navigation.parent, _folderCombo.Text);
						_fileView.AdjustScrollbars();
					}

					_upFolderClick = false;
					this.Invalidate(scaledRect);
				}

				if (_newFolderClick)
				{
					Rectangle scaledRect = BaseGlobals.MultiAdjust(_newFolderRect, true, true, true);

					if(scaledRect.Contains(e.X, e.Y))
					{
						CreateNewFolder();
					}

					_newFolderClick = false;
					this.Invalidate(scaledRect);
				}
			} // left mouse button..up
			base.OnMouseUp (e);
		} // OnMouseUp()


		//--------------------------------------------
		// private methods & events
		//--------------------------------------------


		// CancelBtnClick()
		// Called in response to the cancel button being clicked
		private void CancelBtnClick(object sender, System.EventArgs e)
		{
			_result = false;
			this.Close();
		} // CancelBtnClick()


		// OkBtnClick()
		// Called when the OK button is pressed
		private void OkBtnClick(object sender, System.EventArgs e)
		{
			_result = true;
			Rectangle dialogBounds = new Rectangle(ActualLocation.X, ActualLocation.Y, this.Width, this.Height);

			if ((_fileName.Text == "") && (_folderSelection == false))
			{
				new MessageDlg(BaseStrings.STR("Please select or enter a filename."), MessageDlgButtons.OK, true, dialogBounds) { Icon = this.Icon, Text = BaseStrings.STR("Input Error") }.ShowDialog();
			}
			else if ((_fileName.TextLength + _folderCombo.Text.Length + 1) >= 260)
			{
				new MessageDlg(BaseStrings.STR("Please enter a directory path and filename that is less than 260 characters."), MessageDlgButtons.OK, true, dialogBounds) { Icon = this.Icon, Text = BaseStrings.STR("Input Error") }.ShowDialog();
			}
			else if (_folderCombo.Text == "\\")
			{
				new MessageDlg(BaseStrings.STR("The current directory is not writable."), MessageDlgButtons.OK, true, dialogBounds) { Icon = this.Icon, Text = BaseStrings.STR("Input Error") }.ShowDialog();
			}
				// can't write a file to unmounted SD card...device pops error dialog/page fault
				// must screen first
			else if (Directory.Exists(_folderCombo.Text) == false)
			{
				new MessageDlg(BaseStrings.STR("The current path is invalid."), MessageDlgButtons.OK, true, dialogBounds) { Icon = this.Icon, Text = BaseStrings.STR("Input Error") }.ShowDialog();
			}
			else
			{
				if (_folderSelection == false)
				{
					int index = (_filter == null) ? 0 : _filter.LastIndexOf("*") + 1;
					string ext = (_filter == null) ? "" : _filter.Substring(index);
					if (!_fileName.Text.EndsWith(ext))
					{
						_fileName.Text = _fileName.Text + ext;
					}
					try
					{
						if (File.Exists(FileName) == false)
						{
							File.OpenWrite(FileName).Close();
							File.Delete(FileName);
						}
					}
					catch (Exception)
					{
						new MessageDlg(BaseStrings.STR("The current path is invalid."), MessageDlgButtons.OK, true, dialogBounds) { Icon = this.Icon, Text = BaseStrings.STR("Input Error") }.ShowDialog();
						return;
					} // Try/Catch
				} // if folder selection

				this.DialogResult = DialogResult.OK;
				this.Close();
			} // valid file selected

		} // OkBtnClick()


		// Navigate()
		// An internal method to navigate the file structure
		// nav	- a notification of where to navigate to based
		//	      on the Navigation enum
		//    folder - if navigation is to, specifies the folder navigated to
		private bool Navigate(Navigation nav, string folder)
		{

			
			string currentFolder = _folderCombo.Text;
			string newFolder = currentFolder;

			// get directory on the full framework
			if (BaseGlobals.FullFramework)
			{
				currentFolder = BaseGlobals.CurrentDirectory;
			}
			
			string[] tmpFolders = null;
			switch (nav)
			{
				case Navigation.parent:
				{
					DirectoryInfo di = null;			
					if (Directory.Exists(currentFolder))
					{
						di = new DirectoryInfo(currentFolder);
					}
			
					// if parent is valid get full name
					if (di != null && di.Parent != null)
					{
						// Execption denotes access denied, but still returns the 
						// first 5 characters of the parent path...Hellish bug for CF

						try
						{
							newFolder = di.Parent.FullName;
						}
						catch 
						{
							newFolder = di.Parent.Name;
						}
					}

					break;
				}
				case Navigation.child:
				{
					newFolder = Path.Combine(currentFolder, folder);
					break;
				}
				case Navigation.current:
				default:
				{
					break;
				}
			}

			// trim off trailing slashes, but not on root
			if (!BaseGlobals.FullFramework)
			{
				if (newFolder != @"\")
				{
					// only trim for root on window mobile
					// this is due to send / why windows mobile sets 
					// path w/ trailing slash for root
					newFolder = newFolder.Trim('\\');
				}
			}
			
			if (newFolder == "")
			{
				newFolder = currentFolder;
			}

			// if folder exist...perform navigation as also validated permissions
			if (Directory.Exists(newFolder))
			{

				if ((_reset == false) && (((currentFolder == newFolder) && (_fileView.Items.Count > 0)) && tmpFolders == null))
				{
					return (true);
				}

				string[] files;
				try 
				{
					// Get the folders and directories
					if (tmpFolders == null)
					{
						BaseGlobals.CurrentDirectory = newFolder;
						tmpFolders = Directory.GetDirectories(newFolder);
					}
				}
				catch
				{
					// malformed SD card remaining in system and removed
					// returns a non wellformed exception...
					if (_onStartup == false)
					{
						BaseGlobals.CurrentDirectory = _folderCombo.Text;
						Rectangle dialogBounds = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
						new MessageDlg(BaseStrings.STR("Access violation!"), MessageDlgButtons.OK, true, dialogBounds) { Text = BaseStrings.STR("Access violation!"), Icon = this.Icon }.ShowDialog();
					}
					else
					{
						string validLoc = Directory.GetDirectoryRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData ));
						// revert to the root of a drive known to be valid
						_folderCombo.Text = validLoc;
					}

					// the location could not be read, navigation failed
					return(false);
				}

				string oldLocation = _folderCombo.Text;
				_folderCombo.Text = newFolder;
				if (oldLocation != _folderCombo.Text)
				{
					_fileName.Text = "";
				}

				_fileView.SelectedIndex = -1;
				_fileView.Items.Clear();
				for (int i = 0; i < tmpFolders.Length; i++)
				{
					string folderName = tmpFolders[i].Substring(tmpFolders[i].LastIndexOf(Path.DirectorySeparatorChar) + 1);
					System.Windows.Forms.ListViewItem tmp = new System.Windows.Forms.ListViewItem(folderName);
					tmp.ImageIndex = 0;
					
					// added to list when navigated...not dependant on file type selection
					_fileView.Items.Add(tmp);
				}
				
				// Files are sorted by the filter specification. Filters aren't applicable to directories
				// so all directory entries are added to the list first, and the files are added afterwards
				files = null;
				if (_filter != null && _filter != "")
				{
					// pull off the descriptive part of the filter --- the Name --- grab just extension
					_filter = _filter.Substring(_filter.LastIndexOf("|") + 1);
					files = Directory.GetFiles(_folderCombo.Text, _filter);
				}
				else
				{
					files = Directory.GetFiles(_folderCombo.Text);
				}

				for (int i = 0; i < files.Length; i++)
				{
					string file = files[i].Substring(files[i].LastIndexOf(Path.DirectorySeparatorChar) + 1);
					System.Windows.Forms.ListViewItem tmp =	 new System.Windows.Forms.ListViewItem(file);
					tmp.ImageIndex = 1;
					_fileView.Items.Add(tmp);
				}

			} // if directory-- fqpath exist

			//
			// make sure folder name doesn't scroll off screen on combobox
			//
			_folderCombo.ScrollToEnd();

			// successful
			return (true);
		} // Navigate()


		// FolderTextChanged()
		// Called when the location textbox is changed
		private void FolderTextChanged(object sender, System.EventArgs e)
		{

			//
			// Only navigate when the typed path ends with a slash
			//
			if (_folderCombo.Text.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				Navigate(Navigation.current, _folderCombo.Text);
				_fileView.AdjustScrollbars();
			}
		} // FolderTextChanged()


		// Called when an item is selected from the folder combobox
		private void FolderSelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!_folderCombo.Text.EndsWith(@"\"))
			{
				Navigate(Navigation.current, _folderCombo.Text);
				_fileView.AdjustScrollbars();
			}
		} // FolderSelectedIndexChanged()


		// Called when the user clicks on the file view list view box
		private void FileViewItemClick(ListViewItem item, Point loc, bool show)
		{
			if (item != null)
			{
				if (item.ImageIndex == 0) // Folder
				{
					if (_folderSelection && (item.Text != _lastFileName))
					{
						// need to store this one level back, as first change
						// for folder name is this event...not update before event fires
						_fileName.Text = item.Text;
					}
					else
					{

						Navigate(Navigation.child, item.Text);
						_fileView.AdjustScrollbars();
					}
				} // folder was selected
				else if (!_folderSelection) //files were selected
				{
					_fileName.Text = item.Text;
						
					if (_lastFileName == _fileName.Text)
					{
						int index = (_filter == null) ? 0 : _filter.LastIndexOf("*") + 1;
						string ext = (_filter == null) ? "" : _filter.Substring(index);
						if (!_fileName.Text.EndsWith(ext) && !_folderSelection)
						{
							_fileName.Text = _fileName.Text + ext;
						}
                                                if (System.IO.File.Exists(Path.Combine(_folderCombo.Text, _fileName.Text)))
                                                {
                                                    _result = true;
                                                    this.DialogResult = DialogResult.OK;
                                                    this.Close();
                                                }
					}
				} // file was selected.

				// remember the selection so a second click on it can be detected
				_lastFileName = _fileName.Text;

			} // if item has valid text

			// Force a refresh..
			this.Invalidate();
			this.Refresh();
		} // FileViewItemClick()


		// Called when the index is changed in the file view
		private void FileViewSelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_fileView.SelectedIndex < 0)
			{
				_lastFileName = "";
			}
		} // FileViewSelectedIndexChanged()


		// CreateNewFolder()
		// Create a new folder based on what is typed in the directory or
		// an automatically chosen folder name
		private void CreateNewFolder()
		{
			// Get a copy of the font for the new folder name textbox
			Font dlgfont = _fileView.Font;
		
			// Adjust the fonts if the screen has been scaled
			if (BaseGlobals.FullFramework)
			{
				dlgfont = BaseGlobals.MultiAdjust(dlgfont, true, true);
			}
			
			//
			// New folder text box
			//
			_newFolder = new CALDAVIOBaseTextBox();
			_newFolder.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 25, 130, 20), true, true, false);
			_newFolder.Font = dlgfont;
			_newFolder.Text = BaseStrings.STR("New Folder");
			_newFolder.KeyUp += new KeyEventHandler(NewFolderKeyUp);
			_newFolder.DisplaySIP = true;
			
			//
			// new folder dialog
			//
			_newFolderDlg = new BaseDlgBox();
			_newFolderDlg.BackColor = Color.White;
			_newFolderDlg.Title = BaseStrings.STR("Add Folder:");
			_newFolderDlg.ShowTitleBar = true;
			_newFolderDlg.Bounds = BaseGlobals.MultiAdjust(new Rectangle(50, 50, 150, 100), true, true, true);
			_newFolderDlg.Width = BaseGlobals.MultiAdjust(150, true, true);
			_newFolderDlg.Height = BaseGlobals.MultiAdjust(100, true, true);

			// Add the text field and buttons on the dialog
			this.Controls.Add(_newFolderDlg);
			_newFolderDlg.Controls.Add(_newFolder);

			// Create a font description for the OK and Cancel buttons
			dlgfont = new Font("Tahoma", 8, FontStyle.Bold);

			// Adjust the fonts if the screen has been scaled
			if (BaseGlobals.FullFramework)
			{
				dlgfont = BaseGlobals.MultiAdjust(dlgfont, true, true);
			}

			// Create the OK button
			Button okBtn = new Button();
			okBtn.Text = BaseStrings.STR("OK");
			okBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20, 70, 50, 20), true, true, false);
			okBtn.Font = dlgfont;
			okBtn.BackColor = SystemColors.Control;
			okBtn.Click += new EventHandler(NewFolderOKClick);
			_newFolderDlg.Controls.Add(okBtn);

			// Create the Cancel button
			Button cancelBtn = new Button();
			cancelBtn.Text = BaseStrings.STR("Cancel");
			cancelBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(80, 70, 50, 20), true, true, false);
			cancelBtn.Font = dlgfont;
			cancelBtn.BackColor = SystemColors.Control;
			cancelBtn.Click += new EventHandler(NewFolderCancelClick);
			_newFolderDlg.Controls.Add(cancelBtn);

			// Bring the new folder box to the front
			_newFolderDlg.BringToFront();

			// Focus and select all text in the folder
			_newFolder.Focus();
			_newFolder.SelectAll();
		} // CreateNewFolder()


		// NewFolderCancelClick()
		// Called when the user clicks the cancel button in the new folder dialog
		private void NewFolderCancelClick(object sender, System.EventArgs e)
		{
			this.Controls.Remove(_newFolderDlg);
		} // NewFolderCancelClick()


		// NewFolderOKClick()
		// Called when the user clicks the OK button in the new folder dialog
		private void NewFolderOKClick(object sender, System.EventArgs e)
		{
			// Get the folder name
			string name = _newFolder.Text;

			// Go through the list to test whether there already exists a folder with the same name
			for (int i=0;i<_fileView.Items.Count;i++)
			{
				if (name == ((ListViewItem)_fileView.Items[i]).Text)
				{
					Rectangle dialogBounds = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
					new MessageDlg(BaseStrings.STR("Folder already exists"), MessageDlgButtons.OK, true, dialogBounds) { Icon = this.Icon, Text = BaseStrings.STR("Input Error") }.ShowDialog();
					_newFolder.Focus();
					_newFolder.SelectAll();
					return;
				}
			}

			// If we have reached here, it means that the folder does not exist
			// create a new listview item
			ListViewItem item = new ListViewItem(name);
			item.ImageIndex = 0;

			// Create the folder
			// at the root the path must not start with a double slash
			string namePath = ""; 
			if (_folderCombo.Text != @"\")
			{
				namePath = _folderCombo.Text;
			}
			try
			{
				Directory.CreateDirectory(namePath + @"\" + name);
			}
			catch (Exception)
			{
				Rectangle dialogBounds = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
				new MessageDlg(BaseStrings.STR("The current path is invalid."), MessageDlgButtons.OK, true, dialogBounds) { Icon = this.Icon, Text = BaseStrings.STR("Input Error") }.ShowDialog();
				_newFolder.Focus();
				_newFolder.SelectAll();
				return;
			}

			// Select it and make sure its visible
			_fileView.SelectedIndex = _fileView.Items.Add(item);
			_fileView.EnsureVisible(_fileView.SelectedIndex);

			// Remove the new folder dialog
			this.Controls.Remove(_newFolderDlg);

			// Since we've changed stuff, refresh the scroll bars
			_fileView.AdjustScrollbars();
		} // newFolderOKClick()

		// FillDriveCombo()
		// Fills the combo with the list of devices
		private void FillDriveCombo()
		{
			// Find virtual or pseudo directories
			if ( Directory.Exists(@"My Device"))
			{
				_folderCombo.Items.Add(@"My Device");
			}
			if ( Directory.Exists(@"Desktop"))
			{
				_folderCombo.Items.Add(@"Desktop");
			}
			if (Directory.Exists(@"My Documents"))
			{
				_folderCombo.Items.Add(@"My Documents");
			}
			if (Directory.Exists(@"My Computer"))
			{
				_folderCombo.Items.Add(@"My Computer");
			}

			// list the existing drive letters
			if (Directory.Exists("A:\\"))
			{
				_folderCombo.Items.Add(@"A:\");
			}
			if (Directory.Exists("C:\\"))
			{
				_folderCombo.Items.Add(@"C:\");
			}
			if (Directory.Exists("D:\\"))
			{
				_folderCombo.Items.Add(@"D:\");
			}
			if (Directory.Exists("E:\\"))
			{
				_folderCombo.Items.Add(@"E:\");
			}
			if (Directory.Exists("F:\\"))
			{
				_folderCombo.Items.Add(@"F:\");
			}
			if (Directory.Exists("G:\\"))
			{
				_folderCombo.Items.Add(@"G:\");
			}
			if (Directory.Exists("H:\\"))
			{
				_folderCombo.Items.Add(@"H:\");
			}
			if (Directory.Exists("I:\\"))
			{
				_folderCombo.Items.Add(@"I:\");
			}
			if (Directory.Exists("J:\\"))
			{
				_folderCombo.Items.Add(@"J:\");
			}
			if (Directory.Exists("K:\\"))
			{
				_folderCombo.Items.Add(@"K:\");
			}
			if (Directory.Exists("L:\\"))
			{
				_folderCombo.Items.Add(@"L:\");
			}
			if (Directory.Exists("M:\\"))
			{
				_folderCombo.Items.Add(@"M:\");
			}
			if (Directory.Exists("N:\\"))
			{
				_folderCombo.Items.Add(@"N:\");
			}
			if (Directory.Exists("O:\\"))
			{
				_folderCombo.Items.Add(@"O:\");
			}
			if (Directory.Exists("P:\\"))
			{
				_folderCombo.Items.Add(@"P:\");
			}
			if (Directory.Exists("Q:\\"))
			{
				_folderCombo.Items.Add(@"Q:\");
			}
			if (Directory.Exists("R:\\"))
			{
				_folderCombo.Items.Add(@"R:\");
			}
			if (Directory.Exists("S:\\"))
			{
				_folderCombo.Items.Add(@"S:\");
			}
			if (Directory.Exists("T:\\"))
			{
				_folderCombo.Items.Add(@"T:\");
			}
			if (Directory.Exists("U:\\"))
			{
				_folderCombo.Items.Add(@"U:\");
			}
			if (Directory.Exists("V:\\"))
			{
				_folderCombo.Items.Add(@"V:\");
			}
			if (Directory.Exists("W:\\"))
			{
				_folderCombo.Items.Add(@"W:\");
			}
			if (Directory.Exists("X:\\"))
			{
				_folderCombo.Items.Add(@"X:\");
			}
			if (Directory.Exists("Y:\\"))
			{
				_folderCombo.Items.Add(@"Y:\");
			}
			if (Directory.Exists("Z:\\"))
			{
				_folderCombo.Items.Add(@"Z:\");
			}
		} // FillDriveCombo()


		// NewFolderKeyUp()
		// Called when a key is pressed on the new folder text box
		private void NewFolderKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// 13 is the return character ...simulates the OK
			// button telling the method to move the folder view to the new folder
			// in the file view
			if (e.KeyValue == 13)
			{
				NewFolderOKClick(sender, e);
			}
		} // NewFolderKeyUp()

	} // OpenSaveDialog

}
