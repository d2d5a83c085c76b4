/*
 * A fixed 180 by 50 dialog with no close button that shows a single wait message while the sensor
 * reboots.
 */
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using SSMCommon;

namespace VelroVan
{
	/// <summary>
	/// Shown while the sensor reboots.
	/// </summary>
	public class RebootingDlg : BaseDlgBox
	{
		private SSMBaseLabel _waitLbl;

		public RebootingDlg()
		{
			UseCloseBtn = false;

			_waitLbl = new SSMBaseLabel(new Rectangle(5, 10, 170, 30));
			_waitLbl.TextFont = new Font("Tahoma", 8, FontStyle.Bold);
			_waitLbl.TextColor = Color.Black;
			_waitLbl.Text = SSMMatrixStrings.STR("The sensor is rebooting, please wait...");
			AddLabel(_waitLbl);

			Width = 180;
			Height = 50;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			// The label is drawn into the base bitmap before the base paint so it is part of the
			// picture.
			_waitLbl.OnDraw(g, false);
			base.OnPaint(e);
			g.Dispose();
		}
	}
}
