/*
 * Shows a message in a small dialog with up to two buttons, whose text, visibility and placement
 * depend on Style, and reports the outcome through ButtonClicked. Wrapping runs twice with the
 * same word-by-word method. OnPaintBackground only counts lines and enlarges the bitmap when the
 * text would reach the buttons, and OnPaint then draws each centred line into that bitmap.
 * ResetButtons lays the buttons out again after construction, a style change, a resize or a larger
 * bitmap.
 */
using System;
using LorvoRa.Language;
using System.Windows.Forms;
using System.Drawing;

namespace LorvoRa
{
	public class MessageCtrl : BaseDlgBox
	{
		public delegate void OkCancelEvent (object sender, bool result);

		public event OkCancelEvent ButtonClicked;

		private int	_style;
		private string[]	_text;
		private SSMBaseLabel _label;
		private SSMBaseButton _yesBtn;
		private SSMBaseButton _noBtn;
		private bool _result;
		private Font _font;
		private bool _wrap;

		public MessageCtrl (string text, int style, bool wrap)
		{
			_style = style;
			_text = new string[1];
			_text[0] = text;
			_wrap = wrap;

			Width = 146;
			Height = 104;

			_font = BaseGlobals.MultiAdjust("Tahoma", 8, FontStyle.Bold, true, true);
			
			_yesBtn = new SSMBaseButton ();
			_yesBtn.Click += new EventHandler (YesNoBtnClick);
			_yesBtn.Font = _font;
			_yesBtn.BackColor = SystemColors.Control;
			
			_noBtn = new SSMBaseButton ();
			_noBtn.Click += new EventHandler (YesNoBtnClick);
			_noBtn.Font = _font;
			_noBtn.BackColor = SystemColors.Control;

			ResetButtons();

			_result = false;
			
			DlgBoxEventNotice += new DlgBoxEvent (this.MessageDlgEventNotice);
		}

		public int Style
		{
			get
				{ return _style; }
			
			set
			{
				// The comparison happens before clamping, so any value outside 0 to 7 is stored as
				// the nearest end, e.g. 9 becomes 7.
				if (value == _style)
					return;

				_style = value;
				
				if (_style > 7)
					_style = 7;
				
				if (_style < 0)
					_style = 0;
				
				ResetButtons();
				
				// Only the message area is repainted, since the buttons are child controls and
				// redraw themselves.
				Invalidate (new Rectangle (10,14,122,52));
			}
		}

		public bool Result
		{
			get
				{ return _result; }
		}
		
		public string[] Message
		{
			get
				{ return _text; }
			
			set
				{ _text = (string [])value; }
		}
		
		public bool Wrap
		{
			get
				{ return _wrap; }
			
			set
				{ _wrap = value; }
		}

		public void Activated ()
		{
			// Style 4 shows only the no button, labelled OK, so that is where focus goes.
			if (_style == 4)
			    _noBtn.Focus();

		    Cursor.Current = Cursors.Default;
		}

		private void MessageDlgEventNotice (object sender, BaseDlgBox.DlgBoxResult result)
		{
			switch (result)
			{
				// Closing the dialog counts as a negative answer and reports this control as the
				// sender.
				case BaseDlgBox.DlgBoxResult.Close:
					if (ButtonClicked != null)
						ButtonClicked (this, false);
					break;
				
				default:
					break;
			}
		}

		/// <summary>
		/// Matches the parent's size, then counts the wrapped lines without drawing them so the
		/// bitmap can be enlarged before OnPaint uses it.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (Width != Parent.Width)
				Width = Parent.Width;
			if (Height != Parent.Height)
				Height = Parent.Height;

			Graphics g = Graphics.FromImage (_bitmap);

			SizeF size = new SizeF(0, 0);
			// Used as the top margin of the text, not a horizontal offset: 24, or 12 for style 7.
			int xOffset = 24;
			int lineCount = 0;
			if (_style == 7) 
				xOffset = 12;
			string s = _text[0];

