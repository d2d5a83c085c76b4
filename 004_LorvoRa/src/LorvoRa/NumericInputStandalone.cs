using System;

using System.Drawing;

using System.Windows.Forms;



namespace LorvoRa

{

    /// <summary>
    /// Numeric input that measures each character itself and paints cell by cell. The text turns
    /// red while ValueOutOfOrder is set.
    /// </summary>
    public class NumericInputStandalone : NumericInput

    {

        bool _valueOutOfOrder;



        public NumericInputStandalone(string formatString, bool readOnly)

            : base(formatString, readOnly)

        { ValueOutOfOrder = false; }



        public bool ValueOutOfOrder

        {

            get { return _valueOutOfOrder; }

            // Setting the flag only stores it. The color changes on the next RepaintCells call.
            set { _valueOutOfOrder = value; }

        }





        public void ShowSip(bool show)

        {

            // coredll.dll is only called on Windows CE. Elsewhere the P/Invoke is never invoked,
            // so the missing library is never loaded.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)

            {

                SipShowIM(show ? 1 : 0);

            }

        }



        /// <summary>
        /// Callers ignore the return value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll")]

        protected static extern bool SipShowIM(int dwFlag);



        /// <summary>

        /// Resizes the visibe control portion based on the display 

        /// area necessary to show the current value

        /// </summary>
        public override void ResizeInputCtrl()

        {

            int totalWidth = 0;





            // Resize the custom NumericInput control



            // array of widths for each character in the string

            this._charWidthsArr = new int[_currentString.Length];



            // Calculate the width of each character in the string

            for (int i = 0; i < _currentString.Length; i++)

            {

                _charWidthsArr[i] = GetCharWidth(_currentString[i]);

                totalWidth += _charWidthsArr[i];

                // Each cell is its character width plus a one-pixel separator. For example, widths
                // 6,6,3,6 give 25, and adding the pad of 8 gives 33 before zooming.
                totalWidth += 1;

            }



            // The pad is 7 only at ZoomFactor 3 and 8 otherwise.
            int _rightMarginPad = (int)(BaseGlobals.ZoomFactor == 3 ? 7 : 8);

            int _bottomMarginPad = BaseGlobals.FullFramework ? 13: 12;



            this.Size = new Size(
                BaseGlobals.Zoom(_rightMarginPad + totalWidth),

                BaseGlobals.Zoom(_bottomMarginPad));

        }



        /// <summary>

        /// Returns the cell number (index in this._currentString) having screen 

        /// coordinates containing the point.  This only works if the 

        /// font is monospaced - i.e when it is being used as the 

        /// numeric display in the custom NumericInputCtrl

        /// </summary>
        protected override int GetCellNum(Point pt)

        {

            // Removes the zoomed three-pixel left margin. Clicks left of the first cell are
            // clamped to 0, so they map to cell 0.
            int currentX = pt.X - BaseGlobals.Zoom(3);

            int cellNum = 0;



            if (currentX < 0)

                currentX = 0;



            // the left hand ine of the current character cell

            int currentLine = BaseGlobals.Zoom(_charWidthsArr[0] + 1);



            // Requires _charWidthsArr to be non-empty, because index 0 is read above. A point past
            // the last separator returns NumCells - 1. For example, widths 6,6,3 at zoom 1 give
            // edges 7,14,18, so x = 10 maps to cell 1.
            for (int i = 1; i < NumCells; i++)

            {

                // A point exactly on a separator belongs to the cell on its left.
                if (currentLine >= currentX)

                {

                    return cellNum;

                }

                else

                {

                    currentLine += BaseGlobals.Zoom(_charWidthsArr[i] + 1);

                    cellNum++;

                }

            }



            return cellNum;

        }



        #region RepaintCells

        /// <summary>

        /// Repaints the cells whose selection state or character has changed,

        /// or all cells when requested.

        /// </summary>
        protected override void RepaintCells(Graphics g, bool all)

