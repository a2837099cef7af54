namespace Halfling.Gui.Components.AutoSizing
{
	/// <summary>
	/// How several desired sizes are combined into one.
	/// </summary>
	public enum DesiredSizeMultiOperation
	{
		/// <summary>The sizes are summed.</summary>
		Add,
		/// <summary>The largest size wins.</summary>
		Max,
		/// <summary>The smallest size wins.</summary>
		Min,
	}
}
