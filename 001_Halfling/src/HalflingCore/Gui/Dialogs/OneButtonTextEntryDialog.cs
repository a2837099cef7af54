/*
 * Asks for one line of text, showing a message, an edit field and a single confirm button, as a
 * pushed dialog state. Construction builds the widgets, copies settings from a template (Default
 * unless one is given), applies the message and the optional initial and button text, then focuses
 * the field with all text selected. An optional validator runs on text changes and decides whether
 * the button accepts input. The static Show methods await the push task and return whatever Text
 * holds afterwards.
 */
using System;
using System.Threading.Tasks;
using Halfling;
using Halfling.Application;
using Halfling.Montage;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Graphics.Text;
using Halfling.Geometry;
using Halfling.Input;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Dialogs
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class OneButtonTextEntryDialog : DialogBase
	{
		#region Events

		public event EventHandler<EventArgs> ButtonClicked;

		#endregion

		public static OneButtonTextEntryDialog Default
		{
			get
			{
				if (p_default == null)
				{
					// This is built with a null template and an empty message. The other
					// constructor chains to Default, so using it would re-enter this getter.
					p_default = new OneButtonTextEntryDialog(null, "");

					// OuterBox
					p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
					p_default.OuterBox.AnchorRect = AnchorPresets.Center;
					// X of -200 with width 400 centers the box horizontally on the anchor. Height
					// is auto-sized, with the AutoSize anchor at (0.5, 0.5) and a minimum of 150.
					p_default.OuterBox.X = -200.0f;
					p_default.OuterBox.Width = 400.0f;
					p_default.OuterBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
					p_default.OuterBox.AutoSize.Anchor = new Vector2D(0.5f, 0.5f);
					p_default.OuterBox.AutoSize.MinHeight = 150.0f;
					p_default.OuterBox.DockedChildren.BorderPadding = new Borders(10.0f);
					p_default.OuterBox.DockedChildren.WidgetPadding = new Vector2D(10.0f, 10.0f);
					p_default.OuterBox.DockedChildren.RemainderPadding = new Borders(0.0f, 10.0f, 0.0f, 0.0f);
					p_default.OuterBox.RenderSettings.PerformanceMode = RenderPerformanceMode.Static;

					// MessageLabel
					p_default.MessageLabel.CopySettingsFrom(Label.Default);
					p_default.MessageLabel.DockMode = DockMode.Top;
					p_default.MessageLabel.AutoSize.AutoHeightMode = AutoSizeMode.Enable;

					// TextEditField
					p_default.TextEditField.CopySettingsFrom(TextEditField.DefaultSingleLine);
					p_default.TextEditField.DockMode = DockMode.Top;

					// ButtonBox
					p_default.ButtonBox.CopySettingsFrom(LayoutBox.Default);
					p_default.ButtonBox.Height = 50.0f;
					p_default.ButtonBox.DockMode = DockMode.Bottom;
					p_default.ButtonBox.NineSlice.SelfActive = false;

					// Button
					p_default.Button.CopySettingsFrom(Button.Default);
					p_default.Button.PercentileRect = new Rect(25.0f, 0.0f, 50.0f, 100.0f);
					p_default.Button.Text = "Okay";
					p_default.Button.Hotkey = App.Keyboard.CreateHotkey(Key.ViEnter);
				}
				return p_default;
			}
			set
			{
				p_default = value;
			}
		}

		public string Text
		{
			get => TextEditField.Text;
		}

		#region Constructors

		public OneButtonTextEntryDialog(OneButtonTextEntryDialog copySettingsFrom, string message, string initText = null, string buttonText = null, Predicate<string> validator = null)
		{
			if (message == null) { throw new ArgumentNullException("message"); }

			// The validator is assigned first, and the button is created before the text field,
			// because setting initText below may raise TextChanged, and OnTextChanged reads both.
			Validator = validator;

			OuterBox = new LayoutBox();
			AddChild(OuterBox);
			{
				ButtonBox = new LayoutBox();
				OuterBox.DockedChildren.Add(ButtonBox);
				Button = new Button();
				ButtonBox.AddChild(Button);
				Button.Clicked += delegate (object a, EventArgs b)
				{
					App.Director.PopState(this);
					ButtonClicked?.Invoke(this, EventArgs.Empty);
				};

				MessageLabel = new Label();
				OuterBox.DockedChildren.Add(MessageLabel);

				TextEditField = new TextEditField();
				TextEditField.TextChanged += OnTextChanged;
				OuterBox.DockedChildren.Add(TextEditField);
			}

			if (copySettingsFrom != null)
			{
				CopySettingsFrom(copySettingsFrom);
			}
			MessageLabel.Text = message;
			if (initText != null)
			{
				TextEditField.Text = initText;
			}
			if (buttonText != null)
			{
				Button.Text = buttonText;
			}

			// With focus and everything selected, typing replaces the initial text. The direct
			// OnTextChanged call then sets the button's input state for the starting text, even if
			// no change event has fired.
			TextEditField.FocusController.RequestFocus();
			TextEditField.TextSelection.SelectAll();
			OnTextChanged(null, null);
		}

		public OneButtonTextEntryDialog(string message, string initText = null, string buttonText = null, Predicate<string> validator = null)
			: this(Default, message, initText, buttonText, validator)
		{
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// The result is Text as read after the awaited push task completes. It is returned as is,
		/// with no second validator check.
		/// </summary>
		public static async Task<string> Show(OneButtonTextEntryDialog copySettingsFrom, string message, string initText = null, string buttonText = null, Predicate<string> validator = null)
		{
			var dialog = new OneButtonTextEntryDialog(copySettingsFrom, message, initText, buttonText, validator);
			await App.Director.PushState(dialog, PopTaskMode.Immediate);
			return dialog.Text;
		}

		public static async Task<string> Show(string message, string initText = null, string buttonText = null, Predicate<string> validator = null)
		{
			var dialog = new OneButtonTextEntryDialog(message, initText, buttonText, validator);
			await App.Director.PushState(dialog, PopTaskMode.Immediate);
			return dialog.Text;
		}

		#endregion

		public void CopySettingsFrom(OneButtonTextEntryDialog other)
		{
			if (other == null) { throw new ArgumentNullException("other"); }
			base.CopySettingsFrom(other);
			OuterBox.CopySettingsFrom(other.OuterBox);
			MessageLabel.CopySettingsFrom(other.MessageLabel);
			TextEditField.CopySettingsFrom(other.TextEditField);
			ButtonBox.CopySettingsFrom(other.ButtonBox);
			Button.CopySettingsFrom(other.Button);
		}

		public override string ToString()
		{
			return $"{base.ToString()} \"{MessageLabel.Text}\"";
		}

		/// <summary>
		/// Both arguments are ignored, which is why the constructor can pass nulls. Example: with
		/// validator s =&gt; s.Length &gt; 0, an empty field turns off the button's input and
		/// typing "a" turns it back on. With no validator, the button always accepts input.
		/// </summary>
		private void OnTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			Button.SelfInputActive = Validator == null || Validator(Text);
		}
	}
}
