/*
 * Handles the toolbar popup, threshold editing, hit tests for the track and ruler areas, and the
 * timer ticks that redraw live sensor data for a setup form whose behaviour depends on the current
 * tab (1, 2 or 3). ToolbarButtonClicked turns a toolbar slot index into an action for that tab.
 * Threshold editing runs in steps: ThresholdsBtnClick turns the overlay on or off, fetching
 * thresholds on a worker thread if needed. ThresholdsClick or a zoom-grid click opens the options
 * step, which flags bins and opens an adjust dialog whose ValueChanged writes the new values.
 * Three per-beam lists are indexed in parallel by beam and bin: _thresholdCfg (int values),
 * _thresholdPolys (bin outlines) and _adjustThresholds (selection flags). The tracker and channel
 * timers poll fetch objects, invalidate only the regions that changed, and then force a paint.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

using LorvoRa;
using SSMXProtocol;
using SSMCommon;

namespace VelroVan
{
    public partial class SetupForm : BaseForm
    {
        #region Dialog Room

        #region Event Handlers

        /// <summary>
        /// Runs the action for toolbar slot result. The meaning of a slot depends on _currentTab
        /// and, on tab 3, on _overlayThreshold. For example, slot 4 moves the sensor on tab 1,
        /// opens channels on tab 2, and on tab 3 either toggles the threshold overlay or toggles
        /// pause/play.
        /// </summary>
        private void ToolbarButtonClicked(object sender, int result)
        {
            //the authority that issues the click event is responsible for closing 
            //the popup window.
            ((Form)BaseFormPopup).Close();
            // The dialog reference is dropped once its popup is closed, so nothing later uses a
            // closed toolbar.
            _toolbarDlg = null;

            //perform the appropriate action
            switch (result)
            {
                case 0:
                    BackBtnClick(sender);
                    break;
                case 1:
                    SaveBtnClick(sender);
                    break;
                // On tab 3 with the threshold overlay shown, Undo takes slot 2 and moves Verify,
                // Thresholds and Pause/Play one slot later than without the overlay. That is why
                // cases 2 to 5 test _overlayThreshold.
                case 2:

                    if (_currentTab == 3)
                    {
                        if (_overlayThreshold)
                        {
                            UndoBtnClick(sender);
                        }
                        else
                        {
                            VerifyChannelsBtnClick(sender);
                        }
                    }
                    else
                    {
                        UndoBtnClick(sender);
                    }
                    break;
                case 3:
                    //tab1
                    if (_currentTab == 1)
                    {
                        EraseBtnClick(sender);
                    }
                    //tab2
                    else if (_currentTab == 2)
                    {
                        // The zone button's StringIndex is advanced and repainted before
                        // ZoneBtnClick runs, so its label has already changed when the handler is
                        // called.
                        _zoneBtn.StringIndex++;
                        _zoneBtn.Refresh();
                        ZoneBtnClick(sender);
                    }
                    else if (_currentTab == 3)
                    {
                        if (_overlayThreshold)
                        {
                            VerifyChannelsBtnClick(sender);
                        }
                        else
                        {
                            ThresholdsBtnClick(sender);
                        }
                    }
                    break;
                case 4:
                    if (_currentTab == 1)
                    {
                        MoveSensorBtnClick(sender);
                        // The icon is set after MoveSensorBtnClick, so it uses SensorLocation as
                        // that call left it; the icon index is the location plus one.
                        _moveSensorBtn.IconIndex = SensorLocation + 1;
                    }
                    else if (_currentTab == 2)
                    {
                        ChannelsBtnClick(sender);
                    }
                    else if (_currentTab == 3)
                    {
                        if (_overlayThreshold)
                        {
                            ThresholdsBtnClick(sender);
                        }
                        else
                        {
                            // Pause/play is toggled by flipping the icon between 0 and 1 and then
                            // calling PausePlayBtnClick. Cases 5, 7 and 8 repeat the same pattern;
                            // case 8 does it on any tab.
                            if (_pausePlayBtn.IconIndex == 0)
                            {
                                _pausePlayBtn.IconIndex = 1;
                            }
                            else
                            {
                                _pausePlayBtn.IconIndex = 0;
                            }
                            _pausePlayBtn.Refresh();
                            PausePlayBtnClick(sender);
                            // The tab 3 paths repaint the whole form after the toggle; the tab 1
                            // and slot 8 paths only repaint the button.
                            this.Refresh();
                        }
                    }
                    break;
                case 5:
                    if (_currentTab == 1)
                    {
                        RestartBtnClick(sender);
                    }
                    else if (_currentTab == 2)
                    {
                        _channelBtn.StringIndex++;
                        _channelBtn.Refresh();
                        ChannelBtnClick(sender);
                    }
                    else if (_currentTab == 3)
                    {
                        if (_overlayThreshold)
                        {
                            if (_pausePlayBtn.IconIndex == 0)
                            {
                                _pausePlayBtn.IconIndex = 1;
                            }
                            else
                            {
                                _pausePlayBtn.IconIndex = 0;
                            }
                            _pausePlayBtn.Refresh();
                            PausePlayBtnClick(sender);
                            this.Refresh();
                        }
                        else
                        {
                            HelpBtnClick(sender);
                        }
                    }
                    break;
                case 6:
                    if (_currentTab == 1)
                    {
                        ThresholdsBtnClick(sender);
                    }
                    else if (_currentTab == 2)
                    {
                        OutputSettingsBtnClick(sender);
                    }
                    else
                    {
                        HelpBtnClick(sender);
                    }
                    break;
                case 7:
                    if (_currentTab == 1)
                    {
                        if (_pausePlayBtn.IconIndex == 0)
                        {
                            _pausePlayBtn.IconIndex = 1;
                        }
                        else
                        {
                            _pausePlayBtn.IconIndex = 0;
                        }
                        _pausePlayBtn.Refresh();
                        PausePlayBtnClick(sender);
                    }
                    else if (_currentTab == 2)
                    {
                        PlaceAutoZonesBtnClick(sender);
                    }
                    else
                    {
                        HelpBtnClick(sender);
                    }
                    break;
                case 8:
                    if (_pausePlayBtn.IconIndex == 0)
                    {
                        _pausePlayBtn.IconIndex = 1;
                    }
                    else
                    {
                        _pausePlayBtn.IconIndex = 0;
                    }
                    _pausePlayBtn.Refresh();
                    PausePlayBtnClick(sender);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Drops the reference to the restart/reboot dialog once its popup has closed.
        /// </summary>
        private void RestartPopupClosed(object sender, EventArgs e)
        {
            _restartRebootDlg = null;
        }

        /// <summary>
        /// Closing the toolbar popup by any route resets the expand/contract icon to its first
        /// image, forgets the dialog and rebuilds the icon buttons through IconButtonsSwitch.
        /// </summary>
        private void ToolbarPopupClosed(object sender, EventArgs e)
        {
            _expandContractBtn.IconIndex = 0;
            _toolbarDlg = null;
            IconButtonsSwitch();

        }

        private void ToolbarDlgDlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
        {
            // Only the zero result is handled, in the same way as ToolbarPopupClosed; any other
            // result leaves the toolbar state as it is.
            if (result == 0)
            {
                _expandContractBtn.IconIndex = 0;
                _toolbarDlg = null;
                IconButtonsSwitch();
            }
        }

        /// <summary>
        /// Writes threshold into every bin flagged in _adjustThresholds, or into every bin when all
        /// is true. Each changed bin's area is invalidated, and Update then paints it at once. The
        /// first call after _firstAdjust was set saves an undo snapshot.
        /// </summary>
        private void ThresholdAdjustDlgValueChanged(int threshold, bool all)
        {
            Polygon[] polygons;
            int[] thresholds;
            bool[] adjust;
            Rectangle rect;
            if (_firstAdjust)
            {
                // Each beam's array is copied element by element, because the loop below changes
                // the live arrays in place; a copy of only the list would record the new values
                // instead of the old ones.
                _undoThresholds = new ArrayList();
                for (int i = 0; i < _thresholdCfg.Count; i++)
                {
                    int[] tempCfg = new int[((int[])_thresholdCfg[i]).Length];
                    ((int[])_thresholdCfg[i]).CopyTo(tempCfg, 0);
                    _undoThresholds.Add(tempCfg);
                }
                _firstAdjust = false;
                // Undo becomes available only once an adjustment session has actually changed
                // something.
                _undoBtn.Enabled = true;
                _undoBtn.IconIndex = 0;
            }
            // Both list counts and both array lengths bound the loops, so a beam or bin missing
            // from one list is skipped rather than indexed.
            for (int i = 0; i < _thresholdCfg.Count && i < _adjustThresholds.Count; i++)
            {
                adjust = (bool[])_adjustThresholds[i];
                thresholds = (int[])_thresholdCfg[i];
                polygons = (Polygon[])_thresholdPolys[i];
                for (int j = 0; j < adjust.Length && j < polygons.Length; j++)
                {
                    if (adjust[j] || all)
                    {
                        thresholds[j] = threshold;
                        if (polygons[j] != null)
                        {
                            // The polygon's bounds are grown by 2 on each side; Bottom is used as
                            // the top edge and Top minus Bottom as the height. Example: Left 10,
                            // Right 20, Bottom 5, Top 15 gives the rectangle (8, 3, 14, 14), which
                            // MultiAdjust then converts before it is invalidated.
                            rect = new Rectangle((int)(polygons[j].Left - 2), (int)(polygons[j].Bottom - 2),
                                                 (int)(polygons[j].Right - polygons[j].Left + 4), (int)(polygons[j].Top - polygons[j].Bottom + 4));
                            this.Invalidate(BaseGlobals.MultiAdjust(rect, true, true, false));
                        }
                    }
                }
            }
            // When the zoom window is open, the updated list is passed to it as well. Both
            // references must be set, since they are created and cleared together.
            if (_thresholdPopupForm != null && _thresholdZoomDlg != null)
            {
                _thresholdZoomDlg.Thresholds = _thresholdCfg;
            }
            // Paints the invalidated bins now instead of waiting for the next message loop pass.
            this.Update();
        }

        #endregion

        #region General Methods

        /// <summary>
        /// Turns the threshold overlay on or off. The warning appears only when turning it on. If
        /// the sensor has not yet delivered thresholds, the overlay stays off while a GetThresholds
        /// thread runs behind a "Retrieving" popup. Otherwise the auto-lane fetch is paused and the
        /// threshold configuration is loaded. Turning it off resumes that fetch and closes the zoom
        /// window.
        /// </summary>
        private void ThresholdsBtnClick(object sender)
        {
            if (!_overlayThreshold)
            {
                MessageBox.Show(SSMMatrixStrings.STR("If threshold adjustments are required, do not adjust them more than 2 dB at a time.") + "\n" +
                                SSMMatrixStrings.STR("Save the settings after each adjustment and verify sensor performance."),
                                SSMMatrixStrings.STR("Edit Thresholds?"),
                                MessageBoxButtons.OK);
            }

            // Open popups are closed before the mode flips.
            ClosePopups(null);
            _overlayThreshold = !_overlayThreshold;
            _thresholdsBtn.IconIndex = 0;
            if (_overlayThreshold)
            {
                _overlayBlindSpots = false;
                if (!SSXDriver.CurrentSensor.Settings.ThresholdsReceived)
                {
                    // The toggle is undone here: the overlay stays off while thresholds are still
                    // being fetched, and tracker fetching is paused during the retrieval.
                    _overlayThreshold = false;
                    _fetchTrackers.Pause = true;
                    _thresholdPopup = new DebugPopup();
                    _thresholdPopup.Title = SSMMatrixStrings.STR("Retrieving thresholds...");
                    _thresholdPopup.Width = BaseGlobals.Zoom(_thresholdPopup.Width);
                    _thresholdPopup.Height = BaseGlobals.Zoom(_thresholdPopup.Height);
                    _thresholdPopup.EventNotice += new DebugPopup.PopupEvent(PopupDlgBoxEventNotice);

                    // A fetch thread still running from an earlier click is cancelled and joined
                    // in 50 ms slices. DoEvents keeps the form pumping messages during the wait;
                    // exceptions from the join are ignored.
                    if (ThresholdThreadIsAlive)
                    {
                        CancelThresholdThread();
                        try
                        {
                            while (!_thresholdsThread.Join(50)) { Application.DoEvents(); }
                        }
                        catch { }
                    }
                    _thresholdsThread = new Thread(new ThreadStart(GetThresholds));
                    // The kill flag is reset under the same lock before the new thread starts, so
                    // the new thread does not start with a stop request left over from the
                    // cancellation above.
                    lock (_killThresholdLocker)
                    {
                        _killThresholdThread = false;
                    }
                    _thresholdsThread.Start();
                    base.CreatePopup(_thresholdPopup, SSMMatrixStrings.STR("Retrieving thresholds."), true);
                }
                else
                {
                    // Icon 1 marks the overlay as active; the earlier assignment reset it to 0 for
                    // every other path.
                    _thresholdsBtn.IconIndex = 1;
                    if (_fetchAutoLanes != null)
                    {
                        _fetchAutoLanes.Pause = true;
                    }
                    FetchThresholdConfig();
                }
            }
            else
            {
                // Resumes the auto-lane fetch that was paused when the overlay was turned on.
                if (_fetchAutoLanes != null)
                {
                    _fetchAutoLanes.Pause = false;
                }

                // The zoom dialog and its form are disposed and set to null together. Other
                // methods check _thresholdPopupForm for null to tell whether the zoom view is
                // open.
                if (_thresholdPopupForm != null)
                {
                    _thresholdZoomDlg.Dispose();
                    _thresholdPopupForm.Dispose();
                    _thresholdZoomDlg = null;
                    _thresholdPopupForm = null;
                }
            }
            // The toolbar layout depends on the overlay only on tab 3, so only there are the icon
            // buttons rebuilt.
            if (CurrentTab == 3)
            {
                IconButtonsSwitch();
            }
            this.Refresh();
        }


        /// <summary>
        /// Forwards to ShowHideBackground with the sender and no event arguments.
        /// </summary>
        private void BlindSpotBtnClick(object sender)
        {
            ShowHideBackground(sender, null);
        }




        #endregion

        #region Thresholds

        /// <summary>
        /// Starts a threshold edit from a click on the form or a zoom-grid selection. When the zoom
        /// dialog exists, the options dialog is skipped and option 1 (adjust the selection) runs at
        /// once. Otherwise an options dialog is opened, told whether the zoom view is open and
        /// whether a region is selected.
        /// </summary>
        private void ThresholdsClick(FPoint pt)
        {
            bool zoomed = false;
            if (_thresholdPopupForm != null)
            {
                zoomed = true;
            }
            bool zoomedRegion = _zoomedRegion;
            // A drag rectangle counts as a selected region when either dimension is non-zero; for
            // example, width 0 and height 12 still counts.
            if (_regionRect.Width > 0 || _regionRect.Height > 0)
            {
                zoomedRegion = true;
            }

            if (_thresholdZoomDlg != null)
            {
                ThresholdsOptionsButtonClicked(this, 1);
            }
            else
            {
                // The two flags passed here are what the options dialog is given to choose the
                // options it shows.
                _thresholdOptionsDlg = new ThresholdOptionsDlg(zoomed, zoomedRegion);
                _thresholdOptionsDlg.ButtonClicked += new ThresholdOptionsDlg.ThresholdDlgEvent(ThresholdsOptionsButtonClicked);
                _thresholdOptionsDlg.Width = BaseGlobals.Zoom(_thresholdOptionsDlg.Width);
                _thresholdOptionsDlg.Height = BaseGlobals.Zoom(_thresholdOptionsDlg.Height);
                if (_thresholdZoomDlg != null && !BaseGlobals.FullFramework)
                {
                    _thresholdZoomDlg.Controls.Add(_thresholdOptionsDlg);
                    _thresholdOptionsDlg.Location = new Point((_thresholdZoomDlg.Width - _thresholdOptionsDlg.Width) / 2, (_thresholdZoomDlg.Height - _thresholdOptionsDlg.Height) / 2);
                    _thresholdOptionsDlg.DragAbility = BaseDlgBox.DragState.ForbidDrag;
                    _thresholdOptionsDlg.Show();
                    _thresholdOptionsDlg.BringToFront();
                }
                else
                {
                    base.CreatePopup(_thresholdOptionsDlg, SSMMatrixStrings.STR("Thresholds Popup"), false);
                }
                ((Form)BaseFormPopup).Closed += new EventHandler(BaseFormPopupClosed);
            }
        }

        /// <summary>
        /// Acts on an options choice. Result 0 opens the adjust dialog with all set to true; 1
        /// opens it with all set to false for the flagged bins; 2 opens or closes the zoom view; 3
        /// sets the flagged bins to 0; 4 sets every bin to 0. The selection is built first, from
        /// the zoom grid, from a drag rectangle, or by flood fill from the clicked bin.
        /// </summary>
        private void ThresholdsOptionsButtonClicked(object sender, int result)
        {
            int beam = -1;
            int bin = -1;

            // The bin is found from the last recorded mouse-down position, not from sender.
            Point pt = new Point(_mouseDownX, _mouseDownY);

            //this closes existing popup windows
            ClosePopups(null);
            _thresholdOptionsDlg = null;
            _thresholdAdjustDlg = null;	//close it if it exists

            // If no bin polygon contains the point, beam and bin stay -1.
            GetThresholdBin(pt, ref beam, ref bin);

            // A selection made in the zoom grid is already in _adjustThresholds. It is kept as it
            // is, and the flag is cleared so the next click builds a new selection.
            if (_zoomedRegion)
            {
                _zoomedRegion = false;
            }
            else if (_regionRect.Width == 0 && _regionRect.Height == 0)
            {
                GetThresholdBinRegion(beam, bin, true, result);
            }
            else
            {
                GetThresholdSelectedRegion();
                // With a drag rectangle, the rectangle's centre replaces the click point; option 2
                // uses it as the zoom centre.
                pt = new Point(_regionRect.X + _regionRect.Width / 2, _regionRect.Y + _regionRect.Height / 2);
            }

            if (result == 0 || result == 1)
            {
                bool all = false;
                _drawClickMark = false;
                // Setting _firstAdjust makes the first ValueChanged from the new dialog save an
                // undo snapshot before it writes.
                _firstAdjust = true;

                if (result == 0)
                {
                    all = true;
                }

                // The adjust dialog starts from the clicked bin's current value.
                _thresholdAdjustDlg = new ThresholdAdjustDlg(((int[])_thresholdCfg[beam])[bin], all);
                _thresholdAdjustDlg.ValueChanged += new ThresholdAdjustDlg.ThresholdEvent(ThresholdAdjustDlgValueChanged);
                _thresholdAdjustDlg.Width = BaseGlobals.Zoom(_thresholdAdjustDlg.Width);
                _thresholdAdjustDlg.Height = BaseGlobals.Zoom(_thresholdAdjustDlg.Height);
                if (_thresholdZoomDlg != null && !BaseGlobals.FullFramework)
                {
                    _thresholdZoomDlg.Controls.Add(_thresholdAdjustDlg);
                    _thresholdAdjustDlg.Location = new Point((_thresholdZoomDlg.Width - _thresholdAdjustDlg.Width) / 2, (_thresholdZoomDlg.Height - _thresholdAdjustDlg.Height) / 2);
                    _thresholdAdjustDlg.DragAbility = BaseDlgBox.DragState.ForbidDrag;
                    _thresholdAdjustDlg.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);
                    _thresholdAdjustDlg.Show();
                    _thresholdAdjustDlg.BringToFront();
                }
                else
                {
                    base.CreatePopup(_thresholdAdjustDlg, SSMMatrixStrings.STR("Thresholds Popup"), false);
                }
                ((Form)BaseFormPopup).Closed += new EventHandler(BaseFormPopupClosed);
            }
            else if (result == 2)
            {
                // Option 2 opens the zoom view when it is closed and closes it when it is open.
                if (_thresholdPopupForm == null)
                {
                    ArrayList polygons = new ArrayList();
                    ArrayList stopbars = new ArrayList();



                    for (int i = 0; i < _editLaneList.Lanes.Length; i++)
                    {
                        // A lane is drawn in the zoom view if its state is not Undefined and is
                        // numerically below Restart. Its stop bar is added only when the stop bar
                        // is Defined and the lane is not in Error. Both outlines pass through
                        // TransformLocation first.
                        if ((int)_editLaneList.Lanes[i].State != (int)Lane.LaneState.Undefined && (int)_editLaneList.Lanes[i].State < (int)Lane.LaneState.Restart)
                        {
                            polygons.Add(TransformLocation(_editLaneList.Lanes[i].Perimeter.FPoints));
                            if ((int)_editLaneList.Lanes[i].StopbarStatus == (int)Lane.StopbarState.Defined && _editLaneList.Lanes[i].State != Lane.LaneState.Error)
                            {
                                stopbars.Add(TransformLocation(_editLaneList.Lanes[i].StopbarPolygon));
                            }
                        }
                    }
                    Polygon[] zoomedPolygons = new Polygon[polygons.Count];
                    for (int i = 0; i < polygons.Count; i++)
                    {
                        zoomedPolygons[i] = new Polygon((FPoint[])polygons[i]);
                    }
                    Polygon[] zoomedStopbars = new Polygon[stopbars.Count];
                    for (int i = 0; i < stopbars.Count; i++)
                    {
                        zoomedStopbars[i] = new Polygon((FPoint[])stopbars[i]);
                    }

                    _thresholdZoomDlg = new ThresholdZoomDlg(zoomedPolygons, zoomedStopbars, _thresholdPolys, _thresholdCfg, pt, CurrentTab);
                    _thresholdZoomDlg.Width = BaseGlobals.Zoom(_thresholdZoomDlg.Width);
                    _thresholdZoomDlg.Height = BaseGlobals.Zoom(_thresholdZoomDlg.Height);

                    _thresholdZoomDlg.GridClick += new ThresholdZoomDlg.ThresholdZoomDlgEvent(ThresholdZoomDlgGridClick);
                    _thresholdPopupForm = new PopupForm(_thresholdZoomDlg, this);
                    _thresholdPopupForm.Closed += new EventHandler(ThresholdPopupFormClosed);
                    _thresholdPopupForm.Text = SSMMatrixStrings.STR("Zoom Thresholds");
                    ClosePopups(_thresholdZoomDlg);
                    // ShowDialog blocks until the zoom form closes. While it is open, grid clicks
                    // come back through ThresholdZoomDlgGridClick.
                    _thresholdPopupForm.ShowDialog();
                }
                else
                {
                    _thresholdZoomDlg.Dispose();
                    _thresholdPopupForm.Dispose();
                    _thresholdZoomDlg = null;
                    _thresholdPopupForm = null;
                }
            }
            else if (result == 3 || result == 4)
            {
                bool all = false;
                _drawClickMark = false;
                _firstAdjust = true;

                if (result == 4)
                {
                    all = true;
                }
                // Options 3 and 4 skip the dialog and feed a value of 0 straight into the change
                // handler. Option 3 applies it to the flagged bins and option 4 to all bins, and
                // an undo snapshot is saved first because _firstAdjust was just set.
                ThresholdAdjustDlgValueChanged(0, all);
            }
        }

        /// <summary>
        /// Copies the zoom grid's 16 by 80 selection into _adjustThresholds and remembers the last
        /// selected bin in row order. More than one selected bin sets _zoomedRegion, so the options
        /// step keeps this selection. If no bin is selected, beam 0, bin 0 is used.
        /// </summary>
        private void ThresholdZoomDlgGridClick(object sender, bool[,] selectedBins)
        {
            int count = 0;
            int beam = 0;
            int bin = 0;

            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 80; j++)
                {
                    if (selectedBins[i, j])
                    {
                        beam = i;
                        bin = j;
                        count++;
                        ((bool[])_adjustThresholds[i])[j] = true;
                    }
                    else
                    {
                        ((bool[])_adjustThresholds[i])[j] = false;
                    }
                }
            }
            if (count > 1)
            {
                _zoomedRegion = true;
            }
            Polygon poly = ((Polygon[])_thresholdPolys[beam])[bin];
            double avgx = ((double)(poly.Right + poly.Left) / 2);
            double avgy = ((double)(poly.Top + poly.Bottom) / 2);
            // The bin's centre is scaled from bin coordinates to a form position. Example: Left 10
            // and Right 20 give avgx 15, and a combined ZoomFactor times DpiFactor of 2 makes X
            // 30.
            FPoint pt = new FPoint(avgx * (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor), avgy * (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

            _drawClickMark = false;
            // Mouse-down and mouse-move are set to the same point, so both describe the single
            // point and not a drag.
            _mouseMoveX = _mouseDownX = (int)pt.X;
            _mouseMoveY = _mouseDownY = (int)pt.Y;
            // Because the zoom dialog is open, this call goes straight to option 1 and opens the
            // adjust dialog over the selection.
            ThresholdsClick(pt);
        }

        /// <summary>
        /// Maps a form point back through UnadjustLocation and returns the first beam and bin, in
        /// beam then bin order, whose polygon contains it. If none contains it, the ref values are
        /// left unchanged.
        /// </summary>
        private void GetThresholdBin(Point pt, ref int beam, ref int bin)
        {
            FPoint point = new FPoint(pt.X, pt.Y);
            point = UnadjustLocation(point);
            for (int i = 0; i < _thresholdPolys.Count; i++)
            {
                Polygon[] polys = (Polygon[])_thresholdPolys[i];
                for (int j = 0; j < polys.Length; j++)
                {
                    if (polys[j] != null && polys[j].Contains(point))
                    {
                        beam = i;
                        bin = j;
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// Flags every bin whose polygon touches the dragged selection. The selection is a
        /// four-sided shape with corners at mouse-down, mouse-move and two more corners. Those
        /// corners are axis-aligned by default; when lanes exist, they follow the slopes of the
        /// first lane's first two sides. The 16 flag arrays are rebuilt with beam 0's length.
        /// </summary>
        private void GetThresholdSelectedRegion()
        {
            int[] thresholds = (int[])_thresholdCfg[0];
            _adjustThresholds.Clear();
            for (int i = 0; i < 16; i++)
            {
                bool[] adjust = new bool[thresholds.Length];
                _adjustThresholds.Add(adjust);
            }

            double lineDown;
            double lineUp;
            double lineYDIntercept;
            double xmouseMove, ymouseMove, xmouseDown, ymouseDown;

            // Without lanes, the extra corners are (down X, move Y) and (move X, down Y), giving
            // an axis-aligned rectangle. xmouseDown and xmouseMove hold one corner's X and Y;
            // ymouseDown and ymouseMove hold the other corner's X and Y.
            xmouseMove = _mouseMoveY;
            ymouseMove = _mouseDownY;
            xmouseDown = _mouseDownX;
            ymouseDown = _mouseMoveX;

            if (_editLaneList.Count > 0)
            {
                lineDown = -_editLaneList.LanesReadOnly[0].Perimeter.Sides[0].FSlope;
                lineUp = -_editLaneList.LanesReadOnly[0].Perimeter.Sides[1].FSlope;
                lineYDIntercept = _mouseDownY - (lineDown * _mouseDownX);
                // Each extra corner is where a line through one drag point, with slope lineDown,
                // meets a line through the other drag point, with slope lineUp. Example: slopes 1
                // and -1, down (0,0), move (2,0) give corners (1,1) and (1,-1), a diamond.
                xmouseDown = (_mouseMoveY - lineUp * _mouseMoveX - lineYDIntercept) / (lineDown - lineUp);
                xmouseMove = (lineDown * xmouseDown) + lineYDIntercept;
                lineYDIntercept = _mouseMoveY - (lineDown * _mouseMoveX);
                ymouseDown = (_mouseDownY - lineUp * _mouseDownX - lineYDIntercept) / (lineDown - lineUp);
                ymouseMove = (lineDown * ymouseDown) + lineYDIntercept;
                // Equal slopes make the divisor zero; when that gives NaN, the axis-aligned
                // rectangle is used instead.
                if (double.IsNaN(xmouseDown) || double.IsNaN(xmouseMove) || double.IsNaN(ymouseDown) || double.IsNaN(ymouseMove))
                {
                    xmouseDown = _mouseDownX;
                    xmouseMove = _mouseMoveY;
                    ymouseDown = _mouseMoveX;
                    ymouseMove = _mouseDownY;
                }
            }
            // The corners are mapped through UnadjustLocation into the same space as
            // _thresholdPolys before testing.
            Polygon poly = new Polygon(new FPoint[4]{UnadjustLocation(new FPoint(_mouseDownX,_mouseDownY)),UnadjustLocation(new FPoint((float)xmouseDown,(float)xmouseMove))
                                                    ,UnadjustLocation(new FPoint(_mouseMoveX,_mouseMoveY)),UnadjustLocation(new FPoint((float)ymouseDown,(float)ymouseMove))});

            for (int n = 0; n < _thresholdCfg.Count; n++)
            {
                Polygon[] p = (Polygon[])_thresholdPolys[n];
                thresholds = (int[])_thresholdCfg[n];
                if (thresholds != null && p != null)
                {
                    for (int i = 0; i < thresholds.Length && i < p.Length; i++)
                    {
                        // A bin is flagged if its polygon overlaps the selection or lies inside
                        // it. All other flags stay false from the reset above.
                        if (p[i] != null && p[i].IntersectsWith(poly))
                        {
                            ((bool[])_adjustThresholds[n])[i] = true;
                        }
                        else if (p[i] != null && poly.Contains(p[i]))
                        {
                            ((bool[])_adjustThresholds[n])[i] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects bins for option 0, 1 or 2 around the clicked bin. reset rebuilds 16 flag arrays
        /// sized to that beam's length. Results 0 and 2 stop right after the reset with nothing
        /// flagged. Otherwise the clicked bin is flagged, and when the zoom form is closed a
        /// breadth-first fill spreads the selection to neighbouring bins with the same value.
        /// </summary>
        private void GetThresholdBinRegion(int beam, int bin, bool reset, int result)
        {

            if (reset)
            {
                _adjustThresholds.Clear();
                int[] thresholds = (int[])_thresholdCfg[beam];

                for (int i = 0; i < 16; i++)
                {
                    bool[] adjust = new bool[thresholds.Length];
                    _adjustThresholds.Add(adjust);
                }

            }
            if (result == 0 || result == 2)
            {
                return;
            }

            ((bool[])_adjustThresholds[beam])[bin] = true;

            if (_thresholdPopupForm == null)
            {
                ArrayList que = new ArrayList();
                // The queue holds "beam,bin" strings that are split and parsed back on removal. A
                // neighbour is flagged at the moment it is queued, so no bin is queued twice.
                que.Add(beam + "," + bin);

                while (que.Count > 0)
                {
                    string[] s = ((string)que[0]).Split(new char[] { ',' });
                    beam = int.Parse(s[0]);
                    bin = int.Parse(s[1]);
                    que.RemoveAt(0);
                    // Same-beam neighbours are bin plus or minus one, within 0 to 79.
                    // Adjacent-beam neighbours use the same bin index. A neighbour joins only if
                    // its value equals the current bin's value and its polygon exists. Example:
                    // values 10, 10, 12 in bins 4 to 6 with a click on bin 5 flag bin 4 but not
                    // bin 6.
                    if ((bin + 1 < 80) && ((int[])_thresholdCfg[beam])[bin] == ((int[])_thresholdCfg[beam])[bin + 1])
                    {
                        if (((Polygon[])_thresholdPolys[beam])[(bin + 1)] != null && !((bool[])_adjustThresholds[beam])[bin + 1])
                        {
                            que.Add(beam + "," + (bin + 1));
                            ((bool[])_adjustThresholds[beam])[bin + 1] = true;
                        }
                    }
                    if ((bin - 1) > -1 && ((int[])_thresholdCfg[beam])[bin] == ((int[])_thresholdCfg[beam])[bin - 1])
                    {
                        if (((Polygon[])_thresholdPolys[beam])[(bin - 1)] != null && !((bool[])_adjustThresholds[beam])[bin - 1])
                        {
                            que.Add(beam + "," + (bin - 1));
                            ((bool[])_adjustThresholds[beam])[bin - 1] = true;
                        }
                    }
                    if ((beam + 1) < _thresholdCfg.Count && ((int[])_thresholdCfg[beam])[bin] == ((int[])_thresholdCfg[beam + 1])[bin])
                    {
                        if (((Polygon[])_thresholdPolys[beam + 1])[bin] != null && !((bool[])_adjustThresholds[beam + 1])[bin])
                        {
                            que.Add((beam + 1) + "," + bin);
                            ((bool[])_adjustThresholds[beam + 1])[bin] = true;
                        }
                    }
                    if ((beam - 1) > -1 && ((int[])_thresholdCfg[beam])[bin] == ((int[])_thresholdCfg[beam - 1])[bin])
                    {
                        if (((Polygon[])_thresholdPolys[beam - 1])[bin] != null && !((bool[])_adjustThresholds[beam - 1])[bin])
                        {
                            que.Add((beam - 1) + "," + bin);
                            ((bool[])_adjustThresholds[beam - 1])[bin] = true;
                        }
                    }
                }
            }
        }
        #endregion

        #region Tracks

        /// <summary>
        /// On tabs 1 and 2, checks the point against the track toggle's area: a fixed reference
        /// rectangle passed through RefPtAdjust and then Zoom. A hit sets _trackClick, repaints
        /// only that area and returns true; otherwise it returns false.
        /// </summary>
        private bool TrackBtnClick(Point pt)
        {
            if (CurrentTab == 1 || CurrentTab == 2)
            {
                Rectangle rect = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(88, 35, 61, 15));
                if (rect.Contains(pt.X, pt.Y))
                {
                    _trackClick = true;
                    this.Invalidate(rect);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// On tab 2 only, a click in the ruler area turns measurement display on or off and
        /// repaints the whole form. It returns whether the click was consumed.
        /// </summary>
        private bool RulerClick(Point pt)
        {
            if (CurrentTab == 2)
            {
                Rectangle rect = BaseGlobals.MultiAdjust(new Rectangle(101, 22, 32, 15), true, true, true);
                if (rect.Contains(pt.X, pt.Y))
                {
                    _showMeasurements = !_showMeasurements;
                    this.Refresh();
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Timer Events

        /// <summary>
        /// Polls the tracker fetch once per tick. It blinks the sensor red while the connection is
        /// lost. On tabs 1 and 2 it turns tracker packets into screen tracks and fades old ones; on
        /// tab 3 it reads trackers together with channel and zone states. Finally it paints
        /// anything invalidated. The timer is stopped during the work and restarted at the end, so
        /// the next interval counts from the end of this tick.
        /// </summary>
        private void TrackerTimerTick(object sender, EventArgs e)
        {
            bool filter_items = true;

            _trackerTimer.Enabled = false;
            bool invalidated = false;
            //connectionlost, check sensor/lane state  now
            if (!SSXDriver.HeartbeatResponse && !_fetchTrackers.MessageResult)
            {
                // While the heartbeat and the fetch both fail, _connectionLost counts from 0 to 12
                // and wraps. Red is drawn at 0 and white at 2, so the sensor flashes red for two
                // ticks out of every thirteen.
                if (_connectionLost == 0)
                {
                    Graphics g = this.CreateGraphics();
                    DrawSensor(g, System.Drawing.Color.Red);
                    g.Dispose();
                }
                else if (_connectionLost == 2)
                {
                    Graphics g = this.CreateGraphics();
                    DrawSensor(g, System.Drawing.Color.White);
                    g.Dispose();
                }
                _connectionLost++;
                if (_connectionLost > 12)
                {
                    _connectionLost = 0;
                }
            }
            else if (_connectionLost >= 0)
            {
                // On the first tick after recovery the counter goes back to -1 and the sensor is
                // redrawn white once; after that, this branch is skipped.
                _connectionLost = -1;
                Graphics g = this.CreateGraphics();
                DrawSensor(g, System.Drawing.Color.White);
                g.Dispose();
            }

            if (_fetchTrackers != null && _fetchTrackers.ResultsReady())
            {
                if (_currentTab == 1 || _currentTab == 2)
                {
                    UnconstrainedTrackersGetMsg tracksUtc = new UnconstrainedTrackersGetMsg(SSXDriver.CurrentSensor.DspVersion);
                    bool result = true;
                    ArrayList dataList = new ArrayList();

                    ArrayList trackerList = new ArrayList();

                    // On these tabs, data is read only when the response carries message ID 96;
                    // tab 3 reads it only when the ID is anything else.
                    if (_fetchTrackers.ResponsePacket.Payload.MsgID == 96)
                    {
                        dataList = (ArrayList)_fetchTrackers.DataList.Clone();
                    }



                    for (int i = 0; i < dataList.Count; i++)
                    {
                        tracksUtc.ResponsePacket = (Packet)dataList[i];
                        ArrayList tracks = tracksUtc.TrackerList;



                        for (int j = 0; j < tracks.Count; j++)
                        {
                            Tracker t = (Tracker)tracks[j];
                            double radius = Math.Sqrt(t.Location.X * t.Location.X + t.Location.Y * t.Location.Y);
                            // Only trackers with positive X and Y within a distance of 140 are
                            // kept. Example: (30, 40) has distance 50 and is kept; (-5, 10) is
                            // dropped.
                            if (radius < 140 && t.Location.X > 0 && t.Location.Y > 0)
                            {
                                trackerList.Add(tracks[j]);
                            }

                        }

                    }
                    Tracker[] trackers = new Tracker[trackerList.Count];

                    for (int i = 0; i < trackers.Length; i++)
                    {

                        trackers[i] = (Tracker)trackerList[i];

                        FPoint convert = new FPoint(trackers[i].Location.X, trackers[i].Location.Y);
                        trackers[i].Location = convert;

                        Tracks track = new Tracks();
                        // Each kept tracker becomes a Tracks entry whose position comes from
                        // TransformLocation and whose ID is copied. With track type 1 it is marked
                        // as fading.
                        track._point = TransformLocation(trackers[i].Location, track._size);
                        track._id = trackers[i].ID;

                        if (_trackType == 1)
                        {
                            track.TrackType = Tracks.Fade.tracks;
                        }
                        if (filter_items && result)
                        {
                            _tracks.Add(track);
                        }

                    }
                    invalidated = InvalidateTrackers(trackers);
                    if (_tracks.Count == 0 && _paused)
                    {
                        _trackerTimer.Enabled = false;
                    }

                    // _fCount counts ticks, so fading runs once the elapsed ticks reach 400 ms.
                    // Example: a 100 ms interval fades on every fourth tick, since the count
                    // restarts at 1 after each fade.
                    if (_fCount * (_trackerTimer.Interval) >= 400)
                    {
                        invalidated = InvalidateFadingTrackers();
                        _fCount = 0;
                    }

                    _fCount++;
                }
                else if (_currentTab == 3)
                {
                    OutputStateWithTrackersGetMsg TrackersOutputState = new OutputStateWithTrackersGetMsg(SSXDriver.CurrentSensor.Settings.UseConstrainedTracks);
                    ArrayList dataList = new ArrayList();
                    ArrayList trackerList = new ArrayList();

                    if (_fetchTrackers.ResponsePacket.Payload.MsgID != 96)
                    {
                        dataList = (ArrayList)_fetchTrackers.DataList.Clone();
                    }
                    // If no channel-state packet arrives, the channel and zone states default to
                    // all-false arrays, sized to the sensor's channel count and to 16. The same
                    // defaults replace null states from a packet.
                    bool[] chStates = new bool[SSXDriver.CurrentSensor.Channels.Count];
                    bool[] zStates = new bool[16];
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        TrackersOutputState.ResponsePacket = (Packet)dataList[i];
                        if (TrackersOutputState.ResponsePacket.Payload.MsgSubID == (int)SSXOpcodes.OutputStateMsgIDs.ChannelStates)
                        {
                            chStates = TrackersOutputState.ChannelState;
                            zStates = TrackersOutputState.ZoneState;
                            if (chStates == null)
                            {
                                chStates = new bool[SSXDriver.CurrentSensor.Channels.Count];
                            }
                            if (zStates == null)
                            {
                                zStates = new bool[16];
                            }
                        }
                        else if (TrackersOutputState.ResponsePacket.Payload.MsgSubID == (int)SSXOpcodes.OutputStateMsgIDs.Trackers)
                        {
                            Tracker[] tl = TrackersOutputState.Trackers;
                            if (tl != null)
                            {
                                for (int j = 0; j < tl.Length; j++)
                                {
                                    trackerList.Add(tl[j]);
                                }
                            }
                        }
                    }
                    Tracker[] trackers = new Tracker[trackerList.Count];
                    for (int i = 0; i < trackers.Length; i++)
                    {
                        trackers[i] = (Tracker)trackerList[i];
                        FPoint[] points = trackers[i].Points;
                        foreach (FPoint fp in points)
                        {
                            FPoint convert = new FPoint(fp.X, fp.Y);
                        }

                        trackers[i].Points = points;
                    }
                    bool[] chState = chStates;
                    bool[] zState = zStates;
                    invalidated = InvalidateTrackers(trackers);
                    invalidated = InvalidateHighlightedChannels(chState);
                    invalidated = InvalidateHighlightedZones(zState);
                }
            }
            // Paints any invalidated regions now, before the timer restarts.
            if (invalidated)
            {
                this.Update();
            }
            _trackerTimer.Enabled = true;
        }

        /// <summary>
        /// Redraws highlighted channels only when the channel fetch reports new results. The
        /// response is parsed with OutputStateGetMsg, and a null channel state is skipped. The
        /// timer is paused for the duration of the tick in the same way as the tracker timer.
        /// </summary>
        private void ChannelTimerTick(object sender, EventArgs e)
        {
            _channelTimer.Enabled = false;
            bool invalidated = false;
            if (_fetchChannels.NewResults)
            {
                OutputStateGetMsg channels = new OutputStateGetMsg();
                channels.ResponsePacket = _fetchChannels.ResponsePacket;
                bool[] chState = channels.ChannelState;
                if (chState != null)
                {
                    invalidated = InvalidateHighlightedChannels(chState);
                }
            }

            if (invalidated)
            {
                this.Update();
            }
            _channelTimer.Enabled = true;
        }
        #endregion

        #endregion
    }
}
