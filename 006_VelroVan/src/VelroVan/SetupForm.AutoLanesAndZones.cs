/*
 * Handles the lane and zone editing side of the sensor setup form: adding, capturing, deleting and
 * undoing lanes, polling the sensor for auto-detected lanes, building auto zones from lane
 * geometry, and keeping the channel-to-zone mapping and zone selector in step. The beam polygon
 * set by SensorLocation feeds FindZonePointInBeam and FindAutoZonePoints, which AddAutoZones uses
 * to turn each qualifying lane into a four-corner zone. Lane edits snapshot the edit list into the
 * undo list before they change it. Timers drive the auto-lane poll and one-shot redraws. Dispose
 * stops the threshold thread, timers and fetches before closing popups and saving preferences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using SSMCommon;
using SSMXProtocol;

namespace VelroVan
{
	public partial class SetupForm : BaseForm
	{
		/// <summary>
		/// Reads the flag under _killThresholdLocker, so a reader on another thread sees it
		/// consistently with any writer that takes the same lock.
		/// </summary>
		public bool KillThresholdThread
		{
			get
			{
				lock (_killThresholdLocker)
				{
					return _killThresholdThread;
				}
			}
		}

		#region private methods

		/// <summary>
		/// One-shot timer: it turns itself off, hides the approach display, then invalidates both
		/// approach rectangles after MultiAdjust so the old drawing is erased.
		/// </summary>
		private void TimerTick(object sender, EventArgs e)
		{
			_timer.Enabled = false;
			_showApproach = false;
			Invalidate(BaseGlobals.MultiAdjust(_approachRect, true, true, true));
			Invalidate(BaseGlobals.MultiAdjust(_fullApproachRect, true, true, true));
		}


		private void BaseFormPopupClosed(object sender, EventArgs e)
		{
			ClosePopups(null);
		}


		/// <summary>
		/// Drops both references so the next threshold popup is built fresh instead of reusing a
		/// closed form.
		/// </summary>
		private void ThresholdPopupFormClosed(object sender, EventArgs e)
		{
			_thresholdPopupForm = null;
			_thresholdZoomDlg = null;
		}


		/// <summary>
		/// The selected lane is read before removal so its screen area can still be invalidated
		/// after it has left the list.
		/// </summary>
		private void DeleteLane()
		{
			Lane deletedLane = _editLaneList.SelectedLane;

			// Snapshot first: the undo list must hold the list as it was before the removal.
			_undoLaneList.CopyList(_editLaneList);
			_undoBtn.Enabled = true;
			_undoBtn.IconIndex = 0;
			_editLaneList.RemoveLane(_editLaneList.SelectedLaneIndex);
			InvalidateLane(deletedLane);
			// Update forces the invalidated region to repaint now rather than on the next idle
			// paint.
			Update();
 		}

		/// <summary>
		/// Shutdown order: the threshold thread, timers and pending fetches are stopped first, so
		/// no tick or result arrives while popups close and preferences are saved; the base dispose
		/// runs last.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (ThresholdThreadIsAlive)
				CancelThresholdThread();

			if (_trackerTimer != null)
				_trackerTimer.Enabled = false;
			if (_autoLaneTimer != null)
				_autoLaneTimer.Enabled = false;

			if (_fetchAutoLanes != null)
			{
				_fetchAutoLanes.Cancel();
				_fetchAutoLanes = null;
			}

			if (_fetchTrackers != null)
			{
				_fetchTrackers.Cancel();
				_fetchTrackers = null;
			}

			if (_fetchChannels != null)
			{
				_fetchChannels.Cancel();
				_fetchChannels = null;
			}

			_mouseDownTimer.Enabled = false; 

			ClosePopups(null);
			SavePrefsToRegistry();

			base.Dispose(disposing);
		}
		#endregion private methods

		#region public methods/properties
		public bool ChangesMade
		{
			get { return _changesMade; }
		}

		public int CurrentTab
		{
			get { return _currentTab; }
		}

		public FPoint GroundZero
		{
			get { return _groundZero; }
			// Every assigned origin is passed through RefPtAdjust, so the stored value can differ
			// from the one given.
			set { _groundZero = BaseGlobals.RefPtAdjust(value); }
		}

		/// <summary>
		/// Turning this on clears the saved overlay, starts a fetch and enables the polling timer;
		/// turning it off cancels the fetch and stops the timer, but only when a fetch exists.
		/// </summary>
		public bool OverlayAutoCfg
		{
			get { return _overlayAutoCfg; }

			set
			{
				_overlayAutoCfg = value;

				if (value == true)
				{
					_overlaySavedCfg = false;
					// Repaints before the fetch starts so the saved overlay disappears straight
					// away.
					Refresh();
					FetchAutoLaneConfig();
					_autoLaneTimer.Enabled = true;
				}
				else if (_fetchAutoLanes != null)
				{
					_fetchAutoLanes.Cancel();
					_autoLaneTimer.Enabled = false;
					_fetchAutoLanes = null;
				}
				
				Refresh();
			}
		}

		public bool LoadFailure
		{
			get { return _loadFailure; }
		}

		public bool OverlaySavedCfg
		{
			get { return _overlaySavedCfg; }
			set 
			{
				_overlaySavedCfg = value;
				// Goes through the OverlayAutoCfg property rather than the field so a running
				// auto-lane fetch and its timer are stopped too; setting false leaves the auto
				// overlay as it is.
				if (value == true) OverlayAutoCfg = false;

				Refresh();
			}
		}

		/// <summary>
		/// Reports whether the threshold worker is still running without blocking.
		/// </summary>
		private bool ThresholdThreadIsAlive
		{
			get
			{
				bool alive = false;

				if (_thresholdsThread != null)
				{
					try
					{
						// Join(0) returns at once; false means the thread has not finished. A
						// thread that was never started throws ThreadStateException, which is
						// treated as not alive.
						if (!_thresholdsThread.Join(0))
							alive = true;
					}
					catch (ThreadStateException)
					{
					}
				}

				return alive;
			}
		}

		public int SensorLocation
		{
			get { return _sensorLocation; }

			set
			{
				// Only 0 to 3 are valid corners; anything else falls back to 0.
				if (value < 0 || value > 3)
					value = 0;

				// Points run along an arc from (100,0) to (0,100) and then back to the origin,
				// closing a quarter-circle sector.
				FPoint[] niceBeamPoly =
				{
					new FPoint(100, 0),
					new FPoint(99.514, 9.852),
					new FPoint(98.077, 19.517),
					new FPoint(95.703, 28.998),
					new FPoint(92.395, 38.252),
					new FPoint(88.211, 47.105),
					new FPoint(83.154, 55.547),
					new FPoint(77.289, 63.454),
					new FPoint(70.711, 70.711),
					new FPoint(63.424, 77.314),
					new FPoint(55.547, 83.154),
					new FPoint(47.137, 88.194),
					new FPoint(38.271, 92.387),
					new FPoint(29.033, 95.693),
					new FPoint(19.51, 98.078),
					new FPoint(9.803, 99.518),
					new FPoint(0, 100),
					new FPoint(0, 0)
				};

				// The same arc, then the outline drops to (0,-5) and goes around a square from -5
				// to 105, so this polygon wraps the area around the sector out to that square.
				FPoint[] perimeterPoly =
				{
					new FPoint(100, 0),
					new FPoint(99.514, 9.852),
					new FPoint(98.077, 19.517),
					new FPoint(95.703, 28.998),
					new FPoint(92.395, 38.252),
					new FPoint(88.211, 47.105),
					new FPoint(83.154, 55.547),
					new FPoint(77.289, 63.454),
					new FPoint(70.711, 70.711),
					new FPoint(63.424, 77.314),
					new FPoint(55.547, 83.154),
					new FPoint(47.137, 88.194),
					new FPoint(38.271, 92.387),
					new FPoint(29.033, 95.693),
					new FPoint(19.51, 98.078),
					new FPoint(9.803, 99.518),
					new FPoint(0, 100),
					new FPoint(0, -5),
					new FPoint(-5, -5),
					new FPoint(-5, 105),
					new FPoint(105, 105),
					new FPoint(105, -5),
					new FPoint(0, -5),
					new FPoint(0, 0)
				};

				// Both outlines are scaled by 7/5: the arc radius 100 becomes 140 and the square's
				// corners -5 and 105 become -7 and 147.
				for (int i = 0; i < niceBeamPoly.Length; i++)
				{
					niceBeamPoly[i].X *= 7.0f / 5.0f;
					niceBeamPoly[i].Y *= 7.0f / 5.0f;
				}

				for (int i = 0; i < perimeterPoly.Length; i++)
				{
					perimeterPoly[i].X *= 7.0f / 5.0f;
					perimeterPoly[i].Y *= 7.0f / 5.0f;
				}

				// GroundZero is set from this corner; yOffset 60 puts corner 0 at (17, 260) and
				// corner 2 at (217, 60) before RefPtAdjust.
				_sensorLocation = value;
				double yOffset = 60;

				switch (value)
				{
					case 0: // Top Left
						GroundZero = new FPoint(17, yOffset + 200);
					break;
					case 1: // Lower left
						GroundZero = new FPoint(17, yOffset);
					break;
					case 2: // Lower Right
						GroundZero = new FPoint(217, yOffset);
					break;
					case 3: // Top Right
						GroundZero = new FPoint(217, yOffset + 200);
						break;
				}

				for (int i = 0; i < niceBeamPoly.Length; i++)
					niceBeamPoly[i] =  new FPoint(niceBeamPoly[i].X, niceBeamPoly[i].Y);

				for (int i = 0; i < perimeterPoly.Length; i++)
					perimeterPoly[i] = new FPoint(perimeterPoly[i].Point.X, perimeterPoly[i].Point.Y);

				// The new polygons must be in place before InitZonesArray and
				// InitThresholdPolygons run.
				_beamPoly = new Polygon(niceBeamPoly);
				_perimeterPoly = new Polygon(perimeterPoly);

			
				InitZonesArray();
				InitThresholdPolygons();
				Refresh();
			}
		}

		public int ZoneNumber
		{
			get { return _zoneNumber; }

			set
			{
				// Valid numbers depend on the current sensor's zone count; anything outside it
				// resets to zone 0.
				if (value < 0 || value >= SSXDriver.CurrentSensor.Zones.Count)
				{
					_zoneNumber = 0;
				}
				else
					_zoneNumber = value;
			}
		}
		#endregion public methods/properties

		/// <summary>
		/// Pulls a point lying outside the beam back onto the beam edge. It casts a line from the
		/// point toward lengthPoint and another toward widthPoint, and keeps the intersection with
		/// _beamPoly closest to the original point. minimumDelta carries over between the two
		/// passes, so the nearer of both lines wins, and hits 10000 or more away are ignored. A
		/// moved point is nudged 0.5 down on both axes and clamped at 0, so a hit at (10.2, 0.3)
		/// becomes (9.7, 0). With no hits, the point is returned unchanged.
		/// </summary>
		public FPoint FindZonePointInBeam(FPoint testPoint, FPoint lengthPoint,
			FPoint widthPoint)
		{
			FPoint origPoint = testPoint, intersection;
			Line lineToBeam;
			double delta;
			double minimumDelta = 10000;
			// The same array is refilled by each Intersection call through ref.
			FPoint[] intersectPoints = new FPoint[0];

			lineToBeam = new Line(origPoint, lengthPoint);

			if (_beamPoly.Intersection(lineToBeam, ref intersectPoints) > 0)
			{
				for (int i = 0; i < intersectPoints.Length; i++)
				{
					delta = origPoint.Distance(intersectPoints[i]);

					if (delta < minimumDelta)
					{
						minimumDelta = delta;
						intersection = intersectPoints[i];
						testPoint = intersection;
					}
				}
			}

			lineToBeam = new Line(origPoint, widthPoint);

			if (_beamPoly.Intersection(lineToBeam, ref intersectPoints) > 0)
			{
				for (int i = 0; i < intersectPoints.Length; i++)
				{
					delta = origPoint.Distance(intersectPoints[i]);

					if (delta < minimumDelta)
					{
						minimumDelta = delta;
						intersection = intersectPoints[i];
						testPoint = intersection;
					}
				}
			}

			if (testPoint != origPoint)
			{
				testPoint.X -= .5;
				testPoint.Y -= .5;

				if (testPoint.X < 0) testPoint.X = 0;
				if (testPoint.Y < 0 ) testPoint.Y = 0;
			}

			return testPoint;
		}

		/// <summary>
		/// Creates one zone per usable lane, but only when no zone is active yet. When message is
		/// false the user is asked once before the first zone; after a Yes every further lane is
		/// added without asking again. Lanes are skipped when the stopbar is not on, when they are
		/// false lanes, when they give fewer than four points, or when either edge is under 5.
		/// Zones fill slots from 0 upward until the sensor's zone count is reached.
		/// </summary>
		private void AddAutoZones(bool message)
		{
			// Reset zone counter to 0.
			int laneCounter = 0, zoneCounter = 0;
			bool addZones = message, addingZones;

			// Determine how many zones are used right now.
			// If any zones are actively counting, don't create new zones.
			for (int i = 0; i < _zoneCfg.Length; i++)
				if (_zoneCfg[i].State != Zone.ZoneState.offOff)
					laneCounter++;

			addingZones = addZones;

			if (laneCounter == 0)
			{
				// Create auto zones.
				foreach (Lane lane in _editLaneList.Lanes)
				{
					// Loop while we still have zones available to fill and this isn't a false
					// lane.
					if (zoneCounter >= SSXDriver.CurrentSensor.Zones.Count ||
						lane.StopbarStatus != Lane.StopbarState.on ||
						lane.State == Lane.LaneState.falseLane)
						continue;

					if (!addingZones)
					{
						_autoZonesDlg = new AddAutoZonesDlg(false, _selectedZoneTemplate);
						_autoZonesDlg.ParentForm = this._parentForm;					
						_autoZonesDlg.Width = BaseGlobals.Zoom(_autoZonesDlg.Width);
						_autoZonesDlg.Height = BaseGlobals.Zoom(_autoZonesDlg.Height);
						_autoZonesDlg.EventNotice += new AddAutoZonesDlg.AutoZoneDlgEvent(AutoZoneDlgEventNotice);
						_autoZonesDlg.EditZone += 
							new VelroVan.AddAutoZonesDlg.ZoneTemplateHandler(_autoZonesDlg_EditZone);
						_autoZonesDlg.ApplyZone += 
							new VelroVan.AddAutoZonesDlg.ZoneTemplateHandler(
							_autoZonesDlg_ApplyZone);

						// Reset before the popup so that only a Yes recorded after it is shown
						// lets zones be created; any other result leaves the zones untouched.
						_lastDlgResult = BaseDlgBox.DlgBoxResult.NoResult;
						CreatePopup(_autoZonesDlg, SSMMatrixStrings.STR("Add auto zones?"), true);

						if (_lastDlgResult != BaseDlgBox.DlgBoxResult.Yes)
							return;
						else
							addingZones = true;
					}

					// Read zone length, backset and width from Registry.
					BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
					string def1 = reg.GetString(
						0x80000001u, // HKEY_CURRENT_USER
						SSXDriver.RegistryBaseKeyName + @"Setup", 
						"AutoZoneDistanceBack");

					string def2 = reg.GetString(
						0x80000001u, // HKEY_CURRENT_USER
						SSXDriver.RegistryBaseKeyName + @"Setup", 
						"AutoZoneWidth");
            
					// An empty registry value keeps the default: 0 for the distance back from the
					// stopbar and 20 for the zone width.
					double def1Value = 0.0;
					if (def1 != "")
					{
						def1Value = double.Parse(def1);
					}
            
					double def2Value = 20.0;
					if (def2 != "")
					{
						def2Value = double.Parse(def2);
					}

					List<FPoint> points = FindAutoZonePoints(lane, def1Value, def2Value);
					if (points.Count < 4)
						continue;
					// Create a zone from these points.

					// There see to be cases where the points of the zone
					// overlap.  These may need to be dismissed.
					Line stopbarLine = new Line(points[0], points[1]);
					Line forwardLine = new Line(points[2], points[3]);

					if (stopbarLine.Length < 5 || forwardLine.Length < 5)
						continue;
				
					// Corners are sorted before the polygon is stored, so the order from
					// FindAutoZonePoints is not what the zone keeps.
					_zoneCfg[zoneCounter].Polygon = SortZonePoints(new[] {points[0], points[1], points[2], points[3]});
					_zoneCfg[zoneCounter].State = Zone.ZoneState.onOff;

					if (_zoneCfg[zoneCounter].IsCounting)
					{
						_smallZoneNodes[zoneCounter] = _zoneCfg[zoneCounter].GetNodeIndices();
					}

					zoneCounter++;
				}

				// Setup our channel mapping structures for the changes we
				// just did.
				for (int zone = 0; zone < _channelCfg.Length; zone++)
				{
					bool[] mapped = new bool[_zoneCfg.Length];
					Array.Clear(mapped, 0, mapped.Length);

					if (zone < mapped.Length && 
						_zoneCfg[zone].State != Zone.ZoneState.offOff)
						mapped[zone] = true;

					_channelCfg[zone].MappedZones = mapped;
				}
			}
		}

		/// <summary>
		/// Finds the four corners of a zone that starts distance past the lane's stopbar and
		/// extends length along the lane. Nodes are walked from the last toward the first, and each
		/// span's length is subtracted until the remaining offset falls inside a span.
		/// Perpendiculars of half the span's start-node width at both ends form the corners, and
		/// corners outside the beam are pulled onto it. If the offset lies past every span, the
		/// list comes back empty and the caller skips the lane.
		/// </summary>
		private List<FPoint> FindAutoZonePoints(Lane lane, double distance, 
			double length)
		{
			// We figure out where the lane boundary here, get the distance we
			// want to measure, and find the points. We then find sensor
			// perpendicular to the direction of travel.  If we don't have
			// sensor there, we use the boundaries of the beam instead.
			Node[] nodes = lane.Nodes;

			// First let's figure out where the stopbar sits.
			// We don't include the stopbar width here, since
			// we'll use what the user sent us.
			double point = lane.StopbarDistance + distance;

			// The start is clamped to the lane, then the length is trimmed so the zone ends at the
			// lane's end. With a stopbar at 30, distance 0, length 20 and a 40 ft lane, the start
			// is 30 and the length becomes 10.
			if (point < 0.0)
				point = 0.0;
			else if (point > lane.LaneLengthFt)
				point = lane.LaneLengthFt;

			if (point + length > lane.LaneLengthFt)
				length = lane.LaneLengthFt - point;

			// A floor of 2 keeps a zone that starts at the lane's end from collapsing to nothing.
			if (length < 2)
				length = 2;

			// Okay now we know where our stopbar is.
			// Step back along the lane.
			FPoint stopbarPoint;
			FPoint forwardPoint = new FPoint();
			Node start, stop, widthNode, lengthNode;
			start = nodes[1];
			stop = nodes[0];
			List<FPoint> points= new List<FPoint>(4);

			for (int node = nodes.Length - 1; node > 0; node--)
			{
				start = nodes[node];
				stop = nodes[node - 1];

				Line nodeSpan = new Line(start.Location, stop.Location);

				// The 0.001 tolerance keeps an offset that lands exactly on a node boundary in the
				// current span instead of spilling past the last one.
				if (point > nodeSpan.Length + .001 )
					point -= nodeSpan.Length;
				else
				{
					// We now determine the points on the line.
					double start1D = point;
					double end1D = point + length;

					stopbarPoint = FindPointOnLine(nodeSpan, start1D);
					forwardPoint = FindPointOnLine(nodeSpan, end1D);

					Line direction = new Line(stopbarPoint, forwardPoint);
					Line stopPerp = direction.GetPointAPerpLine(start.Width / 2.0);
					Line lengthPerp = direction.GetPointBPerpLine(start.Width / 2.0);

					// Put them back in the points...
					Line stopbarLine = new Line(stopPerp.PointA, stopPerp.PointB);
					// lengthLine and stopbarLine keep the unmoved corners, so each
					// FindZonePointInBeam call aims at original corners even after earlier ones
					// have moved in lengthPerp and stopPerp.
					Line lengthLine = new Line(lengthPerp.PointA, lengthPerp.PointB);

					if (!(IsPointInBeam(lengthLine.PointA, false)))
						lengthPerp.PointA = FindZonePointInBeam(lengthLine.PointA, stopbarLine.PointA, 
							lengthLine.PointB);

					if (!(IsPointInBeam(lengthLine.PointB, false)))
						lengthPerp.PointB = FindZonePointInBeam(lengthLine.PointB, stopbarLine.PointB, 
							lengthLine.PointA);

					if (!(IsPointInBeam(stopbarLine.PointA, false)))
						stopPerp.PointA = FindZonePointInBeam(stopbarLine.PointA, lengthLine.PointA, 
							stopbarLine.PointB);

					if (!(IsPointInBeam(stopbarLine.PointB, false)))
						stopPerp.PointB = FindZonePointInBeam(stopbarLine.PointB, lengthLine.PointB, 
							stopbarLine.PointA);


					// Points go around the quadrilateral: one stop end, its forward partner, the
					// other forward end, then the other stop end. Slope and the corner coordinates
					// pick which side comes first.
					if (direction.Slope == 0)
					{
						if (stopPerp.PointA.FY > stopPerp.PointB.FY)
						{
							points.Add(stopPerp.PointA);
							points.Add(lengthPerp.PointA);
							points.Add(lengthPerp.PointB);
							points.Add(stopPerp.PointB);
						}
						else
						{
							points.Add(stopPerp.PointB);
							points.Add(lengthPerp.PointB);
							points.Add(lengthPerp.PointA);
							points.Add(stopPerp.PointA);
						}
					}
					else if (direction.Slope > 0)
					{
						if (stopPerp.PointB.FX > stopPerp.PointA.FX)
						{
							points.Add(stopPerp.PointA);
							points.Add(lengthPerp.PointA);
							points.Add(lengthPerp.PointB);
							points.Add(stopPerp.PointB);
						}
						else
						{
							points.Add(stopPerp.PointB);
							points.Add(lengthPerp.PointB);
							points.Add(lengthPerp.PointA);
							points.Add(stopPerp.PointA);
						}
					}
					else
					{
						if (stopPerp.PointB.FX < stopPerp.PointA.FX)
						{
							points.Add(stopPerp.PointA);
							points.Add(lengthPerp.PointA);
							points.Add(lengthPerp.PointB);
							points.Add(stopPerp.PointB);
						}
						else
						{
							points.Add(stopPerp.PointB);
							points.Add(lengthPerp.PointB);
							points.Add(lengthPerp.PointA);
							points.Add(stopPerp.PointA);
						}
					}

					break;
				}
			}

			return points;
		}


		/// <summary>
		/// Adds a lane at the last mouse-down point, built with reference to the nearest existing
		/// lane. It refuses once the represented lane count reaches MAXLANES. If the new lane's
		/// perimeter overlaps existing lanes, the user may remove them; the new lane is added
		/// either way.
		/// </summary>
		private void AddLaneClick()
		{
			FPoint center = new FPoint(_mouseDownX, _mouseDownY);
			FPoint returnPoint = new FPoint();;
			center = ScreenToSensor(center);
			int nearestLaneIndex = _editLaneList.FindNearestLane(new FPoint(center.X, center.Y), 
				ref returnPoint);

			bool lessThanTen = (_editLaneList.NumLanesRepresented < _editLaneList.MAXLANES);
			if (!lessThanTen)
			{
				MessageDlg.Buttons btn = MessageDlg.Buttons.OK;
				Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, 
					Width, Height);

				string msg = SSMMatrixStrings.STR("Cannot exceed 10 lanes.");
				MessageDlg dlg = new MessageDlg(msg, btn, true, rect);
				dlg.Text = SSMMatrixStrings.STR("Too many lanes!");
				dlg.Icon = Icon;
				dlg.ShowDialog();
				Refresh();
				return;
			}

			Lane newLane = new Lane();
			CreateNewLane(center, nearestLaneIndex, ref newLane);
			// The undo snapshot is taken after the new lane is built but before any overlapping
			// lanes are removed or the lane is added.
			_undoLaneList.CopyList(_editLaneList);
			_undoBtn.Enabled = true;
			_undoBtn.IconIndex = 0;


			if (_editLaneList.Count > 0)
			{
				bool intersect = false;

				// We only worry about intersect if we don't manually
				// replaced the lane.
				for (int i = 0; i < _editLaneList.Count; i++)
				{
					if (newLane.Perimeter.IntersectsWith(_editLaneList.Lanes[i].Perimeter))
					{
						intersect = true;
						break;
					}
				}

				if (intersect)
				{
					Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, 
						Width, Height);
					string message = SSMMatrixStrings.STR("New lane overlaps existing lane(s). Remove overlapping lanes?");
					MessageDlg.Buttons btn = MessageDlg.Buttons.YesNo;
					MessageDlg dlg = new MessageDlg(message, btn, true, rect, 0, 150, 110);
					dlg.Text = SSMMatrixStrings.STR("Overwrite?");
					dlg.Icon = Icon;
					if (dlg.ShowDialog() == DialogResult.Yes)
					{
						// Walks backward so removing a lane does not shift the indices still to be
						// checked.
						for (int i = _editLaneList.Count - 1; i >= 0; i--)
						{
							if (newLane.Perimeter.IntersectsWith(_editLaneList.Lanes[i].Perimeter))
								_editLaneList.RemoveLane(i);
						}
					}
				}
			}

			_editLaneList.AddLane(newLane);
			Refresh();
		}





		/// <summary>
		/// Brings channels and the zone selector in line with which zones are active. Inactive
		/// zones get their measurement points reset to (-1,-1) and are unmapped from every channel.
		/// A channel is switched on when at least one zone stays mapped and switched off otherwise,
		/// keeping its warn/legal part of the state.
		/// </summary>
		private void AdjustForActiveZones()
		{
			int zoneCounter, selectedZoneIndex;
			zoneCounter = 0;

			for (int i = 0; i < _zoneCfg.Length; i++)
			{
				if (_zoneCfg[i].State != Zone.ZoneState.offOff)
					zoneCounter++;
				else
				{
					_zoneCfg[i].MeasurementPoint1 = new FPoint(-1, -1);
					_zoneCfg[i].MeasurementPoint2 = new FPoint(-1, -1);
				}
			}

			string[] caption = new string[zoneCounter];
			_activeZoneIndex = new int[zoneCounter];

			for (int i = 0; i < _channelCfg.Length; i++)
			{
				bool[] mapped = _channelCfg[i].MappedZones;
				// Remove the zones which are turned off.
				zoneCounter = 0;

				// Counts unmapped entries. With 8 sensor zones and two of them mapped, 6 are
				// unmapped, 6 < 8, so the channel turns on. This test relies on the loop covering
				// as many entries as the sensor has zones.
				for (int j = 0; j < mapped.Length && j < _zoneCfg.Length; j++)
				{
					if (_zoneCfg[j].State == Zone.ZoneState.offOff)
						mapped[j] = false;

					if (!mapped[j])
						zoneCounter++;
				}
				
				// At least one zone is mapped: turn the channel on.
				if (zoneCounter < SSXDriver.CurrentSensor.Zones.Count)
				{
					switch (_channelCfg[i].State)
					{
						case Channel.ChannelState.offOff:
							_channelCfg[i].State =  Channel.ChannelState.onOff;
							break;
						case Channel.ChannelState.offWarnLegalOff:
							_channelCfg[i].State =  Channel.ChannelState.onWarnLegalOff;
							break;
						case Channel.ChannelState.offWarnLegalBlink:
							_channelCfg[i].State =  Channel.ChannelState.onWarnLegalBlink;
							break;
					}
				}
				else
				{
					// No zone is mapped: turn the channel off.
					switch (_channelCfg[i].State)
					{
						case Channel.ChannelState.onOff:
							_channelCfg[i].State =  Channel.ChannelState.offOff;
							break;
						case Channel.ChannelState.onWarnLegalOff:
							_channelCfg[i].State =  Channel.ChannelState.offWarnLegalOff;
							break;
						case Channel.ChannelState.onWarnLegalBlink:
							_channelCfg[i].State =  Channel.ChannelState.offWarnLegalBlink;
						 break;
	
					}
				}
			}
			


			// Set up our Zone selector.
			zoneCounter = 0;
			selectedZoneIndex = 0;

			for (int i = 0; i < _zoneCfg.Length; i++)
			{
				if (_zoneCfg[i].State != Zone.ZoneState.offOff)
				{
					// IDs below 9 get a "Z" prefix on the 1-based number, so ID 2 shows "Z3"; ID 9
					// and above show only the number, such as "10".
					caption[zoneCounter] = (_zoneCfg[i].ID + 1).ToString();
					if(_zoneCfg[i].ID < 9)
						caption[zoneCounter] = SSMMatrixStrings.STR("Z") + (_zoneCfg[i].ID + 1);
					_activeZoneIndex[zoneCounter] = i;
					if (_zoneNumber == i)
						selectedZoneIndex = zoneCounter;
					zoneCounter++;
				}
			}

			// With no active zones the selector shows a single "Z?" entry backed by a one-element
			// index array holding 0.
			if (zoneCounter == 0)
			{
				caption = new string[] {SSMMatrixStrings.STR("Z") + "?"};
				_activeZoneIndex = new int[1];
			}

			_zoneBtn.Strings = caption;
			_zoneBtn.StringIndex = selectedZoneIndex;
			_zoneBtn.Refresh();
		}

		
		/// <summary>
		/// Polls for auto-detected lanes. The timer is stopped while a tick runs and restarted at
		/// the end, so ticks cannot overlap. When results are ready, the auto lane list is rebuilt
		/// from the response packets. The regions of both new and old lanes are invalidated, and
		/// the previous selection is passed to OrderLanes.
		/// </summary>
		private void AutoLaneTimerTick(object sender, EventArgs e)
		{
			_autoLaneTimer.Enabled = false;

			if (_fetchAutoLanes != null && _fetchAutoLanes.ResultsReady())
			{
				AutoPathGetMsg msg = new AutoPathGetMsg(0);
				ArrayList data = new ArrayList();
				// Works on a clone so the fetch can keep changing its own list.
				data = (ArrayList)_fetchAutoLanes.DataList.Clone();
				int selectedLane = _autoLaneList.SelectedLaneIndex;
				Lane[] oldLanes = _autoLaneList.Lanes;

				_autoLaneList = new LaneList(new Lane[] {}, LaneList.ListType.auto);
				
				for (int i = 0; i < data.Count; i++)
				{
					msg.ResponsePacket = (Packet)data[i];
					// Keeps only lanes whose state is not off and whose numeric state is below 7,
					// the same filter CaptureLanes applies.
					if (msg.Lane.State != Lane.LaneState.off && (int)msg.Lane.State < 7)
					{
						_autoLaneList.AddLane(msg.Lane);
						InvalidateLane(_autoLaneList.Lanes[_autoLaneList.Lanes.Length - 1]);
					}
				}

				for (int i = 0; i < oldLanes.Length; i++)
					InvalidateLane(oldLanes[i]);

				if (selectedLane >= 0 && selectedLane < oldLanes.Length)
					_autoLaneList.OrderLanes(oldLanes[selectedLane]);
				else
					_autoLaneList.OrderLanes(null);

				Update();

				// After the first set of results, polling slows to at least every 2000 ms.
				if (_autoLaneTimer.Interval < 2000)
					_autoLaneTimer.Interval = 2000;
			}

			_autoLaneTimer.Enabled = true;
		}

		/// <summary>
		/// One-shot: runs auto zone creation with the confirmation prompt, then rebuilds the zone
		/// array and repaints.
		/// </summary>
		private void AutoZoneTimerTick(object sender, EventArgs e)
		{
			_autoZoneTimer.Enabled = false;
			AddAutoZones(false);
			InitZonesArray();
			Refresh();
		}

		/// <summary>
		/// Popups are closed and preferences saved before the form closes; the global setup flag is
		/// cleared last.
		/// </summary>
		private void BackBtnClick(object sender)
		{
			ClosePopups(null);
			SavePrefsToRegistry();

			this.Close();
			SSXDriver._sensorSetupActive = false;
		}

		private void BringPopupsToFront()
		{
			if (BaseFormPopup != null && BaseFormPopup._control != null)
			{
				// Any exception from bringing the popup forward is ignored.
				try
				{
					BaseFormPopup.BringToFront();
				}
				catch
				{}
			}
		}
		
		/// <summary>
		/// Copies one auto lane into the edit list. A null lane only shows a message. When the edit
		/// list is full, a limit message is shown instead. Overlapping edit lanes can be removed on
		/// request; the lane is constrained first and added only if ConstrainAutoLane returns a
		/// lane.
		/// </summary>
		private void CaptureLane(Lane lane)
		{

			if (lane == null)
			{
				MessageDlg.Buttons btn = MessageDlg.Buttons.OK;
				Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, 
					Width, Height);

				string msg = SSMMatrixStrings.STR("Please select a lane to capture.");
				MessageDlg dlg = new MessageDlg(msg, btn, true, rect);
				dlg.Text = SSMMatrixStrings.STR("No selected lane!");
				dlg.Icon = Icon;
				dlg.ShowDialog();
				return;
			}
			else if (_editLaneList.NumLanesRepresented < _editLaneList.MAXLANES)
			{
				_undoLaneList.CopyList(_editLaneList);
				_undoBtn.Enabled = true;
				_undoBtn.IconIndex = 0;

				if (_editLaneList.Count > 0)
				{
					bool intersect = false;

					// We only worry about intersect if we don't manually
					// replaced the lane.
					for (int i = 0; i < _editLaneList.Count; i++)
					{
						if (lane.Perimeter.IntersectsWith(_editLaneList.Lanes[i].Perimeter))
						{
							intersect = true;
							break;
						}
					}

					if (intersect)
					{
						Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, 
							Width, Height);
						string message = SSMMatrixStrings.STR("Captured lane overlaps existing lane(s). Remove overlapping lanes?");
						MessageDlg.Buttons btn = MessageDlg.Buttons.YesNo;
						MessageDlg dlg = new MessageDlg(message, btn, true, rect, 0, 150, 130);
						dlg.Text = SSMMatrixStrings.STR("Overwrite?");
						dlg.Icon = Icon;
						if (dlg.ShowDialog() == DialogResult.Yes)
						{
							for (int i = _editLaneList.Count - 1; i >= 0; i--)
							{
								if (lane.Perimeter.IntersectsWith(_editLaneList.Lanes[i].Perimeter))
									_editLaneList.RemoveLane(i);
							}
						}
					}
				}

				Lane constrainedLane = ConstrainAutoLane(lane);
				if(constrainedLane != null)
					_editLaneList.AddLane(constrainedLane);
			}
			else
			{
				Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, 
					Width, Height);

				string msg = SSMMatrixStrings.STR("Cannot exceed 10 lanes.");
				MessageDlg dlg = new MessageDlg(msg, MessageDlg.Buttons.OK, true, rect);
				dlg.Text = SSMMatrixStrings.STR("Too many lanes!");
				dlg.Icon = Icon;
				dlg.ShowDialog();
			}

			Refresh();
		}

		/// <summary>
		/// Replaces the whole edit list with the overlay's lanes after confirming any overwrite.
		/// Auto lanes are constrained first, while saved lanes are added as they are. Both skip
		/// lanes that are off or have a numeric state of 7 or more, and stop at MAXLANES. With
		/// neither overlay on, the edit list is left empty.
		/// </summary>
		private void CaptureLanes(Lane[] lanes)
		{
			if (_editLaneList.Count > 0)
			{
				Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, 
					Width, Height);

				MessageDlg.Buttons btn = MessageDlg.Buttons.YesNo;

				string msg = SSMMatrixStrings.STR("Overwrite lanes in edit area?");
				MessageDlg dlg = new MessageDlg(msg, btn, true, rect);
				dlg.Text = SSMMatrixStrings.STR("Overwrite?");
				dlg.Icon = Icon;
				dlg.ShowDialog();

				// Declining leaves the edit list and the undo list untouched.
				if (!dlg.Result)
					return;
			}

			_undoLaneList.CopyList(_editLaneList);
			_undoBtn.Enabled = true;
			_undoBtn.IconIndex = 0;
			_editLaneList.EmptyList();

			if (_overlayAutoCfg)
			{
				for (int i = 0; i < _autoLaneList.Count; i++)
				{
					if (_editLaneList.Count >= _editLaneList.MAXLANES)
						break;
					if (_autoLaneList.Lanes[i].State == Lane.LaneState.off ||
						(int)_autoLaneList.Lanes[i].State >= 7)
						continue;

					Lane constrainedLane = ConstrainAutoLane(_autoLaneList.Lanes[i]);
					if(constrainedLane != null)
						_editLaneList.AddLane(constrainedLane);
				}
			}
			else if (_overlaySavedCfg)
			{
				for (int i = 0; i < _savedLaneList.Count; i++)
				{
					if (_editLaneList.Count >= _editLaneList.MAXLANES)
						break;
					if (_savedLaneList.Lanes[i].State == Lane.LaneState.off ||
						(int)_savedLaneList.Lanes[i].State >= 7)
						continue;

					_editLaneList.AddLane(_savedLaneList.Lanes[i]);
				}
			}

			Refresh();
		}


		/// <summary>
		/// Builds and opens the zone/channel map popup only when none exists; otherwise it brings
		/// the existing one forward. _channelCfg is passed by ref so the dialog edits the form's
		/// array.
		/// </summary>
		private void ChannelsBtnClick(object sender)
		{
			ClosePopups(null);

			if (_channelMapDlg == null)
			{
				_channelMapDlg = new ChannelMapDlg(_zoneCfg, ref _channelCfg);
				_channelMapDlg.Width = BaseGlobals.MultiAdjust(_channelMapDlg.Width, true, true);
				_channelMapDlg.Height = BaseGlobals.MultiAdjust(_channelMapDlg.Height, true, true);
				_channelMapDlg.ChannelChanged += new ChannelMapDlg.ChannelMapEvent(ChannelMapDlgChannelChanged);
				_channelMapDlg.SelectZone += new ChannelMapDlg.ChannelMapEvent(ZoneDlgSelectZone);
				CreatePopup(_channelMapDlg, SSMMatrixStrings.STR("Zones/Channel"), true);

				// Closing the popup routes through BaseFormPopupClosed to ClosePopups.
				BaseFormPopup.Closed += new EventHandler(BaseFormPopupClosed);
			}
			else
				BaseFormPopup.BringToFront();
		}


		/// <summary>
		/// On tab 1 with no overlay shown and both direction arrows present, this hit-tests the
		/// point against the two arrow rectangles. A hit sets that arrow's click flag and
		/// invalidates its bounds. Height is Top minus Bottom, so Top is the larger value in these
		/// bounds. Returns true only when an arrow was hit, letting the caller treat the click as
		/// handled.
		/// </summary>
		private bool ChangeDirection(FPoint pt)
		{
			if (_currentTab == 1)
			{
				if (!_overlayAutoCfg && !_overlaySavedCfg && !_overlayThreshold &&
					_directionPoly1 != null && _directionPoly2 != null)
				{
					if (_directionRect1.Contains(pt.Point))
					{
						_direction1Click = true;
						Invalidate(new Rectangle((int)_directionPoly1.Left, 
							(int)_directionPoly1.Bottom, (int)(_directionPoly1.Right - 
							_directionPoly1.Left), 
							(int)(_directionPoly1.Top - _directionPoly1.Bottom)));
						return true;
					}
					else if (_directionRect2.Contains(pt.Point))
					{
						_direction2Click = true;
						Invalidate(new Rectangle((int)_directionPoly2.Left, 
							(int)_directionPoly2.Bottom, (int)(_directionPoly2.Right - 
							_directionPoly2.Left), 
							(int)(_directionPoly2.Top - _directionPoly2.Bottom)));
						return true;
					}
				}
			}
			return false;
		}
	}
}
