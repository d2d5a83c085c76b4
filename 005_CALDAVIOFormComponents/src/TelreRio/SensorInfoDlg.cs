/*
 * Shows the details of one sensor from a caller-supplied list, with optional previous/next arrows
 * that step through the list, a Connect button that raises an event, and an on/off switch that
 * drives rack-card signaling messages over the driver's port. The constructor builds every control
 * and then calls UpdateInfoStruct, which copies the entry at _index into fields and text boxes;
 * OnPaint later draws the labels from those fields. When the communication type is MEMORY, the
 * hardware revision labels and switch give way to virtual-sensor and tracker-log-file controls,
 * and changing the log file rewrites that sensor's config file and replaces the list entry.
 * Signaling is switched off before navigating, connecting or closing, and navigation turns it back
 * on for the new sensor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.IO;
using System.Collections.Generic;

using WxCommunication;
using SSMXProtocol;
using LorvoRa;
using SSMCommon;

namespace TelreRio
{
	/// <summary>
	/// Keeps a reference to the caller's sensor list plus an index into it; only the arrow buttons
	/// move the index, and subscribers read it back through SelectedIndex after the prev/next
	/// events.
	/// </summary>
	public class SensorInfoDlg : LorvoRa.BaseDlgBox
	{
		/// <summary>
		/// Events carry no arguments, so handlers read the dialog's properties to find out what
		/// changed.
		/// </summary>
		public delegate void SensorInfoDlgEvent();
		/// <summary>
		/// Raised only after signaling is stopped and the Connect button is disabled.
		/// </summary>
		public event SensorInfoDlgEvent ConnectBtnClickEvent;
		/// <summary>
		/// Raised after UpdateInfoStruct, so SelectedIndex and the properties already describe the
		/// newly selected sensor.
		/// </summary>
		public event SensorInfoDlgEvent NextSensorSelectedEvent;
		public event SensorInfoDlgEvent PrevSensorSelectedEvent;
		/// <summary>
		/// Raised after SimulationBrowseResults has put a rebuilt SensorInfo into the list.
		/// </summary>
		public event SensorInfoDlgEvent UpdateSensorInfoEvent;
		/// <summary>
		/// Non-null only between a successful SignalSwitchedOn and the next SignalSwitchedOff,
		/// which cancels it and clears it.
		/// </summary>
		private SSMXProtocol.FetchSensorData _signalThread;
		/// <summary>
		/// Copied from the current sensor's ID; it addresses the rack-card messages and is drawn
		/// into the ID label on each paint.
		/// </summary>
		private int _id;
		/// <summary>
		/// The two arrow buttons are created only when the list has two or more sensors and stay
		/// null otherwise, so every use of them sits behind the same count test.
		/// </summary>
		private LorvoRa.IconButton _prevBtn;
		private LorvoRa.IconButton _nextBtn;
		private LorvoRa.OnOffSwitch _signalSwitch;
		/// <summary>
		/// The revision strings stay null until UpdateInfoStruct fills them and reach the screen
		/// only through OnPaint.
		/// </summary>
		private string _algorithmRev = null;
		private System.Windows.Forms.TextBox _approach;
		private System.Windows.Forms.TextBox _description;
		private string _dspRev = null;
		private string _fpaaVersion = null;
		private string _fpgaVersion = null;
		private System.Windows.Forms.TextBox _location;
		private string _sensorVersion = null;
		private string _rfChannel = null;
		/// <summary>
		/// The same list object the caller passed in, so entries replaced here are visible to the
		/// caller.
		/// </summary>
		private List<SSMXProtocol.SensorInfo> _sensorList;
		private int _index;
		private System.Windows.Forms.Button _connectBtn;
		/// <summary>
		/// The file name box, browse control and check box exist only in MEMORY mode;
		/// UpdateInfoStruct checks them for null before use.
		/// </summary>
		private System.Windows.Forms.TextBox _fileName;
		private LorvoRa.BrowseCtrl _browseLogFile;
		private LorvoRa.SSMBaseCheckBox _useDefaultCheck;
		/// <summary>
		/// The tracker log file name restored when "use default file" is unchecked; captured in the
		/// constructor and again each time the box is checked.
		/// </summary>
		private string _prevFileName;
		/// <summary>
		/// The constructor's parent must be a BaseForm or the cast throws; it positions the "push
		/// not enabled" message dialog.
		/// </summary>
		private LorvoRa.BaseForm _parent;
		#region Labels
		private LorvoRa.SSMBaseLabel _idLbl;
		private LorvoRa.SSMBaseLabel _idTextLbl;
		private LorvoRa.SSMBaseLabel _descriptionLbl;
		private LorvoRa.SSMBaseLabel _locationLbl;
		private LorvoRa.SSMBaseLabel _approachLbl;
		private LorvoRa.SSMBaseLabel _rfChannelLbl;
		private LorvoRa.SSMBaseLabel _rfChannelTextLbl;
		private LorvoRa.SSMBaseLabel _versionLbl;
		private LorvoRa.SSMBaseLabel _versionTextLbl;
		private LorvoRa.SSMBaseLabel _fileLbl;
		private LorvoRa.SSMBaseLabel _logFileLbl;
		private LorvoRa.SSMBaseLabel _dspLbl;
		private LorvoRa.SSMBaseLabel _dspTextLbl;
		private LorvoRa.SSMBaseLabel _algorithmLbl;
		private LorvoRa.SSMBaseLabel _algorithmTextLbl;
		private LorvoRa.SSMBaseLabel _fpaaLbl;
		private LorvoRa.SSMBaseLabel _fpaaTextLbl;
		private LorvoRa.SSMBaseLabel _fpgaLbl;
		private LorvoRa.SSMBaseLabel _fpgaTextLbl;
		private LorvoRa.SSMBaseLabel _signalRackCardsLbl;
		#endregion Labels
		private System.Drawing.Rectangle _rect;

		public SensorInfoDlg(Form parent, List<SensorInfo> sensorList, int index)
			: base()
		{
			Title = "Sensor Info";
			ShowTitleBar = true;
			_sensorList = sensorList;
			_prevFileName = sensorList[index].TrackerLogFile;
			this._index = index;
			_parent = (LorvoRa.BaseForm)parent;
			DragAbility = LorvoRa.BaseDlgBox.DragState.NONE;

			// 255 fits the dialog without arrows; 282 adds room for the arrow row at y=250.
			int height = 255;
			if (sensorList.Count > 1)               // only load in previous and next buttons if there are two or more sensors
			{
				height = 282;
				// The icons come from embedded resources, so the resource names must match the
				// assembly's manifest names.
				System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
				System.IO.Stream s = a.GetManifestResourceStream("TelreRio.graphics.back.ico");
				Icon[] i = { new Icon(s, 16, 16) };
				_prevBtn = new LorvoRa.IconButton(i, null);
				_prevBtn.Location = new System.Drawing.Point(72, 250);
				// Both arrows share IconButtonClick, which tells them apart by comparing the
				// sender.
				_prevBtn.ButtonClick += new IconButton.ButtonEvent(IconButtonClick);
				this.Controls.Add(_prevBtn);
				s = a.GetManifestResourceStream("TelreRio.graphics.forward.ico");
				i = new Icon[] { new Icon(s, 16, 16) };
				_nextBtn = new LorvoRa.IconButton(i, null);
				_nextBtn.Location = new System.Drawing.Point(99, 250);
				_nextBtn.ButtonClick += new IconButton.ButtonEvent(IconButtonClick);
				this.Controls.Add(_nextBtn);
			}
			
			// _rect keeps the adjusted width and height.
			this.Width = BaseGlobals.MultiAdjust(193, true, true);
			this.Height = BaseGlobals.MultiAdjust(height, true, true);
			_rect = new System.Drawing.Rectangle(0, 0, this.Width, this.Height);

			_connectBtn = new System.Windows.Forms.Button();
			_connectBtn.BackColor = System.Drawing.SystemColors.Control;
			_connectBtn.Font = BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 8, FontStyle.Bold), true, false);
			_connectBtn.Text = SSMMatrixStrings.STR("Connect");
			_connectBtn.Click += new System.EventHandler(ConnectBtnClick);
			// The width is 74 + 4 = 78.
			_connectBtn.Bounds = BaseGlobals.MultiAdjust(104, 25, (74 + 4), 17, true, true, false);
			_connectBtn.Visible = true;
			this.Controls.Add(_connectBtn);

			_description = new TextBox();
			_description.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Regular), true, false);
			_description.ReadOnly = true;
			_description.Bounds = BaseGlobals.MultiAdjust(82, 49, 102 + 1, 17, true, true, false);
			this.Controls.Add(_description);

			_location = new TextBox();
			_location.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Regular), true, false);
			_location.ReadOnly = true;
			_location.Bounds = BaseGlobals.MultiAdjust(66, 72, 118 + 1, 17, true, true, false);
			this.Controls.Add(_location);

			_approach = new TextBox();
			_approach.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Regular), true, false);
			_approach.ReadOnly = true;
			_approach.Bounds = BaseGlobals.MultiAdjust(72, 95, 112 + 1, 17, true, true, false);
			this.Controls.Add(_approach);

			// The switch's on and off events run SignalSwitchedOn and SignalSwitchedOff directly,
			// and its label mouse events are forwarded to the shared label collection.
			_signalSwitch = new LorvoRa.OnOffSwitch(0);
			_signalSwitch.SwitchedOn += new OnOffSwitch.SwitchEvent(SignalSwitchedOn);
			_signalSwitch.SwitchedOff += new OnOffSwitch.SwitchEvent(SignalSwitchedOff);
			_signalSwitch.Location = BaseGlobals.MultiAdjust(130, 227, true, true, false);
			_signalSwitch.TextBounds = new System.Drawing.Rectangle(130, 227, 50, 20);
			_signalSwitch.LabelMouseDown += new OnOffSwitch.SwitchLabelEvent(LabelMouseDown);
			_signalSwitch.LabelMouseUp += new OnOffSwitch.SwitchLabelEvent(LabelMouseUp);
			AddLabel(_signalSwitch.Label);
			this.Controls.Add(_signalSwitch);

			//----------------------labels----------------------------------
			Font textFont7Bold = new System.Drawing.Font("Tahoma", 8f, System.Drawing.FontStyle.Bold);
			Font textFont7 = new System.Drawing.Font("Tahoma", 8f, System.Drawing.FontStyle.Regular);

			// These labels are not controls; they are registered with AddLabel and drawn by hand
			// in OnPaint, which also refreshes their text.
			_idLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 29, 27, 14), false);
			_idLbl.TextFont = textFont7Bold;
			_idLbl.TextColor = Color.Black;
			_idLbl.Text = SSMMatrixStrings.STR("ID") + ":";
			_idLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
			AddLabel(_idLbl);

			_idTextLbl = new LorvoRa.SSMBaseLabel(new Rectangle(34, 29, 60, 14), false);
			_idTextLbl.TextFont = textFont7;
			_idTextLbl.TextColor = Color.Black;
			// _id is still 0 here because UpdateInfoStruct runs last; OnPaint resets this text
			// from _id on every paint.
			_idTextLbl.Text = _id.ToString();
			_idTextLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
			AddLabel(_idTextLbl);

			_descriptionLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 52, 75, 14), false);
			_descriptionLbl.TextFont = textFont7Bold;
			_descriptionLbl.TextColor = Color.Black;
			_descriptionLbl.Text = SSMMatrixStrings.STR("Description") + ":";
			_descriptionLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
			_descriptionLbl.LabelForOjbect = LorvoRa.SSMBaseLabel.LabelFor.TEXTBOX;
			AddLabel(_descriptionLbl);

			_locationLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 75, 59, 14), false);
			_locationLbl.TextFont = textFont7Bold;
			_locationLbl.TextColor = Color.Black;
			_locationLbl.Text = SSMMatrixStrings.STR("Location") + ":";
			_locationLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
			_locationLbl.LabelForOjbect = LorvoRa.SSMBaseLabel.LabelFor.TEXTBOX;
			AddLabel(_locationLbl);

			_approachLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 98, 65, 14), false);
			_approachLbl.TextFont = textFont7Bold;
			_approachLbl.TextColor = Color.Black;
			_approachLbl.Text = SSMMatrixStrings.STR("Approach") + ":";
			_approachLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
			_approachLbl.LabelForOjbect = LorvoRa.SSMBaseLabel.LabelFor.TEXTBOX;
			AddLabel(_approachLbl);

			_rfChannelLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 121, 70, 14), false);
			_rfChannelLbl.TextFont = textFont7Bold;
			_rfChannelLbl.TextColor = Color.Black;
			_rfChannelLbl.Text = SSMMatrixStrings.STR("RF Channel") + ":";
			_rfChannelLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
			AddLabel(_rfChannelLbl);

			_rfChannelTextLbl = new LorvoRa.SSMBaseLabel(new Rectangle(80, 121, 27, 14), false);
			_rfChannelTextLbl.TextFont = textFont7;
			_rfChannelTextLbl.TextColor = Color.Black;
			// _rfChannel is still null at this point; OnPaint copies the real value in before
			// drawing.
			_rfChannelTextLbl.Text = _rfChannel;
			_rfChannelTextLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
			AddLabel(_rfChannelTextLbl);

			// OnPaint tests the same communication type, so it draws only the labels created in
			// the matching branch; the other branch's labels stay null.
			if (SSMXProtocol.TelreRio.CommunicationType == WxCommunication.CommType.MEMORY)
			{
				_signalSwitch.Visible = false;
				_fileName = new TextBox();
				_fileName.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Regular), true, false);
				_fileName.ReadOnly = true;
				_fileName.Bounds = BaseGlobals.MultiAdjust(18, 168, 162, 17, true, true, false);
				this.Controls.Add(_fileName);

				_useDefaultCheck = new SSMBaseCheckBox();
				_useDefaultCheck.Font = new System.Drawing.Font("Tahoma", 8f, System.Drawing.FontStyle.Bold);
				// The check box and the browse control both end in SimulationBrowseResults, which
				// rewrites the virtual sensor's config file.
				_useDefaultCheck.CheckStateChanged += new SSMBaseCheckBox.CheckBoxEvent(UseDefaultCheckStateChanged);
				_useDefaultCheck.Bounds = BaseGlobals.MultiAdjust(38, 227, 140, 16, true, true, false);
				_useDefaultCheck.TextBounds = new System.Drawing.Rectangle(38, 227, 140, 16);
				_useDefaultCheck.Text = "use default file";
				_useDefaultCheck.LabelMouseDown += new LorvoRa.SSMBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
				_useDefaultCheck.LabelMouseUp += new LorvoRa.SSMBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
				this.Controls.Add(_useDefaultCheck);
				AddLabel(_useDefaultCheck.Label);

				_browseLogFile = new LorvoRa.BrowseCtrl(false);
				_browseLogFile.Font = LorvoRa.BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 8, FontStyle.Regular), true, true);
				_browseLogFile.ReadOnly = true;
				Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
				Stream s = a.GetManifestResourceStream("TelreRio.graphics.connect.ico");
				_browseLogFile.OpenSaveIcon = new Icon(s, 32, 32);
				// The same resource is opened again to build the 16×16 icon from a fresh stream.
				s = a.GetManifestResourceStream("TelreRio.graphics.connect.ico");
				_browseLogFile.OpenSaveIconCE = new Icon(s, 16, 16);
				_browseLogFile.SaveFile = true;
				// Uses the file dialog filter form "description|pattern", limiting the choice to
				// .txt files.
				_browseLogFile.Filter = SSMMatrixStrings.STR("SSX Log Files") + "(*.txt)|*.txt";
				_browseLogFile.Bounds = BaseGlobals.MultiAdjust(18, 205, 162, 16, true, true, false);
				_browseLogFile.Visible = true;
				_browseLogFile.Title = SSMMatrixStrings.STR("Select Log File");
				_browseLogFile.BrowseDialogResults += new LorvoRa.BrowseCtrl.BrowseCtrlEvent(SimulationBrowseResults);
				_browseLogFile.Parent = this;
				_browseLogFile.ParentForLocation = parent;
				this.Controls.Add(_browseLogFile);

				//----------------------labels----------------------------------
				_versionLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 137, 101, 14), false);
				_versionLbl.TextFont = textFont7Bold;
				_versionLbl.TextColor = Color.Black;
				_versionLbl.Text = SSMMatrixStrings.STR("Sensor Version:");
				_versionLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(_versionLbl);

				_versionTextLbl = new LorvoRa.SSMBaseLabel(new Rectangle(108, 137, 100, 14), false);
				_versionTextLbl.TextFont = textFont7;
				_versionTextLbl.TextColor = Color.Black;
				_versionTextLbl.Text = SensorVersion;
				_versionTextLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(_versionTextLbl);

				_fileLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 151, 200, 14), false);
				_fileLbl.TextFont = textFont7Bold;
				_fileLbl.TextColor = Color.Black;
				_fileLbl.Text = SSMMatrixStrings.STR("Virtual Sensor File:");
				_fileLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(_fileLbl);

				_logFileLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 191, 200, 14), false);
				_logFileLbl.TextFont = textFont7Bold;
				_logFileLbl.TextColor = Color.Black;
				_logFileLbl.Text = SSMMatrixStrings.STR("Tracker Log File:");
				_logFileLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(_logFileLbl);
			}
			else
			{

				// The hardware layout right-aligns names in a 101-wide column starting at x=7, so
				// every value label can start at x=113.
				_versionLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 144, (93 + 8), 14), false);
				_versionLbl.TextFont = textFont7Bold;
				_versionLbl.TextColor = Color.Black;
				_versionLbl.Text = SSMMatrixStrings.STR("Sensor Version:");
				_versionLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleRight;
				AddLabel(_versionLbl);

				// Value labels are (73 + 2) - 5 = 70 wide.
				_versionTextLbl = new LorvoRa.SSMBaseLabel(new Rectangle(113, 144, ((73 + 2) - 5), 14), false);
				_versionTextLbl.TextFont = textFont7;
				_versionTextLbl.TextColor = Color.Black;
				_versionTextLbl.Text = SensorVersion;
				_versionTextLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(_versionTextLbl);

				_dspLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 159, (93 + 8), 14), false);
				_dspLbl.TextFont = textFont7Bold;
				_dspLbl.TextColor = Color.Black;
				_dspLbl.Text = SSMMatrixStrings.STR("DSP Rev:");
				_dspLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleRight;
				AddLabel(_dspLbl);

				_dspTextLbl = new LorvoRa.SSMBaseLabel(new Rectangle(113, 159, ((73 + 2) - 5), 14), false);
				_dspTextLbl.TextFont = textFont7;
				_dspTextLbl.TextColor = Color.Black;
				_dspTextLbl.Text = DSPRev;
				_dspTextLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(_dspTextLbl);

				_algorithmLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 174, (93 + 8), 14), false);
				_algorithmLbl.TextFont = textFont7Bold;
				_algorithmLbl.TextColor = Color.Black;
				_algorithmLbl.Text = SSMMatrixStrings.STR("Algorithms Rev:");
				_algorithmLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleRight;
				AddLabel(_algorithmLbl);

				_algorithmTextLbl = new LorvoRa.SSMBaseLabel(new Rectangle(113, 174, ((73 + 2) - 5), 14), false);
				_algorithmTextLbl.TextFont = textFont7;
				_algorithmTextLbl.TextColor = Color.Black;
				_algorithmTextLbl.Text = AlgorithmsRev;
				_algorithmTextLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(_algorithmTextLbl);

				_fpgaLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 189, (93 + 8), 14), false);
				_fpgaLbl.TextFont = textFont7Bold;
				_fpgaLbl.TextColor = Color.Black;
				_fpgaLbl.Text = SSMMatrixStrings.STR("FPGAVersion:");
				_fpgaLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleRight;
				AddLabel(_fpgaLbl);

				_fpgaTextLbl = new LorvoRa.SSMBaseLabel(new Rectangle(113, 189, ((73 + 2) - 5), 14), false);
				_fpgaTextLbl.TextFont = textFont7;
				_fpgaTextLbl.TextColor = Color.Black;
				_fpgaTextLbl.Text = FPGAVersion;
				_fpgaTextLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(_fpgaTextLbl);

				_fpaaLbl = new LorvoRa.SSMBaseLabel(new Rectangle(7, 204, (93 + 8), 14), false);
				_fpaaLbl.TextFont = textFont7Bold;
				_fpaaLbl.TextColor = Color.Black;
				_fpaaLbl.Text = SSMMatrixStrings.STR("FPAA Version:");
				_fpaaLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleRight;
				AddLabel(_fpaaLbl);

				_fpaaTextLbl = new LorvoRa.SSMBaseLabel(new Rectangle(113, 204, ((73 + 2) - 5), 14), false);
				_fpaaTextLbl.TextFont = textFont7;
				_fpaaTextLbl.TextColor = Color.Black;
				_fpaaTextLbl.Text = FPAAVersion;
				_fpaaTextLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(_fpaaTextLbl);

				// Sits to the left of the switch, which is placed at x=130, y=227.
				_signalRackCardsLbl = new LorvoRa.SSMBaseLabel(new Rectangle(10, 231, 130, 14), false);
				_signalRackCardsLbl.TextFont = textFont7Bold;
				_signalRackCardsLbl.TextColor = Color.Black;
				_signalRackCardsLbl.Text = SSMMatrixStrings.STR("Signal Rack Cards:");
				_signalRackCardsLbl.TextAlign = LorvoRa.SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(_signalRackCardsLbl);
			}

			// Fills the fields and text boxes from _sensorList[_index] and repaints.
			UpdateInfoStruct();
		}

		/// <summary>
		/// Checking saves the current entry's log file into _prevFileName and shows the localized
		/// default marker; unchecking restores the saved name. Either way the chosen text goes to
		/// SimulationBrowseResults as an OK result. Example: with "a.txt" stored, checking writes
		/// the marker into the config file, and unchecking writes "a.txt" back.
		/// </summary>
		private void UseDefaultCheckStateChanged(object sender, EventArgs e)
		{
			string curFilename = "";

			if (_useDefaultCheck.CheckState == CheckState.Checked)
			{
				curFilename = SSMCommon.SSMMatrixStrings.STR("< default >");
				_prevFileName = _sensorList[_index].TrackerLogFile;
				_browseLogFile.SetDefaultText = curFilename;
				_browseLogFile.Enabled = false;
			}
			else
			{
				curFilename = _prevFileName;
				_browseLogFile.FilePath = _prevFileName;
				_browseLogFile.SetDefaultText = _prevFileName;
				_browseLogFile.Enabled = true;
			}

			SimulationBrowseResults(DialogResult.OK, curFilename);
		}

		/// <summary>
		/// Setting ID changes only _id; the ID label shows the new value at the next paint.
		/// </summary>
		public int ID
		{
			set { _id = value; }
			get { return _id; }
		}

		/// <summary>
		/// Description, Location and Approach write straight into the read-only boxes, so they show
		/// at once; UpdateInfoStruct overwrites them whenever the selection changes.
		/// </summary>
		public string Description
		{
			set { _description.Text = value; }
			get { return _description.Text; }
		}

		public string Location
		{
			set { _location.Text = value; }
			get { return _location.Text; }
		}
		public string Approach
		{
			set { _approach.Text = value; }
			get { return _approach.Text; }
		}
		/// <summary>
		/// The setter stores the raw text; the getter shows "V0.0.0" as "???", and OnPaint uses the
		/// getter.
		/// </summary>
		public string SensorVersion
		{
			set { _sensorVersion = value; }
			get
			{
				if (_sensorVersion == "V0.0.0") return "???";
				return _sensorVersion;
			}
		}
		/// <summary>
		/// DSPRev, AlgorithmsRev, FPGAVersion and FPAAVersion only store text; it is drawn at the
		/// next paint and only outside MEMORY mode.
		/// </summary>
		public string DSPRev
		{
			set { _dspRev = value; }
			get { return _dspRev; }
		}
		public string AlgorithmsRev
		{
			set { _algorithmRev = value; }
			get { return _algorithmRev; }
		}
		public string FPGAVersion
		{
			set { _fpgaVersion = value; }
			get { return _fpgaVersion; }
		}
		public string FPAAVersion
		{
			set { _fpaaVersion = value; }
			get { return _fpaaVersion; }
		}

		/// <summary>
		/// Holds display text, which UpdateInfoStruct sets one higher than the stored channel (a
		/// stored 0 shows "1"); the setter stores whatever string it is given.
		/// </summary>
		public string RFChannel
		{
			get { return _rfChannel; }
			set { _rfChannel = value; }
		}

		/// <summary>
		/// Reads and writes the switch state directly.
		/// </summary>
		public bool SignalState
		{
			set { _signalSwitch.SwitchState = value; }
			get { return _signalSwitch.SwitchState; }
		}
		public int SelectedIndex
		{
			get { return _index; }
		}

		/// <summary>
		/// Draws everything into the off-screen _bitmap: clears it, lets the base draw background
		/// and content, sets each value label's text from its field and draws it, then copies just
		/// the clip region to the screen. Setting the text right before each draw is what makes the
		/// field-only property setters show up.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = System.Drawing.Graphics.FromImage(_bitmap);
			PaintEventArgs npea = new PaintEventArgs(g, e.ClipRectangle);

			g.Clear(this.BackColor);
			base.OnPaintBackground(npea);	// need to draw our background since we've overridden our OnPaintBackground()

			base.OnPaint(npea);

			_idLbl.OnDraw(g, false);
			_idTextLbl.Text = _id.ToString();
			_idTextLbl.OnDraw(g, false);
			_descriptionLbl.OnDraw(g, false);
			_locationLbl.OnDraw(g, false);
			_approachLbl.OnDraw(g, false);
			_rfChannelLbl.OnDraw(g, false);
			_rfChannelTextLbl.Text = _rfChannel;
			_rfChannelTextLbl.OnDraw(g, false);
			_versionLbl.OnDraw(g, false);
			_versionTextLbl.Text = SensorVersion;
			_versionTextLbl.OnDraw(g, false);
			if (SSMXProtocol.TelreRio.CommunicationType != WxCommunication.CommType.MEMORY)
			{
				_dspLbl.OnDraw(g, false);
				_dspTextLbl.Text = DSPRev;
				_dspTextLbl.OnDraw(g, false);
				_algorithmLbl.OnDraw(g, false);
				_algorithmTextLbl.Text = AlgorithmsRev;
				_algorithmTextLbl.OnDraw(g, false);
				_fpgaLbl.OnDraw(g, false);
				_fpgaTextLbl.Text = FPGAVersion;
				_fpgaTextLbl.OnDraw(g, false);
				_fpaaLbl.OnDraw(g, false);
				_fpaaTextLbl.Text = FPAAVersion;
				_fpaaTextLbl.OnDraw(g, false);
				_signalRackCardsLbl.OnDraw(g, false);
			}
			else
			{
				_fileLbl.OnDraw(g, false);
				_logFileLbl.OnDraw(g, false);

			}

			// Source rectangle and destination point are both the clip rectangle, so only the
			// invalidated region is copied, at the same position.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, System.Drawing.GraphicsUnit.Pixel);
			// Only the Graphics over the bitmap is disposed; _bitmap itself is kept for the next
			// paint.
			g.Dispose();
		}

		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			// do nothing to prevent system from painting kluged background and getting a flicker
		}

		/// <summary>
		/// Reopens the port and, on an OpenPort result of 1, clears any data push, checks that push
		/// is enabled, and starts the rack-card signal for this sensor. The port is left open for
		/// SignalSwitchedOff to close. If the port does not open, the switch is flipped back and
		/// redrawn.
		/// </summary>
		public void SignalSwitchedOn()
		{

			// Closing first makes OpenPort start from a closed port even if an earlier session
			// left it open.
			SSXDriver.ClosePort();
			if (SSXDriver.OpenPort() == 1)
			{
				IdentifyRackCardsMsg idMsg;
				// its possible that the data port might be opened.  if this is the case we need to turn off
				// data push or silly things may happen
				StopPushMsg stopMsg = new StopPushMsg();
				stopMsg.Duration = 150;
				stopMsg.IgnoreError = true;
				stopMsg.Mode = SSXMsg.MsgMode.NORMAL_MODE;

				// send the stop 5 times in case there are some leftover old derelict messages on the serial bus
				for (int i = 0; i < 5; i++)
				{
					stopMsg.Communicate();
					System.Threading.Thread.Sleep(60);
				}

				// The wait cursor covers only the blocking data-port query.
				System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
				DataPortGetMsg getMsg = new DataPortGetMsg();
				bool getSucceeded = getMsg.Communicate();
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				// Only a successful reply of OFF stops the sequence; a failed query still goes on
				// to send the identify message.
				if (getSucceeded && getMsg.DataPort == SSMXProtocol.PushCfg.OFF)
				{
					// Places the message dialog over the parent's on-screen location and size.
					System.Drawing.Rectangle rect = new System.Drawing.Rectangle(_parent.ActualLocation.X, _parent.ActualLocation.Y,
								_parent.Width, _parent.Height);

					LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg("You must enable data push on the sensor to signal rack cards!", LorvoRa.BaseGlobals.FormButtons.OKBUTTON, true, rect);
					dlg.Text = "Push not enabled?";
					dlg.Icon = _parent.IconCE;
					dlg.ShowDialog();
					_signalSwitch.SwitchState = false;
					return;
				}

				// send a start command to identify the rack cards
				idMsg = new IdentifyRackCardsMsg();
				idMsg.Duration = 11;
				// Sent only to this sensor's ID, unlike the stop in SignalSwitchedOff, which goes
				// to every device.
				idMsg.RequestPacket.Header.DestID = _id;
				idMsg.Mode = SSXMsg.MsgMode.NORMAL_MODE;
				idMsg.IgnoreError = true;
				// The fetch object is kept in _signalThread so that SignalSwitchedOff can cancel
				// it.
				_signalThread = new FetchSensorData(idMsg, FetchSensorData.FetchType.BLINK_RACKCARDS, 10000);
			}
			else
			{
				_signalSwitch.SwitchState = false;
				_signalSwitch.Refresh();
			}
		}

		/// <summary>
		/// Works with or without a running fetch: cancels it if present, sends an identify message
		/// with Duration 0 to this sensor, then sends the global stop twice, with 100 ms pauses,
		/// before closing the port. Close, ConnectBtnClick and IconButtonClick call it when the
		/// switch is on, in addition to the switch's own off event.
		/// </summary>
		public void SignalSwitchedOff()
		{
			if (_signalThread != null)
			{
				_signalThread.Cancel();
				_signalThread = null;
			}
			// one way to stop sensor signaling is to close the port... so lets do that
			IdentifyRackCardsMsg idMsg = new IdentifyRackCardsMsg();
			idMsg.Duration = 0;
			idMsg.RequestPacket.Header.DestID = _id;
			idMsg.IgnoreError = true;
			idMsg.Mode = SSXMsg.MsgMode.NORMAL_MODE;
			idMsg.Communicate();
			System.Threading.Thread.Sleep(100);

			// send a stop signal if any data was being pushed just so we put the sensor back in the default state
			StopPushMsg stopMsg = new StopPushMsg();
			stopMsg.Duration = 0;
			stopMsg.RequestPacket.Header.DestID = 0xFFFFFF; // global stop (in all items on port)
			stopMsg.Mode = SSXMsg.MsgMode.NORMAL_MODE;
			stopMsg.IgnoreError = true;
			stopMsg.Communicate();
			System.Threading.Thread.Sleep(100);
			stopMsg.Communicate();      // send it twice in case the device didn't get the command the first time
			System.Threading.Thread.Sleep(100);
			// Closed last so that every message above is sent first.
			SSXDriver.ClosePort();
		}

		private void SensorInfoDlgEventNotice(object sender, DlgBoxResult result)
		{
			if (result == DlgBoxResult.DLG_OK)
			{
				if (_signalSwitch.SwitchState == true)
					SignalSwitchedOff();
			}
		}

		/// <summary>
		/// Signaling is stopped before base.Close so the closing messages go out while the dialog
		/// still exists.
		/// </summary>
		public override void Close()
		{
			if (_signalSwitch.SwitchState == true)
				SignalSwitchedOff();
			base.Close();
		}

		/// <summary>
		/// Makes a throwaway PopupForm only to compare its type with this.Parent; when the dialog
		/// is hosted in a PopupForm, that host is closed, and the probe is disposed. With no
		/// subscriber nothing more happens; otherwise signaling is stopped and the button disabled
		/// before the event fires, and nothing here enables it again.
		/// </summary>
		private void ConnectBtnClick(object sender, System.EventArgs e)
		{
			PopupForm popup = new PopupForm(new BaseDlgBox());

			if (this.Parent.GetType() == popup.GetType())
			{
				((PopupForm)this.Parent).Close();
			}
			popup.Dispose();
			if (ConnectBtnClickEvent != null)
			{
				if (_signalSwitch.SwitchState == true)
					SignalSwitchedOff();

				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

				this.Focus();
				_connectBtn.Enabled = false;

				// invoke delegate
				ConnectBtnClickEvent();
			}
		}

		private void UpdateCOMPort()
		{
			if (SSMXProtocol.TelreRio.CommunicationType == CommType.SERIAL)
			{
				if (_sensorList[_index].CommPort == "?")
					return;
			}
		}

		/// <summary>
		/// Reloads every displayed value from the entry at _index, sets the MEMORY-mode file
		/// controls, shows or hides the arrows, and repaints.
		/// </summary>
		private void UpdateInfoStruct()
		{
			_id = _sensorList[_index].ID;
			_description.Text = _sensorList[_index].Settings.Description;
			_location.Text = _sensorList[_index].Settings.Location;
			_approach.Text = _sensorList[_index].Settings.Approach;
			_sensorVersion = _sensorList[_index].Version.ToString();
			_dspRev = _sensorList[_index].DspVersion.ToString();
			try
			{
				_algorithmRev = _sensorList[_index].AlgorithmVersion.ToString();
			}
			catch (NullReferenceException) { _algorithmRev = "Virtual"; }
			_fpgaVersion = _sensorList[_index].FpgaVersion.ToString();
			_fpaaVersion = _sensorList[_index].FpaaVersion.ToString();
			// Example: a stored channel of 0 is shown as "1".
			_rfChannel = (_sensorList[_index].Settings.RFChannel + 1).ToString();
			// Both controls exist only in MEMORY mode.
			if ((_fileName != null) && (_browseLogFile != null))
			{
				_fileName.Text = _sensorList[_index].VirtualFile;
				string trackerFileName;
				// A missing log file name is treated the same as the localized default marker.
				if (_sensorList[_index].TrackerLogFile != null)
					trackerFileName = _sensorList[_index].TrackerLogFile;
				else
					trackerFileName = SSMCommon.SSMMatrixStrings.STR("< default >");

				// Compared with the localized marker, so a stored name that equals the marker text
				// also counts as default.
				if (trackerFileName == SSMCommon.SSMMatrixStrings.STR("< default >"))
				{
					_browseLogFile.Enabled = false;
					_browseLogFile.SetDefaultText = trackerFileName;
					_useDefaultCheck.Checked = true;
				}
				else
				{
					// A leading "..\" resolves against the virtual sensor file's folder. Example:
					// sensor file "C:\sim\a.cfg" and log "..\log.txt": the last backslash is at 6,
					// so the path becomes "C:\sim"; removing two characters from the log name
					// leaves "\log.txt", giving "C:\sim\log.txt".
					if (trackerFileName.IndexOf("..\\") == 0)
					{
						// It's a directory dot-dot thing.

						// Strip off the file name at the end of the sensor file.
						string filePath = _fileName.Text;
						int lastBackslash = filePath.LastIndexOf("\\");
						// With no backslash, or only one at position 0, the whole sensor path is
						// kept before appending.
						if ((lastBackslash > 0) && (lastBackslash < filePath.Length))
						{
							// Chop off the file name.
							filePath = filePath.Remove(lastBackslash, filePath.Length - lastBackslash);
						}
						// Now add on two characters strip off of the tracker log file.
						filePath = filePath + trackerFileName.Remove(0, 2);
						trackerFileName = filePath;
					}

					// Example: "\log.txt" becomes "log.txt".
					if (trackerFileName.IndexOf("\\") == 0)
					{
						// It's just a directory path.  Remove the first backslash so
						// it doesn't make it think it's pathless.
						trackerFileName = trackerFileName.Remove(0, 1);
					}
					
					_browseLogFile.FilePath = trackerFileName;
					_browseLogFile.SetDefaultText = trackerFileName;
					_browseLogFile.Enabled = true;
					_useDefaultCheck.Checked = false;
				}
				// Moves the caret near the end and scrolls, so the end of a long path (the file
				// name) is what shows.
				_fileName.Select(_fileName.Text.Length - 1, _fileName.Text.Length - 1);
				_fileName.ScrollToCaret();
				_browseLogFile.ScrollToEnd();
			}

			// The arrows exist only for two or more sensors; hiding them at the ends means clicks
			// never reach the wrap-around code in IconButtonClick.
			if (_sensorList.Count > 1)
			{
				if (_index == 0) _prevBtn.Visible = false;		// hide previous on first sensor
				else _prevBtn.Visible = true;

				if (_index == (_sensorList.Count - 1)) _nextBtn.Visible = false;
				else _nextBtn.Visible = true;      // hide next on last sensor
			}

			UpdateCOMPort();

			// Repaints so the hand-drawn labels pick up the new fields.
			this.Refresh();
		}


		/// <summary>
		/// Stops signaling if it is on, moves _index with wrap-around, reloads, raises the matching
		/// event, and restarts signaling, now addressed to the new sensor's _id. Example: with 3
		/// sensors, previous from index 0 gives 2, and next from 2 gives 0.
		/// </summary>
		private void IconButtonClick(object sender)
		{
			bool restart = false;

			if (_signalSwitch.SwitchState == true)
			{
				SignalSwitchedOff();
				restart = true;
			}
			// Separate ifs, but one sender can match at most one button.
			if (sender == _prevBtn)
			{
				_index--;
				if (_index < 0) _index = _sensorList.Count - 1;
				UpdateInfoStruct();

				if (PrevSensorSelectedEvent != null)
				{
					PrevSensorSelectedEvent();
				}
			}
			if (sender == _nextBtn)
			{
				_index++;
				if (_index >= _sensorList.Count) _index = 0;
				UpdateInfoStruct();

				if (NextSensorSelectedEvent != null)
				{
					NextSensorSelectedEvent();
				}
			}
			if (restart == true)
				SignalSwitchedOn();
		}

		/// <summary>
		/// Builds a fresh SensorInfo from the virtual sensor file, loads its config with all four
		/// logOuts flags true, sets the tracker log file, makes it the simulator's virtual sensor,
		/// saves it back to the same file and replaces the current list entry. The dialog result is
		/// not read.
		/// </summary>
		private void SimulationBrowseResults(System.Windows.Forms.DialogResult result, string curFilename)
		{
			SensorInfo sensor = new SensorInfo(_fileName.Text);
			SSXDriver._simulator.VirtualSensor = sensor;
			bool[] logOuts = { true, true, true, true };
			sensor.LoadSensorConfig(_fileName.Text, ref logOuts, true);
			sensor.TrackerLogFile = curFilename;
			SSXDriver._simulator.VirtualSensor = sensor;
			sensor.SaveConfigToFile(_fileName.Text);
			// Later UpdateInfoStruct calls, and the caller's list, see this new object instead of
			// the old one.
			_sensorList[_index] = sensor;
			if (UpdateSensorInfoEvent != null)
			{
				UpdateSensorInfoEvent();
			}
		}

		/// <summary>
		/// Forwards mouse presses on the switch and check box labels to the shared label
		/// collection, along with the label's ID.
		/// </summary>
		private void LabelMouseDown(MouseEventArgs e, Int32 uID)
		{
			_labels.LabelMouseDown(e, uID);
		}

		/// <summary>
		/// Forwards the matching release, so both halves of a click reach the same collection.
		/// </summary>
		private void LabelMouseUp(MouseEventArgs e, Int32 uID)
		{
			_labels.LabelMouseUp(e, uID);
		}
	}
}
