/*
 * Shows an editable dialog for one channel's output settings: delay and extend in seconds, and
 * detector input and phase as two-digit numbers. The constructor fills four IncDecBox controls
 * from the channel and disables delay or extend for channel states where they do not apply. It
 * wires each box's changed, incremented and decremented events to one handler per setting. Each
 * handler writes the new value straight into the held channel and raises ChannelsChanged. OnPaint
 * draws label frames and value frames into the base bitmap, and ChannelChanged rebinds the dialog
 * to another channel and reloads the four boxes.
 */
using System.Drawing;
using System.Windows.Forms;
using SSMXProtocol;
using LorvoRa;
using TelreRio;
using SSMCommon;
using WxCommunication;

namespace VelroVan
{
	/// <summary>
	/// The dialog is 146 by 190; labels, frames and boxes are placed at fixed pixel positions
	/// inside that area, and only the two full-width labels take their width from this.Width.
	/// </summary>
	public class ChannelOutputSettingsDlg : BaseDlgBox
	{
		private Font _font;
		/// <summary>
		/// The channel the four change handlers write into; ChannelChanged replaces it.
		/// </summary>
		private Channel _channel;

		private IncDecBox _extendBox;
		private IncDecBox _delayBox;
		private IncDecBox _diBox;
		private IncDecBox _phaseBox;

		private SSMBaseLabel _delayLbl;
		private SSMBaseLabel _extendLbl;
		private SSMBaseLabel _diLbl;
		private SSMBaseLabel _phaseLbl;
		private SSMBaseLabel _unitsLbl;
		private SSMBaseLabel _unassignedDelayAndExtendLbl;

