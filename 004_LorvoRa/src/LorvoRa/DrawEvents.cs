/*
 * Declares a draw-item callback signature and a state enum whose nonzero values are separate
 * powers of two.
 */
using System.Reflection;
using System.Windows.Forms;
using LorvoRa.Language;

#pragma warning disable 1591 // Turn off "Missing XML Comment"

namespace LorvoRa
{
    public delegate void DrawItemEventHandler(object sender, DrawItemEventArgs e);
    public enum DrawItemState
    {
        None = 0,
        Selected = 1,
        Disabled = 4,
        Focus = 16
    }
}
