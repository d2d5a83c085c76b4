/*
 * A two-state toggle control that paints itself into an off-screen bitmap and flips between on and
 * off on each mouse press. The constructor builds a shared bold Tahoma font and nine SSMBaseLabel
 * instances. Eight of them are black copies placed one pixel around a ninth, white label, so
 * drawing all eight and then the white one gives outlined text. OnPaint picks one of two
 * hand-placed pixel drawings from _switchedOn and Enabled, draws the labels, and copies the bitmap
 * to the screen. Mouse presses change _switchedOn, repaint, raise SwitchedOn or SwitchedOff, and
 * then raise LabelMouseDown with the UID stored on the white label.
 */
namespace LorvoRa {
public class OnOffSwitch : System.Windows.Forms.Control {
    /// <summary>
    /// Parameterless callback used by SwitchedOn and SwitchedOff; handlers get no sender or state,
    /// so they must read SwitchState if they need it.
    /// </summary>
    public delegate void SwitchEvent();
    /// <summary>
    /// Raised only from SwitchMouseDown after a press turns the switch on and the control has
    /// repainted; setting SwitchState in code never raises it.
    /// </summary>
    public event SwitchEvent SwitchedOn;
    /// <summary>
    /// Raised only from SwitchMouseDown after a press turns the switch off; setting SwitchState in
    /// code never raises it.
    /// </summary>
    public event SwitchEvent SwitchedOff;

    /// <summary>
    /// Callback for label mouse events, carrying the mouse arguments and the uID given to the
    /// constructor, so one handler can serve several switches and tell them apart.
    /// </summary>
    public delegate void SwitchLabelEvent(System.Windows.Forms.MouseEventArgs e, int uID);
    /// <summary>
    /// Raised on every mouse press, after the on/off toggle and its event, whichever mouse button
    /// was used.
    /// </summary>
    public event SwitchLabelEvent LabelMouseDown;
    /// <summary>
    /// Raised from OnMouseUp after the base class has handled the release.
    /// </summary>
    public event SwitchLabelEvent LabelMouseUp;

    /// <summary>
    /// Current state; false after construction. OnPaint reads it to pick which drawing and which
    /// label text to use.
    /// </summary>
    private bool _switchedOn;
    /// <summary>
    /// Off-screen buffer that OnPaint draws into before copying to the screen. It is created in the
    /// constructor and replaced by the Bounds setter so it matches the control's size.
    /// </summary>
    private System.Drawing.Bitmap _bitmap;

    /// <summary>
    /// Eight black outline labels, each offset by one pixel in a different direction from the white
    /// label at (17,4): (18,5), (16,3), (18,3), (16,5), (18,4), (17,5), (17,3) and (16,4) cover all
    /// eight neighbours.
    /// </summary>
    private SSMBaseLabel _textLbl1;
    private SSMBaseLabel _textLbl2;
    private SSMBaseLabel _textLbl3;
    private SSMBaseLabel _textLbl4;
    private SSMBaseLabel _textLbl5;
    private SSMBaseLabel _textLbl6;
    private SSMBaseLabel _textLbl7;
    private SSMBaseLabel _textLbl8;
    /// <summary>
    /// Foreground label drawn last on top of the black copies. It is the only label that holds the
    /// uID, and the Label property exposes it.
    /// </summary>
    private SSMBaseLabel _textLblWhite;

