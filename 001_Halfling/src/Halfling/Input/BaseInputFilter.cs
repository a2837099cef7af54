namespace Halfling.Input
{
	public abstract class BaseInputFilter
	{
		protected BaseInputFilter()
		{
			
		}
		
		public virtual void FilterIsDown(InputButtonID id, InputButton btn, ref bool isDown)
		{
			// Default is to filter as both isDown and wasDown, since that's most likely to be
			//  what someone overriding this would need to do.
			// However, feel free to override FilterWasDown separately if you need to.
			FilterIsDownOrWasDown(id, btn, ref isDown);
		}

		public virtual void FilterWasDown(InputButtonID id, InputButton btn, ref bool wasDown)
		{
			// Default is to filter as both isDown and wasDown, since that's most likely to be
			//  what someone overriding this would need to do.
			// However, feel free to override FilterWasDown separately if you need to.
			FilterIsDownOrWasDown(id, btn, ref wasDown);
		}

		public virtual void FilterValue(InputAxisID id, InputAxis axis, ref float value)
		{
			// Default is to filter as both value and prevValue, since that's most likely to be
			//  what someone overriding this would need to do.
			// However, feel free to override FilterPrevValue separately if you need to.
			FilterValueOrPrevValue(id, axis, ref value);
		}
		
		public virtual void FilterPrevValue(InputAxisID id, InputAxis axis, ref float prevValue)
		{
			// Default is to filter as both value and prevValue, since that's most likely to be
			//  what someone overriding this would need to do.
			// However, feel free to override FilterPrevValue separately if you need to.
			FilterValueOrPrevValue(id, axis, ref prevValue);
		}

		public virtual void FilterValue(InputIntAxisID id, InputIntAxis axis, ref int value)
		{
			// Default is to filter as both value and prevValue, since that's most likely to be
			//  what someone overriding this would need to do.
			// However, feel free to override FilterPrevValue separately if you need to.
			FilterValueOrPrevValue(id, axis, ref value);
		}

		public virtual void FilterPrevValue(InputIntAxisID id, InputIntAxis axis, ref int prevValue)
		{
			// Default is to filter as both value and prevValue, since that's most likely to be
			//  what someone overriding this would need to do.
			// However, feel free to override FilterPrevValue separately if you need to.
			FilterValueOrPrevValue(id, axis, ref prevValue);
		}


		protected virtual void FilterIsDownOrWasDown(InputButtonID id, InputButton btn, ref bool down)
		{
			// Do nothing
		}

		protected virtual void FilterValueOrPrevValue(InputAxisID id, InputAxis axis, ref float value)
		{
			// Do nothing
		}

		protected virtual void FilterValueOrPrevValue(InputIntAxisID id, InputIntAxis axis, ref int value)
		{
			// Do nothing
		}
	}
}
