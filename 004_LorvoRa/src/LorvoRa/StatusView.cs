using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// Summary description for StatusView.
	/// </summary>
	public class StatusView : Control
	{
		public enum ClickType 
		{
			undefined,
			header,
			scrollLeft,
			scrollRight,
			drag,
			row
		}

		/// <summary>
		/// A small starting buffer; setting MessageFont sets Height, which resizes it.
		/// </summary>
		public StatusView()
		{
			_bitmap = new Bitmap(10, 10);
			MessageFont = new Font("Tahoma", 8, FontStyle.Bold);
		}

		public StatusView(string message)
		{
			_bitmap = new Bitmap(10, 10);
			MessageFont = new Font("Tahoma", 8, FontStyle.Bold);
			_message = message;
		}

		public int Width
		{
			get{return base.Width;}
			set
			{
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
				Width = value.Width;
				Height = value.Height; 
				Location = new Point (value.X, value.Y); 
			}
		}

		/// <summary>
		/// The font is replaced only on first set or when the size differs, so a same-size font
		/// with another face or style is ignored. Height is the measured height plus 4.5,
		/// truncated; a measured 13.0 gives 17. Passing null once a font is set throws.
		/// </summary>
		public Font MessageFont
		{
			get{return _messageFont;}

			set
			{
				// if null, then set the font
				if ((_messageFont == null)   || (_messageFont.Size != value.Size))
				{
					_messageFont = value;
				
					Graphics temp = this.CreateGraphics();

					// set the bounds based on zoom
					this.Height = (int)(temp.MeasureString("Wljpqgfy", _messageFont).Height + 4.5f);
				}
			}
		}
		
		/// <summary>
		/// Never returns null: a null message becomes a single space.
		/// </summary>
		public string Message
		{
			get 
			{
				if (_message == null)
				{
					_message = " ";
				}

				return _message;
			}
			set 
			{
				if (_message == null)
				{
					_message = " ";
				}
				
				// if message has been set again, update the message
				// only refresh when different

				if (_message != value)
				{
					_message = value;
					Refresh();
				}
			}
		}

		public ArrayList Messages
		{
			get
			{
				if (_messages == null)
				{
					_messages = new ArrayList();
				}

				return _messages;
			}
			set 
			{ 
				_messages = value;
			}
		}
		
		/// <summary>
		/// An index past the last message is ignored. A negative index is stored but leaves the
		/// message unchanged. With 3 messages, 3 is ignored and 2 shows the third.
		/// </summary>
		public int StatusIndex
		{
			get{return _statusIndex;}
			set
			{
				// lets make sure we have messages in the first place 
				if (value > (Messages.Count - 1)) return;

				// we dont have to refresh if the index has not changed

				if (_statusIndex != value)
				{
					_statusIndex = value;
					
					if (_statusIndex >= 0) 
					{
						// Items in Messages must be strings for this cast.
						_message = (string)(Messages[_statusIndex]);
						Refresh();
					}
				}
			} 
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			// Create temporary graphics from primary bitmap			
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs primaryBufferArgs = new PaintEventArgs(g, e.ClipRectangle);

			// Set primary background color		
			Color backColor = SystemColors.Window;

			// Check if disabled

			Pen penBorder = new Pen(SystemColors.ControlText);
			Pen penShadow =  new Pen(SystemColors.ControlDark);
			Brush brushBlack = new SolidBrush(SystemColors.ControlText);


			if (Enabled == false) 
			{
				backColor = SystemColors.Control;
				penBorder = new Pen(SystemColors.ControlDarkDark);
				penShadow = new Pen (SystemColors.ControlDark);
				brushBlack = new SolidBrush (SystemColors.ControlDarkDark);
			}
			// Clear the back

			g.Clear(backColor);

			// Draw a border

			g.DrawRectangle(penBorder , new Rectangle(0, 0, Width - 1, Height - 1));
			// A second rectangle 1 px inside the border gives the shadow line.
			g.DrawRectangle(penShadow, new Rectangle(1, 1, Width - 3, Height - 3));





			// Draw some text

			g.DrawString(Message, _messageFont, brushBlack, 3, 2);
			
			// Blit the buffer to the screen
			
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, 
				GraphicsUnit.Pixel);
			
			g.Dispose(); // Dispose of temporary graphics



		}

		private Bitmap _bitmap = null;
		private Font _messageFont = null;
		private string _message = null;
		private ArrayList _messages = null;
		private int _statusIndex = 0; // used my multi-mesage status views

	}
}
