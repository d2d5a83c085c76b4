using System.Windows.Forms;
using LorvoRa.Language;

namespace LorvoRa
{
    #region Enums
    public enum PanelState { enabled, disabled, mousedown } 
    #endregion
}
