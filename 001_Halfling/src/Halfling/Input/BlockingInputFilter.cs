/*
 * Blocks input by forcing button states to false and axis values to zero when the queried ID or
 * input is in one of six sets, which start empty.
 */
using System.Collections.Generic;

namespace Halfling.Input
{
	public partial class BlockingInputFilter : BaseInputFilter
	{
		public BlockingInputFilter()
		{
			InputButtonIDs = new HashSet<InputButtonID>();
			InputAxisIDs = new HashSet<InputAxisID>();
			InputIntAxisIDs = new HashSet<InputIntAxisID>();
			InputButtons = new HashSet<InputButton>();
			InputAxises = new HashSet<InputAxis>();
			InputIntAxises = new HashSet<InputIntAxis>();
		}

		protected override void FilterIsDownOrWasDown(InputButtonID id, InputButton btn, ref bool down)
		{
			// A blocked ID clears the state only when it is down, while a blocked button clears it
			// regardless, so either way it reads as not pressed.
			if((down && InputButtonIDs.Contains(id)) || InputButtons.Contains(btn))
				down = false;
		}

		protected override void FilterValueOrPrevValue(InputAxisID id, InputAxis axis, ref float value)
		{
			if ((!value.Equals(0) && InputAxisIDs.Contains(id)) || InputAxises.Contains(axis))
				value = 0;
		}

		protected override void FilterValueOrPrevValue(InputIntAxisID id, InputIntAxis axis, ref int value)
		{
			if ((!value.Equals(0) && InputIntAxisIDs.Contains(id)) || InputIntAxises.Contains(axis))
				value = 0;
		}
	}
}
