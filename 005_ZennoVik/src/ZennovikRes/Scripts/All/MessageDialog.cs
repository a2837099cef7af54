/*
 * Shows a one-button notice with the same layout as the confirmation dialog, minus Cancel.
 * Clicking the button pops the dialog and then raises OkayClicked. Show pushes a new instance and
 * returns the push task, which carries no result value.
 */
using System;
using System.Threading.Tasks;
using static Halfling.App;
using Halfling.Geometry;
using Halfling.Gui;

namespace ZennoVik.Menus
{
    class MessageDialog : PopupDialog
    {
        public event EventHandler<EventArgs> OkayClicked;

        public MessageDialog(string message, string okayText)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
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

            var message_box = new Label
            {
                PercentilePosition = new Rect(0, 0, 100, 50),
                Text = message
            };
            main.Add(message_box);

            // The percent rect centers the single button: 25% in from the left, half the panel
            // wide, 55–95% of its height.
            var okay = new Button
            {
                PercentilePosition = new Rect(25, 55, 50, 40),
                Text = okayText
            };
            main.Add(okay);
            // Pops before raising the event, so OkayClicked handlers run with the dialog already
            // removed.
            okay.Clicked += delegate {
                App.Controller.PopState(this);
                InvokeOkayClicked();
            };
        }

        /// <summary>
        /// Returns the push task directly instead of awaiting it, since there is no response to
        /// read afterwards.
        /// </summary>
        public static Task Show(string message, string okayText = "Okay")
        {
            var state = new MessageDialog(message, okayText);
            return App.Controller.PushState(state);
        }

        private void InvokeOkayClicked ()
        {
            OkayClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
