using System;
using System.Drawing;

namespace LorvoRa
{
	/// <summary>
	/// Summary description for Line.
	/// </summary>

	public class Line
	{
		private FPoint _ptA;
		private FPoint _ptB;

		public Line(FPoint A, FPoint B)
		{
			_ptA = A;
			_ptB = B;
		} // end of Line()

		public FPoint PointA
		{   
			get
			{   
				return _ptA;
			} // end of get
      
			set
			{
				_ptA = value;
			} // end of set
		}

		public FPoint PointB
		{   
			get
			{   
				return _ptB;
			} // end of get
      
			set
			{
				_ptB = value;
			} // end of set
		}

		public double FSlope
		{
			get
			{
				// A vertical line divides by zero, which gives infinity rather than an exception.
				// Identical endpoints give NaN.
				return ((this._ptA.FY - this._ptB.FY) / (this._ptA.FX - this._ptB.FX));
			}
		}

		public double FY_Intercept
		{
			get
			{
				// This value has no meaning for a vertical line, where FSlope is infinite.
				return (this._ptA.FY - (this.FSlope * this._ptA.FX));
			}
		}

		public double FLength
		{
			get
			{
				double dx = this._ptA.FX - this._ptB.FX;
				if (dx < 0)
				{
					dx = -dx;
				}
				dx = dx * dx;

				double dy = this._ptA.FY - this._ptB.FY;
				if (dy < 0)
				{
					dy = -dy;
				}
				dy = dy * dy;
				return (double)Math.Sqrt(dx + dy);
			}
		}

		public FPoint Midpoint
		{
			get
			{
				double x = PointB.FX;
				double y = PointB.FY;
				// Shallow lines halve X and take Y from the line equation; steep lines halve Y and
				// take X from it. Example: A(0,0), B(4,2) has slope 0.5, giving X 2 and Y 1.
				if (this.FSlope == 0.0)
				{
					x = (PointB.FX - PointA.FX) / 2.0;
					return new FPoint(PointA.FX + x, y);
				}
				else if (Double.IsInfinity(this.FSlope))
				{
					y = (PointB.FY - PointA.FY) / 2.0;
					return new FPoint(x, PointA.FY + y);
				}
				else
				{
					if ((this.FSlope > -1.0) && (this.FSlope < 1.0))
					{
						double X = (PointB.FX - PointA.FX) / 2.0;
						x = PointA.FX + X;
						y = (x * this.FSlope) + this.FY_Intercept;
						return new FPoint(x,y);
					}
					else
					{
						double Y = (PointB.FY - PointA.FY) / 2.0;
						y = PointA.FY + Y;
						x = (y - this.FY_Intercept) / this.FSlope;
						return new FPoint(x,y);
					}
				}
			}
		} // end of property Midpoint

		public double Slope
		{
			get
			{
				int temp = 0;
				
				double tempdouble = this.FSlope;
				if (Double.IsInfinity(tempdouble))
				{
					return tempdouble;
				}
				else
				{
					// Rounds to three decimals, half away from zero. Example: 2/3 becomes 667.17,
					// which truncates to 667 and returns 0.667. Infinity is passed through
					// unrounded.
					if (tempdouble >= 0.0)
						temp = (int)((tempdouble + 0.0005f) * 1000.0);
					else
						temp = (int)((tempdouble - 0.0005f) * 1000.0);
					
					return ((double)temp / 1000.0);
				}
			}
		}

		public double Y_Intercept
		{
			get
			{
				int temp = 0;
				
				double tempdouble = this.FY_Intercept;

				if (tempdouble >= 0.0)
					temp = (int)((tempdouble + 0.0005f) * 1000.0);
				else
					temp = (int)((tempdouble - 0.0005f) * 1000.0);
					
				return ((double)temp / 1000.0);
			}
		}

		public double Length
		{
			get
			{
				int temp = 0;
				double tempdouble = this.FLength;
				if (tempdouble >= 0.0)
					temp = (int)((tempdouble + 0.0005f) * 1000.0);
				else
					temp = (int)((tempdouble - 0.0005f) * 1000.0);
					
				return ((double)temp / 1000.0);
			}
		}

