using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Windows.Forms;
using SSMXProtocol;
using LorvoRa;
using SSMCommon;
using TelreRio;
using WxCommunication;
using System.Text;

namespace VelroVan
{
	/// <summary>
  /// Setup wizard pages
  /// </summary>
	public partial class SetupForm : BaseForm
  {
    /// <summary>
    /// Sets up preferences like measurements, zone popup locations
    /// </summary>		
    private void FetchPrefsFromRegistry()
    {
		BaseRegistry regObj = new BaseRegistry(BaseGlobals.FullFramework);
		  
		_currentTab = regObj.GetInt(0x80000001,SSXDriver.RegistryBaseKeyName + "Setup","CurrentTab");
		// Only tabs 1 to 3 are valid; any other stored value falls back to 1.
		if(_currentTab < 1 || _currentTab > 3)
			_currentTab = 1; //default to pixel

		SetupTabRects();
		
		UIOrientationGetMsg orientMsg = new UIOrientationGetMsg();

		// If the orientation query fails, SensorLocation keeps its previous value.
		if(orientMsg.Communicate())
		{
			this.SensorLocation = orientMsg.Orientation;
			SSXDriver.UIOrientation = orientMsg.Orientation; //for UI Zoom
		}
	
		// SensorLocation 0 gives icon 1 and 2 gives 3; 3 gives 4, which is out of range and falls
		// back to 0, as does -1.
		int numRotations = SensorLocation + 1; //adjust for the reversed-rotation bitmaps //for Fusion
		if(numRotations < 0 || numRotations > 3) //avoids invalid state on the rotation button
			numRotations = 0; //Left toward

		_moveSensorBtn.IconIndex = numRotations; //starting icon is 0

		//zone popup location
		OverlaySavedCfg = OverlayAutoCfg = false;
		string loc = regObj.GetString(0x80000001,SSXDriver.RegistryBaseKeyName + "Setup","ZonePopupLocation");
		// X of 99999 marks the location as unset. It stays so when the string is empty or has
		// fewer than two comma parts; parts past the second are ignored.
		this._zonePopupLoc.X = 99999; //place off screen to invalidate		
		if(loc != "")
		{
			string[] point = loc.Split(',');
			if(point.Length < 2)
			{
				this._zonePopupLoc.X = 99999; //place off screen		
			}
			else
			{
				try
				{
					this._zonePopupLoc = new Point(int.Parse(point[0]),int.Parse(point[1])); 
				}
				catch
				{
					// A part that fails int.Parse puts the popup at 0,0, on screen, unlike the
					// unset case.
					this._zonePopupLoc = new Point(0,0); //put on screen						
				}
			}
		}
		
		loc = regObj.GetString(0x80000001,SSXDriver.RegistryBaseKeyName + "Setup","ZoneMeasurement"); 
		// Only the exact string "True" turns measurements on. Otherwise _showMeasurements keeps
		// its current value.
		if(loc == "True")
			_showMeasurements = true;

		loc = regObj.GetString(0x80000001,SSXDriver.RegistryBaseKeyName + "Setup","ZoneLabels"); 
		// Labels default to on; only the exact string "False" turns them off.
		if(loc == "False")
			_showZoneLabels = false;
		else
			_showZoneLabels = true;
	}

	/// <summary>
	/// Determine if a line intersects the perimeter of _beamPoly, and return the intersection point closest to the sensor.
	/// </summary>
	private bool FindPerimeterIntersections(Line commonPath, ref FPoint ptA, ref FPoint ptB, bool useEndPoints)
	{
		// ptB takes the first side hit. ptA takes a hit on a later side and then the method
		// returns true. A side that gives ptB is never tested for ptA. With fewer than two hits
		// the result is false, though ptB may already have been written.
		bool foundPointA = false, foundPointB = false;
		for (int i = 0; i < _beamPoly.NumSides; i++)
		{
			Line currentPolySide = _beamPoly.Sides[i];
			FPoint adjPointA = new FPoint(currentPolySide.PointA.X, currentPolySide.PointA.Y);
			FPoint adjPointB = new FPoint(currentPolySide.PointB.X, currentPolySide.PointB.Y);
			currentPolySide = new Line(adjPointA, adjPointB);
			if (!foundPointB && commonPath.Intersection(currentPolySide, ref ptB, useEndPoints))
			{
				foundPointB = true;								
			}
			else if (foundPointB && !foundPointA && commonPath.Intersection(currentPolySide, ref ptA, useEndPoints))
			{
				foundPointA = true;
				return true;
			}
			// At side 0 the last side is also tried for ptB, so a path crossing where the polygon
			// closes is found before the sides from 1 onward.
			if (i == 0 && !foundPointB) //second check because of the wrap around the beam polygon
			{
				currentPolySide = _beamPoly.Sides[_beamPoly.NumSides - 1];
				FPoint finalAdjPointA = new FPoint(currentPolySide.PointA.X, currentPolySide.PointA.Y);
				adjPointB = new FPoint(currentPolySide.PointB.X, currentPolySide.PointB.Y);
				currentPolySide = new Line(finalAdjPointA, adjPointB);
				if (!foundPointB && commonPath.Intersection(currentPolySide, ref ptB, useEndPoints))
				{
					foundPointB = true;
				}
			}
		}
		return false;
	}

