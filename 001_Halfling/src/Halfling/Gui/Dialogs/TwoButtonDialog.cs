using System;
using System.Threading.Tasks;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Renderers;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui;
using Halfling.Input;

namespace Halfling.Gui.Dialogs
{
    /// <summary>
    /// A simple dialog with two buttons
    /// </summary>
    public class TwoButtonDialog : DialogBase
    {
        /// <summary>
        /// Indicates which button the user clicked
        /// </summary>
        public enum DialogResponse
        {
            None,
            Option1, Okay   = Option1,
            Option2, Cancel = Option2
        }

        /// <summary>
        /// Dialog appearance and behavior to use when creating new instances
        /// </summary>
        private static TwoButtonDialog p_default;

        /// <summary>
        /// Dialog appearance and behavior to use when creating new instances
        /// </summary>
        public static TwoButtonDialog Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new TwoButtonDialog(copySettingsFrom: null, message: "");

                    // Same as a tooltip.
                    p_default.BackgroundColor = new Color(0f, 0f, 0f, 0.5f);
                    p_default.UpdateParent = true;

                    // General layout settings
                    p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
                    p_default.OuterBox.AnchorRect            = AnchorPresets.Center;
                    p_default.OuterBox.X                     = -200;
                    p_default.OuterBox.Width                 = 400;
                    p_default.OuterBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                    p_default.OuterBox.AutoSize.Anchor         = new Vector2D(0.5f, 0.5f);
                    p_default.OuterBox.AutoSize.MinHeight      = 150;
                    p_default.OuterBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                    p_default.OuterBox.Children.BorderPadding = new Borders(10);
                    p_default.OuterBox.DockedChildren.BorderPadding = new Borders(10, 0, 10, 10);

                    // Static render mode.
                    p_default.OuterBox.RenderSettings.PerformanceMode = RenderPerformanceMode.Static;

                    // Label
                    p_default.MessageLabel.CopySettingsFrom(Label.Default);
                    p_default.MessageLabel.AnchorRect              = AnchorPresets.Fill;
                    p_default.MessageLabel.AutoSize.AutoHeightMode = AutoSizeMode.CalculateOnly;

                    // Layoutbox for buttons
                    p_default.OptionButtonsBox.CopySettingsFrom(LayoutBox.Default);
                    p_default.OptionButtonsBox.Height          = 50;
                    p_default.OptionButtonsBox.DockMode        = DockMode.Bottom;
                    p_default.OptionButtonsBox.NineSlice.ComponentActive = false;

                    // Option 1 Button
                    p_default.Option1Button.CopySettingsFrom(Button.Default);
                    p_default.Option1Button.PercentileRect = new Rect(00f, 0f, 49f, 100f);
                    p_default.Option1Button.Text           = "Okay";
                    p_default.Option1Button.Hotkey         = App.Keyboard?.CreateHotkey(Key.ViEnter);

                    // Option 2 Button
                    p_default.Option2Button.CopySettingsFrom(Button.Default);
                    p_default.Option2Button.PercentileRect = new Rect(51f, 0f, 49f, 100f);
                    p_default.Option2Button.Text           = "Cancel";
                    p_default.Option2Button.Hotkey         = App.Keyboard?.CreateHotkey(Key.ViEscape);
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        /// <summary>
        /// Outer layout box
        /// </summary>
        public LayoutBox OuterBox { get; }

        /// <summary>
        /// Label containing the message to show the user
        /// </summary>
        public Label MessageLabel { get; }

        /// <summary>
        /// Layoutbox containing the buttons
        /// </summary>
        public LayoutBox OptionButtonsBox { get; }

        /// <summary>
        /// Option 1 button
        /// </summary>
        public Button Option1Button { get; }
        /// <summary>
        /// Option 2 Button
        /// </summary>
        public Button Option2Button { get; }

        /// <summary>
        /// Gets the dialog response
        /// </summary>
        public DialogResponse Response { get; private set; }

        /// <summary>
        /// Occurs when the button is clicked
        /// </summary>
        public event EventHandler<EventArgs> Option1Clicked;
        /// <summary>
        /// Occurs when the button is clicked
        /// </summary>
        public event EventHandler<EventArgs> Option2Clicked;

