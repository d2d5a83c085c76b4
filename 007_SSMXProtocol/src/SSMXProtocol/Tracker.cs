/*
 * Holds a tracked object's point path, lane and rectangle size, and derives drawing shapes from
 * them. Setting Points rebuilds the perimeter: one quadrilateral per pair of neighbouring points,
 * its width taken from the current sensor's lane, plus a square marker box at each point.
 * PointsNoPerimeter sets the points without that step. The perimeter getters hand out new arrays,
 * and FindCorners turns the last point, length, width and angle into a rotated rectangle.
 */
using System;
using System.Collections;
using LorvoRa;
using System.Drawing;

namespace SSMXProtocol
{
    public class Tracker
    {
        public static int TRACKER_SIZE_PIXELS = 16;
        public static int TRACKER_WIDTH_IN_FEET = 8;

        private int _id;
        private LorvoRa.FPoint[] _point;    
        private int _lane;
        private ArrayList _perimeterPolygons;
        private ArrayList _perimeterEllipses;

        private float _width;
        private float _length;
        private float _angle;


        public Tracker(int numPoints)
        {
            _point = new FPoint[numPoints];
            _perimeterPolygons = new ArrayList();
            _perimeterEllipses = new ArrayList();
        }

        public Tracker()
        {
            _point = new FPoint[1];
            _perimeterPolygons = new ArrayList();
            _perimeterEllipses = new ArrayList();
        }

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public int Lane
        {
            get { return _lane; }
            set { _lane = value; }
        }

        public FPoint Location
        {
            // Location is the last element of the point array, so the array must hold at least one
            // point.
            get { return _point[_point.Length - 1]; }
            set { _point[_point.Length - 1] = value; }
        }

        public float Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public float Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public float Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        public FPoint[] Points
        {
            get { return _point; }
            set 
            { 
                _point = value;
                // Needs SSXDriver.CurrentSensor, since AdjustPerimeter reads its lanes.
                AdjustPerimeter();
            }
        }

        public FPoint[] PointsNoPerimeter
        {
            get { return _point; }
            set 
            { 
                _point = value;
            }
        }

        public Rectangle[] PerimeterEllipses
        {
            get 
            {
                // Returns a new array, so callers cannot change the stored list.
                Rectangle[] result = new Rectangle[_perimeterEllipses.Count];

                for (int i = 0; i < _perimeterEllipses.Count; i++)
                {
                    Rectangle temp = (Rectangle)_perimeterEllipses[i];
                    result[i] = new Rectangle(temp.X, temp.Y, temp.Width, temp.Height);
                }

                return result;
            }
        }

        public Polygon[] PerimeterPolygons
        {
            get 
            {
                Polygon[] result = new Polygon[_perimeterPolygons.Count];

                for (int i = 0; i < _perimeterPolygons.Count; i++)
                {
                    // Each entry is a new Polygon made from the stored polygon's FPoints.
                    result[i] = new Polygon(((Polygon)_perimeterPolygons[i]).FPoints);
                }

                return result;
            }
        }

        private bool AdjustPerimeter()
        {
            // Both lists are cleared first, so each call replaces the previous shapes. n points
            // give n-1 polygons and n boxes; e.g. 3 points give 2 and 3, and a single point gives
            // none.
            _perimeterPolygons.Clear();
            _perimeterEllipses.Clear();

            for (int i = 0; i < _point.Length - 1; i++)
            {
                FPoint point1 = _point[i];
                FPoint point2 = _point[i + 1];
                Line commonPath = new Line(point1, point2);
                Line perpLineA, perpLineB;

                // Half the lane's MinLaneWidthInFeet is used on each side of the path; a lane
                // index past the end of the sensor's lane list uses 6.0 instead.
                if (this.Lane < SSXDriver.CurrentSensor.Lanes.Count)
                {
                    perpLineA = commonPath.GetPointAPerpLine(SSXDriver.CurrentSensor.Lanes[this.Lane].MinLaneWidthInFeet * 0.5f);
                    perpLineB = commonPath.GetPointBPerpLine(SSXDriver.CurrentSensor.Lanes[this.Lane].MinLaneWidthInFeet * 0.5f);
                }
                else
                {
                    perpLineA = commonPath.GetPointAPerpLine(6.0);
                    perpLineB = commonPath.GetPointBPerpLine(6.0);
                }

                // Orders the ends of both perpendicular lines so the quad A.A, A.B, B.B, B.A is
                // built in a consistent direction for each segment.
                NormalizeLinePoints(commonPath, ref perpLineA, ref perpLineB);
                _perimeterPolygons.Add(new Polygon(new FPoint[] { perpLineA.PointA, perpLineA.PointB, perpLineB.PointB, perpLineB.PointA }));
                // Boxes are TRACKER_SIZE_PIXELS square, with their top-left corner at the point;
                // the extra box at the second-to-last index covers the last point.
                _perimeterEllipses.Add(new Rectangle(_point[i].Point.X, _point[i].Point.Y, TRACKER_SIZE_PIXELS, TRACKER_SIZE_PIXELS));
                if (i == _point.Length - 2)
                {
                    _perimeterEllipses.Add(new Rectangle(_point[i + 1].Point.X, _point[i + 1].Point.Y, TRACKER_SIZE_PIXELS, TRACKER_SIZE_PIXELS));
                }
            }

            return true;
        }