	/// <summary>
	///  Given a line, determine the location point on that line based on a distance.
	/// </summary>
	private FPoint FindPointOnLine(Line line, double distance)
	{
		FPoint ptOnLine = new FPoint(); //default to sensor location
		int sign = 1;
		FPoint startPt = new FPoint();
		// The walk starts at the smaller-X end. When that end is PointB, the distance is flipped
		// so the result is still measured from PointA. For example, FLength 100 and distance 30
		// become 70 from PointB.
		if (line.PointA.X <= line.PointB.X) //initial to be the smaller X
			startPt = line.PointA;
		else
		{
			startPt = line.PointB;
			distance = line.FLength - distance;
		}

		// Equal X always picks PointA as the start, so sign is -1 when PointA lies above PointB. Y
		// is truncated to int here, and X in the horizontal case, but the sloped case keeps
		// fractions.
		if (double.IsInfinity(line.Slope) || line.PointA.X == line.PointB.X)
		{
			if (startPt.Y > line.PointB.Y)
				sign = -1;
			ptOnLine = new FPoint(startPt.X, (int)(startPt.Y + (distance * sign)));
		}
		else if (line.Slope == 0.0 || line.PointA.Y == line.PointB.Y)
		{
			ptOnLine = new FPoint((int)(startPt.X + distance), startPt.Y);	
		}
		else
		{
			// deltaX is d/sqrt(1+m^2). Slope 1 and distance 10 give deltaX and deltaY of about
			// 7.07. A non-negative distance always moves toward larger X.
			double deltaX = distance * Math.Sqrt(1 / (1 + Math.Pow(line.Slope, 2))); //handle precision loss
			double deltaY = line.Slope * deltaX;
			ptOnLine = new FPoint(startPt.X + deltaX, startPt.Y + deltaY);
		}
		return ptOnLine;
	}

    private void GetZoneBoundaries()
    {
      if (CurrentTab == 2) //stop bar zone
      {
        switch (this.SensorLocation)
        {                          
        	case 0:
        		break;      
        	case 1:
        		break;  
        	case 2:
        		break;   
        	case 3:
        		break;
        }
      }
    }
    
