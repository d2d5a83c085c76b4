/*
 * Draws a small owner-painted button that shows one icon or one string from arrays it holds,
 * painting into an offscreen bitmap and copying that bitmap to the screen. A press inside the
 * control highlights it. Releasing inside can advance the icon and string indices and raises
 * ButtonClick, while releasing outside raises ButtonClickAbort. Separately, a WinForms timer can
 * step the shown index through a range or through a list of indices on each tick. Location keeps
 * the unzoomed position while the base control gets the zoomed one, and the size setters keep the
 * offscreen bitmap the same size as the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	public class IconButton : Control
	{

	#region IconButton Private Data
		/// <summary>
		/// Offscreen surface that OnPaint draws into; the Width and Height setters reallocate it so
		/// it always matches the control size.
		/// </summary>
		private Bitmap _bitmap;
		private bool _cycleIcons;
        private bool _cycleStrings;
		/// <summary>
		/// True from a press inside the control until the next release; OnPaint uses it to choose
		/// the highlight colours.
		/// </summary>
		private bool _mouseDown;
		/// <summary>
		/// The UseIcons and UseStrings setters keep this the inverse of _useStrings, and the timer
		/// only cycles whichever of the two is true.
		/// </summary>
		private bool _useIcons;
        private bool _useStrings;
		private bool _showBorder;
		private bool _handleMouseClick;
		/// <summary>
		/// Timer state to restore: CycleTimerTick switches the timer off during each tick and sets
		/// it back from this value.
		/// </summary>
		private bool _cycleTimerEnabled;

        private Color _stringsColor;
        private Color _borderColor;
		private Color _highlightBorderColor;
		private Color _highlightColor;

		private IconButton.CycleType _cycleMethod;

        private Font _stringsFont;
		private Icon _icon;
		private Icon[] _icons;
		
        private int _iconIndex;
        private int _stringIndex;
        /// <summary>
        /// Inclusive bounds for range cycling; both are -1 until they are set.
        /// </summary>
        private int _startIndex;
        private int _endIndex;
        
        /// <summary>
        /// Icon or string indices that array cycling visits in order; _cycleArrIndex is the current
        /// position in this array and starts at 0.
        /// </summary>
        private int[] _cycleIndexArr;
		private int _cycleArrIndex;

		/// <summary>
		/// Position before zooming; the base control holds the zoomed position.
		/// </summary>
		private Point _location;

        private string _string;
        private string[] _strings;
		private System.Windows.Forms.Timer _cycleTimer;
	#endregion

		/// <summary>
		/// Chooses how CycleTimerTick advances the index: not at all, through CycleIndexArr, or
		/// from StartIndex to EndIndex.
		/// </summary>
		public enum CycleType
		{
			none = 0,
			array = 1,
			range = 2
		};


		public delegate void ButtonEvent(object sender);

		/// <summary>
		/// Raised when a press inside the control is released inside it; ButtonClickAbort is raised
		/// when the release lands outside.
		/// </summary>
		public event ButtonEvent ButtonClick;
		public event ButtonEvent ButtonClickAbort;


	#region Constructor
		/// <summary>
		/// Non-empty arrays are copied, so later changes to the caller's arrays do not show here; a
		/// null or empty array leaves the field null.
		/// </summary>
		public IconButton(Icon[] icons, string[] strings = null)
		{
			this.TabStop = false;

            this._icons = null;
            if (icons != null && icons.Length > 0)
            {
                this._icons = new Icon[icons.Length];
                for (int i = 0; i < icons.Length; i++)
                {
                    this._icons[i] = icons[i];
                }
            }

            this._strings = null;
            if (strings != null && strings.Length > 0)
            {
                this._strings = new string[strings.Length];
                for (int i = 0; i < strings.Length; i++)
                {
                    this._strings[i] = strings[i];
                }
            }

			// Setting UseIcons to true also sets _useStrings to false. With no icons, IconIndex
			// becomes -1.
			this.UseIcons = true;
			this.IconIndex = 0;
            this.StringIndex = 0;
			this._cycleIcons = false;
            this._cycleStrings = false;

			this._stringsFont = new Font("Tahoma", 8, FontStyle.Bold);
			this._stringsColor = Color.Black;
			
			int size = LorvoRa.BaseGlobals.MultiAdjust(22, true, true);

			// The bitmap must exist before Width and Height are assigned, because their setters
			// read its current dimensions.
			this._bitmap = new Bitmap(size, size);
			this.Width = this.Height = size;

			this._mouseDown = false;

			this.BackColor = Color.FromArgb(225, 223, 217);

			this._borderColor = Color.FromArgb(128, 128, 128);

			this._highlightColor = Color.LightBlue;
			this._highlightBorderColor = Color.DarkBlue;

			this._showBorder = true;
			this._handleMouseClick = true;
            this._startIndex = -1;
            this._endIndex = -1;

			//	The cycletimer is initially disabled
			//	This timer handles cycling through icon choice if there is more
			//	than one icon in the icon list specified
			this._cycleTimer = new System.Windows.Forms.Timer();
			// Interval in milliseconds; CycleInterval reads and changes it.
			this._cycleTimer.Interval = 500;
			this._cycleTimer.Enabled = false;
			this._cycleTimer.Tick += new EventHandler(this.CycleTimerTick);
		}
	#endregion


		
	#region Public Properties
        /// <summary>
        /// Hides Control.Width so the offscreen bitmap is reallocated, keeping its height, whenever
        /// the width changes.
        /// </summary>
        public new int Width
        {
            get { return base.Width; }
            set 
			{ 
				if (this._bitmap.Width != value)
                {
					this._bitmap = new Bitmap(value, this._bitmap.Height);
                }
                base.Width = value; 
			}
        }

        public new int Height
        {
            get { return base.Height; }
            set
            {
                if (this._bitmap.Height != value)
                {
                    this._bitmap = new Bitmap(this._bitmap.Width, value); 
                }
                base.Height = value;
            }
        }

		/// <summary>
		/// Goes through the Width and Height setters so the bitmap follows the new size, then
		/// places the control at the raw location with no zoom, unlike Location.
		/// </summary>
		public new Rectangle Bounds
		{
			get { return base.Bounds; }
			set
			{
				this.Width = value.Width;
				this.Height = value.Height;
				base.Location = new Point(value.X, value.Y);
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
		
		public Icon CurrentIcon
		{
			get { return this._icon; }
		}
        public string CurrentString
        {
            get { return this._string; }
        }
		public bool CycleIcons
		{
			get { return this._cycleIcons; }
			set { this._cycleIcons = value; }
		}
        public bool CycleStrings
        {
            get { return this._cycleStrings; }
            set { this._cycleStrings = value; }
        }
		public CycleType CycleMethod
		{
			get { return this._cycleMethod; }
			set { this._cycleMethod = value; }
		}
		/// <summary>
		/// The getter returns -1 when there are no icons and 0 when the stored index is past the
		/// end. The setter wraps any value at or past the end to 0, so IconIndex++ on the last icon
		/// returns to the first. Negative values are stored as given.
		/// </summary>
		public int IconIndex
		{
			get
			{
				if (this._icons == null || this._icons.Length < 1)
					return -1;
				if (this._iconIndex < this._icons.Length)
					return this._iconIndex;
				else
					return 0;
			}
			set
			{
				if (this._icons != null && this._icons.Length > 0)
				{
					if (value < this._icons.Length) 
					{
						this._iconIndex = value;
						this.Refresh();
					}
					else
					{
						this._iconIndex = 0;
						this.Refresh();
					}
				}
				else
				{
					this._iconIndex = -1;
					this.Refresh();
				}
			}
		}
		/// <summary>
		/// Stores the array reference as given, without copying it and without checking the current
		/// index against it.
		/// </summary>
		public Icon[] Icons
		{
			get { return this._icons; }
			set { this._icons = value; }
		}
		/// <summary>
		/// Keeps the value as given and places the control at BaseGlobals.Zoom(value);
		/// ActualLocation reads and writes the placed position directly.
		/// </summary>
		public new Point Location
		{
			get { return this._location; }
			set
			{
				this._location = value;
				base.Location = LorvoRa.BaseGlobals.Zoom(value);
			}
		}
		public Point ActualLocation
		{
			get { return base.Location; }
			set	{ base.Location = value; }
		}

        public string[] Strings
        {
            get { return this._strings; }
            set { this._strings = value; }
        }
        public Color StringsColor
        {
            get { return this._stringsColor; }
            set { this._stringsColor = value; }
        }
        public Font StringsFont
        {
            get { return this._stringsFont; }
            set { this._stringsFont = value; }
        }

		/// <summary>
		/// Follows the same wrapping rules as IconIndex, but setting it does not repaint.
		/// </summary>
		public int StringIndex
		{
			get
			{
				if (this._strings == null || this._strings.Length < 1)
					return -1;
				else if (this._stringIndex < this._strings.Length)
					return this._stringIndex;
				else
					return 0;
			}
			set
			{
				if (this._strings != null && this._strings.Length > 0)
				{
					if (value < this._strings.Length)
						this._stringIndex = value;
					else
						this._stringIndex = 0;
				}
				else
					this._stringIndex = -1;
			}
		}
		public bool UseIcons
		{
			get { return this._useIcons; }
			set
			{
				this._useIcons = value;
				this._useStrings = !this._useIcons;
			}
		}
        public bool UseStrings
        {
            get { return this._useStrings; }
            set
            {
                this._useStrings = value;
                this._useIcons = !this._useStrings;
            }
        } 
        public Color HighlightColor
		{
			get { return this._highlightColor; }
			set { this._highlightColor = value; }
		}
        public Color HighlightBorderColor
        {
            get { return this._highlightBorderColor; }
            set { this._highlightBorderColor = value; }
        }
		public Color BorderColor
		{
			get { return this._borderColor; }
			set { this._borderColor = value; }
		}
		public bool ShowBorder
		{
			get { return this._showBorder; }
			set
			{
				this._showBorder = value;
				this.Refresh();
			}
		}
		/// <summary>
		/// Also moves the shown icon to this value at once, with no range check, and repaints; the
		/// string index is left as it is.
		/// </summary>
		public int StartIndex
		{
			get { return this._startIndex; }
			set
			{
				this._startIndex = this._iconIndex = value;
				this.Refresh();
			}
		}
		public int EndIndex
		{
			get { return this._endIndex; }
			set { this._endIndex = value; }
		}
		public bool HandleMouseClick
		{
			get { return this._handleMouseClick; }
			set	{ this._handleMouseClick = value; }
		}
		public int CycleInterval
		{
			get { return this._cycleTimer.Interval; }
			set	{ this._cycleTimer.Interval = value; }
		}
		public bool CycleTimerEnabled
		{
			get { return this._cycleTimerEnabled; }
			// Sets both the timer and the stored state that CycleTimerTick restores after each
			// tick.
			set { this._cycleTimer.Enabled = this._cycleTimerEnabled = value; }
		}
		/// <summary>
		/// Stores a copy of the array; assigning null is ignored and keeps the previous array.
		/// </summary>
		public int[] CycleIndexArr
		{
			get { return this._cycleIndexArr; }
			set
			{
				if (value != null)
				{
					this._cycleIndexArr = new int[value.Length];
					for (int i = 0; i < value.Length; i++)
						this._cycleIndexArr[i] = value[i];
				}
			}
		}

	#endregion // Public Propperties

	#region Control Events

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (this._handleMouseClick)
			{
				this._mouseDown = false;

				// The check counts the Width and Height edges as inside.
				if ((e.X >= 0 && e.X <= this.Width) && (e.Y >= 0 && e.Y <= this.Height))
				{
					this._mouseDown = true;
					this.Refresh();
				}
			}
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Any exception thrown in this block, including one from a ButtonClick or
			// ButtonClickAbort handler, is caught and discarded.
			try
			{
				if (this._handleMouseClick && this._mouseDown)
				{
					this._mouseDown = false;

					if ((e.X >= 0 && e.X <= this.Width) && (e.Y >= 0 && e.Y <= this.Height))
					{
						// In both checks, stepping past the last entry wraps to 0 through the
						// index setters; with three icons, index 2 becomes 0.
						if (this._cycleIcons)
						{
							this.IconIndex++;
						}
                        if (this._cycleStrings)
                        {
                            this.StringIndex++;
                        }

						this.Refresh();

						if (this.ButtonClick != null)
							this.ButtonClick(this);
					}
					else
					{
						this.Refresh();

						if (this.ButtonClickAbort != null)
							this.ButtonClickAbort(this);
					}
				}
				base.OnMouseUp (e);
			}
			catch { };
		}

		/// <summary>
		/// Left empty because OnPaint fills the whole bitmap itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Don't draw any background
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(this._bitmap);

			if (this._mouseDown && this.HandleMouseClick)
			{
				g.FillRectangle(new SolidBrush(this.HighlightColor), 0, 0, this.Width, this.Height);
				if (this.ShowBorder == true)
					g.DrawRectangle(new Pen(this.HighlightBorderColor), 0, 0, this.Width - 1, this.Height - 1);
			}
			else
			{
				g.FillRectangle(new SolidBrush(this.BackColor), 0, 0, this.Width, this.Height);
				if (this.ShowBorder == true)
					g.DrawRectangle(new Pen(Color.FromArgb(128, 128, 128)), 0, 0, this.Width - 1, this.Height - 1);
			}

			//	Icons
			int iconWidth = (int)((this.Width / (LorvoRa.BaseGlobals.ZoomFactor * LorvoRa.BaseGlobals.DpiFactor)) + 0.5);
			// Both box sizes divide the scaled control size by ZoomFactor times DpiFactor and
			// round the result; a width of 44 with factors 1 and 2 gives 22. A 16-wide icon is
			// then drawn at xPos (22 - 16) / 2 = 3.
			int iconHeight = (int)((this.Height / (LorvoRa.BaseGlobals.ZoomFactor * LorvoRa.BaseGlobals.DpiFactor)) + 0.5);
			int xPos = 0;
			int yPos = 0;
			if (this._icons != null && this._icons.Length > 0 && this._iconIndex >= 0 && this._iconIndex < this._icons.Length)
			{
				// Records the icon being drawn so CurrentIcon reports it; an out-of-range index
				// draws no icon and leaves CurrentIcon unchanged.
				this._icon = this._icons[this._iconIndex];

				if (this._icon.Width < iconWidth)
					xPos = (iconWidth - this._icon.Width) / 2;
				if (this._icon.Height < iconHeight)
					yPos = (iconHeight - this._icon.Height) / 2;

				LorvoRa.BaseGlobals.DrawIcon(g, this._icon, xPos, yPos, false);
			}
            
            //  Strings
            if (this._strings != null && this._strings.Length > 0 && this._stringIndex >= 0 && this._stringIndex < this._strings.Length)
            {
                this._string = this._strings[this._stringIndex];
                xPos = 0;

                SizeF sz = g.MeasureString(this._string, this._stringsFont);
                int strWidth = (int)(sz.Width + 0.5f);
                int strHeight = (int)(sz.Height + 0.5f);

                if (strWidth < iconWidth)
                    xPos = (int)(((float)(iconWidth - strWidth) / 2.0f) + 0.5f);
                // Stays at -1 when the text is as tall as the box or taller. Otherwise the text is
                // centred with rounding: a height of 13 in a box of 22 gives (9 / 2) + 0.5 = 5.
                yPos = -1; 
                if (strHeight < iconHeight)
                    yPos = (int)(((float)(iconHeight - strHeight) / 2.0f) + 0.5f);

                LorvoRa.BaseGlobals.DrawString(g, this._string, this._stringsFont.Size, this._stringsColor, xPos, yPos, false);
            }

			g.Dispose();

			// Copies only the invalidated area of the bitmap to the same position on screen.
			e.Graphics.DrawImage(this._bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
				e.ClipRectangle, GraphicsUnit.Pixel);
		}
	#endregion

		private void CycleTimerTick(object sender, EventArgs e)
		{
			// The timer is switched off first and set back at the end from _cycleTimerEnabled;
			// with CycleType.none the method returns early, so the timer stays off.
			this._cycleTimer.Enabled = false;

			if (this._useIcons)
			{
				// When the index goes past EndIndex or below StartIndex it jumps to StartIndex.
				// With start 2 and end 4 the shown index runs 2, 3, 4, 2, and a first tick from 0
				// goes to 2.
				if (this._cycleMethod == CycleType.range)
				{
					this._iconIndex++;
					if (this._iconIndex > this._endIndex || this._iconIndex < this._startIndex)
						this._iconIndex = this._startIndex;

					this.Refresh();
				}
				else if (this._cycleMethod == CycleType.array)
				{
					// The position is advanced before it is used, so a first tick from 0 shows the
					// entry at position 1; with {3, 5, 7} the ticks show 5, 7, 3, 5.
					this._cycleArrIndex++;
					if (this._cycleArrIndex >= this._cycleIndexArr.Length)
						this._cycleArrIndex = 0;

					this._iconIndex = this._cycleIndexArr[this._cycleArrIndex];
					this.Refresh();
				}
				else if (this._cycleMethod == CycleType.none)
					return;
			}
			else if (this._useStrings)
			{
				// Applies the same range and array rules to the string index; _cycleArrIndex is
				// shared with icon cycling. OnPaint skips drawing any index that is out of range.
				if (this._cycleMethod == CycleType.range)
				{
					this._stringIndex++;
					if (this._stringIndex > this._endIndex || this._stringIndex < this._startIndex)
						this._stringIndex = this._startIndex;

					this.Refresh();
				}
				else if (this._cycleMethod == CycleType.array)
				{
					this._cycleArrIndex++;
					if (this._cycleArrIndex >= this._cycleIndexArr.Length)
						this._cycleArrIndex = 0;

					this._stringIndex = this._cycleIndexArr[this._cycleArrIndex];
					this.Refresh();
				}
				else if (this._cycleMethod == CycleType.none)
					return;
			}

			this._cycleTimer.Enabled = this._cycleTimerEnabled;
		}
	}
}
