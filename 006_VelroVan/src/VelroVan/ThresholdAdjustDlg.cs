/*
 * A dialog for choosing a whole-number dB threshold from -5 to 40, either with a numeric up/down
 * box or by clicking or dragging a triangular marker under a 46-slot colour strip. Box events, the
 * SelectedAreaValue setter and mouse clicks all convert a value into a strip x position and pass
 * it to MarkerMoved. Dragging passes a mouse x position to MarkerMoved instead. MarkerMoved turns
 * the position back into _currentVal, repaints, and raises ValueChanged. The strip layout (start
 * at x 12, 3 px per value, 5 px for value 0) is recomputed in OnPaint, ValueBoxChanged and
 * MarkerMoved, so those copies must stay identical.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMCommon;

namespace VelroVan
{
public class ThresholdAdjustDlg : BaseDlgBox
{
    /// <summary>
    /// Handlers receive the new threshold and the unchanged flag that was passed to the
    /// constructor.
    /// </summary>
    public delegate void ThresholdEvent(int threshold, bool all);

    // controls
    private IncDecBox _valueBox;
    
    // variables
    private int _prevVal         = 0;
    /// <summary>
    /// The value that is drawn and reported. MarkerMoved sets it only to a value in -5..40.
    /// </summary>
    private int _currentVal      = 0;
    private Font _font           = null;
    /// <summary>
    /// The swatch next to the value box, filled with the colour of _currentVal.
    /// </summary>
    private Rectangle _colorRect = Rectangle.Empty;    // current selection gradient
    private bool _mouseDown      = false;
    /// <summary>
    /// The tip of the marker in unscaled dialog coordinates. OnPaint and MarkerMoved both set its
    /// X, and mouse hit-testing reads it.
    /// </summary>
    private Point _markerPt      = Point.Empty;
    private Point _minMarkerPt   = Point.Empty;
    private Point _maxMarkerPt   = Point.Empty;
    /// <summary>
    /// The hit area of the current slot, widened by 2 px on each side. OnPaint rebuilds it on every
    /// paint.
    /// </summary>
    private Rectangle _sliderRect = Rectangle.Empty;

    /// <summary>
    /// One rectangle per value, indexed by value + 5 (-5 maps to 0, 40 maps to 45). OnPaint fills
    /// them, so until the first paint they are all empty and a click on the strip matches none of
    /// them.
    /// </summary>
    private Rectangle[] _colorRects = new Rectangle[46];

    /// <summary>
    /// Stored only so that it can be passed back with each ValueChanged event.
    /// </summary>
    private bool _all = false;
    
    // events
    public event ThresholdEvent ValueChanged;

    /// <summary>
    /// Setting up does not raise ValueChanged. _prevVal equals _currentVal, and MarkerMoved is not
    /// called here.
    /// </summary>
    public ThresholdAdjustDlg(int currentVal, bool all)
    {
        _currentVal = currentVal;
        _prevVal = currentVal;
        _markerPt = new Point(0, 0);
        _all = all;

        this.Width = 164;
        this.Height = 82;

        _colorRect = new Rectangle(95, 8, 40, 18);
                        
        this.Title = SSMMatrixStrings.STR("Threshold Adjustment");
        this.ShowTitleBar = false;
        
        // The box is limited to -5..40 and wraps at both ends. Each way it can change (typed,
        // incremented, decremented) goes to ValueBoxChanged.
        _valueBox = new IncDecBox("40 " + SSMMatrixStrings.STR("dB"));
        _valueBox.Location = BaseGlobals.MultiAdjust(new Point(17, 8), true, true, false);
        _valueBox.FieldMaxValues = new double[] { 40 };
        _valueBox.FieldMinValues = new double[] { -5 };
        _valueBox.WrapFields = new bool[] { true };
        _valueBox.NegativeFields = new bool[] { true};
        _valueBox.IncDecBoxChanged += ValueBoxChanged;
        _valueBox.Incremented += ValueBoxChanged;
        _valueBox.Decremented += ValueBoxChanged;
        Controls.Add(_valueBox);
        
        _font = new Font("Tahoma", 8, FontStyle.Bold);
        // The "00" format gives two digits, so a value of 7 appears as " 07 dB".
        string str = _currentVal.ToString("00");
        _valueBox.Text = " " + str + " " + SSMMatrixStrings.STR("dB");

        // These marker limits are scaled to screen coordinates because OnMouseMove compares them
        // with raw mouse positions. Their unscaled x values 13 and 150 are the centres of the
        // first and last slots.
        _minMarkerPt = BaseGlobals.MultiAdjust(new Point(13, 65), true, true, false);
        _maxMarkerPt = BaseGlobals.MultiAdjust(new Point(150, 65), true, true, false);
    }

    /// <summary>
    /// Write-only. The text is updated first, then the marker is moved, which may raise
    /// ValueChanged.
    /// </summary>
    public int SelectedAreaValue
    {
        set
        {
            SliderChanged(value);
            ValueBoxChanged(0, value, 0);
        }
    }

    /// <summary>
    /// Everything is drawn into the base class's _bitmap before base.OnPaint runs. This pass also
    /// records _colorRects and _sliderRect for hit-testing.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = Graphics.FromImage(_bitmap);
        Color black = Color.Black;

        BaseGlobals.FillRectangle(g, GetValColor(_currentVal), _colorRect, false);        
        BaseGlobals.DrawRectangle(g, Color.Black, _colorRect, false);
        BaseGlobals.DrawRectangle(g, Color.Black, new Rectangle(9, 42, 145, 22), false);

        // xLoc walks across the strip. xPos ends at the left edge + 1 of the selected slot and
        // stays 13 if _currentVal is outside -5..40.
        int xLoc = 12;
        int xPos = 13;
        for (int i = -5; i <= 40; i++)
        {
            int width = 3;
            // Value 0 is drawn 5 px wide, so every slot after it is shifted 2 px. For example,
            // value 1 starts at 32 rather than 30.
            if (i == 0)
            {
                width = 5;
            }           

            BaseGlobals.FillRectangle(g, GetValColor(i), new Rectangle(xLoc, 45, width, 17), false);
            _colorRects[i + 5] = new Rectangle(xLoc, 45, width, 17);

            // Only the selected slot gets an outline one pixel taller and a wider hit rectangle.
            if (i == _currentVal)
            {
                _sliderRect = new Rectangle(xLoc - 2, 44, width + 4, 18); // helps for mouse when moving slider box
                BaseGlobals.DrawRectangle(g, Color.Black, new Rectangle(xLoc, 44, width, 18), false);
                xPos = xLoc + 1;
            }
            xLoc += width;
        }

        // Tick marks sit at left edge + 1 of the slots for -5, 0, 8, 16, 24, 32 and 40. For
        // example, 8 starts at 32 + 7*3 = 53, so its tick is at 54. This matches where GetValColor
        // changes colour family.
        BaseGlobals.DrawLine(g, Color.Black, 13, 42, 13, 40, false);
        BaseGlobals.DrawLine(g, Color.Black, 29, 42, 29, 40, false);
        BaseGlobals.DrawLine(g, Color.Black, 54, 42, 54, 40, false);
        BaseGlobals.DrawLine(g, Color.Black, 78, 42, 78, 40, false);
        BaseGlobals.DrawLine(g, Color.Black, 102, 42, 102, 40, false);
        BaseGlobals.DrawLine(g, Color.Black, 126, 42, 126, 40, false);
        BaseGlobals.DrawLine(g, Color.Black, 150, 42, 150, 40, false);

        Font font = new Font("Tahoma", 7, FontStyle.Bold);
        BaseGlobals.DrawString(g, "-5", font, black, 5, 30, false);
        BaseGlobals.DrawString(g, "0", font, black, 25, 30, false);
        BaseGlobals.DrawString(g, "8", font, black, 49, 30, false);
        BaseGlobals.DrawString(g, "16", font, black, 70, 30, false);
        BaseGlobals.DrawString(g, "24", font, black, 94, 30, false);
        BaseGlobals.DrawString(g, "32", font, black, 118, 30, false);
        BaseGlobals.DrawString(g, "40", font, black, 142, 30, false);

        // This overwrites _markerPt.X with xPos, so after a paint the hit-test uses the painted
        // tip.
        DrawMarker(g, xPos);

        base.OnPaint(e);
        g.Dispose();
    }

    /// <summary>
    /// The marker is a triangle pointing up, with its tip at (xLoc, 65), 16 px wide and 8 px tall,
    /// plus inner highlight lines. While a drag is active it is drawn in the mouse-down colours.
    /// </summary>
    private void DrawMarker(Graphics g, int xLoc)
    {
        Color color = MatrixColors._ThresholdSelectFill;
        Color pen1Color = MatrixColors._ThresholdSelectPen1;
        Color pen2Color = MatrixColors._ThresholdSelectPen2;

        if (_mouseDown)
        {
            color = MatrixColors._ThresholdSelectFillMouseDown;
            pen1Color = MatrixColors._ThresholdSelectPen1MouseDown;
            pen2Color = MatrixColors._ThresholdSelectPen2MouseDown;
        }

        int x = xLoc;
        int y = 65;
        _markerPt.Y = y;
        _markerPt.X = x;

        FPoint[] points = new FPoint[3];
        points[0] = new FPoint(x, y);
        points[1] = new FPoint(x - 8, y + 8);
        points[2] = new FPoint(x + 8, y + 8);
        BaseGlobals.FillPolygon(g, color, points, false);
        BaseGlobals.DrawPolygon(g, Color.Black, points, false);

        points = new FPoint[3];
        points[0] = new FPoint(x, y + 2);
        points[1] = new FPoint(x - 4, y + 6);
        points[2] = new FPoint(x + 4, y + 6);
        BaseGlobals.DrawPolygon(g, pen1Color, points, false);
        BaseGlobals.DrawLine(g, Color.White, x - 1, y + 3, x - 3, y + 5, false);
        BaseGlobals.DrawLine(g, Color.White, x, y + 3, x - 2, y + 5, false);

        BaseGlobals.DrawLine(g, pen2Color, x - 1, y + 5, x + 2, y + 5, false);
        BaseGlobals.DrawLine(g, pen2Color, x, y + 4, x + 1, y + 4, false);

        BaseGlobals.DrawLine(g, Color.White, x, y - 1, x, y - 2, false);
    }

    /// <summary>
    /// Values -5..-1 fade from purple toward white, 0 is white, and each run of eight (1-8, 9-16,
    /// 17-24, 25-32, 33-40) is one hue that darkens as it goes. Any value outside -5..40 falls
    /// through to white.
    /// </summary>
    public static Color GetValColor(int val)
    {
        Color color = Color.White;

        switch (val)
        {
            case -5: color = Color.FromArgb(165, 15, 255); break;
            case -4: color = Color.FromArgb(184, 66, 255); break;
            case -3: color = Color.FromArgb(197, 100, 255); break;
            case -2: color = Color.FromArgb(211, 147, 255); break;
            case -1: color = Color.FromArgb(231, 193, 255); break;

            case 0: color = Color.White; break;

            case 1: color = Color.FromArgb(199, 223, 250); break;
            case 2: color = Color.FromArgb(150, 196, 245); break;
            case 3: color = Color.FromArgb(98, 166, 240); break;
            case 4: color = Color.FromArgb(62, 145, 236); break;
            case 5: color = Color.FromArgb(21, 117, 223); break;
            case 6: color = Color.FromArgb(18, 107, 205); break;
            case 7: color = Color.FromArgb(16, 92, 177); break;
            case 8: color = Color.FromArgb(14, 81, 154); break;

            case 9: color = Color.FromArgb(149, 255, 152); break;
            case 10: color = Color.FromArgb(98, 255, 102); break;
            case 11: color = Color.FromArgb(0, 240, 6); break;
            case 12: color = Color.FromArgb(0, 221, 5); break;
            case 13: color = Color.FromArgb(0, 206, 5); break;
            case 14: color = Color.FromArgb(0, 187, 4); break;
            case 15: color = Color.FromArgb(0, 164, 4); break;
            case 16: color = Color.FromArgb(0, 140, 3); break;

            case 17: color = Color.FromArgb(253, 250, 132); break;
            case 18: color = Color.FromArgb(252, 248, 65); break;
            case 19: color = Color.FromArgb(248, 241, 3); break;
            case 20: color = Color.FromArgb(237, 232, 3); break;
            case 21: color = Color.FromArgb(218, 213, 3); break;
            case 22: color = Color.FromArgb(201, 196, 3); break;
            case 23: color = Color.FromArgb(184, 180, 3); break;
            case 24: color = Color.FromArgb(164, 159, 2); break;

            case 25: color = Color.FromArgb(254, 210, 131); break;
            case 26: color = Color.FromArgb(254, 199, 95); break;
            case 27: color = Color.FromArgb(254, 180, 41); break;
            case 28: color = Color.FromArgb(255, 156, 47); break;
            case 29: color = Color.FromArgb(255, 134, 0); break;
            case 30: color = Color.FromArgb(234, 123, 0); break;
            case 31: color = Color.FromArgb(217, 114, 0); break;
            case 32: color = Color.FromArgb(196, 103, 0); break;

            case 33: color = Color.FromArgb(255, 179, 168); break;
            case 34: color = Color.FromArgb(255, 136, 119); break;
            case 35: color = Color.FromArgb(255, 104, 83); break;
            case 36: color = Color.FromArgb(255, 54, 26); break;
            case 37: color = Color.FromArgb(236, 30, 0); break;
            case 38: color = Color.FromArgb(223, 28, 0); break;
            case 39: color = Color.FromArgb(215, 27, 0); break;
            case 40: color = Color.FromArgb(197, 24, 5); break;
        }

        return color;
    }

    /// <summary>
    /// Only val is used. It walks the same layout as OnPaint and passes the slot's left edge + 1 to
    /// MarkerMoved, for example 0 gives 27 + 1 = 28. A value outside -5..40 matches no slot and
    /// changes nothing.
    /// </summary>
    private void ValueBoxChanged(int field, int val, double floatVal)
    {
        int xLoc = 12;

        for (int i = -5; i <= 40; i++)
        {
            int width = 3;
            if (i == 0)
            {
                width = 5;
            }            

            if (i == val)
            {
                MarkerMoved(xLoc + 1);
                break;
            }
            xLoc += width;
        }
    }

    /// <summary>
    /// This only writes the sign and two digits into the box text, for example -3 becomes "-03 dB"
    /// and 5 becomes " 05 dB". It never moves the marker.
    /// </summary>
    private void SliderChanged(int val)
    {
        if (val < 0)
        {
            val *= -1;
            _valueBox.Text = "-" + val.ToString().PadLeft(2, '0') + " " + SSMMatrixStrings.STR("dB");
        }
        else
        {
            _valueBox.Text = " " + val.ToString().PadLeft(2, '0') + " " + SSMMatrixStrings.STR("dB");
        }
    }

    /// <summary>
    /// Marker and slot positions are stored unscaled, so each one is scaled with MultiAdjust before
    /// it is compared with the raw mouse point.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            int mWidth = BaseGlobals.MultiAdjust(_markerPt.X, true, true);
            int mHeight = BaseGlobals.MultiAdjust(_markerPt.Y, true, true);
            int mHalfWidth = BaseGlobals.MultiAdjust(8, true, true);
            int mHalfHeight = BaseGlobals.MultiAdjust(10, true, true);

            Rectangle adjustSliderRect = BaseGlobals.MultiAdjust(_sliderRect, true, true, false);

            // A hit is either on the marker's box (±8 px across, 10 px down from the tip) or on
            // the widened current slot. In that case the drag starts without changing the value,
            // and only the marker area is repainted in its pressed colours.
            if ((e.X >= mWidth - mHalfWidth && e.X <= mWidth + mHalfWidth && e.Y >= mHeight && e.Y <= mHeight + mHalfHeight) || 
                adjustSliderRect.Contains(e.X, e.Y))
            {
                _mouseDown = true;
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(_markerPt.X - 8, _markerPt.Y, 16, 16), true, true, false));
                Update();
            }
            else
            {
                // A click on any other slot jumps to that value (index - 5) and also starts a
                // drag, so the user can press and keep moving.
                for (int i = 0; i < _colorRects.Length; i++)
                {
                    if (BaseGlobals.MultiAdjust(_colorRects[i], true, true, false).Contains(e.X, e.Y))
                    {
                        SliderChanged(i - 5);
                        ValueBoxChanged(0, i - 5, 0);

                        _mouseDown = true;
                        break;
                    }
                }
            }
        }

        // The base class only sees presses that hit neither the marker nor the strip.
        if (!_mouseDown)
        {
            base.OnMouseDown(e);
        }
    }

    /// <summary>
    /// Moves are taken only while the left button is held and a drag started in OnMouseDown. Other
    /// moves go to the base class.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            if (_mouseDown)
            {
                int x = e.X;
                int y = e.Y;

                // deal with mouse x values < min marker point and > max marker point
                if (x < _minMarkerPt.X)
                {
                    x = _minMarkerPt.X;
                }
                if (x > _maxMarkerPt.X)
                {
                    x = _maxMarkerPt.X;
                }

                // The clamped x is divided back into unscaled units so that it matches
                // MarkerMoved's layout. The box text then follows whatever value MarkerMoved
                // chose.
                MarkerMoved((int) (x/(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)));

                // recalculate the slider box and update value
                SliderChanged(_currentVal);

                return;
            }
        }

        base.OnMouseMove(e);
    }

    /// <summary>
    /// Ending a drag repaints the marker area so that it goes back to its normal colours.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (_mouseDown)
        {
            _mouseDown = false;
            Invalidate(BaseGlobals.MultiAdjust(new Rectangle(_markerPt.X - 10, _markerPt.Y, 20, 10), true, true, false));
            Update();
        }
        else
        {
            base.OnMouseUp(e);
        }
    }

    /// <summary>
    /// pos is an unscaled x position. The first slot whose inclusive range [xLoc, xLoc + width]
    /// contains it wins, so a shared edge goes to the lower value. For example, pos 27 is the end
    /// of -1's slot (24..27) and so selects -1. A pos outside 12..152 leaves _currentVal as it is.
    /// </summary>
    private void MarkerMoved(int pos)
    {
        int xLoc = 12;
        int oldPosX = _markerPt.X;
        _prevVal = _currentVal;

        for (int i = -5; i <= 40; i++)
        {
            int width = 3;
            if (i == 0)
            {
                width = 5;
            }           

            if (xLoc <= pos && (xLoc + width) >= pos)
            {
                _currentVal = i;
                // This centres the tip in the slot: +1 for 3 px slots and +2 for the 5 px zero
                // slot.
                _markerPt.X = xLoc + width/2;
                break;
            }
            xLoc += width;
        }

        // Update forces the repaint to run now, so _sliderRect and _markerPt are current before
        // the event handlers run.
        Invalidate(BaseGlobals.MultiAdjust(new Rectangle(0, _markerPt.Y - 21, Width, 34), true, true, false));
        Invalidate(BaseGlobals.MultiAdjust(_colorRect, true, true, false));
        Update();

        // The event fires only when the value actually changes, so dragging within a single slot
        // does not raise it again.
        if (ValueChanged != null && _prevVal != _currentVal)
        {
            ValueChanged(_currentVal, _all);
        }
    }

}
}
