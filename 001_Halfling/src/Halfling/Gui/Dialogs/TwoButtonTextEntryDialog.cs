/*
 * Asks for a line of text in a modal dialog with a message, an edit field and two buttons, by
 * default Okay and Cancel. A lazily built Default supplies settings that each new dialog copies
 * onto its own freshly built widgets before its message and texts are applied. Each button records
 * the chosen option in Response, pops the dialog and raises its own event. Show awaits the pushed
 * state and returns the text only when the first option was chosen, otherwise null.
 */
using System;
using System.Threading.Tasks;
using Halfling.Application;
using Halfling.Input;
using Halfling.Geometry;

namespace Halfling.Gui.Dialogs
{
   public class TwoButtonTextEntryDialog : DialogBase
   {
      static TwoButtonTextEntryDialog p_default;
      public static TwoButtonTextEntryDialog Default
      {
         get
         {
            if (p_default == null)
            {
               // The null template avoids recursing into this getter through the convenience
               // constructor.
               p_default = new TwoButtonTextEntryDialog((TwoButtonTextEntryDialog)null, "");
               p_default.BackgroundColor = new Graphics.Color(0, 0, 0, 0.5f);
               p_default.UpdateParent = true;

               p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
               p_default.OuterBox.AnchorRect = AnchorPresets.Center;
               p_default.OuterBox.X = -200;
               p_default.OuterBox.Width = 400;
               p_default.OuterBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
               p_default.OuterBox.AutoSize.Anchor = new Vector2D(.5f, .5f);
               p_default.OuterBox.AutoSize.MinHeight = 150;
               p_default.OuterBox.DockedChildren.BorderPadding = new Borders(10);
               p_default.OuterBox.DockedChildren.WidgetPadding = new Vector2D(10, 10);
               p_default.OuterBox.RenderSettings.PerformanceMode = Graphics.RenderTrees.RenderPerformanceMode.Static;   // this should be a static menu

               p_default.MessageLabel.CopySettingsFrom(Label.Default);
               p_default.MessageLabel.DockMode = DockMode.Top;
               p_default.MessageLabel.AutoSize.AutoHeightMode = AutoSizeMode.Enable;

               p_default.TextEditField.CopySettingsFrom(TextEditField.DefaultSingleLine);
               p_default.TextEditField.DockMode = DockMode.Top;

               p_default.OptionButtonsBox.CopySettingsFrom(LayoutBox.Default);
               p_default.OptionButtonsBox.Height = 50;
               p_default.OptionButtonsBox.DockMode = DockMode.Bottom;
               p_default.OptionButtonsBox.NineSlice.ComponentActive = false;

               p_default.Option1Button.CopySettingsFrom(Button.Default);
               // Reading the rect as left, top, width and height, the first button covers 0 to 49
               // and the second 51 to 100, leaving a gap of 2 between them.
               p_default.Option1Button.PercentileRect = new Rect(0, 0, 49, 100);
               p_default.Option1Button.Text = "Okay";
               p_default.Option1Button.Hotkey = App.Keyboard?.CreateHotkey(Key.ViEnter);

               p_default.Option2Button.CopySettingsFrom(Button.Default);
               p_default.Option2Button.PercentileRect = new Rect(51, 0, 49, 100);
               p_default.Option2Button.Text = "Cancel";
               // Escape maps to the second option and Enter to the first; both hotkeys are null
               // when there is no keyboard.
               p_default.Option2Button.Hotkey = App.Keyboard?.CreateHotkey(Key.ViEscape);
            }
            return p_default;
         }
         set
         {
            p_default = value;
         }
      }

      /// <summary>
      /// Okay and Cancel are aliases sharing the values of Option1 and Option2. None is what
      /// Response holds until a button is clicked.
      /// </summary>
      public enum DialogResponse { None = 0, Option1 = 1, Option2 = 2, Okay = 1, Cancel = 2 }
      public event EventHandler<EventArgs> Option1Clicked;
      public event EventHandler<EventArgs> Option2Clicked;

