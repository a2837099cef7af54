using System;
using System.Linq;
using System.Threading.Tasks;
using Halfling.Application;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Menu;
using Halfling.Input;

namespace Halfling.Gui.Dialogs
{
	[Serialization.ReflectiveSerialization(Explicit = true)]
	public partial class TwoButtonTextEntryDialog : DialogBase
	{
		public static TwoButtonTextEntryDialog Default
		{
			get
			{
				if (p_default == null)
				{
					p_default = new TwoButtonTextEntryDialog(copySettingsFrom: null, message: "");
					p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
					p_default.OuterBox.AnchorRect = AnchorPresets.Center;
					p_default.OuterBox.X = -200;
					p_default.OuterBox.Width = 400;
					p_default.OuterBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
					p_default.OuterBox.AutoSize.Anchor = new Vector2D(0.5, 0.5);
					p_default.OuterBox.AutoSize.MinHeight = 150;
					p_default.OuterBox.DockedChildren.BorderPadding = new Borders(10);
					p_default.OuterBox.DockedChildren.WidgetPadding = new Vector2D(10, 10);
					p_default.OuterBox.DockedChildren.RemainderPadding = new Borders(0, 10, 0, 0);
					p_default.OuterBox.RenderSettings.PerformanceMode = Graphics.RenderTrees.RenderPerformanceMode.Static;
					p_default.MessageLabel.CopySettingsFrom(Label.Default);
					p_default.MessageLabel.DockMode = DockMode.Top;
					p_default.MessageLabel.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
					p_default.TextEditField.CopySettingsFrom(Halfling.Gui.TextEditField.DefaultSingleLine);
					p_default.TextEditField.DockMode = DockMode.Top;
					p_default.OptionButtonsBox.CopySettingsFrom(LayoutBox.Default);
					p_default.OptionButtonsBox.Height = 50;
					p_default.OptionButtonsBox.DockMode = DockMode.Bottom;
					p_default.OptionButtonsBox.NineSlice.SelfActive = false;
					p_default.Option1Button.CopySettingsFrom(Button.Default);
					p_default.Option1Button.PercentileRect = new Rect(0, 0, 49, 100);
					p_default.Option1Button.Text = "Okay";
					p_default.Option1Button.Hotkey = App.Keyboard.CreateHotkey(new[] { Key.ViEnter });
					p_default.Option2Button.CopySettingsFrom(Button.Default);
					p_default.Option2Button.PercentileRect = new Rect(51, 0, 49, 100);
					p_default.Option2Button.Text = "Cancel";
					p_default.Option2Button.Hotkey = App.Keyboard.CreateHotkey(new[] { Key.ViEscape });
				}
				return p_default;
			}
			set { p_default = value; }
		}

		public static TwoButtonTextEntryDialog DefaultPassword
		{
			get
			{
				if (p_defaultPassword == null)
				{
					p_defaultPassword = new TwoButtonTextEntryDialog(copySettingsFrom: Default, message: "");
					p_defaultPassword.TextEditField.CharacterMask = new Graphics.Text.CharacterMask((c) => '●');
					p_defaultPassword.TextEditField.ClipboardController.AllowCopy = false;
				}
				return p_defaultPassword;
			}
		}

		public event EventHandler<EventArgs> Option1Clicked;

		public event EventHandler<EventArgs> Option2Clicked;

		public string Text
		{
			get { return TextEditField.Text; }
		}

