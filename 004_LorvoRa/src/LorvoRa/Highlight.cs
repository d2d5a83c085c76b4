/*
 * Names four highlight colours plus none as choices for callers.
 */
using LorvoRa.Language;

namespace LorvoRa
{
    #region New Enums
    public enum Highlight { green, yellow, red, blue, none }
    #endregion
}
