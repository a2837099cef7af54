/*
 * Holds a text string and raises TextChanged with the old and new text only when a set changes it.
 */
using System;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Text
{
	public partial class SimpleTextProvider
	{
		public event EventHandler<ValueChangedEventArgs<string>> TextChanged;

		public string Text
		{
			get => this._text;
			set
			{
				// String inequality compares contents, so assigning equal text raises nothing.
				if (value != this._text)
				{
					var oldValue = this._text;
					this._text = value;
					this.TextChanged?.Invoke(this._sender, new ValueChangedEventArgs<string>(oldValue, this._text));
				}
			}
		}

		public SimpleTextProvider(string text, object sender)
		{
			// A null sender makes the provider itself the event sender.
			_sender = sender ?? this;
			_text = text;
		}
	}
}