      public LayoutBox OuterBox { get; }
      public Label MessageLabel { get; }
      public TextEditField TextEditField { get; }
      public LayoutBox OptionButtonsBox { get; }
      public Button Option1Button { get; }
      public Button Option2Button { get; }
      public DialogResponse Response { get; private set; }
      /// <summary>
      /// Read from the field on each access, so it holds the user's latest edits.
      /// </summary>
      public String Text
      {
         get { return TextEditField.Text; }
      }

      public TwoButtonTextEntryDialog(TwoButtonTextEntryDialog copySettingsFrom, String message, String initText = null, String option1Text = null, String option2Text = null)
      {
         if (message == null)
         {
            throw new ArgumentNullException(nameof(message));
         }

         OuterBox = new LayoutBox(null);
         RootWidget = OuterBox;

         OptionButtonsBox = new LayoutBox(null);
         OuterBox.DockedChildren.Add(OptionButtonsBox);

         Option1Button = new Button(null);
         OptionButtonsBox.AddChild(Option1Button);
         Option1Button.Clicked += (a, b) =>
         {
            // Response is stored before PopState, so it is already set when the dialog is removed
            // and Show reads it.
            Response = DialogResponse.Option1;
            App.Director.PopState(this);
            Option1Clicked?.Invoke(this, EventArgs.Empty);
         };

         Option2Button = new Button(null);
         OptionButtonsBox.AddChild(Option2Button);
         Option2Button.Clicked += (a, b) =>
         {
            Response = DialogResponse.Option2;
            App.Director.PopState(this);
            Option2Clicked?.Invoke(this, EventArgs.Empty);
         };

         MessageLabel = new Label(null);
         OuterBox.DockedChildren.Add(MessageLabel);

         TextEditField = new TextEditField(null);
         OuterBox.DockedChildren.Add(TextEditField);

         // Settings are copied only after every widget exists, and texts are applied afterwards so
         // the template's labels do not replace them; null arguments keep the copied text.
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
         // Entry then begins in the field with the starting text selected as a whole.
         TextEditField.FocusController.RequestFocus();
         TextEditField.TextSelection.SelectAll();
      }
      public TwoButtonTextEntryDialog(String message, String initText = null, String option1Text = null, String option2Text = null) : this(Default, message, initText, option1Text, option2Text) { }

      public static async Task<String> Show(TwoButtonTextEntryDialog copySettingsFrom, String message, String initText = null, String option1Text = null, String option2Text = null)
      {
         var dialog = new TwoButtonTextEntryDialog(copySettingsFrom, message, initText, option1Text, option2Text);
         await App.Director.PushState(dialog);
         // Only Option1 yields text. Typing "abc" and pressing Cancel sets Response to Option2 and
         // returns null, and a task that ends with Response still None also returns null.
         return dialog.Response == DialogResponse.Option1 ? dialog.Text : null;
      }
      public static async Task<String> Show(String message, String initText = null, String option1Text = null, String option2Text = null)
      {
         var dialog = new TwoButtonTextEntryDialog(message, initText, option1Text, option2Text);
         await App.Director.PushState(dialog);
         return dialog.Response == DialogResponse.Option1 ? dialog.Text : null;
      }

      /// <summary>
      /// Copies the dialog-wide settings, then the boxes, field, label and both buttons, each from
      /// its counterpart in other.
      /// </summary>
      public void CopySettingsFrom(TwoButtonTextEntryDialog other)
      {
         if (other == null)
         {
            throw new ArgumentNullException(nameof(other));
         }

         base.CopySettingsFrom(other);
         OuterBox.CopySettingsFrom(other.OuterBox);
         MessageLabel.CopySettingsFrom(other.MessageLabel);
         TextEditField.CopySettingsFrom(other.TextEditField);
         OptionButtonsBox.CopySettingsFrom(other.OptionButtonsBox);
         Option1Button.CopySettingsFrom(other.Option1Button);
         Option2Button.CopySettingsFrom(other.Option2Button);
      }
   }
}
