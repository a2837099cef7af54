/*
 * Turns on only when exactly one of the given toggles is on: with three toggles, one on gives
 * true, two on give false, and an empty list gives false.
 */
namespace Halfling.Gui.Components.Toggles
{
	using System;
	using System.Linq;
	using Halfling.Events;

	public partial class XorToggle : BaseToggle
	{
		public XorToggle(params IToggle[] toggles)
		{
			if (toggles == null) throw new ArgumentNullException(nameof(toggles));
			_toggles = new IToggle[toggles.Length];

			for (int i = 0; i < toggles.Length; ++i)
			{
				var toggle = toggles[i];
				_toggles[i] = toggle ?? throw new ArgumentException($"The specified toggle at index {i} is null.");
				WeakEventHandler.Subscribe(toggle, nameof(toggle.IsOnChanged), this.OnToggleIsOnChanged);
			}

			// Sets the initial state. The handler ignores its arguments, so passing nulls is fine.
			this.OnToggleIsOnChanged(null, null);
		}

		private void OnToggleIsOnChanged(object sender, EventArgs e)
		{
			this.IsOn = _toggles.Count(t => t.IsOn) == 1;
		}
	}
}
