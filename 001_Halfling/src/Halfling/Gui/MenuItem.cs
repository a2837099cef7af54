/*
 * Builds a menu entry button with an optional icon slot on its left and text in the rest of the
 * button, and turns a click into the menu-level MenuItemClicked event when CloseWhenClicked is
 * set. The constructor puts an inner-rect provider over the normal-state nine-slice, so the icon
 * and its backing sprite get a fixed slot and all four state text renderers draw into the
 * remainder. Styling comes from a lazily built shared Default instance. The parameterless
 * constructor copies it into each new item through CopySettingsFrom, which applies this class's
 * settings on top of the Button settings.
 */
using System;

namespace Halfling.Gui
{
    [Serialization.ReflectiveSerialization(Explicit = true)]
    public partial class MenuItem : Button, Gui.Components.Menus.IClickableMenuItem
    {
        /// <summary>
        /// Shared template that the parameterless constructor copies from. It is built on first
        /// read, and again whenever it has been set to null. It starts from Button.Default and then
        /// overrides height, auto-width, text layout and the icon slot.
        /// </summary>
        public static MenuItem Default
        {
            get
            {
                if(p_default == null)
                {
                    // Passing null makes the constructor skip its copy. The parameterless
                    // constructor would read Default again here, and with p_default still null
                    // that would recurse without end.
                    p_default = new MenuItem(null);
                    p_default.CopySettingsFrom(Button.Default);
                    p_default.Height = 24;
                    p_default.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                    p_default.CloseWhenClicked = true;

                    p_default.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                    p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                    p_default.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                    p_default.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

                    // All four state text renderers get the same alignment, overflow mode and
                    // padding, so the label does not shift when the button changes state.
                    p_default.StateNormalTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_default.StateHighlightedTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_default.StatePressedTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_default.StateDisabledTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_default.StateNormalTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_default.StateHighlightedTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_default.StatePressedTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_default.StateDisabledTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_default.StateNormalTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_default.StateHighlightedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_default.StatePressedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_default.StateDisabledTextRenderer.Padding = new Borders(8, 0, 8, 0);

                    p_default.IconRectController.BorderPadding = new Borders(0);
                    // The icon slot is a 24 by 24 square on the left, which matches the item
                    // Height of 24 set above.
                    p_default.IconRectController.InnerRectSize = new Geometry.Vector2D(24, 24);
                    p_default.IconRectController.InnerRectMode = Gui.Components.Rects.InnerRectMode.Left;
                    p_default.IconRectController.ClipInnerRect = true;

                    // The icon sprite is switched off in the template, so an item must turn it
                    // back on to show an icon.
                    p_default.IconSprite.SelfActive = false;
                    p_default.IconBackingSprite.CopySpriteFrom(new Graphics.Sprite(null, new Graphics.Color(0.35f, 0.35f, 0.35f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
                }

                return p_default;
            }
            // Assigning null makes the next read build a fresh template.
            set => p_default = value;
        }

        public MenuItem(MenuItem copySettingsFrom)
            : base(null)
        {
            // The icon slot is cut out of the normal-state nine-slice's rectangle. The desired
            // size of the remaining area is the largest among the four state text renderers.
            this.IconRectController = new Gui.Components.Rects.InnerRectProvider(this.StateNormalNineSlice);
            this.IconRectController.RemainderContentsDesiredSizeProvider = new Gui.Components.AutoSizing.DesiredSizeMultiProvider(
                Gui.Components.AutoSizing.DesiredSizeMultiOperation.Max,
                this.StateNormalTextRenderer,
                this.StateHighlightedTextRenderer,
                this.StatePressedTextRenderer,
                this.StateDisabledTextRenderer
            );

            // Both sprites share the icon slot rect. The backing sprite is added first, so it
            // comes before the icon sprite in Components.
            this.IconBackingSprite = new Gui.Components.Graphics.WidgetSingleSprite(this.IconRectController);
            this.Components.Add(this.IconBackingSprite);

            this.IconSprite = new Gui.Components.Graphics.WidgetSingleSprite(this.IconRectController);
            this.Components.Add(this.IconSprite);

            this.Clicked += this.OnClicked;

            // All four text renderers draw into the area left beside the icon slot, so text and
            // icon do not overlap.
            this.StateNormalTextRenderer.RectProvider = this.IconRectController.RemainderRectProvider;
            this.StateHighlightedTextRenderer.RectProvider = this.IconRectController.RemainderRectProvider;
            this.StatePressedTextRenderer.RectProvider = this.IconRectController.RemainderRectProvider;
            this.StateDisabledTextRenderer.RectProvider = this.IconRectController.RemainderRectProvider;

            // Auto-size combines two parts with the Add operation. One is the largest of the four
            // state nine-slices. The other is the icon controller, whose desired size already
            // includes the text through its remainder provider.
            this.AutoSize.DesiredSizeProvider = new Gui.Components.AutoSizing.DesiredSizeMultiProvider(
                Gui.Components.AutoSizing.DesiredSizeMultiOperation.Add,
                new Gui.Components.AutoSizing.DesiredSizeMultiProvider(
                    Gui.Components.AutoSizing.DesiredSizeMultiOperation.Max,
                    this.StateNormalNineSlice,
                    this.StateHighlightedNineSlice,
                    this.StatePressedNineSlice,
                    this.StateDisabledNineSlice
                ),
                this.IconRectController
            );

            // With a null source the item keeps only the wiring above; this is how Default gets
            // built without recursion.
            if(copySettingsFrom != null)
                this.CopySettingsFrom(copySettingsFrom);
        }

        public MenuItem() : this(MenuItem.Default)
        {
            // Do nothing
        }

        /// <summary>
        /// Throws on null. It hands the inherited Button copy and a lambda to DoCopySettingsFrom.
        /// The lambda copies CloseWhenClicked and the settings of the icon controller and both
        /// sprites into this item's existing components.
        /// </summary>
        public void CopySettingsFrom(MenuItem other)
        {
            if(other == null)
                throw new ArgumentNullException(nameof(other));

            this.DoCopySettingsFrom(
                base.CopySettingsFrom,
                other,
                () =>
                {
                    this.CloseWhenClicked = other.CloseWhenClicked;

                    this.IconRectController.CopySettingsFrom(other.IconRectController);
                    this.IconSprite.CopySettingsFrom(other.IconSprite);
                    this.IconBackingSprite.CopySettingsFrom(other.IconBackingSprite);
                }
            );
        }

        /// <summary>
        /// Clicked still fires for every click. MenuItemClicked, which menus reach through
        /// IClickableMenuItem, is raised only when CloseWhenClicked is true, and it is raised right
        /// away inside the click handler.
        /// </summary>
        private void OnClicked(object sender, EventArgs e)
        {
            if(this.CloseWhenClicked)
                this.e_menuItemClicked?.Invoke(this, EventArgs.Empty);
        }

        #region IClickableMenuItem Members

        /// <summary>
        /// This is an explicit interface event, so subscribers must go through IClickableMenuItem.
        /// Its handlers live in e_menuItemClicked, the field that OnClicked raises.
        /// </summary>
        event EventHandler<EventArgs> Gui.Components.Menus.IClickableMenuItem.MenuItemClicked
        {
            add => this.e_menuItemClicked += value;
            remove => this.e_menuItemClicked -= value;
        }

        #endregion
    }
}
