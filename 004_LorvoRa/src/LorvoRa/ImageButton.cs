/*
 * Draws a fixed bitmap or icon centred on an offscreen bitmap, filling the background with a
 * highlight colour while the mouse is held down. Width, Height and Location keep logical values,
 * and the base control gets the results of BaseGlobals.MultiAdjust. ActualLocation and
 * ActualBounds work the other way, dividing placed values by ZoomFactor times DpiFactor. Every
 * size change reallocates the offscreen bitmap at the placed size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	public class ImageButton : Control
	{
		//	Declarations
		private Bitmap _bitmap;

		private Bitmap _image;
		private Icon _icon;

		private int _width;
		private int _height;
		private Point _location;

		private int _imageWidth;
		private int _imageHeight;

		private bool _pressed;

		public ImageButton(Bitmap bmp, int width, int height)
		{
			this._pressed = false;

			this._image = bmp;
			this._bitmap = new Bitmap(width, height);

			this._imageWidth = bmp.Width;
			this._imageHeight = bmp.Height;

			// Width is set before Height, so if the height is still zero or negative at this point
			// the Width setter makes it 10 until the Height setter replaces it.
			this.Width = width;
			this.Height = height;
		}

		public ImageButton(Icon icon, int width, int height)
		{
			this._pressed = false;

			this._icon = icon;
			this._bitmap = new Bitmap(width, height);

			this._imageWidth = icon.Width;
			this._imageHeight = icon.Height;

			this.Width = width;
			this.Height = height;
		}

		/// <summary>
		/// Write-only; the repaint is deferred through Invalidate.
		/// </summary>
		public Icon ChangeIcon
		{
			set
			{
				this._icon = value;

				this.Invalidate();
			}
		}
		public Bitmap ChangeBitmap
		{
			set
			{
				this._image = value;

				this.Invalidate();
			}
		}

		/// <summary>
		/// Stores the logical width and sizes the base control from MultiAdjust. Either placed
		/// dimension at zero or below is forced to 10 so the bitmap can be created.
		/// </summary>
		public new int Width
		{
		   get{ return this._width; }
		   set 
		   {
			   this._width = value;
			   base.Width = BaseGlobals.MultiAdjust(value, true, true);
			   if (base.Width <= 0) 
				   base.Width = 10;
			   if (base.Height <= 0) 
				   base.Height = 10;
			   this._bitmap = new Bitmap(base.Width, base.Height);
		   }
		}

		public new int Height
		{
			get { return this._height; }
			set
			{
				this._height = value;
				base.Height = BaseGlobals.MultiAdjust(value, true, true);
				if (base.Width <= 0) 
					base.Width = 10;
				if (base.Height <= 0) 
					base.Height = 10;
				this._bitmap = new Bitmap(base.Width, base.Height);
			}
		}

		public new Size Size
		{
			get { return new Size(this.Width, this.Height); }
			set
			{
				this.Width = value.Width;
				this.Height = value.Height;
			}
		}

		/// <summary>
		/// Subtracts ReferencePt.X on both sides horizontally, and ReferencePt.X plus ReferencePt.Y
		/// vertically, from the logical size.
		/// </summary>
		public new Size ClientSize
		{
			get { return new Size((this.Width - LorvoRa.BaseGlobals.ReferencePt.X * 2), (this.Height - LorvoRa.BaseGlobals.ReferencePt.X - LorvoRa.BaseGlobals.ReferencePt.Y)); }
		}

		public new Point Location
		{
			get { return this._location; }
			set 
			{ 
				this._location = value;
				base.Location = BaseGlobals.MultiAdjust(value, true, true, false);
			}
		}
		public Point ActualLocation
		{
			get { return base.Location; }
			set 
			{ 
				base.Location = value;
				// Converts back to logical units by truncating division; X 45 with a factor
				// product of 1.5 gives 30.
				this._location = new Point((int)((float)value.X / (LorvoRa.BaseGlobals.ZoomFactor * LorvoRa.BaseGlobals.DpiFactor)), 
					(int)((float)value.Y / (LorvoRa.BaseGlobals.ZoomFactor * LorvoRa.BaseGlobals.DpiFactor)));
			}
		}

		public Rectangle ActualBounds
		{
			get { return base.Bounds; }
			set
			{ 
				base.Bounds = value;
				this._location = new Point((int)((float)value.X / (LorvoRa.BaseGlobals.ZoomFactor * LorvoRa.BaseGlobals.DpiFactor)), 
					(int)((float)value.Y / (LorvoRa.BaseGlobals.ZoomFactor * LorvoRa.BaseGlobals.DpiFactor)));
				this._width = (int)((float)value.Width / (LorvoRa.BaseGlobals.ZoomFactor * LorvoRa.BaseGlobals.DpiFactor));
				this._height = (int)((float)value.Height / (LorvoRa.BaseGlobals.ZoomFactor * LorvoRa.BaseGlobals.DpiFactor));
				// Each side is at least 1, so an empty rectangle still yields a valid bitmap.
				this._bitmap = new Bitmap(Math.Max(base.Width, 1), Math.Max(base.Height, 1));
			}
		}

		public new Rectangle Bounds
		{
			// Built from logical values, not from the placed base bounds.
			get { return new Rectangle(this.Location.X, this.Location.Y, this.Width, this.Height); }
			set
			{ 
				this.Location = value.Location;
				this.Width = value.Width;
				this.Height = value.Height;
			}
		}
			

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Don't draw any background
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(this._bitmap);
			Color fillColour = SystemColors.Control;
			if (this._pressed)
				fillColour = Color.FromArgb(128, 255, 255);
			g.Clear(fillColour);

			// center the image
			if (this._image != null)
			{
				// Centring uses the logical Width and Height, not the placed size; a width of 32
				// with a 16-wide image gives xPos 8. If both an image and an icon are set, the
				// icon is drawn over the image.
				int xPos = (this.Width - this._image.Width) / 2;
				int yPos = (this.Height - this._image.Height) / 2;
				LorvoRa.BaseGlobals.DrawImage(g, this._image, xPos, yPos, false);
			}
			if (this._icon != null)
			{
				int xPos = (this.Width - this._icon.Width) / 2;
				int yPos = (this.Height - this._icon.Height) / 2;
				LorvoRa.BaseGlobals.DrawIcon(g, this._icon, xPos, yPos, false);
			}

			e.Graphics.DrawImage(this._bitmap, 0, 0);
			g.Dispose();
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			this._pressed = true;
			base.OnMouseDown (e);
			// The pressed look is repainted later through Invalidate, while the release below
			// repaints at once with Refresh, before the MouseUp handlers run.
			this.Invalidate();
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			this._pressed = false;
			this.Refresh();
			base.OnMouseUp (e);
		}

	}
}
