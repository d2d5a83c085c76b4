/*
 * Shows the driver's error log in a list box under a header row. BuildErrorLog copies the driver's
 * entries into a local list, and FillList writes the header and that list into the list box.
 * DisplayErrorLog fills the list, starts a one-second timer and shows the dialog modally. Each
 * tick rebuilds the list when the driver's entry count differs from the local count, so new errors
 * appear while the dialog is open. Calling BuildErrorLog first avoids showing stale or no entries
 * until the first tick.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using SSMCommon;

namespace TelreRio
{
	/// <summary>
	/// Shows the communication errors the driver logged (SSXDriver.DriverErrorLog).
	/// </summary>
	public class CommStatusDlg : BaseForm
	{
		private ListBox _logList;
		private Button _closeBtn;
		private Timer _timer;
		private ArrayList _errorLog;

		public CommStatusDlg(Form parent) : base(ref parent, new Point(0, 0), false, false, false)
		{
			Text = SSMMatrixStrings.STR("Error Log");
			ShowTitleBar = true;
			StartPosition = FormStartPosition.CenterScreen;
			Font font = new Font("Tahoma", 8f, FontStyle.Bold);

			Point referencePt = SSMCEClientToPt(new Point(0, 0));

			_logList = new ListBox();
			_logList.Font = new Font("Courier New", 7f, FontStyle.Regular);
			_logList.HorizontalScrollbar = true;
			// The list spans the form's width less 3-pixel margins and leaves 47 pixels at the
			// bottom for the Close button.
			_logList.Bounds = new Rectangle(referencePt.X + 3, referencePt.Y + 3, Width - 6, Height - 47);
			Controls.Add(_logList);

			_closeBtn = new Button();
			_closeBtn.Text = SSMMatrixStrings.STR("Close");
			_closeBtn.Font = font;
			_closeBtn.BackColor = SystemColors.Control;
			_closeBtn.Bounds = new Rectangle(referencePt.X + 3, referencePt.Y + 276, 54, 17);
			_closeBtn.Click += new EventHandler(CloseBtnClick);
			Controls.Add(_closeBtn);

			_errorLog = new ArrayList();
			_timer = new Timer();
			// The timer only runs between DisplayErrorLog's start and the end of ShowDialog.
			_timer.Interval = 1000;
			_timer.Tick += new EventHandler(TimerTick);
		}

		public void BuildErrorLog()
		{
			_errorLog.Clear();
			for (int i = 0; i < SSXDriver.DriverErrorLog.NumEntries; i++)
			{
				_errorLog.Add(SSXDriver.DriverErrorLog.GetEntry(i));
			}
		}

		public void DisplayErrorLog()
		{
			FillList();
			_timer.Enabled = true;
			ShowDialog();
			// ShowDialog blocks until the form closes, so the timer is stopped only after the
			// dialog is gone.
			KillTimer();
		}

		public void RefreshStatusDlg()
		{
			// Only the counts are compared, so entries replaced without a change in count are not
			// redisplayed.
			if (_errorLog.Count != SSXDriver.DriverErrorLog.NumEntries)
			{
				BuildErrorLog();
				FillList();
			}
		}

		public void KillTimer()
		{
			_timer.Enabled = false;
		}

		private void FillList()
		{
			_logList.Items.Clear();
			// The header is always the first item, so the entries appear from index 1 on.
			_logList.Items.Add(SSMMatrixStrings.STR("Time") + "   " + SSMMatrixStrings.STR("Code") + "   " + SSMMatrixStrings.STR("ID") + "   " + SSMMatrixStrings.STR("Error"));
			for (int i = 0; i < _errorLog.Count; i++)
			{
				_logList.Items.Add(_errorLog[i]);
			}
		}

		private void TimerTick(object sender, EventArgs e)
		{
			RefreshStatusDlg();
		}

		private void CloseBtnClick(object sender, EventArgs e)
		{
			Close();
		}
	}
}
