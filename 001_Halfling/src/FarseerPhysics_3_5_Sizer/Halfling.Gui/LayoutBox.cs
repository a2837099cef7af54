/*
 * Builds a static widget that lays out two child collections, a docked set and a regular set, and
 * sizes itself from both. The non-generic LayoutBox fixes both child types to Widget and keeps a
 * lazily created Default whose settings are copied into boxes built without an argument. The
 * generic constructor creates the docked children, builds the layout children on top of them,
 * wires the desired-size provider, and only then copies settings, so the copy has components to
 * write into.
 */
namespace Halfling.Gui
{
    using Components.Children;
    using Components.AutoSizing;
    using Serialization;
    using System;

    [ReflectiveSerialization(Explicit = true)]
    public class LayoutBox : LayoutBox<Widget, Widget>
    {
        #region static fields

        private static LayoutBox p_default;

        #endregion

        #region static properties

        public static new LayoutBox Default
        {
            get
            {
                if (p_default == null)
                {
                    // Built with null so creating the default never reads Default recursively; its
                    // settings come from StaticWidget.Default instead.
                    p_default = new LayoutBox(null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    p_default.DockedChildren.CullChildren = true;
                    p_default.DockedChildren.ClipChildren = true;
                    p_default.Children.CullChildren = true;
                    p_default.Children.ClipChildren = true;
                }

                return p_default;
            }

            set { p_default = value; }
        }

        #endregion

        #region constructors

        public LayoutBox(LayoutBox copySettingsFrom)
            : base(copySettingsFrom)
        {
        }

        public LayoutBox() : base(Default)
        {
        }

        #endregion
    }

    [ReflectiveSerialization(Explicit = true)]
    public partial class LayoutBox<TChild, TDockedChild> : StaticWidget
        where TChild : Widget
        where TDockedChild : Widget
    {
        #region constructors

        public LayoutBox(LayoutBox<TChild, TDockedChild> copySettingsFrom) : base(null)
        {
            // The docked children wrap the nine-slice and the layout children wrap the docked
            // ones, so this order has to be kept.
            DockedChildren = new WidgetDockedChildren<TDockedChild>(NineSlice);
            Components.Add(DockedChildren);

            Children = new WidgetLayoutChildren<TChild>(DockedChildren);
            Components.Add(Children);

            // Desired size is found by adding together what the nine-slice, the docked children
            // and the layout children report.
            AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add, NineSlice,
                DockedChildren, Children);

            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// The cast selects the generic constructor rather than this one, so it runs with no source
        /// before the copy below.
        /// </summary>
        public LayoutBox(LayoutBox copySettingsFrom) : this((LayoutBox<TChild, TDockedChild>) null)
        {
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        public LayoutBox() : this(LayoutBox.Default)
        {
        }

        #endregion

        #region methods

        public void CopySettingsFrom<T, S>(LayoutBox<T, S> other)
            where T : Widget
            where S : Widget
        {
            // The callback handed to DoCopySettingsFrom copies the settings of both child
            // collections alongside the base widget settings.
            if (other == null) throw new ArgumentNullException("other");

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                DockedChildren.CopySettingsFrom(other.DockedChildren);
                Children.CopySettingsFrom(other.Children);
            });
        }

        public void AddChild(TChild child)
        {
            Children.Add(child);
        }

        #endregion
    }
}
