using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SSMCommon;
using LorvoRa;
using SSMXProtocol;

namespace VelroVan
{
    public partial class SetupForm : BaseForm
    {
        #region NewFunction

        /// <exclude/>
        private bool IsPointInBeamP(FPoint lPt)
        {
            // Tests a screen point against the beam. After conversion to sensor coordinates the
            // point must lie in the positive quadrant and no farther than 140 from the origin.
            // Both bounds are inclusive: a sensor point at (84, 112) is exactly 140 away and
            // counts as in the beam, while (100, 100) is about 141.4 away and does not.
            FPoint sensorPt = ScreenToSensor(lPt);
            if (sensorPt.X < 0.0 || sensorPt.Y < 0.0)
                return false;
            double detection = Math.Sqrt(Math.Pow(sensorPt.Point.X, 2.0) + Math.Pow(sensorPt.Point.Y, 2.0));
            if (detection <= 140.0 && detection >= 0.0)
                return true;
            return false;
        }

        /// <exclude/>
        private bool IsPointInBeamSensorCoordinates(FPoint pt)
        {
            // Takes a point already in sensor coordinates. Here the radius and both axes are
            // exclusive, so (0, 50) and any point exactly 140 away are outside, unlike in
            // IsPointInBeam.
            if (Math.Sqrt(Math.Pow(pt.X, 2) + Math.Pow(pt.Y, 2)) < 140 && pt.X > 0 && pt.Y > 0)
            {
                return true;
            }

            // Any point with Y exactly zero counts as in the beam, whatever its X or its distance,
            // so (300, 0) returns true.
            if (pt.Y == 0.0)
            {
                return true;
            }

            return false;
        }

        /// <exclude/>
        private bool IsPointInZone(FPoint lPt)
        {
            // Tests against the bounds of the zone selected by ZoneNumber, which must be a valid
            // index into _zoneBounds. The constructor leaves it at -1.
            Polygon p = new Polygon(_zoneBounds[ZoneNumber].FPoints);
            if (p.Contains(lPt))
                return true;
            return false;
        }

        /// <exclude/>
        private bool IsPointInBeam(FPoint lPt, bool convert)
        {
            // With convert false, lPt is taken as already in sensor coordinates, as LaneMoved does
            // with node locations. The test is the same as IsPointInBeamP: positive quadrant and
            // an inclusive radius of 140.
            FPoint sensorPt = lPt;
            if (convert)
            {
                sensorPt = ScreenToSensor(lPt);
            }

            if (sensorPt.X < 0.0 || sensorPt.Y < 0.0)
                return false;
            double detection = Math.Sqrt(Math.Pow(sensorPt.Point.X, 2.0) + Math.Pow(sensorPt.Point.Y, 2.0));
            if (detection <= 140.0 && detection >= 0.0)
                return true;
            return false;
        }

        /// <summary>
        /// Checks to see if any trackers are fading and need to be repainted and then repaints them appropriately.
        /// This method invalidates the paint area. False is returned from this method if no areas are invalidated.
        /// </summary>
        private bool InvalidateFadingTrackers()
        {
            // Returns true whenever any track exists on tabs 1 and 2, because every track is
            // repainted on each call, not only those that changed. Other tabs and a null _tracks
            // return false.
            bool invalidate = false;
            int[] trackerIDs;

            if (_tracks != null)
            {
                if (CurrentTab == 1 || CurrentTab == 2)
                {
                    if (_newTrackers != null)
                    {
                        // IDs of the trackers stored by the last InvalidateTrackers call. An empty
                        // array is passed on when there are none.
                        trackerIDs = new int[_newTrackers.Length];
                    }
                    else
                    {
                        trackerIDs = new int[0];
                    }

                    for (int i = 0; i < trackerIDs.Length; i++)
                    {
                        trackerIDs[i] = _newTrackers[i].ID;
                    }

                    // Walks backwards so RemoveAt does not shift the tracks still to be visited.
                    for (int i = _tracks.Count - 1; i >= 0; i--)
                    {
                        FPoint fpoint = ((Tracks) _tracks[i])._point;
                        // The rectangle is taken before FadeTrackers and before any removal, so a
                        // removed track's area is still repainted and erased. It is one pixel
                        // larger than _size in each direction.
                        Rectangle rect = new Rectangle(fpoint.Point.X, fpoint.Point.Y,
                            ((Tracks) _tracks[i])._size + 1, ((Tracks) _tracks[i])._size + 1);

                        if (((Tracks) _tracks[i]).FadeTrackers(trackerIDs))
                        {
                            _tracks.RemoveAt(i);
                        }

                        Invalidate(rect.Zoom());
                        invalidate = true;
                    }
                }
            }
            return invalidate;
        }