			size = g.MeasureString (s, _font);
			float oldWidth = size.Width;
			// While the remaining text is wider than the bitmap minus 14, words, each with its
			// trailing space, are moved onto st for as long as the joined text still fits.
			while (size.Width > _bitmap.Width - 14)
			{
				string st = "";
				size.Width = 0;
				while (size.Width < _bitmap.Width - 14)
				{
					int pos = s.IndexOf (" ") + 1;
					string mp = "";
					if (pos == 0)
						mp = s;
					else
						mp = s.Substring (0, pos);
					
					size = g.MeasureString ((st+mp).Trim(), _font);
					if (size.Width <= _bitmap.Width - 14)
					{
						st += mp;
						s = s.Substring (pos);
					}
					else
					{
						// If one measured piece is as wide as the whole original text, nothing can
						// be split off and the inner loop gives up.
						if (oldWidth == size.Width)
							break;
					}
				}
				
				size = g.MeasureString (st.Trim(), _font);

				size = g.MeasureString (s.Trim(), _font);
				// Each line break after the first character of a fitted segment adds a line, along
				// with the one line for the segment itself.
				while (st.IndexOf("\n") > 0)
				{
					lineCount ++;
					st = st.Substring (st.IndexOf("\n") + 1);
				}
				lineCount ++;

				// Stops wrapping when the rest is a single word that is too wide, or when no
				// progress was made.
				if ((size.Width > _bitmap.Width - 14 && s.IndexOf(" ") < 0) || oldWidth == size.Width)
					break;		// File too long to display - don't wrap
			}

			try
			{
				size = g.MeasureString (s.Trim(), _font);
			}
			catch
			{ 
				return;
			}

			s = s.Trim();
			while (s.IndexOf("\n") > 0)
			{
				lineCount ++;
				s = s.Substring (s.IndexOf("\n") + 1);
			}
			if (_style != 6 && _style != 7)
			{
				// Example: top 24 and 3 lines need 24+4×15 = 84; if that reaches the height above
				// the button band (26 plus a button height, when the yes button shows), the bitmap
				// grows to 84+45 = 129.
				if ((xOffset + ((lineCount + 1) * 15)) >= _bitmap.Height - (_yesBtn.Visible ? 26 + _yesBtn.Height : 0))
				{
					_bitmap = new Bitmap (_bitmap.Width, xOffset + ((lineCount + 1) * 15) + 45);
					Parent.Height = Height;
					ResetButtons();
				}
			}

			g.Dispose();
			base.OnPaintBackground(e);
		}

		/// <summary>
		/// Repeats the wrapping from OnPaintBackground and draws each fitted line as it goes, so
		/// both methods must stay the same or the line count and the drawn text will disagree.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage (_bitmap);
			
			Brush BlackBrush = new SolidBrush (Color.Black);
			
			SizeF size = new SizeF(0, 0);
			int xOffset = 24;
			int lineCount = 0;
			if (_style == 7) 
				xOffset = 12;
			string s = _text[0];

			size = g.MeasureString (s, _font);
			float oldWidth = size.Width;
			while (size.Width > _bitmap.Width - 14)
			{
				string st = "";
				size.Width = 0;
				while (size.Width < _bitmap.Width - 14)
				{
					int pos = s.IndexOf (" ") + 1;
					string mp = "";
					if (pos == 0)
						mp = s;
					else
						mp = s.Substring (0, pos);
					
					size = g.MeasureString ((st+mp).Trim(), _font);
					if (size.Width <= _bitmap.Width - 14)
					{
						st += mp;
						s = s.Substring (pos);
					}
					else
					{
						if (oldWidth == size.Width)
							break;
					}
				}
				
				size = g.MeasureString (st.Trim(), _font);
				int xPos = (_bitmap.Width - (int)size.Width)/2 + (int)BaseGlobals.ZoomFactor*4;
				g.DrawString (st.Trim(), _font, BlackBrush, xPos, BaseGlobals.MultiAdjust(xOffset+ (lineCount * 15), true, true));

				size = g.MeasureString (s.Trim(), _font);
				while (st.IndexOf("\n") > 0)
				{
					lineCount ++;
					st = st.Substring (st.IndexOf("\n") + 1);
				}
				lineCount ++;

				if ((size.Width > _bitmap.Width - 14 && s.IndexOf(" ") < 0) || oldWidth == size.Width)
					break;		// File too long to display - don't wrap
			}

			try
			{
				size = g.MeasureString (s.Trim(), _font);
			}
			catch
			{ 
				// If the remaining text cannot be measured, painting stops here without calling
				// the base OnPaint.
				return;
			}

			
			int xPos2 = (_bitmap.Width - (int)size.Width)/2 + (int)BaseGlobals.ZoomFactor*4;
			g.DrawString (s.Trim(), _font, BlackBrush, xPos2, BaseGlobals.MultiAdjust(xOffset+ (lineCount * 15), true, true));
			while (s.IndexOf("\n") > 0)
			{
				lineCount ++;
				s = s.Substring (s.IndexOf("\n") + 1);
			}

			g.Dispose();
			
