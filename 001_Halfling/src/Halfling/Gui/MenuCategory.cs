using System;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Droppers;
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Menus;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Quick.Components;
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// Provides a category within a menu. A category can hold quick menu items,
    /// or sub category menu items. When selected, it pops out a drop down box
    /// of its children, and will empty that list when deselected.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class MenuCategory : Button
    {
        /// <summary>
        /// Gets a default menu category created once and cached.
        /// </summary>
        public static new MenuCategory Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new MenuCategory(null);
                    p_default.CopySettingsFrom(Button.Default);
                    p_default.AutoSize.AutoWidthMode = AutoSizeMode.Enable;

                    p_default.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                    p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                    p_default.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                    p_default.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

                    p_default.StateNormalTextRenderer.OversizeMode = OversizeMode.None;
                    p_default.StateHighlightedTextRenderer.OversizeMode = OversizeMode.None;
                    p_default.StatePressedTextRenderer.OversizeMode = OversizeMode.None;
                    p_default.StateDisabledTextRenderer.OversizeMode = OversizeMode.None;

                    p_default.StateNormalTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_default.StateHighlightedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_default.StatePressedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_default.StateDisabledTextRenderer.Padding = new Borders(8, 0, 8, 0);

                    p_default.FocusController.EnableClickInsideToFocus = false;
                    p_default.FocusController.EnableClickOutsideToDefocus = true;
                    p_default.FocusController.EnableClickInsideToDefocus = false;
                    p_default.FocusController.EnableChainedWidgetChecking = true;

                    p_default.MenuBoxRectController.RestrictAutoSizeBounds = true;
                    p_default.MenuBoxRectController.SourceCorner = Corner.BottomLeft;
                    p_default.MenuBoxRectController.TargetCorner = Corner.TopLeft;
                    p_default.MenuBoxRectController.PreferredHorizontalSpace = float.MaxValue;
                    p_default.MenuBoxRectController.PreferredVerticalSpace = float.MaxValue;
                    p_default.MenuBoxRectController.MatchWidth = false;
                    p_default.MenuBoxRectController.MatchHeight = false;

                    p_default.MenuBox.CopySettingsFrom(ScrollBox.Default);
                    p_default.MenuBox.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                    p_default.MenuBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                    p_default.MenuBox.SelfActive = false;

                    p_default.MenuBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                    p_default.MenuBox.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
                    p_default.MenuBox.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
                    p_default.MenuBox.HorizontalScrollBar.SelfActive = false;
                    p_default.MenuBox.VerticalScrollBar.SelfActive = false;

                    p_default.IconRectController.BorderPadding = new Borders(0);
                    p_default.IconRectController.InnerRectSize = new Vector2D(0, 0);
                    p_default.IconSprite.SelfActive = false;
                    p_default.IconBackingSprite.SelfActive = false;
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        /// <summary>
        /// Constructs a copy of another menu category.
        /// </summary>
        /// <param name="copySettingsFrom">The menu category to copy from.</param>
        public MenuCategory(MenuCategory copySettingsFrom) : base(null)
        {
            IconRectController = new InnerRectProvider(StateNormalNineSlice);
            IconRectController.RemainderContentsDesiredSizeProvider = new DesiredSizeMultiProvider(
                DesiredSizeMultiOperation.Max, StateNormalTextRenderer, StateHighlightedTextRenderer, StatePressedTextRenderer, StateDisabledTextRenderer);

            IconBackingSprite = new WidgetSingleSprite(IconRectController);
            Components.Add(IconBackingSprite);
            IconSprite = new WidgetSingleSprite(IconRectController);
            Components.Add(IconSprite);

            StateNormalTextRenderer.RectProvider = IconRectController.RemainderRectProvider;
            StateHighlightedTextRenderer.RectProvider = IconRectController.RemainderRectProvider;
            StatePressedTextRenderer.RectProvider = IconRectController.RemainderRectProvider;
            StateDisabledTextRenderer.RectProvider = IconRectController.RemainderRectProvider;

            AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add,
                new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max,
                    StateNormalNineSlice, StateHighlightedNineSlice, StatePressedNineSlice, StateDisabledNineSlice),
                IconRectController);

            MenuBox = new ScrollBox(default(ScrollBox));
            MenuBoxRectController = new WidgetRelativeRectController(this);
            MenuBox.Components.Add(MenuBoxRectController);

            FocusedWidgetManager = new FocusedWidgetManager();
            FocusController = new WidgetMenuFocusController(FocusedWidgetManager, MenuBox.Children);
            FocusController.ToggleTrigger = this;
            Components.Add(FocusController);

            FocusStateAudio = new WidgetFocusStateAudio(FocusController);
            Components.Add(FocusStateAudio);

            DropTargetController = new WidgetDropTargetController(FocusController);
            DropTargetController.DropTarget = MenuBox;
            Components.Add(DropTargetController);

            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Constructs a new menu category.
        /// </summary>
        public MenuCategory() : this(Default)
        {
        }

        /// <summary>
        /// Copies settings from another menu category.
        /// </summary>
        /// <param name="other">The menu category to copy settings from.</param>
        public void CopySettingsFrom(MenuCategory other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                IconRectController.CopySettingsFrom(other.IconRectController);
                IconSprite.CopySettingsFrom(other.IconSprite);
                IconBackingSprite.CopySettingsFrom(other.IconBackingSprite);
                FocusController.CopySettingsFrom(other.FocusController);
                FocusStateAudio.CopySettingsFrom(other.FocusStateAudio);
                DropTargetController.CopySettingsFrom(other.DropTargetController);
                MenuBox.CopySettingsFrom(other.MenuBox);
                MenuBoxRectController.CopySettingsFrom(other.MenuBoxRectController);
            });
        }

        /// <summary>
        /// Adds a menu item.
        /// </summary>
        /// <param name="name">The item name.</param>
        /// <param name="icon">The item icon, or null for none.</param>
        /// <param name="onClicked">The click handler, or null for none.</param>
        public MenuItem AddItem(string name, ISprite icon = null, EventHandler<EventArgs> onClicked = null)
        {
            var item = new MenuItem();
            item.Text = name;

            if (icon != null)
            {
                item.IconSprite.SelfActive = true;
                item.IconSprite.CopySpriteFrom(icon);
            }

            if (onClicked != null)
            {
                item.Clicked += onClicked;
            }

            MenuBox.AddChild(item);

            return item;
        }

        /// <summary>
        /// Adds a menu item.
        /// </summary>
        /// <param name="name">The item name text provider.</param>
        /// <param name="icon">The item icon, or null for none.</param>
        /// <param name="onClicked">The click handler, or null for none.</param>
        public MenuItem AddItem(ITextProvider name, ISprite icon = null, EventHandler<EventArgs> onClicked = null)
        {
            var item = new MenuItem();
            item.TextProvider = name;

            if (icon != null)
            {
                item.IconSprite.SelfActive = true;
                item.IconSprite.CopySpriteFrom(icon);
            }

            if (onClicked != null)
            {
                item.Clicked += onClicked;
            }

            MenuBox.AddChild(item);

            return item;
        }

        /// <summary>
        /// Adds a menu item that toggles states.
        /// </summary>
        /// <param name="style">The toggle style.</param>
        /// <param name="name">The item name.</param>
        /// <param name="selected">The initial toggled state.</param>
        /// <param name="icon">The item icon, or null for none.</param>
        /// <param name="onSelectedChanged">The on-selected/de-selected handler, or null for none.</param>
        public MenuToggleItem AddToggleItem(ToggleButton.Style style, string name, bool selected = false, ISprite icon = null, EventHandler<EventArgs> onSelectedChanged = null)
        {
            var item = new MenuToggleItem(style);
            item.Text = name;
            item.IsSelected = selected;

            if (icon != null)
            {
                item.IconSprite.SelfActive = true;
                item.IconSprite.CopySpriteFrom(icon);
            }

            if (onSelectedChanged != null)
            {
                item.SelectionController.Selected += onSelectedChanged;
                item.SelectionController.Deselected += onSelectedChanged;
            }

            MenuBox.AddChild(item);

            return item;
        }

        /// <summary>
        /// Adds a menu item that toggles states.
        /// </summary>
        /// <param name="style">The toggle style.</param>
        /// <param name="name">The item name.</param>
        /// <param name="selected">The initial toggled state.</param>
        /// <param name="icon">The item icon, or null for none.</param>
        /// <param name="onSelectedChanged">The on-selected/de-selected handler, or null for none.</param>
        public MenuToggleItem AddToggleItem(ToggleButton.Style style, ITextProvider name, bool selected = false, ISprite icon = null, EventHandler<EventArgs> onSelectedChanged = null)
        {
            var item = new MenuToggleItem(style);
            item.TextProvider = name;
            item.IsSelected = selected;

            if (icon != null)
            {
                item.IconSprite.SelfActive = true;
                item.IconSprite.CopySpriteFrom(icon);
            }

            if (onSelectedChanged != null)
            {
                item.SelectionController.Selected += onSelectedChanged;
                item.SelectionController.Deselected += onSelectedChanged;
            }

            MenuBox.AddChild(item);

            return item;
        }

        /// <summary>
        /// Adds a menu sub category.
        /// </summary>
        /// <param name="name">The sub category name.</param>
        /// <param name="icon">The sub category icon, or null for none.</param>
        public MenuSubCategory AddSubCategory(string name, ISprite icon = null)
        {
            var subCategory = new MenuSubCategory();
            subCategory.Text = name;

            if (icon != null)
            {
                subCategory.IconSprite.SelfActive = true;
                subCategory.IconSprite.CopySpriteFrom(icon);
            }

            MenuBox.AddChild(subCategory);

            return subCategory;
        }

        /// <summary>
        /// Adds a menu sub category.
        /// </summary>
        /// <param name="name">The sub category name text provider.</param>
        /// <param name="icon">The sub category icon, or null for none.</param>
        public MenuSubCategory AddSubCategory(ITextProvider name, ISprite icon = null)
        {
            var subCategory = new MenuSubCategory();
            subCategory.TextProvider = name;

            if (icon != null)
            {
                subCategory.IconSprite.SelfActive = true;
                subCategory.IconSprite.CopySpriteFrom(icon);
            }

            MenuBox.AddChild(subCategory);

            return subCategory;
        }

        /// <summary>
        /// Adds a quick menu sub category. This allows you to use a quick GUI call back to add
        /// items to the sub category.
        /// </summary>
        /// <param name="name">The sub category name.</param>
        /// <param name="onQuickGui">The quick GUI callback triggered after the sub category is
        /// selected to populate the sub category with items.</param>
        /// <param name="icon">The sub category icon, or null for none.</param>
        public void AddQuickSubCategory(string name, QuickGuiCallback onQuickGui, ISprite icon = null)
        {
            var subCategory = AddSubCategory(name, icon);
            var manager = new QuickWidgetManager(onQuickGui, subCategory.MenuBox);
            subCategory.Components.Add(manager);
        }

        /// <summary>
        /// Adds a quick menu sub category. This allows you to use a quick GUI call back to add
        /// items to the sub category.
        /// </summary>
        /// <param name="name">The sub category name text provider.</param>
        /// <param name="onQuickGui">The quick GUI callback triggered after the sub category is
        /// selected to populate the sub category with items.</param>
        /// <param name="icon">The sub category icon, or null for none.</param>
        public void AddQuickSubCategory(ITextProvider name, QuickGuiCallback onQuickGui, ISprite icon = null)
        {
            var subCategory = AddSubCategory(name, icon);
            var manager = new QuickWidgetManager(onQuickGui, subCategory.MenuBox);
            subCategory.Components.Add(manager);
        }

        /// <summary>
        /// Adds a separator between items.
        /// </summary>
        public MenuSeparator AddSeparator()
        {
            var separator = new MenuSeparator();
            MenuBox.AddChild(separator);
            return separator;
        }
    }
}
