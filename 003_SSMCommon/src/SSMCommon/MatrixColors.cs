/*
 * Holds the fixed palette the Matrix screens paint with, as static read-only Color values grouped
 * by what they color. Every entry is built with the three-argument Color.FromArgb, so each one is
 * fully opaque (alpha 255). Several groups reuse one value so that related elements match. Callers
 * read the fields straight from the class.
 */
using System.Drawing;

namespace SSMCommon
{
	/// <summary>
	/// Colors of the Matrix screens
	/// </summary>
	public class MatrixColors
	{
		/// <summary>
		/// Every member is static, so an instance carries no state. The fields are static readonly
		/// rather than const because C# cannot declare a const of a struct type such as Color.
		/// </summary>
		public MatrixColors()
		{
		}

		//	Dialogs and controls

		public static readonly Color _ContainerBackground = Color.FromArgb(51, 51, 51);
		/// <summary>
		/// ZoneInfoUC paints its rows with this value, and _SelfTestBackground and
		/// _StopbarSelectedLane hold the same (204, 204, 204).
		/// </summary>
		public static readonly Color _PopupDlgBackground = Color.FromArgb(204, 204, 204);
		/// <summary>
		/// (234, 171, 0) is the shared highlight: _SelectedLane, _StopbarSelected,
		/// _SelectedZoneStackBorder, _ThresholdSelectPen1 and _ThresholdSelectFillMouseDown hold
		/// the same value, so changing only one breaks the match.
		/// </summary>
		public static readonly Color _DefaultControls = Color.FromArgb(234, 171, 0);
		public static readonly Color _Border = Color.FromArgb(0, 0, 0);
		public static readonly Color _AndOrLabelBackground = Color.FromArgb(153, 153, 153);
		/// <summary>
		/// _AndOrLabelBackground, this row and _SetupTabBorder all use (153, 153, 153).
		/// </summary>
		public static readonly Color _ChannelCountRow = Color.FromArgb(153, 153, 153);
		public static readonly Color _LedOn = Color.FromArgb(0, 255, 0);
		public static readonly Color _RackCardToolText = Color.FromArgb(255, 255, 255);
		public static readonly Color _SelfTestBackground = Color.FromArgb(204, 204, 204);
		public static readonly Color _SelfTestStatusText = Color.FromArgb(0, 0, 0);

		//	Setup tabs

		public static readonly Color _SetupTabBorder = Color.FromArgb(153, 153, 153);
		public static readonly Color _SetupTabText = Color.FromArgb(255, 255, 255);
		public static readonly Color _SetupUnitsText = Color.FromArgb(255, 255, 255);
		public static readonly Color _ApproachTextBackground = Color.FromArgb(51, 51, 51);

		//	Radar beam; a faded tracker steps from _TrackerInitialFade to _BeamNoOyerlay

		public static readonly Color _BeamNoOyerlay = Color.FromArgb(64, 64, 64);
		public static readonly Color _BeamAutoOverlay = Color.FromArgb(40, 72, 96);
		public static readonly Color _BeamSavedOverlay = Color.FromArgb(96, 72, 40);

		//	Trackers

		public static readonly Color _TrackerFill = Color.FromArgb(0, 160, 255);
		public static readonly Color _TrackerBorder = Color.FromArgb(0, 0, 0);
		public static readonly Color _TrackerInitialFade = Color.FromArgb(31, 89, 134);
		public static readonly Color _TrackerFadeAutoOverlay = Color.FromArgb(0, 96, 160);

		//	Lanes and stop bars

		public static readonly Color _Lane = Color.FromArgb(160, 160, 160);
		public static readonly Color _SelectedLane = Color.FromArgb(234, 171, 0);
		public static readonly Color _OverlappedLane = Color.FromArgb(192, 64, 64);
		public static readonly Color _OverlappedSelectedLane = Color.FromArgb(255, 96, 96);
		/// <summary>
		/// _AutoLane (0, 128, 192) and _SavedLane (192, 128, 0) equal _OverlayAuto and
		/// _OverlaySaved, so the lanes and the overlay of one configuration stay the same color.
		/// </summary>
		public static readonly Color _AutoLane = Color.FromArgb(0, 128, 192);
		public static readonly Color _AutoSelected = Color.FromArgb(0, 170, 255);
		public static readonly Color _SavedLane = Color.FromArgb(192, 128, 0);
		public static readonly Color _SavedSelected = Color.FromArgb(255, 170, 0);
		public static readonly Color _ThresholdLane = Color.FromArgb(96, 96, 160);
		/// <summary>
		/// This is the same (64, 64, 64) as _BeamNoOyerlay.
		/// </summary>
		public static readonly Color _VerifyLanesDefault = Color.FromArgb(64, 64, 64);
		public static readonly Color _Stopbar = Color.FromArgb(255, 255, 255);
		public static readonly Color _StopbarSelected = Color.FromArgb(234, 171, 0);
		public static readonly Color _StopbarSelectedLane = Color.FromArgb(204, 204, 204);

		//	Overlays of the automatic and the saved configuration

		public static readonly Color _OverlayAuto = Color.FromArgb(0, 128, 192);
		/// <summary>
		/// Each fill is its outline with every channel halved: (0, 128, 192) gives (0, 64, 96), and
		/// (192, 128, 0) gives (96, 64, 0).
		/// </summary>
		public static readonly Color _OverlayAutoFill = Color.FromArgb(0, 64, 96);
		public static readonly Color _OverlaySaved = Color.FromArgb(192, 128, 0);
		public static readonly Color _OverlaySavedFill = Color.FromArgb(96, 64, 0);

		//	Zones

		public static readonly Color _ZoneBorder = Color.FromArgb(255, 255, 255);
		public static readonly Color _ZoneFill = Color.FromArgb(0, 102, 0);
		/// <summary>
		/// The green of _ZoneFill is doubled here, from 102 to 204, and red and blue stay at zero.
		/// </summary>
		public static readonly Color _ZoneOnFill = Color.FromArgb(0, 204, 0);
		public static readonly Color _SelectedZoneStackBorder = Color.FromArgb(234, 171, 0);

		//	Threshold selection

		public static readonly Color _ThresholdSelectFill = Color.FromArgb(255, 230, 160);
		/// <summary>
		/// Each threshold-selection color has a MouseDown twin for the pressed state.
		/// _ThresholdSelectPen2 keeps (0, 0, 0) in both, so only the fill and the first pen change.
		/// </summary>
		public static readonly Color _ThresholdSelectFillMouseDown = Color.FromArgb(234, 171, 0);
		public static readonly Color _ThresholdSelectPen1 = Color.FromArgb(234, 171, 0);
		public static readonly Color _ThresholdSelectPen1MouseDown = Color.FromArgb(255, 255, 255);
		public static readonly Color _ThresholdSelectPen2 = Color.FromArgb(0, 0, 0);
		public static readonly Color _ThresholdSelectPen2MouseDown = Color.FromArgb(0, 0, 0);
	}
}
