using System.Collections.Generic;

namespace Halfling.Input
{
	public partial class BlockingInputFilter
	{
		#region Properties

		/// <summary>Button IDs whose presses this filter hides.</summary>
		public HashSet<InputButtonID> InputButtonIDs { get; private set; }

		/// <summary>Axis IDs whose values this filter zeroes.</summary>
		public HashSet<InputAxisID> InputAxisIDs { get; private set; }

		/// <summary>Int axis IDs whose values this filter zeroes.</summary>
		public HashSet<InputIntAxisID> InputIntAxisIDs { get; private set; }

		/// <summary>Buttons whose state this filter always reports as up.</summary>
		public HashSet<InputButton> InputButtons { get; private set; }

		/// <summary>Axes whose values this filter always reports as zero.</summary>
		public HashSet<InputAxis> InputAxises { get; private set; }

		/// <summary>Int axes whose values this filter always reports as zero.</summary>
		public HashSet<InputIntAxis> InputIntAxises { get; private set; }

		#endregion
	}
}
