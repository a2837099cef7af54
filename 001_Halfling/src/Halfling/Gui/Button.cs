/*
 * Implements a clickable button whose text is drawn by four text renderers, one for each input
 * state, each built over that state's nine-slice. Toggles tied to InputStateController decide
 * which renderer is active, so the same text appears in whatever state the button is in. Click and
 * double-click events, and the ITrigger event, are forwarded to a WidgetClickController component.
 * Text set directly or pushed from an optional ITextProvider is copied to all four renderers. The
 * lazily built Default instance is the template that the parameterless constructor copies.
 */
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Layout;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Text.Formatting;
using Halfling.Gui.Components.Toggles;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Serialization.Audio;
using Halfling.Serialization.Graphics;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Halfling.Gui
{
    /// <summary>
    /// A clickable button with styleable text on it.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class Button : DynamicWidget, ITrigger
    {
        /// <summary>
        /// The default settings.
        /// </summary>
        public new static Button Default
        {
            get
            {
                // The template is built with new Button(null) because the parameterless
                // constructor reads Default itself, so building it that way while p_default is
                // still null would recurse without end.
                if (p_default == null)
                {
                    p_default = new Button(null);
                    // Base widget settings are copied first; the per-state text settings below
                    // then fill in the parts the base template does not cover.
                    p_default.CopySettingsFrom(DynamicWidget.Default);
                    p_default.StateNormalTextRenderer.Font = DynamicFont.Default;
                    p_default.StateNormalTextRenderer.Color = Color.White;
                    p_default.StateNormalTextRenderer.BackgroundColor = Color.Zero;
                    p_default.StateNormalTextRenderer.FontSize = 16;
                    p_default.StateNormalTextRenderer.FontStyle = System.Drawing.FontStyle.Regular;
                    p_default.StateNormalTextRenderer.HAlignment = HAlignment.Center;
                    p_default.StateNormalTextRenderer.VAlignment = VAlignment.Center;
                    p_default.StateNormalTextRenderer.OversizeMode = OversizeMode.Wrap;
                    p_default.StateNormalTextRenderer.XmlFormatting = false;

                    p_default.StateHighlightedTextRenderer.Font = DynamicFont.Default;
                    p_default.StateHighlightedTextRenderer.Color = Color.White;
                    p_default.StateHighlightedTextRenderer.BackgroundColor = Color.Zero;
                    p_default.StateHighlightedTextRenderer.FontSize = 16;
                    p_default.StateHighlightedTextRenderer.FontStyle = System.Drawing.FontStyle.Regular;
                    p_default.StateHighlightedTextRenderer.HAlignment = HAlignment.Center;
                    p_default.StateHighlightedTextRenderer.VAlignment = VAlignment.Center;
                    p_default.StateHighlightedTextRenderer.XmlFormatting = false;
                    p_default.StateHighlightedTextRenderer.OversizeMode = OversizeMode.Wrap;

                    p_default.StatePressedTextRenderer.Font = DynamicFont.Default;
                    p_default.StatePressedTextRenderer.Color = Color.White;
                    p_default.StatePressedTextRenderer.BackgroundColor = Color.Zero;
                    p_default.StatePressedTextRenderer.FontSize = 16;
                    p_default.StatePressedTextRenderer.FontStyle = System.Drawing.FontStyle.Regular;
                    p_default.StatePressedTextRenderer.HAlignment = HAlignment.Center;
                    p_default.StatePressedTextRenderer.VAlignment = VAlignment.Center;
                    p_default.StatePressedTextRenderer.XmlFormatting = false;
                    p_default.StatePressedTextRenderer.OversizeMode = OversizeMode.Wrap;

                    p_default.StateDisabledTextRenderer.Font = DynamicFont.Default;
                    // The disabled state uses half-intensity grey text where the other three
                    // states use white.
                    p_default.StateDisabledTextRenderer.Color = new Color(0.5f, 0.5f, 0.5f);
                    p_default.StateDisabledTextRenderer.BackgroundColor = Color.Zero;
                    p_default.StateDisabledTextRenderer.FontSize = 16;
                    p_default.StateDisabledTextRenderer.FontStyle = System.Drawing.FontStyle.Regular;
                    p_default.StateDisabledTextRenderer.HAlignment = HAlignment.Center;
                    p_default.StateDisabledTextRenderer.VAlignment = VAlignment.Center;
                    p_default.StateDisabledTextRenderer.XmlFormatting = false;
                    p_default.StateDisabledTextRenderer.OversizeMode = OversizeMode.Wrap;

                    // These timing values travel with the template, because
                    // ClickController.CopySettingsFrom is called whenever a button copies settings
                    // from another button.
                    p_default.ClickController.Holdable = false;
                    p_default.ClickController.HoldInitialRepeatInterval = 0.3f;
                    p_default.ClickController.HoldRepeatInterval = 0.05f;
                    p_default.ClickController.DoubleClickMaxInterval = 0.5f;
                }
                return p_default;
            }
            set
            {
                // Assigning null here makes the next read rebuild the built-in template.
                p_default = value;
            }
        }
        /// <summary>
        /// Triggered when the button is clicked.
        /// </summary>
        public event EventHandler<EventArgs> Clicked
        {
            // Handlers are stored on ClickController rather than on the button, so ClickController
            // must be set before anyone subscribes, which the constructor does.
            add { ClickController.Clicked += value; }
            remove { ClickController.Clicked -= value; }
        }
        /// <summary>
        /// Triggered when the button is double clicked.
        /// </summary>
        public event EventHandler<EventArgs> DoubleClicked
        {
            add { ClickController.DoubleClicked += value; }
            remove { ClickController.DoubleClicked -= value; }
        }
        /// <summary>
        /// Triggered when the trigger is triggered.
        /// </summary>
        event EventHandler<EventArgs> ITrigger.Triggered
        {
            // ITrigger consumers are tied to single clicks only; double clicks do not raise
            // Triggered.
            add { Clicked += value; }
            remove { Clicked -= value; }
        }
        /// <summary>
        /// Triggered when the text of this button has changed.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<string>> TextChanged;
        /// <summary>
        /// Gets or sets the text that this button displays.
        /// </summary>
        [Serialize(Optional = true)]
        public string Text
        {
            get
            {
                return p_text;
            }
            set
            {
                // Null is rejected, and p_text starts as an empty string, so the stored text and
                // the old value passed to TextChanged are never null.
                if (value == null)
                    throw new ArgumentNullException("value");
                // Assigning the current text again is a no-op, so the renderers are not touched
                // and no event is raised.
                if (value != p_text)
                {
                    var old = p_text;
                    StateNormalTextRenderer.Text = value;
                    StateHighlightedTextRenderer.Text = value;
                    StatePressedTextRenderer.Text = value;
                    StateDisabledTextRenderer.Text = value;
                    p_text = value;
                    // The event fires only after every renderer and p_text hold the new value, so
                    // handlers that read Text see the update.
                    TextChanged?.Invoke(this, new ValueChangedEventArgs<string>(old, Text));
                }
            }
        }
        /// <summary>
        /// Gets and sets the text provider for this widget.
        /// </summary>
        [Serialize(Optional = true)]
        public ITextProvider TextProvider
        {
            get { return p_textProvider; }
            set
            {
                // Reassigning the same provider does nothing. Otherwise the old provider is
                // unsubscribed before the field changes, so a replaced provider stops driving this
                // button.
                if (value != p_textProvider)
                {
                    if (p_textProvider != null)
                        WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<string>>(p_textProvider, "TextChanged", OnProvidedTextChanged);
                    p_textProvider = value;
                    if (p_textProvider != null)
                    {
                        // The subscription names the provider's event by the string "TextChanged"
                        // through WeakEventHandler, so that event name must exist on the provider
                        // type.
                        WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<string>>(p_textProvider, "TextChanged", OnProvidedTextChanged);
                        // The provider's current text is copied at once, so the button does not
                        // wait for the next change. Clearing the provider to null keeps the last
                        // text shown.
                        Text = p_textProvider.Text;
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the hotkey for this button. Set this to null to unset the hotkey.
        /// </summary>
        [Serialize(Optional = true)]
        public IInputButton Hotkey
        {
            // The hotkey is kept on InputStateController. Its HotkeyPressed state is one of the
            // states that show the pressed text renderer.
            get { return InputStateController.Hotkey; }
            set { InputStateController.Hotkey = value; }
        }
        /// <summary>
        /// Gets or sets if this button was clicked.
        /// </summary>
        public bool WasClicked
        {
            // Because the flag can be set, code that polls WasClicked can clear it once it has
            // handled the click.
            get { return ClickController.WasClicked; }
            set { ClickController.WasClicked = value; }
        }
        /// <summary>
        /// Gets if this button was double-clicked.
        /// </summary>
        public bool WasDoubleClicked
        {
            get { return ClickController.WasDoubleClicked; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Button(Button copySettingsFrom) : base(null)
        {
            // Text starts empty rather than null to keep the non-null invariant the Text setter
            // relies on.
            p_text = "";
            // Each text renderer is bound to its state's nine-slice and added as a component.
            StateNormalTextRenderer = new WidgetTextRenderer(StateNormalNineSlice);
            Components.Add(StateNormalTextRenderer);
            StateHighlightedTextRenderer = new WidgetTextRenderer(StateHighlightedNineSlice);
            Components.Add(StateHighlightedTextRenderer);
            StatePressedTextRenderer = new WidgetTextRenderer(StatePressedNineSlice);
            Components.Add(StatePressedTextRenderer);
            StateDisabledTextRenderer = new WidgetTextRenderer(StateDisabledNineSlice);
            Components.Add(StateDisabledTextRenderer);

            // Normal text shows in the Normal or Inactive state, highlighted text only in
            // Highlighted, pressed text in Pressed or HotkeyPressed, and disabled text in Disabled
            // or InactiveDisabled.
            ComponentToggles[StateNormalTextRenderer] = new InputStateToggle(InputStateController, InputState.Normal | InputState.Inactive);
            ComponentToggles[StateHighlightedTextRenderer] = new InputStateToggle(InputStateController, InputState.Highlighted);
            ComponentToggles[StatePressedTextRenderer] = new InputStateToggle(InputStateController, InputState.Pressed | InputState.HotkeyPressed);
            ComponentToggles[StateDisabledTextRenderer] = new InputStateToggle(InputStateController, InputState.Disabled | InputState.InactiveDisabled);

            // The click controller shares the same InputStateController as the toggles, so clicks
            // and visible state come from one source of input.
            ClickController = new WidgetClickController(InputStateController);
            Components.Add(ClickController);
            ClickAudio = new WidgetTriggeredAudio(this);
            Components.Add(ClickAudio);

            // The desired size is the largest nine-slice desire plus the largest text desire. For
            // example, if the largest nine-slice wants 24 and the largest text wants 80, the Add
            // combination yields 104, whichever state is showing.
            AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add, 
                new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, 
                    StateNormalNineSlice,
                    StateHighlightedNineSlice,
                    StatePressedNineSlice,
                    StateDisabledNineSlice
                    ), 
                new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max,
                    StateNormalTextRenderer,
                    StateHighlightedTextRenderer,
                    StatePressedTextRenderer,
                    StateDisabledTextRenderer
                    )
                );

            // Settings are copied last so they overwrite the freshly built components. A null
            // source leaves the defaults as built, which is how Default itself is created.
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Button() : this(Default)
        {

        }

        /// <summary>
        /// Copies settings from another widget into this widget. This is a dangerous operation for when the widget
        /// has not been created yet, and should be event subscriptions, widget components,
        /// and children widgets.
        /// </summary>
        /// <param name="other">The widget to copy the settings from.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if other is null.
        /// </exception>
        public void CopySettingsFrom(Button other)
        {
            // A null source is rejected before anything is copied, so a failed call changes
            // nothing.
            if (other == null)
                throw new ArgumentNullException("other");
            // The lambda copies the four renderers, the click controller and the click audio, then
            // the text.
            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                StateNormalTextRenderer.CopySettingsFrom(other.StateNormalTextRenderer);
                StateHighlightedTextRenderer.CopySettingsFrom(other.StateHighlightedTextRenderer);
                StatePressedTextRenderer.CopySettingsFrom(other.StatePressedTextRenderer);
                StateDisabledTextRenderer.CopySettingsFrom(other.StateDisabledTextRenderer);
                ClickController.CopySettingsFrom(other.ClickController);
                ClickAudio.CopySettingsFrom(other.ClickAudio);
                // Text is assigned before TextProvider. If the source has a provider, its current
                // text replaces the copied text. If the source has none, any provider on this
                // button is unsubscribed and the copied text stays.
                Text = other.Text;
                TextProvider = other.TextProvider;
            });
        }

        /// <summary>
        /// Called when the text changes for the text provider.
        /// </summary>
        /// <param name="sender">The formatter.</param>
        /// <param name="e">The arguments.</param>
        private void OnProvidedTextChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // Routing through the Text setter updates all four renderers and raises TextChanged. A
            // provider that reports a null value makes the setter throw.
            Text = e.NewValue;
        }
    }
}
