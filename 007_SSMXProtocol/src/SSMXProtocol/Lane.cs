using System;
using System.Collections;
using System.Drawing;
using LorvoRa;


namespace SSMXProtocol
{
	/// <summary>
	/// <para>DESCRIPTION:</para>
	/// <para>   Lane class.  This serves as a specification for what the Assistant will measure.  A 'Lane' is defined as a
	///          collection of 'Node's, or waypoints, for which the Assistant will verify the presence or activation of
	///          'Tracker's in a lane represention fashion.</para>
	/// </summary>
	public class Lane
	{
		#region Member Variables

		/// <summary>
		/// Array containing the Node objects which make up the Lane.
		/// </summary>
		private ArrayList   _nodes = new ArrayList();
		
		/// <summary>
		/// Array containing the lengths in feet of the segments of the lane Node by Node.
		/// </summary>
		private double[]    _segLength;
		
		/// <summary>
		/// Array containing the perimeter Polygon objects which make up the drawable area of the Lane.
		/// </summary>
		private ArrayList   _perimeterPolygons = new ArrayList();

		/// <summary>
		/// Array containing the perimeter Polygon objects which make up the drawable area of the Lane for comparison during alignment.
		/// </summary>
		private ArrayList   _comparisonPerimeterPolygons = new ArrayList();

		/// <summary>
		/// The width of the center line of the lane.
		/// </summary>
		private float       _minLaneWidthInFeet = Tracker.TRACKER_WIDTH_IN_FEET;
		
		/// <summary>
		/// Lane ID number.
		/// </summary>
		private int	      _id;
		
		/// <summary>
		/// The state of the Lane.
		/// </summary>
		private LaneState   _state = LaneState.off;

		/// <summary>
		/// The FPoint where the stopbar line ends at the lane centerline.
		/// </summary>
		private FPoint      _sbLocation = new FPoint();

		/// <summary>
		/// The visual presentation of the stop line.
		/// </summary>
		private Polygon	  _sbPolygon;

		/// <summary>
		/// The distance from the end of the last node back to the stopbar location for the CalculateRouteLength method.
		/// </summary>
		private double      _sbDistance;

		/// <summary>
		/// The slope of the line between the nodes segment where the stopbar is located.
		/// </summary>
		private double	  _sbCommonPathSlope;

		/// <summary>
		/// The status of the stopbar.
		/// </summary>
		private StopbarState _sbState = StopbarState.undefined;

		/// <summary>
		/// A Boolean value indicating whether or not this Lane overlaps other Lane objects.
		/// </summary>
		private bool		  _overlapped;

		/// <summary>
		/// How many times the underlying ImageWindow was clicked in the location of the arrow.
		/// May want to use this to cycle through arrow colors or some such.
		/// </summary>
		private int           _directionArrowClickCnt = 0;

		/// <summary>
		/// The protected phase for the lane.
		/// </summary>
		private int		  _protectedPhase = -1;

		/// <summary>
		/// The permissive phase for the lane.
		/// </summary>
		private int		  _permissivePhase = -1;

		/// <summary>
		/// The number of feet outside the min most centerline where adjacent nodes should be examined to
		/// determine if they are actually connected or not.
		/// </summary>
		private const double  _nodeMatchToleranceFt = 2.0;

		/// <summary>
		/// Determines whether or not the lane width exceeds the TrafficCam tolerances meaning it should
		/// be designated and drawn as a bike lane.
		/// </summary>
		private bool		  _bikeLane = false;

		#endregion


		#region Constructor and Destructor

		/// <summary>
		/// Repeats the field initialisers. With no nodes, _segLength stays null and both polygon
		/// lists stay empty until nodes are added.
		/// </summary>
		public Lane()
		{
			_state   = LaneState.off;
			_sbState = StopbarState.undefined;
			_sbLocation = new FPoint();
			_directionArrowClickCnt = 0;
			_minLaneWidthInFeet = Tracker.TRACKER_WIDTH_IN_FEET;
			_bikeLane = false;
			_protectedPhase = -1;
			_permissivePhase = -1;
		}
		#endregion // Constructor and Destructor


		#region Properties

		/// <summary>
		/// Gets the lengh of the lane.
		/// </summary>
		/// <value>A double indicating the lane length in feet.</value>
		public double LaneLengthFt
		{
			get
			{
				double laneLengthFt = 0.0;

				// Sums the straight-line distance between consecutive nodes, and fewer than two
				// nodes gives 0. For example, nodes (0,0), (3,4), (3,10) give 5 + 6 = 11.
				for (int i = 1; i < _nodes.Count; i++ )
				{
					laneLengthFt += Math.Sqrt( Math.Pow(((Node)_nodes[i]).Location.X - ((Node)_nodes[i-1]).Location.X, 2) +
						Math.Pow(((Node)_nodes[i]).Location.Y - ((Node)_nodes[i-1]).Location.Y, 2) );
				}
				return laneLengthFt; 
			}
		}
		/// <summary>
		/// Gets or sets the ID of the lane.
		/// </summary>
		/// <value>An integer indicating the lane ID.</value>
		public int ID
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Gets the set of rectangles that represent the outer boundary of the lane used for screen updates.
		/// <remarks>These rectangles have been expanded beyond 
		/// the desired 3 pixel perimeter around the polygon 
		/// because of a PocketPC bug.  It seems that if given the 
		/// desired coordinates, the painted rectangle won't 
		/// encompass the entire the desired area.  To be sure to 
		/// get it all, the rectangles have been expanded out by 5 
		/// on each boundary edge.</remarks>
		/// </summary>
		/// <value>An array of Rectangle objects.</value>
		public Rectangle[] InvalidationRects
		{
			get
			{
				Polygon[] perimeterPolygons = PerimeterPolygons;

				Rectangle[] invalidationRects = new Rectangle[perimeterPolygons.Length];
				int rectSet = 0;
				for (int i = 0; i < perimeterPolygons.Length; i++)
				{
					// Y comes from Bottom and the height from Top - Bottom. Each side is padded by
					// 5, so width and height grow by 10: Left 10 and Right 30 give X 5 and width
					// 30.
					invalidationRects[rectSet++] = new Rectangle((int)perimeterPolygons[i].Left-5, 
						(int)perimeterPolygons[i].Bottom-5, 
						(int)perimeterPolygons[i].Right-(int)perimeterPolygons[i].Left+10, 
						(int)perimeterPolygons[i].Top-(int)perimeterPolygons[i].Bottom+10);

				}
				return invalidationRects;
			}
		}

