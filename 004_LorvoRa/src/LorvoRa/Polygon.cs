using System;
using System.Collections;
using System.Drawing;

namespace LorvoRa
{
	/// <summary>
	/// A closed polygon made of FPoints; side i runs from point i to point i+1 and the
	/// last side closes the polygon back to the first point.  Two points make a single side.
	/// Top is the largest Y and Bottom the smallest Y (sensor coordinates).
	/// </summary>
	public class Polygon
	{
		private FPoint[] _fpoints;

		// two points closer than this are taken as the same point
		private const double TOLERANCE = 0.001;

		public Polygon(FPoint[] points)
		{
			// The caller's array is kept, not copied, so later changes to it change this polygon.
			_fpoints = points;
		} // end of Polygon()

		public FPoint[] FPoints
		{
			get
			{
				return _fpoints;
			}

			set
			{
				_fpoints = value;
			}
		}

		public Point[] Points
		{
			get
			{
				Point[] points = new Point[_fpoints.Length];
				for (int i = 0; i < _fpoints.Length; i++)
				{
					points[i] = _fpoints[i].Point;
				}
				return points;
			}

			set
			{
				FPoint[] fpoints = new FPoint[value.Length];
				for (int i = 0; i < value.Length; i++)
				{
					fpoints[i] = new FPoint(value[i].X, value[i].Y);
				}
				_fpoints = fpoints;
			}
		}

		public int NumSides
		{
			get
			{
				if (_fpoints.Length > 2)
				{
					return _fpoints.Length;
				}
				// Two points give one side; counting two would repeat the same segment.
				if (_fpoints.Length == 2)
				{
					return 1;
				}
				return 0;
			}
		}

		public Line[] Sides
		{
			get
			{
				Line[] sides = new Line[NumSides];
				for (int i = 0; i < sides.Length; i++)
				{
					sides[i] = new Line(_fpoints[i], _fpoints[(i + 1) % _fpoints.Length]);
				}
				return sides;
			}
		}

		public double Left
		{
			get
			{
				// This needs at least one point; an empty array throws.
				double left = _fpoints[0].X;
				for (int i = 1; i < _fpoints.Length; i++)
				{
					if (_fpoints[i].X < left)
						left = _fpoints[i].X;
				}
				return left;
			}
		}

		public double Right
		{
			get
			{
				double right = _fpoints[0].X;
				for (int i = 1; i < _fpoints.Length; i++)
				{
					if (_fpoints[i].X > right)
						right = _fpoints[i].X;
				}
				return right;
			}
		}

		public double Top
		{
			get
			{
				double top = _fpoints[0].Y;
				for (int i = 1; i < _fpoints.Length; i++)
				{
					if (_fpoints[i].Y > top)
						top = _fpoints[i].Y;
				}
				return top;
			}
		}

		public double Bottom
		{
			get
			{
				double bottom = _fpoints[0].Y;
				for (int i = 1; i < _fpoints.Length; i++)
				{
					if (_fpoints[i].Y < bottom)
						bottom = _fpoints[i].Y;
				}
				return bottom;
			}
		}

		/// <summary>
		/// Contains()
		/// A point on a side counts as inside.  Otherwise a ray is cast from the point 
		/// towards +X and the sides it crosses are counted: an odd count is inside.
		/// </summary>
		public bool Contains(FPoint pt)
		{
			// Boundary points are settled here because the ray count can go either way on a side.
			Line[] sides = Sides;
			for (int i = 0; i < sides.Length; i++)
			{
				if (OnSide(sides[i], pt))
				{
					return true;
				}
			}

			bool inside = false;
			// j trails i, so each pair walks one side, and the first pair is the closing side from
			// the last point back to the first.
			for (int i = 0, j = _fpoints.Length - 1; i < _fpoints.Length; j = i++)
			{
				FPoint a = _fpoints[i];
				FPoint b = _fpoints[j];
				// A side counts only when exactly one end is strictly above pt.Y, so a corner on
				// the ray counts once and horizontal sides are skipped, and the division below
				// never divides by zero.
				if ((a.Y > pt.Y) != (b.Y > pt.Y))
				{
					// This is the X where the side crosses the ray's height; for a=(0,0), b=(4,4)
					// and pt.Y=1 it is 1.
					double x = a.X + ((pt.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y));
					if (pt.X < x)
					{
						inside = !inside;
					}
				}
			}
			return inside;
		} // end of Contains()

		public bool Contains(Point pt)
		{
			return Contains(new FPoint(pt.X, pt.Y));
		} // end of Contains(Point)