        {

            // Left edge of the current cell. It advances for every cell, painted or not, so the
            // positions stay aligned.
            int cellMargin = 2;

            // height of the rectangle

            int cellHeight = (int)(this.Height / BaseGlobals.ZoomFactor - 1);



            // various colors we need

            Color backColor = SystemColors.ControlLight;

            Color selectColor = SystemColors.Highlight;

            Color unselect_to_backColor = Color.White;

            Color unselect_to_foreColor = Color.Black;

            Color foreColorIfOutOfOrder = Color.Red;



            // these two colors are the current foreground and background colors

            Color desiredBackColor = unselect_to_backColor;

            Color desiredForeColor = unselect_to_foreColor;



            if (!Enabled)
            {

                if (BaseGlobals.FullFramework)

                { desiredBackColor = backColor; }

                desiredForeColor = SystemColors.GrayText;



                // While disabled, pending selection changes are discarded, so the selection does
                // not repaint.
                for (int j = 0; j < NumCells; j++)

                {

                    _updateIsCellSelectedArr[j] = _isCellSelectedArr[j];

                }

            }



            // Checked after the disabled colors, so red overrides the gray text.
            if (ValueOutOfOrder)

            {

                desiredForeColor = foreColorIfOutOfOrder;

            }



            // no previous string set. Arbitrarily set all to be same so everything is repainted.

            if (this._previousString == null)

            {

                // Makes the per-index comparison below safe on the first paint. Both strings are
                // indexed up to NumCells, so each must be at least that long.
                this._previousString = _currentString;

                all = true;

            }



            // One brush is reused for every cell, with its color changed per cell.
            SolidBrush sb = new SolidBrush(desiredForeColor);



            // paint any changes

            for (int i = 0; i < NumCells; i++)

            {

                {

                    // condition on respainting the cell.  if the selected status changes OR

                    // the current string has changed AND the previous string is different.

                    if ((this._updateIsCellSelectedArr[i] != _isCellSelectedArr[i] ||

                     !(this._previousString[i] == _currentString[i])) || all)

                    {

                        // Off the full framework, the cell fill is shifted two pixels left.
                        int _rightMarginPad = 0;

                        if (!BaseGlobals.FullFramework)

                        { _rightMarginPad = -2; }



                        // this cell is not selected

                        if (!this._updateIsCellSelectedArr[i])

                        {

                            char c = this._currentString[i];



                            // fill the cell in the unselected color

                            BaseGlobals.FillRectangle(g, desiredBackColor, cellMargin + 2 + _rightMarginPad,

                                                    1, GetCharWidth(c) + 1, cellHeight, false);



                            // draw the character over the selection color

                            string tempStr = new string(c, 1);

                            sb.Color = desiredForeColor;

                            g.DrawString(tempStr, this.Font, sb,

                                BaseGlobals.MultiAdjust(cellMargin, true, true), 0);

                        }
                        else
                        {

                            char c = this._currentString[i];



                            // fill the cell in the selected color

                            BaseGlobals.FillRectangle(g, selectColor, cellMargin + 2 + _rightMarginPad,

                                                    1, GetCharWidth(c) + 1, cellHeight, false);



                            // draw the character over the selection color

                            string tempStr = new string(c, 1);

                            // Selected cells always draw their text in white, even when the value
                            // is out of order.
                            sb.Color = unselect_to_backColor;

                            g.DrawString(tempStr, this.Font, sb,

                                BaseGlobals.MultiAdjust(cellMargin, true, true), 0);

                        }



                        // Records the painted selection so later calls repaint only changed cells.
                        this._isCellSelectedArr[i] = this._updateIsCellSelectedArr[i];

                    }

                }



                cellMargin += this._charWidthsArr[i] + 1;

            }



            sb.Dispose();

            // Stores the painted text so the next call repaints only the characters that changed.
            this._previousString = this._currentString;

        }

        #endregion // RepaintCells

    } // NumericInputStandalone
}
