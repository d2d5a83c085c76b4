/*
 * Shows a dialog where the user picks which of four setting groups to back up or restore, then
 * reports the choice through the EventNotice event. All four check boxes start checked. The
 * Categories setter can uncheck and lock groups that are not available. The getter returns the
 * current selection as four booleans, in the order general, radar, lane, channels. OK disables and
 * greys every control before raising Ok, while Cancel raises Cancel and changes nothing. Mouse
 * events on the check-box labels are forwarded to _labels together with the box's number.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using LorvoRa;
using SSMCommon;

namespace VelroVan
{
	public class BackupRestorePopup : BaseDlgBox
	{
		public delegate void PopupEvent(object sender, DlgBoxResult result);                            
		/// <summary>
		/// This event is the dialog's only way to report a result. It stays null when nothing
		/// subscribes, so both button handlers check it before raising it.
		/// </summary>
		public event PopupEvent EventNotice = null;

		private SSMBaseCheckBox _channelsCheck=null;
		private SSMBaseCheckBox _generalCheck=null;
		private SSMBaseCheckBox _laneCheck=null;
		private SSMBaseCheckBox _radarCheck=null;
		private SSMBaseButton _okBtn=null;
		private SSMBaseButton _cancelBtn=null;
		/// <summary>
		/// The string is stored exactly as passed and exposed through Type. Only the exact value
		/// "restore" changes the title; any other value keeps the backup title.
		/// </summary>
		private string _type;

		//Public constructor
		public BackupRestorePopup(string type)
		{
			Title = SSMMatrixStrings.STR("Select settings to backup");
			if (type == "restore")
				Title = SSMMatrixStrings.STR("Select settings to restore");
			
			ShowTitleBar = true;

			_type = type;
			// Button text goes through MultiAdjust, but the check-box font keeps its raw size.
			Font buttonfont = BaseGlobals.MultiAdjust(new Font("Tahoma",8,FontStyle.Bold),true,true);
			Font checkboxfont = new Font("Tahoma",8,FontStyle.Bold);
			// Each check box gets its own number, from 1 to 4. Rows step down by 20 pixels, from y
			// 30 to y 90.
			_generalCheck = new SSMBaseCheckBox(1);
			_generalCheck.Text = SSMMatrixStrings.STR("(1)General Settings");
			// Bounds are scaled by MultiAdjust, while TextBounds keep the unscaled coordinates.
			_generalCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10,30,170,14),true,true,false);
			_generalCheck.TextBounds = new Rectangle(10,30,170,14);
			_generalCheck.BackColor = Color.White;
			_generalCheck.Checked = true;
			_generalCheck.Font = checkboxfont;
			_generalCheck.LabelMouseDown += new SSMBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
			_generalCheck.LabelMouseUp += new SSMBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
			// The label is registered with the dialog so that its mouse events reach
			// LabelMouseDown and LabelMouseUp below.
			AddLabel(_generalCheck.Label);

			_radarCheck = new SSMBaseCheckBox(2);
			_radarCheck.Text = SSMMatrixStrings.STR("(2)Radar Configuration");
			_radarCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10,50,170,14),true,true,false);
			_radarCheck.TextBounds = new Rectangle(10,50,170,14);
			_radarCheck.Checked = true;
			_radarCheck.Font = checkboxfont;
			_radarCheck.LabelMouseDown += new SSMBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
			_radarCheck.LabelMouseUp += new SSMBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
			AddLabel(_radarCheck.Label);

			_laneCheck = new SSMBaseCheckBox(3);
			_laneCheck.Text = SSMMatrixStrings.STR("(3)Lane Configuration");
			_laneCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10,70,170,14),true,true,false);
			_laneCheck.TextBounds = new Rectangle(10,70,170,14);
			_laneCheck.Checked = true;
			_laneCheck.Font = checkboxfont;
			_laneCheck.LabelMouseDown += new SSMBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
			_laneCheck.LabelMouseUp += new SSMBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
			AddLabel(_laneCheck.Label);

			_channelsCheck = new SSMBaseCheckBox(4);
			_channelsCheck.Text = SSMMatrixStrings.STR("(4)Zones and Channels");
			_channelsCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10,90,170,14),true,true,false);
			_channelsCheck.TextBounds = new Rectangle(10,90,170,14);
			_channelsCheck.Checked = true;
			_channelsCheck.Font = checkboxfont;
			_channelsCheck.LabelMouseDown += new SSMBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
			_channelsCheck.LabelMouseUp += new SSMBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
			AddLabel(_channelsCheck.Label);

			//Buttons
			_okBtn = new SSMBaseButton();
			_okBtn.Text = SSMMatrixStrings.STR("OK");
			_okBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(30,125,54,17),true,true,false);
			_okBtn.Click += new EventHandler(OkButtonClick);
			_okBtn.BackColor = MatrixColors._DefaultControls;
			// OK grows to the left and Cancel to the right, each capped at a width of 75.
			_okBtn.GrowDirection = SSMBaseButton.Grow.Left;
			_okBtn.MaxWidth = 75;
			_okBtn.Font = buttonfont;

			_cancelBtn = new SSMBaseButton();
			_cancelBtn.Text = SSMMatrixStrings.STR("Cancel");
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(118,125,54,17),true,true,false);
			_cancelBtn.Click += new EventHandler(CancelButtonClick);
			_cancelBtn.BackColor = MatrixColors._DefaultControls;
			_cancelBtn.GrowDirection = SSMBaseButton.Grow.Right;
			_cancelBtn.MaxWidth = 75;
			_cancelBtn.Font = buttonfont;

			Controls.Add(_generalCheck);
			Controls.Add(_radarCheck);
			Controls.Add(_laneCheck);
			Controls.Add(_channelsCheck);
			Controls.Add(_okBtn);
			Controls.Add(_cancelBtn);

			// This sets the raw 200×150 size. OnPaintBackground replaces it with the adjusted size
			// on every paint.
			Width = 200;
			Height = 150;
			DragAbility = DragState.Both;
		}

		/// <summary>
		/// Property for type
		/// </summary>
		public string Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Property for categories
		/// </summary>
		public bool[] Categories
		{
			get 
			{
				// Entries start out false, so an unchecked box leaves its slot false. Index 0 is
				// general, 1 radar, 2 lane and 3 channels.
				bool[] btns = new bool[4];

				if (_generalCheck.Checked)
					btns[0] = true;

				if (_radarCheck.Checked)
					btns[1] = true;

				if (_laneCheck.Checked)
					btns[2] = true;

				if (_channelsCheck.Checked)
					btns[3] = true;

				return btns;
			}
			set
			{
				// The array needs at least four entries, or indexing throws. A true entry leaves
				// its box untouched, so a later true value does not re-enable a box that an
				// earlier false value locked.
				if (!value[0])
				{
					_generalCheck.Checked = false;
					_generalCheck.Enabled = false;
				}
				if (!value[1])
				{
					_radarCheck.Checked = false;
					_radarCheck.Enabled = false;
				}
				if (!value[2])
				{
					_laneCheck.Checked = false;
					_laneCheck.Enabled = false;
				}
				if (!value[3])
				{
					_channelsCheck.Checked = false;
					_channelsCheck.Enabled = false;
				}
			}
		}

		/// <summary>
		/// OnPaintBackground
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The size is recomputed before each background paint, so the dialog always takes the
			// adjusted 200×150 dimensions.
			Width = BaseGlobals.MultiAdjust(200,true,true);
			Height = BaseGlobals.MultiAdjust(150,true,true);			
			base.OnPaintBackground(e);
		}

		/// <summary>
		/// Handler for ok button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OkButtonClick(object sender, EventArgs e)
		{
			// Every control is locked and greyed, and Refresh repaints at once so the greyed state
			// shows while the handlers run. Nothing in this class enables them again.
			_channelsCheck.Enabled = false;
			_channelsCheck.ForeColor = Color.Gray;
			_generalCheck.Enabled = false;
			_generalCheck.ForeColor = Color.Gray;
			_laneCheck.Enabled = false;
			_laneCheck.ForeColor = Color.Gray;
			_radarCheck.Enabled = false;
			_radarCheck.ForeColor = Color.Gray;
			_okBtn.Enabled = false;
			_cancelBtn.Enabled = false;
			Refresh();

			if (EventNotice != null)
				EventNotice(this,DlgBoxResult.Ok);
		}

		/// <summary>
		/// Handler for cancel button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CancelButtonClick(object sender, EventArgs e)
		{
			// Unlike OK, Cancel leaves every control enabled and unchanged.
			if (EventNotice != null)
				EventNotice(this,DlgBoxResult.Cancel);
		}

		private void LabelMouseDown(MouseEventArgs e, int uID)
		{
			// Passes the mouse data and the check box's number on to _labels without changing
			// them.
			_labels.LabelMouseDown(e,uID);
		}

		private void LabelMouseUp(MouseEventArgs e, int uID)
		{
			_labels.LabelMouseUp(e,uID);
		}
	}
}
