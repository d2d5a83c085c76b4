/*
 * Builds a fixed-position "Settings" tile made of a text label and a gear image. The image has
 * three picture variants each for the enabled, disabled and mouse-down states. Its Enabled
 * property switches the panel's drawn state, and painting is double-buffered through the inherited
 * bitmap.
 */
using System.Drawing;
using System.Collections;
using SSMXProtocol;
using LorvoRa;
using SSMCommon;

namespace VelroVan
{
    public class SettingsPanel : TextImagePanel
    {
        public SettingsPanel()
        {
            this.UseRefPt = true;
            // With UseRefPt set, this rectangle is given in the panel's reference coordinates.
            this.Rect = new Rectangle(121, 180, 106, 67);
            this.BorderWidth = 1;
            this.BorderColorEnabled = Color.FromArgb(85, 85, 85);
            this.BorderColorDisabled = Color.FromArgb(79, 79, 79);
            this.BackgroundFillEnabled = Color.Black;
            this.BackgroundFillDisabled = Color.FromArgb(3, 3, 3);
            this.BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
            this.BackgroundImageEnabled = BackgroundImageType.Normal;
            this.BackgroundImageDisabled = BackgroundImageType.Normal;

            this.ShowBackgroundImage = true;
            this.CropBackgroundImage = true;
            // With this false, the gear image reacts to a mouse-down on the panel along with the
            // text.
            this.ImageItemsIgnorePanelMouseDown = false;

            SSMBaseLabel label = new SSMBaseLabel();
            label.Text = SSMMatrixStrings.STR("Settings");
            label.TextFont = new Font("Tahoma", 8, FontStyle.Bold);
            label.TextRect = new Rectangle(27, 50, 94, 16);
            label.ShowDots = true;
            label.TextAlign = SSMBaseLabel.Alignment.upperleft;

            // The three colors are the label's text color when enabled, when disabled and while
            // the mouse is held down.
            StringPanelItem item = new
            StringPanelItem(
            label,
            Color.White, //text color button enabled
            Color.FromArgb(153, 153, 153), //text color button disabled
            Color.Black); //text color mouse down
            this.AddString(item);

            // Nine embedded resources in groups of three: enabled, disabled, then mouse-down.
            ArrayList imageResources = new ArrayList();
            imageResources.Add("VelroVan.SettingsJob.Graphics.EnabledGearsS.png");
            imageResources.Add("VelroVan.SettingsJob.Graphics.EnabledGearsM.png");
            imageResources.Add("VelroVan.SettingsJob.Graphics.EnabledGearsL.png");

            imageResources.Add("VelroVan.SettingsJob.Graphics.DisabledGearsS.png");
            imageResources.Add("VelroVan.SettingsJob.Graphics.DisabledGearsM.png");
            imageResources.Add("VelroVan.SettingsJob.Graphics.DisabledGearsL.png");

            imageResources.Add("VelroVan.SettingsJob.Graphics.MouseDownGearsS.png");
            imageResources.Add("VelroVan.SettingsJob.Graphics.MouseDownGearsM.png");
            imageResources.Add("VelroVan.SettingsJob.Graphics.MouseDownGearsL.png");
             ImagePanelItem imageItem = 
                new ImagePanelItem(
                    "Gears",
                    new SSMBaseImage(imageResources),
                    new Point(32, 4));
            this.AddImage(imageItem);

        }

        /// <summary>
        /// Hides the base Enabled and reads and writes the panel State instead.
        /// </summary>
        public bool Enabled
        {
            set
            {
                if (value == false)
                {
                    // The switch happens only on a real change of state, so repeated assignments
                    // of the same value do nothing.
                    if (this.State == PanelState.enabled)
                    {
                        ImagePanelItem imageItem = (ImagePanelItem)this.Images[0];
                        imageItem.State = ItemState.disabled;
                        // The item is stored back into the list after its state is changed.
                        Images[0] = imageItem;
                        this.State = PanelState.disabled;
                    }
                }
                else
                {
                    if (this.State == PanelState.disabled)
                    {
                        ImagePanelItem imageItem = (ImagePanelItem)this.Images[0];
                        imageItem.State = ItemState.enabled;
                        Images[0] = imageItem;
                        this.State = PanelState.enabled;
                    }
                }

                // The underlying control is set to enabled in both branches; only the panel and
                // image state change.
                base.Enabled = true;
            }
            // Reports the panel state, not base.Enabled.
            get
            {
                if (this.State == PanelState.disabled)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        //turn off background drawing
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {	
            return;
        }

        //draw into the buffer bitmap, then copy it to the screen
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Paint args are rebuilt around the buffer's graphics with the original clip
            // rectangle, so the base drawing goes into the bitmap.
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage ( _bitmap );

            //create a new event with our bitmap's graphics object
            System.Windows.Forms.PaintEventArgs e2 =
                new System.Windows.Forms.PaintEventArgs ( g, e.ClipRectangle );
            //do everything on the buffer bitmap
            base.OnPaintBackground( e2 );
            base.OnPaint( e2 ); //always draw labels
            
            //copy our pixles to the on screen graphics object
            e.Graphics.DrawImage ( _bitmap,
                e.ClipRectangle.X,
                e.ClipRectangle.Y,
                e.ClipRectangle,
                GraphicsUnit.Pixel );
            //deallocate the temporary graphics object
            g.Dispose();
        }
    }
}
