/*
 * Not a control itself: it creates three buttons, adds them straight to the parent form's controls
 * and turns each click into one OKUndoCancelClick event carrying the matching result. The buttons
 * raise only Save, Undo and Cancel; nothing here raises Close. The object keeps no link to the
 * parent after construction, so the form owns the buttons from then on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMCommon;

namespace VelroVan
{
	/// <summary>
	/// The Save / Undo / Cancel buttons along the bottom of a form.
	/// </summary>
	public class OKUndoCancel
	{
		public enum OKUndoCancelResult { Save, Undo, Cancel, Close };
		public delegate void OKUndoCancelEvent(OKUndoCancelResult result);
		public event OKUndoCancelEvent OKUndoCancelClick;

		private SSMBaseButton _saveBtn;
		private SSMBaseButton _undoBtn;
		private SSMBaseButton _cancelBtn;

		/// <summary>
		/// Puts the three buttons on the form, the first one at pos (reference point adjusted)
		/// </summary>
		public OKUndoCancel(Point pos, Form parent)
		{
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);

			_saveBtn = new SSMBaseButton();
			_saveBtn.Text = SSMMatrixStrings.STR("Save");
			// Before scaling, each button is 60 wide and the buttons start 69 apart, leaving
			// 9-pixel gaps. The row ends at pos.X + 198.
			_saveBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(pos.X, pos.Y, 60, 17), true, true, false);
			_saveBtn.Click += new EventHandler(SaveBtnClick);

			_undoBtn = new SSMBaseButton();
			_undoBtn.Text = SSMMatrixStrings.STR("Undo");
			_undoBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(pos.X + 69, pos.Y, 60, 17), true, true, false);
			_undoBtn.Click += new EventHandler(UndoBtnClick);

			_cancelBtn = new SSMBaseButton();
			_cancelBtn.Text = SSMMatrixStrings.STR("Cancel");
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(pos.X + 138, pos.Y, 60, 17), true, true, false);
			_cancelBtn.Click += new EventHandler(CancelBtnClick);

			// All three buttons share one scaled font and the default control colour.
			SSMBaseButton[] buttons = { _saveBtn, _undoBtn, _cancelBtn };
			foreach (SSMBaseButton button in buttons)
			{
				button.Font = font;
				button.BackColor = MatrixColors._DefaultControls;
				parent.Controls.Add(button);
			}
		}

		private void SaveBtnClick(object sender, EventArgs e)
		{
			// With no listener, the click is dropped.
			if (OKUndoCancelClick != null)
			{
				OKUndoCancelClick(OKUndoCancelResult.Save);
			}
		}

		private void UndoBtnClick(object sender, EventArgs e)
		{
			if (OKUndoCancelClick != null)
			{
				OKUndoCancelClick(OKUndoCancelResult.Undo);
			}
		}

		private void CancelBtnClick(object sender, EventArgs e)
		{
			if (OKUndoCancelClick != null)
			{
				OKUndoCancelClick(OKUndoCancelResult.Cancel);
			}
		}
	}
}
