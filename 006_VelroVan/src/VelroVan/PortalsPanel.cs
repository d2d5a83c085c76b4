/*
 * Shows portal icons on a panel that paints through the inherited _bitmap instead of straight to
 * the screen. The constructor sets up the base panel and subscribes to its item-click event.
 * AddPortal builds a nine-image set for each portal and adds it as an item. Clicks on items whose
 * name contains "Portal" are passed on through PortalClick. Painting draws the background and
 * items into the bitmap, then copies the clip region to the screen.
 */
namespace VelroVan
{
using LorvoRa;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

  public class PortalsPanel : TextImagePanel
  {
    public PortalsPanel(Rectangle rect)
    {
      base.Rect = rect;
      base.CropBackgroundImage = true;
      base.BackgroundImageEnabled = BackgroundImageType.All;
      base.ConstantBackground = true;
      base.ShowBackgroundImage = true;
      base.ShowBorder = false;
      base.Clickable = false;
      // Item clicks from the base panel go through PortalClicked, which filters them before they
      // reach PortalClick subscribers.
      base.PanelImageItemClick += new PanelImageItemEvent(PortalClicked);
    }

    public event PanelImageItemEvent PortalClick;

    /// <summary>
    /// Left empty because OnPaint draws the background into the bitmap instead.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics graphics = Graphics.FromImage(_bitmap);
      PaintEventArgs e2 = new PaintEventArgs(graphics, e.ClipRectangle);

      base.OnPaintBackground(e2);
      base.OnPaint(e2);

      // Copies only the clip rectangle from the bitmap, at the same position, onto the screen.
      e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
      graphics.Dispose();
    }

    private void PortalClicked(string name, int index)
    {
      // The match is case-sensitive, so "Portal3" is passed on but "portal3" is dropped.
      if (name.IndexOf("Portal") >= 0)
      {
        if (PortalClick != null)
        {
          PortalClick(name, index);
        }
      }
    }

    public void AddPortal(string name, Point location, bool selected)
    {
      ArrayList images = new ArrayList();
      // The nine names form three S/M/L triples; a selected portal uses the mouse-down triple in
      // all three.
      if (selected)
      {
        images.Add("VelroVan.Graphics.MouseDownPortalS.png");
        images.Add("VelroVan.Graphics.MouseDownPortalM.png");
        images.Add("VelroVan.Graphics.MouseDownPortalL.png");
        images.Add("VelroVan.Graphics.MouseDownPortalS.png");
        images.Add("VelroVan.Graphics.MouseDownPortalM.png");
        images.Add("VelroVan.Graphics.MouseDownPortalL.png");
        images.Add("VelroVan.Graphics.MouseDownPortalS.png");
        images.Add("VelroVan.Graphics.MouseDownPortalM.png");
        images.Add("VelroVan.Graphics.MouseDownPortalL.png");
      }
      else
      {
        images.Add("VelroVan.Graphics.EnabledPortalS.png");
        images.Add("VelroVan.Graphics.EnabledPortalM.png");
        images.Add("VelroVan.Graphics.EnabledPortalL.png");
        images.Add("VelroVan.Graphics.DisabledPortalS.png");
        images.Add("VelroVan.Graphics.DisabledPortalM.png");
        images.Add("VelroVan.Graphics.DisabledPortalL.png");
        images.Add("VelroVan.Graphics.MouseDownPortalS.png");
        images.Add("VelroVan.Graphics.MouseDownPortalM.png");
        images.Add("VelroVan.Graphics.MouseDownPortalL.png");
      }

      ImagePanelItem imagePanelItem = new ImagePanelItem(name, new SSMBaseImage(images), location);
      // Only unselected portals are set clickable here.
      if (!selected)
      {
        imagePanelItem.Clickable = true;
      }

      AddImage(imagePanelItem);
    }
  }
}
