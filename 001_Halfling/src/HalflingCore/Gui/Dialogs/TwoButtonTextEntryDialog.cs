/*
 * Asks for text, showing a message, an edit field and two option buttons, as a pushed dialog
 * state. Construction follows the one-button entry dialog: build the widgets, copy settings from a
 * template (Default unless one is given), apply per-call text, then focus the field with all text
 * selected. Each button records its choice in Response before popping the state and raising its
 * event. Show awaits the push and returns the entered text for the first option and null
 * otherwise. An optional validator gates only the first button.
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
	public partial class TwoButtonTextEntryDialog : DialogBase
	{
		#region Events

		public event EventHandler<EventArgs> Option1Clicked;
		public event EventHandler<EventArgs> Option2Clicked;

		#endregion

		public static TwoButtonTextEntryDialog Default
		{
			get
			{
				if (p_default == null)
				{
					// The null template and empty message keep this from re-entering Default
					// through the chaining constructor.
					p_default = new TwoButtonTextEntryDialog(null, "");

					// OuterBox
					p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
					p_default.OuterBox.AnchorRect = AnchorPresets.Center;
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

					// OptionButtonsBox
					p_default.OptionButtonsBox.CopySettingsFrom(LayoutBox.Default);
					p_default.OptionButtonsBox.Height = 50.0f;
					p_default.OptionButtonsBox.DockMode = DockMode.Bottom;
					p_default.OptionButtonsBox.NineSlice.SelfActive = false;

					// Option1Button
					p_default.Option1Button.CopySettingsFrom(Button.Default);
					// The values are percentile x, y, width and height: option 1 spans 0% to 49%
					// and option 2 spans 51% to 100%, leaving a 2% gap between them.
					p_default.Option1Button.PercentileRect = new Rect(0.0f, 0.0f, 49.0f, 100.0f);
					p_default.Option1Button.Text = "Okay";
					p_default.Option1Button.Hotkey = App.Keyboard.CreateHotkey(Key.ViEnter);

					// Option2Button
					p_default.Option2Button.CopySettingsFrom(Button.Default);
					p_default.Option2Button.PercentileRect = new Rect(51.0f, 0.0f, 49.0f, 100.0f);
					p_default.Option2Button.Text = "Cancel";
					p_default.Option2Button.Hotkey = App.Keyboard.CreateHotkey(Key.ViEscape);
				}
				return p_default;
			}
			set
			{
				p_default = value;
			}
		}

		/// <summary>
		/// This is built lazily from Default, so it also triggers Default's construction. It then
		/// shows every character as '●' and turns off clipboard copy.
		/// </summary>
		public static TwoButtonTextEntryDialog DefaultPassword
		{
			get
			{
				if (p_defaultPassword == null)
				{
					p_defaultPassword = new TwoButtonTextEntryDialog(Default, "");
					p_defaultPassword.TextEditField.CharacterMask = new CharacterMask((char c) => '●');
					p_defaultPassword.TextEditField.ClipboardController.AllowCopy = false;
				}
				return p_defaultPassword;
			}
		}

		public string Text
		{
			get => TextEditField.Text;
		}

		#region Constructors

		public TwoButtonTextEntryDialog(TwoButtonTextEntryDialog copySettingsFrom, string message, string initText = null, string option1Text = null, string option2Text = null, Predicate<string> validator = null)
		{
			if (message == null) { throw new ArgumentNullException("message"); }

			// The validator is assigned first, and Option1Button is created before the text field,
			// because OnTextChanged reads both and assigning initText below may raise TextChanged.
			Validator = validator;

			OuterBox = new LayoutBox();
			AddChild(OuterBox);
			{
				OptionButtonsBox = new LayoutBox();
				OuterBox.DockedChildren.Add(OptionButtonsBox);
				Option1Button = new Button();
				OptionButtonsBox.AddChild(Option1Button);
				Option1Button.Clicked += delegate (object a, EventArgs b)
				{
					// Response is set before PopState, so it is already in place when Show resumes
					// after the awaited push task.
					Response = DialogResponse.Option1;
					App.Director.PopState(this);
					Option1Clicked?.Invoke(this, EventArgs.Empty);
				};
				Option2Button = new Button();
				OptionButtonsBox.AddChild(Option2Button);
				Option2Button.Clicked += delegate (object a, EventArgs b)
				{
					Response = DialogResponse.Option2;
					App.Director.PopState(this);
					Option2Clicked?.Invoke(this, EventArgs.Empty);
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
			if (option1Text != null)
			{
				Option1Button.Text = option1Text;
			}
			if (option2Text != null)
			{
				Option2Button.Text = option2Text;
			}

			// Selecting everything lets typing replace initText. The explicit OnTextChanged call
			// sets option 1's input state for the starting text.
			TextEditField.FocusController.RequestFocus();
			TextEditField.TextSelection.SelectAll();
			OnTextChanged(null, null);
		}

		public TwoButtonTextEntryDialog(string message, string initText = null, string option1Text = null, string option2Text = null, Predicate<string> validator = null)
			: this(Default, message, initText, option1Text, option2Text, validator)
		{
		}

		#endregion

		#region Static Methods

		public static async Task<string> Show(TwoButtonTextEntryDialog copySettingsFrom, string message, string initText = null, string option1Text = null, string option2Text = null, Predicate<string> validator = null)
		{
			var dialog = new TwoButtonTextEntryDialog(copySettingsFrom, message, initText, option1Text, option2Text, validator);
			await App.Director.PushState(dialog, PopTaskMode.Immediate);
			// Null means Option1 was not the recorded response. An empty string means option 1 was
			// chosen with an empty field.
			return dialog.Response == DialogResponse.Option1 ? dialog.Text : null;
		}

		public static async Task<string> Show(string message, string initText = null, string option1Text = null, string option2Text = null, Predicate<string> validator = null)
		{
			var dialog = new TwoButtonTextEntryDialog(message, initText, option1Text, option2Text, validator);
			await App.Director.PushState(dialog, PopTaskMode.Immediate);
			return dialog.Response == DialogResponse.Option1 ? dialog.Text : null;
		}

		#endregion


		/// <summary>
		/// Copies the DialogBase settings first, then each child from its same-named counterpart in
		/// other, including both buttons.
		/// </summary>
		public void CopySettingsFrom(TwoButtonTextEntryDialog other)
		{
			if (other == null) { throw new ArgumentNullException("other"); }
			base.CopySettingsFrom(other);
			OuterBox.CopySettingsFrom(other.OuterBox);
			MessageLabel.CopySettingsFrom(other.MessageLabel);
			TextEditField.CopySettingsFrom(other.TextEditField);
			OptionButtonsBox.CopySettingsFrom(other.OptionButtonsBox);
			Option1Button.CopySettingsFrom(other.Option1Button);
			Option2Button.CopySettingsFrom(other.Option2Button);
		}

		public override string ToString()
		{
			return $"{base.ToString()} \"{MessageLabel.Text}\"";
		}

		/// <summary>
		/// Only option 1 is gated; option 2 is never touched here, so it can be chosen whatever the
		/// text. Example: with validator s =&gt; s.Length &gt;= 4, the text "abc" turns off option
		/// 1's input, and typing a fourth character turns it back on.
		/// </summary>
		private void OnTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			Option1Button.SelfInputActive = Validator == null || Validator(Text);
		}
	}
}
