/*
 * Draws a list of text lines into the base dialog's bitmap, 11 pixels apart. A line containing a
 * colon is split so that the text up to and including the colon starts at the left, and the rest
 * starts 80 pixels further right as a second column.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace LorvoRa
{
	public class ListPopup : BaseDlgBox
	{
		private int _WIDTH = 188;
		private int	_OFFSET = 4;
		private Point _referencePt;
		private ArrayList _list;

		public ListPopup (int width) {
			_referencePt = new Point (0, 0);
			Font popupFont = new Font ("Tahoma", 8, FontStyle.Bold);
			
			// A width of zero or less falls back to the default of 188.
			if (width > 0)
				Width = width;
			else
				Width = _WIDTH;
		}
		
		public ArrayList List
		{
			set {
				_list = value;
				// Eleven pixels per line plus 16 of padding, e.g. 3 lines give a height of 49.
				Height = (_list.Count * 11) + (4 * _OFFSET);
				Invalidate();
				}
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage (_bitmap);
			
			Font font = BaseGlobals.MultiAdjust (Font, true, true);

			Brush brush = new SolidBrush(Color.Black);
			Brush whitebrush = new SolidBrush(Color.White);
			Brush bluebrush = new SolidBrush(Color.DarkBlue);

			if (_list != null)
				for (int i=0; i < _list.Count; i++)
				{
					string item = _list[i].ToString();
					int splitPos = item.IndexOf(":");
					if (splitPos > -1)
					{
						g.DrawString (item.Substring(0, splitPos+1), font, brush, _OFFSET+3, (i * 11) + _OFFSET);
						if (splitPos+1 < item.Length)
							g.DrawString (item.Substring(splitPos+1), 
									font, brush, _OFFSET+80, (i * 11) + _OFFSET);
					}
					else
						g.DrawString (item, font, brush, _OFFSET+3, (i * 11) + _OFFSET);
				}
			g.Dispose();

			base.OnPaint(e);
		}

		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaintBackground(e);
		}


	}
}
