namespace VelroVan
{
	/// <summary>
	/// The SetupForm tabs, as kept in CurrentTab (1 Lanes, 2 Zones, 3 Testing).
	/// </summary>
	public enum TabTypes
	{
		/// <summary>
		/// These numbers are also compared as plain ints (ThresholdZoomDlg tests tab == 3), so keep
		/// them fixed.
		/// </summary>
		Setup = 1,
		Installation = 2,
		Testing = 3
	}

	/// <summary>
	/// What the NodeOptionsDlg moves: a lane node, or the stop bar of a lane that
	/// runs up/down (Horz) or left/right (Vert), the Only* modes in the forward direction.
	/// </summary>
	public enum NodeMode
	{
		MoveNode = 0,
		MoveStopbarHorz = 1,
		MoveStopbarVert = 2,
		OnlyMoveStopbarHorz = 3,
		OnlyMoveStopbarVert = 4
	}

	/// <summary>
	/// Where the sensor sits, as kept in SetupForm.SensorLocation (0 front, 1 left, 2 rear, 3 right).
	/// </summary>
	public enum SensorLocation
	{
		/// <summary>
		/// The values 0 to 3 are the ones stored in SensorLocation; keep them fixed.
		/// </summary>
		Front = 0,
		Left = 1,
		Back = 2,
		Right = 3
	}

	/// <summary>
	/// Index of the icon shown on the SetupForm's undo button (undo, redo, inactive).
	/// </summary>
	public enum ButtonIconIndexes
	{
		Undo = 0
	}
}
