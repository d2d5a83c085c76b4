/*
 * Paints the setup form's tab strip and the content of the active tab: the overlay header boxes,
 * the threshold cells with a drag-selection outline, tracker markers, and detection zones with
 * stopbars. Each method reads shared form state, chiefly the current tab, the mouse-down and
 * mouse-move coordinates, the edited lane list and the zone and threshold configuration.
 * DrawThresholds rebuilds _thresholdSelection on every paint as a side effect of drawing.
 * DrawTrackers leaves _oldTrackers pointing at the tracker array it has just painted.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Resources;

using SSMCommon;
using TelreRio;
using WxCommunication;

using SSMXProtocol;
using LorvoRa;

namespace VelroVan
{
	public partial class SetupForm : BaseForm
	{
		/// <summary>
		/// Draws the saved-configuration header at x 6..69 and the auto-configuration header at x
		/// 168..228. It does this only on tab 1 and only while the threshold overlay is off. A
		/// collapsed header is a filled, bordered 13-pixel box with an expand icon. An open header
		/// gets a coloured outline, a 222x221 panel outline below it from y 49, and a contract
		/// icon.
		/// </summary>
		private void DrawTabControls(Graphics g)
		{

			Color statCont = MatrixColors._OverlaySavedFill;
			Color statExp = MatrixColors._OverlayAutoFill;
			Color borderCol = Color.White;
			Color statExp2 = SSMColors._InnerBevelMedium;
			Color statCont2 = SSMColors._InnerBevelMedium;

			Font controlBoxFont = new Font("Tahoma", 7.0f, FontStyle.Bold);
			Font roundButtonFont = new Font("Tahoma", 8.0f, FontStyle.Bold);

			if(_currentTab == 1 && !_overlayThreshold)
			{
				if(!_overlaySavedCfg)
				{
					BaseGlobals.FillRectangle(g, statCont, 6, 35, 63, 13, true);
					BaseGlobals.DrawRectangle(g, statCont2, 6, 35, 63, 13, true);
                    _savedCfgLbl.OnDraw(g, true);

					BaseGlobals.DrawIcon(g, _expandOverlayIcon, 58, 37, true);
				}
				else
				{
					BaseGlobals.DrawRectangle(g, Color.Yellow, 6, 35, 63, 15, true);
					BaseGlobals.DrawRectangle(g, Color.Yellow, 6, 49, 222, 221, true);
					// The fill is 17 pixels tall, so it runs from y 36 to 53 and paints over the
					// panel's top edge at y 49 between x 7 and 67. This joins the open header to
					// its panel.
					BaseGlobals.FillRectangle(g, statCont, 7, 36, 61, 17, true);
                    _savedCfgLbl.OnDraw(g, true);

					BaseGlobals.DrawIcon(g, _contractOverlayIcon, 58, 37, true);
				}
				if(!_overlayAutoCfg)
				{
					BaseGlobals.FillRectangle(g, statExp, 168, 35, 60, 13, true);
					BaseGlobals.DrawRectangle(g, statExp2, 168, 35, 60, 13, true);
                    _autoCfgLbl.OnDraw(g, true);

					BaseGlobals.DrawIcon(g, _expandOverlayIcon, 216, 37, true);
				}
				else
				{
					// When both headers are open, this lime panel outline is drawn after the
					// yellow one and covers it.
					BaseGlobals.DrawRectangle(g, Color.LimeGreen, 6, 49, 222, 221, true);
					BaseGlobals.DrawRectangle(g, Color.LimeGreen, 168, 35, 60, 15, true);
					BaseGlobals.FillRectangle(g, statExp, 169, 36, 58, 17, true);
                    _autoCfgLbl.OnDraw(g, true);

					BaseGlobals.DrawIcon(g, _contractOverlayIcon, 216, 37, true);
				}
			}
		}

		/// <summary>
		/// Clears the strip above NON_COUNTING_ZONE_WIDTH and draws a two-line separator at its
		/// bottom, a border-coloured line over a white one. It then draws three chamfered tabs.
		/// Inactive tabs are 45 pixels wide, filled white and marked with a digit. The active tab
		/// is 129 pixels wide, filled with the form colour, given a white inner highlight and drawn
		/// with its own label.
		/// </summary>
		private void DrawTabs(Graphics g)
		{
			Color formColor = SSMColors._FormBackground;
			Color settingColor = Color.White;
			Color fontColor = Color.Black;
			Font setupFont = new Font("Tahoma", 8.0f, FontStyle.Bold);
			Color borderColor = MatrixColors._SetupTabBorder;
			Color borderColor2 = Color.White;

			// The strip and separator span the form width minus the reference offset on both
			// sides.
			int xWidth = this.Width - BaseGlobals.ReferencePt.X * 2;
			int xHeight = this.Height;
			int xTop = BaseGlobals.ReferencePt.Y; 
			int xLeft = BaseGlobals.ReferencePt.X; 

			BaseGlobals.FillRectangle(g, this.BackColor, 0, 0, xWidth, NON_COUNTING_ZONE_WIDTH, true);

			BaseGlobals.DrawLine(g, borderColor, 0, NON_COUNTING_ZONE_WIDTH - 2, xWidth - 1, NON_COUNTING_ZONE_WIDTH - 2, true);
			BaseGlobals.DrawLine(g, borderColor2, 0, NON_COUNTING_ZONE_WIDTH - 1, xWidth - 1, NON_COUNTING_ZONE_WIDTH - 1, true);



			// Each case moves the wide active tab into its own slot. For tab 1 the layout is
			// active 3..134, tab 2 at 136..182 and tab 3 at 184..230. For tab 3 it is tab 1 at
			// 3..49, tab 2 at 51..97 and active 99..230.
			switch(this.CurrentTab)
			{
				case 1:
					BaseGlobals.FillRectangle(g, settingColor, 137, 4, 45, 14, true);
					BaseGlobals.DrawLine(g, borderColor, 136, 5, 136, 18, true);
					// The top edge stops 2 pixels short of each side, and the two diagonal lines
					// that follow fill that gap to form the chamfered corners.
					BaseGlobals.DrawLine(g, borderColor, 139, 3, 180, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 182, 5, 182, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 136, 5, 138, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 180, 3, 182, 5, true);
					BaseGlobals.DrawString(g, "2", setupFont, fontColor, 154, 4, true);
					BaseGlobals.FillRectangle(g, settingColor, 185, 4, 45, 14, true);
					BaseGlobals.DrawLine(g, borderColor, 184, 5, 184, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 186, 3, 228, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 230, 5, 230, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 184, 5, 186, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 228, 3, 230, 5, true);
					BaseGlobals.DrawString(g, "3", setupFont, fontColor, 202, 4, true);

					// The active tab is drawn after the inactive ones. Its fill and highlight
					// reach y 19, one pixel lower than the inactive tabs' sides.
					BaseGlobals.FillRectangle(g, formColor, 4, 5, 129, 15, true);
					BaseGlobals.DrawLine(g, borderColor, 3, 5, 3, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 5, 3, 132, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 134, 5, 134, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 3, 5, 5, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 134, 5, 132, 3, true);
					BaseGlobals.DrawLine(g, borderColor2, 4, 5, 4, 19, true);
					BaseGlobals.DrawLine(g, borderColor2, 5, 4, 132, 4, true);
					BaseGlobals.DrawLine(g, borderColor2, 133, 5, 133, 19, true);
					BaseGlobals.DrawLine(g, borderColor2, 4, 6, 6, 4, true);
					BaseGlobals.DrawLine(g, borderColor2, 133, 6, 131, 4, true);
					_tab1Lbl.OnDraw(g, true);

					break;
				case 2:
					BaseGlobals.FillRectangle(g, settingColor, 4, 4, 45, 14, true);
					BaseGlobals.DrawLine(g, borderColor, 3, 5, 3, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 6, 3, 47, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 49, 5, 49, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 3, 5, 5, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 47, 3, 49, 5, true);
					BaseGlobals.DrawString(g, "1", setupFont, fontColor, 21, 4, true);
					BaseGlobals.FillRectangle(g, settingColor, 185, 4, 45, 14, true);
					BaseGlobals.DrawLine(g, borderColor, 184, 5, 184, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 186, 3, 228, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 230, 5, 230, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 184, 5, 186, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 228, 3, 230, 5, true);
					BaseGlobals.DrawString(g, "3", setupFont, fontColor, 202, 4, true);

					BaseGlobals.FillRectangle(g, formColor, 52, 5, 129, 15, true);
					BaseGlobals.DrawLine(g, borderColor, 51, 5, 51, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 53, 3, 180, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 182, 5, 182, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 51, 5, 53, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 182, 5, 180, 3, true);
					BaseGlobals.DrawLine(g, borderColor2, 52, 5, 52, 19, true);
					BaseGlobals.DrawLine(g, borderColor2, 53, 4, 180, 4, true);
					BaseGlobals.DrawLine(g, borderColor2, 181, 5, 181, 19, true);
					BaseGlobals.DrawLine(g, borderColor2, 52, 6, 54, 4, true);
					BaseGlobals.DrawLine(g, borderColor2, 181, 6, 179, 4, true);
					_tab2Lbl.OnDraw(g, true);

					break;
				case 3:
					BaseGlobals.FillRectangle(g, settingColor, 4, 4, 45, 14, true);
					BaseGlobals.DrawLine(g, borderColor, 3, 5, 3, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 6, 3, 47, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 49, 5, 49, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 3, 5, 5, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 47, 3, 49, 5, true);
					BaseGlobals.DrawString(g, "1", setupFont, fontColor, 21, 4, true);
					BaseGlobals.FillRectangle(g, settingColor, 52, 4, 45, 14, true);
					BaseGlobals.DrawLine(g, borderColor, 51, 5, 51, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 54, 3, 95, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 97, 5, 97, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 51, 5, 53, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 95, 3, 97, 5, true);
					BaseGlobals.DrawString(g, "2", setupFont, fontColor, 69, 4, true);

					BaseGlobals.FillRectangle(g, formColor, 100, 5, 129, 15, true);
					BaseGlobals.DrawLine(g, borderColor, 99, 5, 99, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 101, 3, 228, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 230, 5, 230, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 99, 5, 101, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 230, 5, 228, 3, true);
					BaseGlobals.DrawLine(g, borderColor2, 100, 5, 100, 19, true);
					BaseGlobals.DrawLine(g, borderColor2, 101, 4, 228, 4, true);
					BaseGlobals.DrawLine(g, borderColor2, 229, 5, 229, 19, true);
					BaseGlobals.DrawLine(g, borderColor2, 100, 6, 102, 4, true);
					BaseGlobals.DrawLine(g, borderColor2, 229, 6, 227, 4, true);
					_tab3Lbl.OnDraw(g, true);

					break;

				// Any tab value other than 1, 2 or 3 gets the same layout as tab 1.
				default:
					BaseGlobals.FillRectangle(g, settingColor, 137, 4, 45, 14, true);
					BaseGlobals.DrawLine(g, borderColor, 136, 5, 136, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 139, 3, 180, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 182, 5, 182, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 136, 5, 138, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 180, 3, 182, 5, true);
					BaseGlobals.DrawString(g, "2", setupFont, fontColor, 154, 4, true);
					BaseGlobals.FillRectangle(g, settingColor, 185, 4, 45, 14, true);
					BaseGlobals.DrawLine(g, borderColor, 184, 5, 184, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 186, 3, 228, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 230, 5, 230, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 184, 5, 186, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 228, 3, 230, 5, true);
					BaseGlobals.DrawString(g, "3", setupFont, fontColor, 202, 4, true);

					BaseGlobals.FillRectangle(g, formColor, 4, 5, 129, 15, true);
					BaseGlobals.DrawLine(g, borderColor, 3, 5, 3, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 5, 3, 132, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 134, 5, 134, 18, true);
					BaseGlobals.DrawLine(g, borderColor, 3, 5, 5, 3, true);
					BaseGlobals.DrawLine(g, borderColor, 134, 5, 132, 3, true);
					BaseGlobals.DrawLine(g, borderColor2, 4, 5, 4, 19, true);
					BaseGlobals.DrawLine(g, borderColor2, 5, 4, 132, 4, true);
					BaseGlobals.DrawLine(g, borderColor2, 133, 5, 133, 19, true);
					BaseGlobals.DrawLine(g, borderColor2, 4, 6, 6, 4, true);
					BaseGlobals.DrawLine(g, borderColor2, 133, 6, 131, 4, true);
					_tab1Lbl.OnDraw(g, true);

					break;
			}
		}

		/// <summary>
		/// On tabs 1 and 3, with the threshold overlay on, this fills each threshold cell that has
		/// a non-zero value. It also collects the cells touched by the drag selection and outlines
		/// the selection. Lane borders are drawn at the end even when there is no threshold
		/// configuration.
		/// </summary>
		private void DrawThresholds(Graphics g)
		{
			if(this.CurrentTab == 1 || this.CurrentTab == 3)
			{
				if(_overlayThreshold)
				{
					// Selection outlines are drawn only when IsPointInBeamP accepts the point
					// where the mouse was pressed.
					bool pointInPoly = IsPointInBeamP(new FPoint(_mouseDownX, _mouseDownY));

					if(_thresholdCfg != null)
					{
						_thresholdSelection.Clear();
						double slope1, slope2;
						// The selection's sides follow the negated slopes of perimeter sides 0 and
						// 1 of the first edited lane. With no lanes, slope2 is set to negative
						// infinity, which forces the axis-aligned case below.
						if(_editLaneList.Count == 0)
						{
							slope1 = 0.0;
							slope2 = double.NegativeInfinity;
						}
						else
						{
							slope1 = -_editLaneList.LanesReadOnly[0].Perimeter.Sides[0].FSlope;
							slope2 = -_editLaneList.LanesReadOnly[0].Perimeter.Sides[1].FSlope;
						}
							

						// if this  lane has a valid slope, then use it to adjust the start and
						// end point of the selection rectangle so it cuts straight across the the lane
						double xint1, yint1, xint2, yint2;
						if((double.IsInfinity(slope1) || double.IsNaN(slope1)) || 
							(double.IsInfinity(slope2) || double.IsNaN(slope2)))
						{
							// Pairing the down and move coordinates crosswise gives the other two
							// corners of an axis-aligned rectangle.
							xint1 = _mouseDownX;
							yint1 = _mouseMoveY;
							xint2 = _mouseMoveX;
							yint2 = _mouseDownY;
						}
						else
						{
							double B1, B2;

							// find intercepts for P1-->P1'
							B1 = _mouseDownY - slope1 * _mouseDownX;
							// This solves for the point where the slope1 line through the
							// mouse-down point meets the slope2 line through the mouse-move point.
							// For example, with slope1 = 0, slope2 = 1, down at (0,0) and move at
							// (10,4): B1 = 0 and xint1 = (4-10-0)/(0-1) = 6, so the corner is
							// (6,0).
							xint1 = (_mouseMoveY - slope2 * _mouseMoveX - B1)/(slope1 - slope2);
							yint1 = slope1 * xint1 + B1;

							// find intercepts for P2-->P2'
							B2 = _mouseMoveY - slope1 * _mouseMoveX;
							// Continuing that example, B2 = 4 and xint2 = (0-0-4)/(0-1) = 4, so
							// the corner is (4,4). The selection is then the parallelogram (0,0),
							// (6,0), (10,4), (4,4).
							xint2 = (_mouseDownY - slope2 * _mouseDownX - B2)/(slope1 - slope2);
							yint2 = slope1 * xint2 + B2;
						}

						// Corners are converted through UnadjustLocation, and the resulting
						// polygon is tested against the stored threshold polygons. Those polygons
						// are filled from their points without any conversion.
						Polygon SelectiveRect = new Polygon(new FPoint[]
							{
								UnadjustLocation(new FPoint(_mouseDownX, _mouseDownY)),
								UnadjustLocation(new FPoint((float)xint1, (float)yint1)),
								UnadjustLocation(new FPoint(_mouseMoveX, _mouseMoveY)),
								UnadjustLocation(new FPoint((float)xint2, (float)yint2))
							});

						// _thresholdCfg and _thresholdPolys are parallel collections. Entry i
						// pairs an int array with a polygon array, indexed by j up to the shorter
						// length. Null arrays and null polygons are skipped. A cell is selected if
						// it intersects the selection or lies wholly inside it.
						for(int i = 0; i < _thresholdCfg.Count; i++)
						{
							Polygon[] polys = (Polygon[])_thresholdPolys[i];
							int[] array = (int[])_thresholdCfg[i];
							if(array != null && polys != null)
							{
								for(int j = 0; j < array.Length && j < polys.Length; j++)
								{
									if(polys[j] != null)
									{
										if(array[j] != 0)
										{
											Color valCol = ThresholdAdjustDlg.GetValColor(array[j]);
											BaseGlobals.FillPolygon(g, valCol, polys[j].FPoints, false);
										}

										if(polys[j].IntersectsWith(SelectiveRect))
										{
											_thresholdSelection.Add(polys[j].FPoints);
										}
										else if(SelectiveRect.Contains(polys[j]))
										{
											_thresholdSelection.Add(polys[j].FPoints);
										}
									}
								}
							}
						}

						// selection lines
						if(pointInPoly)
						{
							for(int i = 0; i < _thresholdSelection.Count; i++)
							{
								BaseGlobals.DrawPolygon(g, Color.Black, (FPoint[])_thresholdSelection[i], false);
							}

							// A non-zero region width or height means a drag rather than a click.
							// The outline is drawn in white, offset by one pixel, under a black
							// copy so it shows on any fill. The casts to int truncate the corner
							// coordinates.
							bool isTrapezoid = (_regionRect.Width > 0) || (_regionRect.Height > 0);
							if(isTrapezoid)
							{
								g.DrawPolygon(new Pen(Color.White), 
									new Point[] {new Point(_mouseDownX + 1, _mouseDownY + 1),
													   new Point((int)xint1 + 1, (int)yint1 + 1), 
													   new Point(_mouseMoveX + 1, _mouseMoveY + 1), 
													   new Point((int)xint2 + 1, (int)yint2 + 1)});

								g.DrawPolygon(new Pen(Color.Black), 
									new Point[] {new Point(_mouseDownX, _mouseDownY),
													new Point((int)xint1, (int)yint1), 
													new Point(_mouseMoveX, _mouseMoveY), 
													new Point((int)xint2, (int)yint2)});
							}
						}
						if(_drawClickMark)
						{
							// A click with a zero-size region records its point, converted through
							// UnadjustLocation, as _clickPoint.
							if((Math.Abs(_regionRect.Width) == 0) && (Math.Abs(_regionRect.Height) == 0))
							{
								_clickPoint = UnadjustLocation(new FPoint(_mouseDownX,  _mouseDownY)).Point;
							}
						}
					}

					DrawLaneBorders(g);
				}
			}
		}

		/// <summary>
		/// Existing tracks of fade type "tracks" are drawn as filled circles, and all other tracks
		/// as outlines. Each circle's rectangle uses the stored point as its top-left corner and
		/// _size as both sides. While the auto overlay is open and auto lanes exist, filled tracks
		/// take the auto-overlay fade colour.
		/// </summary>
		private void DrawTrackers(Graphics g)
		{
			if(_tracks != null)
			{
				for(int i = 0; i < _tracks.Count; i++)
				{
					Tracks tr = (Tracks)_tracks[i];

					FPoint center = tr._point;
					Rectangle circle  = new Rectangle(center.Point.X, center.Point.Y, tr._size, tr._size);
					if(tr.TrackType == Tracks.Fade.tracks)
					{
						Color color = tr._color;
						if(_overlayAutoCfg && _autoLaneList.Count > 0)
						{
							color = MatrixColors._TrackerFadeAutoOverlay;
						}
						BaseGlobals.FillEllipse(g, color, circle, false);
					}
					else
					{
						BaseGlobals.DrawEllipse(g, tr._color, circle, false);
					}
				}
			}
				
			if(_newTrackers != null)
			{
				Color fill = MatrixColors._TrackerFill;
				Color border = MatrixColors._TrackerBorder;

				for(int i = 0; i < _newTrackers.Length; i++)
				{
					if(_newTrackers[i] != null)
					{
						// Single-point trackers are drawn as 4x4 dots, and only on tabs 1 and 2.
						// Multi-point trackers go to DrawTrackerComponents on every tab. Null
						// entries are skipped.
						if(_newTrackers[i].Points.Length == 1)
						{
							if(this.CurrentTab == 1 || this.CurrentTab == 2)
							{
								FPoint pt  = TransformLocation( _newTrackers[i].Location, 4);
								BaseGlobals.FillEllipse(g, fill, 
									new Rectangle(pt.Point.X, pt.Point.Y, 4, 4), false);
								BaseGlobals.DrawEllipse(g, border, 
									new Rectangle(pt.Point.X, pt.Point.Y, 4, 4), false);
							}
						}
						else
						{
							DrawTrackerComponents(g, _newTrackers[i]);
						}
					}
				}
			}
			
			// After painting, _oldTrackers refers to the same array as _newTrackers, not a copy of
			// it.
			_oldTrackers = _newTrackers;
		}

		/// <summary>
		/// On tabs 2 and 3 this draws zone fills, then stopbars, then zone outlines and labels. The
		/// order keeps outlines and labels on top of the fills and stopbars.
		/// </summary>
		private void DrawActiveZones(Graphics g)
		{
			if(this.CurrentTab == 2 || this.CurrentTab == 3)
			{
				Font zoneFont = new Font("Tahoma", 7.0f, FontStyle.Bold);
				Color zoneColor = MatrixColors._ZoneBorder;
				Color fillZoneColor = MatrixColors._ZoneFill;
				Color fillOffZoneColor = Color.Red;
				Color fillOnZoneColor = MatrixColors._ZoneOnFill;
				bool[] zone = new bool[16];

				// The zone mask sets which zones may be drawn. On tab 2 all 16 are allowed. On tab
				// 3 the mask is the union of the MappedZones of every selected channel.
				if(this.CurrentTab == 2)
				{
					zone = new bool[16];
					for(int i = 0; i < zone.Length; i++)
					{
						zone[i] = true;
					}
				}
				else if(this.CurrentTab == 3)
				{
					for(int i = 0; i < _selectedChannel.Length; i++)
					{
						if(_selectedChannel[i])
						{
							for(int j = 0; j < _channelCfg[i].MappedZones.Length; j++)
							{
								if(_channelCfg[i].MappedZones[j])
								{
									zone[j] = true;
								}
							}
						}
					}
				}
				
				bool showZones = false;
				for(int i=0; i < _zoneCfg.Length; ++i)
				{
					// Each zone's bounds are converted through UnadjustLocation; this is repeated
					// in the outline pass below.
					Polygon trZone = new Polygon(UnadjustLocation(_zoneBounds[i].FPoints));

					// Taken together, these conditions pass only for an enabled zone that is in
					// the mask and is not the zone currently being dragged.
					if(_zoneCfg[i].State != Zone.ZoneState.Disabled || (_zoneDrag && _zoneNumber == i))
					{
						if(zone[i] && _zoneCfg[i].State != Zone.ZoneState.Disabled)
						{
							if(!_zoneDrag || _zoneNumber != i)
							{
                                Polygon trPoly = (Polygon)trZone;
                                if (trPoly.Points != null && trPoly.Points.Length > 0)
                                {
                                    Color zoneFillCol = fillZoneColor;

                                    bool drawLabel = false;

                                    // Only some zones are filled. On tab 2 that is the zone
                                    // matching ZoneNumber, in the normal fill colour. On tab 3 it
                                    // is each highlighted zone, in the "on" fill colour.
                                    if (this.CurrentTab == 2 && this.ZoneNumber == i)
                                    {
                                        drawLabel = true;
                                    }

                                    if (i < _zoneHighlight.Length && _zoneHighlight[i] && this.CurrentTab == 3)
                                    {
                                        zoneFillCol = fillOnZoneColor;
                                        drawLabel = true;
                                    }

                                    if (drawLabel)
                                    {
                                        BaseGlobals.FillPolygon(g, zoneFillCol, trPoly.FPoints, false);
                                        showZones = true;
                                    }
                                }
					        }
						}
					}
				}

                // Lane border lines are drawn only when at least one zone was filled.
                if (showZones)
                {
                    DrawLaneBorderLines(g);
                }

				Lane[] lanes = _editLaneList.LanesReadOnly;
				foreach(Lane ln in lanes)
				{
					// A stopbar is drawn only for a lane that is neither disabled nor free, has
					// its stopbar set and has a non-empty stopbar polygon.
					if(ln.State != Lane.LaneState.Disabled && ln.State != Lane.LaneState.Free &&
						ln.StopbarStatus == Lane.StopbarState.Set && ln.StopbarPolygon.Length > 0)
					{
						FPoint[] pts = TransformLocation(ln.StopbarPolygon);
						BaseGlobals.FillPolygon(g, MatrixColors._Stopbar, pts, false);
						BaseGlobals.DrawPolygon(g, MatrixColors._Border, pts, false); 
					}
				}

				for(int i=0; i < _zoneCfg.Length; ++i)
				{
					Polygon trZone = new Polygon(
						UnadjustLocation(_zoneBounds[i].FPoints));

					if(_zoneCfg[i].State != Zone.ZoneState.Disabled || (_zoneDrag && _zoneNumber == i))
					{
						if(zone[i] && _zoneCfg[i].State != Zone.ZoneState.Disabled)
						{
							if(!_zoneDrag || _zoneNumber != i)
							{
								Polygon trPoly = (Polygon)trZone;
								if(trPoly.Points != null && trPoly.Points.Length > 0)
								{
									// A black copy of the outline, shifted one pixel right and
									// down, is drawn under the coloured outline as a shadow.
									FPoint[] offsetPoints = new FPoint[trPoly.Points.Length];

									for(int pts = 0; pts < offsetPoints.Length; pts++)
									{
										offsetPoints[pts] = 
											new FPoint(trPoly.FPoints[pts].X + 1, trPoly.FPoints[pts].Y + 1);
									}
									
									Color zoneCol = zoneColor;

									// On tab 3, highlighted zones are outlined in red instead of
									// the zone border colour.
									if(i < _zoneHighlight.Length && _zoneHighlight[i] && this.CurrentTab == 3)
									{
										zoneCol = fillOffZoneColor;
									}
									
									BaseGlobals.DrawPolygon(g, Color.Black, offsetPoints, false);
									BaseGlobals.DrawPolygon(g, zoneCol, trPoly.FPoints, false);

									// The label text is STR("Z") followed by the 1-based zone
									// number. It is placed 7 pixels left of and 5 pixels above the
									// polygon's centre, on a white box one pixel smaller than the
									// measured text on each side.
									if(this.CurrentTab == 2 && _showZoneLabels)
									{
										double labelX = trZone.Left;
										double labelY = 9999;
										FPoint center = FindCenterOfPolygon(trPoly);
										int padding = 0;

										labelX = center.X-7;
										labelY = center.Y-5;
										SizeF sz = g.MeasureString(SSMMatrixStrings.STR("Z")+(i+1), zoneFont);
										BaseGlobals.FillRectangle(g,
											Color.White, 
											(int)labelX+1 - padding, (int)labelY+1, 
											(int)sz.Width-2 + padding, (int)sz.Height-2, 
											false);
										BaseGlobals.DrawString(g, SSMMatrixStrings.STR("Z")+(i+1), 
											zoneFont, Color.Black, 
											(int)labelX, (int)labelY, 
											false);
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
