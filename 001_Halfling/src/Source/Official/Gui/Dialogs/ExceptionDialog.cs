/*
 * Builds an error dialog from an outer layout box. The box holds a docked label and a docked box
 * with one button, and a text field holding the exception text sits in the box's body. Each
 * constructor builds this widget tree, copies styling from a template dialog (Default unless
 * another is given), and then applies any text overrides. The static Show methods construct a
 * dialog, push it on the director and return the push task. Clicking the button pops the dialog's
 * state and then raises ButtonClicked.
 */
using System;
using System.Collections.Generic;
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
	public partial class ExceptionDialog : DialogBase
	{
		public static ExceptionDialog Default
		{
			get
			{
				// The template is built on first read. Passing null as copySettingsFrom keeps its
				// construction from reading Default again. Setting this property to null makes the
				// next read rebuild it.
				if (p_default == null)
				{
					p_default = new ExceptionDialog(copySettingsFrom: null, new Exception(message: "DEFAULT"));
					p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
					p_default.OuterBox.AnchorRect = AnchorPresets.Center;
					// These edges give a 400 by 500 box centred on its anchor.
					p_default.OuterBox.Rect = Rect.FromEdges(-200, -250, 200, 250);
					p_default.OuterBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
					p_default.OuterBox.Children.BorderPadding = new Borders(10);
					p_default.OuterBox.DockedChildren.BorderPadding = new Borders(10, 10, 10, 10);
					p_default.ErrorLabel.CopySettingsFrom(Label.Default);
					p_default.ErrorLabel.Text = "An error has occurred.";
					p_default.ErrorLabel.TextRenderer.Color = Graphics.Color.Red;
					p_default.ErrorLabel.DockMode = DockMode.Top;
					p_default.ErrorLabel.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
					p_default.ExceptionField.CopySettingsFrom(TextEditField.DefaultMultiLine);
					p_default.ExceptionField.AnchorRect = AnchorPresets.Fill;
					// The handler receives the destination widget in args.DestWidget. It removes
					// that widget's text-edit controller and deactivates it, which leaves the
					// copied field unable to edit.
					p_default.ExceptionField.SettingsCopied += (s, args) =>
					{
						// Disable the controller since we don't want text to be editted.
						var widget = (TextEditField)args.DestWidget;
						widget.InternalTextField.ComponentToggles.Remove(widget.TextEditController);
						widget.TextEditController.SelfActive = false;
					};
					p_default.ButtonBox.CopySettingsFrom(LayoutBox.Default);
					p_default.ButtonBox.Height = 50;
					p_default.ButtonBox.DockMode = DockMode.Bottom;
					p_default.ButtonBox.NineSlice.SelfActive = false;
					p_default.Button.CopySettingsFrom(Button.Default);
					// The button starts 25% in and is 50% wide, so it sits centred in its box.
					p_default.Button.PercentileRect = new Rect(25, 0, 50, 100);
					p_default.Button.Text = "Okay";
					p_default.Button.Hotkey = App.Keyboard.ViEnter;
				}
				return p_default;
			}
			set { p_default = value; }
		}

		public event EventHandler<EventArgs> ButtonClicked;

		/// <summary>
		/// The exception is turned into text here, so a null exception fails in ToString before the
		/// string constructor's null check is reached.
		/// </summary>
		public ExceptionDialog(ExceptionDialog copySettingsFrom, Exception exception, string errorLabelText = null, string buttonText = null)
			: this(copySettingsFrom, exception.ToString(), errorLabelText, buttonText)
		{
		}

		public ExceptionDialog(ExceptionDialog copySettingsFrom, string exception, string errorLabelText = null, string buttonText = null)
		{
			if (exception == null) throw new ArgumentNullException(nameof(exception));
			// Outter box
			OuterBox = new LayoutBox();
			AddChild(OuterBox);
			// Error ErrorLabel
			ErrorLabel = new Label();
			OuterBox.DockedChildren.Add(ErrorLabel);
			// Button box
			ButtonBox = new LayoutBox();
			OuterBox.DockedChildren.Add(ButtonBox);
			// Button
			Button = new Button();
			ButtonBox.AddChild(Button);
			// The state is popped before ButtonClicked is raised, so handlers run once the dialog
			// has left the director.
			Button.Clicked += (o, args) =>
			{
				// Pop this state from the director
				App.Director.PopState(this);

				// Raise the event
				ButtonClicked?.Invoke(this, EventArgs.Empty);
			};
			// Exception text field
			ExceptionField = new TextEditField();
			OuterBox.AddChild(ExceptionField);
			// Styling is copied only after every child exists, because CopySettingsFrom reaches
			// into each of them. The copy also runs before the text assignments, so a template's
			// texts such as "An error has occurred." do not overwrite the caller's overrides.
			if (copySettingsFrom != null)
				CopySettingsFrom(copySettingsFrom);
			ExceptionField.Text = exception;
			if (errorLabelText != null)
				ErrorLabel.Text = errorLabelText;
			if (buttonText != null)
				Button.Text = buttonText;
		}

		public ExceptionDialog(Exception exception, string errorLabelText = null, string buttonText = null)
			: this(exception.ToString(), errorLabelText, buttonText)
		{
		}

		/// <summary>
		/// Overloads without a template use Default, which builds it on first use.
		/// </summary>
		public ExceptionDialog(string exception, string errorLabelText = null, string buttonText = null)
			: this(Default, exception, errorLabelText, buttonText)
		{
		}

		public static Task Show(ExceptionDialog copySettingsFrom, Exception exception, string errorLabelText = null, string buttonText = null)
		{
			var dlg = new ExceptionDialog(copySettingsFrom, exception, errorLabelText, buttonText);
			// Each Show overload returns the director's push task with PopTaskMode.Immediate.
			return App.Director.PushState(dlg, PopTaskMode.Immediate);
		}

		public static Task Show(ExceptionDialog copySettingsFrom, string exception, string errorLabelText = null, string buttonText = null)
		{
			var dlg = new ExceptionDialog(copySettingsFrom, exception, errorLabelText, buttonText);
			return App.Director.PushState(dlg, PopTaskMode.Immediate);
		}

		public static Task Show(Exception exception, string errorLabelText = null, string buttonText = null)
		{
			var dlg = new ExceptionDialog(exception, errorLabelText, buttonText);
			return App.Director.PushState(dlg, PopTaskMode.Immediate);
		}

		public static Task Show(string exception, string errorLabelText = null, string buttonText = null)
		{
			var dlg = new ExceptionDialog(exception, errorLabelText, buttonText);
			return App.Director.PushState(dlg, PopTaskMode.Immediate);
		}

		public void CopySettingsFrom(ExceptionDialog other)
		{
			if (other == null) throw new ArgumentNullException(nameof(other));
			// The base settings are copied first, then each child pairwise.
			base.CopySettingsFrom(other);
			OuterBox.CopySettingsFrom(other.OuterBox);
			ErrorLabel.CopySettingsFrom(other.ErrorLabel);
			ExceptionField.CopySettingsFrom(other.ExceptionField);
			ButtonBox.CopySettingsFrom(other.ButtonBox);
			Button.CopySettingsFrom(other.Button);
		}
	}
}
