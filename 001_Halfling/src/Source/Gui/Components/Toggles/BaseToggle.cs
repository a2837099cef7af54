using System;

namespace Halfling.Gui.Components.Toggles
{
  /// <summary>
  /// The base implementation all <see cref="IToggle"/> implementations should inherit from.
  /// </summary>
  public abstract partial class BaseToggle
  {
    #region Events

    public event EventHandler<EventArgs> IsOnChanged;

    #endregion

    #region Properties

    public bool IsOn
    {
      get { return p_isOn; }
      protected set
      {
        if (value != p_isOn)
        {
          p_isOn = value;
          IsOnChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    #endregion
  }
}