		public TwoButtonTextEntryDialog(TwoButtonTextEntryDialog copySettingsFrom, string message, string initText = null, string option1Text = null, string option2Text = null, Predicate<string> validator = null)
		{
			if (message == null) throw new ArgumentNullException(nameof(message));
			Validator = validator;
			// Outter box
			OuterBox = new LayoutBox();
			AddChild(OuterBox);
			// Option buttons box
			OptionButtonsBox = new LayoutBox();
			OuterBox.DockedChildren.Add(OptionButtonsBox);
			// Option 1 button
			Option1Button = new Button();
			OptionButtonsBox.AddChild(Option1Button);
			Option1Button.Clicked += (o, args) =>
			{
				Response = DialogResponse.Option1;
				// Pop this state from the director
				App.Director.PopState(this);
				// Raise the event
				Option1Clicked?.Invoke(this, EventArgs.Empty);
			};
			// Option 2 button
			Option2Button = new Button();
			OptionButtonsBox.AddChild(Option2Button);
			Option2Button.Clicked += (o, args) =>
			{
				Response = DialogResponse.Option2;
				// Pop this state from the director
				App.Director.PopState(this);
				// Raise the event
				Option2Clicked?.Invoke(this, EventArgs.Empty);
			};
			// Message
			MessageLabel = new Label();
			OuterBox.DockedChildren.Add(MessageLabel);
			// Text edit field
			TextEditField = new TextEditField();
			TextEditField.TextChanged += OnTextChanged;
			OuterBox.DockedChildren.Add(TextEditField);

			if (copySettingsFrom != null)
			{
				CopySettingsFrom(copySettingsFrom);
			}

			MessageLabel.Text = message;
			if (initText != null) TextEditField.Text = initText;
			if (option1Text != null) Option1Button.Text = option1Text;
			if (option2Text != null) Option2Button.Text = option2Text;

			// Set focus
			TextEditField.FocusController.RequestFocus();

			// Select the text
			TextEditField.TextSelection.SelectAll();

			OnTextChanged(null, null);
		}

		public TwoButtonTextEntryDialog(string message, string initText = null, string option1Text = null, string option2Text = null, Predicate<string> validator = null)
			: this(Default, message, initText, option1Text, option2Text, validator)
		{
		}

		/// <summary>
		/// Shows this generic dialog, and waits for the user to respond.
		/// </summary>
		/// <param name="copySettingsFrom">Another dialog to copy settings from.</param>
		/// <param name="message">The message to display.</param>
		/// <param name="initText">The initial text for the text box.</param>
		/// <param name="option1Text">The text displayed on the first button.</param>
		/// <param name="option2Text">The text displayed on the second button.</param>
		/// <param name="validator">The validator delegate used to ensure text is acceptable.</param>
		public static async Task<string> Show(TwoButtonTextEntryDialog copySettingsFrom, string message, string initText = null, string option1Text = null, string option2Text = null, Predicate<string> validator = null)
		{
			var dialog = new TwoButtonTextEntryDialog(copySettingsFrom: copySettingsFrom, message: message, initText: initText, option1Text: option1Text, option2Text: option2Text, validator: validator);
			await App.Director.PushState(dialog, PopTaskMode.Immediate);
			return dialog.Response == DialogResponse.Option1 ? dialog.Text : null;
		}

		/// <summary>
		/// Shows this generic dialog, and waits for the user to respond.
		/// </summary>
		/// <param name="message">The message to display.</param>
		/// <param name="initText">The initial text for the text box.</param>
		/// <param name="option1Text">The text displayed on the first button.</param>
		/// <param name="option2Text">The text displayed on the second button.</param>
		/// <param name="validator">The validator delegate used to ensure text is acceptable.</param>
		public static async Task<string> Show(string message, string initText = null, string option1Text = null, string option2Text = null, Predicate<string> validator = null)
		{
			var dialog = new TwoButtonTextEntryDialog(message: message, initText: initText, option1Text: option1Text, option2Text: option2Text, validator: validator);
			await App.Director.PushState(dialog, PopTaskMode.Immediate);
			return dialog.Response == DialogResponse.Option1 ? dialog.Text : null;
		}

		public void CopySettingsFrom(TwoButtonTextEntryDialog other)
		{
			if (other == null) throw new ArgumentNullException(nameof(other));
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
			return base.ToString() + " \"" + MessageLabel.Text + "\"";
		}

		void OnTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			Option1Button.SelfInputActive = Validator == null || Validator.Invoke(Text);
		}
	}
}
