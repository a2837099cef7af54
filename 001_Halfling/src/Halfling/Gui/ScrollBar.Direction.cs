namespace Halfling.Gui
{
	public partial class ScrollBar
	{
		/// <summary>
		/// Which way a scroll bar lies (the defaults it copies its settings from depend on it).
		/// </summary>
		public enum Direction
		{
			Horizontal,
			Vertical,
			/// <summary>Horizontal, increasing to the right (the name ZennoVik's sliders use).</summary>
			Right = Horizontal,
		}
	}
}
