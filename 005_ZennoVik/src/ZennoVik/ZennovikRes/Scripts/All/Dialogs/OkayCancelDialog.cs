/*
 * Builds a two-button confirmation popup and reports which button closed it. The constructor lays
 * out a message label and Okay/Cancel buttons inside a fixed panel. Each button's handler records
 * Response, pops the dialog from App.Controller and then raises the matching event. Show pushes a
 * new instance, awaits the push and returns Response, so callers can await the result or subscribe
 * to OkayClicked/CancelClicked on an instance they push themselves.
 */
using System;
using System.Threading.Tasks;
using static Halfling.App;
using Halfling.Geometry;
using Halfling.Gui;

namespace ZennoVik.Menus
{
    class OkayCancelDialog : PopupDialog
    {
        /// <summary>
        /// None stays the value until a button is clicked; only the two button handlers set Okay
        /// and Canceled.
        /// </summary>
        public enum DialogResponse
        {
            None, Okay, Canceled
        }

        public event EventHandler<EventArgs> OkayClicked;
        public event EventHandler<EventArgs> CancelClicked;
        
        public DialogResponse Response { get; private set; }

        public OkayCancelDialog(string message, string okayText, string cancelText)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            if (okayText == null)
                throw new ArgumentNullException(nameof(okayText));
            if (cancelText == null)
                throw new ArgumentNullException(nameof(cancelText));
            // Root layer that draws nothing and is marked input-transparent; the visible content
            // is the fixed panel added to it.
            var dim = new Box
            {
                PositionMode = PositionMode.Percentile,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.None,
                InputTransparent = true
            };
            Root = dim;

            var main = new Box
            {
                PositionMode = PositionMode.Fixed,
                Size = new IntVector2D(300, 150),
                UseStencil = true
            };
            dim.Add(main);

            // Percent rects split the 300x150 panel: the label fills the top half (0–50%), both
            // buttons sit at 55–95% of its height, with Okay at 10–45% across and Cancel at
            // 55–90%.
            var message_box = new Label
            {
                PercentilePosition = new Rect(0, 0, 100, 50),
                Text = message
            };
            main.Add(message_box);

            var okay = new Button
            {
                PercentilePosition = new Rect(10, 55, 35, 40),
                Text = okayText
            };
            main.Add(okay);
            // Response is assigned before PopState, so whatever resumes from the pop, such as
            // Show's await, already sees the choice; the event is raised after the dialog has been
            // popped.
            okay.Clicked += delegate {
                Response = DialogResponse.Okay;
                App.Controller.PopState(this);
                InvokeOkayClicked();
            };

            var cancel = new Button
            {
                PercentilePosition = new Rect(55, 55, 35, 40),
                Text = cancelText
            };
            main.Add(cancel);
            cancel.Clicked += delegate {
                Response = DialogResponse.Canceled;
                App.Controller.PopState(this);
                InvokeCancelClicked();
            };
        }

        //pushes a dialog state and pops it once clicked
        public static async Task<DialogResponse> Show(string message, string okayText = "Okay", string cancelText = "Cancel")
        {
            var state = new OkayCancelDialog(message, okayText, cancelText);
            await App.Controller.PushState(state);
            // Reads the value set by whichever button handler popped this state, or None if no
            // button was clicked.
            return state.Response;
        }

        private void InvokeOkayClicked ()
        {
            OkayClicked?.Invoke(this, EventArgs.Empty);
        }

        private void InvokeCancelClicked ()
        {
            CancelClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