    /// <summary>
    /// uID is stored on the white label only and is read back whenever LabelMouseDown or
    /// LabelMouseUp is raised.
    /// </summary>
    public OnOffSwitch(int uID) {
        _switchedOn = false;
        Visible = true;
        // The control and its bitmap both take their size from BaseGlobals.MultiAdjust applied to
        // 46 and 19, so they start the same size; the label rectangles below use fixed, unadjusted
        // pixel values.
        Size = new System.Drawing.Size(BaseGlobals.MultiAdjust(46, true, true), BaseGlobals.MultiAdjust(19, true, true));
        _bitmap = new System.Drawing.Bitmap(BaseGlobals.MultiAdjust(46, true, true), BaseGlobals.MultiAdjust(19, true, true));

        // Toggling is wired to the MouseDown event rather than to a click, so the state changes as
        // soon as the button is pressed.
        MouseDown += new System.Windows.Forms.MouseEventHandler(SwitchMouseDown);

        // One Font instance is shared by all nine labels, so the outline copies and the white text
        // always match in face and size.
        System.Drawing.Font textFont = new System.Drawing.Font("Tahoma", 8f, System.Drawing.FontStyle.Bold);
        _textLbl1 = new SSMBaseLabel(new System.Drawing.Rectangle(18, 5, 28, 13), false);
        _textLbl1.TextFont = textFont;
        _textLbl1.TextColor = System.Drawing.Color.Black;

        _textLbl2 = new SSMBaseLabel(new System.Drawing.Rectangle(16, 3, 28, 13), false);
        _textLbl2.TextFont = textFont;
        _textLbl2.TextColor = System.Drawing.Color.Black;

        _textLbl3 = new SSMBaseLabel(new System.Drawing.Rectangle(18, 3, 28, 13), false);
        _textLbl3.TextFont = textFont;
        _textLbl3.TextColor = System.Drawing.Color.Black;

        _textLbl4 = new SSMBaseLabel(new System.Drawing.Rectangle(16, 5, 28, 13), false);
        _textLbl4.TextFont = textFont;
        _textLbl4.TextColor = System.Drawing.Color.Black;

        _textLbl5 = new SSMBaseLabel(new System.Drawing.Rectangle(18, 4, 28, 13), false);
        _textLbl5.TextFont = textFont;
        _textLbl5.TextColor = System.Drawing.Color.Black;

        _textLbl6 = new SSMBaseLabel(new System.Drawing.Rectangle(17, 5, 28, 13), false);
        _textLbl6.TextFont = textFont;
        _textLbl6.TextColor = System.Drawing.Color.Black;

        _textLbl7 = new SSMBaseLabel(new System.Drawing.Rectangle(17, 3, 28, 13), false);
        _textLbl7.TextFont = textFont;
        _textLbl7.TextColor = System.Drawing.Color.Black;

        _textLbl8 = new SSMBaseLabel(new System.Drawing.Rectangle(16, 4, 28, 13), false);
        _textLbl8.TextFont = textFont;
        _textLbl8.TextColor = System.Drawing.Color.Black;

        _textLblWhite = new SSMBaseLabel(new System.Drawing.Rectangle(17, 4, 28, 13), false);
        _textLblWhite.TextFont = textFont;
        _textLblWhite.TextColor = System.Drawing.Color.White;
        _textLblWhite.UID = uID;
    }

    /// <summary>
    /// Programmatic state access. The setter repaints but raises no SwitchedOn or SwitchedOff
    /// event, so code that sets it must do any follow-up work itself.
    /// </summary>
    public bool SwitchState {
        get { return _switchedOn; }
        set {
            // Setting the current value again returns early and skips the repaint.
            if (value == _switchedOn)
                return;
            if (value)
                _switchedOn = true;
            else
                _switchedOn = false;
            // Refresh repaints at once, so OnPaint runs with the new state before the setter
            // returns.
            this.Refresh();
        }
    }

