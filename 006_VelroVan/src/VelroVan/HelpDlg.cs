/*
 * Shows a small fixed help dialog that lists four one-letter channel codes with their meanings.
 * The constructor builds one label per code and registers it with AddLabel. OnPaint then draws
 * each label onto the dialog's inherited bitmap before the base paint runs.
 */
using System.Drawing;

using LorvoRa;
using SSMCommon;

namespace VelroVan
{
	public class HelpDlg: BaseDlgBox
	{
		private SSMBaseLabel _normalLbl;
		private SSMBaseLabel _countLbl;
		private SSMBaseLabel _pulseLbl;
		private SSMBaseLabel _invertedLbl;

		/// <summary>
		/// Labels are stacked 20 units apart, from y = 20 down to y = 80, all at x = 5, so the
		/// fourth label ends at 100 inside the 105-high dialog. Each text goes through
		/// SSMMatrixStrings.STR before it is shown.
		/// </summary>
		public HelpDlg()
		{
			Title = SSMMatrixStrings.STR("Help");

			Width = 130;
			Height = 105;
			
			DragAbility = DragState.NoDragOutside;
			ShowTitleBar = true;

			int x;
			int y;

			// One bold font object is shared by all four labels.
			Font font = new Font("Tahoma", 7, FontStyle.Bold);

			x = 5; y = 20;
			_normalLbl = new SSMBaseLabel(new Rectangle(x,y,150,20));
			_normalLbl.Location = new Point(x, y);
			_normalLbl.TextFont = font;
			_normalLbl.TextColor = Color.Black;
			_normalLbl.TextAlign = SSMBaseLabel.Alignment.AlignCenter;
			_normalLbl.Text = SSMMatrixStrings.STR("N  -  Normal Channel");
			AddLabel(_normalLbl);

			x = 5; y = 40;
			_countLbl = new SSMBaseLabel(new Rectangle(x,y,150,20));
			_countLbl.Location = new Point(x, y);
			_countLbl.TextFont = font;
			_countLbl.TextColor = Color.Black;
			_countLbl.TextAlign = SSMBaseLabel.Alignment.AlignCenter;
			_countLbl.Text = SSMMatrixStrings.STR("C  -  Counting Channel");
			AddLabel(_countLbl);

			x = 5; y = 60;
			_pulseLbl = new SSMBaseLabel(new Rectangle(x,y,150,20));
			_pulseLbl.Location = new Point(x, y);
			_pulseLbl.TextFont = font;
			_pulseLbl.TextColor = Color.Black;
			_pulseLbl.TextAlign = SSMBaseLabel.Alignment.AlignCenter;
			_pulseLbl.Text = SSMMatrixStrings.STR("P  -  Pulse Channel");
			AddLabel(_pulseLbl);

			x = 5; y = 80;
			_invertedLbl = new SSMBaseLabel(new Rectangle(x,y,150,20));
			_invertedLbl.Location = new Point(x, y);
			_invertedLbl.TextFont = font;
			_invertedLbl.TextColor = Color.Black;
			_invertedLbl.TextAlign = SSMBaseLabel.Alignment.AlignCenter;
			_invertedLbl.Text = SSMMatrixStrings.STR("I  -  Inverted Channel");
			AddLabel(_invertedLbl);
		}
		
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// The labels are drawn into _bitmap, not onto e.Graphics. The Graphics made from it is
			// disposed only after base.OnPaint returns.
			Graphics g = Graphics.FromImage(_bitmap);
			_normalLbl.OnDraw(g, false);
			_countLbl.OnDraw(g, false);
			_pulseLbl.OnDraw(g, false);
			_invertedLbl.OnDraw(g, false);

			base.OnPaint(e);
			g.Dispose();
		}
	}
}
