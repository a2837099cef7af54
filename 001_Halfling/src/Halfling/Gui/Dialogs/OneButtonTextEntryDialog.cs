/*
 * Asks the user for one line of text in a modal dialog with a message, an edit field and a single
 * confirming button. A lazily built Default instance holds the styling. New dialogs build their
 * widgets, copy its settings over, then apply the message, starting text and button text, and give
 * the field focus with its text selected. Show pushes the dialog on App.Director and, once that
 * task completes, returns whatever the field holds; the button pops the dialog and raises
 * ButtonClicked.
 */
using System;
using System.Threading.Tasks;
using Halfling.Application;
using Halfling.Input;
using Halfling.Geometry;

namespace Halfling.Gui.Dialogs
{
   public class OneButtonTextEntryDialog : DialogBase
   {
      static OneButtonTextEntryDialog p_default;
      public static OneButtonTextEntryDialog Default
      {
         get
         {
            if (p_default == null)
            {
               // The cast selects the template constructor, and the null template keeps this
               // getter from calling itself through the convenience constructor.
               p_default = new OneButtonTextEntryDialog((OneButtonTextEntryDialog)null, "");
               p_default.BackgroundColor = new Graphics.Color(0, 0, 0, 0.5f);
               p_default.UpdateParent = true;

               p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
               p_default.OuterBox.AnchorRect = AnchorPresets.Center;
               // With the centre anchor, an X of -200 and a width of 400 make the box 400 wide and
               // centred horizontally. Its height grows with its content from a floor of 150.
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

               p_default.ButtonBox.CopySettingsFrom(LayoutBox.Default);
               p_default.ButtonBox.Height = 50;
               p_default.ButtonBox.DockMode = DockMode.Bottom;
               p_default.ButtonBox.NineSlice.ComponentActive = false;

               p_default.Button.CopySettingsFrom(Button.Default);
               p_default.Button.PercentileRect = new Rect(25, 0, 50, 100);
               p_default.Button.Text = "Okay";
               // Null when no keyboard is present, so the button then has no hotkey.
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
      public Label MessageLabel { get; }
      public TextEditField TextEditField { get; }
      public LayoutBox ButtonBox { get; }
      public Button Button { get; }

      /// <summary>
      /// Read from the field on each access, so it reflects edits made after construction.
      /// </summary>
      public String Text
      {
         get { return TextEditField.Text; }
      }

      public OneButtonTextEntryDialog(OneButtonTextEntryDialog copySettingsFrom, String message, String initText = null, String buttonText = null)
      {
         // Only null is rejected; an empty message is allowed and is what Default uses.
         if (message == null)
         {
            throw new ArgumentNullException(nameof(message));
         }

         OuterBox = new LayoutBox(null);
         RootWidget = OuterBox;

         ButtonBox = new LayoutBox(null);
         OuterBox.DockedChildren.Add(ButtonBox);

         Button = new Button(null);
         ButtonBox.AddChild(Button);
         Button.Clicked += (a, b) =>
         {
            App.Director.PopState(this);
            ButtonClicked?.Invoke(this, EventArgs.Empty);
         };

         MessageLabel = new Label(null);
         OuterBox.DockedChildren.Add(MessageLabel);

         TextEditField = new TextEditField(null);
         OuterBox.DockedChildren.Add(TextEditField);

         // The copy comes after all widgets exist, and the texts below come after the copy so
         // template values do not replace them. A null initText or buttonText keeps the copied
         // value.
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
         // Typing then starts in the field with its starting text selected as a whole.
         TextEditField.FocusController.RequestFocus();
         TextEditField.TextSelection.SelectAll();
      }
      public OneButtonTextEntryDialog(String message, String initText = null, String buttonText = null) : this(Default, message, initText, buttonText) { }

      /// <summary>
      /// There is no cancel path: the field's text is returned as it stands when the pushed state's
      /// task completes.
      /// </summary>
      public static async Task<String> Show(OneButtonTextEntryDialog copySettingsFrom, String message, String initText = null, String buttonText = null)
      {
         var dialog = new OneButtonTextEntryDialog(copySettingsFrom, message, initText, buttonText);
         await App.Director.PushState(dialog);
         return dialog.Text;
      }
      public static async Task<String> Show(String message, String initText = null, String buttonText = null)
      {
         var dialog = new OneButtonTextEntryDialog(message, initText, buttonText);
         await App.Director.PushState(dialog);
         return dialog.Text;
      }

      /// <summary>
      /// Copies the shared dialog settings, then each widget from the matching widget of other.
      /// </summary>
      public void CopySettingsFrom(OneButtonTextEntryDialog other)
      {
         if (other == null)
         {
            throw new ArgumentNullException(nameof(other));
         }

         base.CopySettingsFrom(other);
         OuterBox.CopySettingsFrom(other.OuterBox);
         MessageLabel.CopySettingsFrom(other.MessageLabel);
         TextEditField.CopySettingsFrom(other.TextEditField);
         ButtonBox.CopySettingsFrom(other.ButtonBox);
         Button.CopySettingsFrom(other.Button);
      }
   }
}
