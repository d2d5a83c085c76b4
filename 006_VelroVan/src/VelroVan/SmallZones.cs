/*
 * Static geometry for reshaping a zone polygon by dragging one of its two nodes, which are the
 * midpoints of its short sides. NodeIndices finds the short sides and records one index pair for
 * the node being moved and one for the static node. zoneNodes holds two such pairs, read by
 * NodeFPoints, NodePoints and MoveZoneNode. MoveZoneNode pivots the zone about the static node so
 * the dragged node lands on the pointer, rotating points with CalcNewPoints.
 */
using System;
using System.Collections.Generic;
using LorvoRa;
using System.Drawing;
using SSMXProtocol;

namespace VelroVan
{
    public class SmallZones
    {
        /// <summary>
        /// Unscaled side-length limit; sides shorter than its BaseGlobals.MultiAdjust value count
        /// as node sides.
        /// </summary>
        private const int _countingZoneWidth = 2;

        public SmallZones()
        {
        }

        /// <summary>
        /// nodeNum 0 moves the pair in zoneNodes[0] around the pair in zoneNodes[1]; any other
        /// value swaps them. The pivot pt1Fp is the midpoint of the static pair's points, and pt2Fp
        /// is that of the moving pair.
        /// </summary>
        public static void MoveZoneNode(int nodeNum, Zone zone, FPoint pt, List<int[]> zoneNodes)
        {
            int[] pt1Indices = new int[2];
            int[] pt2Indices = new int[2];
            Point[] point = new Point[2] { new Point(), new Point() };
            FPoint[] fpArray = new FPoint[2] { new FPoint(), new FPoint() };
            FPoint[] curFPoints = zone.Polygon;

            if (nodeNum == 0)
            {
                pt1Indices = (int[])zoneNodes[0];
                pt2Indices = (int[])zoneNodes[1];
            }
            else
            {
                pt1Indices = (int[])zoneNodes[1];
                pt2Indices = (int[])zoneNodes[0];
            }

            FPoint pt1Fp = new FPoint();
            pt1Fp.X = (curFPoints[pt2Indices[0]].X + curFPoints[pt2Indices[1]].X) / 2;
            pt1Fp.Y = (curFPoints[pt2Indices[0]].Y + curFPoints[pt2Indices[1]].Y) / 2;
            FPoint pt2Fp = new FPoint();
            pt2Fp.X = (curFPoints[pt1Indices[0]].X + curFPoints[pt1Indices[1]].X) / 2;
            pt2Fp.Y = (curFPoints[pt1Indices[0]].Y + curFPoints[pt1Indices[1]].Y) / 2;

            // Angle in radians from the moving midpoint to pt, measured about the pivot. With
            // pivot (0,0), moving midpoint (10,0) and pt (0,5) it is π/2: the midpoint rotates to
            // (0,10) and the shift below moves it to (0,5), so the zone's length becomes the
            // pivot-to-pointer distance.
            double degree = Math.Atan2(pt.Y - pt1Fp.Y, pt.X - pt1Fp.X) - Math.Atan2(pt2Fp.Y - pt1Fp.Y, pt2Fp.X - pt1Fp.X);
            CalcNewPoints(ref fpArray, degree, curFPoints[pt1Indices[0]], curFPoints[pt1Indices[1]], pt1Fp);

            FPoint pt2FP = new FPoint();
            pt2FP.X = pt2Fp.X - pt1Fp.X;
            pt2FP.Y = pt2Fp.Y - pt1Fp.Y;
            pt2Fp.X = (pt2FP.X * Math.Cos(degree)) - (pt2FP.Y * Math.Sin(degree));
            pt2Fp.Y = (pt2FP.Y * Math.Cos(degree)) + (pt2FP.X * Math.Sin(degree));
            pt2Fp.X += pt1Fp.X;
            pt2Fp.Y += pt1Fp.Y;
            // Translating the rotated moving pair by pt minus the rotated midpoint puts that
            // midpoint exactly on pt.
            fpArray[0].X += (pt.X - pt2Fp.X);
            fpArray[0].Y += (pt.Y - pt2Fp.Y);
            fpArray[1].X += (pt.X - pt2Fp.X);
            fpArray[1].Y += (pt.Y - pt2Fp.Y);

            curFPoints[pt1Indices[0]].X = fpArray[0].X;
            curFPoints[pt1Indices[0]].Y = fpArray[0].Y;
            curFPoints[pt1Indices[1]].X = fpArray[1].X;
            curFPoints[pt1Indices[1]].Y = fpArray[1].Y;
            // The static pair turns by the same angle about its own midpoint, which stays fixed,
            // so both ends of the zone keep a matching orientation.
            CalcNewPoints(ref fpArray, degree, curFPoints[pt2Indices[0]], curFPoints[pt2Indices[1]], pt1Fp);
            curFPoints[pt2Indices[0]].X = fpArray[0].X;
            curFPoints[pt2Indices[0]].Y = fpArray[0].Y;
            curFPoints[pt2Indices[1]].X = fpArray[1].X;
            curFPoints[pt2Indices[1]].Y = fpArray[1].Y;
            // The edited points are written back through zone.Polygon.
            zone.Polygon = curFPoints;
        }

