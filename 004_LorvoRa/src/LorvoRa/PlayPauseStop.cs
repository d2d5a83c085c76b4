/*
 * Enum of play, pause and stop, plus a none value.
 */
using LorvoRa.Language;

namespace LorvoRa
{
    #region New Enums
    public enum PlayPauseStop { play, pause, stop, none } 
    #endregion
}
