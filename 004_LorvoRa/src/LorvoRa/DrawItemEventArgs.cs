using System;


using System.Drawing;

using System.Windows.Forms;



namespace LorvoRa

{
    /// <summary>Provides information for the <see cref='BaseList.DrawItem'/> event of a <see cref='BaseList'/>.</summary>

    public class DrawItemEventArgs : EventArgs

    {

        /// <summary>
        /// These fields are set only by the constructors and have no setters, so the values are
        /// fixed for the life of the instance.
        /// </summary>
        private Color _backColor;

        private Color _foreColor;

        private Font _font;

        private int _index;

        private Graphics _graphics;

        private Rectangle _rect;

        private DrawItemState _state;



        /// <summary>

        /// Initialize the DrawItemEventArgs class.

        /// </summary>
        public DrawItemEventArgs(Graphics graphics, Font font, Rectangle rect, int index, DrawItemState state,

                                    Color foreColor, Color backColor)

        {

            this._graphics = graphics;

            this._font = font;

            this._rect = rect;

            this._index = index;

            this._state = state;

            this._foreColor = foreColor;

            this._backColor = backColor;

        }



        /// <summary>

        /// Initialize the DrawItemEventArgs class.

        /// </summary>
        public DrawItemEventArgs(Graphics graphics, Font font, Rectangle rect, int index, DrawItemState state)

        {

            this._graphics = graphics;

            this._font = font;

            this._rect = rect;

            this._index = index;

            this._state = state;

            // Without explicit colors, text defaults to the system control text color and the
            // background to the system window color.
            this._foreColor = SystemColors.ControlText;

            this._backColor = SystemColors.Window;

        }



        /// <summary>

        /// The drawing state of the control.

        /// </summary>
        public DrawItemState State { get { return this._state; } }



        /// <summary>

        /// The graphics for the control being drawn

        /// </summary>
        public Graphics Graphics { get { return this._graphics; } }



        /// <summary>

        /// The index of the item to draw.

        /// </summary>
        public int Index { get { return this._index; } }



        /// <summary>

        /// The font used to draw the text.

        /// </summary>
        public Font Font { get { return this._font; } }



        /// <summary>

        /// The rectangle to draw the item in.

        /// </summary>
        public Rectangle Bounds { get { return this._rect; } }



        /// <summary>

        /// The background color of the control.

        /// </summary>
        public Color BackColor { get { return this._backColor; } }



        /// <summary>

        /// The foreground color of the control.

        /// </summary>
        public Color ForeColor { get { return this._foreColor; } }



        /// <summary>

        /// Draws the background of the item to the specified graphics object

        /// </summary>
        public virtual void DrawBackground()

        {

            Color backgroundColor;

            // This is an equality test, not a flag test. Only a state of exactly Selected gets the
            // highlight; Selected combined with any other flag falls through to the back color.
            if (this._state == DrawItemState.Selected)

            {

                backgroundColor = SystemColors.Highlight;

            }
            else
            {

                backgroundColor = this._backColor;

            }





            // slighly shrink the drawing area

            Rectangle rect = new Rectangle(_rect.X + 1, _rect.Y, _rect.Width, _rect.Height - 1);



            // Together with the X + 1 and Height - 1 above, this moves the fill one pixel right
            // and one down while keeping the bottom edge. For example, bounds (10,20,100,16)
            // become (11,21,100,15), and the bottom stays at 36.
            rect.Y += 1;



            // hide the top and bottom rectangle line


            BaseGlobals.FillRectangle(this._graphics, backgroundColor, rect, false);

        }



        /// <summary>

        /// Draws the background of the item to the specified graphics object with the

        /// specified color.

        /// </summary>
        public virtual void DrawBackground(Color color)

        {

            // slighly shrink the drawing area

            Rectangle rect = new Rectangle(_rect.X + 1, _rect.Y, _rect.Width, _rect.Height - 1);



            // Same offsets as the parameterless overload: (10,20,100,16) becomes (11,21,100,15).
            rect.Y += 1;



            // hide the top and bottom rectangle line


            BaseGlobals.FillRectangle(this._graphics, color, rect, false);

        }



        /// <summary>

        /// Draws the highlighted focus rectangle

        /// </summary>
        public virtual void DrawFocusRectangle()

        {

            Rectangle rect = _rect;

            rect.Width--;

            // Net effect: X + 1, width - 3, height unchanged. For example, (10,20,100,16) becomes
            // (11,20,97,16).
            rect.Inflate(-1, 0);



            BaseGlobals.DrawRectangle(this._graphics, SystemColors.Highlight, rect, false);

        }

    }

}
