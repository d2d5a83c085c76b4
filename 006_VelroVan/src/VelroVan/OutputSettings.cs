/*
 * Shows one list row per output channel, plus two numeric boxes for the minimum pulse width and
 * the pulsed-channel pulse width, all in seconds. The constructor builds each row from the channel
 * array, turning the channel state into a one-letter type and showing "--" for fields that are
 * zero or do not apply. Changes in the two boxes are raised as events carrying the new value. A
 * row click raises EditOutputSettings with the zero-based channel ID and leaves the editing to the
 * subscriber. ChannelChanged rewrites the existing rows in place, and OnPaint draws the four
 * labels into the inherited bitmap.
 */
#region Namespaces
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using SSMCommon;
using LorvoRa;
using System.Security.Cryptography;
using SSMXProtocol;
using TelreRio;
#endregion

namespace VelroVan
{
    //=============================================================
    public class OutputSettingsDlg : BaseDlgBox
    {
        #region Declarations

        private Font _font = new Font("Tahoma", 8,FontStyle.Bold);
		/// <summary>
		/// Holds the same array reference the caller passed in; ChannelChanged replaces it with the
		/// newest array.
		/// </summary>
		Channel[] _channels = null;
        IncDecBox _minPulseBox;
        IncDecBox _pulsedChanPulseWidthBox;
        SSMBaseListView _listView;
        SSMBaseLabel _minPulseLbl;
        SSMBaseLabel _pulsedChanPulseWidthLbl;
        SSMBaseLabel _unitsLbl;
        SSMBaseLabel _editLbl;

        #endregion

        #region Constructor

