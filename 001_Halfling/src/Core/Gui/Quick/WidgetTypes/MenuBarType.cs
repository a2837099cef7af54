/*
 * Supplies MenuBars for quick GUI declarations. Create builds each one from a static prototype
 * that the getter makes from MenuBar.Default on first read. The private constructor leaves
 * Instance as the single type object the manager compares by reference.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The type of a quickly created MenuBar.
    /// </summary>
    public class MenuBarType : IQuickWidgetType<MenuBar>
    {
        // ========================================
        // Variables
        // ========================================
        private static MenuBar p_defaultMenuBar;

        // ========================================
        // Constructors
        // ========================================

        private MenuBarType() { }

        // ========================================
        // Properties
        // ========================================

        public static MenuBar DefaultMenuBar
        {
            get
            {
                if (p_defaultMenuBar == null)
                {
                    // Built without any extra settings, unlike the sized Button or DropList
                    // prototypes.
                    p_defaultMenuBar = new MenuBar(MenuBar.Default);
                }
                return p_defaultMenuBar;
            }
            set { p_defaultMenuBar = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly MenuBarType Instance = new MenuBarType();

        // ========================================
        // Methods
        // ========================================

        public MenuBar Create()
        {
            return new MenuBar(DefaultMenuBar);
        }
    }
}
