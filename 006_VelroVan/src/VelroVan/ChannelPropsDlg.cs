/*
 * Shows a read-only summary of one channel: its type, delay, extend, detector input, phase, AND/OR
 * logic and mapped zones. The constructor creates a caption label and a data label for each item
 * and fills the data text from the channel. The ChangeChannel setter recomputes every data text
 * for another channel with the same rules and invalidates the dialog. Items that do not apply to
 * the channel's state, or whose value is zero, show as "--". OnPaint draws all labels and two
 * divider lines into the base bitmap before calling the base paint.
 */
using System.Drawing;
using System.Windows.Forms;
using System;
using SSMXProtocol;
using LorvoRa;
using TelreRio;
using SSMCommon;
using WxCommunication;

namespace VelroVan
{
	public class ChannelPropsDlg : BaseDlgBox
	{
		/// <summary>
		/// One bold 8-point font is used for every caption and data label.
		/// </summary>
		private Font _font;
		private Channel _channel;

		private SSMBaseLabel _delayLbl;
		private SSMBaseLabel _extendLbl;
		private SSMBaseLabel _diLbl;
		private SSMBaseLabel _phaseLbl;
		private SSMBaseLabel _logicLbl;
		private SSMBaseLabel _zonesLbl;

		private SSMBaseLabel _channelTypeLbl;
		private SSMBaseLabel _delayDataLbl;
		private SSMBaseLabel _extendDataLbl;
		private SSMBaseLabel _diDataLbl;
		private SSMBaseLabel _phaseDataLbl;
		private SSMBaseLabel _zonesDataLbl;
		private SSMBaseLabel _channelTypeDataLbl;


