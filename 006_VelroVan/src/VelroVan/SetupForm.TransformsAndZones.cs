/*
 * Converts zone points between sensor-relative coordinates and form drawing coordinates for four
 * sensor mounting sides, and handles zone editing on the setup form: undo, selection rectangles,
 * dragging and resizing checks, and cycling through deactivated zones. Zone polygons in _zoneCfg
 * are kept in sensor coordinates, while _zoneBounds holds their screen polygons, built by
 * TransformLocation and then BaseGlobals.MultiAdjust. Moves are checked against the beam and
 * rolled back to _lastValidZoneLocation or the home slot when they fail. _topZone names the
 * deactivated zone offered in the home slot, and each edit nulls the undo buffers so that the next
 * undo press loads the sensor's stored configuration.
 */
#region Using directives

using System;
using System.Collections;
using System.Drawing;
using LorvoRa;
using SSMCommon;
using SSMXProtocol;
using TelreRio;
using System.Windows.Forms;
using System.IO.Ports;
using System.Media;
using System.Runtime.CompilerServices;

using SMIDrivers;
using WxProtocol;

#endregion

namespace VelroVan
{
    /// <summary>
    /// Multiservice Sensor Setup System
    /// </summary>
    public partial class SetupForm : BaseForm
	{
        #region Zone Functions

        #region Zone Transforms

        /// <summary>
        /// Maps a sensor-relative point to drawing coordinates by scaling by 10/7 (about 1.4286),
        /// rotating by SensorLocation (0 to 3), and offsetting from _groundZero; both axes are then
        /// reduced by width*0.7. Example, front, ground zero (100,200), point (7,7), width 10: X =
        /// 100+10-7 = 103, Y = 200-10-7 = 183. Any other SensorLocation returns the newly
        /// constructed FPoint untouched.
        /// </summary>
        private LorvoRa.FPoint TransformLocation(LorvoRa.FPoint point, int width)
        {
            LorvoRa.FPoint p = new LorvoRa.FPoint();
            // Screen Y grows downward, so the sensor's Y is subtracted here to draw forward
            // distances upward.
            if (SensorLocation == 0) // front
            {
                p.X = _groundZero.X + (point.X * (float)(10.0 / 7.0)) - (width / (float)(10.0 / 7.0));
                p.Y = _groundZero.Y - (point.Y * (float)(10.0 / 7.0)) - (width / (float)(10.0 / 7.0));
            }
            else if (SensorLocation == 1) // left
            {
                // Left mounting swaps the axes: sensor Y runs along screen X and sensor X runs
                // down the screen.
                p.X = _groundZero.X + (point.Y * (float)(10.0 / 7.0)) - (width / (float)(10.0 / 7.0));
                p.Y = _groundZero.Y + (point.X * (float)(10.0 / 7.0)) - (width / (float)(10.0 / 7.0));
            }
            else if (SensorLocation == 2) // rear
            {
                p.X = _groundZero.X - (point.X * (float)(10.0 / 7.0)) - (width / (float)(10.0 / 7.0));
                p.Y = _groundZero.Y + (point.Y * (float)(10.0 / 7.0)) - (width / (float)(10.0 / 7.0));
            }
            else if (SensorLocation == 3) // right
            {
                p.X = _groundZero.X - (point.Y * (float)(10.0 / 7.0)) - (width / (float)(10.0 / 7.0));
                p.Y = _groundZero.Y - (point.X * (float)(10.0 / 7.0)) - (width / (float)(10.0 / 7.0));
            }
            return p;
        }

        /// <summary>
        /// Same mapping without the width offset and without zoom or DPI; callers such as
        /// ZoneDlgMoveZone apply BaseGlobals.MultiAdjust afterwards. TransformLocationToSensor
        /// undoes this mapping exactly for all four sides.
        /// </summary>
        private LorvoRa.FPoint TransformLocation(LorvoRa.FPoint point)
        {
            LorvoRa.FPoint p = new LorvoRa.FPoint();
            if (SensorLocation == 0) // front
            {
                p.X = _groundZero.X + (point.X * (float)(10.0 / 7.0));
                p.Y = _groundZero.Y - (point.Y * (float)(10.0 / 7.0));
            }
            else if (SensorLocation == 1) // left
            {
                p.X = _groundZero.X + (point.Y * (float)(10.0 / 7.0));
                p.Y = _groundZero.Y + (point.X * (float)(10.0 / 7.0));
            }
            else if (SensorLocation == 2) // rear
            {
                p.X = _groundZero.X - (point.X * (float)(10.0 / 7.0));
                p.Y = _groundZero.Y + (point.Y * (float)(10.0 / 7.0));
            }
            else if (SensorLocation == 3) // right
            {
                p.X = _groundZero.X - (point.Y * (float)(10.0 / 7.0));
                p.Y = _groundZero.Y - (point.X * (float)(10.0 / 7.0));
            }
            return p;
        }