    /// <summary>
    /// Hides Control.Bounds with new rather than overriding it. The bitmap is therefore recreated
    /// only when Bounds is set through an OnOffSwitch-typed reference; setting it through a Control
    /// reference runs only the base setter.
    /// </summary>
    public new System.Drawing.Rectangle Bounds {
        get { return base.Bounds; }
        set {
            base.Bounds = value;
            // Size is set again from the same width and height, and then a new bitmap of exactly
            // that size is made, so OnPaint's copy of the clip rectangle stays inside the buffer.
            this.Size = new System.Drawing.Size(value.Width, value.Height);
            this._bitmap = new System.Drawing.Bitmap(value.Width, value.Height);
        }
    }
    /// <summary>
    /// Gives callers the white foreground label, the one holding the uID; changes made through it
    /// apply only to that label, not to the eight outline copies.
    /// </summary>
    public SSMBaseLabel Label {
        get { return _textLblWhite; }
    }
    /// <summary>
    /// Write-only layout of the label text. Width and Height set the white label's text rectangle,
    /// starting at the fixed (17,4) origin, while X and Y go to its XAdjust and YAdjust. The
    /// outline labels only get the new width. For example, a value 60 wide and 19 high gives a
    /// white rectangle (17,4,43,15), and each outline label becomes 43 wide.
    /// </summary>
    public System.Drawing.Rectangle TextBounds {
        set {
            // Width left after the 17-pixel column to the left of the text, shared by all eight
            // outline labels.
            int num = value.Width - 17;
            _textLblWhite.TextRect = new System.Drawing.Rectangle(17, 4, value.Width - 17, value.Height - 4);
            _textLblWhite.XAdjust = value.X;
            _textLblWhite.YAdjust = value.Y;
            _textLbl1.Width = num;
            _textLbl2.Width = num;
            _textLbl3.Width = num;
            _textLbl4.Width = num;
            _textLbl5.Width = num;
            _textLbl6.Width = num;
            _textLbl7.Width = num;
            _textLbl8.Width = num;
        }
    }

    /// <summary>
    /// Double-buffered paint. Everything is drawn into _bitmap first and only the clip region is
    /// copied to the screen, so the many single-line draws below never show up half-finished.
    /// </summary>
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
        System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(_bitmap);
        // Wraps the bitmap's Graphics in new PaintEventArgs so the base background painting goes
        // into the buffer instead of straight to the screen.
        System.Windows.Forms.PaintEventArgs e2 = new System.Windows.Forms.PaintEventArgs(graphics, e.ClipRectangle);
        // The buffer keeps the previous frame, so it is cleared to BackColor before anything else
        // is drawn.
        graphics.Clear(this.BackColor);
        base.OnPaintBackground(e2);
        // color is the dark body colour and color2 the highlight; both change to the two _Obdelin
        // grays when the control is disabled. The fixed Gray and LightGray lines below do not
        // change with Enabled.
        System.Drawing.Color color = System.Drawing.Color.Black;
        System.Drawing.Color color2 = System.Drawing.Color.White;
        if (!Enabled) {
            color = SSMColors._Obdelin80Gray;
            color2 = SSMColors._Obdelin20Gray;
        }

