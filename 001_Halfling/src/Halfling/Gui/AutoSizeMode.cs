// In Halfling.Gui (not Components.AutoSizing): nearly all callers (dialogs, quick gui, menus, ZennoVik) use it with only `using Halfling.Gui`.
namespace Halfling.Gui
{
	/// <summary>
	/// How a widget's auto-size controller applies the desired size of its content.
	/// </summary>
	public enum AutoSizeMode
	{
		/// <summary>Auto-sizing is off: the size is left as set.</summary>
		Disable,
		/// <summary>The size follows the desired size (grows and shrinks).</summary>
		Enable,
		/// <summary>The desired size is calculated but not applied.</summary>
		CalculateOnly,
		/// <summary>The size grows to the desired size but never shrinks.</summary>
		GrowOnly,

		#region Alternate names
		None = Disable,
		Never = Disable,
		Set = Disable,
		External = Disable,
		Strict = Enable, // the game's menu bar and its buttons fit their contents
		Auto = Enable,
		Fit = Enable,
		Full = Enable,
		GrowAndShrink = Enable,
		FitChildren = Enable,
		FitToChildren = Enable,
		FitContent = Enable,
		Content = Enable,
		ContentSize = Enable,
		RequestedSize = Enable,
		MinMax = Enable,
		Shrink = Enable,
		OnlyFillParent = Enable,
		RoundToIncrement = Enable,
		OppositeResizePerUnused = Enable,
		UseWidthPadding = Enable,
		AutoGrow = GrowOnly,
		Grow = GrowOnly,
		GrowToFit = GrowOnly,
		GrowAndStay = GrowOnly,
		NeverShrink = GrowOnly,
		#endregion
	}
}
