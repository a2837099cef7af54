/*
 * Shows an exception's text in a modal dialog with a label and a single button that closes it. A
 * lazily built Default instance holds the layout and styling. Each new dialog builds the same
 * widget tree, copies those settings across widget by widget, then fills in the exception text and
 * any custom label or button text. Show pushes the dialog onto App.Director and returns that task;
 * the button pops the dialog and raises ButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Application;
using Halfling.Input;
using Halfling.Geometry;

namespace Halfling.Gui.Dialogs
{
   public class ExceptionDialog : DialogBase
   {
      static ExceptionDialog p_default;
      public static ExceptionDialog Default
      {
         get
         {
            // Built with a null template because the constructor without a template pulls in
            // Default, and passing it here would recurse back into this getter.
            if (p_default == null)
            {
               p_default = new ExceptionDialog(null, new Exception("DEFAULT"));
               p_default.BackgroundColor = new Graphics.Color(0, 0, 0, 0.5f);
               p_default.UpdateParent = true;

               p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
               p_default.OuterBox.AnchorRect = AnchorPresets.Center;
               // These edges give a 400 by 500 box centred on the anchor.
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
               // Attached to the template's field and run when its settings are copied into
               // another field. The handler works on that destination, dropping its edit
               // controller from the component toggles and switching it off.
               p_default.ExceptionField.SettingsCopied += (object sender, SettingsCopiedEventArgs args) =>
               {
                  TextEditField widget = (TextEditField)args.DestWidget;
                  widget.InternalTextField.ComponentToggles.Remove(widget.TextEditController);
                  widget.TextEditController.ComponentActive = false;
               };

               p_default.ButtonBox.CopySettingsFrom(LayoutBox.Default);
               p_default.ButtonBox.Height = 50;
               p_default.ButtonBox.DockMode = DockMode.Bottom;
               p_default.ButtonBox.NineSlice.ComponentActive = false;

               p_default.Button.CopySettingsFrom(Button.Default);
               p_default.Button.PercentileRect = new Rect(25, 0, 50, 100);
               p_default.Button.Text = "Okay";
               // Null when no keyboard exists, which leaves the button with no hotkey.
               p_default.Button.Hotkey = App.Keyboard?.CreateHotkey(Key.ViEnter);
            }
            return p_default;
         }
         set
         {
            p_default = value;
         }
      }

      public event EventHandler<EventArgs> ButtonClicked;

      public LayoutBox OuterBox { get; }
      public Label ErrorLabel { get; }
      public TextEditField ExceptionField { get; }
      public LayoutBox ButtonBox { get; }
      public Button Button { get; }

      public ExceptionDialog(ExceptionDialog copySettingsFrom, Exception exception, String errorLabelText = null, String buttonText = null)
      {
         if (exception == null)
         {
            throw new ArgumentNullException(nameof(exception));
         }

         // Every widget is created and placed before the settings copy below, which writes into
         // each of them.
         OuterBox = new LayoutBox(null);
         RootWidget = OuterBox;

         ErrorLabel = new Label(null);
         OuterBox.DockedChildren.Add(ErrorLabel);

         ButtonBox = new LayoutBox(null);
         OuterBox.DockedChildren.Add(ButtonBox);

         Button = new Button(null);
         ButtonBox.AddChild(Button);
         // The dialog leaves the director's stack before listeners are told of the click.
         Button.Clicked += (a, b) =>
         {
            App.Director.PopState(this);
            ButtonClicked?.Invoke(this, EventArgs.Empty);
         };

         ExceptionField = new TextEditField(null);
         OuterBox.AddChild(ExceptionField);

         if (copySettingsFrom != null)
         {
            CopySettingsFrom(copySettingsFrom);
         }

         // Texts are set after the copy so the template's values do not overwrite them; a null
         // label or button text keeps whatever the copy put there.
         ExceptionField.Text = exception.ToString();

         if (errorLabelText != null)
         {
            ErrorLabel.Text = errorLabelText;
         }
         if (buttonText != null)
         {
            Button.Text = buttonText;
         }
      }
      /// <summary>
      /// Uses Default as the template, building it on first use.
      /// </summary>
      public ExceptionDialog(Exception exception, String errorLabelText = null, String buttonText = null) : this(Default, exception, errorLabelText, buttonText) { }

      public static Task Show(ExceptionDialog copySettingsFrom, Exception exception, String errorLabelText = null, String buttonText = null)
      {
         var dialog = new ExceptionDialog(copySettingsFrom, exception, errorLabelText, buttonText);
         return App.Director.PushState(dialog);
      }
      public static Task Show(Exception exception, String errorLabelText = null, String buttonText = null)
      {
         var dialog = new ExceptionDialog(exception, errorLabelText, buttonText);
         return App.Director.PushState(dialog);
      }

      /// <summary>
      /// Copies the dialog-wide settings first, then each child widget from its counterpart in
      /// other, paired by role.
      /// </summary>
      public void CopySettingsFrom(ExceptionDialog other)
      {
         if (other == null)
         {
            throw new ArgumentNullException(nameof(other));
         }

         base.CopySettingsFrom(other);
         OuterBox.CopySettingsFrom(other.OuterBox);
         ErrorLabel.CopySettingsFrom(other.ErrorLabel);
         ExceptionField.CopySettingsFrom(other.ExceptionField);
         ButtonBox.CopySettingsFrom(other.ButtonBox);
         Button.CopySettingsFrom(other.Button);
      }
   }
}
