/*
 * Float input axis whose Changed event fires when Value differs from PrevValue. It is registered
 * with the input manager as an event source only while Changed has handlers.
 */
using System;

namespace Halfling.Input
{
	public abstract partial class InputAxis : InputResource
	{
		public event EventHandler<EventArgs> Changed
		{
			add
			{
				// Registration happens only for the first subscriber, so the manager holds each
				// source once.
				bool add = e_changed == null;
				e_changed += value;
				if( add && e_changed != null )
					((InputManager.IHiddenMethods)GetInputManager()).RegisterEventSource( this );
			}
			remove
			{
				bool remove = e_changed != null;
				e_changed -= value;
				if( remove && e_changed == null )
					((InputManager.IHiddenMethods)GetInputManager()).UnregisterEventSource( this );
			}
		}

		public float Delta { get { return Value - PrevValue; } }

		void IInputEventSource.InvokeEvents()
		{
			if( e_changed != null && !Value.Equals( PrevValue ) )
				e_changed( this, EventArgs.Empty );
		}



		public static implicit operator float( InputAxis axis )
		{
			if( axis == null )
				throw new ArgumentNullException( "axis" );
			return axis.Value;
		}
	}
}
