/*
 * Draws lanes and trackers on the setup form's view, where each one is a chain of nodes with a
 * four-corner perimeter polygon for each pair of neighbouring nodes. DrawLane picks a fill colour
 * from the current tab and overlay flags, hands the lane to DrawLaneComponents and
 * DrawLaneDirection, then adds the stop bar and a drag marker. For each node, DrawLaneComponents
 * and DrawTrackerComponents fill a joint polygon from GetPolygonAtNode and outline side edges from
 * GetPolySidelines. Lane edges are clipped by KeepLineInBeam in model coordinates before
 * TransformLocation maps them to the screen. DrawLaneBorders and DrawBikeIcon add borders and a
 * bike icon on top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using LorvoRa;
using SSMCommon;
using TelreRio;
using SSMXProtocol;
using WxCommunication;

namespace VelroVan
{
	public partial class SetupForm : BaseForm
	{
        /// <summary>
        /// Paints one lane in the colour chosen for its list type and the overlay state. The click
        /// marker at the end sits outside the null check, so it can still be drawn when lane is
        /// null.
        /// </summary>
        private void DrawLane( Graphics g, Lane lane, LaneList.ListType type )
		{
			if( lane != null )
			{
				// This default colour stays in use outside tab 1 unless the threshold overlay is
				// on while tab 3 is current.
				Color fillColor = MatrixColors._Lane;

				if( _currentTab == 1 )
				{
					if( type == LaneList.ListType.edit )
					{
						// With no overlay, edit lanes get the selected colour, or the overlapped
						// variant. Otherwise the overlays are tested in a fixed order: threshold,
						// then saved, then auto. If both the saved and auto overlays are on, the
						// lane shows the saved colour.
						if( !OverlayAutoCfg && !OverlaySavedCfg && !_overlayThreshold )
						{
							fillColor = MatrixColors._SelectedLane;
							if( lane.Overlapped )
								fillColor = MatrixColors._OverlappedSelectedLane;
						}
						else if( _overlayThreshold )
						{
							fillColor = MatrixColors._ThresholdLane;
						}
                        else if( OverlaySavedCfg )
                        {
                            fillColor = MatrixColors._OverlaySaved;
                        }
                        else if( OverlayAutoCfg )
                        {
                            fillColor = MatrixColors._OverlayAuto;
                        }        
					}
					else if( type == LaneList.ListType.saved )
					{
                        // Saved and auto list lanes get their own colour whatever the overlay
                        // flags are.
                        fillColor = MatrixColors._SavedSelected;
					}
					else if( type == LaneList.ListType.auto )
					{
						fillColor = MatrixColors._AutoSelected;
					}
					DrawLaneComponents( g, fillColor, lane );
					DrawLaneDirection( g, lane, Color.Cornsilk, true );
				}
				else
				{
					if( _overlayThreshold && CurrentTab == 3 )
						fillColor = MatrixColors._ThresholdLane;

					DrawLaneComponents( g, fillColor, lane );
					DrawLaneDirection( g, lane, Color.Cornsilk, true );
				}

				// A stop bar is drawn only when it is present and the lane is not in the wrong-way
				// state.
				if( lane.StopbarStatus == Lane.StopbarState.present && lane.State != Lane.LaneState.WrongWay )
				{
					// The colour is decided in order. It starts as the selected-lane colour,
					// becomes the selected-stop-bar colour if the edit list has its stop bar
					// selected, and is then replaced by the plain stop-bar colour on any other
					// tab, or on tab 1 when any overlay is shown.
					Color stopbarColor = MatrixColors._StopbarSelectedLane;
					if( _editLaneList.StopbarSelected )
						stopbarColor = MatrixColors._StopbarSelected;
					if( CurrentTab != 1 || ( CurrentTab == 1 && ( _overlayThreshold || _overlayAutoCfg || _overlaySavedCfg ) ) )
						stopbarColor = MatrixColors._Stopbar;

					if( lane.StopbarPolygon.Length > 0 )
					{
						LorvoRa.FPoint[] poly = lane.StopbarPolygon;

						if( poly.Length > 0 )
						{
							// Turns the closed outline into a list of its edges, each stored as a
							// start/end pair of copied points. A 4-point bar P0..P3 becomes P0,P1,
							// P1,P2, P2,P3, P3,P0.
							ArrayList al = new ArrayList();
							

							for( int i = 0; i < poly.Length; i++ )
							{

								// j wraps to 0 on the last corner, so the closing edge back to the
								// first point is included.
								int j = ( i + 1 );
								if( j == poly.Length )
									j = 0;

								FPoint pointOne = new FPoint( poly[ i ].X, poly[ i ].Y );
								FPoint pointTwo = new FPoint( poly[ j ].X, poly[ j ].Y );								
							
								al.Add( pointOne );
								al.Add( pointTwo );
							}
							// The ArrayList is copied back into a typed array because the fill and
							// draw helpers take FPoint[].
							poly =  new FPoint[al.Count];
							
							for( int i = 0; i < al.Count; i++ )
							{
								poly[ i ] = ( FPoint )al[ i ];
							}

							// Moves the points from model to screen coordinates only after the
							// edge list is built, so the transform runs once on the final array.
							poly = TransformLocation( poly );

							BaseGlobals.FillPolygon( g, stopbarColor, poly, false );
							BaseGlobals.DrawPolygon( g, MatrixColors._Border, poly, false );
						}
					}
				}
			}

			// Shows the click marker while a clicked lane may be dragged and neither the auto nor
			// the saved overlay is shown. The mouse position goes through
			// TransformLocationToSensor and back, so the marker lands where the model point maps.
			if( !OverlayAutoCfg && !OverlaySavedCfg && _dragAllowed && _laneClicked )
			{
				FPoint locFP = this.TransformLocation( TransformLocationToSensor( new FPoint( _mouseMoveX, _mouseMoveY ) ), 14 );
				BaseGlobals.DrawIcon( g, _clickMark, locFP.Point.X, locFP.Point.Y, false );
			}
		}

        /// <summary>
        /// Returns the visible side edges of perimeter polygon polyIndex. The left edge runs from
        /// corner 0 to 3 and the right edge from corner 1 to 2. Where the previous polygon crosses
        /// a side, the side's start moves to the first crossing; where the next one crosses it, its
        /// end moves. Sides lying wholly inside a neighbour are dropped. Returns null when the
        /// in-range path keeps no lines.
        /// </summary>
        private Line[] GetPolySidelines( Lane lane, int polyIndex )
        {   
            ArrayList al = new ArrayList();
            
            if (lane != null && polyIndex < lane.PerimeterPolygons.Length)
            {
                Polygon pPoly = null;
                Polygon thePoly = lane.PerimeterPolygons[polyIndex];
                Polygon nPoly = null;

                if (polyIndex > 0)
                    pPoly = lane.PerimeterPolygons[polyIndex - 1];
                if (polyIndex + 1 < lane.PerimeterPolygons.Length)
                    nPoly = lane.PerimeterPolygons[polyIndex + 1];

                Line leftLine = new Line(thePoly.FPoints[0], thePoly.FPoints[3]);
                Line rightLine = new Line(thePoly.FPoints[1], thePoly.FPoints[2]);
                FPoint leftA = leftLine.PointA;
                FPoint leftB = leftLine.PointB;
                FPoint rightA = rightLine.PointA;
                FPoint rightB = rightLine.PointB;
                // interPts is shared by every Intersection call below. It is read only straight
                // after a call that reported at least one hit.
                FPoint[] interPts = null;



                if (pPoly != null)
                {
                    if (pPoly.Intersection(leftLine, ref interPts) > 0)
                        leftA = interPts[0];
                    if (pPoly.Intersection(rightLine, ref interPts) > 0)
                        rightA = interPts[0];


                }

                if (nPoly != null)
                {
                    // If the next polygon neither crosses nor contains the left side, a connector
                    // from its corner 0 to the side's end is added, which closes the gap at a
                    // bend.
                    if (nPoly.Intersection(leftLine, ref interPts) > 0)
                        leftB = interPts[0];
                    else if (!nPoly.Contains(leftLine))
                        al.Add(new Line(nPoly.FPoints[0], leftB));
                    if (nPoly.Intersection(rightLine, ref interPts) > 0)
                        rightB = interPts[0];
                    else if (!nPoly.Contains(rightLine))
                        al.Add(new Line(nPoly.FPoints[1], rightB));


                }

                // The sides are rebuilt from the trimmed endpoints, so the containment tests below
                // judge the trimmed pieces rather than the full edges.
                leftLine = new Line(leftA, leftB);
                rightLine = new Line(rightA, rightB);

                bool addLeft = true;
                bool addRight = true;
                // A side is dropped if either neighbour holds it completely, because that
                // neighbour's own outline covers that stretch.
                if (pPoly != null)
                {
                    if (pPoly.Contains(leftLine))
                        addLeft = false;
                    if (pPoly.Contains(rightLine))
                        addRight = false;
                }
                if (nPoly != null)
                {
                    if (nPoly.Contains(leftLine))
                        addLeft = false;
                    if (nPoly.Contains(rightLine))
                        addRight = false;
                }
                if (addLeft)
                    al.Add(new Line(leftA, leftB));
                if (addRight)
                    al.Add(new Line(rightA, rightB));
                

                // The untyped list is copied into a Line[]; an empty list falls through to return
                // null.
                if (al.Count > 0)
                {
                    Line[] lines = new Line[al.Count];
                    for (int i = 0; i < lines.Length; i++)
                    {
                        lines[i] = (Line)al[i];
                    }
                    return lines;
                }
            }
            else
            {
                Polygon thePoly = lane.PerimeterPolygons[polyIndex];
                Line leftLine = new Line(thePoly.FPoints[0], thePoly.FPoints[3]);
                Line rightLine = new Line(thePoly.FPoints[1], thePoly.FPoints[2]);
                return new Line[] { leftLine, rightLine};
            }
            
            return null;
        }
        /// <summary>
        /// Same trimming as the Lane overload, applied to the tracker's perimeter polygons: starts
        /// move to crossings with the previous polygon, ends move to crossings with the next, and
        /// sides wholly inside a neighbour are dropped.
        /// </summary>
        private Line[] GetPolySidelines(Tracker tracker, int polyIndex)
        {
            ArrayList al = new ArrayList();

            if (tracker != null && polyIndex < tracker.PerimeterPolygons.Length)
            {
                Polygon pPoly = null;
                Polygon thePoly = tracker.PerimeterPolygons[polyIndex];
                Polygon nPoly = null;

                if (polyIndex > 0)
                    pPoly = tracker.PerimeterPolygons[polyIndex - 1];
                if (polyIndex + 1 < tracker.PerimeterPolygons.Length)
                    nPoly = tracker.PerimeterPolygons[polyIndex + 1];

                Line leftLine = new Line(thePoly.FPoints[0], thePoly.FPoints[3]);
                Line rightLine = new Line(thePoly.FPoints[1], thePoly.FPoints[2]);
                FPoint leftA = leftLine.PointA;
                FPoint leftB = leftLine.PointB;
                FPoint rightA = rightLine.PointA;
                FPoint rightB = rightLine.PointB;
                FPoint[] interPts = null;



                if (pPoly != null)
                {
                    if (pPoly.Intersection(leftLine, ref interPts) > 0)
                        leftA = interPts[0];
                    if (pPoly.Intersection(rightLine, ref interPts) > 0)
                        rightA = interPts[0];


                }

                if (nPoly != null)
                {
                    if (nPoly.Intersection(leftLine, ref interPts) > 0)
                        leftB = interPts[0];
                    else if (!nPoly.Contains(leftLine))
                        al.Add(new Line(nPoly.FPoints[0], leftB));
                    if (nPoly.Intersection(rightLine, ref interPts) > 0)
                        rightB = interPts[0];
                    else if (!nPoly.Contains(rightLine))
                        al.Add(new Line(nPoly.FPoints[1], rightB));


                }

                leftLine = new Line(leftA, leftB);
                rightLine = new Line(rightA, rightB);

                bool addLeft = true;
                bool addRight = true;
                if (pPoly != null)
                {
                    if (pPoly.Contains(leftLine))
                        addLeft = false;
                    if (pPoly.Contains(rightLine))
                        addRight = false;
                }
                if (nPoly != null)
                {
                    if (nPoly.Contains(leftLine))
                        addLeft = false;
                    if (nPoly.Contains(rightLine))
                        addRight = false;
                }
                if (addLeft)
                    al.Add(new Line(leftA, leftB));
                if (addRight)
                    al.Add(new Line(rightA, rightB));


                if (al.Count > 0)
                {
                    Line[] lines = new Line[al.Count];
                    for (int i = 0; i < lines.Length; i++)
                    {
                        lines[i] = (Line)al[i];
                    }
                    return lines;
                }
            }
            else
            {
                Polygon thePoly = tracker.PerimeterPolygons[polyIndex];
                Line leftLine = new Line(thePoly.FPoints[0], thePoly.FPoints[3]);
                Line rightLine = new Line(thePoly.FPoints[1], thePoly.FPoints[2]);
                return new Line[] { leftLine, rightLine };
            }

            return null;
        }
        /// <summary>
        /// Builds the filled shape at a node, for node values from 0 to NodeCount - 1. An inner
        /// node joins the segment before it (polygon node - 1) with the one after it (polygon
        /// node). The first node, the last node, and lanes with at most two nodes return a
        /// perimeter polygon unchanged. For example, with NodeCount 4, node 1 joins polygons 0 and
        /// 1, and node 3 returns the last polygon. An out-of-range node returns null.
        /// </summary>
        private Polygon GetPolygonAtNode(Lane lane, int node)
        {
            Polygon retPoly = null;
            ArrayList al = new ArrayList();
            if (lane != null &&  node >= 0 && node < lane.NodeCount )
            {
                if( lane.NodeCount > 2 && node > 0 && node < lane.NodeCount - 1)
                {
                    Polygon pPoly = lane.PerimeterPolygons[node - 1];
                    Polygon nPoly = lane.PerimeterPolygons[node ];

                    FPoint interPt = new FPoint();
                    FPoint[] points = null;

                    FPoint[] pPts = pPoly.FPoints;
                    FPoint[] nPts = nPoly.FPoints;						// 0 is left, 1 is right

                    Line pLeft = new Line(pPts[0], pPts[3]);
                    Line pRight = new Line(pPts[1], pPts[2]);
                    Line nLeft = new Line(nPts[0], nPts[3]);
                    Line nRight = new Line(nPts[1], nPts[2]);

                    // Equal left-edge slopes (an exact floating-point compare) mean the lane runs
                    // straight through the node. The joint is then one quad from the previous
                    // segment's near corners to the next segment's far corners.
                    if (pLeft.Slope == nLeft.Slope)
                    {
                        al.Add(pPts[0]);
                        al.Add(pPts[1]);
                        al.Add(nPts[2]);
                        al.Add(nPts[3]);

                        points = new FPoint[al.Count];
                        for (int i = 0; i < points.Length; i++)
                            points[i] = (FPoint)al[i];
                        return new Polygon(points);
                    }
                    else
                    {
                        // If the next polygon holds the whole previous left edge, the start vertex
                        // is taken where the near edge (corner 0 to 1) meets the next left edge.
                        // Otherwise corner 0 of the previous polygon is used as is.
                        if (nPoly.Contains(pLeft))
                        {
                            pLeft = new Line(pPts[0], pPts[1]);
                            if (pLeft.Intersection(nLeft, ref interPt, true))
                                al.Add(interPt);
                        }
                        else
                            al.Add(pPts[0]);

                        if (nPoly.Contains(pRight))
                        {
                            pRight = new Line(pPts[0], pPts[1]);
                            if (pRight.Intersection(nRight, ref interPt, true))
                                al.Add(interPt);
                        }
                        else
                            al.Add(pPts[1]);							

                        // Builds the bend in outline order: first the right joint and the next
                        // polygon's far corners, then the left joint. This keeps the vertices
                        // winding round the shape.
                        if (pLeft.Slope != nLeft.Slope)
                        {
                            
                            bool ext = false;
                            // The return value is not checked. The Contains test below decides
                            // whether interPt is used.
                            pRight.Intersection(nRight, ref interPt, false);
                            // If the previous polygon holds the next right edge, the next
                            // polygon's far edge (corner 2 to 3) is used for the joint instead.
                            if (pPoly.Contains(nRight))
                            {
                                ext = true;
                                nRight = new Line(nPts[2], nPts[3]);
                                nRight.Intersection(pRight, ref interPt, true);
                            }
                            // A crossing on either edge becomes one vertex. Otherwise both facing
                            // ends are added, which bridges the gap on the outside of the bend.
                            if (pRight.Contains(interPt) || nRight.Contains(interPt))
                                al.Add(interPt);
                            else
                            {
                                al.Add(pRight.PointB);
                                al.Add(nRight.PointA);
                            }
                            // When the far edge was used, nPts[2] is left out and the joint point
                            // on that edge takes its place.
                            if( !ext )
                                al.Add(nPts[2]);	// '2' is right > for if( nRight.Intersect() ) condition
                            al.Add(nPts[3]);
                            
                            ext = false;
                            pLeft.Intersection(nLeft, ref interPt, false);
                            if (pPoly.Contains(nLeft))
                            {	
                                ext = true;
                                nLeft = new Line(nPts[2], nPts[3]);
                                nLeft.Intersection(pLeft, ref interPt, true);
                            }
                            if (pLeft.Contains(interPt) || nLeft.Contains(interPt))
                                al.Add(interPt);
                            else
                            {
                                // The left gap points are added in the opposite order to the right
                                // ones, so the outline keeps running back toward the start vertex.
                                al.Add(nLeft.PointA);
                                al.Add(pLeft.PointB);
                            }
                        }
                        points = new FPoint[al.Count];
                        for (int i = 0; i < points.Length; i++)
                            points[i] = (FPoint)al[i];
                        retPoly = new Polygon((FPoint[])points);
                    }
                }
                else
                {
                    // Reached only for end nodes or for lanes with at most two nodes.
                    if (lane.NodeCount <= 2 || node == 0)
                        return lane.PerimeterPolygons[0];
                    else if (node == lane.NodeCount - 1)
                        return lane.PerimeterPolygons[lane.PerimeterPolygons.Length - 1];
                }
            }
            return retPoly;
        }
        /// <summary>
        /// Same joint construction as the Lane overload, but the node count comes from
        /// tracker.Points.Length. An inner node joins polygons node - 1 and node; end nodes and
        /// short trackers return the first or last perimeter polygon.
        /// </summary>
        private Polygon GetPolygonAtNode(Tracker tracker, int node)
        {
            Polygon retPoly = null;
            if (tracker != null && node >= 0 && node < tracker.Points.Length)
            {
                if (tracker.Points.Length > 2 && node > 0 && node < tracker.Points.Length - 1)
                {
                    Polygon pPoly = tracker.PerimeterPolygons[node - 1];
                    Polygon nPoly = tracker.PerimeterPolygons[node];

                    ArrayList al = new ArrayList();
                    FPoint interPt = new FPoint();
                    FPoint[] points = null;

                    FPoint[] pPts = pPoly.FPoints;
                    FPoint[] nPts = nPoly.FPoints;						// 0 is left, 1 is right

                    Line pLeft = new Line(pPts[0], pPts[3]);
                    Line pRight = new Line(pPts[1], pPts[2]);
                    Line nLeft = new Line(nPts[0], nPts[3]);
                    Line nRight = new Line(nPts[1], nPts[2]);

                    if (pLeft.Slope == nLeft.Slope)
                    {
                        al.Add(pPts[0]);
                        al.Add(pPts[1]);
                        al.Add(nPts[2]);
                        al.Add(nPts[3]);

                        points = new FPoint[al.Count];
                        for (int i = 0; i < points.Length; i++)
                            points[i] = (FPoint)al[i];
                        return new Polygon(points);
                    }
                    else
                    {
                        if (nPoly.Contains(pLeft))
                        {
                            pLeft = new Line(pPts[0], pPts[1]);
                            if (pLeft.Intersection(nLeft, ref interPt, true))
                                al.Add(interPt);
                        }
                        else
                            al.Add(pPts[0]);

                        if (nPoly.Contains(pRight))
                        {
                            pRight = new Line(pPts[0], pPts[1]);
                            if (pRight.Intersection(nRight, ref interPt, true))
                                al.Add(interPt);
                        }
                        else
                            al.Add(pPts[1]);

                        if (pLeft.Slope != nLeft.Slope)
                        {

                            bool ext = false;
                            pRight.Intersection(nRight, ref interPt, false);
                            if (pPoly.Contains(nRight))
                            {
                                ext = true;
                                nRight = new Line(nPts[2], nPts[3]);
                                nRight.Intersection(pRight, ref interPt, true);
                            }
                            if (pRight.Contains(interPt) || nRight.Contains(interPt))
                                al.Add(interPt);
                            else
                            {
                                al.Add(pRight.PointB);
                                al.Add(nRight.PointA);
                            }
                            if (!ext)
                                al.Add(nPts[2]);	// '2' is right > for if( nRight.Intersect() ) condition
                            al.Add(nPts[3]);

                            ext = false;
                            pLeft.Intersection(nLeft, ref interPt, false);
                            if (pPoly.Contains(nLeft))
                            {
                                ext = true;
                                nLeft = new Line(nPts[2], nPts[3]);
                                nLeft.Intersection(pLeft, ref interPt, true);
                            }
                            if (pLeft.Contains(interPt) || nLeft.Contains(interPt))
                                al.Add(interPt);
                            else
                            {
                                al.Add(nLeft.PointA);
                                al.Add(pLeft.PointB);
                            }
                        }
                        points = new FPoint[al.Count];
                        for (int i = 0; i < points.Length; i++)
                            points[i] = (FPoint)al[i];
                        retPoly = new Polygon((FPoint[])points);
                    }
                }
                else
                {
                    if (tracker.Points.Length <= 2 || node == 0)
                        return tracker.PerimeterPolygons[0];
                    else if (node == tracker.Points.Length - 1)
                        return tracker.PerimeterPolygons[tracker.PerimeterPolygons.Length - 1];
                }
            }
            return retPoly;
        }
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the early return fires for tab 1 or tab 3
        /// without the threshold overlay, and always on tab 2. For example, tab 3 with the
        /// threshold overlay draws; tab 2 with it returns.
        /// </summary>
        private void DrawLaneBorders(Graphics g)
        {
            if (CurrentTab == 1 && !_overlayThreshold || CurrentTab == 2 || (CurrentTab == 3 && !_overlayThreshold))
                return;
            DrawLaneBorderLines(g);
            DrawPerimeter(g);
            DrawZonesArray(g);
        }
        /// <summary>
        /// Outlines every edit-list lane one segment at a time, giving NodeCount - 1 segments per
        /// lane. Each side line is clipped to the area by KeepLineInBeam before it is moved to
        /// screen coordinates and drawn white.
        /// </summary>
        private void DrawLaneBorderLines(Graphics g)
        {
            for (int i = 0; i < _editLaneList.Count; i++)
            {
                Lane cLane = _editLaneList.Lanes[i];

                for (int n = 0; n < cLane.NodeCount - 1; n++)
                {
                    Line[] lines = null;
                    lines = GetPolySidelines(cLane, n);

                    if (lines != null && lines.Length > 0)
                    {
                        for (int j = 0; j < lines.Length; j++)
                        {
                            FPoint ptA = new FPoint(lines[j].PointA.X, lines[j].PointA.Y);
                            FPoint ptB = new FPoint(lines[j].PointB.X, lines[j].PointB.Y);
                            KeepLineInBeam(ref ptA, ref ptB);

                            BaseGlobals.DrawLine(g, Color.White, new Line(TransformLocation(ptA), TransformLocation(ptB)), true, true, false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// For each node except the last, fills the joint polygon, then draws the side lines of the
        /// previous segment and of this one. Redrawing the previous sides after each fill keeps
        /// them visible above the fill that overlaps them. Tracker lines are not clipped; pairs
        /// whose endpoints have X at or below -1 are skipped.
        /// </summary>
        private void DrawTrackerComponents(Graphics g, Tracker tracker)
        {
            Color fillColor = MatrixColors._TrackerFill;
            Color borderColor = MatrixColors._TrackerBorder;

            for (int node = 0; node < tracker.Points.Length - 1; node++)
            {
                // Dereferences the result straight away, so GetPolygonAtNode has to return a
                // polygon for every node this loop reaches.
                FPoint[] poly = GetPolygonAtNode( tracker, node).FPoints;
                if (poly != null && poly.Length != 0)
                {
                    BaseGlobals.FillPolygon(g, fillColor, TransformLocation(poly), false);

                    Line[] lines = null;
                    if (node > 0)
                    {
                        lines = GetPolySidelines(tracker, node - 1);

                        if (lines != null && lines.Length > 0)
                        {
                            for (int i = 0; i < lines.Length; i++)
                            {
                                FPoint ptA = new FPoint(lines[i].PointA.X, lines[i].PointA.Y);
                                FPoint ptB = new FPoint(lines[i].PointB.X, lines[i].PointB.Y);
                                if (ptA.X > -1 && ptB.X > -1)
                                    BaseGlobals.DrawLine(g, borderColor, new Line(TransformLocation(ptA), TransformLocation(ptB)), true, true, false);
                            }
                        }
                    }
                    lines = GetPolySidelines(tracker, node);

                    if (lines != null && lines.Length > 0)
                    {
                        for (int i = 0; i < lines.Length; i++)
                        {
                            FPoint ptA = new FPoint(lines[i].PointA.X, lines[i].PointA.Y);
                            FPoint ptB = new FPoint(lines[i].PointB.X, lines[i].PointB.Y);
                            if (ptA.X > -1 && ptB.X > -1)
                                BaseGlobals.DrawLine(g, borderColor, new Line(TransformLocation(ptA), TransformLocation(ptB)), true, true, false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same fill-then-outline order as DrawTrackerComponents, in the given colour with white
        /// edges. Each edge is first clipped by KeepLineInBeam, and the X &gt; -1 test skips edges
        /// that the clipping marked as wholly to the left.
        /// </summary>
        private void DrawLaneComponents(Graphics g, Color color, Lane lane )
		{
            for (int node = 0; node < lane.NodeCount - 1; node++)
            {
                FPoint[] poly = this.GetPolygonAtNode(lane, node).FPoints;
                if (poly != null && poly.Length != 0)
                {
                    BaseGlobals.FillPolygon(g, color, TransformLocation(poly), false);

                    Line[] lines = null;
                    if (node > 0)
                    {
                        lines = GetPolySidelines(lane, node - 1);

                        if (lines != null && lines.Length > 0)
                        {
                            for (int i = 0; i < lines.Length; i++)
                            {
                                FPoint ptA = new FPoint(lines[i].PointA.X, lines[i].PointA.Y);
                                FPoint ptB = new FPoint(lines[i].PointB.X, lines[i].PointB.Y);
                                KeepLineInBeam(ref ptA, ref ptB);
                                if (ptA.X > -1 && ptB.X > -1)
                                    BaseGlobals.DrawLine(g, Color.White, new Line(TransformLocation(ptA), TransformLocation(ptB)), true, true, false);
                            }
                        }
                    }
                    lines = GetPolySidelines(lane, node);

                    if (lines != null && lines.Length > 0)
                    {
                        for (int i = 0; i < lines.Length; i++)
                        {
                            FPoint ptA = new FPoint(lines[i].PointA.X, lines[i].PointA.Y);
                            FPoint ptB = new FPoint(lines[i].PointB.X, lines[i].PointB.Y);
                            KeepLineInBeam(ref ptA, ref ptB);
                            if (ptA.X > -1 && ptB.X > -1)
                                BaseGlobals.DrawLine(g, Color.White, new Line(TransformLocation(ptA), TransformLocation(ptB)), true, true, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clips a segment in place to the square 0..140 on both axes, one bound at a time. If both
        /// ends are past a bound, both get a marker value just outside it (-1 or 141). If only one
        /// is, that end is moved to where the segment meets that boundary line. theLine is built
        /// once from the original ends, so every clip intersects the original segment. For example,
        /// (-10,50) to (10,50) has its first end moved to the left boundary at X 0.
        /// </summary>
        private void KeepLineInBeam( ref FPoint ptA, ref FPoint ptB)
        {
            Line left = new Line(new FPoint(0, 0), new FPoint(0, 280));
            Line top = new Line(new FPoint(0, 0), new FPoint(280, 0));
            Line right = new Line(new FPoint(140, 0), new FPoint(140, 280));
            Line bottom = new Line(new FPoint(0, 140), new FPoint(280, 140));
            Line theLine = new Line(ptA, ptB);

            if (ptA.X < 0 && ptB.X < 0)
            {
                ptA.X = -1;
                ptB.X = -1;
            }
            else if (ptA.X < 0)
               left.Intersection(theLine, ref ptA, true);
            else if( ptB.X < 0 )
                if( !left.Intersection(theLine, ref ptB, true) )
                    top.Intersection(theLine, ref ptB, true);
            if (ptA.Y < 0 && ptB.Y < 0)
            {
                ptA.Y = -1;
                ptB.Y = -1;
            }
            else if (ptA.Y < 0)
                top.Intersection(theLine, ref ptA, true);
            else if (ptB.Y < 0)
                top.Intersection(theLine, ref ptB, true);
            if (ptA.X > 140 && ptB.X > 140)
            {
                ptA.X = 141;
                ptB.X = 141;
            }
            else if (ptA.X > 140)
                right.Intersection(theLine, ref ptA, true);
            else if( ptB.X > 140 )
                right.Intersection(theLine, ref ptB, true);
            // Both ends below the area ends the clipping at once, since no edge is left to move.
            if (ptA.Y > 140 && ptB.Y > 140)
            {
                ptA.Y = 141;
                ptB.Y = 141;
                return;
            }
            if (ptA.Y > 140)
                bottom.Intersection(theLine, ref ptA, true);
            else if( ptB.Y > 140)
                bottom.Intersection(theLine, ref ptB, true);
        }
        /// <summary>
        /// Draws the bike icon only when bikes are enabled. It reads the first two nodes as the
        /// stop bar, so the lane needs at least two nodes.
        /// </summary>
        private void DrawBikeIcon( Graphics g, Lane lane )
        {
            if( SSXDriver.BikeEnabled )
            { 
                int zoneOffset = NON_COUNTING_ZONE_WIDTH - 5;
                Node[] nodes = ((Lane)lane).Nodes;
                Line stopbar = new Line(TransformLocation(nodes[0].Location), TransformLocation(nodes[1].Location));
                
                FPoint ptA = TransformLocation(nodes[0].Location, 8);
                FPoint ptB = stopbar.PointA;
                // ptD is the middle of the stop bar's first zoneOffset stretch, shifted by (-7,
                // -4) on screen.
                FPoint ptC = stopbar.FindPointOnLine((double)zoneOffset);
                Line temp = new Line(ptB, ptC);
                FPoint ptD = new FPoint( temp.Midpoint.Point.X - 7, temp.Midpoint.Point.Y - 4 );
                
                FPoint moveLane = new FPoint(0,0);
                // lineAngle is the direction from the stop bar's second point to its first, in
                // screen coordinates.
                double lineAngle = Math.Atan2( stopbar.PointA.Y - stopbar.PointB.Y, stopbar.PointA.X - stopbar.PointB.X );

                int coordinateX1 = NON_COUNTING_ZONE_WIDTH;
                int coordinateY1 = 0;
                // Offsets the icon by NON_COUNTING_ZONE_WIDTH along the negative X axis, then
                // rotates that offset by lineAngle. moveLane is zero, so it adds nothing. This
                // replaces the ptA set above.
                ptA = new FPoint(moveLane.X + coordinateX1, moveLane.Y + coordinateY1);
                ptA.X = -ptA.X;

                double radius = Math.Sqrt(ptA.X * ptA.X + ptA.Y * ptA.Y);
                double angle = Math.Atan2(ptA.Y, ptA.X);
                // For a level stop bar whose first point is on the left, lineAngle is pi and the
                // offset angle is pi, so the sum is 2*pi and the offset becomes (+width, 0), i.e.
                // to the right of ptD.
                ptA.X = radius * Math.Cos(angle + lineAngle);
                ptA.Y = radius * Math.Sin(angle + lineAngle);

                ptA.X += ptD.X;
                ptA.Y += ptD.Y;
               
                BaseGlobals.DrawIcon(g, _laneBikeIcon, ptA.Point.X, ptA.Point.Y, false);
            }
        }
    }
}
