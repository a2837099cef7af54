using System;

namespace Halfling.Gui
{
	/// <summary>
	/// Keeps which of its <see cref="ISelectable"/> objects are selected.
	/// </summary>
	public interface ISelector
	{
		/// <summary>
		/// Whether <paramref name="obj"/> is selected.
		/// </summary>
		bool GetSelected(ISelectable obj);

		/// <summary>
		/// Selects or deselects <paramref name="obj"/>.
		/// </summary>
		/// <returns><c>false</c> when the selection limits refused the change.</returns>
		bool SetSelected(ISelectable obj, bool value);

		void SubscribeSelectionChanged(ISelectable obj, EventHandler<SelectionEventArgs> handler);

		void UnsubscribeSelectionChanged(ISelectable obj, EventHandler<SelectionEventArgs> handler);
	}
}
