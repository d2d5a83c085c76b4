/*
 * Shows a caller-supplied message in a dialog whose title and size are also supplied by the
 * caller. OnPaint writes the message in black at (8, 23) into the inherited bitmap before the base
 * paint runs.
 */
using System.Drawing;
using LorvoRa;
using System.Windows.Forms;

namespace TelreRio
{
    public class AboutVersionDlg : BaseDlgBox
    {
        private string _message;

        public AboutVersionDlg(string message, string title, int width, int height, Form parent)
        {
            _message = message;
            Title = title;
            ShowTitleBar = true;
            Width = width;
            Height = height;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);

            BaseGlobals.DrawString(g, _message, 8, Color.Black, 8, 23, false);

            base.OnPaint (e);
            g.Dispose();
        }
    }
}
