using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using LorvoRa;

namespace Matrix
{
	public class AboutDlgForm : BaseForm
	{
		private SSMBaseImage _matrixLogo = null;
        private SSMBaseImage _obdelinLogo = null;
        private SSMBaseImage _ssmText = null;
        private SSMBaseLabel _copyrightLabel;

        public AboutDlgForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			// read in the version from the assembly and append it to the title
			Assembly asm = Assembly.GetExecutingAssembly();
            Text = SSMCommon.SSMMatrixStrings.STR("About SSM Matrix") + " v" + Application.ProductVersion;
            // Each SSMBaseImage is given three resource names, in S, M, L suffix order; the list
            // is rebuilt for each image rather than cleared.
            ArrayList list = new ArrayList();

            list.Add("Matrix.Graphics.logoS.png");
            list.Add("Matrix.Graphics.logoM.png");
            list.Add("Matrix.Graphics.logoL.png");
            _obdelinLogo = new SSMBaseImage(list);

            list = new ArrayList();
            list.Add("Matrix.Graphics.ssmmS.png");
            list.Add("Matrix.Graphics.ssmmM.png");
            list.Add("Matrix.Graphics.ssmmL.png");
            _matrixLogo = new SSMBaseImage(list);

            list = new ArrayList();
            list.Add("Matrix.Graphics.ssmTextS.png");
            list.Add("Matrix.Graphics.ssmTextM.png");
            list.Add("Matrix.Graphics.ssmTextL.png");
            _ssmText = new SSMBaseImage(list);

            Font font = new Font("Verdana", 6, FontStyle.Regular);
            // The label rectangle is in fixed coordinates, while the image positions in OnPaint go
            // through MultiAdjust.
            _copyrightLabel = new SSMBaseLabel(new Rectangle(19, 240, 200, 35));
            _copyrightLabel.TextFont = font;
            _copyrightLabel.TextColor = Color.White;
            _copyrightLabel.TextAlign = SSMBaseLabel.Alignment.UpperCenter;
            _copyrightLabel.Text = "Copyright 2009-2020. All rights reserved.\nSmartSensor, Obdelin, and the Obdelin logo are trademarks of Obdelin LLC.";

			// set up the icons for the form
			Icon = new Icon(asm.GetManifestResourceStream("Matrix.ssmx.ico"));
            // IconCE uses the same icon resource as Icon, at 16x16 scaled by MultiAdjust.
            IconCE = new Icon(asm.GetManifestResourceStream("Matrix.ssmx.ico"), (int)BaseGlobals.MultiAdjust(16, true, true), (int)BaseGlobals.MultiAdjust(16, true, true));

            ShowTitleBar = true;
		}

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

		protected override void OnPaint(PaintEventArgs e)
		{
            // Painting targets the inherited _bitmap. The PaintEventArgs wraps the bitmap's
            // Graphics, so the base background and base paint also land in the buffer rather than
            // on screen.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);

            g.Clear(BackColor);
            base.OnPaintBackground(pe);
            base.OnPaint(pe);

            Font font = new Font("Verdana", 7, FontStyle.Regular);

            string version = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            SizeF versionSize = g.MeasureString(version, font);

            _matrixLogo.DrawImage(g, BaseGlobals.MultiAdjust(77, 15, true, true, true));
            _ssmText.DrawImage(g, BaseGlobals.MultiAdjust(21, 115, true, true, true));
            _obdelinLogo.DrawImage(g, BaseGlobals.MultiAdjust(65, 262, true, true, true));
            // The version text is centred across a 240-unit width at y 185. For example, text
            // measuring 100 wide gives x = (240 - 100) / 2 = 70. This line uses the assembly
            // version, while the title uses Application.ProductVersion.
            BaseGlobals.DrawString(g, version, font, Color.White, (int)(((float)240 - versionSize.Width) / 2), 185, false);
            _copyrightLabel.OnDraw(g, false);
            base.OnPaint(pe);

            // Only the clip rectangle is copied from the buffer, at the same position; the bitmap
            // Graphics is disposed afterwards.
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose();
		}

        /// <summary>
        /// Empty on purpose: the background is cleared and painted inside OnPaint on the buffer, so
        /// the default erase is suppressed.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
	}
}
