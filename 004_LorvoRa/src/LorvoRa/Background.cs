using LorvoRa.Language;

namespace LorvoRa
{
    /// <summary>
    /// Used on a panel to determine which type of background to display.
    /// </summary>
    public enum BackgroundImageType
    {
        /// <summary>
        /// No Background Image specified.
        /// </summary>
        none,
        /// <summary>
        /// The top of the two vertical gradient backgrounds.
        /// </summary>
        darkTop,
        /// <summary>
        /// The bottom of the two vertical gradient backgrounds.
        /// </summary>
        darkBottom,
        /// <summary>
        /// A custom Image.
        /// </summary>
        custom,
        /// <summary>
        /// Kinds callers name that have no image of their own: the panel shows its fill colour.
        /// </summary>
        Normal, Center, Circle, BG5, All,
        /// <summary>
        /// Other spellings callers use: no image, only the fill colour; the vertical gradient.
        /// </summary>
        Disabled = none, HighlightOnly = none, FullColor = none, Gradient = darkTop
    }

    /// <summary>
    /// Used to store the number formatted states of a CellValue.
    /// </summary>
    public enum CellState
    {
        /// <summary>
        /// Numeric
        /// </summary>
        numeric,
        /// <summary>
        /// Fixed characters
        /// </summary>
        fixedchar,
        /// <summary>
        /// Decimal point
        /// </summary>
        decimalPt,
        /// <summary>
        /// Negative
        /// </summary>
        negative,
        /// <summary>
        /// Positive
        /// </summary>
        positive
    }
}