        public Tracker Copy()
        {
            // Coordinates are copied into new FPoints, and Lane is set before Points so that
            // AdjustPerimeter uses the copied lane.
            Tracker copy = new Tracker(_point.Length);
            FPoint[] points = new FPoint[_point.Length];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new FPoint(_point[i].X, _point[i].Y);
            }

            copy.ID = _id;
            copy.Lane = _lane;
            copy.Points = points;
            copy.Width = _width;
            copy.Length = _length;
            copy.Angle = _angle;

            return copy;
        }

        private void NormalizeLinePoints(Line commonPath, ref Line perpLineA, ref Line perpLineB)
        {
            // For paths heading toward larger X, each perpendicular line is ordered from smaller
            // to larger Y; toward smaller X, from larger to smaller Y.
            if (commonPath.PointA.X < commonPath.PointB.X)
            {
                if (perpLineA.PointA.Y > perpLineA.PointB.Y)
                {
                    perpLineA = new Line(perpLineA.PointB, perpLineA.PointA);
                }

                if (perpLineB.PointA.Y > perpLineB.PointB.Y)
                {
                    perpLineB = new Line(perpLineB.PointB, perpLineB.PointA);
                }
            }
            else if (commonPath.PointA.X > commonPath.PointB.X)
            {
                if (perpLineA.PointA.Y < perpLineA.PointB.Y)
                {
                    perpLineA = new Line(perpLineA.PointB, perpLineA.PointA);
                }

                if (perpLineB.PointA.Y < perpLineB.PointB.Y)
                {
                    perpLineB = new Line(perpLineB.PointB, perpLineB.PointA);
                }
            }
            else if (commonPath.PointA.X == commonPath.PointB.X)
            {
                // Vertical paths are ordered by X instead: ascending when PointA.Y > PointB.Y,
                // otherwise descending.
                if (commonPath.PointA.Y > commonPath.PointB.Y)
                {
                    if (perpLineA.PointA.X > perpLineA.PointB.X)
                    {
                        perpLineA = new Line(perpLineA.PointB, perpLineA.PointA);
                    }

                    if (perpLineB.PointA.X > perpLineB.PointB.X)
                    {
                        perpLineB = new Line(perpLineB.PointB, perpLineB.PointA);
                    }
                }
                else
                {
                    if (perpLineA.PointA.X < perpLineA.PointB.X)
                    {
                        perpLineA = new Line(perpLineA.PointB, perpLineA.PointA);
                    }

                    if (perpLineB.PointA.X < perpLineB.PointB.X)
                    {
                        perpLineB = new Line(perpLineB.PointB, perpLineB.PointA);
                    }
                }
            }
        }

        public FPoint[] FindCorners()
        {
            FPoint[] result = new FPoint[4];

            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new FPoint();
            }

            double A, B, cosA, cosB;

            // The rectangle is centred on the last point, with length along the angle (in radians)
            // and width perpendicular to it; cosB holds the sine.
            A = _point[_point.Length - 1].X;
            B = _point[_point.Length - 1].Y;
            cosA = Math.Cos(_angle);
            cosB = Math.Sin(_angle);

            // Corners go +length/+width, -length/+width, -length/-width, +length/-width; e.g.
            // centre (10,10), angle 0, length 4 and width 2 give (12,11), (8,11), (8,9), (12,9).
            result[0].X = A + (_length / 2) * cosA - (_width / 2) * cosB;
            result[0].Y = B + (_width / 2) * cosA + (_length / 2) * cosB;

            result[1].X = A - (_length / 2) * cosA - (_width / 2) * cosB;
            result[1].Y = B + (_width / 2) * cosA - (_length / 2) * cosB;

            result[2].X = A - (_length / 2) * cosA + (_width / 2) * cosB;
            result[2].Y = B - (_width / 2) * cosA - (_length / 2) * cosB;

            result[3].X = A + (_length / 2) * cosA + (_width / 2) * cosB;
            result[3].Y = B - (_width / 2) * cosA + (_length / 2) * cosB;

            return result;
        }
    }
}
