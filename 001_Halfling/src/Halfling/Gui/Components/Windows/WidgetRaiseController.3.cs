/*
 * Lets a widget bring itself to the front of a raiseable parent. While the component is active it
 * listens for presses of a configurable mouse button on its widget and asks a parent implementing
 * IChildRaiseable to raise it. The handler is registered in OnComponentActivated, removed in
 * OnComponentDeactivated, and moved to the new button by the MouseButton setter.
 */
using System;

using Halfling.Serialization;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Input;
using Halfling.Input;

namespace Halfling.Gui.Components.Windows
  {
  [SerializeContent(Explicit = true)]
  public partial class WidgetRaiseController : WidgetComponent
    {
    #region Properties

    [Serialize(Optional = true)]
    public IInputButton MouseButton
      {
      get { return p_mouseButton; }
      set
        {
        if (value == null) throw new ArgumentNullException(nameof(value));

        // The handler is moved only while active, so it stays bound to the current button.
        if (IsActive)
          {
          Widget?.UnregisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
          }

        p_mouseButton = value;

        if (IsActive)
          {
          Widget?.RegisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
          }
        }
      }


    #endregion

    public WidgetRaiseController()
      {
      p_mouseButton = Halfling.Gui.Widget.GlobalDefaultInteractionButton;
      }

    public void CopySettingsFrom(WidgetRaiseController other)
      {
      if (other == null) throw new ArgumentNullException(nameof(other));

      base.CopySettingsFrom(other);

      MouseButton = other.MouseButton;
      }

    protected override void OnComponentActivated()
      {
      Widget.RegisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
      }

    protected override void OnComponentDeactivated()
      {
      Widget.UnregisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
      }

    protected internal override bool OnMouseEntered()
      {
      return OnMouseStayed();
      }

    /// <summary>
    /// Reports true only when the widget accepts input and its parent is raiseable.
    /// </summary>
    protected internal override bool OnMouseStayed()
      {
      return Widget.IsInputActive && Widget.Parent is IChildRaiseable;
      }

    void OnMouseButtonPressed(object sender, InputButtonEventArgs inputButtonEventArgs)
      {
      IChildRaiseable parent;
      // Checked again at press time, since the parent and input state can change after
      // registration.
      if ((parent = Widget.Parent as IChildRaiseable) != null &&
      Widget.IsInputActive)
        parent.RaiseToFront(Widget);
      }
    }
  }
