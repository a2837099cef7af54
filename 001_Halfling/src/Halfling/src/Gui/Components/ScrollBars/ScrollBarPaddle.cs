/*
 * A Button that serves as a scroll bar's paddle. It adds a PaddleRectController, which places it
 * from the ranged value, and a PaddleDragController, which writes dragged positions into the
 * modifiable value provider. The nine-slice and text-renderer toggles in ComponentToggles are tied
 * to the drag controller's InputState, so the look follows hover, press and disabled states. Text
 * shows the ranged provider's value, formatted with ValueTextFormat when set, and is refreshed on
 * each ValueChanged.
 */
using System;
using System.Windows.Forms;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Fonts;
using Halfling.Serialization;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Toggles;
using Halfling.Gui.Components.Panels;
using Halfling.Gui.Components.Text;
using Halfling.Events;
using Halfling.Gui.Components.Values;

namespace Halfling.Gui.Components.ScrollBars
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class ScrollBarPaddle : Button
    {
        #region Constructors

        /// <summary>
        /// The order matters: the controllers must exist before the toggles that reference
        /// DragController, and copying comes after the toggles so the ShowValueText setter can
        /// replace them. p_showValueText starts true to match the text toggles installed below;
        /// because the setter only acts on a change, copying false then swaps those toggles out.
        /// </summary>
        public ScrollBarPaddle(ScrollBarPaddle copySettingsFrom, IRectProvider rectProvider, IRangedValueProvider<float> valueProvider, IModifiableValueProvider<float> modifiableValueProvider) : base(null)
        {
            p_showValueText = true;
            if (rectProvider == null) throw new ArgumentNullException(nameof(rectProvider));

            RectController = new PaddleRectController(rectProvider, valueProvider);
            Components.Add(RectController);

            DragController = new PaddleDragController(modifiableValueProvider, RectController);
            Components.Add(DragController);

            // Each toggle gets a combined InputState mask: Normal and Inactive share the normal
            // look, Pressed and HotkeyPressed share the pressed look, and Disabled and
            // InactiveDisabled share the disabled look.
            ComponentToggles[StateNormalNineSlice] = new InputStateToggle(DragController, InputState.Normal | InputState.Inactive);
            ComponentToggles[StateHighlightedNineSlice] = new InputStateToggle(DragController, InputState.Highlighted);
            ComponentToggles[StatePressedNineSlice] = new InputStateToggle(DragController, InputState.Pressed | InputState.HotkeyPressed);
            ComponentToggles[StateDisabledNineSlice] = new InputStateToggle(DragController, InputState.Disabled | InputState.InactiveDisabled);
            ComponentToggles[StateNormalTextRenderer] = new InputStateToggle(DragController, InputState.Normal | InputState.Inactive);
            ComponentToggles[StateHighlightedTextRenderer] = new InputStateToggle(DragController, InputState.Highlighted);
            ComponentToggles[StatePressedTextRenderer] = new InputStateToggle(DragController, InputState.Pressed | InputState.HotkeyPressed);
            ComponentToggles[StateDisabledTextRenderer] = new InputStateToggle(DragController, InputState.Disabled | InputState.InactiveDisabled);

            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);

            // Subscribes to the ranged provider's ValueChanged through WeakEventHandler rather
            // than with +=, so any value change, including one made by a drag, refreshes the text.
            Halfling.Events.WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(valueProvider, nameof(IValueProvider<float>.ValueChanged), OnValueChanged, false);

            // No ValueChanged has fired yet, so the text is set once here from the current value.
            RefreshTextValue();
        }

        #endregion

        #region Properties

        [Serialize(Optional = true)]
        public bool ShowValueText
        {
            get => p_showValueText;
            set
            {
                // Only a change rewrites the four text-renderer toggles; the nine-slice toggles
                // are never touched here.
                if (value != p_showValueText)
                {
                    p_showValueText = value;
                    if (value == true)
                    {
                        ComponentToggles[StateNormalTextRenderer] = new InputStateToggle(DragController, InputState.Normal | InputState.Inactive);
                        ComponentToggles[StateHighlightedTextRenderer] = new InputStateToggle(DragController, InputState.Highlighted);
                        ComponentToggles[StatePressedTextRenderer] = new InputStateToggle(DragController, InputState.Pressed | InputState.HotkeyPressed);
                        ComponentToggles[StateDisabledTextRenderer] = new InputStateToggle(DragController, InputState.Disabled | InputState.InactiveDisabled);
                    }
                    else
                    {
                        // Turning text off gives all four text toggles default(InputState) as
                        // their mask, instead of the state masks used when text is on.
                        ComponentToggles[StateNormalTextRenderer] = new InputStateToggle(DragController, default(InputState));
                        ComponentToggles[StateHighlightedTextRenderer] = new InputStateToggle(DragController, default(InputState));
                        ComponentToggles[StatePressedTextRenderer] = new InputStateToggle(DragController, default(InputState));
                        ComponentToggles[StateDisabledTextRenderer] = new InputStateToggle(DragController, default(InputState));
                    }
                }
            }
        }

        /// <summary>
        /// A new format is applied at once. Null falls back to the float's default ToString.
        /// </summary>
        [Serialize(Optional = true)]
        public string ValueTextFormat { get => p_valueTextFormat; set { if (value != p_valueTextFormat) { p_valueTextFormat = value; RefreshTextValue(); } } }

        #endregion

        #region Methods

        public void CopySettingsFrom(ScrollBarPaddle other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Sub-controller settings and text options are copied after the base button settings.
            // RefreshTextValue runs at the end because the ValueTextFormat setter refreshes only
            // when the format changes.
            this.DoCopySettingsFrom(base.CopySettingsFrom, other, () => {
                RectController.CopySettingsFrom(other.RectController);
                DragController.CopySettingsFrom(other.DragController);
                ShowValueText = other.ShowValueText;
                ValueTextFormat = other.ValueTextFormat;
                RefreshTextValue();
            });
        }

        /// <summary>
        /// Raised for every value change of the ranged provider, including those written by the
        /// drag controller.
        /// </summary>
        private void OnValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            RefreshTextValue();
        }

        private void RefreshTextValue()
        {
            // Reads through the rect controller's value provider, not the modifiable one. With
            // format "0.00" and a value of 0.5, the text becomes "0.50" in a culture that uses a
            // period as decimal separator.
            if (ValueTextFormat != null) Text = RectController.ValueProvider.Value.ToString(ValueTextFormat);
            else Text = RectController.ValueProvider.Value.ToString();
        }

        #endregion
    }
}