        /// <summary>
        /// Builds a new array of the same length, so an empty input yields an empty output; each
        /// point is copied into a fresh FPoint before it is transformed.
        /// </summary>
        private LorvoRa.FPoint[] TransformLocation(LorvoRa.FPoint[] points)
        {
            LorvoRa.FPoint[] rP = new LorvoRa.FPoint[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                rP[i] = TransformLocation(new LorvoRa.FPoint(points[i].X, points[i].Y));
            }

            return rP;
        }

        /// <summary>
        /// Inverse of the two-argument TransformLocation: first divides out ZoomFactor*DpiFactor,
        /// then subtracts _groundZero and divides by ±10/7. The negative divisors undo the
        /// subtractions in the forward mapping. Example, front, zoom*DPI = 1, ground zero
        /// (100,200), screen point (110,190): X = 10/1.4286 = 7 and Y = -10/-1.4286 = 7, recovering
        /// (7,7).
        /// </summary>
        private LorvoRa.FPoint TransformLocationToSensor(LorvoRa.FPoint point)
        {
            point = new LorvoRa.FPoint(point.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor), point.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
            LorvoRa.FPoint p = new LorvoRa.FPoint();
            if (SensorLocation == 0) // front
            {
                p.X = (point.X - _groundZero.X) / (float)(10.0 / 7.0);
                p.Y = (point.Y - _groundZero.Y) / (float)(10.0 / -7.0);
            }
            else if (SensorLocation == 1) // left
            {
                // Left mounting: sensor X comes from the screen Y offset and sensor Y from the
                // screen X offset, mirroring the forward swap.
                p.X = (point.Y - _groundZero.Y) / (float)(10.0 / 7.0);
                p.Y = (point.X - _groundZero.X) / (float)(10.0 / 7.0);
            }
            else if (SensorLocation == 2) // rear
            {
                p.X = (point.X - _groundZero.X) / (float)(10.0 / -7.0);
                p.Y = (point.Y - _groundZero.Y) / (float)(10.0 / 7.0);
            }
            else if (SensorLocation == 3) // right
            {
                p.X = (point.Y - _groundZero.Y) / (float)(10.0 / -7.0);
                p.Y = (point.X - _groundZero.X) / (float)(10.0 / -7.0);
            }
            return p;
        }

        /// <summary>
        /// Applies the point inverse element by element; the result has the input's length.
        /// </summary>
        private LorvoRa.FPoint[] TransformLocationToSensor(LorvoRa.FPoint[] points)
        {
            LorvoRa.FPoint[] rP = new LorvoRa.FPoint[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                rP[i] = TransformLocationToSensor(points[i]);
            }

            return rP;
        }

