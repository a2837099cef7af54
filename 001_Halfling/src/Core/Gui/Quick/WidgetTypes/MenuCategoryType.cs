/*
 * Supplies MenuCategories for quick GUI declarations. Create builds each one from a static
 * prototype that the getter makes from MenuCategory.Default on first read. The one shared Instance
 * is the type object the manager uses, by reference, to find a category from the previous frame to
 * reuse.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The type of a quickly created MenuCategory.
    /// </summary>
    public class MenuCategoryType : IQuickWidgetType<MenuCategory>
    {
        // ========================================
        // Variables
        // ========================================
        private static MenuCategory p_defaultMenuCategory;

        // ========================================
        // Constructors
        // ========================================

        private MenuCategoryType() { }

        // ========================================
        // Properties
        // ========================================

        public static MenuCategory DefaultMenuCategory
        {
            get
            {
                if (p_defaultMenuCategory == null)
                {
                    p_defaultMenuCategory = new MenuCategory(MenuCategory.Default);
                }
                // Assigning null through the setter sends the next read back through the rebuild
                // above.
                return p_defaultMenuCategory;
            }
            set { p_defaultMenuCategory = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly MenuCategoryType Instance = new MenuCategoryType();

        // ========================================
        // Methods
        // ========================================

        public MenuCategory Create()
        {
            return new MenuCategory(DefaultMenuCategory);
        }
    }
}