        /// <summary>
        /// Checks to see if any channels have changed and repaints appropriately if so.
        /// This method invalidates the paint area. False is returned from this method if no areas are invalidated.
        /// </summary>
        /// <param name="channels">An array of boolean values indicating the state of all the channels.</param>
        private bool InvalidateHighlightedChannels(bool[] channels)
        {
            bool invalidate = false;
            // Starts all false, and only channels in a setup state can set an entry. Every other
            // channel is therefore stored as off when _channelStateOn is replaced below.
            bool[] channelState = new bool[channels.Length];

            // channels may be no longer than _channelCfg and _channelStateOn, which hold 16
            // entries.
            for (int i = 0; i < channels.Length; i++)
            {
                if (_channelCfg[i].State == Channel.ChannelState.CountSetup
                    || _channelCfg[i].State == Channel.ChannelState.NoCountSetup
                    || _channelCfg[i].State == Channel.ChannelState.ManualNoCountSetup)
                {
                    if (channels[i])
                    {
                        channelState[i] = true;
                    }

                    // Only a change against the previous state repaints the channel rectangle and
                    // updates the verify dialog.
                    if (_channelStateOn[i] != channelState[i])
                    {
                        if (_verifyChannelsDlg != null)
                        {
                            _verifyChannelsDlg.UpdateChannel(i, channelState[i]);
                        }

                        Invalidate(_channelRects[i].MultiAdjust(true, true, true));
                        invalidate = true;
                    }
                }
                else
                {
                    // Channels outside the setup states still go to the verify dialog while it is
                    // in manual mode, with no repaint.
                    if (_verifyChannelsDlg != null && _verifyChannelsDlg.ManualMode && _verifyChannelsDlg != null)
                    {
                        _verifyChannelsDlg.UpdateChannel(i, channels[i]);
                    }
                }
            }

            // Replaced only after the loop, so every comparison above uses the previous state.
            _channelStateOn = channelState;
            return invalidate;
        }

        /// <summary>
        /// Checks to see if any trackers have changed and repaints them appropriately if so.
        /// This method invalidates the paint area. False is returned from this method if no areas are invalidated.
        /// </summary>
        /// <param name="trackers">An array of trackers containing the new locations of the trackers</param>
        private bool InvalidateTrackers(Tracker[] trackers)
        {
            bool invalidate = false;
            // Old positions are repainted first, so trackers that moved or vanished are erased.
            if (_oldTrackers != null)
            {
                // Deal with trackers out of the beam
                for (int i = 0; i < _oldTrackers.Length; i++)
                {
                    if (_oldTrackers[i].Points.Length == 1)
                    {
                        // Tracker out of beam
                        FPoint pt = TransformLocation(_oldTrackers[i].Location,
                            Tracker.TRACKER_SIZE_PIXELS);
                        Invalidate(BaseGlobals.Zoom(pt.Point.X, pt.Point.Y, Tracker.TRACKER_SIZE_PIXELS + 1,
                            Tracker.TRACKER_SIZE_PIXELS + 1));
                        invalidate = true;
                    }
                    else
                    {
                        InvalidateTracker(_oldTrackers[i]);
                        invalidate = true;
                    }
                }
            }

            // Rebuilt on every call. A null trackers gives an empty array rather than null.
            _newTrackers = new Tracker[trackers != null ? trackers.Length : 0];

            if (trackers != null)
            {
                // Deal with new trackers in the beam
                for (int i = 0; i < trackers.Length; i++)
                {
                    if (trackers[i].Points.Length == 1)
                    {
                        // Tracker out of beam
                        FPoint pt = TransformLocation(trackers[i].Location, Tracker.TRACKER_SIZE_PIXELS);
                        // The stored copies are what InvalidateFadingTrackers reads the IDs from.
                        _newTrackers[i] = trackers[i].Copy();
                        Invalidate(BaseGlobals.Zoom(pt.Point.X, pt.Point.Y, Tracker.TRACKER_SIZE_PIXELS + 1,
                            Tracker.TRACKER_SIZE_PIXELS + 1));
                        invalidate = true;
                    }
                    else
                    {
                        _newTrackers[i] = trackers[i].Copy();
                        InvalidateTracker(trackers[i]);
                        invalidate = true;
                    }
                }
            }
            return invalidate;
        }

        /// <summary>
        /// Checks to see if any zones are highlighted and repaints them appropriately if so.
        /// This method invalidates the paint area. False is returned from this method if no areas are invalidated.
        /// </summary>
        /// <param name="zones">An array of boolean values indicating the state of all the zones.</param>
        private bool InvalidateHighlightedZones(bool[] zones)
        {
            bool invalidate = false;
            // Same pattern as the channels: zones in the NoCount state are stored as not
            // highlighted.
            bool[] zoneState = new bool[zones.Length];

            for (int i = 0; i < zones.Length; i++)
            {
                if (_zoneCfg[i].State != Zone.ZoneState.NoCount)
                {
                    if (zones[i])
                    {
                        zoneState[i] = true;
                    }

                    Polygon polygon = new Polygon(TransformLocation(_zoneCfg[i].Polygon));
                    polygon = new Polygon(polygon.FPoints.MultiAdjust(true, true, false));

                    if (_zoneHighlight[i] != zoneState[i])
                    {
                        // Adds a 5-pixel margin on every side. A polygon spanning 20 to 60
                        // horizontally gives x 15 and width 50.
                        Invalidate(new Rectangle((int) (polygon.Left - 5), (int) (polygon.Bottom - 5),
                            (int) (polygon.Right - polygon.Left + 10), (int) (polygon.Top - polygon.Bottom + 10)));
                        invalidate = true;
                    }
                }
            }

            // Replaced after the loop, so each comparison uses the previous highlight state.
            _zoneHighlight = zoneState;
            return invalidate;
        }

