/*
 * Button input that raises Pressed on the step IsDown turns true and Released on the step it turns
 * false. The input manager polls it only while either event has a handler.
 */
using System;

namespace Halfling.Input
{
	public abstract partial class InputButton : InputResource
	{
		public event EventHandler<EventArgs> Pressed
		{
			add
			{
				// Both events share one registration. Only the first handler across Pressed and
				// Released registers, and removing a last handler unregisters only if the other
				// event is empty.
				bool add = e_pressed == null && e_released == null;
				e_pressed += value;
				if( add && e_pressed != null )
					((InputManager.IHiddenMethods)GetInputManager()).RegisterEventSource( this );
			}
			remove
			{
				bool remove = e_pressed != null && e_released == null;
				e_pressed -= value;
				if( remove && e_pressed == null )
					((InputManager.IHiddenMethods)GetInputManager()).UnregisterEventSource( this );
			}
		}

		public event EventHandler<EventArgs> Released
		{
			add
			{
				bool add = e_released == null && e_pressed == null;
				e_released += value;
				if( add && e_released != null )
					((InputManager.IHiddenMethods)GetInputManager()).RegisterEventSource( this );
			}
			remove
			{
				bool remove = e_released != null && e_pressed == null;
				e_released -= value;
				if( remove && e_released == null )
					((InputManager.IHiddenMethods)GetInputManager()).UnregisterEventSource( this );
			}
		}

		public virtual bool WasPressed { get { return IsDown && !WasDown; } }
		public virtual bool WasReleased { get { return !IsDown && WasDown; } }

		void IInputEventSource.InvokeEvents()
		{
			// Both cannot hold at once, since WasPressed needs IsDown and WasReleased needs it
			// false.
			if( e_pressed != null && WasPressed )
				e_pressed( this, EventArgs.Empty );
			else if( e_released != null && WasReleased )
				e_released( this, EventArgs.Empty );
		}



		public static implicit operator bool( InputButton btn ) { return btn.IsDown; }
	}
}