		/// <summary>
		/// A point is on the segment when it equals an endpoint, or when it is collinear within
		/// 0.001 of rounded slope and no farther from either end than the segment's length.
		/// </summary>
		public bool Contains(FPoint pt)
		{
			if ((pt.X == PointA.X && pt.Y == PointA.Y) || (pt.X == PointB.X && pt.Y == PointB.Y))
			{
				return true;
			}

			Line testLineA = new Line(pt, this.PointA);
			Line testLineB = new Line(pt, this.PointB);

			// Two vertical slopes would subtract to NaN, so they count as equal. Infinite against
			// finite gives infinity and fails the 0.001 check.
			double slopeDifference = (Double.IsInfinity(testLineA.Slope) && Double.IsInfinity(this.Slope)) ? 0.0 : testLineA.Slope - this.Slope;
			if (slopeDifference < 0)
			{
				slopeDifference = -slopeDifference;
			}
			if (slopeDifference > 0.001)
			{
				return false;
			}

			// A collinear point beyond one end lies farther than Length from the other end, so
			// this check rejects it.
			if ((testLineA.Length <= this.Length) && (testLineB.Length <= this.Length))
			{
				return true;
			}
			return false;
		} // end of Contains()

		public bool Contains(Line line)
		{
			if ((this.Contains(line.PointA) == true) && (this.Contains(line.PointB) == true))
			{
				return true;
			}
			return false;
		} // end of Contains(line)

		/// <summary>
		/// FindPointOnLine()
		/// So, at the end of this, we will have a distance, slope and two fixed points 
		/// (PointA and PointB).  We need to find the point on the line that is <dist> 
		/// from PointA by walking along the slope.  Sounds easy, right?
		/// 
		/// I won't go into it.  
		/// </summary>
		/// <param name="distance"></param>
		/// <returns></returns>
		public FPoint FindPointOnLine(double distance)
		{
			FPoint point = new FPoint();

			// The signs give the direction from A toward B on each axis. Distance is not limited
			// to the segment.
			int xpol = -1;
			int ypol = -1;
			
			if (PointA.X <= PointB.X)
			{
				xpol = 1;
			}
			if (PointA.Y <= PointB.Y)
			{
				ypol = 1;
			}

			if (double.IsInfinity(this.Slope))
			{
				// Vertical and horizontal results are truncated to whole units; the sloped case
				// below is not.
				point= new FPoint(PointA.X, (int)(PointA.Y + (distance * ypol)));
			} 
			else if (this.Slope == 0.0)
			{
				point = new FPoint((int)(PointA.X + (distance * xpol)), PointA.Y);
			}
			else
			{
				// Uses deltaX = d / sqrt(1 + m²). Example: slope 0.75 and distance 5 give deltaX 4
				// and deltaY 3.
				double deltaX = distance * Math.Sqrt(1.0/(1.0 + Math.Pow(this.Slope, 2)));
				double deltaY = this.Slope * deltaX;

				// Magnitudes only, because the direction comes from xpol and ypol.
				deltaX = Math.Abs(deltaX);
				deltaY = Math.Abs(deltaY);
				point = new FPoint(PointA.X + (deltaX * xpol), PointA.Y + (deltaY * ypol));
			}
			return point;
		} // end of FindPointOnLine()