        /// <summary>
        /// Initializes a new instance of the <see cref="TwoButtonDialog" /> class.
        /// </summary>
        /// <param name="copySettingsFrom">Another dialog to copy settings from - if null, only settings from 
        ///  the parameters passed to this constructor will be used.</param>
        /// <param name="message">The message that will be displayed to the user</param>
        /// <param name="option1Text">The text displayed on the first button - if null, "Okay" is used.</param>
        /// <param name="option2Text">The text displayed on the second button - if null, "Cancel" is used.</param>
        /// <exception cref="ArgumentNullException">If the message is null</exception>
        public TwoButtonDialog(TwoButtonDialog copySettingsFrom, string message, string option1Text = null, 
                                 string option2Text = null)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // Primary dialog box - contains control box and message widget
            OuterBox   = new LayoutBox(null);
            RootWidget = OuterBox;

            // Control box - contains only buttons.
            OptionButtonsBox = new LayoutBox(null);
            OuterBox.DockedChildren.Add(OptionButtonsBox);

            // Button 1
            Option1Button = new Button(null);
            OptionButtonsBox.AddChild(Option1Button);
            Option1Button.Clicked += (a, b) =>
            {
                Response = DialogResponse.Option1;
                App.Director.PopState(this);
                Option1Clicked?.Invoke(this, EventArgs.Empty);
            };

            // Button 2
            Option2Button = new Button(null);
            OptionButtonsBox.AddChild(Option2Button);
            Option2Button.Clicked += (a, b) =>
            {
                Response = DialogResponse.Option2;
                App.Director.PopState(this);
                Option2Clicked?.Invoke(this, EventArgs.Empty);
            };

            // Label to show the message
            MessageLabel = new Label(null);
            OuterBox.AddChild(MessageLabel);

            // Settings
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
            MessageLabel.Text = message;
            if (option1Text != null)
                Option1Button.Text = option1Text;
            if (option2Text != null)
                Option2Button.Text = option2Text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TwoButtonDialog" /> class.
        /// </summary>
        /// <param name="message">The message that will be displayed to the user</param>
        /// <param name="option1Text">The text displayed on the first button - if null, "Okay" is used.</param>
        /// <param name="option2Text">The text displayed on the second button - if null, "Cancel" is used.</param>
        /// <exception cref="ArgumentNullException">If the message is null</exception>
        public TwoButtonDialog(string message, string option1Text = null, string option2Text = null) 
             : this(Default, message, option1Text, option2Text)
        {
            // Nothing to do
        }

        /// <summary>
        /// Shows a dialog.
        /// </summary>
        /// <param name="copySettingsFrom">Another dialog to copy settings from - if null, only settings from 
        ///  the parameters passed to this constructor will be used.</param>
        /// <param name="message">The message that will be displayed to the user</param>
        /// <param name="option1Text">The text displayed on the first button - if null, "Okay" is used.</param>
        /// <param name="option2Text">The text displayed on the second button - if null, "Cancel" is used.</param>
        /// <returns>The button clicked by the user</returns>
        /// <exception cref="ArgumentNullException">If the message is null</exception>
        public static async Task<DialogResponse> Show(TwoButtonDialog copySettingsFrom, string message, 
                                                      string option1Text = null, string option2Text = null)
        {
            TwoButtonDialog dialog = new TwoButtonDialog(copySettingsFrom, message, option1Text, option2Text);
            await App.Director.PushState(dialog);
            return dialog.Response;
        }

        /// <summary>
        /// Shows a dialog.
        /// </summary>
        /// <param name="message">The message that will be displayed to the user</param>
        /// <param name="option1Text">The text displayed on the first button - if null, "Okay" is used.</param>
        /// <param name="option2Text">The text displayed on the second button - if null, "Cancel" is used.</param>
        /// <returns>The button clicked by the user</returns>
        /// <exception cref="ArgumentNullException">If the message is null</exception>
        public static async Task<DialogResponse> Show(string message, string option1Text = null,
                                                      string option2Text = null)
        {
            TwoButtonDialog dialog = new TwoButtonDialog(message, option1Text, option2Text);
            await App.Director.PushState(dialog);
            return dialog.Response;
        }

        /// <summary>
        /// Copies another TwoButtonDialog's settings into this one
        /// </summary>
        /// <param name="other">The TwoButtonDialog to copy from</param>
        /// <exception cref="ArgumentNullException">If other is null</exception>
        public void CopySettingsFrom(TwoButtonDialog other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            base          .CopySettingsFrom(other);
            OuterBox      .CopySettingsFrom(other.OuterBox);
            MessageLabel  .CopySettingsFrom(other.MessageLabel);
            OptionButtonsBox.CopySettingsFrom(other.OptionButtonsBox);
            Option1Button .CopySettingsFrom(other.Option1Button);
            Option2Button .CopySettingsFrom(other.Option2Button);
        }
    }
}
