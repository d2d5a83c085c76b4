using System;
using System.Drawing;

namespace LorvoRa
{
    /// <summary>
    /// A text drawn and clicked on a TextImagePanel.  The panel draws the label in 
    /// the colour that fits the item's and the panel's state.
    /// </summary>
    public class StringPanelItem
    {
        /// <summary>
        /// A new item starts enabled with its label in the enabled colour. Clickable and
        /// ShowClickRect start false.
        /// </summary>
        public StringPanelItem(SSMBaseLabel label, Color enabledColor, Color disabledColor, Color mouseDownColor)
        {
            _label = label;

            EnabledColor = enabledColor;
            DisabledColor = disabledColor;
            MouseDownColor = mouseDownColor;

            _label.TextColor = enabledColor;
            _state = ItemState.enabled;
        }

        private SSMBaseLabel _label;
        private ItemState _state;

        public SSMBaseLabel Label { get { return _label; } }

        public string Text { get { return _label.Text; } set { _label.Text = value; } }

        public Color TextColor { get { return _label.TextColor; } set { _label.TextColor = value; } }

        public Rectangle TextRect { get { return _label.TextRect; } set { _label.TextRect = value; } }

        public Color EnabledColor { get; set; }
        public Color DisabledColor { get; set; }
        public Color MouseDownColor { get; set; }

        /// <summary>
        /// Setting State only stores it; the label's colour is left for the panel to change.
        /// </summary>
        public ItemState State { get { return _state; } set { _state = value; } }

        public bool Clickable { get; set; }

        public bool ShowClickRect { get; set; }
    }
}
