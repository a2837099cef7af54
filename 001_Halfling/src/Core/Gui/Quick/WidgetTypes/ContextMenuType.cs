/*
 * Supplies ContextMenus to quick GUI declarations. Create builds each one from a static prototype
 * made lazily from ContextMenu.Default, and the single Instance serves as the type object.
 * QuickWidgetManager's parent lookup tests for this exact Instance and returns no parent for it,
 * so a declared context menu is never added to the current layout's children.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The type of a quickly created context menu.
    /// </summary>
    public class ContextMenuType : IQuickWidgetType<ContextMenu>
    {
        // ========================================
        // Variables
        // ========================================
        private static ContextMenu p_defaultContextMenu;

        // ========================================
        // Constructors
        // ========================================

        private ContextMenuType() { }

        // ========================================
        // Properties
        // ========================================

        public static ContextMenu DefaultContextMenu
        {
            get
            {
                // A null prototype, whether on first access or after null is assigned, is rebuilt
                // from ContextMenu.Default with no further settings.
                if (p_defaultContextMenu == null)
                {
                    p_defaultContextMenu = new ContextMenu(ContextMenu.Default);
                }
                return p_defaultContextMenu;
            }
            set { p_defaultContextMenu = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly ContextMenuType Instance = new ContextMenuType();

        // ========================================
        // Methods
        // ========================================

        public ContextMenu Create()
        {
            return new ContextMenu(DefaultContextMenu);
        }
    }
}
