/*
 * Paints the setup form's detection view: lanes with their direction arrows, stopbars and node
 * icons, plus overlay backgrounds, the perimeter mask, click feedback, the sensor marker and the
 * selected zone outline. DrawLanes(g) draws the edit list and can then layer the saved or auto
 * list on top; each lane goes through DrawLanes(g, lanes, type), which calls DrawLaneComponents
 * and DrawLaneDirection. The shared flags _currentTab, _overlaySavedCfg, _overlayAutoCfg and
 * _overlayThreshold choose which lists are drawn and in which colors. DrawLaneDirection also
 * rewrites the _directionPoly and _directionRect fields each time it runs. IsPointInBeam decides
 * which shapes are drawn at all.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using LorvoRa;
using SSMCommon;
using SSMXProtocol;
using WxCommunication;

namespace VelroVan
{
	public partial class SetupForm : BaseForm
	{
		#region PrivateMethods

		/// <summary>
		/// Draws two arrows for a lane: one near the first node and one near the last, each shaped
		/// by lane.State. The lane needs at least two nodes; with exactly two, both arrows sit on
		/// the same segment, one at each end. Lime replaces the given color for an arrow whose
		/// _directionNClick flag is set, but only when selected is true.
		/// </summary>
		private void DrawLaneDirection(Graphics g, Lane lane, Color color, bool selected)
		{
			Node[]		nodes = lane.Nodes;
			Color		color1 = color;
			Color		color2 = color;
			int			directionOffset = 15;
			// Invalid lanes get no arrows, and their hit polygons and rectangles keep their old
			// values.
			if(lane.State == Lane.LaneState.invalid) { return; }

			// Every shape is an outline of 16 points in a local frame whose +X axis is the arrow's
			// forward direction. Shapes with fewer corners repeat their last point to fill the
			// unused slots, so one array size and one transform loop serve every state.
			const int	ptCount = 16;
			FPoint[] 	points = new FPoint[ptCount];
			FPoint[]	rotated = new FPoint[ptCount];
			int			reversedOffset = 6;

			switch(lane.State)
			{
				case Lane.LaneState.counting:
					points[0] = new FPoint(-6.0, 0.0);
					points[1] = new FPoint(-2.0, -4.0);
					points[2] = new FPoint(-2.0, -1.0);
					points[3] = new FPoint( 3.0, -1.0);
					points[4] = new FPoint( 3.0, -4.0);
					points[5] = new FPoint( 7.0,  0.0);
					points[6] = new FPoint( 3.0,   4.0);
					points[7] = new FPoint( 3.0,   1.0);
					points[8] = new FPoint(-2.0,  1.0);
					points[9] = new FPoint(-2.0,   4.0);
					points[10] = new FPoint(-2.0,   4.0);
					points[11] = new FPoint(-2.0,   4.0);
					points[12] = new FPoint(-2.0,   4.0);
					points[13] = new FPoint(-2.0,   4.0);
					points[14] = new FPoint(-2.0,   4.0);
					points[15] = new FPoint(-2.0,   4.0);
					break;

				case Lane.LaneState.turnLeft:
					points[0] = new FPoint(-7.0,  -3.0);
					points[1] = new FPoint( 3.0,  -3.0);
					points[2] = new FPoint( 3.0,  -6.0);
					points[3] = new FPoint( 7.0,  -2.0);
					points[4] = new FPoint( 3.0,   2.0);
					points[5] = new FPoint( 3.0,  -1.0);
					points[6] = new FPoint(-2.0,  -1.0);
					points[7] = new FPoint(-2.0,   2.0);
					points[8] = new FPoint( 1.0,   2.0);
					points[9] = new FPoint(-3.0,   6.0);
					points[10] = new FPoint(-7.0,   2.0);
					points[11] = new FPoint(-4.0,   2.0);
					points[12] = new FPoint(-4.0,  -1.0);
					points[13] = new FPoint(-7.0,  -1.0);
					points[14] = new FPoint(-7.0,  -1.0);
					points[15] = new FPoint(-7.0,  -1.0);
					break;

				case Lane.LaneState.turnRight:
					points[0] = new FPoint(-6.0,  -3.0);
					points[1] = new FPoint( 4.0,  -3.0);
					points[2] = new FPoint( 4.0,   2.0);
					points[3] = new FPoint( 7.0,   2.0);
					points[4] = new FPoint( 3.0,   6.0);
					points[5] = new FPoint(-1.0,   2.0);
					points[6] = new FPoint( 2.0,   2.0);
					points[7] = new FPoint( 2.0,  -1.0);
					points[8] = new FPoint(-6.0,  -1.0);
					points[9] = new FPoint(-6.0,  -1.0);
					points[10] = new FPoint(-6.0,  -1.0);
					points[11] = new FPoint(-6.0,  -1.0);
					points[12] = new FPoint(-6.0,  -1.0);
					points[13] = new FPoint(-6.0,  -1.0);
					points[14] = new FPoint(-6.0,  -1.0);
					points[15] = new FPoint(-6.0,  -1.0);
					break;

				case Lane.LaneState.rightThenLeft:
					points[0] = new FPoint(-7.0,   1.0);
					points[1] = new FPoint(-4.0,   1.0);
					points[2] = new FPoint(-4.0,  -2.0);
					points[3] = new FPoint(-7.0,  -2.0);
					points[4] = new FPoint(-3.0,  -6.0);
					points[5] = new FPoint( 1.0,  -2.0);
					points[6] = new FPoint(-2.0,  -2.0);
					points[7] = new FPoint(-2.0,   1.0);
					points[8] = new FPoint( 3.0,   1.0);
					points[9] = new FPoint( 3.0,  -2.0);
					points[10] = new FPoint( 7.0,   2.0);
					points[11] = new FPoint( 3.0,   6.0);
					points[12] = new FPoint( 3.0,   3.0);
					points[13] = new FPoint(-7.0,   3.0);
					points[14] = new FPoint(-7.0,   3.0);
					points[15] = new FPoint(-7.0,   3.0);
					break;

				case Lane.LaneState.leftThenRight:
					points[0] = new FPoint(-6.0,   1.0);
					points[1] = new FPoint( 2.0,   1.0);
					points[2] = new FPoint( 2.0,  -2.0);
					points[3] = new FPoint(-1.0,  -2.0);
					points[4] = new FPoint( 3.0,  -6.0);
					points[5] = new FPoint( 7.0,  -2.0);
					points[6] = new FPoint( 4.0,  -2.0);
					points[7] = new FPoint( 4.0,   3.0);
					points[8] = new FPoint(-6.0,   3.0);
					points[9] = new FPoint(-6.0,   3.0);
					points[10] = new FPoint(-6.0,   3.0);
					points[11] = new FPoint(-6.0,   3.0);
					points[12] = new FPoint(-6.0,   3.0);
					points[13] = new FPoint(-6.0,   3.0);
					points[14] = new FPoint(-6.0,   3.0);
					points[15] = new FPoint(-6.0,   3.0);
					break;

				default:
					points[0] = new FPoint(-5.0, -1.0);
					points[1] = new FPoint( 3.0, -1.0);
					points[2] = new FPoint( 3.0, -4.0);
					points[3] = new FPoint( 7.0,  0.0);
					points[4] = new FPoint( 3.0,  4.0);
					points[5] = new FPoint( 3.0,  1.0);
					points[6] = new FPoint(-5.0,  1.0);
					points[7] = new FPoint(-5.0,  1.0);
					points[8] = new FPoint(-5.0,  1.0);
					points[9] = new FPoint(-5.0,  1.0);
					points[10] = new FPoint(-5.0,  1.0);
					points[11] = new FPoint(-5.0,  1.0);
					points[12] = new FPoint(-5.0,  1.0);
					points[13] = new FPoint(-5.0,  1.0);
					points[14] = new FPoint(-5.0,  1.0);
					points[15] = new FPoint(-5.0,  1.0);
					break;
			}

			// The first arrow is placed from the transformed first segment. Its anchor is the
			// midpoint between node 0 and the point FindPointOnLine gives for directionOffset
			// (15). The angle is that of the vector from node 1 to node 0.
			Line		line = new Line(TransformLocation(nodes[0].Location),
										TransformLocation(nodes[1].Location));
			FPoint		pt1 = line.PointA;
			FPoint		pt2 = line.FindPointOnLine(directionOffset);
			FPoint		midPoint = new Line(pt1, pt2).Midpoint;
			double		angle = Math.Atan2(line.PointA.Y - line.PointB.Y,
										   line.PointA.X - line.PointB.X);

			// Each template point is shifted 6 along X and has its X negated, so the template's
			// forward axis now points from node 0 toward node 1. It is then rotated by the angle
			// through a polar round trip. Example with the default arrow and angle 0: tip (7,0)
			// becomes (13,0), then (-13,0), and stays at (-13,0). That is 13 units from the anchor
			// toward node 1.
			reversedOffset = 6;
			for(int i = 0; i < points.Length; i++)
			{
				rotated[i] = new FPoint(points[i].X + reversedOffset, points[i].Y);
				rotated[i].X *= -1.0;
				double		rotatedMagnitude = Math.Sqrt(rotated[i].X * rotated[i].X +
														 rotated[i].Y * rotated[i].Y);
				double		rotatedAngle = Math.Atan2(rotated[i].Y, rotated[i].X);

				rotated[i].X = rotatedMagnitude * Math.Cos(rotatedAngle + angle);
				rotated[i].Y = rotatedMagnitude * Math.Sin(rotatedAngle + angle);
			}

			// The translation is a separate pass after the rotation, so every point is rotated
			// about the origin before it is moved to the segment.
			for(int i = 0; i < rotated.Length; i++)
			{
				rotated[i].X = rotated[i].X + midPoint.X;
				rotated[i].Y = rotated[i].Y + midPoint.Y;
			}

			if(_direction1Click && selected) { color1 = Color.Lime; }
			// The beam test uses the untransformed node locations, 8 units along the segment. An
			// arrow whose start lies outside the beam is not painted, but its hit polygon and
			// rectangle are still rebuilt below.
			Line beam = new Line(nodes[0].Location, nodes[1].Location);
			if(IsPointInBeam(FindPointOnLine(beam,8.0), false))
				BaseGlobals.FillPolygon(g, color1, rotated, false);
			
			// The polygon is built from the MultiAdjust-ed points. The rectangle takes Bottom as
			// its Y and Top minus Bottom as its height, and is then grown by 2 on every side. This
			// gives a slightly larger box than the painted arrow.
			_directionPoly1 = new Polygon(BaseGlobals.MultiAdjust(rotated, true,true,
																	false));
			_directionRect1 = new Rectangle((int)_directionPoly1.Left,
											(int)_directionPoly1.Bottom,
											(int)(_directionPoly1.Right - _directionPoly1.Left),
											(int)(_directionPoly1.Top - _directionPoly1.Bottom));
			_directionRect1.Inflate(2,2);

			// The second arrow uses the last segment, reversed: node n-1 to node n-2. Here the
			// angle points from node n-2 toward node n-1.
			line = new Line(TransformLocation(nodes[nodes.Length - 1].Location),
							TransformLocation(nodes[nodes.Length - 2].Location));
			pt1 = line.PointA;
			pt2 = line.FindPointOnLine(directionOffset);
			midPoint = new Line(pt2, pt1).Midpoint;
			angle = Math.Atan2(line.PointA.Y - line.PointB.Y,
							   line.PointA.X - line.PointB.X);

			// Here only Y is negated, which mirrors the shape across its axis but keeps its
			// forward direction. The -4 shift moves the tip to local X = 3. After rotation, this
			// arrow also points from node n-2 toward node n-1, so both arrows follow the lane's
			// node order.
			reversedOffset = -4;
			for(int i = 0; i < points.Length; i++)
			{
				rotated[i] = new FPoint(points[i].X + reversedOffset, points[i].Y);
				rotated[i].Y *= -1.0;
				double		rotatedMagnitude = Math.Sqrt(rotated[i].X * rotated[i].X +
														 rotated[i].Y * rotated[i].Y);
				double		rotatedAngle = Math.Atan2(rotated[i].Y, rotated[i].X);

				rotated[i].X = rotatedMagnitude * Math.Cos(rotatedAngle + angle);
				rotated[i].Y = rotatedMagnitude * Math.Sin(rotatedAngle + angle);
			}

			for(int i = 0; i < rotated.Length; i++)
			{
				rotated[i].X = rotated[i].X + midPoint.X;
				rotated[i].Y = rotated[i].Y + midPoint.Y;
			}

			if(_direction2Click && selected) { color2 = Color.Lime; }
			beam = new Line(nodes[nodes.Length - 1].Location,
							nodes[nodes.Length - 2].Location);
			if(IsPointInBeam(FindPointOnLine(beam,8.0), false))
				BaseGlobals.FillPolygon(g, color2, rotated, false);

			_directionPoly2 = new Polygon(BaseGlobals.MultiAdjust(rotated, true,true,
																false));
			_directionRect2 = new Rectangle((int)_directionPoly2.Left,
											(int)_directionPoly2.Bottom,
											(int)(_directionPoly2.Right - _directionPoly2.Left),
											(int)(_directionPoly2.Top - _directionPoly2.Bottom));
			_directionRect2.Inflate(2,2);
		}

		/// <summary>
		/// Picks one base color for the whole list from its type and the overlay flags. It then
		/// draws the components, direction arrows and any stopbar of each lane whose state is valid
		/// and not ordered after rightThenLeft in the enum.
		/// </summary>
		private void DrawLanes(Graphics g, Lane[] lanes, LaneList.ListType type)
		{
			Color	color = MatrixColors._Lane;
			Color	direction = Color.Cornsilk;

			if(type == LaneList.ListType.scratch)
			{
				// For the edit (scratch) list on tab 1, the saved-overlay color wins over the
				// auto-overlay color. The threshold overlay, checked next, overrides both on tabs
				// 1 and 3.
				if(_overlaySavedCfg && _currentTab == 1) { color = MatrixColors._OverlaySaved; }
				else if(_overlayAutoCfg && _currentTab == 1) { color = MatrixColors._OverlayAuto; }
				
				if(_overlayThreshold && (CurrentTab == 1 || CurrentTab == 3)) { color = MatrixColors._ThresholdLane; }
			}
			else if(type == LaneList.ListType.saved) { color = MatrixColors._SavedLane; }
			else if(type == LaneList.ListType.auto) { color = MatrixColors._AutoLane; }

			// The empty check comes after the color selection, but nothing has been drawn yet, so
			// an empty array simply draws nothing.
			if(lanes.Length == 0) { return; }

			for(int i = 0; i < lanes.Length; i++)
			{
				Color	laneColor = color;
				// The overlapped color applies only when the lane still has the plain lane color.
				// Lanes shown in an overlay or threshold color are not marked as overlapped.
				if(laneColor == MatrixColors._Lane && lanes[i].Overlapped)
					laneColor = MatrixColors._OverlappedLane;

				// Arrows here are passed selected = false, so they never take the Lime highlight.
				// That highlight happens only through DrawSelectedLaneStopbar.
				if(lanes[i].State != Lane.LaneState.invalid &&
					lanes[i].State <= Lane.LaneState.rightThenLeft)
				{
					DrawLaneComponents(g, laneColor, lanes[i]);
					DrawLaneDirection(g, lanes[i], direction, false);

					// Counting lanes never show a stopbar. Stopbar points are transformed before
					// drawing, and the border is drawn after the fill so it stays visible.
					if(lanes[i].StopbarStatus ==
							Lane.StopbarState.defined &&
							lanes[i].State != Lane.LaneState.counting &&
							lanes[i].StopbarPolygon.Length != 0)
					{
						FPoint[]	stopbar = lanes[i].StopbarPolygon;
						if(stopbar.Length != 0)
						{
							stopbar = TransformLocation(stopbar);
							BaseGlobals.FillPolygon(g, MatrixColors._Stopbar, stopbar, false);
							BaseGlobals.DrawPolygon(g, MatrixColors._Border, stopbar, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// The draw order sets the stacking. Unselected edit lanes go first, then the selected edit
		/// lane, then at most one overlay list with its own selected lane on top.
		/// </summary>
		private void DrawLanes(Graphics g)
		{
			DrawLanes(g, _editLaneList.UnselectedLanesReadOnly, _editLaneList.Type);
			DrawLane(g, _editLaneList.SelectedLane, _editLaneList.Type);

			// Overlay lists are skipped entirely while the threshold overlay is on. The saved
			// overlay takes precedence when both overlay flags are set.
			if(!_overlayThreshold)
			{
				if(_overlaySavedCfg && CurrentTab == 1)
				{
					DrawLanes(g, _savedLaneList.UnselectedLanes,
								_savedLaneList.Type);
					DrawLane(g, _savedLaneList.SelectedLane, _savedLaneList.Type);
				}
				else if(_overlayAutoCfg && CurrentTab == 1)
				{
					DrawLanes(g, _autoLaneList.UnselectedLanes,
								_autoLaneList.Type);
					DrawLane(g, _autoLaneList.SelectedLane, _autoLaneList.Type);
				}
			}
		}

		/// <summary>
		/// Node icons are shown only on tab 1 with no overlay active, and only for the selected
		/// lane of the edit list.
		/// </summary>
		private void DrawSelectedLaneNodes(Graphics g)
		{
			if(_currentTab != 1 || _overlaySavedCfg || _overlayAutoCfg || _overlayThreshold)
				return;

			Lane		lane = _editLaneList.SelectedLane;
			if(lane == null) { return; }

			Node[]		nodes = lane.Nodes;

			for(int i = 0; i < nodes.Length; i++)
			{
				// The icon position is computed from the transformed location. The beam check on
				// the next line uses the raw location.
				FPoint		point = TransformLocation(nodes[i].Location, 8);

				// While a lane is being moved, nodes that have left the beam get no icon.
				// Otherwise every node is drawn, even outside the beam.
				if(_laneMoved && !IsPointInBeam(nodes[i].Location, false)) { continue; }

				if(_editLaneList.SelectedNodeIndex == i)
				{
					// The selected node turns red only while it can be dragged or while the node
					// options dialog is open. In every other case it looks like an ordinary blue
					// node.
					if(_dragAllowed || (_nodeOptionsDlg != null &&
										_nodeOptionsDlg.Visible == true))
					{
						BaseGlobals.DrawIcon(g, _redNodeIcon, point.Point.X,
														    point.Point.Y, false);
					}
					else
					{
						BaseGlobals.DrawIcon(g, _blueNodeIcon, point.Point.X,
														    point.Point.Y, false);
					}
				}
				else
				{
					BaseGlobals.DrawIcon(g, _blueNodeIcon, point.Point.X,
														    point.Point.Y, false);
				}
			}
		}

		/// <summary>
		/// Draws the arrows of the selected edit lane with the highlight enabled, then its stopbar.
		/// Both appear only on tab 1 with no overlay, and only for non-counting lanes with a
		/// defined stopbar.
		/// </summary>
		private void DrawSelectedLaneStopbar(Graphics g)
		{
			if(_currentTab != 1 || _overlaySavedCfg || _overlayAutoCfg ||
			   _overlayThreshold) { return; }

			Lane		lane = _editLaneList.SelectedLane;
			if(lane == null) { return; }

			DrawLaneDirection(g, lane, Color.Cornsilk, true);

			if(lane.StopbarStatus == Lane.StopbarState.defined &&
				lane.State != Lane.LaneState.counting)
			{
				Color		color = MatrixColors._StopbarSelectedLane;
				if(CurrentTab != 1 || (CurrentTab == 1 && _overlayThreshold))
				{
					color = MatrixColors._Stopbar;
				}

				// The stopbar is drawn when at least one of its vertices lies in the beam. It does
				// not need to be fully inside.
				if(BeamContainsAPoint(lane.StopbarPolygon, false) == true)
				{
					FPoint[]				stopbar = lane.StopbarPolygon;
					System.Collections.ArrayList	stopbarPoints = new System.Collections.ArrayList();

					if(stopbar.Length != 0)
					{
						// The outline is rebuilt as a list of edge pairs, with the last vertex
						// wrapping back to the first. Example: a 4-point bar A,B,C,D becomes the 8
						// points A,B,B,C,C,D,D,A before transformation.
						for(int i = 0; i < stopbar.Length; i++)
						{
							int			j = i + 1;
							if(j == stopbar.Length) { j = 0; }
							
							FPoint	pt1 = new FPoint(stopbar[i].X, stopbar[i].Y);
							FPoint	pt2 = new FPoint(stopbar[j].X, stopbar[j].Y);

							stopbarPoints.Add(pt1);
							stopbarPoints.Add(pt2);
						}
						
						stopbar = new FPoint[stopbarPoints.Count];

						for(int i = 0; i < stopbarPoints.Count; i++)
						{ stopbar[i] = (FPoint)stopbarPoints[i]; }
						
						stopbar = TransformLocation(stopbar);
						// The selected-stopbar color is used only when the stopbar is the current
						// selection and it is draggable or the node options dialog is open.
						if(_editLaneList.StopbarSelected == true &&
							(_dragAllowed || (_nodeOptionsDlg != null &&
										      _nodeOptionsDlg.Visible == true)))
						{
							color = MatrixColors._StopbarSelected;
						}
						BaseGlobals.FillPolygon(g, color, stopbar, false);
						BaseGlobals.DrawPolygon(g, MatrixColors._Border, stopbar, false);
					}
				}
			}
		}

		/// <summary>
		/// Returns true as soon as any vertex is in the beam. A null or empty array returns false.
		/// </summary>
		private bool BeamContainsAPoint(FPoint[] poly, bool convert)
		{
			if(poly != null)
			{
				for(int i = 0; i < poly.Length; i++)
				{
					if(IsPointInBeam(poly[i], convert)) { return true; }
				}
			}

			return false;
		}

		/// <summary>
		/// Returns false on the first vertex outside the beam. A null or empty array returns true,
		/// the opposite of BeamContainsAPoint.
		/// </summary>
		private bool BeamContainsAllPoints(FPoint[] poly, bool convert)
		{
			if(poly != null)
			{
				for(int i = 0; i < poly.Length; i++)
				{
					if(!IsPointInBeam(poly[i], convert)) { return false; }
				}
			}

			return true;
		}

		/// <summary>
		/// Fills the same fixed square for each active overlay. The threshold fill is painted last,
		/// so on tab 1 it covers any saved or auto overlay fill painted just before it.
		/// </summary>
		private void DrawOverlayBackgound(Graphics g)
		{
			if(CurrentTab == 1 && _overlaySavedCfg)
			{
				BaseGlobals.FillRectangle(g, MatrixColors._OverlaySavedFill, 
					15, 50, 210, 210, true);
			}
			if(CurrentTab == 1 && _overlayAutoCfg)
			{
				BaseGlobals.FillRectangle(g, MatrixColors._OverlayAutoFill, 
					15, 50, 210, 210, true);
			}
			if(CurrentTab == 1 || CurrentTab == 3)
			{
				if(_overlayThreshold)
				{
					BaseGlobals.FillRectangle(g, SSMColors._FormBackground, 
						15, 50, 210, 210, true);
				}
			}
		}

		/// <summary>
		/// Masks the area around the view with four background-colored strips, then fills the
		/// perimeter polygon. That fill uses the saved or auto overlay color only on tab 1 with the
		/// threshold overlay off.
		/// </summary>
		private void DrawPerimeter(Graphics g)
		{
			Color		overlayFill = SSMColors._FormBackground;
			Color		regionFill = SSMColors._FormBackground;

			if(_currentTab == 1 && _overlayThreshold == false)
			{
				if(_overlaySavedCfg == true)
				{
					overlayFill = MatrixColors._OverlaySavedFill;
				}
				else if(_overlayAutoCfg == true)
				{
					overlayFill = MatrixColors._OverlayAutoFill;
				}
			}

			// The perimeter points are copied into a new array before transformation, so
			// _perimeterPoly keeps its stored coordinates. The array length comes from Points and
			// the contents from FPoints, so both must have the same count.
			FPoint[]	point = new FPoint[_perimeterPoly.Points.Length];
			_perimeterPoly.FPoints.CopyTo(point, 0);
			point = TransformLocation(point);

			// topAlign moves each strip down by 26 and shortens the side strips by the same
			// amount.
			int topAlign = 26;
			BaseGlobals.FillRectangle(g, regionFill,
				0, NON_COUNTING_ZONE_WIDTH+topAlign, 7, 224-topAlign, true);
			BaseGlobals.FillRectangle(g, regionFill, 
				0, 243+topAlign, 234, 52-topAlign, true);
			BaseGlobals.FillRectangle(g, regionFill, 
				0, NON_COUNTING_ZONE_WIDTH+topAlign, 233, 4, true);
			BaseGlobals.FillRectangle(g, regionFill, 
				227, NON_COUNTING_ZONE_WIDTH+topAlign, 7, 224-topAlign, true);

			BaseGlobals.FillPolygon(g, overlayFill, point, false);
		}	// DrawPerimeter

		/// <summary>
		/// Draws one frame of a ring animation chosen by _timerTicks, on a Graphics object it
		/// creates and disposes itself. Ticks 1 to 3 grow the box by 2 per tick and move its corner
		/// up-left by 1. This keeps the ring centered: tick 1 gives 13x11 at (x,y), tick 3 gives
		/// 17x15 at (x-2,y-2).
		/// </summary>
		private void DrawRings(int x, int y, bool erase)
		{
			Graphics	g = this.CreateGraphics();
			Rectangle	rectangle;
			int			width = 0;
			int			height = 1;
			Color		color = Color.Red;

			// Any other tick value leaves a zero-width, one-high box in red.
			switch(_timerTicks)
			{
				case 1:
					width = 13;
					height = 11;
					break;
				case 2:
					x--; y--;
					width = 15;
					height = 13;
					color = Color.White;
					break;
				case 3:
					x -= 2; y -= 2;
					width =	17;
					height = 15;
					break;
			}

			width = BaseGlobals.MultiAdjust(width, true, true);
			height = BaseGlobals.MultiAdjust(height, true, true);

			// Erasing invalidates an area one pixel wider and taller than the drawn outline, so
			// the rectangle's right and bottom edges are included in the repaint.
			if(erase == true)
			{
				rectangle = UnadjustLocation(new Rectangle(x, y, width + 1,
														   height + 1));
				Invalidate(BaseGlobals.MultiAdjust(rectangle, true, true, false));
			}
			else
			{
				rectangle = UnadjustLocation(new Rectangle(x, y, width, height));
				BaseGlobals.DrawRectangle(g, color, rectangle, false);
			}

			g.Dispose();
		}	// DrawRings

		/// <summary>
		/// Centers the click mark icon on _clickPoint by shifting it up and left by 6. It is drawn
		/// when no region rectangle is being dragged out, and also while the lane options dialog is
		/// open with no overlay shown.
		/// </summary>
		private void DrawClickMark(Graphics g)
		{
			if(_drawClickMark == true)
			{
				if(_regionRect.Width == 0 && _regionRect.Height == 0)
				{
					BaseGlobals.DrawIcon(g, _clickMark, _clickPoint.X - 6, 
											_clickPoint.Y - 6, false);
				}
				if(OverlayAutoCfg == false && OverlaySavedCfg == false &&
					_laneOptionsDlg != null && _laneOptionsDlg.Visible == true)
				{
					BaseGlobals.DrawIcon(g, _clickMark, _clickPoint.X - 6, 
											_clickPoint.Y - 6, false);
				}
			}
		}

		/// <summary>
		/// Draws the sensor marker as a closed nine-point outline; the last point repeats the
		/// first. SensorLocation 0 keeps the lower-left shape. Location 1 flips it vertically to
		/// the top. Locations 2 and 3 mirror the top and bottom shapes across the form width.
		/// </summary>
		private void DrawSensor(Graphics g, Color sensorBrush)
		{
			Color		penColor = Color.DarkGray;
			FPoint[]	point = new FPoint[9];
			double		offset1 = 26.0;
			

			// SensorButton1
			point[0] = new FPoint(10.0, 229.0 + offset1);
			point[1] = new FPoint(12.0, 229.0 + offset1);
			point[2] = new FPoint(21.0, 238.0 + offset1);
			point[3] = new FPoint(21.0, 240.0 + offset1);
			point[4] = new FPoint(18.0, 243.0 + offset1);
			point[5] = new FPoint(17.0, 243.0 + offset1);
			point[6] = new FPoint(7.0, 233.0 + offset1);
			point[7] = new FPoint(7.0, 232.0 + offset1);
			point[8] = new FPoint(10.0, 229.0 + offset1);
			switch(this.SensorLocation)
			{
				case 0:break;
				case 1:
					point[0] = new FPoint(10.0, 38.0 + offset1);
					point[1] = new FPoint(12.0, 38.0 + offset1);
					point[2] = new FPoint(21.0, 29.0 + offset1);
					point[3] = new FPoint(21.0, 27.0 + offset1);
					point[4] = new FPoint(18.0, 24.0 + offset1);
					point[5] = new FPoint(17.0, 24.0 + offset1);
					point[6] = new FPoint(7.0, 34.0 + offset1);
					point[7] = new FPoint(7.0, 35.0 + offset1);
					point[8] = new FPoint(10.0, 38.0 + offset1);
					break;
				case 2:
					point[0] = new FPoint(this.Width - 16.0, 38.0 + offset1);
					point[1] = new FPoint(this.Width - 18.0, 38.0 + offset1);
					point[2] = new FPoint(this.Width - 27.0, 29.0 + offset1);
					point[3] = new FPoint(this.Width - 27.0, 27.0 + offset1);
					point[4] = new FPoint(this.Width - 24.0, 24.0 + offset1);
					point[5] = new FPoint(this.Width - 23.0, 24.0 + offset1);
					point[6] = new FPoint(this.Width - 13.0, 34.0 + offset1);
					point[7] = new FPoint(this.Width - 13.0, 35.0 + offset1);
					point[8] = new FPoint(this.Width - 16.0, 38.0 + offset1);
					break;
				case 3:
					point[0] = new FPoint(this.Width - 16.0, 229.0 + offset1);
					point[1] = new FPoint(this.Width - 18.0, 229.0 + offset1);
					point[2] = new FPoint(this.Width - 27.0, 238.0 + offset1);
					point[3] = new FPoint(this.Width - 27.0, 240.0 + offset1);
					point[4] = new FPoint(this.Width - 24.0, 243.0 + offset1);
					point[5] = new FPoint(this.Width - 23.0, 243.0 + offset1);
					point[6] = new FPoint(this.Width - 13.0, 233.0 + offset1);
					point[7] = new FPoint(this.Width - 13.0, 232.0 + offset1);
					point[8] = new FPoint(this.Width - 16.0, 229.0 + offset1);
					break;
				// Any other location value returns without drawing anything.
				default:
					return;
			}

			BaseGlobals.FillPolygon(g, sensorBrush, point, true);
			BaseGlobals.DrawPolygon(g, penColor, point, true);
		}	// DrawSensor

		/// <summary>
		/// Outlines the zone indexed by ZoneNumber with a one-pixel black shadow and, when labels
		/// are shown, writes its one-based label near the polygon's center. For example, ZoneNumber
		/// 0 is labeled "Z1".
		/// </summary>
		private void DrawSelZoneRect(ref Graphics g)
		{
			Font 	printFont = new Font("Tahoma", 7, FontStyle.Bold);
			Color			borderBrush = MatrixColors._SelectedZoneStackBorder;
			Color			backBrush = Color.Black;

			if(_zoneBounds != null)
			{
				if(_zoneBounds[ZoneNumber] != null)
				{
					// The bounds are un-adjusted for drawing, while the beam check below uses the
					// stored _zoneBounds points directly.
					Polygon		zonePoly = new Polygon(UnadjustLocation(_zoneBounds[ZoneNumber].FPoints));
					string		zoneStr = "Z" + (ZoneNumber + 1).ToString();
					double		stringLeft = zonePoly.Left;
					double		stringTop = 9999;
					Polygon		outline = new Polygon(zonePoly.FPoints);

					// One vertex outside the beam is enough to draw the whole outline and label in
					// red instead of the normal border color.
					for(int i = 0; i < _zoneBounds[ZoneNumber].Points.Length; i++)
					{
						if(!IsPointInBeamP(_zoneBounds[ZoneNumber].FPoints[i]))
						{
							borderBrush = Color.Red; 
							break;
						}
					}

					if(outline.Points != null && outline.Points.Length != 0)
					{
						// The shadow is the same outline offset by +1 in X and Y. It is drawn
						// first so the colored outline sits on top of it.
						FPoint[]	shadowPoints = new FPoint[outline.Points.Length];
						for(int i = 0; i < shadowPoints.Length; i++)
						{
							shadowPoints[i] = new FPoint(outline.FPoints[i].X + 1, outline.FPoints[i].Y + 1);
						}
						BaseGlobals.DrawPolygon(g, backBrush, shadowPoints, false);
						BaseGlobals.DrawPolygon(g, borderBrush, outline.FPoints, false);
					}

					FPoint		textCenter = FindCenterOfPolygon(outline);
					// Moves the text up and left of the center so the short label sits roughly
					// centered.
					stringLeft = textCenter.X - 7;
					stringTop = textCenter.Y - 5;
					if(_showZoneLabels == true)
					{
						BaseGlobals.DrawString(g, zoneStr, printFont, backBrush, (int)(stringLeft + 1),
											(int)(stringTop + 1), false);
						BaseGlobals.DrawString(g, zoneStr, printFont, borderBrush, (int)stringLeft,
											(int)stringTop, false);
					}
				}
			}
			// The font is created on every call and disposed here, whether or not a zone was
			// drawn.
			printFont.Dispose();
		}
		#endregion
	}	// SetupForm
}
