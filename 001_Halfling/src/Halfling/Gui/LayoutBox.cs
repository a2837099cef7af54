using System;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Graphics;
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// Provides a self-contained widget that can hold widget children,
    /// and can provide a 9-slice background for widgets to be docked
    /// to the sides.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class LayoutBox<TChild, TDockedChild> : StaticWidget
        where TChild : Widget
        where TDockedChild : Widget
    {
        /// <summary>
        /// Constructs a copy of another layout box.
        /// </summary>
        /// <param name="copySettingsFrom">The layout box to inherit settings from.</param>
        public LayoutBox(LayoutBox<TChild, TDockedChild> copySettingsFrom) : base(null)
        {
            DockedChildren = new WidgetDockedChildren<TDockedChild>(NineSlice);
            Components.Add(DockedChildren);

            Children = new WidgetLayoutChildren<TChild>(DockedChildren);
            Components.Add(Children);

            AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add, NineSlice, DockedChildren, Children);

            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Constructs a copy of another layout box, copying all settings
        /// from the default layout box to ensure type safety.
        /// </summary>
        /// <param name="copySettingsFrom">The layout box to inherit settings from.</param>
        public LayoutBox(LayoutBox copySettingsFrom) : this(default(LayoutBox<TChild, TDockedChild>))
        {
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Constructs a new LayoutBox, copying settings from
        /// the default static LayoutBox.
        /// </summary>
        public LayoutBox() : this(LayoutBox.Default)
        {
        }

        /// <summary>
        /// Copies settings from another layout box.
        /// </summary>
        public void CopySettingsFrom<T, S>(LayoutBox<T, S> other)
            where T : Widget
            where S : Widget
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                DockedChildren.CopySettingsFrom(other.DockedChildren);
                Children.CopySettingsFrom(other.Children);
            });
        }

        /// <summary>
        /// Adds a child to this LayoutBox.
        /// </summary>
        /// <param name="child">The child to add.</param>
        public void AddChild(TChild child)
        {
            Children.Add(child);
        }
    }
}
