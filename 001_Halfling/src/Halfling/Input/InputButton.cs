using System;

namespace Halfling.Input
{
    /// <summary>
    /// Represents an input digital controller (e.g. a Keyboard's key or a Mouse's button).
    /// </summary>
    public abstract partial class InputButton
    {
        /// <summary>
        /// Occurs when the button is pressed.
        /// </summary>
        public event EventHandler<EventArgs> Pressed
        {
            add
            {
                var wasNull = (e_pressed == null && e_released == null);
                e_pressed += value;
                if (wasNull && e_pressed != null) ((InputManager.IHiddenMethods)GetInputManager()).RegisterEventSource(this);
            }
            remove
            {
                var wasNull = (e_pressed != null && e_released == null);
                e_pressed -= value;
                if (wasNull && e_pressed == null) ((InputManager.IHiddenMethods)GetInputManager()).UnregisterEventSource(this);
            }
        }

        /// <summary>
        /// Occurs when the button is released.
        /// </summary>
        public event EventHandler<EventArgs> Released
        {
            add
            {
                var wasNull = (e_released == null && e_pressed == null);
                e_released += value;
                if (wasNull && e_released != null) ((InputManager.IHiddenMethods)GetInputManager()).RegisterEventSource(this);
            }
            remove
            {
                var wasNull = (e_released != null && e_pressed == null);
                e_released -= value;
                if (wasNull && e_released == null) ((InputManager.IHiddenMethods)GetInputManager()).UnregisterEventSource(this);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the input was just pressed.
        /// </summary>
        public virtual bool WasPressed { get { return IsDown && !WasDown; } }

        /// <summary>
        /// Gets a value indicating whether the input was just released.
        /// </summary>
        public virtual bool WasReleased { get { return !IsDown && WasDown; } }

        void IInputEventSource.InvokeEvents()
        {
            if (e_pressed != null && WasPressed) e_pressed(this, EventArgs.Empty);
            else if (e_released != null && WasReleased) e_released(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets a value indicating whether this input is currently pressed down.
        /// </summary>
        public static implicit operator bool(InputButton btn)
        {
            return btn.IsDown;
        }
    }
}