		/// <summary>
		/// Overlap()
		/// returns the part of this line that intersects and overlaps the parameter line
		/// 
		/// Assumes that this Line and the parameter line are in the same direction.  If they are facing in 
		/// opposite directions, then this routine won't work.
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		public bool Overlap(Line line, ref Line overlap)
		{
			// Intersection returns false for equal slopes, so collinear segments always get past
			// this check. Segments that cross at a single point never overlap.
			if (!(this.IntersectsWith(line)))
			{
				// Proceeds only if at least one endpoint of line lies on this line.
				if (((this.Contains(line.PointA) == false) && (this.Contains(line.PointB) == false)) == false)
				{
					if (this.Contains(line) == true)
					{
						overlap = new Line(line.PointA, line.PointB);
						return true;
					} // end of if (this.Contains(line) == true)

					if ((line.Contains(this.PointA) == true) && (line.Contains(this.PointB) == true))
					{
						overlap = new Line(this.PointA, this.PointB);
						return true;
					} // end of if ((line.Contains(this.PointA) == true) && (line.Contains(this.PointB) == true))

					bool foundA = false;
					bool foundB = false;
					// These placeholders are never returned, since an overlap is built only when
					// two endpoints were found.
					FPoint pta = new FPoint(-999.0, -999.0);
					FPoint ptb = new FPoint(-999.0, -999.0);

					if (this.Contains(line.PointA) == true)
					{
						foundA = true;
						pta = line.PointA;
					} // end of if (this.Contains(line.PointA) == true)
					else if (this.Contains(line.PointB) == true)
					{
						if (foundA == false)
						{
							foundA = true;
							pta = new FPoint(line.PointB.X, line.PointB.Y);
						} // end of if (foundA == false)
						else
						{
							foundB = true;
							ptb = new FPoint(line.PointB.X, line.PointB.Y);
						} // end of if (foundA == true)
					} // end of else if (this.Contains(line.PointB) == true)

					if (line.Contains(this.PointA) == true)
					{
						if (foundA == false)
						{
							foundA = true;
							pta = new FPoint(this.PointA.X, this.PointA.Y);
						} // end of if (foundA == false)
						else
						{
							foundB = true;
							ptb = new FPoint(this.PointA.X, this.PointA.Y);
						} // end of if (foundA == true)
					} // end of if (line.Contains(this.PointA) == true)
					else if (line.Contains(this.PointB) == true)
					{
						if (foundA == false)
						{
							foundA = true;
							pta = new FPoint(this.PointB.X, this.PointB.Y);
						} // end of if (foundA == false)
						else
						{
							foundB = true;
							ptb = new FPoint(this.PointB.X, this.PointB.Y);
						} // end of if (foundA == true)
					} // end of else if (line.Contains(this.PointB) == true)

					if (foundA & foundB)
					{
						overlap = new Line(pta, ptb);
						return true;
					}
				} // end of if (((this.Contains(line.PointA) == false) ... )
			} // end of if (!(this.IntersectsWith(line)))
			return false;
		} // end of Overlap()


