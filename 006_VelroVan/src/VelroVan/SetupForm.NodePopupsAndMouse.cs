/*
 * Handles mouse editing on the sensor setup form. A left click is tested against the selected
 * lane's nodes and stop bar, then lane arrows, LEDs, flags, rulers and zones, and a drag moves
 * whatever was picked. NodeClick stores the pick in the edit lane list and a click offset in
 * _nodeMouseOffset, which OnMouseMove applies so the dragged item keeps its grip point. Node and
 * stop bar moves go through NodeOptionsDlgLocationChange, which copies the edit list into the undo
 * list only while _undoFlag is false. NodePopup and StopbarPopup create or refresh one shared
 * NodeOptionsDlg when no drag happened, and OnClosing restores the heartbeat settings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SSMCommon;
using TelreRio;
using SSMXProtocol;
using LorvoRa;


namespace VelroVan
{
	public partial class SetupForm : BaseForm
	{
		#region Lane Setup
		// returns the clicked node index and -1 if no node was clicked
		private int NodeClick(Point pt)
		{
			// Starts at -1 (nothing hit) and stays there off tab 1 or while an overlay config is
			// shown, so the block at the end also clears any selection in those cases.
			int i = -1;
			if ((CurrentTab == 1) && (OverlayAutoCfg == false) && (OverlaySavedCfg == false))
			// If in Overlay mode return -1
			{
				Lane sel = this._editLaneList.SelectedLane;
				if (sel != null)
				{
					// Node hit testing runs in sensor coordinates, so the screen click is
					// converted first.
					FPoint pS = ScreenToSensor(new FPoint(pt.X, pt.Y));
					Node[] nodes = sel.Nodes;
					Polygon sbRect = new Polygon(sel.StopbarPolygon);
					// The stop bar handle is a 15x15 screen rectangle at the transformed stop bar
					// location, tested apart from the stop bar polygon.
					FPoint sbPointT = TransformLocation(sel.StopbarLocation, 15);
					Rectangle sbHandle = new Rectangle(sbPointT.Point.X, sbPointT.Point.Y, 15, 15);
					int curr = this._editLaneList.SelectedNodeIndex;
					// The first node that contains the point wins, so when nodes overlap the lower
					// index is picked.
					for (int n = 0; n < nodes.Length; n++)
					{
						if (nodes[n].Contains(pS))
						{
							i = n;
							break;
						}
					}
					// if there is a sb polygon and the stopbar is selected and you either clicked 
					// on the sb handle or you inside the sb polygon return 7 (sb ID)
					if ((curr == i || i < 0) && sel.StopbarStatus == Lane.StopbarState.Displayed && sbRect != null && sbRect.FPoints != null && sbRect.FPoints.Length > 0)
					{
							// The handle is tested in screen coordinates and the polygon in sensor
							// coordinates. The stop bar wins only if the hit node is already
							// selected or no node was hit, so clicking a different node inside the
							// stop bar still picks that node.
							if (sbHandle.Contains(TransformLocation(pS).Point) || sbRect.Contains(pS))
								i = 7; // Stop Bar
					}
					// Found a node.  Set up for possible drag operation.
					// Set the mouse down timer to wait for mouse up.
					if (i >= 0)
					{
						this._mouseDownTimer.Enabled = true;
						// Before the selection changes, the old highlight (the node marker or the
						// stop bar bounds) is invalidated so it repaints unhighlighted.
						int index = this._editLaneList.SelectedNodeIndex;
						FPoint pO = new FPoint();
						if (index >= 0)
						{
							pO = TransformLocation(nodes[index].Location, 8);
							Invalidate(BaseGlobals.MultiAdjust(new Rectangle(pO.Point.X, pO.Point.Y, 10, 10),true,true,false));
						}
						else if (this._editLaneList.StopbarSelected)
						{
							this._editLaneList.StopbarSelected = false;
							sbRect = new Polygon(TransformLocation(sbRect.FPoints));
							// The rectangle uses Bottom as its Y and Top minus Bottom as its
							// height, so Polygon.Top is the larger screen coordinate here.
							Invalidate(BaseGlobals.MultiAdjust(new Rectangle((int)sbRect.Left, (int)sbRect.Bottom, (int)(sbRect.Right - sbRect.Left), (int)(sbRect.Top - sbRect.Bottom)),true,true,false));
						}
						// Index 7 stands for the stop bar, so the i < 7 test below separates node
						// picks from stop bar picks.
						this._editLaneList.SelectedNodeIndex = i;
						if (i < 7) // Not StopBar
						{

							//point must be moved relative to where the mouse was clicked atleast for nodes
							//otherwise the node jumps to position of the node and then drags
							FPoint mclickOffSet = TransformLocationToSensor(new FPoint(pt.X, pt.Y));
							// Offset is node minus click, in sensor units. Example: node (20,30),
							// click maps to (19,28), offset (1,2); OnMouseMove adds it back to the
							// pointer.
							_nodeMouseOffset.X = nodes[i].Location.X - mclickOffSet.X;
							_nodeMouseOffset.Y = nodes[i].Location.Y - mclickOffSet.Y;

							pO = TransformLocation(nodes[i].Location, 8);
							Invalidate(BaseGlobals.MultiAdjust(new Rectangle(pO.Point.X, pO.Point.Y, 10, 10),true,true,false));
						}
						else  // Is StopBar
						{
							//point must be moved relative to where the mouse was clicked atleast for nodes
							//otherwise the node jumps to position of the node and then drags
							FPoint moffsetSB = TransformLocationToSensor(new FPoint(pt.X, pt.Y));
							// For the stop bar the sign is reversed (click minus stop bar), and
							// OnMouseMove subtracts it. Example: click (21,30), stop bar (20,30),
							// offset (1,0); a drag to (25,30) moves the stop bar to (24,30).
							_nodeMouseOffset.X = moffsetSB.X - this._editLaneList.SelectedLane.StopbarLocation.FX;
							_nodeMouseOffset.Y = moffsetSB.Y - this._editLaneList.SelectedLane.StopbarLocation.FY;
							
							this._editLaneList.StopbarSelected = true;
							sbRect = new Polygon(TransformLocation(sbRect.FPoints));
							Invalidate(BaseGlobals.MultiAdjust(new Rectangle((int)sbRect.Left, (int)sbRect.Bottom, (int)(sbRect.Right - sbRect.Left), (int)(sbRect.Top - sbRect.Bottom)),true,true,false));
						}
						// Paints the invalidated marker areas at once rather than waiting for the
						// message queue.
						Update();
					}
				}
			}
			// Any miss, including the early overlay or tab case, leaves neither a node nor the
			// stop bar selected.
			if (i < 0)
			{
				this._editLaneList.SelectedNodeIndex = -1;
				this._editLaneList.StopbarSelected = false;
			}
			return i;
		}

		/// <summary>
		/// From sides 0 and 1 the shorter is taken, and from sides 2 and 3 the shorter. Each is
		/// lengthened by value at both ends by asking for a point at Length + value along it and
		/// then along its reverse, and the four points form the new polygon. poly must have at
		/// least four sides.
		/// </summary>
		private Polygon InflateStopbar(Polygon poly, double value)
		{
			FPoint[] points = new FPoint[4];
			Line[] lines = poly.Sides;
			Line line1 = lines[0];
			Line line2 = lines[2];
			if (lines[1].Length < line1.Length)
				line1 = lines[1];
			if (lines[3].Length < line2.Length)
				line2 = lines[3];
			FPoint point1 = line1.FindPointOnLine(line1.Length + value);
			line1 = new Line(line1.PointB,line1.PointA);
			FPoint point2 = line1.FindPointOnLine(line1.Length + value);
			FPoint point3 = line2.FindPointOnLine(line2.Length + value);
			line2 = new Line(line2.PointB, line2.PointA);
			FPoint point4 = line2.FindPointOnLine(line2.Length + value);
			points[0] = point2;
			points[1] = point1;
			points[2] = point3;
			points[3] = point4;
			return new Polygon(points);
		}

		#endregion

		/// <summary>
		/// Dialog callback: closes popups and drops the dialog reference so the next popup builds a
		/// fresh one, then records undo state before the delete.
		/// </summary>
		private void NodeOptionsDlgDeleteNode(double x, double y, int width)
		{
			ClosePopups(null);
			this._nodeOptionsDlg = null;
			this._undoLaneList.CopyList(this._editLaneList);
			this._undoBtn.Enabled = true;
			this._undoBtn.IconIndex = 0;
			// The lane is copied before deleting so InvalidateLane repaints the area the removed
			// node or stop bar covered.
			Lane tempLane = this._editLaneList.SelectedLane.Copy();
			if (this._editLaneList.StopbarSelected)
				this._editLaneList.DeleteStopbar();
			else
				this._editLaneList.DeleteSelectedNode();
			InvalidateLane(tempLane);
		}
		
		/// <summary>
		/// Called both by the options dialog and by node drags in OnMouseDown's follow-up moves.
		/// For the stop bar, x is the distance along the lane.
		/// </summary>
		private void NodeOptionsDlgLocationChange(double x, double y, int width)
		{
			if (this._editLaneList.SelectedLane != null)
			{
				//dont look at which node is selected,Look at which was moved
				if (this._editLaneList.StopbarSelected)
				{
					// The undo snapshot is taken only while _undoFlag is false, so a run of
					// changes records the state before the first one.
					if (!this._undoFlag) 
					{
						this._undoFlag = true;
						this._undoLaneList.CopyList(this._editLaneList);
						this._undoBtn.Enabled = true;
						this._undoBtn.IconIndex = 0;
					}
					_editLaneList.StopbarDistance = (double)x;
					InvalidateLane(this._editLaneList.SelectedLane);
				}
				else
				{
					Node[] nodeList = this._editLaneList.SelectedLaneNodes;
					// Distance from the sensor origin. A location is accepted only with x and y
					// not negative, within 140 units and not too near another node. Example:
					// (84,112) gives 140 and is accepted; (100,100) gives about 141.4 and is
					// rejected.
					double dist = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
					if (x >= 0 && y >= 0 && dist <= 140.0 && dist >= 0.0 && !IsTooNearToNodes(new FPoint(x, y), false))
					{
						if (!this._undoFlag) 
						{
							this._undoFlag = true;
							this._undoLaneList.CopyList(this._editLaneList);
							this._undoBtn.Enabled = true;
							this._undoBtn.IconIndex = 0;
						}
						// The node array is edited and then assigned back through
						// SelectedLaneNodes, with the lane invalidated on both sides of that
						// assignment.
						nodeList[this._editLaneList.SelectedNodeIndex].Location = new FPoint(x, y);
						nodeList[this._editLaneList.SelectedNodeIndex].Width = (float)width;
						InvalidateLane(this._editLaneList.SelectedLane);
						this._editLaneList.SelectedLaneNodes = nodeList;
						InvalidateLane(this._editLaneList.SelectedLane);
					}
					//value was out of range so change radio input back to previous
					else
					{
						// A rejected location still applies a width change. With no width change,
						// the dialog's point is set back to the node's current location.
						if (width != nodeList[this._editLaneList.SelectedNodeIndex].Width)
						{
							if (!this._undoFlag) 
							{
								this._undoFlag = true;
								this._undoLaneList.CopyList(this._editLaneList);
								this._undoBtn.Enabled = true;
								this._undoBtn.IconIndex = 0;
							}
							nodeList[this._editLaneList.SelectedNodeIndex].Width = (float)width;
							InvalidateLane(this._editLaneList.SelectedLane);
							this._editLaneList.SelectedLaneNodes = nodeList;
							InvalidateLane(this._editLaneList.SelectedLane);
						}
						else if (this._nodeOptionsDlg != null)
						{
							this._nodeOptionsDlg.NodePoint = nodeList[this._editLaneList.SelectedNodeIndex].Location.Point;
						}
					}
				}
				// Paints the invalidated lane areas now.
				Update();
			}
		}

		#region Popup Forms


		private void NodePopup(int mode)
		{
			// Node popups are not shown on tabs 2 and 3.
			if ((CurrentTab == 2) || (CurrentTab == 3))
				return;
				
			if (!this._nodeMoved && this._editLaneList.SelectedNodeIndex >= 0)
			{
				Node[] nodes = this._editLaneList.SelectedLaneNodes;
				Node nodeToEdit = nodes[this._editLaneList.SelectedNodeIndex];
				if (this._nodeOptionsDlg == null)
				{
					bool boolDeletable = false;
					// Deleting is offered only with more than two nodes, so a lane keeps at least
					// two.
					if (nodes.Length > 2)
						boolDeletable = true;
					this._nodeOptionsDlg = new NodeOptionsDlg(mode, nodeToEdit.Location.Point, nodeToEdit.Width, boolDeletable, this._sensorLocation);
					// The dialog is scaled with BaseGlobals.Zoom before it is placed in the popup.
					this._nodeOptionsDlg.Width = BaseGlobals.Zoom(this._nodeOptionsDlg.Width);
					this._nodeOptionsDlg.Height = BaseGlobals.Zoom(this._nodeOptionsDlg.Height);
					this._nodeOptionsDlg.DeleteNode += new NodeOptionsDlg.NodeChangedEvent(this.NodeOptionsDlgDeleteNode);
					this._nodeOptionsDlg.LocationChange += new NodeOptionsDlg.NodeChangedEvent(this.NodeOptionsDlgLocationChange);
					this.CreatePopup(this._nodeOptionsDlg, SSMMatrixStrings.STR("Node Popup"), false);
					this.Refresh();
					// On the full framework the popup form's Closed event is watched; otherwise
					// the dialog's own notice event is used.
					if (BaseGlobals.FullFramework)
						this.BaseFormPopup.Closed += new EventHandler(BaseFormPopupClosed);
					else
						this._nodeOptionsDlg.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);
				}
				else if (this._nodeOptionsDlg != null)
				{
					// An open dialog is reused and refreshed with the newly selected node, and on
					// the full framework the popup is resized to fit it.
					this._nodeOptionsDlg.NodeWidth = (float)nodeToEdit.Width;
					this._nodeOptionsDlg.NodePoint = nodeToEdit.Location.Point;
					this._nodeOptionsDlg.ChangeMode = mode;
					if (BaseGlobals.FullFramework)
						this.BaseFormPopup.Height = this._nodeOptionsDlg.Height;
				}
			}
			else if (this._nodeMoved)
			{
				Node[] nodes = this._editLaneList.SelectedLaneNodes;
				// After a node drag, the straight line from first to last node is compared with
				// the stop bar distance. Example: nodes (0,0) to (30,40) give 50, so a stop bar at
				// 60 is removed.
				Line line = new Line(nodes[0].Location, nodes[nodes.Length-1].Location);
				if (line.Length < this._editLaneList.StopbarDistance)
					this._editLaneList.RemoveStopbar();
			}
			// Cleared so the next click starts without a pending move.
			this._nodeMoved = false;
		}
		
		private void StopbarPopup(int mode)
		{
			if(!this._sbMoved && this._editLaneList.StopbarSelected)
			{
				Lane lane = this._editLaneList.SelectedLane;
				if (this._nodeOptionsDlg == null)
				{
					// The stop bar reuses the node dialog, passing its distance as the point's X
					// with width 0, and deleting is always allowed.
					this._nodeOptionsDlg = new NodeOptionsDlg(mode, new System.Drawing.Point((int)lane.StopbarDistance, 0), 0, true, this._sensorLocation);
					this._nodeOptionsDlg.Width = BaseGlobals.Zoom(this._nodeOptionsDlg.Width);
					this._nodeOptionsDlg.Height = BaseGlobals.Zoom(this._nodeOptionsDlg.Height);
					this._nodeOptionsDlg.MinStopbar = 0;
					Node[] nodes = this._editLaneList.SelectedLane.Nodes;
					double length = 0;
					// The maximum is the length of the path through the nodes. Example: (0,0),
					// (30,40), (30,100) give 50 + 60 = 110.
					for (int i = 0; i < nodes.Length - 1; i++)
					{
						Line line = new Line(nodes[i].Location, nodes[i + 1].Location);
						length += line.Length;
					}
					this._nodeOptionsDlg.MaxStopbar = (int)length;
					this._nodeOptionsDlg.DeleteNode += new NodeOptionsDlg.NodeChangedEvent(this.NodeOptionsDlgDeleteNode);
					this._nodeOptionsDlg.LocationChange += new NodeOptionsDlg.NodeChangedEvent(this.NodeOptionsDlgLocationChange);
					this.CreatePopup(this._nodeOptionsDlg, SSMMatrixStrings.STR("Stopbar Popup"), false);
					if (BaseGlobals.FullFramework)
						this.BaseFormPopup.Closed += new EventHandler(BaseFormPopupClosed);
					else
						this._nodeOptionsDlg.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);
				}
				else if (this._nodeOptionsDlg != null)
				{
					// A reused dialog only needs its distance and mode refreshed.
					this._nodeOptionsDlg.StopbarDistance = (int)lane.StopbarDistance;
					this._nodeOptionsDlg.ChangeMode = mode;
					if (BaseGlobals.FullFramework)
						this.BaseFormPopup.Height = this._nodeOptionsDlg.Height;
				}
			}
			// Cleared so a later click without a drag can open the popup.
			this._sbMoved = false;
		}

		#endregion
		
		#region Base Form overrides
		
		protected override void OnClosing(CancelEventArgs e)
		{
			bool closeForm = true;
			// The threshold zoom popup is closed before saving so it does not outlive the form.
			if (this._thresholdZoomDlg != null)
			{
				this._thresholdPopupForm.Close();
				this._thresholdZoomDlg = null;
				this._thresholdPopupForm = null;
			}

			if (this._saveOnClose)
			{
				// SaveOnTabChange decides whether closing goes ahead; false cancels it below.
				closeForm = SaveOnTabChange();
			}

			if (closeForm)
			{
				base.OnClosing(e);
				// Heartbeat suspension is lifted only when the form really closes.
				SSXDriver.SuspendHeartbeat = false;
				SSXDriver.HeartbeatInterval = this._prevHeartbeatInterval;
            }
			else
			// Must have been a save error.  Don't leave sensor setup.
				e.Cancel = true;
            // The heartbeat interval is restored and the setup flag cleared on both branches.
            SSXDriver.HeartbeatInterval = this._prevHeartbeatInterval;
            SSXDriver._sensorSetupActive = false;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{

				// An overlapped lane highlight is cleared on any left click and repainted right
				// away.
				if(this._editLaneList.ResetOverlappedLaneFlag())
					this.Refresh();
				this._timerTicks = 0;
				this._laneMoved = false;
				this._popupClosed = this.ClosePopups(null);
				this._zoomedRegion = false;
				// The old click mark is erased with a 13-pixel square starting 6 pixels up and
				// left of the old press, so it covers the press point plus or minus 6.
				int sizeofdot = BaseGlobals.MultiAdjust(6, true, true);		// These are circles in the middle of the cursor
				int dotSize = BaseGlobals.MultiAdjust(13, true, true);
				if (this._regionRect != null)
				{
					Refresh();
					_regionRect = new Rectangle(0, 0, 0, 0);
				}
				
				if (this._drawClickMark == true)
				{
					this._drawClickMark = false;
					Invalidate(new Rectangle(this._mouseDownX - sizeofdot, this._mouseDownY - sizeofdot, dotSize, dotSize));
					Update();
				}
				// Press and move positions start equal; OnMouseMove compares against the press to
				// tell a real drag from a click.
				this._mouseDownX = this._mouseMoveX = e.X;
				this._mouseDownY = this._mouseMoveY = e.Y;

				Point pt = new Point(e.X, e.Y);
				if (!TabClicked(pt))
				{
					// On tabs 1 and 3 with the threshold overlay on, a click in the beam places a
					// click mark and starts region selection instead of node picking.
					bool isinBeam = IsPointInBeamP(new FPoint(pt.X, pt.Y));
					if ((CurrentTab == 1 || CurrentTab == 3) && 
						this._overlayThreshold && isinBeam)
					{
						this._drawClickMark = true;
						Invalidate(new Rectangle(this._mouseDownX - sizeofdot, this._mouseDownY - sizeofdot, dotSize, dotSize));
						Update();
					}
                    else if (NodeClick(pt) < 0 && !ChangeDirection(new FPoint(pt.X, pt.Y)))
                    {
                        // Each later test runs only when every earlier one missed: node or stop
                        // bar, direction change, selected lane, LED, flag, approach, ruler, zone,
                        // track button. On tab 1, a click outside the beam and both overlay
                        // rectangles then deselects the lane. Clicking the selected lane instead
                        // starts the mouse down timer.
                        if (!this.SelectedLaneClicked(pt))
                        {
						// LED clicks can happen across all tabs
						if (!this.ChannelLedClick(pt))
						{
                            //looking to see if we hit an arrow
                            if(FlagClick(pt) < 0)
                            if (!this.ShowApproachClick(pt))
                            if (!this.RulerClick(pt))
                            if (!this.ZoneClick(pt) && !TrackBtnClick(pt))
                            if (this.CurrentTab == 1 && !isinBeam)
                            {
                                // Clicks on the saved or auto overlay rectangles keep the lane
                                // selection.
                                if (!_savedOverlayRect.Contains(pt) && !_autoOverlayRect.Contains(pt))
                                    this._editLaneList.SelectedLaneIndex = -1;
                                this.Refresh();
                            }
						}
                        }
                        else
                        //looking to open stopbarpopup
                            this._mouseDownTimer.Enabled = true;
                    }
                }
            }
			else if (e.Button == MouseButtons.Right)
			{
				// The context menu is only shown on the full framework, attached just long enough
				// to show it at the click point.
				if (BaseGlobals.FullFramework)
				{
					Point p = new Point(e.X, e.Y);
					_backgroundCMenu.Checked = _overlayBlindSpots;
					this.ContextMenu = this._contextMenu;
					this.ContextMenu.Show(this, p);
					this.ContextMenu = null;
				}
			}
			// Popups are brought forward after the base handler so the click does not leave them
			// behind the form.
			base.OnMouseDown(e);
			this.BringPopupsToFront();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			int yAxis = e.Y;
			if (e.Button == MouseButtons.Left)
			{
				FPoint pt = new FPoint(e.X, e.Y);
				this._mouseMoveX = e.X;
				this._mouseMoveY = e.Y;

                if (CurrentTab == 1 || CurrentTab == 3)
                {
                    // The selection rectangle is built from the press and current points whatever
                    // the drag direction. Example: press (100,80), pointer (60,120) gives X 60,
                    // width 40, Y 80, height 40.
                    if (this._overlayThreshold && this._drawClickMark == true)
                    {
                        //These are the points that we can recreate beampolygon
                        var pt1 = new FPoint(_mouseDownX, _mouseDownY);
                       
                        // The rectangle is only updated while the press point lies in the beam.
                        if (IsPointInBeamP(pt1))
                        {
                            var x1 = e.X;
                            var x2 = e.Y;

                            //extend the width and height of dragging from current point extention to left or bottom
                            var width = (_mouseDownX - e.X);
                            var  height = (_mouseDownY - e.Y);
                            if (_mouseDownX < e.X)
                            {
                                x1 = _mouseDownX;
                                width = (e.X - _mouseDownX);
                            }
                            if (_mouseDownY < e.Y)
                            {
                                x2 = _mouseDownY;
                                height = (e.Y - _mouseDownY);
                            }
                            //calculate rectangle
                            _regionRect = new Rectangle(x1, x2, width, height);

                        }

                        Refresh();

                    }
                }

                #region StopBarStuff

                // Stop bar drag runs only with no overlay, the stop bar selected and dragging
                // allowed.
                if (this.OverlayAutoCfg == false && this.OverlaySavedCfg == false && 
					!this._overlayThreshold
					&& this._editLaneList.StopbarSelected == true 
					&& this._dragAllowed == true)
				{
					
					//Converts from screen points to sensor points
					pt = TransformLocationToSensor(pt);

                    //copy the list so it can be undone
                    LaneList tempLaneList = new LaneList(this._editLaneList.Lanes, LaneList.ListType.working);
                    // A copy is taken before the move so the undo list can receive the state from
                    // before the first move.
                    tempLaneList.CopyList(this._editLaneList);

                    // Removes the offset NodeClick stored, so the stop bar keeps its place
                    // relative to the cursor.
                    pt.X -= this._nodeMouseOffset.X;
                    pt.Y -= this._nodeMouseOffset.Y;


                    FPoint preMove = this._editLaneList.SelectedLane.StopbarLocation;
                    //make sure the point has actually moved before moving and making the undo active
					if ((preMove.FX != pt.X || preMove.FY !=pt.Y) && 
						this._editLaneList.MoveStopbar(pt) == true)
					{
                        // Undo is armed from the pre-move copy only on the first accepted move.
                        if (!this._undoFlag)
                        {
                            this._undoBtn.Enabled = true;
                            this._undoBtn.IconIndex = 0;
                            this._undoFlag = true;
                            this._undoLaneList.CopyList(tempLaneList);
                        }
                        InvalidateLane(this._editLaneList.SelectedLane);
						// _sbMoved is set only if the pointer has left the press point, which
						// keeps StopbarPopup from opening after a real drag.
						if (this._mouseDownX != e.X || this._mouseDownY != e.Y)
							this._sbMoved = true;
						
                        Update();
					}
				}
				#endregion
				#region Node Moving
				else if (this.OverlayAutoCfg == false && this.OverlaySavedCfg == false && 
					!this._overlayThreshold
					&& this._editLaneList.SelectedNodeIndex >= 0 
					&& this._dragAllowed == true )
				{
					
					// Node drag: the selected node's width is passed on unchanged while its
					// location follows the pointer.
					Node node = this._editLaneList.SelectedLane.Nodes[this._editLaneList.SelectedNodeIndex];
                    
					// Check if this is the same as any other node and exit if it is.
					if (!this.IsTooNearToNodes(pt))
					{
						if (!IsPointInBeam(pt))
						{
							// Outside the beam the pointer is pulled back by PointDraggedOutofBeam
							// and used without the click offset; inside the beam the offset is
							// added back.
							FPoint newPt = this.PointDraggedOutofBeam(pt);
							this.NodeOptionsDlgLocationChange(newPt.X, newPt.Y, (int)node.Width);
						}
						else
						{
							pt = TransformLocationToSensor(pt);
							this.NodeOptionsDlgLocationChange((pt.X+this._nodeMouseOffset.X), (pt.Y + this._nodeMouseOffset.Y), (int)node.Width);
						}
					}
					// Marks a real drag so NodePopup checks the stop bar distance instead of
					// opening.
					if (this._mouseDownX != e.X || this._mouseDownY != e.Y)
						this._nodeMoved = true;
					
				}
				#endregion
				#region Zone Moving
				else
				{
					int widthOfRegionRect = BaseGlobals.MultiAdjust(30,true,true);
					int lengthOfRegionRect = BaseGlobals.MultiAdjust(50,true,true);
					// Only tab 2 (zones) has drag behaviour here.
					switch (CurrentTab)
					{
						case 2:
							// A zone corner is being dragged. The move is accepted only inside the
							// beam and when the corner does not overlap the zone's other corners.
							if(this._zonePoint >= 0)
							{   
                                _zonePointDrag = true;
								Point[] points = this._zoneBounds[this.ZoneNumber].Points;
                                Point[] oldpoints2 = _zoneBounds[ZoneNumber].Points;
                                Point originalpoint = points[this._zonePoint];
                                
								if (IsPointInBeamP(pt) && !ZoneNodesOverlap(this._zoneBounds[ZoneNumber].FPoints, this._zonePoint, pt))
								{
                                    //old polygon
                                    Polygon oldpolygon = new Polygon(_zoneBounds[ZoneNumber].FPoints);
									// Counting zones move their corner in sensor coordinates
									// through SmallZones and rebuild the screen bounds from the
									// config; other zones set the screen corner directly.
									if (this._zoneCfg[this.ZoneNumber].IsCounting)
									{
										pt = TransformLocationToSensor(new FPoint(e.X, e.Y));
                                        SmallZones.MoveZoneNode(_zonePoint, _zoneCfg[ZoneNumber], pt, _smallZoneNodes[ZoneNumber]);
										Polygon poly = new Polygon(TransformLocation(this._zoneCfg[this.ZoneNumber].Polygon));
										poly = new Polygon(BaseGlobals.MultiAdjust(poly.FPoints,true,true,false));
										this._zoneBounds[this.ZoneNumber] = poly;
									}
									else
									{
										points[this._zonePoint] = new Point(e.X, e.Y);
										this._zoneBounds[this.ZoneNumber].Points = points;
                                      
									}
                                    //main polygon the one we are operating on
									Polygon zoneRect = this._zoneBounds[this._zoneNumber];
									// Bounding rectangle of the updated zone, used by
									// UpdateSelZone.
									this._newLocation = new Rectangle((int)zoneRect.Left, (int)zoneRect.Bottom, (int)(zoneRect.Right - zoneRect.Left), (int)(zoneRect.Top - zoneRect.Bottom));
									UpdateSelZone();
								}
							}
							// _flagClick picks the dragged item: 0 is measurement point 1, kept in
							// the beam; 1 is point 2, kept in the zone; 2 and 3 are the two flag
							// rectangles.
							if (this._flagClick == 0)
							{
								if (!IsPointInBeamP(pt))
								{
									pt = this.PointDraggedOutofBeam(pt);
								}
								else
								{
									pt = TransformLocationToSensor(pt);
								}
								this._zoneCfg[this.ZoneNumber].MeasurementPoint1 = pt;
								this.Refresh();
							}
							else if (this._flagClick == 1)
							{
								if (!IsPointInZone(pt))
								{
									pt = this.PointDraggedOutofZone(pt);
								}
								else
								{
									pt = TransformLocationToSensor(pt);
								}
								Polygon zonePoly = new Polygon(ScreenToSensor(this._zoneBounds[this.ZoneNumber].FPoints));
								// Point 2 is stored relative to the zone's right and top edges in
								// sensor units. Example: right 50, top 40, pointer (45,30) gives
								// (5,10).
								this._zoneCfg[this.ZoneNumber].MeasurementPoint2 = new FPoint(zonePoly.Right - pt.FX, zonePoly.Top - pt.FY);
								this.Refresh();
							}
							else if (this._flagClick == 2)
							{
								pt = this.UnadjustLocation(pt);
                                // The flag rectangle is placed 10 pixels up and left of the
                                // pointer, less the reference point, in unadjusted coordinates.
                                _measurementFlagRect[0].X = (int)pt.X - (10 + BaseGlobals.ReferencePt.X);
                                _measurementFlagRect[0].Y = (int)pt.Y - (10 + BaseGlobals.ReferencePt.Y);
								this.Refresh();
							}
							else if (this._flagClick == 3)
							{
								pt = this.UnadjustLocation(pt);
                                _measurementFlagRect[1].X = (int)pt.X - (10 + BaseGlobals.ReferencePt.X);
                                _measurementFlagRect[1].Y = (int)pt.Y - (10 + BaseGlobals.ReferencePt.Y);
                                this.Invalidate(BaseGlobals.MultiAdjust(_measurementFlagRect[1],true,true,true));
								this.Refresh();
							}
							// Whole-zone drag, run only when the stored click offsets are not 999.
							if (this._zoneDrag == true && this._clickXOffset[0] != 999 && this._clickYOffset[0] != 999)
							{
								Polygon zone = new Polygon(this._zoneBounds[this.ZoneNumber].FPoints);
								int width = (int)(zone.Right - zone.Left);
								int height = (int)(zone.Top - zone.Bottom);
								// The new bounds, placed at the click point plus the fifth offset
								// pair, must fit in _clientRect. If not, the zone stays put and
								// only the click point follows the mouse.
								Rectangle temp = new Rectangle(this._clickPoint.X + this._clickXOffset[4], this._clickPoint.Y + this._clickYOffset[4], width, height);
								if (this._clientRect.Contains(temp))
								{
									FPoint[] points = this._zoneBounds[this.ZoneNumber].FPoints;
									for (int j = 0; j < points.Length; j++)
										points[j] = new FPoint(this._clickPoint.X + this._clickXOffset[j], this._clickPoint.Y + this._clickYOffset[j]);
									this._zoneBounds[this.ZoneNumber] = new Polygon(points);
									zone = this._zoneBounds[this._zoneNumber];
									this._newLocation = new Rectangle((int)zone.Left, (int)zone.Bottom, (int)(zone.Right - zone.Left), (int)(zone.Top - zone.Bottom));
									this._clickPoint = new Point(e.X, yAxis);
									UpdateSelZone();
								}
								else
									this._clickPoint = new Point(e.X, yAxis);
							}
							break;
						default:
							break;
					}
					// Lane drag. The undo snapshot is taken only on the first move of this press,
					// since OnMouseDown clears _laneMoved.
					if (this._laneClicked && this._dragAllowed == true)
					{
						if (e.X != this._clickPoint.X || e.Y != this._clickPoint.Y)
						{
							if (this._laneMoved == false)
							{
								this._undoLaneList.CopyList(this._editLaneList);
								this._undoBtn.Enabled = true;
								this._undoBtn.IconIndex = 0; 
							}

							Lane[] lanes = this._editLaneList.Lanes;
							Node[] nodes = lanes[this._editLaneList.SelectedLaneIndex].Nodes;
							FPoint ptS = ScreenToSensor(new FPoint(e.X, yAxis));
							FPoint ptO = ScreenToSensor(new FPoint(this._clickPoint.X, this._clickPoint.Y));
							// The delta is measured in sensor space between the previous and
							// current pointer. Example: (10,20) to (12,19) shifts every node by
							// (2,-1).
							double deltaX = ptS.X - ptO.X;
							double deltaY = ptS.Y - ptO.Y;
							for (int j = 0; j < nodes.Length; j++)
							{
								FPoint loc = nodes[j].Location;
								nodes[j].Location = new FPoint(loc.X + deltaX, loc.Y + deltaY);
							}
							// The click point moves on after each step so the next delta is
							// incremental, not measured from the press.
							this._clickPoint = new Point(e.X, yAxis);
							lanes[this._editLaneList.SelectedLaneIndex].Nodes = nodes;
							this._editLaneList.Lanes = lanes;
							this._laneMoved = true;
							this.Refresh();
						}
						else
						{
							// With no movement the click point is still resynced.
							this._clickPoint = new Point(e.X, yAxis);
						}
					}
					}
				#endregion
			}
			// The base handler runs for every button, after any drag handling.
			base.OnMouseMove(e);
		}

		#endregion
        
		
	}
}
