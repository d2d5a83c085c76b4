/*
 * Builds a small pop-up menu without a title bar. Each row pairs an IconButton on the left with a
 * text label on the right, and the tab argument picks one of three layouts. The constructor sizes
 * the dialog, fills label texts and hit rectangles through SetupTextRectangles, then creates,
 * wires and adds the buttons for that layout. A row can be pressed on its icon button or on its
 * label area. Both paths set _buttonPressed so OnPaint shades that row, and both end in
 * OptionButtonClicked, which turns the row into an index from 0 to 8 and raises ButtonClicked. The
 * index is a row position, so the same number means different actions in different tabs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

using SSMCommon;
using LorvoRa;

namespace VelroVan
{
    /// <summary>
    /// Inherits from BaseDlgBox; the _bitmap, _labels, AddLabel, DragAbility and ShowTitleBar
    /// members used below are not declared in this class and come from the base.
    /// </summary>
    public class ToolbarDlg : BaseDlgBox
    {
        private System.Drawing.Font _font;
        
        /// <summary>
        /// Row index last computed by OptionButtonClicked: 0 to 8, or -1 when the sender matched no
        /// button. It keeps its default of 0 until a click reaches a subscriber.
        /// </summary>
        private int _result;
        
        /// <summary>
        /// When _paused is true the play icon and "Play Traffic" text are shown, otherwise pause
        /// and "Pause Traffic". _thresholds likewise switches both the icon and the text between
        /// the hide and edit forms.
        /// </summary>
        private bool _paused;
        private bool _thresholds;
        
        /// <summary>
        /// 0 shows undo, 1 redo, and 2 a disabled undo whose row also ignores label presses; any
        /// other value shows undo. In tab 3 a negative value removes the undo row, and the later
        /// rows move up by one.
        /// </summary>
        private int _undo;
        
        /// <summary>
        /// Layout selector: 1 gives eight rows, 2 gives nine and 3 gives six. Any other value
        /// leaves _button4 null, and the constructor then throws when it wires that button.
        /// </summary>
        private int _tab;
        
        /// <summary>
        /// _button1 to _button9 are rows 1 to 9 from the top. Which of them exist depends on _tab;
        /// in tab 3 _button8 and _button9 stay null.
        /// </summary>
        private IconButton _button1;
        private IconButton _button2;
        private IconButton _button3;
        private IconButton _button4;
        private IconButton _button5;
        private IconButton _button6;
        private IconButton _button7;
        private IconButton _button8;
        private IconButton _button9;
        
        /// <summary>
        /// Zero-based index of the row held down, or -1 for none. The mouse handlers set and clear
        /// it, and OnPaint shades the matching rectangle.
        /// </summary>
        private int _buttonPressed;
        
        /// <summary>
        /// Hit and highlight areas for rows 1 to 9, taken from each label's text rectangle, so
        /// pressing the text counts as pressing that row. Rows left unset keep the empty default
        /// Rectangle, whose Contains is false for every point.
        /// </summary>
        private Rectangle _button1Rect;
        private Rectangle _button2Rect;
        private Rectangle _button3Rect;
        private Rectangle _button4Rect;
        private Rectangle _button5Rect;
        private Rectangle _button6Rect;
        private Rectangle _button7Rect;
        private Rectangle _button8Rect;
        private Rectangle _button9Rect;
        
        /// <summary>
        /// Row texts; they are painted by OnPaint into the dialog image rather than hosted as child
        /// controls.
        /// </summary>
        private SSMBaseLabel _label1;
        private SSMBaseLabel _label2;
        private SSMBaseLabel _label3;
        private SSMBaseLabel _label4;
        private SSMBaseLabel _label5;
        private SSMBaseLabel _label6;
        private SSMBaseLabel _label7;
        private SSMBaseLabel _label8;
        private SSMBaseLabel _label9;
        
        /// <summary>
        /// sensorPos picks one of four beam icons in tab 1 and must be 0 to 3 there. In tab 2, zone
        /// is shown as text on row 4 and channel on row 6. blindSpots is read only in tab 3 with a
        /// negative undo.
        /// </summary>
        public ToolbarDlg(int sensorPos, string channel, string zone, int tab, bool paused, int undo, bool thresholds, bool blindSpots)
        {
            this._font = new Font("Tahoma", (float) 8, FontStyle.Bold);
            
            this._paused = paused;
            
            this._tab = tab;
            
            this._undo = undo;
            this._thresholds = thresholds;
            
            // Each height leaves room below the last label. Tab 1 ends with label 8 at 177 + 14 =
            // 191 of 207, tab 2 with label 9 at 200 + 14 = 214 of 232, and tab 3 with label 6 at
            // 131 + 14 = 145 of 161.
            base.Width = 149;
            base.Height = 207;
            
            if(_tab == 2)
            {
                base.Height = 232;
            }
            
            if(_tab == 3)
            {
                if(_undo >= 0 || !_thresholds)
                {
                    base.Height = 161;
                }
                else
                {
                    base.Height = 161;
                }
            }
            
            // No row starts pressed, so OnPaint shades nothing until a press.
            this._buttonPressed = -1;
            
            // One Font object is shared by all nine labels.
            Font labelFont = new Font("Tahoma", (float) 8, FontStyle.Bold);
            
            // Labels step 23 pixels from y 16. Row n (1-based) has its label at y = 16 + 23 × (n −
            // 1), so row 4 sits at 85, and its button at 4 pixels above that, at 81.
            _label1 = new SSMBaseLabel(new Rectangle(36, 16, 106, 14));
            _label1.TextFont = labelFont;
            _label1.TextColor = Color.Black;
            _label1.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            
            _label2 = new SSMBaseLabel(new Rectangle(36, 39, 106, 14));
            _label2.TextFont = labelFont;
            _label2.TextColor = Color.Black;
            _label2.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            
            _label3 = new SSMBaseLabel(new Rectangle(36, 62, 106, 14));
            _label3.TextFont = labelFont;
            _label3.TextColor = Color.Black;
            _label3.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            
            _label4 = new SSMBaseLabel(new Rectangle(36, 85, 106, 14));
            _label4.TextFont = labelFont;
            _label4.TextColor = Color.Black;
            _label4.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            
            _label5 = new SSMBaseLabel(new Rectangle(36, 108, 106, 14));
            _label5.TextFont = labelFont;
            _label5.TextColor = Color.Black;
            _label5.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            
            _label6 = new SSMBaseLabel(new Rectangle(36, 131, 106, 14));
            _label6.TextFont = labelFont;
            _label6.TextColor = Color.Black;
            _label6.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            
            _label7 = new SSMBaseLabel(new Rectangle(36, 154, 106, 14));
            _label7.TextFont = labelFont;
            _label7.TextColor = Color.Black;
            _label7.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            
            _label8 = new SSMBaseLabel(new Rectangle(36, 177, 106, 14));
            _label8.TextFont = labelFont;
            _label8.TextColor = Color.Black;
            _label8.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            
            _label9= new SSMBaseLabel(new Rectangle(36, 200, 106, 14));
            _label9.TextFont = labelFont;
            _label9.TextColor = Color.Black;
            _label9.TextAlign = SSMBaseLabel.Alignment.CenterLeft;
            
            // Must run after all nine labels exist and before any mouse handling: it sets their
            // texts and derives every _buttonNRect from them.
            SetupTextRectangles();
            
            // Icons are read from resources embedded in this assembly by their manifest names.
            Assembly resourceAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            
            System.IO.Stream imageStream;
            Icon[] tmpIcon;
            
            imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.back.ico");
            // Each Icon is requested at 18 by 18 pixels; the help icons in tab 3 are requested at
            // 8 by 13.
            tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
            _button1 = new IconButton(tmpIcon, null);
            // Buttons sit at x 10, left of the labels at x 36, on the same 23-pixel row spacing.
            _button1.Location = new Point(10, 12);
            
            imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.save.ico");
            tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
            
            _button2 = new IconButton(tmpIcon, null);
            _button2.Location = new Point(10, 35);
            
            // The row-3 icon follows _undo with the same cases SetupTextRectangles uses for its
            // text: 1 gives redo, 2 the inactive undo, and anything else undo.
            switch(_undo)
            {
                case 0:
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.undo.ico");
                    break;
                case 1:
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.redo.ico");
                    break;
                case 2:
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.inactiveUndo.ico");
                    break;
                default:
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.undo.ico");
                    break;
            }
            
            tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
            _button3 = new IconButton(tmpIcon, null);
            _button3.Location = new Point(10, 58);
            
            // Value 2 disables the button itself, and OnMouseDown separately refuses presses on
            // row 3's label area.
            if(_undo == 2)
            {
                this._button3.Enabled = false;
            }
            
            // Tab 1 layout: rows 4 to 8 hold erase, beam position, restart, thresholds and
            // play/pause.
            if(_tab == 1)
            {
                imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.erase.ico");
                tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                _button4 = new IconButton(tmpIcon, null);
                _button4.Location = new Point(10, 81);
                
                imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.blbeam.ico");
                // Slot 3 is filled here and slots 0 to 2 just below. sensorPos indexes this array,
                // so a value outside 0 to 3 throws, and only the chosen icon is handed to the
                // button.
                Icon[] iconss = new Icon[] {
                    null,
                    null,
                    null,
                    new Icon(imageStream, 18, 18)
                };

                imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.tlbeam.ico");
                iconss[0] = new Icon(imageStream, 18, 18);

                imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.trbeam.ico");
                iconss[1] = new Icon(imageStream, 18, 18);
                imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.brbeam.ico");
                iconss[2] = new Icon(imageStream, 18, 18);
                
                _button5 = new IconButton(new Icon[] { iconss[sensorPos] }, null);
                _button5.Location = new Point(10, 104);
                
                imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.restart.ico");
                tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                _button6 = new IconButton(tmpIcon, null);
                _button6.Location = new Point(10, 127);
                
                // The icon flips with thresholds, matching the "Hide" or "Edit Thresholds" text
                // given to label 7 in tab 1.
                if(thresholds)
                {
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.normalBeam.ico");
                }
                else
                {
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.thresholds.ico");
                }
                tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                _button7 = new IconButton(tmpIcon, null);
                _button7.Location = new Point(10, 150);
                
                // While paused the play icon is shown, otherwise pause, matching label 8's text.
                if(_paused)
                {
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.play.ico");
                }
                else
                {
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.pause.ico");
                }
                tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                _button8 = new IconButton(tmpIcon, null);
                _button8.Location = new Point(10, 173);
            }
            else if(_tab == 2)
            {
                // Tab 2 layout: rows 4 and 6 show the zone and channel strings instead of icons,
                // so UseStrings is set on them; the zone text is drawn in green.
                string[] sTmp;
                
                sTmp = new string[] {zone};
                _button4 = new IconButton(null, sTmp);
                _button4.Location = new Point(10, 81);
                _button4.UseStrings = true;
                _button4.CycleStrings = true;
                _button4.StringsColor = Color.Green;
                
                imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.channelMap.ico");
                tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                _button5 = new IconButton(tmpIcon, null);
                _button5.Location = new Point(10, 104);
                
                sTmp = new string[] {channel};
                _button6 = new IconButton(null, sTmp);
                _button6.Location = new Point(10, 127);
                _button6.UseStrings = true;
                _button6.CycleStrings = true;
                
                imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.outputSettings.ico");
                tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                _button7 = new IconButton(tmpIcon, null);
                _button7.Location = new Point(10, 150);
                
                imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.autoZone.ico");
                tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                _button8 = new IconButton(tmpIcon, null);
                _button8.Location = new Point(10, 173);
                
                if(_paused)
                {
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.play.ico");
                }
                else
                {
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.pause.ico");
                }
                tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                _button9 = new IconButton(tmpIcon, null);
                _button9.Location = new Point(10, 196);
            }
            else if (_tab == 3)
            {
                // Tab 3 loads the thresholds icon first; the branch below puts it on row 5 or on
                // row 4.
                if(thresholds)
                {
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.normalBeam.ico");
                }
                else
                {
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.thresholds.ico");
                }
                tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                
                // With a non-negative _undo, the undo button made above stays on row 3, and rows 4
                // to 7 hold output settings, thresholds, play/pause and help.
                if(_undo >= 0)
                {
                    _button5 = new IconButton(tmpIcon, null);
                    _button5.Location = new Point(10, 104);
                    
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.outputSettings.ico");
                    tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                    _button4 = new IconButton(tmpIcon, null);
                    _button4.Location = new Point(10, 81);
                    
                    if(_paused)
                    {
                        imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.play.ico");
                    }
                    else
                    {
                        imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.pause.ico");
                    }
                    tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                    _button6 = new IconButton(tmpIcon, null);
                    _button6.Location = new Point(10, 127);
                    
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.help.ico");
                    // The help icon is requested at 8 by 13 rather than 18 by 18.
                    tmpIcon = new Icon[] {new Icon(imageStream, 8, 13)};
                    _button7 = new IconButton(tmpIcon, null);
                    _button7.Location = new Point(10, 150);
                }
                else
                {
                    // With a negative _undo, the undo button made above is replaced on row 3 by
                    // the output settings button, and every later row moves up one. This matches
                    // the texts SetupTextRectangles sets for this case.
                    _button4 = new IconButton(tmpIcon, null);
                    _button4.Location = new Point(10, 81);
                    
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.outputSettings.ico");
                    tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                    _button3 = new IconButton(tmpIcon, null);
                    _button3.Location = new Point(10, 58);
                    
                    if(_paused)
                    {
                        imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.play.ico");
                    }
                    else
                    {
                        imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.pause.ico");
                    }
                    tmpIcon = new Icon[] {new Icon(imageStream, 18, 18)};
                    _button5 = new IconButton(tmpIcon, null);
                    _button5.Location = new Point(10, 104);
                    
                    if(!blindSpots)
                    {
                        imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.sensorDiagnostics.ico");
                    }
                    else
                    {
                        imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.sensorDiagnosticsDisabled.ico");
                    }
                    imageStream = resourceAssembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.help.ico");
                    tmpIcon = new Icon[] {new Icon(imageStream, 8, 13)};
                    // Row 6 gets the help icon in this branch.
                    _button6 = new IconButton(tmpIcon, null);
                    _button6.Location = new Point(10, 127);
                    
                    // _button7 receives the same icon array as _button6. In tab 3 it is neither
                    // wired nor added, because those steps run only outside tab 3.
                    _button7 = new IconButton(tmpIcon, null);
                    _button7.Location = new Point(10, 150);
                }
            }
            
            // Rows 1 to 6 exist in every tab and are wired the same way. Each button's Click,
            // MouseDown and MouseUp go to shared handlers, which find the row by comparing the
            // sender with the fields.
            _button1.Click += new EventHandler(OptionButtonClicked);
            _button2.Click += new EventHandler(OptionButtonClicked);
            _button3.Click += new EventHandler(OptionButtonClicked);
            _button4.Click += new EventHandler(OptionButtonClicked);
            _button5.Click += new EventHandler(OptionButtonClicked);
            _button6.Click += new EventHandler(OptionButtonClicked);
            
            _button1.MouseDown += new MouseEventHandler(this.ButtonMouseDown);
            _button2.MouseDown += new MouseEventHandler(this.ButtonMouseDown);
            _button3.MouseDown += new MouseEventHandler(this.ButtonMouseDown);
            _button4.MouseDown += new MouseEventHandler(this.ButtonMouseDown);
            _button5.MouseDown += new MouseEventHandler(this.ButtonMouseDown);
            _button6.MouseDown += new MouseEventHandler(this.ButtonMouseDown);
            
            _button1.MouseUp += new MouseEventHandler(this.ButtonMouseUp);
            _button2.MouseUp += new MouseEventHandler(this.ButtonMouseUp);
            _button3.MouseUp += new MouseEventHandler(this.ButtonMouseUp);
            _button4.MouseUp += new MouseEventHandler(this.ButtonMouseUp);
            _button5.MouseUp += new MouseEventHandler(this.ButtonMouseUp);
            _button6.MouseUp += new MouseEventHandler(this.ButtonMouseUp);
            
            // Only buttons added to Controls are shown. In the negative-undo tab 3 case this adds
            // the replacement _button3, not the undo button built earlier.
            Controls.Add(_button1);
            Controls.Add(_button2);
            Controls.Add(_button3);
            Controls.Add(_button4);
            
            Controls.Add(_button5);
            Controls.Add(_button6);
            
            // AddLabel registers the label with the base dialog; OnPaint still draws it
            // explicitly.
            this.AddLabel(_label1);
            this.AddLabel(_label2);
            this.AddLabel(_label3);
            this.AddLabel(_label4);
            this.AddLabel(_label5);
            this.AddLabel(_label6);

            // Rows 7 and 8 are wired, added and labelled only in tabs 1 and 2; in tab 3 _button8
            // is null and would throw here.
            if(_tab != 3)
            {
                _button7.Click += new EventHandler(OptionButtonClicked);
                _button8.Click += new EventHandler(OptionButtonClicked);

                _button7.MouseDown += new MouseEventHandler(this.ButtonMouseDown);
                _button8.MouseDown += new MouseEventHandler(this.ButtonMouseDown);

                _button7.MouseUp += new MouseEventHandler(this.ButtonMouseUp);
                _button8.MouseUp += new MouseEventHandler(this.ButtonMouseUp);

                Controls.Add(_button7);
                Controls.Add(_button8);
                
                this.AddLabel(_label7);
                this.AddLabel(_label8);
            }
            
            // Row 9 exists only in tab 2, where _button9 was created.
            if(_tab == 2)
            {
                _button9.Click += new EventHandler(OptionButtonClicked);
                
                _button9.MouseDown += new MouseEventHandler(this.ButtonMouseDown);
                
                _button9.MouseUp += new MouseEventHandler(this.ButtonMouseUp);
                
                Controls.Add(_button9);
                
                this.AddLabel(_label9);
            }
            
            // Set last, once all child controls and labels are in place.
            DragAbility = DragState.OnlyThis;
            base.ShowTitleBar = false;
        }
        
        /// <summary>
        /// Row index of the last click that reached a subscriber; see _result for its range.
        /// </summary>
        public int Result
        {
            get
            {
                return this._result;
            }
        }
        
        /// <summary>
        /// Handlers receive the IconButton of the row as sender and its 0-based row index as
        /// result.
        /// </summary>
        public delegate void ToolbarDlgEvent(object sender, int result);
        public event ToolbarDlgEvent ButtonClicked;

        /// <summary>
        /// OnPaint calls this with a Graphics over _bitmap, so the base background is painted into
        /// the off-screen image.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        /// <summary>
        /// Draws everything into _bitmap first: background, base content, the shade for the pressed
        /// row and then the labels. It then copies the finished image to the screen in one step.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);

            Color textColor = Color.Black;

            // The pressed row is filled with the pop-up background color from MatrixColors.
            Brush middleGray = new SolidBrush(MatrixColors._PopupDlgBackground);

            // Both base calls get a PaintEventArgs over the bitmap instead of the screen, keeping
            // the original clip rectangle.
            PaintEventArgs tbd = new PaintEventArgs(g, e.ClipRectangle);
            OnPaintBackground(tbd);
            base.OnPaint(tbd);
            
            // The shade is drawn before the labels so that the text stays on top of it; -1 draws
            // no shade.
            switch(_buttonPressed)
            {
                case 0:
                    g.FillRectangle(middleGray, _button1Rect);
                    break;
                case 1:
                    g.FillRectangle(middleGray, _button2Rect);
                    break;
                case 2:
                    g.FillRectangle(middleGray, _button3Rect);
                    break;
                case 3:
                    g.FillRectangle(middleGray, _button4Rect);
                    break;
                case 4:
                    g.FillRectangle(middleGray, _button5Rect);
                    break;
                case 5:
                    g.FillRectangle(middleGray, _button6Rect);
                    break;
                case 6:
                    g.FillRectangle(middleGray, _button7Rect);
                    break;
                case 7:
                    g.FillRectangle(middleGray, _button8Rect);
                    break;
                case 8:
                    g.FillRectangle(middleGray, _button9Rect);
                    break;
                default:
                    break;
            }
            
            // Rows 1 to 6 are drawn in every tab.
            _label1.OnDraw(g, false);
            _label2.OnDraw(g, false);
            _label3.OnDraw(g, false);
            _label4.OnDraw(g, false);
            _label5.OnDraw(g, false);
            _label6.OnDraw(g, false);
            
            if(_tab != 3 || (_tab == 3 && _undo >= 0) || (_tab == 3 && !_thresholds))
            {
                if(_tab != 3)
                {
                    _label7.OnDraw(g, false);
                }
            }
            
            // Rows 7 and 8 are drawn only outside tab 3, and row 9 only in tab 2, matching which
            // labels the constructor added.
            if(_tab != 3)
            {
                _label7.OnDraw(g, false);
                _label8.OnDraw(g, false);
            }
            
            
            if(_tab == 2)
            {
                _label9.OnDraw(g, false);
            }
            
            // The bitmap is copied at 0,0, and the Graphics created over it is then released.
            e.Graphics.DrawImage(_bitmap, 0, 0);
            g.Dispose();
        }
        
        /// <summary>
        /// Reached from a button's Click event or from OnMouseUp after a label-area press. It maps
        /// the sender to a row index and raises ButtonClicked.
        /// </summary>
        private void OptionButtonClicked(object sender, EventArgs e)
        {
            // With no subscriber nothing happens, and _result keeps its earlier value.
            if(ButtonClicked != null)
            {
                // -1 remains only if the sender matches none of the nine buttons.
                _result = -1;
                
                if(sender == _button1)
                {
                    _result = 0;
                }
                else if(sender == _button2)
                {
                    _result = 1;
                }
                else if(sender == _button3)
                {
                    _result = 2;
                }
                else if(sender == _button4)
                {
                    _result = 3;
                }
                else if(sender == _button5)
                {
                    _result = 4;
                }
                else if(sender == _button6)
                {
                    _result = 5;
                }
                else if(sender == _button7)
                {
                    _result = 6;
                }
                else if(sender == _button8)
                {
                    _result = 7;
                }
                else if(sender == _button9)
                {
                    _result = 8;
                }
                
                // The button object is the sender even when the press came from the label area, so
                // subscribers see the same sender either way.
                ButtonClicked(sender, _result);
            }
        }
        
        /// <summary>
        /// Fills the row texts for the current tab, _undo, _thresholds and _paused, then takes the
        /// hit rectangles from the labels. It must run after the labels are created and before any
        /// mouse handling reads the rectangles.
        /// </summary>
        private void SetupTextRectangles()
        {
            Graphics g = Graphics.FromImage(_bitmap);

            Brush textBrush = new SolidBrush(Color.Black);
            
            this._label1.Text = SSMMatrixStrings.STR("To Main Menu");
            
            this._label2.Text = SSMMatrixStrings.STR("Save Config");
            
            // Default row-3 text; tab 2 overwrites it, and negative-undo tab 3 replaces it.
            switch(this._undo)
            {
                case 0:
                    this._label3.Text = SSMMatrixStrings.STR("Undo Last Edit");
                    break;
                case 1:
                    this._label3.Text = SSMMatrixStrings.STR("Redo Last Edit");
                    break;
                case 2:
                    this._label3.Text = SSMMatrixStrings.STR("Undo Last Edit");
                    break;
                default:
                    this._label3.Text = SSMMatrixStrings.STR("Undo Last Edit");
                    break;
            }
            
            // Shared text for the thresholds row, used on row 7 in tab 1 and on row 5 or 4 in tab
            // 3.
            string thresholdsText = SSMMatrixStrings.STR("Edit Thresholds");
            if(this._thresholds)
            {
                thresholdsText = SSMMatrixStrings.STR("Hide Thresholds");
            }
            
            // Tab 1 rows 4 to 8 match the icons set in the constructor: erase, sensor, restart,
            // thresholds and play/pause.
            if(this._tab == 1)
            {
                this._label4.Text = SSMMatrixStrings.STR("Clear Edit Area");
                this._label5.Text = SSMMatrixStrings.STR("Move Sensor");
                this._label6.Text = SSMMatrixStrings.STR("Restart/Reboot");
                this._label7.Text = thresholdsText;
                
                this._label8.Text = SSMMatrixStrings.STR("Pause Traffic");
                if(this._paused)
                {
                    this._label8.Text = SSMMatrixStrings.STR("Play Traffic");
                }
            }
            else if(this._tab == 2)
            {
                // Tab 2 uses "Changes" wording for row 3, chosen by the same _undo cases as the
                // default.
                this._label3.Text = SSMMatrixStrings.STR("Undo Changes");
                
                switch(this._undo)
                {
                    case 0:
                        this._label3.Text = SSMMatrixStrings.STR("Undo Changes");
                        break;
                    case 1:
                        this._label3.Text = SSMMatrixStrings.STR("Redo Changes");
                        break;
                    case 2:
                        this._label3.Text = SSMMatrixStrings.STR("Undo Changes");
                        break;
                    default:
                        this._label3.Text = SSMMatrixStrings.STR("Undo Changes");
                        break;
                }
                
                this._label4.Text = SSMMatrixStrings.STR("Edit Zone");
                this._label5.Text = SSMMatrixStrings.STR("Zone/Channel Map");
                this._label6.Text = SSMMatrixStrings.STR("Edit Channel");
                this._label7.Text = SSMMatrixStrings.STR("Output Settings");
                this._label8.Text = SSMMatrixStrings.STR("Place Auto Zones");
                this._label9.Text = SSMMatrixStrings.STR("Pause Traffic");
                
                if(this._paused)
                {
                    this._label9.Text = SSMMatrixStrings.STR("Play Traffic");
                }
            }
            else if(this._tab == 3)
            {
                // Tab 3 with a non-negative undo keeps row 3 as undo, so the text starts at row 4.
                if(this._undo >= 0)
                {
                    this._label4.Text = SSMMatrixStrings.STR("Channel Info");
                    
                    this._label5.Text = thresholdsText;
                    
                    this._label6.Text = SSMMatrixStrings.STR("Pause Traffic");
                    if(this._paused)
                    {
                        this._label6.Text = SSMMatrixStrings.STR("Play Traffic");
                    }
                    
                    this._label7.Text = SSMMatrixStrings.STR("Help");
                }
                else
                {
                    // Negative undo: every text moves up one row to match the buttons, and row 3
                    // becomes "Channel Info".
                    this._label3.Text = SSMMatrixStrings.STR("Channel Info");
                    
                    this._label4.Text = thresholdsText;
                    
                    this._label5.Text = SSMMatrixStrings.STR("Pause Traffic");
                    if(this._paused)
                    {
                        this._label5.Text = SSMMatrixStrings.STR("Play Traffic");
                    }
                    
                    this._label6.Text = SSMMatrixStrings.STR("Help");
                    
                    this._label7.Text = SSMMatrixStrings.STR("DELETE ME");
                }
            }
            
            // Hit rectangles are taken after the texts are set, passed through BaseGlobals.Zoom,
            // and compared with mouse coordinates in OnMouseDown and OnMouseUp.
            this._button1Rect = BaseGlobals.Zoom(this._label1.TextRect);
            this._button2Rect = BaseGlobals.Zoom(this._label2.TextRect);
            this._button3Rect = BaseGlobals.Zoom(this._label3.TextRect);
            this._button4Rect = BaseGlobals.Zoom(this._label4.TextRect);
            this._button5Rect = BaseGlobals.Zoom(this._label5.TextRect);
            this._button6Rect = BaseGlobals.Zoom(this._label6.TextRect);
            
            // Outside tab 3 all three rects are set, including row 9 in tab 1. OnMouseDown guards
            // row 9 with a tab-2 check, and in tab 3 rows 7 to 9 keep empty rectangles.
            if(_tab != 3)
            {
                this._button7Rect = BaseGlobals.Zoom(this._label7.TextRect);
                this._button8Rect = BaseGlobals.Zoom(this._label8.TextRect);
                this._button9Rect = BaseGlobals.Zoom(this._label9.TextRect);
            }
            
            g.Dispose();
        }
        
        /// <summary>
        /// Handles presses on the dialog surface, which includes the label areas. The icon buttons
        /// are child controls and report their own presses through ButtonMouseDown.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this._buttonPressed = -1;
            
            // Only the left button can press a row; the tests run top to bottom and the first hit
            // wins.
            if (e.Button == (MouseButtons.Left)) 
            {
                if (_button1Rect.Contains(e.X, e.Y))
                {
                    Invalidate(_button1Rect);
                    
                    this._buttonPressed = 0;
                }
                else if (_button2Rect.Contains(e.X, e.Y))
                {
                    Invalidate(_button2Rect);
                    
                    this._buttonPressed = 1;
                }
                else if(_button3Rect.Contains(e.X, e.Y) && this._undo != 2)
                {
                    Invalidate(_button3Rect);
                    
                    this._buttonPressed = 2;
                }
                else if(_button4Rect.Contains(e.X, e.Y))
                {
                    Invalidate(_button4Rect);
                    
                    this._buttonPressed = 3;
                }
                else if(_button5Rect.Contains(e.X, e.Y))
                {
                    Invalidate(_button5Rect);
                    
                    this._buttonPressed = 4;
                }
                else if(_button6Rect.Contains(e.X, e.Y))
                {
                    Invalidate(_button6Rect);
                    
                    this._buttonPressed = 5;
                }
                else if(_button7Rect.Contains(e.X, e.Y))
                {
                    Invalidate(_button7Rect);
                    
                    this._buttonPressed = 6;
                }
                else if(_button8Rect.Contains(e.X, e.Y) && this._tab != 3)
                {
                    Invalidate(_button8Rect);
                    
                    this._buttonPressed = 7;
                }
                else if(_button9Rect.Contains(e.X, e.Y) && this._tab ==2)
                {
                    Invalidate(_button9Rect);
                    
                    this._buttonPressed = 8;
                }
            }
            
            // A miss goes to the base handler. A row hit goes to _labels.LabelMouseDown instead,
            // so the base press handling does not run for it.
            if(_buttonPressed == -1)
            {
                base.OnMouseDown(e);
            }
            else
            {
                _labels.LabelMouseDown(e, 0);
            }
        }

        /// <summary>
        /// Completes a label-area press: it removes the shade and raises the click only when the
        /// release lands on the row that was pressed.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            
            if (e.Button == (MouseButtons.Left))
            {
                // The index is saved and then cleared before invalidating, so the repaint draws
                // the row without its shade.
                int tmpButtonPressed = _buttonPressed;
                
                _buttonPressed = -1;
                
                switch(tmpButtonPressed)
                {
                    case 0:
                        Invalidate(_button1Rect);
                        break;
                    case 1:
                        Invalidate(_button2Rect);
                        break;
                    case 2:
                        Invalidate(_button3Rect);
                        break;
                    case 3:
                        Invalidate(_button4Rect);
                        break;
                    case 4:
                        Invalidate(_button5Rect);
                        break;
                    case 5:
                        Invalidate(_button6Rect);
                        break;
                    case 6:
                        Invalidate(_button7Rect);
                        break;
                    case 7:
                        Invalidate(_button8Rect);
                        break;
                    case 8:
                        Invalidate(_button9Rect);
                        break;
                    default:
                        break;
                }
                
                // For example, pressing row 2 (index 1) and releasing over row 5 only clears the
                // shade: the release is outside row 2's rect, and row 5's test needs index 4.
                if(_button1Rect.Contains(e.X, e.Y) && tmpButtonPressed == 0)
                {
                    OptionButtonClicked(_button1, null);
                    return;
                }
                else if (_button2Rect.Contains(e.X, e.Y) && tmpButtonPressed == 1)
                {
                    OptionButtonClicked(_button2, null);
                    return;
                }
                else if(_button3Rect.Contains(e.X, e.Y) && tmpButtonPressed == 2)
                {
                    OptionButtonClicked(_button3, null);
                    return;
                }
                else if(_button4Rect.Contains(e.X, e.Y) && tmpButtonPressed == 3)
                {
                    OptionButtonClicked(_button4, null);
                    return;
                }
                else if(_button5Rect.Contains(e.X, e.Y) && tmpButtonPressed == 4)
                {
                    OptionButtonClicked(_button5, null);
                    return;
                }
                else if(_button6Rect.Contains(e.X, e.Y) && tmpButtonPressed == 5)
                {
                    OptionButtonClicked(_button6, null);
                    return;
                }
                else if(_button7Rect.Contains(e.X, e.Y) && tmpButtonPressed == 6)
                {
                    OptionButtonClicked(_button7, null);
                    return;
                }
                else if(_button8Rect.Contains(e.X, e.Y) && tmpButtonPressed == 7)
                {
                    OptionButtonClicked(_button8, null);
                    return;
                }
                else if(_button9Rect.Contains(e.X, e.Y) && tmpButtonPressed == 8)
                {
                    OptionButtonClicked(_button9, null);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Mirrors OnMouseDown for presses on the icon buttons themselves, so the row shades
        /// whether the icon or the text is pressed. The click is raised separately through each
        /// button's Click event.
        /// </summary>
        private void ButtonMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if(sender == _button1)
            {
                _buttonPressed = 0;
                Invalidate(_button1Rect);
            }
            else if(sender == _button2)
            {
                _buttonPressed = 1;
                Invalidate(_button2Rect);
            }
            else if(sender == _button3)
            {
                _buttonPressed = 2;
                Invalidate(_button3Rect);
            }
            else if(sender == _button4)
            {
                _buttonPressed = 3;
                Invalidate(_button4Rect);
            }
            else if(sender == _button5)
            {
                _buttonPressed = 4;
                Invalidate(_button5Rect);
            }
            else if(sender == _button6)
            {
                _buttonPressed = 5;
                Invalidate(_button6Rect);
            }
            else if(sender == _button7)
            {
                _buttonPressed = 6;
                Invalidate(_button7Rect);
            }
            else if(sender == _button8)
            {
                _buttonPressed = 7;
                Invalidate(_button8Rect);
            }
            else if(sender == _button9)
            {
                _buttonPressed = 8;
                Invalidate(_button9Rect);
            }
        }

        /// <summary>
        /// Clears the shade when the press on an icon button ends. Unlike OnMouseUp it raises no
        /// click, because Click already covers that path.
        /// </summary>
        private void ButtonMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            _buttonPressed = -1;
            
            if(sender == _button1)
            {
                Invalidate(_button1Rect);
            }
            else if(sender == _button2)
            {
                Invalidate(_button2Rect);
            }
            else if(sender == _button3)
            {
                Invalidate(_button3Rect);
            }
            else if(sender == _button4)
            {
                Invalidate(_button4Rect);
            }
            else if(sender == _button5)
            {
                Invalidate(_button5Rect);
            }
            else if(sender == _button6)
            {
                Invalidate(_button6Rect);
            }
            else if(sender == _button7)
            {
                Invalidate(_button7Rect);
            }
            else if(sender == _button8)
            {
                Invalidate(_button8Rect);
            }
            else if(sender == _button9)
            {
                Invalidate(_button9Rect);
            }
        }
    }
}
