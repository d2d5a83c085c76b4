/*
 * A path field with a browse button. The button opens an OpenSaveDialog placed at a parent form's
 * location, copies a non-empty chosen path into the text box, and raises BrowseDialogResults with
 * it. Property setters set the title, filter, start path and file or folder mode before the dialog
 * is shown. On Windows CE the soft input panel follows the text box focus and appears only when
 * the box is editable.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Reflection;
using LorvoRa.Language;
using System.Runtime.InteropServices;


namespace LorvoRa
{
    public class BrowseCtrl : Control
    {
        /// <summary>
        /// Raised only with DialogResult.OK and the new text-box path; cancelled or empty
        /// selections raise nothing.
        /// </summary>
        public delegate void BrowseCtrlEvent(DialogResult result, string curFilename);
        [DllImport("coredll.dll", EntryPoint = "SipShowIM")]
        protected static extern bool SipShowIM(int dwFlag);

        public event BrowseCtrlEvent BrowseDialogResults;

        #region private data members
        private TextBox _pathBox;

        private IconButton _browseBtn;

        private string _title = "";
        private bool _saveFile;
        private string _filter;
        private Form _locationParent;
        private bool _fileMustExist;
        private string _path;
        private bool _folderSelection;
        /// <summary>
        /// Placeholder text from SetDefaultText; ShowDialog treats a box still holding it like an
        /// empty one.
        /// </summary>
        private string _defaultText;
        private Icon _openSaveIcon;
        private Icon _openSaveIconCE;
        #endregion

        /// <summary>
        /// readOnly stops typing, but the browse button can still replace the path. The second
        /// folder icon is sized through BaseGlobals.MultiAdjust.
        /// </summary>
        public BrowseCtrl(bool readOnly)
        {
            _pathBox = new TextBox();
            _pathBox.ReadOnly = readOnly;
            _pathBox.GotFocus +=new EventHandler(PathBoxGotFocus);
            _pathBox.LostFocus += new EventHandler(PathBoxLostFocus);
            _path = "";
            _fileMustExist = false;
            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = a.GetManifestResourceStream("LorvoRa.graphics.browse.ico");
            Icon[] browseIco = {new Icon(s), };
            _browseBtn = new IconButton(browseIco, null);
            _browseBtn.BackColor = SystemColors.Control;
            _browseBtn.HighlightColor = Color.Aquamarine;
            _browseBtn.Click +=new EventHandler(BrowseBtnClick);

            _openSaveIcon = new Icon(a.GetManifestResourceStream("LorvoRa.graphics.openFolder.ico"));
            _openSaveIconCE = new Icon(a.GetManifestResourceStream("LorvoRa.graphics.openFolderT.ico"), 
                        BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));
            Controls.Add(_browseBtn);
            Controls.Add(_pathBox);
        }

        #region public properties
        /// <summary>
        /// Write-only: fills the box and remembers the text as the placeholder.
        /// </summary>
        public string SetDefaultText { set { _pathBox.Text = value; _defaultText = value; } }
        public Icon OpenSaveIcon { get { return _openSaveIcon; } set { _openSaveIcon = value; } }
        public Icon OpenSaveIconCE { get { return _openSaveIconCE; } set { _openSaveIconCE = value; } }
        public bool ReadOnly { get { return _pathBox.ReadOnly; } set { _pathBox.ReadOnly = value; } }
        public override Font Font
        {
            get { return base.Font; }
            // Matching Height to the text box keeps the control one line tall after a font change.
            set { base.Font = value; _pathBox.Font = value; Height = _pathBox.Height; }
        }
        public string FilePath
        {
            get { return _pathBox.Text; }
            // The text is kept only when its folder part exists; otherwise the box is cleared, as
            // it also is when the check throws. Example: "\Docs\a.txt" checks "\Docs", while
            // "\a.txt" has its only backslash at index 0, so the whole string is checked as a
            // folder, which fails unless a folder of that name exists.
            set 
            {
                string checkPath = value;
                //accept directory only if the names are getting clipped
                if (checkPath.LastIndexOf("\\") > 0) checkPath = checkPath.Substring(0, checkPath.LastIndexOf("\\"));//remove filename
                try
                {
                    if (Directory.Exists(checkPath))//if directory part exists then set path
                    {
                        _pathBox.Text = value;
                    }
                    else _pathBox.Text = "";
                }
                catch
                {
                    _pathBox.Text = "";
                }
            }
        }
        public bool FolderSelection { set { _folderSelection = value; } }
        public string StartPath { set { _path = value; } }
        public bool SaveFile { get { return _saveFile; } set { _saveFile = value; } }
        /// <summary>
        /// example "All Files (*.*)|*.*|Real Audio (*.ra,*.ram)|*.ra*|MPEG Files (*.mpeg;*.mpg;*.mpe)|*.mpeg;*.mpg;*.mpe|Wave Files (*.wav)|*.wav"
        /// description|filter|description|filter|...
        /// </summary>
        public string Filter { get { return _filter; } set { _filter = value; } }
        public string Title { set { _title = value; } }
        public Form ParentForLocation { set { _locationParent = value; } }
        public bool FileMustExist { set { _fileMustExist = value; } }
        #endregion

        
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }
        /// <summary>
        /// Places a square button, as wide as the text box is tall, at the right end. Example:
        /// width 200 and a box height of 24 give a 176-wide box and a 24 by 24 button at x 176.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            _pathBox.Bounds = new Rectangle(0, 0, Size.Width - _pathBox.Height, _pathBox.Height);
            int w = _pathBox.Height;
            _browseBtn.Width = w;
            _browseBtn.Height = w;
            _browseBtn.ActualLocation = new Point(_pathBox.Width, 0);
        }

        /// <summary>
        /// Returns OK only when the dialog returns OK with a non-empty name; otherwise it returns
        /// Cancel and leaves the text box unchanged. Parent.Location is read even when
        /// ParentForLocation is set, so the control must already have a parent.
        /// </summary>
        public DialogResult ShowDialog()
        {
            DialogResult result = DialogResult.Cancel;
            Point p = Parent.Location;
            if (_locationParent != null)
            {
                p = _locationParent.Location;
            }
            // The localized default is stored in _title, so later calls keep it even if
            // FolderSelection changes.
            if (_title == "")
            {

                _title = BaseStrings.STR("Choose File");
                if(_folderSelection) _title = BaseStrings.STR("Choose Folder");
            }
            if (_saveFile)
            {
                Form parent = null;
                LorvoRa.OpenSaveDialog sfd = new OpenSaveDialog(ref parent, p, true, true, false, _filter);
                sfd.Text = _title;
                sfd.Icon = OpenSaveIcon;
                sfd.IconCE = OpenSaveIconCE;
                sfd.FileMustExist = _fileMustExist;
                sfd.FolderSelection = _folderSelection;
                // Starts from the typed path unless the box is empty or still shows the default
                // text, in which case StartPath is used.
                if (_pathBox.Text != "" && _pathBox.Text != _defaultText)
                {
                    sfd.FileName = _pathBox.Text;
                }
                else
                {
                    sfd.FileName = _path;
                }
                //show dialog and get result
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    //verify result 
                    if (sfd.FileName != "")
                    {
                        _pathBox.Text = sfd.FileName;
                        result = DialogResult.OK;
                    }
                }
            }
            else
            {
                Form parent = null;
                LorvoRa.OpenSaveDialog ofd = new OpenSaveDialog(ref parent, p, true, true, false, _filter);
                ofd.Icon = OpenSaveIcon;
                ofd.IconCE = OpenSaveIconCE;
                ofd.Text = _title;
                if (_pathBox.Text != "" && _pathBox.Text != _defaultText)
                {
                    ofd.FileName = _pathBox.Text;
                }
                else
                {
                    ofd.FileName = _path;
                }
                ofd.FileMustExist = _fileMustExist;
                ofd.FolderSelection = _folderSelection;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    //verify result 
                    if (ofd.FileName != "")
                    {
                        _pathBox.Text = ofd.FileName;
                        result = DialogResult.OK;
                    }
                }
            }
            // Moving the caret to the end scrolls a long path so its file name stays visible.
            _pathBox.SelectionStart = _pathBox.Text.Length;
            _pathBox.ScrollToCaret();
            return result;
        }
        public void ScrollToEnd()
        {
            _pathBox.SelectionStart = _pathBox.Text.Length;
            _pathBox.ScrollToCaret();
        }
        private void BrowseBtnClick(object sender, EventArgs e)
        {
            if (ShowDialog() == DialogResult.OK)
            {
                if(BrowseDialogResults != null)
                {
                    BrowseDialogResults(DialogResult.OK, FilePath);
                }
            }
            // Redraws the box whether or not a path was chosen.
            _pathBox.Refresh();
        }
        private void PathBoxGotFocus(object sender, EventArgs e)
        {
            ShowSip(true);
        }
        private void PathBoxLostFocus(object sender, EventArgs e)
        {
            ShowSip(false);
        }
        #region misc
        /// <summary>
        /// Acts only on Windows CE; a read-only box hides the panel even when it gains focus.
        /// </summary>
        public void ShowSip(bool show)
        {
            if(Environment.OSVersion.Platform == PlatformID.WinCE)
            { 
                if (show && !ReadOnly)
                {
                    SipShowIM(1);
                }
                else SipShowIM(0);
            }
        }
        #endregion
    }
}
