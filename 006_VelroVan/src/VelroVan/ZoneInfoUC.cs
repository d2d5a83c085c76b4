/*
 * Builds one editable row for a ZoneInfo: a description box, a delete button, one check box per
 * lane state, distance and length boxes and a merge box, all laid out through
 * BaseGlobals.MultiAdjust. Edits are written straight into the ZoneInfo passed in, so the caller's
 * object changes as the user types. Ticking or clearing a lane box raises AddLaneType or
 * RemoveLaneType, DisableState and EnableState lock or free a lane box from outside, and the
 * delete button raises DeleteZone with this row. The _loading flag keeps text set by code from
 * being written back.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using LorvoRa;
using SSMCommon;
using SSMXProtocol;

namespace VelroVan
{
	/// <summary>
	/// One row of the ZoneTemplateDlg: edits one ZoneInfo of the template.
	/// </summary>
	public class ZoneInfoUC : UserControl
	{
		public delegate void ZoneInfoUCEvent(ZoneInfoUC infoUC);
		public event ZoneInfoUCEvent DeleteZone;

		public delegate void LaneTypeEvent(Lane.LaneState state);
		public event LaneTypeEvent AddLaneType;
		public event LaneTypeEvent RemoveLaneType;

		/// <summary>
		/// _laneStates and _laneStateText are parallel arrays: index i gives a check box's state
		/// and its label, so both must keep the same length and order.
		/// </summary>
		private static readonly Lane.LaneState[] _laneStates = {
			Lane.LaneState.activeLeft, Lane.LaneState.activeThroughLeft, Lane.LaneState.activeThrough,
			Lane.LaneState.activeThroughRight, Lane.LaneState.activeRight };
		private static readonly string[] _laneStateText = { "L", "LT", "T", "RT", "R" };

		private ZoneInfo _zoneInfo;
		private TextBox _descriptionBox;
		private Button _deleteButton;
		private CheckBox[] _laneTypeChecks;
		private TextBox _distanceBox;
		private TextBox _lengthBox;
		private CheckBox _mergeCheck;
		private bool _loading;

		public ZoneInfoUC() : this(new ZoneInfo())
		{
		}

		public ZoneInfoUC(ZoneInfo zoneInfo)
		{
			_zoneInfo = zoneInfo;
			// This stays true while the controls are filled, so change events raised during setup
			// do not reach ValueChanged.
			_loading = true;
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 7, FontStyle.Regular), true, true);
			Font = font;
			BackColor = MatrixColors._PopupDlgBackground;
			Height = BaseGlobals.MultiAdjust(62, true, true);

			_descriptionBox = new TextBox();
			_descriptionBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(2, 2, 160, 14), true, true, false);
			_descriptionBox.Text = _zoneInfo.Description;
			_descriptionBox.TextChanged += new EventHandler(ValueChanged);
			Controls.Add(_descriptionBox);

			_deleteButton = new Button();
			_deleteButton.Text = "X";
			_deleteButton.Bounds = BaseGlobals.MultiAdjust(new Rectangle(166, 2, 16, 16), true, true, false);
			_deleteButton.Click += new EventHandler(DeleteButtonClick);
			Controls.Add(_deleteButton);

			_laneTypeChecks = new CheckBox[_laneStates.Length];
			for (int i = 0; i < _laneStates.Length; i++)
			{
				_laneTypeChecks[i] = new CheckBox();
				_laneTypeChecks[i].Text = SSMMatrixStrings.STR(_laneStateText[i]);
				// The boxes start at x = 2 and sit 36 apart, so box i starts at 2 + 36·i. The
				// fifth box (i = 4) starts at 146 before MultiAdjust scales it.
				_laneTypeChecks[i].Bounds = BaseGlobals.MultiAdjust(new Rectangle(2 + i * 36, 20, 36, 16), true, true, false);
				// Checked is set before the handler is attached, so building the row neither adds
				// the state to LaneTypes again nor raises AddLaneType.
				_laneTypeChecks[i].Checked = _zoneInfo.LaneTypes.Contains(_laneStates[i]);
				_laneTypeChecks[i].CheckedChanged += new EventHandler(LaneTypeCheckChanged);
				Controls.Add(_laneTypeChecks[i]);
			}

			_distanceBox = new TextBox();
			_distanceBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(2, 40, 50, 14), true, true, false);
			_distanceBox.TextChanged += new EventHandler(ValueChanged);
			Controls.Add(_distanceBox);

			_lengthBox = new TextBox();
			_lengthBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(56, 40, 50, 14), true, true, false);
			_lengthBox.TextChanged += new EventHandler(ValueChanged);
			Controls.Add(_lengthBox);

			_mergeCheck = new CheckBox();
			_mergeCheck.Text = SSMMatrixStrings.STR("Merge");
			_mergeCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(112, 40, 70, 16), true, true, false);
			_mergeCheck.Checked = _zoneInfo.Merge;
			_mergeCheck.CheckedChanged += new EventHandler(ValueChanged);
			Controls.Add(_mergeCheck);

			ShowValues();
			_loading = false;
		}

		/// <summary>
		/// A new zone: at the stop bar, 20 long
		/// </summary>
		public void SetDefaults()
		{
			_zoneInfo.DistFromStop = 0;
			_zoneInfo.ZoneLength = 20;
			ShowValues();
		}

		/// <summary>
		/// The lane type may be used no more: its box is locked where it is not ticked
		/// </summary>
		public void DisableState(Lane.LaneState state)
		{
			int index = Array.IndexOf(_laneStates, state);
			// A ticked box stays enabled, so a row that already uses the state can still clear it.
			if (index >= 0 && !_laneTypeChecks[index].Checked)
			{
				_laneTypeChecks[index].Enabled = false;
			}
		}

		public void EnableState(Lane.LaneState state)
		{
			int index = Array.IndexOf(_laneStates, state);
			if (index >= 0)
			{
				_laneTypeChecks[index].Enabled = true;
			}
		}

		public bool EqualsZI(ZoneInfoUC other)
		{
			// Two rows are equal when their zones serialize to the same text. Because WriteInfo
			// walks a fixed state list, the order in which boxes were ticked does not matter.
			return WriteInfo == other.WriteInfo;
		}

		/// <summary>
		/// The zone as it is written to a template file
		/// </summary>
		public string WriteInfo
		{
			get { return _zoneInfo.WriteInfo; }
		}

		private void ShowValues()
		{
			// The old flag is saved and restored rather than cleared, so a call from the
			// constructor keeps _loading true until setup ends.
			bool loading = _loading;
			_loading = true;
			_distanceBox.Text = _zoneInfo.DistFromStop.ToString(CultureInfo.InvariantCulture);
			_lengthBox.Text = _zoneInfo.ZoneLength.ToString(CultureInfo.InvariantCulture);
			_loading = loading;
		}

		private void ValueChanged(object sender, EventArgs e)
		{
			if (_loading)
			{
				return;
			}
			double value;
			// Every change copies all fields back, not only the one that fired. A distance or
			// length that fails to parse, such as "1,5" or an empty box, keeps the old number
			// instead of becoming zero.
			_zoneInfo.Description = _descriptionBox.Text;
			if (Double.TryParse(_distanceBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				_zoneInfo.DistFromStop = value;
			}
			if (Double.TryParse(_lengthBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				_zoneInfo.ZoneLength = value;
			}
			_zoneInfo.Merge = _mergeCheck.Checked;
		}

		private void LaneTypeCheckChanged(object sender, EventArgs e)
		{
			// The sender's position in _laneTypeChecks is its index into _laneStates, since only
			// those boxes are wired to this handler.
			int index = Array.IndexOf(_laneTypeChecks, (CheckBox)sender);
			Lane.LaneState state = _laneStates[index];
			if (_laneTypeChecks[index].Checked)
			{
				// The ZoneInfo list is updated before the event is raised, so handlers already see
				// the new lane types.
				_zoneInfo.LaneTypes.Add(state);
				if (AddLaneType != null)
				{
					AddLaneType(state);
				}
			}
			else
			{
				_zoneInfo.LaneTypes.Remove(state);
				if (RemoveLaneType != null)
				{
					RemoveLaneType(state);
				}
			}
		}

		private void DeleteButtonClick(object sender, EventArgs e)
		{
			// With no subscriber the click does nothing; removing the row is left to the
			// DeleteZone handler.
			if (DeleteZone != null)
			{
				DeleteZone(this);
			}
		}
	}
}
