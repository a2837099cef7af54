/*
 * Gives the generic tree item a concrete form whose children are themselves TreeItems, and
 * supplies the shared Default that new instances copy from. The parameterless constructor copies
 * Default. Default itself is built through the constructor that takes null, so the base skips
 * copying settings and building Default never recurses into itself.
 */
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Text;
using System;

namespace Halfling.Gui
{
    public partial class TreeItem : TreeItem<TreeItem>
    {
        public static new TreeItem Default
        {
            get
            {
                // Built lazily on the first read. Assigning null through the setter makes the next
                // read build a fresh one.
                if (p_default == null) {
                    p_default = new TreeItem(null);

                    // Copy in the base layout box defaults
                    p_default.CopySettingsFrom<Widget, Widget>(LayoutBox.Default);
                    p_default.NineSlice.Flags = NineSliceFlags.None;
                    p_default.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                    p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                    // Child TreeItems made with the parameterless constructor copy this same
                    // Default, so this padding of 14 repeats at every nesting level.
                    p_default.Children.BorderPadding = new Borders(14, 0, 0, 0);

                    p_default.ItemBox.CopySettingsFrom<Widget, Widget>(LayoutBox.Default);
                    p_default.ItemBox.Height = 28;
                    p_default.ItemBox.DockMode = Halfling.Gui.DockMode.Top;
                    p_default.ItemBox.NineSlice.Flags = NineSliceFlags.None;

                    // Set the defaults for the default check button
                    p_default.ShowToggle.CopySettingsFrom(ToggleButton.DefaultCheck);
                    p_default.ShowToggle.DockMode = Halfling.Gui.DockMode.Left;
                    p_default.ShowToggle.Width = 28;
                    // The toggle starts with input off. The generic TreeItem turns it on when a
                    // child is added and off when the last child is removed, unless
                    // ManualShowToggle is set.
                    p_default.ShowToggle.SelfInputActive = false;
                    // The expanded state shows a down arrow and the collapsed state a right arrow.
                    // Both disabled states show no centre sprite.
                    p_default.ShowToggle.SelectedNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowDown);
                    p_default.ShowToggle.SelectedDisabledNineSlice.CenterSprite.CopyFrom(null);
                    p_default.ShowToggle.DeselectedNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowRight);
                    p_default.ShowToggle.DeselectedDisabledNineSlice.CenterSprite.CopyFrom(null);

                    // Copy in the base list item defaults
                    p_default.Item.CopySettingsFrom(ListItem.Default);
                    p_default.Item.PercentileRect = new Geometry.Rect(0, 0, 100, 100);
                }

                return p_default;
            }
            set { p_default = value; }
        }

        public TreeItem(TreeItem copySettingsFrom)
            : base(copySettingsFrom)
        { }

        public TreeItem()
            : this(Default)
        { }

    }
}
