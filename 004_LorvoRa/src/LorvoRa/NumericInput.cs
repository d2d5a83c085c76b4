/*
 * Implements a Windows Forms control that lays out one or more numeric fields from a format
 * string, where each digit marks a digit cell and any other character stays as fixed text. The
 * user selects cells with the mouse and changes them by typing digits or through Increment and
 * Decrement. Reformat turns the format string into a per-cell state list, per-field start and
 * length arrays and an initial display string. The CurrentString setter re-parses any text into
 * those fields, clamps or wraps each value against its limits and rebuilds the display. Selection
 * lives in two parallel arrays: mouse, key and arithmetic code write the pending one, and
 * RepaintCells brings the displayed one into line while painting changed cells into an off-screen
 * bitmap.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    public class NumericInput : Control
	{
        /// <summary>
        /// Set by a left-button press and cleared on release; OnMouseMove only extends the
        /// selection while it is set.
        /// </summary>
        private bool _mousePressed;
        private bool _readOnly;
        /// <summary>
        /// Position inside the selected string that the next typed digit replaces. InputKeyPress
        /// advances it and wraps it to 0, and every mouse press or release resets it to 0.
        /// </summary>
        private int _keyPressIndex;
        /// <summary>
        /// Together with _entireField, records on mouse-down that a click landed on a field showing
        /// exactly one selected cell, so OnMouseUp then selects that whole field. OnMouseMove
        /// cancels it once the pointer leaves the pressed cell.
        /// </summary>
        private bool _selectEntireField;
        private int _entireField;
        /// <summary>
        /// These two flags are shared by all fields and make the CurrentString setter clamp the
        /// first out-of-range value to the limit and wrap only on a repeated overshoot. After
        /// construction they change only in that setter's range checks.
        /// </summary>
        private bool _alreadyHitMax;
        private bool _alreadyHitMin;
        private bool _allowKeyInput;

        /// <summary>
        /// Separator and sign characters of the culture current at construction; parsing,
        /// formatting and sign-cell handling all compare against these.
        /// </summary>
        private char _decimalChar;
        private char _negativeChar;
        private char _positiveChar;
        /// <summary>
        /// Anchor cell of a mouse selection and the far end of the drag; -1 when no drag is under
        /// way.
        /// </summary>
        private int _firstCell;
        private int _lastCell;
        /// <summary>
        /// Cell count. Reformat grows it beyond the format string length by one sign cell per
        /// negative field, and by a decimal point plus the precision digits for each field with
        /// precision.
        /// </summary>
        private int _numCells;
        private int _numFields;
        private string _formatString;
        /// <summary>
        /// Displayed text, one character per cell; the cell-indexed arrays below are read at the
        /// same positions.
        /// </summary>
        protected string _currentString;
        /// <summary>
        /// Text painted last time. RepaintCells redraws only cells whose character differs from it,
        /// and null forces a full repaint.
        /// </summary>
        protected string _previousString;
		/// <summary>
		/// Non-digit characters of the format string in left-to-right order; the text builders
		/// consume it with a running index at each fixedchar cell.
		/// </summary>
		private string _fixedChars;
		/// <summary>
		/// Per-field options indexed by field number; Reformat resizes the negative and precision
		/// arrays when the field count changes.
		/// </summary>
		private bool[] _wrapFieldsArr;
        private bool[] _negativeFieldsArr;
        private int[] _precisionFieldsArr;
        /// <summary>
        /// Pixel width of each cell's character from GetCharWidth, filled by ResizeInputCtrl and
        /// used for painting and hit testing.
        /// </summary>
        protected int[] _charWidthsArr;
        /// <summary>
        /// Start cell and cell count of each field. The count includes the sign cell and the
        /// decimal point with its digits.
        /// </summary>
        private int[] _fieldIndexArr;
        private int[] _fieldLenArr;
        /// <summary>
        /// Per-field limits applied by the CurrentString setter. A zero maximum left by Reformat is
        /// replaced by the value of the field's digits in the format string.
        /// </summary>
        private double[] _fieldMinArr;
        private double[] _fieldMaxArr;
        /// <summary>
        /// Current text of each field without fixed characters, e.g. " 05" or "12.5"; FieldValues
        /// and FieldFloatValues parse from here.
        /// </summary>
        private string[] _curFieldsArr;
        /// <summary>
        /// State of each cell: positive, negative, decimalPt, fixedchar or numeric. Reformat writes
        /// both lists with the same values.
        /// </summary>
        private System.Collections.ArrayList _cellStateArr;
        private System.Collections.ArrayList _updateCellStateArr;
        /// <summary>
        /// Selection the screen shows. _updateIsCellSelectedArr holds the pending selection that
        /// input handlers write, and RepaintCells copies it across cell by cell as it draws.
        /// </summary>
        protected bool[] _isCellSelectedArr;
        protected bool[] _updateIsCellSelectedArr;
        /// <summary>
        /// Off-screen buffer, reused while the control size is unchanged and disposed with the
        /// control.
        /// </summary>
        private System.Drawing.Bitmap _bitmap;

		/// <summary>
		/// Parameterless notification. IncrementEvent and DecrementEvent fire after every Increment
		/// or Decrement call; KeyInputEvent fires only when a typed digit changed the selected
		/// text.
		/// </summary>
		public delegate void InputCtrlEvent();

        public event InputCtrlEvent IncrementEvent;
		public event InputCtrlEvent DecrementEvent;
		public event InputCtrlEvent KeyInputEvent;

        /// <summary>
        /// The flags are set before FormatString because its setter runs Reformat, which builds
        /// every per-field and per-cell array and sizes the control; the font is applied only
        /// afterwards.
        /// </summary>
        public NumericInput(string formatString, bool readOnly)
        {
            // Only the first character of each culture string is kept, so a multi-character sign
            // or separator is represented by its first char.
            _decimalChar = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator[0];
            _negativeChar = NumberFormatInfo.CurrentInfo.NegativeSign[0];
            _positiveChar = NumberFormatInfo.CurrentInfo.PositiveSign[0];

            this.BackColor = Color.White;
            _mousePressed = false;
            _readOnly = readOnly;
            _selectEntireField = false;
            _entireField = -1;
            _numCells = 0;
            _numFields = 0;
            _firstCell = _lastCell = -1;
            _keyPressIndex = 0;
            _alreadyHitMax = false;
            _alreadyHitMin = false;
            _allowKeyInput = true;
            this.EnabledChanged += new EventHandler(NumericInputEnabledChanged);

            this.FormatString = formatString;
            this.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
        }

        protected override void Dispose(bool disposing)
        {
            // The cached bitmap is released only on explicit disposal.
            if (disposing)
			{
                if (_bitmap != null)
                    _bitmap.Dispose();
            }
            base.Dispose(disposing);
        }

		public bool AllowKeyInput
		{
			get { return _allowKeyInput; }
			set { this._allowKeyInput = value; }
		}

		// Field number of selected fields
		public int FieldSelected
		{
			// Walks the cells and counts a new field at every run of non-fixed cells. It returns
			// the number of the first field with any cell selected in either the displayed or the
			// pending array, or -1 when none is. E.g. with "00:00" and cell 3 pending, fixed cell
			// 2 ends field 0, so cell 3 opens field 1 and 1 is returned.
			get
			{
				int iField = -1;
				bool bSelected = false;
				for (int i = 0; i < _cellStateArr.Count; i++)
				{
					if ((CellState)_cellStateArr[i] == CellState.fixedchar)
					{
						bSelected = false;
						continue;
					}
					if (!bSelected)
					{
						bSelected = true;
						iField++;
					}
					if (bSelected)
					{
						if (_isCellSelectedArr[i] || _updateIsCellSelectedArr[i])
							return iField;
					}
				}
				return -1;
			}
		}

		// String of selected cells
		public string StringSelected
		{
			// Joins the characters of all displayed selected cells, even if they are not
			// contiguous. Pending selection is ignored, and an empty result means nothing is shown
			// selected.
			get
			{
				string str = "";
				for (int i = 0; i < _isCellSelectedArr.Length; i++)
				{
					if (_isCellSelectedArr[i])
						str += _currentString[i];
				}

				return str;
			}
		}

		// The whole string of the control
		public string CurrentString
		{
			get
			{
				return _currentString;
			}
			set
			{
				// Rebuilds the display in three passes. An empty value is first replaced by a
				// default built from the cell states. Each field is then pulled out of the text in
				// order, clamped and reformatted into _curFieldsArr. Finally the fields and fixed
				// characters are joined into _currentString before a repaint.
				int index = 0;
				int i;
				int f;
				int i0;
				int len;
				bool isNegativeField;
                bool isNegative;
				string fieldStr;
				int numericIndex;
				string newStr;
				int ptLocation;
                int ptPrecision;
                int numDigits;
                double numValue;
				string format;
                char curPtChar;
                int numFields;
				int offSet;
                _currentString = "";
                i = 0;
                f = 0;

				string inStr = value;
				// Empty input yields a space or minus for sign cells, the separator for decimal
				// cells, the fixed characters and zeros, e.g. "00:00" for a two-field layout.
				if (inStr == "")
				{
					for (i = 0; i < _cellStateArr.Count; i++)
					{
						switch ((CellState)_cellStateArr[i])
						{
							case CellState.negative:
								inStr += _negativeChar;
								break;
                            case CellState.positive:
                                inStr += " ";
                                break;
							case CellState.decimalPt:
								inStr += _decimalChar;
								break;
							case CellState.fixedchar:
								inStr += _fixedChars[index++];
								break;
							case CellState.numeric:
								inStr += "0";
								break;
						}
					}
				}

				// index is a cursor into inStr shared across fields, so each field starts its
				// digit search where the previous field stopped reading.
				index = 0;
				for (i0 = 0; i0 < this._numFields; i0++)
				{
					fieldStr = "";
					isNegativeField = _negativeFieldsArr[i0];
					ptPrecision = _precisionFieldsArr[i0];
					numericIndex = -1;
					// The field starts at the first digit at or after the cursor; numericIndex
					// stays -1 when none remains.
					for (int c = index; c < inStr.Length; c++)
					{
						if ((inStr[c] >= '0') && (inStr[c] <= '9'))
						{
							numericIndex = c;
							break;
						}
					}
					// Negative fields always reserve a leading sign character: a space, or a minus
					// when the character right before the first digit is the culture negative
					// sign.
					if ((isNegativeField) && (numericIndex >= 0))
					{
						fieldStr = " ";
						if ((numericIndex > 0) && (isNegativeField) &&
							(inStr[numericIndex - 1] == _negativeChar))
						{
							fieldStr = "" + _negativeChar;
						}
					}
					len = _fieldLenArr[i0];
					// With precision, the digits before and after the first decimal separator are
					// counted, and counting stops at any other character.
					if ((ptPrecision > 0) && (numericIndex >= 0))
					{
						int decIndex = -1;
						ptLocation = 0;
						numDigits = 0;
						for (int c = numericIndex; c < inStr.Length; c++)
						{
							if ((decIndex < 0) && (inStr[c] == _decimalChar))
								decIndex = c;
							else if ((inStr[c] >= '0') && (inStr[c] <= '9'))
							{
								if (decIndex >= 0)
									numDigits++;
								else
									ptLocation++;
							}
							else
								break;
						}
						if (decIndex >= 0)
						{
							// numFields here counts the field's integer digit cells in the layout.
							// If the input has fewer integer digits, zeros are prepended so the
							// integer part fills its cells; e.g. three cells and input "5.25"
							// start the field with "00".
							numFields = 0;
							bool bComma = false;
							for (int c = _fieldIndexArr[i0]; c < _fieldIndexArr[i0] + len; c++)
							{
								if ((CellState)_cellStateArr[c] == CellState.decimalPt)
									break;
								if ((CellState)_cellStateArr[c] == CellState.numeric)
									numFields++;
								else
								{
									if (bComma)
										break;
								}
							}
							if (numFields > ptLocation)
							{
								offSet = ptLocation;
								for (int c = offSet; c < numFields; c++)
									fieldStr += "0";
								numFields = ptLocation;
							}
							// Copies the integer digits, then the separator, then fractional
							// digits until the field length is reached. Once a non-digit appears
							// or inStr ends, the rest is padded with zeros on the right, so "5.2"
							// in a "000.00" field becomes "005.20".
							index = numericIndex;
							for (int c = numericIndex; c < (numericIndex + ptLocation); c++)
							{
								if (c >= inStr.Length)
									break;
								fieldStr += inStr[c];
								index++;
							}
							fieldStr += _decimalChar;
							index++;
							bool addNumeric = true;
							for (int c = index; fieldStr.Length < len; c++)
							{
								if ((c < inStr.Length) && addNumeric)
								{
									if ((inStr[c] >= '0') && (inStr[c] <= '9'))
									{
										fieldStr += inStr[c];
                                        index++;
									}
									else
									{
										addNumeric = false;
										fieldStr += "0";
									}
								}
								else
								{
									fieldStr += "0";
								}
							}
						}
						else if (numericIndex >= 0)
						{
							// A precision field whose input has no separator takes its digits as
							// an integer. When the digits stop, zeros are inserted after the sign
							// slot, so the value shifts right.
							index = numericIndex;
							bool addNumeric = true;
							for (int c = index; fieldStr.Length < len; c++)
							{
								if ((c < inStr.Length) && addNumeric)
								{
									if ((inStr[c] >= '0') && (inStr[c] <= '9'))
									{
										fieldStr += inStr[c];
										index++;
									}
									else
									{
										addNumeric = false;
										if (fieldStr[0] == _negativeChar ||
											fieldStr[0] == ' ')
											fieldStr = fieldStr.Insert(1, "0");
										else
											fieldStr = fieldStr.Insert(0, "0");
									}
								}
								else
								{
									fieldStr += "0";
									if (fieldStr[0] == _negativeChar ||
										fieldStr[0] == ' ')
										fieldStr = fieldStr.Insert(1, "0");
									else
										fieldStr = fieldStr.Insert(0, "0");
								}
							}
						}
					}
					else if (numericIndex >= 0)
					{
						// Fields without precision copy digits from the first digit onward. At a
						// non-digit or the end of input they pad by inserting zeros after the sign
						// slot until the length is met; e.g. "5:" in a two-cell field gives "05",
						// and in a negative three-cell field " 5" becomes " 05".
						index = numericIndex;
						bool addNumeric = true;
						for (int c = index; fieldStr.Length < len; c++)
						{
							if ((c < inStr.Length) && addNumeric)
							{
								if ((inStr[c] >= '0') && (inStr[c] <= '9'))
								{
									fieldStr += inStr[c];
									index++;
								}
								else
								{
									addNumeric = false;
									if (fieldStr[0] == _negativeChar ||
										fieldStr[0] == ' ')
										fieldStr = fieldStr.Insert(1, "0");
									else
										fieldStr = fieldStr.Insert(0, "0");
								}
							}
							else
							{
								if (fieldStr[0] == _negativeChar ||
									fieldStr[0] == ' ')
									fieldStr = fieldStr.Insert(1, "0");
								else
									fieldStr = fieldStr.Insert(0, "0");
							}
						}
					}
					// No digit was found for this field, so it is read as zero.
					if ((fieldStr == null) || (fieldStr == ""))
					{
						fieldStr = "0";
						len++;
					}
					newStr = fieldStr;
					isNegative = false;
					// The leading minus is taken off before parsing and reapplied to the number; a
					// leading space is removed by Trim.
					if (fieldStr[0] == _negativeChar)
					{
						newStr = newStr.Remove(0, 1);
						isNegative = true;
					}
					newStr = newStr.Trim();
					numValue = Convert.ToDouble(newStr);
					if (isNegative)
						numValue = -numValue;
					// Example with max 59, min 0 and wrap on: a first value of 60 becomes 59 and
					// sets _alreadyHitMax. If the next value is again above 59 while that flag is
					// still set, it becomes 0 and the min flag is set. Without wrap it stays 59.
					if (numValue > _fieldMaxArr[i0])
					{
						if (_alreadyHitMax)
						{
							if (_wrapFieldsArr[i0])
							{
								numValue = _fieldMinArr[i0];
								_alreadyHitMax = false;
								_alreadyHitMin = true;
							}
							else
							{
								numValue = _fieldMaxArr[i0];
								_alreadyHitMax = true;
							}
						}
						else
						{
							numValue = _fieldMaxArr[i0];
							_alreadyHitMax = true;
						}
					}
					else if (numValue < _fieldMinArr[i0])
					{
						// The lower limit mirrors the upper one: the first undershoot clamps to
						// the minimum, and a repeated one wraps to the maximum when the field
						// wraps.
						if (_alreadyHitMin)
						{
							if (_wrapFieldsArr[i0])
							{
								numValue = _fieldMaxArr[i0];
								_alreadyHitMin = false;
								_alreadyHitMax = true;
							}
							else
							{
								numValue = _fieldMinArr[i0];
								_alreadyHitMin = true;
							}
						}
						else
						{
							numValue = _fieldMinArr[i0];
							_alreadyHitMin = true;
						}
					}
					// When the selected field's first digit is shown selected, the pending state
					// of its sign cell follows the sign of the value. A minus stays highlighted
					// with the digits, and a non-negative value drops the sign cell.
					if ((i0 == FieldSelected) && IsFirstDigitSelected())
					{
						if (_negativeFieldsArr[i0])
						{
							if (numValue < 0)
								_updateIsCellSelectedArr[_fieldIndexArr[FieldSelected]] = true;
							else
								_updateIsCellSelectedArr[_fieldIndexArr[FieldSelected]] = false;
						}
					}
					// GetFieldNumericFormat gives a custom pattern such as "00.0". The space
					// placed before it in the format item is a literal, and it is stripped below
					// with all other spaces.
					format = GetFieldNumericFormat(i0);
                    fieldStr = string.Format("{0: " + format + "}", numValue);
					// The custom numeric format already writes the culture separator, so this only
					// changes text where '.' still appears.
					fieldStr = UpdateDecimalChar(fieldStr);
                    _curFieldsArr[i0] = fieldStr.Replace(" ", "");
                    // A negative field whose formatted text has no sign gets a leading space so it
                    // still fills its sign cell; e.g. 5 becomes " 05" while -5 stays "-05".
                    curPtChar = _curFieldsArr[i0][0];
                    if (isNegativeField && curPtChar != ' ' && curPtChar != _negativeChar && curPtChar != _positiveChar)
                    {
                        fieldStr = _curFieldsArr[i0].Insert(0, " ");
                        _curFieldsArr[i0] = fieldStr;
                    }
				}
				i0 = 0;
				f = 0;
				i = 0;
				// Joins fields and fixed characters. A fixedchar cell adds the next fixed
				// character; otherwise the whole next field is appended and i jumps past its
				// length.
				for (i = 0; i < this._cellStateArr.Count; i++)
				{
					if ((f < _fixedChars.Length) && ((CellState)_cellStateArr[i] == CellState.fixedchar))
						_currentString += _fixedChars[f++];
					else if (i0 < _numFields)
					{
                        _currentString += _curFieldsArr[i0];
						i += _curFieldsArr[i0++].Length - 1;
					}
				}
				UpdateFields();
			}
		}

		// Maximum values of the fields
		public Double[] FieldMaximums
		{
			get
			{
				// Returns the internal array itself, so writing into it changes the limits without
				// the clamp in the setter.
				return _fieldMaxArr;
			}
			set
			{
				// Copies only as many values as both arrays hold. A maximum below the field's
				// current minimum is raised to it, and since each setter clamps against the other
				// array, the order of setting both decides the result when they conflict.
				for (int i = 0; (i < value.Length) && (i < _fieldMaxArr.Length); i++)
				{
					_fieldMaxArr[i] = value[i];
                    if (_fieldMaxArr[i] < _fieldMinArr[i])
                        _fieldMaxArr[i] = _fieldMinArr[i];
				}
			}
		}

		// Minimum values of the fields
		public Double[] FieldMinimums
		{
			get
			{
				return _fieldMinArr;
			}
			set
			{
				// Same partial copy; a minimum above the field's current maximum is lowered to it.
				for (int i = 0; (i < value.Length) && (i < _fieldMinArr.Length); i++)
				{
					_fieldMinArr[i] = value[i];
                    if (_fieldMinArr[i] > _fieldMaxArr[i])
                        _fieldMinArr[i] = _fieldMaxArr[i];
				}
			}
		}

		// Strings of all the fields
		public String[] FieldStrings
		{
			get
			{
				// Cuts each field out of the display by its start cell and length, so the sign
				// cell and decimal point are included, e.g. " 05" or "-05".
				string[] result = new string[NumFields];
				for (int i = 0; i < NumFields; i++)
					result[i] = _currentString.Substring(_fieldIndexArr[i], _fieldLenArr[i]);
				return result;
			}
		}

		// Values of all the fields as float
		public double[] FieldFloatValues
		{
			get
			{
				// Parses each field's stored text with the current culture after dropping a
				// leading positive sign; " 05" gives 5 and "-12.5" gives -12.5.
				double[] result = new double[NumFields];
				double newValue;

				for (int i = 0; i < NumFields; i++)
				{
					string fieldStr = _curFieldsArr[i];
					if (fieldStr[0] == _positiveChar)
					{
						char[] chr = { _positiveChar };
						fieldStr = fieldStr.TrimStart(chr);
					}
					newValue = Convert.ToDouble(fieldStr);
					result[i] = newValue;
				}
				return result;
			}
		}

		// Values of the fields
		public int[] FieldValues
		{
			get
			{
				// Parses as double and casts, which truncates toward zero: "12.7" gives 12 and
				// "-12.7" gives -12.
				int[] result = new int[NumFields];
				int newValue;
				double newNumber;

				for (int i = 0; i < NumFields; i++)
				{
					string fieldStr = _curFieldsArr[i];
					if (fieldStr[0] == _positiveChar)
					{
						char[] chr = { _positiveChar };
						fieldStr = fieldStr.TrimStart(chr);
					}
					newNumber = Convert.ToDouble(fieldStr);
					newValue = (int)newNumber;
					result[i] = newValue;
				}
				return result;
			}
		}

		// First selected cell
		public int FirstCellSelected
		{
			get
			{
                // Index of the first displayed selected cell, or -1; pending selection is ignored.
                for (int i = 0; i < _cellStateArr.Count; i++)
				{
                    if (_isCellSelectedArr[i])
                        return i;
				}

                return -1;
			}
		}

		// Format string of the control
		public string FormatString
		{
			get { return _formatString; }
			// Every new format reruns Reformat, which rebuilds the layout, resets the text to the
			// format's own digits and clears the selection.
			set
            { 
                _formatString = value;
                Reformat();
            }
		}

		// Flags fields to be negative
		public bool[] NegativeFields
		{
			get { return _negativeFieldsArr; }
			set
			{
				// A copy of the caller's array is kept. Reformat then rebuilds the layout with or
				// without sign cells and resets the text and selection.
				_negativeFieldsArr = new bool[value.Length];
				for (int i = 0; i < value.Length; i++)
					_negativeFieldsArr[i] = value[i];
                Reformat();
			}
		}

		// Number of fields
		public int NumFields
		{
			get { return _numFields; }
		}

		// Number of cells
		public int NumCells
		{
			get { return _numCells; }
		}

        // Precisions fo the fields
        public int[] PrecisionFields
        {
            get { return _precisionFieldsArr;  }
            set
            {
                // Precision adds a decimal point and that many digit cells after a field's digits.
                // As with NegativeFields, the layout, text and selection are rebuilt.
                _precisionFieldsArr = new int[value.Length];
                for (int i = 0; i < value.Length; i++)
                    _precisionFieldsArr[i] = value[i];
                Reformat();
            }
        }

		// Read-only flag
		public bool ReadOnly
		{
			get { return _readOnly; }
			set
			{
				this._readOnly = value;
			}
		}

		// Flags which fields will wrap around
		public bool[] WrapFields
		{
			get { return _wrapFieldsArr; }
			set
			{
				// Only copies the flags. No Reformat runs, so the layout and current text are
				// kept.
				_wrapFieldsArr = new bool[value.Length];
				for (int i = 0; i < value.Length; i++)
					_wrapFieldsArr[i] = value[i];
			}
		}

		/// <summary>
		/// Left empty so the background is never erased separately; OnPaint covers the whole client
		/// area with the buffered image.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

        /// <summary>
        /// Draws into the cached bitmap and then copies it to the screen in one call; the bitmap is
        /// recreated only when the size changes.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Pen pen;
            int w = this.Width;
            int h = this.Height;

            if (_bitmap == null || _bitmap.Width != w || _bitmap.Height != h)
            {
                if (_bitmap != null)
                    _bitmap.Dispose();
                _bitmap = new Bitmap(w, h);
            }
            Graphics g = Graphics.FromImage(_bitmap);
            pen = new Pen(Color.White);
            // When disabled on the full framework, the interior and the inner border rectangle use
            // ControlLight; otherwise both are white.
            if (!Enabled && BaseGlobals.FullFramework)
            {
                g.Clear(SystemColors.ControlLight);
                pen.Color = SystemColors.ControlLight;
            }
            else
                g.Clear(Color.White);
            // The full framework gets a sunken frame, with dark lines on the top and left edges
            // and light lines on the bottom and right; other platforms get a one-pixel black
            // frame.
            if (BaseGlobals.FullFramework)
            {
                g.DrawRectangle(pen, 2, 2, w - 5, h - 5);
                pen.Color = Color.White;
                g.DrawLine(pen, 0, h - 1, w - 1, h - 1);
                g.DrawLine(pen, w - 1, h - 1, w - 1, 0);
                pen.Color = SystemColors.Control;
                g.DrawLine(pen, 1, h - 2, w - 2, h - 2);
                g.DrawLine(pen, w - 2, h - 2, w - 2, 1);
                pen.Color = SystemColors.ControlDarkDark;
                g.DrawLine(pen, 1, 1, w - 3, 1);
                g.DrawLine(pen, 1, 1, 1, h - 3);
                pen.Color = SystemColors.ControlDark;
                g.DrawLine(pen, 0, 0, w - 2, 0);
                g.DrawLine(pen, 0, 0, 0, h - 2);
            }
            else
            {
                g.DrawRectangle(new Pen(Color.Black), 0, 0, w - 1, h - 1);
            }
            pen.Dispose();
            // all is true, so every cell is redrawn on each paint after the frame has cleared the
            // bitmap.
            RepaintCells(g, true);
            g.Dispose();
            e.Graphics.DrawImage(_bitmap, 0, 0);
        }

        // Reformat the user-defined format string
        private void Reformat()
        {
            // Layout builder run by FormatString, NegativeFields and PrecisionFields. It counts
            // fields, resizes the per-field arrays, assigns a state to every cell, and builds the
            // initial text and limits. The text is the format's own digits, so "23:59" shows 23:59
            // until CurrentString is set. Clearing _previousString forces a full repaint.
            if (_previousString != null)
                _previousString = null;
            int index = 0;
            char chr = '\0';
            bool isNumericStr = false;
            int len = 0;
            // Determine number of fields in format string
            _numFields = 0;
            // A field is each run of consecutive digits; "12:34.5" holds three fields.
            for (index = 0; index < _formatString.Length; index++)
            {
                chr = _formatString[index];
                if ((chr >= '0') && (chr <= '9'))
                {
                    if (!isNumericStr)
                    {
                        isNumericStr = true;
                        _numFields++;
                    }
                }
                else if (isNumericStr)
                    isNumericStr = false;
            }
            // Adjust length of arrays which are user-defined by number of fields
            if (_negativeFieldsArr == null)
                _negativeFieldsArr = new bool[_numFields];
            else
            {
                // When both the old array and the new count are non-zero, the first fields'
                // options are kept and any added fields get false or zero. The same resize is
                // repeated for the wrap, precision and minimum arrays.
                bool[] tmpNegativeArr = new bool[_numFields];
                for (int i = 0; (i < _numFields) && (i < _negativeFieldsArr.Length); i++)
                {
                    len = _numFields;
                    if (len > _negativeFieldsArr.Length)
                        len = _negativeFieldsArr.Length;
                    Array.Copy(_negativeFieldsArr, 0, tmpNegativeArr, 0, len);
                    _negativeFieldsArr = new bool[_numFields];
                    Array.Copy(tmpNegativeArr, 0, _negativeFieldsArr, 0, _numFields);
                }
            }
            if (_wrapFieldsArr == null)
                _wrapFieldsArr = new bool[_numFields];
            else
            {
                bool[] tmpWrapFields = new bool[_numFields];
                for (int i = 0; (i < _numFields) && (i < _wrapFieldsArr.Length); i++)
                {
                    len = _numFields;
                    if (len > _wrapFieldsArr.Length)
                        len = _wrapFieldsArr.Length;
                    Array.Copy(_wrapFieldsArr, 0, tmpWrapFields, 0, len);
                    _wrapFieldsArr = new bool[_numFields];
                    Array.Copy(tmpWrapFields, 0, _wrapFieldsArr, 0, _numFields);
                }
            }
            if (_precisionFieldsArr == null)
                _precisionFieldsArr = new int[_numFields];
            else
            {
                int[] tmpPrecisionArr = new int[_numFields];
                for (int i = 0; (i < _numFields) && (i < _precisionFieldsArr.Length); i++)
                {
                    len = _numFields;
                    if (len > _precisionFieldsArr.Length)
                        len = _precisionFieldsArr.Length;
                    Array.Copy(_precisionFieldsArr, 0, tmpPrecisionArr, 0, len);
                    _precisionFieldsArr = new int[_numFields];
                    Array.Copy(tmpPrecisionArr, 0, _precisionFieldsArr, 0, _numFields);
                }
            }
            if (_fieldMinArr == null)
                _fieldMinArr = new double[_numFields];
            else
            {
                double[] tmpMinArr = new double[_numFields];
                for (int i = 0; (i < _numFields) && (i < _fieldMinArr.Length); i++)
                {
                    len = _numFields;
                    if (len > _fieldMinArr.Length)
                        len = _fieldMinArr.Length;
                    Array.Copy(_fieldMinArr, 0, tmpMinArr, 0, len);
                    _fieldMinArr = new double[_numFields];
                    Array.Copy(tmpMinArr, 0, _fieldMinArr, 0, _numFields);
                }
            }
            // Start, length and text arrays are always rebuilt from scratch.
            _fieldIndexArr = new int[_numFields];
            _fieldLenArr = new int[_numFields];
            _curFieldsArr = new string[_numFields];

            // Create arrays of each cell
            _numCells = _formatString.Length;
            // Both state lists start empty. Each placement below either overwrites an existing
            // slot or appends, and y is the next cell to fill.
            _cellStateArr = new System.Collections.ArrayList(_formatString.Length);
            _updateCellStateArr = new System.Collections.ArrayList(_formatString.Length);
            bool isNegativeField = false;
            int ptPlaces = -1;
            int y = 0;
            int i0 = 0;
            len = 0;
            int numIndex = 0;
            _fixedChars = "";
            bool isFixedNext = false;

            // Loop through each field in the format string
            for (; i0 < NumFields; i0++)
            {
                // Each pass places one field's cells, along with any fixed characters before it.
                // It stops after the field's last digit, its decimal part, or the first fixed
                // character after it. E.g. "00:00" with precision {0,1}: field 0 fills cells 0-1
                // plus the ':' cell 2, and field 1 fills cells 3-4, a decimal point at 5 and one
                // digit at 6, giving the text "00:00.0".
                isNegativeField = _negativeFieldsArr[i0];
                ptPlaces = _precisionFieldsArr[i0];
                isNumericStr = false;
                bool isDecPt = false;
                string fieldFormatStr = "";

                // Loop through enough cells for all the fields and add them, 
                // along with the minus sign and decimal point if any
                while (y < _numCells)
                {
                    chr = _formatString[numIndex++];
                    if ((chr >= '0') && (chr <= '9'))
                    {
                        len++;
                        if (!isNumericStr)
                        {
                            isNumericStr = true;
                            // Beginning cell number of field
                            _fieldIndexArr[i0] = y;
                            // A negative field gets an extra positive-state sign cell ahead of its
                            // first digit. This grows the cell count and the field length by one
                            // and puts a space in the field text.
                            if (isNegativeField)
                            {
                                _numCells++;
                                len++;
                                _cellStateArr.Capacity = _numCells;
                                if (_cellStateArr.Count > y)
                                {
                                    _updateCellStateArr[y] = CellState.positive;
                                    _cellStateArr[y++] = CellState.positive;
                                }
                                else
                                {
                                    _updateCellStateArr.Add(CellState.positive);
                                    _cellStateArr.Add(CellState.positive);
                                    y++;
                                }
                                fieldFormatStr += " ";
                            }
                        }
                        if (_cellStateArr.Count > y)
                        {
                            _updateCellStateArr[y] = CellState.numeric;
                            _cellStateArr[y++] = CellState.numeric;
                        }
                        else
                        {
                            _updateCellStateArr.Add(CellState.numeric);
                            _cellStateArr.Add(CellState.numeric);
                            y++;
                        }
                        fieldFormatStr += chr;

                        // The format string ended inside this field, so its decimal part is added
                        // right after the last digit.
                        if ((y == _numCells) && (ptPlaces > 0))
                        {
                            isDecPt = true;
                        }
                    }
                    else
                    {
                        // Every non-digit goes into _fixedChars, even when its cell is placed
                        // later.
                        _fixedChars += chr;
                        if (isNumericStr)
                        {
                            isNumericStr = false;
                            // With precision, the separator that ended the field is held back by
                            // isFixedNext so the decimal point and fraction digits come first;
                            // "00:00" with precision {1,0} gives "00.0:00".
                            if (ptPlaces > 0)
                            {
                                isDecPt = true;
                                isFixedNext = true;
                            }
                            else
                            {
                                if (_cellStateArr.Count > y)
                                {
                                    _updateCellStateArr[y] = CellState.fixedchar;
                                    _cellStateArr[y++] = CellState.fixedchar;
                                }
                                else
                                {
                                    _updateCellStateArr.Add(CellState.fixedchar);
                                    _cellStateArr.Add(CellState.fixedchar);
                                    y++;
                                }
                                break;
                            }
                        }
                        else
                        {
                            if (_cellStateArr.Count > y)
                            {
                                _updateCellStateArr[y] = CellState.fixedchar;
                                _cellStateArr[y++] = CellState.fixedchar;
                            }
                            else
                            {
                                _updateCellStateArr.Add(CellState.fixedchar);
                                _cellStateArr.Add(CellState.fixedchar);
                                y++;
                            }
                        }
                    }
                    // Adds the decimal point cell and ptPlaces digit cells, extending the field
                    // pattern with the culture separator and zeros.
                    if (isDecPt)
                    {
                        _numCells += ptPlaces + 1;
                        _updateCellStateArr.Capacity = _numCells;
                        _cellStateArr.Capacity = _numCells;
                        fieldFormatStr += NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                        if (_cellStateArr.Count > y)
                        {
                            _updateCellStateArr[y] = CellState.decimalPt;
                            _cellStateArr[y++] = CellState.decimalPt;
                        }
                        else
                        {
                            _updateCellStateArr.Add(CellState.decimalPt);
                            _cellStateArr.Add(CellState.decimalPt);
                            y++;
                        }
                        len += ptPlaces + 1;
                        for (int j = 0; j < ptPlaces; j++)
                        {
                            fieldFormatStr += "0";
                            if (_cellStateArr.Count > y)
                            {
                                _updateCellStateArr[y] = CellState.numeric;
                                _cellStateArr[y++] = CellState.numeric;
                            }
                            else
                            {
                                _updateCellStateArr.Add(CellState.numeric);
                                _cellStateArr.Add(CellState.numeric);
                                y++;
                            }
                        }
                        if (isFixedNext)
                        {
                            isFixedNext = false;
                            if (_cellStateArr.Count > y)
                            {
                                _updateCellStateArr[y] = CellState.fixedchar;
                                _cellStateArr[y++] = CellState.fixedchar;
                            }
                            else
                            {
                                _updateCellStateArr.Add(CellState.fixedchar);
                                _cellStateArr.Add(CellState.fixedchar);
                                y++;
                            }
                        }
                        break;
                    }
                }
                // The field pattern becomes the field's initial text.
                _fieldLenArr[i0] = len;
                _curFieldsArr[i0] = fieldFormatStr;
                len = 0;
            }
            // Add any remaining fixed characters in the format string
            if (numIndex < _formatString.Length)
            {
                for (int j = numIndex; j < _formatString.Length; j++)
                {
                    _fixedChars += _formatString[j];
                    _updateCellStateArr.Add(CellState.fixedchar);
                    _cellStateArr.Add(CellState.fixedchar);
                }
            }
            // Adjust for fixed characters at end of string
            if (y < _numCells)
            {
                // Cells appended by the loop above did not advance y. This walks y to the end and
                // marks each remaining cell fixedchar.
                while (y < _numCells)
                {
                    _fixedChars += chr;
                    if (_cellStateArr.Count > y)
                    {
                        _updateCellStateArr[y] = CellState.fixedchar;
                        _cellStateArr[y++] = CellState.fixedchar;
                    }
                    else
                    {
                        _updateCellStateArr.Add(CellState.fixedchar);
                        _cellStateArr.Add(CellState.fixedchar);
                        y++;
                    }
                }
            }

            i0 = 0;
            index = 0;
            _currentString = "";
            // Builds the initial text. At a field's start cell the whole pattern is added and y
            // skips its length; other fixedchar cells take the next fixed character.
            for (y = 0; y < _numCells; y++)
            {
                if ((i0 < _numFields) && (y == _fieldIndexArr[i0]))
                {
                    _currentString += _curFieldsArr[i0];
                    y += _fieldLenArr[i0++] - 1;
                }
                else if ((CellState)_cellStateArr[y] == CellState.fixedchar)
                    _currentString += _fixedChars[index++];
            }

            // The maximum array is resized like the others. FieldFloatValues then parses the
            // patterns, so each zero maximum takes its field's digits: "23:59" defaults to limits
            // 23 and 59 while new minimums stay 0.
            double[] tmpMaxArr = new double[_numFields];
            if (_fieldMaxArr == null)
                _fieldMaxArr = new double[_numFields];
            else
            {
                for (int i = 0; (i < _numFields) && (i < _fieldMaxArr.Length); i++)
                {
                    len = _numFields;
                    if (len > _fieldMaxArr.Length)
                        len = _fieldMaxArr.Length;
                    Array.Copy(_fieldMaxArr, 0, tmpMaxArr, 0, len);
                    _fieldMaxArr = new double[_numFields];
                    Array.Copy(tmpMaxArr, 0, _fieldMaxArr, 0, _numFields);
                }
            }
            tmpMaxArr = FieldFloatValues;
            for (i0 = 0; i0 < _numFields; i0++)
            {
                if (_fieldMaxArr[i0] == 0)
                    _fieldMaxArr[i0] = tmpMaxArr[i0];
            }
            // Array of selected cells
            _isCellSelectedArr = new bool[_currentString.Length];
            // Array of changed selected cells
            _updateIsCellSelectedArr = new bool[_currentString.Length];
            // Both selection arrays are sized to the text and start cleared.
            for (i0 = 0; i0 < _isCellSelectedArr.Length; i0++)
                _isCellSelectedArr[i0] = _updateIsCellSelectedArr[i0] = false;
            // ResizeInputCtrl recomputes the character widths that painting and hit testing need
            // for the new text.
            ResizeInputCtrl();
        }

		// Update the decimal character
		public string UpdateDecimalChar(string fieldStr)
		{
			return fieldStr = fieldStr.Replace('.', _decimalChar);
		}

        // Format a field
        public string GetFieldNumericFormat(int field)
        {
            // Builds a custom format for one field by walking runs of non-fixed cells. Each
            // numeric cell adds "0", the decimal cell adds ".", and sign cells add nothing; cells
            // positive, numeric, numeric, decimalPt, numeric give "00.0". Returns null for a field
            // number that does not exist.
            string fmt = "";
            int fieldNum = -1;
            bool isNumeric = false;
            CellState cell = CellState.fixedchar;
            for (int i = 0; i < _cellStateArr.Count; i++)
            {
                cell = (CellState)_cellStateArr[i];
                if (cell != CellState.fixedchar)
                {
                    if (!isNumeric)
                    {
                        fieldNum++;
                        isNumeric = true;
                    }
                    if (fieldNum == field)
                    {
                        if (cell == CellState.numeric)
                            fmt += "0";
                        if (cell == CellState.decimalPt)
                            fmt += ".";
                    }
                }
                else
                    isNumeric = false;
            }
            if (fmt == null || fmt == "")
                return null;

            return fmt;
        }

        // Resize the control
        public virtual void ResizeInputCtrl()
        {
            // Width is each character's table width plus a one-pixel gap, plus a 12-pixel margin,
            // passed through BaseGlobals.Zoom; height is Zoom(20). "00:00" gives 4×6 + 2 + 5 + 12
            // = 43 before zooming.
            int w = 0;
            int len = 0;

            len = _currentString.Length;
            _charWidthsArr = new int[len];
            for (int i = 0; i < len; i++)
            {
                _charWidthsArr[i] = GetCharWidth(_currentString[i]);
                w += _charWidthsArr[i];
                w++;
            }
            this.Size = new Size(BaseGlobals.Zoom(12 + w), BaseGlobals.Zoom(20));
        }

        // Select the first field if none selected
        public void SetInitialSelection()
        {
            // Does nothing when read-only or when any cell is already shown selected. Otherwise it
            // marks every cell of field 0, sign cell included, as pending, and the repaint makes
            // that visible.
            int i = 0;

            if (ReadOnly)
                return;

            for (i = 0; i < this.CurrentString.Length; i++)
            {
                if (_isCellSelectedArr[i])
                    return;
            }
            i = _fieldIndexArr[0];
            for (; i < _fieldIndexArr[0] + _fieldLenArr[0]; i++)
                _updateIsCellSelectedArr[i] = true;
            UpdateFields();
        }

        // Unselect all fields
        public void ClearSelections(object sender, EventArgs e)
        {
            // Has the event-handler signature so it can be attached to an event. Only cells shown
            // as selected are cleared in the pending array, and the repaint applies that.
            for (int i = 0; i < this.CurrentString.Length; i++)
            {
                if (_isCellSelectedArr[i])
                    _updateIsCellSelectedArr[i] = false;
            }
            UpdateFields();
        }

        // Call the OnPaint method
        public void UpdateFields()
        {
            // Refresh repaints at once, and painting is what copies the pending selection into the
            // displayed one.
            this.Refresh();
        }

        // Increment the selected field
        public void Increment()
        {
            // An empty result means no cell is selected, and the text is left alone. New digits go
            // through SetSelectedString and so through clamping. The event fires on every call,
            // even when nothing changed.
            string str = IncrementSelectedString();
            if (str != "")
                SetSelectedString(str);
            this.Refresh();
            if (this.IncrementEvent != null)
                this.IncrementEvent.Invoke();
        }

        // Decrement the selected field
        public void Decrement()
        {
            // Mirrors Increment using DecrementSelectedString and DecrementEvent.
            string str = DecrementSelectedString();
            if (str != "")
                SetSelectedString(str);
            this.Refresh();
            if (this.DecrementEvent != null)
                this.DecrementEvent.Invoke();
        }

        // Get the string of a selected field
        public string GetSelectedString()
        {
            string str = "";

            // Collects the contiguous run of displayed selected cells starting at the first one,
            // then removes spaces so a blank sign cell drops out: " 05" yields "05" and "-05"
            // stays. The loop stops at the first unselected cell or the text end, and does not run
            // when FirstCellSelected is -1.
            for (int i = FirstCellSelected; i >= 0; i++)
            {
                if ((i >= _isCellSelectedArr.Length) || !_isCellSelectedArr[i])
                    break;

                str += _currentString[i];
            }
            str = str.Replace(" ", "");

            return str;
        }

        // Get the value of the selected field
        public double GetSelectedValue()
        {
            // Parse failures, including an empty selection, show a message box and return 0.
            string str = GetSelectedString();
            try
            {
                double value1 = Convert.ToDouble(str);

                return value1;
            }
            catch
            {
                MessageBox.Show("Exception in GetSelectedValue()");
            }
            return 0;
        }

        // Set the string of a selected field
        public void SetSelectedString(string str)
        {
            // Walks the display and replaces each cell selected in either array with the next
            // character of str; once str is used up, original characters remain. Spaces are then
            // removed and the result goes through the CurrentString setter, which re-parses, pads
            // and clamps every field. "12:34" with cells 3-4 selected and str "59" gives "12:59".
            string newStr = "";
            string currentStr = this._currentString;
            int strIndex = 0;
            for (int j = 0, cell = 0; cell < currentStr.Length - j; cell++)
            {
                if (this._isCellSelectedArr[cell] || this._updateIsCellSelectedArr[cell])
                {
                    if (strIndex < str.Length)
                    {
                        newStr += str[strIndex++];
                        continue;
                    }
                }
                newStr += currentStr[cell];
            }
            newStr = newStr.Replace(" ", "");
            this.CurrentString = newStr;
        }

        // Test is the first digit of a selected field is selected
		private bool IsFirstDigitSelected()
		{
			// Finds the selected field's start and steps over its sign cell when the field is
			// negative and that cell is in positive or negative state. Returns whether that first
			// digit cell is shown selected, or false when no field is selected.
			int fieldSelected = FieldSelected;
			if (fieldSelected >= 0)
			{
				int curCell = _fieldIndexArr[fieldSelected];
				if (_negativeFieldsArr[fieldSelected])
				{
					if ((CellState)_updateCellStateArr[curCell] == CellState.positive ||
						(CellState)_updateCellStateArr[curCell] == CellState.negative)
						curCell++;
				}
				if (_isCellSelectedArr[curCell])
					return true;
			}
			return false;
		}

        // Test if string is negative
		private bool IsSelectedStringNegative()
		{
			double val = Convert.ToDouble(StringSelected.Replace(" ", ""));
			if (val < 0)
				return true;
			return false;
		}

        // Increase the value of the control's string
        private string IncrementSelectedString()
        {
            // Adds one by digit arithmetic on the selected text, going from the rightmost digit
            // leftward and carrying while startIncr is set. When the field's first digit is
            // selected the sign may change; otherwise only digits roll. Errors are caught and
            // shown in a message box, and the text built so far is returned.
            int cell;
            int num;
            bool startIncr;
            int j;
            char nextDigit;
            string str, strVal;
            string str2 = GetSelectedString();

            // An empty selection returns "" so Increment changes nothing.
            if (str2 == "")
                return str2;
            try
            {
                startIncr = true;
                num = 0;
                cell = 0;
                int n = 0;
                bool wrapField = _wrapFieldsArr[this.FieldSelected];

                if (IsFirstDigitSelected())
                {
                    startIncr = true;
                    num = 0;
                    cell = 0;
                    double numValue = Convert.ToDouble(str2);
                    bool canBeNegative = _negativeFieldsArr[this.FieldSelected];
                    bool isPositive = false;
                    // isPositive is set when the value is below zero and the field allows a sign.
                    // The step then subtracts one from the magnitude, moving toward zero.
                    if ((numValue < 0) && canBeNegative)
                        isPositive = true;                     

                    // n skips a leading sign so the loop never treats the sign position as a
                    // digit.
                    if ((str2[0] < '0') || (str2[0] > '9'))
                        n++;
                    for (cell = str2.Length - 1; (cell >= n) && startIncr; cell--)
                    {
                        char nextDig2 = str2[cell];
                        if ((nextDig2 >= '0') && (nextDig2 <= '9'))
                        {
                            num = Convert.ToInt32(nextDig2) - '0';
                            if (startIncr)
                            {
                                if (isPositive)
                                    num--;
                                else
                                    num++;
                                startIncr = false;
                            }
                            // A borrow below 0 on a non-leading digit becomes 9 and continues
                            // leftward; "-10" gives "-09". At the leading digit the value is
                            // negated when the field can be negative and isPositive is clear;
                            // otherwise it becomes 0, or 9 when the field wraps.
                            if (num < 0)
                            {
                                if (cell > n)
                                {
                                    num = 9;
                                    startIncr = true;
                                }
                                else
                                {
                                    if (!isPositive && canBeNegative)
                                        num = -num;
                                    else
                                    {
                                        num = 0;
                                        if (wrapField)
                                            num = 9;
                                    }
                                }
                            }
                            else if (num > 9)
                            {
                                // A carry past 9 gives 0 when the field wraps. Without wrap the
                                // digit stays 9 only if every character to its left is a space,
                                // minus or 9, so the value saturates: "99" stays "99" while "09"
                                // carries into "10". With wrap "99" becomes "00".
                                startIncr = true;
                                num = 0;
                                if (!wrapField)
                                    num = 9;
                                if (cell > 0 && !wrapField)
                                {
                                    for (j = 0; j < cell; j++)
                                    {
                                        if ((str2[j] != ' ') && (str2[j] != _negativeChar) && str2[j] != '9')
                                            num = 0;
                                    }
                                }
                            }
                            // The new digit replaces the old one in place: insert it, then remove
                            // the character that followed.
                            strVal = num.ToString();
                            str2 = str2.Insert(cell, strVal);
                            str2 = str2.Remove(cell + strVal.Length, 1);
                            // Once the magnitude is all zeros the value is no longer negative, so
                            // the minus is swapped for a space and the sign cell is deselected;
                            // "-01" steps to " 00". While the value stays negative, a missing
                            // minus is restored and the sign cell is selected.
                            bool allZeros = true;
                            j = 0;
                            if (isPositive && str2[0] == _negativeChar)
                                j++;
                            for (; j < str2.Length; j++)
                            {
                                if (str2[j] != '0')
                                    allZeros = false;
                            }
                            if (isPositive && allZeros)
                                isPositive = false;

                            if (isPositive && (str2[0] != _negativeChar))
                            {
                                str = "";
                                str += _negativeChar;
                                str2 = str2.Insert(0, str);
                                _updateIsCellSelectedArr[_fieldIndexArr[this.FieldSelected]] = true;
                            }
                            else if ((!isPositive) && (str2[0] == _negativeChar))
                            {
                                str2 = str2.Remove(0, 1);
                                str2 = str2.Insert(0, " ");
                                _updateIsCellSelectedArr[_fieldIndexArr[this.FieldSelected]] = false;
                            }
                        }
                    }
                }
                else // Don't allow changing sign using the +/- signa
                {
                    // Without the first digit selected, only the selected digits roll, and a carry
                    // out of the leftmost one is dropped: "9" becomes "0" with wrap and stays "9"
                    // without.
                    startIncr = true;
                    num = 0;
                    cell = 0;
                    for (cell = str2.Length - 1; (cell >= 0) && startIncr; cell--)
                    {
                        nextDigit = str2[cell];
                        if ((nextDigit >= '0') && (nextDigit <= '9'))
                        {
                            num = Convert.ToInt32(nextDigit) - '0';
                            if (startIncr)
                            {
                                num++;
                                startIncr = false;
                            }
                            if (num < 0)
                            {
                                num = 9;
                                if (cell > 0)
                                    startIncr = true;
                            }
                            else if (num > 9)
                            {
                                startIncr = true;
                                num = 0;
                                if (!wrapField)
                                    num = 9;
                                if (cell > 0 && !wrapField)
                                {
                                    for (j = 0; j < cell; j++)
                                    {
                                        if ((str2[j] != ' ') && (str2[j] != _negativeChar) && str2[j] != '9')
                                            num = 0;
                                    }
                                }
                            }
                            strVal = num.ToString();
                            str2 = str2.Insert(cell, strVal);
                            str2 = str2.Remove(cell + strVal.Length, 1);
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show("Exception: DecrementSelectedString()");
            }
            return str2;
        }

        // Decrease the value of the control's string
        private string DecrementSelectedString()
        {
            // Subtracts one with the same two modes, digit arithmetic and error handling as
            // IncrementSelectedString.
            int cell;
            char nextDigit;
            int num;
            bool startDecr;
            string str, strVal;
            string str2 = GetSelectedString();

            if (str2 == "")
                return str2;
            try
            {
                startDecr = true;
                num = 0;
                cell = 0;
                int n = 0;
                bool wrapField = _wrapFieldsArr[this.FieldSelected];

                if (IsFirstDigitSelected())
                {
                    startDecr = true;
                    num = 0;
                    cell = 0;
                    double numValue = Convert.ToDouble(str2);
                    bool canBeNegative = _negativeFieldsArr[this.FieldSelected];
                    bool isPositive = false;
                    // A zero or negative value in a sign-allowed field steps away from zero, so
                    // "00" becomes "-01" with the minus added and the sign cell selected.
                    if ((numValue <= 0) && canBeNegative)
                        isPositive = true;

                    if ((str2[0] < '0') || (str2[0] > '9'))
                        n++;
                    for (cell = str2.Length - 1; (cell >= n) && startDecr; cell--)
                    {
                        char nextDig2 = str2[cell];
                        if ((nextDig2 >= '0') && (nextDig2 <= '9'))
                        {
                            num = Convert.ToInt32(nextDig2) - '0';
                            if (startDecr)
                            {
                                if (isPositive)
                                    num++;
                                else
                                    num--;
                                startDecr = false;
                            }
                            // A borrow below 0 on a non-leading digit gives 9 and borrows further.
                            // Without wrap it gives 0 unless a digit to its left is 1-9, so "00"
                            // in a field that cannot be negative stays "00" and "10" becomes "09".
                            if (num < 0)
                            {
                                if (cell > n)
                                {
                                    num = 9;
                                    if (!wrapField)
                                    {
                                        num = 0;
                                        for (int l = 0; l < cell; l++)
                                        {
                                            if (str2[l] > '0' && str2[l] <= '9')
                                                num = 9;
                                        }
                                    }
                                    startDecr = true;
                                }
                                else
                                {
                                    if (!isPositive && canBeNegative)
                                        num = -num;
                                    else
                                    {
                                        num = 0;
                                        if (wrapField)
                                            num = 9;
                                    }
                                }
                            }
                            else if (num > 9)
                            {
                                // When stepping away from zero, a carry past 9 gives 0 and
                                // continues, so "-09" becomes "-10"; a text of all 9s keeps 9. At
                                // the leading digit the result is 9, and in a wrapping field the
                                // sign flips.
                                if (cell > n)
                                {
                                    bool allZeros = true;
                                    int l = 0;
                                    if (isPositive && str2[0] == _negativeChar)
                                        l++;
                                    for (; l < str2.Length; l++)
                                    {
                                        if (str2[l] != '9')
                                            allZeros = false;
                                    }
                                    num -= 10;
                                    if (allZeros)
                                        num = 9;
                                    startDecr = true;
                                }
                                else
                                {
                                    num = 9;
                                    if (isPositive && wrapField)
                                        isPositive = false;
                                    else if (wrapField && canBeNegative)
                                        isPositive = true;
                                }
                            }
                            // Same in-place digit replacement and sign update as in
                            // IncrementSelectedString.
                            strVal = num.ToString();
                            str2 = str2.Insert(cell, strVal);
                            str2 = str2.Remove(cell + strVal.Length, 1);
                            if (isPositive && (str2[0] != _negativeChar))
                            {
                                str = "";
                                str += _negativeChar;
                                str2 = str2.Insert(0, str);
                                _updateIsCellSelectedArr[_fieldIndexArr[this.FieldSelected]] = true;
                            }
                            else if ((!isPositive) && (str2[0] == _negativeChar))
                            {
                                str2 = str2.Remove(0, 1);
                                str2 = str2.Insert(0, " ");
                                _updateIsCellSelectedArr[_fieldIndexArr[this.FieldSelected]] = false;
                            }
                        }
                    }
                }
                else // Don't allow changing sign using the +/- sign
                {
                    // Without the first digit selected, only digits roll downward, and a borrow
                    // out of the leftmost selected digit wraps it to 9: "0" becomes "9" and "10"
                    // becomes "09". The CurrentString setter then applies the field limits.
                    startDecr = true;
                    num = 0;
                    cell = 0;
                    for (cell = str2.Length - 1; (cell >= 0) && startDecr; cell--)
                    {
                        nextDigit = str2[cell];
                        if ((nextDigit >= '0') && (nextDigit <= '9'))
                        {
                            num = Convert.ToInt32(nextDigit) - '0';
                            if (startDecr)
                            {
                                num--;
                                startDecr = false;
                            }
                            if (num < 0)
                            {
                                num = 9;
                                if (cell > 0)
                                    startDecr = true;
                            }
                            else if (num > 9)
                            {
                                startDecr = true;
                                num -= 10;
                            }
                            strVal = num.ToString();
                            str2 = str2.Insert(cell, strVal);
                            str2 = str2.Remove(cell + strVal.Length, 1);
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show("Exception: DecrementSelectedString()");
            }
            return str2;
        }

        // Returns the max value for the selected field
        public string GetSelectedStringMax()
        {
            // Formats the field maximum with ToString and returns its characters at the selected
            // cells' offsets from the field start, up to the first unselected cell. With maximum
            // 59 and only the field's second cell selected, it returns "9". Returns null when no
            // field is selected.
            string maxVal;
            string str, str2;
            int j, k;
            int field = this.FieldSelected;
            if (field < 0)
                return null;

            maxVal = _fieldMaxArr[field].ToString();
            str = _curFieldsArr[field].ToString();
            str2 = "";
            j = this.FirstCellSelected - _fieldIndexArr[field];
            for (k = this.FirstCellSelected; k < _isCellSelectedArr.Length; k++)
            {
                if (!_isCellSelectedArr[k])
                    break;

                str2 += maxVal[j];
                j++;
            }
            return str2;
        }

        // Returns the minimum value for the field
        public string GetSelectedStringMin()
        {
            // Same lookup for the minimum, with bounds checks: offsets outside the minimum's text
            // are skipped, and "" is returned when no field is selected.
            string maxVal, str, str2;
            int fieldSelected = this.FieldSelected;
            if (fieldSelected < 0)
                return "";

            maxVal = _fieldMinArr[fieldSelected].ToString();
            str = _curFieldsArr[fieldSelected].ToString();
            str2 = "";
            int start = _fieldIndexArr[fieldSelected];
            for (int j = FirstCellSelected; j >= 0 && j < start + str.Length && j < _isCellSelectedArr.Length; j++)
            {
                if (_isCellSelectedArr[j] && j - start >= 0 && j - start < maxVal.Length)
                    str2 += maxVal[j - start];
            }
            return str2;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A left click on a digit or decimal cell that is not a blank sign cell clears the
            // pending selection and decides what the click means. On a field showing exactly one
            // selected non-minus cell it arms whole-field selection for mouse-up. Inside a wider
            // selection it narrows the selection to that cell as a new drag anchor. On an
            // unselected cell it selects just that cell and anchors the drag there.
            int clickedCell;
            int field;
            int i;
            int isSelected;

            base.OnMouseDown(e);
            _keyPressIndex = 0;
            if (_readOnly)
                return;

            if (e.Button == MouseButtons.Left)
            { 
                base.OnMouseDown(e);
                clickedCell = GetCellNum(new Point(e.X, e.Y));
                if ((CellState)_cellStateArr[clickedCell] != CellState.fixedchar && _currentString[clickedCell] != ' ')
                {
                    for (int j = 0; j < NumCells; j++)
                        _updateIsCellSelectedArr[j] = false;
                    if (_isCellSelectedArr[clickedCell])
                    {
                        field = -1;
                        isSelected = 0;
                        // The field is the last one whose start cell is at or before the clicked
                        // cell.
                        for (int j = 0; j < _fieldIndexArr.Length; j++)
                        {
                            if (clickedCell >= _fieldIndexArr[j])
                                field = j;
                        }
                        for (i = _fieldIndexArr[field]; i < _fieldIndexArr[field] + _fieldLenArr[field]; i++)
                        {
                            if (_isCellSelectedArr[i] && _currentString[i] != _negativeChar)
                                isSelected++;
                        }
                        if (isSelected == 1)
                        {
                            _selectEntireField = true;
                            _entireField = field;
                        }

                        if (isSelected > 1)
                        {
                            _firstCell = _lastCell = clickedCell;

                            for (i = _fieldIndexArr[field]; i < _fieldIndexArr[field] + _fieldLenArr[field]; i++)
                            {
                                _updateIsCellSelectedArr[i] = false;
                                if (i == clickedCell)
                                    _updateIsCellSelectedArr[i] = true;
                            }
                        }
                    }
                    else
                    {
                        _updateIsCellSelectedArr[clickedCell] = true;

                        if ((_negativeFieldsArr != null) && (_negativeFieldsArr.Length > FieldSelected) && _negativeFieldsArr[FieldSelected] &&
                            ((clickedCell > 0) && (clickedCell < _fieldIndexArr[FieldSelected])))
                        {
                            clickedCell--;
                            _updateIsCellSelectedArr[clickedCell] = false;
                        }
                        _firstCell = clickedCell;
                    }
                }

                // SelectNegativeSign keeps a shown minus selected together with the first digit;
                // _mousePressed lets OnMouseMove extend the selection.
                SelectNegativeSign();
				UpdateFields();
				_mousePressed = true;
			}
		}

        // If first character in a positive numeric field is the negative sign, select it
		private void SelectNegativeSign()
		{
			// Acts only when the selected field may be negative and its sign cell shows a minus.
			// If either the sign cell or the first digit is pending selection, both are marked, so
			// the minus and first digit are selected together.
			int index = 0;

			if (FieldSelected < 0)
				return;
			if ((_negativeFieldsArr != null) && (_negativeFieldsArr.Length > FieldSelected) && _negativeFieldsArr[FieldSelected])
			{
				index = _fieldIndexArr[FieldSelected];
				if (_currentString[index] == _negativeChar)
				{
					if (_updateIsCellSelectedArr[index] || _updateIsCellSelectedArr[index + 1])
					{
						_updateIsCellSelectedArr[index] = _updateIsCellSelectedArr[index + 1] = true;
					}
				}
			}
		}

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Ends a press. Over a non-fixed cell, an armed whole-field selection marks every cell
            // from the field start, skipping a blank sign cell, through its end, and the drag
            // anchors are then reset; over a fixed character the method returns early instead.
            base.OnMouseUp(e);
            _keyPressIndex = 0;
            if (_readOnly)
                return;

            if ((e.Button == MouseButtons.Left) && _mousePressed)
            {
				_mousePressed = false;

				int clickedCell = GetCellNum(new System.Drawing.Point(e.X, e.Y));
                
				if ((CellState)_updateCellStateArr[clickedCell] == CellState.fixedchar)
                    return;

                if (_selectEntireField && _entireField >= 0)
                {
                    _firstCell = _fieldIndexArr[_entireField];
                    if (_currentString[_firstCell] == ' ')
                        _firstCell++;
                    _lastCell = _fieldIndexArr[_entireField] + _fieldLenArr[_entireField];

                    for (int j = _firstCell; j < _lastCell; j++)
                        _updateIsCellSelectedArr[j] = true;

                    UpdateFields();
                    _selectEntireField = false;
                    _entireField = -1;
                }
                _firstCell = _lastCell = -1;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While the left button is held after a press, the selection grows from _firstCell to
            // the cell under the pointer. Fixed cells, blank sign cells and cells before the
            // selected field are ignored. The end point stops before the first fixed cell in
            // either direction, so a drag cannot cross into another field.
            base.OnMouseMove(e);
            if (_readOnly)
                return;
            if (_mousePressed && (e.Button == MouseButtons.Left))
            {
                int cell = GetCellNum(new System.Drawing.Point(e.X, e.Y));
                if (cell != _firstCell)
                {
                    _selectEntireField = false;
                    _entireField = -1;
                }
                if ((CellState)_updateCellStateArr[cell] == CellState.fixedchar || _currentString[cell] == ' ')
                    return;

                if (FieldSelected >= 0 && cell < _fieldIndexArr[FieldSelected])
                    return;
                if (_firstCell < 0)
                {
                    _firstCell = cell;
                    _lastCell = cell;
                }
				else if (_firstCell <= cell)
				{
					for (int j = _firstCell; j <= cell; j++)
					{
						if ((CellState)_cellStateArr[j] == CellState.fixedchar)
							break;
						_lastCell = j;
					}
				}
				else if (_firstCell > cell)
				{
					for (int j = _firstCell; j >= cell; j--)
					{
						if ((CellState)_cellStateArr[j] == CellState.fixedchar)
							break;
						_lastCell = j;
					}
				}

				// Rewrites the pending selection for every non-fixed cell: cells between the two
				// anchors, in either order, are selected and all others cleared. Fixed cells keep
				// their state.
				for (int j = 0; j < NumCells; j++)
				{
					if ((CellState)_cellStateArr[j] != CellState.fixedchar)
					{
						if (_lastCell <= _firstCell)
						{
							if (j > _firstCell || j < _lastCell)
								_updateIsCellSelectedArr[j] = false;
							else if (j <= _firstCell && j >= _lastCell)
								_updateIsCellSelectedArr[j] = true;
						}
						else
						{
							if (j < _firstCell || j > _lastCell)
								_updateIsCellSelectedArr[j] = false;
							else if (j >= _firstCell && j <= _lastCell)
								_updateIsCellSelectedArr[j] = true;
						}
					}
				}
				SelectNegativeSign();
                UpdateFields();
            }            
        }

        // Given the mouse position return the cell index where mouse was clicked
        protected virtual int GetCellNum(Point pt)
        {
            // Subtracts a zoomed 7-pixel left margin, then adds each cell's zoomed width plus one
            // until the running right edge reaches the pointer; points past the end map to the
            // last cell. If Zoom returns its argument, widths 6, 6, 2 and x = 17 give relX 10,
            // first edge 7, second edge 14, so cell 1.
            int relX = pt.X - BaseGlobals.Zoom(7);
            if (relX < 0) relX = 0;
            int cellNum = 0;

            int spot = BaseGlobals.Zoom(_charWidthsArr[0] + 1);
            for (int i = 1; i < NumCells; i++)
            {
                if (spot >= relX) return cellNum;
                spot += BaseGlobals.Zoom(_charWidthsArr[i] + 1);
                cellNum++;
            }
            return cellNum;
        }

        // Repaint all the characters in the control
        protected virtual void RepaintCells(Graphics g, bool all)
        {
            // Draws cells left to right from x = 6, advancing by width plus one. A cell is redrawn
            // when its pending and shown selection differ, its character changed since the last
            // paint, or all is set; selected cells get a highlight background with white text.
            // Each redrawn cell's shown flag takes the pending value, and the current text becomes
            // _previousString.
            int startX = 0;
            const int startY = 3;
            int charHeight = (int)(this.Height / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor) - 6);
            Color LightGrayColor, WhiteColor, BlueColor, BlackColor;
            Color fillColor;
            Color charColor;
            SolidBrush brush;
            string outChar;

            startX = 6;

            LightGrayColor = SystemColors.ControlLight;
            WhiteColor = Color.White;
            BlueColor = System.Drawing.SystemColors.Highlight;
            BlackColor = Color.Black;
            fillColor = WhiteColor;
            charColor = BlackColor;
            // While disabled, the pending selection is reset to the shown one, so selection
            // changes are not drawn, and the text uses the gray colour.
            if (!Enabled)
            {
                if (BaseGlobals.FullFramework)
                    fillColor = LightGrayColor;
                charColor = SystemColors.GrayText;
                for (int i = 0; i < NumCells; i++)
                    _updateIsCellSelectedArr[i] = _isCellSelectedArr[i];
            }
            
            // The first paint after Reformat has no previous text, so every cell is drawn.
            if (_previousString == null)
            {
                _previousString = CurrentString;
                all = true;
            }
            
            brush = new SolidBrush(charColor);
            for (int i = 0; i < NumCells; i++)
            {
                if ((_updateIsCellSelectedArr[i] != _isCellSelectedArr[i]) || _previousString[i] != _currentString[i] || all)
                {
                    int offset = 0;
                    // On other platforms, cell backgrounds are shifted two pixels left.
                    if (!BaseGlobals.FullFramework)
                        offset = -2;
                    if (!_updateIsCellSelectedArr[i])
                    {
                        char ch = _currentString[i];

                        BaseGlobals.FillRectangle(g, fillColor, startX + 2 + offset, startY, GetCharWidth(ch) + 1, charHeight, false);
                        outChar = new string(ch, 1);
                        brush.Color = charColor;
                        g.DrawString(outChar, Font, brush, BaseGlobals.MultiAdjust(startX, true, true), BaseGlobals.MultiAdjust(startY, true, true));
                    }
                    else
                    {
                        char ch = _currentString[i];

                        BaseGlobals.FillRectangle(g, BlueColor, startX + 2 + offset, startY, GetCharWidth(ch) + 1, charHeight, false);
                        outChar = new string(ch, 1);
                        brush.Color = WhiteColor;
                        g.DrawString(outChar, Font, brush, BaseGlobals.MultiAdjust(startX, true, true), BaseGlobals.MultiAdjust(startY, true, true));
                    }
                    _isCellSelectedArr[i] = _updateIsCellSelectedArr[i];
                }
                startX += _charWidthsArr[i] + 1;
            }
            brush.Dispose();
            _previousString = _currentString;
        }

		// Keypress handler
		public void InputKeyPress(KeyPressEventArgs e)
		{
			// Does nothing when read-only or for a non-digit key. The digit replaces the character
			// at _keyPressIndex in the selected text, skipping a leading minus or a separator at
			// that spot, and is written back through SetSelectedString. With "59" selected, typing
			// 1 gives "19", then typing 2 gives "12" and the position wraps to 0. KeyInputEvent
			// fires only when the text changed.
			bool negSelected = false; 
			bool decSelected = false;
			int strLen = 0;
            string str;
			
			if (_readOnly)
				return;
			char ch = e.KeyChar;
			if ((ch < '0') || (ch > '9'))
				return;

            str = GetSelectedString();
            string str2 = "";
            strLen = str.Length;
            if (strLen > 0)
            {
                for (int i = 0; i < strLen; i++)
                {
                    if (i == _keyPressIndex)
                    {
                        if (i == 0 && str[i] == _negativeChar)
                        {
                            negSelected = true;
                            str2 += _negativeChar;
                            i++;
                        }
                        if (str[i] == _decimalChar)
                        {
                            decSelected = true;
                            str2 += _decimalChar;
                            i++;
                        }
                        str2 += ch;
                    }
                    else
                        str2 += str[i];
                }
                SetSelectedString(str2);
                Refresh();

                // The position moves past the typed digit plus any skipped minus or separator, and
                // returns to 0 at the end of the selection; "-05" with 3 typed gives "-35" and
                // position 2.
                _keyPressIndex++;
                if (negSelected)
                    _keyPressIndex++;
                if (decSelected)
                    _keyPressIndex++;

                if (_keyPressIndex >= strLen)
                    _keyPressIndex = 0;

                if (str != str2)
                {
                    if (this.KeyInputEvent != null)
                        this.KeyInputEvent.Invoke();
                }
            }
        }

        // Handle enabled change
        private void NumericInputEnabledChanged(object sender, EventArgs e)
		{
			// Clears both selection arrays and repaints at once, so the control shows no selection
			// after its enabled state changes.
			int i;

			for (i = 0; i < _updateIsCellSelectedArr.Length; i++)
				_updateIsCellSelectedArr[i] = false;
			
			for (i = 0; i < _isCellSelectedArr.Length; i++)
				_isCellSelectedArr[i] = false;

			Invalidate();
			Update();
		}

        // Returns the width in pixels of the character being passed
        protected int GetCharWidth(char ch)
        {
            // Looks the character up in groups of fixed pixel widths, trying narrow groups first,
            // and returns the width of the first group that holds it. Any digit gives 6, ':' and
            // '.' give 2, and space and minus give 4; a character in no group gives 0.
            string oneChar = "!.,:;";
            string oneChar2 = "il`";
            string oneChar3 = "Ijrt[] -";
            string oneChar4 = "cEFfJLsz/\\?";
            string oneChar5 = "aBCbdeghKkNnoPpqSTuVvXxYyZ0123456789{}~$*";
            string oneChar6 = "ADGHOQRU+<>_^";
            string oneChar7 = "w#&";
            string oneChar8 = "M@";
            string oneChar9 = "Wm";
            string oneChar10 = "%";

			string oneChar11 = "!.,:;";
			string oneChar12 = "il`";
			string oneChar13 = "Ijrt[]- ";
			string oneChar14 = "cEFfJLsz/\\?";
			string oneChar15 = "aBCbdeghKkNnoPpqSTuVvXxYyZ0123456789{}~$*";
			string oneChar16 = "ADGHOQRU+<>_^";
			string oneChar17 = "w#&";
			string oneChar18 = "M@";
			string oneChar19 = "Wm";
			string oneChar20 = "%";

            string wChar = oneChar;

            for (int i = 2; i <= 12; i++)
            {
                switch (i)
                {
                    case 2:
                        wChar = BaseGlobals.FullFramework ? oneChar : oneChar11; 
                        if (wChar.IndexOf(ch) >= 0) return 2;
                        break;
                    case 3:
                        wChar = BaseGlobals.FullFramework ? oneChar2 : oneChar12;
						if (oneChar2.IndexOf(ch) >= 0) return 3;
                        break;
                    case 4:
                        wChar = BaseGlobals.FullFramework ? oneChar3 : oneChar13; 
                        if (oneChar3.IndexOf(ch) >= 0) return 4;
                        break;
                    case 5:
                        wChar = BaseGlobals.FullFramework ? oneChar4 : oneChar14; 
                        if (oneChar4.IndexOf(ch) >= 0) return 5;
                        break;
                    case 6:
                        wChar = BaseGlobals.FullFramework ? oneChar5 : oneChar15;
						if (oneChar5.IndexOf(ch) >= 0) return 6;
                        break;
                    case 7:
                        wChar = BaseGlobals.FullFramework ? oneChar6 : oneChar16; 
                        if (oneChar6.IndexOf(ch) >= 0) return 7;
                        break;
                    case 8:
                        wChar = BaseGlobals.FullFramework ? oneChar7 : oneChar17; 
                        if (oneChar7.IndexOf(ch) >= 0) return 8;
                        break;
                    case 9:
                        wChar = BaseGlobals.FullFramework ? oneChar8 : oneChar18;
						if (oneChar8.IndexOf(ch) >= 0) return 9;
                        break;
                    case 10:
                        wChar = BaseGlobals.FullFramework ? oneChar9 : oneChar19; 
                        if (oneChar9.IndexOf(ch) >= 0) return 10;
                        break;
                    case 12:
                        wChar = BaseGlobals.FullFramework ? oneChar10 : oneChar20; 
                        if (oneChar10.IndexOf(ch) >= 0) return 12;
                        break;
                }
            }
            return 0;
        }

        // Returns field index given cell index
        private int GetFieldOfCell(int cell)
        {
            // Returns the first field whose range from start to start plus length contains the
            // cell, both ends included. Returns -1 when the arrays are missing or do not match the
            // field count.
            if (_fieldIndexArr != null && _fieldIndexArr.Length == NumFields)
            {
                for (int i = 0; i < NumFields; i++)
                {
                    int start = _fieldIndexArr[i];
                    int end = start + _fieldLenArr[i];
                    if (cell >= start && cell <= end)
                        return i;
                }
            }
            return -1;
        }

        // Refresh the control and resize if necessary
        public void Magnify()
        {
            // Recomputes character widths and the control size through ResizeInputCtrl, picking up
            // the current BaseGlobals zoom values.
            ResizeInputCtrl();
        }
    }
}
