/*
 * Builds a scrollable text-editing widget by placing one inner TextFieldWidget inside a ScrollBox.
 * The inner widget owns the text and a set of components for rendering, caret, selection, focus,
 * editing and clipboard, and the outer field exposes them through pass-through properties.
 * Scrolling does not move the child; both text renderers are offset by the negated scroll bar
 * values. Selection changes and mouse drags call ScrollToCaretLoc so the caret stays visible.
 * While focused, the field can install an InputFilter on the root that blocks other keys. Lazily
 * built static presets for single-line, password, multi-line and wrapped styles seed new
 * instances.
 */
using System;
using System.Dynamic;
using System.Linq;
using Halfling.Events;
using Halfling.Exceptions;
using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Toggles;
using Halfling.Gui.Components.Values;
using Halfling.Gui.Widgets;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Timing;
using Halfling.Utility;
using Halfling.Windows;

using Vector2D = Halfling.Geometry.Vector2D;
using Color = Halfling.Graphics.Color;
using CharacterMask = Halfling.Graphics.Text.CharacterMask;
using HAlignment = Halfling.Graphics.Text.HAlignment;
using VAlignment = Halfling.Graphics.Text.VAlignment;
using OversizeMode = Halfling.Graphics.Text.OversizeMode;

namespace Halfling.Gui {
	/// <summary>
	/// A single- or multi-line text field.
	/// </summary>
	/// <remarks>
	/// For single-line text fields, keep in mind that <see cref="ScrollBox.HorizontalScrollBar"/> has a constant
	/// height by default (it depends on its graphics set: if its height is 12 px, the horizontal scroll bar's height will
	/// always be 12 px), whereas the vertical scroll bar will always have its width set to match the height of the
	/// horizontal scroll bar. This way, you can set <see cref="T:Halfling.Gui.Widget" />.Height for single-line text fields
	/// to specify the entire widget's height, and have the framework automatically calculate the desired vertical scroll
	/// bar width, which is what you want.
	/// </remarks>
	[SerializeContent(Explicit = true)]
	public partial class TextEditField : ScrollBox, ITextEditProperties {
		#region Inner types
		[SerializeContent(Explicit = true)]
		public partial class TextFieldWidget : DynamicWidget {
			/// <summary>
			/// Raised by the Text setter only when the stored text actually changes, with the old
			/// and new strings.
			/// </summary>
			public event EventHandler<ValueChangedEventArgs<string>> TextChanged;

