using System;
using Halfling.Gui.Components.Selection;

namespace Halfling.Gui.Components.Toggles
{
	/// <summary>
	/// A toggle that is on while a selection state provider is (or, with selectionState false, is not) selected.
	/// </summary>
	public class SelectionStateToggle : BaseToggle
	{
		private readonly ISelectionStateProvider _provider;
		private readonly bool _selectionState;

		public SelectionStateToggle(ISelectionStateProvider selectionStateProvider, bool selectionState)
		{
			if (selectionStateProvider == null) throw new ArgumentNullException(nameof(selectionStateProvider));
			_provider = selectionStateProvider;
			_selectionState = selectionState;
			_provider.Selected += OnSelectionChanged;
			_provider.Deselected += OnSelectionChanged;
			OnSelectionChanged(null, null);
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			IsOn = _provider.IsSelected == _selectionState;
		}
	}
}
