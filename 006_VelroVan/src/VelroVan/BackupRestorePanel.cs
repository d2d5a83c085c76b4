/*
 * Builds a clickable circular tile showing a bold caption and an image, and paints it through an
 * off-screen buffer. The constructor fixes the tile's size, border, pressed-state fill, caption
 * and image. OnPaintBackground is left empty so nothing is drawn straight to the screen. OnPaint
 * renders the base background and content into _bitmap, then copies only the invalidated region
 * onto the screen.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Net.Sockets;

using LorvoRa;
using SSMCommon;

namespace VelroVan
{
	public class BackupRestorePanel : TextImagePanel
	{
		//Creates a new BackupRestorePanel
		public BackupRestorePanel()
		{
			//Base set size
			Rect = new Rectangle(5,5,125,60);
			BorderWidth = 1; 
			BorderColorEnabled = Color.FromArgb(85,85,85);   
			CropBackgroundImage = true;   
			BackgroundImageEnabled = BackgroundImageType.Circle;
			ShowBackgroundImage = true;
			BackgroundFillMouseDown = Color.FromArgb(234,171,0);
			Clickable = true;


			// The caption's TextRect sits at y 44 with height 16, so it fills the bottom strip of
			// the 60-pixel-high tile (44 + 16 = 60).
			StringPanelItem item = new StringPanelItem(new SSMBaseLabel()
				{
					Text = SSMMatrixStrings.STR("Backup-Restore"),
					TextFont = new Font("Tahoma",8,FontStyle.Bold),
					TextRect = new Rectangle(0,44,125,16),
					ShowDots = true,
					TextAlign = SSMBaseLabel.Alignment.bottom_center
				},
				Color.White,Color.White,Color.Black);
			AddString(item);

			// All three resource paths go to one SSMBaseImage as a single list, and the image is
			// placed at (30,2).
			ArrayList imagepaths = new ArrayList();
			imagepaths.Add("VelroVan.ToolsJob.Graphics.BackupRestoreS.png");
			imagepaths.Add("VelroVan.ToolsJob.Graphics.BackupRestoreM.png");
			imagepaths.Add("VelroVan.ToolsJob.Graphics.BackupRestoreL.png");
			ImagePanelItem imageitem = new ImagePanelItem("Backup-Restore",
				new SSMBaseImage(imagepaths),
				new Point(30,2)
				);
			AddImage(imageitem);                             
		}

		/// <summary>
		/// OnPaintBackground
		/// Don't call base handler (don't paint white)
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Don't paint white
		}

		/// <summary>
		/// OnPaint
		/// Paint to a bitmap, then to the screen
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			// The substitute arguments keep the screen's clip rectangle, so the base painting
			// covers the same region inside the bitmap.
			PaintEventArgs fake = new PaintEventArgs(g,e.ClipRectangle);

			base.OnPaintBackground(fake);
			base.OnPaint(fake);

			// Only the clip rectangle is copied, to the same position. For example, a clip of
			// (10,20,30,40) copies bitmap pixels x 10–39 and y 20–59 to screen point (10,20).
			e.Graphics.DrawImage(_bitmap,e.ClipRectangle.X,e.ClipRectangle.Y,
				e.ClipRectangle,GraphicsUnit.Pixel);

			// Only the Graphics wrapper is disposed; _bitmap stays in place for the next paint.
			g.Dispose();
		}
	}
}
