using System;

using Halfling.Geometry;

namespace Halfling.Input {
	/// <summary>
	/// Represents an object capable of accessing the state of a 2 component axis device.
	/// </summary>
	public abstract partial class Input2Axis {
		/// <summary>
		/// Raised when the state of this axis changes.
		/// </summary>
		public event EventHandler<EventArgs> Changed {
			add {
				bool weren_tSubscribed = e_changed == null;
				e_changed += value;
				if (weren_tSubscribed && e_changed != null) {
					((InputManager.IHiddenMethods)GetInputManager()).RegisterEventSource(this);
				}
			}
			remove {
				bool wereSubscribed = e_changed != null;
				e_changed -= value;
				if (wereSubscribed && e_changed == null) {
					((InputManager.IHiddenMethods)GetInputManager()).UnregisterEventSource(this);
				}
			}
		}

		IInputAxis<float> IInput2Axis<float>.X { get { return X; } }
		IInputAxis<float> IInput2Axis<float>.Y { get { return Y; } }

		/// <summary>
		/// Gets the current value for an axis.
		/// </summary>
		public virtual Vector2D Value {
			get { return new Vector2D(X, Y); }
		}

		/// <summary>
		/// Gets the value of an axis at its previous state.
		/// </summary>
		public virtual Vector2D PrevValue {
			get { return new Vector2D(X.PrevValue, Y.PrevValue); }
		}

		/// <summary>
		/// Gets the distance travelled by an axis since the last time it was polled.
		/// </summary>
		public Vector2D Delta {
			get { return Value - PrevValue; }
		}

		/// <summary>
		/// Invokes any events comprised by this event source.
		/// </summary>
		/// <exception cref="InputDeviceNotFoundException">Thrown if a device capable of monitoring the axis couldn't be found.</exception>
		void IInputEventSource.InvokeEvents() {
			if (e_changed != null) {
				if (!Value.Equals(PrevValue)) {
					e_changed(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the current value of an axis.
		/// </summary>
		/// <param name="axis">The axis to retrieve the value of.</param>
		/// <returns>The value of the axis.</returns>
		public static implicit operator Vector2D(Input2Axis axis) {
			if (axis == null) {
				throw new ArgumentNullException(nameof(axis));
			}
			return axis.Value;
		}

		/// <summary>
		/// Constructs a new instance of <see cref="Input2Axis"/>.
		/// </summary>
		protected Input2Axis() { }
	}
}
