namespace Halfling.Gui
{
	/// <summary>
	/// Something that a <see cref="ISelector"/> (such as a <see cref="SelectionGroup{T}"/>) can select.
	/// </summary>
	public interface ISelectable
	{
		/// <summary>
		/// The selector this object belongs to; a <see cref="SelectionGroup{T}"/> sets it when the object is added
		/// and clears it when the object is removed.
		/// </summary>
		ISelector SettableSelector { get; set; }
	}
}
