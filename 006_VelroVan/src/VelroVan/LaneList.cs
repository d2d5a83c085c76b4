/*
 * Holds an editable list of sensor lanes, tracks which lane, node and stopbar the user has
 * selected, and checks the lanes and sends them to the current sensor. The constructor and AddLane
 * keep copies of non-Free lanes only. Most Selected* members act on the lane at _laneSelected and
 * do nothing, or return a default, when nothing is selected. SaveLanes runs the whole path:
 * OrderLanes sorts the lanes and renumbers their IDs, LaneChangesMade compares them with
 * SSXDriver.CurrentSensor.Lanes, AreLanesValid checks geometry and count, and only then are lanes
 * sent.
 */
using System;
using System.Collections;

using LorvoRa;
using SSMCommon;
using SSMXProtocol;

namespace VelroVan
{
	public class LaneList
	{
		/// <summary>
		/// working, edit and scratch share one underlying value, so they compare equal.
		/// </summary>
		public enum ListType
		{
			working,
			edit = working, scratch = working,
			saved,
			auto
		}

		// constants
		public int MAXLANES;

		// instance vars
		private ArrayList _laneList;
		private int _laneSelected;
		private int _nodeSelected;
		private bool _stopbarSelected;
		private LaneList.ListType _type;
		private bool _savedLanes;
		private string _errorString;
		private bool _overlappingLanes;
		private int _numLanesRepresented;

		/// <summary>
		/// Lanes whose State is Free are skipped, so an index into this list need not match the
		/// index in the source array.
		/// </summary>
		public LaneList(SSMXProtocol.Lane[] lanes, LaneList.ListType type)
		{
			MAXLANES = 10;

			_laneList = new ArrayList(MAXLANES);
			_laneSelected = -1;
			_nodeSelected = -1;

			_numLanesRepresented = 0;

			for(int i = 0; i < lanes.Length; i++)
			{
				if (lanes[i].State != Lane.LaneState.Free)
				{
					_laneList.Add(lanes[i].Copy());
				}
			}
			_type = type;
		}

		/// <summary>
		/// Return the number of lanes in the list.
		/// </summary>
		public int Count
		{
			get
			{
				if (_laneList != null)
				{
					return _laneList.Count;
				}
				return 0;
			}
		}

		public string ErrorString
		{
			get {return _errorString;}
		}

		/// <summary>
		/// Gets the array of Lanes in the list. Has the side effect of
		/// cloning the lane array.
		/// </summary>
		public SSMXProtocol.Lane[] Lanes
		{
			get
			{
				Lane[] lanes = new Lane[_laneList.Count];
				
				for(int i = 0; i < lanes.Length; i++)
				{
					lanes[i] = ((Lane)_laneList[i]).Copy();
				}

				return lanes;
			}
			set
			{
				// The setter stores the given Lane objects themselves, not copies, so later
				// changes to them show in the list.
				_laneList.Clear();
				for(int i = 0; i < value.Length; i++)
				{
					_laneList.Add(value[i]);
				}
			}
		}

		/// <summary>
		/// Gets the array of Lanes in the list. This does not clone the lane array.
		/// Use this when not changing the list but just reading information about it.
		/// </summary>
		public Lane[] LanesReadOnly
		{
			get
			{
				Lane[] lanes = new Lane[_laneList.Count];
				
				for(int i = 0; i < lanes.Length; i++)
				{
					lanes[i] = (Lane)_laneList[i];
				}

				return lanes;
			}
		}

		/// <summary>
		/// When a lane is selected the result is one shorter than the list; e.g. three lanes with
		/// index 1 selected yield copies of lanes 0 and 2.
		/// </summary>
		public Lane[] UnselectedLanes
		{
			get
			{
				//get unassigned lanes
				int size = _laneList.Count;
				if (_laneSelected >= 0)
				{
					size--;
				}

				Lane[] unused = new Lane[size];
				int cnt = 0;

				for(int i = 0; i < _laneList.Count; i++)
				{
					if (i != _laneSelected)
					{
						unused[cnt++] = ((Lane)_laneList[i]).Copy();
					}
				}

				return unused;
			}
		}