			/// <summary>
			/// Lazily builds and caches the preset that the parameterless constructor copies from;
			/// assigning null makes the next read rebuild it.
			/// </summary>
			public static TextFieldWidget Default {
				get {
					if (p_default == null) {
						// Built with a null source, because the parameterless constructor reads
						// Default and would otherwise recurse.
						p_default = new TextFieldWidget(null);
						p_default.CopySettingsFrom(DynamicWidget.Default);

						p_default.AnchorRect = AnchorPresets.Fill;
						// Only the center sprite is drawn in each state; highlighted and pressed
						// then copy the normal slice, and disabled gets a translucent grey tint.
						p_default.StateNormalNineSlice.Flags = NineSliceFlags.Center;
						p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
						p_default.StatePressedNineSlice.Flags = NineSliceFlags.Center;
						p_default.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
						p_default.StateNormalNineSlice.CenterSprite.VertexColor = Color.White;
						p_default.StateHighlightedNineSlice.CopySettingsFrom(p_default.StateNormalNineSlice);
						p_default.StatePressedNineSlice.CopySettingsFrom(p_default.StateNormalNineSlice);
						p_default.StateDisabledNineSlice.CenterSprite.VertexColor = new Color(0.8f, 0.8f, 0.8f, 0.8f);

						p_default.StateEnabledTextRenderer.Color = Color.Black;
						p_default.StateEnabledTextRenderer.HAlignment = HAlignment.Left;
						p_default.StateEnabledTextRenderer.VAlignment = VAlignment.Top;
						p_default.StateEnabledTextRenderer.OversizeMode = OversizeMode.None;
						p_default.StateEnabledTextRenderer.XmlFormatting = false;
						p_default.StateEnabledTextRenderer.Padding = new Borders(3);
						p_default.StateEnabledTextRenderer.Clip = true;

						p_default.StateDisabledTextRenderer.Color = Color.Gray;
						p_default.StateDisabledTextRenderer.HAlignment = HAlignment.Left;
						p_default.StateDisabledTextRenderer.VAlignment = VAlignment.Top;
						p_default.StateDisabledTextRenderer.OversizeMode = OversizeMode.None;
						p_default.StateDisabledTextRenderer.XmlFormatting = false;
						p_default.StateDisabledTextRenderer.Padding = new Borders(3);
						p_default.StateDisabledTextRenderer.Clip = true;

						// Reading Default for the first time needs App.Window, since the I-beam
						// cursor comes from the window's OS cursors.
						Cursor mouseCursor = App.Window.Cursors.GetOSCursor(OSCursor.IBeam);
						p_default.Cursors.HighlightedCursor = mouseCursor;
						p_default.Cursors.PressedCursor = mouseCursor;

						p_default.TextSelectionRenderer.HighlightColor = Color.Gray;
						p_default.TextSelectionRenderer.Clip = true;

						p_default.TextCaretRenderer.CaretColor = Color.Black;
						p_default.TextCaretRenderer.CaretWidth = 2;
						p_default.TextCaretRenderer.Clip = true;

						// The shared default rejects newlines; the multi-line presets set this
						// filter back to null.
						p_default.TextEditController.CharFilter = CharFilters.NonNewline;

						p_default.FocusController.EnableClickInsideToFocus = true;
						p_default.FocusController.EnableClickOutsideToDefocus = true;

						// Desired size is computed but does not resize the widget itself.
						p_default.AutoSize.AutoWidthMode = AutoSizeMode.CalculateOnly;
						p_default.AutoSize.AutoHeightMode = AutoSizeMode.CalculateOnly;
					}
					return p_default;
				}
				set { p_default = value; }
			}

			[Serialize(Optional = true)]
			public string Text {
				get { return p_text; }
				set {
					// Null is rejected; use an empty string to clear the field.
					if (value == null) {
						throw new ArgumentNullException("value");
					}

					// Over-long input is cut rather than refused; for example, with MaxTextLength
					// 5, "abcdefg" is stored as "abcde".
					if (value.Length > MaxTextLength) {
						value = value.Remove(MaxTextLength);
					}
					// Both renderers get the new text before p_text changes, so TextChanged
					// handlers see renderers that already match the new text.
					if (value != p_text) {
						string oldText = p_text;
						StateEnabledTextRenderer.Text = value;
						StateDisabledTextRenderer.Text = value;
						p_text = value;
						TextChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldText, Text));
					}
				}
			}

			[Serialize(Optional = true)]
			public int MaxTextLength {
				get { return p_maxTextLength; }
				set {
					// Zero is allowed and forces empty text; negative values throw.
					if (value < 0) {
						throw new ArgumentOutOfRangeException("value");
					}
					p_maxTextLength = value;
					// Shrinking the limit truncates through the Text setter, so TextChanged fires;
					// for example, "hello" with a new limit of 3 becomes "hel".
					if (Text.Length > value) {
						Text = Text.Remove(value);
					}
				}
			}

