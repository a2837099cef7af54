/*
 * Modal popup that asks for a host to join. It has a text input that starts as "localhost", plus
 * Join and Cancel buttons. Show pushes the dialog as a controller state and awaits it. Each button
 * records its Response, pops the state and then raises its event. When the await finishes, Show
 * returns the typed text for Join and null otherwise.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Application;
using Halfling.Input;


namespace ZennoVik.Menus
{
    internal class JoinDialog : PopupDialog
    {
        public enum DialogResponse
        {
            /// <summary>
            /// Default value, left in place when the state is popped without either button.
            /// </summary>
            None,
            Join,
            Canceled
        }

        private readonly InputButton _target;

        public string Target { get { return _target.Text; } }
        public DialogResponse Response { get; private set; } 

        public JoinDialog()
        {
            {
                // Full-area root that draws nothing and lets input pass through to what lies
                // beneath.
                Box root = new Box()
                {
                    PositionMode = PositionMode.Relative,
                    DrawFlags = DrawFlags.None,
                    LayoutMode = LayoutMode.Manual,
                    InputTransparent = true
                };
                this.Root = root;

                // Fixed 300x150 box in the centre; the children below are placed by percentile
                // rects inside it.
                Box container = new Box()
                {
                    PositionMode = PositionMode.CenterMiddle,
                    Size = new IntVector2D(300, 150),
                    UseStencil = true,
                };
                root.Add(container);

                Label textLabel = new Label()
                {
                    PercentilePosition = new Rect(0, 0, 100, 25),
                    Text = "IP address or hostname:"
                };
                container.Add(textLabel);

                Button joinBtn = new Button()
                {
                    PercentilePosition = new Rect(10, 65, 35, 25),
                    Text = "Join"
                };
                container.Add(joinBtn);
                // Response is set before the pop, so Show sees Join once its await completes; the
                // event is raised after the dialog has left the state stack.
                joinBtn.Clicked += (a, b) =>
                    {
                        this.Response = DialogResponse.Join;
                        App.Controller.PopState(this);
                        this.InvokeJoinClicked();
                    };

                Button cancelBtn = new Button()
                {
                    PercentilePosition = new Rect(55, 65, 35, 25),
                    Text = "Cancel"
                };
                container.Add(cancelBtn);
                // Same order as Join: record Canceled, pop, then notify.
                cancelBtn.Clicked += (a, b) =>
                    {
                        this.Response = DialogResponse.Canceled;
                        App.Controller.PopState(this);
                        this.InvokeCancelClicked();
                    };

                _target = new InputButton()
                {
                    PercentilePosition = new Rect(20, 25, 60, 25),
                    Text = "localhost"
                };
                container.Add(_target);
                // Join is usable only while the input holds text; an empty string disables it.
                _target.TextChanged += (a, b) =>
                    {
                        joinBtn.Enabled = _target.Text.Length > 0;
                    };
            }
        }

        /// <summary>
        /// Returns null for Cancel and for any close that leaves Response at None.
        /// </summary>
        public static async Task<string> Show()
        {
            JoinDialog dialog = new JoinDialog();
            await App.Controller.PushState(dialog);

            if (dialog.Response == DialogResponse.Join)
                return dialog.Target;
            else
                return null;
        }

        public event EventHandler<EventArgs> JoinClicked;
        private void InvokeJoinClicked()
        {
            // Raises JoinClicked only when it has subscribers.
            if (this.JoinClicked != null)
                this.JoinClicked(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> CancelClicked;
        private void InvokeCancelClicked()
        {
            // Raises CancelClicked only when it has subscribers.
            if (this.CancelClicked != null)
                this.CancelClicked(this, EventArgs.Empty);
        }
    }
}
