/*
 * Shows an enlarged, pannable view of lanes, stop bars and threshold bin polygons, and reports
 * which bins the user picks through the GridClick event. Every source point is mapped by
 * subtracting a reference point and multiplying by _factor. OnPaint turns that mapped scene into a
 * window onto the dialog, and it stores the scroll offset in _xLoc/_yLoc. The mouse handlers use
 * that same offset to map cursor positions back into scene space. A left click picks one bin. A
 * left drag from a bin selects every bin crossed by the drag line. A drag with Ctrl held pans the
 * view.
 */
using System;
using System.Collections;
using System.Drawing.Text;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LorvoRa;
using SSMCommon;

namespace VelroVan
{                          
	/// <summary>
	/// Each entry of the thresholdPolys list is a Polygon[] for one beam, indexed by bin. The
	/// matching entry of thresholds is an int[] of values that sets each bin's fill colour.
	/// </summary>
	public class ThresholdZoomDlg : BaseDlgBox
	{
		/// <summary>
		/// selectedBins is always sized [16, 80] and indexed [beam, bin], so a beam index of 16 or
		/// more, or a bin index of 80 or more, throws when a selection is built.
		/// </summary>
		public delegate void ThresholdZoomDlgEvent(object sender, bool[,] selectedBins);
		public event ThresholdZoomDlgEvent GridClick;
		private Font _font;
		private ArrayList _thresholdPolys;
		private ArrayList _thresholds;
		/// <summary>
		/// Zoom centre in scaled scene coordinates, (source − reference) × _factor; OnPaint centres
		/// the visible window on it.
		/// </summary>
		private Point _pt;
		/// <summary>
		/// Scale applied to every source point; it starts at 2 and only ZoomPoint changes it, by
		/// growing it one step at a time.
		/// </summary>
		private int _factor; //2
		private int _refX;
		private int _refY;
		/// <summary>
		/// Scroll offset of the scene bitmap inside the visible window, set by OnPaint; it is
		/// always zero or negative after clamping, and mouse hit tests rely on the value from the
		/// last paint.
		/// </summary>
		private int _xLoc;
		private int _yLoc;
		private int _clickedBeam;
		private int _clickedBin;
		private Icon _clickMark;
		private int _mouseDownX;
		private int _mouseDownY;
		private int _mouseMoveX;
		private int _mouseMoveY;
		/// <summary>
		/// _moved is set by a Ctrl-drag pan and tells OnMouseUp to commit the pan instead of
		/// raising a selection; _beamClick tells OnPaint to draw the click mark.
		/// </summary>
		private bool _moved;
		private bool _beamClick;
		/// <summary>
		/// Pan delta in pixels since mouse down; OnPaint adds it to _pt live, and OnMouseUp folds
		/// it into _pt and then clears it.
		/// </summary>
		private int _moveX;
		private int _moveY;
		private Polygon[] _lanes;
		private Polygon[] _stopbars;
		/// <summary>
		/// Drag rectangle in dialog pixels; a zero size means a single click, and any nonzero size
		/// means a line selection.
		/// </summary>
		private Rectangle _regionRect;
		/// <summary>
		/// Inset of the drawing area inside the dialog, matching where OnPaint places the window
		/// bitmap.
		/// </summary>
		private int _xOffset;
		private int _yOffset;
		/// <summary>
		/// True while Ctrl is held, which turns a left drag into a pan.
		/// </summary>
		private bool _moveGrid;

