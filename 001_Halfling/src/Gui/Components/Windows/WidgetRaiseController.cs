/*
 * Raises its widget to the front of its parent when the configured mouse button is pressed,
 * provided the parent supports raising children and the widget accepts input. The press handler is
 * registered on the widget only while the component is active, and the MouseButton setter moves
 * that registration to a new button. Mouse enter and stay report true only under the same
 * conditions that allow a raise.
 */
using System;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Graphics.RenderTrees;
using Halfling.Input;
using Halfling.Serialization;
using Mathx = System.Math;

namespace Halfling.Gui.Components.Windows
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetRaiseController : WidgetComponent
    {
        [Serialize(Optional = true)]
        public IInputButton MouseButton
        {
            get => p_mouseButton;
            set
            {
                // If the component is active, the handler is unregistered from the old button
                // before the swap and registered on the new one after it, so exactly one button
                // stays registered.
                if(value == null) throw new ArgumentNullException(nameof(value));

                if(IsActive)
                    Widget?.UnregisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);

                p_mouseButton = value;

                if(IsActive)
                    Widget?.RegisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
            }
        }

        public WidgetRaiseController()
        {
            // Starts from the widget type's global default interaction button.
            p_mouseButton = Widget.GlobalDefaultInteractionButton;
        }
        
        public void CopySettingsFrom(WidgetRaiseController other)
        {
            if(other == null) throw new ArgumentNullException(nameof(other));

            // Copying goes through the MouseButton setter, so the registration moves if this
            // component is active.
            base.CopySettingsFrom(other);

            MouseButton = other.MouseButton;
        }

        protected override void OnComponentActivated()
        {
            // Registration follows activation, so a component that is inactive or detached never
            // raises its widget.
            Widget.RegisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
        }

        protected override void OnComponentDeactivated()
        {
            Widget.UnregisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
        }

        protected internal override bool OnMouseEntered()
        {
            // Entering is treated exactly like staying.
            return OnMouseStayed();
        }

        protected internal override bool OnMouseStayed()
        {
            return Widget.IsInputActive && Widget.Parent is IChildRaiseable;
        }

        private void OnMouseButtonPressed(object sender, InputButtonEventArgs inputButtonEventArgs)
        {
            // Both conditions are checked again at press time, because the parent or the input
            // state may have changed since registration.
            if(Widget.Parent is IChildRaiseable raiseable && Widget.IsInputActive)
                raiseable.RaiseToFront(Widget);
        }
    }
}