		/// <summary>
		/// The title shows the channel one-based, so ID 0 reads "Channel 1".
		/// </summary>
		public ChannelPropsDlg(Channel channel)
		{
			_font = new Font("Tahoma", 8.0f, FontStyle.Bold);
			_channel = channel;

			this.Title = SSMMatrixStrings.STR("Channel") + " " + (_channel.ID + 1);
            
			Width = 158;
			Height = 226;


			this.DragAbility = DragState.Dialog;

            
			this.ShowTitleBar = true;

			_channelTypeLbl = new SSMBaseLabel(new Rectangle(5, 24, 58, 14));
			_channelTypeLbl.TextFont = _font;
			_channelTypeLbl.TextColor = Color.Black;
			_channelTypeLbl.TextAlign = SSMBaseLabel.Alignment.uppercenter;
			_channelTypeLbl.Text = SSMMatrixStrings.STR("Type") + ":";
			AddLabel(_channelTypeLbl);

			_channelTypeDataLbl = new SSMBaseLabel(new Rectangle(65, 24, 88, 14));
			_channelTypeDataLbl.TextFont = _font;
			_channelTypeDataLbl.TextColor = Color.Black;
			_channelTypeDataLbl.TextAlign = SSMBaseLabel.Alignment.uppercenterleft;

            // States map to three type names: free and locked are Normal, count and count-extended
            // are Counting, and pulse and extended are Pulse.
            switch (_channel.State)
            {
                case Channel.ChannelState.NC_FREE: case Channel.ChannelState.NC_LOCKED:
                    _channelTypeDataLbl.Text = SSMMatrixStrings.STR("Normal");
                    break;
                case Channel.ChannelState.COUNT: case Channel.ChannelState.COUNT_XTENDED:
                    _channelTypeDataLbl.Text = SSMMatrixStrings.STR("Counting");
                    break;
                case Channel.ChannelState.NC_PULSE: case Channel.ChannelState.NC_XTENDED:
                    _channelTypeDataLbl.Text = SSMMatrixStrings.STR("Pulse");
                    break;
            }
            
			AddLabel(_channelTypeDataLbl);

			// Delay Label
			_delayLbl = new SSMBaseLabel(new Rectangle(5, 39, 58, 14));
			_delayLbl.TextFont = _font;
			_delayLbl.TextColor = Color.Black;
			_delayLbl.TextAlign = SSMBaseLabel.Alignment.uppercenter;
			_delayLbl.Text = SSMMatrixStrings.STR("Delay") + ":";
			AddLabel(_delayLbl);

			// Delay Data Label
			_delayDataLbl = new SSMBaseLabel(new Rectangle(65, 39, 88, 14));
			_delayDataLbl.TextFont = _font;
			_delayDataLbl.TextColor = Color.Black;
			_delayDataLbl.TextAlign = SSMBaseLabel.Alignment.uppercenterleft;

			// Counting channels have no delay, so "--" replaces the value; otherwise 1.5 shows as
			// "1.5 seconds". ChannelOutputSettingsDlg disables its delay box for the same states.
			switch(_channel.State)
			{
				case Channel.ChannelState.COUNT:
				case Channel.ChannelState.COUNT_XTENDED:
					_delayDataLbl.Text = "--";
					break;
				default:
					_delayDataLbl.Text = _channel.Delay.ToString("0.0") + " seconds";
					break;
			}

			AddLabel(_delayDataLbl);

			// Extend Label
			_extendLbl = new SSMBaseLabel(new Rectangle(5, 54, 58, 14));
			_extendLbl.TextFont = _font;
			_extendLbl.TextColor = Color.Black;
			_extendLbl.TextAlign = SSMBaseLabel.Alignment.uppercenter;
			_extendLbl.Text = SSMMatrixStrings.STR("Extend") + ":";
			AddLabel(_extendLbl);

			// Extend Data Label
			_extendDataLbl = new SSMBaseLabel(new Rectangle(65, 54, 88, 14));
			_extendDataLbl.TextFont = _font;
			_extendDataLbl.TextColor = Color.Black;
			_extendDataLbl.TextAlign = SSMBaseLabel.Alignment.uppercenterleft;
			// Extend shows "--" for both counting states and both pulse states, the same set for
			// which the output settings dialog disables its extend box.
			switch(_channel.State)
			{
				case Channel.ChannelState.COUNT:
				case Channel.ChannelState.COUNT_XTENDED:
                case Channel.ChannelState.NC_PULSE:
				case Channel.ChannelState.NC_XTENDED:
					_extendDataLbl.Text = "--";
					break;
				default:
					_extendDataLbl.Text = _channel.Extend.ToString("0.0") + " seconds";
					break;
			}

			AddLabel(_extendDataLbl);

			// Detector Input Label
			_diLbl = new SSMBaseLabel(new Rectangle(5, 85, 102, 14));
			_diLbl.TextFont = _font;
			_diLbl.TextColor = Color.Black;
			_diLbl.TextAlign = SSMBaseLabel.Alignment.uppercenter;
			_diLbl.Text = SSMMatrixStrings.STR("Detector Input") + ":";
			AddLabel(_diLbl);

			// Detector Input Data Label
			_diDataLbl = new SSMBaseLabel(new Rectangle(110, 85, 40, 14));
			_diDataLbl.TextFont = _font;
			_diDataLbl.TextColor = Color.Black;
			_diDataLbl.TextAlign = SSMBaseLabel.Alignment.uppercenterleft;
			// Zero means no detector input is assigned, so it shows as "--" instead of "0".
			if(_channel.DetectorInput == 0)
				_diDataLbl.Text = "--";
			else
				_diDataLbl.Text = _channel.DetectorInput.ToString();
			AddLabel(_diDataLbl);

			// Phase Label
			_phaseLbl = new SSMBaseLabel(new Rectangle(5, 99, 102, 14));
			_phaseLbl.TextFont = _font;
			_phaseLbl.TextColor = Color.Black;
			_phaseLbl.TextAlign = SSMBaseLabel.Alignment.uppercenter;
			_phaseLbl.Text = SSMMatrixStrings.STR("Phase") + ":";
			AddLabel(_phaseLbl);

			// Phase Data Label
			_phaseDataLbl = new SSMBaseLabel(new Rectangle(110, 99, 40, 14));
			_phaseDataLbl.TextFont = _font;
			_phaseDataLbl.TextColor = Color.Black;
			_phaseDataLbl.TextAlign = SSMBaseLabel.Alignment.uppercenterleft;
			if(_channel.Phase == 0)
				_phaseDataLbl.Text = "--";
			else
				_phaseDataLbl.Text = _channel.Phase.ToString();
			AddLabel(_phaseDataLbl);

			// Logic Lbl
			string logicString = SSMMatrixStrings.STR("OR");

			// Only a Logic value of exactly 1 shows as AND; any other value shows as OR.
			if (_channel.Logic == 1)
				logicString = SSMMatrixStrings.STR("AND");

			_logicLbl = new SSMBaseLabel(new Rectangle(18, 129, 127, 14));
			_logicLbl.TextFont = _font;
			_logicLbl.TextColor = Color.Black;
			_logicLbl.TextAlign = SSMBaseLabel.Alignment.lowerleft;
			_logicLbl.Text = SSMMatrixStrings.STR("Logic Applied") + ": " + logicString;
			AddLabel(_logicLbl);

			// Zones Lbl
			string zonesString = "";
			// Zone numbers are one-based. For MappedZones {true, false, true} the loop builds "Z1,
			// Z3, ".
			for(int i = 0; i < _channel.MappedZones.Length; i++)
			{
				if(_channel.MappedZones[i])
					zonesString += "Z" + (i + 1) + ", ";
			}
			// With no mapped zone the text is "None"; otherwise the trailing ", " is cut off, so
			// "Z1, Z3, " becomes "Z1, Z3".
			if(zonesString == "")
				zonesString = "None";
			else if(zonesString.EndsWith(", "))
				zonesString = zonesString.Substring(0, zonesString.Length - 2);

			_zonesLbl = new SSMBaseLabel(new Rectangle(18, 148, 50, 14));
			_zonesLbl.TextFont = _font;
			_zonesLbl.TextColor = Color.Black;
			_zonesLbl.TextAlign = SSMBaseLabel.Alignment.lowerleft;
			_zonesLbl.Text = "Zones:";
			AddLabel(_zonesLbl);

			// Zones Data Lbl
			_zonesDataLbl = new SSMBaseLabel(new Rectangle(67, 148, 86, 120));
			_zonesDataLbl.TextFont = _font;
			_zonesDataLbl.TextWrap = true;
			_zonesDataLbl.TextColor = Color.Black;
			_zonesDataLbl.TextAlign = SSMBaseLabel.Alignment.lowerleft;
			_zonesDataLbl.Text = zonesString;
			AddLabel(_zonesDataLbl);
		}

