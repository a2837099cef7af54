/*
 * Provides a text editing box: an outer scroll box wraps one inner text field widget and forwards
 * most of its properties, events and components to it. The scroll bars do not move the inner
 * field; their negated values are fed to both text renderers as a drawing offset, and the enabled
 * renderer supplies the contents bounds the scroll bars measure. Selection changes schedule a
 * single scroll-to-caret after the frame's input, while mouse drag-selection scrolls in steps
 * throttled by a repeater. While focused, and when BlockOtherInputWhileFocused is set, a private
 * input filter is installed on the root to hide key presses from other widgets. Four lazily built
 * instances serve as per-style templates for new fields.
 */
namespace Halfling.Gui {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Halfling.Gui.Components;
	using Halfling.Gui.Components.AutoSizing;
	using Halfling.Gui.Components.Focus;
	using Halfling.Gui.Components.Input;
	using Halfling.Gui.Components.Text;
	using Halfling.Gui.Components.Toggles;
	using Halfling.Geometry;
	using Halfling.Graphics;
	using Halfling.Gui.Components.Graphics;
	using Halfling.Gui.Components.Values;
	using Halfling.Timing;
	using Halfling.Gui.Components.Audio;
	using Halfling.Graphics.Text;
	using Halfling.Windows;
	using Halfling.Serialization;
	using Halfling.Input;
	using Halfling.Events;



