using System;
using System.Linq;

namespace Halfling.Gui.Components.Toggles
{
  /// <summary>
  /// An <see cref="IToggle"/> that is true when at least one of the toggles it is attached to is true.
  /// </summary>
  public partial class OrToggle : BaseToggle
  {
    public OrToggle(params IToggle[] toggles)
    {
      if (toggles == null)
      {
        throw new ArgumentNullException(nameof(toggles));
      }
      _toggles = new IToggle[toggles.Length];
      for (int i = 0; i < toggles.Length; i++)
      {
        var toggle = toggles[i];
        if (toggle == null)
        {
          throw new ArgumentException($"The specified toggle at index {i} is null.");
        }
        _toggles[i] = toggle;
        toggle.IsOnChanged += Events.WeakEventHandler.Create<EventArgs>(OnToggleIsOnChanged, eh => toggle.IsOnChanged -= eh);
      }
      OnToggleIsOnChanged(null, null);
    }

    private void OnToggleIsOnChanged(object sender, EventArgs e)
    {
      IsOn = _toggles.Any(t => t.IsOn);
    }
  }
}
