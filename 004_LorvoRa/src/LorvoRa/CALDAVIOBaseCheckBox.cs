/*
 * A custom-drawn check box. It keeps its own checked flag, toggles it on click and paints a box, a
 * check-mark polygon and an SSMBaseLabel caption into an offscreen bitmap, which is then copied to
 * the screen. The bitmap follows the hidden Width, Height and Bounds setters. Text and TextBounds
 * are forwarded to the label, which OnPaint restyles with the control's font and fore colour
 * before drawing it. Mouse presses and releases are re-raised as label events carrying the label's
 * UID, and clicks raise CheckStateChanged after the flag flips.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    public enum BaseCheckBoxOptions { CustomDrawChecked = 1 } // the check-box style ChannelDlg asks for; this box always draws its own check mark
    public class SSMBaseCheckBox : Control
    {
        #region CHECK BOX EVENTS

        public delegate void CheckBoxEvent(Object sender, System.EventArgs e);
        /// <summary>
        /// Raised only from OnClick, after Checked has flipped; assigning Checked in code does not
        /// raise it.
        /// </summary>
        public event CheckBoxEvent CheckStateChanged;

        public delegate void CheckBoxLabelEvent(MouseEventArgs e, int uID);
        /// <summary>
        /// Fires for a press anywhere on the control, not just over the caption, and carries the
        /// UID passed to the constructor.
        /// </summary>
        public event CheckBoxLabelEvent LabelMouseDown;
        public event CheckBoxLabelEvent LabelMouseUp;

        #endregion


        #region ATTRIBUTES

        private bool _checked;
        /// <summary>
        /// Offscreen surface for OnPaint. It starts at 13x13 and is resized only through the new
        /// Width, Height and Bounds setters, so size the control through these members to keep the
        /// bitmap matching it.
        /// </summary>
        private Bitmap _bitmap;
        private SSMBaseLabel _label;

        #endregion


        #region PROPERTIES

        /// <summary>
        /// Refresh repaints immediately; assigning the current value does nothing.
        /// </summary>
        public bool Checked
        {
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    this.Refresh();
                }
            }
            get
            {
                return _checked;
            }
        }

        /// <summary>
        /// Read-only and two-valued; Indeterminate is never reported.
        /// </summary>
        public CheckState CheckState
        {
            get
            {
                if (_checked)
                {
                    return CheckState.Checked;
                }
                else
                {
                    return CheckState.Unchecked;
                }
            }
        }

        public new int Width
        {
            set
            {
                // Reallocates the bitmap only when the width actually changes and keeps its
                // current height.
                if (_bitmap.Width != value)
                {
                    _bitmap = new Bitmap(value, _bitmap.Height);
                }
                base.Width = value;
            }
            get
            {
                return base.Width;
            }
        }

        public new int Height
        {
            set
            {
                if (_bitmap.Height != value)
                {
                    _bitmap = new Bitmap(_bitmap.Width, value);
                }
                base.Height = value;
            }
            get
            {
                return base.Height;
            }
        }

        /// <summary>
        /// Sets Width and then Height through the hidden setters so the bitmap follows the new
        /// size, then moves the control via Location.
        /// </summary>
        public new Rectangle Bounds
        {
            set
            {
                Width = value.Width;
                Height = value.Height;
                this.Location = new System.Drawing.Point(value.X, value.Y);
            }
            get
            {
                return base.Bounds;
            }
        }

        public SSMBaseLabel Label
        {
            get
            {
                return _label;
            }
        }

        /// <summary>
        /// Write-only. The caption rectangle starts 16 pixels in to clear the box and is 16
        /// narrower than the given width, while the given X and Y become the label's offsets. For
        /// example, (4, 2, 100, 13) yields TextRect (16, 0, 84, 13) with XAdjust 4 and YAdjust 2.
        /// </summary>
        public Rectangle TextBounds
        {
            set
            {
                _label.TextRect = new Rectangle(16,0, value.Width - 16,value.Height);
                _label.XAdjust = value.X;
                _label.YAdjust = value.Y;
            }
        }

        /// <summary>
        /// The caption lives only in the label; base.Text is never set here.
        /// </summary>
        public override String Text
        {
            set
            {
                _label.Text = value;
            }
            get
            {
                return _label.Text;
            }
        }

        #endregion


        #region METHODS

        public SSMBaseCheckBox(uint options) : this() { } // BaseCheckBoxOptions: CustomDrawChecked is how this box always draws
        /// <summary>
        /// uID is stored on the label and handed to LabelMouseDown and LabelMouseUp handlers.
        /// </summary>
        public SSMBaseCheckBox(int uID = 0)
        {
            this.BackColor = SystemColors.Window;
            this.ForeColor = SystemColors.ControlText;
            _bitmap = new Bitmap(13,13);
            _label = new SSMBaseLabel();
            _label.UID = uID;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (LabelMouseDown != null)
            {
                LabelMouseDown(e, _label.UID);
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (LabelMouseUp != null)
            {
                LabelMouseUp(e, _label.UID);
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Focus, then flip, then notify, so CheckStateChanged handlers already see the new Checked
        /// value; base.OnClick runs last and raises the standard Click event.
        /// </summary>
        protected override void OnClick(System.EventArgs e)
        {
            this.Focus();
            Checked=!Checked;
            if (CheckStateChanged != null)
            {
                CheckStateChanged(this, e);
            }

            base.OnClick(e);
        }

        /// <summary>
        /// No separate background pass; OnPaint clears the whole bitmap to BackColor itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(_bitmap);

            System.Drawing.Color controlLightLight = System.Drawing.Color.White;
            System.Drawing.Color controlDarkDark = SystemColors.ControlDarkDark;
            System.Drawing.Color controlDark = SystemColors.ControlDark;
            System.Drawing.Color controlLight = SystemColors.ControlLight;
            System.Drawing.Color controlLight2 = SystemColors.ControlLightLight;

            // A disabled box is filled with the Control colour instead of white.
            if (Enabled == false)
            {
                controlLightLight = SystemColors.Control;
            }

            graphics.Clear(this.BackColor);
            System.Drawing.Pen controlDarkDarkPen = new Pen(controlDarkDark);
            System.Drawing.Pen controlDarkPen = new Pen(controlDark);
            System.Drawing.Pen controlLightPen = new Pen(controlLight);
            System.Drawing.Pen controlLight2Pen = new Pen(controlLight2);
            System.Drawing.Brush controlLightLightBrush = new System.Drawing.SolidBrush(controlLightLight);
            
            int x = BaseGlobals.MultiAdjust(0,true,true);
            int y = BaseGlobals.MultiAdjust(0,true,true);
            int width = BaseGlobals.MultiAdjust(12,true,true);
            int height = BaseGlobals.MultiAdjust(12,true,true);

            // Without the full framework, only a flat filled square with a dark border is drawn.
            // With it, two offset rectangles plus light lines along the right and bottom edges
            // give a sunken look.
            if (!BaseGlobals.FullFramework)
            {
                graphics.FillRectangle(controlLightLightBrush,x,y,width,height);
                graphics.DrawRectangle(controlDarkDarkPen, new Rectangle(x,y,width,height));
            }
            else
            {
                graphics.FillRectangle(controlLightLightBrush,x,y,width,height);
                graphics.DrawRectangle(controlDarkPen, x, y, width, height);
                graphics.DrawRectangle(controlDarkDarkPen, x+1, y+1, width - 1, height - 1);

                graphics.DrawLine(controlLightPen, width-1, y+1, width-1, height-1);
                graphics.DrawLine(controlLightPen, x+1, height-1, width-1, height-1);

                graphics.DrawLine(controlLight2Pen, width, y, width, height);
                graphics.DrawLine(controlLight2Pen, x, height, width, height);
            }

            if (Checked == true)
            {
                // The check-mark points are fixed pixel coordinates, whereas the box size goes
                // through MultiAdjust.
                Polygon poly = new Polygon(new FPoint[] {new FPoint(3,4), new FPoint(3,7), 
                    new FPoint(5,10), new FPoint(10,5), new FPoint(10,2),
                    new FPoint(5,7)});

                System.Drawing.Color sidesColor = System.Drawing.Color.Black;

                // A disabled box draws its check mark in ControlDark instead of black.
                if (Enabled == false)
                {
                    sidesColor = controlDark;
                }

                BaseGlobals.FillPolygon(graphics,sidesColor,poly.FPoints, false);
            }
            
            // Label styling is reapplied on every paint, so the control's font and colour changes
            // reach the caption without separate setters.
            _label.TextFont = this.Font;
            _label.TextColor = this.ForeColor;
            _label.TextAlign = SSMBaseLabel.Alignment.BottomLeft;
            _label.OnDraw(graphics, false);

            // Copies only the clipped region from the bitmap, at the same position, so a partial
            // invalidation repaints just that part.
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, System.Drawing.GraphicsUnit.Pixel);
            graphics.Dispose();
            controlDarkDarkPen.Dispose();
            controlDarkPen.Dispose();
            controlLightPen.Dispose();
            controlLight2Pen.Dispose();
            controlLightLightBrush.Dispose();
        }
        #endregion
    }
}
