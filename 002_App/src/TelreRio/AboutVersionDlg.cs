using System.Drawing;
using LorvoRa;

namespace TelreRio
{
    /// <summary>
    /// This class creates a message box that shows the sensor firmware version info
    /// </summary>
    public class AboutVersionDlg : BaseDlgBox
    {
        string _message;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">string : the version message</param>
        /// <param name="title">string : the title of the popup</param>
        /// <param name="width">int : the width of the popup</param>
        /// <param name="height">int : the height of the popup</param>
        /// <param name="parent">System.Windows.Forms.Form : the parent form</param>
        public AboutVersionDlg(string message, string title, int width, int height, System.Windows.Forms.Form parent)
        {
            // Kept so OnPaint can draw it again on every paint.
            _message = message;
            this.Title = title;
            this.ShowTitleBar = true;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// The function handles the drawing of the popup message box
        /// </summary>
        /// <param name="e">System.Windows.Forms.PaintEventArgs : the paint event handler</param>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // The message goes into _bitmap, not e.Graphics, and is drawn before base.OnPaint is
            // called.
            Graphics g = Graphics.FromImage(_bitmap);
            BaseGlobals.DrawString(g, _message, 8, Color.Black, 8, 23, false);
            base.OnPaint(e);
            g.Dispose();
        }
    }
}
