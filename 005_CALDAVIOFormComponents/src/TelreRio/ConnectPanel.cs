/*
 * Draws a home-page tile with a border, a dark background image and a status label, and hosts a
 * ConnectAnimationPanel as a child control. Setting ConnectionState forwards the state to the
 * animation and copies the animation's status string into the label when there is one.
 * ConnectionType only forwards to the animation. Mouse presses on the animation are converted to
 * tile coordinates and replayed on the tile, so pressing on the arrows acts like pressing the
 * tile. Painting goes through the base bitmap and copies only the clip rectangle to the screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using SSMCommon;

namespace TelreRio
{
	/// <summary>
	/// The Connect tile of the home page: the arrows of a ConnectAnimationPanel
	/// over the connection status text.
	/// </summary>
	public class ConnectPanel : TextImagePanel
	{
		private ConnectAnimationPanel _animation;
		private SSMBaseLabel _label;

		public ConnectPanel()
		{
			UseRefPt = true;
			Rect = new Rectangle(9, 5, 218, 82);
			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(85, 85, 85);
			BorderColorDisabled = Color.FromArgb(79, 79, 79);
			BackgroundFillEnabled = Color.Black;
			BackgroundFillDisabled = Color.FromArgb(3, 3, 3);
			BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
			BackgroundImageEnabled = BackgroundImageType.darkTop;
			BackgroundImageDisabled = BackgroundImageType.darkTop;
			ShowBackgroundImage = true;
			CropBackgroundImage = true;

			_label = new SSMBaseLabel();
			_label.Text = SSMMatrixStrings.STR("Connect");
			_label.TextFont = new Font("Tahoma", 9, FontStyle.Bold);
			// The label spans the full 218-pixel width of the tile at y 63, near the bottom of the
			// 82-pixel-high tile.
			_label.TextRect = new Rectangle(0, 63, 218, 16);
			_label.ShowDots = true;
			_label.TextAlign = SSMBaseLabel.Alignment.CenterCenter;
			AddString(new StringPanelItem(_label, Color.White, Color.FromArgb(153, 153, 153), Color.Black));

			// the arrows follow the tile's mouse down
			_animation = new ConnectAnimationPanel(false);
			_animation.MouseDown += new MouseEventHandler(AnimationMouseDown);
			_animation.MouseUp += new MouseEventHandler(AnimationMouseUp);
			Controls.Add(_animation);
		}

		public CommStatus ConnectionState
		{
			get
			{
				return _animation.ConnectionState;
			}
			set
			{
				_animation.ConnectionState = value;
				// A null status string leaves the label showing its previous text.
				if (_animation.StatusString != null)
				{
					_label.Text = _animation.StatusString;
				}
				Invalidate();
			}
		}

		public WxCommunication.CommType ConnectionType
		{
			set
			{
				_animation.ConnectionType = value;
			}
		}

		public override void Zoom()
		{
			base.Zoom();
			// The child control is zoomed together with the tile so it keeps its place and size.
			_animation.Zoom();
		}

		/// <summary>
		/// Left empty because OnPaint paints the background into the bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(pe);
			base.OnPaint(pe);
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}

		private void AnimationMouseDown(object sender, MouseEventArgs e)
		{
			// The animation reports points relative to itself, so its Left and Top are added. A
			// press at (10, 5) on an animation at Left 80 and Top 8 reaches the tile as (90, 13).
			// The animation is then redrawn so it follows the tile's pressed look.
			OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, e.X + _animation.Left, e.Y + _animation.Top, e.Delta));
			_animation.Invalidate();
		}

		private void AnimationMouseUp(object sender, MouseEventArgs e)
		{
			OnMouseUp(new MouseEventArgs(e.Button, e.Clicks, e.X + _animation.Left, e.Y + _animation.Top, e.Delta));
			_animation.Invalidate();
		}
	}
}
