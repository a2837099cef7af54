/*
 * Supplies MenuSubCategories for quick GUI declarations. Create builds each one from a static
 * prototype that the getter makes from MenuSubCategory.Default on first read. The single Instance
 * is the type object the manager compares by reference when matching a declaration with the
 * previous frame's widgets.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The type of a quickly created MenuSubCategory.
    /// </summary>
    public class MenuSubCategoryType : IQuickWidgetType<MenuSubCategory>
    {
        // ========================================
        // Variables
        // ========================================
        private static MenuSubCategory p_defaultMenuSubCategory;

        // ========================================
        // Constructors
        // ========================================

        private MenuSubCategoryType() { }

        // ========================================
        // Properties
        // ========================================

        public static MenuSubCategory DefaultMenuSubCategory
        {
            get
            {
                if (p_defaultMenuSubCategory == null)
                {
                    // The prototype is built on the first read, or on the first read after null is
                    // assigned, and gets no settings beyond the default.
                    p_defaultMenuSubCategory = new MenuSubCategory(MenuSubCategory.Default);
                }
                return p_defaultMenuSubCategory;
            }
            set { p_defaultMenuSubCategory = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly MenuSubCategoryType Instance = new MenuSubCategoryType();

        // ========================================
        // Methods
        // ========================================

        public MenuSubCategory Create()
        {
            return new MenuSubCategory(DefaultMenuSubCategory);
        }
    }
}