        /// <summary>
        /// Checks to see if a lane was clicked on and displays a lane options dialog.
        /// Calling this method will close the current options dialog if it in not a lane options dialog.
        /// This method also invalidates the paint area of the form.  True is returned from this method 
        /// unless a popup was just closed.
        /// </summary>
        private bool LaneClicked(FPoint pt)
        {
            // -1 means no lane was hit. It stays -1 unless the loop below finds one.
            int newLaneNumber = -1;
            LaneOptionsDlg.Mode mode = LaneOptionsDlg.Mode.beam;

            // Only tab 1 clicks inside the beam do anything. Every other click returns true with
            // no change.
            if (CurrentTab == 1 && IsPointInBeam(pt))
            {
                Lane[] lanes = _editLaneList.Lanes;
                int laneNumber = _editLaneList.SelectedLaneIndex;

                // The saved overlay takes precedence over the auto overlay. The mode records which
                // list was used, so the dialog offers the matching actions.
                if (OverlaySavedCfg)
                {
                    lanes = _savedLaneList.Lanes;
                    laneNumber = _savedLaneList.SelectedLaneIndex;
                    mode = LaneOptionsDlg.Mode.saved;
                }
                else if (OverlayAutoCfg)
                {
                    lanes = _autoLaneList.Lanes;
                    laneNumber = _autoLaneList.SelectedLaneIndex;
                    mode = LaneOptionsDlg.Mode.auto;
                }

                // The first lane that contains both the current point and the mouse-down point
                // wins, so a press and release in different lanes selects nothing. Noncount lanes
                // and states numbered 7 or higher are skipped.
                for (int i = 0; i < lanes.Length; i++)
                {
                    // Find out if our click is within 2 nodes of the lane
                    if (lanes[i].State != Lane.LaneState.Noncount
                        && (int) (lanes[i].State) < 7
                        && lanes[i].Contains(ScreenToSensor(pt))
                        && lanes[i].Contains(
                            ScreenToSensor(new FPoint(_mouseDownX, _mouseDownY))))
                    {
                        newLaneNumber = i;
                        break;
                    }
                }

                if (mode == LaneOptionsDlg.Mode.beam)
                {
                    // When no lane was hit, newLaneNumber is -1, so the index throws and the empty
                    // catch leaves mode at beam.
                    try
                    {
                        if (lanes[newLaneNumber].State != Lane.LaneState.Bidirectional)
                        {
                            if (lanes[newLaneNumber].StopbarStatus == Lane.StopbarState.Exists)
                                mode = LaneOptionsDlg.Mode
                                    .editUniDirectionalLaneStopbarDefined;
                            else
                                mode = LaneOptionsDlg.Mode.editUniDirectionalLaneStopbarNotDefined;
                        }
                        else
                        {
                            mode = LaneOptionsDlg.Mode.editBiDirectionalLane;
                        }
                    }
                    catch
                    {
                    }
                }

                // Clicking empty beam in edit mode clears the selection and repaints the lane that
                // had been selected.
                if (newLaneNumber == -1 && !OverlayAutoCfg && !OverlaySavedCfg)
                {
                    mode = LaneOptionsDlg.Mode.beam;
                    if (_editLaneList.SelectedLaneIndex >= 0)
                    {
                        // Lane has been deselected 
                        Lane lane = _editLaneList.SelectedLane;
                        _editLaneList.SelectedLaneIndex = -1;
                        InvalidateLane(lane);
                    }
                }

                // Right after a popup has closed, a click on empty beam opens nothing and returns
                // false.
                if (_popupClosed && mode == LaneOptionsDlg.Mode.beam)
                {
                    // popup was just closed
                    return false;
                }

                // && binds tighter than ||. The dialog opens for an empty-beam click, or for a
                // click on the lane that was already selected if it has not been moved. A first
                // click on a lane only selects it.
                if (mode == LaneOptionsDlg.Mode.beam || newLaneNumber == laneNumber && !_laneMoved)
                {
                    // One dialog is reused while it exists. LaneOptionsButtonClicked clears this
                    // field, so the next click builds a new one.
                    if (_laneOptionsDlg == null)
                    {
                        _laneOptionsDlg = new LaneOptionsDlg(mode);
                        _laneOptionsDlg.Width = _laneOptionsDlg.Width.Zoom();
                        _laneOptionsDlg.Height = _laneOptionsDlg.Height.Zoom();
                        _laneOptionsDlg.ButtonClicked += LaneOptionsButtonClicked;
                        CreatePopup(_laneOptionsDlg, SSMMatrixStrings.STR("Lane Popup"), false);

                        // On the full framework the popup's Closed event reports the close;
                        // otherwise the dialog's own notice does.
                        if (BaseGlobals.FullFramework)
                        {
                            BaseFormPopup.Closed += BaseFormPopupClosed;
                        }
                        else
                        {
                            _laneOptionsDlg.DlgBoxEventNotice += DlgBoxEventNotice;
                        }
                    }
                    else
                    {
                        _laneOptionsDlg.ChangeMode = mode;
                        if (BaseGlobals.FullFramework)
                        {
                            BaseFormPopup.Height = _laneOptionsDlg.Height;
                        }
                    }

                    _drawClickMark = true;
                    // Stored unscaled. With ZoomFactor 1.5 and DpiFactor 2, a click at X 300 is
                    // kept as 100.
                    _clickPoint = new Point((int) (pt.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)),
                        (int) (pt.Point.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)));
                }

