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
    /// A simple dialog with a single button
    /// </summary>
    public class OneButtonDialog : DialogBase
    {
        /// <summary>
        /// Dialog appearance and behavior to use when creating new instances
        /// </summary>
        private static OneButtonDialog p_default;

        /// <summary>
        /// Dialog appearance and behavior to use when creating new instances
        /// </summary>
        public static OneButtonDialog Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new OneButtonDialog(copySettingsFrom: null, message: "");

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

                    // Layoutbox for button
                    p_default.ButtonBox.CopySettingsFrom(LayoutBox.Default);
                    p_default.ButtonBox.Height          = 50;
                    p_default.ButtonBox.DockMode        = DockMode.Bottom;
                    p_default.ButtonBox.NineSlice.ComponentActive = false;

                    // Button
                    p_default.Button.CopySettingsFrom(Button.Default);
                    p_default.Button.PercentileRect = new Rect(25f, 0f, 50f, 100f);
                    p_default.Button.Text           = "Okay";
                    p_default.Button.Hotkey         = App.Keyboard?.CreateHotkey(Key.ViEnter);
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
        /// Layoutbox containing the button
        /// </summary>
        public LayoutBox ButtonBox { get; }

        /// <summary>
        /// Button
        /// </summary>
        public Button Button { get; }

        /// <summary>
        /// Occurs when the button is clicked
        /// </summary>
        public event EventHandler<EventArgs> ButtonClicked;

        /// <summary>
        /// Initializes a new instance of the <see cref="OneButtonDialog" /> class.
        /// </summary>
        /// <param name="copySettingsFrom">Another dialog to copy settings from - if null, only settings from 
        ///  the parameters passed to this constructor will be used.</param>
        /// <param name="message">The message that will be displayed to the user</param>
        /// <param name="buttonText">The text displayed on the button - if null, "Okay" is used.</param>
        /// <exception cref="ArgumentNullException">If the message is null</exception>
        public OneButtonDialog(OneButtonDialog copySettingsFrom, string message, string buttonText = null)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // Primary dialog box - contains control box and message widget
            OuterBox   = new LayoutBox(null);
            RootWidget = OuterBox;

            // Control box - contains only a button.
            ButtonBox = new LayoutBox(null);
            OuterBox.DockedChildren.Add(ButtonBox);
            Button    = new Button(null);
            ButtonBox.AddChild(Button);
            Button.Clicked += (a, b) =>
            {
                App.Director.PopState(this);
                ButtonClicked?.Invoke(this, EventArgs.Empty);
            };

            // Label to show the message
            MessageLabel = new Label(null);
            OuterBox.AddChild(MessageLabel);

            // Settings
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
            MessageLabel.Text = message;
            if (buttonText != null)
                Button.Text = buttonText;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OneButtonDialog" /> class.
        /// </summary>
        /// <param name="message">The message that will be displayed to the user</param>
        /// <param name="buttonText">The text displayed on the button - if null, "Okay" is used.</param>
        /// <exception cref="ArgumentNullException">If the message is null</exception>
        public OneButtonDialog(string message, string buttonText = null) : this(Default, message, buttonText)
        {
            // Nothing to do
        }

        /// <summary>
        /// Shows a dialog.
        /// </summary>
        /// <param name="copySettingsFrom">Another dialog to copy settings from - if null, only settings from 
        ///  the parameters passed to this constructor will be used.</param>
        /// <param name="message">The message that will be displayed to the user</param>
        /// <param name="buttonText">The text displayed on the button - if null, "Okay" is used.</param>
        /// <exception cref="ArgumentNullException">If the message is null</exception>
        public static Task Show(OneButtonDialog copySettingsFrom, string message, string buttonText = null)
        {
            OneButtonDialog dialog = new OneButtonDialog(copySettingsFrom, message, buttonText);
            return App.Director.PushState(dialog);
        }

        /// <summary>
        /// Shows a dialog.
        /// </summary>
        /// <param name="message">The message that will be displayed to the user</param>
        /// <param name="buttonText">The text displayed on the button - if null, "Okay" is used.</param>
        /// <exception cref="ArgumentNullException">If the message is null</exception>
        public static Task Show(string message, string buttonText = null)
        {
            OneButtonDialog dialog = new OneButtonDialog(message, buttonText);
            return App.Director.PushState(dialog);
        }

        /// <summary>
        /// Copies another OneButtonDialog's settings into this one
        /// </summary>
        /// <param name="other">The OneButtonDialog to copy from</param>
        /// <exception cref="ArgumentNullException">If other is null</exception>
        public void CopySettingsFrom(OneButtonDialog other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            base        .CopySettingsFrom(other);
            OuterBox    .CopySettingsFrom(other.OuterBox);
            MessageLabel.CopySettingsFrom(other.MessageLabel);
            ButtonBox   .CopySettingsFrom(other.ButtonBox);
            Button      .CopySettingsFrom(other.Button);
        }
    }
}
