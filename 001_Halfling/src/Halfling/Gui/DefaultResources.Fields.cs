using Halfling.Graphics;

namespace Halfling.Gui
{
	// The textures that DefaultResources.cs loads in its static constructor; the default widgets copy them.
	public static partial class DefaultResources
	{
		#region Properties

		/// <summary>Gets the arrow pointing left (scroll bar buttons).</summary>
		public static Texture ArrowLeft { get; private set; }

		/// <summary>Gets the arrow pointing right (sub-menus, scroll bar buttons).</summary>
		public static Texture ArrowRight { get; private set; }

		/// <summary>Gets the arrow pointing up (drop lists, scroll bar buttons).</summary>
		public static Texture ArrowUp { get; private set; }

		/// <summary>Gets the arrow pointing down (drop lists, tree items, scroll bar buttons).</summary>
		public static Texture ArrowDown { get; private set; }

		/// <summary>Gets the checked check box mark.</summary>
		public static Texture CheckFull { get; private set; }

		/// <summary>Gets the unchecked check box.</summary>
		public static Texture CheckEmpty { get; private set; }

		/// <summary>Gets the selected radio button mark.</summary>
		public static Texture RadioFull { get; private set; }

		/// <summary>Gets the unselected radio button.</summary>
		public static Texture RadioEmpty { get; private set; }

		#endregion
	}
}