		//Constructors -----------------------------------------------------------------------------/
		public ThresholdZoomDlg(Polygon[] lanes, Polygon[] stopbars, ArrayList thresholdPolys,
			ArrayList thresholds, Point pt, int tab)
		{
			_thresholdPolys = thresholdPolys;
			_thresholds = thresholds;
			_lanes = lanes;
			_stopbars = stopbars;
			_factor = 2;
			_refX = BaseGlobals.ReferencePt.X + 17;
			// The vertical reference shift depends on the tab: 60 for tab 3 and 34 for the others.
			if (tab == 3)
				_refY = BaseGlobals.ReferencePt.Y + 60;
			else
				_refY = BaseGlobals.ReferencePt.Y + 34;
			// Example with a reference point of (100, 50) and a tab other than 3: _refX = 117 and
			// _refY = 84. A point of (167, 134) then maps to ((167−117)×2, (134−84)×2) = (100,
			// 100).
			_pt = new Point((pt.X - _refX) * _factor, (pt.Y - _refY) * _factor);
			_xLoc = 0;
			_yLoc = 0;
			_font = new Font("Tahoma", 8, FontStyle.Bold);
			Title = SSMMatrixStrings.STR("Zoomed Thresholds");
			// The mouse-down position starts at the zoom centre, so the first paint builds its
			// drag line from defined values.
			_mouseDownX = _pt.X;
			_mouseDownY = _pt.Y;
			_regionRect = new Rectangle(0, 0, 0, 0);
			_xOffset = BaseGlobals.MultiAdjust(5, true, true);
			_yOffset = BaseGlobals.MultiAdjust(18, true, true);
			// −1 means no bin is under the cursor; OnMouseMove and OnMouseUp check for this before
			// they act.
			_clickedBin = _clickedBeam = -1;
			Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
				"VelroVan.SetupJob.Graphics.clickMark.ico");
			// The icon is loaded at 13×13, and OnPaint subtracts 6 from each coordinate to centre
			// it on the click point.
			_clickMark = new Icon(iconStream, 13, 13);
			this.Width = 222;
			this.Height = 222;
			this.DragAbility = DragState.BottomRightOnly;
			this.ShowTitleBar = true;
		}

		//Properties -------------------------------------------------------------------------------/
		public Point ZoomLocation
		{
			// Uses the current _factor, so a new location lines up with the present zoom level.
			set
			{
				_pt = new Point((value.X - _refX) * _factor, (value.Y - _refY) * _factor);
				Refresh();
			}
		}

