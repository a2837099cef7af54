using Halfling.Utils;

namespace Halfling.Gui
{
    /// <summary>
    /// A Listbox class to use SelectableButtons.
    /// </summary>
    public class ListBox : ListBox<SelectableButton>
    {

        #region Properties

        /// <summary>
        /// A default ListBox used if one without a copySettingsFrom parameter is used.
        /// </summary>
        public static ListBox<SelectableButton> Default
        {
            get { return ListBox<SelectableButton>.Default; }
            set { ListBox<SelectableButton>.Default = value; }
        }

        #endregion

        #region Constructor

        public ListBox(ListBox<SelectableButton> copySettingsFrom)
            : base(copySettingsFrom)
        { }

        public ListBox()
            : base(Default)
        { }

        #endregion

    }

}
