/*
 * Draws a framed box whose caption sits across its top edge, and hands the caption itself to an
 * internal SSMBaseLabel. The text, font, color and rectangle setters pass their values straight on
 * to that label, so its settings follow the box's. OnDraw paints an outer border and then an inner
 * border one pixel in. It then blanks the part of the border behind the caption with the text back
 * color, and the label draws the text over that strip.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    public class SSMBaseGroupBox
    {
        private Rectangle _rect;        
        private Color _outsideColor = SSMColors._DefaultGroupBox;
        private Color _insideColor = Color.White;        
        private string _text;
        private Font  _font;
        private Color _textColor;
        private Color _textBackColor;
        /// <summary>
        /// Both constructors create this label, so it is never null, and OnDraw moves it to the
        /// caption strip before every draw.
        /// </summary>
        private SSMBaseLabel _textLbl;

        /// <summary>
        /// This constructor leaves the rectangle and the text back color unset, so Rect and
        /// TextBackColor need values before OnDraw shows a usable box.
        /// </summary>
        public SSMBaseGroupBox()
        {
            _font = new Font("Tahoma", 8, FontStyle.Bold);
            _textLbl = new SSMBaseLabel();
            _textLbl.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            _textLbl.TextFont = _font;
        }

        public SSMBaseGroupBox(Rectangle rect, Color textBackColor)
        {
            _rect = rect;
            _textBackColor = textBackColor;
            _font = new Font("Tahoma", 8, FontStyle.Bold);
            _textLbl = new SSMBaseLabel();
            _textLbl.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            _textLbl.TextFont = _font;
        }

        public SSMBaseLabel Label {get {return _textLbl;}}
        public Font TextFont
        {
            get{ return _font; }
            set 
            {
                _font = value;
                _textLbl.TextFont = _font;
            }
        }

        public Color TextColor
        {
            get{ return _textColor; }
            set
            { 
                _textColor = value;
                _textLbl.TextColor = _textColor;
            }
        }
        
        public string Text
        {
            get {return _text;}
            set 
            { 
                _text = value;
                _textLbl.Text = _text; 
            }
        }

        public Rectangle Rect
        {
            get {return _rect;}
            set
            { 
                _rect = value;
                // This puts the whole box rectangle into the label, but OnDraw replaces it with
                // the caption strip each time it draws.
                _textLbl.TextRect = _rect;
            }
        }

        public Color RectInsideColor
        {
            get {return _insideColor;}
            set {_insideColor = value;}
        }

        public Color RectOutsideColor
        {
            get {return _outsideColor;}
            set {_outsideColor = value;}
        }

        public Color TextBackColor
        {
            get{ return _textBackColor; }
            set{ _textBackColor = value; }
        }

        public void OnDraw(Graphics g, bool useRefPt)
        {
            //outside border of group box
            BaseGlobals.DrawRectangle(g, _outsideColor, _rect, useRefPt);

            //inside (thinner) border of group box
            BaseGlobals.DrawRectangle(g,_insideColor, new Rectangle(_rect.Left+1, _rect.Top+1,_rect.Width-2, _rect.Height-2), useRefPt);

            //getting g.MeasureString handles DPI scaling of height
            SizeF textSize = g.MeasureString(_text, _font);
            // The caption strip is centered on the top border: with Top 50 and a measured text
            // height of 14, it starts at 50 - (7 + 1) = 42.
            int yStartTextArea = _rect.Top - (int)(textSize.Height / 2 + 1);
            //we need 1 more pixel of height to fit with MeasureString on the full framework
            if (BaseGlobals.FullFramework) yStartTextArea++;

            //make the text area TextRect and use rect inside the group box for erasing the line behind the text
            Rectangle TextRect = new Rectangle(_rect.Left + 4, yStartTextArea, _rect.Width - 8 , (int)textSize.Height+1);
            _textLbl.TextRect = TextRect;
            // The width is divided by BaseGlobals.DpiFactor and padded by two pixels, and the
            // height stays the measured one, so only the border line under the caption is covered.
            BaseGlobals.FillRectangle(g,_textBackColor, new Rectangle(TextRect.Left,TextRect.Top,(int)(textSize.Width/BaseGlobals.DpiFactor)+2, (int) textSize.Height), useRefPt);

            //DrawString with all the Text Alignment
            _textLbl.OnDraw(g, useRefPt);
        
        }
    }
}