		/// <summary>
		/// Gets the Node objects comprising the Lane.
		/// </summary>
		/// <value>An array containing the Node objects in the Lane.</value>
		public Node[] Nodes
		{
			set
			{
				// Every assignment rebuilds the perimeter, segment lengths and stopbar. Because
				// the getter hands out copies, edits take effect only when the array is assigned
				// back.
				_nodes.Clear();
				for (int i = 0; i < value.Length; i++)
					_nodes.Add(value[i]);

				// recalculate the lane perimter population
				AdjustPerimeter();
			}
			get
			{
				Node[] nodes = new Node[_nodes.Count];
				for(int i = 0; i < _nodes.Count; i++)
					nodes[i] = ((Node)_nodes[i]).Copy();
				return nodes;
			}
		}

		/// <summary>
		/// Gets the number of nodes in the lane.
		/// </summary>
		/// <value>An integer indicating the node count.</value>
		public int NodeCount
		{
			get 
			{ 
				return _nodes.Count; 
			}
		}

		/// <summary>
		/// Gets/sets a Boolean value indicating whether or not this Lane overlaps one of the other Lane objects.
		/// </summary>
		/// <value>A Boolean value indicating whether or not this Lane overlaps one of the other Lane objects.</value>
		public bool Overlapped
		{
			get 
			{ 
				return _overlapped; 
			}
			set 
			{ 
				_overlapped = value; 
			}
		}

		/// <summary>
		/// Gets the array of the lane's perimeter Polygon objects.
		/// </summary>
		/// <value>An array Polygon objects.</value>
		public LorvoRa.Polygon[] PerimeterPolygons
		{
			get
			{
				// New Polygon objects are returned, so callers never hold the instances stored in
				// _perimeterPolygons.
				LorvoRa.Polygon[] polygons = new LorvoRa.Polygon[_perimeterPolygons.Count];
				for(int i = 0; i < _perimeterPolygons.Count; i++)
					polygons[i] = new LorvoRa.Polygon(((LorvoRa.Polygon)_perimeterPolygons[i]).FPoints);
				return polygons;
			}
		}

