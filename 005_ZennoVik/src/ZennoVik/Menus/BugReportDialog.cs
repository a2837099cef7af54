/*
 * Shows a dialog where the user describes a bug and may give an email address, then POSTs that
 * text, together with the logger's history, to the error-report URL. The submit button stays
 * disabled while the description is empty. When it is clicked, the handler builds a plain-text
 * report and shows a "sending" dialog while the request runs. On a response, both dialogs are
 * replaced by one showing the server's reply body. On any exception, only the wait dialog is
 * removed and an error message is shown, so this dialog stays open for another try.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Dialogs;
using System;
using System.Net;
using System.Text;
using System.IO;
using Halfling.Input;
using Halfling.Logging;

namespace ZennoVik.Menus
{
    class BugReportDialog : DialogBase
    {
        private const int DEFAULT_WIDTH = 400;
        private const int DEFAULT_HEIGHT = 400;

        private readonly WindowBox _window;
        private readonly TextEditField _textBox, _emailBox;
        private readonly Button _submitBtn;

        public BugReportDialog()
        {
            // Window box
            _window = new WindowBox();
            // Fixed 400x400 size; Pushed centres the window using this size.
            _window.Size = new IntVector2D(DEFAULT_WIDTH, DEFAULT_HEIGHT);
            _window.TitleText = "Report a Bug";
            // Escape presses the close button, which runs the same cancel path as clicking it.
            _window.CloseButton.Hotkey = App.Keyboard.CreateHotkey(ViKey.Escape);
            _window.CloseButton.Clicked += OnCanceled;
            _window.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
            AddChild(_window);

            // For padding
            var layout = new LayoutBox();
            layout.NineSlice.Flags = NineSliceFlags.None;
            layout.AnchorRect = AnchorPresets.Fill;
            layout.DockedChildren.BorderPadding = new Borders(10);
            layout.DockedChildren.RemainderPadding = new Borders(0, 10, 0, 10);
            layout.DockedChildren.WidgetPadding = new Vector2D(0, 10);
            _window.AddChild(layout);

            // Add header text
            var label = new Label();
            label.Text = "Please describe the bug in as much detail as possible.";
            label.AutoSize.AutoHeightMode = AutoSizeMode.GrowAndShrink;
            label.DockMode = DockMode.Top;
            layout.DockedChildren.Add(label);

            // Add text box
            _textBox = new TextEditField(TextEditField.Style.MultiLine);
            // The description box is an ordinary child anchored to fill, not docked like the other
            // widgets, so it takes the layout's remaining area.
            _textBox.AnchorRect = AnchorPresets.Fill;
            _textBox.TextChanged += OnTextChanged;
            layout.AddChild(_textBox);

            // Add submit button
            _submitBtn = new Button();
            _submitBtn.DockMode = DockMode.Bottom;
            _submitBtn.Height = 50;
            _submitBtn.Text = "Submit Bug Report";
            // Starts disabled so an empty report cannot be sent; OnTextChanged turns it on.
            _submitBtn.WidgetInputEnabled = false;
            _submitBtn.Clicked += OnSubmitClicked;
            layout.DockedChildren.Add(_submitBtn);

            // Add email box
            _emailBox = new TextEditField(TextEditField.Style.Normal);
            _emailBox.Height = 28;
            _emailBox.DockMode = DockMode.Bottom;
            layout.DockedChildren.Add(_emailBox);

            // Email label
            var emailLabel = new Label();
            emailLabel.Text = "Your email address (optional):";
            emailLabel.AutoSize.AutoHeightMode = AutoSizeMode.GrowAndShrink;
            emailLabel.DockMode = DockMode.Bottom;
            layout.DockedChildren.Add(emailLabel);

            // Focus the text box
            _textBox.FocusController.RequestFocus();
        }

        protected override void Pushed()
        {
            base.Pushed();
            // Centres on the scaled screen, e.g. a 1280x720 screen has centre (640,360), minus
            // half of (400,400) gives a location of (440,160).
            _window.Location = ScaledBoundsProvider.ScreenRect.Center - _window.Size / 2;
        }

        private void OnTextChanged(object sender, Halfling.Events.ValueChangedEventArgs<string> e)
        {
            // Any non-empty text enables submitting, including whitespace only; clearing the box
            // disables it again.
            _submitBtn.WidgetInputEnabled = _textBox.Text.Length > 0;
        }

        private async void OnSubmitClicked(object sender, EventArgs e)
        {
            // Follow a format similar to other game error reports
            var str = new StringBuilder();
            str.AppendLine("ERROR TYPE: USER SUBMITTED BUG");
            str.AppendLine();
            str.AppendLine(_textBox.Text);
            str.AppendLine();
            // The REPLY TO line is written even when the email box is empty, leaving just the
            // prefix.
            str.AppendLine("REPLY TO: " + _emailBox.Text);
            str.AppendLine();
            // The log history goes last so the user's text and address stay at the top of the
            // report.
            str.Append(Logger.History);

            // Sending...
            var waitDialog = new ZeroButtonDialog("Sending bug report...");
            // The wait dialog is pushed before the request starts and is popped on both the
            // success and the failure path.
            App.Director.PushState(waitDialog);

            try
            {
                // Create a request
                var request = WebRequest.Create(Paths.ErrorReportUrl);
                request.Method = "POST";

                // Write to the output stream
                using (var outputStream = request.GetRequestStream())
                    using (var outputWriter = new StreamWriter(outputStream))
                        outputWriter.Write(str);

                // Get the response
                var response = await request.GetResponseAsync();
                using (var inputStream = response.GetResponseStream())
                    using (var inputReader = new StreamReader(inputStream))
                    {
                        string data = inputReader.ReadToEnd();

                        // On success the wait dialog and this dialog are both removed, and the
                        // server's response text is shown as the message.
                        App.Director.PopState(waitDialog);
                        App.Director.PopState(this);
                        App.Director.PushState(new OneButtonDialog(data));
                    }
            }
            catch
            {
                // Every failure (creating, sending or reading) lands here; this dialog is not
                // popped, so the typed text survives for a retry.
                App.Director.PopState(waitDialog);
                App.Director.PushState(new OneButtonDialog("There was an error sending the bug report."));
            }
        }

        private void OnCanceled(object sender, EventArgs e)
        {
            // Closes without sending anything.
            App.Director.PopState(this);
        }
    }
}