        //=========================================================
        public OutputSettingsDlg(ref Channel[] channels,
            double minPulseWidth, double pulsedChanPulseWidth) : base()
        {
            this.Title = SSMMatrixStrings.STR("Output Settings");
            this.ShowTitleBar = true;
            _channels = channels;
            this.Width = 190 - 6;
            this.Height = 235;
            _listView = new SSMBaseListView();
            _listView.Bounds = BaseGlobals.MultiAdjust(new Rectangle(12, 20, 160, 130), true, true, false);
            _listView.TitleFont = BaseGlobals.MultiAdjust(
                new Font("Tahoma", 7, FontStyle.Bold), true, false);
            _listView.RowFont = BaseGlobals.MultiAdjust(
                new Font("Tahoma", 7, FontStyle.Bold), true, false);
            // The handler is attached to SelectedRowClick, while the edit label tells the user to
            // double-click.
            _listView.SelectedRowClick += new SSMBaseListView.ListViewClickEvent(this.ListViewDoubleClick);
            _listView.EmptyFieldSortString = "--";
            _listView.AllColumnsLocked = true;
            // Column order is relied on elsewhere: ChannelChanged writes Columns[0..5] by index,
            // and ListViewDoubleClick reads column 0 back as the displayed channel number.
            _listView.AddColumn(new SSMBaseListView.ColumnStruct(SSMMatrixStrings.STR("Ch")));
            _listView.AddColumn(new SSMBaseListView.ColumnStruct(SSMMatrixStrings.STR("T")));
            _listView.AddColumn(new SSMBaseListView.ColumnStruct(SSMMatrixStrings.STR("DI")));
            _listView.AddColumn(new SSMBaseListView.ColumnStruct(SSMMatrixStrings.STR("Φ")));
            _listView.AddColumn(new SSMBaseListView.ColumnStruct(SSMMatrixStrings.STR("Delay")));
            _listView.AddColumn(new SSMBaseListView.ColumnStruct(SSMMatrixStrings.STR("Extend")));
            // The six widths add up to 159, which fits the 160-wide list bounds given before
            // adjustment.
            _listView.Columns[0]._width = 20;
            _listView.Columns[1]._width = 20;
            _listView.Columns[2]._width = 20;
            _listView.Columns[3]._width = 20;
            _listView.Columns[4]._width = 37;
            _listView.Columns[5]._width = 42;
            _listView.Columns[0]._scrollable = true;
            _listView.Columns[1]._scrollable = true;
            _listView.Columns[2]._scrollable = true;
            _listView.Columns[3]._scrollable = true;
            _listView.Columns[4]._scrollable = true;
            _listView.Columns[5]._scrollable = true;
            _listView.RowBackColors = new ArrayList(2);
            _listView.RowBackColors.Add(Color.White);
            _listView.RowBackColors.Add(Color.LightBlue);
			_listView.Columns[0]._resizable = false;
			_listView.Columns[1]._resizable = false;
			_listView.Columns[2]._resizable = false;
			_listView.Columns[3]._resizable = false;
			_listView.Columns[4]._resizable = false;
			_listView.Columns[5]._resizable = false;
            // Builds one row per channel in array order; later updates find rows by channel
            // number, not by position.
            for (int i = 0; i < _channels.Length; i++)
            {
                // Sized from the column count so each row has exactly one cell per column.
                string[] sa1 = new string[_listView.Columns.Length];
                // ID
                sa1[0] = (_channels[i].ID + 1).ToString();
                // Type letter: Nonpermissive and PedOnly_Unlocked show "N", Permissive and
                // PedOnly_Locked show "C", both pulsed states show "P", and any other state shows
                // "?". ChannelChanged applies the same grouping.
                switch (_channels[i].State)
                {
                    case Channel.ChannelState.Nonpermissive:
                    case Channel.ChannelState.PedOnly_Unlocked:
                        sa1[1] = SSMMatrixStrings.STR("N");
                        break;
                    case Channel.ChannelState.Permissive:
                    case Channel.ChannelState.PedOnly_Locked:
                        sa1[1] = SSMMatrixStrings.STR("C");
                        break;
                    case Channel.ChannelState.Pulsed:
                    case Channel.ChannelState.Pulsed_Interupt:
                        sa1[1] = SSMMatrixStrings.STR("P");
                        break;
                    default:
                        sa1[1] = "?";
                        break;
                }
                // A zero detector input is shown as "--" by testing the formatted string, e.g. 0
                // gives "--" and 3 gives "3"; Phase is handled the same way.
                sa1[2] = _channels[i].DetectorInput.ToString();
                if (sa1[2] == "0")
                    sa1[2] = "--";
                sa1[3] = _channels[i].Phase.ToString();
                if (sa1[3] == "0")
                    sa1[3] = "--";
                // One decimal place, e.g. a delay of 2 shows as "2.0".
                sa1[4] = _channels[i].Delay.ToString("0.0");
                sa1[5] = _channels[i].Extend.ToString("0.0");
                // Blanks values that do not apply: "C" rows lose both Delay and Extend, "P" rows
                // lose Extend only, and all other states keep both.
                switch (_channels[i].State)
                {
                    case Channel.ChannelState.Permissive:
                    case Channel.ChannelState.PedOnly_Locked:
                        sa1[4] = "--";
                        sa1[5] = "--";
                        break;
                    case Channel.ChannelState.Pulsed:
                    case Channel.ChannelState.Pulsed_Interupt:
                        sa1[5] = "--";
                        break;
                }
                _listView.AddRow(sa1);
            }
            // Each box allows 0.1 to 10 with one decimal place and has wrapping turned on for its
            // single field.
            _minPulseBox = new IncDecBox("10");
            _minPulseBox.Location = BaseGlobals.MultiAdjust(new Point(125, 170), true, true, false);
            _minPulseBox.FieldMaxValues = new double[] { 10 };
            _minPulseBox.WrapFields = new bool[] { true };
            _minPulseBox.FieldMinValues = new double[] { 0.1 };
            _minPulseBox.PrecisionFields = new int[] { 1 };
            // Uses the same "0.0" format that ChannelChanged compares against, so an unchanged
            // value is not rewritten later.
            _minPulseBox.InputString = minPulseWidth.ToString("0.0");
            // Typing, incrementing and decrementing all go to one handler, so each kind of change
            // raises MinPulseChanged.
            _minPulseBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(this.MinPulseBoxChanged);
            _minPulseBox.Incremented += new IncDecBox.IncDecBoxEvent(this.MinPulseBoxChanged);
            _minPulseBox.Decremented += new IncDecBox.IncDecBoxEvent(this.MinPulseBoxChanged);
            _pulsedChanPulseWidthBox = new IncDecBox("10");
            _pulsedChanPulseWidthBox.Location = BaseGlobals.MultiAdjust(new Point(125, 195), true, true, false);
            _pulsedChanPulseWidthBox.FieldMaxValues = new double[] { 10 };
            _pulsedChanPulseWidthBox.WrapFields = new bool[] { true };
            _pulsedChanPulseWidthBox.FieldMinValues = new double[] { 0.1 };
            _pulsedChanPulseWidthBox.PrecisionFields = new int[] { 1 };
            _pulsedChanPulseWidthBox.InputString = pulsedChanPulseWidth.ToString("0.0");
            // Same wiring as the minimum pulse box, but these changes raise
            // PulsedChanPulseChanged.
            _pulsedChanPulseWidthBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(this.PulsedChanWidthBoxChanged);
            _pulsedChanPulseWidthBox.Incremented += new IncDecBox.IncDecBoxEvent(this.PulsedChanWidthBoxChanged);
            _pulsedChanPulseWidthBox.Decremented += new IncDecBox.IncDecBoxEvent(this.PulsedChanWidthBoxChanged);
            DragAbility = DragState.On;
            Font aFont = new Font("Tahoma", 8, FontStyle.Bold);
            Font otherFont2 = new Font("Tahoma", 7, FontStyle.Regular);
            // Labels are registered with AddLabel rather than added to Controls; OnPaint draws
            // them.
            _minPulseLbl = new SSMBaseLabel(
                    new Rectangle(0, 173, 100, 14));
            _minPulseLbl.TextFont = aFont;
            _minPulseLbl.TextColor = Color.Black;
            _minPulseLbl.TextAlign = SSMBaseLabel.Alignment.LEFT_CENTERED;
            _minPulseLbl.LabelForOjbect = SSMBaseLabel.LabelFor.INPUT_BOX;
            _minPulseLbl.Text = SSMMatrixStrings.STR("Min. Pulse Width");
            AddLabel(_minPulseLbl);
            Font aFont2 = new Font("Tahoma", 7.5f, FontStyle.Bold);
            _pulsedChanPulseWidthLbl = new SSMBaseLabel(
                    new Rectangle(0, 198, 110, 14));
            _pulsedChanPulseWidthLbl.TextFont = aFont2;
            _pulsedChanPulseWidthLbl.TextColor = Color.Black;
            _pulsedChanPulseWidthLbl.TextAlign = SSMBaseLabel.Alignment.LEFT_CENTERED;
            _pulsedChanPulseWidthLbl.LabelForOjbect = SSMBaseLabel.LabelFor.INPUT_BOX;
            _pulsedChanPulseWidthLbl.Text = SSMMatrixStrings.STR("Pulsed Chan. Width");
            AddLabel(_pulsedChanPulseWidthLbl);
            // The units label spans the full dialog width and is centered, like the edit hint
            // above the boxes.
            _unitsLbl = new SSMBaseLabel(
                    new Rectangle(0, 215, this.Width, 14));
            _unitsLbl.TextFont = otherFont2;
            _unitsLbl.TextColor = Color.Black;
            _unitsLbl.TextAlign = SSMBaseLabel.Alignment.CENTERED;
            _unitsLbl.Text = SSMMatrixStrings.STR("Units = seconds");
            AddLabel(_unitsLbl);
            _editLbl = new SSMBaseLabel(
                    new Rectangle(0, 150, this.Width, 14));
            _editLbl.TextFont = otherFont2;
            _editLbl.TextColor = Color.Black;
            _editLbl.TextAlign = SSMBaseLabel.Alignment.CENTERED;
            _editLbl.Text = SSMMatrixStrings.STR("(double click to edit)");
            AddLabel(_editLbl);
            // Only the list and the two input boxes become child controls.
            this.Controls.Add(_listView);
            this.Controls.Add(_minPulseBox);
            this.Controls.Add(_pulsedChanPulseWidthBox);
        }
        #endregion