		/// <summary>
		/// Gets the array containing the lane segment lengths.
		/// </summary>
		/// <value>An array of doubles indicating the lane segment lengths.</value>
		public double[] SegmentLength
		{
			// This is the internal array itself: null with no nodes, otherwise NodeCount-1 long.
			get { return _segLength; }
		}
		/// <summary>
		/// Gets a Polygon object representing a line encompassing the entire set of PerimeterPolygons.
		/// </summary>
		/// <value>A Polygon object representing a line encompassing the entire set of PerimeterPolygons.
		/// This line should match up with the line that would be submitted for comparison to the base image.</value>
		public LorvoRa.Polygon Perimeter
		{
			get
			{
				// Stitches the per-segment quads, each ordered [0,1,2,3] around the segment, into
				// one outline. It goes forward along edge 1-2, across the end cap 2-3, and back
				// along edge 3-0.
				LorvoRa.Polygon[] polyArray = PerimeterPolygons;
				if(polyArray != null && polyArray.Length >= 1)
				{
					int size = polyArray.Length;
					ArrayList list = new ArrayList();
					// A single segment's quad already is the outline.
					if(size == 1)
						return polyArray[0];

					list.Add(polyArray[0].FPoints[0]);
					list.Add(polyArray[0].FPoints[1]);

					for(int i = 0; i < size-1; i++)
					{
						LorvoRa.Polygon tmpPolygonI = (LorvoRa.Polygon)_perimeterPolygons[i];
						LorvoRa.Polygon tmpPolygonP1 = (LorvoRa.Polygon)_perimeterPolygons[i+1];
						Line tmpLine1 = new Line(tmpPolygonI.FPoints[1],tmpPolygonI.FPoints[2]);
						Line tmpLine2 = new Line(tmpPolygonP1.FPoints[1],tmpPolygonP1.FPoints[2]);
						// Only exactly equal slopes count as parallel, in which case the next
						// quad's start corner is used without an intersection.
						if(tmpLine1.Slope == tmpLine2.Slope)
							list.Add(tmpPolygonP1.FPoints[1]);
						else
						{
							// 57.2957795 is 180/π, so both angles are in degrees and their
							// difference lies between -180 and 180.
							double angle1 = Math.Atan(tmpLine1.Slope)*57.2957795;
							double angle2 = Math.Atan(tmpLine2.Slope)*57.2957795;
							double angle = angle2 - angle1;
							FPoint tmpPoint = new FPoint();
							tmpLine1.Intersection(tmpLine2,ref tmpPoint,false);
							// When the next side edge lies inside the current quad, at the inner
							// side of a bend, the corner is taken against the next quad's end edge
							// 2-3 instead.
							if(tmpPolygonI.Contains(tmpLine2))
							{
								tmpLine2 = new Line(tmpPolygonP1.FPoints[2],tmpPolygonP1.FPoints[3]);
								tmpLine2.Intersection(tmpLine1,ref tmpPoint,true);
							}
							// One corner point is used if the turn exceeds 160 degrees or the
							// point lies on either edge. Otherwise both edge endpoints are added,
							// cutting the corner.
							if(angle > 160.0 || tmpLine1.Contains(tmpPoint) || tmpLine2.Contains(tmpPoint))
								list.Add(tmpPoint);
							else
							{
								list.Add(tmpLine1.PointB);
								list.Add(tmpLine2.PointA);
							}
						}
					}
					list.Add(polyArray[size-1].FPoints[2]);
					list.Add(polyArray[size-1].FPoints[3]);

					// The return pass along edges 3-0 runs from the last quad to the first, with
					// the roles of the two quads swapped.
					for(int i = size - 1; i > 0 ; i--)
					{
						LorvoRa.Polygon tmpPolygonI = (LorvoRa.Polygon)_perimeterPolygons[i];
						LorvoRa.Polygon tmpPolygonM1 = (LorvoRa.Polygon)_perimeterPolygons[i-1];
						Line tmpLine1 = new Line(tmpPolygonI.FPoints[3],tmpPolygonI.FPoints[0]);
						Line tmpLine2 = new Line(tmpPolygonM1.FPoints[3],tmpPolygonM1.FPoints[0]);
						if(tmpLine1.Slope == tmpLine2.Slope)
							list.Add(tmpPolygonM1.FPoints[3]);
						else
						{
							double angle1 = Math.Atan(tmpLine1.Slope)*57.2957795;
							double angle2 = Math.Atan(tmpLine2.Slope)*57.2957795;
							double angle = angle2 - angle1;
							FPoint tmpPoint = new FPoint();
							tmpLine1.Intersection(tmpLine2,ref tmpPoint,false);
							if(tmpPolygonM1.Contains(tmpLine1))
							{
								tmpLine1 = new Line(tmpPolygonI.FPoints[2],tmpPolygonI.FPoints[3]);
								tmpLine1.Intersection(tmpLine2,ref tmpPoint,true);
							}
							if(angle > 160.0 || tmpLine1.Contains(tmpPoint) || tmpLine2.Contains(tmpPoint))
								list.Add(tmpPoint);
							else
							{
								list.Add(tmpLine1.PointB);
								list.Add(tmpLine2.PointA);
							}
						}
					}

					// With two or fewer points, or no segments at all, the result is null.
					if(list.Count > 2)
					{
						FPoint[] points = new FPoint[list.Count];
						for(int i = 0; i < points.Length; i++)
							points[i] = (FPoint)list[i];
						return new LorvoRa.Polygon(points);
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Gets a Polygon object representing a line encompassing the entire set of the comparison PerimeterPolygons.
		/// </summary>
		/// <value>A Polygon object representing a line encompassing the entire set of the comparison PerimeterPolygons.
		/// This line should match up with the line that would be submitted for comparison to the base image.</value>
		public LorvoRa.Polygon ComparisonPerimeter
		{
			get
			{
				// Same stitching as Perimeter, applied to the narrower quads built from (Width -
				// 1) / 2.
				LorvoRa.Polygon[] comparisonPerimeterPolygons = new LorvoRa.Polygon[_comparisonPerimeterPolygons.Count];
				for(int i = 0; i < _comparisonPerimeterPolygons.Count; i++)
					comparisonPerimeterPolygons[i] = new LorvoRa.Polygon(((LorvoRa.Polygon)_comparisonPerimeterPolygons[i]).FPoints);
		
				if (comparisonPerimeterPolygons != null && comparisonPerimeterPolygons.Length >= 1)
				{
					int size = comparisonPerimeterPolygons.Length;
					ArrayList list = new ArrayList();
					if (size == 1)
						return comparisonPerimeterPolygons[0];

					list.Add(comparisonPerimeterPolygons[0].FPoints[0]);
					list.Add(comparisonPerimeterPolygons[0].FPoints[1]);

					for (int i = 0; i < size-1; i++)
					{
						LorvoRa.Polygon tmpPolygonI = (LorvoRa.Polygon)_comparisonPerimeterPolygons[i];
						LorvoRa.Polygon tmpPolygonP1 = (LorvoRa.Polygon)_comparisonPerimeterPolygons[i+1];
						Line tmpLine1 = new Line(tmpPolygonI.FPoints[1],tmpPolygonI.FPoints[2]);
						Line tmpLine2 = new Line(tmpPolygonP1.FPoints[1],tmpPolygonP1.FPoints[2]);
						if(tmpLine1.Slope == tmpLine2.Slope)
							list.Add(tmpPolygonP1.FPoints[1]);
						else
						{
							double angle1 = Math.Atan(tmpLine1.Slope)*57.2957795;
							double angle2 = Math.Atan(tmpLine2.Slope)*57.2957795;
							double angle = angle2 - angle1;
							FPoint tmpPoint = new FPoint();
							tmpLine1.Intersection(tmpLine2,ref tmpPoint,false);
							if(tmpPolygonI.Contains(tmpLine2))
							{
								tmpLine2 = new Line(tmpPolygonP1.FPoints[2],tmpPolygonP1.FPoints[3]);
								tmpLine2.Intersection(tmpLine1,ref tmpPoint,true);
							}
							if(angle > 160.0 || tmpLine1.Contains(tmpPoint) || tmpLine2.Contains(tmpPoint))
								list.Add(tmpPoint);
							else
							{
								list.Add(tmpLine1.PointB);
								list.Add(tmpLine2.PointA);
							}
						}
					}
					list.Add(comparisonPerimeterPolygons[size-1].FPoints[2]);
					list.Add(comparisonPerimeterPolygons[size-1].FPoints[3]);

					for(int i = size - 1; i > 0 ; i--)
					{
						LorvoRa.Polygon tmpPolygonI = (LorvoRa.Polygon)_comparisonPerimeterPolygons[i];
						LorvoRa.Polygon tmpPolygonM1 = (LorvoRa.Polygon)_comparisonPerimeterPolygons[i-1];
						Line tmpLine1 = new Line(tmpPolygonI.FPoints[3],tmpPolygonI.FPoints[0]);
						Line tmpLine2 = new Line(tmpPolygonM1.FPoints[3],tmpPolygonM1.FPoints[0]);
						if(tmpLine1.Slope == tmpLine2.Slope)
							list.Add(tmpPolygonM1.FPoints[3]);
						else
						{
							double angle1 = Math.Atan(tmpLine1.Slope)*57.2957795;
							double angle2 = Math.Atan(tmpLine2.Slope)*57.2957795;
							double angle = angle2 - angle1;
							FPoint tmpPoint = new FPoint();
							tmpLine1.Intersection(tmpLine2,ref tmpPoint,false);
							if(tmpPolygonM1.Contains(tmpLine1))
							{
								tmpLine1 = new Line(tmpPolygonI.FPoints[2],tmpPolygonI.FPoints[3]);
								tmpLine1.Intersection(tmpLine2,ref tmpPoint,true);
							}
							if(angle > 160.0 || tmpLine1.Contains(tmpPoint) || tmpLine2.Contains(tmpPoint))
								list.Add(tmpPoint);
							else
							{
								list.Add(tmpLine1.PointB);
								list.Add(tmpLine2.PointA);
							}
						}
					}

					if(list.Count > 2)
					{
						FPoint[] points = new FPoint[list.Count];
						for(int i = 0; i < points.Length; i++)
							points[i] = (FPoint)list[i];
						return new LorvoRa.Polygon(points);
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Gets or sets the state of Lane.
		/// </summary>
		/// <value>A LaneState specifying the state of Lane.</value>
		public LaneState State
		{
			get{ return _state; }
			set{ _state = value; }
		}

		/// <summary>
		/// Gets or sets the stopbar distance (from last node) along the lane.
		/// This distance allows us to find out the ratio of stop line length and
		/// draw the perpindicular line across the entry point of the intersection.
		/// If this distance were not kept, we would have no way of knowing where along the common
		/// line to put the stopline.  There would be an infinite number of lines, each
		/// appropriate size with respect to the width of the approach where the line is drawn.
		/// </summary>
		/// <value>A double specifying the stopbar distance in feet.</value>
		public double StopbarDistance
		{
			get { return _sbDistance; }
			set 
			{
				// Setting the distance repositions the stopbar at once, but only when
				// StopbarStatus is already defined.
				_sbDistance = value;
				AdjustStopbar();
			}
		}
		/// <summary>
		/// Gets or sets the FPoint representing where the stop bar intersects with the lane center line.
		/// </summary>
		/// <value>An FPoint representing where the stop bar intersects with the lane center line.</value>
		public FPoint StopbarLocation
		{
			get 
			{ 
				return _sbLocation; 
			}
			set 
			{ 
				// When the stopbar is defined, InsertStopbar recomputes the distance, and
				// AdjustStopbar then overwrites this point with the location it derives. When
				// undefined, the point is kept as given.
				_sbLocation = value;

				// reposition the stopbar along the lane
				if (_sbState == StopbarState.defined)
					InsertStopbar(_sbLocation);
			}
		}

		/// <summary>
		/// Gets the FPoints of the stopbar polygon.
		/// </summary>
		/// <value>An array of FPoints of the stopbar polygon.</value>
		public FPoint[] StopbarPolygon
		{
			get 
			{
				// An empty array is returned instead of null.
				if (_sbPolygon == null || _sbPolygon.Points == null)
					return new FPoint[0];

				return _sbPolygon.FPoints; 
			}
		}

		/// <summary>
		/// Gets the stopbar common path slope.
		/// </summary>
		/// <value>The common path slope.</value>
		public double StopbarCommonPathSlope
		{
			get { return _sbCommonPathSlope;	}
		}

		/// <summary>
		/// Gets or sets the status of the stopbar.
		/// </summary>
		/// <value>A StopbarState value indicating the status of the stopbar.</value>
		public StopbarState StopbarStatus
		{
			get { return _sbState; }
			set { _sbState = value; }
		}

		/// <summary>
		/// Gets or sets the number of times the underlying ImageWindow was clicked in the location of the arrow.
		/// May want to use this to cycle through arrow colors or some such.
		/// </summary>
		/// <value>A number representing the number of times the underlying ImageWindow was clicked in the location of the arrow.</value>
		public int DirectionArrowClickCnt
		{
			get { return _directionArrowClickCnt; }
			set { _directionArrowClickCnt = value; }
		}

		/// <summary>
		/// Gets the minimum lane width measured at the nodes.
		/// </summary>
		/// <value>A lane width in feet.</value>
		public float MinLaneWidthInFeet
		{
			get { return _minLaneWidthInFeet; }
		}

		/// <summary>
		/// Gets or sets the flag indicating if this is a designated bike path.
		/// </summary>
		/// <value>The bike lane designation.</value>
		public bool BikeLane
		{
			get { return _bikeLane; }
			set { _bikeLane = value; }
		}


		/// <summary>
		/// Gets or sets the protected phase movement for this lane.
		/// </summary>
		/// <value>The protected phase.</value>
		public int ProtectedPhase
		{
			get {return _protectedPhase; }
			set { _protectedPhase = value; }
		}

		/// <summary>
		/// Gets or sets the permissive phase movement for this lane.
		/// </summary>
		/// <value>The permissive phase.</value>
		public int PermissivePhase
		{
			get{ return _permissivePhase; }
			set{ _permissivePhase = value; }
		}
		#endregion // Properties


		/// <summary>
		/// Method for adding a new Node to the end of the Node array.
		/// </summary>
		/// <param name="node">A Node to add to the lane.</param>
		/// <returns>True if successful - false if failure, i.e. 6 nodes already.</returns>
		public bool AddNode(Node node)
		{
			// check for upper bound limitation on node count
			if(_nodes.Count == 6)
				return false;

			// The count is checked before adding, so a lane never holds more than 6 nodes through
			// this method.
			_nodes.Add(node);

			// recalculate the lane's perimeter population
			return AdjustPerimeter();
		}
		
		/// <summary>
		/// Internal method for adjusting the array of Polygon objects populating the boundary of the Lane.
		/// This method is called whenever the node set changes so that the new boundary can be established.
		/// </summary>
		/// <returns>True if successful - false if failure.</returns>
		private bool AdjustPerimeter()
		{
			// Both lists are rebuilt from scratch, and quad i always spans nodes i and i+1.
			_perimeterPolygons.Clear();
			_comparisonPerimeterPolygons.Clear();

			// There is one length per node pair, so a single node gives an empty array.
			if (_nodes.Count > 0)
				_segLength = new double[_nodes.Count-1];
			else
				_segLength = null;

			// The minimum starts at the tracker width, so MinLaneWidthInFeet never exceeds
			// TRACKER_WIDTH_IN_FEET.
			float minLaneWidth = Tracker.TRACKER_WIDTH_IN_FEET;

			for(int i = 0; i < _nodes.Count-1; i++)
			{
				Node tmpNode1 = (Node)_nodes[i];
				Node tmpNode2 = (Node)_nodes[i+1];
				Line commonPath = new Line(tmpNode1.Location, tmpNode2.Location);
				// The full quad uses Width/2 and the comparison quad uses (Width-1)/2. For
				// example, a 12 ft node gives 6 and 5.5.
				Line tmpPerp1 = commonPath.GetPointAPerpLine(((Node)_nodes[i]).Width/2);
				Line tmpPerp2 = commonPath.GetPointBPerpLine(((Node)_nodes[i+1]).Width/2);
				// Normalising gives both perpendiculars the same orientation, so corner order 0..3
				// is consistent for Perimeter and AdjustStopbar.
				NormalizeLinePoints(commonPath, ref tmpPerp1, ref tmpPerp2);
				_perimeterPolygons.Add(new LorvoRa.Polygon(new FPoint[] { tmpPerp1.PointA, tmpPerp1.PointB, tmpPerp2.PointB, tmpPerp2.PointA }));

				tmpPerp1 = commonPath.GetPointAPerpLine((((Node)_nodes[i]).Width-1.0f)/2);
				tmpPerp2 = commonPath.GetPointBPerpLine((((Node)_nodes[i+1]).Width-1.0f)/2);
				NormalizeLinePoints(commonPath, ref tmpPerp1, ref tmpPerp2);
				_comparisonPerimeterPolygons.Add(new LorvoRa.Polygon(new FPoint[] { tmpPerp1.PointA, tmpPerp1.PointB, tmpPerp2.PointB, tmpPerp2.PointA }));

				if (((Node)_nodes[i]).Width < minLaneWidth)
					minLaneWidth = ((Node)_nodes[i]).Width;

				Node tmpNode11 = (Node)_nodes[i+1];
				Node tmpNode21 = (Node)_nodes[i];
				_segLength[i] = Math.Sqrt((tmpNode11.Location.X-tmpNode21.Location.X)*(tmpNode11.Location.X-tmpNode21.Location.X)	+ 
					(tmpNode11.Location.Y-tmpNode21.Location.Y)*(tmpNode11.Location.Y-tmpNode21.Location.Y));
			}

			// The loop stops before the last node, so its width is checked here.
			if (_nodes.Count > 0 && ((Node)_nodes[_nodes.Count-1]).Width < minLaneWidth)
					minLaneWidth = ((Node)_nodes[_nodes.Count-1]).Width;

			_minLaneWidthInFeet = minLaneWidth;
			// The stopbar goes last because it reads the freshly built perimeter polygons.
			AdjustStopbar();
			return true;
		}

		/// <summary>
		/// Adjusts the polygon representing the stopbar after movements are made on the nodes making up the lane.
		/// </summary>
		private void AdjustStopbar()
		{
			// Starts empty, so an undefined stopbar or a distance past the lane leaves no stopbar
			// polygon.
			_sbPolygon = new LorvoRa.Polygon(new FPoint[0]);
			if(StopbarStatus == StopbarState.defined)
			{
				Node[]	tmpNodes = Nodes;
				// _sbDistance is measured back from the last node. With nodes A, B, C where BC =
				// 30, AB = 50 and distance 40, BC is skipped (10 left) and the bar sits 10 ft from
				// B toward A.
				double idxCount = _sbDistance;
				for(int i = tmpNodes.Length-1; i > 0; i--)
				{
					Line commonPath = new Line(tmpNodes[i-1].Location, tmpNodes[i].Location);
					_sbLocation = new FPoint();
					if(idxCount > commonPath.Length)
					{
						idxCount -= commonPath.Length;
						// The distance exceeds the whole lane length, so no polygon is built and
						// _sbLocation is left at a new FPoint.
						if(i == 1)
						{
							// It's a zero length lane -- so there's not much that can be done here.
							_sbPolygon = new LorvoRa.Polygon(new FPoint[0]);
							return;
						}
					}
					else
					{
						int xDir = 1;
						int yDir = 1;

						// The signs point from node i back toward node i-1.
						if(commonPath.PointA.X <= commonPath.PointB.X)
							xDir = -1;
						if(commonPath.PointA.Y <= commonPath.PointB.Y)
							yDir = -1;

						// Vertical and horizontal segments are handled apart, because their slopes
						// are infinite or zero.
						if(double.IsInfinity(commonPath.Slope))
							_sbLocation = new FPoint(tmpNodes[i].Location.X, (int)(tmpNodes[i].Location.Y + idxCount*yDir));
						else if (commonPath.Slope == 0.0)
							_sbLocation = new FPoint((int)(tmpNodes[i].Location.X + idxCount*xDir), tmpNodes[i].Location.Y);
						else
						{
							// x = d / sqrt(1 + m²) is the horizontal part of distance d along
							// slope m; m = 1 and d = 10 give x ≈ y ≈ 7.07. The int casts truncate.
							double x = idxCount*Math.Sqrt(1.0/(1.0 + Math.Pow(commonPath.Slope, 2.0)));
							double y = commonPath.Slope * x;
							x = Math.Abs(x);
							y = Math.Abs(y);
							_sbLocation = new FPoint(tmpNodes[i].Location.X + (int)(x*xDir), tmpNodes[i].Location.Y + (int)(y*yDir));
						}
						// The bar spans quad i-1, between its side edges 3-0 and 2-1.
						LorvoRa.Polygon sblane = (LorvoRa.Polygon)_perimeterPolygons[i-1];
						Line onLane = new Line(sblane.FPoints[3], sblane.FPoints[0]);
						Line offLane = new Line(sblane.FPoints[2], sblane.FPoints[1]);
						_sbCommonPathSlope = commonPath.Slope;

						FPoint[] tmpPoints = new FPoint[4];
						// The bar is a 2 ft band centred on idxCount. Below 1 ft it shifts to
						// [idxCount, idxCount+2] so no offset is negative.
						if(idxCount-1 < 0)
						{
							tmpPoints[0] = onLane.FindPointOnLine(idxCount);
							tmpPoints[1] = onLane.FindPointOnLine(idxCount+2);
							tmpPoints[2] = offLane.FindPointOnLine(idxCount+2);
							tmpPoints[3] = offLane.FindPointOnLine(idxCount);
						}
						else
						{
							tmpPoints[0] = onLane.FindPointOnLine(idxCount-1);
							tmpPoints[1] = onLane.FindPointOnLine(idxCount+1);
							tmpPoints[2] = offLane.FindPointOnLine(idxCount+1);
							tmpPoints[3] = offLane.FindPointOnLine(idxCount-1);
						}
						_sbPolygon = new LorvoRa.Polygon(tmpPoints);
						return; // the sblocation has been found
					}
				}
			}
		}

		/// <summary>
		/// Determines whether or not the supplied FPoint object is within the bounds of the stopbar.
		/// </summary>
		/// <param name="pt">An FPoint object indicating the location of the mouse pointer.</param>
		/// <returns>True if the supplied point is within the bounds of the stopbar.</returns>
		public bool ClickedOnStopbar(FPoint pt)
		{
			// With an undefined state or no polygon, nothing counts as a hit.
			if (_sbState == StopbarState.undefined || _sbPolygon == null) 
				return false;

			if (_sbPolygon.Contains(pt))
				return true;

			return false;
		}

		/// <summary>
		/// Determines equality between two lane objects.
		/// </summary>
		/// <param name="compare">The lane to compare to.</param>
		/// <returns>True if the two lane objects are the same - otherwise false.</returns>
		public bool CompareTo(Lane compare)
		{
			// check lane ids
			if (_id != compare.ID)
				return false;
			// check the lane states
			if (_state != compare.State)
				return false;
			// check the node sets
			if (_nodes.Count != compare._nodes.Count)
				return false;
			
			// compare.Nodes builds a fresh array of copies on every iteration, which stays small
			// only because a lane has at most 6 nodes.
			for (int i = 0; i < _nodes.Count; i++)
				if (!((Node)_nodes[i]).CompareTo(compare.Nodes[i]))
					return false;

			if (_bikeLane != compare.BikeLane)
				return false;

			// check the stopbar states
			if (_sbState != compare.StopbarStatus)
				return false;

			// check the stopbar properties
			if (_sbState == StopbarState.defined) 
				if (_sbLocation.X != compare.StopbarLocation.X || _sbLocation.Y != compare.StopbarLocation.Y)
					return false;

			// check the protected/permissive phases
			if (_permissivePhase != compare.PermissivePhase || _protectedPhase != compare.ProtectedPhase)
				return false;
			
			return true;
		}

		/// <summary>
		/// Determines equality between two lane objects based on node geometry, but not tracker validity.
		/// </summary>
		/// <param name="testLane">The lane to compare to.</param>
		/// <returns>True if the two lane objects are the same - otherwise false.</returns>
		public bool CompareByGeometry(Lane testLane)
		{
			// check the lane states
			if (_state != testLane.State)
				return false;
			// check the node sets
			if (_nodes.Count != testLane._nodes.Count)
				return false;
			
			// Node positions may differ by up to 2 ft, while the ID, stopbar and phases are
			// ignored.
			for (int i = 0; i < _nodes.Count; i++)
				if (!((Node)_nodes[i]).CompareTo(testLane.Nodes[i], _nodeMatchToleranceFt))
					return false;
			
			return true;
		}


		/// <summary>
		/// Internal method for tracking which Lane object the mouse pointer is in.
		/// </summary>
		/// <param name="pt">An FPoint object indicating the coordinates of the mouse pointer.</param>
		/// <returns>True if the pointer is within the Lane - false otherwise.</returns>
		public bool Contains(FPoint pt)
		{
			// The hit test uses the full-width quads, not the comparison quads.
			for (int i = 0; i < _perimeterPolygons.Count; i++)
				if (((LorvoRa.Polygon)_perimeterPolygons[i]).Contains(pt))
					return true;

			return false;
		}

		/// <summary>
		/// Makes a copy of this lane.
		/// </summary>
		/// <returns>A new Lane copied from this lane.</returns>
		public Lane Copy()
		{
			Lane copyLane = new Lane();
			copyLane.ID = _id;
			copyLane.State = _state;
			Node[] tmpNodes = new Node[_nodes.Count];
			for(int i = 0; i < _nodes.Count;i++)
				tmpNodes[i] = ((Node)_nodes[i]).Copy();
			// Nodes are assigned first so the perimeter exists. StopbarStatus must be set before
			// StopbarDistance, whose setter only builds the bar when the status is defined.
			copyLane.Nodes = Nodes;
			copyLane.StopbarStatus = _sbState;
			copyLane.StopbarDistance = _sbDistance;
			copyLane.Overlapped = _overlapped;
			copyLane.BikeLane = _bikeLane;
			copyLane.PermissivePhase = _permissivePhase;
			copyLane.ProtectedPhase = _protectedPhase;
			return copyLane;
		}

		/// <summary>
		/// Inserts a new Node object into the node array at the specified index value.
		/// </summary>
		/// <param name="index">An integer indicating where to place the new Node.</param>
		/// <param name="node">The Node object to insert into the array.</param>
		/// <returns>True if successful - false otherwise.</returns>
		public bool InsertNode(int index, Node node)
		{
			// check for upper bound limitation on node count
			if(_nodes.Count == 6 || index < 0)
				return false;

			_nodes.Insert(index, node);

			// recalculate the lane's perimeter population
			return AdjustPerimeter();
		}

		/// <summary>
		/// Method for inserting a stopbar onto a specified lane node and storing the FPoint object and lane segment slope.
		/// </summary>
		/// <param name="sbPoint">FPoint where stopbar intersects with centerline of lane.</param>
		private void InsertStopbar(FPoint sbPoint)
		{
			if(StopbarStatus != StopbarState.undefined)
			{
				Node[] tmpNodes = Nodes;
				FPoint intersectPoint = new FPoint();

				// For each segment, a horizontal probe of ±node width around the point is tried,
				// then a vertical one, and the first segment hit wins.
				for(int i = 0; i < tmpNodes.Length-1; i++)
				{
					FPoint pt1 = tmpNodes[i].Location;
					FPoint pt2 = tmpNodes[i+1].Location;
					Line commonPath = new Line(pt1, pt2);
					Line stopbar = new Line(new FPoint((int)(sbPoint.X-tmpNodes[i].Width), sbPoint.Y),
						new FPoint((int)(sbPoint.X+tmpNodes[i].Width),sbPoint.Y));
					if (commonPath.IntersectsWith(stopbar))
						commonPath.Intersection(stopbar,ref intersectPoint, false);
					else
					{
						stopbar = new Line(new FPoint(sbPoint.X, (int)(sbPoint.Y-tmpNodes[i].Width)),
							new FPoint(sbPoint.X,(int)(sbPoint.Y+tmpNodes[i].Width)));
						if(commonPath.IntersectsWith(stopbar))
							commonPath.Intersection(stopbar,ref intersectPoint, false);
					}
					// A result counts as found only if a coordinate is positive, so an
					// intersection with both X and Y at or below 0 is treated as no hit.
					if(intersectPoint.X > 0.0 || intersectPoint.Y > 0.0)
					{
						InsertStopbar(intersectPoint, i);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Inserts the stopbar at a point along a lane segment between two nodes.
		/// </summary>
		/// <param name="point">The FPoint where the center line of the lane and stopbar intersect.</param>
		/// <param name="iNode">The node number of the first node.</param>
		/// <returns>True if the stopbar was inserted - false otherwise.</returns>
		public bool InsertStopbar(FPoint point, int iNode)
		{
			// The status must already be something other than undefined. It is then forced to
			// defined.
			if(_sbState == StopbarState.undefined)
				return false;
			if(iNode < (_nodes.Count - 1))
			{
				_sbState = StopbarState.defined;
				_sbDistance = 0.0;

				// determine stopbar distance in feet
				for(int i = _nodes.Count-1; i > iNode; i--)
				{
					Line segment = new Line(((Node)_nodes[i-1]).Location, ((Node)_nodes[i]).Location);
					if((i-1) == iNode)
						segment = new Line(((Node)_nodes[i]).Location,point);
					_sbDistance += segment.Length;
				}
				AdjustStopbar();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Internal method for rearranging FPoints of perpendicular lines so that they stay parallel to the common
		/// path of the lane nodes.
		/// </summary>
		/// <param name="commonPath">The common path between two nodes.</param>
		/// <param name="perpLineA">The first perpindicular line at the first node.</param>
		/// <param name="perpLineB">The second perpindicular line at the second node.</param>
		private void NormalizeLinePoints(Line commonPath, ref Line perpLineA, ref Line perpLineB)
		{
			// Each perpendicular is ordered by the path's direction: by Y when the path runs left
			// or right, and by X when it is vertical.
			if (commonPath.PointA.X < commonPath.PointB.X)
			{
				if (perpLineA.PointA.Y > perpLineA.PointB.Y)
					perpLineA = new Line(perpLineA.PointB, perpLineA.PointA);

				if (perpLineB.PointA.Y > perpLineB.PointB.Y)
					perpLineB = new Line(perpLineB.PointB, perpLineB.PointA);
			}
			else if (commonPath.PointA.X > commonPath.PointB.X)
			{
				if (perpLineA.PointA.Y < perpLineA.PointB.Y)
					perpLineA = new Line(perpLineA.PointB, perpLineA.PointA);

				if (perpLineB.PointA.Y < perpLineB.PointB.Y)
					perpLineB = new Line(perpLineB.PointB, perpLineB.PointA);
			}
			else if (commonPath.PointA.X == commonPath.PointB.X)
			{
				if (commonPath.PointA.Y > commonPath.PointB.Y)
				{
					if (perpLineA.PointA.X > perpLineA.PointB.X)
						perpLineA = new Line(perpLineA.PointB, perpLineA.PointA);

					if (perpLineB.PointA.X > perpLineB.PointB.X)
						perpLineB = new Line(perpLineB.PointB, perpLineB.PointA);
				}
				else
				{
					if (perpLineA.PointA.X < perpLineA.PointB.X)
						perpLineA = new Line(perpLineA.PointB, perpLineA.PointA);

					if (perpLineB.PointA.X < perpLineB.PointB.X)
						perpLineB = new Line(perpLineB.PointB, perpLineB.PointA);
				}
			}
		}

		/// <summary>
		/// Method for removing a Node from the node array
		/// </summary>
		/// <param name="index">An integer indicating the index in the array of the node to remove.</param>
		/// <returns>True if successful - false otherwise.</returns>
		public bool RemoveNode(int index)
		{
			// A lane with exactly two nodes cannot lose one.
			if(index < 0 || index >= _nodes.Count || _nodes.Count == 2)
				return false;

			_nodes.RemoveAt(index);

			// recalculate the lane's perimeter population
			return AdjustPerimeter();
		}

		/// <summary>
		/// Method for determining the mean width of the Node objects forming the Polygon that the point
		/// provided lies in.
		/// </summary>
		/// <param name="point">An FPoint object.</param>
		/// <returns>An integer indicating the combined mean width of the two surrounding nodes.</returns>
		public int WidthAtPoint(FPoint point)
		{
			LorvoRa.Polygon[] tmpPerimPolygons = PerimeterPolygons;
			// A point inside no quad falls back to the first segment. The result is the mean of
			// the two node widths, rounded: 10 and 13 give 12.
			int index = 0;

			for (int i = 0; i < tmpPerimPolygons.Length; i++)
			{
				if(tmpPerimPolygons[i].Contains(point))
				{
					index = i;
					break;
				}
			}
			return (int)((Nodes[index].Width + Nodes[index+1].Width)/2.0 + 0.5f);
		}
		public FPoint DistAlongPathToCartesian(double distAlongPath)
		{
			FPoint returnPoint = new FPoint();

			// Non-positive distances clamp to the first node, and distances past the lane end
			// clamp to the last node.
			if (distAlongPath <= 0)
			{
				returnPoint =  Nodes[0].Location;
			}
			else
			{
				double coveredDist = 0;
				int nodeIndex;

				// The loop has an empty body. It stops once the cumulative length reaches the
				// target, leaving nodeIndex one past the segment that contains it.
				for (nodeIndex = 0; coveredDist < distAlongPath && nodeIndex < (NodeCount-1); coveredDist += SegmentLength[nodeIndex], nodeIndex++);

				if (coveredDist < distAlongPath)
				{
					returnPoint = Nodes[NodeCount-1].Location;
				}
				else
				{
					// This gives the fraction along that segment. With segments 50 and 30 and a
					// distance of 60, the segment starts at 50 and the fraction is 10/30.
					double distance = coveredDist - SegmentLength[nodeIndex-1];
					distance = distAlongPath - distance;
					distance = distance/SegmentLength[nodeIndex-1];

					FPoint vectorAB = new FPoint();
					vectorAB.X = Nodes[nodeIndex].Location.X - Nodes[nodeIndex-1].Location.X;
					vectorAB.Y = Nodes[nodeIndex].Location.Y - Nodes[nodeIndex-1].Location.Y;

					returnPoint.X = (Nodes[nodeIndex-1].Location.X) + (distance*vectorAB.X);
					returnPoint.Y = (Nodes[nodeIndex-1].Location.Y) + (distance*vectorAB.Y);
				}
			}
			return returnPoint;
		}

		/// <summary>
		/// Method for determining the lines forming the lane associated with the point given.
		/// </summary>
		/// <param name="point">An FPoint.</param>
		/// <returns>A Line object indicating the road segment.</returns>
		public Line FindSegment(FPoint point)
		{
			int bestSegmentIndex = 0;
			double bestSegment = double.MaxValue;

			for (int idxNode = 0; idxNode < (NodeCount - 1); idxNode++)
			{
				// Each segment rotates the point into road axes. The along-road part must fall in
				// (0, length), and the smallest squared lateral offset wins.
				double roadAngle = Math.Atan2(Nodes[idxNode+1].Location.Y - Nodes[idxNode].Location.Y,
					Nodes[idxNode+1].Location.X - Nodes[idxNode].Location.X);
				FPoint startToTest = new FPoint();
				startToTest.X = point.X - Nodes[idxNode].Location.X;
				startToTest.Y = point.Y - Nodes[idxNode].Location.Y;

				FPoint projectOntoRoad = new FPoint();
				projectOntoRoad.X = Math.Cos(roadAngle)*startToTest.X + Math.Sin(roadAngle)*startToTest.Y;

				double deltaX = Nodes[idxNode+1].Location.X - Nodes[idxNode].Location.X;
				double deltaY = Nodes[idxNode+1].Location.Y - Nodes[idxNode].Location.Y;
				double segLength = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
				// we need to account for the edges of the lane's ability to be identified
				// the last point is a little tricky... it has no end point so we use a fixed border
				if (idxNode == NodeCount - 2)
					segLength += 100;

				if (projectOntoRoad.X > 0 && projectOntoRoad.X < segLength)
				{
					double dist = Math.Cos(roadAngle)*startToTest.Y - Math.Sin(roadAngle)*startToTest.X;
					dist *= dist;
					if (dist < bestSegment)
					{
						bestSegmentIndex = idxNode;
						bestSegment = dist;
					}
				}
			}
			// If no segment qualifies, the first segment is returned.
			return new Line(Nodes[bestSegmentIndex].Location, Nodes[bestSegmentIndex+1].Location);
		}

		#region Enumerations

		/// <summary>
		/// An enumeration that lists all possible states of a Lane.
		/// </summary>
		public enum LaneState
		{
			/// <summary>
			/// Not being tracked
			/// </summary>
			off,

			/// <summary>
			/// Active - vehicle right-of-way going through this Lane.
			/// </summary>
			activeThrough,

			/// <summary>
			/// Active - vehicle right-of-way left or through this Lane.
			/// </summary>
			activeBidirectional,

			/// <summary>
			/// Active - vehicle right-of-way going left in this Lane.
			/// </summary>
			activeLeft,

			/// <summary>
			/// Active - vehicle right-of-way going right in this Lane.
			/// </summary>
			activeRight,

			/// <summary>
			/// Active - vehicle right-of-way going left or through in this Lane.
			/// </summary>
			activeThroughLeft,

			/// <summary>
			/// Active - vehicle right-of-way going right or through in this Lane.
			/// </summary>
			activeThroughRight,
			
			/// <summary>
			/// Inactive - no vehicle right-of-way in this Lane.
			/// </summary>
			inactive,
			/// <summary>
			/// These aliases share the eight underlying values, so any two names with the same
			/// value compare equal, and ToString may return a different name from the one assigned.
			/// </summary>
			undefined = off,
			deleted = off,
			detection = inactive,
			// the names callers give the states
			Free = off,
			Noncount = off,
			DISABLED = off,
			Unconfigured = off,
			Undefined = off,
			Nonexistent = off,
			invalid = off,
			Through = activeThrough,
			Primary = activeThrough,
			Bidirectional = activeBidirectional,
			OUTBOUND = activeBidirectional,
			counting = activeBidirectional,
			WrongWay = activeBidirectional,
			Error = activeBidirectional,
			SiteZero = activeBidirectional,
			LaneInit = activeBidirectional,
			Outbound = activeBidirectional,
			Left = activeLeft,
			DIAGONAL_N1 = activeLeft,
			turnLeft = activeLeft,
			Pedestrian = activeLeft,
			Right = activeRight,
			INBOUND = activeRight,
			turnRight = activeRight,
			LeftThrough = activeThroughLeft,
			Passage = activeThroughLeft,
			DIAGONAL_1 = activeThroughLeft,
			leftThenRight = activeThroughLeft,
			Followup = activeThroughLeft,
			RightThrough = activeThroughRight,
			Queue = activeThroughRight,
			LANE = activeThroughRight,
			rightThenLeft = activeThroughRight,
			Bicycle = activeThroughRight,
			ApproachType = inactive,
			Disabled = inactive,
			Restart = inactive,
			LxLMMask = inactive,
			falseLane = inactive,
			LaneError = inactive
		}

		/// <summary>
		/// An enumeration that lists all possible states of a Stopbar.
		/// </summary>
		public enum StopbarState
		{
			/// <summary>
			/// The state of the Stopbar is unknown.
			/// </summary>
			undefined,

			/// <summary>
			/// The state of the Stopbar is defined.
			/// </summary>
			defined,
			// the names callers give the states
			None = undefined,
			/// <summary>
			/// Every alias maps to one of the two values, so comparisons treat them as undefined or
			/// defined.
			/// </summary>
			DoesntExist = undefined,
			unset = undefined,
			New = defined,
			Exists = defined,
			present = defined,
			valid = defined,
			EXT_NO_OVERRIDE = defined,
			Displayed = defined,
			Defined = defined,
			Present = defined,
			Set = defined,
			on = defined
		}

		#endregion
	}
}