    private int GetZoneClicked(Point pt)
    {
      // The return value is the clicked zone index, or -1. _zonePoint is the node index only when
      // a handle of the selected zone was hit, otherwise -1. Zones are only hit-tested on tab 2.
      _zonePoint = -1;      
      int adjRect;

      ArrayList possFoundRects = new ArrayList(); //overlapped zones
      
      //lane settings and stop bar zones
      if (CurrentTab == 2)
      {
        for(int i =0; i< _zoneCfg.Length; i++)
        {
          if(_zoneCfg[i].State != Zone.ZoneState.unassigned)
          {
            Polygon rect = new Polygon(_zoneCfg[i].Polygon);
            // Handles of the selected zone are tested before any zone body, so grabbing a node
            // wins even where zones overlap.
            if(ZoneNumber == i)
            {
              FPoint[] points = rect.FPoints;
              if(_zoneCfg[ZoneNumber].IsCounting) 
              {
                if (_smallZoneNodes[ZoneNumber].Count < 2)
                  _smallZoneNodes[ZoneNumber] = _zoneCfg[ZoneNumber].GetNodeIndices();

                points = SmallZones.NodeFPoints(rect, _smallZoneNodes[ZoneNumber]);
                // The handle size is 8 for counting zones and 9 otherwise. The same value goes to
                // TransformLocation and to the hit rectangle.
                adjRect = 8;
              }
              else                    
              {
                adjRect = 9;
              }

              for(int j =0;j<points.Length; j++)
              {
                //adjust ab point
                FPoint s = new FPoint(points[j].X, points[j].Y);						
                s = TransformLocation(s, adjRect);
                Rectangle r = BaseGlobals.MultiAdjust(new Rectangle(s.Point.X, s.Point.Y, adjRect, adjRect),true,true,false);
                if(r.Contains(pt))
                {
                  _zonePoint = j;
						
                  this.Invalidate(r); //redraw the ab point						
                  this.Update();
						
                  return i;
                }
              }
            }

            // The body test runs in sensor coordinates, so the screen click is converted first.
            if (rect.Contains(ScreenToSensor(new FPoint(pt.X, pt.Y))))
            {
              possFoundRects.Add(i);
            }
          }
          else                    
          { //empty zone
              
            // All empty zones share _zoneHomeBounds, and only _topZone is returned for a click
            // there.
            Rectangle r = _zoneHomeBounds;
            if(r.Contains(pt))
            {  
              //select each empty zone (overlapped) with each click
              if(_topZone == i) 
                return i;
            }
          }
        }

        if (possFoundRects.Count > 0) //only zones present
        {
          if (possFoundRects.Count > 1) //more than one was clicked
          {
              
            // Overlapped zones cycle: the zone after the selected one is returned, wrapping
            // around. With hits [2,5,7], selection 5 gives 7 and selection 7 gives 2. If the
            // selection is not among the hits, the first hit is returned.
            for (int j = 0; j < possFoundRects.Count; j++)
            { //return the one after the last one viewed as the top
              if (ZoneNumber == (int)possFoundRects[j])
              {
                if (j + 1 == possFoundRects.Count)
                  return (int)possFoundRects[0];
                else
                  return (int)possFoundRects[j + 1];
              }
            }
          }
          return (int)possFoundRects[0];            
        }          		
      }    
        
      return -1;
    }