        #region Events

        //=========================================================
        public event OutputSettingsDlgEvent MinPulseChanged;
        public event OutputSettingsDlgEvent PulsedChanPulseChanged;
        /// <summary>
        /// Raised with a value of 0 by ExtendChanged and DelayChanged, so subscribers get no number
        /// from it.
        /// </summary>
        public event OutputSettingsDlgEvent ChannelsChanged;
        /// <summary>
        /// The value is the zero-based ID of the clicked channel, passed as a double.
        /// </summary>
        public event OutputSettingsDlgEvent EditOutputSettings;

        /// <summary>
        /// val is either a box's new value in seconds or a channel ID, depending on the event.
        /// </summary>
        public delegate void OutputSettingsDlgEvent(
            object sender, double val);

        #endregion

        #region Event triggers

        //=========================================================
        void ExtendChanged(int field, int val, double fval)
        {
            // The null check skips the call when nothing has subscribed, which would otherwise
            // throw.
            if (ChannelsChanged != null)
                ChannelsChanged(this, 0);
        }

        //=========================================================
        void DelayChanged(int field, int val, double fval)
        {
            if (ChannelsChanged != null)
                ChannelsChanged(this, 0);
        }

        //=========================================================
        void MinPulseBoxChanged(int field, int val, double fval)
        {
            // Forwards fval, the box's numeric value; field and val are ignored.
            if (MinPulseChanged != null)
                MinPulseChanged(this, fval);
        }

        //=========================================================
        void PulsedChanWidthBoxChanged(int field, int val, double fval)
        {
            if (PulsedChanPulseChanged != null)
                PulsedChanPulseChanged(this, fval);
        }

        #endregion

        #region Inherited methods

