/*
 * Reaches a list box through any widget that exposes IHasListBox, calling GetListBox, and then
 * sets its selection manager's MaxSelectedMode to the held value.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ListBoxMaxSelectedModeModifier : BaseQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox, MaxSelectedMode, ListBoxMaxSelectedModeModifier>
  {
    public ListBoxMaxSelectedModeModifier(MaxSelectedMode value)
      : base(value)
    { }

    protected override void Modify(ListBox<SelectableButton>.IHasListBox widget, MaxSelectedMode value)
    {
      widget.GetListBox().SelectionManager.MaxSelectedMode = value;
    }
  }
}