        // On state. Each drawing is built from single-pixel-wide line segments in a fixed order: a
        // dark base shape, then Gray, then LightGray, then color2 highlights. Segments drawn later
        // paint over earlier ones where they overlap, so reordering them changes the picture.
        if (_switchedOn) {
            // The coordinates are the drawing's own pixel positions; they are passed through
            // BaseGlobals.DrawLine with the same three flags on every call.
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(1.0, 3.0), new FPoint(1.0, 5.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(2.0, 2.0), new FPoint(2.0, 6.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(3.0, 1.0), new FPoint(3.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(3.0, 9.0), new FPoint(3.0, 12.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(4.0, 1.0), new FPoint(4.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(5.0, 1.0), new FPoint(5.0, 15.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(6.0, 2.0), new FPoint(6.0, 15.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(7.0, 3.0), new FPoint(7.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(8.0, 4.0), new FPoint(8.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(9.0, 4.0), new FPoint(9.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(10.0, 4.0), new FPoint(10.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(11.0, 4.0), new FPoint(11.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(12.0, 4.0), new FPoint(12.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(13.0, 5.0), new FPoint(13.0, 15.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(14.0, 6.0), new FPoint(14.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(15.0, 7.0), new FPoint(15.0, 13.0)), true, true, false);
            // Gray shading segments drawn over the dark base shape.
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(5.0, 10.0), new FPoint(5.0, 11.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(4.0, 12.0), new FPoint(6.0, 12.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(6.0, 13.0), new FPoint(7.0, 13.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(8.0, 14.0), new FPoint(13.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(7.0, 15.0), new FPoint(12.0, 15.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(11.0, 13.0), new FPoint(14.0, 13.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(12.0, 12.0), new FPoint(14.0, 12.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(11.0, 7.0), new FPoint(14.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(12.0, 5.0), new FPoint(12.0, 8.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(10.0, 6.0), new FPoint(12.0, 6.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(10.0, 8.0), new FPoint(10.0, 11.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(10.0, 10.0), new FPoint(11.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(9.0, 7.0), new FPoint(9.0, 11.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(8.0, 6.0), new FPoint(8.0, 11.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(7.0, 4.0), new FPoint(7.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(6.0, 8.0), new FPoint(6.0, 9.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(5.0, 7.0), new FPoint(5.0, 8.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(4.0, 5.0), new FPoint(4.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(3.0, 2.0), new FPoint(3.0, 6.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(2.0, 3.0), new FPoint(2.0, 5.0)), true, true, false);
            // LightGray segments drawn over the gray shading.
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(11.0, 5.0), new FPoint(11.0, 6.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(13.0, 6.0), new FPoint(13.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(12.0, 7.0), new FPoint(13.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(13.0, 11.0), new FPoint(14.0, 11.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(12.0, 13.0), new FPoint(12.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(11.0, 14.0), new FPoint(12.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(8.0, 15.0), new FPoint(10.0, 15.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(6.0, 14.0), new FPoint(7.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(5.0, 12.0), new FPoint(5.0, 13.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(4.0, 9.0), new FPoint(4.0, 11.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(4.0, 2.0), new FPoint(4.0, 4.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(5.0, 2.0), new FPoint(5.0, 6.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(6.0, 3.0), new FPoint(6.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(7.0, 5.0), new FPoint(7.0, 9.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(8.0, 7.0), new FPoint(8.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(9.0, 8.0), new FPoint(9.0, 11.0)), true, true, false);
            // Highlight segments in color2: white when enabled, _Obdelin20Gray when disabled.
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(5.0, 3.0), new FPoint(5.0, 5.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(6.0, 4.0), new FPoint(6.0, 6.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(7.0, 6.0), new FPoint(7.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(8.0, 8.0), new FPoint(8.0, 9.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(8.0, 9.0), new FPoint(9.0, 9.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(9.0, 5.0), new FPoint(10.0, 5.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(11.0, 6.0), new FPoint(12.0, 6.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(13.0, 7.0), new FPoint(13.0, 8.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(14.0, 8.0), new FPoint(14.0, 10.0)), true, true, false);
            // These two LightGray segments come after the highlights so they paint over part of
            // them; moving them earlier would let the highlight show through at those pixels.
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(8.0, 9.0), new FPoint(8.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(13.0, 8.0), new FPoint(13.0, 13.0)), true, true, false);
            // All nine labels are given the same text on each paint, looked up through
            // BaseStrings.STR with the key "On". In this branch their colours are not set, so they
            // keep whatever the last paint or the constructor left.
            this._textLblWhite.Text = _textLbl1.Text = _textLbl2.Text = _textLbl3.Text = _textLbl4.Text = _textLbl5.Text = _textLbl6.Text = _textLbl7.Text = _textLbl8.Text = LorvoRa.Language.BaseStrings.STR("On");
            // The eight black copies are drawn first and the white label last, so the white text
            // sits on top with a one-pixel dark outline on every side.
            _textLbl1.OnDraw(graphics, false);
            _textLbl2.OnDraw(graphics, false);
            _textLbl3.OnDraw(graphics, false);
            _textLbl4.OnDraw(graphics, false);
            _textLbl5.OnDraw(graphics, false);
            _textLbl6.OnDraw(graphics, false);
            _textLbl7.OnDraw(graphics, false);
            _textLbl8.OnDraw(graphics, false);
            _textLblWhite.OnDraw(graphics, false);
        } else {
            // Off state. It follows the same order as the on state: dark base shape, Gray,
            // LightGray, color2 highlights, then a few LightGray segments on top, but with a
            // different shape.
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(0.0, 14.0), new FPoint(0.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(1.0, 13.0), new FPoint(1.0, 17.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(2.0, 12.0), new FPoint(2.0, 18.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(3.0, 8.0), new FPoint(3.0, 18.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(4.0, 6.0), new FPoint(4.0, 18.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(5.0, 5.0), new FPoint(5.0, 17.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(6.0, 4.0), new FPoint(6.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(7.0, 4.0), new FPoint(7.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(8.0, 4.0), new FPoint(8.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(9.0, 4.0), new FPoint(9.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(10.0, 4.0), new FPoint(10.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(11.0, 4.0), new FPoint(11.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(12.0, 4.0), new FPoint(12.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(13.0, 5.0), new FPoint(13.0, 15.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(14.0, 6.0), new FPoint(14.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color, new Line(new FPoint(15.0, 7.0), new FPoint(15.0, 13.0)), true, true, false);
            // Gray shading segments over the dark base shape of the off drawing.
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(6.0, 5.0), new FPoint(12.0, 5.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(5.0, 6.0), new FPoint(10.0, 6.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(5.0, 7.0), new FPoint(7.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(11.0, 7.0), new FPoint(14.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(4.0, 8.0), new FPoint(6.0, 8.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(4.0, 10.0), new FPoint(5.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(12.0, 8.0), new FPoint(14.0, 8.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(9.0, 11.0), new FPoint(10.0, 11.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(3.0, 12.0), new FPoint(9.0, 12.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(12.0, 12.0), new FPoint(14.0, 12.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(11.0, 13.0), new FPoint(14.0, 13.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(7.0, 13.0), new FPoint(8.0, 13.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(6.0, 14.0), new FPoint(7.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(9.0, 14.0), new FPoint(13.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(11.0, 15.0), new FPoint(12.0, 15.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(4.0, 15.0), new FPoint(6.0, 15.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(1.0, 16.0), new FPoint(5.0, 16.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.Gray, new Line(new FPoint(2.0, 17.0), new FPoint(4.0, 17.0)), true, true, false);
            // LightGray segments over the gray shading.
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(7.0, 5.0), new FPoint(11.0, 5.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(6.0, 6.0), new FPoint(7.0, 6.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(11.0, 6.0), new FPoint(13.0, 6.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(5.0, 7.0), new FPoint(6.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(5.0, 7.0), new FPoint(5.0, 9.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(4.0, 9.0), new FPoint(4.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(12.0, 6.0), new FPoint(12.0, 7.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(13.0, 11.0), new FPoint(14.0, 11.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(12.0, 13.0), new FPoint(12.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(11.0, 14.0), new FPoint(12.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(8.0, 15.0), new FPoint(10.0, 15.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(7.0, 10.0), new FPoint(10.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(5.0, 11.0), new FPoint(9.0, 11.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(4.0, 12.0), new FPoint(8.0, 12.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(2.0, 13.0), new FPoint(6.0, 13.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(1.0, 14.0), new FPoint(5.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(1.0, 15.0), new FPoint(3.0, 15.0)), true, true, false);
            // color2 highlight segments; they follow Enabled through color2.
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(8.0, 5.0), new FPoint(10.0, 5.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(14.0, 8.0), new FPoint(14.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(2.0, 14.0), new FPoint(4.0, 14.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(3.0, 13.0), new FPoint(5.0, 13.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(5.0, 12.0), new FPoint(6.0, 12.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(6.0, 11.0), new FPoint(7.0, 11.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(9.0, 9.0), new FPoint(9.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(8.0, 10.0), new FPoint(9.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(13.0, 7.0), new FPoint(13.0, 8.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, color2, new Line(new FPoint(11.0, 6.0), new FPoint(12.0, 6.0)), true, true, false);
            // Drawn after the highlights so these LightGray pixels cover parts of them where they
            // overlap.
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(9.0, 10.0), new FPoint(10.0, 10.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(13.0, 8.0), new FPoint(13.0, 13.0)), true, true, false);
            BaseGlobals.DrawLine(graphics, System.Drawing.Color.LightGray, new Line(new FPoint(11.0, 5.0), new FPoint(11.0, 6.0)), true, true, false);
            // All nine labels get the text looked up with the key "Off" through BaseStrings.STR.
            string text = this._textLblWhite.Text = _textLbl1.Text = _textLbl2.Text = _textLbl3.Text = _textLbl4.Text = _textLbl5.Text = _textLbl6.Text = _textLbl7.Text = _textLbl8.Text = LorvoRa.Language.BaseStrings.STR("Off");
            // In the off state the label colours are set on every paint. Outline copies become
            // _Obdelin80Gray and the front label _Obdelin20Gray when disabled; when enabled they
            // go back to black and white. This makes sure a later enable restores the normal
            // colours.
            if (!Enabled) {
                _textLbl1.TextColor =
                _textLbl2.TextColor =
                _textLbl3.TextColor =
                _textLbl4.TextColor =
                _textLbl5.TextColor =
                _textLbl6.TextColor =
                _textLbl7.TextColor =_textLbl8.TextColor =SSMColors._Obdelin80Gray;
                _textLblWhite.TextColor = SSMColors._Obdelin20Gray;
            } else {
                _textLbl1.TextColor =
                _textLbl2.TextColor =
                _textLbl3.TextColor =
                _textLbl4.TextColor =
                _textLbl5.TextColor =
                _textLbl6.TextColor =
                _textLbl7.TextColor = _textLbl8.TextColor= System.Drawing.Color.Black;
                _textLblWhite.TextColor = System.Drawing.Color.White;
            }

            // Same order as the on branch: the outline copies first, then the front label on top.
            _textLbl1.OnDraw(graphics, false);
            _textLbl2.OnDraw(graphics, false);
            _textLbl3.OnDraw(graphics, false);
            _textLbl4.OnDraw(graphics, false);
            _textLbl5.OnDraw(graphics, false);
            _textLbl6.OnDraw(graphics, false);
            _textLbl7.OnDraw(graphics, false);
            _textLbl8.OnDraw(graphics, false);
            _textLblWhite.OnDraw(graphics, false);
        }

        // The bitmap's Graphics is disposed before the copy, so nothing else must draw through it
        // after this point.
        graphics.Dispose();
        // Copies only the invalidated part of the buffer, the clip rectangle, to the same position
        // on screen. The buffer must be at least as large as the control, which the constructor
        // and the Bounds setter keep true.
        e.Graphics.DrawImage(this._bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, System.Drawing.GraphicsUnit.Pixel);
    }

    /// <summary>
    /// Handles any mouse button: it flips _switchedOn, repaints at once, and only then raises
    /// SwitchedOn or SwitchedOff, so handlers see the new state already on screen. LabelMouseDown
    /// is raised last in both cases.
    /// </summary>
    private void SwitchMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
        // Each press flips the state: from on it goes off, from off it goes on.
        if (_switchedOn) {
            _switchedOn = false;
            this.Refresh();
            if (SwitchedOff != null)
                SwitchedOff();
        } else {
            _switchedOn = true;
            this.Refresh();
            if (SwitchedOn != null)
                SwitchedOn();
        }
        // Raised for every press after the toggle event, carrying the uID from the white label.
        if (LabelMouseDown != null)
            LabelMouseDown(e, _textLblWhite.UID);
    }

    /// <summary>
    /// Mouse release does not change the state; it only passes the release on.
    /// </summary>
    protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
        // The base call runs first so ordinary MouseUp subscribers are notified before
        // LabelMouseUp.
        base.OnMouseUp(e);
        if (LabelMouseUp != null)
            LabelMouseUp(e, _textLblWhite.UID);
    }
}
}
