/*
 * Builds check-box and radio-button menu entries on top of ToggleButton, adding an icon slot on
 * the left with a backing sprite and a deferred MenuItemClicked event. Two lazily built templates,
 * DefaultCheck and DefaultRadio, start from the matching ToggleButton templates. The Style
 * constructor picks one of them and copies it into the new item. When CloseWhenClicked is set, a
 * click attaches a one-shot handler to AfterFrameInput; that handler raises MenuItemClicked and
 * then detaches itself. Menus therefore hear about the click after the frame's input step, not
 * inside the Clicked handler.
 */
using System;

namespace Halfling.Gui
{
    [Serialization.ReflectiveSerialization(Explicit = true)]
    public partial class MenuToggleItem : ToggleButton, Gui.Components.Menus.IClickableMenuItem
    {
        /// <summary>
        /// Check-style template, built from ToggleButton.DefaultCheck on first read or after being
        /// set to null. The constructor gets null so it skips copying from a template that is still
        /// under construction.
        /// </summary>
        public static MenuToggleItem DefaultCheck
        {
            get
            {
                if(p_defaultCheck == null)
                {
                    p_defaultCheck = new MenuToggleItem(null);
                    p_defaultCheck.CopySettingsFrom(ToggleButton.DefaultCheck);
                    p_defaultCheck.Height = 24;
                    p_defaultCheck.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                    p_defaultCheck.CloseWhenClicked = true;

                    p_defaultCheck.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultCheck.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultCheck.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultCheck.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

                    // All four states share the same text layout, so the label does not move when
                    // the entry is hovered, pressed or disabled.
                    p_defaultCheck.StateNormalTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_defaultCheck.StateHighlightedTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_defaultCheck.StatePressedTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_defaultCheck.StateDisabledTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_defaultCheck.StateNormalTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_defaultCheck.StateHighlightedTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_defaultCheck.StatePressedTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_defaultCheck.StateDisabledTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_defaultCheck.StateNormalTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultCheck.StateHighlightedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultCheck.StatePressedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultCheck.StateDisabledTextRenderer.Padding = new Borders(8, 0, 8, 0);

                    // The toggle mark is 20 by 20, smaller than the 24 by 24 icon slot and the
                    // item height of 24.
                    p_defaultCheck.ToggleRectController.InnerRectSize = new Geometry.Vector2D(20, 20);

                    p_defaultCheck.IconRectController.BorderPadding = new Borders(0);
                    p_defaultCheck.IconRectController.InnerRectSize = new Geometry.Vector2D(24, 24);
                    p_defaultCheck.IconRectController.InnerRectMode = Gui.Components.Rects.InnerRectMode.Left;
                    p_defaultCheck.IconRectController.ClipInnerRect = true;

                    // The icon is off in the template, while the backing sprite gets a translucent
                    // grey colour.
                    p_defaultCheck.IconSprite.SelfActive = false;
                    p_defaultCheck.IconBackingSprite.CopySpriteFrom(new Graphics.Sprite(null, new Graphics.Color(0.35f, 0.35f, 0.35f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
                }

                return p_defaultCheck;
            }
            set => p_defaultCheck = value;
        }

        /// <summary>
        /// Radio-style template. It is identical to DefaultCheck except that it starts from
        /// ToggleButton.DefaultRadio, so a change to one must be repeated in the other.
        /// </summary>
        public static MenuToggleItem DefaultRadio
        {
            get
            {
                if(p_defaultRadio == null)
                {
                    p_defaultRadio = new MenuToggleItem(null);
                    p_defaultRadio.CopySettingsFrom(ToggleButton.DefaultRadio);
                    p_defaultRadio.Height = 24;
                    p_defaultRadio.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                    p_defaultRadio.CloseWhenClicked = true;

                    p_defaultRadio.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultRadio.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultRadio.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultRadio.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

                    p_defaultRadio.StateNormalTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_defaultRadio.StateHighlightedTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_defaultRadio.StatePressedTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_defaultRadio.StateDisabledTextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    p_defaultRadio.StateNormalTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_defaultRadio.StateHighlightedTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_defaultRadio.StatePressedTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_defaultRadio.StateDisabledTextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
                    p_defaultRadio.StateNormalTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultRadio.StateHighlightedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultRadio.StatePressedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultRadio.StateDisabledTextRenderer.Padding = new Borders(8, 0, 8, 0);

                    p_defaultRadio.ToggleRectController.InnerRectSize = new Geometry.Vector2D(20, 20);

                    p_defaultRadio.IconRectController.BorderPadding = new Borders(0);
                    p_defaultRadio.IconRectController.InnerRectSize = new Geometry.Vector2D(24, 24);
                    p_defaultRadio.IconRectController.InnerRectMode = Gui.Components.Rects.InnerRectMode.Left;
                    p_defaultRadio.IconRectController.ClipInnerRect = true;

                    p_defaultRadio.IconSprite.SelfActive = false;
                    p_defaultRadio.IconBackingSprite.CopySpriteFrom(new Graphics.Sprite(null, new Graphics.Color(0.35f, 0.35f, 0.35f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
                }

                return p_defaultRadio;
            }
            set => p_defaultRadio = value;
        }

        public MenuToggleItem(MenuToggleItem copySettingsFrom)
            : base(null)
        {
            this.Clicked += this.OnClicked;

            // The icon slot is cut from the normal-state nine-slice. The desired size of the
            // remaining area is the largest among the four state text renderers.
            this.IconRectController = new Gui.Components.Rects.InnerRectProvider(this.StateNormalNineSlice);
            this.IconRectController.RemainderContentsDesiredSizeProvider = new Gui.Components.AutoSizing.DesiredSizeMultiProvider(
                Gui.Components.AutoSizing.DesiredSizeMultiOperation.Max,
                this.StateNormalTextRenderer,
                this.StateHighlightedTextRenderer,
                this.StatePressedTextRenderer,
                this.StateDisabledTextRenderer
            );

            this.IconBackingSprite = new Gui.Components.Graphics.WidgetSingleSprite(this.IconRectController);
            // The backing sprite is inserted at SelectedNineSlice's index, which puts it ahead of
            // that nine-slice in Components rather than at the end. The icon sprite is appended
            // last.
            this.Components.Insert(this.Components.IndexOf(this.SelectedNineSlice), this.IconBackingSprite);

            this.IconSprite = new Gui.Components.Graphics.WidgetSingleSprite(this.IconRectController);
            this.Components.Add(this.IconSprite);

            // With a null source the item keeps only the wiring above; the templates rely on this
            // while they are being built.
            if(copySettingsFrom != null)
                this.CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// For a style other than Check or Radio, GetDefaultFor throws NotSupportedException while
        /// the argument is evaluated, before the other constructor runs.
        /// </summary>
        public MenuToggleItem(Style style) : this(MenuToggleItem.GetDefaultFor(style))
        {
            // Do nothing
        }

        /// <summary>
        /// Throws on null. It hands ToggleButton's copy and a lambda to DoCopySettingsFrom. The
        /// lambda copies CloseWhenClicked and the settings of the icon controller and both icon
        /// sprites into this item's existing components.
        /// </summary>
        public void CopySettingsFrom(MenuToggleItem other)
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
        /// The menu notification is deferred: this attaches a handler to AfterFrameInput instead of
        /// raising the event here. With CloseWhenClicked false nothing is scheduled, and this path
        /// never raises MenuItemClicked.
        /// </summary>
        private void OnClicked(object sender, EventArgs e)
        {
            if(this.CloseWhenClicked)
            {
                this.AfterFrameInput += this.OnMenuItemClick;
            }
        }

        /// <summary>
        /// Maps a Style to its shared template; reading the template builds it on first use.
        /// </summary>
        private static MenuToggleItem GetDefaultFor(Style style)
        {
            switch(style)
            {
                case Style.Check:
                    return MenuToggleItem.DefaultCheck;
                case Style.Radio:
                    return MenuToggleItem.DefaultRadio;
                default:
                    throw new NotSupportedException($"Unknown mode '{style}'.");
            }
        }

        /// <summary>
        /// One-shot handler: it raises MenuItemClicked with this item as sender, then detaches
        /// itself. Later frames stay quiet until another click schedules it again.
        /// </summary>
        private void OnMenuItemClick(object sender, EventArgs e)
        {
            this.e_menuItemClicked?.Invoke(this, EventArgs.Empty);
            this.AfterFrameInput -= this.OnMenuItemClick;
        }

        #region IClickableMenuItem Members

        /// <summary>
        /// Explicit interface event backed by e_menuItemClicked, the field that OnMenuItemClick
        /// raises.
        /// </summary>
        event EventHandler<EventArgs> Gui.Components.Menus.IClickableMenuItem.MenuItemClicked
        {
            add => this.e_menuItemClicked += value;
            remove => this.e_menuItemClicked -= value;
        }

        #endregion
    }
}
