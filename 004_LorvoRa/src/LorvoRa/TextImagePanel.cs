/*
 * Draws a panel control whose fill, optional background image and border depend on its state, then
 * paints image items and text items over it, and turns left mouse presses into panel, text-item
 * and image-item events. Bounds and a same-sized bitmap are derived from the logical rectangle
 * through BaseGlobals.MultiAdjust whenever Rect, UseRefPt or Zoom changes it. A left press is
 * offered to image items first, then to text items, and the panel itself enters mousedown only
 * when neither was hit. Release resets every pressed item and raises click events only where the
 * release point lies inside the item or panel. Text items are also kept in a child label
 * collection, so AddString and RemoveString must keep both lists at matching indexes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace LorvoRa
{
    public class TextImagePanel : Control
    {
        /// <summary>
        /// Stores the given lists by reference, so later changes by the caller show up in the
        /// panel. Assigning Rect computes Bounds and allocates the bitmap. Clickable keeps its
        /// default of false here, so the panel background ignores presses until it is set.
        /// </summary>
        public TextImagePanel(Rectangle rect, ArrayList strings, ArrayList images, bool useRefPt)
        {
            _strings = strings;
            _images = images;

            _state = PanelState.enabled;
            _useRefPt = useRefPt;

            Rect = rect;

            BackgroundFillEnabled = Color.Green;
            BackgroundFillDisabled = Color.Gray;
            BackgroundFillMouseDown = Color.White;

            BorderColorEnabled = Color.White;
            BorderColorDisabled = Color.DarkGray;
            BorderColorMouseDown = Color.White;

            BorderWidth = 1;
            ShowBorder = true;

            ImageItemsIgnorePanelMouseDown = true;

            _labels = new BaseLabelCollection(this);

            Controls.Add(_labels);
        }

        /// <summary>
        /// Sets _rect directly rather than through the Rect setter, so the 10-pixel size rule is
        /// not applied. Bounds is computed without the reference-point option.
        /// </summary>
        public TextImagePanel()
        {
            _strings = new ArrayList();
            _images = new ArrayList();

            _state = PanelState.enabled;

            _rect = new Rectangle(0, 0, 20, 20);

            Clickable = true;
            BackColor = Color.HotPink;

            Bounds = BaseGlobals.MultiAdjust(_rect, true, true, false);

            _bitmap = new Bitmap(Bounds.Width, Bounds.Height);

            BackgroundFillEnabled = Color.Green;
            BackgroundFillDisabled = Color.Gray;
            BackgroundFillMouseDown = Color.White;

            BorderColorEnabled = Color.White;
            BorderColorDisabled = Color.DarkGray;
            BorderColorMouseDown = Color.White;

            BorderWidth = 1;
            ShowBorder = true;

            ImageItemsIgnorePanelMouseDown = true;

            _labels = new BaseLabelCollection(this);

            Controls.Add(_labels);
        }


        /// <summary>
        /// Receives the release point in client coordinates.
        /// </summary>
        public delegate void PanelEvent(object sender, Point p);
        public event PanelEvent PanelClick;

        /// <summary>
        /// Text-item and image-item events pass the item's Text or Name together with its index in
        /// the matching list.
        /// </summary>
        public delegate void PanelTextItemEvent(string text, int index);
        public event PanelTextItemEvent PanelTextItemClick;
        public delegate void PanelImageItemEvent(string name, int index);
        public event PanelImageItemEvent PanelImageItemClick;
        public event PanelImageItemEvent PanelImageItemMouseDown;
        public event PanelImageItemEvent PanelImageItemMouseUp;


        /// <summary>
        /// Resized to Bounds by the Rect setter and by Zoom. The old bitmap is disposed before it
        /// is replaced.
        /// </summary>
        protected Bitmap _bitmap;
        private Rectangle _rect;
        private bool _useRefPt;
        private PanelState _state;

        private bool _showBorder;
        private int _borderWidth;

        private ArrayList _strings;
        protected ArrayList _images;

        private BaseLabelCollection _labels;


        /// <summary>
        /// Only recomputes Bounds. The bitmap is left at its old size until Zoom or Rect rebuilds
        /// it.
        /// </summary>
        public bool UseRefPt { get { return _useRefPt; } set { if (value != _useRefPt) { _useRefPt = value; Bounds = BaseGlobals.MultiAdjust(_rect, true, true, _useRefPt); } } }

        public Rectangle Rect
        {
            get { return _rect; }
            set
            {
                if (value != _rect)
                {

                    // A new rectangle is kept when at least one side reaches 10. For example, 8x40
                    // is accepted and 8x8 is ignored. Bounds and the bitmap are still rebuilt from
                    // whatever _rect now holds.
                    if (value.Width >= 10 || value.Height >= 10)
                        _rect = value;


                    Bounds = BaseGlobals.MultiAdjust(Rect, true, true, UseRefPt);

                    if (_bitmap != null) _bitmap.Dispose();
                    _bitmap = new Bitmap(Bounds.Width, Bounds.Height);
                }
            }
        }

        /// <summary>
        /// Setting State does not repaint; callers call Invalidate themselves.
        /// </summary>
        public PanelState State { get { return _state; } set { if (_state != value) { _state = value; } } }

        public bool Clickable { get; set; }

        public bool ConstantBackground { get; set; }

        public bool ShowBorder { get { return _showBorder; } set { _showBorder = value; } }
        /// <summary>
        /// Values outside 1 to 5 are ignored, and the previous width is kept.
        /// </summary>
        public int BorderWidth { get { return _borderWidth; } set { if (value > 0 && value <= 5) _borderWidth = value; } }
        public Color BorderColorEnabled { get; set; }
        public Color BorderColorDisabled { get; set; }
        public Color BorderColorMouseDown { get; set; }

        public bool CropBackgroundImage { get; set; }
        public BackgroundImageType BackgroundImageEnabled { get; set; }
        public BackgroundImageType BackgroundImageDisabled { get; set; }
        public BackgroundImageType BackgroundImageMouseDown { get; set; }
        public SSMBaseImage CustomBackground { get; set; }
        public bool ShowBackgroundImage { get; set; }

        public Color BackgroundFillEnabled { get; set; }
        public Color BackgroundFillDisabled { get; set; }
        public Color BackgroundFillMouseDown { get; set; }

        public ArrayList Strings { get { return _strings; } set { if (value != null) _strings = value; } }
        public ArrayList Images { get { return _images; } set { if (value != null) _images = value; } }

        /// <summary>
        /// Returns null rather than an empty array when there are no text items. Each entry must be
        /// a StringPanelItem, or the cast throws.
        /// </summary>
        public SSMBaseLabel[] BaseLabels
        {
            get
            {
                if (_strings != null && _strings.Count > 0)
                {
                    SSMBaseLabel[] temp = new SSMBaseLabel[_strings.Count];

                    for (int i = 0; i < temp.Length; i++)
                        temp[i] = ((StringPanelItem)_strings[i]).Label;

                    return temp;
                }

                return null;
            }
        }

        public bool ImageItemsIgnorePanelMouseDown { get; set; }


        /// <summary>
        /// Text item labels are disposed through the child label collection; image items are
        /// disposed one by one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (_labels != null && _labels.Controls != null)
                {
                    foreach (Label l in _labels.Controls)
                        l.Dispose();
                }

                if (_images != null)
                {
                    foreach (ImagePanelItem i in _images)
                        i.Dispose();
                }
            }
        }


        /// <summary>
        /// Both hit tests run on every left press, so an image item and a text item under the same
        /// point can both enter mousedown.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Point p = new Point(e.X, e.Y);

                bool imageItemHit = HandleImageItemsMouseDownEvents(p);
                bool stringItemHit = HandleStringItemsMouseDownEvents(p);

                // base.OnMouseDown, and with it the MouseDown event, is raised only for a press on
                // the panel itself or on a disabled panel. Presses that land on items stay
                // internal.
                if (!imageItemHit && !stringItemHit && _state == PanelState.enabled && Clickable)
                {
                    State = PanelState.mousedown;
                    Invalidate();
                    base.OnMouseDown(e);
                }
                else if (State == PanelState.disabled)
                    base.OnMouseDown(e);

                _labels.LabelMouseDown(e, 0);
            }
            else
                base.OnMouseDown(e);
        }

        /// <summary>
        /// Item handlers run first, so item click events fire before PanelClick.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Point p = new Point(e.X, e.Y);

                HandleImageItemsMouseUpEvents(p);
                HandleStringItemsMouseUpEvents(p);

                if (_state == PanelState.mousedown)
                {

                    State = PanelState.enabled;
                    Invalidate();

                    // Builds the client area from Bounds' size. A press that is dragged off the
                    // panel and released outside it returns the panel to enabled without raising
                    // PanelClick.
                    Rectangle temp = new Rectangle(0, 0, Bounds.Width, Bounds.Height);

                    if (temp.Contains(p) && Clickable)
                    {
                        if (PanelClick != null) PanelClick(this, p);
                    }

                    base.OnMouseUp(e);
                }
                else if (State == PanelState.disabled)
                    base.OnMouseUp(e);

                _labels.LabelMouseUp(e, 0);
            }
            else
                base.OnMouseUp(e);
        }


        /// <summary>
        /// Recomputes Bounds from the logical rectangle and reallocates the bitmap only when its
        /// size no longer matches. Repeated calls at an unchanged zoom therefore allocate nothing.
        /// </summary>
        public virtual void Zoom()
        {
            if (Bounds != BaseGlobals.MultiAdjust(_rect, true, true, UseRefPt))
                Bounds = BaseGlobals.MultiAdjust(_rect, true, true, UseRefPt);

            if ((_bitmap == null) || (_bitmap.Width != Bounds.Width) || (_bitmap.Height != Bounds.Height))
            {
                if (_bitmap != null)
                    _bitmap.Dispose();

                _bitmap = new Bitmap(Bounds.Width, Bounds.Height);
            }
        }

        /// <summary>
        /// Painting order is fill, then background image, then border, so the border always stays
        /// visible above the image.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Color backColor = BackgroundFillEnabled;
            Color borderColor = BorderColorEnabled;

            switch (_state)
            {
                case PanelState.disabled:
                    backColor = BackgroundFillDisabled;
                    borderColor = BorderColorDisabled;
                    break;
                // In mousedown the fill changes only when the panel is Clickable, but the border
                // color changes either way.
                case PanelState.mousedown:
                    if (Clickable)
                        backColor = BackgroundFillMouseDown;
                    borderColor = BorderColorMouseDown;
                    break;
                case PanelState.enabled:
                    break;
                default:
                    break;
            }

            e.Graphics.Clear(backColor);

            if (ShowBackgroundImage)
            {
                BackgroundImageType imageType = BackgroundImageEnabled;

                switch (_state)
                {
                    case PanelState.disabled:
                        imageType = BackgroundImageDisabled;
                        break;
                    case PanelState.mousedown:
                        imageType = BackgroundImageMouseDown;
                        break;
                    default: break;
                }

                // With ConstantBackground set, the enabled image is used in every state, while
                // fill and border still follow the state.
                if (ConstantBackground)
                {
                    imageType = BackgroundImageEnabled;
                }

                Bitmap backgroundImage = (Bitmap)CreateBackgroundImage(imageType, CropBackgroundImage);

                if (backgroundImage != null)
                {
                    ImageAttributes backgroundAttributes = new ImageAttributes();

                    // Pixels of this one key color are left undrawn, so the fill shows through
                    // them.
                    backgroundAttributes.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));

                    // The generated bitmap is stretched to the control's current Width and Height.
                    e.Graphics.DrawImage(backgroundImage, new Rectangle(0, 0, Width, Height), 0, 0, backgroundImage.Width, backgroundImage.Height, GraphicsUnit.Pixel, backgroundAttributes);

                    backgroundAttributes.Dispose();
                    backgroundImage.Dispose();
                }
            }

            // The border is skipped when it has the same color as the fill. With the defaults, a
            // pressed Clickable panel has White on White and so shows no border.
            if (ShowBorder && borderColor != backColor)
            {
                Pen borderPen = new Pen(borderColor);

                // Draws BorderWidth nested rectangles, each inset by one more pixel. For example,
                // width 3 on a 100x50 control gives rectangles at (0,0,99,49), (1,1,97,47) and
                // (2,2,95,45).
                for (int i = 0; i < BorderWidth; i++)
                {
                    e.Graphics.DrawRectangle(borderPen, 0 + i, 0 + i, Width - 1 - (2 * i), Height - 1 - (2 * i));
                }

                borderPen.Dispose();
            }
        }

        /// <summary>
        /// Image items are drawn before text items, so text appears on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (_images != null && _images.Count > 0)
            {
                for (int i = 0; i < _images.Count; i++)
                {
                    if (_images[i] != null)
                    {
                        ImagePanelItem imagePanelItem = (ImagePanelItem)_images[i];

                        // While the panel is pressed, enabled image items are switched to
                        // mousedown here unless ImageItemsIgnorePanelMouseDown is set. On release,
                        // HandleImageItemsMouseUpEvents then resets them and can raise their
                        // MouseUp and click events.
                        if (State == PanelState.mousedown && imagePanelItem.State == ItemState.enabled && Clickable && !ImageItemsIgnorePanelMouseDown)
                            imagePanelItem.State = ItemState.mousedown;

                        imagePanelItem.DrawImage(e.Graphics);

                        if (imagePanelItem.Clickable && imagePanelItem.ShowClickRect && imagePanelItem.State == ItemState.mousedown)
                            imagePanelItem.DrawRectangle(e.Graphics, imagePanelItem.MouseDownRectColor);
                    }
                }
            }

            if (_strings != null && _strings.Count > 0)
            {
                for (int i = 0; i < _strings.Count; i++)
                {
                    if (_strings[i] != null)
                    {
                        StringPanelItem temp = (StringPanelItem)_strings[i];

                        try
                        {
                            // A disabled or pressed panel forces that color on every text item.
                            // Only an enabled panel lets each item's own state choose its color.
                            switch (State)
                            {
                                case PanelState.enabled:
                                    switch (temp.State)
                                    {
                                        case ItemState.enabled:
                                            temp.TextColor = temp.EnabledColor;
                                            break;
                                        case ItemState.disabled:
                                            temp.TextColor = temp.DisabledColor;
                                            break;
                                        case ItemState.mousedown:
                                            temp.TextColor = temp.MouseDownColor;
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case PanelState.disabled:
                                    temp.TextColor = temp.DisabledColor;
                                    break;
                                case PanelState.mousedown:
                                    temp.TextColor = temp.MouseDownColor;
                                    break;
                                default:
                                    break;
                            }

                            // Hidden items still get a color assigned but are neither drawn nor
                            // outlined.
                            if (temp.State != ItemState.hidden)
                            {
                                temp.Label.OnDraw(e.Graphics, false);

                                if (temp.Clickable && temp.ShowClickRect && temp.State == ItemState.mousedown)
                                {
                                    Pen p = new Pen(temp.MouseDownColor);
                                    e.Graphics.DrawRectangle(p, temp.Label.GetDrawRect(e.Graphics, false));
                                    p.Dispose();
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }


        /// <summary>
        /// Image items get no child label, unlike text items.
        /// </summary>
        public void AddImage(ImagePanelItem image)
        {
            if (_images == null)
                _images = new ArrayList();

            _images.Add(image);
        }

        /// <summary>
        /// The removed item is not disposed here. An index past the end, or a null slot, returns
        /// false and leaves the list unchanged.
        /// </summary>
        public bool RemoveImage(int index)
        {
            if (_images.Count > index && _images[index] != null)
            {
                _images.RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first item whose Name matches, or -1 when there is none or the list is null.
        /// </summary>
        public int GetImageIndex(string name)
        {
            if (_images != null)
            {
                for (int i = 0; i < _images.Count; i++)
                {
                    if (((ImagePanelItem)_images[i]).Name == name)
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Same search as GetImageIndex, but returns the item itself, or null.
        /// </summary>
        public ImagePanelItem GetImage(string name)
        {
            if (_images != null)
            {
                for (int i = 0; i < _images.Count; i++)
                {
                    if (((ImagePanelItem)_images[i]).Name == name)
                        return (ImagePanelItem)_images[i];
                }
            }

            return null;
        }


        /// <summary>
        /// The label is added alongside the item so that index i in _strings and in the label
        /// collection refer to the same text. RemoveString relies on this to remove both at one
        /// index.
        /// </summary>
        public void AddString(StringPanelItem item)
        {
            if (_strings == null)
                _strings = new ArrayList();

            _labels.Add(item.Label);
            _strings.Add(item);
        }
        /// <summary>
        /// Removes the item and the label at the same index, which stays correct only while both
        /// lists were filled through AddString.
        /// </summary>
        public bool RemoveString(int index)
        {
            if (_strings.Count > index && _strings[index] != null)
            {
                _strings.RemoveAt(index);
                _labels.Remove(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares by Text, so when two items share a text only the first is found.
        /// </summary>
        public int GetStringIndex(string text)
        {
            if (_strings != null)
            {
                for (int i = 0; i < _strings.Count; i++)
                {
                    if (((StringPanelItem)_strings[i]).Text == text)
                        return i;
                }
            }

            return -1;
        }

        public StringPanelItem GetString(string text)
        {
            if (_strings != null)
            {
                for (int i = 0; i < _strings.Count; i++)
                {
                    if (((StringPanelItem)_strings[i]).Text == text)
                        return (StringPanelItem)_strings[i];
                }
            }

            return null;
        }


        /// <summary>
        /// A disabled panel reports no text hit. The loop does not stop at the first hit, so
        /// overlapping clickable items all enter mousedown.
        /// </summary>
        public bool HandleStringItemsMouseDownEvents(Point p)
        {
            bool itemHit = false;

            if (State == PanelState.disabled) return itemHit;

            if (_strings != null && _strings.Count > 0)
            {
                for (int i = 0; i < _strings.Count; i++)
                {
                    StringPanelItem temp = (StringPanelItem)_strings[i];

                    if (temp.Clickable && temp.State == ItemState.enabled)
                    {
                        Graphics g = CreateGraphics();
                        Rectangle drawn_rect = temp.Label.GetDrawRect(g, false);

                        // At zoom 1 the hit box is widened by one pixel when the item's TextRect
                        // is wider than the drawn box by more than one. For example, TextRect 50
                        // and drawn 48 gives 49.
                        if (BaseGlobals.ZoomFactor == 1)
                        {
                            if (temp.TextRect.Width > drawn_rect.Width + 1) drawn_rect.Width += 1;
                        }

                        if (drawn_rect.Contains(p))
                        {
                            temp.State = ItemState.mousedown;
                            _strings[i] = temp;
                            itemHit = true;
                            // Grows the repaint area by one pixel in each direction, because
                            // DrawRectangle covers one pixel past the rectangle's width and
                            // height, and the click outline would otherwise leave a stale edge.
                            drawn_rect.Width += 1;
                            drawn_rect.Height += 1;
                            Invalidate(drawn_rect);
                        }

                        g.Dispose();
                    }
                }
            }

            return itemHit;
        }

        /// <summary>
        /// Stops at the first image item hit, so only one image item is pressed per click. Earlier
        /// items in the list win where items overlap.
        /// </summary>
        public bool HandleImageItemsMouseDownEvents(Point p)
        {
            bool itemHit = false;

            if (_images != null && _images.Count > 0)
            {
                for (int i = 0; i < _images.Count; i++)
                {
                    ImagePanelItem temp = (ImagePanelItem)_images[i];

                    if (temp.Clickable && temp.State == ItemState.enabled)
                    {
                        Rectangle item_rect = temp.GetImageRect();

                        if (item_rect.Contains(p))
                        {
                            // On a disabled panel, only items with Override set can be pressed. A
                            // hit on any other item ends the search with no hit.
                            if (State == PanelState.disabled && !temp.Override)
                                return false;

                            temp.State = ItemState.mousedown;
                            _images[i] = temp;
                            itemHit = true;

                            item_rect.Width += 1;
                            item_rect.Height += 1;

                            Invalidate(item_rect);

                            if (PanelImageItemMouseDown != null) PanelImageItemMouseDown(temp.Name, i);

                            break;
                        }
                    }
                }
            }

            return itemHit;
        }

        /// <summary>
        /// Every pressed text item is reset to enabled and repainted wherever the release happens.
        /// PanelTextItemClick fires only when the point is inside the drawn box grown by one pixel.
        /// </summary>
        public bool HandleStringItemsMouseUpEvents(Point p)
        {
            bool allEnabled = true;

            if (_strings != null && _strings.Count > 0)
            {
                for (int i = 0; i < _strings.Count; i++)
                {
                    StringPanelItem temp = (StringPanelItem)_strings[i];

                    if (temp.State == ItemState.mousedown)
                    {
                        temp.State = ItemState.enabled;

                        Graphics g = CreateGraphics();

                        Rectangle drawn_rect = temp.Label.GetDrawRect(g, false);

                        drawn_rect.Width += 1;
                        drawn_rect.Height += 1;
                        temp.State = ItemState.enabled;

                        Invalidate(drawn_rect);

                        if (drawn_rect.Contains(p))
                        {
                            _strings[i] = temp;
                            allEnabled = true;

                            if (PanelTextItemClick != null) PanelTextItemClick(temp.Text, i);
                        }

                        g.Dispose();
                    }
                }
            }

            return allEnabled;
        }

        /// <summary>
        /// Each pressed image item is reset and raises PanelImageItemMouseUp regardless of where
        /// the release is. PanelImageItemClick follows only when the point lies inside the item
        /// rectangle grown by two pixels.
        /// </summary>
        public bool HandleImageItemsMouseUpEvents(Point p)
        {
            bool itemHit = false;

            if (_images != null && _images.Count > 0)
            {
                for (int i = 0; i < _images.Count; i++)
                {
                    ImagePanelItem temp = (ImagePanelItem)_images[i];

                    if (temp.State == ItemState.mousedown)
                    {
                        Rectangle item_rect = temp.GetImageRect();

                        temp.State = ItemState.enabled;

                        item_rect.Width += 2;
                        item_rect.Height += 2;

                        Invalidate(item_rect);

                        if (PanelImageItemMouseUp != null) PanelImageItemMouseUp(temp.Name, i);

                        if (item_rect.Contains(p))
                        {
                            _images[i] = temp;
                            itemHit = true;

                            if (PanelImageItemClick != null) PanelImageItemClick(temp.Name, i);
                        }
                    }
                }
            }

            return itemHit;
        }



        /// <summary>
        /// Returns null for none, or for custom without a CustomBackground. A custom type with a
        /// CustomBackground set gets a bitmap with nothing drawn on it. The caller owns and
        /// disposes the returned bitmap.
        /// </summary>
        private Image CreateBackgroundImage(BackgroundImageType type, bool crop)
        {
            if (type == BackgroundImageType.custom && CustomBackground == null)
                return null;
            else if (type == BackgroundImageType.none)
                return null;

            // Sized from the logical rectangle without the reference-point option, whatever
            // UseRefPt holds. OnPaintBackground later stretches the result to the control's size.
            Rectangle tempBounds = BaseGlobals.MultiAdjust(Rect, true, true, false);
            Bitmap b = new Bitmap(tempBounds.Width, tempBounds.Height);

            int imageWidth = 0;
            int imageHeight = 0;

            switch (type)
            {
                case BackgroundImageType.darkTop:
                    imageWidth = CALDAVIOColors._darkTop.Width;
                    imageHeight = CALDAVIOColors._darkTop.Height;
                    break;
                case BackgroundImageType.darkBottom:
                    imageWidth = CALDAVIOColors._darkBottom.Width;
                    imageHeight = CALDAVIOColors._darkBottom.Height;
                    break;
                case BackgroundImageType.custom:
                    break;
                default:
                    break;
            }

            Graphics g = Graphics.FromImage(b);

            // Cropping draws the source image unscaled and offset, so the panel shows the part of
            // it matching its own position. For example, bounds at X=10 and 50 wide over a
            // 200-wide image give x = -10, showing columns 10 to 59. When the right edge passes
            // the image, x is recalculated instead. For example, X=10 and 50 wide over a 40-wide
            // image give x = 60 - (-10 + 40) = 30.
            if (crop)
            {
                int x = 0;
                int y = 0;

                // When the bounds size equals the image size exactly, the offset stays at 0, and
                // the image is drawn at the origin whatever the position.
                if (tempBounds.Width != imageWidth || tempBounds.Height != imageHeight)
                {
                    x = 0 - tempBounds.X;
                    y = 0 - tempBounds.Y;

                    if (tempBounds.Right > imageWidth)
                        x = tempBounds.Right - (x + imageWidth);

                    if (tempBounds.Bottom > imageHeight)
                        y = tempBounds.Bottom - (y + imageHeight);                
                }

                switch (type)
                {
                    case BackgroundImageType.custom:
                        break;
                    case BackgroundImageType.darkTop:
                        g.DrawImage(CALDAVIOColors._darkTop, x, y);
                        break;
                    case BackgroundImageType.darkBottom:
                        g.DrawImage(CALDAVIOColors._darkBottom, x, y);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Without cropping, the whole source image is scaled to fill the bitmap.
                switch (type)
                {
                    case BackgroundImageType.custom:
                        break;
                    case BackgroundImageType.darkTop:
                        g.DrawImage(CALDAVIOColors._darkTop, new Rectangle(0, 0, b.Width, b.Height), new Rectangle(0, 0, CALDAVIOColors._darkTop.Width, CALDAVIOColors._darkTop.Height), GraphicsUnit.Pixel);
                        break;
                    case BackgroundImageType.darkBottom:
                        g.DrawImage(CALDAVIOColors._darkBottom, new Rectangle(0, 0, b.Width, b.Height), new Rectangle(0, 0, CALDAVIOColors._darkBottom.Width, CALDAVIOColors._darkBottom.Height), GraphicsUnit.Pixel);
                        break;
                    default:
                        break;
                }
            }

            g.Dispose();

            return b;
        }
    }
}
