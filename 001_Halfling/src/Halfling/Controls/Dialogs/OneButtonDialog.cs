/*
 * Builds a centred message box with one button that closes itself when clicked. A lazily built
 * `Default` instance is the template, and every new dialog copies its layout and styling from it.
 * The constructor first creates and wires the widget tree, then copies settings, then applies the
 * message and button text. `Show` pushes a new dialog onto `App.Director` and returns the task
 * from `PushState`. The button's click handler pops the dialog before raising `ButtonClicked`.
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
    public partial class OneButtonDialog : DialogBase
    {
        #region Public Static Properties

        /// <summary>
        /// Shared template that the message-only constructor and `Show` overload copy from. It is
        /// built on first read. Assigning it replaces the template for dialogs created later, and
        /// assigning null makes the next read build a fresh one.
        /// </summary>
        public static OneButtonDialog Default
        {
            get
            {
                if (p_default == null)
                {
                    // Passes null rather than `Default` because `Default` is still being built
                    // here; passing it would re-enter this getter before `p_default` is assigned
                    // and recurse without end.
                    p_default = new OneButtonDialog(null, "");

                    p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
                    p_default.OuterBox.AnchorRect = AnchorPresets.Center;
                    // -200 is half of the 400 width, so the box's middle sits on the centre
                    // anchor.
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


                    p_default.ButtonBox.CopySettingsFrom(LayoutBox.Default);
                    p_default.ButtonBox.Height = 50;
                    p_default.ButtonBox.DockMode = DockMode.Bottom;
                    p_default.ButtonBox.NineSlice.SelfActive = false;


                    p_default.Button.CopySettingsFrom(Button.Default);
                    // 25% from the left and 50% wide, so the button is horizontally centred in the
                    // button box at full height.
                    p_default.Button.PercentileRect = new Rect(25, 0, 50, 100);
                    p_default.Button.Text = "Okay";
                    p_default.Button.Hotkey = App.Keyboard.CreateHotkey(Key.ViEnter);
                }
                return p_default;
            }
            set => p_default = value;
        }

        #endregion Public Static Properties

        #region Public Events

        public event EventHandler<EventArgs> ButtonClicked;

        #endregion Public Events

        #region Public Constructors

        /// <summary>
        /// `copySettingsFrom` may be null, which keeps the plain settings of freshly created
        /// widgets. A null `message` throws, but an empty one is accepted.
        /// </summary>
        public OneButtonDialog(OneButtonDialog copySettingsFrom, string message, string buttonText = null)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            OuterBox = new LayoutBox();
            AddChild(OuterBox);

            ButtonBox = new LayoutBox();
            OuterBox.DockedChildren.Add(ButtonBox);

            Button = new Button();
            ButtonBox.AddChild(Button);
            Button.Clicked += (a, b) =>
            {
                // The dialog is popped before `ButtonClicked` is raised, so handlers run after it
                // has left the director's stack.
                App.Director.PopState(this);
                ButtonClicked?.Invoke(this, EventArgs.Empty);
            };

            MessageLabel = new Label();
            OuterBox.AddChild(MessageLabel);


            // Runs after every child exists, because `CopySettingsFrom` dereferences each of them.
            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);

            // Text is set after the copy so that the copy cannot overwrite the caller's message or
            // button label.
            MessageLabel.Text = message;

            if (buttonText != null) Button.Text = buttonText;
        }

        public OneButtonDialog(string message, string buttonText = null) : this(Default, message, buttonText) { }

        #endregion Public Constructors

        #region Public Methods

        public static Task Show(OneButtonDialog copySettingsFrom, string message, string buttonText = null)
        {
            var dialog = new OneButtonDialog(copySettingsFrom, message, buttonText);
            return App.Director.PushState(dialog, PopTaskMode.Immediate);
        }

        public static Task Show(string message, string buttonText = null)
        {
            var dialog = new OneButtonDialog(message, buttonText);
            return App.Director.PushState(dialog, PopTaskMode.Immediate);
        }

        /// <summary>
        /// Copies the base settings, then each child pair in turn. Both dialogs must have their
        /// children built, as they are by the constructor.
        /// </summary>
        public void CopySettingsFrom(OneButtonDialog other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            base.CopySettingsFrom(other);

            OuterBox.CopySettingsFrom(other.OuterBox);
            MessageLabel.CopySettingsFrom(other.MessageLabel);

            ButtonBox.CopySettingsFrom(other.ButtonBox);
            Button.CopySettingsFrom(other.Button);
        }

        public override string ToString()
        {
            // For example, a dialog showing Saved yields the base text followed by a space and
            // "Saved" in quotes.
            return base.ToString() + " \"" + MessageLabel.Text + "\"";
        }

        #endregion Public Methods
    }
}
