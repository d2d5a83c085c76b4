/*
 * Enum of stop and go plus none; stop is zero, the default.
 */
using LorvoRa.Language;

namespace LorvoRa
{
    #region New Enums
    public enum StopGo { stop, go, none } 
    #endregion
}