	[ReflectiveSerialization(Explicit=true)]
	public partial class TextEditField : ScrollBox, ITextEditProperties {
		/// <remarks>This gets copied by <c>CopySettingsFrom</c>. Do not call that on DefaultSingleLine!</remarks>
		public static TextEditField DefaultSingleLine {
			// Built on first read. It is constructed with a null source so it copies nothing from
			// itself. It then takes widget-level settings from ScrollBox.Default, a 28-unit height
			// and the inner field template, and turns off and deactivates both scroll bars. The
			// template's NonNewline char filter is kept, so the field stays single-line.
			get {
				if (p_defaultSingleLine==null) {
					p_defaultSingleLine = new TextEditField(copySettingsFrom: null);
					p_defaultSingleLine.CopySettingsFrom<Widget>(ScrollBox.Default);
					p_defaultSingleLine.Height = 28;
					p_defaultSingleLine.InternalTextField.CopySettingsFrom(TextEditField.TextFieldWidget.Default);
					p_defaultSingleLine.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
					p_defaultSingleLine.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
					p_defaultSingleLine.HorizontalScrollBar.SelfActive = false;
					p_defaultSingleLine.VerticalScrollBar.SelfActive = false;
				}
				return p_defaultSingleLine;
			}
			// Assigning null makes the next read build a fresh instance.
			set { p_defaultSingleLine = value; }
		}
		/// <remarks>This gets copied by <c>CopySettingsFrom</c>. Do not call that on DefaultSingleLinePassword!</remarks>
		public static TextEditField DefaultSingleLinePassword {
			get {
				if (p_defaultSingleLinePassword==null) {
					p_defaultSingleLinePassword = new TextEditField(copySettingsFrom: null);
					p_defaultSingleLinePassword.CopySettingsFrom<Widget>(ScrollBox.Default);
					p_defaultSingleLinePassword.Height = 28;
					p_defaultSingleLinePassword.InternalTextField.CopySettingsFrom(TextEditField.TextFieldWidget.Default);
					p_defaultSingleLinePassword.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
					p_defaultSingleLinePassword.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
					p_defaultSingleLinePassword.HorizontalScrollBar.SelfActive = false;
					p_defaultSingleLinePassword.VerticalScrollBar.SelfActive = false;
					// Every character is drawn as '●'. The CharacterMask setter applies this to
					// both the enabled and the disabled renderer.
					p_defaultSingleLinePassword.CharacterMask = new CharacterMask(c => '●');
					// Copying is turned off so the masked text cannot be read back out through the
					// clipboard.
					p_defaultSingleLinePassword.ClipboardController.AllowCopy = false;
				}
				return p_defaultSingleLinePassword;
			}
			set { p_defaultSingleLinePassword = value; }
		}
		/// <remarks>This gets copied by <c>CopySettingsFrom</c>. Do not call that on DefaultMultiLine!</remarks>
		public static TextEditField DefaultMultiLine {
			get {
				if (p_defaultMultiLine==null) {
					p_defaultMultiLine = new TextEditField(copySettingsFrom: null);
					p_defaultMultiLine.CopySettingsFrom<Widget>(ScrollBox.Default);
					p_defaultMultiLine.InternalTextField.CopySettingsFrom(TextEditField.TextFieldWidget.Default);
					// Clearing the template's NonNewline filter lets newlines be typed.
					// ScrollToCaretLoc also treats a null filter as allowing newlines.
					p_defaultMultiLine.TextEditController.CharFilter = null;
					p_defaultMultiLine.ScrollBarController.ShowVertical = ScrollBarShowMode.Always;
					p_defaultMultiLine.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Always;
				}
				return p_defaultMultiLine;
			}
			set { p_defaultMultiLine = value; }
		}
		/// <remarks>This gets copied by <c>CopySettingsFrom</c>. Do not call that on DefaultMultiLineWrapped!</remarks>
		public static TextEditField DefaultMultiLineWrapped {
			get {
				if (p_defaultMultiLineWrapped==null) {
					p_defaultMultiLineWrapped = new TextEditField(copySettingsFrom: null);
					p_defaultMultiLineWrapped.CopySettingsFrom<Widget>(ScrollBox.Default);
					p_defaultMultiLineWrapped.InternalTextField.CopySettingsFrom(TextEditField.TextFieldWidget.Default);
					// Both renderers wrap, so the horizontal bar is never shown and is
					// deactivated, while the vertical bar is always shown.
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

	#region Events & Properties
		/// <summary>
		/// Handlers are attached to the inner field's event, so the sender they receive is the
		/// inner TextFieldWidget, not this field.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<string>> TextChanged {
			add { InternalTextField.TextChanged += value; }
			remove { InternalTextField.TextChanged -= value; }
		}

		/// <summary>
		/// These getters return the inner field's own components, so any change made through them
		/// changes the inner field directly.
		/// </summary>
		public WidgetTextRenderer StateEnabledTextRenderer {
			get { return InternalTextField.StateEnabledTextRenderer; }
		}
		public WidgetTextRenderer StateDisabledTextRenderer {
			get { return InternalTextField.StateDisabledTextRenderer; }
		}
		public WidgetInputStateCursors Cursors {
			get { return InternalTextField.Cursors; }
		}
		public WidgetMouseFocusController FocusController {
			get { return InternalTextField.FocusController; }
		}
		public TextSelectionProvider TextSelection {
			get { return InternalTextField.TextSelection; }
		}
		public WidgetMouseTextSelector MouseTextSelector {
			get { return InternalTextField.MouseTextSelector; }
		}
		public WidgetKeyboardTextSelector KeyboardTextSelector {
			get { return InternalTextField.KeyboardTextSelector; }
		}
		public WidgetTextSelectionRenderer TextSelectionRenderer {
			get { return InternalTextField.TextSelectionRenderer; }
		}
		public WidgetTextCaretRenderer TextCaretRenderer {
			get { return InternalTextField.TextCaretRenderer; }
		}
		public WidgetTextEditController TextEditController {
			get { return InternalTextField.TextEditController; }
		}
		public WidgetTextClipboardController ClipboardController {
			get { return InternalTextField.ClipboardController; }
		}

		/// <summary>
		/// Goes through the inner field's setter: null throws, and longer text is cut to
		/// MaxTextLength.
		/// </summary>
		public string Text {
			get { return InternalTextField.Text; }
			set { InternalTextField.Text = value; }
		}
		public int MaxTextLength {
			get { return InternalTextField.MaxTextLength; }
			set { InternalTextField.MaxTextLength = value; }
		}
		/// <summary>
		/// Write-only. It sets the same mask on both renderers so enabled and disabled text look
		/// alike.
		/// </summary>
		public CharacterMask CharacterMask {
			set {
				StateEnabledTextRenderer.CharacterMask = value;
				StateDisabledTextRenderer.CharacterMask = value;
			}
		}
		/// <summary>
		/// Explicit implementation: it can be reached only through ITextEditProperties, or through
		/// TextEditController.CharFilter.
		/// </summary>
		CharFilter ITextEditProperties.CharFilter {
			get { return InternalTextField.TextEditController.CharFilter; }
			set { InternalTextField.TextEditController.CharFilter = value; }
		}
	#endregion

	#region Methods & Event Implementors
		/// <summary>
		/// The base is built with a null source, and copying happens only at the end, once the
		/// inner field, the filter and the offset wiring all exist. The repeater starts with zero
		/// intervals; they are filled in from the keyboard selector each time it is used.
		/// </summary>
		public TextEditField (TextEditField copySettingsFrom) : base(copySettingsFrom: null) {
			_scrollRepeater = new Repeater(Time.Zero, Time.Zero);

			InternalTextField = new TextFieldWidget(copySettingsFrom: null);
			InternalTextField.TextSelection.SelectionChanged += OnTextSelectionChanged;
			InternalTextField.MouseTextSelector.SelectingText += OnMouseSelectingText;
			Children.Add(InternalTextField);

			_inputFilter = new InputFilter(InternalTextField.KeyboardTextSelector, InternalTextField.ClipboardController);

			ScrollBarController.ContentsBoundsProvider = InternalTextField.StateEnabledTextRenderer;
			// With the child offset cleared, scrolling works through the renderer offset below
			// instead. For example, a horizontal scroll value of 40 draws the text shifted by -40
			// on x.
			Children.OffsetProvider = null;
			IValueProvider<Vector2D> textOffset = new TwoFloatProvider(new NegativeFloatProvider(HorizontalScrollBar), new NegativeFloatProvider(VerticalScrollBar));
			InternalTextField.StateEnabledTextRenderer.OffsetProvider = textOffset;
			InternalTextField.StateDisabledTextRenderer.OffsetProvider = textOffset;

			InternalTextField.FocusController.Focused += OnFocused;
			InternalTextField.FocusController.Defocused += OnDefocused;

			if (copySettingsFrom!=null) CopySettingsFrom(copySettingsFrom);
		}
		/// <summary>
		/// Uses the shared default for the style as its source. An unknown style throws
		/// NotSupportedException from GetDefaultFor.
		/// </summary>
		public TextEditField (Style style) : this(copySettingsFrom: GetDefaultFor(style)) { }

		/// <summary>
		/// A null source throws. Besides the widget-level settings, only the inner field's settings
		/// and BlockOtherInputWhileFocused are copied.
		/// </summary>
		public void CopySettingsFrom (TextEditField other) {
			if (other==null) throw new ArgumentNullException(nameof(other));
			this.DoCopySettingsFrom(this.CopySettingsFrom<Widget>, other, delegate() {
				InternalTextField.CopySettingsFrom(other.InternalTextField);
				BlockOtherInputWhileFocused = other.BlockOtherInputWhileFocused;
			});
		}

		/// <summary>
		/// The intervals are refreshed on every event so changes to the keyboard selector's hold
		/// timing take effect. Outside a drag, a one-shot handler runs after this frame's input and
		/// scrolls with no distance limit. During a drag, OnMouseSelectingText does the scrolling
		/// instead.
		/// </summary>
		protected virtual void OnTextSelectionChanged (object sender, TextSelectionEventArgs e) {
			_scrollRepeater.InitialInterval = InternalTextField.KeyboardTextSelector.HoldInitialRepeatInterval;
			_scrollRepeater.RepeatInterval = InternalTextField.KeyboardTextSelector.HoldRepeatInterval;
			if (!InternalTextField.MouseTextSelector.IsDragSelecting) {
				AfterFrameInput += ScrollToCaretAfterFrameInput;
			}
		}
		/// <summary>
		/// Tick returns true only when the repeater interval has elapsed by the app clock, so
		/// scrolling while dragging moves in timed steps. Each step moves at most one caret height;
		/// a 16-unit caret, for example, allows at most 16 units per step.
		/// </summary>
		protected virtual void OnMouseSelectingText (object sender, EventArgs e) {
			_scrollRepeater.InitialInterval = InternalTextField.KeyboardTextSelector.HoldInitialRepeatInterval;
			_scrollRepeater.RepeatInterval = InternalTextField.KeyboardTextSelector.HoldRepeatInterval;
			if (_scrollRepeater.Tick(App.Clock.Time)) {
				ScrollToCaretLoc(true);
			}
		}

		/// <summary>
		/// Does nothing unless the widget is both active and input-active. The caret rect is taken
		/// at SelectionEnd, the end that moves as the selection is extended.
		/// </summary>
		protected void ScrollToCaretLoc (bool limitDistance) {
			if (!IsInputActive || !IsActive) return;
			Rect caretRect = InternalTextField.StateEnabledTextRenderer.GetCaretRect(InternalTextField.TextSelection.SelectionEnd);
			// The limit is taken from the raw caret height, before the padding enlarges the rect.
			float maxDistance = limitDistance ? caretRect.Height : float.MaxValue;
			// Extending by the renderer padding (3 units on each side in the default template)
			// keeps that margin visible around the caret after scrolling.
			caretRect = InternalTextField.StateEnabledTextRenderer.Padding.ExtendRect(caretRect);
			// Newlines count as allowed when there is no filter or when the filter maps '\n' to
			// itself. Otherwise the last limit passed to ScrollTo is 0.
			bool allowsNewlines = TextEditController.CharFilter==null || TextEditController.CharFilter('\n')=='\n';
			ScrollBarController.ScrollTo(caretRect, maxDistance, allowsNewlines ? maxDistance : 0f);
		}

		private static TextEditField GetDefaultFor (Style style) {
			switch (style) {
				case Style.SingleLine:
					return DefaultSingleLine;
				case Style.SingleLinePassword:
					return DefaultSingleLinePassword;
				case Style.MultiLine:
					return DefaultMultiLine;
				case Style.MultiLineWrapped:
					return DefaultMultiLineWrapped;
				default:
					throw new NotSupportedException(string.Format("Unknown style '{0}'.", style));
			}
		}

		/// <summary>
		/// The assert expects that no other filter is installed on the root at this point, so only
		/// one focused field installs its filter at a time.
		/// </summary>
		private void OnFocused (object sender, EventArgs e) {
			if (BlockOtherInputWhileFocused) {
				System.Diagnostics.Debug.Assert(Root.InputFilter==null);
				Root.InputFilter = _inputFilter;
			}
		}
		/// <summary>
		/// BlockOtherInputWhileFocused is read again here; the assert expects the root to still
		/// hold this field's own filter before it is cleared.
		/// </summary>
		private void OnDefocused (object sender, EventArgs e) {
			if (BlockOtherInputWhileFocused) {
				System.Diagnostics.Debug.Assert(Root.InputFilter==_inputFilter);
				Root.InputFilter = null;
			}
		}

		/// <summary>
		/// Unsubscribes itself after running, so each subscription made in OnTextSelectionChanged
		/// scrolls only once.
		/// </summary>
		private void ScrollToCaretAfterFrameInput (object sender, EventArgs e) {
			ScrollToCaretLoc(false);
			AfterFrameInput -= ScrollToCaretAfterFrameInput;
		}
	#endregion

	#region Nested types
		[ReflectiveSerialization(Explicit=true)]
		public partial class TextFieldWidget : DynamicWidget {
			/// <remarks>This gets copied by <c>CopySettingsFrom</c>. Do not call that on Default!</remarks>
			public static TextFieldWidget Default {
				// Built on first read from DynamicWidget.Default, with a null source to avoid
				// copying from itself. It fills its parent, draws only the nine-slice centres, and
				// uses an 80%-alpha grey tint when disabled. The renderers draw left/top-aligned,
				// clipped plain text with 3-unit padding. Reading it needs App.Window, because it
				// fetches the I-beam cursor. Its NonNewline filter keeps newlines out, and its
				// click settings make clicking inside focus the field and clicking outside defocus
				// it.
				get {
					if (p_default==null) {
						p_default = new TextFieldWidget(copySettingsFrom: null);
						p_default.CopySettingsFrom(DynamicWidget.Default);
						p_default.AnchorRect = AnchorPresets.Fill;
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
						p_default.StateEnabledTextRenderer.Padding = new Borders(3f);
						p_default.StateEnabledTextRenderer.Clip = true;
						p_default.StateDisabledTextRenderer.Color = Color.Gray;
						p_default.StateDisabledTextRenderer.HAlignment = HAlignment.Left;
						p_default.StateDisabledTextRenderer.VAlignment = VAlignment.Top;
						p_default.StateDisabledTextRenderer.OversizeMode = OversizeMode.None;
						p_default.StateDisabledTextRenderer.XmlFormatting = false;
						p_default.StateDisabledTextRenderer.Padding = new Borders(3f);
						p_default.StateDisabledTextRenderer.Clip = true;
						var iBeam = App.Window.Cursors.GetOSCursor(OSCursor.IBeam);
						p_default.Cursors.HighlightedCursor = iBeam;
						p_default.Cursors.PressedCursor = iBeam;
						p_default.TextSelectionRenderer.HighlightColor = Color.Gray;
						p_default.TextSelectionRenderer.Clip = true;
						p_default.TextCaretRenderer.CaretColor = Color.Black;
						p_default.TextCaretRenderer.CaretWidth = 2f;
						p_default.TextCaretRenderer.Clip = true;
						p_default.TextEditController.CharFilter = new CharFilter(CharFilters.NonNewline);
						p_default.FocusController.EnableClickInsideToFocus = true;
						p_default.FocusController.EnableClickOutsideToDefocus = true;
						p_default.AutoSize.AutoWidthMode = AutoSizeMode.CalculateOnly;
						p_default.AutoSize.AutoHeightMode = AutoSizeMode.CalculateOnly;
					}
					return p_default;
				}
				set { p_default = value; }
			}

			#region Events & Properties
			public event EventHandler<ValueChangedEventArgs<string>> TextChanged;

			[Serialize(Optional=true)]
			public string Text {
				get { return p_text; }
				// A null value throws. Text longer than MaxTextLength is cut, so with a max of 5,
				// "abcdefg" becomes "abcde". The renderers and the field change, and TextChanged
				// fires with the old and new text, only when the result differs from the current
				// text.
				set {
					if (value==null) throw new ArgumentNullException(nameof(value));
					if (value.Length>MaxTextLength) value = value.Remove(MaxTextLength);
					if (value!=p_text) {
						string oldText = p_text;
						StateEnabledTextRenderer.Text = value;
						StateDisabledTextRenderer.Text = value;
						p_text = value;
						TextChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldText, Text));
					}
				}
			}
			[Serialize(Optional=true)]
			public int MaxTextLength {
				get { return p_maxTextLength; }
				// A negative value throws. Lowering the limit cuts the existing text through the
				// Text setter, which raises TextChanged. Raising the limit never restores text
				// that was cut earlier.
				set {
					if (value<0) throw new ArgumentOutOfRangeException(nameof(value));
					p_maxTextLength = value;
					if (Text.Length>value) Text = Text.Remove(value);
				}
			}
			#endregion
			#region Methods & Event Implementors
			/// <summary>
			/// p_text and p_maxTextLength are set first, because the Text and MaxTextLength setters
			/// read them. TextSelection is shared by the selectors and renderers below but is not
			/// added to Components itself.
			/// </summary>
			public TextFieldWidget (TextFieldWidget copySettingsFrom) : base(copySettingsFrom: null) {
				p_text = "";
				p_maxTextLength = Int32.MaxValue;

				Cursors = new WidgetInputStateCursors(InputStateController);
				this.Components.Add(Cursors);

				StateEnabledTextRenderer = new WidgetTextRenderer(StateNormalNineSlice);
				this.Components.Add(StateEnabledTextRenderer);

				StateDisabledTextRenderer = new WidgetTextRenderer(StateDisabledNineSlice);
				this.Components.Add(StateDisabledTextRenderer);

				FocusController = new WidgetMouseFocusController(new FocusedWidgetManager());
				this.Components.Add(FocusController);

				FocusStateAudio = new WidgetFocusStateAudio(FocusController);
				this.Components.Add(FocusStateAudio);

				TextSelection = new TextSelectionProvider(this);

				MouseTextSelector = new WidgetMouseTextSelector(TextSelection, StateEnabledTextRenderer);
				this.Components.Add(MouseTextSelector);

				KeyboardTextSelector = new WidgetKeyboardTextSelector(TextSelection, StateEnabledTextRenderer);
				this.Components.Add(KeyboardTextSelector);

				TextSelectionRenderer = new WidgetTextSelectionRenderer(StateEnabledTextRenderer, TextSelection);
				// Inserted at the enabled text renderer's index, so it comes before that renderer
				// in the component list.
				this.Components.Insert(this.Components.IndexOf(StateEnabledTextRenderer), TextSelectionRenderer);

				TextCaretRenderer = new WidgetTextCaretRenderer(StateEnabledTextRenderer, TextSelection);
				this.Components.Add(TextCaretRenderer);

				TextEditController = new WidgetTextEditController(TextSelection);
				this.Components.Add(TextEditController);

				ClipboardController = new WidgetTextClipboardController(TextEditController);
				this.Components.Add(ClipboardController);

				{
					// The selectors, the edit and clipboard controllers and the caret and
					// selection renderers run only while the field is focused. The two text
					// renderers switch on input state instead: the enabled renderer runs in every
					// state except Disabled and InactiveDisabled, and the disabled renderer runs
					// in just those two.
					ComponentToggles[MouseTextSelector] = new FocusStateToggle(FocusController, true);
					ComponentToggles[KeyboardTextSelector] = new FocusStateToggle(FocusController, true);
					ComponentToggles[TextEditController] = new FocusStateToggle(FocusController, true);
					ComponentToggles[ClipboardController] = new FocusStateToggle(FocusController, true);
					ComponentToggles[TextCaretRenderer] = new FocusStateToggle(FocusController, true);
					ComponentToggles[TextSelectionRenderer] = new FocusStateToggle(FocusController, true);
					ComponentToggles[StateEnabledTextRenderer] = new InputStateToggle(InputStateController, InputState.All & ~(InputState.Disabled | InputState.InactiveDisabled));
					ComponentToggles[StateDisabledTextRenderer] = new InputStateToggle(InputStateController, InputState.Disabled | InputState.InactiveDisabled);
				}

				// The desired size is the largest nine-slice size plus the larger text renderer
				// size. For example, slices of at most 10x10 plus text of 80x20 give 90x30.
				AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add,
					new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, StateNormalNineSlice, StateHighlightedNineSlice, StatePressedNineSlice, StateDisabledNineSlice),
					new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, StateEnabledTextRenderer, StateDisabledTextRenderer));

