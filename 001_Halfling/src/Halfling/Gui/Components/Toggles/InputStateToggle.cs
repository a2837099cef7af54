using System;
using Halfling.Events;
using Halfling.Gui.Components.Input;

namespace Halfling.Gui.Components.Toggles
{
	/// <summary>
	/// A toggle that is on while an input state provider is in one of the given states
	/// (e.g. switches a "pressed" sprite on while its button is pressed).
	/// </summary>
	public class InputStateToggle : BaseToggle, IToggle
	{
		#region Fields

		private readonly IInputStateProvider _provider;
		private readonly InputState _states;

		#endregion

		#region Constructor

		/// <param name="provider">The provider to follow.</param>
		/// <param name="toggleState">The states (flags) in which the toggle is on.</param>
		public InputStateToggle(IInputStateProvider provider, InputState toggleState)
		{
			if (provider == null) throw new ArgumentNullException("provider");
			_provider = provider;
			_states = toggleState;
			provider.InputStateChanged += OnInputStateChanged;
			Refresh();
		}

		#endregion

		#region Properties

		/// <summary>The states in which the toggle is on.</summary>
		public InputState States
		{
			get { return _states; }
		}

		#endregion

		#region Methods

		private void Refresh()
		{
			IsOn = (_provider.InputState & _states) != 0;
		}

		private void OnInputStateChanged(object sender, ValueChangedEventArgs<InputState> e)
		{
			Refresh();
		}

		#endregion
	}
}