		public Lane[] UnselectedLanesReadOnly
		{
			get
			{
				//get unassigned lanes
				int size = _laneList.Count;
				if (_laneSelected >= 0)
				{
					size--;
				}

				Lane[] unused = new Lane[size];
				int cnt = 0;

				for(int i = 0; i < _laneList.Count; i++)
				{
					if (i != _laneSelected)
					{
						unused[cnt++] = (Lane)_laneList[i];
					}
				}

				return unused;
			}
		}

		public bool SavedLanes
		{
			get {return _savedLanes;}
		}

		public Lane SelectedLane
		{
			get 
			{
				// Returns a copy, so editing the result does not change the list; the Selected*
				// setters are the way to change the selected lane.
				if(_laneSelected >= 0 && _laneSelected < Count && _laneList != null)
				{
					return ((Lane)_laneList[_laneSelected]).Copy();;
				}
		
				return null;
			}
		}

		public Node[] SelectedLaneNodes
		{
			get
			{
				if(_laneSelected >= 0 && _laneSelected < Count)
				{
					return ((Lane)_laneList[_laneSelected]).Nodes;
				}

				return null;
			}
			set
			{
				// Node arrays with fewer than two entries are ignored, and the lane's nodes stay
				// unchanged.
				if(_laneSelected >= 0 && _laneSelected < Count && value.Length >= 2)
				{
					((Lane)_laneList[_laneSelected]).Nodes = value;
				}
			}
		}

		public bool SelectedLaneBike
		{
			get
			{
				if(_laneSelected >= 0 && _laneSelected < Count)
				{
					return ((Lane)_laneList[_laneSelected]).BikeLane;
				}

				return false;
			}
			set
			{
				if(_laneSelected >= 0 && _laneSelected < Count)
				{
					((Lane)_laneList[_laneSelected]).BikeLane = value;
				}
			}
		}

		public int SelectedLaneDirectionArrowClickCnt
		{
			get
			{
				if(_laneSelected >= 0 && _laneSelected < Count)
				{
					return ((Lane)_laneList[_laneSelected]).DirectionArrowClickCnt;
				}

				return 0;
			}
			set
			{
				if(_laneSelected >= 0 && _laneSelected < Count)
				{
					((Lane)_laneList[_laneSelected]).DirectionArrowClickCnt = value;
				}
			}
		}

		public Lane.LaneState SelectedLaneState
		{
			get
			{
				if(_laneSelected >= 0 && _laneSelected < Count)
				{
					return ((Lane)_laneList[_laneSelected]).State;
				}

				// Queue is what is reported when no lane is selected.
				return Lane.LaneState.Queue;
			}
			set
			{
				if(_laneSelected >= 0 && _laneSelected < Count)
				{
					((Lane)_laneList[_laneSelected]).State = value;
				}
			}
		}

		public int SelectedLaneIndex
		{
			get {return _laneSelected;}
			set
			{
				// Any value outside 0..Count-1, including -1, clears the selection.
				_laneSelected = -1;
				if (value >= 0 && value < _laneList.Count)
				{
					_laneSelected = value;
				}
			}
		}

		public int SelectedNodeIndex
		{
			get {return _nodeSelected;}
			set
			{
				_nodeSelected = -1;
				// A node index is kept only while a lane is selected and the value is below that
				// lane's NodeCount; otherwise it becomes -1.
				if (_laneSelected >= 0 && ((Lane)_laneList[_laneSelected]).NodeCount > value)
				{
					_nodeSelected = value;
				}
			}
		}

		public double StopbarDistance
		{
			get
			{
				return SelectedLane.StopbarDistance;
			}
			set
			{
				((Lane)_laneList[SelectedLaneIndex]).StopbarDistance = value;
			}
		}

		public bool StopbarSelected
		{
			get
			{
				return _stopbarSelected;
			}
			set
			{
				_stopbarSelected = value;
			}
		}

		public LaneList.ListType Type
		{
			get {return _type;}
			set {_type = value;}
		}

		public int NumLanesRepresented
		{
			get 
			{
				// Recomputed from the list on every read, so a value given to the setter is
				// replaced at the next get. Example: three Through lanes and one Bidirectional
				// lane give 3 + 2 = 5; Free and unlisted states add nothing.
				_numLanesRepresented = 0;
				Lane lane;
				for(int i = 0; i < Count; i++)
				{
					lane = (Lane)_laneList[i];

					switch(lane.State)
					{
						case Lane.LaneState.Passage:
						case Lane.LaneState.Queue:
						case Lane.LaneState.Left:
						case Lane.LaneState.Right:
						case Lane.LaneState.Through:
							_numLanesRepresented++;
							break;
						case Lane.LaneState.Bidirectional:	// Bidirectional counts for two lanes
							_numLanesRepresented += 2;
							break;
					}
				}
				return _numLanesRepresented;	
			}
			set {_numLanesRepresented = value;}
		}
		#region Public Functions

