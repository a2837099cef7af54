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
	public partial class OneButtonTextEntryDialog : DialogBase
	{
		public static OneButtonTextEntryDialog Default
		{
			get
			{
				if (p_default == null)
				{
					p_default = new OneButtonTextEntryDialog(copySettingsFrom: null, message: "");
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
					p_default.ButtonBox.CopySettingsFrom(LayoutBox.Default);
					p_default.ButtonBox.Height = 50;
					p_default.ButtonBox.DockMode = DockMode.Bottom;
					p_default.ButtonBox.NineSlice.SelfActive = false;
					p_default.Button.CopySettingsFrom(Button.Default);
					p_default.Button.PercentileRect = new Rect(25, 0, 50, 100);
					p_default.Button.Text = "Okay";
					p_default.Button.Hotkey = App.Keyboard.CreateHotkey(new[] { Key.ViEnter });
				}
				return p_default;
			}
			set { p_default = value; }
		}

		public event EventHandler<EventArgs> ButtonClicked;

		public string Text
		{
			get { return TextEditField.Text; }
		}

		public OneButtonTextEntryDialog(OneButtonTextEntryDialog copySettingsFrom, string message, string initText = null, string buttonText = null, Predicate<string> validator = null)
		{
			if (message == null) throw new ArgumentNullException(nameof(message));
			Validator = validator;
			// Outter box
			OuterBox = new LayoutBox();
			AddChild(OuterBox);
			// Button box
			ButtonBox = new LayoutBox();
			OuterBox.DockedChildren.Add(ButtonBox);
			// Button
			Button = new Button();
			ButtonBox.AddChild(Button);
			Button.Clicked += (o, args) =>
			{
				// Pop this state from the director
				App.Director.PopState(this);

				// Raise the event
				ButtonClicked?.Invoke(this, EventArgs.Empty);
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
			if (buttonText != null) Button.Text = buttonText;

			// Set focus
			TextEditField.FocusController.RequestFocus();

			// Select the text
			TextEditField.TextSelection.SelectAll();

			OnTextChanged(null, null);
		}

		public OneButtonTextEntryDialog(string message, string initText = null, string buttonText = null, Predicate<string> validator = null)
			: this(Default, message, initText, buttonText, validator)
		{
		}

		/// <summary>
		/// Shows this generic dialog, and waits for the user to respond.
		/// </summary>
		/// <param name="copySettingsFrom">Another dialog to copy settings from.</param>
		/// <param name="message">The message to display.</param>
		/// <param name="initText">The initial text for the text box.</param>
		/// <param name="buttonText">The text displayed on the button.</param>
		/// <param name="validator">The validator delegate used to ensure text is acceptable.</param>
		public static async Task<string> Show(OneButtonTextEntryDialog copySettingsFrom, string message, string initText = null, string buttonText = null, Predicate<string> validator = null)
		{
			var dialog = new OneButtonTextEntryDialog(copySettingsFrom: copySettingsFrom, message: message, initText: initText, buttonText: buttonText, validator: validator);
			await App.Director.PushState(dialog, PopTaskMode.Immediate);
			return dialog.Text;
		}

		/// <summary>
		/// Shows this generic dialog, and waits for the user to respond.
		/// </summary>
		/// <param name="message">The message to display.</param>
		/// <param name="initText">The initial text for the text box.</param>
		/// <param name="buttonText">The text displayed on the button</param>
		/// <param name="validator">The validator delegate used to ensure text is acceptable.</param>
		public static async Task<string> Show(string message, string initText = null, string buttonText = null, Predicate<string> validator = null)
		{
			var dialog = new OneButtonTextEntryDialog(message: message, initText: initText, buttonText: buttonText, validator: validator);
			await App.Director.PushState(dialog, PopTaskMode.Immediate);
			return dialog.Text;
		}

		public void CopySettingsFrom(OneButtonTextEntryDialog other)
		{
			if (other == null) throw new ArgumentNullException(nameof(other));
			base.CopySettingsFrom(other);
			OuterBox.CopySettingsFrom(other.OuterBox);
			MessageLabel.CopySettingsFrom(other.MessageLabel);
			TextEditField.CopySettingsFrom(other.TextEditField);
			ButtonBox.CopySettingsFrom(other.ButtonBox);
			Button.CopySettingsFrom(other.Button);
		}

		public override string ToString()
		{
			return base.ToString() + " \"" + MessageLabel.Text + "\"";
		}

		void OnTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			Button.SelfInputActive = Validator == null || Validator.Invoke(Text);
		}
	}
}