		/// <summary>
		/// Returns false for zero-length segments and for parallel or collinear ones. Without
		/// withinEndpoints the lines are treated as infinite. On some false returns, intersection
		/// is left as the caller passed it.
		/// </summary>
		public bool Intersection(Line lineB, ref FPoint intersection, bool withinEndpoints)
		{
			// Special case, a line whose two endpoints are the same point
			if ((PointA == PointB) || (lineB.PointA == lineB.PointB))
			{
				return false;
			}

			double intersectionx;
			double intersectiony;

			double m = (this.PointA.Y - this.PointB.Y) / (this.PointA.X - this.PointB.X);
			if (Double.IsInfinity(m))
			{
				if (Double.IsInfinity((lineB.PointA.Y - lineB.PointB.Y) / (lineB.PointA.X - lineB.PointB.X)) == false)
				{
					intersectionx = this.PointA.X;
					// r is the fraction along lineB in X, and 0..1 lies within it. Example: lineB
					// from X 2 to X 6 and a vertical line at X 3 give r 0.25.
					double r = ((intersectionx - lineB.PointA.X) / (lineB.PointB.X - lineB.PointA.X));
					if (withinEndpoints == true)
					{
						if ((r < 0) || (r > 1))
						{
							return false;
						}
					}

					intersectiony = lineB.PointA.Y + (r * (lineB.PointB.Y - lineB.PointA.Y));
					// The point must also fall between this vertical line's own Y ends.
					if (((intersectiony >= this.PointA.Y) && (intersectiony <= this.PointB.Y)) ||
						((intersectiony >= this.PointB.Y) && (intersectiony <= this.PointA.Y)) ||
						(withinEndpoints == false))
					{
						intersectionx = intersectionx;
						intersectiony = intersectiony;
						if (Double.IsInfinity(intersectionx) || (Double.IsInfinity(intersectiony)))
						{
							intersection = new FPoint(0,0);
							return false;
						}
						intersection = new FPoint(intersectionx, intersectiony);
						return true;
					}
				} // end of if (Double.IsInfinity((lineB.PointA.Y - lineB.PointB.Y) / (lineB.PointA.X - lineB.PointB.X)) == false)
				intersection = new FPoint(0,0);
				return false;
			} // end of if (Double.IsInfinity(m))
			else if (Double.IsInfinity((lineB.PointA.Y - lineB.PointB.Y) / (lineB.PointA.X - lineB.PointB.X)))
			{
				if (Double.IsInfinity(m) == false)
				{
					intersectionx = lineB.PointA.X;
					double r = ((intersectionx - this.PointA.X) / (this.PointB.X - this.PointA.X));
					if (withinEndpoints == true)
					{
						if ((r < 0) || (r > 1))
						{
							return false;
						}
					}

					intersectiony = this.PointA.Y + (r * (this.PointB.Y - this.PointA.Y));
					if (((intersectiony >= lineB.PointA.Y) && (intersectiony <= lineB.PointB.Y)) ||
						((intersectiony >= lineB.PointB.Y) && (intersectiony <= lineB.PointA.Y)) ||
						(withinEndpoints == false))
					{
						intersectionx = intersectionx;
						intersectiony = intersectiony;
						if (Double.IsInfinity(intersectionx) || (Double.IsInfinity(intersectiony)))
						{
							intersection = new FPoint(0,0);
							return false;
						}
						intersection = new FPoint(intersectionx, intersectiony);
						return true;
					}
				} // end of if (Double.IsInfinity(m) == false)
				intersection = new FPoint(0,0);
				return false;
			} // end of if (Double.IsInfinity((A.Y - line.Point.Y) / (A.X - line.Point.X)))
			else if(m == ((lineB.PointA.Y - lineB.PointB.Y) / (lineB.PointA.X - lineB.PointB.X)))
			{
				return false;
			}

			double b = this.PointA.Y - (m * this.PointA.X);
			double bPrime = lineB.PointA.Y - (((lineB.PointA.Y - lineB.PointB.Y) / (lineB.PointA.X - lineB.PointB.X)) * lineB.PointA.X);
			// Solves m·x + b = m'·x + b'. Example: y = x and y = -x + 4 meet at (2, 2).
			intersectionx = (b - bPrime) / ((lineB.PointA.Y - lineB.PointB.Y) / (lineB.PointA.X - lineB.PointB.X) - m);
			intersectiony = m * intersectionx + b;

			intersection = new FPoint(intersectionx, intersectiony);
			if (withinEndpoints == false)
			{
				return true;
			}

			// Make sure that we're within all four endpoints...
			bool passedA = false;
			// Bounding-box test on this segment. A horizontal segment takes the else branches,
			// whose bounds are inclusive.
			if (this.PointA.X < this.PointB.X)
			{
				if (this.PointA.Y < this.PointB.Y)
				{
					if ((intersectionx >= this.PointA.X) && (intersectionx <= this.PointB.X)
						&& (intersectiony >= this.PointA.Y) && (intersectiony <= this.PointB.Y))
					{
						passedA = true;
					}
				}
				else
				{
					if ((intersectionx >= this.PointA.X) && (intersectionx <= this.PointB.X)
						&& (intersectiony >= this.PointB.Y) && (intersectiony <= this.PointA.Y))
					{
						passedA = true;
					}
				}
			}
			else
			{
				if (this.PointA.Y < this.PointB.Y)
				{
					if ((intersectionx >= this.PointB.X) && (intersectionx <= this.PointA.X)
						&& (intersectiony >= this.PointA.Y) && (intersectiony <= this.PointB.Y))
					{
						passedA = true;
					}
				}
				else
				{
					if ((intersectionx >= this.PointB.X) && (intersectionx <= this.PointA.X)
						&& (intersectiony >= this.PointB.Y) && (intersectiony <= this.PointA.Y))
					{
						passedA = true;
					}
				}
			}

			if (passedA == false)
			{
				intersection = new FPoint(0, 0);
				return false;
			}

			if (lineB.PointA.X < lineB.PointB.X)
			{
				if (lineB.PointA.Y < lineB.PointB.Y)
				{
					if ((intersectionx >= lineB.PointA.X) && (intersectionx <= lineB.PointB.X)
						&& (intersectiony >= lineB.PointA.Y) && (intersectiony <= lineB.PointB.Y))
					{
						return true;
					}
				}
				else
				{
					if ((intersectionx >= lineB.PointA.X) && (intersectionx <= lineB.PointB.X)
						&& (intersectiony >= lineB.PointB.Y) && (intersectiony <= lineB.PointA.Y))
					{
						return true;
					}
					else
					{
						// For a horizontal lineB the computed Y comes from this line's equation
						// and can miss lineB's exact Y by rounding, so the X range alone is
						// accepted.
						if ((intersectionx >= lineB.PointA.X) && (intersectionx <= lineB.PointB.X)
							&& (lineB.PointB.Y == lineB.PointA.Y))
						{
							// on a horizontal line...
							return true;
						}
					}
				}
			}
			else
			{
				if (lineB.PointA.Y < lineB.PointB.Y)
				{
					if ((intersectionx >= lineB.PointB.X) && (intersectionx <= lineB.PointA.X)
						&& (intersectiony >= lineB.PointA.Y) && (intersectiony <= lineB.PointB.Y))
					{
						return true;
					}
				}
				else
				{
					if ((intersectionx >= lineB.PointB.X) && (intersectionx <= lineB.PointA.X)
						&& (intersectiony >= lineB.PointB.Y) && (intersectiony <= lineB.PointA.Y))
					{
						return true;
					}
					else
					{
						if ((intersectionx >= lineB.PointB.X) && (intersectionx <= lineB.PointA.X)
							&& (lineB.PointB.Y == lineB.PointA.Y))
						{
							// on a horizontal line...
							return true;
						}
					}
				}
			}
			intersection = new FPoint(0, 0);
			return false;
		} // end of Intersection(()


