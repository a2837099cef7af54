using System;
using Halfling.Gui.Components.Graphics;
using Halfling.Serialization;
using JetBrains.Annotations;

namespace Halfling.Gui
{
    /// <summary>
    ///   This class provides a static widget nine-slice sprite.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class StaticWidget : Widget
    {
        /// <summary>
        ///   The default instance used to populate new instances of <see cref="StaticWidget"/>.
        /// </summary>
        public new static StaticWidget Default
        {
            get
            {
                if (p_default is null)
                {
                    p_default = new StaticWidget(null);
                    p_default.CopySettingsFrom(Widget.Default);

                    p_default.NineSlice.CopyBordersFrom(new Graphics.Sprite(null, new Graphics.Color(0.6f, 0.6f, 0.6f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
                    p_default.NineSlice.CenterSprite.CopyFrom(new Graphics.Sprite(null, new Graphics.Color(0.4f, 0.4f, 0.4f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
                    p_default.NineSlice.Borders = new Borders(1, 1, 1, 1);
                    p_default.NineSlice.Bleed = new Borders(0, 0, 0, 0);
                    p_default.NineSlice.Flags = NineSliceFlags.All;
                    p_default.InputBlockMode = InputBlockMode.Always;
                }
                return p_default;
            }
            set => p_default = value;
        }

        /// <summary>
        ///   Constructs a new instance of <see cref="StaticWidget" />.
        /// </summary>
        /// <param name="copySettingsFrom">The instance to copy settings from or null.</param>
        public StaticWidget([CanBeNull] StaticWidget copySettingsFrom)
            : base(null)
        {
            // Components
            NineSlice = new WidgetNineSlice(this);
            Components.Add(NineSlice);

            // Copy settings
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <inheritdoc cref="StaticWidget(StaticWidget)"/>
        public StaticWidget()
            : this(Default) { }

        /// <summary>
        ///   Copies settings from <paramref name="other"/> into this instance.
        /// </summary>
        /// <param name="other">The instance to copy settings from.</param>
        public void CopySettingsFrom([NotNull] StaticWidget other)
        {
            if (other is null)
                throw new ArgumentNullException(nameof(other));

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                NineSlice.CopySettingsFrom(other.NineSlice);
            });
        }
    }
}