				if (copySettingsFrom!=null) CopySettingsFrom(copySettingsFrom);
			}
			/// <summary>
			/// Uses Default as its source; Default itself is built with a null source, so it never
			/// copies from itself.
			/// </summary>
			public TextFieldWidget() : this(copySettingsFrom: Default) { }

			/// <summary>
			/// A null source throws. Text is copied before MaxTextLength, so it is first cut to
			/// this field's current limit. For example, with a current limit of 3 and a source
			/// holding "abcdef" with a limit of 10, the result is "abc" with a limit of 10.
			/// </summary>
			public void CopySettingsFrom(TextFieldWidget other) {
				if (other==null) throw new ArgumentNullException(nameof(other));
				this.DoCopySettingsFrom(base.CopySettingsFrom, other, delegate() {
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
			#endregion
		}
		private partial class InputFilter : BaseInputFilter {
			/// <summary>
			/// Holds the same selector and clipboard controller as the inner field, so key bindings
			/// and suppression flags are read live on every check.
			/// </summary>
			public InputFilter (WidgetKeyboardTextSelector keyboardTextSelector, WidgetTextClipboardController clipboardController) {
				_keyboardTextSelector = keyboardTextSelector;
				_clipboardController = clipboardController;
			}
			/// <summary>
			/// Setting down to false hides the button from the root's other input handling. When
			/// either component asks to suppress filtering, every button passes unchanged.
			/// </summary>
			protected override void FilterIsDownOrWasDown (InputButtonID id, InputButton btn, ref bool down) {
				if (((IInputFilterSuppressor)_keyboardTextSelector).SuppressInputFiltering || ((IInputFilterSuppressor)_clipboardController).SuppressInputFiltering) return;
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
						// The listed navigation, function, modifier and lock keys pass through
						// unless they match one of the field's own key bindings.
						if (IsTextFieldKey(btn)) down = false;
						return;
					default:
						// Any other id below 0 or above 4 is always hidden; ids 0 through 4 are
						// hidden only when they match one of the field's bindings.
						if ((int)id<0 || (int)id>4 || IsTextFieldKey(btn)) down = false;
						return;
				}
			}
			/// <summary>
			/// Returns true when the button equals one of the keyboard selector's bindings or the
			/// copy or paste hotkey.
			/// </summary>
			private bool IsTextFieldKey (InputButton btn) {
				return btn==_keyboardTextSelector.AppendSelectionKey || btn==_keyboardTextSelector.BeginKey || btn==_keyboardTextSelector.DownKey || btn==_keyboardTextSelector.EndKey || btn==_keyboardTextSelector.NextKey || btn==_keyboardTextSelector.PrevKey || btn==_keyboardTextSelector.SelectAllKey || btn==_keyboardTextSelector.UpKey || btn==_clipboardController.CopyHotkey || btn==_clipboardController.PasteHotkey;
			}
		}
	#endregion
	}
}