		public bool IntersectsWith(Line lineB)
		{
			FPoint p = new FPoint(0.0, 0.0);
			return this.Intersection(lineB, ref p, true);
		} // end of IntersectsWith()

		/**
		 * Returns a Perpendicular line from point A of length 'length'
		 */
		public Line GetPointAPerpLine(double length)
		{
			// Angle of the perpendicular. A slope of 0 gives -1/0 = -infinity and a vertical
			// result; an infinite slope gives a horizontal result. The returned segment is 2 ×
			// length long, centred on A.
			double tan = (double)Math.Atan(-1.0/this.Slope);

			double x = this._ptA.X - (length * Math.Cos(tan));
			double y = this._ptA.Y - (length * Math.Sin(tan));
			FPoint p1 = new FPoint(x, y);

			x = this._ptA.X + (length * Math.Cos(tan));
			y = this._ptA.Y + (length * Math.Sin(tan));
			FPoint p2 = new FPoint(x, y);

			return (new Line(p1, p2));
		}

		/**
		 * Returns a Perpendicular line from point B of length 'length'
		 */
		public Line GetPointBPerpLine(double length)
		{
			double tan = Math.Atan(-1.0/this.Slope);

			double x = this._ptB.X - (length * Math.Cos(tan));
			double y = this._ptB.Y - (length * Math.Sin(tan));
			FPoint p1 = new FPoint(x, y);

			x = this._ptB.X + (length * Math.Cos(tan));
			y = this._ptB.Y + (length * Math.Sin(tan));
			FPoint p2 = new FPoint(x, y);

			return (new Line(p1, p2));
		}

		/**
		 * Rotation relative to point mid.
		 * if null or either one or two equals mind then return 0
		 * if one is clockwise then return 1
		 * if two is clockwise then return 2
		 */
		public int WhichIsClockwise(Point mid, Point one, Point two)
		{
			// Points on opposite sides of mid's Y are decided by Y alone; otherwise X order
			// decides. Equal X values fall through to 0.
			int mx = mid.X;
			int my = mid.Y;
			int x1 = one.X;
			int y1 = one.Y;
			int x2 = two.X;
			int y2 = two.Y;

			if ( (y1 > my) && (y2 < my) )
				return 1;  // one clockwise of two.

			if ( (y2 > my) && (y1 < my) )
				return 2;  // two clockwise of one.

			if ((y1 >= my) && (y2 >= my))
			{
				//Line1 above mid
				if ((x2 < x1) && (y2 >= y1))
					return 2;
				if ((x1 < x2) && (y1 >= y2))
					return 1;
				if ((x2 < x1) && (y2 < y1))
					return 2;
				if ((x1 < x2) && (y2 < y1))
					return 1;
				if ((x2 < x1) && (y2 < y1))
					return 2;
			}
			else if ((y1 <= my) && (y2 <= my))
			{
				//Line1 below mid
				if ((x2 < x1) && (y2 >= y1))  
					return 2;
				if ((x1 < x2) && (y1 < y2))
					return 1;
				if ((x2 < x1) && (y2 < y1))
					return 2;
				if ((x1 < x2) && (y2 < y1))
					return 1;
				if ((x2 < x1) && (y2 < y1))
					return 2;
			}
			return 0;
		}
	}
} // end of namespace LorvoRa