        /// <summary>
        /// Only divides position and size by ZoomFactor*DpiFactor, with no rotation and no
        /// ground-zero offset. Width and height are truncated toward zero by the int casts; for
        /// example, width 75 at a factor of 1.5 gives 50.
        /// </summary>
        private Rectangle UnadjustLocation(Rectangle rect)
        {
            //transform the point the click was at back to sensor relative
            LorvoRa.FPoint p = new LorvoRa.FPoint(rect.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor), rect.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
            int width = (int)(rect.Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
            int height = (int)(rect.Height / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

            return new Rectangle(p.Point.X, p.Point.Y, width, height);
        }

        /// <summary>
        /// Divides each point by ZoomFactor*DpiFactor into a new array, leaving the input
        /// unchanged.
        /// </summary>
        private LorvoRa.FPoint[] UnadjustLocation(LorvoRa.FPoint[] points)
        {
            LorvoRa.FPoint[] rP = new LorvoRa.FPoint[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                rP[i] = new LorvoRa.FPoint(points[i].X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor), points[i].Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
            }

            return rP;
        }

        private LorvoRa.FPoint UnadjustLocation(LorvoRa.FPoint point)
        {
            return new LorvoRa.FPoint(point.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor), point.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
        }
        #endregion

        /// <summary>
        /// Undo behaves as a toggle per tab, and the icon flips between 0 and 1 each press. Tab 1
        /// swaps thresholds or lane lists with their undo copies. Tab 2 alternates between loading
        /// the sensor's stored zones and channels and restoring the edits. Tab 3 swaps thresholds
        /// only when an undo list exists.
        /// </summary>
        private void UndoBtnClick(object sender)
        {
            if (CurrentTab == 1)
            {
                if (_overlayThreshold)
                {
                    ClosePopups(null);
                    //swap config and undo
                    ArrayList newList = new ArrayList();
                    // Both lists are rebuilt from fresh int array copies, so no array is shared
                    // between _thresholdCfg and _undoThresholds and later edits of one cannot
                    // change the other.
                    for (int i = 0; i < _undoThresholds.Count; i++)
                    {
                        int[] th = new int[((int[])_undoThresholds[i]).Length];
                        ((int[])_undoThresholds[i]).CopyTo(th, 0);
                        newList.Add(th);
                    }
                    _undoThresholds.Clear();
                    for (int i = 0; i < _thresholdCfg.Count; i++)
                    {
                        int[] th = new int[((int[])_thresholdCfg[i]).Length];
                        ((int[])_thresholdCfg[i]).CopyTo(th, 0);
                        _undoThresholds.Add(th);
                    }
                    _thresholdCfg = newList;
                }
                else
                {
                    // The temporary copy keeps the edit lanes, because _editLaneList is
                    // overwritten from the undo list before the undo list receives them.
                    LaneList tempLL = new LaneList(_editLaneList.Lanes, _editLaneList.Type); // make copy
                    _editLaneList.CopyList(_undoLaneList);
                   _undoLaneList.CopyList(tempLL);
                }
            }
            if (CurrentTab == 2)
            {
                ClosePopups(null);
                // Converts the button's string index to a channel index, wrapping 0 to 15; for
                // example, index 3 gives channel 2.
                int currChan = _channelBtn.StringIndex;
                if (currChan == 0) currChan = 15;
                else currChan--;

                // Same wrap for zones: string index 0 maps to the last entry of _activeZoneIndex.
                int currZone = _zoneBtn.StringIndex - 1;
                if (currZone == -1) currZone = _activeZoneIndex.Length - 1;

                // Non-null buffers mean the previous press loaded the sensor configuration, so
                // this press puts the saved edits back.
                if (_undoZones != null && _undoChannels != null)
                {
                    // The buffers were created with the lengths of _zoneCfg and _channelCfg in the
                    // branch below, so the indices line up.
                    for (int i = 0; i < _zoneCfg.Length; i++)
                        _zoneCfg[i] = _undoZones[i].Copy();
                    for (int i = 0; i < _channelCfg.Length; i++)
                        _channelCfg[i] = _undoChannels[i].Copy();
                    _minPulseWidth = _undoMinPulseWidth;
                    _pulsedChanPulseWidth = _undoPulsedChanPulseWidth;
                    // Each open dialog gets the new references, because the entries in _zoneCfg
                    // and _channelCfg were replaced rather than modified.
                    if (_outputSettingsDlg != null) _outputSettingsDlg.ChannelChanged(ref _channelCfg, _minPulseWidth, _pulsedChanPulseWidth);
                    if (_channelOutputSettingsDlg != null) _channelOutputSettingsDlg.ChannelChanged(ref _channelCfg[currChan]);
                    if (_zoneDlg != null) _zoneDlg.ChangeZone(ref _zoneCfg[_activeZoneIndex[currZone]], _channelCfg);
                    if (_channelDlg != null) _channelDlg.ChangeChannel(ref _channelCfg[currChan]);
                    if (_channelMapDlg != null) _channelMapDlg.ChangeChannels(ref _channelCfg);
                    // Clearing both buffers makes the next press take the sensor-loading branch
                    // again.
                    _undoChannels = null; _undoZones = null;
                }
                else
                {
                    _undoZones = new Zone[_zoneCfg.Length];
                    for (int i = 0; i < _zoneCfg.Length; i++)
                        _undoZones[i] = _zoneCfg[i].Copy();
                    // Only indices the sensor reports are overwritten; any extra local slots keep
                    // their current values, which were also backed up above.
                    for (int i = 0; i < _zoneCfg.Length; i++)
                    {
                        if (i < SSXDriver.CurrentSensor.Zones.Count) _zoneCfg[i] = SSXDriver.CurrentSensor.Zones[i].Copy();
                    }

                    _undoChannels = new Channel[_channelCfg.Length];
                    for (int i = 0; i < _channelCfg.Length; i++)
                        _undoChannels[i] = _channelCfg[i].Copy();

                    for (int i = 0; i < _channelCfg.Length; i++)
                    {
                        if (i < SSXDriver.CurrentSensor.Channels.Count)
                            _channelCfg[i] = SSXDriver.CurrentSensor.Channels[i].Copy();
                    }

                    _undoMinPulseWidth = _minPulseWidth;
                    // The sensor's MinChannelWidth and MinPulseWidth replace the local pulse
                    // widths after the old values are kept for undo.
                    _minPulseWidth = SSXDriver.CurrentSensor.Settings.MinChannelWidth;
                    _undoPulsedChanPulseWidth = _pulsedChanPulseWidth;
                    _pulsedChanPulseWidth = SSXDriver.CurrentSensor.Settings.MinPulseWidth;
                    if (_outputSettingsDlg != null) _outputSettingsDlg.ChannelChanged(ref _channelCfg, _minPulseWidth, _pulsedChanPulseWidth);
                    if (_channelOutputSettingsDlg != null) _channelOutputSettingsDlg.ChannelChanged(ref _channelCfg[currChan]);
                    if (_zoneDlg != null) _zoneDlg.ChangeZone(ref _zoneCfg[_activeZoneIndex[currZone]], _channelCfg);
                    if (_channelDlg != null) _channelDlg.ChangeChannel(ref _channelCfg[currChan]);
                    if (_channelMapDlg != null) _channelMapDlg.ChangeChannels(ref _channelCfg);
                }
                // Runs after either branch, because both replace the zone configuration.
                InitZonesArray();
            }
            if (CurrentTab == 3)
            {
                ClosePopups(null);
                if (_overlayThreshold)
                {
                    if (_undoThresholds != null)
                    {
                        ArrayList newList = new ArrayList();
                        for (int i = 0; i < _undoThresholds.Count; i++)
                        {
                            int[] th = new int[((int[])_undoThresholds[i]).Length];
                            ((int[])_undoThresholds[i]).CopyTo(th, 0);
                            newList.Add(th);
                        }
                        _undoThresholds.Clear();
                        for (int i = 0; i < _thresholdCfg.Count; i++)
                        {
                            int[] th = new int[((int[])_thresholdCfg[i]).Length];
                            ((int[])_thresholdCfg[i]).CopyTo(th, 0);
                            _undoThresholds.Add(th);
                        }
                        _thresholdCfg = newList;
                    }
                }
            }

            // update gui
            if (_undoBtn.IconIndex == 0) _undoBtn.IconIndex = 1;
            else _undoBtn.IconIndex = 0;

            // Repaints the whole form so the swapped zones, lanes or thresholds show.
            Refresh();
        }

		/// <summary>
		/// Invalidates the measurement rectangles if they are shown, then derives _oldLocation from
		/// _newLocation: shifted left and up by the scaled NON_COUNTING_ZONE_WIDTH, and grown by a
		/// scaled 40 in each dimension.
		/// </summary>
		private void UpdateSelZone()
		{
			if (_showMeasurements && _zoneMeasureRects != null)
			{
				for (int i = 0; i < _zoneMeasureRects.Length; i++) 
				{
					Rectangle r = _zoneMeasureRects[i];
					Invalidate(_zoneMeasureRects[i]);
				}
			}

			int val = BaseGlobals.MultiAdjust(NON_COUNTING_ZONE_WIDTH, true, true);
			int sizeUpAdjust = BaseGlobals.MultiAdjust(40, true, true);
			_oldLocation = new Rectangle(_newLocation.X - val, _newLocation.Y - val, _newLocation.Width + sizeUpAdjust,
			                             _newLocation.Height + sizeUpAdjust);

			Refresh();
		}


		/// <summary>
		/// Keeps _topZone, the deactivated zone offered in the home slot, current after a click. If
		/// another zone was clicked, it only fills an empty slot with the first deactivated zone.
		/// If the mouse moved on both axes while the slot zone is still deactivated, the slot
		/// stays. Otherwise it advances to the next deactivated zone.
		/// </summary>
		private void UpdateTopZone()
		{
            if (_zoneClicked != _topZone)
            {
                if (_topZone == -1)
                {
                    for (int i = 0; i < _zoneCfg.Length; i++)
                    {
                        if (_zoneCfg[i].State == Zone.ZoneState.Deactivated)
                        {
                            _topZone = i;
                            break;
                        }
                    }
                }
                else
                    return;
                if (_topZone == -1) return;
            }

            if (_mouseDownX != _mouseMoveX)
            {
                if (_mouseDownY != _mouseMoveY)
                {
                    if (_zoneCfg[_topZone].State == Zone.ZoneState.Deactivated) return;
                }
            }

            int v = _topZone;
            // Searches forward from _topZone with wraparound for a deactivated zone. Example,
            // states [D,A,A,D] with _topZone 1: 2 is skipped, then 3 is chosen. With no
            // deactivated zone, the search returns to _topZone and yields -1. If _topZone is
            // itself the only deactivated zone, it stays selected.
            while (++v >= _zoneCfg.Length || _zoneCfg[v].State != Zone.ZoneState.Deactivated)
            {
                if (v >= _zoneCfg.Length) v = 0;
                if (v != _topZone && _zoneCfg[v].State != Zone.ZoneState.Deactivated)
                {
                    continue;
                }
                if (_zoneCfg[v].State != Zone.ZoneState.Deactivated)
                    v = -1;
                break;
            }
            _topZone = v;

		}
		//selected zone has been moved or sized - update sensor config array

		private void UpdateSelZoneLocation()
		{
            // Converts the dragged screen polygon to sensor coordinates, then requires every
            // screen vertex to pass IsPointInBeamP before accepting the shape.
            Polygon p = new Polygon(ScreenToSensor(_zoneBounds[ZoneNumber].FPoints));
            bool valid = true;

            for (int i = 0; i < _zoneBounds[ZoneNumber].Points.Length; i++)
            {
                if (!IsPointInBeamP(_zoneBounds[ZoneNumber].FPoints[i]))
                {
                    valid = false;
                    break;
                }
            }

            if (valid)
            {
                // A zone dropped validly from the home slot is activated as NotCounting.
                if (_zoneCfg[ZoneNumber].State == Zone.ZoneState.Deactivated)
                {
                    _zoneCfg[ZoneNumber].State = Zone.ZoneState.NotCounting;
                }
                _zoneCfg[ZoneNumber].Polygon = p.FPoints;
            }
            else
            {
                // An active zone dropped outside the beam becomes the slot zone again; its bounds
                // are reset to the home rectangle's polygon.
                if (_zoneCfg[ZoneNumber].State != Zone.ZoneState.Deactivated)
                {
                    _topZone = ZoneNumber;
                }
                _zoneCfg[ZoneNumber].State = Zone.ZoneState.Deactivated;
                _zoneBounds[ZoneNumber] = CreateZonePolygon(_zoneHomeBounds);
            }
            // After a valid placement this may advance _topZone past the zone just placed.
            UpdateTopZone();
            // Any edit discards the undo buffers, so the next undo press loads the sensor
            // configuration; icon 0 marks that state.
            _undoZones = null;
            _undoMinPulseWidth = _minPulseWidth;
            _undoPulsedChanPulseWidth = _pulsedChanPulseWidth;
            _undoChannels = null;
            _undoBtn.Enabled = true;
            _undoBtn.IconIndex = 0;

            AdjustForActiveZones();
		}

		/// <summary>
		/// Needs at least four points and reads only the first four. It rejects the shape when
		/// opposite sides cross, which would form a bow-tie. Adjacent sides are not tested.
		/// </summary>
		bool ValidateZonePolygon(LorvoRa.FPoint[] points)
		{ //expects sensor relative points
			LorvoRa.Line l1 = new LorvoRa.Line(points[0],points[1]);
			LorvoRa.Line l2 = new LorvoRa.Line(points[1],points[2]);
			LorvoRa.Line l3 = new LorvoRa.Line(points[2],points[3]);
			LorvoRa.Line l4 = new LorvoRa.Line(points[3],points[0]);
			if (l1.IntersectsWith(l3) || l2.IntersectsWith(l4)) return false;
			return true;
		}

		private void ZoneBtnClick(object sender)
		{
			// Same index wrap as in UndoBtnClick: string index 0 selects the last active zone.
			int currZone = _zoneBtn.StringIndex - 1;
			if (currZone == -1) currZone = _activeZoneIndex.Length - 1;

			// A label of the localized "Z" followed by "?" means no zone is active, so a message
			// is shown instead of the zone dialog.
			if (_zoneBtn.Strings[currZone] == SSMMatrixStrings.STR("Z") + "?")
			{
				Rectangle r = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				MessageDlg md = new MessageDlg(SSMMatrixStrings.STR("Activate at least one zone."), 4, true, r);
				md.Text = SSMMatrixStrings.STR("Activate zone?");
				md.Icon = Icon;
				md.ShowDialog();
				return;
			}

			ClosePopups(_zoneDlg);

			ZoneNumber = _activeZoneIndex[currZone];

			LorvoRa.Polygon p = _zoneBounds[ZoneNumber];

			// The selection rectangle extends a scaled 40 beyond the polygon's bounds on each
			// side: it is shifted by 40 and grown by 80.
			int val = BaseGlobals.MultiAdjust(40, true, true);
			int sizeUpAdjust = BaseGlobals.MultiAdjust(80, true, true);
			_newLocation = new Rectangle((int)p.Left - val, (int)p.Bottom - val,
			                             (int)(p.Right - p.Left) + sizeUpAdjust,
			                             (int)(p.Top - p.Bottom) + sizeUpAdjust);

			UpdateSelZone();
			_firstAdjust = true;
			// Recorded so that ZoneDlgMoveZone can roll back an edit made in the dialog that
			// leaves the beam.
			_lastValidZoneLocation = _zoneCfg[ZoneNumber].Polygon;

			if (_zoneDlg == null)
			{

				_zoneDlg = new ZoneDlg(ref _zoneCfg[_activeZoneIndex[currZone]], _channelCfg, _sensorLocation);
				_zoneDlg.Width = BaseGlobals.MultiAdjust(_zoneDlg.Width, true, true);
				_zoneDlg.Height = BaseGlobals.MultiAdjust(_zoneDlg.Height, true, true);
				_zoneDlg.MoveZone += new ZoneDlg.ZoneDlgEvent(ZoneDlgMoveZone);
				_zoneDlg.SelectZone += new ZoneDlg.ZoneDlgEvent(ZoneDlgSelectZone);
				_zoneDlg.Zones = _zoneCfg;
				_zoneDlg.CountEvent += new ZoneDlg.CountingZoneStateChangedEvent(_zoneDlg_CountEvent);
				CreatePopup(_zoneDlg, SSMMatrixStrings.STR("Zone Settings"), false);
				BaseFormPopup.Closed += new EventHandler(BaseFormPopupClosed);
				// While the saved X is still 99999, a default position is computed: centred
				// horizontally on the form and 235 below its top.
				if (_zonePopupLoc.X == 99999) _zonePopupLoc = new Point(Location.X + (Width - _zoneDlg.Width) / 2, Location.Y + 235);
			}
			else
			{
				// When the dialog is already open, it is pointed at the new zone and brought
				// forward instead of being created again.
				_zoneDlg.ChangeZone(ref _zoneCfg[_activeZoneIndex[currZone]], _channelCfg);
				BaseFormPopup.BringToFront();
			}
		}
		/// <summary>
		/// When the dialog changes a zone's counting state, the polygon is reshaped and then passed
		/// through the move handler for the beam check and redraw. The return value and the points
		/// argument are ignored.
		/// </summary>
		void _zoneDlg_CountEvent(object sender, LorvoRa.FPoint[] points)
		{
            UpdateSelectZoneSize();
            ZoneDlgMoveZone(this, ZoneNumber);
		}
        /// <summary>
        /// Updates to zone polygon of SelectedZone if the zone is within the beam
        /// </summary>
        bool UpdateSelectZoneSize()
        {
            // Applies only to polygons with more than one side. Side 0 is the base, and the side
            // lines come from its perpendicular helpers with argument 2 for non-counting zones and
            // 20 for counting zones. The quadrilateral is base PointB, B-side end, A-side end,
            // base PointA. The PointB ends are tried first, then the PointA ends. A non-counting
            // zone falls back to argument 3 without a beam check, and a counting zone returns
            // false without assigning a polygon.
            if (new Polygon(_zoneCfg[ZoneNumber].Polygon).NumSides > 1)
            {
                LorvoRa.Line l, l1, l2;
                if (!_zoneCfg[ZoneNumber].IsCounting)
                {
                    SetupSmallZone(ZoneNumber);
                    l = new Polygon(_zoneCfg[ZoneNumber].Polygon).Sides[0];
                    l1 = l.GetPointAPerpLine(2);
                    l2 = l.GetPointBPerpLine(2);
                }
                else
                {
                    SetupNormalZone(ZoneNumber);
                    l = new Polygon(_zoneCfg[ZoneNumber].Polygon).Sides[0];
                    l1 = l.GetPointAPerpLine(20);
                    l2 = l.GetPointBPerpLine(20);
                }
                LorvoRa.FPoint[] pts = new FPoint[4];
                pts[0] = l.PointB;

                if (IsPointInBeamSensorCoordinates(l1.PointB) && IsPointInBeamSensorCoordinates(l2.PointB))
                {
                    pts[1] = l2.PointB;
                    pts[2] = l1.PointB;
                }
                else if (IsPointInBeamSensorCoordinates(l1.PointA) && IsPointInBeamSensorCoordinates(l2.PointA))
                {
                    pts[1] = l2.PointA;
                    pts[2] = l1.PointA;
                }
                else
                {
                    if (!_zoneCfg[ZoneNumber].IsCounting)
                    {
                        l1 = l.GetPointAPerpLine(3);
                        l2 = l.GetPointBPerpLine(3);
                        pts[1] = l2.PointB;
                        pts[2] = l1.PointB;
                    }
                    else
                        return false; // point way outside
                }
                pts[3] = l.PointA;
                _zoneCfg[ZoneNumber].Polygon = pts;
                // The node indices are cached so that ZoneNodesOverlap can use them for this zone.
                _smallZoneNodes[ZoneNumber] = _zoneCfg[ZoneNumber].GetNodeIndices();
            }
            return true;
        }

        /// <summary>
        /// Rejects a polygon with any point outside the beam by restoring _lastValidZoneLocation
        /// and rebuilding its screen bounds. A valid polygon becomes the new rollback point, gets
        /// fresh screen bounds and selection rectangle, and resets undo.
        /// </summary>
        private void ZoneDlgMoveZone(object sender, int index)
		{
			if (!BeamContainsAllPoints(_zoneCfg[index].Polygon, false))
			{
				_zoneCfg[index].Polygon = _lastValidZoneLocation;
				LorvoRa.Polygon sp = new LorvoRa.Polygon(TransformLocation(_zoneCfg[index].Polygon));
				sp = new LorvoRa.Polygon(BaseGlobals.MultiAdjust(sp.FPoints, true, true, false));
				_zoneBounds[index] = sp;

				UpdateSelZone();

				return;
			}

			_lastValidZoneLocation = _zoneCfg[index].Polygon;
			
			// Sensor coordinates go through TransformLocation first, and then MultiAdjust applies
			// the zoom and DPI scaling.
			LorvoRa.Polygon tempP = new LorvoRa.Polygon(TransformLocation(_zoneCfg[index].Polygon));
			tempP = new LorvoRa.Polygon(BaseGlobals.MultiAdjust(tempP.FPoints, true, true, false));
			_zoneBounds[index] = tempP;

			int val = BaseGlobals.MultiAdjust(40, true, true);
			int sizeUpAdjust = BaseGlobals.MultiAdjust(80, true, true);
			_newLocation = new Rectangle((int)tempP.Left - val, (int)tempP.Bottom - val,
			                             (int)(tempP.Right - tempP.Left) + sizeUpAdjust,
			                             (int)(tempP.Top - tempP.Bottom) + sizeUpAdjust);

			_firstAdjust = true;
			_undoChannels = null;
			_undoZones = null;
			_undoMinPulseWidth = _minPulseWidth;
			_undoPulsedChanPulseWidth = _pulsedChanPulseWidth;
			_undoBtn.Enabled = true;
			_undoBtn.IconIndex = 0;

			UpdateSelZone();
		}

		private void ZoneDlgToggleChannel(object sender, int index)
		{
			// Toggles whether the current zone is mapped to the given channel; any change discards
			// the undo buffers.
			_channelCfg[index].MappedZones[ZoneNumber] = !_channelCfg[index].MappedZones[ZoneNumber];
            
			_undoZones = null;
			_undoChannels = null;
			_undoMinPulseWidth = _minPulseWidth;
			_undoPulsedChanPulseWidth = _pulsedChanPulseWidth;
			_undoBtn.Enabled = true;
			_undoBtn.IconIndex = 0;
		}

		/// <summary>
		/// Returns true at the first local zone that differs from the sensor's copy; CompareTo
		/// returning false means different. Slots beyond the sensor's zone count are ignored, and
		/// _undoChannels is cleared as a side effect.
		/// </summary>
		private bool ZoneChangesMade()
		{
			_undoChannels = null;
			for (int i = 0; i < _zoneCfg.Length; i++)
			{
				if (i >= SSXDriver.CurrentSensor.Zones.Count) continue;
				if (!_zoneCfg[i].CompareTo(SSXDriver.CurrentSensor.Zones[i])) return true;
			}
			return false;
		}
		private bool ZoneChanged(int idx)
		{
			// An index outside either list counts as unchanged.
			if (idx >= _zoneCfg.Length || idx >= SSXDriver.CurrentSensor.Zones.Count) return false;
			if (!_zoneCfg[idx].CompareTo(SSXDriver.CurrentSensor.Zones[idx])) return true;
			return false;
		}

		//======================================================
		//=========================Zone click handlers ====================
		//======================================================

		//====================================================
		//zone click

		bool ZoneClick(Point pt)
		{
			// Hit-tests the zones. On a hit, the zone is selected and dragging starts; when a node
			// is grabbed (_zonePoint >= 0), the method returns before the body-drag offsets are
			// set. A miss below a scaled 42 outside the beam deselects, and the plus and minus
			// rectangles set their flags.
			_zoneClicked = GetZoneClicked(pt);
			bool doUpdate = true;

			if (_zoneClicked != -1)
			{
				if (_zoneClicked != ZoneNumber) doUpdate = true;
				ZoneNumber = _zoneClicked;

				//Create rect bounds around zone for dragging
				_zoneDrag = true;
				if (_zonePoint >= 0) return true;

				int yPos = pt.Y;
				// Rounds an odd Y down to even, for example 101 to 100, and uses it for the click
				// point and the Y offsets.
				if (yPos % 2 > 0) yPos--;
				_clickPoint = new Point(pt.X, yPos);


				Polygon zp = _zoneBounds[_zoneNumber];

				for (int i = 0; i < zp.Points.Length; i++)
				{
					int yOffset = 1;
					int xOffset = 1;
					if (pt.X > zp.Points[i].X) xOffset = -1;
					if (pt.Y > zp.Points[i].Y) yOffset = -1;

					// The sign flip always makes the offset vertex minus click; for example,
					// vertex X 50 with click 60 gives -10.
					_clickXOffset[i] = Math.Abs(zp.Points[i].X - pt.X) * xOffset;
					_clickYOffset[i] = Math.Abs(zp.Points[i].Y - yPos) * yOffset;


					// Slot 4 stores the offsets of the vertices lying on the left edge and the
					// bottom edge, so the arrays need at least five entries.
					if (zp.Left == zp.FPoints[i].X)
					{
						_clickXOffset[4] = Math.Abs(zp.Points[i].X - pt.X) * xOffset;
					}
					if (zp.Bottom == zp.FPoints[i].Y)
					{
						_clickYOffset[4] = Math.Abs(zp.Points[i].Y - yPos) * yOffset;
					}
				}


				_newLocation = new Rectangle((int)zp.Left, (int)zp.Bottom,
				                             (int)(zp.Right - zp.Left),
				                             (int)(zp.Top - zp.Bottom));

				int val = BaseGlobals.MultiAdjust(NON_COUNTING_ZONE_WIDTH, true, true);
				int sizeUpAdjust = BaseGlobals.MultiAdjust(40, true, true);
				_newLocation = new Rectangle(_newLocation.X - val, _newLocation.Y - val, _newLocation.Width + sizeUpAdjust,
				                             _newLocation.Height + sizeUpAdjust);

                if (doUpdate) UpdateSelZone();

                return true;
			}
			if (!IsPointInBeamP(new FPoint(pt.X,pt.Y)) && pt.Y >  BaseGlobals.MultiAdjust(42, true, true))
			{
				_zoneNumber = -1;
				Refresh();
			}
			if (_plusZoneRect.Contains(pt))
			{
				_plusClicked = true;

				// The invalidated area is two scaled pixels larger than the button, so its right
				// and bottom edges repaint too.
				Rectangle invalidateR = new Rectangle(_plusZoneRect.X, _plusZoneRect.Y,
				                                      _plusZoneRect.Width + BaseGlobals.MultiAdjust(2, true, true),
				                                      _plusZoneRect.Height + BaseGlobals.MultiAdjust(2, true, true));
				Invalidate(invalidateR);

				return true;
			}
			if (_minusZoneRect.Contains(pt))
			{
                _minusClicked = true;
				Rectangle invalidateR = new Rectangle(_minusZoneRect.X, _minusZoneRect.Y,
				                                      _minusZoneRect.Width + BaseGlobals.MultiAdjust(2, true, true),
				                                      _minusZoneRect.Height + BaseGlobals.MultiAdjust(2, true, true));
				Invalidate(invalidateR);
				return true;
			}
			return false;
		}

        /// <summary>
        /// Treats nodes as overlapping when scaled squares centred on them intersect. With val 9,
        /// val/2 is 4 by integer division, so each square spans pt-4 to pt+5.
        /// </summary>
        bool ZoneNodesOverlap(FPoint[] points, int idx, FPoint pt)
		{
			
			int val = BaseGlobals.MultiAdjust(9, true, true);
			// Counting zones use only two nodes from the cached indices, rebuilt when fewer than
			// two are stored. pt is tested against the node that is not being dragged (0 or 1)
			// after SensorToScreen, using smaller squares of scaled size 6; idx is ignored here.
			if (_zoneCfg[ZoneNumber].IsCounting)
			{
                Polygon p = new Polygon(_zoneCfg[ZoneNumber].Polygon);

                if (_smallZoneNodes[ZoneNumber].Count < 2)
                {
                    _smallZoneNodes[ZoneNumber] = _zoneCfg[ZoneNumber].GetNodeIndices();
                }
                points = SmallZones.NodeFPoints(p, _smallZoneNodes[ZoneNumber]);
                int otherZonePoint = 0;
                if (_zonePoint == 0) otherZonePoint = 1;
                FPoint p1 = SensorToScreen(points[otherZonePoint]);
                
				val = BaseGlobals.MultiAdjust(6, true, true);
				Rectangle r = new Rectangle((int)(pt.X - val / 2), (int)(pt.Y - val / 2), val, val);
                Rectangle r2 = new Rectangle((int)(p1.X - val / 2), (int)(p1.Y - val / 2), val, val);
                
				if (r.IntersectsWith(r2)) return true;
                return false;
			}
			// For other zones, every point except idx is compared directly with pt, so the caller
			// must pass both in the same coordinates.
			for (int i = 0; i < points.Length; i++)
			{
			    if (i == idx) continue;
                Rectangle r = new Rectangle((int)(pt.X - val / 2), (int)(pt.Y - val / 2), val, val);
                Rectangle r2 = new Rectangle((int)(points[i].X - val / 2), (int)(points[i].Y - val / 2), val, val);

                if (r.IntersectsWith(r2)) return true;
			}
			return false;
		}

		private void ZonePopupClosed(object sender, EventArgs e)
		{
			// Saves the popup position for the next opening, and clears _zoneDlg so that
			// ZoneBtnClick creates a new dialog.
			_zonePopupLoc = BaseFormPopup.Location;
			_zoneDlg = null;
		}

		private void DrawLanesImage()
		{
			// Draws the lanes on a full-size bitmap, then copies a scaled 202-square region
			// starting at (21,81) into _lanesImage by drawing the bitmap at a negative offset.
			_lanesX = BaseGlobals.MultiAdjust(21, true, true);
			_lanesY = BaseGlobals.MultiAdjust(81, true, true);

			Bitmap bmp = new Bitmap(_bitmap.Width, _bitmap.Height);
			Graphics g = Graphics.FromImage(bmp);
			g.Clear(MatrixColors._VerifyLanesDefault);
			DrawLanes(g);

			_lanesImage = new Bitmap(BaseGlobals.MultiAdjust(202, true, true), BaseGlobals.MultiAdjust(202, true, true));
			g = Graphics.FromImage(_lanesImage);
			
			BaseGlobals.DrawImage(g, bmp, 0 - _lanesX, 0 - _lanesY, true);
		}

		/// <summary>
		/// Moves the slot forward to the next deactivated zone with wraparound. Example, [D,A,D]
		/// with _topZone 0: it selects 2, and the next press wraps to 0. With _topZone -1 the
		/// search starts at index 0, and if no zone is deactivated the slot becomes -1.
		/// </summary>
		private void ZonePlusButtonClicked()
		{
			int index = _topZone;
			int start = index;

			if (start == -1) start = 0;
			while (++index >= _zoneCfg.Length || _zoneCfg[index].State != Zone.ZoneState.Deactivated)
			{
				if (index >= _zoneCfg.Length) index = 0;
				if (index != start && _zoneCfg[index].State != Zone.ZoneState.Deactivated) continue;
				if (_zoneCfg[index].State != Zone.ZoneState.Deactivated)
					index = -1;
				break;
			}
			_topZone = index;
			Invalidate(_zoneHomeBounds);
		}

		/// <summary>
		/// Mirror of the plus button, searching backwards. With _topZone -1 the first decrement
		/// goes below zero and wraps to the last zone.
		/// </summary>
		private void ZoneMinusButtonClicked()
		{
			int index = _topZone;
			int start = index;

			if (start == -1) start = 0;
			while (--index < 0 || _zoneCfg[index].State != Zone.ZoneState.Deactivated)
			{
				if (index < 0) index = _zoneCfg.Length - 1;
				if (index != start && _zoneCfg[index].State != Zone.ZoneState.Deactivated) continue;
				if (_zoneCfg[index].State != Zone.ZoneState.Deactivated)
					index = -1;
				break;
			}
			_topZone = index;
			Invalidate(_zoneHomeBounds);
		}

        #endregion Zone Functions
    }
}