		/// <summary>
		/// Contains(line)
		/// Both ends must be inside and the line may not cross a side on its way, 
		/// touching a side or a corner is still inside.
		/// </summary>
		public bool Contains(Line line)
		{
			if ((Contains(line.PointA) == false) || (Contains(line.PointB) == false))
			{
				return false;
			}

			Line[] sides = Sides;
			for (int i = 0; i < sides.Length; i++)
			{
				FPoint p = new FPoint(0.0, 0.0);
				if (sides[i].Intersection(line, ref p, true))
				{
					// A meeting at an end of the line or at a corner is a touch, not a crossing.
					if (!SamePoint(p, line.PointA) && !SamePoint(p, line.PointB) &&
						!SamePoint(p, sides[i].PointA) && !SamePoint(p, sides[i].PointB))
					{
						return false;
					}
				}
			}
			return true;
		} // end of Contains(line)

		/// <summary>
		/// Contains(polygon)
		/// Every side of the other polygon must be inside this one
		/// </summary>
		public bool Contains(Polygon polygon)
		{
			Line[] sides = polygon.Sides;
			for (int i = 0; i < sides.Length; i++)
			{
				if (Contains(sides[i]) == false)
				{
					return false;
				}
			}
			return true;
		} // end of Contains(polygon)

		/// <summary>
		/// Intersection()
		/// Finds where the line meets the sides of the polygon (within the endpoints of both).
		/// A corner met by two sides is returned once.
		/// </summary>
		/// <param name="line">the line to test</param>
		/// <param name="points">the points where the line meets the sides</param>
		/// <returns>the number of points found</returns>
		public int Intersection(Line line, ref FPoint[] points)
		{
			ArrayList found = new ArrayList();
			Line[] sides = Sides;
			for (int i = 0; i < sides.Length; i++)
			{
				FPoint p = new FPoint(0.0, 0.0);
				if (sides[i].Intersection(line, ref p, true))
				{
					bool known = false;
					for (int j = 0; j < found.Count; j++)
					{
						if (SamePoint((FPoint)found[j], p))
						{
							known = true;
						}
					}
					if (known == false)
					{
						found.Add(p);
					}
				}
			}
			points = (FPoint[])found.ToArray(typeof(FPoint));
			return points.Length;
		} // end of Intersection()

		/// <summary>
		/// Intersects()
		/// True when the line meets a side or lies inside the polygon
		/// </summary>
		public bool Intersects(Line line)
		{
			FPoint[] points = new FPoint[0];
			if (Intersection(line, ref points) > 0)
			{
				return true;
			}
			// A line wholly inside meets no side, so Intersection alone would miss it.
			return Contains(line);
		} // end of Intersects()

		/// <summary>
		/// IntersectsWith()
		/// True when a side of this polygon meets a side of the other one.  A polygon lying 
		/// wholly inside the other one does not intersect it (test that with Contains).
		/// </summary>
		public bool IntersectsWith(Polygon polygon)
		{
			Line[] sides = Sides;
			Line[] otherSides = polygon.Sides;
			for (int i = 0; i < sides.Length; i++)
			{
				for (int j = 0; j < otherSides.Length; j++)
				{
					if (sides[i].IntersectsWith(otherSides[j]))
					{
						return true;
					}
				}
			}
			return false;
		} // end of IntersectsWith()

		private static bool SamePoint(FPoint a, FPoint b)
		{
			return (Math.Abs(a.X - b.X) < TOLERANCE) && (Math.Abs(a.Y - b.Y) < TOLERANCE);
		}

		// is the point on the side, between its two endpoints
		private static bool OnSide(Line side, FPoint pt)
		{
			FPoint a = side.PointA;
			FPoint b = side.PointB;
			double cross = ((b.X - a.X) * (pt.Y - a.Y)) - ((b.Y - a.Y) * (pt.X - a.X));
			// The cross product is the side length times the distance from its line, so scaling
			// keeps the allowed distance near TOLERANCE; a side of 10 allows a cross of 0.01.
			if (Math.Abs(cross) > TOLERANCE * Math.Max(side.FLength, 1.0))
			{
				return false;
			}
			return (pt.X >= Math.Min(a.X, b.X) - TOLERANCE) && (pt.X <= Math.Max(a.X, b.X) + TOLERANCE) &&
				(pt.Y >= Math.Min(a.Y, b.Y) - TOLERANCE) && (pt.Y <= Math.Max(a.Y, b.Y) + TOLERANCE);
		}
	} // end of class Polygon
} // end of namespace LorvoRa
