/*
 * Exposes read-only text plus an event reporting each change to it.
 */
using System;

namespace Halfling.Gui.Components.Text
{
	public interface ITextProvider
	{
		event EventHandler<ValueChangedEventArgs<String>> TextChanged;

		string Text
		{
			get;
		}
	}
}
