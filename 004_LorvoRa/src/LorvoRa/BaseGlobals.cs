using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace LorvoRa
{
	/// <summary>
	/// Global variables located in the SSMBase class
	/// </summary>
	public class BaseGlobals
	{
		public class FormButtons { public const int OKBUTTON = MessageDlgButtons.OK; } // the style name SensorInfoDlg uses
		private static double _zoom;
		private static Point _referencePt;
		private static double _autoScaleFactor;
		private static string _currentDirectory;

		public BaseGlobals()
		{
			// Each new instance recomputes the shared static scale factor.
			InitBaseGlobals();
		}

		public static bool FullFramework
		{
			get
			{
				//for now, check it this is a win CE or not.
				// If it is a win CE then it is not a full framework
				if(Environment.OSVersion.Platform == PlatformID.WinCE)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// This is the public accessor for the current path.
		/// It is read from the registry, or taken from the directory
		/// of the executing assembly when none is stored.
		/// </summary>
		public static string CurrentDirectory
		{
			get
			{
				BaseRegistry reg = new BaseRegistry(FullFramework);
				// The registry is read on every access, so a value held only in the field never
				// outlives the next read.
				_currentDirectory = reg.GetString(0x80000001,
					"Software\\OBDELIN\\SSMHD\\Paths",
					"CurrentDirectory");

				if (_currentDirectory == null || _currentDirectory == "")
				{
					// Falls back to the folder of the running assembly when the registry holds no
					// value or an empty one. The Replace strips a "file:\" prefix in case one is
					// left in the path.
					_currentDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
					_currentDirectory = _currentDirectory.Replace("file:\\","");
				}
				return _currentDirectory;
			}
			set
			{
				BaseRegistry reg = new BaseRegistry(FullFramework);
				DirectoryInfo info =  new DirectoryInfo(value);

				// Only an existing directory is written to the registry. For any other value the
				// field is set to the assembly folder, which the next read replaces again.
				if(info.Exists)
				{
					_currentDirectory = value;
					reg.SetString(0x80000001,
						"Software\\OBDELIN\\SSMHD\\Paths",
						"CurrentDirectory",_currentDirectory);
					
				}
				else
				{
					_currentDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
				}
				return;
			}
		}

		/// <summary>
		/// This variable is used for resizing any forms that use contructor
		/// AutoScaleMode not equal to font size. It works for forms created
		/// and designed on a 96 dpi system.
		/// </summary>
		public static double AutoScaleFactor
		{
			get
			{
				// Until InitBaseGlobals has run the field is 0, and a display below 96 dpi gives
				// less than 1. Both read as 1, so forms are never shrunk.
				if(_autoScaleFactor < 1)
					_autoScaleFactor = 1;
				return _autoScaleFactor;
			}
		}
		/// <summary>
		/// DPI factor, always 1.0.
		/// </summary>
		public static double DpiFactor
		{
			get 
			{
				// A fixed 1 that keeps call sites unchanged; real DPI scaling goes through
				// AutoScaleFactor.
				return 1;
			}
		}

		
		/// <summary>
		/// Windows taskbar visable state.
		/// </summary>
		public static bool TaskbarVisible
		{
			get {return _taskbarVisible;}
		}

		/* Private vars for taskbar visibility */
		private static bool _taskbarVisible = true;

		/// <summary>
		/// The _zoom public accessor. Valid zoom values are:
		/// 100%, 150%, 200%, 250%, and 300%. Other values are defaulted
		/// to 100%
		/// </summary>
		public static double ZoomFactor
		{
			get 
			{
				if(FullFramework)
				{
					// All five allowed values are exact in binary, so plain equality is reliable.
					// The field starts at 0, so the first read stores and returns 1.
					if(_zoom != 1 && _zoom != 1.5 && _zoom != 2.0 && _zoom != 2.5 && _zoom != 3.0)
						_zoom = 1;
					return _zoom;
				}
				// Without the full framework, zoom is always 1 whatever was set.
				return 1;
			}
			set
			{
				if(FullFramework)
				{
					// A value outside the five steps is ignored and the previous zoom is kept. The
					// background is refreshed only when the zoom actually changes.
					if((value == 1 || value == 1.5 || value == 2 || value == 2.5 || value == 3) && value != _zoom)
					{
						_zoom = value;
						SSMColors.UpdateBackground();
					}
				}
				else
					_zoom = 1;
			}
		}

		/// <summary>
		/// Reference point to adjust all objects by. Add it to coordinates
		/// in panel coordinate layout.
		/// </summary>
		public static Point ReferencePt
		{
			get 
			{
				// The getter always returns a fixed point chosen by HD_V3, so a value given to the
				// setter lasts only until the next read.
				if(HD_V3)
					return _referencePt = new Point(2,22);
				else
					return _referencePt = new Point(3,22);
			}	
			set
			{
				_referencePt = value;
			}
		}

		public static bool HD_V3 { get; set; }

		/// <summary>
		/// Calculates the auto scale factor of a DPI scaled form
		/// relative to a 96 dpi system.
		/// </summary>
		public static void InitBaseGlobals()
		{
			Form form = new Form();

			if(form.AutoScaleMode != AutoScaleMode.Dpi)
				form.AutoScaleMode = AutoScaleMode.Dpi;

			// CurrentAutoScaleDimensions under Dpi mode holds the screen DPI. At 144 dpi the
			// factor is 144/96 = 1.5. The form exists only for this read and is disposed straight
			// after.
			_autoScaleFactor = form.CurrentAutoScaleDimensions.Height/96f;
			form.Dispose();
		}

		/// <summary>
		/// This function returns a point in physical client coordinates.
		/// This is useful for calculating x and y values before being
		/// used in normal GDI calls. The refernce point data member allows
		/// for easy pixel adjustments of the entire screen.
		/// </summary>
		public static Point RefPtAdjust(Point pt)
		{
			return RefPtAdjust(pt.X,pt.Y);

		}

		/// <summary>
		/// This function returns a point in physical client coordinates.
		/// This is useful for calculating x and y values before being
		/// used in normal GDI calls. The refernce point data member allows
		/// for easy pixel adjustments of the entire screen.
		/// </summary>
		public static Point RefPtAdjust(int x, int y)
		{
			x += ReferencePt.X;
			y += ReferencePt.Y;
			Point pt = new Point(x,y);

			return pt;
		}

		/// <summary>
		/// This function returns a point in physical client coordinates.
		/// This is useful for calculating x and y values before being
		/// used in normal GDI calls. The refernce point data member allows
		/// for easy pixel adjustments of the entire screen.
		/// </summary>
		public static FPoint RefPtAdjust(FPoint pt)
		{
			return RefPtAdjust(pt.X,pt.Y);
		}

		/// <summary>
		/// This function returns a point in physical client coordinates.
		/// This is useful for calculating x and y values before being
		/// used in normal GDI calls. The refernce point data member allows
		/// for easy pixel adjustments of the entire screen.
		/// </summary>
		public static FPoint RefPtAdjust(double x, double y)
		{
			FPoint pt;
			
			x += ReferencePt.X; 
			y += ReferencePt.Y;
			pt = new FPoint(x,y);

			return pt;
		}

		/// <summary>
		/// This function returns a rectangle in physical client coordinates.
		/// This is useful for calculating x and y values before being
		/// used in normal GDI calls. The refernce point data member allows
		/// for easy pixel adjustments of the entire screen.
		/// </summary>
		public static Rectangle RefPtAdjust(Rectangle rect)
		{
			return RefPtAdjust(rect.X,rect.Y,rect.Width,rect.Height);
		}
		
		/// <summary>
		///  This function returns a rectangle in physical client coordinates.
		/// This is useful for calculating x and y values before being
		/// used in normal GDI calls. The refernce point data member allows
		/// for easy pixel adjustments of the entire screen.
		/// </summary>
		public static Rectangle RefPtAdjust(int x, int y, int w, int h)
		{
			Point pt;

			pt = RefPtAdjust(x,y);

			Rectangle rect = new Rectangle(pt.X,pt.Y,w,h);

			return rect;
		}

		/// <summary>
		/// This function returns a polyon in physical client coordinates.
		/// This is useful for calculating x and y values before being
		/// used in normal GDI calls. The refernce point data member allows
		/// for easy pixel adjustments of the entire screen.
		/// </summary>
		public static Polygon RefPtAdjust(Polygon poly)
		{
			return RefPtAdjust(poly.FPoints);
		}

		/// <summary>
		/// This function returns a polygon in physical client coordinates.
		/// This is useful for calculating x and y values before being
		/// used in normal GDI calls. The refernce point data member allows
		/// for easy pixel adjustments of the entire screen.
		/// </summary>
		public static Polygon RefPtAdjust(FPoint[] poly)
		{
            // The caller's array is changed in place, not copied. A null array, or one with fewer
            // than three points, gives null.
            FPoint[] result = poly;
			if(result != null)
			{
				if(result.Length > 2)
				{
					for(int i = 0; i < result.Length; i++)
						result[i] = RefPtAdjust(result[i]);
					
					return new Polygon(result);
				}
			}
			return null;
		}

		#region Font looking functions
		public static Font DpiAdjust(string name, float size, FontStyle style)
		{
			// Reads the raw field, not AutoScaleFactor, so InitBaseGlobals must have run first.
			// Dividing by the factor keeps text from being enlarged twice on a DPI-scaled display.
			return new Font(name,size/((float)_autoScaleFactor),style);
		}

		public static Font DpiAdjust(Font f)
		{
			return new Font(f.Name,f.Size/(float)(_autoScaleFactor),f.Style);
		}

		public static Font Zoom(string name, float size, FontStyle style)
		{
			return new Font(name,size*(float)ZoomFactor,style);
		}

		public static Font Zoom(Font f)
		{
			return new Font(f.Name,f.Size*(float)ZoomFactor,f.Style);
		}
		#endregion

		#region Zooming functions
		public static int Zoom(int val)
		{
			// Rounds half away from zero. The cast truncates toward zero, so negatives subtract .5
			// instead of adding it. At zoom 1.5, 3 gives 5 and -3 gives -5.
			if(val < 0)
				return (int)(val*ZoomFactor-.5);
			return (int)(val*ZoomFactor+.5);
		}

		public static double Zoom(double val)
		{
			return val*ZoomFactor;
		}

		public static Point Zoom(Point pt)
		{
			int x = pt.X;
			int y = pt.Y;

			if(x < 0)
				x = (int)(pt.X*ZoomFactor-.5);
			else
				x = (int)(pt.X*ZoomFactor+.5);
			if(y < 0)
				y = (int)(pt.Y*ZoomFactor-.5);
			else
				y = (int)(pt.Y*ZoomFactor+.5);
			return new Point(x,y);
		}

		public static FPoint Zoom(FPoint pt)
		{
			return new FPoint(pt.X*ZoomFactor,pt.Y*ZoomFactor);
		}

		public static FPoint Zoom(double x, double y)
		{
			return new FPoint(x*ZoomFactor,y*ZoomFactor);
		}

		public static Point Zoom(int x, int y)
		{
			if(x < 0)
				x = (int)(x*ZoomFactor-.5);
			else
				x = (int)(x*ZoomFactor+.5);
			if(y < 0)
				y = (int)(y*ZoomFactor-.5);
			else
				y = (int)(y*ZoomFactor+.5);
			return new Point(x,y);
		}

		public static void Zoom(ref Point pt)
		{
			double x = pt.X;
			double y = pt.Y;
            // The sign is tested on the original values, read before either field is overwritten.
            if(pt.X < 0)
				pt.X = (int)(x*ZoomFactor-.5);
			else
				pt.X= (int)(x*ZoomFactor+.5);
			if(pt.Y < 0)
				pt.Y = (int)(y*ZoomFactor-.5);
			else
				pt.Y = (int)(y*ZoomFactor+.5);
		}

		public static void Zoom(ref FPoint pt)
		{
			double x = pt.X, y = pt.Y;
            pt.X = x*ZoomFactor;
			pt.Y = y*ZoomFactor;
		}

		public static void Zoom(ref int x, ref int y)
		{
			double dx = x;
			double dy = y;

            if(x < 0)
				x = (int)(dx*ZoomFactor-.5);
			else
				x = (int)(dx*ZoomFactor+.5);
			if(y < 0)
				y = (int)(dy*ZoomFactor-.5);
			else
				y = (int)(dy*ZoomFactor+.5);
		}

		public static Rectangle Zoom(int x, int y, int w, int h)
		{
			double xx = x, yy = y, ww = w, hh = h;

            // All four values, size included, round half away from zero.
            if(x < 0)
				x = (int)((double)(xx*ZoomFactor)-.5);
			else
				x = (int)((double)(xx*ZoomFactor)+.5);
			if(y < 0)
				y = (int)((double)(yy*ZoomFactor)-.5);
			else
				y = (int)((double)(yy*ZoomFactor)+.5);			
			if(w < 0)
				w = (int)((double)(ww*ZoomFactor)-.5);
			else
				w = (int)((double)(ww*ZoomFactor)+.5);			
			if(h < 0)
				h = (int)((double)(hh*ZoomFactor)-.5);
			else
				h = (int)((double)(hh*ZoomFactor)+.5);			

			Rectangle rect = new Rectangle(x,y,w,h);
			return rect;
		}

		public static Rectangle Zoom(Rectangle rect)
		{
			double x = rect.X;
			double y = rect.Y;
			double w = rect.Width;
			double h = rect.Height;

			if(x < 0)
				rect.X = (int)(x*ZoomFactor-.5);
			else
				rect.X = (int)(x*ZoomFactor+.5);
			if(y < 0)
				rect.Y = (int)(y*ZoomFactor-.5);
			else
				rect.Y = (int)(y*ZoomFactor+.5);
            // Width and height always add .5, so a negative size rounds toward zero here. The
            // four-int overload rounds it away from zero instead.
            rect.Width = (int)(w*ZoomFactor+.5);
            rect.Height = (int)(h*ZoomFactor+.5);

			return rect;
		}

		public static void Zoom(ref Rectangle rect)
		{
			double x = rect.X;
			double y = rect.Y;
			double w = rect.Width;
			double h = rect.Height;
			if(x < 0)
				rect.X = (int)(x*ZoomFactor-.5);
			else
				rect.X = (int)(x*ZoomFactor+.5);
			if(y < 0)
				rect.Y = (int)(y*ZoomFactor-.5);
			else
				rect.Y = (int)(y*ZoomFactor+.5);
			rect.Width = (int)(w*ZoomFactor+.5);
			rect.Height = (int)(h*ZoomFactor+.5);

		}

		public static Line Zoom(Line line)
		{
			double x1 = line.PointA.X;
			double y1 = line.PointA.Y;
			double x2 = line.PointB.X;
			double y2 = line.PointB.Y;

			line.PointA = new FPoint((x1*ZoomFactor),(y1*ZoomFactor));
			line.PointB = new FPoint((x2*ZoomFactor),(y2*ZoomFactor));

			return line;
		}

		public static void Zoom(ref Line line)
		{
			double x1 = line.PointA.X;
			double y1 = line.PointA.Y;
			double x2 = line.PointB.X;
			double y2 = line.PointB.Y;

			line.PointA = new FPoint((x1*ZoomFactor),(y1*ZoomFactor));
			line.PointB = new FPoint((x2*ZoomFactor),(y2*ZoomFactor));
		}

		/// <summary>
		/// Changes the caller's array in place and returns that same array. Null or fewer than
		/// three points gives null.
		/// </summary>
		public static Point[] Zoom(Point[] polygon)
		{
			if(polygon != null)
			{
				if(polygon.Length > 2)
				{
					for(int i = 0; i < polygon.Length; i++)
						polygon[i] = Zoom(polygon[i]);
					return polygon;
				}
			}
			return null;
		}

		public static void Zoom(ref Point[] polygon)
		{
			if(polygon != null && polygon.Length > 2)
				for(int i = 0; i < polygon.Length; i++)
					polygon[i] = Zoom(polygon[i]);
		}

		public static Polygon Zoom(Polygon polygon)
		{
			if(polygon != null)
			{
				if(polygon.Points.Length > 2)
				{
					// Builds a new point array, so the source polygon is left unchanged.
					FPoint[] pts = new FPoint[polygon.Points.Length];
					for(int i = 0; i < polygon.Points.Length; i++)
						pts[i] = Zoom(polygon.FPoints[i]);
					return new Polygon(pts);
				}
			}
			return null;
		}

		public static void Zoom(ref Polygon polygon)
		{
			if(polygon != null && polygon.Points.Length > 2)
			{
				FPoint[] pts = new FPoint[polygon.Points.Length];

				for(int i = 0 ; i < polygon.Points.Length; i++)
					pts[i] = Zoom(polygon.FPoints[i]);

				// Replaces the caller's reference only when the polygon has at least three points;
				// otherwise it is left as it was.
				polygon = new Polygon(pts);
			}
		}
		#endregion

		#region Drawing functions
		#region Drawing images and icons

		public static void DrawIcon(Graphics g, Icon icon, int ix, int iy, bool useRefPt = false)
		{
			int x = ix;
			int y = iy;
			int w = icon.Width;
			int h = icon.Height;
            	
			if(useRefPt)
			{
				// The reference offset is added before zooming, so it scales with the drawing.
				x = x+ReferencePt.X;
				y = y+ReferencePt.Y;
			}

			x = Zoom(x);
			y = Zoom(y);
			w = Zoom(w);
			h = Zoom(h);

			// The icon is first rendered at its native size so the colour key can be applied while
			// the bitmap is stretched to the zoomed rectangle.
			Bitmap b = new Bitmap(icon.Width,icon.Height);
			Graphics bg = Graphics.FromImage(b);
			System.Drawing.Imaging.ImageAttributes ip = new System.Drawing.Imaging.ImageAttributes();

			bg.DrawIcon(icon,0,0);
			// Pixels of exactly this colour are drawn transparent.
			ip.SetColorKey(Color.FromArgb(128,0,0),Color.FromArgb(128,0,0));
			g.DrawImage(b,new Rectangle(x,y,w,h),0,0,icon.Width,icon.Height,GraphicsUnit.Pixel,ip);

			bg.Dispose();
			b.Dispose();
		}
		
		public static void DrawImage(Graphics g, Image image, int ix, int iy, bool useRefPt = false)
		{
			int x = ix;
			int y = iy;
			int w = image.Width;
			int h = image.Height;
            	
			if(useRefPt)
			{
				x = x+ReferencePt.X;
				y = y+ReferencePt.Y;
			}

			x = Zoom(x);
			y = Zoom(y);
			w = Zoom(w);
			h = Zoom(h);

			System.Drawing.Imaging.ImageAttributes ip = new System.Drawing.Imaging.ImageAttributes();


			ip.SetColorKey(Color.FromArgb(128,0,0),Color.FromArgb(128,0,0));
			g.DrawImage(image,new Rectangle(x,y,w,h),0,0,image.Width,image.Height,GraphicsUnit.Pixel,ip);
			
		}
		#endregion

		#region Drawing rectagules, ellipses, and polygons
		public static void DrawRectangle(Graphics g, Color color, int rx, int ry, int rw, int rh, bool useRefPt = false)
		{	
			int x1 = rx;
			int y1 = ry;
			int w = rw;
			int h = rh;
			// The right and bottom edges are inclusive, so the outline covers exactly w by h
			// pixels. The reference point and zoom are applied inside DrawLine.
			int x2 = x1+w-1;
			int y2 = y1+h-1;

			//The rectangle is drawn as four lines so it can be zoomed.
			
			DrawLine(g,color,x1,y1,x1,y2,useRefPt);//Left
			DrawLine(g,color,x2,y1,x2,y2,useRefPt);//Right
			DrawLine(g,color,x1,y1,x2,y1,useRefPt);//Top
			DrawLine(g,color,x1,y2,x2,y2,useRefPt);//Bottom
		}

		public static void DrawRectangle(Graphics g, Color color, Rectangle rect, bool useRefPt = false)
		{
			int x = rect.X;
			int y = rect.Y;
			int w = rect.Width;
			int h = rect.Height;

			DrawRectangle(g,color,x,y,w,h,useRefPt);
		}

		public static void DrawEllipse(Graphics g, Color color, int rx, int ry, int rw, int rh, bool useRefPt)
		{
            int x = rx;
			int y = ry;
			int w = rw;
			int h = rh;

			if(useRefPt)
			{
				x = x+ReferencePt.X;
				y = y+ReferencePt.Y;
			}

			x = Zoom(x);
			y = Zoom(y);
			w = Zoom(w);
			h = Zoom(h);
			
			Pen p = new Pen(color);
			g.DrawEllipse(p,x,y,w,h);
			p.Dispose();
		}

		public static void DrawEllipse(Graphics g, Color color, Rectangle rect, bool useRefPt)
		{
			int x = rect.X;
			int y = rect.Y;
			int w = rect.Width;
			int h = rect.Height;

			DrawEllipse(g,color,x,y,w,h,useRefPt);
		}

		public static void DrawPolygon(Graphics g, Color color, FPoint[] points, bool useRefPt = false)
		{
			Point[] p = new Point[points.Length];
			Pen pen;

			for(int i = 0; i < p.Length; i++)
			{
				// The offset and zoom are applied to the integer point, after the FPoint has been
				// converted. The caller's array is not modified.
				p[i] = points[i].Point;
				int x = p[i].X;
				int y = p[i].Y;
				
				if(useRefPt)
				{
					x = x+ReferencePt.X;
					y = y+ReferencePt.Y;
				}
				x = Zoom(x);
				y = Zoom(y);
				p[i] = new Point(x,y);
			}
			// DpiFactor is always 1, so the pen width equals the zoom factor.
			pen = new Pen(color,(float)Zoom(DpiFactor));
			g.DrawPolygon(pen,p);
			pen.Dispose();
		}

		public static void FillRectangle(Graphics g, Color color, int rx, int ry, int rw, int rh, bool useRefPt = false)
		{
			int x = rx;
			int y = ry;
			int w = rw;
			int h = rh;

			if(useRefPt)
			{
				x = x+ReferencePt.X;
				y = y+ReferencePt.Y;
			}

			x = Zoom(x);
			y = Zoom(y);
			w = Zoom(w);
			h = Zoom(h);
			
			Brush b = new SolidBrush(color);
			g.FillRectangle(b,x,y,w,h);
			b.Dispose();
		}

		public static void FillRectangle(Graphics g, Color color, Rectangle rect, bool useRefPt = false)
		{
			int x = rect.X;
			int y = rect.Y;
			int w = rect.Width;
			int h = rect.Height;

			FillRectangle(g,color,x,y,w,h,useRefPt);
		}

		public static void FillPolygon(Graphics g, Color color, FPoint[] points, bool useRefPt = false)
		{
			Point[] p = new Point[points.Length];
			Brush b;


			for(int i = 0; i < p.Length; i++)
			{
				p[i] = points[i].Point;
				int x = p[i].X;
				int y = p[i].Y;

				if(useRefPt)
				{
					x = x+ReferencePt.X;
					y = y+ReferencePt.Y;
				}
					
				x = Zoom(x);
				y = Zoom(y);

				p[i] = new Point(x,y);
			}

			b = new SolidBrush(color);
			g.FillPolygon(b,p);
			b.Dispose();
		}

		public static void FillPolygon(Graphics g, Color color, Point[] points, bool useRefPt = false)
		{
			Point[] p = new Point[points.Length];
			Brush b;

			for(int i = 0; i < p.Length; i++)
			{
				p[i] = points[i];
				int x = p[i].X;
				int y = p[i].Y;

				if(useRefPt)
				{
					x = x+ReferencePt.X;
					y = y+ReferencePt.Y;
				}

				x = Zoom(x);
				y = Zoom(y);

				p[i] = new Point(x,y);
			}

			b = new SolidBrush(color);
			g.FillPolygon(b,p);
			b.Dispose();
		}
		
		public static void FillEllipse(Graphics g, Color color, int rx, int ry, int rw, int rh, bool useRefPt)
		{
			int x = rx;
			int y = ry;
			int w = rw;
			int h = rh;

			if(useRefPt)
			{
				x = x+ReferencePt.X;
				y = y+ReferencePt.Y;
			}

			x = Zoom(x);
			y = Zoom(y);
			w = Zoom(w);
			h = Zoom(h);
			
			Brush b = new SolidBrush(color);
			g.FillEllipse(b,x,y,w,h);
			b.Dispose();
		}

		public static void FillEllipse(Graphics g, Color color, Rectangle rect, bool useRefPt)
		{
			int x = rect.X;
			int y = rect.Y;
			int w = rect.Width;
			int h = rect.Height;

			FillEllipse(g,color,x,y,w,h,useRefPt);
		}
		#endregion

		#region Drawing text
		public static void DrawString(Graphics g, string str, float fontSz, Color color, int x, int y, bool useRefPt = false)
		{
			Font f = new Font("Tahoma",fontSz,FontStyle.Bold);
			DrawString(g,str,f,color,x,y,useRefPt);
			f.Dispose();
		}

		public static void DrawString(Graphics g, string str, Font font, Color color, int sx, int sy, bool useRefPt = false)
		{
			int x = sx;
			int y = sy;

			if(useRefPt)
			{
				x = x+ReferencePt.X;
				y = y+ReferencePt.Y;
			}

			// The font size is scaled up by the zoom and then down by the DPI factor. For example,
			// 8pt at zoom 2 and a factor of 1.25 gives 12.8pt. Only the fonts made here are
			// disposed; the caller's font stays the caller's to dispose.
			Font zoomed = Zoom(font);
			font = DpiAdjust(zoomed);
			zoomed.Dispose();
			x = Zoom(x);
			y = Zoom(y);

			Brush b = new SolidBrush(color);
			g.DrawString(str,font,b,x,y);
			b.Dispose();
			font.Dispose();
		}

		public static void DrawString(Graphics g, string str, Font font, Color color, int sx, int sy, StringFormat format, bool useRefPt)
		{
			int x = sx;
			int y = sy;

			if(useRefPt)
			{
				x = x+ReferencePt.X;
				y = y+ReferencePt.Y;
			}

			Font zoomed = Zoom(font);
			font = DpiAdjust(zoomed);
			zoomed.Dispose();
			x = Zoom(x);
			y = Zoom(y);

			Brush b = new SolidBrush(color);
			g.DrawString(str,font,b,x,y,format);
			b.Dispose();
			font.Dispose();
		}

		public static void DrawString(Graphics g, string str, Font font, Color color, Rectangle rect, StringFormat format, bool useRefPt)
		{
			// The rectangle gets the reference offset and zoom; the dpi flag does not change a
			// rectangle.
			rect = MultiAdjust(rect,true,true,useRefPt);
			Font zoomed = Zoom(font);
			font = DpiAdjust(zoomed);
			zoomed.Dispose();
			Brush b = new SolidBrush(color);
			g.DrawString(str,font,b,rect,format);
			b.Dispose();
			font.Dispose();
		}
		#endregion

		#region Drawing lines
		public static void DrawLine(Graphics g, Color color, int lx1, int ly1, int lx2, int ly2, bool useRefPt = false)
		{
			int x1 = lx1;
			int y1 = ly1;
			int x2 = lx2;
			int y2 = ly2;

			if(useRefPt)
			{
				x1 += ReferencePt.X;
				y1 += ReferencePt.Y;
				x2 += ReferencePt.X;
				y2 += ReferencePt.Y;
			}

			x1 = Zoom(x1);
			y1 = Zoom(y1);
			x2 = Zoom(x2);
			y2 = Zoom(y2);

			// The line is thickened by drawing (int)ZoomFactor copies, each offset one pixel. A
			// horizontal or vertical line is first stretched by the same amount so the copies form
			// a full square block. At zoom 2, a vertical line from y 10 to 20 becomes 20 to 41 and
			// is drawn at x and x+1. At 1.5 the cast gives 1, so there is no stretch and a single
			// line.
			if(ZoomFactor > 1)
			{
				if(x1 == x2)
					y2 += (int)ZoomFactor-1;
				else if(y1 == y2)
					x2 += (int)ZoomFactor-1;
			}

			Pen pen = new Pen(color);
			for(int i = 0; i < (int)ZoomFactor; i++)
			{
				g.DrawLine(pen,x1,y1,x2,y2);
				if(x1==x2)
				{
					x1++;
					x2++;
				}
				else if(y1 == y2)
				{
					y1++;
					y2++;
				}
				else
				{
					x1++;x2++;
				}
			}
			pen.Dispose();
		}

		public static void DrawLine(Graphics g, Color color, Line line, bool zoom, bool dpiAdjust, bool useRefPt)
		{
			int x1 = line.PointA.Point.X;
			int x2 = line.PointB.Point.X;
			int y1 = line.PointA.Point.Y;
			int y2 = line.PointB.Point.Y;

			DrawLine(g,color,x1,y1,x2,y2,useRefPt);
		}
		#endregion

		#region Versitile Multiadjust functions

		public static Font MultiAdjust(string name, double size, FontStyle style, bool zoom = true, bool dpi = true)
		{
			return MultiAdjust(new Font(name,(float)size,style),zoom,dpi);
		}
		
		public static Font MultiAdjust(Font f, bool zoom = true, bool dpi = true)
		{
			// Works on a copy so the caller's font is never replaced.
			Font font = new Font(f.Name,f.Size,f.Style);

			if(dpi)font = DpiAdjust(font);
			if(zoom)font = Zoom(font);

			return font;
		}

		public static int MultiAdjust(int val, bool zoom = true, bool dpi = true)
		{
			// Only zoom applies to plain numbers; the dpi flag has no effect here.
			if(zoom)val = Zoom(val);
			return val;
		}

		public static double MultiAdjust(double val, bool zoom = true, bool dpi = true)
		{
			if(zoom)val = Zoom(val);
			return val;
		}

		public static FPoint MultiAdjust(FPoint pt, bool zoom = true, bool dpi = true, bool refpt = false)
		{
			if(refpt)pt = RefPtAdjust(pt);
			if(zoom)pt = Zoom(pt);

			return pt;
		}

		public static Point MultiAdjust(Point pt, bool zoom = true, bool dpi = true, bool refpt = false)
		{
			// The reference offset is added before zooming, so the offset is scaled too. At zoom
			// 2, (10,10) with reference (3,22) becomes (26,64).
			if(refpt)pt = RefPtAdjust(pt);
			if(zoom)pt = Zoom(pt);

			return pt;
		}

		public static Point MultiAdjust(int x, int y, bool zoom = true, bool dpi = true, bool refpt = false)
		{
			return MultiAdjust(new Point(x,y),zoom,dpi,refpt);
		}

		public static void MultiAdjust(ref Point pt, bool zoom, bool dpi, bool refpt)
		{
			pt = MultiAdjust(pt,zoom,dpi,refpt);
		}

		public static void MultiAdjust(ref int x, ref int y, bool zoom, bool dpi, bool refpt)
		{
			Point pt = MultiAdjust(new Point(x,y),zoom,dpi,refpt);
			x = pt.X;
			y = pt.Y;
		}

		public static Rectangle MultiAdjust(int x, int y, int w, int h, bool zoom = true, bool dpi = true, bool refpt = false)
		{
			return MultiAdjust(new Rectangle(x,y,w,h),zoom,dpi,refpt);
		}

		public static Rectangle MultiAdjust(Rectangle rect, bool zoom = true, bool dpi = true, bool refpt = false)
		{
			if(refpt)rect = RefPtAdjust(rect);
			if(zoom)rect = Zoom(rect);

			return rect;
		}

		public static void MultiAdjust(ref Rectangle rect, bool zoom, bool dpi, bool refpt)
		{
			rect = MultiAdjust(rect,zoom,dpi,refpt);
		}

		public static Line MultiAdjust(Line line, bool zoom = true, bool dpi = true, bool refpt = false)
		{
			if(refpt)line = new Line(RefPtAdjust(line.PointA),RefPtAdjust(line.PointB));
			if(zoom)line = Zoom(line);

			return line;
		}

		public static void MultiAdjust(ref Line line, bool zoom, bool dpi, bool refpt)
		{
			line = MultiAdjust(line,zoom,dpi,refpt);
		}

		public static FPoint[] MultiAdjust(FPoint[] polygon, bool zoom = true, bool dpi = true, bool refpt = false)
		{
			// Both helpers return null for fewer than three points, so callers should pass at
			// least three.
			Polygon poly = new Polygon(polygon);
			if(refpt)poly = RefPtAdjust(poly);
			if(zoom)poly = Zoom(poly);

			return poly.FPoints;
		}
		
		#endregion

		
		#endregion
	}
}
