using System;
using System.Drawing;

namespace LorvoRa
{
    /// <summary>
    /// An image drawn and clicked on a TextImagePanel.  The image list holds the small, medium
    /// and large image (zoom 1, 2, 3) for each state: enabled, then disabled, then mouse down.
    /// A state that has no images of its own: mouse down draws the enabled image, disabled 
    /// and hidden draw nothing.
    /// </summary>
    public class ImagePanelItem
    {
        public ImagePanelItem()
        {
            _name = "";
            _location = new Point(0, 0);
            _state = ItemState.enabled;
            MouseDownRectColor = Color.White;
        }

        public ImagePanelItem(string name, SSMBaseImage image, Point location)
            : this()
        {
            _name = name;
            _image = image;
            _location = location;
        }

        private string _name;
        private SSMBaseImage _image;
        private Point _location;
        private ItemState _state;

        // images per state: small, medium, large
        private const int SIZES = 3;

        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Location on the panel, unzoomed
        /// </summary>
        public Point Location { get { return _location; } set { _location = value; } }

        public ItemState State { get { return _state; } set { _state = value; } }

        public bool Clickable { get; set; }

        public bool ShowClickRect { get; set; }

        public Color MouseDownRectColor { get; set; }

        /// <summary>
        /// The item can be clicked even when its panel is disabled
        /// </summary>
        public bool Override { get; set; }


        /// <summary>
        /// The rectangle the image covers on the panel, zoomed
        /// </summary>
        public Rectangle GetImageRect()
        {
            // The location is zoomed and the size comes from the image for the current zoom,
            // capped at the last index. With no image or an empty list the result is a zero-size
            // rectangle at the location.
            Point location = BaseGlobals.MultiAdjust(_location, true, true, false);
            Size size = new Size(0, 0);

            if (_image != null && _image.MaxIndex >= 0)
            {
                size = _image.GetImageSize(Math.Min(ZoomIndex, _image.MaxIndex));
            }

            return new Rectangle(location, size);
        }

        public void DrawImage(Graphics g)
        {
            int index = ImageIndex;

            // An index of -1 means nothing is drawn for this state or zoom.
            if (index >= 0)
                _image.DrawImage(index, g, BaseGlobals.MultiAdjust(_location, true, true, false));
        }

        public void DrawRectangle(Graphics g, Color color)
        {
            Pen pen = new Pen(color);
            g.DrawRectangle(pen, GetImageRect());
            pen.Dispose();
        }

        /// <summary>
        /// The item owns the image and disposes it with itself.
        /// </summary>
        public void Dispose()
        {
            if (_image != null)
                _image.Dispose();
        }


        private int ZoomIndex
        {
            get
            {
                // The zoom factor is truncated, then clamped to 0..2. Example: zoom 1.5 gives 0,
                // zoom 2 gives 1, zoom 4 gives 2.
                int index = (int)BaseGlobals.ZoomFactor - 1;

                if (index < 0) index = 0;
                if (index >= SIZES) index = SIZES - 1;

                return index;
            }
        }

        // the image to draw for the state and zoom, -1 when nothing is drawn
        private int ImageIndex
        {
            get
            {
                if (_image == null || _image.MaxIndex < 0)
                    return -1;

                int index = ZoomIndex;

                switch (_state)
                {
                    case ItemState.disabled:
                        // When the list holds no disabled images, this index lies past MaxIndex,
                        // so the check below returns -1 and nothing is drawn.
                        index += SIZES;
                        break;
                    case ItemState.mousedown:
                        // Moves to the mouse-down image only if it exists, otherwise the enabled
                        // image is kept. Example: zoom index 1 needs MaxIndex of 7 or more.
                        if (_image.MaxIndex >= (2 * SIZES) + index)
                            index += 2 * SIZES;
                        break;
                    case ItemState.hidden:
                        return -1;
                    default:
                        break;
                }

                // This also covers enabled: with only a small image (MaxIndex 0), zoom index 1
                // draws nothing.
                if (index > _image.MaxIndex)
                    return -1;

                return index;
            }
        }
    }
}
