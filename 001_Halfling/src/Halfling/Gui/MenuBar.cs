using System;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Quick.Components;
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// Provides a menu bar.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class MenuBar : StaticWidget
    {
        /// <summary>
        /// Provides a default menu bar created once and cached.
        /// </summary>
        public static new MenuBar Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new MenuBar(null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    p_default.DockMode = DockMode.Top;
                    p_default.Height = 24;
                    p_default.NineSlice.Flags = NineSliceFlags.Center;

                    p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight;
                    p_default.Children.CullChildren = true;
                    p_default.Children.ClipChildren = true;
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        /// <summary>
        /// Constructs a copy of another menu bar.
        /// </summary>
        /// <param name="copySettingsFrom">The menu bar to copy settings from.</param>
        public MenuBar(MenuBar copySettingsFrom) : base(null)
        {
            Children = new WidgetLayoutChildren<Widget>(NineSlice);
            Components.Add(Children);

            AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add, NineSlice, Children);

            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Constructs a new menu bar.
        /// </summary>
        public MenuBar() : this(Default)
        {
        }

        /// <summary>
        /// Copies settings from another menu bar.
        /// </summary>
        /// <param name="other">The menu bar to copy seettings from.</param>
        public void CopySettingsFrom(MenuBar other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                Children.CopySettingsFrom(other.Children);
            });
        }

        /// <summary>
        /// Adds a category.
        /// </summary>
        /// <param name="name">The category name.</param>
        public MenuCategory AddCategory(string name)
        {
            var category = new MenuCategory();
            category.Text = name;
            Children.Add(category);
            return category;
        }

        /// <summary>
        /// Adds a category.
        /// </summary>
        /// <param name="name">The category name.</param>
        public MenuCategory AddCategory(ITextProvider name)
        {
            var category = new MenuCategory();
            category.TextProvider = name;
            Children.Add(category);
            return category;
        }

        /// <summary>
        /// Adds a quick menu category. This allows you to use a quick GUI call back to add
        /// items to the category.
        /// </summary>
        /// <param name="name">The category name.</param>
        /// <param name="onQuickGui">The quick GUI callback triggered after the category is
        /// selected to populate the category with items.</param>
        public void AddQuickCategory(string name, QuickGuiCallback onQuickGui)
        {
            var category = AddCategory(name);
            var manager = new QuickWidgetManager(onQuickGui, category.MenuBox);
            category.MenuBox.Components.Add(manager);
        }

        /// <summary>
        /// Adds a quick menu category. This allows you to use a quick GUI call back to add
        /// items to the category.
        /// </summary>
        /// <param name="name">The category name.</param>
        /// <param name="onQuickGui">The quick GUI callback triggered after the category is
        /// selected to populate the category with items.</param>
        public void AddQuickCategory(ITextProvider name, QuickGuiCallback onQuickGui)
        {
            var category = AddCategory(name);
            var manager = new QuickWidgetManager(onQuickGui, category.MenuBox);
            category.MenuBox.Components.Add(manager);
        }
    }
}