        /// <summary>
        /// Returns the midpoints of the sides named by the second index of each pair, with
        /// zoneNodes[0] first.
        /// </summary>
        public static FPoint[] NodeFPoints(Polygon poly, List<int[]> zoneNodes)
        {
            FPoint[] nodeFPoint = new FPoint[2];
            int[] pt1Indices = (int[])zoneNodes[0];
            int[] pt2Indices = (int[])zoneNodes[1];
            nodeFPoint[0] = poly.Sides[pt1Indices[1]].Midpoint;
            nodeFPoint[1] = poly.Sides[pt2Indices[1]].Midpoint;
            return nodeFPoint;
        }

        /// <summary>
        /// Same as NodeFPoints, but converted to Point.
        /// </summary>
        public static Point[] NodePoints(Polygon poly, List<int[]> zoneNodes)
        {
            Point[] nodePoint = new Point[2];
            int[] pt1Indices = (int[])zoneNodes[0];
            int[] pt2Indices = (int[])zoneNodes[1];
            nodePoint[0] = poly.Sides[pt1Indices[1]].Midpoint.Point;
            nodePoint[1] = poly.Sides[pt2Indices[1]].Midpoint.Point;
            return nodePoint;
        }

        /// <summary>
        /// Scans the sides in order. The nodeNum-th short side, counting from 0, fills
        /// nodeMoveIndices, and every other short side overwrites nodeStaticIndices. Each is stored
        /// as (i - 1, i), with i = 0 wrapping to (NumSides - 1, 0). With more than two short sides
        /// the last non-selected one wins; with none, both arrays keep their contents.
        /// </summary>
        public static void NodeIndices(Zone zone, ref int[] nodeMoveIndices, ref int[] nodeStaticIndices, int nodeNum)
        {
            FPoint[] nodeFPoint = new FPoint[2];
            int curIndex = 0;
            Polygon poly = new Polygon(zone.Polygon);

            for (int i = 0; i < poly.NumSides; i++)
            {
                if (poly.Sides[i].Length < BaseGlobals.MultiAdjust(_countingZoneWidth, true, true))
                {
                    if (nodeNum == curIndex)
                    {
                        if (i - 1 >= 0)
                        {
                            nodeMoveIndices[0] = i - 1;
                        }
                        else
                        {
                            nodeMoveIndices[0] = poly.NumSides - 1;
                        }
                        nodeMoveIndices[1] = i;
                    }
                    else
                    {
                        if (i - 1 >= 0)
                        {
                            nodeStaticIndices[0] = i - 1;
                        }
                        else
                        {
                            nodeStaticIndices[0] = poly.NumSides - 1;
                        }
                        nodeStaticIndices[1] = i;
                    }
                    curIndex++;
                }
            }
        }

        /// <summary>
        /// Rotates point1 and point2 by angle about origin into newFpoints[0] and [1], which must
        /// already hold two points; for example, angle π/2, origin (1,1) and point (2,1) give
        /// (1,2).
        /// </summary>
        public static void CalcNewPoints(ref FPoint[] newFpoints, double angle, FPoint point1, FPoint point2, FPoint origin)
        {
            FPoint pt1FP = new FPoint();
            pt1FP.X = point1.X - origin.X;
            pt1FP.Y = point1.Y - origin.Y;
            FPoint pt2FP = new FPoint();
            pt2FP.X = point2.X - origin.X;
            pt2FP.Y = point2.Y - origin.Y;

            newFpoints[0].X = ((pt1FP.X) * Math.Cos(angle)) - ((pt1FP.Y) * Math.Sin(angle));
            newFpoints[0].Y = ((pt1FP.Y) * Math.Cos(angle)) + ((pt1FP.X) * Math.Sin(angle));
            newFpoints[1].X = ((pt2FP.X) * Math.Cos(angle)) - ((pt2FP.Y) * Math.Sin(angle));
            newFpoints[1].Y = ((pt2FP.Y) * Math.Cos(angle)) + ((pt2FP.X) * Math.Sin(angle));

            newFpoints[0].X = newFpoints[0].X + origin.X;
            newFpoints[0].Y = newFpoints[0].Y + origin.Y;
            newFpoints[1].X = newFpoints[1].X + origin.X;
            newFpoints[1].Y = newFpoints[1].Y + origin.Y;
        }
    }
}
