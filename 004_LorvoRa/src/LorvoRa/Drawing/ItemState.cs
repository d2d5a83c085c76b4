using LorvoRa.Language;

namespace LorvoRa
{
    #region New Enums
    public enum ItemState { enabled, disabled, mousedown, hidden }
    #endregion
}
