/*
 * Defines item states; the capitalised aliases share values, so Normal and MouseUp equal enabled.
 */
using LorvoRa.Language;

namespace LorvoRa
{
    #region New Enums
    public enum ItemState { enabled, disabled, mousedown, hidden,
        // other spellings callers use
        Enabled = enabled, Normal = enabled, MouseUp = enabled, Disabled = disabled, MouseDown = mousedown, Hidden = hidden }
    #endregion
}
