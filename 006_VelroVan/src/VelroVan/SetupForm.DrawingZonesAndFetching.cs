/*
 * Draws the Installation-tab overlays of the setup form (zone side lengths, measurement flags and
 * lines, blind-spot shading, zone nodes, the parked-zone stack and its plus/minus buttons) and
 * handles the erase, expand/contract and top-bar buttons. It also copies the current sensor's
 * lane, channel, zone, threshold and height settings into the form's working fields, and starts
 * the background fetchers and timers for auto lanes, trackers and channel states. The draw methods
 * read shared state such as _zoneCfg, _zoneBounds, ZoneNumber, CurrentTab and the drag flags. They
 * write back padded hit rectangles and the _blueFlag position for use on later paints. The fetch
 * methods build the 16-slot _zoneCfg, _smallZoneNodes and _channelCfg arrays that the draw code
 * indexes.
 */
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System;
using LorvoRa;
using SSMCommon;
using SSMXProtocol;
using WxCommunication;
using TelreRio;

namespace VelroVan
{
    public partial class SetupForm : BaseForm
    {
        #region Drawing Zones
        /// <summary>
        /// Paints the measurement overlay for the selected zone on the Installation tab: a length
        /// label beside each side, a blue and a red flag joined by a yellow line with its length,
        /// and an orange line between the two free measurement flags. Each drawn label or line also
        /// leaves a padded rectangle in a field, so the next input or paint can locate it.
        /// </summary>
        private void DrawZoneMeasurement(Graphics g)
        {
            if (CurrentTab != (int)TabTypes.Installation)
                return;

            _unitsLbl.OnDraw(g, false);

            // With measurements off, only the ruler toggle icon is drawn. It sits two pixels lower
            // than the "on" icon.
            if (!_showMeasurements)
            {
                BaseGlobals.DrawIcon(g, _rulerIcon, 101, 24, true);
                return;
            }
            else
            {
                BaseGlobals.DrawIcon(g, _rulerOnIcon, 101, 22, true);
            }

            Font arialFont = new Font("Tahoma", 7, FontStyle.Bold);

            // Created lazily, with four slots: one padded label rectangle per zone side, indexed
            // by side number in the loop below.
            if (_zoneMeasureRects == null)
            {
                _zoneMeasureRects = new Rectangle[4];
            }

            // A negative ZoneNumber means no zone is selected, and parked (Nonexistent) zones have
            // no outline. In both cases only the free measurement flags further down are drawn.
            if (ZoneNumber >= 0 && _zoneCfg[ZoneNumber].State != Zone.ZoneState.Nonexistent)
            {
                // The two diagonals join vertices 0–2 and 1–3. midIntersect is seeded with the
                // first diagonal's midpoint before Intersection is asked to write the crossing
                // point into it.
                Polygon zonePoly = new Polygon(ScreenToSensor(_zoneBounds[ZoneNumber].FPoints));
                Line perJag = new Line(zonePoly.FPoints[0], zonePoly.FPoints[2]);
                Line parJag = new Line(zonePoly.FPoints[1], zonePoly.FPoints[3]);
                FPoint midIntersect = perJag.Midpoint;
                perJag.Intersection(parJag, ref midIntersect, true);


                FPoint mPoint2;
                FPoint mPoint1 = _zoneCfg[ZoneNumber].MeasurementPoint1;
                FPoint defaultPoint1 = _zoneCfg[ZoneNumber].MeasurementPoint1;

                // (-1, -1) marks an unset second measurement point. It defaults to the diagonals'
                // crossing, then to a diagonal midpoint that lies inside the zone, and finally to
                // vertex 0.
                if (_zoneCfg[ZoneNumber].MeasurementPoint2.X == -1 && _zoneCfg[ZoneNumber].MeasurementPoint2.Y == -1)
                {
                    mPoint2 = new FPoint(midIntersect.Point.X, midIntersect.Point.Y);
                    if (!zonePoly.Contains(mPoint2))
                    {
                        if (zonePoly.Contains(perJag.Midpoint))
                            mPoint2 = perJag.Midpoint;
                        else if (zonePoly.Contains(parJag.Midpoint))
                            mPoint2 = parJag.Midpoint;
                        else
                            mPoint2 = zonePoly.FPoints[0];
                    }
                }
                else
                {
                    // A stored point is kept as an offset from the zone's right and top edges, so
                    // it follows the zone when the zone moves. For example, Right 200, Top 50 and
                    // a stored (30, 10) give (170, 40).
                    mPoint2 = new FPoint(zonePoly.Right - _zoneCfg[ZoneNumber].MeasurementPoint2.FX, zonePoly.Top - _zoneCfg[ZoneNumber].MeasurementPoint2.FY);
                }

                // While the blue flag is being dragged, its live position overrides the stored or
                // default point.
                if (_zonePointDrag == true && _blueFlag != null)
                {
                    mPoint2 = _blueFlag;
                }

                // An unset first point is placed on the second. The resulting zero-length line
                // makes the yellow line and its label below be skipped.
                if (_zoneCfg[ZoneNumber].MeasurementPoint1.X == -1 && _zoneCfg[ZoneNumber].MeasurementPoint1.Y == -1)
                {
                    mPoint1 = mPoint2;
                }

                // Side lengths are measured on the unadjusted outline, the same coordinate form
                // that FindLocationForMeasurementString and the label drawing use.
                Polygon unadjustedPoly = new Polygon(UnadjustLocation(_zoneBounds[ZoneNumber].FPoints));

                Line[] sides = unadjustedPoly.Sides;
                for (int side = 0; side < sides.Length; side++)
                {
                    Line line = sides[side];
                    // Worked example: a side 10 units long gives 10 / 1.4285714626312256 ≈ 7.0,
                    // shown as "7.0", or 7.0 × 0.3048 ≈ 2.1 when metric units are selected.
                    double lineLength = line.Length / 1.4285714626312256;
                    if (SSXDriver.MetricUnits)
                        lineLength *= 0.3048f; //Feet to meters
                    string lengthString = lineLength.ToString("0.0");
                    SizeF strSize = g.MeasureString(lengthString, arialFont);

                    FPoint textLoc = FindLocationForMeasurementString(line, strSize, unadjustedPoly);

                    int offset = 0;
                    // When not on the full framework, the black label box is widened by 2 pixels
                    // to the left.
                    if (!BaseGlobals.FullFramework)
                    {
                        offset = 2;
                    }

                    Rectangle measureRect = new Rectangle(textLoc.Point.X - offset, textLoc.Point.Y, (int)(strSize.Width + offset), (int)strSize.Height);
                    // During a zone or point drag, the label gets a black outline from six
                    // one-pixel-shifted copies instead of a solid black box.
                    if (_zoneDrag || _zonePointDrag)
                    {
                        BaseGlobals.DrawString(g, lengthString, arialFont, Color.Black, textLoc.Point.X + 1, textLoc.Point.Y + 1, false);
                        BaseGlobals.DrawString(g, lengthString, arialFont, Color.Black, textLoc.Point.X - 1, textLoc.Point.Y + 1, false);
                        BaseGlobals.DrawString(g, lengthString, arialFont, Color.Black, textLoc.Point.X + 1, textLoc.Point.Y - 1, false);
                        BaseGlobals.DrawString(g, lengthString, arialFont, Color.Black, textLoc.Point.X - 1, textLoc.Point.Y - 1, false);

                        BaseGlobals.DrawString(g, lengthString, arialFont, Color.Black, textLoc.Point.X - 1, textLoc.Point.Y, false);
                        BaseGlobals.DrawString(g, lengthString, arialFont, Color.Black, textLoc.Point.X + 1, textLoc.Point.Y, false);
                    }
                    else
                    {
                        BaseGlobals.FillRectangle(g, Color.Black, measureRect, false);
                    }
                    
                    // The recorded rectangle is the label box grown by 4 pixels on every side and
                    // passed through MultiAdjust, which gives the label a larger target than its
                    // text.
                    _zoneMeasureRects[side] = BaseGlobals.MultiAdjust(new Rectangle(measureRect.X - 4,
                                                                    measureRect.Y - 4,
                                                                    measureRect.Width + 8,
                                                                    measureRect.Height + 8), true, true, false);
                    BaseGlobals.DrawString(g, lengthString, arialFont, MatrixColors._ZoneBorder, textLoc.Point.X, textLoc.Point.Y, false);

                   
                }

                int flagOffset = 10;
                // _blueFlag keeps the point before TransformLocation, in the same form that the
                // drag override above reads back on the next paint.
                _blueFlag = mPoint2;
                mPoint2 = TransformLocation(mPoint2);
                mPoint1 = TransformLocation(mPoint1);
                // Each flag rectangle is 10×10 and ends exactly at the flag point, because it
                // starts 10 pixels up and to the left. The icons below are drawn from the same
                // corner.
                _blueFlagRect = BaseGlobals.MultiAdjust(new Rectangle(mPoint2.Point.X - flagOffset, mPoint2.Point.Y - flagOffset, 10, 10), true, true, false);
                _redFlagRect = BaseGlobals.MultiAdjust(new Rectangle(mPoint1.Point.X - flagOffset, mPoint1.Point.Y - flagOffset, 10, 10), true, true, false);

                Line measureLine2 = new Line(mPoint1, mPoint2);
                if (measureLine2.Length > 0)
                {
                    BaseGlobals.DrawLine(g, Color.Yellow, new Line(mPoint1, mPoint2), true, true, false);

                    // The line's bounding box spans the smaller X and Y of the two flags, with 2
                    // pixels of padding. For example, flags at (50, 80) and (70, 60) give a
                    // rectangle at (48, 58) of size 24×24.
                    int minY = mPoint1.Point.Y;
                    int minX = mPoint1.Point.X;
                    if (mPoint2.X < minX) minX = mPoint2.Point.X;
                    if (mPoint2.Y < minY) minY = mPoint2.Point.Y;

                    _zoneLineMeasureRect = BaseGlobals.MultiAdjust(new Rectangle(minX - 2,
                                                            minY - 2,
                                                            Math.Abs(mPoint2.Point.X - mPoint1.Point.X) + 4,
                                                            Math.Abs(mPoint2.Point.Y - mPoint1.Point.Y) + 4), true, true, false);
                }

                BaseGlobals.DrawIcon(g, _blueFlagIcon, mPoint2.Point.X - flagOffset, mPoint2.Point.Y - flagOffset, false);
                BaseGlobals.DrawIcon(g, _redFlagIcon, mPoint1.Point.X - flagOffset, mPoint1.Point.Y - flagOffset, false);

                Line measureLine = new Line(mPoint2, mPoint1);
                if (measureLine2.Length > 0)
                {


                    double lineLength = measureLine.Length / 1.4285714626312256;
                    if (SSXDriver.MetricUnits)
                        lineLength *= 0.3048f; //Feet to meters
                    string lengthString = lineLength.ToString("0.0");
                    SizeF strSize = g.MeasureString(lengthString, arialFont);



                    // The length label sits above the red flag, raised by its own height plus 12
                    // pixels so it clears the flag icon.
                    flagOffset = 12 + (int)strSize.Height;

                    int offset = 0;
                    if (!BaseGlobals.FullFramework)
                    {
                        offset = 2;
                    }

                    BaseGlobals.FillRectangle(g, Color.Black, new Rectangle(mPoint1.Point.X - offset, mPoint1.Point.Y - flagOffset, (int)(strSize.Width + offset), (int)strSize.Height), false);
                    _zoneFlagMeasureRect = BaseGlobals.MultiAdjust(new Rectangle(mPoint1.Point.X - 4,
                                                                    (mPoint1.Point.Y - flagOffset) - 4,
                                                                    (int)strSize.Width + 8,
                                                                    (int)strSize.Height + 8), true, true, false);
                    BaseGlobals.DrawString(g, lengthString, arialFont, Color.White, mPoint1.Point.X, mPoint1.Point.Y - flagOffset, false);
                }
            }

            // The two free measurement flags are drawn whenever this method gets past the ruler
            // check, whether or not a zone is selected. Each line end is the flag icon's corner
            // plus 10 pixels on both axes.
            BaseGlobals.DrawIcon(g, _measurementFlagIcon, _measurementFlagRect[0].X, _measurementFlagRect[0].Y, true);
            BaseGlobals.DrawIcon(g, _measurementFlagIcon, _measurementFlagRect[1].X, _measurementFlagRect[1].Y, true);
            FPoint mLoc1 = new FPoint(_measurementFlagRect[0].X + 10, _measurementFlagRect[0].Y + 10);
            FPoint mLoc2 = new FPoint(_measurementFlagRect[1].X + 10, _measurementFlagRect[1].Y + 10);

            int minY1 = mLoc1.Point.Y;
            int minX1 = mLoc1.Point.X;
            if (mLoc2.X < minX1) minX1 = mLoc2.Point.X;
            if (mLoc2.Y < minY1) minY1 = mLoc2.Point.Y;

            _lineMeasureRect = BaseGlobals.MultiAdjust(new Rectangle(minX1 - 2,
                                                    minY1 - 2,
                                                    Math.Abs(_measurementFlagRect[1].X - _measurementFlagRect[0].X) + 4,
                                                    Math.Abs(_measurementFlagRect[1].Y - _measurementFlagRect[0].Y) + 4), true, true, true);

            // The orange line and its length are drawn only when both ends, after MultiAdjust,
            // pass IsPointInBeamP. Unlike the zone drawing above, these calls pass true as the
            // last MultiAdjust and draw argument.
            if (IsPointInBeamP(BaseGlobals.MultiAdjust(mLoc1, true, true, true)) && IsPointInBeamP(BaseGlobals.MultiAdjust(mLoc2, true, true, true)))
            {

                BaseGlobals.DrawLine(g, Color.Orange, new Line(mLoc1, mLoc2), true, true, true);

                Line measureLine = new Line(mLoc1, mLoc2);

                double lineLength = measureLine.Length / 1.4285714626312256;
                if (SSXDriver.MetricUnits)
                    lineLength *= 0.3048f; //Feet to meters
                string lengthString = lineLength.ToString("0.0");
                SizeF strSize = g.MeasureString(lengthString, arialFont);

                int flagOffset = 12 + (int)strSize.Height;

                int offset = 0;
                if (!BaseGlobals.FullFramework)
                {
                    offset = 2;
                }
                BaseGlobals.FillRectangle(g, Color.Black, new Rectangle(mLoc1.Point.X - offset, mLoc1.Point.Y - flagOffset, (int)(strSize.Width + offset), (int)strSize.Height), true);
                _measureTextRect = BaseGlobals.MultiAdjust(new Rectangle(mLoc1.Point.X - 4,
                                                                (mLoc1.Point.Y - flagOffset) - 4,
                                                                (int)strSize.Width + 8,
                                                                (int)strSize.Height + 8), true, true, true);
                BaseGlobals.DrawString(g, lengthString, arialFont, Color.Orange, mLoc1.Point.X, mLoc1.Point.Y - flagOffset, true);
            }
        }
        /// <summary>
        /// Shades the threshold polygons of all 16 channels, for thresholds 5 through 69, whose
        /// _histMode value reaches _minThresh. Nothing is drawn unless _overlayBlindSpots is set.
        /// </summary>
        private void DrawBlindSpots(Graphics g)
        {
            if (_overlayBlindSpots)
            {
                for (int i = 0; i < 16; i++)//number of channels; 16 = 0-15
                {
                    Polygon[] polys = (Polygon[])_thresholdPolys[i];
                    for (int j = 5; j < 70; j++)//number of thresholds
                    {
                        if (_histMode[i][j] >= _minThresh)
                        {

                            // Maps the histogram value onto 0–1 for the colour ramp: 40 gives 0,
                            // 57.5 gives 0.5, and anything from 75 up clamps to 1.
                            float val = (((float)(_histMode[i][j]) - 40f) / 35f);
                            if (val > 1.0f)
                            {
                                val = 1.0f;
                            }
                            else if (val < 0.0f)
                            {
                                val = 0.0f;
                            }


                            Color c = GetBackgroundColor(val);

                            BaseGlobals.FillPolygon(g, c, polys[j].FPoints, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interpolates linearly between the nine rows of the table, which are spaced 0.125 apart
        /// over 0–1. Values at or below 0 give the first row and values at or above 1 give the last
        /// row. Worked example: 0.3 × 8 = 2.4, so low = 2, high = 3 and delta = 0.4. Green becomes
        /// 0.5 + 0.5 × 0.4 = 0.7 and blue stays 1, which gives RGB (0, 178, 255).
        /// </summary>
        private Color GetBackgroundColor(float value)
        {

            float[,] colors = new float[,]
            {    
                /* R     G     B */          /* value range */
                { 0.0f, 0.0f, 0.5625f},   /* 0.0f - <0.125f */ 
                { 0.0f, 0.0f, 1.0f},      /* 0.125f - <0.250f */
                { 0.0f, 0.5f, 1.0f},      /* 0.250f - <0.375f */
                { 0.0f, 1.0f, 1.0f},      /* 0.375f - <0.500f */
                { 0.5f, 1.0f, 0.5f},      /* 0.500f - <0.625f */
                { 1.0f, 1.0f, 0.0f},      /* 0.625f - <0.750f */
                { 1.0f, 0.5f, 0.0f},      /* 0.750f - <0.875f */
                { 1.0f, 0.0f, 0.0f},      /* 0.875f - <1.0f */
                { 0.5f, 0.0f, 0.0f}       /* 1.0f+ */
            };

            float red, green, blue;
            int low, high;
            float delta = 0.0f;

            if (value <= 0.0f)
            {
                // When low equals high, delta stays 0, so the chosen row is returned unblended.
                low = high = 0;
            }
            else if (value >= 1.0f)
            {
                low = high = 8;
            }
            else
            {
                value *= 8.0f;
                low = (int)Math.Floor(value);
                high = low + 1;
                delta = value - low;
            }

            red = (colors[high, 0] - colors[low, 0]) * delta + colors[low, 0];
            green = (colors[high, 1] - colors[low, 1]) * delta + colors[low, 1];
            blue = (colors[high, 2] - colors[low, 2]) * delta + colors[low, 2];

            // Each channel from 0–1 is scaled to 0–255 and truncated, not rounded.
            return Color.FromArgb((int)(red * 255), (int)(green * 255), (int)(blue * 255));
        }

        /// <summary>
        /// Picks where a side's length label goes, starting from the midpoint of the side. The
        /// half-side from PointA to the midpoint yields two lines from GetPointBPerpLine, of 4 and
        /// 9 units. If the short line's PointA lies inside the zone, the label uses the long line's
        /// PointB, otherwise its PointA. The result is then nudged left by half the text width, or
        /// up by half its height, when a point shifted that way would fall outside the zone.
        /// </summary>
        private FPoint FindLocationForMeasurementString(Line line, SizeF sz, Polygon zonePoly)
        {
            Line tempLine = new Line(line.PointA, line.Midpoint);
            Line tempLine1 = tempLine.GetPointBPerpLine(4.0);
            Line perpLine = tempLine.GetPointBPerpLine(9.0);

            FPoint textLoc = perpLine.PointA;
            if (zonePoly.Contains(tempLine1.PointA))
                textLoc = perpLine.PointB;

            FPoint fixedVertical = new FPoint(textLoc.X - sz.Width / 2, textLoc.Y);
            FPoint fixedHorizantal = new FPoint(textLoc.X, textLoc.Y - sz.Height / 2);
            if (!zonePoly.Contains(fixedVertical))
                textLoc.X -= sz.Width / 2;
            if (!zonePoly.Contains(fixedHorizantal))
                textLoc.Y -= sz.Height / 2;

            return textLoc;
        }

        /// <summary>
        /// On the Installation tab, draws one node icon per corner of the selected zone. The node
        /// indexed by _zonePoint gets the red icon and the others get the blue icon. Counting zones
        /// use the small icons and node positions taken from SmallZones.NodePoints instead of the
        /// outline's corners.
        /// </summary>
        private void DrawZoneNodes(Graphics g)
        {
            Font arialFont = new Font("Tahoma", 7, FontStyle.Bold);
            Color zoneFill = MatrixColors._ZoneFill;
            Color outline = MatrixColors._ZoneBorder;

            if (ZoneNumber >= 0 && _zoneCfg[ZoneNumber].State != Zone.ZoneState.Nonexistent)
            {
                Polygon zonePoly = new Polygon(UnadjustLocation(_zoneBounds[ZoneNumber].FPoints));
                Polygon smallPoly = zonePoly;

                if (CurrentTab == (int)TabTypes.Installation && smallPoly.Points != null)
                {
                    double savedLeft = zonePoly.Left;
                    double smallMostLeft = 9999;
                    Point[] adjNodesPoints = smallPoly.Points;
                    if (_zoneCfg[ZoneNumber].IsCounting)
                    {
                        // Fewer than two cached node index entries counts as not yet built, so the
                        // cache is refilled from the zone's own GetNodeIndices.
                        if (_smallZoneNodes[ZoneNumber].Count < 2)
                            _smallZoneNodes[ZoneNumber] = _zoneCfg[ZoneNumber].GetNodeIndices();
                        adjNodesPoints = SmallZones.NodePoints(smallPoly, _smallZoneNodes[ZoneNumber]);
                    }
                    for (int i = 0; i < adjNodesPoints.Length; i++)
                    {//main nodes
                        if (savedLeft == adjNodesPoints[i].X)
                        {
                            if (adjNodesPoints[i].Y < smallMostLeft)
                            {
                                smallMostLeft = adjNodesPoints[i].Y;
                            }
                        }

                        // Icons are drawn 4 pixels up and to the left of each node point.
                        Point pToDraw = new Point(smallPoly.Points[i].X - 4, smallPoly.Points[i].Y - 4);
                        if (_zoneCfg[ZoneNumber].IsCounting)
                            pToDraw = new Point(adjNodesPoints[i].X - 4, adjNodesPoints[i].Y - 4);
                        if (_zonePoint == i)
                        {
                            if (_zoneCfg[ZoneNumber].IsCounting)
                                BaseGlobals.DrawIcon(g, _redNodeIconSmall, pToDraw.X, pToDraw.Y, false);
                            else
                                BaseGlobals.DrawIcon(g, _redNodeIcon, pToDraw.X, pToDraw.Y, false);
                        }
                        else
                        {
                            if (_zoneCfg[ZoneNumber].IsCounting)
                                BaseGlobals.DrawIcon(g, _blueNodeIconSmall, pToDraw.X, pToDraw.Y, false);
                            else
                                BaseGlobals.DrawIcon(g, _blueNodeIcon, pToDraw.X, pToDraw.Y, false);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// On the Installation tab, draws the parked-zone stack, the plus and minus buttons, and
        /// the outline of a zone being dragged. The stack shows one, two or three overlapping
        /// rectangles for one, two, or three or more parked zones.
        /// </summary>
        private void DrawZonesArray(Graphics g)
        {
            if (CurrentTab == (int)TabTypes.Installation)
            {
                Font arialFont = new Font("Tahoma", 7, FontStyle.Bold);
                Color zoneFill = MatrixColors._ZoneFill;
                Color outline = MatrixColors._ZoneBorder;
                Color defaultColor = MatrixColors._DefaultControls;

                int numParked = 0; // parkedZoneLabel
                // firstParked starts at _topZone and is replaced by the first Nonexistent zone's
                // index only when _topZone is -1.
                int firstParked = _topZone;



                for (int i = 0; i < _zoneCfg.Length; i++)
                {
                    if (_zoneCfg[i].State == Zone.ZoneState.Nonexistent)
                    {
                        numParked++;
                        if (firstParked == -1)
                        {
                            firstParked = i;
                        }
                    }
                }

                Rectangle unParkRect = UnadjustLocation(_zoneHomeBounds);
                bool lastCopies = false;

                if (numParked > 0)
                {
                    unParkRect.X += 4;
                    unParkRect.Y += 4;
                    BaseGlobals.FillRectangle(g, zoneFill, unParkRect.X, unParkRect.Y, unParkRect.Width, unParkRect.Height, false);
                    BaseGlobals.DrawRectangle(g, outline, unParkRect.X, unParkRect.Y, unParkRect.Width, unParkRect.Height, false);
                    _parkedZoneLabel.TextRect = new Rectangle(unParkRect.X - 3, unParkRect.Y, unParkRect.Width + 6, unParkRect.Height);
                    // The label names the zone with a 1-based number, such as "Z3" for index 2.
                    // From index 9 (zone 10) on, only the number is shown.
                    _parkedZoneLabel.Text = SSMMatrixStrings.STR("Z") + (firstParked + 1).ToString();
                    if (firstParked >= 9)
                    {
                        _parkedZoneLabel.Text = (firstParked + 1).ToString();
                    }
                    _parkedZoneLabel.OnDraw(g, false);
                    if (numParked > 1) //Draw secondary
                    {
                        // Each extra copy is shifted 2 pixels up and left, giving a stacked look.
                        // lastCopies becomes true only when two or more zones are parked, and it
                        // is what enables the plus and minus buttons below.
                        lastCopies = true;
                        unParkRect.X -= 2;
                        unParkRect.Y -= 2;
                        BaseGlobals.FillRectangle(g, zoneFill, unParkRect.X, unParkRect.Y, unParkRect.Width, unParkRect.Height, false);
                        BaseGlobals.DrawRectangle(g, outline, unParkRect.X, unParkRect.Y, unParkRect.Width, unParkRect.Height, false);
                        _parkedZoneLabel.TextRect = new Rectangle(unParkRect.X - 3, unParkRect.Y, unParkRect.Width + 6, unParkRect.Height);
                        _parkedZoneLabel.OnDraw(g, false);
                        if (numParked > 2) //Draw tertiary
                        {
                            unParkRect.X -= 2;
                            unParkRect.Y -= 2;
                            BaseGlobals.FillRectangle(g, zoneFill, unParkRect.X, unParkRect.Y, unParkRect.Width, unParkRect.Height, false);
                            BaseGlobals.DrawRectangle(g, outline, unParkRect.X, unParkRect.Y, unParkRect.Width, unParkRect.Height, false);
                            _parkedZoneLabel.TextRect = new Rectangle(unParkRect.X - 3, unParkRect.Y, unParkRect.Width + 6, unParkRect.Height);
                            _parkedZoneLabel.OnDraw(g, false);
                        }
                    }
                }
                else
                {
                    // With nothing parked, only an empty outline in the default control colour
                    // marks the parking spot.
                    unParkRect.X += 4;
                    unParkRect.Y += 4;
                    BaseGlobals.DrawRectangle(g, defaultColor, unParkRect, false);
                }


                DrawZonePlusRect(g, _plusClicked, lastCopies);
                DrawZoneMinusRect(g, _minusClicked, lastCopies);

                for (int i = 0; i < _zoneCfg.Length; i++)
                {
                    if (_zoneDrag && _zoneNumber == i)
                    {
                        DrawSelZoneRect(ref g);
                    }
                }

            }//end if()        
        }

        /// <summary>
        /// Draws the plus button in three looks. Pressed and active gives a border-coloured fill, a
        /// blue frame and a gray cross. Active gives the zone fill with a gray cross shifted 1
        /// pixel down-right under a white cross, for a shadow. Inactive gives only a
        /// default-coloured frame and a gray cross. A press while inactive is drawn as inactive.
        /// </summary>
        private void DrawZonePlusRect(Graphics g, bool pressed, bool active)
        {
            Color zoneFill = MatrixColors._ZoneFill;
            Color outline = MatrixColors._ZoneBorder;
            Color defaultColor = MatrixColors._DefaultControls;

            Rectangle plusHomeRect = UnadjustLocation(_plusZoneRect);
            if (pressed == true && active == true)
            {
                BaseGlobals.FillRectangle(g, outline, plusHomeRect, false);
                BaseGlobals.DrawRectangle(g, Color.Blue, plusHomeRect, false);
                BaseGlobals.DrawLine(g, Color.Gray, plusHomeRect.X + 2, plusHomeRect.Y + 4, plusHomeRect.X + 6, plusHomeRect.Y + 4, false);
                BaseGlobals.DrawLine(g, Color.Gray, plusHomeRect.X + 4, plusHomeRect.Y + 2, plusHomeRect.X + 4, plusHomeRect.Y + 6, false);
            }
            else
            {
                if (active == true)
                {
                    BaseGlobals.FillRectangle(g, zoneFill, plusHomeRect, false);
                    BaseGlobals.DrawRectangle(g, outline, plusHomeRect, false);
                    BaseGlobals.DrawLine(g, Color.Gray, plusHomeRect.X + 3, plusHomeRect.Y + 5, plusHomeRect.X + 7, plusHomeRect.Y + 5, false);
                    BaseGlobals.DrawLine(g, Color.Gray, plusHomeRect.X + 5, plusHomeRect.Y + 3, plusHomeRect.X + 5, plusHomeRect.Y + 7, false);
                    BaseGlobals.DrawLine(g, Color.White, plusHomeRect.X + 2, plusHomeRect.Y + 4, plusHomeRect.X + 6, plusHomeRect.Y + 4, false);
                    BaseGlobals.DrawLine(g, Color.White, plusHomeRect.X + 4, plusHomeRect.Y + 2, plusHomeRect.X + 4, plusHomeRect.Y + 6, false);
                }
                else
                {
                    BaseGlobals.DrawRectangle(g, defaultColor, plusHomeRect, false);
                    BaseGlobals.DrawLine(g, Color.Gray, plusHomeRect.X + 2, plusHomeRect.Y + 4, plusHomeRect.X + 6, plusHomeRect.Y + 4, false);
                    BaseGlobals.DrawLine(g, Color.Gray, plusHomeRect.X + 4, plusHomeRect.Y + 2, plusHomeRect.X + 4, plusHomeRect.Y + 6, false);
                }
            }
        }
        /// <summary>
        /// Minus-button version of DrawZonePlusRect, with the same three looks but only a
        /// horizontal bar.
        /// </summary>
        private void DrawZoneMinusRect(Graphics g, bool pressed, bool active)
        {
            Color zoneFill = MatrixColors._ZoneFill;
            Color outline = MatrixColors._ZoneBorder;
            Color defaultColor = MatrixColors._DefaultControls;

            Rectangle minusHomeRect = UnadjustLocation(_minusZoneRect);
            if (pressed == true && active)
            {
                BaseGlobals.FillRectangle(g, outline, minusHomeRect, false);
                BaseGlobals.DrawRectangle(g, Color.Blue, minusHomeRect, false);
                BaseGlobals.DrawLine(g, Color.Gray, minusHomeRect.X + 2, minusHomeRect.Y + 4, minusHomeRect.X + 6, minusHomeRect.Y + 4, false);
            }
            else
            {
                if (active)
                {
                    BaseGlobals.FillRectangle(g, zoneFill, minusHomeRect, false);
                    BaseGlobals.DrawRectangle(g, outline, minusHomeRect, false);
                    BaseGlobals.DrawLine(g, Color.Gray, minusHomeRect.X + 3, minusHomeRect.Y + 5, minusHomeRect.X + 7, minusHomeRect.Y + 5, false);
                    BaseGlobals.DrawLine(g, Color.White, minusHomeRect.X + 2, minusHomeRect.Y + 4, minusHomeRect.X + 6, minusHomeRect.Y + 4, false);
                }
                else
                {
                    BaseGlobals.DrawRectangle(g, defaultColor, minusHomeRect, false);
                    BaseGlobals.DrawLine(g, Color.Gray, minusHomeRect.X + 2, minusHomeRect.Y + 4, minusHomeRect.X + 6, minusHomeRect.Y + 4, false);
                }
            }
        }
        /// <summary>
        /// Asks for Yes/No confirmation in a dialog sized to the form's bounds. On Yes, the edit
        /// lanes are copied into the undo list before the edit list is emptied, so Undo can bring
        /// them back, and the Undo button is enabled.
        /// </summary>
        private void EraseBtnClick(object sender)
        {
            Rectangle baseBounds = new Rectangle(ActualLocation.X,
                                               ActualLocation.Y,
                                               Width, Height);
            MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Are you sure you want to clear the edit area?"), (int)MessageDlg.Buttons.YesNo, true, baseBounds);
            dlg.Text = SSMMatrixStrings.STR("Are you sure?");
            dlg.Icon = this.Icon;
            dlg.ShowDialog();
            if (dlg.Result == true)
            {
                _undoLaneList.CopyList(_editLaneList);
                _undoBtn.Enabled = true;
                _undoBtn.IconIndex = 0;
                _editLaneList.EmptyList();
                Refresh();
            }
        }
        private void ExpandContractBtnClick(object sender)
        {
            IconButtonsSwitch();
        }
        private void ExpandContractBtnClickAbort(object sender)
        {
            IconButtonsSwitch();
        }
        /// <summary>
        /// Toggles the top bar between positions 0 and 1. Both shift buttons take icon 0 if the
        /// clicked button shows icon 0, and icon 1 otherwise, so the two always match. Only the top
        /// bar area is invalidated.
        /// </summary>
        private void ShiftTopBarBtnClick(object sender)
        {
            if (_topBarPosition == 0)
                _topBarPosition = 1;
            else
                _topBarPosition = 0;
            if (((IconButton)sender).IconIndex == 0)
            {
                _shiftTopBarBtn1.IconIndex = 0;
                _shiftTopBarBtn2.IconIndex = 0;
            }
            else
            {
                _shiftTopBarBtn1.IconIndex = 1;
                _shiftTopBarBtn2.IconIndex = 1;
            }
            base.Invalidate(BaseGlobals.MultiAdjust(_topBarRect, true, true, true));
        }
        #endregion

        #region Data Fetch Methods

        /// <summary>
        /// Ensures an auto-lane list exists (empty if none), invalidates the area of every lane
        /// already in it, and calls Update so that area repaints at once. It then starts an
        /// indefinite monitor for auto lane paths and a 300 ms timer that runs AutoLaneTimerTick.
        /// The monitor starts paused unless OverlayAutoCfg is set.
        /// </summary>
        private void FetchAutoLaneConfig()
        {
            if (_autoLaneList == null || _autoLaneList.Lanes == null)
                _autoLaneList = new LaneList(new Lane[0], LaneList.ListType.auto);

            for (int i = 0; i < _autoLaneList.Lanes.Length; i++)
            {
                InvalidateLane(_autoLaneList.Lanes[i]);
            }

            Update();

            AutoPathGetMsg pathMsg = new AutoPathGetMsg(AutoPath.AutoPathType.Lane);
            _fetchAutoLanes = new FetchSensorData(pathMsg, FetchSensorData.FetchType.IndefiniteMonitoring, 10, 3000);
            if (!OverlayAutoCfg)
                _fetchAutoLanes.Pause = true;

            _autoLaneTimer = new Timer();
            _autoLaneTimer.Interval = 300;
            _autoLaneTimer.Tick += new EventHandler(AutoLaneTimerTick);
            _autoLaneTimer.Enabled = true;
        }

        /// <summary>
        /// Builds the saved, working and undo lane lists from the sensor's current lanes. Each list
        /// receives the array from its own ToArray call, so the three lists do not share one array.
        /// Always returns true.
        /// </summary>
        private bool FetchLaneConfig()
        {
            int numRealLanes = 0;
            for ( int i = 0; i < SSXDriver.CurrentSensor.Lanes.Count; ++i )
            {
                if ( (SSXDriver.CurrentSensor.Lanes[i].State != Lane.LaneState.Nonexistent) &&
                    ((int)SSXDriver.CurrentSensor.Lanes[i].State < (int)Lane.LaneState.LxLMMask) )
                    ++numRealLanes;
            }

            _savedLaneList = new LaneList(SSXDriver.CurrentSensor.Lanes.ToArray(), LaneList.ListType.saved);
            _editLaneList = new LaneList(SSXDriver.CurrentSensor.Lanes.ToArray(), LaneList.ListType.working);
            _undoLaneList = new LaneList(SSXDriver.CurrentSensor.Lanes.ToArray(), LaneList.ListType.working);

            return true;
        }

        /// <summary>
        /// Fills all 16 channel slots: sensor channels are copied into the first slots, and the
        /// rest get a new Channel whose ID is its slot index. The undo pulse-width values start
        /// equal to the current ones, and the Undo button is enabled. Always returns true.
        /// </summary>
        private bool FetchChannelConfig()
        {
            _channelCfg = new Channel[16];
            for (int i = 0; i < SSXDriver.CurrentSensor.Channels.Count; i++)
            {
                _channelCfg[i] = SSXDriver.CurrentSensor.Channels[i].Copy() as Channel;
            }
            for (int i = SSXDriver.CurrentSensor.Channels.Count; i < 16; i++)
            {
                _channelCfg[i] = new Channel();
                _channelCfg[i].ID = i;
            }

            _undoMinPulseWidth = _minPulseWidth = SSXDriver.CurrentSensor.Settings.MinChannelWidth;
            _undoPulsedChanPulseWidth = _pulsedChanPulseWidth = SSXDriver.CurrentSensor.Settings.MinPulseWidth;
            _undoBtn.Enabled = true;
            _undoBtn.IconIndex = 0;

            return true;

        }

        /// <summary>
        /// Rebuilds the 16 zone slots from copies of the sensor's zones and resets each slot's
        /// node-index cache. Only Normal counting zones get their node indices cached here, and
        /// unused slots get a default Zone with an empty cache. _smallZoneNodes must already exist
        /// with at least 16 entries. Always returns true.
        /// </summary>
        private bool FetchZoneConfig()
        {
            _zoneCfg = new Zone[16];
            for (int i = 0; i < SSXDriver.CurrentSensor.Zones.Count; i++)
            {
                _smallZoneNodes[i] = new List<int[]>();
                _zoneCfg[i] = SSXDriver.CurrentSensor.Zones[i].Copy() as Zone;
                if (_zoneCfg[i].State == Zone.ZoneState.Normal && _zoneCfg[i].IsCounting)
                {
                    _smallZoneNodes[i] = _zoneCfg[i].GetNodeIndices();
                }
            }

            for (int i = SSXDriver.CurrentSensor.Zones.Count; i < 16; i++)
            {
                _zoneCfg[i] = new Zone();
                _smallZoneNodes[i] = new List<int[]>();
            }
            return true;
        }

        /// <summary>
        /// Copies the sensor's mounting height setting into _sensorHeight. Always returns true.
        /// </summary>
        private bool FetchSensorHeight()
        {
            _sensorHeight = SSXDriver.CurrentSensor.Settings.Height;
            return true;
        }

        /// <summary>
        /// Sets _fetchThresholds, then replaces _thresholdCfg with element-by-element copies of
        /// each threshold row. Editing the copies leaves the sensor's own arrays untouched. Always
        /// returns true.
        /// </summary>
        private bool FetchThresholdConfig()
        {
            _fetchThresholds = true;
            _thresholdCfg.Clear();
            for (int i = 0; i < SSXDriver.CurrentSensor.Settings.Thresholds.Length; i++)
            {
                int[] temp = new int[SSXDriver.CurrentSensor.Settings.Thresholds[i].Length];
                for (int j = 0; j < temp.Length; j++)
                {
                    temp[j] = SSXDriver.CurrentSensor.Settings.Thresholds[i][j];
                }
                _thresholdCfg.Add(temp);
            }
            return true;
        }

        /// <summary>
        /// Restarts tracker polling for the current tab. The timer is stopped, pending trackers are
        /// dropped, the track history is cleared only when clear is true, and any running fetch is
        /// stopped. Setup and Installation poll unconstrained trackers, and Testing polls output
        /// state with trackers. On any other tab nothing is started and the timer stays off.
        /// </summary>
        private void FetchTrackers(bool clear)
        {
            _trackerTimer.Enabled = false;
            _newTrackers = null;
            if ((_tracks != null) & clear)
                _tracks.Clear();

            if (_fetchTrackers != null)
                StopTrackers();

            if ((_currentTab == (int)TabTypes.Setup) || (_currentTab == (int)TabTypes.Installation))
            {
                UnconstrainedTrackersGetMsg msg =
                    new UnconstrainedTrackersGetMsg(SSXDriver.CurrentSensor.DspVersion);
                // The third argument is 100 here and 0 for the Testing fetch below.
                _fetchTrackers =
                    new FetchSensorData(msg, FetchSensorData.FetchType.IndefiniteMonitoring, 100, true);

                _trackerTimer.Enabled = true;
                // The track history is created on first use with room for 500 entries. Later calls
                // reuse it.
                if (_tracks == null)
                    _tracks = new ArrayList(500);   // Initial capacity of 500
            }
            else  if (_currentTab == (int)TabTypes.Testing) // Testing
            {
                OutputStateWithTrackersGetMsg msg =
                    new OutputStateWithTrackersGetMsg(SSXDriver.CurrentSensor.Settings.UseConstrainedTracks);

                _fetchTrackers =
                    new FetchSensorData(msg, FetchSensorData.FetchType.IndefiniteMonitoring, 0, true);

                _trackerTimer.Enabled = true;
                if (_tracks == null)
                    _tracks = new ArrayList(500);   // Initial capacity of 500
            }

        }

        /// <summary>
        /// Replaces the output-state fetcher with a new indefinite monitor. The channel timer is
        /// kept off while the fetcher is swapped and switched back on afterwards.
        /// </summary>
        private void FetchChannels()
        {
            _channelTimer.Enabled = false;

            OutputStateGetMsg msg =  new OutputStateGetMsg();

            _fetchChannels = new FetchSensorData(msg, FetchSensorData.FetchType.IndefiniteMonitoring, 0);
            _channelTimer.Enabled = true;
        }


        #endregion
    }
}
