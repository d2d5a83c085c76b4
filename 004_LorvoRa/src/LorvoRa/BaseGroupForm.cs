/*
 * Draws a set of framed group boxes, each with a heading tab, into the form's inherited _bitmap
 * during painting, and then lets the base paint run. GroupBoxes supplies the rectangles and resets
 * GroupColors to one DefaultColor entry per box. GroupHeadings builds one label per heading and
 * registers it with AddLabel. Boxes and headings pair up by index, and OnPaint sizes and places
 * each heading label over its box's top border on every paint. A box is either filled with its
 * colour or, when UseBackgroundImageInBoxes is set, with a cropped slice of the darkTop image from
 * CreateBackgroundImage.
 */
namespace LorvoRa
{
  #region Using Directives

  using System.Drawing;
  using System.Windows.Forms;

  #endregion
  //==============================================================================
  //==============================================================================
  public class BaseGroupForm : BaseForm
  //==============================================================================
  //==============================================================================
  {
    /// <summary>
    /// Box rectangles in unadjusted coordinates, passed to MultiAdjust or to the BaseGlobals draw
    /// helpers when drawn. This stays null until GroupBoxes is set, and OnPaint draws no boxes
    /// while it is null.
    /// </summary>
    private Rectangle[] _rectsArr;
    private string[] _headingsArr;
    /// <summary>
    /// Heading labels kept parallel to _headingsArr; OnPaint positions label i over box i, so
    /// headings past the last box are never positioned or drawn here.
    /// </summary>
    private SSMBaseLabel[] _labels;

    //==============================================================================
    public BaseGroupForm(ref Form parent, Point pos,
      bool startIcon, bool taskbar, bool sip)
      : base(ref parent, pos, startIcon, taskbar, sip)
    //==============================================================================
    {
      // This is set before any GroupBoxes assignment, so boxes given later start in this colour.
      // Changing DefaultColor afterwards does not recolour entries that already exist.
      DefaultColor = CALDAVIOColors._DefaultGroupBox;
      BorderColor = Color.White;
    }
    //==============================================================================
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    //==============================================================================
    //==============================================================================
    #region Public Properties
    //==============================================================================
    public Color BorderColor
    {
      get;
      set;
    }
    //==============================================================================
    public Rectangle[] GroupBoxes
    //==============================================================================
    {
      get
      {
        return _rectsArr;
      }

      // Assigning rebuilds GroupColors with one DefaultColor entry per box and discards any
      // colours set before, so set per-box colours after this. The value must not be null, since
      // its Length is read.
      set
      {
        _rectsArr = value;
        GroupColors = new Color[_rectsArr.Length];
        for (int i = 0; i < _rectsArr.Length; i++)
          GroupColors[i] = DefaultColor;
      }
    }
    //==============================================================================
    public string[] GroupHeadings
    //==============================================================================
    {
      get
      {
        return _headingsArr;
      }

      // Each heading becomes a black, centred, framed label handed to AddLabel; only its text is
      // set here, and OnPaint fills in its rectangle, font and colours.
      set
      {
        _headingsArr = value;
        _labels = new SSMBaseLabel[value.Length];
        for (int i = 0; i < _headingsArr.Length; i++)
        {
          _labels[i] = new SSMBaseLabel();
          _labels[i].Text = _headingsArr[i];
          _labels[i].TextColor = Color.Black;
          _labels[i].TextAlign = SSMBaseLabel.Alignment.CenterCenter;
          _labels[i].ShowRect = true;
          AddLabel(_labels[i]);
        }
      }
    }
    //==============================================================================
    public Color[] GroupColors
    //==============================================================================
    {
      // OnPaint reads entry i for box i, so a replacement array needs at least as many entries as
      // GroupBoxes.
      get;
      set;
    }
    //==============================================================================
    public Color DefaultColor
    //==============================================================================
    {
      get;
      set;
    }
    //==============================================================================
    public bool UseBackgroundImageInBoxes
    //==============================================================================
    {
      // When true, OnPaint fills each box from the darkTop image instead of its GroupColors entry;
      // that entry is still used as the heading label's RectColor.
      get;
      set;
    }
    #endregion

    //==============================================================================
    protected override void OnPaint(PaintEventArgs e)
    //==============================================================================
    {
      if (_rectsArr != null)
      {
        // draw background here because the bitmap fill is in the paint event
        Graphics g = Graphics.FromImage((Image)_bitmap);

        // One bold 8-point Tahoma font is used for every heading in this paint, both to measure
        // the text and as each label's font.
        Font fnt = new Font("Tahoma", 8, FontStyle.Bold);

        for (int i = 0; i < _rectsArr.Length; i++)
        {
          Color col = GroupColors[i];
          // Headings are 15 high, or 16 when not running on the full framework.
          int xadj = 0;
          if (!BaseGlobals.FullFramework)
            xadj = 1;
          if (UseBackgroundImageInBoxes)
          {
            // A fresh bitmap is cut for each box on each paint and drawn at the adjusted box
            // origin; the border is drawn over it in BorderColor, and then the bitmap and pen are
            // disposed.
            Bitmap bmp = (Bitmap)CreateBackgroundImage(BackgroundImageType.darkTop, true, _rectsArr[i]);
            Point pt = BaseGlobals.MultiAdjust(_rectsArr[i].X, _rectsArr[i].Y,
              true, true, true);
            g.DrawImage((Image)bmp, pt.X, pt.Y);
            Pen pen = new Pen(BorderColor);
            g.DrawRectangle(pen, BaseGlobals.MultiAdjust(_rectsArr[i], true, true, true));
            pen.Dispose();
            bmp.Dispose();
          }
          else
          {
            BaseGlobals.FillRectangle(g, col, _rectsArr[i], true);
            BaseGlobals.DrawRectangle(g, BorderColor, _rectsArr[i], true);
          }
          if (_labels != null && i < _labels.Length)
          {
            SizeF sizeF = g.MeasureString(_labels[i].Text, fnt);
            // Label width is the measured text width brought back to unadjusted units plus 9,
            // clipped to end 2 inside the box's right edge. For example, a 60-pixel measurement at
            // DpiFactor 2 gives 39; for a box at X 10 with Right 40, 10 + 4 + 39 exceeds 40, so
            // the width becomes 40 - 14 - 2 = 24.
            int width = (int)(sizeF.Width / BaseGlobals.DpiFactor) + 9;
            if (_rectsArr[i].X + 4 + width > _rectsArr[i].Right)
              width = _rectsArr[i].Right - (_rectsArr[i].X + 4) - 2;
            // The label starts 4 right of the box's left edge and 8 above its top, so it straddles
            // the top border. Its fill is the box colour and its background is the border colour.
            _labels[i].TextRect = new Rectangle(_rectsArr[i].X + 4, _rectsArr[i].Y - 8,
              width, 15 + xadj);
            _labels[i].TextFont = fnt;
            _labels[i].RectColor = col;
            _labels[i].BackColor = BorderColor;
            if (_labels.Length - 1 >= i)
              _labels[i].OnDraw(g, true);
          }
        }
        g.Dispose();
      }

      base.OnPaint(e);
    }
    //==============================================================================
    private Image CreateBackgroundImage(BackgroundImageType type, bool crop, Rectangle rect)
    //==============================================================================
    {
      // Returns a new bitmap the size of the adjusted rectangle, and the caller must dispose it.
      // The none and custom types give null, so only darkTop or darkBottom produce an image.
      if (type == BackgroundImageType.none || type == BackgroundImageType.custom)
        return null;

      // The result is sized in adjusted pixels. wid and hgt hold the source image size for the
      // chosen type and stay 0 for any other type.
      Rectangle adjRect = BaseGlobals.MultiAdjust(rect, true, true, true);
      Bitmap bitmap = new Bitmap(adjRect.Width, adjRect.Height);
      int wid = 0, hgt = 0;
      switch (type)
      {
        case BackgroundImageType.darkTop:
          wid = CALDAVIOColors._darkTop.Width;
          hgt = CALDAVIOColors._darkTop.Height;
          break;

        case BackgroundImageType.darkBottom:
          wid = CALDAVIOColors._darkBottom.Width;
          hgt = CALDAVIOColors._darkBottom.Height;
          break;

        default:
          break;
      }
      Graphics g = Graphics.FromImage((Image)bitmap);
      // With crop, the source is drawn unscaled at an offset so the bitmap shows the part of the
      // image under the box. Without crop, the whole image is stretched to fill the bitmap.
      if (crop)
      {
        int xm = 0, ym = 0;
        if (adjRect.Width != wid || adjRect.Height != hgt)
        {
          // Shifting by the negative box origin lines the image up with the box's position; when
          // the box reaches past the image's right or bottom edge, the offset is recomputed from
          // that edge. Example: X 20, width 100 and image width 240 give xm -20, and Right 120 is
          // within 240, so image columns from 20 onward fill the bitmap.
          xm = 0 - adjRect.X;
          ym = 0 - adjRect.Y;
          if (adjRect.Right > wid)
            xm = adjRect.Right - (xm + wid);
          if (adjRect.Bottom > hgt)
            ym = adjRect.Bottom - (ym + hgt);
        }
        switch (type)
        {
          case BackgroundImageType.custom:
            break;
          case BackgroundImageType.darkTop:
            g.DrawImage((Image)CALDAVIOColors._darkTop, xm, ym);
            break;
          case BackgroundImageType.darkBottom:
            g.DrawImage((Image)CALDAVIOColors._darkTop, xm, ym);
            break;
          default:
            break;
        }
      }
      else
      {
        switch (type)
        {
          case BackgroundImageType.darkTop:
            g.DrawImage((Image)CALDAVIOColors._darkTop,
              new Rectangle(0, 0, bitmap.Width, bitmap.Height),
              new Rectangle(0, 0, CALDAVIOColors._darkTop.Width, CALDAVIOColors._darkTop.Height),
              GraphicsUnit.Pixel);
            break;
          case BackgroundImageType.darkBottom:
            g.DrawImage((Image)CALDAVIOColors._darkBottom,
              new Rectangle(0, 0, bitmap.Width, bitmap.Height),
              new Rectangle(0, 0, CALDAVIOColors._darkBottom.Width, CALDAVIOColors._darkBottom.Height),
              GraphicsUnit.Pixel);
            break;
          case BackgroundImageType.custom:
            break;
          default:
            break;
        }
      }

      g.Dispose();
      return bitmap;
    }
  }
}
