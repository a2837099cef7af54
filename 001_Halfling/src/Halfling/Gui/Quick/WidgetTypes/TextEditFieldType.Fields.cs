/*
 * Gives each of the four TextEditField quick widget types (single-line, password, multi-line and
 * wrapped multi-line) its own static TextEditField field and a get-only static Instance property;
 * the fields are per class, so the four never share one.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	public static partial class TextEditFieldType
	{
		public partial class SingleLine : IQuickWidgetType<TextEditField>
		{
			private static TextEditField p_defaultSingleLine;
			public static SingleLine Instance { get; }
		}

		public partial class SingleLinePassword : IQuickWidgetType<TextEditField>
		{
			private static TextEditField p_defaultSingleLinePassword;
			public static SingleLinePassword Instance { get; }
		}

		public partial class MultiLine : IQuickWidgetType<TextEditField>
		{
			private static TextEditField p_defaultMultiLine;
			public static MultiLine Instance { get; }
		}

		public partial class MultiLineWrapped : IQuickWidgetType<TextEditField>
		{
			private static TextEditField p_defaultMultiLineWrapped;
			public static MultiLineWrapped Instance { get; }
		}
	}
}