			/// <summary>
			/// A null source leaves the hard-wired initial values: empty text, no length limit and
			/// freshly built components.
			/// </summary>
			public TextFieldWidget(TextFieldWidget copySettingsFrom): base(null) {
				p_text = "";
				p_maxTextLength = Int32.MaxValue;

				// Components are created in dependency order, since the selectors, renderers and
				// controllers take the text renderer, selection provider or edit controller built
				// before them.
				Cursors = new WidgetInputStateCursors(InputStateController);     Components.Add(Cursors);
				StateEnabledTextRenderer  = new WidgetTextRenderer(StateNormalNineSlice);   Components.Add(StateEnabledTextRenderer);
				StateDisabledTextRenderer = new WidgetTextRenderer(StateDisabledNineSlice); Components.Add(StateDisabledTextRenderer);
				FocusController = new WidgetMouseFocusController(new FocusedWidgetManager()); Components.Add(FocusController);
				FocusStateAudio = new WidgetFocusStateAudio(FocusController);		Components.Add(FocusStateAudio);
				TextSelection = new TextSelectionProvider(this);
				MouseTextSelector = new WidgetMouseTextSelector(TextSelection, StateEnabledTextRenderer);          Components.Add(MouseTextSelector);
				KeyboardTextSelector = new WidgetKeyboardTextSelector(TextSelection, StateEnabledTextRenderer);    Components.Add(KeyboardTextSelector);
				TextSelectionRenderer = new WidgetTextSelectionRenderer(StateEnabledTextRenderer, TextSelection);
				// The selection renderer is inserted just ahead of the enabled text renderer in
				// the component list instead of being appended.
				Components.Insert(Components.IndexOf(StateEnabledTextRenderer), TextSelectionRenderer);
				TextCaretRenderer = new WidgetTextCaretRenderer(StateEnabledTextRenderer, TextSelection);           Components.Add(TextCaretRenderer);
				TextEditController = new WidgetTextEditController(TextSelection);                                   Components.Add(TextEditController);
				ClipboardController = new WidgetTextClipboardController(TextEditController);                         Components.Add(ClipboardController);
				
				// Selection, editing, clipboard, caret and selection rendering are switched on
				// through FocusStateToggle tied to the focus controller.
				ComponentToggles[MouseTextSelector] = new FocusStateToggle(FocusController, true);
				ComponentToggles[KeyboardTextSelector] = new FocusStateToggle(FocusController, true);
				ComponentToggles[TextEditController] = new FocusStateToggle(FocusController, true);
				ComponentToggles[ClipboardController] = new FocusStateToggle(FocusController, true);
				ComponentToggles[TextCaretRenderer] = new FocusStateToggle(FocusController, true);
				ComponentToggles[TextSelectionRenderer] = new FocusStateToggle(FocusController, true);

				// The enabled renderer is on in every input state except Disabled, and the
				// disabled renderer only in Disabled, so one of the two shows the text at a time.
				ComponentToggles[StateEnabledTextRenderer]  = new InputStateToggle(InputStateController, ~InputState.Disabled); 
				ComponentToggles[StateDisabledTextRenderer] = new InputStateToggle(InputStateController, InputState.Disabled);

				// Desired size is the largest nine-slice plus the larger of the two text
				// renderers; for example, slices up to 10x10 and text of 80x20 give 90x30.
				this.AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add, new IDesiredSizeProvider[]{
					new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, new IDesiredSizeProvider[]{
						this.StateNormalNineSlice, this.StateHighlightedNineSlice, this.StatePressedNineSlice, this.StateDisabledNineSlice
					}),
					new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, new IDesiredSizeProvider[]{
						this.StateEnabledTextRenderer, this.StateDisabledTextRenderer
					}),
				});

				if (copySettingsFrom != null) {
					CopySettingsFrom(copySettingsFrom);
				}
			}

			/// <summary>
			/// Starts from the shared Default preset instead of bare values.
			/// </summary>
			public TextFieldWidget() : this(Default) {}

			public void CopySettingsFrom(TextFieldWidget other) {
				if (other == null) {
					throw new ArgumentNullException("other");
				}

				// DoCopySettingsFrom runs the base DynamicWidget copy along with this delegate,
				// which copies each component's settings and then the text and its limit.
				this.DoCopySettingsFrom(base.CopySettingsFrom, other, delegate {
					StateEnabledTextRenderer.CopySettingsFrom(other.StateEnabledTextRenderer);
					StateDisabledTextRenderer.CopySettingsFrom(other.StateDisabledTextRenderer);
					Cursors.CopySettingsFrom(other.Cursors);
					FocusController.CopySettingsFrom(other.FocusController);
					FocusStateAudio.CopySettingsFrom(other.FocusStateAudio);
					MouseTextSelector.CopySettingsFrom(other.MouseTextSelector);
					KeyboardTextSelector.CopySettingsFrom(other.KeyboardTextSelector);
					TextSelectionRenderer.CopySettingsFrom(other.TextSelectionRenderer);
					TextCaretRenderer.CopySettingsFrom(other.TextCaretRenderer);
					TextEditController.CopySettingsFrom(other.TextEditController);
					ClipboardController.CopySettingsFrom(other.ClipboardController);
					Text = other.Text;
					MaxTextLength = other.MaxTextLength;
				});
			}
		}

		private partial class InputFilter : BaseInputFilter {
			/// <summary>
			/// Holds the keyboard selector and clipboard controller so their hotkeys can be
			/// recognised and kept from other widgets.
			/// </summary>
			public InputFilter(WidgetKeyboardTextSelector keyboardTextSelector, WidgetTextClipboardController clipboardController) {
				_keyboardTextSelector = keyboardTextSelector;
				_clipboardController = clipboardController;
			}

			/// <summary>
			/// Sets down to false for inputs that other widgets should not see while this field is
			/// focused: every non-command key, and command keys the field uses itself.
			/// </summary>
			protected override void FilterIsDownOrWasDown(InputButtonID id, Halfling.Input.InputButton btn, ref bool down) {
				// While either component reports SuppressInputFiltering, nothing is changed and
				// all input passes through.
				if (((IInputFilterSuppressor)_keyboardTextSelector).SuppressInputFiltering || ((IInputFilterSuppressor)_clipboardController).SuppressInputFiltering) {
					return;
				}

				bool isCommandKey;
				switch (id) {
					case InputButtonID.HwKeyDownArrow:
					case InputButtonID.HwKeyEnd:
					case InputButtonID.HwKeyEscape:
					case InputButtonID.HwKeyF1:
					case InputButtonID.HwKeyF2:
					case InputButtonID.HwKeyF3:
					case InputButtonID.HwKeyF4:
					case InputButtonID.HwKeyF5:
					case InputButtonID.HwKeyF6:
					case InputButtonID.HwKeyF7:
					case InputButtonID.HwKeyF8:
					case InputButtonID.HwKeyF9:
					case InputButtonID.HwKeyF10:
					case InputButtonID.HwKeyF11:
					case InputButtonID.HwKeyF12:
					case InputButtonID.HwKeyF13:
					case InputButtonID.HwKeyF14:
					case InputButtonID.HwKeyF15:
					case InputButtonID.HwKeyHome:
					case InputButtonID.HwKeyInsert:
					case InputButtonID.HwKeyLeftControl:
					case InputButtonID.HwKeyLeftArrow:
					case InputButtonID.HwKeyLeftAlt:
					case InputButtonID.HwKeyNumLock:
					case InputButtonID.HwKeyPageDown:
					case InputButtonID.HwKeyPageUp:
					case InputButtonID.HwKeyPause:
					case InputButtonID.HwKeyRightControl:
					case InputButtonID.HwKeyRightArrow:
					case InputButtonID.HwKeyRightAlt:
					case InputButtonID.HwKeyScrollLock:
					case InputButtonID.HwKeyPrintScreen:
					case InputButtonID.HwKeyUpArrow:
					case InputButtonID.HwKeyLeftCommand:
					case InputButtonID.HwKeyRightCommand:
					case InputButtonID.HwKeyApps:
					case InputButtonID.ViKeyDownArrow:
					case InputButtonID.ViKeyEnd:
					case InputButtonID.ViKeyEscape:
					case InputButtonID.ViKeyF1:
					case InputButtonID.ViKeyF2:
					case InputButtonID.ViKeyF3:
					case InputButtonID.ViKeyF4:
					case InputButtonID.ViKeyF5:
					case InputButtonID.ViKeyF6:
					case InputButtonID.ViKeyF7:
					case InputButtonID.ViKeyF8:
					case InputButtonID.ViKeyF9:
					case InputButtonID.ViKeyF10:
					case InputButtonID.ViKeyF11:
					case InputButtonID.ViKeyF12:
					case InputButtonID.ViKeyF13:
					case InputButtonID.ViKeyF14:
					case InputButtonID.ViKeyF15:
					case InputButtonID.ViKeyHome:
					case InputButtonID.ViKeyInsert:
					case InputButtonID.ViKeyControl:
					case InputButtonID.ViKeyLeftArrow:
					case InputButtonID.ViKeyAlt:
					case InputButtonID.ViKeyNumLock:
					case InputButtonID.ViKeyPageDown:
					case InputButtonID.ViKeyPageUp:
					case InputButtonID.ViKeyPause:
					case InputButtonID.ViKeyRightArrow:
					case InputButtonID.ViKeyScrollLock:
					case InputButtonID.ViKeyPrintScreen:
					case InputButtonID.ViKeyUpArrow:
					case InputButtonID.ViKeyCommand:
					case InputButtonID.ViKeyApps:
					case InputButtonID.ViKeyPlatformCmdCtrl:
					case InputButtonID.CapsLockToggle:
					case InputButtonID.NumLockToggle:
					case InputButtonID.ScrollLockToggle:
						isCommandKey = true;
						break;
					default:
						// Ids not listed above count as command keys only when their numeric value
						// is 4 or less.
						isCommandKey = (uint)id <= 4u;
						break;
				}

				// Any other key, such as a printable character, counts as typing for this field
				// and is hidden from others.
				if (!isCommandKey) {
					down = false;
					return;
				}

				// Command keys that match one of the field's own selection or clipboard bindings
				// are hidden too; other command keys, such as function keys, still reach the rest
				// of the UI.
				if (btn == _keyboardTextSelector.AppendSelectionKey ||
					btn == _keyboardTextSelector.BeginKey ||
					btn == _keyboardTextSelector.DownKey ||
					btn == _keyboardTextSelector.EndKey ||
					btn == _keyboardTextSelector.NextKey ||
					btn == _keyboardTextSelector.PrevKey ||
					btn == _keyboardTextSelector.SelectAllKey ||
					btn == _keyboardTextSelector.UpKey ||
					btn == _clipboardController.CopyHotkey ||
					btn == _clipboardController.PasteHotkey) {
					down = false;
				}
			}
		}
		#endregion

		/// <summary>
		/// Lazily built single-line preset: the ScrollBox default with a height of 28 and the
		/// default inner field, with both scroll bars never shown and deactivated.
		/// </summary>
		public static TextEditField DefaultSingleLine {
			get {
				if (p_defaultSingleLine == null) {
					// Built with a null source so the constructor does not read this preset while
					// it is still being built.
					p_defaultSingleLine = new TextEditField(null);
					p_defaultSingleLine.CopySettingsFrom<Widget>(ScrollBox.Default);
					p_defaultSingleLine.Height = 28f;
					p_defaultSingleLine.InternalTextField.CopySettingsFrom(TextFieldWidget.Default);
					p_defaultSingleLine.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
					p_defaultSingleLine.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
					p_defaultSingleLine.HorizontalScrollBar.SelfActive = false;
					p_defaultSingleLine.VerticalScrollBar.SelfActive = false;
				}
				return p_defaultSingleLine;
			}
			set { p_defaultSingleLine = value;}
		}

		/// <summary>
		/// Same as the single-line preset, but every displayed character is masked and clipboard
		/// copy is disabled.
		/// </summary>
		public static TextEditField DefaultSingleLinePassword {
			get {
				if (p_defaultSingleLinePassword == null) {
					p_defaultSingleLinePassword = new TextEditField(null);
					p_defaultSingleLinePassword.CopySettingsFrom<Widget>(ScrollBox.Default);
					p_defaultSingleLinePassword.Height = 28f;
					p_defaultSingleLinePassword.InternalTextField.CopySettingsFrom(TextFieldWidget.Default);
					p_defaultSingleLinePassword.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
					p_defaultSingleLinePassword.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
					p_defaultSingleLinePassword.HorizontalScrollBar.SelfActive = false;
					p_defaultSingleLinePassword.VerticalScrollBar.SelfActive = false;
					// Every character is drawn as '*'; the stored Text keeps the real characters.
					p_defaultSingleLinePassword.CharacterMask = new CharacterMask(c => '*');
					p_defaultSingleLinePassword.ClipboardController.AllowCopy = false;
				}
				return p_defaultSingleLinePassword;
			}
			set { p_defaultSingleLinePassword = value; }
		}

		/// <summary>
		/// Multi-line preset: the newline filter is removed and both scroll bars are always shown;
		/// no height is set, unlike the single-line presets.
		/// </summary>
		public static TextEditField DefaultMultiLine {
			get {
				if (p_defaultMultiLine == null) {
					p_defaultMultiLine = new TextEditField(null);
					p_defaultMultiLine.CopySettingsFrom<Widget>(ScrollBox.Default);
					p_defaultMultiLine.InternalTextField.CopySettingsFrom(TextFieldWidget.Default);
					p_defaultMultiLine.TextEditController.CharFilter = null;
					p_defaultMultiLine.ScrollBarController.ShowVertical = ScrollBarShowMode.Always;
					p_defaultMultiLine.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Always;
				}
				return p_defaultMultiLine;
			}
			set { p_defaultMultiLine = value; }
		}

		/// <summary>
		/// Multi-line preset whose text wraps inside the width, so only the vertical scroll bar is
		/// shown and the horizontal one is deactivated.
		/// </summary>
		public static TextEditField DefaultMultiLineWrapped {
			get {
				if (p_defaultMultiLineWrapped == null) {
					p_defaultMultiLineWrapped = new TextEditField(null);
					p_defaultMultiLineWrapped.CopySettingsFrom<Widget>(ScrollBox.Default);
					p_defaultMultiLineWrapped.InternalTextField.CopySettingsFrom(TextFieldWidget.Default);
					p_defaultMultiLineWrapped.StateEnabledTextRenderer.OversizeMode = OversizeMode.Wrap;
					p_defaultMultiLineWrapped.StateDisabledTextRenderer.OversizeMode = OversizeMode.Wrap;
					p_defaultMultiLineWrapped.TextEditController.CharFilter = null;
					p_defaultMultiLineWrapped.ScrollBarController.ShowVertical = ScrollBarShowMode.Always;
					p_defaultMultiLineWrapped.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
					p_defaultMultiLineWrapped.HorizontalScrollBar.SelfActive = false;
				}
				return p_defaultMultiLineWrapped;
			}
			set { p_defaultMultiLineWrapped = value; }
		}

		#region Properties
		/// <summary>
		/// Subscribes to the inner field only while at least one outer handler is attached, and
		/// detaches again when the last one is removed.
		/// </summary>
		public event EventHandler<global::Halfling.Events.ValueChangedEventArgs<string>> TextChanged {
			add {
				if (e_textChanged == null) this.InternalTextField.TextChanged += OnInternalTextChanged;
				e_textChanged += value;
			}
			remove {
				e_textChanged -= value;
				if (e_textChanged == null) this.InternalTextField.TextChanged -= OnInternalTextChanged;
			}
		}
		/// <summary>
		/// Outer subscribers are kept here instead of on the inner field's event.
		/// </summary>
		private EventHandler<global::Halfling.Events.ValueChangedEventArgs<string>> e_textChanged;
		// The inner field's text provider event uses the engine-wide ValueChangedEventArgs; callers of the field take Halfling.Events'.
		private void OnInternalTextChanged(object sender, ValueChangedEventArgs<string> e) {
			// The inner widget is passed on as sender, not this outer field.
			e_textChanged?.Invoke(sender, new global::Halfling.Events.ValueChangedEventArgs<string>(e.OldValue, e.NewValue));
		}
		
		/// <summary>
		/// Graphics for when the widget is in a state in which it can accept keyboard input.
		/// </summary>
		public WidgetTextRenderer StateEnabledTextRenderer => InternalTextField.StateEnabledTextRenderer;

		/// <summary>
		/// Graphics for when the widget is in a state in which it cannot accept keyboard input.
		/// </summary>
		public WidgetTextRenderer StateDisabledTextRenderer => InternalTextField.StateDisabledTextRenderer;
		
		/// <summary>
		/// Cursors for each input state.
		/// </summary>
		public WidgetInputStateCursors Cursors => InternalTextField.Cursors;

		/// <summary>
		/// Controls the widget focus/defocus states.
		/// </summary>
		public WidgetMouseFocusController FocusController => InternalTextField.FocusController;

		/// <summary>
		/// The current text selection from <see cref="Text"/>.
		/// </summary>
		public TextSelectionProvider TextSelection => InternalTextField.TextSelection;

		/// <summary>
		/// Controls selecting text with the mouse.
		/// </summary>
		public WidgetMouseTextSelector MouseTextSelector => InternalTextField.MouseTextSelector;

		/// <summary>
		/// Controls selecting text with the keyboard.
		/// </summary>
		public WidgetKeyboardTextSelector KeyboardTextSelector => InternalTextField.KeyboardTextSelector;
		
		/// <summary>
		/// Renders the selection rect for <see cref="TextSelection"/>.
		/// </summary>
		public WidgetTextSelectionRenderer TextSelectionRenderer => InternalTextField.TextSelectionRenderer;

		/// <summary>
		/// Renders the edit caret and the mouse caret.
		/// </summary>
		public WidgetTextCaretRenderer TextCaretRenderer => InternalTextField.TextCaretRenderer;

		/// <summary>
		/// Controls adding and removing characters from <see cref="Text"/>.
		/// </summary>
		public WidgetTextEditController TextEditController => InternalTextField.TextEditController;

		/// <summary>
		/// Controls cut/copy/paste for <see cref="Text"/>.
		/// </summary>
		public WidgetTextClipboardController ClipboardController => InternalTextField.ClipboardController;

		/// <summary>
		/// The text in this widget.
		/// </summary>
		public string Text {
			// Reads and writes go straight to the inner widget, so its truncation, null check and
			// change event apply.
			get { return InternalTextField.Text; }
			set { InternalTextField.Text = value; }
		}

		/// <summary>
		/// The maximum number of characters that can be contained within <see cref="Text"/>.
		/// </summary>
		public int MaxTextLength {
			get { return InternalTextField.MaxTextLength; }
			set { InternalTextField.MaxTextLength = value; }
		}

		/// <summary>
		/// A special filter for <see cref="Text"/>. Anything displayed within this text field will go through this filter.
		/// </summary>
		public CharacterMask CharacterMask {
			set {
				// Enabled and disabled renderers get the same mask, so masked text stays hidden in
				// either state.
				this.StateEnabledTextRenderer.CharacterMask = value;
				this.StateDisabledTextRenderer.CharacterMask = value;
			}
		}

		CharFilter ITextEditProperties.CharFilter {
			// Implemented explicitly, so this is only reachable through ITextEditProperties; it
			// forwards to the inner edit controller.
			get { return InternalTextField.TextEditController.CharFilter; }
			set { InternalTextField.TextEditController.CharFilter = value; }
		}
		#endregion

		/// <summary>
		/// Sets up the parts every instance shares, then copies settings from the given field if
		/// there is one; null leaves the bare setup.
		/// </summary>
		public TextEditField(TextEditField copySettingsFrom): base(null) {
			// Zero intervals are placeholders; both event handlers copy the keyboard selector's
			// hold intervals in before the repeater is used.
			this._scrollRepeater = new Repeater(Time.Zero, Time.Zero);
			// The inner widget is built with null so it carries no Default settings of its own;
			// copying from a preset supplies them.
			InternalTextField = new TextFieldWidget(null);
			InternalTextField.TextSelection.SelectionChanged += OnTextSelectionChanged;
			InternalTextField.MouseTextSelector.SelectingText += OnMouseSelectingText;
				
			Children.Add(InternalTextField);
			
			this._inputFilter = new InputFilter(this.InternalTextField.KeyboardTextSelector, this.InternalTextField.ClipboardController);
			// Scroll range comes from the enabled text renderer's content bounds, not from the
			// child widget's size.
			ScrollBarController.ContentsBoundsProvider = InternalTextField.StateEnabledTextRenderer;
			// Children are not shifted when scrolling; instead both renderers share an offset made
			// from the negated scroll bar values, so scrolling right by 40 draws text 40 units
			// further left.
			Children.OffsetProvider = null;
			var offsetProvider = new TwoFloatProvider(new NegativeFloatProvider(HorizontalScrollBar), new NegativeFloatProvider(VerticalScrollBar));
			this.InternalTextField.StateEnabledTextRenderer.OffsetProvider = offsetProvider;
			this.InternalTextField.StateDisabledTextRenderer.OffsetProvider = offsetProvider;

			// Focus events install and remove the input filter on the root.
			InternalTextField.FocusController.Focused += OnFocused;
			InternalTextField.FocusController.Defocused += OnDefocused;

			if (copySettingsFrom != null) {
				CopySettingsFrom(copySettingsFrom);
			}
		}
		
		/// <summary>
		/// Picks one of the four static presets; an unknown style throws NotSupportedException.
		/// </summary>
		public TextEditField(Style style) : this(GetDefaultFor(style)) {}

		public void CopySettingsFrom(TextEditField other) {
			if (other == null) {
				throw new ArgumentNullException("other");
			}

			// Copies the Widget-level settings, then the inner field with all its components and
			// text, then BlockOtherInputWhileFocused.
			this.DoCopySettingsFrom(this.CopySettingsFrom<Widget>, other, delegate {
				InternalTextField.CopySettingsFrom(other.InternalTextField);
				BlockOtherInputWhileFocused = other.BlockOtherInputWhileFocused;
			});
		}

		/// <summary>
		/// Refreshes the repeater timing from the keyboard selector so drag scrolling follows the
		/// same hold intervals as keyboard repeat.
		/// </summary>
		protected virtual void OnTextSelectionChanged(object sender, TextSelectionEventArgs e) {
			this._scrollRepeater.InitialInterval = this.InternalTextField.KeyboardTextSelector.HoldInitialRepeatInterval;
			this._scrollRepeater.RepeatInterval = this.InternalTextField.KeyboardTextSelector.HoldRepeatInterval;
			// During a mouse drag, scrolling is left to OnMouseSelectingText; otherwise a one-shot
			// scroll to the caret is queued for after this frame's input.
			if (!this.InternalTextField.MouseTextSelector.IsDragSelecting) {
				AfterFrameInput += OnAfterFrameInputScrollToCaret;
			}
		}

		protected virtual void OnMouseSelectingText(object sender, EventArgs e) {
			this._scrollRepeater.InitialInterval = this.InternalTextField.KeyboardTextSelector.HoldInitialRepeatInterval;
			this._scrollRepeater.RepeatInterval = this.InternalTextField.KeyboardTextSelector.HoldRepeatInterval;
			// The repeater throttles drag scrolling, so scrolling happens only on its ticks and
			// not on every selecting event.
			if (_scrollRepeater.Tick(App.Clock.Time)) {
				ScrollToCaretLoc(true);
			}
		}
		
		/// <summary>
		/// Scrolls so the caret rect at SelectionEnd, extended by the text padding, comes into
		/// view; with limitDistance each call scrolls at most one caret height per axis.
		/// </summary>
		protected void ScrollToCaretLoc(bool limitDistance) {
			// Inactive fields skip scrolling entirely.
			if (!this.IsActive) {
				return;
			}

			Geometry.Rect caretLoc = InternalTextField.StateEnabledTextRenderer.GetCaretRect(InternalTextField.TextSelection.SelectionEnd);
			// The cap is taken before padding is added; for example, a 16-unit caret lets a drag
			// scroll at most 16 units per tick on each axis.
			float maxHDist = limitDistance ? caretLoc.Height : float.MaxValue;
			// Including the padding keeps the text margin around the caret visible after
			// scrolling.
			caretLoc = this.InternalTextField.StateEnabledTextRenderer.Padding.ExtendRect(caretLoc);
			base.ScrollBarController.ScrollTo(caretLoc, maxHDist, maxHDist);
		}
		
		private static TextEditField GetDefaultFor(Style style) {
			switch (style) {
				case Style.SingleLine: return DefaultSingleLine;
				case Style.SingleLinePassword: return DefaultSingleLinePassword;
				case Style.MultiLine: return DefaultMultiLine;
				case Style.MultiLineWrapped: return DefaultMultiLineWrapped;
				default: throw new NotSupportedException(String.Format("Unknown style '{0}'.", style));
			}
		}

		/// <summary>
		/// The filter is installed only if BlockOtherInputWhileFocused is set at the moment focus
		/// arrives.
		/// </summary>
		private void OnFocused(object sender, EventArgs e) {
			if (BlockOtherInputWhileFocused) {
				Root.InputFilter = this._inputFilter;
			}
		}

		private void OnDefocused(object sender, EventArgs e) {
			if (BlockOtherInputWhileFocused) {
				// Clears the root filter outright instead of restoring whatever was set before.
				Root.InputFilter = null;
			}
		}

		/// <summary>
		/// Runs after input handling, so caret position reflects the whole frame's edits, then
		/// unsubscribes itself so it runs once per queued request.
		/// </summary>
		private void OnAfterFrameInputScrollToCaret(object sender2, EventArgs e2) {
			this.ScrollToCaretLoc(false);
			base.AfterFrameInput -= this.OnAfterFrameInputScrollToCaret;
		}
	}
}
