using System;
using System.Collections.Generic;
using LorvoRa;

namespace SSMXProtocol
{
    /// <summary>
    /// A sensor zone: polygon, state, delay, extend and two distance calibration points. The
    /// measurement point getters return the stored instance, so setting its X or Y changes the
    /// zone; ZoneConfigGetMsg relies on that.
    /// </summary>
    public class Zone
    {

        /// <summary>
        /// Only two values exist; every other name is an alias of DISABLED (0) or ENABLED (1), so
        /// NotCounting equals Counting. A raw byte other than 0 or 1 cast to this type matches no
        /// name.
        /// </summary>
        public enum ZoneState
        {
            DISABLED,
            ENABLED,
            disabled = DISABLED,
            UNASSIGNED = DISABLED,
            // the names callers give the states
            Deactivated = DISABLED,
            NoCount = DISABLED,
            unassigned = DISABLED,
            Unconfigured = DISABLED,
            NotConfigured = DISABLED,
            Hidden = DISABLED,
            Absent = DISABLED,
            Disabled = DISABLED,
            Nonexistent = DISABLED,
            offOff = DISABLED,
            CutOut = DISABLED,
            ZS_DISABLED = DISABLED,
            NotCounting = ENABLED,
            Counting = ENABLED,
            Normal = ENABLED,
            onOff = ENABLED
        }

        private const int COUNTING_ZONE_WIDTH = 2;
        private const int NON_COUNTING_ZONE_WIDTH = 20;
        private int _id;
        private Zone.ZoneState _state;
        private float _delay;
        private float _extend;
        private FPoint[] _polygon;
        private FPoint _measurementPt1;
        private FPoint _measurementPt2;
        public Zone()
        {
            _polygon = new FPoint[0];
            // (-1, -1) marks a measurement point that is not set; ZoneConfigGetMsg maps all-zero
            // and 1023 readings to the same mark.
            _measurementPt1 = new FPoint(-1, -1);
            _measurementPt2 = new FPoint(-1, -1);
            _state = ZoneState.DISABLED;
            _delay = 0;
            _extend = 0;
        }
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        public Zone.ZoneState State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Get and set the array of points that defines the zone
        /// </summary>
        public FPoint[] Polygon
        {
            // Returns new points in a new array, so changing the result leaves the zone as it is.
            get
            {
                FPoint[] pts = new FPoint[_polygon.Length];
                for (int i = 0; i < pts.Length; i++)
                {
                    pts[i] = new FPoint(_polygon[i].X, _polygon[i].Y);
                }
                return pts;
            }
            set
            {
                // A null value throws. Each point is copied, so the caller's array and points stay
                // separate from the zone.
                _polygon = new FPoint[value.Length];
                for (int i = 0; i < _polygon.Length; i++)
                {
                    _polygon[i] = new FPoint(value[i].X, value[i].Y);
                }
            }
        }

        public int Width
        {
            get { return 0; }
        }

        /// <summary>
        /// The left side of the bounding rectangle of the polygon
        /// </summary>
        public double Left
        {
            get
            {
                // Each bound builds a new Polygon from the stored points on every read.
                return (new Polygon(_polygon)).Left;
            }
        }

        /// <summary>
        /// The top side of the bounding rectangle of the polygon
        /// </summary>
        public double Top
        {
            get
            {
                return (new Polygon(_polygon)).Top;
            }
        }

        /// <summary>
        ///  The right side of the bounding rectangle of the polygon
        /// </summary>
        public double Right
        {
            get
            {
                return (new Polygon(_polygon)).Right;
            }
        }

        public double Bottom
        {
            get
            {
                return (new Polygon(_polygon)).Bottom;
            }
        }
        /// <summary>
        /// one point of the distance measurement calibration
        /// </summary>
        public FPoint MeasurementPoint1
        {
            get { return _measurementPt1; }
            set { _measurementPt1 = new FPoint(value.X, value.Y); }
        }
        /// <summary>
        /// second point of the distance measurement calibration
        /// </summary>
        public FPoint MeasurementPoint2
        {
            get { return _measurementPt2; }
            set { _measurementPt2 = new FPoint(value.X, value.Y); }
        }

