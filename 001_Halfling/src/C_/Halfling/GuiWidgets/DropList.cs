using System.Collections.Generic;
using Halfling.Utils;

namespace Halfling.Gui
{

    /// <summary>
    /// A specific DropList class that uses a SelectableButton.
    /// </summary>
    public class DropList : DropList<SelectableButton>
    {

        #region Properties

        /// <summary>
        /// A specific List object with a SelectableButton, that will be used
        /// if the constructor was called without a copy settings from parameter.
        /// </summary>
        public static DropList<SelectableButton> Default
        {
            get { return DropList<SelectableButton>.Default; }
            set { DropList<SelectableButton>.Default = value; }
        }

        #endregion

        #region Constructor

        public DropList(DropList<SelectableButton> copySettingsFrom) : base(copySettingsFrom)
        { }

        public DropList()
            : base(Default)
        { }

        #endregion

    }

}
