/*
 * Shows a titled dialog, draggable by its title bar, with a progress bar and a Cancel button, and
 * reports cancellation to subscribers of EventNotice. Callers push progress through the write-only
 * Progress property. It stores the percentage and queues UpdateProgress through BeginInvoke, so
 * the bar and the dialog repaint on the dialog's own thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using SSMCommon;

namespace VelroVan 
{
	/// <summary>
	/// Summary description for DebugPopup.
	/// </summary>
	public class DebugPopup : BaseDlgBox
	{
		public delegate void PopupEvent(object sender, DlgBoxResult result);
		public event PopupEvent EventNotice;

		private delegate void ProgressUpdate();

		SSMBaseButton _cancelBtn;
		ProgressCtrl _progressCtrl;
		ProgressUpdate _progressUpdateDelegate;

		/// <summary>
		/// Constructor
		/// </summary>
		public DebugPopup()
		{			
			Title = SSMMatrixStrings.STR("Retrieving state of sensor");
			ShowTitleBar = true;

			Font lFonty = LorvoRa.BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);

			Font textFonty = new Font("Tahoma", 8, FontStyle.Bold);

			_progressCtrl = new ProgressCtrl();
			_progressCtrl.Percentage = 0;
			_progressCtrl.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(9,30,132,30), true, true, false);
			_progressCtrl.Visible=true;

			_cancelBtn = new SSMBaseButton();
			_cancelBtn.Text = SSMMatrixStrings.STR("Cancel");
			_cancelBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(48,55,54,17), true, true, false);
			_cancelBtn.Click += new EventHandler(CancelButtonClick);
			_cancelBtn.BackColor = MatrixColors._DefaultControls;
			_cancelBtn.GrowDirection = SSMBaseButton.Grow.Centered;
			_cancelBtn.MaxWidth = 75;
			_cancelBtn.Font = lFonty;
			
			Controls.Add(_cancelBtn);
			Controls.Add(_progressCtrl);
			
			Width = 150;
			Height = 75;

			DragAbility = BaseDlgBox.DragState.TitleBarOnly;

			_progressUpdateDelegate = new ProgressUpdate(UpdateProgress);
		}

		public int Progress
		{
			set
			{
				_progressCtrl.Percentage = value;
				_progressCtrl.Invalidate();
				// Queued rather than called directly, so the forced repaint runs later on the
				// thread that owns the dialog's handle.
				BeginInvoke(_progressUpdateDelegate);
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{	
			// Runs on every background paint and replaces the 150 by 75 size set in the
			// constructor with the adjusted 200 by 150 size.
			Width = LorvoRa.BaseGlobals.MultiAdjust(200, true, true);
			Height = LorvoRa.BaseGlobals.MultiAdjust(150, true, true);

			base.OnPaintBackground(e);
		}

		private void CancelButtonClick(object sender, EventArgs e)
		{
			// With no subscriber, clicking Cancel does nothing, and the dialog does not close
			// itself here.
			if (EventNotice != null)
				EventNotice(this, BaseDlgBox.DlgBoxResult.Cancel);
		}

		private void LabelMouseDown(MouseEventArgs e, int uID)
		{
			_labels.LabelMouseDown(e, uID);
		}

		private void LabelMouseUp(MouseEventArgs e, int uID)
		{
			_labels.LabelMouseUp(e, uID);
		}

		private void UpdateProgress()
		{
			// Update forces an immediate repaint of the invalidated progress control, then of the
			// dialog itself.
			_progressCtrl.Update();
			Update();
		}
	}
}