		public bool AddLane(Lane lane)
		{
			// Null and Free lanes are rejected with false; accepted lanes are stored as copies.
			if(lane == null || lane.State == Lane.LaneState.Free) return false;

			_laneList.Add(lane.Copy());
			SortLanes();

			return true;
		}

		public bool AreLanesValid()
		{
			// Works on copies, so the Overlapped flags set below reach the list only through the
			// Lanes setter at the end.
			Lane[] lanes = Lanes;	// get a clone of the lanes

			bool overlapping = false;

			for(int i = 0; i < lanes.Length; i++)
			{
				// Only non-Free lanes whose State is below ApproachType are checked.
				if(lanes[i].State != Lane.LaneState.Free && lanes[i].State < Lane.LaneState.ApproachType)
				{
					if (lanes[i].NodeCount > 2)
					{
						// check the angle between the nodes
						Node[] nodes = lanes[i].Nodes;
						// Each run of three nodes forms two vectors from the middle node, and
						// their angles come from Atan2 times 57, moved into 0..360. Example:
						// (0,0),(1,0),(1,1) gives about 179 and 89.5, a gap of about 89.5, which
						// is outside 135..225, so the bend is rejected; a straight run
						// (0,0),(1,0),(2,0) gives about 179 and 0 and passes.
						for(int j = 0; j < nodes.Length - 2; j++)
						{
							FPoint p2 = nodes[j+1].Location;
							FPoint v1 = new FPoint(nodes[j].Location.X - p2.X, nodes[j].Location.Y - p2.Y);
							FPoint v2 = new FPoint(nodes[j+2].Location.X - p2.X, nodes[j+2].Location.Y - p2.Y);
							
							double a1 = Math.Atan2(v1.Y, v1.X) * 57;
							if(a1 < 0) a1 = 360 + a1;
							double a2 = Math.Atan2(v2.Y, v2.X) * 57;
							if(a2 < 0) a2 = 360 + a2;
							if(Math.Abs(a1-a2) < 135 || Math.Abs(a1-a2) > 225)
							{
								_errorString = SSMCommon.SSMMatrixStrings.STR("Angle between lane segments is invalid!");
								return false;
							}
						}
					}

					// Every other checked lane is tested, so each pair is found twice. An overlap
					// does not stop the loop, so every overlapping lane gets flagged.
					for(int j = 0; j < lanes.Length; j++)
					{
						if(j != i && lanes[j].State != Lane.LaneState.Free && 
							lanes[j].State < Lane.LaneState.ApproachType)
						{
							if(lanes[i].ComparisonPerimeter.IntersectsWith(lanes[j].ComparisonPerimeter))
							{
								_errorString = SSMCommon.SSMMatrixStrings.STR("Cannot save overlapping lanes!");
								lanes[i].Overlapped = true;
								lanes[j].Overlapped = true;
								overlapping = true;
							}
						}
					}

					// NumLanesRepresented reads the stored lanes, not the copies, and is compared
					// with MAXLANES (10).
					if (NumLanesRepresented > MAXLANES)
					{
						_errorString = SSMCommon.SSMMatrixStrings.STR("Cannot exceed 10 lanes.") + "  " + SSMCommon.SSMMatrixStrings.STR("Note: bi-directional lanes count as two lanes.");
						return false;
					}
				}
			}

			// Angle and count errors return at once, while overlaps are reported only after every
			// lane has been checked.
			if(overlapping)
			{
				_overlappingLanes = true;	// mark list as having overlapping lanes
				Lanes = lanes;	// set the overlapped flag on all lanes
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Clears every Overlapped flag only if AreLanesValid has found overlaps; returns whether
		/// anything was cleared.
		/// </summary>
		public bool ResetOverlappedLaneFlag()
		{
			if(_overlappingLanes)
			{
				for(int i = 0; i < _laneList.Count; i++)
				{
					((Lane)_laneList[i]).Overlapped = false;
				}
				_overlappingLanes = false;// reset flag
				return true;
			}
			return false;
		}

		public void CopyList(LaneList source)
		{
			if(source != null)
			{
				// The list is emptied first. Each source lane is fetched as a copy and AddLane
				// copies it again, dropping any Free lanes.
				EmptyList();
				Lane lane;

				for(int i = 0; i < source.Count; i++)
				{
					lane = source.GetLane(i);
					AddLane(lane);
				}
			}
		}

		/// <summary>
		/// Deletes the node referenced by SelectedNodeIndex from the lane referenced
		/// by SelectedLaneIndex.
		/// </summary>
		public void DeleteSelectedNode()
		{
			// After the node is removed, the lengths of the lane's segments are summed. Example:
			// nodes (0,0),(3,4),(3,10) give 5 + 6 = 11, so a stopbar at distance 12 is dropped and
			// deselected.
			if (_laneSelected >= 0 && _nodeSelected >= 0)
			{
				((Lane)_laneList[_laneSelected]).RemoveNode(_nodeSelected);
				_nodeSelected = -1;
				// Delete the stopbar if it no longer covers the lane
				Lane lane = ((Lane)_laneList[_laneSelected]);
				Node[] nodes = lane.Nodes;
				double dist=0;
				for(int i=0; i < nodes.Length-1; i++)
				{
					Line line = new Line(nodes[i].Location, nodes[i+1].Location);
					dist = dist + line.Length;
				}
				if (lane.StopbarDistance > (dist))
				{
					((Lane)_laneList[_laneSelected]).StopbarStatus = Lane.StopbarState.None;
					_stopbarSelected = false;
				}
			}

		}

		public void DeleteStopbar()
		{
			if(_laneSelected >= 0)
			{
				((Lane)_laneList[_laneSelected]).StopbarStatus = Lane.StopbarState.None;
				_stopbarSelected = false;
			}
		}

		public void EmptyList()
		{
			_numLanesRepresented = 0;
			_laneSelected = -1;
			_nodeSelected = -1;
			_laneList.Clear();
		}

		/// <summary>
		/// Each segment of each non-Free lane is intersected with a vertical line through pt, or
		/// with a horizontal one when the segment's slope is at least 1 in size or infinite. A hit
		/// replaces nearestPt only when it is closer to pt than the current nearestPt, which starts
		/// at (-200,-200). Returns the lane index of the best hit, or -1 with nearestPt left at its
		/// start value when nothing is hit.
		/// </summary>
		public int FindNearestLane(FPoint pt, ref FPoint nearestPt)
		{
			int index = -1;

			nearestPt = new FPoint(-200, -200);

			for(int i = 0; i < _laneList.Count; i++)
			{
				Lane lane = (Lane)_laneList[i];
				if(lane.State != Lane.LaneState.Free)
				{
					FPoint newPt = new FPoint(-200, -200);
					
					for(int j = 0; j < lane.Nodes.Length-1; j++)
					{
						Line myline = new Line(lane.Nodes[j].Location, lane.Nodes[j+1].Location);
						Line ptline = new Line(new FPoint(pt.X, 200), new FPoint(pt.X, 0));
						if(Math.Abs(myline.Slope) >= 1 || Double.IsInfinity(myline.Slope)) ptline = new Line(new FPoint(0,pt.Y), new FPoint(200, pt.Y));
						if(ptline.Intersection(myline, ref newPt, false))
						{
							Line newLine = new Line(pt, nearestPt);
							Line oldLine = new Line(pt, newPt);
							if(oldLine.Length < newLine.Length)
							{						
								nearestPt = newPt;
								index = i;
							}
						}
					}
				}
			}
			
			return index;
		}

		public Lane GetLane(int index)
		{
			// Returns a copy; an index at or past Count gives null.
			if(_laneList != null && _laneList.Count > index)
			{
				return ((Lane)_laneList[index]).Copy();
			}

			return null;
		}

		public Lane GetLaneAtPoint(FPoint pt)
		{
			return null;
		}

		public int GetLaneIndex(FPoint pt)
		{
			return -1;
		}

		public bool InsertNode(int index, Node node)
		{
			return ((Lane)_laneList[SelectedLaneIndex]).InsertNode(index, node);
		}

		/// <summary>
		/// The status is set to New before the lane's own InsertStopbar runs, and set back to None
		/// if that call fails.
		/// </summary>
		public bool InsertStopbar(FPoint pt, int iNode)
		{
			((Lane)_laneList[SelectedLaneIndex]).StopbarStatus = Lane.StopbarState.New;

			if(((Lane)_laneList[SelectedLaneIndex]).InsertStopbar(pt, iNode))
			{
				return true;
			}

			((Lane)_laneList[SelectedLaneIndex]).StopbarStatus = Lane.StopbarState.None;

			return false;
		}

		/// <summary>
		/// Counts the sensor's lanes that are non-Free and below ApproachType; a count that differs
		/// from this list means lanes were added or removed. With equal counts, each working lane
		/// is compared with the sensor lane at the index given by its ID.
		/// </summary>
		public bool LaneChangesMade()
		{
			int cnt = 0;
			for(int i = 0; i < SSXDriver.CurrentSensor.Lanes.Count; i++)
			{
				if(((Lane)SSXDriver.CurrentSensor.Lanes[i]).State != Lane.LaneState.Free && 
					((Lane)SSXDriver.CurrentSensor.Lanes[i]).State < Lane.LaneState.ApproachType)
				{
					cnt++;
				}
			}

			if(_laneList.Count != cnt)
			{// a lane has been added or deleted from the list
				return true;
			}
			else
			{// no lanes have been added or deleted
				for(int i = 0; i < _laneList.Count && i < SSXDriver.CurrentSensor.Lanes.Count; i++)
				{
					if(!((Lane)_laneList[i]).CompareTo(((Lane)SSXDriver.CurrentSensor.Lanes[((Lane)_laneList[i]).ID])))
					{ // compare working lanes to LCU
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Lanes are sorted by where their first segment crosses an axis, and lanes with fewer than
		/// two nodes get double.MaxValue so they go last. A lane counts toward failX when its
		/// y-intercept is outside 0..100 or the segment is vertical, and toward failY otherwise. If
		/// failX is larger, the x-intercept (or start X for a vertical segment) is the sort key;
		/// otherwise the y-intercept is.
		/// </summary>
		public void OrderLanes(Lane selectedLane)
		{
			ArrayList toSortX = new ArrayList();
			ArrayList toSortY = new ArrayList();
			ArrayList lanesX = new ArrayList();

			ArrayList intercepts = new ArrayList();
			int failX = 0;
			int failY = 0;

			Lane lane = new Lane();
			if(selectedLane != null)
			{
				lane = selectedLane.Copy();
			}
			else
			{
				lane = SelectedLane;
			}

			// assume all lanes are approaching the stopbar at 90 degree angle
			for(int i = 0; i < _laneList.Count; i++)
			{
				Lane myLane = (Lane)_laneList[i];
				if(myLane.NodeCount < 2)
				{
					intercepts.Add(double.MaxValue);
					lanesX.Add(double.MaxValue);
					continue;
				}

				Node startNode = myLane.Nodes[0];
				Node stopNode = myLane.Nodes[1];
				Line line = new Line(startNode.Location, stopNode.Location);
				double slope = line.Slope;
				
				intercepts.Add(line.Y_Intercept);
				
				if(double.IsInfinity(slope))
				{
					lanesX.Add(startNode.Location.X);
				}
				else
				{
					lanesX.Add(((double)intercepts[i] * (-1) / slope));
				}

				if(((double)intercepts[i] > 100) || ((double)intercepts[i] < 0) || 
					Double.IsInfinity(slope))
				{
					failX++;
				}
				else
				{
					failY++;
				}
			}

			// assume all lanes are approaching the stopbar at zero or 180 degree angle
			for(int i = 0; i < intercepts.Count; i++)
			{
				if(i >= lanesX.Count) break;
				
				int pos = toSortX.Count;
				double val = (double)intercepts[i];
				if(failX > failY)
				{
					val = (double)lanesX[i];
				}

				// Each value is inserted before the first strictly larger one, so equal keys keep
				// their list order. Example: y-intercepts 40, 10, 70 give the order 1, 0, 2.
				for(int j = 0; j < toSortX.Count; j++)
				{
					if((double)toSortX[j] > val)
					{
						pos = j;
						break;
					}
				}
				toSortX.Insert(pos, val);
				toSortY.Insert(pos, i);
			}

			// insert the lanes into the new list in order
			ArrayList newLaneList = new ArrayList();
			int selectedIndex = -1;
			for(int i = 0; i < toSortY.Count; i++)
			{
				if((int)toSortY[i] < _laneList.Count)
				{
					Lane myLane = (Lane)_laneList[(int)toSortY[i]];
					
					// The selected lane is found again by geometry, since its position and ID
					// change. With no selection and no argument, lane is null and the selection
					// ends as -1.
					if(lane != null && myLane.CompareByGeometry(lane))
					{
						selectedIndex = newLaneList.Count;
					}
					// IDs are renumbered to the sorted position, which LaneChangesMade then uses
					// as an index into the sensor's lanes.
					myLane.ID = i;
					newLaneList.Add(myLane);
				}
			}

			_laneList = newLaneList;
			this.SelectedLaneIndex = selectedIndex;
		}

		private bool LaneChanged(int id)
		{
			if(!((Lane)_laneList[id]).CompareTo(((Lane)SSXDriver.CurrentSensor.Lanes[id])))
			{ 
				return true;
			}
			return false;
		}

		public bool MoveStopbar(FPoint pt)
		{
			if(_laneSelected >= 0)
			{
				// The stopbar moves only when pt lies inside one of the selected lane's perimeter
				// polygons.
				Polygon[] perimeters = ((Lane)_laneList[_laneSelected]).PerimeterPolygons;

				for(int i = 0; i < perimeters.Length; i++)
				{
					if(perimeters[i].Contains(pt))
					{
						((Lane)_laneList[_laneSelected]).StopbarLocation = pt;
						return true;
					}
				}
			}
			return false;
		}

		public void RemoveLane(int index)
		{
			if(index >= 0 && index < Count)
			{
				_laneList.RemoveAt(index);
				// Removal shifts later indexes, so the selection is cleared.
				this.SelectedLaneIndex = -1;
				SortLanes();
			}
		}

		public void RemoveStopbar()
		{
			if(_laneSelected >= 0)
			{
				((Lane)_laneList[_laneSelected]).StopbarStatus = Lane.StopbarState.None;
				((Lane)_laneList[_laneSelected]).StopbarLocation = new FPoint();
			}
		}

		/// <summary>
		/// Returns true with nothing sent when no changes are found, and false when validation
		/// fails (see ErrorString) or any message fails.
		/// </summary>
		public bool SaveLanes()
		{
			bool rlt = true;
			_errorString = "";
			_savedLanes = false;

			OrderLanes(null);
			
			if(LaneChangesMade())
			{
				if(AreLanesValid())
				{
					_savedLanes = true;
					// First, each non-Free lane on the sensor is sent back as a Free copy with its
					// ID through SavedPathSetMsg; only a successful send replaces the sensor's
					// stored lane.
					for(int i = 0; i < SSXDriver.CurrentSensor.Lanes.Count; i++)
					{
						if(((Lane)SSXDriver.CurrentSensor.Lanes[i]).State != Lane.LaneState.Free)
						{
							Lane saveLane = ((Lane)SSXDriver.CurrentSensor.Lanes[i]).Copy();
							saveLane.ID = ((Lane)SSXDriver.CurrentSensor.Lanes[i]).ID;
							saveLane.State = Lane.LaneState.Free;
							SavedPathSetMsg msg = new SavedPathSetMsg(saveLane.ID);
							msg.Lane = saveLane;
							_savedLanes = true;

							if(!((SSXMsg)msg).Communicate())
							{
								rlt = false;
							}
							else
							{
								SSXDriver.CurrentSensor.Lanes[i] = saveLane;
							}
						}
					}
					for(int i = 0; i < _laneList.Count; i++)
					{
						// SetLane is called before && rlt, so every working lane is still sent
						// after an earlier failure.
						rlt = SSXDriver.CurrentSensor.SetLane(((Lane)_laneList[i])) && rlt;
					}
					// The phase map is sent only when every step above succeeded.
					if (rlt == true)
					{
						SSXDriver.CurrentSensor.SetPhaseMap(SSXDriver.CurrentSensor.Lanes);
					}
					if(rlt)
					{
						return true;
					}
				}
				return false;
			}
			return true;
		}

		public void SortLanes()
		{
		}
		#endregion
	}
}
