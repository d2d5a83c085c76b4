/*
 * A composite drop-down in which a borderless text box, wrapped in a plain white container, sits
 * over the text area of a ComboBox and leaves only the combo's arrow strip uncovered. Text and
 * ReadOnly go to the text box, while Items and SelectedIndex go to the combo. When the user picks
 * an item, its text is copied into the text box and the combo's own text is cleared. Events from
 * the inner controls are raised again as this control's events, with the inner control as sender.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LorvoRa
{
    public class SSMBaseComboBox : Control
    {
        #region CALDAVIO COMBO EVENTS

        [DllImport("coredll.dll")]
        protected static extern bool SipShowIM(int dwFlag);

        /// <summary>
        /// The sender passed to these events is the inner ComboBox or text box, not this composite
        /// control.
        /// </summary>
        public delegate void SSMBaseComboEvent(object sender, System.EventArgs e);
        public event SSMBaseComboEvent SelectedIndexChanged;
        public event SSMBaseComboEvent DisplayedTextChanged;
        public event SSMBaseComboEvent ComboBoxFocused;

        #endregion


        #region ATTRIBUTES

        private ComboBox _comboBox;
        private CALDAVIOBaseTextBox _textBox;
        /// <summary>
        /// This plain container holds the text box and is layered above the combo.
        /// </summary>
        private Control _newControl;
        bool _enabled;

        #endregion


        #region PEROPERTIES

        /// <summary>
        /// The setter gives all three controls the same font, then resets the combo height and
        /// makes this control exactly as tall as the combo. It therefore needs both child controls
        /// to exist already.
        /// </summary>
        public override Font Font
        {
            set
            {
                base.Font = value;
                _textBox.Font=value;
                _comboBox.Font=value;
                //Workaround for a Forms Fonts bug.
                _comboBox.Height = BaseGlobals.MultiAdjust(20,true,true);
                _textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.Height=_comboBox.Height;
            }

            get
            {
                return base.Font;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return(_textBox.ReadOnly);
            }
            set
            {
                _textBox.ReadOnly = value;
            }
        }

        public override string Text
        {
            get
            {
                return (_textBox.Text);
            }
            set
            {
                _textBox.Text=value;
            }
        }

        /// <summary>
        /// This setter stores the flag and passes it to both children; it does not set the base
        /// Control.Enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return (_enabled);
            }
            set
            {
                _enabled=value;
                _comboBox.Enabled=value;
                _textBox.Enabled=value;
            }
        }

        public ComboBox.ObjectCollection Items
        {
            get
            {
                return (_comboBox.Items);
            }
        }

        public int SelectedIndex
        {
            get
            {
                return(_comboBox.SelectedIndex);
            }
            // The setter does nothing when the combo has no items.
            set
            {
                if (_comboBox.Items.Count > 0) _comboBox.SelectedIndex=value;
            }
        }

        #endregion

        #region METHODS

        public SSMBaseComboBox()
        {
            _comboBox = new ComboBox();
            _comboBox.SelectedIndexChanged += new System.EventHandler(this.MySelectedIndexChanged);
            _comboBox.TabStop = false;
            _comboBox.GotFocus += new System.EventHandler(this.ComboBoxGotFocus);
            this.Controls.Add(_comboBox);

            _textBox = new CALDAVIOBaseTextBox();
            _textBox.TextChanged += new System.EventHandler(this.MyTextChanged);
            // Only the text box is a tab stop, so tabbing into the control lands on the text box.
            _textBox.TabStop = true;

            _newControl = new Control();
            _textBox.BackColor = Color.White;
            _newControl.Controls.Add(_textBox);
            this.TabStop = false;
            this.Controls.Add(_newControl);
            _textBox.BringToFront();
            _newControl.TabStop=false;
            _newControl.BackColor = Color.White;
            this.BackColor = Color.White;
            // Setting the font here also sizes the combo and this control's height, so it must
            // come after both children are created.
            this.Font = new Font("Tahoma", 8, FontStyle.Bold);

            _enabled=true;
            _textBox.BringToFront();
        }

        public void AddItem(string itemText)
        {
            _comboBox.Items.Add(itemText);
        }

        private void ComboBoxGotFocus(object sender, System.EventArgs e)
        {
            if (ComboBoxFocused != null)
            {
                ComboBoxFocused(sender, e);
            }
        }

        public string GetItemText(Object index)
        {
            return (_comboBox.GetItemText(index));
        }

        /// <summary>
        /// The combo fills the full width, and the overlay starts at (2,2) and stops spinWidth
        /// short of the right edge so the arrow stays clickable. For example, with DpiFactor 1 on
        /// the full framework, spinWidth is 23; a width of 100 then gives an overlay 77 wide and a
        /// text box 73 wide. Adding 0.5 before the int cast rounds to nearest, so DpiFactor 1.5
        /// gives 35.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            _comboBox.Bounds=new Rectangle(0,0,this.Width,_comboBox.Height);

            int x = 2;
            int y = 2;
            int spinWidth = (int)((23*BaseGlobals.DpiFactor)+0.5);
            
            if (!BaseGlobals.FullFramework)
            {
                spinWidth = (int)((17*BaseGlobals.DpiFactor)+0.5);
            }

            int adjWidth = 4;
            _newControl.Bounds = new Rectangle(x, y, this.Width - spinWidth, this.Height - adjWidth);
            _textBox.Bounds = new Rectangle(x, y, this.Width - spinWidth-4, _newControl.Height);
            _newControl.BringToFront();
        }

        private void MyTextChanged(object sender, System.EventArgs e)
        {
            if (DisplayedTextChanged != null)
            {
                DisplayedTextChanged(sender, e);
            }
        }

        private void MySelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Copying the text into the text box also raises DisplayedTextChanged through
            // MyTextChanged. Clearing the combo's text afterwards leaves the overlay as the only
            // visible text.
            _textBox.Text=_comboBox.Text;
            _comboBox.Text="";

            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(sender, e);
            }
        }

        /// <summary>
        /// Putting the caret after the last character and scrolling to it shows the end of long
        /// text.
        /// </summary>
        public void ScrollToEnd()
        {
            _textBox.SelectionStart=_textBox.Text.Length;
            _textBox.ScrollToCaret();
        }
        #endregion
    }
}
