namespace Halfling.Gui
{
	/// <summary>
	/// When a scroll box shows its scroll bars.
	/// </summary>
	public enum ScrollBarShowMode
	{
		Never,
		WhenNeeded,
		Always,

		#region Alternate names
		Hide = Never,
		HideShow = Never,
		ShowHide = Always,
		WhenContentTooLarge = WhenNeeded,
		Dynamic = WhenNeeded,
		Conditional = WhenNeeded,
		Automatic = WhenNeeded,
		AsNeeded = WhenNeeded,
		#endregion
	}
}
