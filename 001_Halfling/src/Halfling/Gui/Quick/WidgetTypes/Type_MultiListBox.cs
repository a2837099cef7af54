using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Physics;
using Halfling.Rendering;

namespace Halfling.Gui.Quick.WidgetTypes
{
  /// <summary>
  /// Quick widget type for creating TGUI list box widgets.
  /// </summary>
  public class MultiListBoxType : IQuickWidgetType<ListBox>
  {
    public static readonly MultiListBoxType Instance = new MultiListBoxType();

    private static ListBox p_defaultQuickListBox;
    private MultiListBoxType(){}

    /// <summary>
    /// Gets or sets the list-box widget used by <code>Create</code> for 
    /// initialization. By the time the object is returned by 
    /// <code>Create</code>, all static values of the default 
    /// <code>ListBox</code> have been copied to the it.
    /// </summary>
    public static ListBox DefaultQuickListBox
    {
      get
      {
        if (p_defaultQuickListBox == null)
        {
          p_defaultQuickListBox = new ListBox(
            ListBox.Default);
          p_defaultQuickListBox.Width = 100f;
          p_defaultQuickListBox.Height = 100f;
          p_defaultQuickListBox.SelectionManager.MinSelected = 0;
          p_defaultQuickListBox.SelectionManager.MaxSelected = int.MaxValue;
        }
        return p_defaultQuickListBox;
      }
      set
      {
        p_defaultQuickListBox = value;
      }
    }
    public ListBox Create()
    {
      return new ListBox(DefaultQuickListBox);
    }
  }
}
