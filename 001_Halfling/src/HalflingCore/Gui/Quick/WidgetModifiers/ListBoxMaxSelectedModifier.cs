/*
 * Fetches the list box from an IHasListBox widget through GetListBox and writes the held int as
 * its selection manager's MaxSelected count.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ListBoxMaxSelectedModifier : BaseQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox, int, ListBoxMaxSelectedModifier>
  {
    public ListBoxMaxSelectedModifier(int value)
        : base(value)
    { }

    protected override void Modify(ListBox<SelectableButton>.IHasListBox widget, int value)
    {
      widget.GetListBox().SelectionManager.MaxSelected = value;
    }
  }
}
