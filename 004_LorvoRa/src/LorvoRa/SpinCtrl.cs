/*
 * An up/down spin button that paints two arrow halves into an offscreen bitmap and reports presses
 * and releases through four parameterless events. A left-button press in the lower half marks the
 * down half pressed; any other left press marks the up half. The release clears whichever half was
 * pressed and raises the matching event. Each state change invalidates only the affected half and
 * forces an immediate Update, so OnPaint redraws with the new flags before the event fires.
 * Drawing depends on BaseGlobals.FullFramework: it produces either a bevelled look with fixed
 * arrow coordinates or a flat outline with arrows computed from the control size.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    public class SpinCtrl : Control
    {
        #region SPIN EVENT

        public delegate void SpinEvent();

        #endregion


        #region ATTRIBUTES

        /// <summary>
        /// Recreated in OnPaint whenever its size differs from the control's, so it matches Width
        /// and Height at each draw.
        /// </summary>
        private Bitmap _bitmap;
        /// <summary>
        /// The mouse handlers keep at most one of the two pressed flags true.
        /// </summary>
        private bool _upPressed;
        private bool _downPressed;

        #endregion

        #region EVENTS

        public event SpinEvent UpSpinPressed;
        public event SpinEvent UpSpinReleased;
        public event SpinEvent DownSpinPressed;
        public event SpinEvent DownSpinReleased;

        #endregion
        
        #region METHODS

        /// <summary>
        /// Default size is 17x20; the full-framework bevel uses fixed x coordinates sized for this
        /// width.
        /// </summary>
        public SpinCtrl()
        {
            _upPressed=false;
            _downPressed=false;
            this.Visible=true;
            this.MouseDown += new MouseEventHandler(SpinMouseDown);
            this.MouseUp += new MouseEventHandler(SpinMouseUp);
            this.Size = new System.Drawing.Size(17,20);
            this.Width = 17;
        }

        /// <summary>
        /// Draws in layers into _bitmap: background, then frame or bevel, then pressed fills and
        /// shadows, then arrows. The finished bitmap is copied to the screen.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            int width = this.Width;
            int height = this.Height;

            if ((_bitmap == null) || (_bitmap.Width != width) || (_bitmap.Height != height))
            {
                _bitmap = new Bitmap(width,height);
            }

            Graphics graphics = Graphics.FromImage(_bitmap);
            
            if (BaseGlobals.FullFramework)
            {
                graphics.Clear(SystemColors.Control);
            }
            else
            {
                graphics.Clear(Color.White);
            }

            Point[] upArrow = null;
            Point[] downArrow = null;

            int adjustment = 1;

            if (BaseGlobals.FullFramework)
            {
                adjustment = 0;
            }
            
            // These fixed arrows are used on the full framework; a pressed arrow is shifted one
            // pixel right and down. For Height 20, Height/4 is 5, so the idle up arrow is
            // (8,2),(5,5),(11,5) and the pressed one is (9,3),(6,6),(12,6).
            if (_upPressed == true)
            {
                upArrow = new Point[] { 
                                          new Point(9,((Height/4)-2)+adjustment),
                                          new Point(6,((Height/4)+1)+adjustment),
                                          new Point(12,((Height/4)+1)+adjustment)};
            }
            else
            {
                upArrow = new Point[] { 
                                          new Point(8,((Height/4)-3)+adjustment),
                                          new Point(5,(Height/4)+adjustment),
                                          new Point(11,(Height/4)+adjustment)};
            }

            // For Height 20, Height - Height/4 is 15. The idle down arrow is
            // (8,15),(5,12),(11,12), and the pressed one is (9,16),(6,13),(12,13).
            if (_downPressed == true)
            {
                downArrow = new Point[] { 
                                            new Point(9,(Height-(Height/4))+1+adjustment),
                                            new Point(6,(Height-(Height/4))-2+adjustment),
                                            new Point(12,(Height-(Height/4))-2+adjustment)};
            }
            else
            {
                downArrow = new Point[] { 
                                            new Point(8,Height-(Height/4)+adjustment),
                                            new Point(5,(Height-(Height/4))-3+adjustment),
                                            new Point(11,(Height-(Height/4))-3+adjustment)};
            }

            Pen blackPen = new Pen(SystemColors.ControlDark);

            // On the full framework, a raised half gets dark lines along its top, right and bottom
            // edges, while a pressed half gets a dark outline filled PaleGoldenrod. Otherwise the
            // whole control gets a single dark frame.
            if (BaseGlobals.FullFramework)
            {
                if (_upPressed == false)
                {
                    graphics.DrawLine(blackPen,0,0,16,0);
                    graphics.DrawLine(blackPen,15,0,15,(Height/2)-2);
                    graphics.DrawLine(blackPen,1,(Height/2)-2,15,(Height/2)-2);
                }
                else
                {
                    graphics.DrawRectangle(blackPen,1,0,Width-3,(Height/2)-1);
                    graphics.FillRectangle(new SolidBrush(Color.PaleGoldenrod),2,1,Width-4,(Height/2)-2);
                }
                
                if (_downPressed == false)
                {
                    graphics.DrawLine(blackPen,15,(Height/2),15,Height-3);
                    graphics.DrawLine(blackPen,1,Height-3,15,Height-3);
                }
                else
                {
                    graphics.DrawRectangle(blackPen,1,(Height/2),15,(Height/2)-2);
                    graphics.FillRectangle(new SolidBrush(Color.PaleGoldenrod),2,(Height/2)+1,14,(Height/2)-3);
                }
                
                // Light lines along the outer right and bottom edges, plus the top-left edges of
                // each raised half, complete the bevel.
                blackPen = new Pen(SystemColors.ControlLightLight);
                graphics.DrawLine(blackPen,17,0,17,Height-1);
                graphics.DrawLine(blackPen,0,Height-1,17,Height-1);
                if (_upPressed == false)
                {
                    graphics.DrawLine(blackPen,1,1,14,1);
                    graphics.DrawLine(blackPen,1,1,1,(Height/2)-3);
                }
                if (_downPressed == false)
                {
                    graphics.DrawLine(blackPen,1,(Height/2),14,(Height/2));
                    graphics.DrawLine(blackPen,1,(Height/2),1,Height-4);
                }
            }
            else
            {
                graphics.DrawRectangle(blackPen,new Rectangle(0,0,Width-1,Height-1));
            }

            // On the full framework, this draws the darkest shadow below and to the right of each
            // raised half. Outside it, a pressed half is filled black instead, and the upper fill
            // extends one row past the midpoint.
            blackPen = new Pen(SystemColors.ControlDarkDark);
            Brush arrowBrush = new SolidBrush(SystemColors.ControlDarkDark);

            if (_upPressed == false)
            {
                if (BaseGlobals.FullFramework)
                {
                    graphics.DrawLine(blackPen,0,(Height/2)-1,16,(Height/2)-1);
                    graphics.DrawLine(blackPen,16,1,16,(Height/2)-1);
                }
            }
            else
            {
                if (!BaseGlobals.FullFramework)
                {
                    graphics.FillRectangle(new SolidBrush(Color.Black),0,0,Width,(Height/2)+1);
                }
            }

            if (_downPressed == false)
            {
                if (BaseGlobals.FullFramework)
                {
                    graphics.DrawLine(blackPen,0,Height-2,16,Height-2);
                    graphics.DrawLine(blackPen,16,(Height/2),16,Height-2);
                }
            }
            else
            {
                if (!BaseGlobals.FullFramework)
                {
                    graphics.FillRectangle(new SolidBrush(Color.Black),0,(Height/2),Width,(Height/2));
                }
            }
            
            blackPen = new Pen(SystemColors.ControlText);
            arrowBrush = new SolidBrush(SystemColors.ControlText);
            // Disabled arrows switch to GrayText, but a pressed arrow is still drawn white below.
            if (!this.Enabled)
            {
                blackPen = new Pen(SystemColors.GrayText);
                arrowBrush = new SolidBrush(SystemColors.GrayText);
            }

            // Outside the full framework, the arrows are recomputed from the current size. They
            // are centred horizontally and sit at a quarter and three quarters of the height. For
            // 17x20, xCenter is 9, yUp is 5 and yDn is 15. With aSize 3 and arrowSize 1, the up
            // arrow is (9,3),(6,6),(12,6) and the down arrow is (9,17),(6,14),(12,14).
            if (!BaseGlobals.FullFramework)
            {
                int xCenter = (int)(((float)Width/2f)+0.5f);
                int yUp = (int)(((float)Height*0.25f)+0.5f);
                int yDn = (int)(((float)Height*0.75f)+0.5f);
                int aSize = (int)(BaseGlobals.MultiAdjust(3,true,true));
                int arrowSize = (int)BaseGlobals.MultiAdjust(1.5,true,true);
                int arrowL = xCenter-aSize;
                int arrowR = xCenter+aSize;
                upArrow = new Point[] { 
                                          new Point(xCenter,yUp-arrowSize-1),
                                          new Point(arrowL,yUp+arrowSize),
                                          new Point(arrowR,yUp+arrowSize)};
                downArrow = new Point[] { 
                                            new Point(xCenter,yDn+arrowSize+1),
                                            new Point(arrowL,yDn-arrowSize),
                                            new Point(arrowR,yDn-arrowSize)};
            }

            // A pressed arrow is drawn white so it stands out against the pressed fill.
            if (_upPressed == false)
            {
                graphics.DrawPolygon(blackPen,upArrow);
                graphics.FillPolygon(arrowBrush,upArrow);
            }
            else
            {
                graphics.DrawPolygon(new Pen(Color.White),upArrow);
                graphics.FillPolygon(new SolidBrush(Color.White),upArrow);
            }
            
            if (_downPressed == false)
            {
                graphics.DrawPolygon(blackPen,downArrow);
                graphics.FillPolygon(arrowBrush,downArrow);
            }
            else
            {
                blackPen = new Pen(Color.White);
                arrowBrush = new SolidBrush(Color.White);
                graphics.DrawPolygon(blackPen,downArrow);
                graphics.FillPolygon(arrowBrush,downArrow);
            }

            // Draws the whole bitmap at 0,0; the partial Invalidate regions still limit which
            // pixels change on screen.
            e.Graphics.DrawImage(_bitmap,0,0);
            graphics.Dispose();
        }

        /// <summary>
        /// Only the left button presses. The boundary row goes to the up half: for Height 20, Y
        /// from 0 to 10 presses up and Y from 11 to 19 presses down.
        /// </summary>
        private void SpinMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (e.Y > (this.Height / 2))
                {
                    _upPressed=false;
                    _downPressed=true;
                    // Marks only the lower half for repainting, and Update paints it at once, so
                    // the pressed look appears before DownSpinPressed handlers run.
                    this.Invalidate(new Rectangle(0,this.Height/2,this.Width,this.Height/2));
                    this.Update();

                    if (DownSpinPressed!=null)
                    {
                        DownSpinPressed();
                    }
                }
                else
                {
                    _upPressed=true;
                    _downPressed=false;
                    this.Invalidate(new Rectangle(0,0,this.Width,this.Height/2));
                    this.Update();

                    if (UpSpinPressed!=null)
                    {
                        UpSpinPressed();
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to any button's release. Up is checked first and presses set only one flag, so at
        /// most one release event fires; a release with nothing pressed does nothing.
        /// </summary>
        private void SpinMouseUp(object sender, MouseEventArgs e)
        {
            if (_upPressed == true)
            {
                _upPressed=false;
                this.Invalidate(new Rectangle(0,0,this.Width,this.Height/2));
                this.Update();

                if (this.UpSpinReleased!=null)
                {
                    this.UpSpinReleased();
                }
            }
            else if (_downPressed == true)
            {
                _downPressed=false;
                this.Invalidate(new Rectangle(0,this.Height/2,this.Width,this.Height/2));
                this.Update();

                if (this.DownSpinReleased!=null)
                {
                    this.DownSpinReleased();
                }
            }
        }
        
        #endregion
    }
}