		/// <summary>
		/// A write-only property that rebinds the dialog to another channel. It repeats the
		/// constructor's formatting rules, so any change to how an item is shown must be made in
		/// both places.
		/// </summary>
		public Channel ChangeChannel
		{
			set
			{
				_channel = value;
				this.Title = "Channel " + (_channel.ID + 1);

				switch (_channel.State)
				{
					case Channel.ChannelState.NC_FREE: case Channel.ChannelState.NC_LOCKED:
						_channelTypeDataLbl.Text = SSMMatrixStrings.STR("Normal");
						break;
					case Channel.ChannelState.COUNT: case Channel.ChannelState.COUNT_XTENDED:
						_channelTypeDataLbl.Text = SSMMatrixStrings.STR("Counting");
						break;
					case Channel.ChannelState.NC_PULSE: case Channel.ChannelState.NC_XTENDED:
						_channelTypeDataLbl.Text = SSMMatrixStrings.STR("Pulse");
						break;
					// For any state not listed above, the type text is cleared rather than left
					// from the previous channel.
					default:
						_channelTypeDataLbl.Text = "";
						break;
				}

				switch(_channel.State)
				{
					case Channel.ChannelState.COUNT:
					case Channel.ChannelState.COUNT_XTENDED:
						_delayDataLbl.Text = "--";
						break;
					default:
						_delayDataLbl.Text = _channel.Delay.ToString("0.0") + " seconds";
						break;
				}

				switch(_channel.State)
				{
					case Channel.ChannelState.COUNT:
					case Channel.ChannelState.COUNT_XTENDED:
					case Channel.ChannelState.NC_PULSE:
					case Channel.ChannelState.NC_XTENDED:
						_extendDataLbl.Text = "--";
						break;
					default:
						_extendDataLbl.Text = _channel.Extend.ToString("0.0") + " seconds";
						break;
				}

				if(_channel.DetectorInput == 0)
					_diDataLbl.Text = "--";
				else
					_diDataLbl.Text = _channel.DetectorInput.ToString();

				if(_channel.Phase == 0)
					_phaseDataLbl.Text = "--";
				else
					_phaseDataLbl.Text = _channel.Phase.ToString();

				string logicString = SSMMatrixStrings.STR("OR");
				if (_channel.Logic == 1)
					logicString = SSMMatrixStrings.STR("AND");
				_logicLbl.Text = SSMMatrixStrings.STR("Logic Applied") + ": " + logicString;

				string zonesString = "";
				for(int i = 0; i < _channel.MappedZones.Length; i++)
				{
					if(_channel.MappedZones[i])
						zonesString += "Z" + (i + 1) + ", ";
				}
				if(zonesString == "")
					zonesString = "None";
				else if(zonesString.EndsWith(", "))
					zonesString = zonesString.Substring(0, zonesString.Length - 2);
				_zonesDataLbl.Text = zonesString;

				// Invalidate schedules a repaint so OnPaint draws the new texts.
				Invalidate();
			}
		}


		/// <summary>
		/// Draws each caption and its data label as a pair, and all drawing goes into _bitmap
		/// through gg.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gg = Graphics.FromImage(_bitmap);

			// draw the Type
			_channelTypeLbl.OnDraw(gg, false);
			_channelTypeDataLbl.OnDraw(gg, false);

			// draw the Delay
			_delayLbl.OnDraw(gg, false);
			_delayDataLbl.OnDraw(gg, false);

			// draw the Extend
			_extendLbl.OnDraw(gg, false);
			_extendDataLbl.OnDraw(gg, false);

			// draw the Detector Input
			_diLbl.OnDraw(gg, false);
			_diDataLbl.OnDraw(gg, false);

			// draw the Phase
			_phaseLbl.OnDraw(gg, false);
			_phaseDataLbl.OnDraw(gg, false);

			// draw the Logic
			_logicLbl.OnDraw(gg, false);

			// draw the Zones
			_zonesLbl.OnDraw(gg, false);
			_zonesDataLbl.OnDraw(gg, false);

			// divider lines
			BaseGlobals.DrawLine(gg, Color.Gray, 7, 75, 150, 75, false);
			BaseGlobals.DrawLine(gg, MatrixColors._PopupDlgBackground, 7, 76, 150, 76, false);

			// The line at y 119 falls between Phase at y 99 and the logic line at y 129.
			BaseGlobals.DrawLine(gg, Color.Gray, 7, 119, 150, 119, false);
			BaseGlobals.DrawLine(gg, MatrixColors._PopupDlgBackground, 7, 120, 150, 120, false);


			// The base paint runs only after all labels and dividers are in _bitmap, and gg is
			// disposed after it.
			base.OnPaint(e);

			gg.Dispose();
		}
	}
}
