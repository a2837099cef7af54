using System;
using System.Linq;
using Halfling.Events;

namespace Halfling.Gui.Components.Toggles
{
	/// <summary>
	/// A toggle that is on while all of its toggles are on.
	/// </summary>
	public class AndToggle : BaseToggle
	{
		private readonly IToggle[] _toggles;

		public AndToggle(params IToggle[] toggles)
		{
			if (toggles == null) throw new ArgumentNullException(nameof(toggles));
			_toggles = new IToggle[toggles.Length];
			for (int i = 0; i < toggles.Length; i++)
			{
				IToggle toggle = toggles[i];
				if (toggle == null) throw new ArgumentException($"The specified toggle at index {i} is null.");
				_toggles[i] = toggle;
				toggle.IsOnChanged += OnToggleIsOnChanged;
			}

			OnToggleIsOnChanged(null, null);
		}

		private void OnToggleIsOnChanged(object sender, EventArgs e)
		{
			IsOn = _toggles.All(t => t.IsOn);
		}
	}
}
