/*
 * Builds a clickable, bordered panel with a centered bold caption and an image item made from
 * three image resource names, and paints itself through an off-screen bitmap. The constructor only
 * configures the inherited panel and adds the items. OnPaint renders the base background and
 * content into the inherited _bitmap, then copies the invalidated region to the screen.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using SSMCommon;
using LorvoRa;

namespace VelroVan 
{	
	/// <summary>
	/// Summary description for DebugPanel.
	/// </summary>
	public class DebugPanel : LorvoRa.TextImagePanel
	{
		public DebugPanel()
		{
			Rect = new Rectangle(45,194,125,60);
			
			BorderWidth = 1; // single-pixel borders
			BorderColorEnabled = Color.FromArgb(85, 85, 85); 

			CropBackgroundImage = true;
			BackgroundImageEnabled = BackgroundImageType.Center;
            ShowBackgroundImage = true;
            BackgroundFillMouseDown = Color.FromArgb(234,171,0);  // Yellow: 234 171 0
			Clickable = true;			

			//text
			StringPanelItem debugItem = new StringPanelItem(new SSMBaseLabel(new Rectangle(0,32,120,48),true),Color.White,Color.White,Color.Black);
			debugItem.Label.Text=SSMMatrixStrings.STR("Manufacturer's Diagnostic Tool");
			debugItem.Label.TextFont = new Font("Tahoma", 8, FontStyle.Bold);
			debugItem.Label.ShowDots = false;
			debugItem.Label.TextAlign = SSMBaseLabel.Alignment.Center;

			AddString(debugItem);

			//far left icon
			ArrayList imageNames = new ArrayList();
			imageNames.Add("VelroVan.ToolsJob.Graphics.sensorLoggingS.png");
			imageNames.Add("VelroVan.ToolsJob.Graphics.sensorLoggingM.png");
			imageNames.Add("VelroVan.ToolsJob.Graphics.sensorLoggingL.png");

			ImagePanelItem debugFarLeftItem = new ImagePanelItem("Sensor Reporting",new SSMBaseImage(imageNames),new Point(45,3));

			AddImage(debugFarLeftItem);
		}

		/// <summary>
		/// Left empty so the base background is not painted straight onto the screen; OnPaint draws
		/// it into the bitmap instead.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs em = new PaintEventArgs(g,e.ClipRectangle);
			
			base.OnPaintBackground(em);

			base.OnPaint(em);

			// Copies only the clip rectangle of the bitmap to the same spot on screen, so the
			// bitmap and the control share coordinates.
			e.Graphics.DrawImage(_bitmap,e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);

			g.Dispose();
		}
	}
}
