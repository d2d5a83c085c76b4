/*
 * Shows a temporary popup with the full text of an expandable label after that label has been
 * pressed and held. LabelMouseDown hit-tests the labels registered with Add and, unless a popup is
 * already up, starts a 500 ms thread-pool timer; LabelMouseUp cancels that timer, so a short tap
 * shows nothing. When the timer fires, it marshals to the UI thread with Invoke and calls
 * ShowLabel, which sizes and places the control around the text, paints it and starts a 2 s timer.
 * That timer clears _show and collapses Bounds to zero through UpdateHandler. _clickedLabel
 * carries the pressed label from the mouse handler to ShowLabel, which consumes it.
 */
namespace LorvoRa
{
  #region Using Directives

  using System;
  using System.Collections;
  using System.Drawing;
  using System.Threading;
  using System.Windows.Forms;
  using Timer = System.Threading.Timer;

  #endregion
  //==============================================================================
  //==============================================================================
  public class BaseLabelCollection : Control
  //==============================================================================
  //==============================================================================
  {
    /// <summary>
    /// Off-screen buffer that OnPaint draws the popup into; each ShowLabel replaces it with one of
    /// the popup's adjusted size.
    /// </summary>
    private Bitmap _bitmap;
    private ArrayList _labels;
    private Timer _timer;
    private Timer _popupTimer;
    /// <summary>
    /// True from ShowLabel until the hide timer fires. OnPaint draws nothing while it is false, and
    /// while it is true LabelMouseDown shows a newly pressed label at once.
    /// </summary>
    private bool _show;
    /// <summary>
    /// Popup rectangle in unadjusted units; OnPaint uses its size, while Bounds holds the adjusted
    /// version.
    /// </summary>
    private Rectangle _rect;
    /// <summary>
    /// Supplies the area the popup must fit in; when it is null, a 240 by 320 area is assumed.
    /// </summary>
    private Control _owner;
    private SSMBaseLabel _clickedLabel;

    public delegate void UpdateDelegate();
    /// <summary>
    /// These delegates are built once so the timer callbacks can pass them to Invoke.
    /// </summary>
    public UpdateDelegate _updateDelegate;
    public UpdateDelegate _showLabelDelegate;

    //==============================================================================
    public BaseLabelCollection()
    //==============================================================================
    {
      _bitmap = new Bitmap(1, 1);
      this.BackColor = Color.Beige;
      // Zero bounds keep the control invisible until ShowLabel sizes it.
      Bounds = new Rectangle(0, 0, 0, 0);
      _labels = new ArrayList();
      _updateDelegate = new UpdateDelegate(UpdateHandler);
      _showLabelDelegate = new UpdateDelegate(ShowLabel);
    }

    //==============================================================================
    public BaseLabelCollection(Control owner)
    //==============================================================================
    {
      _bitmap = new Bitmap(1, 1);
      this.BackColor = Color.Beige;
      Bounds = new Rectangle(0, 0, 0, 0);
      _labels = new ArrayList();
      _owner = owner;
      _updateDelegate = new UpdateDelegate(UpdateHandler);
      _showLabelDelegate = new UpdateDelegate(ShowLabel);
    }

    //==============================================================================
    protected override void Dispose(bool disposing)
    //==============================================================================
    {
      // Both timers are disposed before the base dispose, so they schedule no further callbacks.
      if (_timer != null)
      {
        _timer.Dispose();
        _timer = null;
      }
      if (_popupTimer != null)
      {
        _popupTimer.Dispose();
        _popupTimer = null;
      }

      base.Dispose(disposing);
    }

    //==============================================================================
    public int Add(SSMBaseLabel label)
    //==============================================================================
    {
      // Returns the new label's index in the list.
      return _labels.Add(label);
    }

    //==============================================================================
    public void RemoveAll()
    //==============================================================================
    {
      _labels.Clear();
    }

    //==============================================================================
    public void Remove(int index)
    //==============================================================================
    {
      // An index at or past Count is ignored.
      if (_labels != null && _labels.Count > index)
        _labels.RemoveAt(index);
    }

    //==============================================================================
    public void LabelMouseDown(MouseEventArgs e, int uID)
    //==============================================================================
    {
      // Every label with this UID is hit-tested against its adjusted text rectangle, because mouse
      // coordinates are in device pixels. If several labels match, the last one becomes
      // _clickedLabel.
      for (int i = 0; i < _labels.Count; i++)
      {
        SSMBaseLabel label = (SSMBaseLabel)_labels[i];
        if (label.UID == uID)
        {
          Rectangle rect = BaseGlobals.MultiAdjust(label.TextRect, true, true, label.UsedRefPt);
          if (rect.Contains(e.X, e.Y))
          {
            _clickedLabel = label;
            if (_show)
              ShowLabel();
            else
            {
              // Any pending popup timer is replaced, so only the most recent press can open the
              // popup, 500 ms later, if it has not been released.
              if (_popupTimer != null)
                _popupTimer.Dispose();
              _popupTimer = null;
              _popupTimer = new Timer(new TimerCallback(PopupTimerExpired), null, 500, Timeout.Infinite);
            }
          }
        }
      }
    }

    //==============================================================================
    public void LabelMouseUp(MouseEventArgs e, int uID)
    //==============================================================================
    {
      // Releasing before the 500 ms elapse cancels the popup; after the timer has fired, this does
      // not affect the popup already shown.
      if (_popupTimer != null)
        _popupTimer.Dispose();
      _popupTimer = null;
    }
    //==============================================================================
    public void ShowLabel()
    //==============================================================================
    {
      // The pressed label is taken and cleared, so a second call without a new press does nothing.
      // A label that is not Expandable is consumed without showing anything.
      SSMBaseLabel label = _clickedLabel;
      _clickedLabel = null;

      if (label != null)
      {
        if (label.Expandable == false)
          return;

        // The popup's Text and Font are copied from the label, so OnPaint can draw them without
        // keeping the label.
        Text = label.Text;
        Font = label.TextFont;

        Graphics g = this.CreateGraphics();
        SizeF sizeF = g.MeasureString(Text, Font);
        g.Dispose();

        // Width is the measured text converted back to unadjusted units plus 6; height starts as
        // the label's height.
        _rect = new Rectangle(label.TextRect.Left, label.TextRect.Top,
          (int)(sizeF.Width / BaseGlobals.DpiFactor) + 6, label.TextRect.Height);

        int x = _rect.Left + label.XAdjust;
        int wid = _rect.Width;
        int hgt = _rect.Height;
        int y = _rect.Top + label.YAdjust;

        int screenWid = 240, screenHgt = 320;
        if (_owner != null)
        {
          // The owner's size is divided by zoom and DPI so it is in the same unadjusted units as
          // _rect.
          screenWid = (int)(_owner.Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
          screenHgt = (int)(_owner.Height / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
        }
        if (wid > screenWid - 10)
        {
          // Text too wide for the screen is wrapped: height becomes the text height times the
          // number of lines needed plus 5, and width becomes nearly the screen width. Example:
          // screen 240 and width 500 give 500 / 230 rounded up to 3 lines; with a 14-pixel line,
          // the popup is 47 high and 234 wide.
          hgt = (int)(sizeF.Height * Math.Ceiling((double)(wid / (double)(screenWid - 10)))) + 5;
          wid = screenWid - 6;
        }
        // If the popup would pass 6 from the right edge, it is centred horizontally; for example,
        // width 234 on a 240 screen gives x 3.
        x = _rect.X;
        if (x + wid > screenWid - 6)
          x = (screenWid - wid) / 2;
        // A popup taller than the label is moved up so its bottom matches the label's bottom, but
        // not above y 25. If it still runs off the screen, it sits 2 above the bottom, but not
        // above y 2. Example: label top 100, height 16 and popup height 47 give y = 100 - 31 = 69.
        if (y + hgt > _rect.Bottom + label.YAdjust)
        {
          y -= (y + hgt) - (_rect.Bottom + label.YAdjust);
          if (y < 25)
            y = 25;
          if (y + hgt > screenHgt)
          {
            y = screenHgt - hgt - 2;
            if (y < 2)
              y = 2;
          }
        }

        this._rect = new Rectangle(x, y, (int)(wid), hgt);
        // Bounds is set in adjusted pixels from the final position, while _rect keeps unadjusted
        // units for OnPaint.
        this.Bounds = BaseGlobals.MultiAdjust(new Rectangle(x, y, (int)(wid), hgt), true, true, label.UsedRefPt);

        _bitmap = new Bitmap(BaseGlobals.MultiAdjust(wid, true, true), BaseGlobals.MultiAdjust(hgt, true, true));
        _show = true;
        // Invalidating and then refreshing paints the popup at once rather than waiting for the
        // message loop.
        Invalidate(this.Bounds);
        Refresh();
        if (_timer != null)
        {
          _timer.Dispose();
          _timer = null;
        }
        // A new 2 s hide timer replaces any running one, so each show lasts 2 s from its own
        // start.
        _timer = new Timer(new TimerCallback(TimerExpired), null, 2000, Timeout.Infinite);
      }
    }

    //==============================================================================
    protected override void OnPaint(PaintEventArgs e)
    //==============================================================================
    {
      // The popup is rebuilt into _bitmap on each paint, and only the clip rectangle is copied to
      // the screen.
      if (_show)
      {
        Graphics gr = Graphics.FromImage((Image)_bitmap);
        gr.Clear(this.BackColor);
        Rectangle rect = new Rectangle(0, 0, _rect.Width, _rect.Height);
        BaseGlobals.DrawRectangle(gr, Color.Black, rect, false);

        StringFormat stringformat = new StringFormat();
        stringformat.Alignment = StringAlignment.Center;
        stringformat.LineAlignment = StringAlignment.Center;
        if (BaseGlobals.FullFramework)
          BaseGlobals.DrawString(gr, Text, Font, Color.Black, rect, stringformat, false);
        else
        {
          // Off the full framework, text wider than the box is word-wrapped by hand. Words split
          // on spaces and newlines are added to a line until the measured line exceeds the box
          // width less 4; that line is then drawn, and the overflowing word starts the next one.
          // Each line sits 3 pixels below the top plus one line height per earlier line.
          string tmp = Text;
          if ((gr.MeasureString(tmp, Font).Width / BaseGlobals.DpiFactor) > rect.Width)
          {
            SizeF sf = gr.MeasureString(tmp, Font);
            string[] tArr = tmp.Split(new char[] { ' ', '\n' });
            string tStr = "";
            int lineCnt = 0;
            for (int i = 0; i < tArr.Length; i++)
            {
              sf = gr.MeasureString(tStr + " " + tArr[i], Font);
              if (sf.Width / BaseGlobals.DpiFactor > rect.Width - 4)
              {
                Rectangle textRect = new Rectangle(rect.X, 3 + (int)(lineCnt * sf.Height + 0.5), rect.Width, (int)(sf.Height + 0.5));
                BaseGlobals.DrawString(gr, tStr, Font, Color.Black, textRect, stringformat, false);
                tStr = "";
                lineCnt++;
              }
              if (tStr.Length > 0)
                tStr += " ";
              tStr += tArr[i];
            }
            // The last partial line is drawn after the loop.
            if (tStr != "")
            {
              Rectangle textRect = new Rectangle(rect.X, 3 + (int)(lineCnt * sf.Height + 0.5), rect.Width, (int)(sf.Height + 0.5));
              BaseGlobals.DrawString(gr, tStr, Font, Color.Black, textRect, stringformat, false);
            }
          }
          else
          {
            BaseGlobals.DrawString(gr, tmp, Font, Color.Black, rect, stringformat, false);
          }
        }
        gr.Dispose();

        // The source rectangle is the clip rectangle itself, so the buffer and the control share
        // coordinates.
        e.Graphics.DrawImage((Image)_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
          e.ClipRectangle, GraphicsUnit.Pixel);
      }

      base.OnPaint(e);
    }

    //==============================================================================
    private void TimerExpired(object obj)
    //==============================================================================
    {
      // Runs on a thread-pool thread: it clears the flag here and hands the resize to the UI
      // thread through Invoke. If the control has been disposed, Invoke throws and the empty catch
      // drops the exception.
      if (_timer != null)
      {
        _timer.Dispose();
      }
      _timer = null;
      _show = false;
      try
      {
        this.Invoke(_updateDelegate);
      }
      catch
      {
      }
    }

    //==============================================================================
    private void PopupTimerExpired(object obj)
    //==============================================================================
    {
      // Fires 500 ms after a press that was not released and opens the popup on the UI thread;
      // failures of Invoke are dropped.
      if (_popupTimer != null)
        _popupTimer.Dispose();
      _popupTimer = null;
      try
      {
        this.Invoke(_showLabelDelegate);
      }
      catch
      {
      }
    }

    //==============================================================================
    private void UpdateHandler()
    //==============================================================================
    {
      // Zero bounds hide the popup, and Update processes the resulting paint straight away.
      Bounds = new Rectangle(0, 0, 0, 0);
      this.Update();
    }
  }
}
