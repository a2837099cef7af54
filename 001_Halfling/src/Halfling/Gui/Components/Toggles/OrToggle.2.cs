using System;
using System.Linq;

using Halfling.Events;

namespace Halfling.Gui.Components.Toggles {
	/// <summary>
	/// An <see cref="IToggle"/> object that performs a logical OR operation on other toggles.
	/// </summary>
	public partial class OrToggle : BaseToggle {
		/// <summary>
		/// Initializes a new instance of the <see cref="OrToggle"/> class.
		/// </summary>
		/// <param name="toggles">The toggles to include in the logical operation.</param>
		public OrToggle(params IToggle[] toggles) {
			if (toggles == null) {
				throw new ArgumentNullException(nameof(toggles));
			}
			_toggles = new IToggle[toggles.Length];
			for (int i = 0; i < toggles.Length; i++) {
				IToggle toggle = toggles[i];
				if (toggle == null) {
					throw new ArgumentException(string.Format("The specified toggle at index {0} is null.", i));
				}
				_toggles[i] = toggle;
				EventHandler<EventArgs> handler = WeakEventHandler.Create<EventArgs>(OnToggleIsOnChanged, // NOTE: https://msdn.microsoft.com/en-us/library/aa970850(v=vs.100).aspx
					eh => toggle.IsOnChanged -= eh);
				toggle.IsOnChanged += handler;
			}
			OnToggleIsOnChanged(null, null);
		}

		private void OnToggleIsOnChanged(object sender, EventArgs e) {
			IsOn = _toggles.Any(t => t.IsOn);
		}
	}
}