        /// <summary>
        /// Get and set the zone extend value (feet)
        /// </summary>
        public float Extend
        {
            get { return _extend; }
            set { _extend = value; }
        }
        /// <summary>
        /// Gets and sets the zone delay value (seconds)
        /// </summary>
        public float Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        /// <summary>
        /// Whether the zone is a counting type or not. Counting zones must have at least one side (FLength) that is
        /// below 2.53
        /// </summary>
        public bool IsCounting
        {
            get
            {
                // When Sides is null the zone is not counting. One side under 2.53 is enough: a 10
                // by 2 rectangle counts.
                Polygon p = new Polygon(this.Polygon);
                if (p.Sides != null)
                {
                    foreach (Line l in p.Sides)
                    {
                        if (l.FLength < 2.53)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// This method is for Unit Tests.  It compares two zones taking care of small rounding errors in floats
        /// </summary>
        /// <param name="compare"></param>
        /// <returns></returns>
        public bool CompareTo(Zone compare)
        {
            // Throws when compare is null. ID, state, extend, delay and measurement points must
            // match exactly; polygon coordinates may differ by up to 0.5 each.
            if (this._id != compare.ID || this._state != compare.State || compare.Polygon.Length != this._polygon.Length || this._extend != compare.Extend || this._delay != compare.Delay)
                return false;
            for (int i = 0; i < this._polygon.Length; i++)
            {
                if ((Math.Abs(this._polygon[i].X - compare.Polygon[i].X) > 0.5) || (Math.Abs(this._polygon[i].Y - compare.Polygon[i].Y) > 0.5))
                    return false;
            }
            if (this._measurementPt1.X != compare.MeasurementPoint1.X || this._measurementPt1.Y != compare.MeasurementPoint1.Y || this._measurementPt2.X != compare.MeasurementPoint2.X || this._measurementPt2.Y != compare.MeasurementPoint2.Y)
                return false;
            return true;
        }

        /// <summary>
        /// Creates an exact copy of the current zone
        /// </summary>
        public Zone Copy()
        {
            Zone ret = new Zone();
            ret.ID        = this._id;
            ret.Delay     = this._delay;
            ret.Extend    = this._extend;
            FPoint[] copyPoints = new FPoint[this._polygon.Length];
            for (int i = 0; i < this._polygon.Length; i++)
            {
                copyPoints[i] = new FPoint(this._polygon[i].X, this._polygon[i].Y);
            }
            // The Polygon and measurement point setters copy again, so the new zone shares no
            // FPoint with this one.
            ret.Polygon = copyPoints;
            ret.State     = this._state;
            ret.MeasurementPoint1 = this.MeasurementPoint1;
            ret.MeasurementPoint2 = this.MeasurementPoint2;
            return ret;
        }

        /// <summary>
        /// Returns up to two pairs [previous side, side] around sides whose Length is under 2.53
        /// (IsCounting tests FLength). Side 0's previous side is the last one. Each side is claimed
        /// at most once.
        /// </summary>
        public List<int[]> GetNodeIndices()
        {
            List<int[]> indexList = new List<int[]>();
            int numDetected = 0;
            Polygon p = new Polygon(this.Polygon);
            bool[] checkedSide = new bool[p.NumSides];
            for (int j = 0; j < p.NumSides; j++)
            {
                checkedSide[j] = false;
            }
            for (int i = 0; i < p.NumSides; i++)
            {
                if (p.Sides[i].Length < 2.53)
                {
                    int[] nodes = new int[2];
                    //see whether it connects to the preceding line
                    if (i - 1 >= 0)
                    {
                        // A short side whose previous side is already claimed is skipped, even if
                        // it is unclaimed itself.
                        if (checkedSide[i - 1])
                            continue;
                        nodes[0] = i - 1;
                        checkedSide[i - 1] = true;
                    }
                    else
                    {
                        if (checkedSide[p.NumSides - 1])
                            continue;
                        nodes[0] = p.NumSides - 1;
                        checkedSide[p.NumSides - 1] = true;
                    }
                    if (!checkedSide[i])
                    {
                        nodes[1] = i;
                        checkedSide[i] = true;
                        indexList.Add(nodes);
                        numDetected++;
                        if (numDetected >= 2) //stop searching
                            break;
                    }
                }
            }

            //calculate the line corresponding to this node
            if (indexList.Count == 1)
            {
                // With one pair found, the opposite pair is derived for four sides: [0,1] gives
                // index2 3 and pair [2,3]; [2,3] gives [0,1]; [3,0] gives [1,2].
                int index2 = (indexList[0][1] + 2) % 4;
                int[] nodes2 = new int[2];
                nodes2[1] = index2;
                if (index2 - 1 >= 0)
                {
                    nodes2[0] = index2 - 1;
                    checkedSide[index2 - 1] = true;
                }
                else
                {
                    nodes2[0] = p.NumSides - 1;
                    checkedSide[p.NumSides - 1] = true;
                }
                indexList.Add(nodes2);
            }
            return indexList;
        }


    }

}
