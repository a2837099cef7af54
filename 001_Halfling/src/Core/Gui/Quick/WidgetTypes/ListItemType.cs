/*
 * Supplies ListItems for quick GUI declarations. Create builds each one from a static prototype
 * that the getter makes from ListItem.Default on first read. The single shared Instance is what
 * the manager's by-reference type check matches across frames.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The type of a quickly created ListItem.
    /// </summary>
    public class ListItemType : IQuickWidgetType<ListItem>
    {
        // ========================================
        // Variables
        // ========================================
        private static ListItem p_defaultListItem;

        // ========================================
        // Constructors
        // ========================================

        private ListItemType() { }

        // ========================================
        // Properties
        // ========================================

        public static ListItem DefaultListItem
        {
            get
            {
                if (p_defaultListItem == null)
                {
                    // No size or other setting is applied, so the prototype differs from
                    // ListItem.Default only in being a separate object.
                    p_defaultListItem = new ListItem(ListItem.Default);
                }
                return p_defaultListItem;
            }
            set { p_defaultListItem = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly ListItemType Instance = new ListItemType();

        // ========================================
        // Methods
        // ========================================

        public ListItem Create()
        {
            return new ListItem(DefaultListItem);
        }
    }
}