	/// <summary>
	/// Adjust button displays when expand/contract is toggled and in all other related cases.
	/// </summary>
	private void IconButtonsSwitch()
	{
		// IconIndex 1 is the collapsed state: every toolbar button is hidden and their actions go
		// through the ToolbarDlg popup.
		if (_expandContractBtn.IconIndex == 1) //not expanded
		{
			_backBtn.Visible = false;
			_eraseBtn.Visible = false;
			_moveSensorBtn.Visible = false;
			_pausePlayBtn.Visible = false;
			_restartBtn.Visible = false;
			_saveBtn.Visible = false;
			_thresholdsBtn.Visible = false;
			_undoBtn.Visible = false;
			_zoneBtn.Visible = false;
			_channelsBtn.Visible = false;
			_channelBtn.Visible = false;
			_outputSettingsBtn.Visible = false;
			_placeAutoZonesBtn.Visible = false;
			_verifyChannelsBtn.Visible = false;
			_helpBtn.Visible = false;
			
			// Add toolbar dialog box popup
			ClosePopups(_toolbarDlg);
			
			// Only one toolbar popup exists at a time; a second collapse refocuses it.
			if (_toolbarDlg == null)
			{
				int iUndo = _undoBtn.IconIndex;
				
				// Adjust undo & undo popup
				if (CurrentTab == 3 && !_overlayThreshold)
				{
					// -1 matches the tab 3 layout without threshold overlay, where undo is hidden.
					iUndo = -1;
				}
				
				_toolbarDlg = new ToolbarDlg(SensorLocation, _channelBtn.Strings[_channelBtn.StringIndex],
					_zoneBtn.Strings[_zoneBtn.StringIndex],_currentTab,_paused,iUndo, 
					_overlayThreshold, _overlayBlindSpots);
				_toolbarDlg.Width = BaseGlobals.Zoom(_toolbarDlg.Width);
				_toolbarDlg.Height = BaseGlobals.Zoom(_toolbarDlg.Height);
				
				_toolbarDlg.ButtonClicked += new ToolbarDlg.ToolbarDlgEvent(ToolbarButtonClicked);

				CreatePopup((BaseDlgBox)_toolbarDlg,SSMMatrixStrings.STR("Toolbar Popup"),false);
				
				BaseFormPopup.Closed += new EventHandler(ToolbarPopupClosed);
			}
			else
			{
				_toolbarDlg.Focus();
				_toolbarDlg.BringToFront();
			}	
			
		}
		else //expanded 
		{
			// Nulling _toolbarDlg makes the next collapse build a new popup.
			if (_toolbarDlg != null)
			{
				BaseFormPopup.Close();
				_toolbarDlg = null;
			}
			switch(CurrentTab)
			{
				case 1:
					_shiftTopBarBtn1.Visible = false;
					_shiftTopBarBtn2.Visible = false;
				
					// Buttons sit 24 reference units apart at y 270; the expand/contract button
					// sits at 274.
					_backBtn.Visible = true;
					_eraseBtn.Visible = true;
					_expandContractBtn.Visible = true;
					_moveSensorBtn.Visible = true;
					_pausePlayBtn.Visible = true;
					_restartBtn.Visible = true;
					_saveBtn.Visible = true;
					_thresholdsBtn.Visible = true;
					_undoBtn.Visible = true;				
					
					//according to the graphic.				
					_backBtn.Location = BaseGlobals.RefPtAdjust(16,270);
					
					// add save
					_saveBtn.Location = BaseGlobals.RefPtAdjust(40, 270);
					
					_undoBtn.Location = BaseGlobals.RefPtAdjust(64, 270);
					
					_thresholdsBtn.Location = BaseGlobals.RefPtAdjust(160, 270);
					_pausePlayBtn.Location = BaseGlobals.RefPtAdjust(184, 270);
					
					//adjust last		
					_expandContractBtn.Location = BaseGlobals.RefPtAdjust(208, 274);
					
					//not visible
					_zoneBtn.Visible = false;
					_channelsBtn.Visible = false;
					_channelBtn.Visible = false;
					_outputSettingsBtn.Visible = false;
					_placeAutoZonesBtn.Visible = false;
					_verifyChannelsBtn.Visible = false;
					_helpBtn.Visible = false;

					_zoneLabelsCMenu.Enabled = false;
					
					break;
				case 2: //stop lane settings			
					_shiftTopBarBtn1.Visible = false;
					_shiftTopBarBtn2.Visible = false;
				
					_backBtn.Visible = true;
					_saveBtn.Visible = true;
					_undoBtn.Visible = true;
                    _zoneBtn.Visible = true;
					_channelsBtn.Visible = true;
					_channelBtn.Visible = true;
					_outputSettingsBtn.Visible = true;
					_placeAutoZonesBtn.Visible = true;

					_expandContractBtn.Visible = true;
					_pausePlayBtn.Visible = true;
							
					//according to the graphic.				
					_backBtn.Location = BaseGlobals.RefPtAdjust(2,270);
					
					// add save
					_saveBtn.Location = BaseGlobals.RefPtAdjust(26, 270);
					
					_undoBtn.Location = BaseGlobals.RefPtAdjust(50, 270);
					
					_placeAutoZonesBtn.Location = BaseGlobals.RefPtAdjust(170, 270);
					_pausePlayBtn.Location = BaseGlobals.RefPtAdjust(194, 270);
					
					//adjust last		
					_expandContractBtn.Location = BaseGlobals.RefPtAdjust(218, 274);

	
					//not visible
					_eraseBtn.Visible = false;
					_moveSensorBtn.Visible = false;
					_restartBtn.Visible = false;
					_thresholdsBtn.Visible = false;
					_verifyChannelsBtn.Visible = false;
					_helpBtn.Visible = false;

					// The zone labels menu is enabled only on tab 2.
					_zoneLabelsCMenu.Enabled = true;
					break;
				case 3: //threshold monitoring/verify
					_backBtn.Visible = true;
					_verifyChannelsBtn.Visible = true;
					_saveBtn.Visible = true;
					_undoBtn.Visible = true;
					_pausePlayBtn.Visible = true;
					_expandContractBtn.Visible = true;
					_shiftTopBarBtn1.Visible = true;
					_shiftTopBarBtn2.Visible = true;
					_helpBtn.Visible = true;
				
					//According to the user guide.
					//according to the graphic.
					if (_overlayThreshold)
					{
						_backBtn.Location = BaseGlobals.RefPtAdjust(30, 270);
					
						// add save
						_saveBtn.Location = BaseGlobals.RefPtAdjust(54, 270);
					
						_undoBtn.Location = BaseGlobals.RefPtAdjust(78, 270);
					
						_verifyChannelsBtn.Location = BaseGlobals.RefPtAdjust(102, 270);
					
						_thresholdsBtn.Location = BaseGlobals.RefPtAdjust(126, 270);
					
						_pausePlayBtn.Location = BaseGlobals.RefPtAdjust(150, 270);
					
						//help
						_helpBtn.Location = BaseGlobals.RefPtAdjust(174, 270);
					
						_expandContractBtn.Location = BaseGlobals.RefPtAdjust(198, 274);
										
					} //end if
					else //does not contain stuff
					{
						// Without threshold overlay, undo is hidden and the rest shift so the
						// 24-unit spacing is kept.
						_undoBtn.Visible = false;
						
						//add save
						_backBtn.Location = BaseGlobals.RefPtAdjust(42, 270);
					
						_saveBtn.Location = BaseGlobals.RefPtAdjust(66, 270);						
					
						_verifyChannelsBtn.Location = BaseGlobals.RefPtAdjust(90, 270);
					
						_thresholdsBtn.Location = BaseGlobals.RefPtAdjust(114, 270);
					
						_pausePlayBtn.Location = BaseGlobals.RefPtAdjust(138, 270);
					
						//help
						_helpBtn.Location = BaseGlobals.RefPtAdjust(162, 270);
					
						_expandContractBtn.Location = BaseGlobals.RefPtAdjust(186, 274);
						
					}
					
					_eraseBtn.Visible = false;
					_moveSensorBtn.Visible = false;
					_restartBtn.Visible = false;
				
					_thresholdsBtn.Visible = true;					
					_zoneBtn.Visible = false;
					_channelsBtn.Visible = false;
					_channelBtn.Visible = false;
					_outputSettingsBtn.Visible = false;
					_placeAutoZonesBtn.Visible = false;


					_zoneLabelsCMenu.Enabled = false;
					break;
			}
		}
	}

