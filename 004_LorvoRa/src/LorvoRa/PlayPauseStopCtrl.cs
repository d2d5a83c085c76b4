/*
 * A three-segment play/pause/stop strip drawn as an embedded icon over per-segment background
 * colours, with exactly one segment showing its selected colour (green, yellow or red) at any
 * time. Pressing an unselected segment turns it blue. Releasing over a segment that is still blue
 * commits it as the new selection and raises PlayPauseStopClicked with 0, 1 or 2. Any other
 * release clears the blue. Play, Pause and Stop set the same states from code without raising the
 * event.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace LorvoRa
{
    public class PlayPauseStopCtrl : Control
    {
        /// <summary>
        /// The argument is 0 for play, 1 for pause and 2 for stop, matching the branches in
        /// PlayPauseStopMouseUp.
        /// </summary>
        public delegate void PlayPauseStopSelected(int result);
        public event PlayPauseStopSelected PlayPauseStopClicked;

        /// <summary>
        /// One icon holds the glyphs for all three segments and is drawn over the coloured
        /// rectangles.
        /// </summary>
        Icon _icon;
        /// <summary>
        /// Each segment is none, blue while pressed, or its own selected colour (play green, pause
        /// yellow, stop red).
        /// </summary>
        Highlight _play;
        Highlight _pause;
        Highlight _stop;

        public PlayPauseStopCtrl()
        {
            System.IO.Stream stream;
            Assembly assembly;
            assembly = Assembly.GetExecutingAssembly();
            // The resource name must match the embedded resource's full name, namespace and folder
            // included.
            stream = assembly.GetManifestResourceStream("LorvoRa.graphics.playPauseStop.ico");
            _icon = new Icon(stream);

            MouseDown += new MouseEventHandler(PlayPauseStopMouseDown);
            MouseUp += new MouseEventHandler(PlayPauseStopMouseUp);
            // The control starts in the play state.
            _play = Highlight.green;
            _pause = Highlight.none;
            _stop = Highlight.none;

            // The nominal 42 by 13 size is scaled by MultiAdjust, the same scaling used by the
            // mouse hit zones.
            Size = new Size(BaseGlobals.MultiAdjust(42), BaseGlobals.MultiAdjust(13));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color bkColor = BackColor;
            Color red = Color.Red;
            Color blue = Color.Aqua;
            Color green = Color.FromArgb(0, 255, 0);
            Color yellow = Color.FromArgb(255, 255, 0);

            Color darkRed = Color.FromArgb(255, 0, 0);

            // Segments are filled at x 0, 15 and 30, with widths 13, 13 and 12: selected colour
            // first, blue when pressed, otherwise the control's back colour.
            if (_play == Highlight.green)
            {
                BaseGlobals.FillRectangle(e.Graphics, green, 0, 0, 13, 13, false);
            }
            else if (_play == Highlight.blue)
            {
                BaseGlobals.FillRectangle(e.Graphics, blue, 0, 0, 13, 13, false);
            }
            else
            {
                BaseGlobals.FillRectangle(e.Graphics, bkColor, 0, 0, 13, 13, false);
            }
            if (_pause == Highlight.yellow)
            {
                BaseGlobals.FillRectangle(e.Graphics, yellow, 15, 0, 13, 13, false);
            }
            else if (_pause == Highlight.blue)
            {
                BaseGlobals.FillRectangle(e.Graphics, blue, 15, 0, 13, 13, false);
            }
            else
            {
                BaseGlobals.FillRectangle(e.Graphics, bkColor, 15, 0, 13, 13, false);
            }
            if (_stop == Highlight.red)
            {
                BaseGlobals.FillRectangle(e.Graphics, red, 30, 0, 12, 13, false);
            }
            else if (_stop == Highlight.blue)
            {
                BaseGlobals.FillRectangle(e.Graphics, blue, 30, 0, 12, 13, false);
            }
            else
            {
                BaseGlobals.FillRectangle(e.Graphics, bkColor, 30, 0, 12, 13, false);
            }
            // The icon is drawn last so its glyphs sit on top of the coloured fills.
            BaseGlobals.DrawIcon(e.Graphics, _icon, 0, 0);
        }

        private void PlayPauseStopMouseDown(object sender, MouseEventArgs e)
        {
            // Hit zones are x ≤ MultiAdjust(13) for play, MultiAdjust(14) to MultiAdjust(28) for
            // pause, and ≥ MultiAdjust(29) for stop. Pressing the segment that is already selected
            // changes nothing.
            if (e.X <= BaseGlobals.MultiAdjust(13) && _play != Highlight.green)
            {
                _play = Highlight.blue;
            }
            else if (e.X >= BaseGlobals.MultiAdjust(14) && e.X <= BaseGlobals.MultiAdjust(28) && _pause != Highlight.yellow)
            {
                _pause = Highlight.blue;
            }
            else if (e.X >= BaseGlobals.MultiAdjust(29) && _stop != Highlight.red)
            {
                _stop = Highlight.blue;
            }
            else
            {
                // Nothing changed, so the repaint is skipped.
                return;
            }
            Invalidate();
        }

        private void PlayPauseStopMouseUp(object sender, MouseEventArgs e)
        {
            // A commit happens only when the release lands on a segment that is blue, meaning the
            // press started there. For example, press on play and release over stop: stop is not
            // blue, so nothing is raised, and the cleanup below clears play's blue.
            if (e.X <= BaseGlobals.MultiAdjust(13))
            {
                if (_play == Highlight.blue)
                {
                    // All three states are set before the event fires, so handlers already see the
                    // new selection.
                    _play = Highlight.green;
                    _pause = Highlight.none;
                    _stop = Highlight.none;
                    if (PlayPauseStopClicked != null)
                    {
                        PlayPauseStopClicked(0);
                    }
                }
                else if (_play != Highlight.green)
                {
                    _play = Highlight.none;
                }
            }
            else if (e.X >= BaseGlobals.MultiAdjust(14) && e.X <= BaseGlobals.MultiAdjust(28))
            {
                if (_pause == Highlight.blue)
                {
                    _play = Highlight.none;
                    _pause = Highlight.yellow;
                    _stop = Highlight.none;
                    if (PlayPauseStopClicked != null)
                    {
                        PlayPauseStopClicked(1);
                    }
                }
                else if (_pause != Highlight.yellow)
                {
                    _pause = Highlight.none;
                }
            }
            else if (e.X >= BaseGlobals.MultiAdjust(29))
            {
                if (_stop == Highlight.blue)
                {
                    _play = Highlight.none;
                    _pause = Highlight.none;
                    _stop = Highlight.red;
                    if (PlayPauseStopClicked != null)
                    {
                        PlayPauseStopClicked(2);
                    }
                }
                else if (_stop != Highlight.red)
                {
                    _stop = Highlight.none;
                }
            }
            // This clears any blue left over from a press released over a different segment.
            if (_play == Highlight.blue)
            {
                _play = Highlight.none;
            }
            if(_pause == Highlight.blue)
            {
                _pause = Highlight.none;
            }
            if(_stop == Highlight.blue)
            {
                _stop = Highlight.none;
            }
            this.Invalidate();
        }

        /// <summary>
        /// Refresh repaints at once; unlike a click, no PlayPauseStopClicked event is raised.
        /// </summary>
        public void Play()
        {
            _play = Highlight.green;
            _pause = Highlight.none;
            _stop = Highlight.none;
            this.Refresh();
        }

        public void Pause()
        {
            _play = Highlight.none;
            _pause = Highlight.yellow;
            _stop = Highlight.none;
            this.Refresh();
        }

        public void Stop()
        {
            _play = Highlight.none;
            _pause = Highlight.none;
            _stop = Highlight.red;
            this.Refresh();
        }
    }
}
