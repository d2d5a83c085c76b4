/*
 * Handles the setup form's mouse release, its double-buffered painting, and the popups and dialog
 * callbacks for channels, zones, output settings, help and restart. OnMouseUp reads the click and
 * drag flags set earlier on mouse down and move. It sends the release to exactly one path
 * (thresholds, a direction change, a lane move, or the general click path), then clears those
 * flags and repaints. OnPaintBackground creates _bitmap when it is missing. OnPaint draws every
 * layer into that bitmap in a fixed order and copies only the clip area to the screen. Most dialog
 * handlers close open popups, build a dialog scaled with BaseGlobals.Zoom and show it through
 * CreatePopup. Most change callbacks clear the undo snapshots and enable the undo button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Net.Sockets;
using LorvoRa;
using SSMCommon;
using SSMXServiceLibraries;
using SSMXProtocol;
using WxCommunication;
using TelreRio;
using SSMXControls;
using System.Linq;
using System.Security.Cryptography;

namespace VelroVan
{
	public partial class SetupForm // Child Events
	{
		/// <summary>
		/// Only a left-button release does the work below; Refresh and the base handler run for
		/// every button.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			FPoint up = new FPoint(e.X, e.Y);

			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				// Any release ends a pending drag and stops the mouse-down timer, whichever branch
				// follows.
				_dragAllowed = false;
				_mouseDownTimer.Enabled = false;
				if (CurrentTab == 2)
				{
					if (_plusClicked)
					{
						// The button acts only if the pointer is still inside it on release, so
						// pressing and sliding off cancels; the pressed state is cleared either
						// way.
						if (_plusZoneRect.Contains(e.X, e.Y)) this.ZonePlusButtonClicked();
						_plusClicked = false;
						// The redraw area is widened and heightened by MultiAdjust(2) so the
						// pressed border drawn just outside the button is also erased.
						Rectangle rp = new Rectangle(
							_plusZoneRect.X, _plusZoneRect.Y, _plusZoneRect.Width + 
							(BaseGlobals.MultiAdjust(2, true, true)),
							_plusZoneRect.Height + (BaseGlobals.MultiAdjust(2, true, true)));
						Invalidate(rp);

					}
					if (_minusClicked)
					{
						if (_minusZoneRect.Contains(e.X, e.Y)) this.ZoneMinusButtonClicked();
						_minusClicked = false;
						Rectangle rp = new Rectangle(
							_minusZoneRect.X, _minusZoneRect.Y, _minusZoneRect.Width + (BaseGlobals.MultiAdjust(2, true, true)),
							_minusZoneRect.Height + (BaseGlobals.MultiAdjust(2, true, true)));
						Invalidate(rp);
					}
					// Once the blue flag is dropped, its position is checked against the selected
					// zone; if it fell outside, both measurement points of that zone are reset to
					// (-1, -1). The ZoneNumber >= 0 test keeps the index valid.
					if ((this._zonePointDrag) && this._showMeasurements && (this._blueFlag != null))
					{
						_zonePointDrag = false;
						FPoint pt = BaseGlobals.MultiAdjust(TransformLocation(this._blueFlag), true, true, false);
						if (ZoneNumber >= 0) if (!this.IsPointInZone(pt))
							{
								_zoneCfg[ZoneNumber].MeasurementPoint1 =
									new FPoint(-1, -1);
								_zoneCfg[ZoneNumber].MeasurementPoint2 =
									new FPoint(-1, -1);
							}
					}
				}
				_laneClicked = false;
				// handled makes the threshold, direction, lane-move and general paths exclusive,
				// so one release triggers only one of them.
				bool handled = false;
				if ((CurrentTab == 1) || (CurrentTab == 3))
				{
					// overlay clicked?
					if (_overlayThreshold && !_trackClick && !_mouseDownTimer.Enabled)
					{
						// The threshold click counts only if the press point lay inside the beam,
						// yet handled is set anyway, so with the threshold overlay on the release
						// never reaches the lane or overlay paths.
						if (IsPointInBeamP(new FPoint(_mouseDownX, _mouseDownY))) ThresholdsClick(up);
						handled = true;
					}
				}
				// change direction clicked?
				if (!handled && (_direction1Click || _direction2Click))
				{
					// The release point is converted to sensor coordinates before testing the
					// selected lane's perimeter; outside it, the release falls through to the
					// paths below.
					if ((_editLaneList.SelectedLane != null) &&
						_editLaneList.SelectedLane.Perimeter.Contains(TransformLocationToSensor(up)))
					{
						ChangeDirectionClicked(up);
						handled = true;
					}
				}
				// A finished lane drag is committed here and skips the general path, so no menus
				// open after a drag.
				if (!handled && _laneMoved)
				{
					_laneMoved = false;
					LaneMoved();
				}
				// overlay clicked?
				else if (!handled)
				{
					_direction1Click = false;
					_direction2Click = false;
					OverlayClicked(up);
					// Both offsets go back to 999, the same value the block writes again at its
					// end.
					_clickXOffset[0] = _clickYOffset[0] = 999;
					// result is always 0 here, so NodePopup always receives 0.
					int result = 0;

					_undoFlag = false;
					// show the lane menu?
					NodePopup(result);

					// Show stopbar menu
					if (_editLaneList.StopbarSelected
						&& ((_editLaneList.SelectedLaneState) != Lane.LaneState.SiteZero))
					{
						// find out how to display the stopbar menu
						bool isForward = false;
						// The absolute stopbar slope picks the axis to compare: above 1 the last
						// two nodes are compared by Y, otherwise by X. Example: slope -3 gives
						// down = 3; if the last node has Y 50 and the one before has Y 40,
						// isForward is true and StopbarPopup(3) opens. This needs at least two
						// nodes.
						double down = Math.Abs(_editLaneList.SelectedLane.StopbarCommonPathSlope);
						Node[] nodes = _editLaneList.SelectedLane.Nodes;
						if (down > 1)
						{
							if (nodes[nodes.Length - 1].Location.Y > nodes[nodes.Length - 2].Location.Y)
								isForward = true;
							if (!isForward)
								StopbarPopup(1);
							else
								StopbarPopup(3);
						}
						else
						{
							if (nodes[nodes.Length - 1].Location.X > nodes[nodes.Length - 2].Location.X)
								isForward = true;
							if (!isForward)
								StopbarPopup(2);
							else
								StopbarPopup(4);
						}
					}

					//Or lane popup

					else if (this._editLaneList.SelectedNodeIndex < 0)
					{
						LaneClicked(up);

					}
					// Channel LEDs are tested on every general click, whatever the branches above
					// did.
					this.ChannelLedClicked(up);
					//Track Legend Clicked
					if ((CurrentTab == 1) || (CurrentTab == 2))
					{
						if (this._trackClick)
						{
							// This rectangle matches the legend box that OnPaint draws at 88, 35
							// in reference units, scaled by Zoom.
							Rectangle rp = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(88, 35, 61, 15));
							this._trackClick = false;
							if (rp.Contains(e.X, e.Y))
							{
								// A release inside the legend toggles _trackType between 0 and 1
								// and empties the track list. Nothing toggles when _tracks is
								// null.
								if ((_trackType == 0) && (_tracks != null))
								{
									_trackType = 1;
									_tracks.Clear();
								}
								else if ((this._trackType == 1) && (this._tracks != null))
								{
									this._trackType = 0;
									_tracks.Clear();
								}
								// On tab 2 the pending tracker set is also discarded, so the next
								// fetch starts fresh under the new track type.
								if (CurrentTab == 2) this._newTrackers = null;
								this.Refresh();
							}
							else
							{
								// A release outside the legend only redraws that box, which
								// removes the cyan highlight OnPaint shows while _trackClick is
								// set.
								Invalidate(rp);
								Update();
							}
						}
					}
					if (_zoneDrag)
					{
						_zoneDrag = false;
						// A zone drag is committed only on release; UpdateSelZoneLocation applies
						// the dragged position.
						UpdateSelZoneLocation();
						this.Refresh();
					}
					if (CurrentTab == 2)
					{
						Rectangle flag1 = _measurementFlagRect[0];
						Rectangle flag2 = _measurementFlagRect[1];
						// Each test point lies 10 units right and below the flag rectangle's
						// origin, and is scaled with MultiAdjust before the beam test.
						FPoint fp1 = new FPoint(flag1.X + 10, flag1.Y + 10);
						FPoint fp2 = new FPoint(flag2.X + 10, flag2.Y + 10);
						// Values 0 and 1 mean a zone edit happened, so the zone undo snapshot is
						// dropped and undo is enabled. Values 2 and 3 are flag drops, handled
						// below.
						if ((_flagClick == 0) || (_flagClick == 1))
						{
							this._undoZones = null;
							_undoBtn.Enabled = true;
							this._undoBtn.IconIndex = (int)ButtonIconIndexes.Undo;
						}
						else if ((_flagClick == 2) &&
						!IsPointInBeamP(BaseGlobals.MultiAdjust(fp1, true, true, true)))
						{
							// A first flag dropped outside the beam is put back at the fixed
							// rectangle (72, 24, 10, 10). Both its old and new areas are
							// invalidated so no ghost remains.
							Rectangle before = _measurementFlagRect[0];
							_measurementFlagRect[0] = new Rectangle(
								72, 24, 10, 10);
							Invalidate(BaseGlobals.MultiAdjust(_measurementFlagRect[0], true, true, true));
							Invalidate(BaseGlobals.MultiAdjust(before, true, true, true));
						}
						else if ((_flagClick == 3) &&
							!IsPointInBeamP(BaseGlobals.MultiAdjust(fp2, true, true, true)))
						{
							// Same return for the second flag, at (84, 24, 10, 10).
							Rectangle before = _measurementFlagRect[1];
							_measurementFlagRect[1] = new Rectangle(
								84, 24, 10, 10);
							Invalidate(BaseGlobals.MultiAdjust(_measurementFlagRect[1], true, true, true));
							Invalidate(BaseGlobals.MultiAdjust(before, true, true, true));
						}

					}
					// -1 means no flag is being dragged, ready for the next press.
					_flagClick = -1;
					_clickXOffset[0] = _clickYOffset[0] = 999;
				}
				_popupClosed = false;
			}
			Refresh();
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Draws the whole frame into _bitmap, which OnPaintBackground creates before OnPaint runs.
		/// Later calls draw on top of earlier ones, so the call order sets the layering.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// The Graphics is disposed at the end; the bitmap stays owned by the form and is
			// reused every frame.
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs backbufferPEA = new PaintEventArgs(g, e.ClipRectangle);

			g.Clear(this.BackColor);
			base.OnPaintBackground(backbufferPEA);

			base.OnPaint(backbufferPEA);

			// width = Width - 2*ReferencePt.X; height = Height - NON_COUNTING_ZONE_WIDTH -
			// ReferencePt.Y - ReferencePt.X. Example: an 800 x 600 form with ReferencePt (10, 20)
			// and NON_COUNTING_ZONE_WIDTH 30 gives width 780 and height 540. The fill starts at y
			// = NON_COUNTING_ZONE_WIDTH.
			int width = this.Width - (BaseGlobals.ReferencePt.X * 2);
			int height = this.Height - NON_COUNTING_ZONE_WIDTH - BaseGlobals.ReferencePt.Y -
			BaseGlobals.ReferencePt.X;

			BaseGlobals.FillRectangle(g, LorvoRa.SSMColors._FormBackground, 0, NON_COUNTING_ZONE_WIDTH, width,
				height, true);

			// The tab 3 lanes image is cached and rebuilt only when it has been set to null.
			if ((_currentTab == 3) && (this._lanesImage == null)) this.DrawLanesImage();
			this.DrawOverlayBackgound(g);

			this.DrawBeam(g);

			this.DrawLanes(g);

			DrawThresholds(g);
			this.DrawPerimeter(g);
			this.DrawActiveZones(g);
			this.DrawTrackers(g);
			DrawTabControls(g);
			DrawZonesArray(g);
			DrawLaneBorders(g);
			DrawChannelLeds(g);
			DrawSensor(g, Color.White);

			DrawZoneNodes(g);
			DrawZoneMeasurement(g);
			DrawBlindSpots(g);
			if ((CurrentTab == 1) || (CurrentTab == 2))
			{
				// On tab 1 the selected part is drawn last so it sits on top: the stopbar when it
				// is selected, otherwise the nodes.
				if (CurrentTab == 1)
				{
					if (_editLaneList.StopbarSelected)
					{
						this.DrawSelectedLaneNodes(g);
						this.DrawSelectedLaneStopbar(g);
					}
					else
					{
						this.DrawSelectedLaneStopbar(g);
						this.DrawSelectedLaneNodes(g);
					}
				}
				// The legend box turns cyan while a legend press is pending; OnMouseUp hit-tests
				// the same box.
				Color color = MatrixColors._BeamNoOyerlay;
				if (_trackClick) color = Color.Cyan;
				BaseGlobals.FillRectangle(g, color, 88, 35, 61, 14, true);
				BaseGlobals.DrawRectangle(g, Color.Black, 88, 35, 61, 14, true);
				this._clearTracksLbl.OnDraw(g, true);
			}
			DrawClickMark(g);
			DrawTabs(g);

			DrawApproachText(g);

			this.Update();
			// Only the clip rectangle is copied, at the same position, so partial invalidations
			// redraw just their area on screen.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
				e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}

		/// <summary>
		/// The background is painted into the back buffer, not the screen, so the screen is not
		/// cleared before OnPaint copies the finished frame. The bitmap is created at the form's
		/// current size when it is missing.
		/// </summary>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			if (_bitmap == null) _bitmap = new Bitmap(Width, Height);
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs backbufferPEA = new PaintEventArgs(g, e.ClipRectangle);

			base.OnPaintBackground(backbufferPEA);

			g.Dispose();
		}

		/// <summary>
		/// identifies which overlay has been clicked
		/// </summary>
		/// <param name="up">click location</param>
		/// <returns>true if one of the overlays has been clicked</returns>
		private bool OverlayClicked(FPoint up)
		{
			// A toggle counts only if the press and the release both fall inside the same overlay
			// rectangle. On other tabs overlay stays -1 and nothing changes.
			FPoint down = new FPoint(_mouseDownX, _mouseDownY);
			int overlay = -1;
			if (CurrentTab == 1)
			{
				if (_savedOverlayRect.Contains(up.Point) &&
					_savedOverlayRect.Contains(down.Point))
				{
					overlay = 1;
					if (_fetchAutoLanes != null)
					{
						// Showing the saved overlay pauses the automatic lane fetch; choosing the
						// auto overlay below resumes it.
						_fetchAutoLanes.Pause = true;
					}
				}
				else if (_autoOverlayRect.Contains(up.Point) &&
					_autoOverlayRect.Contains(down.Point))
				{
					overlay = 2;
					if (_fetchAutoLanes != null)
					{
						_fetchAutoLanes.Pause = false;
					}
				}
			}
			return this.OverlaySwitch(overlay);
		}

		/// <summary>
		/// changes the display for the overlay
		/// </summary>
		/// <param name="overlay">1=saved, 2=auto</param>
		/// <returns>true if one of the overlays has been clicked</returns>
		private bool OverlaySwitch(int overlay)
		{
			// Each valid value flips its overlay flag and closes the popups. Any value other than
			// -1 returns true, even one that matches no case.
			if (overlay != -1)
			{
				switch (overlay)
				{
					case 1:
					{
						if (!OverlaySavedCfg) OverlaySavedCfg = true;
						else OverlaySavedCfg = false;
						break;
					}
					case 2:
					{
						if (!OverlayAutoCfg) OverlayAutoCfg = true;
						else OverlayAutoCfg = false;
						break;
					}
				}
				ClosePopups(null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Works in sensor coordinates and returns a sensor-coordinate point. A negative X clamps X
		/// to 0 and caps Y at 140; a negative Y does the same with the axes swapped; both negative
		/// gives (0, 0). Example: (-5, 200) becomes (0, 140).
		/// </summary>
		private FPoint PointDraggedOutofBeam(FPoint pt)
		{
			Line bndLine = new Line(new FPoint(0, 0),
				TransformLocationToSensor(pt));
			pt = new FPoint(bndLine.PointB.X, bndLine.PointB.Y);
			bool isOutofBeam = false;
			if (bndLine.PointB.X < 0)
			{
				pt.X = 0;
				if (pt.Y > 140) pt.Y = 140;
				isOutofBeam = true;
			}
			if (bndLine.PointB.Y < 0)
			{
				pt.Y = 0;
				if (pt.X > 140) pt.X = 140;
				isOutofBeam = true;
			}

			if (!isOutofBeam)
			{
				// Otherwise the point becomes the first crossing between the origin-to-point line
				// and a beam side, starting at side 1. Side 0 is never tested, and with no
				// crossing the sensor-coordinate point is returned unchanged.
				Line[] beamLines = this._beamPoly.Sides;
				FPoint intersectPt = new FPoint();
				for (int i = 1; i < beamLines.Length; i++)
				{
					if (beamLines[i].Intersection(bndLine, ref intersectPt, true))
					{
						pt = intersectPt;
						break;
					}
				}
			}
			return pt;
		}

		private FPoint PointDraggedOutofZone(FPoint pt)
		{
			// Works on the selected zone's polygon in sensor coordinates and expects at least four
			// sides.
			Polygon sensorPoly = new Polygon(TransformLocationToSensor(this._zoneBounds[ZoneNumber].FPoints));
			Line[] boardLines = sensorPoly.Sides;
			// The anchor is the midpoint of a diagonal, side 0's start to side 1's end. If that
			// midpoint is outside the polygon, the other diagonal is used.
			Line pointLine = new Line(boardLines[0].PointA, boardLines[1].PointB);
			if (!sensorPoly.Contains(pointLine.Midpoint)) pointLine = new Line(boardLines[0].PointB, boardLines[3].PointA);
			Line bndLine = new Line(pointLine.Midpoint, TransformLocationToSensor(pt));
			// first make sure the line is going outside the sensor already
			FPoint[] points = new FPoint[0];
			if (1 <= sensorPoly.Intersection(bndLine, ref points))
			{
				return points[0];
			}
			// line is legit... either inside or outside the sensor
			pt = new FPoint(bndLine.PointB.X, bndLine.PointB.Y);
			FPoint intersectPt = new FPoint();
			// Sides from index 1 are tested for a crossing with the anchor-to-point line. If the
			// result still lies outside the zone, the first vertex is returned.
			for (int i = 1; i < boardLines.Length; i++)
			{
				if (boardLines[i].Intersection(bndLine, ref intersectPt, true))
				{ pt = intersectPt; break; }
			}
			if (!sensorPoly.Contains(pt))
			{
				pt = sensorPoly.FPoints[0];
			}
			return pt;
		}

		/// <summary>
		/// user requested channel relay verification... prepares and display the 
		/// channel verify dialog allowing user to manually turn on/off the relays
		/// </summary>
		/// <param name="sender"></param>
		private void VerifyChannelsBtnClick(object sender)
		{
			this.ClosePopups(null);
			if (_verifyChannelsDlg == null)
			{
				// Tracker polling is stopped and the channels are fetched before the dialog is
				// built. The dialog is seeded with each channel's current on/off state.
				this.StopTrackers();

				this.FetchChannels();

				this._verifyChannelsDlg = new ChannelVerifyDlg(this._channelCfg);
				this._verifyChannelsDlg.Width = BaseGlobals.Zoom(this._verifyChannelsDlg.Width);
				this._verifyChannelsDlg.Height = BaseGlobals.Zoom(this._verifyChannelsDlg.Height);
				for (int i = 0; i < _channelStateOn.Length; i++)
				{
					this._verifyChannelsDlg.UpdateChannel(i, _channelStateOn[i]);
				}
				this.CreatePopup(this._verifyChannelsDlg, 
					SSMMatrixStrings.STR("Verify Channel Info"), true);

				// After CreatePopup returns, the dialog is closed and released. Channel polling is
				// then stopped and cancelled, and trackers restart unless the form is paused.
				this._verifyChannelsDlg.Close();
				this._verifyChannelsDlg = null;

				this._channelTimer.Enabled = false;
				if (_fetchChannels != null)
				{
					this._fetchChannels.Cancel();
					this._fetchChannels = null;
				}

				if (!_paused) FetchTrackers(false);
				this.Update();
				this.BaseFormPopup.Closed += new EventHandler(BaseFormPopupClosed);
			}
			else
			{
				this.BaseFormPopup.BringToFront();
			}
		}

		/// <summary>
		/// allows the user to configure all of the pulse widths in one spot
		/// </summary>
		/// <param name="sender">button clicked</param>
		private void OutputSettingsBtnClick(object sender)
		{
			this.ClosePopups(null);
			if (_outputSettingsDlg == null)
			{
				// _channelCfg is passed by reference, so the dialog edits the form's channel array
				// directly; the four events report edits back to the handlers below.
				this._outputSettingsDlg = new OutputSettingsDlg(
					ref _channelCfg, _minPulseWidth, _pulsedChanPulseWidth);
				_outputSettingsDlg.Width = BaseGlobals.Zoom(_outputSettingsDlg.Width);
				_outputSettingsDlg.Height = BaseGlobals.Zoom(_outputSettingsDlg.Height);
				_outputSettingsDlg.MinPulseChanged +=
				 new OutputSettingsDlg.OutputSettingsDlgEvent(OutputSettingsDlgMinPulseChanged);
				_outputSettingsDlg.PulsedChanPulseChanged +=
				 new OutputSettingsDlg.OutputSettingsDlgEvent(OutputSettingsDlgPulsedChanPulseChanged);
				_outputSettingsDlg.ChannelsChanged +=
				 new OutputSettingsDlg.OutputSettingsDlgEvent(OutputSettingsDlgChannelsChanged);
				_outputSettingsDlg.EditOutputSettings += 
					new OutputSettingsDlg.OutputSettingsDlgEvent(OutputSettingsDlgEditOutputSettings);
				this.CreatePopup(_outputSettingsDlg, SSMMatrixStrings.STR("Output Settings"), true);
				this.BaseFormPopup.Closed += new EventHandler(BaseFormPopupClosed);
			}
			else
			{
				this.BaseFormPopup.BringToFront();
			}
		}

		private void HelpBtnClick(object sender)
		{
			this.ClosePopups(null);
			if (_helpDlg == null)
			{
				this._helpDlg = new HelpDlg();
				_helpDlg.Width = BaseGlobals.Zoom(_helpDlg.Width);
				_helpDlg.Height = BaseGlobals.Zoom(_helpDlg.Height);
				this.CreatePopup(this._helpDlg, SSMMatrixStrings.STR("Help"), true);
				this.BaseFormPopup.Closed += new EventHandler(BaseFormPopupClosed);
			}
			else
			{
				this.BaseFormPopup.BringToFront();
			}
		}

		private void OutputSettingsDlgMinPulseChanged(object sender, double val)
		{
			// The new width is stored at once, and the undo snapshots are cleared before undo is
			// enabled.
			this._minPulseWidth = val;

			this._undoChannels = null;
			this._undoZones = null;
			_undoBtn.Enabled = true;
			this._undoBtn.IconIndex = (int)ButtonIconIndexes.Undo;
		}

		private void OutputSettingsDlgPulsedChanPulseChanged(object sender, double val)
		{
			this._pulsedChanPulseWidth = val;

			this._undoChannels = null;
			this._undoZones = null;
			_undoBtn.Enabled = true;
			this._undoBtn.IconIndex = (int)ButtonIconIndexes.Undo;
		}

		private void OutputSettingsDlgChannelsChanged(object sender, double val)
		{
			this._undoChannels = null;
			this._undoZones = null;

			// Both pulse widths are recorded as undo values before undo is enabled.
			this._undoMinPulseWidth = this._minPulseWidth;
			this._undoPulsedChanPulseWidth = this._pulsedChanPulseWidth;
			_undoBtn.Enabled = true;
			this._undoBtn.IconIndex = (int)ButtonIconIndexes.Undo;
		}
		private void OutputSettingsDlgChanged(object sender, double val)
		{
			this._undoChannels = null;
			this._undoZones = null;

			this._undoMinPulseWidth = this._minPulseWidth;
			this._undoPulsedChanPulseWidth = this._pulsedChanPulseWidth;
			_undoBtn.Enabled = true;
			this._undoBtn.IconIndex = (int)ButtonIconIndexes.Undo;
			if (_outputSettingsDlg != null)
			{
				// The open output settings dialog is refreshed from the current channel array and
				// pulse widths.
				_outputSettingsDlg.ChannelChanged(ref _channelCfg,
					this._minPulseWidth, this._pulsedChanPulseWidth);
			}
		}


		private void ChannelDlgChannelChanged(object sender, int channel)
		{
			// Undo is touched only when ChannelChangesMade reports a real change.
			if (ChannelChangesMade())
			{
				this._undoChannels = null;
				this._undoZones = null;

				this._undoMinPulseWidth = this._minPulseWidth;
				this._undoPulsedChanPulseWidth = this._pulsedChanPulseWidth;
				_undoBtn.Enabled = true;
				this._undoBtn.IconIndex = (int)ButtonIconIndexes.Undo;
			}
		}
		private void ChannelDlgSelectChannel(object sender, int channel)
		{
			// channel is zero-based; the button shows channel + 1. The element is passed by
			// reference, so the dialog edits the form's entry.
			this._channelDlg.ChangeChannel(ref _channelCfg[channel]);

			this._channelBtn.StringIndex = channel + 1;
			this._channelBtn.Invalidate();
		}

		private void ChannelMapDlgChannelChanged(object sender, int channel)
		{
			this._undoChannels = null;
			this._undoZones = null;

			this._undoMinPulseWidth = this._minPulseWidth;
			this._undoPulsedChanPulseWidth = this._pulsedChanPulseWidth;
			_undoBtn.Enabled = true;
			this._undoBtn.IconIndex = (int)ButtonIconIndexes.Undo;
		}


		private void ZoneDlgSelectZone(object sender, int index)
		{
			// index is the dialog's position; _activeZoneIndex maps it to the zone slot, which
			// becomes ZoneNumber.
			if (this._zoneDlg != null)
				this._zoneDlg.ChangeZone(ref _zoneCfg[this._activeZoneIndex[index]],
				_channelCfg);

			this._zoneBtn.StringIndex = index + 1;
			this._zoneBtn.Invalidate();
			ZoneNumber = this._activeZoneIndex[index];

			// update bounding rect
			Polygon zoneBound = this._zoneBounds[ZoneNumber];
			// The selection rectangle pads the zone bounds by MultiAdjust(40) on each side, 80 in
			// total. Example: if these give 40 and 80, bounds Left 100, Right 200, Bottom 50, Top
			// 150 yield (60, 10, 180, 180).
			int lineThickness = BaseGlobals.MultiAdjust(
				40, true, true);
			int lineThickness2 = BaseGlobals.MultiAdjust(
				80, true, true);
			this._newLocation = new Rectangle(
				(int)(zoneBound.Left - lineThickness), (int)(zoneBound.Bottom - lineThickness),
				(int)(zoneBound.Right - zoneBound.Left + lineThickness2),
				(int)(zoneBound.Top - zoneBound.Bottom + lineThickness2));
			this.UpdateSelZone();
			_firstAdjust = true;
			// The zone's current polygon is recorded as the last valid location for later drags.
			_lastValidZoneLocation = _zoneCfg[ZoneNumber].Polygon;
		}

		/// <summary>
		/// User has clicked the pause/play button
		/// </summary>
		/// <param name="sender"></param>
		private void PausePlayBtnClick(object sender)
		{
			// Pausing stops tracker polling; resuming fetches trackers again.
			this._paused = !this._paused;
			if (this._paused) StopTrackers();
			else this.FetchTrackers(false);
		}

		private void PlaceAutoZonesBtnClick(object sender)
		{
			ClosePopups(null);
			bool replace = false;
			//find any stopbars
			bool isStopbarPresent = false;
			// Auto zones need at least one lane with a stopbar.
			for (int i = 0; i < this._editLaneList.Count; i++)
			{
				if (_editLaneList.Lanes[i].StopbarStatus == Lane.StopbarState.Present)
				{
					isStopbarPresent = true;
					break;
				}
			}
			// user should replace zones?
			if (isStopbarPresent)
			{
				for (int i = 0; i < _zoneCfg.Length; i++)
				{
					// At the first zone that is present, the replace prompt is shown once. Slots
					// before it are already absent, so an early return changes nothing.
					if (_zoneCfg[i].State != Zone.ZoneState.Absent)
					{
						if (!replace)
						{
							_autoZonesDlg = new AddAutoZonesDlg(true, _selectedZoneTemplate);
							_autoZonesDlg.ParentForm = _parentForm;
							_autoZonesDlg.Width = BaseGlobals.Zoom(_autoZonesDlg.Width);
							_autoZonesDlg.Height = BaseGlobals.Zoom(_autoZonesDlg.Height);
							_autoZonesDlg.EventNotice += new AddAutoZonesDlg.AutoZoneDlgEvent(AutoZoneDlgEventNotice);

							_autoZonesDlg.EditZone += new
								  AddAutoZonesDlg.ZoneTemplateHandler(_autoZonesDlg_EditZone);
							_autoZonesDlg.ApplyZone += new
								AddAutoZonesDlg.ZoneTemplateHandler(_autoZonesDlg_ApplyZone);
							// The result is preset to OK, so the method returns unless it reads
							// Yes after CreatePopup returns. After a Yes, every slot is set
							// absent.
							_lastDlgResult = BaseDlgBox.DlgBoxResult.OK;
							this.CreatePopup(_autoZonesDlg, SSMMatrixStrings.
								STR("Replace zones?"), true);
							if (_lastDlgResult != BaseDlgBox.DlgBoxResult.Yes)
							{
								return;
							}
						}
						replace = true;
					}
					_zoneCfg[i].State = Zone.ZoneState.Absent;
				}
			}
			// Without stopbars the user is told why. AddAutoZones still runs afterwards, with
			// replace false.
			if (!isStopbarPresent) // prompt for errors
			{
				Rectangle bounds = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR(
					"Unable to place auto zones without stopbars."),
					MessageDlg.MessageDlgButtonsStyle.OK, (true), bounds);
				messageDlg.Text = SSMMatrixStrings.STR("Auto zones");
				messageDlg.Icon = this.Icon;
				messageDlg.ShowDialog();
			}
			AddAutoZones(replace);
			// add an indication to the user that zones have been added
			InitZonesArray();
			this.Refresh();
		}

		/// <summary>
		/// user has elected to edit the template the displayed in the temaplte selection menu
		/// </summary>
		/// <param name="filename">the template of interest</param>
		private void _autoZonesDlg_EditZone(string filename)
		{
			// The filename is wrapped in a FileNameItem; if its Text equals the localized
			// new-entry label, the template editor opens empty.
			FileNameItem item = new FileNameItem();
			item.Value = filename;
			if (item.Text == SSMMatrixStrings.STR("< new... >"))
				ZoneTemplatePopup(null, item);
			else
				ZoneTemplatePopup(ReadZoneTemplate(filename), item);
		}

		/// <summary>
		/// the user has elected to select a template and place zones based on this template.  This method will
		/// remove zones from current zone configuration/presence detection.
		/// </summary>
		/// <param name="filename"></param>
		private void _autoZonesDlg_ApplyZone(string filename)
		{
			// Every zone slot is cleared, then zones are filled from slot 0 upward in template
			// order, capped at 16.
			List<ZoneInfo> zoneTemplate = ReadZoneTemplate(filename);

			this._editLaneList.OrderLanes(null);
			FPoint[] zoneCorners;
			int curZoneCount = 0;
			for (int i = 0; i < _zoneCfg.Length; i++)
			{
				if (_zoneCfg[i].State != Zone.ZoneState.Absent)
					_zoneCfg[i].State = Zone.ZoneState.Absent;
			}
			foreach (ZoneInfo zoneInfo in zoneTemplate)
			{
				if (curZoneCount < 16)
				{
					if (zoneInfo.Merge)
					{
						// A merged entry spans from the last to the first matching lane that has a
						// stopbar. If none matches, the last and first lanes are used.
						Lane lastLane = _editLaneList.Lanes[_editLaneList.Lanes.Length - 1];
						for (int laneIndex = _editLaneList.Lanes.Length - 1; laneIndex >= 0; laneIndex--)
						{
							if (zoneInfo.LaneTypes.Contains(_editLaneList.Lanes[laneIndex].State) && _editLaneList.Lanes[laneIndex].StopbarStatus == Lane.StopbarState.Present)
							{
								lastLane = _editLaneList.Lanes[laneIndex];
								break;
							}
						}
						Lane firstLane = _editLaneList.Lanes[0];
						for (int laneIndex = 0; laneIndex < _editLaneList.Lanes.Length; laneIndex++)
						{
							if (zoneInfo.LaneTypes.Contains(_editLaneList.Lanes[laneIndex].State) && _editLaneList.Lanes[laneIndex].StopbarStatus == Lane.StopbarState.Present)
							{
								firstLane = _editLaneList.Lanes[laneIndex];
								break;
							}
						}
						List<FPoint> zone1 = FindAutoZonePoints(
							lastLane, zoneInfo.DistFromStop, zoneInfo.ZoneLength);
						List<FPoint> zone2 = FindAutoZonePoints(
							firstLane, zoneInfo.DistFromStop, zoneInfo.ZoneLength);
						bool ok = true;
						// Corners 0 and 1 come from the last lane's zone and corners 2 and 3 from
						// the first lane's zone. All four must lie in the beam, or this entry is
						// skipped.
						if ((zone1.Count == 4) &&
							(zone2.Count == 4))
						{
							FPoint pt = zone1[0];
							if (!IsPointInBeamSensorCoordinates(pt)) ok = false;
							pt = zone1[1];
							if (!IsPointInBeamSensorCoordinates(pt)) ok = false;
							pt = zone2[2];
							if (!IsPointInBeamSensorCoordinates(pt)) ok = false;
							pt = zone2[3];
							if (!IsPointInBeamSensorCoordinates(pt)) ok = false;
						}
						else
						{
							ok = false;
						}
						if (ok)
						{
							zoneCorners = new FPoint[4];
							zoneCorners[0] = zone1[0];
							zoneCorners[1] = zone1[1];
							zoneCorners[2] = zone2[2];
							zoneCorners[3] = zone2[3];
							_zoneCfg[curZoneCount].Polygon = SortZonePoints(zoneCorners);
							SSMXProtocol.Zone.ZoneState state =
								SSMXProtocol.Zone.ZoneState.Counting;
							_zoneCfg[curZoneCount].State = state;
							if (_zoneCfg[curZoneCount].IsCounting)
							{
								this._smallZoneNodes[curZoneCount] =
									this._zoneCfg[curZoneCount].GetNodeIndices();
							}
							curZoneCount++;
						}
					}
					else
					{
						// we apply the zone to each lane that has a stopbar
						foreach (Lane lane in _editLaneList.Lanes)
						{

							if ((lane.StopbarStatus == Lane.StopbarState.Present) &&
								(curZoneCount < 16) &&
								(zoneInfo.LaneTypes.Contains(lane.State)))
							{
								// A non-merged entry makes one zone per matching lane with a
								// stopbar. Every returned point must be in the beam, and the first
								// four become the corners.
								List<FPoint> zone = FindAutoZonePoints(
									lane, zoneInfo.DistFromStop, zoneInfo.ZoneLength);

								// we don't want to count or presence detect outside the beam
								bool ok = (zone.Count >= 4);
								foreach (FPoint pt in zone)
									if (!this.IsPointInBeamSensorCoordinates(pt))
									{ ok = false; break; }
								if (ok)
								{
									zoneCorners = new FPoint[4];
									zoneCorners[0] = zone[0];
									zoneCorners[1] = zone[1];
									zoneCorners[2] = zone[2];
									zoneCorners[3] = zone[3];

									_zoneCfg[curZoneCount].Polygon = SortZonePoints(zoneCorners);
									Zone.ZoneState state =
										Zone.ZoneState.Counting;
									_zoneCfg[curZoneCount].State = state;
									if (_zoneCfg[curZoneCount].IsCounting)
									{
										this._smallZoneNodes[curZoneCount] =
											this._zoneCfg[curZoneCount].GetNodeIndices();
									}
									curZoneCount++;
								}
							}
						}
					}
				}
			}

			// reset all zone channel mappings
			for (int i = 0; i < _channelCfg.Length; i++)
			{
				// Each channel gets a fresh map with only the zone of the same index set, and only
				// if that zone is present. Example: with zones 0 and 1 placed, channel 0 maps zone
				// 0, channel 1 maps zone 1 and channel 2 maps nothing.
				bool[] _zonesMapped = new bool[_zoneCfg.Length];
				System.Array.Clear(_zonesMapped, 0, _zonesMapped.Length);
				if (i < _zonesMapped.Length)
				{
					if (_zoneCfg[i].State != SSMXProtocol.Zone.ZoneState.Absent)
						_zonesMapped[i] = true;
				}
				_channelCfg[i].MappedZones = _zonesMapped;
			}
			InitZonesArray();
			this.Refresh();

			// The notice appears whenever all 16 slots got filled.
			if (curZoneCount >= 16)
			{
				Rectangle bounds = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				MessageDlg messageDlg = new MessageDlg(
					SSMMatrixStrings.STR("Exceeds max number of zones."),
					MessageDlg.MessageDlgButtonsStyle.OK, true, bounds, 2000, 140, 80);
				messageDlg.Text = SSMMatrixStrings.STR("Max zones Reached");
				messageDlg.Icon = this.Icon;
				messageDlg.ShowDialog();
			}
		}

		/// <summary>
		/// read a configured zone template
		/// </summary>
		/// <param name="filename">template requested</param>
		/// <returns>list of zone types and locations</returns>
		private List<ZoneInfo> ReadZoneTemplate(string filename)
		{
			List<ZoneInfo> zoneType = new List<ZoneInfo>();
			// A path containing Default.znt yields one built-in zone, at distance 0 and length 20,
			// for the listed active lane types. A path with Clear.znt yields an empty list.
			if (filename.Contains("Default.znt"))
			{
				string textZone = "<Zone>\n\t<Description>\n\t<\\Description>" +
					"\n\t<Type>\n\t\tactiveThrough\n\t\tactiveThroughRight\n\t\tactiveRight\n\t\tactiveThroughLeft" +
					"\n\t\tactiveLeft\n\t<\\Type>\n\t<Distance>\n\t\t0<\\Distance>\n\t<Length>\n\t\t20" +
					"\n\t<\\Length>\n<\\Zone>\r";
				char[] splitArr = new char[] { '\r' };
				// Entries are separated by '\r'; the empty piece after the final '\r' is dropped
				// by the Length > 1 test.
				string[] templateArr = textZone.Split(splitArr);
				foreach (string template in templateArr)
				{
					if (template.Length > 1)
					{
						ZoneInfo zone = new ZoneInfo(template);
						zoneType.Add(zone);
					}
				}
			}
			else if (!filename.Contains("Clear.znt"))
			{
				StreamReader zoneFile = new StreamReader(filename, Encoding.Default);
				string zoneInfo = zoneFile.ReadLine();
				// The file's first line must be exactly "v1"; otherwise an empty list is returned.
				if (zoneInfo == "v1")
				{
					string textZone = zoneFile.ReadToEnd();
					char[] splitArr = new char[] { '\r' };
					string[] templateArr = textZone.Split(splitArr);
					foreach (string template in templateArr)
					{
						if (template.Length > 1)
						{
							ZoneInfo zone = new ZoneInfo(template);
							zoneType.Add(zone);
						}
					}
				}
				zoneFile.Close();
			}
			return zoneType;
		}
		private void RestartBtnClick(object sender)
		{
			// A new restart dialog is built on every click. It is shown with false rather than
			// true, and its close runs RestartPopupClosed.
			_restartRebootDlg = new RestartRebootDlg();
			_restartRebootDlg.Width = BaseGlobals.Zoom(_restartRebootDlg.Width);
			_restartRebootDlg.Height = BaseGlobals.Zoom(_restartRebootDlg.Height);
			this.CreatePopup(_restartRebootDlg, SSMMatrixStrings.STR("Restart/Reboot"), false);
			this.BaseFormPopup.Closed += new EventHandler(RestartPopupClosed);
			_restartRebootDlg.EventNotice += new RestartRebootDlg.RestartDlgEvent(RestartRebootDlgEventNotice);
		}
	}
}
