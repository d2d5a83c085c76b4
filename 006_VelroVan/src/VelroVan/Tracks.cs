/*
 * Holds one drawn tracker marker (point, color, size, id) and fades it out over repeated calls.
 * Ellipse markers shift color toward a target beam color and shrink until that red value is
 * reached. Markers whose id is missing from the current id list get a start time, a fade color and
 * id -1, and are reported for removal after 15 seconds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using SSMCommon;
using TelreRio;    
using SSMXProtocol;

namespace VelroVan
{
    public class Tracks
    {
        public FPoint _point;
        public Color _color;
        public int _size;
        private Fade _fade;
        private DateTime _stamp;
        public int _id;
        public enum Fade
        {
            ellipse,
            tracks
        }

        public Tracks() 
        {
            _fade = Fade.tracks;
            _size = 3;
            _color = Color.Cyan;
        }

        /// <summary>
        /// Setting the type resets color to cyan and size to 16, or to 3 for tracks.
        /// </summary>
        public Fade TrackType
        {
            get { return _fade; }
            set
            {
                _fade = value;
                _color = Color.Cyan;
                _size = 16;
                if (_fade == Fade.tracks)
                    _size = 3;
            }
        }

        /// <summary>
        /// Only ellipse markers change. Each call adds 33 to red, subtracts 5 from green and 14
        /// from blue, each clamped at the target, and shrinks size by 2. Once red equals the target
        /// red, it returns true instead. Tracks always return false.
        /// </summary>
        public bool StepFade()
        {
            bool removed = false;
            if (_fade == Fade.ellipse)
            {
                if (_color.R != MatrixColors._BeamNoOyerlay.R)
                {
                    int r = _color.R + 33;
                    int g = _color.G - 5;
                    int b = _color.B - 14;
                    if (r > MatrixColors._BeamNoOyerlay.R) r = MatrixColors._BeamNoOyerlay.R;
                    if (g < MatrixColors._BeamNoOyerlay.G) g = MatrixColors._BeamNoOyerlay.G;
                    if (b < MatrixColors._BeamNoOyerlay.B) b = MatrixColors._BeamNoOyerlay.B;
                    _color = Color.FromArgb(r, g, b);
                    _size -= 2;
                }
                else
                    removed = true;
            }

            return removed;
        }

        /// <summary>
        /// With FullFramework false, a missing id is removed at once. Otherwise the first miss
        /// starts the 15-second clock, and setting _id to -1 keeps later id lists from matching
        /// this marker.
        /// </summary>
        public bool FadeTrackers(int [] ids)
        {
            bool removed = false;

            bool vanish = true;
            for (int i = 0; i < ids.Length; i++)
            {
                if (_id == ids[i])
                    vanish = false;
            }

            if (vanish)
            {
                if (BaseGlobals.FullFramework == false)
                    return (true);

                if (_stamp == DateTime.MinValue)
                {
                    _stamp = DateTime.Now;
                    _color = MatrixColors._TrackerInitialFade;
                    _id = -1;
                }
                else
                {
                    TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - _stamp.Ticks);
                    if (ts.TotalSeconds > 15.0)
                        removed = true;
                }
            }
            return removed;
        }
    }
}
