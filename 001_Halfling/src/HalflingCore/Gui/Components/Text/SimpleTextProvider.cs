using System;

namespace Halfling.Gui.Components.Text
{
	public partial class SimpleTextProvider
	{
		//
		// Declarations
		//

		/// <summary>
		/// Raised when the value of the text (<see cref="Text"/>) changes.  This includes when the
		/// text is set to null or initialized to a non-null value.
		/// </summary>
		public event EventHandler<Events.ValueChangedEventArgs<String>> TextChanged;

		//
		// Properties
		//

		/// <summary>
		/// The text of the text provider.
		/// </summary>
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				if (value != _text)
				{
					var oldText = _text;

					_text = value;

					var textChanged = TextChanged;
					if (textChanged != null)
						textChanged(_sender, new Events.ValueChangedEventArgs<String>(oldText, _text));
				}
			}
		}

		//
		// Constructor
		//

		/// <summary>
		/// Inits an instance of the type.
		/// </summary>
		/// <param name="text">Initial text value, may be null.</param>
		/// <param name="sender">
		/// Sender of notifications about changes to the text in the text provider. If null then
		/// defaults to the instance of the type itself.
		/// </param>
		public SimpleTextProvider(String text, object sender)
		{
			_sender = sender ?? this;
			_text = text;
		}
	}
}
