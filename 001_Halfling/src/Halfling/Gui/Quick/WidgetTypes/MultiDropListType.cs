/*
 * Provides the single MultiDropListType instance. Its Create builds a DropList from a shared,
 * lazily built template set up for multiple selection: 100 by 28, any number of items selected
 * from zero upward, the list kept open after a selection, and the field's text not tied to the
 * selection. Assigning null to the template makes the next read rebuild it.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.DropList(DropListType)"/>.
    /// </summary>
    public partial class MultiDropListType
    {
        #region Constructor

        private MultiDropListType() { }

        static MultiDropListType()
        {
            Instance = new MultiDropListType();
        }

        #endregion
        #region DefaultMultiDropList

        /// <summary>
        /// Gets or sets the <see cref="DropList"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static DropList DefaultMultiDropList
        {
            get
            {
                if (p_defaultMultiDropList == null)
                {
                    p_defaultMultiDropList = new DropList(DropList.Default);
                    p_defaultMultiDropList.Width = 100;
                    p_defaultMultiDropList.Height = 28;
                    // A minimum of zero lets every selection be cleared.
                    p_defaultMultiDropList.ListBox.SelectionManager.MinSelected = 0;
                    // int.MaxValue acts as no upper limit on how many items are selected.
                    p_defaultMultiDropList.ListBox.SelectionManager.MaxSelected = int.MaxValue;
                    // The list stays open so several items can be picked one after another.
                    p_defaultMultiDropList.HideListWhenSelected = false;
                    p_defaultMultiDropList.MatchTextToSelection = false;
                }
                return p_defaultMultiDropList;
            }
            set { p_defaultMultiDropList = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="DropList"/>.
        /// </summary>
        public DropList Create()
        {
            return new DropList(DefaultMultiDropList);
        }

        #endregion
    }
}
