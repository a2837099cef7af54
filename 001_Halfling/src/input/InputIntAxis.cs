/*
 * Integer input axis that also presents itself as a float axis. Changed is raised when Value
 * differs from PrevValue, and registration with the manager is tied to having handlers.
 */
using System;

namespace Halfling.Input
{
	public abstract partial class InputIntAxis : InputResource
	{
		public event EventHandler<EventArgs> Changed
		{
			add
			{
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

		/// <summary>
		/// The integer difference is widened to float; for example, Value 5 and PrevValue 3 give 2.
		/// </summary>
		public float Delta { get { return Value - PrevValue; } }


		/// <summary>
		/// Float consumers see the same integer readings, widened to float.
		/// </summary>
		float IInputAxis<float>.Value { get { return Value; } }
		float IInputAxis<float>.PrevValue { get { return PrevValue; } }

		void IInputEventSource.InvokeEvents()
		{
			if( e_changed != null && Value != PrevValue )
				e_changed( this, EventArgs.Empty );
		}



		public static implicit operator int( InputIntAxis axis )
		{
			if( axis == null )
				throw new ArgumentNullException( "axis" );
			return axis.Value;
		}

		public static implicit operator float( InputIntAxis axis )
		{
			if( axis == null )
				throw new ArgumentNullException( "axis" );
			return axis.Value;
		}
	}
}
