/*
 * Shows exception text in a multi-line field above a single dismiss button, as a dialog state
 * pushed onto App.Director. Each instance creates its widgets, then copies their settings from a
 * template dialog (Default unless one is given), and only then applies the exception text and any
 * label or button text, so per-call values override the template. The lazily built Default is
 * itself an instance made with no template. Clicking the button pops the dialog before
 * ButtonClicked is raised.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling;
using Halfling.Montage;
using Halfling.Application;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Utility;
using Halfling.Serialization;

namespace Halfling.Gui.Dialogs
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class ExceptionDialog : DialogBase
	{
		#region Events

		public event EventHandler<EventArgs> ButtonClicked;

		#endregion

		public static ExceptionDialog Default
		{
			get
			{
				if (p_default == null)
				{
					// The null template is required here. The shorter constructors chain to
					// Default, so using one of them would re-enter this getter while p_default is
					// still null.
					p_default = new ExceptionDialog(null, new Exception("DEFAULT"));
					// OuterBox
					p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
					p_default.OuterBox.AnchorRect = AnchorPresets.Center;
					// The edges are relative to the centered anchor, so the box is 400 by 500
					// units and centered on it.
					p_default.OuterBox.Rect = Rect.FromEdges(-200.0f, -250.0f, 200.0f, 250.0f);
					p_default.OuterBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
					p_default.OuterBox.Children.BorderPadding = new Borders(10.0f);
					p_default.OuterBox.DockedChildren.BorderPadding = new Borders(10.0f, 10.0f, 10.0f, 10.0f);

					// ErrorLabel
					p_default.ErrorLabel.CopySettingsFrom(Label.Default);
					p_default.ErrorLabel.Text = "An error has occurred.";
					p_default.ErrorLabel.TextRenderer.Color = Color.Red;
					p_default.ErrorLabel.DockMode = DockMode.Top;
					p_default.ErrorLabel.AutoSize.AutoHeightMode = AutoSizeMode.Enable;

					// ExceptionField
					p_default.ExceptionField.CopySettingsFrom(TextEditField.DefaultMultiLine);
					p_default.ExceptionField.AnchorRect = AnchorPresets.Fill;
					// The handler is attached to the template's field, so it runs for a field that
					// copies settings from it, such as a new dialog's ExceptionField. The
					// destination's controller is taken out of its component toggles and
					// deactivated.
					p_default.ExceptionField.SettingsCopied += delegate (object sender, SettingsCopiedEventArgs args)
					{
						var dest = (TextEditField)args.DestWidget;
						// remove the text edit field controller
						dest.InternalTextField.ComponentToggles.Remove(dest.TextEditController);
						dest.TextEditController.SelfActive = false;
					};

					// ButtonBox
					p_default.ButtonBox.CopySettingsFrom(LayoutBox.Default);
					p_default.ButtonBox.Height = 50.0f;
					p_default.ButtonBox.DockMode = DockMode.Bottom;
					p_default.ButtonBox.NineSlice.SelfActive = false;

					// Button
					p_default.Button.CopySettingsFrom(Button.Default);
					// The values are percentile x, y, width and height of the button box: x 25 and
					// width 50 place the button over the middle half, from 25% to 75%.
					p_default.Button.PercentileRect = new Rect(25.0f, 0.0f, 50.0f, 100.0f);
					p_default.Button.Text = "Okay";
					p_default.Button.Hotkey = App.Keyboard.ViEnter;
				}
				return p_default;
			}
			set
			{
				p_default = value;
			}
		}

		#region Constructors

		public ExceptionDialog(ExceptionDialog copySettingsFrom, Exception exception, string errorLabelText = null, string buttonText = null) 
			: this(copySettingsFrom, exception.ToString(), errorLabelText, buttonText)
		{
		}

		/// <summary>
		/// The exception text must not be null. The copy step runs after the widget tree exists and
		/// before the text assignments, so template text such as "Okay" is only a fallback when an
		/// argument is null.
		/// </summary>
		public ExceptionDialog(ExceptionDialog copySettingsFrom, string exception, string errorLabelText = null, string buttonText = null)
		{
			if (exception == null) { throw new ArgumentNullException("exception"); }
			OuterBox = new LayoutBox();
			AddChild(OuterBox);
			{
				ErrorLabel = new Label();
				OuterBox.DockedChildren.Add(ErrorLabel);

				ButtonBox = new LayoutBox();
				OuterBox.DockedChildren.Add(ButtonBox);
				Button = new Button();
				ButtonBox.AddChild(Button);
				// The state is popped before ButtonClicked is raised, so PopState has already been
				// called by the time handlers run.
				Button.Clicked += delegate (object a, EventArgs b)
				{
					App.Director.PopState(this);
					ButtonClicked?.Invoke(this, EventArgs.Empty);
				};

				ExceptionField = new TextEditField();
				OuterBox.AddChild(ExceptionField);
			}

			if (copySettingsFrom != null)
			{
				CopySettingsFrom(copySettingsFrom);
			}
			ExceptionField.Text = exception;
			if (errorLabelText != null)
			{
				ErrorLabel.Text = errorLabelText;
			}
			if (buttonText != null)
			{
				Button.Text = buttonText;
			}
		}

		public ExceptionDialog(Exception exception, string errorLabelText = null, string buttonText = null)
			: this(exception.ToString(), errorLabelText, buttonText)
		{
		}

		public ExceptionDialog(string exception, string errorLabelText = null, string buttonText = null)
			: this(Default, exception, errorLabelText, buttonText)
		{
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Each Show overload builds a dialog with the matching constructor and returns the task
		/// from pushing it with PopTaskMode.Immediate. None of the overloads awaits that task.
		/// </summary>
		public static Task Show(ExceptionDialog copySettingsFrom, Exception exception, string errorLabelText = null, string buttonText = null)
		{
			var dialog = new ExceptionDialog(copySettingsFrom, exception, errorLabelText, buttonText);
			return App.Director.PushState(dialog, PopTaskMode.Immediate);
		}

		public static Task Show(ExceptionDialog copySettingsFrom, string exception, string errorLabelText = null, string buttonText = null)
		{
			var dialog = new ExceptionDialog(copySettingsFrom, exception, errorLabelText, buttonText);
			return App.Director.PushState(dialog, PopTaskMode.Immediate);
		}

		public static Task Show(Exception exception, string errorLabelText = null, string buttonText = null)
		{
			var dialog = new ExceptionDialog(exception, errorLabelText, buttonText);
			return App.Director.PushState(dialog, PopTaskMode.Immediate);
		}

		public static Task Show(string exception, string errorLabelText = null, string buttonText = null)
		{
			var dialog = new ExceptionDialog(exception, errorLabelText, buttonText);
			return App.Director.PushState(dialog, PopTaskMode.Immediate);
		}

		#endregion

		/// <summary>
		/// Copies the DialogBase settings first, then each child widget from the same-named child
		/// of other. Both dialogs must already have built their child widgets.
		/// </summary>
		public void CopySettingsFrom(ExceptionDialog other)
		{
			if (other == null) { throw new ArgumentNullException("other"); }
			base.CopySettingsFrom(other);
			OuterBox.CopySettingsFrom(other.OuterBox);
			ErrorLabel.CopySettingsFrom(other.ErrorLabel);
			ExceptionField.CopySettingsFrom(other.ExceptionField);
			ButtonBox.CopySettingsFrom(other.ButtonBox);
			Button.CopySettingsFrom(other.Button);
		}
	}
}
