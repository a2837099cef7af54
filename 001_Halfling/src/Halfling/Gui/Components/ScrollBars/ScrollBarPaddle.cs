/*
 * A draggable button that sets a scroll bar value and can show that value as its text. The
 * constructor creates a PaddleRectController over the rect provider and the ranged value, and then
 * a PaddleDragController. The drag controller writes dragged positions into the modifiable
 * provider, using the rect controller to turn a paddle location into a value, and both are added
 * as components. Which nine-slice and text renderers are on follows the drag controller's
 * InputState through InputStateToggle masks. Text is rebuilt from the ranged provider's value
 * whenever that value changes or the format changes.
 */
using System;

using Halfling.Events;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Toggles;
using Halfling.Gui.Components.Values;
using Halfling.Serialization;

namespace Halfling.Gui.Components.ScrollBars
{
    /// <summary>
    /// A ScrollBar paddle widget for controlling a scroll bar value.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class ScrollBarPaddle : Button
    {
        /// <summary>
        /// Hiding the value text does not remove the text renderers; it swaps their toggles, and
        /// toggling back restores the masks the constructor assigns. Nothing happens unless the
        /// value actually changes.
        /// </summary>
        [Serialize(Optional = true)]
        public bool ShowValueText
        {
            get
            {
                return p_showValueText;
            }
            set
            {
                if (value != p_showValueText)
                {
                    p_showValueText = value;
                    if (value)
                    {
                        // These masks match the text toggles built in the constructor, so turning
                        // the text back on gives the same state-to-renderer mapping as a fresh
                        // paddle.
                        ComponentToggles[StateNormalTextRenderer] = new InputStateToggle(DragController, InputState.Normal | InputState.Inactive);
                        ComponentToggles[StateHighlightedTextRenderer] = new InputStateToggle(DragController, InputState.Highlighted);
                        ComponentToggles[StatePressedTextRenderer] = new InputStateToggle(DragController, InputState.Pressed | InputState.HotkeyPressed);
                        ComponentToggles[StateDisabledTextRenderer] = new InputStateToggle(DragController, InputState.Disabled | InputState.InactiveDisabled);
                    }
                    else
                    {
                        // A mask of 0 matches no input state, so each of the four text renderers
                        // stays off whatever state the drag controller reports.
                        ComponentToggles[StateNormalTextRenderer] = new InputStateToggle(DragController, 0);
                        ComponentToggles[StateHighlightedTextRenderer] = new InputStateToggle(DragController, 0);
                        ComponentToggles[StatePressedTextRenderer] = new InputStateToggle(DragController, 0);
                        ComponentToggles[StateDisabledTextRenderer] = new InputStateToggle(DragController, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Set format to display value as string.
        /// </summary>
        [Serialize(Optional = true)]
        public string ValueTextFormat
        {
            get
            {
                return p_valueTextFormat;
            }
            set
            {
                if (value != p_valueTextFormat)
                {
                    p_valueTextFormat = value;
                    // Refreshed immediately so a new format shows without waiting for the value to
                    // change; a null format makes RefreshTextValue use the default float
                    // formatting.
                    RefreshTextValue();
                }
            }
        }

        /// <summary>
        /// Constructs a new paddle widget.
        /// </summary>
        /// <param name="copySettingsFrom">The instance to copy settings from.</param>
        /// <param name="rectProvider">The rect provider.</param>
        /// <param name="valueProvider">The value provider.</param>
        /// <param name="modifiableValueProvider">The modifiable Value provider.</param>
        public ScrollBarPaddle(ScrollBarPaddle copySettingsFrom, IRectProvider rectProvider,
            IRangedValueProvider<float> valueProvider, IModifiableValueProvider<float> modifiableValueProvider) : base(null)
        {
            // The backing field is set directly because the property setter would build toggles
            // around DragController before it exists; the text toggles assigned below already
            // match this true state.
            p_showValueText = true;

            if (rectProvider == null)
            {
                throw new ArgumentNullException("rectProvider");
            }
            // The rect controller is created first because the drag controller's constructor
            // rejects null and needs it to turn a paddle location into a value.
            RectController = new PaddleRectController(rectProvider, valueProvider);
            Components.Add(RectController);
            DragController = new PaddleDragController(modifiableValueProvider, RectController);
            Components.Add(DragController);
            // Each appearance covers a pair of states: Normal with Inactive, Pressed with
            // HotkeyPressed, and Disabled with InactiveDisabled. This applies to both the
            // nine-slice and the text renderers.
            ComponentToggles[StateNormalNineSlice] = new InputStateToggle(DragController, InputState.Normal | InputState.Inactive);
            ComponentToggles[StateHighlightedNineSlice] = new InputStateToggle(DragController, InputState.Highlighted);
            ComponentToggles[StatePressedNineSlice] = new InputStateToggle(DragController, InputState.Pressed | InputState.HotkeyPressed);
            ComponentToggles[StateDisabledNineSlice] = new InputStateToggle(DragController, InputState.Disabled | InputState.InactiveDisabled);
            ComponentToggles[StateNormalTextRenderer] = new InputStateToggle(DragController, InputState.Normal | InputState.Inactive);
            ComponentToggles[StateHighlightedTextRenderer] = new InputStateToggle(DragController, InputState.Highlighted);
            ComponentToggles[StatePressedTextRenderer] = new InputStateToggle(DragController, InputState.Pressed | InputState.HotkeyPressed);
            ComponentToggles[StateDisabledTextRenderer] = new InputStateToggle(DragController, InputState.Disabled | InputState.InactiveDisabled);

            // Copying runs only after both controllers exist, because the copy calls
            // CopySettingsFrom on RectController and DragController.
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }

            // The text follows the ranged provider's ValueChanged, which is subscribed through
            // WeakEventHandler rather than with +=.
            WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(valueProvider, nameof(IValueProvider<float>.ValueChanged), OnValueChanged, false);
            // The initial refresh is needed because no change event fires for the starting value.
            RefreshTextValue();
        }

        /// <summary>
        /// Copies the settings from another instance.
        /// </summary>
        /// <param name="other">The instance to copy from.</param>
        public void CopySettingsFrom(ScrollBarPaddle other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                RectController.CopySettingsFrom(other.RectController);
                DragController.CopySettingsFrom(other.DragController);
                ShowValueText = other.ShowValueText;
                ValueTextFormat = other.ValueTextFormat;
                // An explicit refresh is needed because the ValueTextFormat setter refreshes only
                // when the format differs, while the copied controller settings can still change
                // what is displayed.
                RefreshTextValue();
            });
        }

        private void OnValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            RefreshTextValue();
        }

        private void RefreshTextValue()
        {
            if (ValueTextFormat != null)
            {
                // This formats the float with the current culture. For example, a value of 0.5
                // with the format "0.00" gives "0.50".
                Text = RectController.ValueProvider.Value.ToString(ValueTextFormat);
            }
            else
            {
                Text = RectController.ValueProvider.Value.ToString();
            }
        }
    }
}
