/*
 * Builds the fixed-size sensor-setup tile: its colours, a centred bold label, and one image item
 * backed by six embedded PNG resources. Enabled is replaced, so disabling changes the panel and
 * first-image states while the underlying control stays enabled. Painting goes through the
 * off-screen _bitmap.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SSMCommon;
using LorvoRa;


namespace VelroVan
{
	public class SetupPanel : TextImagePanel
	{
		public SetupPanel()
		{
			UseRefPt = true;
			Rect = new Rectangle(9, 92, 218, 82);
			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(85, 85, 85);
			BackgroundFillEnabled = Color.Black;
			BackgroundFillDisabled = Color.FromArgb(3, 3, 3);
			BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
			BorderColorDisabled = Color.FromArgb(79, 79, 79);
			CropBackgroundImage = true;
			BackgroundImageEnabled = BackgroundImageType.Gradient;
			ShowBackgroundImage = true;
			ImageItemsIgnorePanelMouseDown = true;

			SSMBaseLabel setupLabel = new SSMBaseLabel();
			setupLabel.Text = SSMMatrixStrings.STR("Sensor Setup");
			setupLabel.TextFont = new Font("Tahoma", 9f, FontStyle.Bold);
			setupLabel.TextRect = new Rectangle(0, 63, 218, 16);
			setupLabel.ShowDots = true;
			setupLabel.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
			StringPanelItem setupString = new StringPanelItem(setupLabel, Color.White, Color.FromArgb(153, 153, 153), Color.Black);
			AddString(setupString);

			// Listed as three enabled variants and then three disabled ones, each in S, M and L.
			ArrayList images = new ArrayList();
			images.Add("VelroVan.SetupJob.Graphics.EnabledSensorSetupS.png");
			images.Add("VelroVan.SetupJob.Graphics.EnabledSensorSetupM.png");
			images.Add("VelroVan.SetupJob.Graphics.EnabledSensorSetupL.png");
			images.Add("VelroVan.SetupJob.Graphics.DisabledSensorSetupS.png");
			images.Add("VelroVan.SetupJob.Graphics.DisabledSensorSetupM.png");
			images.Add("VelroVan.SetupJob.Graphics.DisabledSensorSetupL.png");
			ImagePanelItem setupImage = new ImagePanelItem("Setup", new SSMBaseImage(images), new Point(37, 5));
			AddImage(setupImage);
		}

		/// <summary>
		/// Hides the base Enabled. The getter reports false only in the Disabled state; the setter
		/// acts only on a real change and updates image 0 and State together.
		/// </summary>
		public new bool Enabled
		{
			get
			{
				if (State == PanelState.Disabled)
				{
					return false;
				}
				return true;
			}
			set
			{
				if (!value)
				{
					if (State == PanelState.Enabled)
					{
						ImagePanelItem item = (ImagePanelItem)Images[0];
						item.State = ItemState.Disabled;
						Images[0] = item;
						State = PanelState.Disabled;
					}
				}
				else if (State == PanelState.Disabled)
				{
					ImagePanelItem item = (ImagePanelItem)Images[0];
					item.State = ItemState.Enabled;
					Images[0] = item;
					State = PanelState.Enabled;
				}
				// Set true on every assignment, so the disabled look comes from State and not from
				// the WinForms Enabled flag.
				base.Enabled = true;
			}
		}

		/// <summary>
		/// Left empty so the background is not erased directly on screen; OnPaint draws it into the
		/// bitmap instead.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Draws background and content into _bitmap for the clip area, then copies that area onto
		/// the screen at the same position with one DrawImage.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics bitmapGraphics = Graphics.FromImage(_bitmap);
			PaintEventArgs bitmapArgs = new PaintEventArgs(bitmapGraphics, e.ClipRectangle);
			base.OnPaintBackground(bitmapArgs);
			base.OnPaint(bitmapArgs);
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			bitmapGraphics.Dispose();
		}
	}
}
