/*
 * Handles the setup form's save, restart and reboot actions, tab switching, and conversion between
 * screen and sensor coordinates. Save paths read edits from the form's working copies (lanes,
 * zones, channels, thresholds, orientation), write only the differences to the sensor, and mirror
 * each accepted value into the cached sensor settings so later comparisons see it. Each save
 * helper sets _saveFlash once a write is attempted or accepted, and the caller sends a single
 * SaveToFlashMsg at the end, only if the save reported success. TabSwitch runs SaveOnTabChange
 * before _currentTab changes, so a declined or failed save keeps the old tab. Screen-to-sensor
 * conversions go through TransformLocationToSensor and sensor-to-screen through TransformLocation
 * plus BaseGlobals.MultiAdjust.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using SSMCommon;
using System.Threading;


namespace VelroVan
{
	/// <summary>
	/// Main form for Lane, Channel, and Threshold configuration.
	/// </summary>
	public partial class SetupForm : BaseForm
	{
		/// <summary>
		/// Called when the restart/reboot dialog closes; result false skips all sensor actions and
		/// only closes the popup and drops the dialog reference.
		/// </summary>
		private void RestartRebootDlgEventNotice(object sender, bool result)
		{
			if(result)
			{
				_tracks.Clear();
				// Restart sensor app and keep current QTMS settings
				Cursor.Current = Cursors.WaitCursor;
				// Picks one of three modes from the dialog flags: neither flag is a plain app
				// restart, ResetBackground alone or with Reboot clears QTMS settings, and only
				// Reboot without ResetBackground reaches the hardware reboot branch.
				if(!_restartRebootDlg.Reboot && !_restartRebootDlg.ResetBackground) 
				{
					FetchSensorData fetchData = new FetchSensorData(new AutoLaneConfigResetMsg(AutoLaneConfigResetMsg.ConfigMode.AppRestart));
					fetchData.ResultsReady();
				}
				// Restart sensor app and delete QTMS settings (update background)
				else if(_restartRebootDlg.ResetBackground) 
				{
					FetchSensorData fetchData = new FetchSensorData(new AutoLaneConfigResetMsg(AutoLaneConfigResetMsg.ConfigMode.AppRestartAndClearQtms));
					fetchData.ResultsReady();
				}
				// Reboot sensor
				else  // Reboot (restart sensor hardware)
				{
					// Background lane and tracker fetchers are paused while the sensor is down and
					// resumed after the wait, whether or not the sensor answered.
					if(_fetchAutoLanes != null)
						_fetchAutoLanes.Pause = true;
					if(_fetchTrackers != null)
						_fetchTrackers.Pause = true;
					SSXMsg msg = new RebootSensorMsg();
					msg.Communicate();
					RebootingDlg dlg = new RebootingDlg();
					dlg.Width = BaseGlobals.Zoom(dlg.Width);
					dlg.Height = BaseGlobals.Zoom(dlg.Height);
					CreatePopup(dlg, SSMMatrixStrings.STR("Sensor Rebooting"), false);
					dlg.Refresh();
					this.Refresh();
					Thread.Sleep(30);
					// The sensor is polled with IDConfigurationGetMsg up to 20 times, with a 30 ms
					// sleep between tries; each Communicate call can also block for its own
					// timeout plus the extra AddedTimeout.
					int seconds_to_wait = 20;
					int count = 0;
					IDConfigurationGetMsg tempMsg = new IDConfigurationGetMsg();
					tempMsg.AddedTimeout = 400;		// add another bit to the timeout... it's going to take a while
					while(!tempMsg.Communicate() && (count < seconds_to_wait))
					{
						count++;
						Thread.Sleep(30);
					}
					// A count below 20 means the poll loop ended because the sensor answered; only
					// then is the configuration reloaded, and only when no virtual file is in use.
					if(count < seconds_to_wait)
					{
						if(SSXDriver.CurrentSensor.VirtualFile == null)
							SSXDriver.CurrentSensor.GetConfig();
					}
					if(_fetchAutoLanes != null)
						_fetchAutoLanes.Pause = false;
					if(_fetchTrackers != null)
						_fetchTrackers.Pause = false;

					dlg.Hide();
					BaseFormPopup.Close();
				}
				// After any of the three modes the auto-lane polling is stopped, the auto-lane
				// list emptied and the auto configuration fetched again from scratch.
				Cursor.Current = Cursors.Default;
				if(_autoLaneTimer != null)
					_autoLaneTimer.Enabled = false;
				if(_fetchAutoLanes != null)
					_fetchAutoLanes.Cancel();
				_autoLaneList.EmptyList();
				this.Refresh();
				FetchAutoLaneConfig();
			}
			BaseFormPopup.Close();
			_restartRebootDlg = null;
		}

		/// <summary>
		/// Clears _saveFlash so only writes made by this click can trigger the final flash save.
		/// </summary>
		private void SaveBtnClick(object sender)
		{
			_saveFlash = false;
			Cursor.Current = Cursors.WaitCursor;

			// Close any popups ...
			ClosePopups(null);

			// Save Lanes (if lane tab)
			bool rstat = false;		// success indicator
			// Tab 1 saves lanes, then thresholds only if the lane save succeeded and thresholds
			// were received, so rstat ends up holding the threshold result in that case.
			if(_currentTab == 1)
			{
				bool lanestat = SaveLanes();		// success indicator
				rstat = lanestat;

				Cursor.Current = Cursors.WaitCursor;
				
				if(rstat && SSXDriver.CurrentSensor.Settings.ThresholdsReceived)		// updates to thesholds may be made in this dialog too
				{
					rstat = SaveThresholds();
					Cursor.Current = Cursors.WaitCursor;
				}

				// The confirmation depends on the lane result alone, so it still shows when the
				// following threshold save fails.
				if(lanestat && _editLaneList.SavedLanes)		// inform user that lanes changes were saved
				{
					Rectangle toprect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
					MessageDlg tdlg = new MessageDlg(SSMMatrixStrings.STR("Lane configuration changes saved."), 6, true, toprect, 2000, 140, 80);
					tdlg.Text = SSMMatrixStrings.STR("Changes saved");
					tdlg.Icon = this.Icon;
					tdlg.ShowDialog();
				}
				// The orientation check does not look at rstat; a changed orientation is sent and
				// flagged for flash whenever it differs from the driver's value.
				if(_sensorLocation != SSXDriver.UIOrientation)
				{
					// update the sensor with the new orientation value
					SSXDriver.UIOrientation = _sensorLocation;
					FetchSensorData fetchData = new FetchSensorData(new UIOrientationSetMsg() { Orientation = _sensorLocation });
					fetchData.ResultsReady();
					_saveFlash = true;
				}
			}
			// Save Channels and Zones (if channel tab)
			if(_currentTab == 2)
			{
				rstat = SaveChannelsAndZones();
			}
			// Save Thresholds (if thresholds tab)
			if(_currentTab == 3)
			{
				rstat = SaveThresholds();
			}
			// Save config to flash if any of the tabs indicated this is required
			if(rstat && _saveFlash)
			{
				// One flash write covers every change made above; it is skipped if the tab's save
				// reported failure.
				FetchSensorData fetchData = new FetchSensorData(new SaveToFlashMsg());
				fetchData.ResultsReady();
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Validates every configured zone first, so one invalid polygon aborts before anything is
		/// written; then writes changed zones, changed channels and the two pulse widths, and
		/// returns false if any write failed.
		/// </summary>
		private bool  SaveChannelsAndZones()
		{
			bool retStat = true;		// set to false if a failure occurs on writing to sensor
			bool changesMade = false;
			// validate the zone dimension data
			for(int i = 0; i < _zoneCfg.Length; i++)
			{
				if((_zoneCfg[i].State != Zone.ZoneState.Unconfigured) && ValidateZonePolygon(_zoneCfg[i].Polygon) == false)
				{
					Rectangle toprect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
					MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Invalid zone configuration!"), 4, true, toprect);
					dlg.Text = SSMMatrixStrings.STR("Invalid zone");
					dlg.Icon = this.Icon;
					dlg.ShowDialog();
					return false;
				}
			}
			for(int j = 0; j < _zoneCfg.Length; j++)
			{
				if(ZoneChanged(j))
				{
					// Points are reordered before sending, and for counting zones the node indices
					// are cached from the reordered polygon.
					_zoneCfg[j].Polygon = SortZonePoints(_zoneCfg[j].Polygon);
					if(_zoneCfg[j].IsCounting)
						_smallZoneNodes[j] = _zoneCfg[j].GetNodeIndices();
					// _saveFlash is set before the write result is known, so a failed SetZone
					// still marks flash as needed.
					_saveFlash = true;
					if(SSXDriver.CurrentSensor.SetZone(_zoneCfg[j]))
					{
						changesMade = true;
					}
					else
					{
						retStat = false;
					}
				}
			}
			for(int j = 0; j < _channelCfg.Length; j++)
			{
				if(ChannelChanged(j))
				{
					_saveFlash = true;
					if(SSXDriver.CurrentSensor.SetChannel(_channelCfg[j]))
					{
						changesMade = true;
					}
					else
					{
						retStat = false;
					}
					// _selectedChannel for a changed channel becomes true only for the TwoSensor,
					// ShiftedLoop and SixtyFourth states and false for any other state.
					if( (_channelCfg[j].State == Channel.ChannelState.TwoSensor) ||
						(_channelCfg[j].State == Channel.ChannelState.ShiftedLoop) ||
						(_channelCfg[j].State == Channel.ChannelState.SixtyFourth) )
					{
						_selectedChannel[j] = true;
					}
					else
					{
						_selectedChannel[j] = false;
					}
				}
			}
			// The first message leaves PulseType at its default and carries the minimum channel
			// width; the second sets the MinPulse sub-id for pulsed channels. Cached settings are
			// updated only after the sensor accepts the value.
			if(_minPulseWidth != SSXDriver.CurrentSensor.Settings.MinChannelWidth)
			{
				SSXMsg channelMsg = new SystemPulseWidthSetMsg() { PulseWidth = _minPulseWidth };
				if(channelMsg.Communicate())
				{
					changesMade = true;
					SSXDriver.CurrentSensor.Settings.MinChannelWidth = _minPulseWidth;
				}
				else
					retStat = false;
			}
			if(_pulsedChanPulseWidth != SSXDriver.CurrentSensor.Settings.MinPulseWidth)
			{
				SSXMsg channelMsg = new SystemPulseWidthSetMsg() { PulseType = SSXMsg.SystemPulseWidthSubIds.MinPulse, PulseWidth = _pulsedChanPulseWidth };
				if(channelMsg.Communicate())
				{
					changesMade = true;
					SSXDriver.CurrentSensor.Settings.MinPulseWidth = _pulsedChanPulseWidth;
				}
				else
					retStat = false;
			}
			// No dialog appears when nothing changed and nothing failed; a failure always shows
			// the error dialog even if some writes succeeded.
			if(retStat && changesMade)
			{
				_saveFlash = true;
				Rectangle toprect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
				MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Configuration changes saved."), 6, true, toprect, 2000, 140, 80);
				dlg.Text = SSMMatrixStrings.STR("Changes saved");
				dlg.Icon = this.Icon;
				dlg.ShowDialog();
			}
			else if(!retStat)
			{
				Rectangle toprect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
				MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Failed to save changes!"), 4, true, toprect);
				dlg.Text = SSMMatrixStrings.STR("Save failed!");
				dlg.Icon = this.Icon;
				dlg.ShowDialog();
			}
			return retStat;
		}

		/// <summary>
		/// Returns the lane list's own save result; on failure shows the list's ErrorString when it
		/// is non-empty, otherwise the generic message.
		/// </summary>
		private bool  SaveLanes()
		{
			string errStr = SSMMatrixStrings.STR("Failed to save lane configuration!");
			bool saveRet = _editLaneList.SaveLanes();
			if(saveRet)
			{
				// On success the saved list becomes a copy of the edit list, and _saveFlash
				// follows whether the list reports that lanes were actually saved.
				_savedLaneList.CopyList(_editLaneList);
				_saveFlash = _editLaneList.SavedLanes;		//  just to be safe
			}
			if(!saveRet)
			{
				if((_editLaneList.ErrorString != null) &&
					(_editLaneList.ErrorString.Length > 0) )
				{
					errStr = _editLaneList.ErrorString;
				}
				Invalidate();
				Rectangle toprect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height); 
				MessageDlg dlg = new MessageDlg(errStr, 4, true, toprect);
				dlg.Text = SSMMatrixStrings.STR("Save failed!");
				dlg.Icon = this.Icon;
				dlg.ShowDialog();
			}
			return saveRet;
		}

		/// <summary>
		/// Returns false with no dialog when thresholds were never received. Each cached row is
		/// compared bin by bin with the edited row, and only rows that differ are sent whole to the
		/// sensor.
		/// </summary>
		private bool SaveThresholds()
		{
			int i;
			int j;
			int[] t;
			bool rstat;
			bool retStat = true;		// set to false if a failure occurs on writing to sensor
			bool changesMade = false;
			if(!SSXDriver.CurrentSensor.Settings.ThresholdsReceived)
			{
				return false;
			}
			for(i = 0; i < SSXDriver.CurrentSensor.Settings.Thresholds.Length; i++)
			{
				t = SSXDriver.CurrentSensor.Settings.Thresholds[i];
				bool thChanged = false;
				for(j = 0; j < t.Length; j++)
				{
					// Rows whose index is at or past _thresholdCfg.Count never count as changed.
					// Example: cached row {10,20,30} and edited {10,25,30} differ at j=1, so the
					// loop breaks and row i is sent.
					if( (i < _thresholdCfg.Count) &&
						(t[j] != ((int[])_thresholdCfg[i])[j]) )
					{
						thChanged = true;
						break;
					}
				}
				if(thChanged)
				{
					changesMade = true;
					// On success the edited bins are copied into the cached row so the next
					// comparison finds no difference; a failure leaves the cache unchanged.
					rstat = new ThresholdTuningSetMsg(i) { Bins = (int[])_thresholdCfg[i] }.Communicate();
					if(rstat)
					{
						_saveFlash = true;
						((int[])_thresholdCfg[i]).CopyTo(SSXDriver.CurrentSensor.Settings.Thresholds[i], 0);	
					}
					else
					{
						retStat = false;
					}
				}
			}
			if(retStat && changesMade)
			{
				Rectangle toprect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
				MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Threshold changes saved."), 6, true, toprect, 2000, 140, 80);
				dlg.Text = SSMMatrixStrings.STR("Changes saved");
				dlg.Icon = this.Icon;
				dlg.ShowDialog();
			}
			if(!retStat)
			{
				string errStr = SSMMatrixStrings.STR("Failed to save threshold configuration!");
				Rectangle toprect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
				MessageDlg dlg = new MessageDlg(errStr, 4, true, toprect);
				dlg.Text = SSMMatrixStrings.STR("Save failed!");
				dlg.Icon = this.Icon;
				dlg.ShowDialog();
			}		
			return retStat;
		}

		/// <summary>
		/// Prompts only when a zone, channel, threshold, lane or orientation edit is pending; with
		/// nothing pending, or after answering No, it returns true so the tab switch goes ahead.
		/// </summary>
		private bool SaveOnTabChange()
		{
			bool retVal = true;
			if(ZoneChangesMade() || ChannelChangesMade() || ThresholdChangesMade() || _editLaneList.LaneChangesMade() ||
				(_sensorLocation != SSXDriver.CurrentSensor.Settings.Orientation))
			{
				Rectangle toprect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
				MessageDlg dlg = new MessageDlg(SSMMatrixStrings.STR("Save changes to the configuration?"), 3, true, toprect);
				dlg.Text = SSMMatrixStrings.STR("Save changes?");
				dlg.Icon = this.Icon;
				// Yes saves only the current tab. On tab 1 the orientation is sent directly and a
				// failed send makes the result false, unlike SaveBtnClick.
				if(dlg.ShowDialog() == DialogResult.Yes)
				{
					Cursor.Current = Cursors.WaitCursor;
					if(_currentTab == 1)
					{
						bool lanestat = retVal = SaveLanes();
						if(retVal)
						{
							// On the lane tab thresholds are saved only when they were received
							// and _fetchThresholds is set.
							if(SSXDriver.CurrentSensor.Settings.ThresholdsReceived && _fetchThresholds)
							{
								retVal = SaveThresholds();
							}
							if(retVal && SSXDriver.UIOrientation != _sensorLocation)
							{
								SSXMsg setMsg = new UIOrientationSetMsg() { Orientation = _sensorLocation };
								if(!setMsg.Communicate())
								{
									retVal = false;
								}
								else
								{
									_saveFlash = true;
									SSXDriver.UIOrientation = _sensorLocation;
								}
							}
						}
						if(lanestat && _editLaneList.SavedLanes)
						{
							toprect = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
							MessageDlg tdlg = new MessageDlg(SSMMatrixStrings.STR("Lane configuration changes saved."), 6, true, toprect, 2000, 140, 80);
							tdlg.Text = SSMMatrixStrings.STR("Changes saved");
							tdlg.Icon = this.Icon;
							tdlg.ShowDialog();
						}
					}

					else if(_currentTab == 2)
					{
						retVal = SaveChannelsAndZones();
					}
					else if(_currentTab == 3)
					{
						retVal = SaveThresholds();
					}

					// As in SaveBtnClick, the flash write happens only after a successful save
					// that set _saveFlash.
					if(retVal && _saveFlash)
					{
						FetchSensorData fetchData = new FetchSensorData(new SaveToFlashMsg());
						fetchData.ResultsReady();
					}
					Cursor.Current = Cursors.Default;
				}
				else
				{
					// Answering No discards edits by reloading lanes, channels, zones and
					// thresholds and resetting the orientation to the driver's value.
					FetchLaneConfig();
					CopyChannelsAndZones();
					FetchThresholdConfig();
					_sensorLocation = SSXDriver.UIOrientation;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Writes under the current-user key formed from the driver's base name plus "Setup".
		/// </summary>
		private void  SavePrefsToRegistry()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);

			reg.SetInt(BaseRegistry.CurrentUser, SSXDriver.RegistryBaseKeyName + "Setup", "CurrentTab", _currentTab);
			int overAuto = 0;
			int overSaved = 0;
			// At most one overlay flag is stored as 1; when both are set, the auto overlay wins
			// and the saved overlay is stored as 0.
			if(OverlayAutoCfg)
			{
				overAuto = 1;
			}
			else if(OverlaySavedCfg)
			{
				overSaved = 1;
			}
			reg.SetInt(BaseRegistry.CurrentUser, SSXDriver.RegistryBaseKeyName + "Setup", "OverlayAutoCfg", overAuto);
			reg.SetInt(BaseRegistry.CurrentUser, SSXDriver.RegistryBaseKeyName + "Setup", "OverlaySavedCfg", overSaved);
			// The popup location is stored as "X,Y" text and the two booleans as their ToString
			// text.
			reg.SetString(BaseRegistry.CurrentUser, SSXDriver.RegistryBaseKeyName + "Setup", "ZonePopupLocation", _zonePopupLoc.X + "," + _zonePopupLoc.Y);
			reg.SetString(BaseRegistry.CurrentUser, SSXDriver.RegistryBaseKeyName + "Setup", "ZoneMeasurement", _showMeasurements.ToString());
			reg.SetString(BaseRegistry.CurrentUser, SSXDriver.RegistryBaseKeyName + "Setup", "ZoneLabels", _showZoneLabels.ToString());
		}

		/// <summary>
		/// Reports whether a click on the lane tab, inside the beam, falls in the currently
		/// selected lane; when it does, the click point is stored for later use.
		/// </summary>
		private bool SelectedLaneClicked(Point pt)
		{
			FPoint pt2 = new FPoint(pt.X, pt.Y);
			if(CurrentTab == 1 && IsPointInBeam(pt2) && _editLaneList.SelectedLaneIndex >= 0)
			{
				// verify point is contained within selected lane
				Lane[] lanes = _editLaneList.Lanes;
				for(int i = 0; i < lanes.Length; i++)
				{
					Lane ln = lanes[i];
					// Only configured lanes whose state is ordered before Disabled are hit-tested,
					// in sensor coordinates.
					if(ln.State != Lane.LaneState.Unconfigured && ln.State < Lane.LaneState.Disabled && ln.Contains(ScreenToSensor(pt2)))
					{
						if(ln.Contains(ScreenToSensor(pt2)) && _editLaneList.SelectedLaneIndex == i)
						{
							_laneClicked = true;
							_clickPoint = new Point(pt.X, pt.Y);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Recomputes the hit rectangles of the two tabs not currently shown; the current tab's
		/// rectangle keeps its earlier value.
		/// </summary>
		private void SetupTabRects()
		{
			switch(_currentTab)
			{
				case 1:
					// Tab 2's left edge differs by current tab: 138 when tab 1 is shown and 53
					// when tab 3 is shown, while tab 3 stays at 186 and tab 1 at 5.
					_tab2Rect = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(138, 5, 44, 13));
					_tab3Rect = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(186, 5, 44, 13));
					break;
				case 2:
					_tab1Rect = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(5, 5, 44, 13));
					_tab3Rect = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(186, 5, 44, 13));
					break;
				case 3:
					_tab1Rect = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(5, 5, 44, 13));
					_tab2Rect = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(53, 5, 44, 13));
					break;
			}
		}

		/// <summary>
		/// Converts on a fresh FPoint so the caller's point is not passed to the transform.
		/// </summary>
		private FPoint ScreenToSensor(FPoint pt)
		{
			FPoint pt2 = new FPoint(pt.X, pt.Y);
			return TransformLocationToSensor(pt2);
		}

		/// <summary>
		/// Returns a new array; the input array is left untouched, unlike the SensorToScreen array
		/// overload.
		/// </summary>
		private FPoint[] ScreenToSensor(FPoint[] points)
		{
			FPoint[] output = new FPoint[points.Length];
			for(int i = 0; i < points.Length; i++)
			{
				output[i] = TransformLocationToSensor(points[i]);
			}
			return output;
		}

		/// <summary>
		/// The rectangle's bottom-left corner (Y plus Height) is transformed as its location, while
		/// width and height are only rescaled.
		/// </summary>
		private Rectangle ScreenToSensor(Rectangle rect)
		{
			FPoint p = new FPoint(rect.X, rect.Y + rect.Height);
			p = TransformLocationToSensor(p);
			// Size is divided by the fixed constant and by the product of zoom and DPI factors,
			// then truncated toward zero by the int cast.
			return new Rectangle(p.Point.X, p.Point.Y, (int)(rect.Width / 1.4285715f / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)), (int)(rect.Height / 1.4285715f / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)));
		}

		/// <summary>
		/// Transforms first and then applies the zoom and DPI adjustment through MultiAdjust.
		/// </summary>
		private FPoint SensorToScreen(FPoint pt)
		{
			FPoint pt2 = new FPoint(pt.X, pt.Y);
			return BaseGlobals.MultiAdjust(TransformLocation(pt2), true, true, false);
		}

		/// <summary>
		/// Only the location is transformed; width and height pass through unchanged before
		/// MultiAdjust scales the whole rectangle.
		/// </summary>
		private Rectangle SensorToScreen(Rectangle rect)
		{
			FPoint p = new FPoint(rect.X, rect.Y);
			p = TransformLocation(p);
			return BaseGlobals.MultiAdjust(new Rectangle(p.Point.X, p.Point.Y, rect.Width, rect.Height), true, true, false);
		}

		/// <summary>
		/// Converts in place: the caller's array elements are overwritten and the same array is
		/// returned.
		/// </summary>
		private FPoint[] SensorToScreen(FPoint[] poly)
		{
			for(int i = 0; i < poly.Length; i++)
			{
				poly[i] = SensorToScreen(poly[i]);
			}
			return poly;
		}

		/// <summary>
		/// Toggles the approach view when the small rectangle is clicked, or the full rectangle
		/// while the view is shown; _timer runs only while it is shown.
		/// </summary>
		private bool ShowApproachClick(Point pt)
		{
			if(BaseGlobals.MultiAdjust(_approachRect, true, true, true).Contains(pt) ||
				(_showApproach && BaseGlobals.MultiAdjust(_fullApproachRect, true, true, true).Contains(pt)))
			{
				_showApproach = !_showApproach;
				if(_showApproach)
					_timer.Enabled = true;
				else
					_timer.Enabled = false;
				Refresh();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Opens the channel properties popup for the channel at _channelLedClick, or retargets the
		/// already open one and brings it to the front.
		/// </summary>
		private void ShowChannelPropsDlg()
		{
			ClosePopups(_channelPropsDlg);
			// The Closed handler is attached only when the popup is created, so reusing the dialog
			// does not subscribe it again.
			if(_channelPropsDlg == null)
			{
				_channelPropsDlg = new ChannelPropsDlg(_channelCfg[_channelLedClick]);
				_channelPropsDlg.Width = BaseGlobals.MultiAdjust(_channelPropsDlg.Width, true, true);
				_channelPropsDlg.Height = BaseGlobals.MultiAdjust(_channelPropsDlg.Height, true, true);
				CreatePopup(_channelPropsDlg, SSMMatrixStrings.STR("Channels Popup"), true);
				BaseFormPopup.Closed += new EventHandler(BaseFormPopupClosed);
			}
			else
			{
				_channelPropsDlg.ChangeChannel = _channelCfg[_channelLedClick];
				BaseFormPopup.BringToFront();
			}
		}

		/// <summary>
		/// Reorder zone points so they start at the left most and go counter clockwise
		/// </summary>
		/// <param name="points">original points received from sensor orientation or QTMS config file</param>
		/// <returns>ordered points</returns>
		private FPoint[] SortZonePoints(FPoint[] points)
		{
			// get the left most point, this is the point we need to order the rest around
			Polygon poly = new Polygon(points);
			// Expects four corners: indices 0 to 3 are read and all four output slots are filled.
			FPoint[] output = new FPoint[points.Length];
			double leftMost = poly.Left;
			int origIndex = 0;
			// find the index of the left most point
			for(int i = 0; i < points.Length; i++)
			{
				// The first point whose X equals the polygon's Left value becomes the starting
				// corner; ties go to the lowest index.
				if(points[i].X == leftMost)
				{
					origIndex = i;
					break;
				}
			}
			//... and in an ugly and inelegant manner, set the output array to be counter-clockwise starting with the left most point
			int nextIdx = 0;
			int farIdx = 0;
			// For each start index, output[2] gets the corner two places away in the input order
			// (0↔2, 1↔3); nextIdx and farIdx hold the remaining two corners.
			switch(origIndex)
			{
				case 0:
				{
					nextIdx = 1;
					farIdx = 3;
					output[2] = points[2];
					break;
				}
				case 1:
				{
					nextIdx = 2;
					farIdx = 0;
					output[2] = points[3];
					break;
				}
				case 2:
				{
					nextIdx = 1;
					farIdx = 3;
					output[2] = points[0];
					break;
				}
				case 3:
				{
					nextIdx = 0;
					farIdx = 2;
					output[2] = points[1];
					break;
				}
			}
			output[0] = points[origIndex];
			// that gives us those three points, now we need to know which of the remaining two points is at an 90 degree angle from the original
			FPoint far = new FPoint(output[2].X - output[0].X, output[2].Y - output[0].Y);
			// Both remaining corners are taken relative to the start point, and their Y after
			// rotating by minus the diagonal's angle decides their order.
			FPoint next = new FPoint(points[nextIdx].X - output[0].X, points[nextIdx].Y - output[0].Y);
			FPoint farRel = new FPoint(points[farIdx].X - output[0].X, points[farIdx].Y - output[0].Y);

			// rotate the two remaining points around the left most point so far is along the x axixs
			double rotation = Math.Atan(far.Y / far.X);
			// rotate the points to see which has a higher Y value, that is the next point in counter-clockwise order, the lower Y is the far point
			if(((next.Y * Math.Cos(rotation)) - (next.X * Math.Sin(rotation))) > ((farRel.Y * Math.Cos(rotation)) - (farRel.X *  Math.Sin(rotation))))
			{
				// Example with (0,0),(1,0),(1,1),(0,1): start 0, output[2]=(1,1), rotation 45°;
				// (1,0) gives -0.707 and (0,1) gives 0.707, so the output is
				// (0,0),(0,1),(1,1),(1,0).
				output[1] = points[nextIdx];
				output[3] = points[farIdx];
			}
			else
			{
				output[1] = points[farIdx];
				output[3] = points[nextIdx];
			}
			return output;
		}

		/// <summary>
		/// Clearing _fetchTrackers lets the null checks elsewhere treat tracking as stopped.
		/// </summary>
		private void StopTrackers()
		{
			_trackerTimer.Enabled = false;
			if(_fetchTrackers != null)
			{
				_fetchTrackers.Cancel();
				_fetchTrackers = null;
			}
		}

		/// <summary>
		/// Clicking the tab already shown can match its stale rectangle; TabSwitch then gets the
		/// current index and returns true with no change.
		/// </summary>
		private bool TabClicked(Point pt)
		{
			int idx = -1;

			if(_tab1Rect.Contains(pt))
				idx = 1;
			else if(_tab2Rect.Contains(pt))
				idx = 2;
			else if(_tab3Rect.Contains(pt))
				idx = 3;
			return TabSwitch(idx);
		}

		/// <summary>
		/// Returns false for -1 or when SaveOnTabChange fails, in which case _currentTab stays as
		/// it was; the same tab returns true with no work.
		/// </summary>
		private bool TabSwitch(int tab)
		{
			if(tab == -1)		//  invalid
				return false;
			if(tab != _currentTab)
			{
				//Changed Tabs
				// if returning to channel tab, restart traffic if traffic was running when
				// we left tab
				if(CurrentTab == 2 && !_initPaused && _paused)
				{
					// Leaving the channel tab restarts traffic only when this tab paused it on
					// entry, tracked by _initPaused.
					_pausePlayBtn.IconIndex = 0;
					PausePlayBtnClick(null);
				}

				_trackerTimer.Enabled = false;

				RemoveAllLabels();
				// Add tab specific labels
				if(tab == 1)		//  Lane tab
				{
					AddLabel(_tab1Lbl);
					AddLabel(_savedCfgLbl);
					AddLabel(_clearTracksLbl );
					AddLabel(_autoCfgLbl);
				}
				else if(tab == 2)		//  Channel tab
				{
					// Entering the channel tab while traffic runs records _initPaused as false and
					// simulates a pause/play click with icon index 1; if already paused,
					// _initPaused remembers that.
					if(!_paused)
					{
						_initPaused = false;
						_pausePlayBtn.IconIndex = 1;

						// ... then simulate a Play button click.
						PausePlayBtnClick(null);
					}
					else
					{
						_initPaused = true;
					}
					AddLabel(_tab2Lbl);
					AddLabel(_clearTracksLbl);
				}
				else if(tab == 3)		//  Threshold tab
				{
					AddLabel(_tab3Lbl);
				}
				_shiftTopBarBtn1.Visible = false;
				_shiftTopBarBtn2.Visible = false;
				// Labels, the lanes image, tracks, undo state, lane selection and popups are reset
				// before the save prompt runs.
				if(_lanesImage != null)
				{
					_lanesImage.Dispose();
					_lanesImage = null;
				}

				_undoBtn.Enabled = false;
				_undoBtn.IconIndex = 2;
				if(_tracks != null)
					_tracks.Clear();
				_newTrackers = null;
				_editLaneList.SelectedNodeIndex = -1;
				_editLaneList.StopbarSelected = false;
				ClosePopups(null);
				if(_thresholdZoomDlg != null)
				{
					_thresholdPopupForm.Close();
					_thresholdZoomDlg = null;
					_thresholdPopupForm = null;
				}
				// _currentTab changes only after this succeeds, so later steps such as
				// AddAutoZones and SetupTabRects see the new tab.
				if(SaveOnTabChange() == false)
				{
					return false;
				}
				_currentTab = tab;

				// create auto overlay zones after all tab switches have been evaluated
				// the tab calling switch values are set correctly then
				if(tab == 2)
				{
					AddAutoZones(false);
				}

				SensorLocation = _sensorLocation;
				IconButtonsSwitch();
				if(!_paused)
				{
					FetchTrackers(true);
				}
				SetupTabRects();
				Refresh();

				// Items to check on tab refresh:
				// start only the auto tracker if it's selected as an overlay
				if(_currentTab == 1 && OverlayAutoCfg)
				{
					// The auto-lane fetcher runs only on the lane tab with the auto overlay on;
					// any other case cancels it and stops its timer.
					FetchAutoLaneConfig();
				}
				else if(_fetchAutoLanes != null)
				{
					_fetchAutoLanes.Cancel();
					_autoLaneTimer.Enabled = false;
					_fetchAutoLanes = null;
				}
			}
			return true;
		}

		/// <summary>
		/// Compares the first _thresholdCfg.Count cached rows with the edits; break leaves only the
		/// inner loop, so scanning continues but the result stays true.
		/// </summary>
		private bool ThresholdChangesMade()
		{
			int i;
			int j;
			int[] t;
			bool changesMade = false;
			for(i = 0; i < _thresholdCfg.Count; i++)
			{
				t = SSXDriver.CurrentSensor.Settings.Thresholds[i];
				for(j = 0; j < t.Length; j++)
				{
					if(t[j] != ((int[])_thresholdCfg[i])[j])
					{
						changesMade = true;
						break;
					}
				}
			}
			return changesMade;
		}

		/// <summary>
		/// Flips the state through the OverlayAutoCfg property rather than the field, so the
		/// setter's work runs on each toggle.
		/// </summary>
		private void ToggleAutoCfgOverlay()
		{
			if(!_overlayAutoCfg)
			{
				OverlayAutoCfg = true;
			}
			else
			{
				OverlayAutoCfg = false;
			}
		}

		/// <summary>
		/// Flips through the OverlaySavedCfg property for the same reason, using the field only to
		/// read the current state.
		/// </summary>
		private void ToggleSavedCfgOverlay()
		{
			if(!_overlaySavedCfg)
			{
				OverlaySavedCfg = true;
			}
			else
			{
				OverlaySavedCfg = false;
			}
		}
	}
}
