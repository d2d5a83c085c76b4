/*
 * Draws a collapsible side bar that switches among numbered windows by clicking a small selector
 * box and opens a menu on a right-click or a long press. While CurrentWindow is 0 the control
 * shrinks to a 16-pixel strip showing an arrow box; any other window expands it to the full bar
 * with a numbered or titled box underneath. Painting goes into the off-screen _bitmap in unscaled
 * units and is copied to the screen, while GetSelectorBoxRect rebuilds the same box geometry in
 * scaled pixels for mouse hit tests. MouseDown starts a timer whose ticks draw rings around the
 * box and, on the fourth tick, open the menu and flag the following MouseUp to be ignored.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;

namespace LorvoRa
{
  public class SideBarCtrl:Control
  {
    /// <summary>
    /// windowNum carries CurrentWindow at the moment the event is raised.
    /// </summary>
    public delegate void SideBarEvent(object sender, int windowNum);
    
    public event SideBarEvent SideBarWindowChanged;      //The event that gets fired when the current window changes
    public event SideBarEvent OpenSidebarMenu;           //The event that gets fired when we want to open the side bar menu
    
    /// <summary>
    /// Always kept in the range 0 to NumWindows - 1 by the CurrentWindow setter; 0 means the
    /// collapsed state.
    /// </summary>
    private int _currentWindow;

    protected int _sidebarHeight;
    protected int _sidebarWidth;
    /// <summary>
    /// Drawn into the expanded bar when it is not null.
    /// </summary>
    protected Bitmap _contentBmp;
    /// <summary>
    /// Off-screen buffer that OnPaint draws into; it is rebuilt each time SideBarWidth or
    /// SideBarHeight is set.
    /// </summary>
    protected Bitmap _bitmap;
    /// <summary>
    /// Set when a long press has already opened the menu, so the MouseUp that ends the press does
    /// not also count as a click.
    /// </summary>
    protected bool _skipMouseUp;
    /// <summary>
    /// Number of rings DrawRings shows: 0 draws none, 1 to 3 draw that many.
    /// </summary>
    protected int _timerTicks;
    protected System.Windows.Forms.Timer _mouseDownTimer;
    protected Icon _leftArrowsIcon;
    protected Icon _rightArrowsIcon;
    protected string[] _titlesArr;
    protected int _titleWidth;
    protected Rectangle _parentActualBounds;
    protected SSMBaseLabel _selectorLbl;

    public SideBarCtrl(int numWindows, string[] titlesArr)
    {
      if (titlesArr != null)
      {
        _titlesArr = new string[titlesArr.Length];
        titlesArr.CopyTo(_titlesArr, 0);
        _titleWidth = 0;
        // Measures each title in 8-point bold Tahoma and keeps the widest width in _titleWidth.
        Graphics g = CreateGraphics();
        for (int x = 0; x < _titlesArr.Length; x++)
        {
          Font dispFont = new Font("Tahoma", 8, FontStyle.Bold);
          SizeF textSize = g.MeasureString(_titlesArr[x], dispFont);
          if (_titleWidth < (int)textSize.Width)
            _titleWidth = (int)textSize.Width;
        }
        g.Dispose();
      }

      SideBarLocation = new Point(0, 0);
      // NumWindows must be set before BackColors is sized and before any CurrentWindow assignment,
      // because the setter sends out-of-range values back to 0.
      NumWindows             = numWindows;
      LeftSide               = true;
      // Each of these setters rebuilds _bitmap and calls AdjustSize, so the width setter runs
      // while the height is still 0 and its bitmap is replaced once the height is set.
      SideBarWidth           = BaseGlobals.MultiAdjust(15, true, true);
      SideBarHeight          = BaseGlobals.MultiAdjust(50, true, true);
      
      //Create the color array
      BackColors = new Color[NumWindows];
      for (int x = 0; x < NumWindows; x++)
        BackColors[x] = Color.White;

      // _currentWindow already holds 0, so this assignment takes the setter's no-change path.
      CurrentWindow = 0;

      MouseUp += new MouseEventHandler(SideBarCtrlClick);
      MouseDown += new MouseEventHandler(SideBarCtrlMouseDown);

      _skipMouseUp = false;
      _mouseDownTimer = new System.Windows.Forms.Timer();
      // At 200 ms per tick the menu opens on the fourth tick, about 800 ms after the button goes
      // down.
      _mouseDownTimer.Interval = 200;
      _mouseDownTimer.Tick += new EventHandler(MouseDownTimerTick);
      _mouseDownTimer.Enabled = false;
      _timerTicks = 0;

			Stream TestStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("LorvoRa.graphics.leftSidebarArrows.ico");  
			// Both arrow icons are requested at 12 x 10, the size of the yellow box that
			// DrawSelectorBox fills for window 0.
			_leftArrowsIcon = new Icon(TestStream, 12, 10);

      TestStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("LorvoRa.graphics.rightSidebarArrows.ico");
      _rightArrowsIcon = new Icon(TestStream, 12, 10);

      _selectorLbl = new SSMBaseLabel();
      _selectorLbl.TextColor = Color.Black;
      _selectorLbl.TextAlign = SSMBaseLabel.Alignment.CenterCenter;
      _selectorLbl.ShowDots = false;
    }

    public int NumWindows
    {
      get;
      set;
    }

    public bool LeftSide
    {
      get;
      set;
    }

    public int CurrentWindow
    {
      get { return _currentWindow; }
      set
      {
        if (value != _currentWindow)
        {
          // Out-of-range values go to 0, so with NumWindows = 3 repeated increments give 1, 2, 0,
          // 1 and so on.
          if (value < 0 || value >= NumWindows)
            _currentWindow = 0; 
          else
            _currentWindow = value;
        }
      }
    }

    public Rectangle ParentActualBounds
    {
      set { _parentActualBounds = value; }
    }

    public Point SideBarLocation
    { 
      get;
      set;
    }

    public int SideBarWidth
    {
      get { return _sidebarWidth; }
      set
      {
        _sidebarWidth = value;
        // Width is clamped to at least the scaled 15 pixels the selector box needs; the bitmap
        // adds 18 scaled pixels of height below the bar for that box.
        if (_sidebarWidth < BaseGlobals.MultiAdjust(15, true, true))
          _sidebarWidth = BaseGlobals.MultiAdjust(15, true, true);

        if (_bitmap != null)
          _bitmap.Dispose();
        _bitmap = new System.Drawing.Bitmap(_sidebarWidth + 1, SideBarHeight + BaseGlobals.MultiAdjust(18, true, true));

        AdjustSize();
      }
    }

    public int SideBarHeight
    {
      get { return _sidebarHeight; }
      set
      {
        _sidebarHeight = value;
        if (_sidebarHeight < BaseGlobals.MultiAdjust(50, true, true))
          _sidebarHeight = BaseGlobals.MultiAdjust(50, true, true);

        if (_bitmap != null)
          _bitmap.Dispose();
        _bitmap = new System.Drawing.Bitmap(SideBarWidth, _sidebarHeight + BaseGlobals.MultiAdjust(18, true, true));

        AdjustSize();
      }
    }

    public Color[] BackColors
    {
      get;
      set;
    }


    /// <summary>
    /// Left empty so the area is painted only by copying _bitmap in OnPaint.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      Color black     = System.Drawing.Color.Black;
      Color white     = System.Drawing.Color.White;
      Color gray      = System.Drawing.Color.FromArgb(128, 128, 128);
      Color yellow    = System.Drawing.Color.FromArgb(255, 255, 128);
      Color l_BkColor = BackColor;
      Color backColor = BackColors[CurrentWindow];

      //Draw the actual buttons
      int sidebarWidth = (int)(SideBarWidth / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      int sidebarHeight = (int)(SideBarHeight / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      // Centres the 15-unit selector box, e.g. sidebarWidth 21 gives x = 3.
      int x = (int)((sidebarWidth - 15) / 2);
      Graphics g = Graphics.FromImage(_bitmap);

		  //Draw the background
      if (CurrentWindow > 0)
      {
        // Fills the whole bitmap with the control colour first, then the bar with the colour
        // chosen for the current window.
        BaseGlobals.FillRectangle(g, l_BkColor, 0, 0, _bitmap.Width, _bitmap.Height);
        
        BaseGlobals.FillRectangle(g, backColor, 0, 0, sidebarWidth, sidebarHeight);
        // The black and white edge lines go on the side away from the screen edge (right when
        // LeftSide is true, left otherwise) and along the bottom.
        if (LeftSide == true)
        {
          if (_contentBmp != null)
          {
            if(BaseGlobals.FullFramework)
              g.DrawImage(_contentBmp, 0, 1);
            else
              g.DrawImage(_contentBmp, 0, 1);
          }
          BaseGlobals.DrawLine(g, black, sidebarWidth - 1, 1, sidebarWidth - 1, sidebarHeight);
          BaseGlobals.DrawLine(g, black, 0, sidebarHeight, sidebarWidth - 1, sidebarHeight);

          BaseGlobals.DrawLine(g, white, sidebarWidth - 2, 0, sidebarWidth - 2, sidebarHeight - 1);
          BaseGlobals.DrawLine(g, white, 0, sidebarHeight - 1, sidebarWidth - 2, sidebarHeight - 1);
        }
        else
        {
          if (_contentBmp != null)
          {
            if (BaseGlobals.FullFramework)
              g.DrawImage(_contentBmp, 2, 1);
            else
              g.DrawImage(_contentBmp, 2, 1);
          }

          BaseGlobals.DrawLine(g, black, 0, 1, 0, sidebarHeight);
          BaseGlobals.DrawLine(g, black, 0, sidebarHeight, sidebarWidth, sidebarHeight);

          BaseGlobals.DrawLine(g, white, 1, 0, 1, sidebarHeight - 1);
          BaseGlobals.DrawLine(g, white, 1, sidebarHeight - 1, sidebarWidth, sidebarHeight - 1);
        }

        // In the expanded state the selector sits just below the bar; collapsed, it sits at the
        // top of the 16-pixel strip.
        DrawSelectorBox(g, CurrentWindow, x, sidebarHeight + 2);
      }
      else
        DrawSelectorBox(g, CurrentWindow, x, 2);

      DrawRings(g);
      g.Dispose();

      // AdjustSize can resize and move the control before the paint is copied; only the clip area
      // of the bitmap is drawn, at the same coordinates.
      AdjustSize();

      base.OnPaint(e);

      //Actually paint the bitmap to the screen
      e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
    }

    protected virtual void DrawSelectorBox(Graphics g, int window, int x, int y)
    {
      Color black     = System.Drawing.Color.Black;
      Color white     = System.Drawing.Color.White;
      Color gray      = System.Drawing.Color.FromArgb(128, 128, 128);
      Color yellow    = System.Drawing.Color.FromArgb(255, 255, 128);
      Color fontColor = System.Drawing.Color.Black;
      Color ctrlColor = BackColor;

      _selectorLbl.TextFont = this.Font;

      int sidebarWidth = (int)(SideBarWidth / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      int sidebarHeight = (int)(SideBarHeight / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      int realWidth = (int)(Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      int realHeight = (int)(Height / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

      // Window 0 clears the whole control and draws a framed yellow box with the arrow icon that
      // points toward the screen.
      if (CurrentWindow == 0)
      {
        BaseGlobals.FillRectangle(g, ctrlColor, 0, 0, realWidth, realHeight);
        BaseGlobals.DrawRectangle(g, black, x + 2, y + 2, 12, 10);
        BaseGlobals.DrawRectangle(g, gray, x, y, 13, 11);
        BaseGlobals.FillRectangle(g, yellow, x + 1, y + 1, 12, 10);

        if (LeftSide == false)
          BaseGlobals.DrawIcon(g, _rightArrowsIcon, x + 1, y + 1);
        else
          BaseGlobals.DrawIcon(g, _leftArrowsIcon, x + 1, y + 1);
      }
      else
      {
        if (_titlesArr == null)
        {
          int widen = 0;
          // Two-digit numbers widen the box by 4; on the left side it also moves 3 units left.
          if (CurrentWindow > 9)
          {
            widen = 4;
            if (LeftSide == true)
              x -= 3; 
          }

          BaseGlobals.FillRectangle(g, ctrlColor, 0, sidebarHeight + 1, realWidth, realHeight - sidebarHeight);
          BaseGlobals.DrawRectangle(g, black, x + 2, y + 2, 12 + widen, 10);
          BaseGlobals.DrawRectangle(g, gray, x, y, 13 + widen, 11);
          BaseGlobals.FillRectangle(g, yellow, x + 1, y + 1, 12 + widen, 10);
        
          // The text is nudged one unit right when BaseGlobals.FullFramework is false and two
          // units left for two-digit numbers, so it stays centred in the box.
          if(BaseGlobals.FullFramework == false)
            x++;

          if (CurrentWindow > 9)
            x -= 2;

          BaseGlobals.DrawString(g, CurrentWindow.ToString(), this.Font, fontColor, x + 2, y - 1);
        }
        else
        {
          // Window n shows title n - 1; a window past the end of the titles array leaves the box
          // empty.
          if (CurrentWindow > 0 && CurrentWindow <= _titlesArr.Length)
          {
            int width = (int)g.MeasureString(_titlesArr[CurrentWindow - 1], this.Font).Width + 2;
            int widen = 0;
            // A title wider than the control is clamped to realWidth - 1, and widen moves the
            // label one unit left to match.
            if (width >= realWidth)
            {
              width = realWidth - 1;
              widen--;
            }
            // Centres the box, e.g. realWidth 40 and a title measuring 20 give width 22 and x = 9.
            x = (int)((realWidth - width) / 2f);

            BaseGlobals.DrawRectangle(g, black, x + 1, y + 1, width, 13);
            BaseGlobals.FillRectangle(g, yellow, x, y, width, 13);

            _selectorLbl.TextRect = new Rectangle(x + widen, y, width + 1, 13);
            _selectorLbl.Text = _titlesArr[CurrentWindow - 1];
            _selectorLbl.OnDraw(g);
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds the box geometry used by DrawSelectorBox in unscaled units, then scales it so it
    /// can be compared with mouse coordinates.
    /// </summary>
    private Rectangle GetSelectorBoxRect()
    {
      Rectangle l_rect;

      int sidebarWidth = (int)(SideBarWidth / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      int sidebarHeight = (int)(SideBarHeight / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

      int x = (int)((sidebarWidth - 15) / 2);
      int y = 2;
      if (CurrentWindow > 0)
        y += sidebarHeight;

      // Window 0, and a titled window beyond the titles array, keep this default 13 x 11 box at y
      // = 2 or just below the bar.
      l_rect = new Rectangle(x, y, 13, 11);

      if (CurrentWindow > 0)
      {
        if (_titlesArr == null)
        {
          int widen = 0;
          if (CurrentWindow > 9)
          {
            widen = 4;
            if (LeftSide == true)
              x -= 3; 
          }
          // Numbered windows use the inner yellow area, shifted and widened like the box drawn for
          // two-digit numbers.
          l_rect = new Rectangle(x + 1, y + 1, 12 + widen, 10);
        }
        else
        {
        
          int realWidth = (int)(Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
          int realHeight = (int)(Height / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
          if (CurrentWindow > 0 && CurrentWindow <= _titlesArr.Length)
          {
            // Measures the title with a fresh Graphics from CreateGraphics, using the same width
            // and clamping as the drawing code.
            int width = (int)CreateGraphics().MeasureString(_titlesArr[CurrentWindow - 1], this.Font).Width + 2;
            int widen = 0;
            if (width >= realWidth)
            {
              width = realWidth - 1;
              widen--;
            }
            x = (int)((realWidth - width) / 2f);
            l_rect = new Rectangle(x, y, width, 13);
          }
        }
      }
      return BaseGlobals.MultiAdjust(l_rect, true, true, false);
    }

    protected virtual void SideBarCtrlMouseDown(object sender,System.Windows.Forms.MouseEventArgs e)
    {
      // A press anywhere starts the long-press timer; only a release over the selector box counts
      // as a click.
      _mouseDownTimer.Enabled = true;
    }
    
    protected virtual void SideBarCtrlClick(object sender,System.Windows.Forms.MouseEventArgs e)
    {
      int  width = this.SideBarWidth;
      int height = this.SideBarHeight;
      int  realWidth = this.Width;
      int realHeight = this.Height;
      
      //Stop the timer and reset the number of ticks
      _timerTicks = 0;
      _mouseDownTimer.Enabled = false;
      if (_skipMouseUp == true)
      {
        _skipMouseUp = false;
        return;
      }
      
      int buttonX = (width - BaseGlobals.MultiAdjust(15, true, true)) / 2;

      bool isSelectorBox = false;
      // Mouse coordinates are in scaled pixels, which is why GetSelectorBoxRect returns a
      // MultiAdjusted rectangle.
      if (GetSelectorBoxRect().Contains(new Point(e.X, e.Y)))
        isSelectorBox = true;

      if (isSelectorBox == true)
      {
        // A left click advances to the next window, wrapping to 0 after the last; any other button
        // opens the menu without changing the window.
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
        {
          CurrentWindow++;
          if (SideBarWindowChanged != null)
            SideBarWindowChanged(this, CurrentWindow);
        }
        else
        {
          if (OpenSidebarMenu != null)
            OpenSidebarMenu(this, CurrentWindow);
        }

        Invalidate();
      }
    }

    protected virtual void AdjustSize()
    {
      // Collapsed, the control is a 16-pixel strip placed where the bar's bottom would be;
      // expanded, it covers the bar plus 18 pixels for the selector, at SideBarLocation.
      if (CurrentWindow == 0)
      {
        Height = BaseGlobals.MultiAdjust(16, true, true);
        Width  = SideBarWidth;
        // Location is assigned only when it differs.
        if (Location.X != SideBarLocation.X || Location.Y != SideBarLocation.Y + SideBarHeight)
          Location = new Point(SideBarLocation.X, SideBarLocation.Y + SideBarHeight);
      }
      else
      {
        Height = SideBarHeight + BaseGlobals.MultiAdjust(18, true, true);
        Width  = SideBarWidth;
        if (Location.X != SideBarLocation.X || Location.Y != SideBarLocation.Y)
          Location = new Point(SideBarLocation.X, SideBarLocation.Y);
      }
    }

    protected virtual void MouseDownTimerTick(object sender, EventArgs e)
		{
      // Ticks go 1, 2, 3, and the fourth tick becomes -2, which resets the count, sets
      // _skipMouseUp, stops the timer and raises OpenSidebarMenu.
      _timerTicks++;
      if (_timerTicks > 3)
        _timerTicks = -2;

      Invalidate();

      if (_timerTicks < 0)
      {
        _timerTicks = 0;
        _skipMouseUp = true;
        _mouseDownTimer.Enabled = false;
        if (OpenSidebarMenu != null)
          OpenSidebarMenu(this, CurrentWindow);
      }
		}

    protected virtual void DrawRings(Graphics g)
    {
      // Draws one nested ring per tick around the selector box, converted back from scaled to
      // unscaled units.
      if (_timerTicks == 0)
        return;

      Rectangle selBoxRect = GetSelectorBoxRect();
      int x = (int)(selBoxRect.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      int y = (int)(selBoxRect.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      int width = (int)(selBoxRect.Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
      int height = (int)(selBoxRect.Height / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

      // Ring 1 is red on the box outline, ring 2 is white one unit inside, and ring 3 is red two
      // units inside.
      for (int x2 = 1; x2 <= _timerTicks; x2++)
      {
				Color color = Color.Red;
        if (x2 == 2 || x2 == 3)
        {
          x++;
          y++;
          width -= 2;
          height -= 2;
          if (x2 == 2)
						color = Color.White;

        }
				BaseGlobals.DrawRectangle(g, color, x, y, width, height);
      }
    }
	}
}