	/// <summary>
	/// Obtains the line coordinates for the axis lines representative of the shortened beam threshold lines.
	/// </summary>
	/// <param name="arr">Holder for the array of all 17 threshold lines.</param>
	/// <param name="idx1">The index in the array on the start side.</param>
	/// <param name="idx2">The index in the array on the end side.</param>
	private void GetThresholdBeamLines(ref Line[] arr, int idx1, int idx2)
	{
		// There are 17 angles from 90 down to 0. Only indices 1 to 15 are filled here; the caller
		// sets entries 0 and 16.
		double[] _angles = { 90.0, 81.94, 74.845, 68.8, 63.42, 58.355, 53.42, 48.81, 45, 41.19, 36.58, 31.645, 26.58, 21.2, 15.155, 8.045, 0 };

		for (int i = 1; i < _angles.Length - 1; i++)
		{
			// The point at radius 140 along the angle; at 45 degrees it is about (98.99, 98.99).
			// FindPointOnLine then re-derives it at distance 140 from the origin.
			double secondY = 140.0 * Math.Sin(_angles[i] * Math.PI / 180.0);
			FPoint ptB = new FPoint(secondY / Math.Tan(_angles[i] * Math.PI / 180.0), secondY);
			Line l = new Line(new FPoint(0, 0), ptB);
			ptB = FindPointOnLine(l, 140.0);
			l.PointB = ptB;
			arr[i] = l;
		}		  
	}

	/// <summary>
	/// Get the lines (radial).
	/// </summary>
	private float[] GetBinMaxLines(ref int firstGroundBinIdx)
	{
		//One bin is 2 meters long, sort of.
		 
float[] binMaxes = new float[80];
int hgt = (int)_sensorHeight - 3;
int lastGroundBinIdx = -1;
for (int i = 0; i < 80; i++)
{
	float epsilon = (float)Math.Sqrt(Math.Pow(i * (2.0f), 2.0d) - Math.Pow(hgt, 2.0d));

	binMaxes[i] = epsilon;

	// firstGroundBinIdx is only set while it is still -1, so the caller must pass -1 in.
	if (epsilon >= 0.0 && firstGroundBinIdx == -1)
		firstGroundBinIdx = i;
	if(lastGroundBinIdx == -1 && epsilon >= 2.0)
		lastGroundBinIdx = i;
}

// Bins from the first ground bin up to, but not including, the last one take the last bin's value,
// so no ring lies between 0 and 2 from the origin.
for(int ji = firstGroundBinIdx;ji<lastGroundBinIdx;ji++)
	binMaxes[ji] = binMaxes[lastGroundBinIdx];
		
return binMaxes;
	}

