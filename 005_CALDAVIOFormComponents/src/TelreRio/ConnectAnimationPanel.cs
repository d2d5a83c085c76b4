/*
 * Draws an animated connection indicator: red and green arrow images whose movement depends on a
 * communication status. Setting ConnectionState picks a status text, resets two scroll counters
 * and starts a timer. Each tick calls Animate, which shifts the arrow items by those counters,
 * shows or hides them and an error image, and invalidates the panel. The panel is built in one of
 * two sizes, and both layouts register five images in the same order, so Animate finds them by
 * index 0 to 4. OnPaint renders into an offscreen bitmap before copying to the screen.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using WxCommunication;
using LorvoRa;
using SSMXProtocol;
using SSMCommon;

namespace TelreRio{

	public class ConnectAnimationPanel : TextImagePanel
	{
		/// <summary>
		/// Horizontal offsets of the first and second copy of the arrows. They start one panel
		/// width apart (0 and -Width), so one copy enters from the left as the other leaves on the
		/// right.
		/// </summary>
		int _iterator;
		int _iterator2;
		/// <summary>
		/// Starts disabled with a 300 ms interval. Animate lowers the interval to 50 ms on its
		/// first moving tick, and nothing here raises it again.
		/// </summary>
		Timer _animationTimer;

		/// <summary>
		/// Home positions of the small layout's arrows. In the large layout they keep their default
		/// of 0, and the Lg fields are used instead.
		/// </summary>
		int _redSmArrowX;
		int _greenSmArrowX;
		int _redSmArrowY;
		int _greenSmArrowY;

		int _redLgArrowX;
		int _greenLgArrowX;
		int _redLgArrowY;
		int _greenLgArrowY;

		/// <summary>
		/// Starts as Disconnected, so setting ConnectionState to Disconnected right after
		/// construction is ignored and StatusString stays null.
		/// </summary>
		CommStatus _connectionState;
		bool _small;
		
		string _statusString;

		public ConnectAnimationPanel(bool small)
			:
			base()
		{
      base.ShowBackgroundImage = true;
      base.CropBackgroundImage = true;
      base.BackgroundImageEnabled = BackgroundImageType.BG5;
      base.BackgroundImageDisabled= BackgroundImageType.BG5;
      base.BackgroundFillMouseDown = Color.FromArgb(0xea,0xab,0);
      base.ShowBorder = false;

			_connectionState = CommStatus.Disconnected;
			_small = small;

			if(_small == true)
			{
				// Small layout: a 23 by 23 panel.
				base.Rect = new Rectangle(158,6,23,23);

				// Each image gets three resource variants. The order of AddImage calls fixes the
				// indices Animate relies on: 0 red, 1 green, 2 second red, 3 second green, 4
				// error.
				ArrayList list = new ArrayList();

				list.Add("TelreRio.graphics.RedConnectS.png");
				list.Add("TelreRio.graphics.RedConnectM.png");
				list.Add("TelreRio.graphics.RedConnectL.png");

				_redSmArrowX = 0;
				_redSmArrowY = 9;

				ImagePanelItem item = new ImagePanelItem("RedConnect",new SSMBaseImage(list), new Point(_redSmArrowX,_redSmArrowY));
				base.AddImage(item);

				list = new ArrayList();
				list.Add("TelreRio.graphics.GreenConnectS.png");
				list.Add("TelreRio.graphics.GreenConnectM.png");
				list.Add("TelreRio.graphics.GreenConnectL.png");

				_greenSmArrowX = 8;
				_greenSmArrowY = 0;

				item = new ImagePanelItem("GreenConnect",new SSMBaseImage(list), new Point(_greenSmArrowX,_greenSmArrowY));
				base.AddImage(item);

				list = new ArrayList();
				list.Add("TelreRio.graphics.RedConnectS.png");
				list.Add("TelreRio.graphics.RedConnectM.png");
				list.Add("TelreRio.graphics.RedConnectL.png");

				// The second red copy starts one panel width to the left (x = -23 here) and stays
				// out of view until the counters move it in.
				item = new ImagePanelItem("RedConnect2",new SSMBaseImage(list), new Point(0-base.Rect.Width,_redSmArrowY));
				base.AddImage(item);

				list = new ArrayList();
				list.Add("TelreRio.graphics.GreenConnectS.png");
				list.Add("TelreRio.graphics.GreenConnectM.png");
				list.Add("TelreRio.graphics.GreenConnectL.png");

				item = new ImagePanelItem("GreenConnect2",new SSMBaseImage(list), new Point(base.Rect.Width,_greenSmArrowY));
				base.AddImage(item);

				list = new ArrayList();

				list.Add("TelreRio.graphics.ErrorSmallS.png");
				list.Add("TelreRio.graphics.ErrorSmallM.png");
				list.Add("TelreRio.graphics.ErrorSmallL.png");

				// Added disabled. Animate enables it only while the state is ConnectionCanceling.
				item = new ImagePanelItem("ErrorSmall",new SSMBaseImage(list), new Point(2,2));
        item.State = ItemState.Disabled;
				base.AddImage(item);

				// For the 23-pixel panel this gives _iterator = 0 and _iterator2 = -23.
				_iterator = _redSmArrowX;
				_iterator2 = 0 - base.Rect.Width;
				
			}

			if(_small == false)
			{
				// Large layout: an 80 by 50 panel with its own arrow images, registered in the
				// same index order as the small layout.
				base.Rect = new Rectangle(65,10,80,50);

				ArrayList list = new ArrayList();

				list.Add("TelreRio.graphics.RedArrowS.png");
				list.Add("TelreRio.graphics.RedArrowM.png");
				list.Add("TelreRio.graphics.RedArrowL.png");

				_redLgArrowX = 0;
				_redLgArrowY = 16;

				ImagePanelItem item = new ImagePanelItem("RedConnect",new SSMBaseImage(list), new Point(_redLgArrowX,_redLgArrowY));
				base.AddImage(item);

				list = new ArrayList();
				list.Add("TelreRio.graphics.GreenArrowS.png");
				list.Add("TelreRio.graphics.GreenArrowM.png");
				list.Add("TelreRio.graphics.GreenArrowL.png");

				_greenLgArrowX = 19;
				_greenLgArrowY = 0;

				item = new ImagePanelItem("GreenConnect",new SSMBaseImage(list), new Point(_greenLgArrowX,_greenLgArrowY));
				base.AddImage(item);

				list = new ArrayList();
				list.Add("TelreRio.graphics.RedArrowS.png");
				list.Add("TelreRio.graphics.RedArrowM.png");
				list.Add("TelreRio.graphics.RedArrowL.png");

				item = new ImagePanelItem("RedConnect2",new SSMBaseImage(list), new Point(0-base.Rect.Width,_redLgArrowY));
				base.AddImage(item);

				list = new ArrayList();
				list.Add("TelreRio.graphics.GreenArrowS.png");
				list.Add("TelreRio.graphics.GreenArrowM.png");
				list.Add("TelreRio.graphics.GreenArrowL.png");

				item = new ImagePanelItem("GreenConnect2",new SSMBaseImage(list), new Point(base.Rect.Width,_greenLgArrowY));
				base.AddImage(item);

				list = new ArrayList();

				list.Add("TelreRio.graphics.ErrorLargeS.png");
				list.Add("TelreRio.graphics.ErrorLargeM.png");
				list.Add("TelreRio.graphics.ErrorLargeL.png");

				item = new ImagePanelItem("ErrorLarge",new SSMBaseImage(list), new Point(3,1));
        item.State = ItemState.Disabled;
				base.AddImage(item);

				// Gives _iterator = 0 and _iterator2 = -80.
				_iterator = _redLgArrowX;
				_iterator2 = 0 - base.Rect.Width;
			}

			base.PanelImageItemMouseDown += new PanelImageItemEvent(ConnectImageItemMouseDown);
			base.PanelImageItemMouseUp += new PanelImageItemEvent(ConnectImageItemMouseUp);
			base.PanelImageItemClick += new PanelImageItemEvent(ConnectMenuImageItemClicked);

			// The timer only drives Animate. The ConnectionState setter enables it, and Animate
			// disables it once it sees Disconnected.
			_animationTimer = new Timer();
			_animationTimer.Tick +=new EventHandler(AnimationTimerTick);
			_animationTimer.Interval = 300;
			_animationTimer.Enabled = false;
		}

		public WxCommunication.CommType ConnectionType
		{
			get;
			set;
		}

		public SSMXProtocol.CommStatus ConnectionState
		{
			get
			{
				return _connectionState;
			}

			set
			{
				// Repeating the current state neither restarts the animation nor resets the
				// counters.
				if (value == this._connectionState) return;
				 
				_connectionState = value;

				switch(_connectionState)
				{
					case CommStatus.ConnectionCanceling:
						_statusString = SSMMatrixStrings.STR("Canceling");
						_animationTimer.Enabled = true;
						break;
					case CommStatus.Connecting:
						_statusString = SSMMatrixStrings.STR("Connecting");
						_animationTimer.Enabled = true;
						break;	
					case CommStatus.Connected:
						_statusString = SSMMatrixStrings.STR("Connected");
						_animationTimer.Enabled = true;
						break;	
					// Does not stop the timer. If the timer is running, the next tick's Animate
					// stops it and returns the arrows to their home positions.
					case CommStatus.Disconnected:
						_statusString = SSMMatrixStrings.STR("Connect");
						break;
					case CommStatus.NoResponse:
						_animationTimer.Enabled = true;
						_statusString = SSMMatrixStrings.STR("No response...");
						break;
					// Leaves the previous status string and the timer as they were.
					case CommStatus.ConnectionCancelError:
						break;
				}

				// Restarts the scroll from the constructor's starting offsets, so each new state
				// animates from the beginning. The large values are written first, and the small
				// branch then reapplies its own start.
				_iterator = _redLgArrowX;
				_iterator2 = 0 - base.Rect.Width;

				if(_small == true)
				{
					_iterator = _redSmArrowX;
					_iterator2 = 0 - base.Rect.Width;
				}
			}
		}

		public string StatusString
		{
			get
			{
				return _statusString;
			}
		}

		/// <summary>
		/// Left empty so the control's default background painting does not draw straight to the
		/// screen. OnPaint paints the background into the offscreen bitmap instead.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Renders the background and items into the inherited _bitmap, then copies only the clip
		/// rectangle to the screen.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = Graphics.FromImage(this._bitmap);
			PaintEventArgs paintEventArg = new PaintEventArgs(graphics, e.ClipRectangle);

			// The background is painted before the items so the arrows land on top of it.
			base.OnPaintBackground(paintEventArg);
			base.OnPaint(paintEventArg);

			e.Graphics.DrawImage(this._bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,e.ClipRectangle, GraphicsUnit.Pixel);

			graphics.Dispose();
		}

		/// <summary>
		/// Hooked up in the constructor, but the body is empty, so pressing an image item does
		/// nothing here.
		/// </summary>
		private void ConnectImageItemMouseDown(string name, int index)
		{
		}

		private void ConnectImageItemMouseUp(string name, int index)
		{
		}

		private void ConnectMenuImageItemClicked(string name, int index)
		{
		}

		/// <summary>
		/// Computes one animation frame from ConnectionState. It reads each item by index, updates
		/// its Location and State, writes it back, and then invalidates the panel.
		/// </summary>
		private void Animate()
		{
			ImagePanelItem item = new ImagePanelItem();

			// The error image (index 4) is visible only while canceling and is hidden for every
			// other state.
			if(ConnectionState == CommStatus.ConnectionCanceling)
			{
				item = new ImagePanelItem();
				item = (ImagePanelItem)Images[4];
				item.State = ItemState.Normal;
				Images[4] = item;
			}
			else
			{
				item = new ImagePanelItem();
				item = (ImagePanelItem)Images[4];
				item.State = ItemState.Disabled;
				Images[4] = item;
			}

			// Defaults to the small layout. topoffset lifts the red arrows while they move alone:
			// 3 pixels when small, 7 when large.
			int redLeft = _redSmArrowX;
			int redTop = _redSmArrowY;
			int greenLeft = _greenSmArrowX;
			int greenTop = _greenSmArrowY;
			int topoffset = 3;

			if(_small == false)
			{
				redLeft = _redLgArrowX;
				redTop = _redLgArrowY;

				greenLeft = _greenLgArrowX;
				greenTop = _greenLgArrowY;
				topoffset = 7;
			}

			switch(ConnectionState)
			{

				case CommStatus.ConnectionCanceling:
					// The status text is reassigned on every tick while canceling.
					_statusString = SSMMatrixStrings.STR("Canceling");

					// Drops from the initial 300 ms to 50 ms once animation is under way.
					if(_animationTimer.Interval != 50)
					{
            _animationTimer.Interval = 50;
					}

					_iterator ++;
					_iterator2 ++;

					// The large panel advances 2 pixels per tick, so both sizes take about the
					// same number of ticks to cross.
					if(_small == false)
					{
						_iterator ++;
						_iterator2 ++;
					}

					// Wraps a copy back to the left edge. Small example: after 24 ticks _iterator
					// is 24 > 23 and becomes -23, while _iterator2 has reached 1.
					if(_iterator>base.Rect.Width)
					{
						_iterator = 0 - base.Rect.Width;
					}

					if(_iterator2>base.Rect.Width)
					{
						_iterator2 = 0-base.Rect.Width;
					}

					// Both red copies move right and are raised by topoffset.
					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[0];
					item.Location = new Point(redLeft + _iterator, redTop - topoffset);
					item.State = ItemState.Normal;
					Images[0] = item;

					// Green arrows are hidden while canceling, so only red traffic shows.
					item = new ImagePanelItem();
					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[1];
					item.State = ItemState.Disabled;
					Images[1] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[2];
					item.Location = new Point(redLeft + _iterator2, redTop - topoffset);
					item.State = ItemState.Normal;
					Images[2] = item;

					item = new ImagePanelItem();
					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[3];
					item.State = ItemState.Disabled;
					Images[3] = item;

					break;
				// Connecting animates exactly like canceling, except the error image stays hidden
				// and the status text is not rewritten.
				case CommStatus.Connecting:
					if(_animationTimer.Interval != 50)
					{
            _animationTimer.Interval = 50;
					}

					_iterator ++;
					_iterator2 ++;

					if(_small == false)
					{
						_iterator ++;
						_iterator2 ++;
					}

					if(_iterator>base.Rect.Width)
					{
						_iterator = 0 - base.Rect.Width;
					}

					if(_iterator2>base.Rect.Width)
					{
						_iterator2 = 0-base.Rect.Width;
					}

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[0];
					item.Location = new Point(redLeft + _iterator, redTop - topoffset);
					item.State = ItemState.Normal;
					Images[0] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[1];
					item.State = ItemState.Disabled;
					Images[1] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[2];
					item.Location = new Point(redLeft + _iterator2, redTop - topoffset);
					item.State = ItemState.Normal;
					Images[2] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[3];
					item.State = ItemState.Disabled;
					Images[3] = item;

					break;
				// Connected is the only state that shows all four arrows moving. Red moves right
				// and green moves left by the same counter.
				case CommStatus.Connected:
					if(_animationTimer.Interval != 50)
					{
            _animationTimer.Interval = 50;
					}

					_iterator ++;
					_iterator2 ++;

					if(_small == false)
					{
						_iterator ++;
						_iterator2 ++;
					}

					if(_iterator>base.Rect.Width)
					{
						_iterator = 0 - base.Rect.Width;
					}

					if(_iterator2>base.Rect.Width)
					{
						_iterator2 = 0-base.Rect.Width;
					}

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[0];
					item.Location = new Point(redLeft + _iterator, redTop);
					item.State = ItemState.Normal;
					Images[0] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[1];
					// Green moves opposite to red. Small example: with _iterator at 10, the green
					// arrow sits at 8 - 10 = -2.
					item.Location = new Point(greenLeft - _iterator, greenTop);
					item.State = ItemState.Normal;
					Images[1] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[2];
					item.Location = new Point(redLeft + _iterator2, redTop);
					item.State = ItemState.Normal;
					Images[2] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[3];
					item.Location = new Point(greenLeft - _iterator2, greenTop);
					item.State = ItemState.Normal;
					Images[3] = item;

					break;
				// Stops the animation. Both copies of each colour are stacked on their home point,
				// so the pair looks like a single still arrow.
				case CommStatus.Disconnected:
					_animationTimer.Enabled = false;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[0];
					item.Location = new Point(redLeft, redTop);
					item.State = ItemState.Normal;
					Images[0] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[1];
					item.Location = new Point(greenLeft, greenTop);
					item.State = ItemState.Normal;
					Images[1] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[2];
					item.Location = new Point(redLeft, redTop);
					item.State = ItemState.Normal;
					Images[2] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[3];
					item.Location = new Point(greenLeft, greenTop);
					item.State = ItemState.Normal;
					Images[3] = item;

					break;
				// Like Connecting, but the red arrows are raised by a fixed 4 pixels regardless of
				// panel size.
				case CommStatus.NoResponse:
					if(_animationTimer.Interval != 50)
					{
            _animationTimer.Interval = 50;
					}

					_iterator ++;
					_iterator2 ++;

					if(_small == false)
					{
						_iterator ++;
						_iterator2 ++;
					}

					if(_iterator>base.Rect.Width)
					{
						_iterator = 0 - base.Rect.Width;
					}

					if(_iterator2>base.Rect.Width)
					{
						_iterator2 = 0-base.Rect.Width;
					}

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[0];
					item.Location = new Point(redLeft + _iterator, redTop - 4);
					item.State = ItemState.Normal;
					Images[0] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[1];
					item.State = ItemState.Disabled;
					Images[1] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[2];
					item.Location = new Point(redLeft + _iterator2, redTop - 4);
					item.State = ItemState.Normal;
					Images[2] = item;

					item = new ImagePanelItem();
					item = (ImagePanelItem)Images[3];
					item.State = ItemState.Disabled;
					Images[3] = item;

					break;
				// Nothing moves, but the error image was already hidden above and the panel is
				// still invalidated.
				case CommStatus.ConnectionCancelError:
					break;
			}

			// Schedules a repaint, so OnPaint draws the updated item positions.
			this.Invalidate();
		}

		/// <summary>
		/// Each timer tick produces exactly one frame.
		/// </summary>
		private void AnimationTimerTick(object sender, EventArgs e)
		{
			Animate();
		}
	}
}
