/*
 * Combines a NumericInput field and a SpinCtrl spinner into one focusable control: pressing a
 * spinner arrow steps the selected field once, and holding it steps repeatedly. Spinner press and
 * release events set one of two direction flags and start or stop a shared timer, whose tick calls
 * Increment or Decrement on the input. The input's step and key events come back out as IncDecBox
 * events carrying the selected field's index, integer value and double value. Most properties
 * forward to the input and then call AdjustLayout, which sizes the control around the input and
 * places the spinner at its right edge.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LorvoRa
{
    /// <summary>
    /// Class to handle clicking and holding a spinner for useful incrementation or decrementation.
    /// Also handles positive and negative values if set.
    /// </summary>
    public class IncDecBox : Control
    {
        /// <summary>
        /// Windows CE entry point that shows or hides the software input panel; ShowSip passes 1 to
        /// show and 0 to hide, and calls it only when the platform is WinCE.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SipShowIM")]
        protected static extern bool SipShowIM(int dwFlag);

        private SpinCtrl _spinner;
        private NumericInput _numInput;
        /// <summary>
        /// Drives auto-repeat while a spinner arrow is held; it is enabled on press and disabled on
        /// release, and its interval is 300 ms before the first repeat and 100 ms afterwards.
        /// </summary>
        private Timer _spinTimer;
        /// <summary>
        /// Direction flags read by SpinTimerTick; down is checked first, so if both were set the
        /// value would decrement.
        /// </summary>
        private bool _spinUpPressed;
        private bool _spinDownPressed;
        private bool _readOnly;

        /// <summary>
        /// Last bounds applied by AdjustLayout, compared against the newly computed layout so that
        /// Bounds is reassigned only when position or size differs.
        /// </summary>
        private Rectangle _prevLayout;
        private bool _displaySIP;

        private bool _spinnerVisible;

        /// <summary>
        /// Write-only switch set through Adjust; FieldMinValues and FieldMaxValues trigger a
        /// relayout only while it is true.
        /// </summary>
        private bool _adjust;
        /// <summary>
        /// Set by NumInputMouseDown just before it focuses the control, so the OnGotFocus that
        /// follows skips SetInitialSelection once and clears the flag.
        /// </summary>
        private bool _skipInit;

        /// <summary>
        /// Constructor for the IncrementDecrementBox. 
        /// </summary>
        /// <param name="formatString">Format of the input fields</param>
        public IncDecBox(string formatString)
        {
            ShowSip(false);

            _spinner = new SpinCtrl();
            _prevLayout = base.Bounds;
            _readOnly = false;
            _numInput = new NumericInput(formatString, _readOnly);
            _prevLayout = new Rectangle(0, 0, 0, 0);

            // Each spinner arrow reports press and release separately, so a hold can be tracked
            // between the two events.
            _spinner.DownSpinPressed += new SpinCtrl.SpinEvent(SpinnerDownSpinPressed);
            _spinner.DownSpinReleased += new SpinCtrl.SpinEvent(SpinnerDownSpinReleased);
            _spinner.UpSpinPressed += new SpinCtrl.SpinEvent(SpinnerUpSpinPressed);
            _spinner.UpSpinReleased += new SpinCtrl.SpinEvent(SpinnerUpSpinReleased);

            base.EnabledChanged += new EventHandler(IncDecBoxEnabledChanged);

            //initializing the Timer to track long spinner holds and increment accordingly
            _spinTimer = new Timer();
            _spinTimer.Interval = 300;
            _spinTimer.Enabled = false;
            _spinTimer.Tick += new EventHandler(SpinTimerTick);
            _spinUpPressed = false;
            _spinDownPressed = false;

            // Both children are added to this control, but only the IncDecBox itself is a tab
            // stop, so tabbing lands on the composite rather than on its parts.
            base.Controls.Add(_spinner);
            base.Controls.Add(_numInput);

            _spinner.TabStop = false;
            _numInput.TabStop = false;

            this.TabStop = true;

            _numInput.Enabled = true;
            _numInput.Visible = true;
            _spinner.Enabled = true;
            _spinner.Visible = true;

            // The input's step and key events are forwarded outward as IncDecBox events through
            // the handlers below.
            _numInput.IncrementEvent += new NumericInput.InputCtrlEvent(InputBoxIncremented);
            _numInput.DecrementEvent += new NumericInput.InputCtrlEvent(InputBoxDecremented);
            _numInput.KeyInputEvent += new NumericInput.InputCtrlEvent(InputBoxChanged);

            _numInput.MouseDown += new MouseEventHandler(NumInputMouseDown);
            _numInput.MouseUp += new MouseEventHandler(NumInputMouseUp);

            _numInput.TextChanged += NumInputTextChanged;
            // Key presses arrive on the focused IncDecBox and are passed to the input through
            // InputKeyPress.
            KeyPress += InputKeyPress;
            Visible = true;
            SpinnerVisible = true;
            ReadOnly = false;

            _skipInit = false;
            // Setting Font makes this control's height and the spinner's height match the input's;
            // Magnify then lets the input resize itself and reruns the layout.
            this.Font = BaseGlobals.MultiAdjust("Tahoma", 8, FontStyle.Bold, true, true);
            Magnify();
            ShowSip(false);
        }

        /// <summary>
        /// Base disposal runs first; the input and the timer are then disposed only when disposing
        /// is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Dispose of components bit of a hack
            base.Dispose(disposing);
            if (disposing)
            {
                _numInput.Dispose();
                _spinTimer.Dispose();
            }
        }


        public bool Adjust
        {
            set { _adjust = value; }
        }
        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                // Child state is touched only when the value actually changes, yet AdjustLayout
                // runs on every assignment. Read-only always hides the spinner; leaving read-only
                // shows it again only if this control is visible.
                var oldvalue = _readOnly;
                _readOnly = value;
                if (oldvalue != _readOnly)
                {
                    _numInput.ReadOnly = _readOnly;
                    if (_readOnly)
                        _spinner.Visible = false;
                    else if (this.Visible)
                        _spinner.Visible = true;
                    else
                        _spinner.Visible = false;
                }

                AdjustLayout();
            }
        }
        public string FormatString
        {
            get { return _numInput.FormatString; }
            set
            {
                _numInput.FormatString = value;
                AdjustLayout();
            }
        }
        public string InputString
        {

            get
            {
                return _numInput.CurrentString;
            }
            set
            {
                if (_numInput.CurrentString != value)
                {
                    _numInput.CurrentString = value;
                }
            }

        }

        public string[] FieldStrings
        {
            get { return _numInput.FieldStrings; }
        }
        public int[] FieldValues
        {
            get { return _numInput.FieldValues; }
        }
        public double[] FieldFloatValues
        {
            get { return _numInput.FieldFloatValues; }
        }

        /// <summary>
        /// Forwarded to the input; the relayout happens only when Adjust was set true, unlike
        /// FormatString, NegativeFields and PrecisionFields, which always relayout.
        /// </summary>
        public double[] FieldMinValues
        {
            get { return _numInput.FieldMinimums; }
            set
            {
                _numInput.FieldMinimums = value;

                if (_adjust)
                    AdjustLayout();
            }
        }
        public double[] FieldMaxValues
        {
            get { return _numInput.FieldMaximums; }
            set
            {
                _numInput.FieldMaximums = value;

                if (_adjust)
                    AdjustLayout();
            }
        }
        public bool[] NegativeFields
        {
            get { return _numInput.NegativeFields; }
            set
            {
                _numInput.NegativeFields = value;
                AdjustLayout();
            }
        }
        /// <summary>
        /// Passed straight to the input with no relayout.
        /// </summary>
        public bool[] WrapFields
        {
            get { return _numInput.WrapFields; }
            set { _numInput.WrapFields = value; }
        }
        public int[] PrecisionFields
        {
            get { return _numInput.PrecisionFields; }
            set
            {
                _numInput.PrecisionFields = value;
                AdjustLayout();
            }
        }

        /// <summary>
        /// Text reads and writes the input's current string, so the control's Text and InputString
        /// are the same value.
        /// </summary>
        public override string Text
        {
            get
            {
                return _numInput.CurrentString;
            }
            set
            {
                InputString = value;
            }
        }

        public bool DisplaySIP
        {
            get { return _displaySIP; }
            set { _displaySIP = value; }
        }
        /// <summary>
        /// Stored flag, not the spinner's actual visibility; AdjustLayout uses it together with
        /// ReadOnly to decide whether the spinner's width is included.
        /// </summary>
        public bool SpinnerVisible
        {
            get { return _spinnerVisible; }
            set
            {
                _spinnerVisible = value;

                AdjustLayout();
            }
        }

        public bool AllowKeyInput
        {
            get { return _numInput.AllowKeyInput; }
            set { _numInput.AllowKeyInput = value; }
        }

        // turns the timer off if button is not held
        // initializes timer tick
        private void SpinnerUpSpinPressed()
        {
            if (!Focused)
                Focus();

            _numInput.SetInitialSelection();

            _spinUpPressed = true;
            SpinTimerTick(null, null);
            _spinTimer.Interval = 300;
            _spinTimer.Enabled = true;
        }
        /// <summary>
        /// Clearing the flag and disabling the timer together end the repeat; SpinTimerTick also
        /// disables the timer itself if it runs with neither flag set.
        /// </summary>
        private void SpinnerUpSpinReleased()
        {
            _numInput.SetInitialSelection();
            _spinUpPressed = false;
            _spinTimer.Enabled = false;

        }
        private void SpinnerDownSpinPressed()
        {
            // if the INPUT BOX AND NOT THE SPINNER is focused, we want initial selection recalled (so they know what they're modifying)
            if (!Focused)
                Focus();

            _numInput.SetInitialSelection();

            _spinDownPressed = true;
            SpinTimerTick(null, null);
            _spinTimer.Interval = 300;
            _spinTimer.Enabled = true;
        }
        /// <summary>
        /// Ends the downward repeat by clearing its flag and stopping the timer.
        /// </summary>
        private void SpinnerDownSpinReleased()
        {
            _spinDownPressed = false;
            _spinTimer.Enabled = false;
        }

        // tick that provides the inrementation for how long the pen has been held on a spinner (thus the timer
        // is enabled and disabled as needed
        private void SpinTimerTick(object sender, EventArgs e)
        {
            if (_spinTimer.Interval != 100)
            {
                _spinTimer.Interval = 100;
            }

            if (_spinDownPressed)
            {
                _numInput.Decrement();
            }
            else if (_spinUpPressed)
            {
                _numInput.Increment();
            }
            else
            {
                _spinTimer.Enabled = false;
            }
        }

        // triggered when the entire object is enabled or disabled
        private void IncDecBoxEnabledChanged(object sender, EventArgs e)
        {
            if (Enabled)
            {
                _numInput.Enabled = true;
                _spinner.Enabled = true;
            }
            else
            {
                _numInput.Enabled = false;
                _spinner.Enabled = false;
            }
            AdjustLayout();
            _numInput.Invalidate();
            _numInput.Update();
            _spinner.Invalidate();
            _spinner.Update();
        }

        //triggered when the input box is incremented; passes the selected field's values on to listeners
        private void InputBoxIncremented()
        {
            if (Incremented != null && _numInput.FieldSelected > -1)
                Incremented(_numInput.FieldSelected, _numInput.FieldValues[_numInput.FieldSelected], _numInput.FieldFloatValues[_numInput.FieldSelected]);
            if (IncDecBoxChanged != null && _numInput.FieldSelected > -1)
                IncDecBoxChanged(_numInput.FieldSelected, _numInput.FieldValues[_numInput.FieldSelected], _numInput.FieldFloatValues[_numInput.FieldSelected]);
        }
        /// <summary>
        /// Relays the input's own text after every change.
        /// </summary>
        private void NumInputTextChanged(object sender, EventArgs e)
        {
            if (IncDecTextChanged != null)
                IncDecTextChanged(_numInput.Text);
        }
        private void InputBoxDecremented()
        {
            if (Decremented != null && _numInput.FieldSelected > -1)
                Decremented(_numInput.FieldSelected, _numInput.FieldValues[_numInput.FieldSelected], _numInput.FieldFloatValues[_numInput.FieldSelected]);
            if (IncDecBoxChanged != null && _numInput.FieldSelected > -1)
                IncDecBoxChanged(_numInput.FieldSelected, _numInput.FieldValues[_numInput.FieldSelected], _numInput.FieldFloatValues[_numInput.FieldSelected]);
        }
        /// <summary>
        /// Reports key-driven edits through IncDecBoxChanged only, using the same index and values
        /// as the step handlers.
        /// </summary>
        private void InputBoxChanged()
        {
            if (IncDecBoxChanged != null)
                IncDecBoxChanged(_numInput.FieldSelected, _numInput.FieldValues[_numInput.FieldSelected], _numInput.FieldFloatValues[_numInput.FieldSelected]);
        }

        /// <summary>
        /// Leaving the control clears the input's selections and hides the keyboard if DisplaySIP
        /// is set.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            _numInput.ClearSelections(null, null);
            if (_displaySIP)
                ShowSip(false);
        }

        /// <summary>
        /// When focus arrives normally, the initial field is selected; after a mouse-down focus the
        /// flag is consumed instead and the selection is left to the input.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (!_skipInit)
                _numInput.SetInitialSelection();
            else
                _skipInit = false;
        }

        /// <summary>
        /// Raises MouseDown on this control for its listeners. If the click is what brings focus
        /// and the input is editable, it takes focus with _skipInit set and shows the keyboard when
        /// DisplaySIP is on. A click on an already focused or read-only box changes neither focus
        /// nor keyboard.
        /// </summary>
        private void NumInputMouseDown(object sender, MouseEventArgs e)
        {
            this.OnMouseDown(e);

            // do not Show SIP if the control gaining focus is set as ReadOnly
            if (!Focused && !_numInput.ReadOnly)
            {
                // skip the response from the GotFocus identifiers - we handle it ourselves here by setting initial selections
                _skipInit = true;
                Focus();
                if (_displaySIP)
                    ShowSip(true);
            }

        }

        // pass the mouse up event back to the parent (this IncDecBox class)
        private void NumInputMouseUp(object sender, MouseEventArgs e)
        {
            this.OnMouseUp(e);
        }

        /// <summary>
        /// KeyPress is raised on the focused IncDecBox, so this hands each key to the input to edit
        /// the selected field.
        /// </summary>
        private void InputKeyPress(object sender, KeyPressEventArgs e)
        {
            _numInput.InputKeyPress(e);
        }

        /// <summary>
        /// Sets the font on this control and on the input, then copies the input's resulting height
        /// to both the spinner and this control. The background is white on the full framework and
        /// black otherwise.
        /// </summary>
        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                _numInput.Font = value;

                Height = _spinner.Height = _numInput.Height;
                BackColor = Color.White;
                if (!BaseGlobals.FullFramework)
                {
                    BackColor = Color.Black;
                    _spinner.Height = _numInput.Height;
                }
            }
        }

        /// <summary>
        /// Computes the width as input plus spinner when the spinner should show, or the input
        /// alone otherwise, and applies new bounds only when the computed rectangle differs from
        /// the last one. The applied width is two pixels narrower, and the spinner sits three
        /// pixels left of the input's right edge, so the parts overlap. Example: an input 80 wide
        /// and a spinner 20 wide give a computed width of 100, a Bounds width of 98 and the spinner
        /// at x 77.
        /// </summary>
        private void AdjustLayout()
        {
            int Width = 0;

            // if the parent is read only DONT show the spinner and dont enable it
            if (!_readOnly && SpinnerVisible)
            {
                Width = _numInput.Width + _spinner.Width;
                if (_spinner.Visible != _spinner.Visible)
                    _spinner.Show();
            }
            // else if parent is readonly or spinner is not visible
            else
            {
                Width = _numInput.Width;
            }

            var newLayout = new Rectangle(Location.X, Location.Y, Width, _numInput.Height);

            if (newLayout.Width != _prevLayout.Width || newLayout.Height != _prevLayout.Height ||
                newLayout.X != _prevLayout.X || newLayout.Y != _prevLayout.Y)
            {
                if (BaseGlobals.ZoomFactor == 1)
                    Bounds = new Rectangle(Location.X, Location.Y, Width - 2, _numInput.Height);
                else
                    Bounds = new Rectangle(Location.X, Location.Y, Width - 2, _numInput.Height);

                if (BaseGlobals.FullFramework)
                {
                    _spinner.Location = new Point(_numInput.Width - 3, 0);
                    if (_spinner.Height != _numInput.Height)
                        _spinner.Height = _numInput.Height;
                }
                else
                {
                    _spinner.Location = new Point(_numInput.Width - 3, 0);
                }
                _prevLayout = Bounds;

            }
        }

        /// <summary>
        /// Method for showing and hiding the Software Input Panel (on screen keyboard)
        /// Only for CE tablet use
        /// </summary>
        /// <param name="show">true to show, false to hide</param>
        public void ShowSip(bool show)
        {
            // On any platform other than Windows CE this does nothing.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                if (show)
                    SipShowIM(1);
                else
                    SipShowIM(0);
            }
        }

        /// <summary>
        /// Resizes fonts and spin control
        /// </summary>
        public void Magnify()
        {
            _numInput.ResizeInputCtrl();
            AdjustLayout();
            Refresh();
        }


        /// <summary>
        /// The arguments are the selected field index, its integer value and its double value.
        /// </summary>
        public delegate void IncDecBoxEvent(int field, int val, double fval);
        public event IncDecBoxEvent IncDecBoxChanged;
        public event IncDecBoxEvent Incremented;
        public event IncDecBoxEvent Decremented;

        public delegate void IncDecTextEvent(string text);
        public event IncDecTextEvent IncDecTextChanged;
    }
}
