/*
 * Builds a centred message box with two option buttons and reports which one was clicked. A lazily
 * built `Default` instance is the template that new dialogs copy their layout and styling from.
 * Each button's click handler records a `DialogResponse`, pops the dialog from `App.Director` and
 * raises its own event. `Show` pushes a dialog, awaits the push task and then returns the recorded
 * response. The constructor creates the children before copying settings and applies the caller's
 * texts last.
 */
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Input;
using Halfling.Serialization;
using System;
using System.Threading.Tasks;

namespace Halfling.Gui.Dialogs
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class TwoButtonDialog : DialogBase
    {
        #region Public Static Properties

        /// <summary>
        /// Template read by the message-only constructor. It is built on first read, and setting it
        /// to null forces a rebuild on the next read.
        /// </summary>
        public static TwoButtonDialog Default
        {
            get
            {
                if (p_default == null)
                {
                    // A null template avoids re-entering this getter while `p_default` is still
                    // unassigned.
                    p_default = new TwoButtonDialog(null, "");

                    p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
                    p_default.OuterBox.AnchorRect = AnchorPresets.Center;
                    p_default.OuterBox.X = -200;
                    p_default.OuterBox.Width = 400;

                    p_default.OuterBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                    p_default.OuterBox.AutoSize.Anchor = new Vector2D(.5f, .5f);
                    p_default.OuterBox.AutoSize.MinHeight = 150;

                    p_default.OuterBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                    p_default.OuterBox.Children.BorderPadding = new Borders(10);
                    p_default.OuterBox.DockedChildren.BorderPadding = new Borders(10, 0, 10, 10);
                    p_default.OuterBox.RenderSettings.PerformanceMode = Graphics.RenderTrees.RenderPerformanceMode.Static;


                    p_default.MessageLabel.CopySettingsFrom(Label.Default);
                    p_default.MessageLabel.AnchorRect = AnchorPresets.Fill;
                    p_default.MessageLabel.AutoSize.AutoHeightMode = AutoSizeMode.CalculateOnly;


                    p_default.OptionButtonsBox.CopySettingsFrom(LayoutBox.Default);
                    p_default.OptionButtonsBox.Height = 50;
                    p_default.OptionButtonsBox.DockMode = DockMode.Bottom;
                    p_default.OptionButtonsBox.NineSlice.SelfActive = false;


                    p_default.Option1Button.CopySettingsFrom(Button.Default);
                    // The two buttons each take 49% of the width, starting at 0% and 51%, which
                    // leaves a 2% gap between them.
                    p_default.Option1Button.PercentileRect = new Rect(0, 0, 49, 100);
                    p_default.Option1Button.Text = "Okay";
                    p_default.Option1Button.Hotkey = App.Keyboard.CreateHotkey(Key.ViEnter);


                    p_default.Option2Button.CopySettingsFrom(Button.Default);
                    p_default.Option2Button.PercentileRect = new Rect(51, 0, 49, 100);
                    p_default.Option2Button.Text = "Cancel";
                    // The default hotkeys pair Enter with option 1 and Escape with option 2.
                    p_default.Option2Button.Hotkey = App.Keyboard.CreateHotkey(Key.ViEscape);
                }
                return p_default;
            }
            set => p_default = value;
        }

        #endregion Public Static Properties

        #region Public Events

        public event EventHandler<EventArgs> Option1Clicked;
        public event EventHandler<EventArgs> Option2Clicked;

        #endregion Public Events

        #region Public Constructors

        public TwoButtonDialog(TwoButtonDialog copySettingsFrom, string message, string option1Text = null, string option2Text = null)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            OuterBox = new LayoutBox();
            AddChild(OuterBox);

            OptionButtonsBox = new LayoutBox();
            OuterBox.DockedChildren.Add(OptionButtonsBox);

            Option1Button = new Button();
            OptionButtonsBox.AddChild(Option1Button);
            Option1Button.Clicked += (a, b) =>
            {
                // `Response` is set before the pop, so code awaiting `Show` sees the chosen option
                // once the push task finishes. `Option1Clicked` handlers then run after the dialog
                // is off the stack.
                Response = DialogResponse.Option1;
                App.Director.PopState(this);
                Option1Clicked?.Invoke(this, EventArgs.Empty);
            };

            Option2Button = new Button();
            OptionButtonsBox.AddChild(Option2Button);
            Option2Button.Clicked += (a, b) =>
            {
                Response = DialogResponse.Option2;
                App.Director.PopState(this);
                Option2Clicked?.Invoke(this, EventArgs.Empty);
            };

            MessageLabel = new Label();
            OuterBox.AddChild(MessageLabel);


            // Requires that all four children already exist, because `CopySettingsFrom` copies
            // into each of them.
            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);

            MessageLabel.Text = message;

            // Null option texts keep whatever label came from the template, such as "Okay" and
            // "Cancel" from `Default`.
            if (option1Text != null) Option1Button.Text = option1Text;
            if (option2Text != null) Option2Button.Text = option2Text;
        }

        public TwoButtonDialog(string message, string option1Text = null, string option2Text = null) : this(Default, message, option1Text, option2Text) { }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Returns the value left in `Response` after the awaited push task completes; a click on
        /// either button sets it just before popping.
        /// </summary>
        public static async Task<DialogResponse> Show(TwoButtonDialog copySettingsFrom, string message, string option1Text = null, string option2Text = null)
        {
            var dialog = new TwoButtonDialog(copySettingsFrom, message, option1Text, option2Text);
            await App.Director.PushState(dialog, PopTaskMode.Immediate);

            return dialog.Response;
        }

        public static async Task<DialogResponse> Show(string message, string option1Text = null, string option2Text = null)
        {
            var dialog = new TwoButtonDialog(message, option1Text, option2Text);
            await App.Director.PushState(dialog, PopTaskMode.Immediate);

            return dialog.Response;
        }

        /// <summary>
        /// Copies the base settings, then the outer box, label, button box and both buttons from
        /// `other`. A null `other` throws.
        /// </summary>
        public void CopySettingsFrom(TwoButtonDialog other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            base.CopySettingsFrom(other);

            OuterBox.CopySettingsFrom(other.OuterBox);
            MessageLabel.CopySettingsFrom(other.MessageLabel);

            OptionButtonsBox.CopySettingsFrom(other.OptionButtonsBox);

            Option1Button.CopySettingsFrom(other.Option1Button);
            Option2Button.CopySettingsFrom(other.Option2Button);
        }

        public override string ToString()
        {
            // The message is appended in quotes after the base description.
            return base.ToString() + " \"" + MessageLabel.Text + "\"";
        }

        #endregion Public Methods
    }
}
