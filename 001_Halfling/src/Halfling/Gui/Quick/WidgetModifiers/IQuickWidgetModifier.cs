/*
 * Untyped modifier form, which takes the widget as a plain object.
 */
using System;

namespace Halfling.Gui.Quick.WidgetModifiers
{
	public interface IQuickWidgetModifier
	{
		void Modify(Object widget);
	}
}
