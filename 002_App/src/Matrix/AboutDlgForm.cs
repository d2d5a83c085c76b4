using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using LorvoRa;
using SSMCommon;

namespace Matrix
{
	/// <summary>
	/// This class is a form which displays the logos, the version
	/// and the copyright notice of the software.
	/// </summary>
	public class AboutDlgForm : BaseForm
	{
		private SSMBaseImage _matrixLogo = null;
		private SSMBaseImage _obdelinLogo = null;
		private SSMBaseImage _ssmText = null;

		private SSMBaseLabel _copyrightLabel = null;
		
		public AboutDlgForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) :
			base(ref parent, pos, startIcon, taskbar, sip)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            String version = assembly.GetName().Version.ToString(2);
            Text = SSMMatrixStrings.STR("About SSM Matrix Rail") + " v " + version;

			// Each image is built from its own new list of three embedded resource names in S, M,
			// L order, so no two images share a list instance.
			ArrayList files = new ArrayList();
			files.Add("Matrix.Graphics.IR_Blue_Gold_S.png");
			files.Add("Matrix.Graphics.IR_Blue_Gold_M.png");
			files.Add("Matrix.Graphics.IR_Blue_Gold_L.png");
			_obdelinLogo = new SSMBaseImage(files);

			files = new ArrayList();
			files.Add("Matrix.Graphics.DalleLia_S.png");
			files.Add("Matrix.Graphics.DalleLia_M.png");
			files.Add("Matrix.Graphics.DalleLia_L.png");
			_matrixLogo = new SSMBaseImage(files);

			files = new ArrayList();
			files.Add("Matrix.Graphics.ssmrTextS.png");
			files.Add("Matrix.Graphics.ssmrTextM.png");
			files.Add("Matrix.Graphics.ssmrTextL.png");
			_ssmText = new SSMBaseImage(files);

            Font contentFont = new Font("Verdana", 6, FontStyle.Regular);

            // These label bounds are fixed pixel values, while the image positions in OnPaint go
            // through MultiAdjust.
            _copyrightLabel = new SSMBaseLabel(new Rectangle(4, 210, 230, 55));
            _copyrightLabel.TextFont = contentFont;
            _copyrightLabel.TextColor = Color.White;
            _copyrightLabel.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
			_copyrightLabel.Text = "Copyright 2009-2019. All rights reserved.\n" +
				"DalleLia and the DalleLia\n logo are trademarks of DalleLia LLC.\n" +
                "SmartSensor, Obdelin, and the Obdelin logo are trademarks of Obdelin LLC.";

			// Load icon images
			this.Icon = new Icon(assembly.GetManifestResourceStream("Matrix.Graphics.DalleLia.ico"));
			// The same icon resource is opened again with a fresh stream, at 16 by 16 scaled by
			// MultiAdjust, and stored in the inherited _iconCE field.
			_iconCE = new Icon(assembly.GetManifestResourceStream("Matrix.Graphics.DalleLia.ico"), 
                               BaseGlobals.MultiAdjust(16, true, true), 
                               BaseGlobals.MultiAdjust(16, true, true));

			ShowTitleBar = true;
		}

		protected override void Dispose(bool disposing) 
		{
			base.Dispose(disposing);
		}		

		/// <summary>
		/// The function draws the panel.
		/// </summary>
		/// <param name="e">a <see cref="PaintEventArgs"/></param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) 
		{
			// draw the image
			Graphics gfx = Graphics.FromImage(_bitmap);
			// This wraps the bitmap's Graphics with the real clip rectangle, so the base class
			// paints into the off-screen bitmap instead of onto the screen.
			PaintEventArgs paintEvent = new PaintEventArgs(gfx, e.ClipRectangle);
			gfx.Clear(this.BackColor);
			base.OnPaintBackground(paintEvent);
			base.OnPaint(paintEvent);

            Font versionFont = new Font("Verdana", 7, FontStyle.Regular);

			string version = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
			SizeF size = gfx.MeasureString(version, versionFont);

			_matrixLogo.DrawImage(gfx, BaseGlobals.MultiAdjust(90, 15, true, true, true));
			_ssmText.DrawImage(gfx, BaseGlobals.MultiAdjust(21, 115, true, true, true));
			_obdelinLogo.DrawImage(gfx, BaseGlobals.MultiAdjust(78, 240, true, true, true));
            // The x value centres the text in a 240-pixel width, so text 100 pixels wide starts at
            // x = 70; x and y are not scaled.
            BaseGlobals.DrawString(gfx, version, versionFont, Color.White, (int)((240 - size.Width)/2), 185, false); 
			           
			_copyrightLabel.OnDraw(gfx, false);

			// copy it to the display
			base.OnPaint(paintEvent);
			// Only the clip rectangle of the bitmap is copied, and it goes to the same position on
			// screen.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			gfx.Dispose();
		}

		/// <summary>
		/// Erasing the background here would blank the form before OnPaint copies the bitmap, which
		/// would show as flicker.
		/// </summary>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			// does nothing since OnPaint takes care of this
		}
	}
}