		/// <summary>
		/// The title shows the channel one-based, so a channel with ID 0 is titled "Ch 1 Output
		/// Settings".
		/// </summary>
		public ChannelOutputSettingsDlg(ref Channel channel)
		{
			_font = new Font("Tahoma", 8.0f, FontStyle.Bold);

			// Base
			this.Title = SSMMatrixStrings.STR("Ch") + " " + (channel.ID + 1) + " " + SSMMatrixStrings.STR("Output Settings");

			this.ShowTitleBar = true;

			_channel = channel;

			this.Width = 146;
			this.Height = 190;

			Font descriptorFont = new Font("Tahoma", 8, FontStyle.Regular);

			// The units note and the footnote at y 170 span the whole dialog width, so lowercenter
			// centres them across the dialog.
			_unitsLbl = new SSMBaseLabel(new Rectangle(0, 24, this.Width, 14));
			_unitsLbl.TextFont = descriptorFont;
			_unitsLbl.TextColor = Color.Black;
			_unitsLbl.TextAlign = SSMBaseLabel.Alignment.lowercenter;
			_unitsLbl.Text = SSMMatrixStrings.STR("Units = seconds");
			AddLabel(_unitsLbl);

			_unassignedDelayAndExtendLbl = new SSMBaseLabel(new Rectangle(0, 170, this.Width, 14));
			_unassignedDelayAndExtendLbl.TextFont = descriptorFont;
			_unassignedDelayAndExtendLbl.TextColor = Color.Black;
			_unassignedDelayAndExtendLbl.TextAlign = SSMBaseLabel.Alignment.lowercenter;
			// Detector input and phase are shown with the "00" format, so a zero value, which
			// means unassigned, appears as "00".
			_unassignedDelayAndExtendLbl.Text = SSMMatrixStrings.STR("00 = unassigned");
			AddLabel(_unassignedDelayAndExtendLbl);

			// Delay Box
			double maxValue = 25;

			// The box is built from the maximum's text "25" and has a single field from 0 to 25
			// with one decimal place and wrapping turned on.
			_delayBox = new IncDecBox(maxValue.ToString());
			_delayBox.Location = BaseGlobals.MultiAdjust(new Point(6 + 8 + 6, 56 + 5), true, true, false);// 20, 61
			_delayBox.FieldMaxValues = new double[]{maxValue};
			_delayBox.WrapFields = new bool[]{true};
			_delayBox.FieldMinValues = new double[]{0};
			_delayBox.PrecisionFields = new int[]{1};
			// The "0.0 s" format turns a delay of 2.5 into "2.5 s".
			_delayBox.InputString = channel.Delay.ToString("0.0 s");
			// All three events go to one handler, so typed edits and step buttons both reach the
			// channel.
			_delayBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(DelayChanged);
			_delayBox.Incremented += new IncDecBox.IncDecBoxEvent(DelayChanged);
			_delayBox.Decremented += new IncDecBox.IncDecBoxEvent(DelayChanged);

			// Counting channels have no delay, so the box is shown but cannot be edited;
			// ChannelPropsDlg shows "--" for the same states.
			if( _channel.State == Channel.ChannelState.COUNT_XTENDED ||
				_channel.State == Channel.ChannelState.COUNT )
				_delayBox.Enabled = false;

			int extendOffset = 82;
			// Extend Box
			_extendBox = new IncDecBox(maxValue.ToString());
			_extendBox.Location = BaseGlobals.MultiAdjust(new Point(extendOffset, 56 + 5), true, true, false);// 82, 61
			_extendBox.FieldMaxValues = new double[]{maxValue};
			_extendBox.WrapFields = new bool[]{true};
			_extendBox.FieldMinValues = new double[]{0};
			_extendBox.PrecisionFields = new int[]{1};
			_extendBox.InputString = channel.Extend.ToString("0.0 s");
			_extendBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(ExtendChanged);
			_extendBox.Incremented += new IncDecBox.IncDecBoxEvent(ExtendChanged);
			_extendBox.Decremented += new IncDecBox.IncDecBoxEvent(ExtendChanged);

			// Extend does not apply to counting or pulse states, so the box is disabled for these
			// four states, the same ones ChannelPropsDlg shows as "--".
			switch(_channel.State)
			{
				case Channel.ChannelState.COUNT:
				case Channel.ChannelState.COUNT_XTENDED:
				case Channel.ChannelState.NC_XTENDED:
				case Channel.ChannelState.NC_PULSE:
					_extendBox.Enabled = false;
					break;
			}

			// D.I. Box
			_diBox = new IncDecBox("99");
			_diBox.Location = BaseGlobals.MultiAdjust(new Point(23, 144), true, true, false);// 23, 144
			// A single integer field from 0 to 99 with no decimals; the "00" format pads input 7
			// to "07".
			_diBox.FieldMaxValues = new double[]{99};
			_diBox.WrapFields = new bool[]{true};
			_diBox.FieldMinValues = new double[]{0};
			_diBox.PrecisionFields = new int[]{0};
			_diBox.InputString = channel.DetectorInput.ToString("00");
			_diBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(DetectorInputChanged);
			_diBox.Incremented += new IncDecBox.IncDecBoxEvent(DetectorInputChanged);
			_diBox.Decremented += new IncDecBox.IncDecBoxEvent(DetectorInputChanged);

			// Phase Box
			_phaseBox = new IncDecBox("99");
			_phaseBox.Location = BaseGlobals.MultiAdjust(new Point(79 + 2, 144), true, true, false);// 81, 144
			_phaseBox.FieldMaxValues = new double[]{99};
			_phaseBox.WrapFields = new bool[]{true};
			_phaseBox.FieldMinValues = new double[]{0};
			_phaseBox.PrecisionFields = new int[]{0};
			_phaseBox.InputString = channel.Phase.ToString("00");
			_phaseBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(PhaseChanged);
			_phaseBox.Incremented += new IncDecBox.IncDecBoxEvent(PhaseChanged);
			_phaseBox.Decremented += new IncDecBox.IncDecBoxEvent(PhaseChanged);
            
            
			this.DragAbility = DragState.Dialog;

			// Controls
			this.Controls.Add(_delayBox);
			this.Controls.Add(_extendBox);
			this.Controls.Add(_diBox);
			this.Controls.Add(_phaseBox);

			// Labels
			Font labelTitleFont = new Font("Tahoma", 8, FontStyle.Bold);

			// This label sits inside the frame at 10,39,63,18 that OnPaint draws around it.
			_delayLbl = new SSMBaseLabel(new Rectangle(14, 39, 59, 18));
			_delayLbl.TextFont = labelTitleFont;
			_delayLbl.TextColor = Color.Black;
			_delayLbl.TextAlign = SSMBaseLabel.Alignment.lowercenter;
			_delayLbl.Text = SSMMatrixStrings.STR("Delay");
			AddLabel(_delayLbl);

			_extendLbl = new SSMBaseLabel(new Rectangle(72, 39, 59, 18));
			_extendLbl.TextFont = labelTitleFont;
			_extendLbl.TextColor = Color.Black;
			_extendLbl.TextAlign = SSMBaseLabel.Alignment.lowercenter;
			_extendLbl.Text = SSMMatrixStrings.STR("Extend");
			AddLabel(_extendLbl);

			_diLbl = new SSMBaseLabel(new Rectangle(14, 110, 59, 28));
			_diLbl.TextFont = labelTitleFont;
			_diLbl.TextColor = Color.Black;
			_diLbl.TextAlign = SSMBaseLabel.Alignment.lowercenter;
			_diLbl.TextWrap = true;
			_diLbl.Text = SSMMatrixStrings.STR("Detector Input");
			AddLabel(_diLbl);


			_phaseLbl = new SSMBaseLabel(new Rectangle(72, 110, 59, 28));
			_phaseLbl.TextFont = labelTitleFont;
			_phaseLbl.TextColor = Color.Black;
			_phaseLbl.TextAlign = SSMBaseLabel.Alignment.lowercenter;
			_phaseLbl.TextWrap = true;
			// The phase caption adds the Greek capital phi, passed through the string table like
			// the other text.
			_phaseLbl.Text = SSMMatrixStrings.STR("Phase") + " (" + SSMMatrixStrings.STR("\u03A6") + ")";

			AddLabel(_phaseLbl);
		}


