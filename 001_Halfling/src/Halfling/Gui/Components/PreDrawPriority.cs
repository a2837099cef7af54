namespace Halfling.Gui.Components
{
	/// <summary>
	/// Call orders for one-time pre-draw callbacks of widget components (lower runs first). Animators run at 500,
	/// render-tree refreshes at 600 (as the text renderer does), completions at 700.
	/// </summary>
	public static class PreDrawPriority
	{
		#region Constants

		/// <summary>Order of the callbacks that rebuild a widget's render tree nodes from its current state.</summary>
		public const int UpdateWidgetRenderTree = 600;

		#endregion
	}
}
