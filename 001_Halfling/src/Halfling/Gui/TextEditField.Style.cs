namespace Halfling.Gui
{
	// The styles a text edit field can be created with (its defaults: DefaultSingleLine and the others).
	public partial class TextEditField
	{
		/// <summary>Which default settings a new text edit field takes.</summary>
		public enum Style
		{
			/// <summary>One line, scrolling horizontally.</summary>
			SingleLine,
			/// <summary>One line whose characters are shown masked.</summary>
			SingleLinePassword,
			/// <summary>Several lines, scrolling in both directions.</summary>
			MultiLine,
			/// <summary>Several lines wrapped to the field's width.</summary>
			MultiLineWrapped,

			Normal = SingleLine,
			Single = SingleLine,
		}

		/// <summary>A single line field with the default settings (<see cref="Style.SingleLine"/>).</summary>
		public TextEditField()
			: this(Style.SingleLine)
		{
		}

		/// <summary>Same values as <see cref="Style"/>, under another name.</summary>
		public enum Mode
		{
			SingleLine = Style.SingleLine,
			SingleLinePassword = Style.SingleLinePassword,
			MultiLine = Style.MultiLine,
			MultiLineWrapped = Style.MultiLineWrapped,
		}
	}
}
