/*
 * Shows a small white dialog that asks for a virtual sensor name and a tracker log file, and
 * reports the user's choice only through events. The constructor reduces the given path to a
 * directory and stores it in _path. It then lays out a name box, a file browser, OK and Cancel
 * buttons and two hand-drawn labels. OK needs a non-empty name and asks before overwriting an
 * existing "<name>.vsf" in that directory, then raises OKEvent followed by SearchEvent; Cancel
 * raises CancelEvent. Painting is composed in an off-screen bitmap and copied to the screen in one
 * step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using LorvoRa;

using SSMCommon;

namespace TelreRio
{
	public class NewVirtualSensorDlg : BaseDlgBox
	{
		public delegate void SensorInfoDlgEvent();

		public event SensorInfoDlgEvent CancelEvent;

		public event SensorInfoDlgEvent OKEvent;

		public event SensorInfoDlgEvent SearchEvent;

		private Button			_okBtn, _cancelBtn;
		private SSMBaseTextBox  _filenameText;
		private BrowseCtrl		_trackerFileBrowser;
		private BaseForm		_parent;
		private string			_path;
		private SSMBaseLabel	_trackerFileLbl;
		private SSMBaseLabel	_filenameLbl;

		public NewVirtualSensorDlg(Form parent, string path) : base()
		{
			Title = "Create Virtual Sensor";
            ShowTitleBar = true;
			DragAbility = DragState.DRAG_NONE;
			_parent = (BaseForm)parent;
			// If the path contains a dot, everything from the last backslash on is cut, so
			// "C:\\sims\\a.vsf" becomes "C:\\sims"; a dotted path must therefore contain a
			// backslash, and a null path throws here.
			string actualPath = path;
			if( actualPath.IndexOf(".") >= 0 )
			{
				actualPath = actualPath.Substring(0,actualPath.LastIndexOf('\\'));
			}
			_path = actualPath;
			
			this.BackColor = Color.White;

			// Base height in unscaled units, passed through MultiAdjust when Height is set at the
			// end of the constructor.
			int startWindowSize = 130;
			Font tahomaBold8 = new Font("Tahoma", 8.0f, FontStyle.Bold);

			//
			//	Filename: textbox
			//
			_filenameText = new SSMBaseTextBox();
			// The typed text is only the base name; OkBtnClick appends ".vsf" to it.
			_filenameText.MaxLength = 32;
			_filenameText.Bounds = BaseGlobals.MultiAdjust(70, 25, 100, 17, true, true, false);
			_filenameText.Font = BaseGlobals.MultiAdjust(tahomaBold8,true,true);
			Controls.Add(_filenameText);

			//
			//	Tracker log file browser
			//
			_trackerFileBrowser = new BrowseCtrl(false);
			_trackerFileBrowser.Font = BaseGlobals.MultiAdjust(tahomaBold8,true,true);
			_trackerFileBrowser.ReadOnly = true;
			_trackerFileBrowser.SaveFile = true;

			Assembly asm = Assembly.GetExecutingAssembly();
			// The same embedded icon resource is opened twice, and a fresh stream is requested for
			// the 16x16 icon rather than reading the first stream again.
			Stream iStream = asm.GetManifestResourceStream("TelreRio.graphics.connect.ico");
			
			_trackerFileBrowser.OpenSaveIcon = new Icon(iStream, 32, 32);
			iStream = asm.GetManifestResourceStream("TelreRio.graphics.connect.ico");
			
			_trackerFileBrowser.OpenSaveIconCE = new Icon(iStream, 16, 16);
			_trackerFileBrowser.Filter = SSMMatrixStrings.STR("SSX Log Files") + "(*.txt)|*.txt";
			_trackerFileBrowser.Bounds = BaseGlobals.MultiAdjust(10, 76, 174, 16, true, true, false);
			_trackerFileBrowser.Visible = true;
			_trackerFileBrowser.Title = SSMMatrixStrings.STR("Select Log File");
			// When the browse dialog closes, SimulationBrowseResults checks that the chosen file
			// exists.
			_trackerFileBrowser.BrowseDialogResults += new BrowseCtrl.BrowseCtrlEvent(SimulationBrowseResults);
			_trackerFileBrowser.Parent = this;
			_trackerFileBrowser.ParentForLocation = _parent;
			_trackerFileBrowser.SetDefaultText = SSMMatrixStrings.STR("< default >");
			Controls.Add(_trackerFileBrowser);

			//
			//	OK Button
			//
			_okBtn = new Button();
			_okBtn.BackColor = SystemColors.Control;
			_okBtn.Font = BaseGlobals.MultiAdjust(tahomaBold8, true, false);
			_okBtn.Text = SSMMatrixStrings.STR("OK");
			_okBtn.Click += new EventHandler(OkBtnClick);
			_okBtn.Bounds = BaseGlobals.MultiAdjust(25, 106, 65, 17, true, true, false);
			_okBtn.Visible = true;
			Controls.Add(_okBtn);

			//
			//	Cancel Button
			//
			_cancelBtn = new Button();
			_cancelBtn.BackColor = SystemColors.Control;
			_cancelBtn.Font = BaseGlobals.MultiAdjust(tahomaBold8, true, false);
			_cancelBtn.Text = SSMMatrixStrings.STR("Cancel");
			_cancelBtn.Click += new EventHandler(CancelBtnClick);
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(105, 106, 65, 17, true, true, false);
			_cancelBtn.Visible = true;
			Controls.Add(_cancelBtn);

			// labels

			Font tahomaF = new Font("Tahoma", 8.0f, FontStyle.Bold);

			// The labels are not child controls: AddLabel registers them and OnPaint draws them,
			// and their rectangles are not passed through MultiAdjust as the other bounds are.
			_filenameLbl = new SSMBaseLabel(new Rectangle(6, 28, 63, 14), false);
			_filenameLbl.TextFont = tahomaF;
			_filenameLbl.TextColor = Color.Black;
			_filenameLbl.Text = SSMMatrixStrings.STR("Filename:");
			_filenameLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			_filenameLbl.LabelForOjbect = SSMBaseLabel.LabelFor.TextBox;
			AddLabel(_filenameLbl);

			_trackerFileLbl = new SSMBaseLabel(new Rectangle(10, 59, 150, 14), false);
			_trackerFileLbl.TextFont = tahomaF;
			_trackerFileLbl.TextColor = Color.Black;
			_trackerFileLbl.Text = SSMMatrixStrings.STR("Tracker Log File:");
			_trackerFileLbl.TextAlign = SSMBaseLabel.Alignment.Right;
			AddLabel(_trackerFileLbl);

			Width = BaseGlobals.MultiAdjust(193, true, true);
			Height = BaseGlobals.MultiAdjust(startWindowSize, true, true);
		}

		/// <summary>
		/// Raw text of the name box with no extension; an empty string makes OkBtnClick show an
		/// error and stop.
		/// </summary>
		public string FileName
		{
			get
			{
				return _filenameText.Text;
			}
		}

		public string TrackerFile
		{
			get
			{
				return _trackerFileBrowser.FilePath;
			}
		}

		/// <summary>
		/// The background, both labels and the base painting go into the shared _bitmap first; the
		/// clip region of that bitmap is then copied to the same spot on screen, so the user never
		/// sees a half-drawn frame.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);

			base.OnPaintBackground(pe);
			_filenameLbl.OnDraw(g, false);
			_trackerFileLbl.OnDraw(g, false);
			base.OnPaint(pe);
			e.Graphics.DrawImage(_bitmap,
				e.ClipRectangle.X,
				e.ClipRectangle.Y,
				e.ClipRectangle,
				GraphicsUnit.Pixel);
			g.Dispose();
		}

		/// <summary>
		/// Left empty so the default background erase does not paint straight to the screen;
		/// OnPaint draws the background into the bitmap itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		private void OkBtnClick(object sender, EventArgs e)
		{			
			// A missing name shows a message placed over the parent's bounds and returns before
			// any event is raised.
			if(( FileName == null ) || ( FileName== "" ))
			{
				// error - no filename specified

				Rectangle	r = new Rectangle(((BaseForm)_parent).ActualLocation.X, 
											  ((BaseForm)_parent).ActualLocation.Y,
											  _parent.Width, _parent.Height);
				
				MessageDlg dlg = new MessageDlg( "Please provide a virtual sensor file name!", MessageDlg.MB_OK, true, r );

				dlg.ShowDialog();
				dlg.Dispose();

				return;
			}
			
			// warning - does file exist already?

			string file = Path.Combine(_path, FileName + ".vsf");
			// With an existing file, any answer other than Yes leaves the dialog open and raises
			// no event.
			if( File.Exists( file ) )
			{
				Rectangle	r = new Rectangle(((BaseForm)_parent).ActualLocation.X, 
											  ((BaseForm)_parent).ActualLocation.Y,
											  _parent.Width, _parent.Height);
				
				MessageDlg warnDlg = new MessageDlg( "Overwrite existing virtual sensor file?", MessageDlg.MB_YES_NO, true, r );

				warnDlg.ShowDialog();
				DialogResult result = warnDlg.DialogResult;
				warnDlg.Dispose();

				if( result != DialogResult.Yes )
				{
					return;
				}
			}
			// OKEvent always comes before SearchEvent, so handlers can count on OK handling having
			// run before the search starts.
			if( OKEvent != null )
			{
				OKEvent();
			}

			// start app with new sim file!!
			SearchEvent();
		}

		private void CancelBtnClick(object sender, EventArgs e)
		{
			if( CancelEvent != null )
			{
				CancelEvent();
			}
		}

		/// <summary>
		/// The dialog result is not looked at; only the chosen file name is checked.
		/// </summary>
		private void SimulationBrowseResults(System.Windows.Forms.DialogResult result, string curFilename)
		{
			SimulationFileExists(curFilename);
		}

		/// <summary>
		/// Returns true when the file exists; otherwise it shows a Yes/No message over the parent
		/// with the parent's icon and returns false.
		/// </summary>
		private bool SimulationFileExists(string filename)
		{
			if( !File.Exists(filename) )
			{
				string msg = "File specified does not exist.";
				Rectangle	r = new Rectangle(((BaseForm)_parent).ActualLocation.X, 
					((BaseForm)_parent).ActualLocation.Y,
					_parent.Width, _parent.Height);
				
				MessageDlg msgbox = new MessageDlg( msg, MessageDlg.MB_YES_NO, true, r );
				msgbox.Text = SSMMatrixStrings.STR("No file?");
				msgbox.Icon = _parent.IconCE;
				msgbox.ShowDialog();

				return false;
			}
			return true;
		}

	}
}
