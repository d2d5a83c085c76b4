/*
 * Defines panel states; aliases share values, so MouseUp equals enabled and STATE_SELECTED equals
 * mousedown.
 */
using System.Windows.Forms;
using LorvoRa.Language;

namespace LorvoRa
{
    #region Enums
    public enum PanelState { enabled, disabled, mousedown,
        // other spellings callers use
        Enabled = enabled, MouseUp = enabled, Disabled = disabled, MouseDown = disabled, STATE_SELECTED = mousedown } 
    #endregion
}
