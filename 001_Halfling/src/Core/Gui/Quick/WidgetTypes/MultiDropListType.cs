/*
 * Supplies multi-select DropLists for quick GUI declarations. Create builds each one from a static
 * prototype made on first read. The prototype is sized 100 by 28 like DropListType's. Unlike that
 * one, it allows from zero to any number of selected items, keeps its list shown after a
 * selection, and does not set its text to match the selection.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// Produces the same DropList class as DropListType, but has its own Instance, so the manager
    /// never reuses a single-select list for a multi-select declaration.
    /// </summary>
    public class MultiDropListType : IQuickWidgetType<DropList>
    {
        // ========================================
        // Variables
        // ========================================
        private static DropList p_defaultMultiDropList;

        // ========================================
        // Constructors
        // ========================================

        private MultiDropListType() { }

        // ========================================
        // Properties
        // ========================================

        public static DropList DefaultMultiDropList
        {
            get
            {
                if (p_defaultMultiDropList == null)
                {
                    p_defaultMultiDropList = new DropList(DropList.Default);
                    p_defaultMultiDropList.Width = 100f;
                    p_defaultMultiDropList.Height = 28f;
                    p_defaultMultiDropList.ListBox.SelectionManager.MinSelected = 0;
                    // Together with MinSelected 0, int.MaxValue as the upper limit lets the
                    // selection hold anything from no items to all of them.
                    p_defaultMultiDropList.ListBox.SelectionManager.MaxSelected = int.MaxValue;
                    p_defaultMultiDropList.HideListWhenSelected = false;
                    // With several items selectable, MatchTextToSelection is set to false so the
                    // shown text is not set from the selection.
                    p_defaultMultiDropList.MatchTextToSelection = false;
                }
                return p_defaultMultiDropList;
            }
            set { p_defaultMultiDropList = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly MultiDropListType Instance = new MultiDropListType();

        // ========================================
        // Methods
        // ========================================

        public DropList Create()
        {
            return new DropList(DefaultMultiDropList);
        }
    }
}
