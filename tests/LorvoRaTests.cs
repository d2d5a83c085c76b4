using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using Xunit;

namespace Tests
{
	/// <summary>
	/// LorvoRa's Polygon: which points, lines and polygons it contains, where lines meet it
	/// and which polygons it intersects.  Sensor coordinates: Top is the largest Y.
	/// </summary>
	public class PolygonTests
	{
		// a 10 x 10 square
		private static Polygon Square(double x, double y, double size)
		{
			// A size by size square with its lower left corner at (x, y), with Y growing upward.
			return new Polygon(new FPoint[] { new FPoint(x, y), new FPoint(x + size, y),
				new FPoint(x + size, y + size), new FPoint(x, y + size) });
		}

		// an L: the square 0..10 without its upper right quarter 5..10 x 5..10
		private static Polygon Ell()
		{
			// The inner corner of the L is (5, 5).
			return new Polygon(new FPoint[] { new FPoint(0, 0), new FPoint(10, 0), new FPoint(10, 5),
				new FPoint(5, 5), new FPoint(5, 10), new FPoint(0, 10) });
		}

		[Fact]
		public void ContainsPointsInsideAndOnTheBorderButNotOutsideOrInTheNotch()
		{
			Polygon square = Square(0, 0, 10);
			Assert.True(square.Contains(new FPoint(5, 5)));
			Assert.True(square.Contains(new FPoint(0, 5)));       // on a vertical side
			Assert.True(square.Contains(new FPoint(5, 10)));      // on a horizontal side
			Assert.True(square.Contains(new FPoint(10, 10)));     // a corner
			// The System.Drawing.Point overload.
			Assert.True(square.Contains(new Point(3, 7)));
			Assert.False(square.Contains(new FPoint(10.5, 5)));
			Assert.False(square.Contains(new FPoint(-1, -1)));
			Assert.False(square.Contains(new FPoint(5, 12)));     // above, level with nothing

			Polygon ell = Ell();
			Assert.True(ell.Contains(new FPoint(2, 8)));
			Assert.True(ell.Contains(new FPoint(8, 2)));
			Assert.False(ell.Contains(new FPoint(8, 8)));         // the notch
			// The border counts as inside, for the notch as for the square.
			Assert.True(ell.Contains(new FPoint(5, 7)));          // the notch's edge
		}

		[Fact]
		public void ContainsLinesAndPolygonsOnlyWhenNothingLeavesIt()
		{
			Polygon ell = Ell();
			Assert.True(ell.Contains(new Line(new FPoint(1, 1), new FPoint(9, 1))));
			Assert.True(ell.Contains(new Line(new FPoint(1, 1), new FPoint(5, 5))));   // ends on the inner corner
			Assert.False(ell.Contains(new Line(new FPoint(1, 9), new FPoint(5, 12))));  // one end outside
			// both ends inside, but the line crosses the notch
			Assert.False(ell.Contains(new Line(new FPoint(2, 9), new FPoint(9, 2))));

			Polygon square = Square(0, 0, 10);
			Assert.True(square.Contains(Square(2, 2, 3)));
			// A polygon contains an equal one, since borders are inclusive.
			Assert.True(square.Contains(Square(0, 0, 10)));
			// Square(8, 8, 4) spans 8..12 and so leaves the 0..10 square.
			Assert.False(square.Contains(Square(8, 8, 4)));
			Assert.False(Square(2, 2, 3).Contains(square));
		}

		[Fact]
		public void IntersectionFindsWhereALineMeetsTheSides()
		{
			Polygon square = Square(0, 0, 10);
			FPoint[] points = null;

			// across: in through the left side, out through the right side
			Assert.Equal(2, square.Intersection(new Line(new FPoint(-5, 4), new FPoint(15, 4)), ref points));
			Assert.Equal(2, points.Length);
			// Exact equality is fine here: the sides are axis-aligned and every value is a whole
			// number.
			Assert.Contains(points, p => p.X == 0 && p.Y == 4);
			Assert.Contains(points, p => p.X == 10 && p.Y == 4);

			// from inside to outside: one point, on the top side
			Assert.Equal(1, square.Intersection(new Line(new FPoint(5, 5), new FPoint(5, 20)), ref points));
			Assert.Equal(5, points[0].X);
			Assert.Equal(10, points[0].Y);

			// through a corner, which two sides share: given once
			Assert.Equal(1, square.Intersection(new Line(new FPoint(5, 15), new FPoint(15, 5)), ref points));
			// The line x + y = 20 meets the square only at its corner (10, 10).
			Assert.Equal(10, points[0].X);
			Assert.Equal(10, points[0].Y);

			// wholly inside or wholly outside: no point, and the array is empty, not null
			Assert.Equal(0, square.Intersection(new Line(new FPoint(2, 2), new FPoint(8, 3)), ref points));
			// The array is empty, not null, so callers can loop over it without a check.
			Assert.Empty(points);
			Assert.Equal(0, square.Intersection(new Line(new FPoint(12, 0), new FPoint(12, 10)), ref points));

			// Intersects: meets a side or lies inside
			Assert.True(square.Intersects(new Line(new FPoint(5, 5), new FPoint(5, 20))));
			// Here Intersects is true although Intersection gave 0 points, because the line lies
			// inside.
			Assert.True(square.Intersects(new Line(new FPoint(2, 2), new FPoint(8, 3))));
			Assert.False(square.Intersects(new Line(new FPoint(12, 0), new FPoint(12, 10))));
		}

