using System.Collections.Generic;

namespace Halfling.Gui.Layout
{
	// State of LayoutCenterAlgorithm.RowOrColumn, whose members are in LayoutCenterAlgorithm.cs.
	public partial class LayoutCenterAlgorithm
	{
		private partial class RowOrColumn
		{
			#region Properties

			/// <summary>The widgets of the row or column, in layout order.</summary>
			public List<Widget> Widgets { get; }

			/// <summary>The width of the row or column, padding included.</summary>
			public float Width { get; private set; }

			/// <summary>The height of the row or column, padding included.</summary>
			public float Height { get; private set; }

			#endregion
		}
	}
}
