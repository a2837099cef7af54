/*
 * Fetches the list box from an IHasListBox widget through GetListBox and writes the held int as
 * its selection manager's MinSelected count.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  public sealed class ListBoxMinSelectedModifier : BaseQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox, int, ListBoxMinSelectedModifier>
  {
    public ListBoxMinSelectedModifier(int value)
      : base(value)
    { }

    protected override void Modify(ListBox<SelectableButton>.IHasListBox widget, int value)
    {
      widget.GetListBox().SelectionManager.MinSelected = value;
    }
  }
}