                if (newLaneNumber != -1)
                {
                    if (OverlaySavedCfg)
                    {
                        if (_savedLaneList.SelectedLane != null)
                        {
                            InvalidateLane(_savedLaneList.SelectedLane);
                        }

                        _savedLaneList.SelectedLaneIndex = newLaneNumber;
                        InvalidateLane(_savedLaneList.SelectedLane);
                    }
                    else if (OverlayAutoCfg)
                    {
                        if (_autoLaneList.SelectedLane != null)
                        {
                            InvalidateLane(_autoLaneList.SelectedLane);
                        }

                        _autoLaneList.SelectedLaneIndex = newLaneNumber;
                        InvalidateLane(_autoLaneList.SelectedLane);
                    }
                    else
                    {
                        // The old lane is captured before the index changes, so both its area and
                        // the new lane's area are repainted. InvalidateLane ignores the null left
                        // when nothing was selected.
                        Lane oldLane = null;

                        if (_editLaneList.SelectedLane != null)
                        {
                            oldLane = _editLaneList.SelectedLane;
                        }

                        _editLaneList.SelectedLaneIndex = newLaneNumber;
                        InvalidateLane(oldLane);
                        InvalidateLane(_editLaneList.SelectedLane);
                    }

                    // Paints the invalidated areas now, before returning.
                    Update();
                }
            }
            return true;
        }

        /// <summary>
        /// Constrains a lane so it is within the beam area.
        /// </summary>
        private Lane ConstrainAutoLane(Lane lane)
        {
            // Changes the node array of the lane it was given and returns that same lane. It
            // returns null when fewer than two nodes can be kept, so callers must handle null.
            Node[] nodes = lane.Nodes;
            ArrayList list = new ArrayList();
            for (int i = 0; i < nodes.Length; i++)
            {
                bool inBeam = true;
                if (nodes[i].Location.X < 0.0 || nodes[i].Location.Y < 0.0)
                    inBeam = false;
                // The distance is truncated to int before the 140 test, so a node 140.9 away still
                // counts as in the beam. IsPointInBeam compares the exact distance.
                int detection = (int) Math.Sqrt(Math.Pow(nodes[i].Location.Point.X, 2.0) +
                                                Math.Pow(nodes[i].Location.Point.Y, 2.0));
                if (detection > 140 || detection < 0)
                    inBeam = false;

                if (!inBeam)
                {
                    // This node is out of the beam area, so find where the lane
                    // intersects the edge of the beam itself
                    if (i == (nodes.Length - 1))
                    {
                        // This is the last node in our lane
                        Line actualLine = new Line(nodes[i - 1].Location, nodes[i].Location);
                        FPoint[] intersections = new FPoint[0];
                        // An out-of-beam node is moved to where its segment crosses the beam
                        // polygon. The last node uses the segment from its predecessor; any other
                        // node uses the segment to its successor. A node with no crossing, or one
                        // that would land too near its neighbour, is dropped.
                        if (_beamPoly.Intersection(actualLine, ref intersections) > 0)
                        {
                            // Find the closest intersection
                            int intersection = 0;
                            if (intersections.Length > 1)
                            {
                                // Starting bound for the search. If every crossing is 280 or more
                                // from the node, index 0 is kept.
                                double closestLine = 280.0;
                                for (int k = 0; k < intersections.Length; k++)
                                {
                                    Line tempLine = new Line(nodes[i].Location, intersections[k]);
                                    if (closestLine > tempLine.Length)
                                    {
                                        closestLine = tempLine.Length;
                                        intersection = k;
                                    }
                                }
                            }

                            // Make sure the new node isn't too near the previous node
                            // before we accept this change
                            if (!NodesAreTooNear(intersections[intersection], nodes[i - 1].Location))
                            {
                                nodes[i].Location = intersections[intersection];
                                list.Add(nodes[i]);
                            }
                        }
                    }
                    else
                    {
                        // This is any node but the last node
                        Line actualLine = new Line(nodes[i].Location, nodes[i + 1].Location);
                        FPoint[] intersections = new FPoint[0];
                        if (_beamPoly.Intersection(actualLine, ref intersections) > 0)
                        {
                            // Find the closest intersection
                            int intersection = 0;
                            if (intersections.Length > 1)
                            {
                                double closestLine = 280.0;
                                for (int k = 0; k < intersections.Length; k++)
                                {
                                    Line tempLine = new Line(nodes[i].Location, intersections[k]);
                                    if (closestLine > tempLine.Length)
                                    {
                                        closestLine = tempLine.Length;
                                        intersection = k;
                                    }
                                }
                            }

                            // Make sure the new node isn't too near the next node
                            if (!NodesAreTooNear(intersections[intersection], nodes[i + 1].Location))
                            {
                                nodes[i].Location = intersections[intersection];
                                list.Add(nodes[i]);
                            }
                        }
                    }
                }
                else
                {
                    // Just add the node - it's can't hurt to over write it as it should already be there from 
                    // the previous intialization
                    list.Add(nodes[i]);
                }
            }

            if (list.Count >= 2)
            {
                // Add our nodes to the lane if our new lane is stable
                nodes = new Node[list.Count];
                for (int i = 0; i < nodes.Length; i++)
                {
                    nodes[i] = (Node) list[i];
                }

                // Apply lane changes
                lane.Nodes = nodes; // This causes the secondary lines to be recalculated

                // delete our stopbars but only if there is no stopbar polygon defined
                if (lane.StopbarPolygon.Length == 0)
                {
                    lane.StopbarStatus = Lane.StopbarState.DoesntExist;
                }
            }
            else
            {
                // if our nodecount was less than two then our node is out of 
                // the beam and it needs to be deleted so set it to null 
                lane = null;
            }
            return lane;
        }

        /// <summary>
        /// This method figures out how to change the lane after it has been moved by the mouse.
        /// It constrains the nodes to the beam, or offers to delete the lane if that is not possible.
        /// </summary>
        private void LaneMoved()
        {
            // Works on the selected lane of the edit list, so SelectedLaneIndex must be valid
            // here.
            Lane[] lanes = _editLaneList.Lanes;
            Node[] nodes = lanes[_editLaneList.SelectedLaneIndex].Nodes;

            // Find out how many will be left in the list, so we can call constrain on the nodes
            // If all of the nodes remain in the list truncate the node list.  
            ArrayList list = new ArrayList();
            for (int i = 0; i < nodes.Length; i++)
            {
                // Uses the exact-distance beam test, so unlike ConstrainAutoLane the 140 limit is
                // not truncated.
                if (!IsPointInBeam(nodes[i].Location, false))
                {
                    // This node is out of the beam area, so find where the lane
                    // intersects the edge of the beam itself
                    if (i == (nodes.Length - 1))
                    {
                        // This is the last node in our lane
                        Line actualLine = new Line(nodes[i - 1].Location, nodes[i].Location);
                        FPoint[] intersections = new FPoint[0];
                        if (_beamPoly.Intersection(actualLine, ref intersections) > 0)
                        {
                            // Find the closest intersection
                            int intersection = 0;
                            if (intersections.Length > 1)
                            {
                                double closestLine = 280.0;
                                for (int k = 0; k < intersections.Length; k++)
                                {
                                    Line tempLine = new Line(nodes[i].Location, intersections[k]);
                                    if (closestLine > tempLine.Length)
                                    {
                                        closestLine = tempLine.Length;
                                        intersection = k;
                                    }
                                }
                            }

                            // Make sure the new node isn't too near the previous node
                            // before we accept this change
                            if (!NodesAreTooNear(intersections[intersection], nodes[i - 1].Location))
                            {
                                nodes[i].Location = intersections[intersection];
                                list.Add(nodes[i]);
                            }
                        }
                    }
                    else
                    {
                        // This is any node but the last node
                        Line actualLine = new Line(nodes[i].Location, nodes[i + 1].Location);
                        FPoint[] intersections = new FPoint[0];
                        if (_beamPoly.Intersection(actualLine, ref intersections) > 0)
                        {
                            // Find the closest intersection
                            int intersection = 0;
                            if (intersections.Length > 1)
                            {
                                double closestLine = 280.0;
                                for (int k = 0; k < intersections.Length; k++)
                                {
                                    Line tempLine = new Line(nodes[i].Location, intersections[k]);
                                    if (closestLine > tempLine.Length)
                                    {
                                        closestLine = tempLine.Length;
                                        intersection = k;
                                    }
                                }
                            }

                            // Make sure the new node isn't too near the next node
                            if (!NodesAreTooNear(intersections[intersection], nodes[i + 1].Location))
                            {
                                nodes[i].Location = intersections[intersection];
                                list.Add(nodes[i]);
                            }
                        }
                    }
                }
                else
                {
                    // Just add the node - it's can't hurt to over write it as it should already be there from 
                    // the previous intialization
                    list.Add(nodes[i]);
                }
            }

            if (list.Count >= 2)
            {
                // Add our nodes to the lane if our new lane is stable
                nodes = new Node[list.Count];
                for (int i = 0; i < nodes.Length; i++)
                {
                    nodes[i] = (Node) list[i];
                }

                // Apply lane changes
                lanes[_editLaneList.SelectedLaneIndex].Nodes = nodes; // This causes the secondary lines to be recalculated

                // delete our stopbars but only if there is no stopbar polygon defined
                if (lanes[_editLaneList.SelectedLaneIndex].StopbarPolygon.Length == 0)
                {
                    lanes[_editLaneList.SelectedLaneIndex].StopbarStatus =
                        Lane.StopbarState.DoesntExist;
                }

                // Writes the changed array back through the Lanes setter.
                _editLaneList.Lanes = lanes;
            }
            else
            {
                Rectangle parentRect = new Rectangle(ActualLocation.X, ActualLocation.Y, this.Width, this.Height);
                MessageDlg message = new MessageDlg(SSMMatrixStrings.STR("A lane has been moved to an invalid location. Delete lane?"),
                    MessageDlg.ButtonTypes.YesNo, true, parentRect, 0, 190, 100) {Text = SSMMatrixStrings.STR("Invalid location!"), Icon = this.Icon};
                if (message.ShowDialog() == DialogResult.Yes)
                {
                    // the lane doesn't have enough nodes left in the beam to be a lane,
                    // so restore it and delete it
                    int currentLane = _editLaneList.SelectedLaneIndex;
                    // The index is saved before CopyList and set again after it, so DeleteLane
                    // removes the restored copy of the lane that was moved.
                    _editLaneList.CopyList(_undoLaneList);

                    _editLaneList.SelectedLaneIndex = currentLane;
                    DeleteLane();
                }
                else
                {
                    // restore original lanes
                    _editLaneList.CopyList(_undoLaneList);

                    // just in case we were able to hit undo before we reached this error
                    _undoBtn.Enabled = false;
                    // Index 2 is the inactive undo icon, the third entry of undoIcons.
                    _undoBtn.IconIndex = 2;
                }
            }

            // Repaints the whole form synchronously, whichever branch was taken.
            Refresh();
        }

        /// <summary>
        /// Adds a line to the invalid rectangle for repainting
        /// </summary>
        /// <param name="lane">The lane to invlidate</param>
        private void InvalidateLane(Lane lane)
        {
            // A null lane is ignored. LaneClicked relies on this when nothing was selected before.
            if (lane != null)
            {
                Polygon[] polygons = lane.PerimeterPolygons;
                for (int i = 0; i < polygons.Length; i++)
                {
                    Polygon basePoly = new Polygon(TransformLocation(lane.Perimeter.FPoints).MultiAdjust(true, true, false));
                    // The rectangle starts widthSize left of the perimeter and is bigSize wider,
                    // both scaled through MultiAdjust.
                    int widthSize = 10.MultiAdjust(true, true);
                    int bigSize = NON_COUNTING_ZONE_WIDTH.MultiAdjust(true, true);
                    Rectangle rect = new Rectangle((int) (basePoly.Left - widthSize),
                        (int) (basePoly.Top + widthSize), (int) (basePoly.Right - basePoly.Left + bigSize),
                        (int) (basePoly.Bottom - basePoly.Top - bigSize));
                    Invalidate(rect);
                }
            }
        }

        /// <summary>
        /// Adds a tracker to the invalid rectangle for repainting
        /// </summary>
        /// <param name="tracker">The tracker to invlidate</param>
        private void InvalidateTracker(Tracker tracker)
        {
            // Each ellipse area is padded by 4 pixels in width and height before scaling. Polygons
            // use the same margins as InvalidateLane.
            if (tracker != null)
            {
                Rectangle[] rects = tracker.PerimeterEllipses;
                Polygon[] polygons = tracker.PerimeterPolygons;
                for (int i = 0; i < rects.Length; i++)
                {
                    FPoint pt = TransformLocation(new FPoint(rects[i].X, rects[i].Y),
                        rects[i].Width + 4);
                    Rectangle rect = new Rectangle((int) pt.X, (int) pt.Y, rects[i].Width + 4,
                        rects[i].Height + 4).MultiAdjust(true, true, false);
                    Invalidate(rect);
                }

                for (int i = 0; i < polygons.Length; i++)
                {
                    Polygon basePoly =
                        new Polygon(TransformLocation(polygons[i].FPoints).MultiAdjust(true, true, false));
                    int widthSize = 10.MultiAdjust(true, true);
                    int bigSize = NON_COUNTING_ZONE_WIDTH.MultiAdjust(true, true);
                    Rectangle rect = new Rectangle((int) (basePoly.Left - widthSize),
                        (int) (basePoly.Top + widthSize), (int) (basePoly.Right - basePoly.Left + bigSize),
                        (int) (basePoly.Bottom - basePoly.Top - bigSize));
                    Invalidate(rect);
                }
            }
        }

        /// <summary>
        ///  Checks to see what button raised the event and handles it, and then closes the options dialog.
        ///  The options dialog that calls this event is the "Lane Options Display".
        /// </summary>
        private void LaneOptionsButtonClicked(object sender, int result, LaneOptionsDlg.Mode mode)
        {
            // The popup is closed and the field cleared before acting, so LaneClicked creates a
            // fresh dialog next time.
            BaseFormPopup.Close();
            _laneOptionsDlg = null;

            // result is a button index whose meaning depends on the mode. In beam mode, 0 adds a
            // lane, 1 undoes and 2 erases.
            if (mode == LaneOptionsDlg.Mode.beam)
            {
                if (result == 0)
                {
                    AddLaneClick();
                }
                else if (result == 1)
                {
                    UndoBtnClick(sender);
                }
                else if (result == 2)
                {
                    EraseBtnClick(sender);
                }
            }
            else if (mode == LaneOptionsDlg.Mode.auto)
            {
                // In the overlay modes, 0 captures the selected lane and 1 captures every lane of
                // that overlay.
                if (result == 0)
                {
                    CaptureLane(_autoLaneList.SelectedLane);
                }
                else if (result == 1)
                {
                    CaptureLanes(_autoLaneList.Lanes);
                }
            }
            else if (mode == LaneOptionsDlg.Mode.editUniDirectionalLaneStopbarNotDefined 
                || mode == LaneOptionsDlg.Mode.editUniDirectionalLaneStopbarDefined 
                || mode == LaneOptionsDlg.Mode.editBiDirectionalLane)
            {
                // In the edit modes, 0 deletes, 1 inserts a node, 2 toggles the stopbar, 3
                // reverses the lane and 4 opens phase mapping.
                if (result == 0)
                {
                    DeleteLane();
                }
                else if (result == 1)
                {
                    // Insertion is refused at six nodes, so a five-node lane can still grow to
                    // six.
                    if (_editLaneList.SelectedLane.NodeCount == 6)
                    {
                        Rectangle parentRect =
                            new Rectangle(ActualLocation.X, ActualLocation.Y, this.Width, this.Height);
                        MessageDlg message = new MessageDlg(
                            SSMMatrixStrings.STR("A lane can only have six nodes."),
                            MessageDlg.ButtonTypes.OK, true, parentRect) {Text = SSMMatrixStrings.STR("Too many nodes!"), Icon = this.Icon};
                        message.ShowDialog();
                        return;
                    }

                    InsertNode();
                }
                else if (result == 2)
                {
                    if (_editLaneList.SelectedLane.StopbarStatus == Lane.StopbarState.DoesntExist)
                    {
                        InsertStopbar();
                    }
                    else if (_editLaneList.SelectedLane.StopbarStatus == Lane.StopbarState.Exists)
                    {
                        DeleteStopbar();
                    }
                }
                else if (result == 3)
                {
                    Node[] source = _editLaneList.SelectedLaneNodes;
                    Node[] destination = new Node[source.Length];
                    // Reverses node order: nodes A, B, C become C, B, A.
                    for (int i = 0, j = source.Length - 1; i < source.Length; i++, j--)
                    {
                        destination[j] = source[i];
                    }

                    _editLaneList.SelectedLaneNodes = destination;
                    InvalidateLane(_editLaneList.SelectedLane);
                }
                else if (result == 4 && SSXDriver.CurrentSensor.Supports.PhaseMap)
                {
                    // Phase mapping opens only if the current sensor supports it. An open dialog
                    // is brought to the front rather than created twice.
                    ClosePopups(_phaseMapDlg);
                    if (_phaseMapDlg == null)
                    {
                        _phaseMapDlg = new PhaseMappingDlg(_editLaneList);
                        _phaseMapDlg.Width = _phaseMapDlg.Width.Zoom();
                        _phaseMapDlg.Height = _phaseMapDlg.Height.Zoom();
                        CreatePopup(_phaseMapDlg, SSMMatrixStrings.STR("Phase Map Settings"), false);
                        BaseFormPopup.Closed += BaseFormPopupClosed;
                        _phaseMapDlg.LaneUpdate += _phaseMapDlg_LaneUpdate;
                    }
                    else
                    {
                        BaseFormPopup.BringToFront();
                    }
                }
            }
            else if (mode == LaneOptionsDlg.Mode.saved)
            {
                if (result == 0)
                {
                    CaptureLane(_savedLaneList.SelectedLane);
                }
                else if (result == 1)
                {
                    CaptureLanes(_savedLaneList.Lanes);
                }
            }
        }

        /// <summary>
        /// This function pops up the zone Template dialog
        /// </summary>
        private void ZoneTemplatePopup(List<ZoneInfo> list, FileNameItem filename)
        {
            ClosePopups(_zoneTemplateDlg);

            // An open template dialog is brought to the front rather than recreated.
            if (_zoneTemplateDlg == null)
            {
                // Without a zone list, the dialog gets only the file name.
                if (list == null)
                {
                    _zoneTemplateDlg = new ZoneTemplateDlg(filename);
                }
                else
                {
                    BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
                    string templateName = registry.GetString(
                        0x80000001,
                        SSXDriver.RegistryBaseKeyName + "Setup", "DefaultTemplateName");
                    registry.GetString(
                        0x80000001,
                        SSXDriver.RegistryBaseKeyName + "Setup", "DefaultTemplateLocation");
                    bool defaultFile = false;
                    // The file counts as the default when its name equals the name stored under
                    // DefaultTemplateName. filename must not be null on this path.
                    if (templateName == filename.Text)
                    {
                        defaultFile = true;
                    }

                    _zoneTemplateDlg = new ZoneTemplateDlg(filename, list, defaultFile);
                }

                _zoneTemplateDlg.Width = _zoneTemplateDlg.Width.Zoom();
                _zoneTemplateDlg.Height = _zoneTemplateDlg.Height.Zoom();
                _zoneTemplateDlg.ParentForm = this;
                _zoneTemplateDlg.EventNotice += ZoneTemplateEventNotice;
                _zoneTemplateDlg.ApplyFilename += _autoZonesDlg_ApplyZone;

                CreatePopup(_zoneTemplateDlg, SSMMatrixStrings.STR("Zone Template Dialog"), false);
                BaseFormPopup.Closed += BaseFormPopupClosed;
            }
            else
            {
                BaseFormPopup.BringToFront();
            }
        }

        private void ZoneTemplateEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
        {
            
        }

        /// <summary>
        /// This function is used to update the UI and internal clients for the settings after the list has been changed.  
        /// Specifically since we aren't saving our settings out until the setup form is escaped, anything that degenerates out of the UI 
        /// in relation to the lanelist settings has to be automatically updated in this function.
        /// </summary>
        /// <param name="list">A new LaneList object that the phase mapping dlg box sends over</param>
        private void _phaseMapDlg_LaneUpdate(LaneList list)
        {
            // Replaces the reference with the dialog's list. The whole form is repainted because
            // any lane may have changed.
            _editLaneList = list;
            Invalidate();
        }

        /// <summary>
        /// Event handler for the mouse down timer.  Counts the ticks while the mouse is held down, redraws the rings
        /// on the rings tab, and after a few ticks repaints the form and stops the timer.
        /// </summary>
        private void MouseDownTimerTick(object sender, EventArgs e)
        {
            _timerTicks++;
            // After the first tick the timer always runs at 100 ms.
            _mouseDownTimer.Interval = 100;

            if (_currentTab == 3)
            {
                DrawRings(_mouseDownX, _mouseDownY, false);
            }

            // On the fourth tick the count passes 3 and is set to -2, so the check below fires in
            // the same call. The timer stops, the count returns to 0 and the tab action runs once
            // per press.
            if (_timerTicks > 3)
            {
                _timerTicks = -2;
                Invalidate();
            }

            if (_timerTicks < 0)
            {
                _timerTicks = 0;
                _mouseDownTimer.Enabled = false;
                // On tab 3 the channel dialog opens only if an LED was under the press. On tab 1,
                // dragging is allowed only after this hold.
                if (_currentTab == 3 && _channelLedClick > -1)
                    ShowChannelPropsDlg();
                if (_currentTab == 1)
                    _dragAllowed = true;
            }
        }

        /// <summary>
        /// Sets a variable to cause the sensor to move and re-paints the form.
        /// </summary>
        private void MoveSensorBtnClick(object sender)
        {
            // Clears press and move state so no stale selection, drag or click mark carries over
            // to the new sensor position.
            _regionRect = new Rectangle(0, 0, 0, 0);
            _mouseDownX = _mouseDownY = _mouseMoveX = _mouseMoveY = -1;
            _drawClickMark = false;
            SensorLocation++;

            // Only clear our trackers when sensor changes. Allows the sensor to be moved repeatedly
            // without clearing the tracks.
            _tracks.Clear();

            if (_nodeOptionsDlg != null)
            {
                // Reads the field after the SensorLocation increment, so the dialog gets the new
                // location.
                _nodeOptionsDlg.ChangeLocation = _sensorLocation;
            }

            Refresh();
        }

        /// <summary>
        /// Checks to see if one of the 3 flags is clicked. Red, blue, or measurement.
        /// </summary>
        /// <param name="pt">The location to check on.</param>
        private int FlagClick(Point pt)
        {
            // Returns -1 when nothing is hit, 0 for the red flag, 1 for the blue flag, and 2 and
            // up for measurement flags. _flagClick holds the same value.
            _flagClick = -1;
            if (CurrentTab == 2)
            {
                for (int i = 0; i < _zoneCfg.Length; i++)
                {
                    // Red and blue flags count only for the selected zone, and only if it is not
                    // NoCount. Red is tested first, so red wins where the two rectangles overlap.
                    if (_zoneCfg[i].State != Zone.ZoneState.NoCount && ZoneNumber == i)
                    {
                        if (_redFlagRect.Contains(pt))
                        {
                            _flagClick = 0;
                            // Any flag hit clears the selected zone point.
                            _zonePoint = -1;
                            return _flagClick;
                        }
                        else if (_blueFlagRect.Contains(pt))
                        {
                            _flagClick = 1;
                            _zonePoint = -1;
                            return _flagClick;
                        }
                    }
                }

                for (int i = 0; i < _measurementFlagRect.Length; i++)
                {
                    // Measurement rectangles are scaled at test time; the red and blue rectangles
                    // are tested as stored.
                    if (_measurementFlagRect[i].MultiAdjust(true, true, true).Contains(pt))
                    {
                        // With the two measurement flags set up in the constructor, the codes are
                        // 2 and 3.
                        _flagClick = 2 + i; // starts at index 2;
                        _zonePoint = -1;
                        return _flagClick;
                    }
                }
            }
            return _flagClick;
        }

        #endregion
    }
}
