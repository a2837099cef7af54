using System;
using Halfling.Gui.Components.Focus;

namespace Halfling.Gui.Components.Toggles
{
	/// <summary>
	/// A toggle that is on while a focus state provider has (or, with focusState false, has not) the focus
	/// (e.g. shows a sub-menu's highlighted look while its menu is open).
	/// </summary>
	public class FocusStateToggle : BaseToggle, IToggle
	{
		#region Fields

		private readonly IFocusStateProvider _provider;
		private readonly bool _focusState;

		#endregion

		#region Constructor

		/// <param name="focusStateProvider">The provider to follow.</param>
		/// <param name="focusState">Whether the toggle is on while the provider is focused (true) or while it is not (false).</param>
		public FocusStateToggle(IFocusStateProvider focusStateProvider, bool focusState)
		{
			if (focusStateProvider == null) throw new ArgumentNullException(nameof(focusStateProvider));
			_provider = focusStateProvider;
			_focusState = focusState;
			_provider.Focused += OnFocusChanged;
			_provider.Defocused += OnFocusChanged;
			OnFocusChanged(null, null);
		}

		#endregion

		#region Methods

		private void OnFocusChanged(object sender, EventArgs e)
		{
			IsOn = _provider.IsFocused == _focusState;
		}

		#endregion
	}
}
