/*
 * Sets up the default drop-down list: a button with an arrow area on its right and a ListBox
 * placed next to it. The lazily built Default starts from Button.Default and then sets the arrow
 * sprites for the shown, hidden and disabled states, focus rules for clicks, the list's placement
 * and size, and how selection drives the text and visibility. Constructors called without an
 * argument copy their settings from this Default.
 */
namespace Halfling.Gui
{
    using Components.Children;
    using Components.Rects;
    using Geometry;
    using Serialization;

    [ReflectiveSerialization(Explicit = true)]
    public class DropList : DropList<SelectableButton>
    {
        #region static fields

        private static DropList p_default;

        #endregion

        #region static properties

        public new static DropList Default
        {
            get
            {
                if (p_default == null)
                {
                    // Built with null so no copy from Default happens while Default is still being
                    // created.
                    p_default = new DropList(null);
                    p_default.CopySettingsFrom(Button.Default);
                    p_default.Height = 32;
                    // A 24 by 24 arrow rectangle on the right with padding 2 on each side takes 2
                    // + 24 + 2 = 28 of the 32 height.
                    p_default.ArrowRectController.BorderPadding = new Borders(2);
                    p_default.ArrowRectController.InnerRectSize = new Vector2D(24, 24);
                    p_default.ArrowRectController.InnerRectMode = InnerRectMode.Right;
                    p_default.ArrowRectController.ClipInnerRect = true;

                    p_default.ListShownNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowUp);
                    p_default.ListShownNineSlice.Flags = NineSliceFlags.Center;

                    p_default.ListHiddenNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowDown);
                    p_default.ListHiddenNineSlice.Flags = NineSliceFlags.Center;

                    // Must follow the hidden-list setup so the disabled look copies the down
                    // arrow, then tints it gray.
                    p_default.ListHiddenDisabledNineSlice.CopySettingsFrom(p_default.ListHiddenNineSlice);
                    p_default.ListHiddenDisabledNineSlice.CenterSprite.VertexColor = Graphics.Color.Gray;

                    // Clicking inside the widget neither gives nor removes focus, while clicking
                    // outside removes it.
                    p_default.FocusController.EnableClickInsideToFocus = false;
                    p_default.FocusController.EnableClickOutsideToDefocus = true;
                    p_default.FocusController.EnableClickInsideToDefocus = false;
                    p_default.FocusController.EnableChainedWidgetChecking = true;

                    p_default.ListBoxRectController.RestrictAutoSizeBounds = true;
                    // BottomLeft and TopLeft set where the list attaches; it matches the button's
                    // width but not its height, and asks for 150 of vertical space.
                    p_default.ListBoxRectController.SourceCorner = Corner.BottomLeft;
                    p_default.ListBoxRectController.TargetCorner = Corner.TopLeft;
                    p_default.ListBoxRectController.PreferredVerticalSpace = 150;
                    p_default.ListBoxRectController.MatchWidth = true;
                    p_default.ListBoxRectController.MatchHeight = false;

                    // Copying ListBox.Default gives the list its single-select behaviour; it then
                    // sizes its height automatically and starts inactive.
                    p_default.ListBox.CopySettingsFrom(Gui.ListBox.Default);
                    p_default.ListBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                    p_default.ListBox.SelfActive = false;

                    p_default.MatchTextToSelection = true;
                    p_default.HideListWhenSelected = true;
                    p_default.AutoCenterOnSelected = true;
                }

                return p_default;
            }

            set { p_default = value; }
        }

        #endregion

        #region constructors

        public DropList(DropList copySettingsFrom)
            : base(copySettingsFrom)
        {
        }

        public DropList() : base(Default)
        {
        }

        #endregion
    }
}
