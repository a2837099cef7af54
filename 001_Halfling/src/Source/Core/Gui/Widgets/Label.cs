/*
 * Label builds a text widget by attaching a widget text renderer as a component and making it the
 * auto-size source, so the label's desired size comes from its text. Text, TextProvider and
 * TextChanged forward straight to that renderer. Settings come from another label through
 * CopySettingsFrom, which runs the base copy and then the renderer copy. A label built without
 * arguments copies from the shared Default, which is created lazily on first read.
 */
using Halfling.Events;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Text;
using Halfling.Graphics.Text;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Math;

namespace Halfling.Gui
{
    /// <summary>
    /// A label used to display text.
    /// </summary>
    /// <remarks>
    /// Default for <see cref="TextRenderer.Font"/> is <see cref="DynamicFont.Default"/>.
    /// Default <see cref="TextRenderer.FontSize"/> is 16.
    /// Default for <see cref="TextRenderer.OversizeMode"/> is <see cref="OversizeMode.Wrap"/>.
    /// </remarks>
    [ReflectiveSerialization(Explicit = true)]
    public partial class Label : StaticWidget
    {
        /// <summary>
        /// Passes null to the base and copies only at the end, after the renderer exists, because
        /// the copy writes into TextRenderer.
        /// </summary>
        public Label(Label copySettingsFrom)
            : base(null)
        {
            TextRenderer = new Halfling.Gui.Components.Graphics.WidgetTextRenderer(this);
            Components.Add(TextRenderer);
            // Auto-sizing measures the text renderer, so font, size and text settings drive the
            // label's size.
            AutoSize.DesiredSizeProvider = TextRenderer;
            
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Copies from Default, so changing or replacing Default affects labels created afterward.
        /// </summary>
        public Label() : this(Default)
        {
        }

        public static new Label Default
        {
            get
            {
                // Built on first read with a null argument; going through the parameterless
                // constructor would read Default while it is still being built and recurse.
                if (p_default == null)
                {
                    p_default = new Label(null);
                    // Starts from the static widget defaults, then overrides nine-slice flags,
                    // input blocking and the text settings below.
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    p_default.NineSlice.Flags = NineSliceFlags.None;
                    p_default.InputBlockMode = Halfling.Gui.InputBlockMode.Auto;
                    p_default.TextRenderer.Font = Halfling.Graphics.Text.DynamicFont.Default;
                    p_default.TextRenderer.Color = Color.White;
                    p_default.TextRenderer.BackgroundColor = Color.Zero;
                    p_default.TextRenderer.FontSize = 16;
                    p_default.TextRenderer.FontStyle = FontStyle.Regular;
                    p_default.TextRenderer.HAlignment = HAlignment.Center;
                    p_default.TextRenderer.VAlignment = VAlignment.Center;
                    p_default.TextRenderer.OversizeMode = OversizeMode.Wrap;
                    p_default.TextRenderer.XmlFormatting = false;
                }
                return p_default;
            }
            set
            {
                // Setting null makes the next read rebuild the built-in default.
                p_default = value;
            }
        }

        /// <summary>
        /// Raised when the text is changed.
        /// </summary>
        public event System.EventHandler<ValueChangedEventArgs<string>> TextChanged
        {
            // Handlers are attached to the renderer's event, not stored on the label.
            add { TextRenderer.TextChanged += value; }
            remove { TextRenderer.TextChanged -= value; }
        }
        
        /// <summary>
        /// Gets or sets <see cref="TextRenderer"/>'s <see cref="WidgetTextRenderer.Text"/> property.
        /// </summary>
        [Serialize(Optional = true)]
        public string Text
        {
            get { return TextRenderer.Text; }
            set { TextRenderer.Text = value; }
        }

        /// <summary>
        /// Gets or sets <see cref="TextRenderer"/>'s <see cref="WidgetTextRenderer.TextProvider"/> property.
        /// </summary>
        [Serialize(Optional = true)]
        public ITextProvider TextProvider
        {
            get { return TextRenderer.TextProvider; }
            set { TextRenderer.TextProvider = value; }
        }

        /// <summary>
        /// Copies settings from another label.
        /// </summary>
        public void CopySettingsFrom(Label other)
        {
            if (other == null)
            {
                throw new System.ArgumentNullException("other");
            }
            else
            {
                // DoCopySettingsFrom receives the base copy and a callback; the callback adds the
                // renderer's settings from other.
                DoCopySettingsFrom(base.CopySettingsFrom, other, () => 
                {
                    TextRenderer.CopySettingsFrom(other.TextRenderer);
                });
            }
        }
    }
}