			base.OnPaint (e);
		}

		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize (e);
			ResetButtons();
		}

		private void ResetButtons ()
		{
			// Setting Width and Height in the constructor fires OnResize before the buttons exist,
			// so this returns until both have been created.
			if (_yesBtn == null || _noBtn == null)
				return;
			
			int x = BaseGlobals.MultiAdjust(5, true, true);
			int y = Height - BaseGlobals.MultiAdjust(32, true, true);
			int width = BaseGlobals.MultiAdjust(34, true, true);
			int height = BaseGlobals.MultiAdjust(18, true, true);
			
			_yesBtn.Bounds = new Rectangle (x, y, width, height);
			_noBtn.Bounds = new Rectangle (x, y, width, height);
			// Half the width left after a 20 pixel margin caps how far each of the two buttons can
			// grow, e.g. width 146 gives 63 before scaling.
			int halfWidth = ((Width - 20)/2);
			
			switch (_style)
			{
				case 0:
					_yesBtn.Text = BaseStrings.STR("OK");
					_noBtn.Text = BaseStrings.STR("Cancel");
					_noBtn.Width = BaseGlobals.MultiAdjust(55, true, true);
					_yesBtn.Width = BaseGlobals.MultiAdjust(55, true, true);
					
					_yesBtn.MaxWidth = BaseGlobals.MultiAdjust (halfWidth, true, true);
					_yesBtn.GrowDirection = SSMBaseButton.Grow.left;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust (halfWidth, true, true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					
					break;
					
				case 1:
					_yesBtn.Text = BaseStrings.STR("OK");
					_noBtn.Visible = false;
					
					_yesBtn.MaxWidth = BaseGlobals.MultiAdjust (halfWidth, true, true);
					_yesBtn.GrowDirection = SSMBaseButton.Grow.left;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust (halfWidth, true, true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;
				case 2:
					_yesBtn.Visible = false;
					_noBtn.Visible = false;
					break;
				case 3:
					_yesBtn.Text = BaseStrings.STR("Yes");
					_noBtn.Text = BaseStrings.STR("No");

					_yesBtn.Visible = true;
					_noBtn.Visible = true;
					_yesBtn.MaxWidth = BaseGlobals.MultiAdjust (halfWidth, true, true);
					_yesBtn.GrowDirection = SSMBaseButton.Grow.left;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust (halfWidth, true, true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;

				case 4:
					// Style 4 and style 7 use only the no button, so a single button click always
					// reports false.
					_noBtn.Text = BaseStrings.STR("OK");
					_yesBtn.Visible = false;
					_noBtn.Visible = true;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust (Width-10, true, true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;
				case 5:
					_yesBtn.Text = BaseStrings.STR("Retry");
					_noBtn.Text = BaseStrings.STR("Cancel");
					_noBtn.Width = BaseGlobals.MultiAdjust(55, true, true);
					_yesBtn.Width = BaseGlobals.MultiAdjust(55, true, true);
					
					_yesBtn.Visible = true;
					_noBtn.Visible = true;
					_yesBtn.MaxWidth = BaseGlobals.MultiAdjust (halfWidth, true, true);
					_yesBtn.GrowDirection = SSMBaseButton.Grow.left;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust (halfWidth, true, true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;
				case 6:
					_yesBtn.Visible = false;
					_noBtn.Visible = false;
					break;
				case 7:
					_noBtn.Text = BaseStrings.STR("Cancel");
					_noBtn.Width = BaseGlobals.MultiAdjust(55, true, true);
					_yesBtn.Visible = false;
					
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust (Width-10, true, true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;
				default:
					break;
			}
			
			// A single button is centred; a pair sits on either side of the centre with a scaled 5
			// pixel gap on each side.
			if (_style == 4 || _style == 7)
			{
				_noBtn.Left = Width/2 - _noBtn.Width/2;
			}
			else
			{
				_yesBtn.Left = Width/2 - _yesBtn.Width - BaseGlobals.MultiAdjust(5, true, true);
				_noBtn.Left = Width/2 + BaseGlobals.MultiAdjust(5, true, true);
			}

			// Hidden buttons are removed from the control collection rather than only hidden.
			if (_noBtn.Visible == false)
				Controls.Remove (_noBtn);
			else
				Controls.Add (_noBtn);

			if (_yesBtn.Visible == false)
				Controls.Remove (_yesBtn);
			else
				Controls.Add (_yesBtn);

		}

		private void YesNoBtnClick (object sender, EventArgs e)
		{
			// Only the yes button gives true, and the sender passed on is the button itself, not
			// this control.
			if (sender == _yesBtn)
				_result = true;
			else
				_result = false;
			
			if (ButtonClicked != null)
				ButtonClicked(sender, _result);
		}

	}
}
