/*
 * Supplies ListBoxes for quick GUI declarations. Create builds each one from a static prototype
 * that the getter makes from ListBox.Default on first read. The single Instance is the type object
 * the manager compares by reference when it looks for a ListBox from the previous frame to reuse.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The widget type of a quickly created ListBox.
    /// </summary>
    public class ListBoxType : IQuickWidgetType<ListBox>
    {
        // ========================================
        // Variables
        // ========================================
        private static ListBox p_defaultListBox;

        // ========================================
        // Constructors
        // ========================================

        private ListBoxType() { }

        // ========================================
        // Properties
        // ========================================

        public static ListBox DefaultListBox
        {
            get
            {
                if (p_defaultListBox == null)
                {
                    // The prototype is sized 100 by 100 once, when it is built; a prototype passed
                    // to the setter keeps its own size.
                    p_defaultListBox = new ListBox(ListBox.Default);
                    p_defaultListBox.Width = 100f;
                    p_defaultListBox.Height = 100f;
                }
                return p_defaultListBox;
            }
            set { p_defaultListBox = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly ListBoxType Instance = new ListBoxType();

        // ========================================
        // Methods
        // ========================================

        public ListBox Create()
        {
            return new ListBox(DefaultListBox);
        }
    }
}