		[Fact]
		public void IntersectsWithWhenTheSidesMeetButNotWhenOneLiesInsideTheOther()
		{
			Polygon square = Square(0, 0, 10);
			Assert.True(square.IntersectsWith(Square(5, 5, 10)));
			Assert.True(Square(5, 5, 10).IntersectsWith(square));
			// The squares share the segment x = 10, y 2..7.
			Assert.True(square.IntersectsWith(Square(10, 2, 5)));   // touching along a side
			Assert.False(square.IntersectsWith(Square(20, 20, 5)));
			// A polygon lying inside gives false, unlike Intersects for a line lying inside.
			Assert.False(square.IntersectsWith(Square(2, 2, 3)));   // inside: Contains tells that
			Assert.True(square.Contains(Square(2, 2, 3)));
		}

		[Fact]
		public void BoundsSidesAndPoints()
		{
			Polygon p = new Polygon(new FPoint[] { new FPoint(2, 3), new FPoint(8, -1), new FPoint(6, 7) });
			Assert.Equal(2, p.Left);
			Assert.Equal(8, p.Right);
			Assert.Equal(7, p.Top);
			Assert.Equal(-1, p.Bottom);

			Assert.Equal(3, p.NumSides);
			Line[] sides = p.Sides;
			Assert.Equal(3, sides.Length);
			// Assert.Same shows the sides hold the polygon's own FPoint objects. The last side
			// runs from point 2 back to point 0.
			Assert.Same(p.FPoints[2], sides[2].PointA);     // the last side closes the polygon
			Assert.Same(p.FPoints[0], sides[2].PointB);
			// Two points give one side, not two. Its length is 5 because of the 3-4-5 triangle.
			Assert.Equal(1, new Polygon(new FPoint[] { new FPoint(0, 0), new FPoint(3, 4) }).NumSides);
			Assert.Equal(5, new Polygon(new FPoint[] { new FPoint(0, 0), new FPoint(3, 4) }).Sides[0].Length);

			Assert.Equal(new Point[] { new Point(2, 3), new Point(8, -1), new Point(6, 7) }, p.Points);
			// Setting Points replaces FPoints, and the bounds follow the new points.
			p.Points = new Point[] { new Point(0, 0), new Point(4, 0), new Point(4, 4), new Point(0, 4) };
			Assert.Equal(4, p.FPoints.Length);
			Assert.Equal(4, p.Top);
			Assert.True(p.Contains(new FPoint(2, 2)));
		}
	}

	/// <summary>
	/// A BaseForm with a label, opened and painted (needs a display: run under xvfb-run).
	/// </summary>
	public class BaseFormTests
	{
		/// <summary>
		/// Draws its label into the form's bitmap the way the program's forms do
		/// </summary>
		private class LabelForm : BaseForm
		{
			public SSMBaseLabel Label;
			public int Paints;
			public Bitmap Painted;

			public LabelForm(ref Form parent)
				: base(ref parent, new Point(10, 10), false, false, false)
			{
				Label = new SSMBaseLabel(new Rectangle(20, 40, 150, 20));
				Label.Text = "Sensor Setup";
				Label.TextColor = Color.Black;
				Label.TextFont = new Font("Tahoma", 10f, FontStyle.Bold);
				Label.TextAlign = SSMBaseLabel.Alignment.MiddleLeft;
				AddLabel(Label);
				Paint += new PaintEventHandler(FormPainted);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				// The label is drawn into _bitmap before base.OnPaint raises Paint, so FormPainted
				// copies a bitmap that already holds it.
				Graphics g = Graphics.FromImage(_bitmap);
				g.Clear(Color.White);
				Label.OnDraw(g);
				g.Dispose();
				base.OnPaint(e);
			}

			private void FormPainted(object sender, PaintEventArgs e)
			{
				Paints++;
				// The previous copy is disposed so repeated paints do not pile up bitmaps.
				if (Painted != null)
					Painted.Dispose();
				// The copy is a snapshot that later paints leave untouched.
				Painted = new Bitmap(_bitmap);
			}
		}

		[Fact]
		public void FormWithALabelOpensAndPaintsTheLabel()
		{
			BaseGlobals.InitBaseGlobals();     // as the program does at its start
			Form parent = null;
			LabelForm form = new LabelForm(ref parent);
			try
			{
				form.Show();
				// Refresh forces a paint, and the loop pumps messages for up to 10 s until one has
				// happened.
				form.Refresh();
				DateTime end = DateTime.Now.AddSeconds(10);
				while (form.Paints == 0 && DateTime.Now < end)
				{
					Application.DoEvents();
				}

				Assert.True(form.Paints > 0);
				Assert.True(form.Visible);
				Assert.Equal(new Size(240, 320), form.Size);   // the form's logical size at zoom 1

				// dark text pixels inside the label's rectangle, none outside it
				Rectangle rect = BaseGlobals.MultiAdjust(form.Label.TextRect);
				// MultiAdjust maps TextRect to the bitmap's pixels at the current zoom.
				Assert.True(DarkPixels(form.Painted, rect) > 10);
				// This area lies below the label, which ends at y 60.
				Assert.Equal(0, DarkPixels(form.Painted, new Rectangle(20, 100, 150, 100)));
			}
			finally
			{
				form.Close();
				form.Dispose();
			}
		}

		private static int DarkPixels(Bitmap bmp, Rectangle rect)
		{
			int count = 0;
			// The bounds are clamped to the bitmap, so a rectangle partly outside it does not make
			// GetPixel throw.
			for (int x = Math.Max(rect.Left, 0); x < Math.Min(rect.Right, bmp.Width); x++)
			{
				for (int y = Math.Max(rect.Top, 0); y < Math.Min(rect.Bottom, bmp.Height); y++)
				{
					Color c = bmp.GetPixel(x, y);
					// Dark means mostly opaque with every channel below 100, so light edge pixels
					// of the text are not counted.
					if (c.A > 128 && c.R < 100 && c.G < 100 && c.B < 100)
						count++;
				}
			}
			return count;
		}
	}
}