	/// <summary>
	/// Initializes all the blocks into a series of polygons for each sweep and initial bin.
	/// </summary>
	private void InitThresholdPolygons()
    {
        _thresholdPolys = new ArrayList(16);
        _adjustThresholds = new ArrayList(16);
        _thresholdGrid = new ArrayList();
        
		Line[] thresholdLines = new Line[17];

		Line zeroToMax = new Line(new FPoint(0.0, 0.0), new FPoint(0.0, 140.0));
		Line zeroToMax2 = new Line(new FPoint(0.0, 0.0), new FPoint(140.0, 0.0));
		thresholdLines[0] = zeroToMax;
		thresholdLines[thresholdLines.Length - 1] = zeroToMax2;

		GetThresholdBeamLines(ref thresholdLines, 0, 16);

		int firstGroundBinIdx = -1;
		float[] binMaxes = GetBinMaxLines(ref firstGroundBinIdx);

		// There are 16 sweeps, one between each pair of the 17 lines. Each sweep adds an array of
		// 80 bin polygons, stored in screen coordinates.
		for (int s = 0; s < thresholdLines.Length - 1; s++)
		{
			Polygon[] binPolys = new Polygon[80];

			Line lineS = thresholdLines[s];
			Line lineS1 = thresholdLines[s+1];

			FPoint prevPt1 = new FPoint(0, 0);
			FPoint prevPt2 = new FPoint(0, 0);

			FPoint pt1 = new FPoint(0, 0);
			FPoint pt2 = new FPoint(0, 0);
			bool stop = false;

			for (int b = 0; b < binPolys.Length; b++)
			{
				if (b <= firstGroundBinIdx)
				{
					pt1 = FindPointOnLine(lineS, binMaxes[firstGroundBinIdx]);
					pt2 = FindPointOnLine(lineS1, binMaxes[firstGroundBinIdx]);		
				}
				else
				{
					pt1 = FindPointOnLine(lineS, binMaxes[b]);
					pt2 = FindPointOnLine(lineS1, binMaxes[b]);
				}
								
				//do specialized stuff
				if (b >= 69)
				{
					pt1 = FindPointOnLine(lineS, 140.0);
					pt2 = FindPointOnLine(lineS1, 140.0);
					stop = true;
				}
				
				FPoint[] points = new FPoint[4];
				points[0] = prevPt1;
				points[1] = pt1;
				points[2] = pt2;
				points[3] = prevPt2;

				binPolys[b] = new Polygon(TransformLocation(points));

				if (stop)
					break;

				// The previous edge stays at the origin until the first ground bin. Every bin up
				// to that index is therefore a wedge from the origin, and the first ring starts
				// there.
				if (b >= firstGroundBinIdx)
				{
					prevPt1 = new FPoint(pt1.X, pt1.Y);
					prevPt2 = new FPoint(pt2.X, pt2.Y);
				}
			}

			_thresholdPolys.Add(binPolys);
		}
    }

	private void InitZonesArray()
	{
		int zd = 19; // +2 diameter for zone home icon
		int zr = 19; // +2 radius for zone home 
		_zoneBounds = new Polygon[16];
		_zoneHomeBounds = new Rectangle();

		// A SensorLocation outside 0 to 3 leaves _zoneHomeBounds empty and the plus and minus
		// rectangles unchanged.
		switch (this.SensorLocation) //default top center
		{
			case 0: //top
				_zoneHomeBounds = BaseGlobals.MultiAdjust(170, 80, zd, zr, true, true, true);

				_plusZoneRect = BaseGlobals.MultiAdjust(196, 82, 9, 9, true, true, true);
				_minusZoneRect = BaseGlobals.MultiAdjust(196, 94, 9, 9, true, true, true);

				break;
			case 1: //right
				_zoneHomeBounds = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(170, 199, zd, zr));

				_plusZoneRect = BaseGlobals.MultiAdjust(196, 201, 9, 9, true, true, true);
				_minusZoneRect = BaseGlobals.MultiAdjust(196, 213, 9, 9, true, true, true);

				break;
			case 2: //bottom
				_zoneHomeBounds = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(35, 199, zd, zr));

				_plusZoneRect = BaseGlobals.MultiAdjust(61, 201, 9, 9, true, true, true);
				_minusZoneRect = BaseGlobals.MultiAdjust(61, 213, 9, 9, true, true, true);

				break;
			case 3: //left
				_zoneHomeBounds = BaseGlobals.Zoom(BaseGlobals.RefPtAdjust(33, 80, zd, zr));

				_plusZoneRect = BaseGlobals.MultiAdjust(59, 82, 9, 9, true, true, true);
				_minusZoneRect = BaseGlobals.MultiAdjust(59, 94, 9, 9, true, true, true);

				break;
		}

