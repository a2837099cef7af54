/*
 * Two-component integer axis built from X and Y sub-axes. It reports the pair as IntVector2D or,
 * through the float interfaces, as Vector2D. It raises Changed when either component differs from
 * its previous value, and it registers with the input manager only while Changed has handlers.
 */
using System;

using Halfling.Geometry;

namespace Halfling.Input
{
	public abstract partial class InputInt2Axis : InputResource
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
		/// The same X and Y objects serve both the int and the float 2-axis interfaces.
		/// </summary>
		IInputAxis<int> IInput2Axis<int>.X { get { return X; } }
		IInputAxis<int> IInput2Axis<int>.Y { get { return Y; } }
		IInputAxis<float> IInput2Axis<float>.X { get { return X; } }
		IInputAxis<float> IInput2Axis<float>.Y { get { return Y; } }

		public virtual IntVector2D Value { get { return new IntVector2D( X, Y ); } }
		public virtual IntVector2D PrevValue { get { return new IntVector2D( X.PrevValue, Y.PrevValue ); } }
		/// <summary>
		/// Example: Value (3, 4) and PrevValue (1, 4) give Delta (2, 0).
		/// </summary>
		public IntVector2D Delta { get { return Value - PrevValue; } }
		Vector2D IInputAxis<Vector2D>.Value { get { return new Vector2D( X, Y ); } }
		Vector2D IInputAxis<Vector2D>.PrevValue { get { return new Vector2D( X.PrevValue, Y.PrevValue ); } }

		void IInputEventSource.InvokeEvents()
		{
			if( e_changed != null && Value != PrevValue )
				e_changed( this, EventArgs.Empty );
		}



		public static implicit operator IntVector2D( InputInt2Axis axis )
		{
			if( axis == null )
				throw new ArgumentNullException( "axis" );
			return axis.Value;
		}

		/// <summary>
		/// The conversion goes through the IntVector2D value, so the components are whole numbers.
		/// </summary>
		public static implicit operator Vector2D( InputInt2Axis axis )
		{
			if( axis == null )
				throw new ArgumentNullException( "axis" );
			return axis.Value;
		}
	}
}
