/*
 * Lets int, Rectangle, Font and FPoint[] values call Zoom and MultiAdjust as extension methods.
 * Each passes its arguments unchanged to the BaseGlobals method of the same name and returns its
 * result; the Font overload defaults to both zoom and DPI adjustment.
 */
using System.Drawing;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// The Zoom() and MultiAdjust() calls on values, passed on to BaseGlobals.
	/// </summary>
	public static class ZoomExtensions
	{
		public static int Zoom(this int val)
		{
			return BaseGlobals.Zoom(val);
		}

		public static Rectangle Zoom(this Rectangle rect)
		{
			return BaseGlobals.Zoom(rect);
		}

		public static int MultiAdjust(this int val, bool zoom, bool dpi)
		{
			return BaseGlobals.MultiAdjust(val, zoom, dpi);
		}

		public static Font MultiAdjust(this Font f, bool zoom = true, bool dpi = true)
		{
			return BaseGlobals.MultiAdjust(f, zoom, dpi);
		}

		public static Rectangle MultiAdjust(this Rectangle rect, bool zoom, bool dpi, bool refpt = false)
		{
			return BaseGlobals.MultiAdjust(rect, zoom, dpi, refpt);
		}

		public static FPoint[] MultiAdjust(this FPoint[] polygon, bool zoom, bool dpi, bool refpt)
		{
			return BaseGlobals.MultiAdjust(polygon, zoom, dpi, refpt);
		}
	}
}
