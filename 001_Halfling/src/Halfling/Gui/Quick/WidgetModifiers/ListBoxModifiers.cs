/*
 * Three modifiers that set the selection rules of a list box reached through
 * ListBox<SelectableButton>.IHasListBox. Each Modify calls GetListBox() on the widget and writes
 * its value to that list box's SelectionManager, as MinSelected, MaxSelected or MaxSelectedMode.
 */
using Halfling.Gui.Components;
using Halfling.Graphics;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public sealed class ListBoxMinSelectedModifier : BaseQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox, int, ListBoxMinSelectedModifier>
    {
        public ListBoxMinSelectedModifier(int value) : base(value)
        {

        }
        /// <summary>
        /// GetListBox() is called each time the modifier is applied, so the list box returned at
        /// that moment is the one changed. The int is passed through unchanged, and whatever is
        /// done with it relative to MaxSelected is up to SelectionManager.
        /// </summary>
        protected override void Modify(ListBox<SelectableButton>.IHasListBox widget, int value)
        {
            widget.GetListBox().SelectionManager.MinSelected = value;
        }
    }

    public sealed class ListBoxMaxSelectedModifier : BaseQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox, int, ListBoxMaxSelectedModifier>
    {
        public ListBoxMaxSelectedModifier(int value) : base(value)
        {

        }
        protected override void Modify(ListBox<SelectableButton>.IHasListBox widget, int value)
        {
            widget.GetListBox().SelectionManager.MaxSelected = value;
        }
    }


    public sealed class ListBoxMaxSelectedModeModifier : BaseQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox, MaxSelectedMode, ListBoxMaxSelectedModeModifier>
    {
        public ListBoxMaxSelectedModeModifier(MaxSelectedMode value) : base(value)
        {

        }
        protected override void Modify(ListBox<SelectableButton>.IHasListBox widget, MaxSelectedMode value)
        {
            widget.GetListBox().SelectionManager.MaxSelectedMode = value;
        }
    }
}
