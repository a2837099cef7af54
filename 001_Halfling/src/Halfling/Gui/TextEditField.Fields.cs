using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Text;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Gui
{
	// State of the text field whose members are in TextEditField.cs.
	public partial class TextEditField
	{
		#region Fields

		private static TextEditField p_defaultSingleLine;
		private static TextEditField p_defaultSingleLinePassword;
		private static TextEditField p_defaultMultiLine;
		private static TextEditField p_defaultMultiLineWrapped;

		private readonly Repeater _scrollRepeater;
		private readonly InputFilter _inputFilter;

		#endregion

		#region Properties

		/// <summary>The widget inside the scroll box that holds and edits the text.</summary>
		public TextFieldWidget InternalTextField { get; private set; }

		/// <summary>
		/// If true, while the field has the focus the GUI root filters out the keys it uses (typing, caret and clipboard
		/// keys) for everything else.
		/// </summary>
		[Serialize(Optional = true)]
		public bool BlockOtherInputWhileFocused { get; set; } = true;

		#endregion

		public partial class TextFieldWidget : IModifiableTextProvider
		{
			#region Fields

			private static TextFieldWidget p_default;

			private string p_text;
			private int p_maxTextLength;

			#endregion

			#region Components

			public WidgetInputStateCursors Cursors { get; private set; }
			public WidgetTextRenderer StateEnabledTextRenderer { get; private set; }
			public WidgetTextRenderer StateDisabledTextRenderer { get; private set; }
			public WidgetMouseFocusController FocusController { get; private set; }
			public WidgetFocusStateAudio FocusStateAudio { get; private set; }
			public TextSelectionProvider TextSelection { get; private set; }
			public WidgetMouseTextSelector MouseTextSelector { get; private set; }
			public WidgetKeyboardTextSelector KeyboardTextSelector { get; private set; }
			public WidgetTextSelectionRenderer TextSelectionRenderer { get; private set; }
			public WidgetTextCaretRenderer TextCaretRenderer { get; private set; }
			public WidgetTextEditController TextEditController { get; private set; }
			public WidgetTextClipboardController ClipboardController { get; private set; }

			#endregion
		}

		private partial class InputFilter
		{
			private readonly WidgetKeyboardTextSelector _keyboardTextSelector;
			private readonly WidgetTextClipboardController _clipboardController;
		}
	}
}
