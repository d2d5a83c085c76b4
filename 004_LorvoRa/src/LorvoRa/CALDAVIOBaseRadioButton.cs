/*
 * Draws a radio button into an offscreen bitmap and copies it to the screen on each paint. The
 * ring, the check dot and the caption are drawn into `_bitmap`. The caption is drawn by an
 * `SSMBaseLabel` whose text, colour and font are copied from the control every paint. The `Width`
 * and `Height` setters rebuild the buffer so it keeps the control's size. Mouse down and up are
 * re-raised with the label's `UID`, and a click always checks the button and raises
 * `CheckedChanged`.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;


namespace LorvoRa
{
	/// <summary>
	/// Summary description for CALDAVIOBaseRadioButton.
	/// </summary>
	public class SSMBaseRadioButton : Control
	{
		/// <summary>
		/// `uID` is stored only on the label and is the id passed with `LabelMouseDown` and
		/// `LabelMouseUp`.
		/// </summary>
		public SSMBaseRadioButton(int uID)
		{
			BackColor = SystemColors.Window;
			ForeColor = SystemColors.ControlText;

			// This 10x10 buffer is only a placeholder until the `Width` and `Height` setters
			// replace it.
			_bitmap = new Bitmap(10, 10);
			EnabledChanged += new EventHandler(CALDAVIOBaseRadioButtonEnabledChanged);

			// create a label for drawing the text
			_label = new SSMBaseLabel();
			_label.TextAlign = SSMBaseLabel.Alignment.TopLeft;
			_label.UID = uID;

		}

		public bool Checked
		{
			get
			{
				return _checked;
			}

			set
			{
				// Setting the current value again does not repaint.
				if (_checked != value) 
				{
					_checked = value;
					Refresh();
				}
			}
		}

		public int Width
		{
			get{return base.Width;}
			set
			{
				// The buffer is rebuilt only when its width differs, keeping the old height.
				// `OnPaint` copies from it by clip rectangle, so it must match the control's size.
				if (_bitmap.Width != value)
				{
					_bitmap = new Bitmap(value, _bitmap.Height);
				}
				base.Width = value;
			}
		}

		public int Height
		{
			get{return base.Height;}
			set
			{
				if (_bitmap.Height != value)
				{
					_bitmap = new Bitmap(_bitmap.Width, value);
				}
				base.Height = value;
			}
		} 

		public Rectangle Bounds
		{
			get{return base.Bounds;}

			set 
			{
				// Width and height go through this class's setters so the buffer follows. For
				// example, 100x20 from a 10x10 buffer gives 100x10, then 100x20.
				Width = value.Width;
				Height = value.Height; 
				Location = new Point (value.X, value.Y); 
			}
		}

		public Rectangle TextBounds
		{
			// The text starts 13 pixels right and 1 pixel down. For example, a 100x20 value gives
			// `TextRect` (13, 1, 87, 18), and the value's X and Y go to the label's adjust fields.
			set{ _label.TextRect = new Rectangle (13, 1, value.Width -13, value.Height-2) ; _label.XAdjust = value.X; _label.YAdjust = value.Y; }
		}

		public SSMBaseLabel Label
		{
			get{return _label;}
		}

		private void CALDAVIOBaseRadioButtonEnabledChanged(Object sender, EventArgs e)
		{
			Refresh();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (LabelMouseDown != null)
			{
				LabelMouseDown(e, _label.UID);
			}
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (LabelMouseUp != null)
			{
				LabelMouseUp(e, _label.UID);
			}
			base.OnMouseUp (e);
		}

		/// <summary>
		/// Focus and check first, so the handlers see `Checked` true. `CheckedChanged` fires on
		/// every click, even when the button was already checked.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			Focus();
			Checked = true;
			base.OnClick (e);
			if (CheckedChanged != null)
			{
				CheckedChanged(this, e);
			}
		}
    
		/// <summary>
		/// Left empty because `OnPaint` clears and redraws the whole buffer itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			// Create temporary graphics from primary bitmap			
			Graphics g = Graphics.FromImage(_bitmap);

			// Create a separate drawing layer for the shadow
			Bitmap bmpLayer = new Bitmap(_bitmap.Width, _bitmap.Height);
			Graphics gShadow = Graphics.FromImage(bmpLayer);

			// setup pens and brushes here

			Color innerUnchecked = Color.White;
			Color outerUnchecked = SystemColors.ControlDarkDark;
			Color innerChecked = SystemColors.ControlDark;
			Color innerInnerChecked = SystemColors.ControlLightLight;
			Color textColor = SystemColors.ControlText;
			Color backColor = SystemColors.Control;

			
			// if control is not enabled, change the colors to grayed values
			if (!Enabled) 
			{
				innerUnchecked = SystemColors.Control;
				textColor = SystemColors.ControlDarkDark;
			}

			// The buffer is cleared with the control's `BackColor`, not the local `backColor`,
			// which is used only for the shadow ring.
			g.Clear(BackColor);

			Pen penInnerUnchecked = new Pen (innerUnchecked);
			Pen penOuterUnchecked = new Pen (outerUnchecked);
			Pen penInnerChecked = new Pen (innerChecked);
			Pen penInnerInnerChecked = new Pen (innerInnerChecked);
			Pen penText = new Pen (textColor);
			Pen penBack = new Pen (backColor);

			Brush brushOuterUnchecked = new SolidBrush (outerUnchecked);
			Brush brushInnerUnchecked = new SolidBrush (innerUnchecked);
			Brush brushInnerChecked = new SolidBrush (innerChecked);
			Brush brushInnerInnerChecked = new SolidBrush (innerInnerChecked);
			Brush brushText = new SolidBrush (textColor);
			Brush brushBack = new SolidBrush (backColor);
			
			
			// draw the outer circle, calling with last coordinates for fractional zoom factors

			int xCircle = BaseGlobals.MultiAdjust(0, true, true);
			int yCircle = BaseGlobals.MultiAdjust(1, true, true);
			int width = BaseGlobals.MultiAdjust(11, true, true);
			int height = BaseGlobals.MultiAdjust(11, true, true);

			// if we are running in the small framework , compact circle button

			if (BaseGlobals.FullFramework == false)
			{
				// Without the full framework, one outer circle is drawn at x 0, and an inner
				// circle inset by 1 pixel is filled over it.
				g.DrawEllipse(penOuterUnchecked, 
					new Rectangle(0,yCircle,width,height));
			
				g.FillEllipse(brushOuterUnchecked, 
					new Rectangle(0,yCircle,width,height));
			
				g.FillEllipse(brushInnerUnchecked, 
					new Rectangle(1,yCircle+1,width-2,height-2));

			}
			else
			{ 
				
				// draw the outside circle and its inner rings

				g.DrawEllipse(penInnerChecked, 
					xCircle,yCircle,width,height);
			
				// Three concentric ellipses, each inset 1 pixel further and 2 pixels smaller, form
				// the outer, dark and inner rings.
				g.FillEllipse(brushInnerChecked, 
					xCircle,yCircle,width,height);
			
				g.DrawEllipse(penOuterUnchecked, 
					xCircle+1,yCircle+1,width-2,height-2);

				g.FillEllipse(brushOuterUnchecked, 
					xCircle+1,yCircle+1,width-2,height-2);

				g.DrawEllipse(penInnerUnchecked, 
					xCircle+2,yCircle+2,width-4,height-4);

				g.FillEllipse(brushInnerUnchecked, 
					xCircle+2,yCircle+2,width-4,height-4);

				// offsets of the shadow layer, depending on the zoom factor
				int xOffset =  4;
				int yOffset = 2;

				// The defaults are 4 and 2. At zoom factor 1 the y offset becomes 3 before both go
				// through `MultiAdjust`.
				if (BaseGlobals.ZoomFactor == 1) 
				{
					xOffset = 4;
					yOffset = 3;

				}

				xOffset = BaseGlobals.MultiAdjust(xOffset, true, true);
				yOffset = BaseGlobals.MultiAdjust(yOffset, true, true);

				// The shadow rings are drawn shifted up-left by the offsets, then the layer is
				// drawn back at (xOffset, yOffset), so they line up with the main circle. Anything
				// drawn at negative layer coordinates is clipped, so only the part of the main
				// bitmap right of xOffset and below yOffset is covered. The untouched transparent
				// layer pixels leave the main image showing.
				gShadow.DrawEllipse(penInnerInnerChecked, 
					xCircle-xOffset,yCircle-yOffset,width,height);

				gShadow.FillEllipse(brushInnerInnerChecked, 
					xCircle-xOffset,yCircle-yOffset,width,height);

				// draw the down portion of the shadow

				gShadow.DrawEllipse(penBack, 
					xCircle+1-xOffset,yCircle+1-yOffset,width-2,height-2);

				gShadow.FillEllipse(brushBack, 
					xCircle+1-xOffset,yCircle+1-yOffset,width-2,height-2);

				// draw the center

				gShadow.DrawEllipse(penInnerUnchecked, 
					xCircle+2-xOffset,yCircle+2-yOffset,width-4,height-4);

				gShadow.FillEllipse(brushInnerUnchecked, 
					xCircle+2-xOffset,yCircle+2-yOffset,width-4,height-4);

				// The layer's graphics is disposed before the layer is drawn. The layer bitmap
				// itself is disposed at the end.
				gShadow.Dispose();
				// blend the shadow 
				g.DrawImage(bmpLayer,xOffset,yOffset);

				// draw the upper portion of the shadow... flat line drawing to give the beveled effect

				if (BaseGlobals.ZoomFactor == 1) 
				{
					// These fixed-pixel lines are drawn only at zoom factor 1 and are not passed
					// through `MultiAdjust`.
					g.DrawLine(penInnerChecked, 
						9, 2, 
						10, 3);

					g.DrawLine(penOuterUnchecked, 
						8, 3, 
						9, 4);						

					g.DrawLine(penOuterUnchecked, 
						3, 10, 
						4, 11);						

					g.DrawLine(penInnerInnerChecked, 
						4, 12, 
						3, 11);						
				}




			}



			if (Checked)
			{
				// The check dot is 3x3 at (4, 5) before adjustment. It is drawn with the text
				// colour, so it greys when the control is disabled.
				xCircle = BaseGlobals.MultiAdjust(4,true,true);
				yCircle = BaseGlobals.MultiAdjust(5,true,true);
				width = BaseGlobals.MultiAdjust(3,true,true);
				height = BaseGlobals.MultiAdjust(3,true,true);

				g.DrawEllipse(penText, 
					xCircle,yCircle,width,height);

				g.FillEllipse(brushText,
					xCircle,yCircle,width,height);
			}

			// setup the labels color from the radiobutton state

			_label.Text = Text;
			// The label uses `ForeColor`, not the greyed `textColor`, so the caption colour does
			// not change when the control is disabled.
			_label.TextColor = ForeColor;
			_label.TextFont = Font;

			// draw the label to memory buffer

			_label.OnDraw(g, false);

			// blit out the memory buffer

			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, 
				GraphicsUnit.Pixel);

			// Every pen, brush, graphics and layer bitmap is created per paint and disposed here.
			// `_bitmap` is kept between paints.
			g.Dispose(); // Dispose of temporary graphics
			bmpLayer.Dispose();
			penInnerUnchecked.Dispose(); penOuterUnchecked.Dispose(); penInnerChecked.Dispose();
			penInnerInnerChecked.Dispose(); penText.Dispose(); penBack.Dispose();
			brushOuterUnchecked.Dispose(); brushInnerUnchecked.Dispose(); brushInnerChecked.Dispose();
			brushInnerInnerChecked.Dispose(); brushText.Dispose(); brushBack.Dispose();
		}

		/// <summary>
		/// Handlers receive the label's `UID` instead of the sender.
		/// </summary>
		public delegate void RadioButtonEvent(MouseEventArgs e, int uID);
		public event RadioButtonEvent LabelMouseDown;
		public event RadioButtonEvent LabelMouseUp;

		public delegate void RadioEventHandler(object sender, EventArgs e);
		public event RadioEventHandler CheckedChanged;

		Bitmap _bitmap = null;
		bool _checked = false;
		SSMBaseLabel _label;
	}
}
