/*
 * Shows a scrollable grid of LEDs, one column per channel and one row per configured zone, where
 * tapping an LED toggles whether that channel is mapped to that zone. The constructor and
 * ChangeZones build the list of configured zone numbers, the header and zone labels, and
 * off-screen bitmaps. OnPaint draws the whole grid into those bitmaps and copies a window of it,
 * shifted by the current map offset, into a viewport bitmap. Mouse down inside the viewport
 * records a drag anchor and any pressed LED or zone label, mouse move shifts and clamps the
 * offset, and mouse up toggles the LED, raises the events, clears the press state and recomputes
 * hit rectangles. The channel array is shared with the caller, and its MappedZones flags are
 * changed in place.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using LorvoRa;
using SSMCommon;
using SSMXProtocol;

namespace VelroVan
{
	public class ChannelMapDlg : BaseDlgBox
	{
		private Font _font;
		/// <summary>
		/// One flag per zone in the array passed in, true when that zone's state is anything but
		/// NotConfigured.
		/// </summary>
		private bool[] _zoneEnabled;
		/// <summary>
		/// Channel column and zone row of the LED under the last left press, or -1 when none;
		/// OnPaint highlights that cell.
		/// </summary>
		private int _ledPressedX;
		private int _ledPressedY;
		/// <summary>
		/// Row index of the pressed zone label, or -1. This is its position in _zoneNames, not the
		/// zone number. The label is drawn with a lime background until mouse up.
		/// </summary>
		private int _zoneLblPressed;
		private int _numEnabledZones;
		private Icon _greenLedIcon;
		private Icon _grayLedIcon;
		/// <summary>
		/// Hit-test rectangles in unscaled units, indexed [channel, zone row], shifted by the map
		/// offset as it stood when SetupLedRectangles last ran.
		/// </summary>
		private Rectangle[,] _ledRect; // channels as cols, zones as rows
		private Rectangle[] _zoneNameRect;
		/// <summary>
		/// Boxed 1-based numbers of the configured zones in input order; MappedZones is indexed by
		/// that number minus one.
		/// </summary>
		private ArrayList _zoneNames;
		private Channel[] _channels;
		private Rectangle _viewportBorderRect;
		/// <summary>
		/// Full-size grid strip; with the channel number, channel type and zone label strips it is
		/// composed by OnPaint into _viewportBmp, which has only the visible size.
		/// </summary>
		private Bitmap _ledMapBmp;
		private Bitmap _viewportBmp;
		private Bitmap _chanNumBmp;
		private Bitmap _chanTypeBmp;
		private Bitmap _zoneLabelBmp;
		/// <summary>
		/// Scaled pixel offset of the grid inside the viewport, normally zero or negative, so
		/// dragging left or up reveals later channels or zones.
		/// </summary>
		private int _mapOffsetX;
		private int _mapOffsetY;
		/// <summary>
		/// Drag anchor: the press point minus the offset at that time. A value of (-1,-1) means no
		/// drag is active.
		/// </summary>
		private Point _mouseDownPt;
		private Color _backColor = MatrixColors._PopupDlgBackground;
		private SSMBaseLabel[] _chanNumberLabels;
		private SSMBaseLabel[] _chanTypeLabels;
		private SSMBaseLabel[] _zoneLabels;
		private SSMBaseLabel _tapLbl;

		/// <summary>
		/// Layout sizes in unscaled units; bitmap sizes and hit tests pass them through
		/// BaseGlobals.MultiAdjust.
		/// </summary>
		private const int _mapColWidth = 22;
		private const int _mapRowHeight = 17;
		private const int _chanNumberLabelOffsetY = 20;
		private const int _chanNumberRowHeight = 13;
		private const int _chanTypeRowHeight = 12;
		private const int _zoneLabelOffsetX = 9;
		private const int _zoneLabelColWidth = 28;
		/// <summary>
		/// Beyond this many channel columns or zone rows, 3 is added to the viewport width or
		/// height.
		/// </summary>
		private const int _numMapColsToDisplay = 8;
		private const int _numMapRowsToDisplay = 8;

		public ChannelMapDlg(Zone[] zones, ref Channel[] channels)
		{
			_font = new Font("Tahoma", 8f, FontStyle.Bold);
			Title = SSMMatrixStrings.STR("Zones/Channel");
			ShowTitleBar = true;
			Width = 227;
			Height = 220;
			_ledPressedX = -1;
			_ledPressedY = -1;
			_zoneLblPressed = -1;
			_channels = channels;

			// Both LED icons are read from embedded resources and sized to one row height.
			Assembly execAssembly = Assembly.GetExecutingAssembly();
			Stream iconStream = execAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.GreenLED.ico");
			_greenLedIcon = new Icon(iconStream, 16, _mapRowHeight);
			iconStream = execAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.GrayLED.ico");
			_grayLedIcon = new Icon(iconStream, 16, _mapRowHeight);
			
			// Must run before the sizing below, since it fills _zoneNames, sets Height and builds
			// the hit rectangles.
			SetupEnabledZones(zones);
		
			DragAbility = DragState.Viewport;

			int mapXModifier = 0;
			int mapXModifier1 = 0;
			int mapYModifier = _zoneNames.Count;
			// Viewport height is 25 plus one row per zone, e.g. 5 zones give 25 + 85 = 110. With
			// more than 8 zones it is capped at 25 + 136 + 3 = 164, and the remaining rows are
			// reached by dragging.
			int mapHeight = 25 + _mapRowHeight * mapYModifier + mapXModifier;
			if (_channels.Length > _numMapColsToDisplay) 
				mapXModifier1 = 3;
			if (_zoneNames.Count > _numMapRowsToDisplay)
			{
				mapXModifier = 3;
				mapHeight = 25 + (_mapRowHeight * _numMapRowsToDisplay) + mapXModifier;
			}

			// Width is fixed at 205, plus 3 when there are more than 8 channels.
			int mapWidth = 205 + mapXModifier1;
			_viewportBmp = new Bitmap(BaseGlobals.MultiAdjust(mapWidth, true), BaseGlobals.MultiAdjust(mapHeight, true));
			// The strips span all channels plus the zone label column, e.g. 16 channels give 16*22
			// + 28 + 1 = 381 units, wider than the viewport, which is what allows horizontal
			// dragging.
			int chanNumBmWidth = channels.Length * _mapColWidth + _zoneLabelColWidth + 1;
			_chanNumBmp = new Bitmap(BaseGlobals.MultiAdjust(chanNumBmWidth, true), BaseGlobals.MultiAdjust(_chanNumberRowHeight, true));
			_chanTypeBmp = new Bitmap(BaseGlobals.MultiAdjust(chanNumBmWidth, true), BaseGlobals.MultiAdjust(_chanNumberRowHeight, true));
			// Grid height also leaves room for the two header rows, since LED rows are drawn
			// starting at _chanTypeRowHeight inside it.
			_ledMapBmp = new Bitmap(BaseGlobals.MultiAdjust(chanNumBmWidth, true), 
				BaseGlobals.MultiAdjust(_mapRowHeight * mapYModifier + _chanNumberRowHeight + _chanTypeRowHeight, true));
			_zoneLabelBmp = new Bitmap(BaseGlobals.MultiAdjust(_zoneLabelColWidth + 1, true),
				BaseGlobals.MultiAdjust(_mapRowHeight * mapYModifier + _chanNumberRowHeight + _chanTypeRowHeight, true));
			
			_viewportBorderRect = new Rectangle(_zoneLabelOffsetX, _chanNumberLabelOffsetY,
				mapWidth, mapHeight);
		
			_mapOffsetX = 0;
			_mapOffsetY = 0;

			_mouseDownPt = new Point(-1, -1);

			_chanNumberLabels = new SSMBaseLabel[_channels.Length];
			for (int i = 0; i < _chanNumberLabels.Length ; i++)
			{
				_chanNumberLabels[i] = new SSMBaseLabel(
					new Rectangle(_zoneLabelColWidth + i * _mapColWidth, 0, _mapColWidth + 1, _chanNumberRowHeight));
				_chanNumberLabels[i].TextFont = _font;
				_chanNumberLabels[i].TextColor = Color.Black;
				_chanNumberLabels[i].BackColor = _backColor;
				_chanNumberLabels[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
				string pre = "";
				// Only indexes 0 to 8 get the prefix, so index 0 reads C1 and index 9 reads 10.
				if (i < 9) pre = SSMMatrixStrings.STR("C");
				_chanNumberLabels[i].Text = pre + (i+1);
				_chanNumberLabels[i].ShowRect = true;
				_chanNumberLabels[i].RectColor = Color.Gray;
			}

			_chanTypeLabels = new SSMBaseLabel[_channels.Length];
			for (int i = 0; i < _chanNumberLabels.Length ; i++)
			{
				_chanTypeLabels[i] = new SSMBaseLabel(
					new Rectangle(_zoneLabelColWidth + i * _mapColWidth, 0, _mapColWidth + 1, _chanNumberRowHeight));
				_chanTypeLabels[i].TextFont = _font;
				_chanTypeLabels[i].TextColor = Color.Black;
				_chanTypeLabels[i].BackColor = _backColor;
				_chanTypeLabels[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
				string type = "";
				// The channel state maps to a one-letter type code; states not listed leave the
				// label blank.
				switch (_channels[i].State)
				{
					case Channel.ChannelState.NotConfigured:
					case Channel.ChannelState.NotPresent:
						type = SSMMatrixStrings.STR("N");
						break;
					case Channel.ChannelState.Universal:
					case Channel.ChannelState.AlwaysOn:
						type = SSMMatrixStrings.STR("C");
						break;
					case Channel.ChannelState.Paging:
					case Channel.ChannelState.EndPoint:
						type = SSMMatrixStrings.STR("P");
						break;
					default:
						break;
				}
				_chanTypeLabels[i].Text = type;
				_chanTypeLabels[i].ShowRect = true;
				_chanTypeLabels[i].RectColor = Color.Gray;
			}
			_zoneLabels = new SSMBaseLabel[_zoneNames.Count];
			for (int i = 0; i < _zoneNames.Count ; i++)
			{
				_zoneLabels[i] = new SSMBaseLabel(
					new Rectangle(0, _chanTypeRowHeight + i * _mapRowHeight,
					_zoneLabelColWidth + 1, _mapRowHeight + 1));
				_zoneLabels[i].TextFont = _font;
				_zoneLabels[i].TextColor = Color.Black;
				_zoneLabels[i].BackColor = _backColor;
				_zoneLabels[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
				string pre = "";
				// Zone numbers below 10 get the prefix, e.g. zone 3 reads Z3 and zone 12 reads 12.
				if ((int)_zoneNames[i] < 10) pre = SSMMatrixStrings.STR("Z");
				_zoneLabels[i].Text = pre + _zoneNames[i];
				_zoneLabels[i].ShowRect = true;
				_zoneLabels[i].RectColor = Color.Gray;
			}

			Font tapFont = new Font("Tahoma", 7f, FontStyle.Regular);
			// The hint label sits 6 units below the viewport's bottom edge.
			_tapLbl = new SSMBaseLabel(new Rectangle(0, _chanNumberLabelOffsetY + mapHeight + 6, Width, 14));
			_tapLbl.TextFont = tapFont;
			_tapLbl.TextColor = Color.Black;
			_tapLbl.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
			_tapLbl.Text = SSMMatrixStrings.STR("Tap LEDs to map/unmap");
			AddLabel(_tapLbl);
		}

		public Zone[] ChangeZones
		{
			// Rebuilds the zone list, hit rectangles and Height for a new zone array. The grid and
			// zone label bitmaps are replaced only when the new row count needs more height, so
			// they never shrink; the viewport bitmap keeps its constructor size.
			set 
			{
				SetupEnabledZones(value);
				int zoneBmpHeight = BaseGlobals.MultiAdjust(_mapRowHeight * _zoneNames.Count + _chanNumberRowHeight + _chanTypeRowHeight, true);
				if (zoneBmpHeight > _ledMapBmp.Height)
				{
					_ledMapBmp = new Bitmap(_ledMapBmp.Width, zoneBmpHeight);
					_zoneLabelBmp = new Bitmap(_zoneLabelBmp.Width, zoneBmpHeight);
				}
				_zoneLabels = new SSMBaseLabel[_zoneNames.Count];
				for (int i = 0; i < _zoneNames.Count ; i++)
				{
					_zoneLabels[i] = new SSMBaseLabel(
						new Rectangle(0, _chanTypeRowHeight + i * _mapRowHeight,
						_zoneLabelColWidth + 1, _mapRowHeight + 1));
					_zoneLabels[i].TextFont = _font;
					_zoneLabels[i].TextColor = Color.Black;
					_zoneLabels[i].BackColor = _backColor;
					_zoneLabels[i].TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
					string pre = "";
					if ((int)_zoneNames[i] < 10) pre = SSMMatrixStrings.STR("Z");
					_zoneLabels[i].Text = pre + _zoneNames[i];
					_zoneLabels[i].ShowRect = true;
					_zoneLabels[i].RectColor = Color.Gray;
				}
				Invalidate();
				this.Refresh();
			}
		}

		public delegate void ChannelMapEvent(object sender, int index);
		/// <summary>
		/// ChannelChanged passes the toggled channel's index; SelectZone passes the row index in
		/// the configured-zone list.
		/// </summary>
		public event ChannelMapEvent ChannelChanged, SelectZone;

		/// <summary>
		/// Redraws every strip from scratch on each paint, then layers them into the viewport. The
		/// grid moves with both offsets, the zone label column only vertically, and the two header
		/// rows only horizontally. This draw order lets the labels and headers cover grid cells
		/// scrolled beneath them.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			Graphics gChanNum = Graphics.FromImage(_chanNumBmp);
			Graphics gChanType = Graphics.FromImage(_chanTypeBmp);
			Graphics gZone = Graphics.FromImage(_zoneLabelBmp);
			Graphics gVp = Graphics.FromImage(_viewportBmp);
			Graphics gLed = Graphics.FromImage(_ledMapBmp);

			gChanNum.Clear(Color.White);
			gChanType.Clear(Color.White);
			gZone.Clear(Color.White);
			gVp.Clear(Color.White);
			gLed.Clear(Color.White);
			Color backColor = _backColor;
			Color textColor = Color.Black;
			Pen zoneRowPen = new Pen(Color.Gray);
			Pen borderPen = new Pen(Color.Black);

			for (int i = 0; i < _channels.Length; i++)
			{
				_chanNumberLabels[i].OnDraw(gChanNum, false);
				_chanTypeLabels[i].OnDraw(gChanType, false);
			}
			for (int j = 0; j < _zoneNames.Count; j++)
			{
				for (int k = 0; k < _channels.Length; k++)
				{
					// The pressed cell is filled with the background color before its icon is
					// drawn, so it shows as highlighted while the button is held.
					if (_ledPressedX == k && _ledPressedY == j)
						BaseGlobals.FillRectangle(gLed, backColor,
							_zoneLabelColWidth + k * _mapColWidth, _chanTypeRowHeight + j * _mapRowHeight, _mapColWidth, _mapRowHeight, false);
					// Green when this channel's flag for the zone number (not the row index) is
					// set, gray otherwise.
					if (k < _channels.Length && _channels[k].MappedZones[(int)_zoneNames[j] - 1])
						BaseGlobals.DrawIcon(gLed, _greenLedIcon, _zoneLabelColWidth + 3 + k * _mapColWidth, _chanTypeRowHeight + j * _mapRowHeight, false);
					else
						BaseGlobals.DrawIcon(gLed, _grayLedIcon, _zoneLabelColWidth + 3 + k * _mapColWidth, _chanTypeRowHeight + j * _mapRowHeight, false);
					BaseGlobals.DrawRectangle(gLed, zoneRowPen.Color, new Rectangle(_zoneLabelColWidth + k * _mapColWidth, _chanTypeRowHeight + j * _mapRowHeight, _mapColWidth + 1, _mapRowHeight + 1), false);
				}
				// The background is reset on each paint, so the highlight disappears once
				// _zoneLblPressed returns to -1.
				if (_zoneLblPressed == j)
					_zoneLabels[j].BackColor = Color.Lime;
				else
					_zoneLabels[j].BackColor = _backColor;
				_zoneLabels[j].OnDraw(gZone, false);
			}
			// Grid and labels start one type-row height down, and the grid's first row is drawn
			// that far down inside its bitmap too, so the LEDs begin below both header rows.
			gVp.DrawImage(_ledMapBmp, _mapOffsetX, _mapOffsetY + BaseGlobals.MultiAdjust(_chanTypeRowHeight, true));
			gVp.DrawImage(_zoneLabelBmp, 0, _mapOffsetY + BaseGlobals.MultiAdjust(_chanTypeRowHeight, true));
			gVp.DrawImage(_chanTypeBmp, _mapOffsetX, BaseGlobals.MultiAdjust(_chanTypeRowHeight, true));
			gVp.DrawImage(_chanNumBmp, _mapOffsetX, 0);
			
			g.DrawImage(_viewportBmp, 
				BaseGlobals.MultiAdjust(_viewportBorderRect.Left, true),
				BaseGlobals.MultiAdjust(_viewportBorderRect.Top, true));

			BaseGlobals.DrawRectangle(g, Color.Black, _viewportBorderRect, false); // border
			// The corner above the zone labels and left of the headers is blanked and outlined,
			// covering whatever the strips drew there.
			Rectangle cornerRect = new Rectangle(_viewportBorderRect.Left,
				_viewportBorderRect.Top, _zoneLabelColWidth, _chanTypeRowHeight * 2);
			BaseGlobals.FillRectangle(g, Color.White, cornerRect, false);
			FPoint pt1 = new FPoint(cornerRect.Left, cornerRect.Bottom);
			FPoint pt2 = new FPoint(cornerRect.Right, cornerRect.Bottom);
			BaseGlobals.DrawLine(g, Color.Black, new Line(pt1, pt2), true, true, false);
			pt1.X = cornerRect.Right;
			pt1.Y = cornerRect.Top;
			BaseGlobals.DrawLine(g, Color.Black, new Line(pt1, pt2), true, true, false);
			_tapLbl.OnDraw(g, false);
			base.OnPaint(e);

			g.Dispose();
			gChanNum.Dispose();
			gChanType.Dispose();
			gZone.Dispose();
			gLed.Dispose();
			gVp.Dispose();
		}

		/// <summary>
		/// Collects the 1-based numbers of zones whose state is not NotConfigured, then sizes the
		/// dialog. Below 8 zones, Height is 70 plus 18 per zone (3 zones give 124); otherwise it is
		/// fixed at 214. It ends by rebuilding hit rectangles for the new row count.
		/// </summary>
		private void SetupEnabledZones(Zone[] zones)
		{
			_numEnabledZones = 0;
			_zoneNames = new ArrayList();
			_zoneEnabled = new bool[zones.Length];
			for (int i = 0; i < _zoneEnabled.Length; i++)
			{
				if (zones[i].State != Zone.ZoneState.NotConfigured)
				{
					_numEnabledZones++;
					_zoneNames.Add(i + 1);
					_zoneEnabled[i] = true;
				}
			}
			if (_numEnabledZones < 8)
			{
				Height = 70 + (_numEnabledZones * (_mapRowHeight + 1));
			}
			else
			{
				Height = 214;
			}
			SetupLedRectangles();
		}

		/// <summary>
		/// The scaled map offset is divided by ZoomFactor*DpiFactor to return it to unscaled units.
		/// The base of 45 down matches the 27 + 18 threshold that OnMouseDown uses for the grid
		/// area. Callers scale each rectangle with MultiAdjust before testing it.
		/// </summary>
		private void SetupLedRectangles()
		{
			_ledRect = new Rectangle[_channels.Length, _numEnabledZones];
			_zoneNameRect = new Rectangle[_numEnabledZones];
			int startX = _zoneLabelColWidth + 9 + (int)((float)_mapOffsetX / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)); 
			int startY = 5 + _chanTypeRowHeight + 28 + (int)((float)_mapOffsetY / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			for (int i = 0; i < _channels.Length; i++)
			{
				for (int j = 0; j < _numEnabledZones; j++)
				{
					_ledRect[i, j] = new Rectangle(startX + (i * _mapColWidth), startY + (j * _mapRowHeight), _mapColWidth, _mapRowHeight);
				}
			}
			for (int i = 0; i < _numEnabledZones; i++)
			{
				// Zone name rectangles ignore the horizontal offset because the label column
				// scrolls only vertically.
				_zoneNameRect[i] = new Rectangle(_zoneLabelOffsetX, startY + (i * _mapRowHeight), _zoneLabelColWidth + 1, _mapRowHeight + 1);
			}
		}
		

		/// <summary>
		/// A left press inside the viewport sets the drag anchor and, below the headers, searches
		/// row by row for the LED or zone label under the pointer. The base handler runs only when
		/// no LED was hit and no drag anchor is set.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			_ledPressedX = -1;
			_ledPressedY = -1;
			
			if (e.Button == MouseButtons.Left)
			{
				_mouseDownPt = new Point(-1, -1);
				if (BaseGlobals.MultiAdjust(_viewportBorderRect, true, true, false).Contains(e.X, e.Y))
				{
					// Storing the point minus the offset lets OnMouseMove take the new offset as
					// pointer minus anchor, so the grid follows the pointer from where it was
					// grabbed.
					_mouseDownPt = new Point(e.X - _mapOffsetX, e.Y - _mapOffsetY);
					if (e.Y >= BaseGlobals.MultiAdjust(27 + 18, true))
					{
						for (int j = 0; j < _zoneNames.Count; j++)
						{
							for (int i = 0; i < _channels.Length; i++)
							{
								if (BaseGlobals.MultiAdjust(_ledRect[i, j], true, true, false).Contains(e.X, e.Y))
								{
									_ledPressedX = i;
									_ledPressedY = j;
									// This ends only the channel scan; the zone label test and the
									// row exit follow below.
									break;
								}
							}
							if (BaseGlobals.MultiAdjust(_zoneNameRect[j], true, true, false).Contains(e.X, e.Y))
							{
								// With no SelectZone subscriber, a label press is ignored and the
								// scan moves on to the next row.
								if (SelectZone == null)
									continue;
								SelectZone(this, j);
								_zoneLblPressed = j;
								Invalidate(BaseGlobals.MultiAdjust(_zoneNameRect[_zoneLblPressed], true, true, false));
								break;
							}

							if (_ledPressedX > -1 && _ledPressedY > -1)
							{
								Invalidate(BaseGlobals.MultiAdjust(_ledRect[_ledPressedX, _ledPressedY], true, true, false));
								break;
							}
						}
					}
				}
			}
			if (_ledPressedX == -1 && _mouseDownPt.X == -1 && _mouseDownPt.Y == -1)
				base.OnMouseDown (e);
		}
		
		/// <summary>
		/// Releasing a zone label only clears its highlight. Releasing an LED toggles the mapping
		/// only if the pointer is still inside the pressed cell's rectangle, then raises
		/// ChannelChanged with the channel index. All press and drag state is cleared afterwards.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			
			if (e.Button == MouseButtons.Left)
			{
				if (_zoneLblPressed >= 0)
				{
					int prevZoneIndex = _zoneLblPressed;
					_zoneLblPressed = -1;
					Invalidate(BaseGlobals.MultiAdjust(_zoneNameRect[prevZoneIndex], true, true, false));
				}
				else if (_ledPressedX > -1 && _ledPressedY > -1)
				{
					bool gotoFinish = false;
					for (int j = 0; j < _zoneNames.Count; j++)
					{
						// Zone number minus one indexes MappedZones, e.g. row 0 holding zone 4
						// flips MappedZones[3].
						int index = (int)_zoneNames[j] - 1;
						for (int i = 0; i < _channels.Length; i++)
						{
							if (_ledPressedX == i && _ledPressedY == j)
							{
								Rectangle pressed = BaseGlobals.MultiAdjust(_ledRect[i, j], true, true, false);
								if (pressed.Contains(e.X, e.Y))
								{
									_channels[i].MappedZones[index] = !_channels[i].MappedZones[index];
									if (ChannelChanged != null)
										ChannelChanged(this, i);
								}
								Invalidate(BaseGlobals.MultiAdjust(_ledRect[i, j], true, true, false));
								gotoFinish = true;
								break;
							}
						}
						if (gotoFinish) 
							break;
					}
				}
			}
			// Rebuilt after every release so the hit rectangles follow the offset left by any
			// drag.
			SetupLedRectangles();
			if (_ledPressedX > -1 && _ledPressedY > -1)
				Invalidate(BaseGlobals.MultiAdjust(_ledRect[_ledPressedX, _ledPressedY], true, true, false));
			_mouseDownPt = new Point(-1, -1);
			_ledPressedX = _ledPressedY = _zoneLblPressed = -1;
		}

		/// <summary>
		/// While a drag anchor is set, moves the grid with the pointer and clamps the offset. When
		/// the grid is larger than the viewport, the offset stays between viewport size minus grid
		/// size and 0; e.g. a 205-pixel viewport over a 381-pixel grid allows -176 to 0.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if ((_mouseDownPt.X != -1 && _mouseDownPt.Y != -1))
			{
				_mapOffsetX = e.X - _mouseDownPt.X;
				_mapOffsetY = e.Y - _mouseDownPt.Y;

				if (_mapOffsetX > 0 || _viewportBmp.Width - _ledMapBmp.Width == 0)
					_mapOffsetX = 0;
				else if (_mapOffsetX < (_viewportBmp.Width - _ledMapBmp.Width))
					_mapOffsetX = _viewportBmp.Width - _ledMapBmp.Width;

				if (_mapOffsetY > 0 || _viewportBmp.Height - _ledMapBmp.Height == 0)
					_mapOffsetY = 0;
				else if (_mapOffsetY < (_viewportBmp.Height - _ledMapBmp.Height))
					_mapOffsetY = _viewportBmp.Height - _ledMapBmp.Height;
				Invalidate(BaseGlobals.MultiAdjust(_viewportBorderRect, true, true, false));
			}
			else
				base.OnMouseMove (e);
		}

		/// <summary>
		/// Swaps in a new channel array and repaints at once. The channel number and type labels
		/// and the bitmap widths set in the constructor are kept as they are.
		/// </summary>
		public void ChangeChannels(ref Channel[] channels)
		{
			_channels = channels;
			Invalidate();
			this.Refresh();
		}

		/// <summary>
		/// Jumps between the top-left view and the far bottom-right one, using the same limits that
		/// OnMouseMove clamps to.
		/// </summary>
		private void ShiftBtnClick(object sender)
		{
			if (_mapOffsetX == 0 && _mapOffsetY == 0)
			{
				_mapOffsetY = _viewportBmp.Height - _ledMapBmp.Height;
				_mapOffsetX = _viewportBmp.Width - _ledMapBmp.Width;
			}
			else
			{
				_mapOffsetX = 0;
				_mapOffsetY = 0;
			}

			Invalidate(BaseGlobals.MultiAdjust(_viewportBorderRect, true, true, false));
		}
	}
}
