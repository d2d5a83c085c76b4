/*
 * Stores a 2-D point in doubles and tracks, for each axis, whether a value has been set. X and Y
 * read back rounded half away from zero to three decimals. FX and FY return the raw stored values,
 * and Point rounds to whole pixels.
 */
using System;
using System.Drawing;

namespace LorvoRa
{
	/// <summary>
	/// Summary description for FPoint.
	/// </summary>
	public class FPoint
	{
		private double _fx;
		private double _fy;
		/// <summary>
		/// An axis stays unset until the two-argument constructor or its setter gives it a value,
		/// and IsEmpty is true while either axis is unset.
		/// </summary>
		private bool _isEmptyX;
		private bool _isEmptyY;

		public FPoint(double fx, double fy)
		{
			_fx = fx;
			_fy = fy;
			_isEmptyX = _isEmptyY = false;
		}

		public FPoint()
		{
			_isEmptyX = _isEmptyY = true;
		}

		public bool IsEmpty
		{
			get
			{
				if ((true == _isEmptyX) || (true == _isEmptyY))
					return true;

				return false;
			}
		}

		public System.Drawing.Point Point
		{
			get
			{
				// Rounds the three-decimal X half away from zero, so 2.5 gives 3 and -2.5 gives
				// -3.
				int ix = 0;
				if (false == _isEmptyX)
				{
					if (X > 0.0)
						ix = (int)(X + 0.5);
					else if (X < 0.0)
						ix = (int)(X - 0.5);
				}

				int iy = 0;
				if (false == _isEmptyY)
				{
					if (_fy > 0.0)
						iy = (int)(Y + 0.5);
					else if (Y < 0.0)
						iy = (int)(Y - 0.5);
				}
		
				// If either axis is unset, the result is (0, 0) even when the other axis has a
				// value.
				if (true == _isEmptyX || true == _isEmptyY)
					return new System.Drawing.Point(0, 0);
            
				return new Point(ix, iy);
			}
		}

		public double X
		{
			get 
			{ 
				int tmp = 0;
				// For example, 1.2346 becomes 1235.1, which truncates to 1235 and returns 1.235,
				// and -1.2346 returns -1.235 the same way.
				if (_fx >= 0.0)
					tmp = (int)((_fx + 0.0005f) * 1000.0);
				else
					tmp = (int)((_fx - 0.0005f) * 1000.0);

				return ((double)tmp / 1000.0); 
			}
			set
			{
				_fx = value;
				_isEmptyX = false;
			}
		}

		public double Y
		{
			get 
			{ 
				int tmp = 0;
				if (_fy >= 0.0)
					tmp = (int)((_fy + 0.0005f) * 1000.0);
				else
					tmp = (int)((_fy - 0.0005f) * 1000.0);

				return ((double)tmp / 1000.0); 
			}
			set
			{
				_fy = value;
				_isEmptyY = false;
			}
		}

		public double FX
		{
			get
			{
				return (double)_fx;
			}
		}

		public double FY
		{
			get
			{
				return (double)_fy;
			}
		}

		public bool Equals(FPoint point)
		{
			// Because the rounded X and Y are compared, points that differ by less than 0.0005 can
			// compare equal.
			if (X == point.X && Y == point.Y && point.IsEmpty == IsEmpty)
			{
				return true;
			} // end of if ((this._fx == point.X) && (this._fy == point.Y) && (point.IsEmpty == this.IsEmpty))
			return false;
		} // end of Equals()

		public void Offset(double x, double y)
		{
			// Offset goes through the getters and setters, so it marks both axes set, starts from
			// 0 on an unset axis, and keeps only the three-decimal rounded value plus the offset.
			X += x;
			Y += y;
		} // end of Offset()

		public override string ToString()
		{
			string output = "(" + X.ToString() + ", " + Y.ToString() + ")";
			return output;
		} // end of ToString();

		public double Distance(FPoint p)
		{
			double dist = (double)Math.Sqrt(((X-p.X)*(X-p.X)) + ((Y-p.Y)*(Y-p.Y))) ;
			return dist;
		}
	} // end of class FPoint
} // end of namespace LorvoRa
