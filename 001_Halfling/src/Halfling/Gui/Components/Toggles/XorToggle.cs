using System;
using System.Linq;
using Halfling.Events;

namespace Halfling.Gui.Components.Toggles
{
	/// <summary>
	/// Provides an XOR operator for toggles. This type listens to each provided toggle in its constructor for changes, where its own IsOn
	/// property is representative of a logical XOR check. Provided toggles should not be null.
	/// </summary>
	public class XorToggle : BaseToggle
	{
		/// <summary>
		/// Constructs an XorToggle with the given toggles.
		/// </summary>
		public XorToggle(params IToggle[] toggles)
		{
			if (toggles == null) throw new ArgumentNullException(nameof(toggles));
			_toggles = new IToggle[toggles.Length];
			for (int i = 0; i < toggles.Length; i++)
			{
				var toggle = toggles[i];
				_toggles[i] = toggle ?? throw new ArgumentException($"The specified toggle at index {i} is null.");
				toggle.IsOnChanged += WeakEventHandler<EventArgs>.Create(
					OnToggleIsOnChanged,
					eh => toggle.IsOnChanged -= eh
				);
			}
			OnToggleIsOnChanged(default(object), default(EventArgs));
		}

		/// <summary>
		/// Updates the state of IsOn whenever the IsOn state of one of the given toggles changes.
		/// </summary>
		private void OnToggleIsOnChanged(object sender, EventArgs e)
		{
			IsOn = _toggles.Count(t => t.IsOn) == 1;
		}

		#region Variables

		/// <summary>
		/// Holds a list of toggles to listen to and provide true if exactly one of them is on.
		/// </summary>
		private readonly IToggle[] _toggles;

		#endregion
	}
}