		// _topZone is the first unassigned or missing slot, or -1 when all 16 are assigned. Every
		// empty slot gets the same polygon built from the home bounds.
		_topZone = -1;
		for (int i = 0; i < _zoneBounds.Length; i++)
		{
			if (_zoneCfg != null && _zoneCfg.Length > i && _zoneCfg[i] != null && _zoneCfg[i].State != Zone.ZoneState.unassigned)
			{
				_zoneBounds[i] = new Polygon(SensorToScreen(_zoneCfg[i].Polygon));
			}
			else
			{
				if (_topZone == -1)
					_topZone = i;

				_zoneBounds[i] = CreateZonePolygon(_zoneHomeBounds);
			}
		}

		AdjustForActiveZones();
	}

	/// <summary>
	/// Arbitrarily adds a new node relative to the current node.
	/// </summary>
	private void InsertNode()
	{
		Lane l = _editLaneList.SelectedLane;
		if (l != null)
		{
			Node[] arNodes = l.Nodes;
			FPoint ptNew = new FPoint();

			// Each segment is tested first with a horizontal click line of half-width hw through
			// the mouse-down point, then a vertical one. The first segment hit gets the new node
			// after index i.
			for (int i = 0; i < arNodes.Length - 1; i++)
			{
				double hw = BaseGlobals.MultiAdjust(arNodes[i].Width, true, true);

				FPoint adjA = BaseGlobals.Zoom(TransformLocation(arNodes[i].Location, 0));
				FPoint adjB = BaseGlobals.Zoom(TransformLocation(arNodes[i + 1].Location, 0));
				
				Line iLine = new Line(adjA, adjB);
				Line clickLine = new Line(new FPoint(_mouseDownX - hw, _mouseDownY), new FPoint(_mouseDownX + hw, _mouseDownY));
				if (iLine.IntersectsWith(clickLine))
				{
					iLine.Intersection(clickLine, ref ptNew, false);
				}
				else
				{
					clickLine = new Line(new FPoint(_mouseDownX, _mouseDownY - hw), new FPoint(_mouseDownX, _mouseDownY + hw));
					if (iLine.IntersectsWith(clickLine))
					{
						iLine.Intersection(clickLine, ref ptNew, false);
					}
				}
				// ptNew stays (0,0) when nothing hits, and a hit with X or Y at or below 0 is
				// treated the same way.
				if (ptNew.X > 0 && ptNew.Y > 0)
				{
					ptNew = TransformLocationToSensor(ptNew);
					
					Node n = new Node();
					n.Width = arNodes[i].Width; //matching width
					n.Location = ptNew; 					
					// The snapshot is taken before the insert but copied to undo only when the
					// insert succeeds, so a failed insert leaves undo unchanged.
					LaneList undoLaneList = new LaneList(_editLaneList.Lanes, LaneList.ListType.working);
					if (_editLaneList.InsertNode(i + 1, n) == false)
						break;
															
					_undoLaneList.CopyList(undoLaneList);
                    _editLaneList.SelectedNodeIndex = i + 1;
                    
					FPoint pt = TransformLocation(n.Location, 8);
					this.Invalidate(BaseGlobals.MultiAdjust(new Rectangle(pt.Point.X, pt.Point.Y, 10, 10), true, true, false));
					
                    break;
				}
			}
		}
	}

	/// <summary>
	/// Arbitrarily adds a new stopbar to the lane.
	/// </summary>
	private void InsertStopbar()
	{
		Lane l = _editLaneList.SelectedLane;
		if (l != null)
		{
			// A stopbar is only inserted into a lane that has none.
			if (l.StopbarStatus == Lane.StopbarState.unset)
			{
				Node[] arNodes = l.Nodes;
				FPoint ptNew = new FPoint();

				for (int i = 0; i < arNodes.Length - 1; i++)
				{
					FPoint adjA = BaseGlobals.Zoom(TransformLocation(arNodes[i].Location, 0));
					FPoint adjB = BaseGlobals.Zoom(TransformLocation(arNodes[i + 1].Location, 0));
					Line iLine = new Line(adjA, adjB);
					double hh = BaseGlobals.MultiAdjust(arNodes[i].Width, true, true);
					// Unlike InsertNode, the horizontal click line's X ends are truncated to int.
					Line clickLine = new Line(new FPoint((int)(_mouseDownX - hh), _mouseDownY), new FPoint((int)(_mouseDownX + hh), _mouseDownY));
					if (iLine.IntersectsWith(clickLine))
					{
						iLine.Intersection(clickLine, ref ptNew, false);
					}
					else
					{
						clickLine = new Line(new FPoint(_mouseDownX, _mouseDownY - hh), new FPoint(_mouseDownX, _mouseDownY + hh));
						if (iLine.IntersectsWith(clickLine))
						{
							iLine.Intersection(clickLine, ref ptNew, false);
						}
					}
					if (ptNew.X > 0 && ptNew.Y > 0)
					{
						//convert to hcs coord
						ptNew = TransformLocationToSensor(ptNew);
						// The undo snapshot is taken before the stopbar is inserted.
						_undoLaneList.CopyList(_editLaneList);
						_undoBtn.Enabled = true;
						_undoBtn.IconIndex = 0; //already disabled
						_editLaneList.InsertStopbar(ptNew, i);
						InvalidateLane(_editLaneList.SelectedLane);
						break;
					}
				}

				// ptNew is still (0,0) only when no segment took the click.
				if (ptNew.X == 0d && ptNew.Y == 0d)
				{
					Rectangle r = new Rectangle(ActualLocation.X, ActualLocation.Y, this.Width, this.Height);

                    MessageDlg m = new MessageDlg(SSMMatrixStrings.STR("Unable to add stopbar at selected location."), (int)MsgButtons.OK, true, r);

					m.Text = SSMMatrixStrings.STR("Invalid location!");;
					m.Icon = this.Icon;
					m.ShowDialog(); //modal (cuz we need to know what the button is)
				}

			}
		}
	}

	/// <summary>
	/// Deletes the stopbar from the lane selection.
	/// </summary>
	private void DeleteStopbar()
	{
		Lane l = _editLaneList.SelectedLane;
		if (l != null)
		{
			// Only a valid stopbar is deleted, with an undo snapshot taken first.
			if (l.StopbarStatus == Lane.StopbarState.valid)
			{
				_undoLaneList.CopyList(_editLaneList);
				_undoBtn.Enabled = true;
				_undoBtn.IconIndex = 0; //already disabled
				_editLaneList.DeleteStopbar();
				InvalidateLane(_editLaneList.SelectedLane);
			}
		}
	}

	/// <summary>
	/// Determines if nodes are too closer to one another...
	/// </summary>
	private bool NodesAreTooNear(FPoint pt1, FPoint pt2)
	{
		Line t = new Line(pt1, pt2);
		if (t.Length < 10)
			return true;

		return false;
	}

	/// <summary>
	/// Determines if the point clicked is too close to nodes.  (used for verify endpoint selection)
	/// </summary>
	private bool IsTooNearToNodes(FPoint pt)
	{
		//Check nodes		
		for (int i = 0; i < _editLaneList.SelectedLane.NodeCount; i++)
		{
			// The selected node is skipped so the node being moved does not block itself.
			if (i != _editLaneList.SelectedNodeIndex)
			{
				//constrict for the nodes
				FPoint pNode = _editLaneList.SelectedLane.Nodes[i].Location;
			
				// Nodes are converted to screen coordinates, so pt must be a screen point.
				pNode = TransformLocation(pNode);
				pNode = BaseGlobals.MultiAdjust(pNode, true, true, false);

				Line t = new Line(pt, pNode);
			
						if (t.Length < 10)
							return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Determines if the point clicked is too close to nodes.  (used for verify endpoint selection)
			/// </summary>
			private bool IsTooNearToNodes(FPoint pt, bool adjust)
			{
				//Check nodes		
				for (int i = 0; i < _editLaneList.SelectedLane.NodeCount; i++)
				{
					if (i != _editLaneList.SelectedNodeIndex)
					{
						//constrict for the nodes
						FPoint pNode = _editLaneList.SelectedLane.Nodes[i].Location;
			
						// With adjust false, nodes stay in their own coordinates and pt must match
						// them.
						if (adjust)
						{
							pNode = TransformLocation(pNode);
							pNode = BaseGlobals.MultiAdjust(pNode, true, true, false);
						}

						Line t = new Line(pt, pNode);
			
						if (t.Length < 10)
							return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Determines if the point clicked lies inside the beam or on the stop line.  
			/// (used for verify endpoint selection)
			/// </summary>
			private bool IsPointInBeam(FPoint pt)
			{
				// A hit is inside radius 140 with X and Y strictly positive, or exactly on Y 0 at
				// any X.
				pt = ScreenToSensor(pt);
				//Check beam border (perimeter)
        if (Math.Sqrt(Math.Pow(pt.X,2) + Math.Pow(pt.Y,2)) < 140.0 && pt.X > 0 && pt.Y > 0)
				return true;
			
				if (pt.Y == 0) //close to stop line
					return true;

				return false;
			}

	}

}
