/*
 * Label is a StaticWidget that adds a text renderer component and uses it to size itself. Text,
 * TextProvider and TextChanged are thin pass-throughs to that renderer. Default is built lazily
 * from StaticWidget.Default with text-specific overrides, and the parameterless constructor copies
 * from it. CopySettingsFrom hands DoCopySettingsFrom the base copy together with a step that
 * copies the renderer's settings.
 */
using System;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Text;
using Halfling.Serialization;
using JetBrains.Annotations;

namespace Halfling.Gui
{
    /// <summary>
    ///   A simple text label.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class Label : StaticWidget
    {
        /// <summary>
        ///   The default instance used to populate new instances of <see cref="Label"/>.
        /// </summary>
        public new static Label Default
        {
            get
            {
                // Built on first read; assigning null to Default makes the next read rebuild it.
                if (p_default is null)
                {
                    // Passing null skips the constructor's copy step, whereas the parameterless
                    // constructor would read Default again while p_default is still null and
                    // recurse.
                    p_default = new Label(null);
                    // Inherited values are copied first so the assignments below override them.
                    p_default.CopySettingsFrom(StaticWidget.Default);

                    p_default.NineSlice.Flags           = NineSliceFlags.None;
                    p_default.InputBlockMode            = InputBlockMode.Auto;
                    p_default.TextRenderer.Font         = Graphics.Text.DynamicFont.Default;
                    p_default.TextRenderer.Color        = Graphics.Color.White;
                    p_default.TextRenderer.BackgroundColor = Graphics.Color.Zero;
                    p_default.TextRenderer.FontSize     = 16;
                    p_default.TextRenderer.FontStyle    = Graphics.Text.FontStyle.Regular;
                    p_default.TextRenderer.HAlignment   = Graphics.Text.HAlignment.Center;
                    p_default.TextRenderer.VAlignment   = Graphics.Text.VAlignment.Center;
                    p_default.TextRenderer.OversizeMode = Graphics.Text.OversizeMode.Wrap;
                    p_default.TextRenderer.XmlFormatting = false;
                }
                return p_default;
            }
            // Only instances created afterwards through the parameterless constructor pick up a
            // replaced template.
            set => p_default = value;
        }

        /// <inheritdoc cref="WidgetTextRenderer.TextChanged"/>
        public event EventHandler<Events.ValueChangedEventArgs<string>> TextChanged
        {
            // Handlers are stored on the renderer's event, so the Label itself holds no
            // subscription list.
            add => TextRenderer.TextChanged    += value;
            remove => TextRenderer.TextChanged -= value;
        }

        /// <inheritdoc cref="WidgetTextRenderer.Text"/>
        [Serialize(Optional = true)]
        public string Text
        {
            get => TextRenderer.Text;
            set => TextRenderer.Text = value;
        }

        /// <inheritdoc cref="WidgetTextRenderer.TextProvider"/>
        [Serialize(Optional = true)]
        public ITextProvider TextProvider
        {
            get => TextRenderer.TextProvider;
            set => TextRenderer.TextProvider = value;
        }

        /// <summary>
        ///   Constructs a new instance of <see cref="Label"/>.
        /// </summary>
        /// <param name="copySettingsFrom">The instance to copy settings from or null.</param>
        public Label([CanBeNull] Label copySettingsFrom)
            : base(null)
        {
            // Components
            TextRenderer = new WidgetTextRenderer(this);
            // The renderer must exist and be registered before AutoSize and the optional copy use
            // it.
            Components.Add(TextRenderer);

            // Properties
            AutoSize.DesiredSizeProvider = TextRenderer;

            // Copy settings
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <inheritdoc cref="Label(Label)"/>
        public Label()
            : this(Default) { }

        /// <summary>
        ///   Copies settings from <paramref name="other"/> into this instance.
        /// </summary>
        /// <param name="other">The instance to copy settings from.</param>
        public void CopySettingsFrom([NotNull] Label other)
        {
            // The explicit check stops a null from reaching DoCopySettingsFrom or the lambda that
            // reads other.TextRenderer.
            if (other is null)
                throw new ArgumentNullException(nameof(other));

            // The lambda adds the renderer's settings to the base copy; without it text, font and
            // alignment would not be copied.
            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                TextRenderer.CopySettingsFrom(other.TextRenderer);
            });
        }
    }
}
