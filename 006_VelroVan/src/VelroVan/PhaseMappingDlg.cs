/*
 * Builds one row per lane of the LaneList: a label and two drop-down lists, each holding "-" and
 * phases 1 to 16, preselected from the lane's protected and permissive phase. _loading is set
 * during construction so that setting the initial selections does not report changes. After that,
 * any selection change reads every row back into the lane array, stores the array in the list and
 * raises LaneUpdate with the whole list. The labels are drawn onto the base bitmap in OnPaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using SSMCommon;
using SSMXProtocol;

namespace VelroVan
{
	/// <summary>
	/// "Phase Map Settings": the protected and the permissive signal phase of each lane.
	/// Every change is handed back with LaneUpdate.
	/// </summary>
	public class PhaseMappingDlg : BaseDlgBox
	{
		private const int MAX_PHASE = 16;

		public delegate void LaneUpdateEvent(LaneList list);
		public event LaneUpdateEvent LaneUpdate;

		private LaneList _laneList;
		private SSMBaseLabel[] _laneLbls;
		private ComboBox[] _protectedCombos;
		private ComboBox[] _permissiveCombos;
		private SSMBaseLabel _protectedLbl;
		private SSMBaseLabel _permissiveLbl;
		private bool _loading;

		public PhaseMappingDlg(LaneList list)
		{
			_laneList = list;
			_loading = true;
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 7, FontStyle.Regular), true, true);

			_protectedLbl = new SSMBaseLabel(new Rectangle(60, 4, 65, 14));
			_protectedLbl.TextFont = new Font("Tahoma", 7, FontStyle.Bold);
			_protectedLbl.TextColor = Color.Black;
			_protectedLbl.Text = SSMMatrixStrings.STR("Protected");
			AddLabel(_protectedLbl);

			_permissiveLbl = new SSMBaseLabel(new Rectangle(130, 4, 65, 14));
			_permissiveLbl.TextFont = new Font("Tahoma", 7, FontStyle.Bold);
			_permissiveLbl.TextColor = Color.Black;
			_permissiveLbl.Text = SSMMatrixStrings.STR("Permissive");
			AddLabel(_permissiveLbl);

			Lane[] lanes = _laneList.Lanes;
			// A null lane array gives no rows and a dialog 26 pixels high.
			int count = (lanes == null) ? 0 : lanes.Length;
			_laneLbls = new SSMBaseLabel[count];
			_protectedCombos = new ComboBox[count];
			_permissiveCombos = new ComboBox[count];
			for (int i = 0; i < count; i++)
			{
				// Rows are 20 pixels apart, so the third lane (i = 2) sits at y 60.
				int y = 20 + i * 20;
				_laneLbls[i] = new SSMBaseLabel(new Rectangle(5, y, 55, 14));
				_laneLbls[i].TextFont = new Font("Tahoma", 7, FontStyle.Bold);
				_laneLbls[i].TextColor = Color.Black;
				_laneLbls[i].Text = SSMMatrixStrings.STR("Lane") + " " + (i + 1).ToString();
				AddLabel(_laneLbls[i]);

				_protectedCombos[i] = CreatePhaseCombo(font, new Rectangle(60, y, 60, 16), lanes[i].ProtectedPhase);
				_permissiveCombos[i] = CreatePhaseCombo(font, new Rectangle(130, y, 60, 16), lanes[i].PermissivePhase);
			}

			Width = 200;
			// Three lanes give a height of 86.
			Height = 26 + count * 20;
			_loading = false;
		}

		/// <summary>
		/// A list of "-" (no phase) and the phases 1 - 16
		/// </summary>
		private ComboBox CreatePhaseCombo(Font font, Rectangle rect, int phase)
		{
			ComboBox combo = new ComboBox();
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.Font = font;
			combo.Bounds = BaseGlobals.MultiAdjust(rect, true, true, false);
			combo.Items.Add("-");
			for (int p = 1; p <= MAX_PHASE; p++)
			{
				combo.Items.Add(p.ToString());
			}
			// Index and phase match because "-" takes index 0. Phase 5 selects index 5, while 0,
			// -1 or 17 select "-".
			combo.SelectedIndex = (phase >= 1 && phase <= MAX_PHASE) ? phase : 0;
			// The handler is attached only after the first selection is set.
			combo.SelectedIndexChanged += new EventHandler(PhaseComboChanged);
			Controls.Add(combo);
			return combo;
		}

		private void PhaseComboChanged(object sender, EventArgs e)
		{
			if (_loading)
			{
				return;
			}
			Lane[] lanes = _laneList.Lanes;
			// Stops at the shorter of the rows and the current lanes, so a lane array of a
			// different length is not overrun.
			for (int i = 0; i < _protectedCombos.Length && i < lanes.Length; i++)
			{
				// "-" is stored as -1, and any other index is the phase number itself.
				lanes[i].ProtectedPhase = (_protectedCombos[i].SelectedIndex == 0) ? -1 : _protectedCombos[i].SelectedIndex;
				lanes[i].PermissivePhase = (_permissiveCombos[i].SelectedIndex == 0) ? -1 : _permissiveCombos[i].SelectedIndex;
			}
			//Lanes hands out copies: put the changed lanes back
			_laneList.Lanes = lanes;
			// Every change sends the whole list, not just the lane that changed.
			if (LaneUpdate != null)
			{
				LaneUpdate(_laneList);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			// The labels are drawn into the bitmap before the base paint so they appear with the
			// dialog.
			_protectedLbl.OnDraw(g, false);
			_permissiveLbl.OnDraw(g, false);
			foreach (SSMBaseLabel label in _laneLbls)
			{
				label.OnDraw(g, false);
			}
			base.OnPaint(e);
			g.Dispose();
		}
	}
}
