/*
 * Builds a menu entry that opens a nested menu. It inherits MenuCategory's menu box and focus
 * handling and adds an arrow on the right, which swaps to a grey copy when the entry is disabled.
 * The constructor routes the state visuals through focus-based toggles, so the entry stays drawn
 * as highlighted while its focus controller is focused. It also forwards MenuItemClicked
 * subscriptions to that controller. Styling comes from a lazily built Default based on
 * MenuCategory.Default, which the parameterless constructor copies into each new instance.
 */
using System;

namespace Halfling.Gui
{
    [Serialization.ReflectiveSerialization(Explicit = true)]
    public partial class MenuSubCategory : MenuCategory, Gui.Components.Menus.IClickableMenuItem
    {
        /// <summary>
        /// Shared template, built on first read or after being set to null. The constructor gets
        /// null because the parameterless one would read Default again and recurse.
        /// </summary>
        public static MenuSubCategory Default
        {
            get
            {
                if(p_default == null)
                {
                    p_default = new MenuSubCategory(null);
                    p_default.CopySettingsFrom(MenuCategory.Default);
                    p_default.Height = 24;
                    // The pressed state copies the highlighted nine-slice and text renderer, so
                    // pressing the entry looks the same as hovering over it.
                    p_default.StatePressedNineSlice.CopySettingsFrom(p_default.StateHighlightedNineSlice);
                    p_default.StatePressedTextRenderer.CopySettingsFrom(p_default.StateHighlightedTextRenderer);

                    p_default.StateNormalTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_default.StateHighlightedTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_default.StatePressedTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_default.StateDisabledTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;

                    p_default.MenuBoxRectController.SourceCorner = Corner.TopRight;
                    p_default.MenuBoxRectController.TargetCorner = Corner.TopLeft;

                    // The arrow takes a 20 by 20 square on the right of the space the icon slot
                    // leaves.
                    p_default.ArrowRectController.BorderPadding = new Borders(10, 2, 2, 2);
                    p_default.ArrowRectController.InnerRectSize = new Geometry.Vector2D(20, 20);
                    p_default.ArrowRectController.InnerRectMode = Gui.Components.Rects.InnerRectMode.Right;
                    p_default.ArrowRectController.ClipInnerRect = true;

                    p_default.ArrowNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowRight);
                    p_default.ArrowNineSlice.Flags = NineSliceFlags.Center;

                    // The disabled arrow starts as a copy of the normal arrow and differs only in
                    // its grey vertex colour.
                    p_default.ArrowDisabledNineSlice.CopySettingsFrom(p_default.ArrowNineSlice);
                    p_default.ArrowDisabledNineSlice.CenterSprite.VertexColor = Graphics.Color.Gray;

                    // The entry gains focus when the mouse enters and keeps it when the mouse
                    // leaves. A click outside removes focus, while clicks inside neither give nor
                    // remove it.
                    p_default.FocusController.EnableMouseEnterToFocus = true;
                    p_default.FocusController.EnableMouseLeaveToDefocus = false;
                    p_default.FocusController.EnableClickInsideToFocus = false;
                    p_default.FocusController.EnableClickInsideToDefocus = false;
                    p_default.FocusController.EnableClickOutsideToDefocus = true;
                    p_default.FocusController.EnableChainedWidgetChecking = true;

                    p_default.IconRectController.BorderPadding = new Borders(0);
                    p_default.IconRectController.InnerRectSize = new Geometry.Vector2D(24, 24);
                    p_default.IconRectController.InnerRectMode = Gui.Components.Rects.InnerRectMode.Left;
                    p_default.IconRectController.ClipInnerRect = true;

                    // Unlike the MenuItem template, this one explicitly switches on the backing
                    // sprite behind the icon slot.
                    p_default.IconBackingSprite.SelfActive = true;
                    p_default.IconBackingSprite.CopySpriteFrom(new Graphics.Sprite(null, new Graphics.Color(0.35f, 0.35f, 0.35f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
                }

                return p_default;
            }
            set => p_default = value;
        }

        public MenuSubCategory(MenuSubCategory copySettingsFrom)
            : base(null)
        {
            this.FocusController.ToggleTrigger = null;

            // The arrow rect is cut from what the icon controller leaves over, so the icon sits on
            // the left and the arrow on the right of the remaining space. For sizing, the arrow
            // controller asks the icon controller for the desired size of the rest.
            this.ArrowRectController = new Gui.Components.Rects.InnerRectProvider(this.IconRectController.RemainderRectProvider);
            this.ArrowRectController.RemainderContentsDesiredSizeProvider = this.IconRectController;

            // Both arrows share one rect; the input-state toggles below decide which one is shown.
            this.ArrowNineSlice = new Gui.Components.Graphics.WidgetNineSlice(this.ArrowRectController);
            this.Components.Add(this.ArrowNineSlice);

            this.ArrowDisabledNineSlice = new Gui.Components.Graphics.WidgetNineSlice(this.ArrowRectController);
            this.Components.Add(this.ArrowDisabledNineSlice);

            // Auto-size adds the largest state nine-slice to the arrow controller, whose desired
            // size in turn includes the icon controller's.
            this.AutoSize.DesiredSizeProvider = new Gui.Components.AutoSizing.DesiredSizeMultiProvider(
                Gui.Components.AutoSizing.DesiredSizeMultiOperation.Add,
                new Gui.Components.AutoSizing.DesiredSizeMultiProvider(
                    Gui.Components.AutoSizing.DesiredSizeMultiOperation.Max,
                    this.StateNormalNineSlice,
                    this.StateHighlightedNineSlice,
                    this.StatePressedNineSlice,
                    this.StateDisabledNineSlice
                ),
                this.ArrowRectController
            );

            // Each state toggle wraps the toggle that is already there. The normal and pressed
            // visuals also need the focus controller to be unfocused. The highlighted visuals show
            // when either the old condition holds or the controller is focused. For example, after
            // the mouse enters and then leaves, focus stays, so the highlighted visuals remain on
            // and the normal ones are off.
            this.ComponentToggles[this.StateNormalNineSlice] = new Gui.Components.Toggles.AndToggle(
                this.ComponentToggles[this.StateNormalNineSlice],
                new Gui.Components.Toggles.FocusStateToggle(this.FocusController, false)
            );

            this.ComponentToggles[this.StateNormalTextRenderer] = new Gui.Components.Toggles.AndToggle(
                this.ComponentToggles[this.StateNormalTextRenderer],
                new Gui.Components.Toggles.FocusStateToggle(this.FocusController, false)
            );

            this.ComponentToggles[this.StateHighlightedNineSlice] = new Gui.Components.Toggles.OrToggle(
                this.ComponentToggles[this.StateHighlightedNineSlice],
                new Gui.Components.Toggles.FocusStateToggle(this.FocusController, true)
            );

            this.ComponentToggles[this.StateHighlightedTextRenderer] = new Gui.Components.Toggles.OrToggle(
                this.ComponentToggles[this.StateHighlightedTextRenderer],
                new Gui.Components.Toggles.FocusStateToggle(this.FocusController, true)
            );

            this.ComponentToggles[this.StatePressedNineSlice] = new Gui.Components.Toggles.AndToggle(
                this.ComponentToggles[this.StatePressedNineSlice],
                new Gui.Components.Toggles.FocusStateToggle(this.FocusController, false)
            );

            this.ComponentToggles[this.StatePressedTextRenderer] = new Gui.Components.Toggles.AndToggle(
                this.ComponentToggles[this.StatePressedTextRenderer],
                new Gui.Components.Toggles.FocusStateToggle(this.FocusController, false)
            );

            // The two masks are bitwise complements, so the input state picks between the normal
            // arrow and the grey disabled arrow.
            this.ComponentToggles[this.ArrowNineSlice] = new Gui.Components.Toggles.InputStateToggle(this.InputStateController, ~(Gui.Components.Input.InputState.Disabled | Gui.Components.Input.InputState.InactiveDisabled));
            this.ComponentToggles[this.ArrowDisabledNineSlice] = new Gui.Components.Toggles.InputStateToggle(this.InputStateController, Gui.Components.Input.InputState.Disabled | Gui.Components.Input.InputState.InactiveDisabled);

            if(copySettingsFrom != null)
                this.CopySettingsFrom(copySettingsFrom);
        }

        public MenuSubCategory() : this(MenuSubCategory.Default)
        {
            // Do nothing
        }

        /// <summary>
        /// Throws on null. It passes MenuCategory's copy to DoCopySettingsFrom together with a
        /// lambda that copies the arrow controller and both arrow nine-slices.
        /// </summary>
        public void CopySettingsFrom(MenuSubCategory other)
        {
            if(other == null)
                throw new ArgumentNullException(nameof(other));

            this.DoCopySettingsFrom(
                base.CopySettingsFrom,
                other,
                () =>
                {
                    this.ArrowRectController.CopySettingsFrom(other.ArrowRectController);
                    this.ArrowNineSlice.CopySettingsFrom(other.ArrowNineSlice);
                    this.ArrowDisabledNineSlice.CopySettingsFrom(other.ArrowDisabledNineSlice);
                }
            );
        }

        #region IClickableMenuItem Members

        /// <summary>
        /// This class keeps no handler field of its own: subscriptions go straight to the focus
        /// controller's MenuItemClicked, so that controller is the one that raises the event.
        /// </summary>
        event EventHandler<EventArgs> Gui.Components.Menus.IClickableMenuItem.MenuItemClicked
        {
            add => this.FocusController.MenuItemClicked += value;
            remove => this.FocusController.MenuItemClicked -= value;
        }

        #endregion
    }
}
