/*
 * Supplies MenuToggleItems for quick GUI declarations. Create builds each one from a static
 * prototype that the getter makes from MenuToggleItem.Default on first read. The private
 * constructor leaves Instance as the only type object, which the manager's by-reference check
 * relies on to reuse a toggle item across frames.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The type of a quickly created MenuToggleItem.
    /// </summary>
    public class MenuToggleItemType : IQuickWidgetType<MenuToggleItem>
    {
        // ========================================
        // Variables
        // ========================================
        private static MenuToggleItem p_defaultMenuToggleItem;

        // ========================================
        // Constructors
        // ========================================

        private MenuToggleItemType() { }

        // ========================================
        // Properties
        // ========================================

        public static MenuToggleItem DefaultMenuToggleItem
        {
            get
            {
                if (p_defaultMenuToggleItem == null)
                {
                    p_defaultMenuToggleItem = new MenuToggleItem(MenuToggleItem.Default);
                }
                return p_defaultMenuToggleItem;
            }
            set { p_defaultMenuToggleItem = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly MenuToggleItemType Instance = new MenuToggleItemType();

        // ========================================
        // Methods
        // ========================================

        public MenuToggleItem Create()
        {
            // Any prototype assigned through the setter affects only items created after the
            // assignment.
            return new MenuToggleItem(DefaultMenuToggleItem);
        }
    }
}