		/// <summary>
		/// The handlers in this class always pass 0 as val, so subscribers should read the new
		/// values from the channel itself.
		/// </summary>
		public delegate void OutputSettingsDlgEvent(object sender, double val);
		public event OutputSettingsDlgEvent ChannelsChanged;

		/// <summary>
		/// Takes the box's double value fval and narrows it to float; field and val are not used.
		/// </summary>
		private void ExtendChanged(int field, int val, double fval)
		{
			_channel.Extend = (float)fval;

			// An event with no subscribers is null, so the check stops a NullReferenceException
			// when nothing is listening.
			if (ChannelsChanged != null)
				ChannelsChanged(this, 0);
		}

		private void DelayChanged(int field, int val, double fval)
		{
			_channel.Delay = (float)fval;

			if (ChannelsChanged != null)
				ChannelsChanged(this, 0);
		}

		/// <summary>
		/// Detector input and phase take the integer val, not fval, because their boxes have no
		/// decimals.
		/// </summary>
		private void DetectorInputChanged(int field, int val, double fval)
		{
			_channel.DetectorInput = val;

			if (ChannelsChanged != null)
				ChannelsChanged(this, 0);
		}

		private void PhaseChanged(int field, int val, double fval)
		{
			_channel.Phase = val;

			if (ChannelsChanged != null)
				ChannelsChanged(this, 0);
		}


		/// <summary>
		/// Everything is drawn into the base class's _bitmap, not e.Graphics. The four label areas
		/// are first filled with the background colour so that earlier text is covered, then
		/// outlined, and only then are the labels drawn on top.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gg = Graphics.FromImage(_bitmap);

			Color boundingBoxColor = MatrixColors._PopupDlgBackground;

			// Only this pen's Color is used; the rectangle helpers take a colour.
			Pen edgeOutlinePen = new Pen(Color.Gray);


			// erase the bounding boxes (Delay)
			BaseGlobals.FillRectangle(gg, boundingBoxColor, 10, 39, 63, 18, false);
			// erase the bounding boxes (Extend)
			BaseGlobals.FillRectangle(gg, boundingBoxColor, 72, 39, 63, 18, false);
			// erase the bounding boxes (D. I.)
			BaseGlobals.FillRectangle(gg, boundingBoxColor, 14, 110, 59, 29, false);
			// erase the bounding boxes (Phase)
			BaseGlobals.FillRectangle(gg, boundingBoxColor, 72, 110, 59, 29, false);

			// Draw the bounding boxes surrounding labels (Delay, Extend)
			BaseGlobals.DrawRectangle(gg, edgeOutlinePen.Color, 10, 39, 63, 18, false);
			// Draw the bounding boxes surrounding labels (Delay, Extend)
			BaseGlobals.DrawRectangle(gg, edgeOutlinePen.Color, 72, 39, 63, 18, false);
			// Draw the bounding boxes surrounding labels (D.I., Phase)
			BaseGlobals.DrawRectangle(gg, edgeOutlinePen.Color, 14, 110, 59, 29, false);
			// Draw the bounding boxes surrounding labels (D.I.,  Phase)
			BaseGlobals.DrawRectangle(gg, edgeOutlinePen.Color, 72, 110, 59, 29, false);


			// Draw labels
			_delayLbl.OnDraw(gg, false);
			_extendLbl.OnDraw(gg, false);
			_diLbl.OnDraw(gg, false);
			_phaseLbl.OnDraw(gg, false);

			_unitsLbl.OnDraw(gg, false);
			_unassignedDelayAndExtendLbl.OnDraw(gg, false);


			// Draw the bounding boxes surrounding the ints (Delay, Extend)
			BaseGlobals.DrawRectangle(gg, edgeOutlinePen.Color, new Rectangle(10, 56, 63, 30), false);// delay
			BaseGlobals.DrawRectangle(gg, edgeOutlinePen.Color, new Rectangle(72, 56, 63, 30), false);// extend

			// Draw the bounding boxes surrounding the ints (D.I., Phase)
			BaseGlobals.DrawRectangle(gg, edgeOutlinePen.Color, new Rectangle(14, 138, 59, 30), false);// di
			BaseGlobals.DrawRectangle(gg, edgeOutlinePen.Color, new Rectangle(72, 138, 59, 30), false);// phase

			// The base paint runs after the frames and labels are already in _bitmap.
			base.OnPaint(e);

			// gg wraps _bitmap, so it is disposed only after all drawing, including the base
			// paint, is done.
			gg.Dispose();
		}

		/// <summary>
		/// Reloads the boxes with the "0.0" format, without the " s" suffix, and shows detector
		/// input and phase unpadded, so phase 5 shows as "5".
		/// </summary>
		public void ChannelChanged(ref Channel channel)
		{
			_channel = channel;

			_delayBox.InputString = _channel.Delay.ToString("0.0");
			_extendBox.InputString = _channel.Extend.ToString("0.0");
			_diBox.InputString = _channel.DetectorInput.ToString();
			_phaseBox.InputString = _channel.Phase.ToString();

			// Refresh repaints the dialog at once so the frames and boxes show the new channel.
			this.Refresh();
		}
	}
}
