/*
 * Supplies DropLists to quick GUI declarations, each built by Create from a static prototype that
 * the getter makes on first read. Its Instance is a different object from
 * MultiDropListType.Instance, and QuickWidgetManager compares widget types by reference. A
 * DropList declared through one type is therefore never reused for a declaration through the
 * other, even though both produce the same class.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The type of a quickly created DropList.
    /// </summary>
    public class DropListType : IQuickWidgetType<DropList>
    {
        // ========================================
        // Variables
        // ========================================
        private static DropList p_defaultDropList;

        // ========================================
        // Constructors
        // ========================================

        private DropListType() { }

        // ========================================
        // Properties
        // ========================================

        public static DropList DefaultDropList
        {
            get
            {
                if (p_defaultDropList == null)
                {
                    // The built prototype starts from DropList.Default and is sized 100 by 28; a
                    // prototype assigned through the setter is used as given, without these sizes.
                    p_defaultDropList = new DropList(DropList.Default);
                    p_defaultDropList.Width = 100f;
                    p_defaultDropList.Height = 28f;
                }
                return p_defaultDropList;
            }
            set { p_defaultDropList = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly DropListType Instance = new DropListType();

        // ========================================
        // Methods
        // ========================================

        public DropList Create()
        {
            return new DropList(DefaultDropList);
        }
    }
}