        //=========================================================
        protected override void OnPaint(PaintEventArgs e)
        {
            // Draws the labels into the inherited _bitmap before base.OnPaint runs, then disposes
            // the Graphics it created.
            Graphics g = Graphics.FromImage(_bitmap);
            _editLbl.OnDraw(g, false);
            _minPulseLbl.OnDraw(g, false);
            _pulsedChanPulseWidthLbl.OnDraw(g, false);
            _unitsLbl.OnDraw(g, false);
            base.OnPaint(e);
            g.Dispose();
        }
        
        #endregion

        #region Public Properties / Methods

        //=========================================================
        public double MinPulse
        {
            // Write-only property: it formats the value with one decimal place and refreshes the
            // box so the new text is shown.
            set
            {
                _minPulseBox.InputString = value.ToString("0.0");
                _minPulseBox.Refresh();
            }
        }

        //=========================================================
        public bool ChannelChanged(ref Channel[] channels,
            double minPulseWidth, double pulsedChanPulseWidth)
        {
			// Rows are matched by channel number, so the array order may differ from row order.
			// Channels without a row are not added, and rows whose channel is absent keep their
			// old text.
			_channels = channels;
			for (int i = 0; i < _channels.Length; i++)
			{
				for (int j = 0; j < _listView.NumRows; j++)
				{
					// Column 0 holds ID + 1, so a channel with ID 4 matches the row whose first
					// cell reads "5".
					if ((string)_listView.Columns[0]._strings[j] == (_channels[i].ID + 1).ToString())
					{
                        string di = _channels[i].DetectorInput.ToString();
                        if (di == "0")
                            di = "--";
                        string ph = _channels[i].Phase.ToString();
                        if (ph == "0")
                            ph = "--";
						_listView.Columns[2]._strings[j] = di;
						_listView.Columns[3]._strings[j] = ph;
						// Same display rules as the constructor: "C" rows blank Delay and Extend,
						// pulsed rows show Delay but blank Extend.
						switch (_channels[i].State)
						{
							case Channel.ChannelState.Permissive:
							case Channel.ChannelState.PedOnly_Locked:
								_listView.Columns[1]._strings[j] = SSMMatrixStrings.STR("C");
								_listView.Columns[4]._strings[j] = "--";
								_listView.Columns[5]._strings[j] = "--";
								break;
							case Channel.ChannelState.Pulsed:
							case Channel.ChannelState.Pulsed_Interupt:
								_listView.Columns[1]._strings[j] = SSMMatrixStrings.STR("P");
								_listView.Columns[4]._strings[j] = _channels[i].Delay.ToString("0.0");
								_listView.Columns[5]._strings[j] = "--";
								break;
							default:
								// The default branch covers the "N" states and any unlisted state,
								// which shows "?"; both keep Delay and Extend.
								_listView.Columns[1]._strings[j] = (_channels[i].State == Channel.ChannelState.Nonpermissive || _channels[i].State == Channel.ChannelState.PedOnly_Unlocked) ? SSMMatrixStrings.STR("N") : "?";
								_listView.Columns[4]._strings[j] = _channels[i].Delay.ToString("0.0");
								_listView.Columns[5]._strings[j] = _channels[i].Extend.ToString("0.0");
								break;
						}
						// Stops at the first matching row, so only one row per channel is updated.
						break;
					}
				}
			}
			// Refreshes once, after all rows have been rewritten.
			_listView.Refresh();
            // Compares formatted text, so 1.04 against a box already showing "1.0" leaves the box
            // untouched and skips a needless refresh.
            if (_minPulseBox.InputString != minPulseWidth.ToString("0.0"))
            {
                _minPulseBox.InputString = minPulseWidth.ToString("0.0");
                _minPulseBox.Refresh();
            }
            if (_pulsedChanPulseWidthBox.InputString != pulsedChanPulseWidth.ToString("0.0"))
            {
                _pulsedChanPulseWidthBox.InputString = pulsedChanPulseWidth.ToString("0.0");
                _pulsedChanPulseWidthBox.Refresh();
            }
            // Returns true on every path.
            return true;
        }

        #endregion

        #region Private methods

        //=========================================================
		void ListViewDoubleClick(object sender, int column, int row, ArrayList details, MouseButtons button)
		{
            // A negative row index means no row was hit, so nothing is raised.
            if (row < 0)
                return;
            // Reads column 0 of the selected row rather than the row argument, then subtracts 1 to
            // undo the display offset, e.g. "5" gives channel ID 4.
            int val = int.Parse((string)_listView.GetRow(_listView.RowSelected)[0]) - 1;
			if (EditOutputSettings != null)
				EditOutputSettings(this, val);
		}
        #endregion
    }
}