		public ArrayList Thresholds
		{
			set
			{
				_thresholds = value;
				Refresh();                                    
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Pressing Ctrl clears any drag rectangle, so a pan that follows cannot also produce a
			// line selection.
			if (e.KeyCode == Keys.ControlKey)
			{
				_regionRect = new Rectangle(0, 0, 0, 0);
				_moveGrid = true;
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (e.KeyCode == Keys.ControlKey)
				_moveGrid = false;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				_moved = false;
				_beamClick = false;
				// A new click first erases the previous selection line from the display.
				if (_regionRect.Width > 0 || _regionRect.Height > 0)
				{
					_regionRect = new Rectangle(0, 0, 0, 0);
					Refresh();
				}
				// Only presses inside the inset drawing area count as bin clicks; presses outside
				// go to the base dialog, for example its title-bar buttons.
				if (e.X >= _xOffset && e.X <= this.Width - _xOffset && e.Y >= _yOffset &&
					e.Y <= this.Height - _xOffset)
				{
					_mouseMoveX = _mouseDownX = e.X;
					_mouseMoveY = _mouseDownY = e.Y;
					_beamClick = true;
					bool beamFound = false;
					for (int i = 0; i < _thresholdPolys.Count; i++)
					{
						Polygon[] thresholdPolys2 = (Polygon[]) _thresholdPolys[i];
						for (int j = 0; j < thresholdPolys2.Length; j++)
						{
							if (thresholdPolys2[j] == null)
								continue;
							FPoint[] old_pt = thresholdPolys2[j].FPoints;
							FPoint[] new_pt = new FPoint[old_pt.Length];
							// Only the first four corners are mapped, so every bin polygon is
							// treated as a quadrilateral.
							new_pt[0] = new FPoint((old_pt[0].X - _refX) * _factor, (old_pt[0].Y -
                                                   _refY) * _factor);
							new_pt[1] = new FPoint((old_pt[1].X - _refX) * _factor, (old_pt[1].Y -
                                                   _refY) * _factor);
							new_pt[2] = new FPoint((old_pt[2].X - _refX) * _factor, (old_pt[2].Y -
                                                   _refY) * _factor);
							new_pt[3] = new FPoint((old_pt[3].X - _refX) * _factor, (old_pt[3].Y -
                                                   _refY) * _factor);
							Polygon newPoly = new Polygon(new_pt);
							// The cursor is mapped into scene space by removing the drawing inset
							// and the scroll offset, then dividing by ZoomFactor × DpiFactor. With
							// _xLoc = −94, _xOffset = 5, e.X = 105 and a scale of 1, the scene x
							// is 105 + 94 − 5 = 194.
							if (newPoly.Contains(new FPoint((int) ((e.X - _xLoc - _xOffset) /
								(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)),
								(int) ((e.Y - _yLoc - _yOffset) /
								(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)))))
							{
								_clickedBeam = i;
								_clickedBin = j;
								Refresh();
								beamFound = true;
								break;
							}
						}
						// The first bin that contains the point wins, and the search stops there.
						if (beamFound)
							break;
					}
				}
					// else left-click on menubar buttons (for maximize button)
				else
					base.OnMouseDown(e);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Drags only take effect when the mouse press landed on a bin; any other move is
			// passed to the base dialog.
			if (_clickedBeam >= 0 && e.Button == MouseButtons.Right)
				return;
			if (_clickedBeam >= 0 && e.Button == MouseButtons.Left)
			{
				if (_moveGrid)
				{
					_moveX = e.X - _mouseDownX;
					_moveY = e.Y - _mouseDownY;
					_moved = true;
					_beamClick = false;
				}
				else
				{
					// The rectangle is normalised so its origin is the top-left of the drag and
					// its size is never negative.
					int oldX = e.X;
					int oldY = e.Y;
					_mouseMoveX = e.X;
					_mouseMoveY = e.Y;
					int width = _mouseDownX - e.X;
					int height = _mouseDownY - e.Y;
					if (_mouseDownX < e.X)
					{
						oldX = _mouseDownX;
						width = e.X - _mouseDownX;
					}
					if (_mouseDownY < e.Y)
					{
						oldY = _mouseDownY;
						height = e.Y - _mouseDownY;
					}
					_regionRect = new Rectangle(oldX, oldY, width, height);
				}
				Refresh();
			}
			else
				base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// A pan is committed to _pt on release; it clears _moveX/_moveY so the pan is not
			// counted twice.
			if (_moved)
			{
				_pt.X += _moveX;
				_pt.Y += _moveY;
				_moveX = 0;
				_moveY = 0;
			}
			if (!_moved && GridClick != null && _clickedBin >= 0 && _clickedBeam >= 0)
			{
				if (_regionRect.Width == 0 && _regionRect.Height == 0)
				{
					// A plain click with no drag selects exactly the single bin under the press.
					bool[,] _selectedBins = new bool[16, 80];
					_selectedBins[_clickedBeam, _clickedBin] = true;
					GridClick(this, _selectedBins);
				}
				else
				{
					bool[,] _selectedBins = new bool[16, 80];
					// A drag selects each bin whose polygon crosses the straight line from the
					// press point to the last move point. The bin must also have its centre inside
					// the computed visible bounds.
					for (int i = 0; i < _thresholdPolys.Count; i++)
					{
						Polygon[] thresholdPolys2 = (Polygon[]) _thresholdPolys[i];
						for (int j = 0; j < thresholdPolys2.Length; j++)
						{
							if (thresholdPolys2[j] == null)
								continue;
							FPoint[] old_pt = thresholdPolys2[j].FPoints;
							FPoint[] new_pt = new FPoint[old_pt.Length];
							new_pt[0] = new FPoint((old_pt[0].X - _refX) * _factor, (old_pt[0].Y -
                                                   _refY) * _factor);
							new_pt[1] = new FPoint((old_pt[1].X - _refX) * _factor, (old_pt[1].Y -
                                                   _refY) * _factor);
							new_pt[2] = new FPoint((old_pt[2].X - _refX) * _factor, (old_pt[2].Y -
                                                   _refY) * _factor);
							new_pt[3] = new FPoint((old_pt[3].X - _refX) * _factor, (old_pt[3].Y -
                                                   _refY) * _factor);
							Polygon polyX = new Polygon(new_pt);
							Rectangle actual_rect = UnadjustLocation(_regionRect);
							actual_rect.X = (int) ((_regionRect.X - _xLoc - _xOffset) /
								(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
							actual_rect.Y = (int) ((_regionRect.Y - _yLoc - _yOffset) /
								(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

							int actual_mousedown_x = (int) ((_mouseDownX - _xLoc - _xOffset) /
								(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
							int actual_mousedown_y = (int) ((_mouseDownY - _yLoc - _yOffset) /
								(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
							int actual_mousemove_x = (int) ((_mouseMoveX - _xLoc - _xOffset) /
								(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
							int actual_mousemove_y = (int) ((_mouseMoveY - _yLoc - _yOffset) /
								(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
							Line regionLine = new Line(new FPoint(actual_mousedown_x, actual_mousedown_y),
								new FPoint(actual_mousemove_x, actual_mousemove_y));
							if (polyX.Intersects(regionLine))
							{
								// The visible bounds come from the scroll offset and the window
								// size divided by ZoomFactor × _factor. The bin centre is its
								// bounding-box midpoint divided by _factor.
								double visible_top = -_yLoc / (BaseGlobals.ZoomFactor * _factor);
                                double visible_bottom = visible_top + (this.Height - _yOffset) /
									(BaseGlobals.ZoomFactor * _factor);
								double visible_left = -_xLoc / (BaseGlobals.ZoomFactor * _factor);
                                double visible_right = visible_left + (this.Width - _xOffset) /
									(BaseGlobals.ZoomFactor * _factor);
								double cent_x = ((polyX.Left + polyX.Right) / 2.0) / _factor;
								double cent_y = ((polyX.Top + polyX.Bottom) / 2.0) / _factor;
								if (cent_x >= visible_left && cent_x <= visible_right && cent_y >=
									visible_top && cent_y <= visible_bottom)
									_selectedBins[i, j] = true;
							}
						}
					}
					GridClick(this, _selectedBins);
				}
			}
			base.OnMouseUp(e);
			// The clicked-bin state is cleared after every release, so the next drag needs a new
			// press on a bin.
			_clickedBeam = -1;
			_clickedBin = -1;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Draws into the dialog's backing bitmap. The scene is drawn into bm at full scaled
			// size, then bm is copied into the smaller window bitmap bm2 at the scroll offset, and
			// bm2 is placed at the drawing inset.
			Graphics g = Graphics.FromImage(_bitmap);
			SolidBrush brush = new SolidBrush(Color.Black);
			// The scene bitmap grows with _factor, so each zoom step enlarges the area that can be
			// scrolled.
			Bitmap bm = new Bitmap(BaseGlobals.MultiAdjust(201, true, true) * _factor,
				BaseGlobals.MultiAdjust(201, true, true) * _factor);
			Bitmap bm2 = new Bitmap(this.Width - BaseGlobals.MultiAdjust(10, true, true),
				this.Height - BaseGlobals.MultiAdjust(23, true, true));
			Graphics g2 = Graphics.FromImage(bm);
			g2.Clear(Color.White);
			// Lanes are filled first and stop bars are painted white over them; bins are drawn on
			// top, and outlines are drawn last so they stay visible.
			for (int i = 0; i < _lanes.Length; i++)
				if (_lanes[i].FPoints != null)
				{
					FPoint[] new_pt = new FPoint[ _lanes[i].FPoints.Length];
					for (int j = 0; j < new_pt.Length; j++)
						new_pt[j] = new FPoint(
							(_lanes[i].FPoints[j].X - _refX) * _factor,
							(_lanes[i].FPoints[j].Y - _refY) * _factor);
					BaseGlobals.FillPolygon(g2, MatrixColors._ThresholdLane, new_pt,false);
				}
			for (int i = 0; i < _stopbars.Length; i++)
				if (_stopbars[i].FPoints != null)
				{
					FPoint[] new_pt = new FPoint[ _stopbars[i].FPoints.Length];
					for (int j = 0; j < new_pt.Length; j++)
						new_pt[j] = new FPoint(
							(_stopbars[i].FPoints[j].X - _refX) * _factor,
							(_stopbars[i].FPoints[j].Y - _refY) * _factor);
					BaseGlobals.FillPolygon(g2, Color.White, new_pt,false);
				}
			ArrayList drawBins = new ArrayList();
			int actual_mousedown_x = (int) ((_mouseDownX - _xLoc - _xOffset) /
				(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			int actual_mousedown_y = (int) ((_mouseDownY - _yLoc - _yOffset) /
				(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			int actual_mousemove_x = (int) ((_mouseMoveX - _xLoc - _xOffset) /
				(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			int actual_mousemove_y = (int) ((_mouseMoveY - _yLoc - _yOffset) /
				(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			Line regionLine = new Line(new FPoint(actual_mousedown_x, actual_mousedown_y),
				new FPoint(actual_mousemove_x, actual_mousemove_y));
			for (int i = 0; i < _thresholdPolys.Count; i++)
			{
				Polygon[] thresholdPolys2 = (Polygon[]) _thresholdPolys[i];
				for (int j = 0; j < thresholdPolys2.Length; j++)
				{
					if(thresholdPolys2[j] == null)
						continue;
					FPoint[] old_pt = thresholdPolys2[j].FPoints;
					FPoint[] new_pt = new FPoint[old_pt.Length];
					new_pt[0] = new FPoint((old_pt[0].X - _refX) * _factor, (old_pt[0].Y - _refY) * _factor);
					new_pt[1] = new FPoint((old_pt[1].X - _refX) * _factor, (old_pt[1].Y - _refY) * _factor);
					new_pt[2] = new FPoint((old_pt[2].X - _refX) * _factor, (old_pt[2].Y - _refY) * _factor);
					new_pt[3] = new FPoint((old_pt[3].X - _refX) * _factor, (old_pt[3].Y - _refY) * _factor);
					// Each bin's value picks its fill colour; a white result leaves the bin
					// unfilled, showing the lane beneath, and only its black outline is drawn.
					Color thresholdColor = ThresholdAdjustDlg.GetValColor(
						((int[]) _thresholds[i])[j]);
					if(thresholdColor!=Color.White )
						BaseGlobals.FillPolygon(g2, thresholdColor, new_pt,false);
					BaseGlobals.DrawPolygon(g2, Color.Black, new_pt,false);
					Polygon polyX = new Polygon(new_pt);
					Rectangle actual_rect = UnadjustLocation(_regionRect);
					actual_rect.X = (int) ((_regionRect.X - _xLoc - _xOffset) /
						(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
					actual_rect.Y = (int) ((_regionRect.Y - _yLoc - _yOffset) /
						(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

					// Bins crossed by the drag line are outlined in cyan after all fills are done,
					// but only when the drag rectangle origin is not (0, 0); that origin is the
					// cleared state.
					if (polyX.Intersects(regionLine))
					{
						if (_regionRect.X != 0 || _regionRect.Y != 0)
							drawBins.Add(polyX.FPoints);
					}
				}
			}
			for(int i=0; i<drawBins.Count; i++)
				BaseGlobals.DrawPolygon(g2, Color.Cyan, (FPoint[])drawBins[i],false);
			for (int i = 0; i < _lanes.Length; i++)
				if (_lanes[i].FPoints != null)
				{
					FPoint[] new_pt = new FPoint[ _lanes[i].FPoints.Length];
					for (int j = 0; j < new_pt.Length; j++)
						new_pt[j] = new FPoint(
							(_lanes[i].FPoints[j].X - _refX) * _factor,
							(_lanes[i].FPoints[j].Y - _refY) * _factor);
					BaseGlobals.DrawPolygon(g2, Color.White, new_pt,false);
				}
			for (int i = 0; i < _stopbars.Length; i++)
				if (_stopbars[i].FPoints != null)
				{
					FPoint[] new_pt = new FPoint[ _stopbars[i].FPoints.Length];
					for (int j = 0; j < new_pt.Length; j++)
						new_pt[j] = new FPoint(
							(_stopbars[i].FPoints[j].X - _refX) * _factor,
							(_stopbars[i].FPoints[j].Y - _refY) * _factor);
					BaseGlobals.DrawPolygon(g2, Color.White, new_pt,false);
				}
			Graphics g3 = Graphics.FromImage(bm2);
			// set upper left corner according to _pt
			// also apply the x and y movements from the moveX/Y's
			Point ptX = new Point(_pt.X + _moveX, _pt.Y + _moveY);
			// center the upper left corner in the middle of the bitmap
			_xLoc = (-ptX.X) + (bm2.Width / 2);
			_yLoc = (-ptX.Y) + (bm2.Height / 2);
			// make sure the displays don't scroll beyond limits
			if ((bm.Width - ptX.X) < bm2.Width)
				_xLoc = -(bm.Width - bm2.Width);
			if ((bm.Height - ptX.Y) < bm2.Height)
				_yLoc = -(bm.Height - bm2.Height);
			// Example with bm 402 wide and bm2 212 wide: ptX.X = 200 gives _xLoc = −200 + 106 =
			// −94. ptX.X = 380 leaves only 22 pixels to the right, so _xLoc becomes −190. ptX.X =
			// 50 gives 56, which is clamped to 0.
			if (_xLoc > 0)
				_xLoc = 0;
			if (_yLoc > 0)
				_yLoc = 0;
			g3.DrawImage(bm, _xLoc, _yLoc);
			g.DrawImage(bm2, BaseGlobals.MultiAdjust(5,true,true), BaseGlobals.MultiAdjust(18,true,true));
			// The click mark appears only for a bin click with no drag; its position is the press
			// point divided by ZoomFactor × DpiFactor.
			if (_beamClick && _regionRect.Width == 0 && _regionRect.Height == 0)
			{
				Point ptC = UnadjustLocation(new FPoint(_mouseDownX, _mouseDownY)).Point;
				BaseGlobals.DrawIcon(g, _clickMark, ptC.X - 6, ptC.Y - 6, false);
			}
			// The selection line is drawn twice, black and then white one pixel lower-right, so it
			// shows on both light and dark areas.
			if (_regionRect.Width > 0 || _regionRect.Height > 0)
			{
				g.DrawLine(new Pen(Color.Black), _mouseDownX, _mouseDownY, _mouseMoveX, _mouseMoveY);
				g.DrawLine(new Pen(Color.White), _mouseDownX + 1, _mouseDownY + 1, _mouseMoveX + 1, _mouseMoveY + 1);
			}
			// The base paint runs after the backing bitmap is complete; the temporary graphics and
			// bitmaps are then released.
			base.OnPaint(e);
			g.Dispose();
			g2.Dispose();
			g3.Dispose();
			bm.Dispose();
			bm2.Dispose();
		}

		/// <summary>
		/// Zooming in adds one to _factor; with zoom false the scale stays the same, and only the
		/// centre is recomputed from the new point.
		/// </summary>
		public void ZoomPoint(Point pt, bool zoom)
		{
			if (zoom)
				_factor++;
			_pt = new Point((pt.X - _refX) * _factor, (pt.Y - _refY) * _factor);
			Refresh();
		}

		/// <summary>
		/// Converts dialog pixels to unscaled units by dividing by ZoomFactor × DpiFactor.
		/// </summary>
		private FPoint UnadjustLocation(FPoint point)
		{
			return new FPoint(point.X /
				(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor), point.Y /
				(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
		}

		/// <summary>
		/// Same conversion as the point version, but the width and height are truncated to whole
		/// pixels.
		/// </summary>
		private Rectangle UnadjustLocation(Rectangle rect)
		{
			FPoint pt = new FPoint(rect.X /
				(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor), rect.Y /
				(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			int width = (int) (rect.Width /
				(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			int height = (int) (rect.Height /
				(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			return new Rectangle(pt.Point.X, pt.Point.Y, width, height);
		}
	}
}
