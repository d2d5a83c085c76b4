/*
 * A clickable tile with a centered "Sensor Diagnostics" caption and an image chosen from small,
 * medium and large resources. It highlights on press and is painted through the off-screen _bitmap
 * and then copied to the screen.
 */
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using LorvoRa;


using SSMCommon;

namespace VelroVan
{
	public class SensorDiagnosticsPanel:LorvoRa.TextImagePanel
	{
		public SensorDiagnosticsPanel()
		{
			Rect=new Rectangle(45,68,125,60);
			BorderWidth=1;
			BorderColorEnabled= Color.FromArgb(85,85,85);
			CropBackgroundImage=true;
			// The background image is shown only in the highlight state, and
			// BackgroundFillMouseDown sets the fill color used while the tile is pressed.
			BackgroundImageEnabled=BackgroundImageType.HighlightOnly;
			ShowBackgroundImage=true;
			BackgroundFillMouseDown= Color.FromArgb(234,171,0);
			Clickable=true;

			StringPanelItem str=new StringPanelItem(new SSMBaseLabel(), Color.White, Color.White, Color.Black);
			str.Label.Text= SSMMatrixStrings.STR("Sensor Diagnostics");
			str.Label.TextFont=new Font("Tahoma", 8f, FontStyle.Bold);
			str.Label.TextRect=new Rectangle(0,44,125,16);
			str.Label.ShowDots=true;
			str.Label.TextAlign=SSMBaseLabel.Alignment.MiddleCenter;
			AddString(str);

			ArrayList imgPng=new ArrayList();
			// Resource names are listed in S, M, L order for SSMBaseImage.
			imgPng.Add("VelroVan.ToolsJob.Graphics.SensorDiagnosticsS.png");
			imgPng.Add("VelroVan.ToolsJob.Graphics.SensorDiagnosticsM.png");
			imgPng.Add("VelroVan.ToolsJob.Graphics.SensorDiagnosticsL.png");
			ImagePanelItem imgItem=new ImagePanelItem("Sensor Diagnostics",new SSMBaseImage(imgPng), new Point(45,3));
			AddImage(imgItem);
		}

		/// <summary>
		/// Left empty so the background is painted only inside OnPaint, into the bitmap rather than
		/// onto the screen.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Background and contents are drawn into _bitmap, then only the clip rectangle is
			// copied to the screen.
			Graphics	g = Graphics.FromImage(_bitmap);
			PaintEventArgs	pe = new PaintEventArgs(g,e.ClipRectangle);
			
			base.OnPaintBackground(pe);
			base.OnPaint(pe);

			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}
	}
}
