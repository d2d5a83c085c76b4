/*
 * A bevelled horizontal progress bar, 15 pixels high, in a green or blue palette. The filled
 * length is Percentage/100 of Width. Percentage is clamped into LowerLimit..UpperLimit when set,
 * but the fill always divides by 100. OnPaint and AsImage both draw through DrawProgress onto an
 * offscreen bitmap cleared to grey. Setting a property only stores it; nothing here triggers a
 * repaint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    public class ProgressCtrl : Control
    {
        public enum BarColor { green, blue };

        private int _percentage;
        private BarColor _colorChoice;
        private int _lowerLimit;
        private int _upperLimit;

        public ProgressCtrl()
        {
            _percentage = 0;
            _colorChoice = BarColor.green;
            // The initial height of 5 is replaced by 15 on the first draw.
            this.Size = new Size(100, 5);
            this.BackColor = Color.White;
            _lowerLimit = 0;
            _upperLimit = 100;
        }

        public int Percentage
        {
            set
            {
                // With limits 0..100, setting 130 stores 100 and setting -5 stores 0. Changing the
                // limits later does not re-clamp the stored value.
                _percentage = value;
                if (_percentage < _lowerLimit)
                {
                    _percentage = _lowerLimit;
                }
                if (_percentage > _upperLimit)
                {
                    _percentage = _upperLimit;
                }
            }
            get
            {
                return _percentage;
            }
        }

        /// <summary>
        /// Nothing keeps LowerLimit ≤ UpperLimit. With lower 50 and upper 40, setting 45 gives 50
        /// and then 40, because the upper check runs last.
        /// </summary>
        public int LowerLimit
        {
            set
            {
                _lowerLimit = value;
            }
            get
            {
                return _lowerLimit;
            }
        }

        public int UpperLimit
        {
            set
            {
                _upperLimit = value;
            }
            get
            {
                return _upperLimit;
            }
        }

        public BarColor ColorChoice
        {
            set
            {
                _colorChoice = value;
            }
            get
            {
                return _colorChoice;
            }
        }

        /// <summary>
        /// Returns a new bitmap of the current size that the caller must dispose.
        /// </summary>
        public Bitmap AsImage
        {
            get
            {
                Bitmap b = new Bitmap(Width, Height);
                Graphics g = Graphics.FromImage(b);
                g.Clear(Color.FromArgb(192, 192, 192));
                DrawProgress(g);
                g.Dispose();
                return b;
            }
        }

        /// <summary>
        /// Left empty because OnPaint draws a full-size bitmap over every pixel.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The frame is drawn offscreen and copied in a single DrawImage.
            Bitmap b = new Bitmap(Width, Height);
            Graphics g = Graphics.FromImage(b);
            g.Clear(Color.FromArgb(192, 192, 192));
            DrawProgress(g);
            g.Dispose();

            e.Graphics.DrawImage(b, 0, 0);
            b.Dispose();
        }

        private void DrawProgress(Graphics g)
        {
            // Drawing enforces a minimum width of 50 and a fixed height of 15 by resizing the
            // control itself.
            if (Width < 50)
            {
                Width = 50;
            }
            Size = new Size(Width, 15);
            // Example: 40% of width 200 gives 80. The floor of 4 keeps the end cap, drawn from
            // progress-3 to progress-1, inside the bar, so 0% still shows a 4-pixel stub.
            int progress = (int)((_percentage / 100.0F) * Width);
            if (progress < 4)
            {
                progress = 4;
            }

            // The pens are created with green defaults, then disposed and replaced according to
            // ColorChoice. Pen 1 is the darkest edge row and pen 4 the brightest.
            Brush bkBrush = new SolidBrush(Color.FromArgb(192, 192, 192));
            Pen greenPen1 = new Pen(Color.FromArgb(67, 117, 66));
            Pen greenPen2 = new Pen(Color.FromArgb(69, 171, 54));
            Pen greenPen3 = new Pen(Color.FromArgb(78, 194, 61));
            Pen greenPen4 = new Pen(Color.FromArgb(0, 255, 0));

            switch (ColorChoice)
            {
                case BarColor.green:
                    greenPen1.Dispose();
                    greenPen2.Dispose();
                    greenPen3.Dispose();
                    greenPen4.Dispose();
                    greenPen1 = new Pen(Color.FromArgb(67, 117, 66));
                    greenPen2 = new Pen(Color.FromArgb(69, 171, 54));
                    greenPen3 = new Pen(Color.FromArgb(78, 194, 61));
                    greenPen4 = new Pen(Color.FromArgb(0, 255, 0));
                    break;
                case BarColor.blue:
                    greenPen1.Dispose();
                    greenPen2.Dispose();
                    greenPen3.Dispose();
                    greenPen4.Dispose();
                    greenPen1 = new Pen(Color.FromArgb(0, 0, 128));
                    greenPen2 = new Pen(Color.FromArgb(0, 0, 255));
                    greenPen3 = new Pen(Color.FromArgb(13, 134, 255));
                    greenPen4 = new Pen(Color.FromArgb(0, 255, 255));
                    break;

            }

            Pen greyPen = new Pen(Color.FromArgb(128, 128, 128));
            Pen lightGreyPen = new Pen(Color.FromArgb(192, 192, 192));
            Pen whitePen = new Pen(Color.White);
            Pen blackPen = new Pen(Color.Black);

            // Grey fills the unfilled part from progress to the right edge, rows 2 to 12.
            g.FillRectangle(bkBrush, progress, 2, Width - progress - 1, 11);

            g.DrawLine(whitePen, 2, 2, 2, 12);
            g.DrawLine(whitePen, 3, 2, 3, 12);
            g.DrawLine(whitePen, 4, 2, 4, 12);

            // Outer frame: black left, top and right lines with a white inner highlight.
            g.DrawLine(blackPen, 0, 0, 0, 14);
            g.DrawLine(whitePen, 1, 1, 1, 13);
            g.DrawLine(blackPen, 1, 0, Width - 1, 0);
            g.DrawLine(blackPen, Width - 1, 0, Width - 1, 14);
            g.DrawLine(whitePen, 2, 1, Width - 2, 1);

            // Fill rows 2 to 12, with the ends shortened on the outer rows to round the corners.
            // Row 6 is white and row 8 light grey as highlights.
            g.DrawLine(greenPen1, 3, 2, progress - 2, 2);
            g.DrawLine(greenPen2, 2, 3, progress - 3, 3);
            g.DrawLine(greenPen3, 1, 4, progress - 4, 4);
            g.DrawLine(greenPen4, 1, 5, progress - 4, 5);
            g.DrawLine(whitePen, 1, 6, progress - 4, 6);
            g.DrawLine(greenPen4, 1, 7, progress - 4, 7);
            g.DrawLine(lightGreyPen, 1, 8, progress - 4, 8);
            g.DrawLine(greenPen3, 1, 9, progress - 4, 9);
            g.DrawLine(greenPen2, 1, 10, progress - 4, 10);
            g.DrawLine(greenPen1, 2, 11, progress - 3, 11);
            g.DrawLine(blackPen, 3, 12, progress - 2, 12);
            if (progress > 0)
            {
                // End cap: two grey columns, then a black one at progress-1.
                g.DrawLine(greyPen, progress - 3, 4, progress - 3, 10);
                g.DrawLine(greyPen, progress - 2, 3, progress - 2, 11);
                g.DrawLine(blackPen, progress - 1, 2, progress - 1, 12);
            }
            // Bottom border: white inner line, then black outer line at row 14.
            g.DrawLine(whitePen, 2, 13, Width - 2, 13);
            g.DrawLine(blackPen, 1, 14, Width - 1, 14);

            // Every brush and pen created above is disposed here.
            bkBrush.Dispose();
            greenPen1.Dispose();
            greenPen2.Dispose();
            greenPen3.Dispose();
            greenPen4.Dispose();
            greyPen.Dispose();
            lightGreyPen.Dispose();
            whitePen.Dispose();
            blackPen.Dispose();
        }
    }
}
