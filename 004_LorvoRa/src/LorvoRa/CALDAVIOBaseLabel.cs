/*
 * Lays out and paints a text label on a Graphics that the caller supplies. OnDraw paints it, and
 * GetDrawRect runs the same layout to report the area the text covers. Both read the shared fields
 * (text, font, alignment, box, wrap and dot settings), and both write _usedRefPt and may change
 * _addDots, which UsedRefPt and Expandable later report. Text goes one of three ways: it is drawn
 * at a point when the box has no width, clipped to one line with a trailing "...", or split into
 * word-wrapped lines stacked by vertical alignment. Alignment must be set through TextAlign so the
 * StringFormat used for drawing follows it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace LorvoRa
{
	public class SSMBaseLabel : Control
	{
		/// <summary>
		/// Every name after the first nine is an alias that shares its value with a base member.
		/// Switches and == tests therefore treat, for example, Center and CenterCenter or Left and
		/// CenterLeft as the same alignment.
		/// </summary>
		public enum Alignment
		{
			TopLeft,		//= 0
			TopCenter,		//= 1
			TopRight,		//= 2
			CenterLeft,		//= 3
			CenterRight,	//= 4
			CenterCenter,	//= 5
			BottomLeft,		//= 6
			BottomCenter,	//= 7
			BottomRight,	//= 8
			//	other spellings callers use for the same alignments
			MiddleCenter = CenterCenter, CENTER_CENTER = CenterCenter, Center = CenterCenter, CENTER = CenterCenter,
			center = CenterCenter, AlignCenter = CenterCenter, CENTERED = CenterCenter, centered = CenterCenter, MidCenter = CenterCenter,
			MiddleLeft = CenterLeft, CENTER_LEFT = CenterLeft, LEFT_CENTERED = CenterLeft, Left = CenterLeft,
			MiddleRight = CenterRight, CENTER_RIGHT = CenterRight, Right = CenterRight,
			uppercenter = TopCenter, UpperCenter = TopCenter, upperleft = TopLeft, UpperLeft = TopLeft, uppercenterleft = TopLeft,
			lowercenter = BottomCenter, bottom_center = BottomCenter, lowerleft = TopLeft,
		}

		/// <summary>
		/// Each constructor creates its own bold 8-point Tahoma font. Rect, location or wrap that a
		/// constructor does not take stay at their defaults (empty rectangle, origin, false). With
		/// an empty rectangle, single-line text is drawn at _location because _rect.Width is 0.
		/// </summary>
		public SSMBaseLabel()
		{
			//	Text alignment is set to the base by default
			_font = new Font("Tahoma", 8.0F, FontStyle.Bold);
		}

		public SSMBaseLabel(Rectangle rect)
		{
			//	Text alignment is set to the base by default
			_rect = rect;
			_font = new Font("Tahoma", 8.0F, FontStyle.Bold);
		}

		/// <summary>
		/// With wrap on, text that contains a space and measures wider than rect is split over
		/// several lines when it is drawn.
		/// </summary>
		public SSMBaseLabel(Rectangle rect, bool wrap)
		{
			//	Text alignment is set to the base by default
			_wrap = wrap;
			_rect = rect;

			//	Default font
			_font = new Font("Tahoma", 8.0F, FontStyle.Bold);
		}

		public SSMBaseLabel(Point location)
		{
			//	Text alignment is set to the base by default
			_location = location;
			_font = new Font("Tahoma", 8.0F, FontStyle.Bold);
		}

		#region Variables

		/// <summary>
		/// The layout box for the text. A width of 0 makes OnDraw and GetDrawRect place single-line
		/// text at _location instead.
		/// </summary>
		private Rectangle _rect;
		private Alignment _alignment;
		private Font _font;
		private Point _location;

		private Color _backColor;
		private bool _backColorSet = false;

		private string _text = "";
		private Color _color = Color.Black;
		/// <summary>
		/// The horizontal and vertical alignment actually passed to DrawString. Only the TextAlign
		/// setter keeps it in step with _alignment. Its default Near/Near matches the default
		/// TopLeft.
		/// </summary>
		private StringFormat _strFormat = new StringFormat();
		private bool _wrap;

		private bool _showRect;
		private Color _rectColor = Color.Black;

		/// <summary>
		/// When false, truncation still shortens the text but appends nothing.
		/// </summary>
		private bool _showDots = true;

		/// <summary>
		/// Only the first four names get distinct values (0 to 3); the rest alias them. Only
		/// TextBox and ComboBox change the layout.
		/// </summary>
		public enum LabelFor 
		{
			General, TextBox, IncDecBox, ComboBox,
			//	other spellings callers use
			NONE = General, checkBox1 = General, textBox1 = TextBox, TEXTBOX = TextBox, textDisplayControl1 = TextBox,
			INPUT_BOX = IncDecBox, comboBox1 = ComboBox
		}

		private LabelFor _lblFor = LabelFor.General;

		/// <summary>
		/// Records the useRefPt argument of the most recent OnDraw or GetDrawRect call.
		/// </summary>
		private bool _usedRefPt = false;
		/// <summary>
		/// Set by the truncation loops when characters were removed, and forced on when a wrapped
		/// line is cut off because the next one would not fit.
		/// </summary>
		private bool _addDots = false;

		private int _uID;
		private int _xAdjust = 0;
		private int _yAdjust = 0;
		#endregion

		#region Properties

		/// <summary>
		/// Hides Control.BackColor, so a reference typed as Control reaches the base property
		/// instead. Setting this one marks _backColorSet, and that flag alone makes OnDraw fill the
		/// background. Reading it before any set returns the default Color.
		/// </summary>
		public Color BackColor
		{
			get
			{	
				return _backColor;
			}
			set
			{
				_backColor = value;
				_backColorSet = true;
			}
		}

		/// <summary>
		/// Reports _addDots, which only OnDraw and GetDrawRect write. It describes the most recent
		/// layout pass.
		/// </summary>
		public bool Expandable
		{
			get{return _addDots;}
		}

		/// <summary>
		/// Picks the vertical nudge OnDraw and GetDrawRect apply when the line alignment is
		/// centred. TextBox and ComboBox labels move up by a few pixels depending on zoom; General
		/// and IncDecBox labels do not move.
		/// </summary>
		public LabelFor LabelForOjbect
		{
			set
			{
				_lblFor = value;
			}

			get
			{
				return _lblFor;
			}
		}

		public Font TextFont
		{
			get{return _font;}
			set{_font = value;}
		}
 
		public Color TextColor
		{
			get{return _color;}
			set{_color = value;}
		}

		/// <summary>
		/// Hides Control.Text, so a reference typed as Control reads the base property and not the
		/// _text that OnDraw paints.
		/// </summary>
		public string Text
		{
			get{return _text;}
			set{_text = value;}
		}

		/// <summary>
		/// Maps the alignment to a StringFormat pair. Left, centre and right become Near, Center
		/// and Far for Alignment; top, centre and bottom become the same for LineAlignment. Aliases
		/// share a base member's value, so these nine cases cover them.
		/// </summary>
		public Alignment TextAlign
		{
			get{return _alignment;}
			set
			{
				_alignment = value;

				switch(_alignment)
				{
					case (Alignment.TopLeft):
					{
						_strFormat.Alignment = StringAlignment.Near;
						_strFormat.LineAlignment = StringAlignment.Near;
						break;
					}
					case (Alignment.TopCenter):
					{
						_strFormat.Alignment = StringAlignment.Center;
						_strFormat.LineAlignment = StringAlignment.Near;
						break;
					}
					case (Alignment.TopRight):
					{
						_strFormat.Alignment = StringAlignment.Far;
						_strFormat.LineAlignment = StringAlignment.Near;
						break;
					}
					case (Alignment.CenterLeft):
					{
						_strFormat.Alignment = StringAlignment.Near;
						_strFormat.LineAlignment = StringAlignment.Center;
						break;
					}
					case (Alignment.CenterCenter):
					{
						_strFormat.Alignment = StringAlignment.Center;
						_strFormat.LineAlignment = StringAlignment.Center;
						break;
					}
					case (Alignment.CenterRight):
					{
						_strFormat.Alignment = StringAlignment.Far;
						_strFormat.LineAlignment = StringAlignment.Center;
						break;
					}
					case (Alignment.BottomLeft):
					{
						_strFormat.Alignment = StringAlignment.Near;
						_strFormat.LineAlignment = StringAlignment.Far;
						break;
					}
					case (Alignment.BottomCenter):
					{
						_strFormat.Alignment = StringAlignment.Center;
						_strFormat.LineAlignment = StringAlignment.Far;
						break;
					}
					case (Alignment.BottomRight):
					{
						_strFormat.Alignment = StringAlignment.Far;
						_strFormat.LineAlignment = StringAlignment.Far;
						break;
					}
				}
			}
		}

		#region Location

		/// <summary>
		/// Used as the drawing point only when _rect.Width is 0. It hides Control.Location, and
		/// setting it only stores the point.
		/// </summary>
		public Point Location
		{
			set{_location = value;}
			get{return _location;}
		}

		public Rectangle TextRect
		{
			set{_rect = value;}
			get{return _rect;}
		}

		public bool TextWrap
		{
			set{_wrap = value;}
			get{return _wrap;}
		}

		#endregion

		public bool ShowRect
		{
			set{_showRect = value;}
			get{return _showRect;}
		}

		public Color RectColor
		{
			set{_rectColor = value;}
			get{return _rectColor;}
		}

		public bool ShowDots
		{
			set{_showDots = value;}
			get{return _showDots;}
		}

		public int UID
		{
			get
			{
				return _uID;
			}
			set
			{
				_uID = value;
			}
		}

		public bool UsedRefPt
		{
			get
			{
				return _usedRefPt;
			}
		}

		#region XYWidth

		/// <summary>
		/// Reads and writes only _rect's width, so setting it to 0 sends single-line text to
		/// _location. It also hides Control.Width.
		/// </summary>
		public int Width
		{
			get{return _rect.Width;}
			set{_rect.Width = value;}
		}

		public int XAdjust
		{
			get{return _xAdjust;}
			set{_xAdjust = value;}
		}

		public int YAdjust
		{
			get{return _yAdjust;}
			set{_yAdjust = value;}
		}

		#endregion

		#endregion

		/// <summary>
		/// Paints, in order, the optional background fill and outline on the possibly nudged box,
		/// then the text by one path: wrapped lines, a point when _rect.Width is 0, or one clipped
		/// line. useRefPt is stored and passed unchanged to every BaseGlobals call. Empty text
		/// returns after the fill and outline, so the background still shows.
		/// </summary>
		public void OnDraw(Graphics g, bool useRefPt = false)
		{
			// Rectangle is a struct, so the nudges and insets below change only this local copy
			// and never _rect.
			Rectangle drwRect = _rect;
			// Saved because the wrap path may switch _alignment to a top variant; both exits from
			// that path put it back.
			Alignment savedAlignment = _alignment;
			_usedRefPt = useRefPt;

			// Centred TextBox labels move up 2 pixels at zoom 2 or 3.
			if (_lblFor == LabelFor.TextBox && _strFormat.LineAlignment == StringAlignment.Center)
			{
				if (BaseGlobals.ZoomFactor == 2)
					drwRect = new Rectangle(drwRect.Left, drwRect.Top - 2, drwRect.Width, drwRect.Height);
				else if (BaseGlobals.ZoomFactor == 3)
					drwRect = new Rectangle(drwRect.Left, drwRect.Top - 2, drwRect.Width, drwRect.Height);
			}
			else if (_lblFor == LabelFor.ComboBox && _strFormat.LineAlignment == StringAlignment.Center)
			{	
				// ComboBox labels move up 2 outside the full framework, then 2 more at zoom 2 or 3
				// more at zoom 3. A ComboBox at zoom 3 outside the full framework therefore starts
				// 5 pixels higher.
				if (!BaseGlobals.FullFramework)
				{
					//	This is not a real fix, but rather a hack to introduce a fix for the ui scaling... The
					//	effect needs to be studied more closely for a final implementation.
					drwRect = new Rectangle(drwRect.Left, drwRect.Top - 2, drwRect.Width, drwRect.Height);

				}

				if (BaseGlobals.ZoomFactor == 2)
					drwRect = new Rectangle(drwRect.Left, drwRect.Top - 2, drwRect.Width, drwRect.Height);
				else if (BaseGlobals.ZoomFactor == 3)
					drwRect = new Rectangle(drwRect.Left, drwRect.Top - 3, drwRect.Width, drwRect.Height);
			}

			if (_backColorSet)
			{
				BaseGlobals.FillRectangle(g, _backColor, drwRect, useRefPt);
			}

			if (_showRect)
				BaseGlobals.DrawRectangle(g, _rectColor, drwRect, useRefPt);

			if (_text == "")
				return;

			// Because && binds tighter than ||, the test below reads: (a space after the first
			// character and wrap on and too wide) or any newline. A newline therefore forces the
			// wrapped path even when TextWrap is false.
			SizeF strSize = g.MeasureString(_text, _font);

			//if the string contains a space and it's too wide to fit in the rect, OR there are newlines
			if
				( 
					_text.IndexOf(' ') > 0 
						&& 
					_wrap == true 
						&& 
					strSize.Width > drwRect.Width || _text.IndexOf('\n') >= 0
				)
			{
				// Each outer pass builds one line by appending words while the measured line still
				// fits; a newline ends the line and is dropped. For example, "ab\ncd" in a wide
				// box gives "ab\n", trimmed to "ab", then "cd" as the second line.
				string temp = _text.Trim();
				int y = 0;

				ArrayList strGrp = new ArrayList();
				// Holds each line's X from GetLocation and a base Y of drwRect.Y. The drawing loop
				// adds the per-line offset to that Y.
				ArrayList pntGrp = new ArrayList();

				while(temp.Length > 0)
				{
					string testString = "";

					int spcPos = temp.IndexOf(' ');
					int nlnPos = temp.IndexOf('\n');
					// The length before this pass. If trimming afterwards leaves it unchanged, no
					// word fitted, and that triggers the clipped final line below.
					int tempLength = temp.Length;
					// The first word runs up to the first space (when it is not at index 0), or up
					// to and including a newline that comes before it; with neither, it is the
					// whole remainder.
					string nextWord = temp;

					if (spcPos > 0)
						nextWord = temp.Substring(0, spcPos);

					if (nlnPos >= 0 && (spcPos < 0 || nlnPos < spcPos))
						nextWord = temp.Substring(0, nlnPos + 1);

					while (temp.Length > 0)
					{
						SizeF testSize;
						// Stops before a word that would overflow. A first word that is itself too
						// wide leaves testString empty.
						testSize = g.MeasureString(testString + nextWord, _font);
					
						if (testSize.Width > drwRect.Width)
							break;

						testString += nextWord;
						
						spcPos = temp.IndexOf(' ');
						nlnPos = temp.IndexOf('\n');

						// Moves temp past whichever delimiter comes first, the newline or the
						// space.
						if (nlnPos >= 0 && (spcPos < 0 || nlnPos < spcPos))
							temp = temp.Substring(nlnPos + 1);
						else if (spcPos > 0)
							temp = temp.Substring(spcPos + 1);
						else
							temp = "";

						spcPos = temp.IndexOf(' ');
						nlnPos = temp.IndexOf('\n');

						// Later words carry a leading space so they join the line with one
						// separator.
						if (nlnPos >= 0 && (spcPos < 0 || nlnPos < spcPos))
							nextWord = " " + temp.Substring(0, nlnPos + 1);
						else if (spcPos > 0)
							nextWord = " " + temp.Substring(0,spcPos);
						else
							nextWord = " " + temp;
							
						if (testString.EndsWith("\n"))
						{
							testString = testString.TrimEnd(new char[]{'\n'});
							break;
						}
					}

					Point strPnt = GetLocation(g.MeasureString(testString, _font));

					// An empty line, produced when the first word is too wide, is not stored.
					if (testString.Length > 0)
					{
						strGrp.Add(testString);
						pntGrp.Add(new Point(strPnt.X, drwRect.Y));
					}

					temp = temp.Trim();

					// No progress was made this pass, so the rest of the text becomes one last
					// line. It is cut one character at a time until it plus the dots fits or is
					// empty, and the outer loop ends.
					if (tempLength == temp.Length)
					{
						string dots = "";
						_addDots = false;

						if (_showDots)
							dots = "...";

						while (true)
						{
							SizeF tempSize = g.MeasureString(temp + dots, _font);

							if (tempSize.Width <= drwRect.Width || temp.Length == 0)
								break;

							temp = temp.Substring(0, temp.Length - 1);
							_addDots = true;
						}

						if (_addDots)
							temp += dots;

						strPnt = GetLocation(g.MeasureString(temp, _font));

						strGrp.Add(temp);
						pntGrp.Add(new Point(strPnt.X, drwRect.Y));

						break;
					}
				}

				// The line height is the height of the original text's first character, truncated
				// to an int, and it is used for every line.
				strSize = g.MeasureString(_text.Substring(0, 1), _font);
				y = (int)strSize.Height;

				// When the lines overflow the box, centre and bottom alignments fall back to their
				// top variants so stacking starts at the top edge. Only _alignment changes, not
				// _strFormat.
				if (strGrp.Count * y > drwRect.Height)
				{
					if (_alignment == Alignment.CenterLeft || _alignment == Alignment.BottomLeft)
						_alignment = Alignment.TopLeft;
					else if (_alignment == Alignment.CenterCenter || _alignment == Alignment.BottomCenter)
						_alignment = Alignment.TopCenter;
					else if (_alignment == Alignment.CenterRight || _alignment == Alignment.BottomRight)
						_alignment = Alignment.TopRight;
				}

				// Top stacks lines from drwRect.Y, and bottom ends the last line at
				// drwRect.Bottom. Centre starts at Height/2 - (count*y)/2; for example, Height 40,
				// y 12 and two lines give offsets 8 and 20.
				for(int i = 0; i < strGrp.Count; i++)
				{
					int tempY = ((Point)pntGrp[i]).Y;

					if (_alignment == Alignment.TopLeft || _alignment == Alignment.TopCenter || _alignment == Alignment.TopRight)
						tempY += y*i;
					else if (_alignment == Alignment.CenterLeft || _alignment == Alignment.CenterCenter || _alignment == Alignment.CenterRight)
					{
						tempY += drwRect.Height/2 - (strGrp.Count*y)/2;
						tempY += y*i;
					}
					else if (_alignment == Alignment.BottomLeft || _alignment == Alignment.BottomCenter || _alignment == Alignment.BottomRight)
					{
						tempY = drwRect.Bottom - (strGrp.Count*y);
						tempY += y*i;
					}

					string line = (string)strGrp[i];

					string dots = "";

					if (_showDots)
						dots = "...";

					//	If the next string will be drawn outside the area then end this one with '...'
					if (tempY + (y * 2) > drwRect.Bottom && i + 1 < strGrp.Count)
					{
						// The flag is forced on before the loop, so this cut-off line always gets
						// the dots when ShowDots is on. The test above fires when the following
						// line would pass the box bottom. Later lines are then not painted.
						_addDots = true;

						while (true)
						{
							SizeF tempSize = g.MeasureString(line + dots, _font);

							if (tempSize.Width <= drwRect.Width || line.Length == 0)
								break;

							line = line.Substring(0, line.Length - 1);
							_addDots = true;
						}

						if (_addDots)
							line += dots;

						_alignment = savedAlignment;
						// Lines span _rect's own X and width, so horizontal placement comes from
						// _strFormat. Only the vertical position uses the nudged box, and the
						// height is the measured height rounded to nearest.
						BaseGlobals.DrawString(g, line, _font, _color, new Rectangle(_rect.X, tempY, _rect.Width, (int)(g.MeasureString(line, _font).Height + 0.5)), _strFormat, useRefPt);

						return;
					}					

					strSize = g.MeasureString(line, _font);

					BaseGlobals.DrawString(g, line, _font, _color, new Rectangle(_rect.X, tempY, _rect.Width, (int)(strSize.Height + 0.5)), _strFormat, useRefPt);
				}
				_alignment = savedAlignment;
				
				return;
			}

			// With no box width the text is drawn at _location and never clipped. Outside the full
			// framework, left-aligned text shifts 3 pixels right.
			if (_rect.Width == 0)
			{
				int x = _location.X;
				int y = _location.Y;

				if (!BaseGlobals.FullFramework && _strFormat.Alignment == StringAlignment.Near)
				{
					x = x + 3;
				}

				BaseGlobals.DrawString(g, _text, _font, _color, x, y, _strFormat, useRefPt);
				return;
			}
			else
			{
				// Outside the full framework the box is inset on the left by 3 for left-aligned
				// text and by 1 for centred text. The width shrinks by the same amount, so the
				// right edge stays put.
				if (!BaseGlobals.FullFramework && _strFormat.Alignment == StringAlignment.Near)
				{
					drwRect.X = drwRect.X + 3;
					drwRect.Width = drwRect.Width - 3;
				}
				else if (!BaseGlobals.FullFramework && _strFormat.Alignment == StringAlignment.Center)
				{
					drwRect.X = drwRect.X + 1;
					drwRect.Width = drwRect.Width - 1;
				}
			}

			string tempStr = _text;
			SizeF tempSize2 = g.MeasureString(tempStr, _font);

			// Drops the last character until the text plus the dots fits or nothing is left. The
			// dots are added only if at least one character was removed.
			if (tempSize2.Width > drwRect.Width)
			{
				_addDots = false;
				string tempStr2 = "";

				if (_showDots)
					tempStr2 = "...";

				while (true)
				{
					SizeF tempSize = g.MeasureString(tempStr + tempStr2, _font);

					if (tempSize.Width <= drwRect.Width || tempStr.Length == 0)
						break;

					tempStr = tempStr.Substring(0, tempStr.Length - 1);
					_addDots = true;
				}

				if (_addDots)
					tempStr += tempStr2;
			}

			BaseGlobals.DrawString(g, tempStr, _font, _color, drwRect, _strFormat, useRefPt);
		}

		/// <summary>
		/// Runs OnDraw's layout without painting and returns the area the text occupies, passed
		/// through BaseGlobals.MultiAdjust with useRefPt. Background and outline are not included.
		/// The two methods must stay step-for-step alike, or the reported area will differ from
		/// what is painted.
		/// </summary>
		public Rectangle GetDrawRect(Graphics g, bool useRefPt)
		{
			Rectangle drwRect = _rect;
			Alignment savedAlignment = _alignment;
			_usedRefPt = useRefPt;

			//	Used to figure out the exact area used by the label
			int newX = -1;
			// A value of -1 in any of these means unset. The wrap path returns the off-box
			// Rectangle(-1, -1, 1, 1) if any is still unset at the end.
			int newY = -1;
			int newWidth = -1;
			int newHeight = -1;

			if (_lblFor == LabelFor.TextBox && _strFormat.LineAlignment == StringAlignment.Center)
			{
				if (BaseGlobals.ZoomFactor == 2)
					drwRect = new Rectangle(drwRect.Left, drwRect.Top - 2, drwRect.Width, drwRect.Height);
				else if (BaseGlobals.ZoomFactor == 3)
					drwRect = new Rectangle(drwRect.Left, drwRect.Top - 2, drwRect.Width, drwRect.Height);
			}
			else if (_lblFor == LabelFor.ComboBox && _strFormat.LineAlignment == StringAlignment.Center)
			{
				if (!BaseGlobals.FullFramework)
				{
					//	This is not a real fix, but rather a hack to introduce a fix for the ui scaling... The
					//	effect needs to be studied more closely for a final implementation.
					drwRect = new Rectangle(drwRect.Left, drwRect.Top - 2, drwRect.Width, drwRect.Height);
				}

				if (BaseGlobals.ZoomFactor == 2)
					drwRect = new Rectangle(drwRect.Left, drwRect.Top - 2, drwRect.Width, drwRect.Height);
				else if (BaseGlobals.ZoomFactor == 3)
					drwRect = new Rectangle(drwRect.Left, drwRect.Top - 3, drwRect.Width, drwRect.Height);
			}

			//	If there is no text, just return the current drawing rectangle
			if (_text == "")
				return drwRect;

			SizeF strSize = g.MeasureString(_text, _font);

			//if the string contains a space and it's too wide to fit in the rect, OR there are newlines
			if
				( 
				_text.IndexOf(' ') > 0 
				&& 
				_wrap == true 
				&& 
				strSize.Width > drwRect.Width || _text.IndexOf('\n') >= 0
				)
			{
				// Line breaking repeats OnDraw's. The difference is that each stored line also
				// widens newWidth to the widest line, rounded to nearest.
				string temp = _text.Trim();
				int y = 0;

				ArrayList strGrp = new ArrayList();
				ArrayList pntGrp = new ArrayList();

				while(temp.Length > 0)
				{
					string testString = "";

					int spcPos = temp.IndexOf(' ');
					int nlnPos = temp.IndexOf('\n');
					int tempLength = temp.Length;
					string nextWord = temp;

					if (spcPos > 0)
						nextWord = temp.Substring(0, spcPos);

					if (nlnPos >= 0 && (spcPos < 0 || nlnPos < spcPos))
						nextWord = temp.Substring(0, nlnPos + 1);

					while (temp.Length > 0)
					{
						SizeF testSize;
						testSize = g.MeasureString(testString + nextWord, _font);
					
						if (testSize.Width > drwRect.Width)
							break;

						testString += nextWord;
						
						spcPos = temp.IndexOf(' ');
						nlnPos = temp.IndexOf('\n');

						if (nlnPos >= 0 && (spcPos < 0 || nlnPos < spcPos))
							temp = temp.Substring(nlnPos + 1);
						else if (spcPos > 0)
							temp = temp.Substring(spcPos + 1);
						else
							temp = "";

						spcPos = temp.IndexOf(' ');
						nlnPos = temp.IndexOf('\n');

						if (nlnPos >= 0 && (spcPos < 0 || nlnPos < spcPos))
							nextWord = " " + temp.Substring(0, nlnPos + 1);
						else if (spcPos > 0)
							nextWord = " " + temp.Substring(0,spcPos);
						else
							nextWord = " " + temp;
							
						if (testString.EndsWith("\n"))
						{
							testString = testString.TrimEnd(new char[]{'\n'});
							break;
						}
					}

					SizeF tempSSize = g.MeasureString(testString, _font);
					Point strPnt = GetLocation(tempSSize);

					if (testString.Length > 0)
					{
						//	We have to add '0.5' so everything rounds up from '0.5' and so the drawn area will encompass the entire string so 
						//	clearing will be done right and no parts of the string will show after it is changed
						if (newWidth < tempSSize.Width)
							newWidth = (int)(tempSSize.Width + 0.5);

						strGrp.Add(testString);
						pntGrp.Add(new Point(strPnt.X, drwRect.Y));
					}

					temp = temp.Trim();

					if (tempLength == temp.Length)
					{
						string dots = "";
						_addDots = false;

						if (_showDots)
							dots = "...";

						while (true)
						{
							SizeF tempSize = g.MeasureString(temp + dots, _font);

							if (tempSize.Width <= drwRect.Width || temp.Length == 0)
								break;

							temp = temp.Substring(0, temp.Length - 1);
							_addDots = true;
						}

						if (_addDots)
							temp += dots;

						strPnt = GetLocation(g.MeasureString(temp, _font));

						strGrp.Add(temp);
						pntGrp.Add(new Point(strPnt.X, drwRect.Y));

						break;
					}
				}

				strSize = g.MeasureString(_text.Substring(0, 1), _font);
				y = (int)strSize.Height;

				if (strGrp.Count * y > drwRect.Height)
				{
					if (_alignment == Alignment.CenterLeft || _alignment == Alignment.BottomLeft)
						_alignment = Alignment.TopLeft;
					else if (_alignment == Alignment.CenterCenter || _alignment == Alignment.BottomCenter)
						_alignment = Alignment.TopCenter;
					else if (_alignment == Alignment.CenterRight || _alignment == Alignment.BottomRight)
						_alignment = Alignment.TopRight;
				}

				// Instead of drawing, each line grows a bounding box. newWidth tracks the widest
				// line, newX places that width by alignment from _rect.X, and newY and newHeight
				// run from the first line's top to the latest line's bottom.
				for(int i = 0; i < strGrp.Count; i++)
				{
					int tempY = ((Point)pntGrp[i]).Y;

					if (_alignment == Alignment.TopLeft || _alignment == Alignment.TopCenter || _alignment == Alignment.TopRight)
						tempY += y*i;
					else if (_alignment == Alignment.CenterLeft || _alignment == Alignment.CenterCenter || _alignment == Alignment.CenterRight)
					{
						tempY += drwRect.Height/2 - (strGrp.Count*y)/2;
						tempY += y*i;
					}
					else if (_alignment == Alignment.BottomLeft || _alignment == Alignment.BottomCenter || _alignment == Alignment.BottomRight)
					{
						tempY = drwRect.Bottom - (strGrp.Count*y);
						tempY += y*i;
					}

					string line = (string)strGrp[i];

					string dots = "";

					if (_showDots)
						dots = "...";

					strSize = g.MeasureString(line, _font);

					//	If the next string will be drawn outside the area then end this one with '...'
					if (tempY + (y * 2) > drwRect.Bottom && i + 1 < strGrp.Count)
					{
						_addDots = true;

						while (true)
						{
							SizeF tempSize = g.MeasureString(line + dots, _font);

							if (tempSize.Width <= drwRect.Width || line.Length == 0)
								break;

							line = line.Substring(0, line.Length - 1);
							_addDots = true;
						}

						if (_addDots)
							line += dots;

						SizeF tempSize3 = g.MeasureString(line, _font);

						if (newWidth < tempSize3.Width)
							newWidth = (int)(tempSize3.Width + 0.5);

						// A non-positive newY counts as unset, so the first line recorded fixes
						// the top with zero height.
						if (newY <= 0)
						{
							newY = tempY;
							newHeight = 0;
						}
						else if (tempY + tempSize3.Height >= newY + newHeight)
							newHeight = tempY - newY + (int)(tempSize3.Height + 0.5);

						// A centred box starts (drwRect.Width - newWidth)/2 in; for example, width
						// 100 and a widest line of 60 give _rect.X + 20. A right-aligned box
						// starts drwRect.Width - newWidth in.
						newX = _rect.X;

						if (_alignment == Alignment.TopCenter || _alignment == Alignment.CenterCenter || _alignment == Alignment.BottomCenter)
							newX = _rect.X + (drwRect.Width - newWidth)/2;
						else if (_alignment == Alignment.TopRight || _alignment == Alignment.CenterRight || _alignment == Alignment.BottomRight)
							newX = _rect.X + drwRect.Width - newWidth;
						_alignment = savedAlignment;

						// The cut-off line closes the box, just as it ends drawing in OnDraw.
						return 
							BaseGlobals.MultiAdjust
							(
							new Rectangle(newX, newY, newWidth, newHeight),
							true,
							true,
							useRefPt
							);
					}					

					if (newWidth < strSize.Width)
						newWidth = (int)(strSize.Width + 0.5);

					newX = _rect.X;

					if (_alignment == Alignment.TopCenter || _alignment == Alignment.CenterCenter || _alignment == Alignment.BottomCenter)
						newX += (drwRect.Width - newWidth)/2;
					else if (_alignment == Alignment.TopRight || _alignment == Alignment.CenterRight || _alignment == Alignment.BottomRight)
						newX += drwRect.Width - newWidth;

					if (newY <= 0)
					{
						newY = tempY;
						newHeight = 0;
					}
					else if (tempY + strSize.Height > newY + newHeight)
						newHeight = tempY - newY + (int)(strSize.Height + 0.5);
				}

				_alignment = savedAlignment;
				//	If any values have not been set, return an out of coverage 'Rectangle'
				if (newX < 0 || newY < 0 || newWidth < 0 || newHeight < 0)
					return new Rectangle(-1, -1, 1, 1);

				return 
					BaseGlobals.MultiAdjust
					(
					new Rectangle(newX, newY, newWidth, newHeight),
					true,
					true,
					useRefPt
					);
			}

			// The box is the unclipped text measured at _location, with the same 3-pixel shift and
			// sizes rounded to nearest.
			if (_rect.Width == 0)
			{
				int x = _location.X;
				int y = _location.Y;

				if (!BaseGlobals.FullFramework && _strFormat.Alignment == StringAlignment.Near)
				{
					x = x + 3;
				}

				drwRect = 
					BaseGlobals.MultiAdjust
					(
					x, 
					y,
					(int)(g.MeasureString(_text, _font).Width + 0.5),
					(int)(g.MeasureString(_text, _font).Height + 0.5),
					true,
					true,
					useRefPt
					);

				return drwRect;
			}
			else
			{
				if (!BaseGlobals.FullFramework && _strFormat.Alignment == StringAlignment.Near)
				{
					drwRect.X = drwRect.X + 3;
					drwRect.Width = drwRect.Width - 3;
				}
				else if (!BaseGlobals.FullFramework && _strFormat.Alignment == StringAlignment.Center)
				{
					drwRect.X = drwRect.X + 1;
					drwRect.Width = drwRect.Width - 1;
				}
			}

			string tempStr = _text;
			SizeF tempSize2 = g.MeasureString(tempStr, _font);

			if (tempSize2.Width > drwRect.Width)
			{
				_addDots = false;
				string tempStr2 = "";

				if (_showDots)
					tempStr2 = "...";

				while (true)
				{
					SizeF tempSize = g.MeasureString(tempStr + tempStr2, _font);

					if (tempSize.Width <= drwRect.Width || tempStr.Length == 0)
						break;

					tempStr = tempStr.Substring(0, tempStr.Length - 1);
					_addDots = true;
				}

				if (_addDots)
					tempStr += tempStr2;
			}

			// The size of the possibly truncated text. The inset box is kept in newX to newHeight
			// so the switch can place the text inside it.
			strSize = g.MeasureString(tempStr, _font);
			newX = drwRect.X;
			newY = drwRect.Y;
			newWidth = drwRect.Width;
			newHeight = drwRect.Height;

			drwRect.Width = (int)(strSize.Width + 0.5);
			drwRect.Height = (int)(strSize.Height + 0.5);

			// Places the measured text by alignment inside the box. For example, CenterCenter with
			// a box at X 10, width 100, height 20 and text 40 by 12 gives X 40 and Y at the box
			// top + 4. Aliases share these values and need no cases.
			switch(_alignment)
			{
				case Alignment.BottomCenter:
				{
					drwRect.X = newX + (int)((newWidth - strSize.Width)/2);
					drwRect.Y = newY + (int)(newHeight - strSize.Height);
					break;
				}
				case Alignment.BottomLeft:
				{
					drwRect.Y = newY + (int)(newHeight - strSize.Height);
					break;
				}
				case Alignment.BottomRight:
				{
					drwRect.X = newX + (int)(newWidth - strSize.Width);
					drwRect.Y = newY + (int)(newHeight - strSize.Height);
					break;
				}
				case Alignment.CenterCenter:
				{
					drwRect.X = newX + (int)((newWidth - strSize.Width)/2);
					drwRect.Y = newY + (int)((newHeight - strSize.Height)/2);
					break;
				}
				case Alignment.CenterLeft:
				{
					drwRect.Y = newY + (int)((newHeight - strSize.Height)/2);
					break;
				}
				case Alignment.CenterRight:
				{
					drwRect.X = newX + (int)(newWidth - strSize.Width);
					drwRect.Y = newY + (int)((newHeight - strSize.Height)/2);
					break;
				}
				case Alignment.TopCenter:
				{
					drwRect.X = newX + (int)((newWidth - strSize.Width)/2);
					break;
				}
				case Alignment.TopRight:
				{
					drwRect.X = newX + (int)(newWidth - strSize.Width);
					break;
				}
				case Alignment.TopLeft:
				{
					break;
				}
			}

			drwRect.Width = (int)(strSize.Width + 0.5);
			drwRect.Height = (int)(strSize.Height + 0.5);

			drwRect = 
				BaseGlobals.MultiAdjust
				(
				drwRect,
				true,
				true,
				useRefPt
				);

			return drwRect;
		}

		/// <summary>
		/// Finds where one measured line starts for the current _alignment. The box is _rect
		/// widened by 4; outside the full framework it then starts 3 in and is 6 narrower. For
		/// example, with _rect X 0, width 100 on the full framework, 40-wide text centred gives
		/// (int)(52 - 20 + 0.5) = 32, and right-aligned gives 104 - 40 = 64. Vertical centring uses
		/// _rect.Height, with integer halving; bottom uses _rect.Bottom minus the height, rounded.
		/// </summary>
		private Point GetLocation(SizeF size)
		{
			//	Location of the 'Label' area
			Rectangle newRect = new Rectangle(_rect.Left, _rect.Top, _rect.Width + 4, _rect.Height);
 
			if (!BaseGlobals.FullFramework)
			{
				newRect = new Rectangle(newRect.Left + 3, newRect.Top, newRect.Width - 6, newRect.Height);
			}

			int x = newRect.X;
			int y = newRect.Y;

			//	Points used in the location of the 'Label'
			if ((_alignment != Alignment.TopLeft) && (_alignment != Alignment.CenterLeft) && (_alignment != Alignment.BottomLeft))
				if (_alignment == Alignment.TopCenter || _alignment == Alignment.CenterCenter || _alignment == Alignment.BottomCenter)
					x = (int)(newRect.X + newRect.Width / 2 - size.Width / 2 + 0.5);
				else if (_alignment == Alignment.TopRight || _alignment == Alignment.CenterRight || _alignment == Alignment.BottomRight)
					x = newRect.Right - (int)(size.Width + 0.8);

			if ((_alignment != Alignment.TopLeft) && (_alignment != Alignment.TopCenter) && (_alignment != Alignment.TopRight))
				if (_alignment == Alignment.CenterLeft || _alignment == Alignment.CenterCenter || _alignment == Alignment.CenterRight)
					y += (int)(_rect.Height / 2 - size.Height / 2);
				else if (_alignment == Alignment.BottomLeft || _alignment == Alignment.BottomCenter || _alignment == Alignment.BottomRight)
					y = (int)(_rect.Bottom - size.Height + 0.5);

			return new Point(x, y);
		}
	}

	// older callers use the CALDAVIO name for the same label
	public class CALDAVIOBaseLabel : SSMBaseLabel
	{
		/// <summary>
		/// Offers only the rect-and-wrap constructor under this name; all behaviour is inherited.
		/// </summary>
		public CALDAVIOBaseLabel(Rectangle rect, bool wrap) : base(rect, wrap)
		{
		}
	}
}
