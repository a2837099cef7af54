/*
 * Fixes the generic list dropper to SelectableButton items in a ListBox, and forwards optional
 * drop button settings to the base.
 */
using Halfling.Timing;

namespace Halfling.Gui
{
    public class ListDropper : ListDropper<SelectableButton, ListBox>
    {
        public ListDropper()
            : base()
        {

        }

        public ListDropper(DropButton.DropButtonSettings settings)
            : base(settings)
        {

        }
    }
}
