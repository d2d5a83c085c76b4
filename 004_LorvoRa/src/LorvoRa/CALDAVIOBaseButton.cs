/*
 * A Windows Forms button that can widen itself to fit its text. Setting Bounds, Font, Text or
 * GrowDirection stores the value and then calls AdjustBounds. AdjustBounds measures the text on a
 * small offscreen bitmap, adds padding and caps the result at MaxWidth. If that width exceeds the
 * current width, it grows the button to the left, to the right or to both sides. Nothing grows
 * while MaxWidth is zero or below or the direction is none. Setting MaxWidth alone does not
 * resize, so set it before the property whose change should trigger the fit. SSMBaseButton adds no
 * members.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    public class CALDAVIOBaseButton : Button
    {
        #region BUTTON EVENT

        public delegate void ButtonEvent(MouseEventArgs e, int uID);

        #endregion

        #region GROW ENUM

        /// <summary>
        /// The extra names share the underlying values of left, right and center, so the switch in
        /// AdjustBounds treats Grow.Both exactly like Grow.center. none is 0, the default of a
        /// fresh _grow field, which keeps growth off.
        /// </summary>
        public enum Grow { none, left, right, center,
            // other spellings callers use
            Left = left, GrowLeft = left, ExtendLeft = left, Right = right, ExtendRight = right,
            Centered = center, Both = center, GrowBothWays = center, All = center };
        
        #endregion

        #region ATTRIBUTES

        /// <summary>
        /// Upper limit for the grown width; the default 0 disables growth entirely.
        /// </summary>
        private int _maxWidth;
        private Grow _grow;
        /// <summary>
        /// Scratch bitmap that exists only to supply a Graphics for MeasureString.
        /// </summary>
        private Bitmap _bmp;

        #endregion


        #region PROPERTIES

        /// <summary>
        /// Declared with new, so only callers holding a CALDAVIOBaseButton-typed reference reach
        /// AdjustBounds; setting Bounds through a Control or Button reference bypasses the fit.
        /// </summary>
        public new Rectangle Bounds
        {
            set
            {
                base.Bounds = value;
                AdjustBounds();
            }
            get
            {
                return base.Bounds;
            }
        }

        /// <summary>
        /// This is an override rather than a new member, so a font change through any reference
        /// re-runs AdjustBounds.
        /// </summary>
        public override Font Font
        {
            set
            {
                base.Font = value;
                AdjustBounds();
            }
            get
            {
                return base.Font;
            }
        }

        public int MaxWidth
        {
            set
            {
                _maxWidth = value;
            }
            get
            {
                return _maxWidth;
            }
        }

        public new String Text
        {
            set
            {
                base.Text = value;
                AdjustBounds();
            }
            get
            {
                return base.Text;
            }
        }

        /// <summary>
        /// Write-only; assigning a direction immediately re-fits the button to its current text.
        /// </summary>
        public Grow GrowDirection
        {
            set
            {
                _grow = value;
                AdjustBounds();
            }
        }

        #endregion


        #region METHODS

        /// <summary>
        /// _grow starts as none and _maxWidth as 0, so the button keeps its given size until both
        /// are set.
        /// </summary>
        public CALDAVIOBaseButton()
        {
            _bmp = new Bitmap(5, 5);
            this.BackColor = CALDAVIOColors._ButtonBackColor;
            this.ForeColor = CALDAVIOColors._ButtonForeColor;
        }

        /// <summary>
        /// Only widens and never shrinks: if the padded text fits within Width, nothing changes.
        /// For example, with Width 80 and padded text 100 (MaxWidth 150), the excess is 20. center
        /// moves Left by 10 and sets the width to 100; left moves Left by 20 and sets the width to
        /// 100; right keeps Left and sets the width to 100.
        /// </summary>
        private void AdjustBounds()
        {
            if ((_maxWidth > 0) && (_grow != Grow.none))
            {
                Graphics graphics = System.Drawing.Graphics.FromImage(_bmp);
                SizeF textBounds = graphics.MeasureString(Text, Font);
                double textWidth = textBounds.Width / BaseGlobals.DpiFactor;
                textWidth = textWidth + BaseGlobals.MultiAdjust(10,true,true);

                // Growth stops at MaxWidth even when the text needs more.
                if (textWidth > _maxWidth)
                {
                    textWidth = _maxWidth;
                }

                // From here on, textWidth holds the excess over the current width, which is the
                // amount to add.
                if (textWidth > this.Width)
                {
                    textWidth = textWidth - this.Width;
                    switch (_grow)
                    {
                        case Grow.center:
                            {
                                Rectangle newRect = new Rectangle(Bounds.Left-(int)((textWidth/2)+0.5),
                                                                    Bounds.Top,
                                                                    (int)(this.Width+textWidth+0.5),
                                                                    this.Height);
                                // Assigns base.Bounds rather than Bounds so the hidden setter does
                                // not re-enter AdjustBounds.
                                base.Bounds = newRect;
                            }
                            break;
                        case Grow.left:
                            {
                                Rectangle newRect = new Rectangle(Bounds.Left-(int)(textWidth+0.5),
                                                                    Bounds.Top,
                                                                    this.Width+(int)(textWidth+0.5),
                                                                    this.Height);
                                base.Bounds = newRect;
                            }
                            break;
                        case Grow.right:
                            {
                                Rectangle newRect = new Rectangle(Bounds.Left,
                                                                    Bounds.Top,
                                                                    this.Width+(int)(textWidth+0.5),
                                                                    this.Height);
                                base.Bounds = newRect;
                            }
                            break;
                    }
                }
            }
        }
        
        #endregion
    }

    // callers use the SSMBase name for the same button
    public class SSMBaseButton : CALDAVIOBaseButton { }
}
