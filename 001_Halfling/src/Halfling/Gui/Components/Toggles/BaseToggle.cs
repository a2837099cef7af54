using System;

namespace Halfling.Gui.Components.Toggles {
	/// <summary>
	/// A virtual base class for implementing <see cref="IToggle"/> object.
	/// </summary>
	public abstract partial class BaseToggle {
		/// <summary>
		/// Occurs when the value of the <see cref="IsOn"/> property changes.
		/// </summary>
		public event EventHandler<EventArgs> IsOnChanged;

		/// <summary>
		/// Gets a value which indicates whether or not this toggle is on.
		/// </summary>
		public bool IsOn {
			get { return p_isOn; }
			protected set {
				if (value != p_isOn) {
					p_isOn = value;
					IsOnChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseToggle"/> class.
		/// </summary>
		protected BaseToggle() {
		}
	}
}
