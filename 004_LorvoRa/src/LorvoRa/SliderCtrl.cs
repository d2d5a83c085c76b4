/*
 * Draws a horizontal slider: a blue progress bar with a draggable triangular marker under it and
 * optional value labels above. Percentage and MarkerPt are inverse conversions between a
 * percentage and the marker's x position across the scaled progress width, offset by a 7-pixel
 * margin. Mouse down on the marker starts a drag, mouse moves reposition the marker and raise
 * SliderMoved, and mouse up ends the drag. Each paint is built in a temporary white bitmap, and
 * the marker is drawn in gold while it is being dragged.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace LorvoRa
{
  public class SliderCtrl:System.Windows.Forms.Control
  {
    public delegate void SliderEvent(int percentage);

    public event SliderEvent SliderMoved;

    /// <summary>
    /// Inner progress bar, sized in unscaled units and drawn through its AsImage property.
    /// </summary>
    private ProgressCtrl _progress;
    private Point _markerPt;
    private int[] _valsArr;
    /// <summary>
    /// Used only as an on/off switch: DrawVals draws the labels only when this is greater than 0.
    /// </summary>
    private int _markers;
    private bool _mouseDown;
    /// <summary>
    /// Mouse positions recorded when the percentage first reaches LowerLimit or UpperLimit;
    /// dragging further past them is ignored.
    /// </summary>
    private Point _minMarkerPt;
    private Point _maxMarkerPt;
    private bool _minMarker;
    private bool _maxMarker;
    /// <summary>
    /// Makes the first Percentage assignment recompute the marker even when the value does not
    /// change.
    /// </summary>
    private bool _initialized;
    
    public SliderCtrl(int[] markerVals, int markers)
		{
      this.Width = BaseGlobals.MultiAdjust(100, true, true);
      _progress  = new LorvoRa.ProgressCtrl();
      // The bar is 16 scaled pixels narrower than the control, converted to unscaled units, e.g.
      // 100 - 16 = 84 at factor 1.
      _progress.Width = (int)((Width - BaseGlobals.MultiAdjust(16, true, true)) / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      _progress.Height = 15;
      _progress.ColorChoice = LorvoRa.ProgressCtrl.BarColor.blue;
      _progress.Percentage = 0;
      _progress.BackColor = System.Drawing.Color.White;
      this.BackColor = System.Drawing.Color.White;
      _initialized = false;
      _valsArr = markerVals;
      _markers = markers;
      _mouseDown = false;
      _minMarkerPt   = new Point(0, 0);
      _maxMarkerPt   = new Point(Bounds.Width, 0);
      _minMarker     = false;
      _maxMarker     = false;
    }

		public Rectangle Bounds
		{
			// Setting through this property also resizes _progress to match the new width.
			get{return new Rectangle(this.Location.X, this.Location.Y, this.Width, this.Height);}
			set
			{
				this.Location = new Point(value.X, value.Y);
				this.Width    = value.Width;
				this.Height   = value.Height;

				_progress.Width = (int)((Width - BaseGlobals.MultiAdjust(16, true, true)) / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
				_progress.Height = 15;
			}
		}

		public int Percentage
    {
      get{return(_progress.Percentage);}
      set
      {
        if (_progress.Percentage != value || !_initialized) 
        {
          int buffer = BaseGlobals.MultiAdjust(7, true, true);
          int ydist = BaseGlobals.MultiAdjust(10, true, true);
          int heightpastmarker = BaseGlobals.MultiAdjust(12, true, true);
          _initialized = true;
          _progress.Percentage = value;
          // Uses the value read back from _progress, e.g. 50% of an 84-pixel bar gives 50 * 84 /
          // 100 + 7 = 49; Y sits 7 pixels below the vertical middle.
          _markerPt.X = _progress.Percentage * BaseGlobals.MultiAdjust(_progress.Width, true, true) / 100 + buffer;
          _markerPt.Y = Height / 2 + buffer;
          Invalidate(new Rectangle(0, _markerPt.Y - heightpastmarker, Width, _markerPt.Y + ydist));
          Update();
        }
      }
    }

		public int UpperLimit
		{
			get{return(_progress.UpperLimit);}
			set{_progress.UpperLimit = value;}
		}

		public int LowerLimit
		{
			get{return(_progress.LowerLimit);}
			set{_progress.LowerLimit = value;}
		}


    public Point MarkerPt
		{
			get{return(_markerPt);}
			set
			{
        int buffer = BaseGlobals.MultiAdjust(7, true, true);
        int ydist = BaseGlobals.MultiAdjust(10, true, true);
        int heightpastmarker = BaseGlobals.MultiAdjust(12, true, true);
        _markerPt = value;
        _markerPt.Y = Height / 2 + buffer;
        // Inverse of Percentage with integer truncation, e.g. X = 49 gives (49 - 7) * 100 / 84 =
        // 50; any Y passed in is replaced.
        _progress.Percentage = (_markerPt.X - buffer) * 100 / BaseGlobals.MultiAdjust(_progress.Width, true, true);
        Invalidate(new Rectangle(0, _markerPt.Y - heightpastmarker, Width, ydist));
        Update();
      }
		}
	
    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }

    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {
      int x, y;
      Bitmap bitmap = new Bitmap(this.Width + BaseGlobals.MultiAdjust(1, true, true), this.Height + BaseGlobals.MultiAdjust(1, true, true));
      Graphics g = Graphics.FromImage(bitmap);
      g.Clear(System.Drawing.Color.White);

      //Figure the y location of the progress control and draw the progress control
      y = BaseGlobals.MultiAdjust(10, true, true);
      // The bar sits 10 pixels down, or is centred in a control taller than 33, e.g. Height 53
      // gives (53 - 33) / 2 = 10.
      if (Height > BaseGlobals.MultiAdjust(33, true, true))
        y = (Height - BaseGlobals.MultiAdjust(33, true, true)) / 2;

      y = (int)(y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

      BaseGlobals.DrawImage(g, _progress.AsImage, 8, y);

      //Draw the marker at the proper location
      DrawMarker(g);

      // The finished bitmap is copied one scaled pixel up and left unless
      // BaseGlobals.FullFramework is true.
      int xLoc = BaseGlobals.MultiAdjust(-1, true, true);
      int yLoc = xLoc;
      if (BaseGlobals.FullFramework)
      {
        yLoc = 0;
        xLoc = 0;
      }

      //Draw the values on the slider
      DrawVals(g);
      e.Graphics.DrawImage(bitmap, xLoc, yLoc);

      g.Dispose();
      bitmap.Dispose();
    }
    
    protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
    {
      if (e.Button == System.Windows.Forms.MouseButtons.Left)
      {
        int buffer = BaseGlobals.MultiAdjust(8, true, true);
        int ydist = BaseGlobals.MultiAdjust(10, true, true);
        int rectSize = BaseGlobals.MultiAdjust(16, true, true);

        // The hit area is 8 scaled pixels either side of the marker tip and 10 pixels below it,
        // covering the triangle.
        if (e.X >= _markerPt.X - buffer && e.X <= _markerPt.X + buffer && e.Y >= _markerPt.Y && e.Y <= _markerPt.Y + ydist)
				{
					_mouseDown = true;
          Invalidate(new Rectangle(_markerPt.X - buffer, _markerPt.Y, rectSize, rectSize));
					Update();
        }
      }
    }

    protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
    {
      if (e.Button == System.Windows.Forms.MouseButtons.Left && _mouseDown == true)
      {
        int middle = e.X;
        int middleY = e.Y;
        int buffer = BaseGlobals.MultiAdjust(8, true, true);
        int ydist = BaseGlobals.MultiAdjust(10, true, true);
        int rectSize = BaseGlobals.MultiAdjust(12, true, true);

        // The drag position is clamped to stay 8 scaled pixels inside each edge.
        if (middle < buffer)
          middle = buffer;
        if (middle > this.Width - buffer)
          middle = this.Width - buffer;

        // The first position at the lower limit is recorded; while the percentage stays there,
        // moves left of that point are ignored. The upper limit is handled the same way for moves
        // to the right.
        if (_progress.Percentage == _progress.LowerLimit)
        {
          if (_minMarker == false)
          {
            _minMarkerPt = new Point(middle, middleY);
            _minMarker = true;
          }
        }
        else
          _minMarker = false;

        if (_minMarker && _minMarkerPt.X > middle)
          return;

        if (_progress.Percentage == _progress.UpperLimit)
        {
          if (_maxMarker == false)
          {
            _maxMarkerPt = new Point(middle, middleY);
            _maxMarker = true;
          }
        }
        else
          _maxMarker = false;

        if (_maxMarker && _maxMarkerPt.X < middle)
          return;

        // MarkerPt recomputes the percentage, so SliderMoved reports the value after the move.
        MarkerPt = new Point(middle, middleY);

        Invalidate(new Rectangle(0, _markerPt.Y - rectSize, Width, _markerPt.Y + ydist));
        Update();
        if(SliderMoved != null)
          SliderMoved(_progress.Percentage);
      }
    }

    protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
    {
			if (_mouseDown == true)
			{
        int y = BaseGlobals.MultiAdjust(10, true, true);
        int markerWidth = BaseGlobals.MultiAdjust(20, true, true);

        _mouseDown = false;
        // Ending a drag repaints the marker in its normal colours.
        Invalidate(new Rectangle(_markerPt.X - y, _markerPt.Y, markerWidth, y));
				Update();
			}
    }
    
    private void DrawMarker(Graphics g)
    {
      Color blue = System.Drawing.Color.Blue;
      Color lightBlue = System.Drawing.Color.FromArgb(13, 134, 255);
      Color brightBlue = System.Drawing.Color.FromArgb(0, 255, 255);
      // While dragging, the blue shades are replaced by gold and yellow.
      if (_mouseDown == true)
      {
        blue = System.Drawing.Color.FromArgb(216, 173, 86);
        lightBlue = System.Drawing.Color.FromArgb(242, 210, 85);
        brightBlue = System.Drawing.Color.FromArgb(255, 255, 0);

      }
		  int realMarkerX = (int)(_markerPt.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
		  int realMarkerY = (int)(_markerPt.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      // The triangle's tip is at the marker point, with a 16-unit base 8 units below; inner lines
      // add a highlight.
      FPoint[] points = new FPoint[3] { new FPoint(realMarkerX, realMarkerY), new FPoint(realMarkerX - 8, realMarkerY + 8), new FPoint(realMarkerX + 8, realMarkerY + 8) };
      BaseGlobals.FillPolygon(g, blue, points);
      BaseGlobals.DrawPolygon(g, Color.Black, points);
      points = new FPoint[3] { new FPoint(realMarkerX, realMarkerY + 2), new FPoint(realMarkerX - 4, realMarkerY + 6), new FPoint(realMarkerX + 4, realMarkerY + 6) };
      BaseGlobals.DrawPolygon(g, lightBlue, points);
      BaseGlobals.DrawLine(g, System.Drawing.Color.White, realMarkerX - 1, realMarkerY + 3, realMarkerX - 3, realMarkerY + 5);
      BaseGlobals.DrawLine(g, System.Drawing.Color.White, realMarkerX, realMarkerY + 3, realMarkerX - 2, realMarkerY + 5);
      BaseGlobals.DrawLine(g, brightBlue, realMarkerX - 1, realMarkerY + 5, realMarkerX + 2, realMarkerY + 5);
      BaseGlobals.DrawLine(g, brightBlue, realMarkerX, realMarkerY + 4, realMarkerX + 1, realMarkerY + 4);
    }

    private void DrawVals(Graphics g)
    {
      if (_markers > 0)
      {
        Font font = new System.Drawing.Font("Tahoma", 7, FontStyle.Regular);
        if (_valsArr != null)
        {
          // Labels need at least two values, because the first sits at the bar's left end and the
          // last at its right end.
          if (_valsArr.Length >= 2)
          {
            int length = _valsArr.Length;
            // Spacing uses integer division, e.g. an 84-unit bar with 5 values gives 21.
            int mult = (int)(_progress.Width / (length - 1) + 0.5f);
            for (int i = 0; i < length; i++)
            {
              string val = _valsArr[i].ToString();
              int labelX = mult * i + 8;
              float padding = g.MeasureString(val, font).Width / 2+0.5f;
              // Each label is centred on its position by subtracting half its measured width.
              labelX -= (int)(padding);
              int shift = -1;
              if (BaseGlobals.FullFramework)
                shift = 0;

              BaseGlobals.DrawString(g, val, font, Color.Black, labelX + 1, shift);

              if (i < length - 1)
              {
                // A short tick is drawn halfway between each pair of neighbouring labels, e.g. at
                // 8 + 10 = 18 for a spacing of 21.
                labelX = mult * i + 8 + (mult / 2);
                BaseGlobals.DrawLine(g, Color.Black, labelX, shift + 4, labelX, shift + 8);
              }
            }
          }
        }
      }
    }

  }
}
