/*
 * Asks how the sensor should be restarted: restart, restart and reset the background, or reboot.
 * The three radio buttons share one parent, so WinForms lets only one be checked, and Restart
 * starts checked. OK raises EventNotice with true and Cancel with false; the handlers here do
 * nothing more. The listener reads Reboot and ResetBackground, and both being false means a plain
 * restart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using SSMCommon;

namespace VelroVan
{
	/// <summary>
	/// Asks how to restart the sensor: restart the sensor application, restart it and
	/// clear the background, or reboot the sensor. OK / Cancel raise EventNotice.
	/// </summary>
	public class RestartRebootDlg : BaseDlgBox
	{
		public delegate void RestartDlgEvent(object sender, bool result);
		public event RestartDlgEvent EventNotice;

		private RadioButton _restartRadio;
		private RadioButton _resetBackgroundRadio;
		private RadioButton _rebootRadio;
		private SSMBaseButton _okBtn;
		private SSMBaseButton _cancelBtn;

		public RestartRebootDlg()
		{
			UseCloseBtn = false;
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);

			_restartRadio = new RadioButton();
			_restartRadio.Text = SSMMatrixStrings.STR("Restart");
			_restartRadio.Font = font;
			_restartRadio.BackColor = Color.White;
			_restartRadio.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 8, 180, 18), true, true, false);
			// Starting with Restart checked means one option is always selected, so false for both
			// properties always means a plain restart.
			_restartRadio.Checked = true;
			Controls.Add(_restartRadio);

			_resetBackgroundRadio = new RadioButton();
			_resetBackgroundRadio.Text = SSMMatrixStrings.STR("Restart and reset background");
			_resetBackgroundRadio.Font = font;
			_resetBackgroundRadio.BackColor = Color.White;
			// The options sit in 22-pixel steps: y 8, 30 and 52.
			_resetBackgroundRadio.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 30, 180, 18), true, true, false);
			Controls.Add(_resetBackgroundRadio);

			_rebootRadio = new RadioButton();
			_rebootRadio.Text = SSMMatrixStrings.STR("Reboot sensor");
			_rebootRadio.Font = font;
			_rebootRadio.BackColor = Color.White;
			_rebootRadio.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 52, 180, 18), true, true, false);
			Controls.Add(_rebootRadio);

			_okBtn = new SSMBaseButton();
			_okBtn.Text = SSMMatrixStrings.STR("OK");
			_okBtn.Font = font;
			_okBtn.BackColor = MatrixColors._DefaultControls;
			_okBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(30, 78, 54, 17), true, true, false);
			_okBtn.Click += new EventHandler(OkBtnClick);
			Controls.Add(_okBtn);

			_cancelBtn = new SSMBaseButton();
			_cancelBtn.Text = SSMMatrixStrings.STR("Cancel");
			_cancelBtn.Font = font;
			_cancelBtn.BackColor = MatrixColors._DefaultControls;
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(116, 78, 54, 17), true, true, false);
			_cancelBtn.Click += new EventHandler(CancelBtnClick);
			Controls.Add(_cancelBtn);

			Width = 200;
			Height = 100;
		}

		/// <summary>
		/// Reboot the sensor hardware
		/// </summary>
		public bool Reboot
		{
			// Only one radio button can be checked, so Reboot and ResetBackground are never both
			// true.
			get { return _rebootRadio.Checked; }
		}

		/// <summary>
		/// Restart the sensor application and clear the background
		/// </summary>
		public bool ResetBackground
		{
			get { return _resetBackgroundRadio.Checked; }
		}

		private void OkBtnClick(object sender, EventArgs e)
		{
			if (EventNotice != null)
			{
				// The handler only reports the choice; what happens next is up to the listener.
				EventNotice(this, true);
			}
		}

		private void CancelBtnClick(object sender, EventArgs e)
		{
			if (EventNotice != null)
			{
				// With no listener, Cancel does nothing.
				EventNotice(this, false);
			}
		}
	}
}
