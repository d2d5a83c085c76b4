/*
 * Loads per-sensor threshold tables and background histograms on a worker thread and reports
 * progress to a popup on the UI thread. It also holds menu and keyboard handlers, zone-polygon
 * reordering and polygon-centre helpers. RetrieveBackground stops any running fetch, clears the
 * shared cancel flag under _killThresholdLocker, starts GetBackground on _thresholdsThread and
 * then shows _thresholdPopup. Both fetch loops call ThrowIfCancelRequest before each of their 16
 * requests and pass each step through Invoke to ThresholdProgressHandler, which closes the popup
 * at 100. _fetchTrackers is paused while a fetch runs and unpaused when progress reaches 100, on
 * cancel, or on error.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using LorvoRa;
using SSMCommon;
using SSMXProtocol;
using TelreRio;

namespace VelroVan
{
	public partial class SetupForm : BaseForm
	{
		#region Delegates

		/// <summary>
		/// Carries one fetch step to ThresholdProgressHandler on the UI thread; progress is a
		/// percentage, and thresh is true for threshold tables and false for background histograms.
		/// </summary>
		delegate void ThresholdProgressDelegate(int progress, bool thresh);

		public delegate void UpdateSensorSetup();

		#endregion

		#region Event Handlers

		/// <summary>
		/// Runs on the UI thread through Invoke, so it may touch controls. Every call repaints the
		/// popup, but only progress of 100 or more finishes the fetch: the threshold path sets the
		/// thresholds button icon to index 1, and the background path sets _backgroundRetrieved so
		/// ShowHideBackground stops refetching.
		/// </summary>
		private void ThresholdProgressHandler(int progress, bool thresh)
		{
			_thresholdPopup.Progress = progress;
			_thresholdPopup.Invalidate();
			_thresholdPopup.Refresh();

			// Callers send (i + 1) / 16 * 100 truncated to int, so i = 7 gives 50 and only the
			// last request, i = 15, reaches exactly 100.
			if (progress >= 100)
			{
				//close popup
                if (thresh)
                {
                    _thresholdsBtn.IconIndex = 1;
                }
                else
                {
                    _backgroundRetrieved = true;
                }
				BaseFormPopup.Close();
				_thresholdPopup.Invalidate();
				if (_fetchTrackers != null)
				{
					// Undoes the pause that RetrieveBackground set before the fetch.
					_fetchTrackers.Pause = false;
				}
				this.Invalidate();
				this.Refresh();
			}
		}

		/// <summary>
		/// Cancel only raises the kill flag and does not wait; the worker stops at its next
		/// ThrowIfCancelRequest while the UI is restored here at once. Other dialog results are
		/// ignored.
		/// </summary>
		private void PopupDlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
		{
			if (result == BaseDlgBox.DlgBoxResult.Cancel)
			{
                CancelThresholdThread();
				_overlayThreshold = false;
				_fetchTrackers.Pause = false;
				BaseFormPopup.Close();
				_thresholdPopup.Invalidate();
				this.Invalidate();
				this.Refresh();
			}
		}

		/// <summary>
		/// Reads 16 threshold tables of 80 bins each into the current sensor's Settings.Thresholds,
		/// one ThresholdTuningGetMsg per table, and reports progress after each table that arrives.
		/// </summary>
		private void GetThresholds()
		{
			bool success = true;
			// -1 means no bin read yet. The first bin sets minThreshold and firstVal; the first
			// later bin that differs sets it to 0 and clears firstVal, so no more comparisons are
			// made. All 1280 bins equal to 12 give 12; a single bin of 13 gives 0.
			int minThreshold = -1;
			bool firstVal = false;
			try
			{
				for (int i = 0; i < 16; i++ )
				{
					ThrowIfCancelRequest();
					ThresholdTuningGetMsg thresholderMsg = new ThresholdTuningGetMsg(i);
					thresholderMsg.ChangeCommID = SSXDriver.CurrentSensor.ID;
					// A failed table clears success, but the loop still requests the remaining
					// tables.
					if (thresholderMsg.Communicate())
					{
						for (int j = 0; j < 80; j++)
						{
							SSXDriver.CurrentSensor.Settings.Thresholds[i][j] = thresholderMsg.Bins[j];
                            if (minThreshold == -1)
                            {
                                minThreshold = SSXDriver.CurrentSensor.Settings.Thresholds[i][j];
                                firstVal = true;
                            }
                            else if (firstVal && SSXDriver.CurrentSensor.Settings.Thresholds[i][j] != minThreshold)
                            {
                                firstVal = false;
                                minThreshold = 0;
                            }
						}
						// Invoke blocks this thread until the handler has run on the UI thread.
						Invoke(new ThresholdProgressDelegate(this.ThresholdProgressHandler), new object[] { (int)((((double)(i + 1)) / (double)(16)) * 100), true});
					}
					else
					{
						success = false;
					}
				}
                // Only when all 16 tables arrived are the overlay, ThresholdsReceived and
                // GlobalThresholds set; auto-lane fetching is paused after that.
                if (success)
				{
					_overlayThreshold = true;
					SSXDriver.CurrentSensor.Settings.ThresholdsReceived = true;
					SSXDriver.CurrentSensor.Settings.GlobalThresholds = minThreshold;
					FetchThresholdConfig();
					if (_fetchAutoLanes != null)
					{
						_fetchAutoLanes.Pause = true;
					}
				}
				else
				{
					_overlayThreshold = false;
				}
			}
			catch(System.SystemException)
			{
                // Reached on a cancel from ThrowIfCancelRequest and on any other SystemException
                // in the loop; the overlay is hidden and trackers resume because the fetch ended
                // early.
                _overlayThreshold = false;
				_fetchTrackers.Pause = false;
			}
		}

		/// <summary>
		/// Sets the kill flag only while the fetch thread is running, under the same lock
		/// RetrieveBackground takes to clear it before starting a new thread.
		/// </summary>
		public void CancelThresholdThread()
		{
            if (ThresholdThreadIsAlive)
            {
                lock (_killThresholdLocker)
                {
                    _killThresholdThread = true;
                }
            }
		}

		/// <summary>
		/// Cancels by throwing SystemException, which unwinds the fetch loop into its catch block;
		/// it is polled before each request, so a cancel takes effect between requests, not during
		/// one.
		/// </summary>
		private void ThrowIfCancelRequest()
		{
			if (KillThresholdThread)
			{
				throw new SystemException();
			}
		}

		/// <summary>
		/// Reads the PGA gain and converts it to decibels. Then it reads 16 background histograms
		/// of 80 bins into _histMode and subtracts that decibel value from every bin. If the PGA
		/// request fails, noiseSubVal stays 0 and the bins keep their values.
		/// </summary>
		private void GetBackground()
        {
            double noiseSubVal = 0;
            try
            {
                EngPgaGetMsg pgaMsg = new EngPgaGetMsg();
                pgaMsg.ChangeCommID = SSXDriver.CurrentSensor.ID;
                if (pgaMsg.Communicate())
                {
                    // 20 * log10 of the gain: PgaVal 10 gives 20 dB and 100 gives 40 dB.
                    noiseSubVal = 20 * Math.Log10(pgaMsg.PgaVal);
                }

				for (int i = 0; i < 16; i++ )
				{
					ThrowIfCancelRequest();
					EngThresholdsGetMsg thresholdsMsg = new EngThresholdsGetMsg();
					thresholdsMsg.ChangeCommID = SSXDriver.CurrentSensor.ID;
					// The sub-ID carries the histogram index in the low bits with bit 7 set, so i
					// = 3 sends 0x83 (131).
					thresholdsMsg.RequestPacket.Payload.MsgSubID = (byte)(i | (1 << 7));
					if (thresholdsMsg.Communicate())
					{
						_histMode[i] = thresholdsMsg.Thresholds;
						Invoke(new ThresholdProgressDelegate(this.ThresholdProgressHandler), new object[] { (int)((((double)(i + 1)) / (double)(16)) * 100), false });
					}
                    // The offset is applied after this index's progress report, so the final 100%
                    // step reaches the handler before the last histogram is adjusted.
                    for (int j = 0; j < 80; ++j)
                    {
                        _histMode[i][j] -= (float)noiseSubVal;
                    }
				}
			}
			catch (System.SystemException)
			{
				// On cancel or error the background overlay is switched off, and
				// _backgroundRetrieved is left as it was.
				_overlayBlindSpots = false;
				_fetchTrackers.Pause = false;
			}
		}

        /// <summary>
        /// Reorders a zone so that its first side is the one nearer to perpendicular to the lane.
        /// Both of the first two sides are measured against the first lane's segment found for the
        /// polygon's first point. Returns unchanged when there are no lanes or when side 0 already
        /// wins.
        /// </summary>
        private void SetupSmallZone(int zoneIdx)
        {
            if (zoneIdx > _zoneCfg.Length || SSXDriver.CurrentSensor.Lanes.Count < 1)
            {
                return;
            }

            Polygon smallZone = new Polygon(_zoneCfg[zoneIdx].Polygon);
            Line firstPolyLine = smallZone.Sides[0];
            Line secondPolyLine = smallZone.Sides[1];

            Line laneLine = SSXDriver.CurrentSensor.Lanes[0].FindSegment(_zoneCfg[zoneIdx].Polygon[0]);
            double firstAngleDiff = Math.Abs(AngleDiff(laneLine, firstPolyLine));
            double secondAngleDiff = Math.Abs(AngleDiff(laneLine, secondPolyLine));
            // Compares each angle's distance from a right angle. For example, side 0 at 90° to the
            // lane scores 0 and side 1 at 0° scores π/2, so the zone is kept as is.
            if (Math.Abs(Math.PI / 2 - firstAngleDiff) < Math.Abs(Math.PI / 2 - secondAngleDiff))
            {
                return;
            }

            // Shifts the vertex order by one so the old second point becomes the first; only four
            // points are copied.
            FPoint[] fpArray = smallZone.FPoints;
            FPoint[] newFPArray = new FPoint[fpArray.Length];
            newFPArray[0] = fpArray[1];
            newFPArray[1] = fpArray[2];
            newFPArray[2] = fpArray[3];
            newFPArray[3] = fpArray[0];
            _zoneCfg[zoneIdx].Polygon = newFPArray;
        }

        /// <summary>
        /// Applies the same one-step vertex shift when the first side is shorter than the second,
        /// so the polygon starts with its longer side.
        /// </summary>
        private void SetupNormalZone(int zoneIdx)
        {
            if (zoneIdx > _zoneCfg.Length)
            {
                return;
            }

            Polygon normalZone = new Polygon(_zoneCfg[zoneIdx].Polygon);
            Line firstPolyLine = normalZone.Sides[0];
            Line secondPolyLine = normalZone.Sides[1];
            if (firstPolyLine.FLength < secondPolyLine.Length)
            {
                FPoint[] fpArray = normalZone.FPoints;
                FPoint[] newFPArray = new FPoint[fpArray.Length];
                newFPArray[0] = fpArray[1];
                newFPArray[1] = fpArray[2];
                newFPArray[2] = fpArray[3];
                newFPArray[3] = fpArray[0];
                _zoneCfg[zoneIdx].Polygon = newFPArray;
            }
        }

        /// <summary>
        /// Angle in radians, 0 to π, between the two sides as direction vectors, from the arccos of
        /// their normalised dot product; (1,0) and (0,1) give π/2.
        /// </summary>
        private double AngleDiff(Line line1, Line line2)
        {
            return Math.Acos(DotProduct(line1, line2) / (Magnitude(line1) * Magnitude(line2)));
        }

        /// <summary>
        /// Each line becomes the vector from PointA to PointB.
        /// </summary>
        private double DotProduct(Line line1, Line line2)
        {
            FPoint vec1 = new FPoint();
            vec1.X = line1.PointB.X - line1.PointA.X;
            vec1.Y = line1.PointB.Y - line1.PointA.Y;
            FPoint vec2 = new FPoint();
            vec2.X = line2.PointB.X - line2.PointA.X;
            vec2.Y = line2.PointB.Y - line2.PointA.Y;
            return (vec1.X * vec2.X + vec1.Y * vec2.Y);
        }

        /// <summary>
        /// Euclidean length of that vector; a line from (0,0) to (3,4) gives 5.
        /// </summary>
        private double Magnitude(Line line)
        {
            FPoint vec = new FPoint();
            vec.X = line.PointB.X - line.PointA.X;
            vec.Y = line.PointB.Y - line.PointA.Y;
            return Math.Sqrt(vec.X * vec.X + vec.Y * vec.Y);
        }

		/// <summary>
		/// The menu text always names what the next click will do, with &amp; marking its access
		/// key.
		/// </summary>
		private void ShowHideZoneLabels(object sender, EventArgs e)
		{
			if (_showZoneLabels)
			{
				_showZoneLabels = false;
                _zoneLabelsCMenu.Text = "&" + SSMMatrixStrings.STR("Show zone labels");
			}
			else
			{
				_showZoneLabels = true;
                _zoneLabelsCMenu.Text = "&" + SSMMatrixStrings.STR("Hide zone labels");
			}
			this.Refresh();
		}

		/// <summary>
		/// The background is fetched only the first time the overlay is switched on, or after
		/// RefreshBackground clears _backgroundRetrieved.
		/// </summary>
		private void ShowHideBackground(object sender, EventArgs e)
		{
			_overlayBlindSpots = !_overlayBlindSpots;
			if (_overlayBlindSpots && !_backgroundRetrieved)
			{
				RetrieveBackground();
			}
			this.Refresh();
		}

		/// <summary>
		/// Stops the threshold overlay and tracker fetching and builds a zoomed, cancellable
		/// progress popup. It then replaces any running fetch thread with a new GetBackground
		/// thread and shows the popup.
		/// </summary>
		private void RetrieveBackground()
		{
			ClosePopups(null);
			_overlayThreshold = false;
			if (_fetchTrackers != null)
			{
				_fetchTrackers.Pause = true;
			}
			_thresholdPopup = new DebugPopup();
            _thresholdPopup.Title = SSMMatrixStrings.STR("Retrieving data...");
			_thresholdPopup.Width = BaseGlobals.Zoom(_thresholdPopup.Width);
			_thresholdPopup.Height = BaseGlobals.Zoom(_thresholdPopup.Height);
			_thresholdPopup.EventNotice +=new DebugPopup.PopupEvent(PopupDlgBoxEventNotice);

            if (ThresholdThreadIsAlive)
            {
                CancelThresholdThread();
                // Joins in 50 ms steps while pumping messages, because the old worker may be
                // blocked in Invoke waiting for this UI thread, and a plain Join could then never
                // return. Exceptions from the wait are swallowed.
                try { while (!_thresholdsThread.Join(50)) { Application.DoEvents(); } }
                catch { }
            }

			_thresholdsThread = new Thread(new ThreadStart(this.GetBackground));
            // Clearing the flag before Start keeps the new thread from seeing the previous cancel.
            lock (_killThresholdLocker)
            {
			    _killThresholdThread = false;
            }
			_thresholdsThread.Start();

            CreatePopup(_thresholdPopup, SSMMatrixStrings.STR("Retrieving data."), true);
		}

		/// <summary>
		/// Forces a fresh fetch even if a background is already held.
		/// </summary>
		private void RefreshBackground(object sender, EventArgs e)
		{
			_backgroundRetrieved = false;
			RetrieveBackground();
			this.Refresh();
		}

		/// <summary>
		/// Sends a soft-reset auto-lane configuration message through FetchSensorData, then
		/// refetches the background.
		/// </summary>
		private void ResetBackground(object sender, EventArgs e)
		{
			FetchSensorData autoLaneConfigFetch = new FetchSensorData((SSXMsg)new AutoLaneConfigResetMsg(AutoLaneConfigResetMsg.ConfigMode.CfgSoftReset), FetchSensorData.FetchType.InitialFetch, 0);
			autoLaneConfigFetch.ResultsReady();
			RefreshBackground(null, null);
		}

		/// <summary>
		/// Area centre of a four-point polygon: the centroids of the two triangles on each diagonal
		/// are joined by a line, and the two lines cross at the centre. If centerFPoint is still
		/// (0,0) after Intersection, the average of the four vertices is used instead; for the
		/// square (0,0),(2,0),(2,2),(0,2) both give (1,1).
		/// </summary>
		private FPoint FindCenterOfPolygon(Polygon poly)
        {
            FPoint centerFPoint = new FPoint();
            FPoint firstCenterFPoint = FindCenterOfTriangle(poly.FPoints[0], poly.FPoints[1], poly.FPoints[3]);
            FPoint secondCenterFPoint = FindCenterOfTriangle(poly.FPoints[1], poly.FPoints[2], poly.FPoints[3]);
            FPoint thirdCenterFPoint = FindCenterOfTriangle(poly.FPoints[0], poly.FPoints[1], poly.FPoints[2]);
            FPoint fourthCenterFPoint = FindCenterOfTriangle(poly.FPoints[0], poly.FPoints[2], poly.FPoints[3]);
            Line firstCenterLine = new Line(firstCenterFPoint, secondCenterFPoint);
            Line secondCenterLine = new Line(thirdCenterFPoint, fourthCenterFPoint);
            firstCenterLine.Intersection(secondCenterLine, ref centerFPoint, true);
            if (centerFPoint.X == 0 && centerFPoint.Y == 0)
            {
                centerFPoint.X = (poly.FPoints[0].X + poly.FPoints[1].X + poly.FPoints[2].X + poly.FPoints[3].X) / 4;
                centerFPoint.Y = (poly.FPoints[0].Y + poly.FPoints[1].Y + poly.FPoints[2].Y + poly.FPoints[3].Y) / 4;
            }
            return centerFPoint;
        }

        /// <summary>
        /// Centroid as the mean of the three vertices.
        /// </summary>
        private FPoint FindCenterOfTriangle(FPoint point1, FPoint point2, FPoint point3)
        {
            FPoint tmpFPoint = new FPoint();
            tmpFPoint.X = (point1.X + point2.X + point3.X) / 3;
            tmpFPoint.Y = (point1.Y + point2.Y + point3.Y) / 3;
            return tmpFPoint;
        }
        #endregion

		#region Keyboard Events

		/// <summary>
		/// F5 refetches the background, F6 soft-resets and then refetches, and Ctrl+A switches
		/// _minThresh between 0 and _initMinThresh; Control must be the only modifier held.
		/// </summary>
		private void KeyboardDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.F5)
			{
				this.RefreshBackground(sender, null);
			}
			else if (e.KeyCode == System.Windows.Forms.Keys.F6)
			{
				ResetBackground(sender, null);
			}
			else if (e.KeyCode == System.Windows.Forms.Keys.A && ModifierKeys == Keys.Control)
			{
				if( _minThresh == _initMinThresh )
				{
					_minThresh = 0;
				}
				else
				{
					_minThresh = _initMinThresh;
				}
				this.Refresh();
			}
		}
		#endregion
	}
}
