/*
 * Shows a popup while a network connection request is pending and reacts to how it ends. Show
 * builds the dialog and pushes it onto the app controller's state stack. While the dialog is on
 * the stack, Update pumps the messenger's sends and receives. Pushed attaches handlers for
 * timeout, denial and acceptance, and Popped detaches them, so those events reach the dialog only
 * while it is pushed. Acceptance pops the dialog. A timeout or denial instead rewrites the status
 * label and relabels the button, which still cancels pending requests and pops the dialog.
 */
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Network;
using ZennoVik.Networking;
using System;
using System.Threading.Tasks;

namespace ZennoVik.Menus
{
    class ConnectingDialog : PopupDialog
    {
        readonly NetworkMessenger _messenger;

        readonly Label _statusLbl;
        readonly Button _cancelBtn;

        public ConnectingDialog(NetworkMessenger messenger)
        {
            if (messenger == null)
            {
                throw new ArgumentNullException("messenger");
            }

            _messenger = messenger;

            // The top-level box covers the screen but draws nothing and lets input pass through;
            // it only holds the centred dialog box.
            var topLvl = new Box
            {
                PositionMode = PositionMode.AbsoluteMin,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.FreePosition,
                InputTransparent = true,
            };
            Root = topLvl;

            var dialogBox = new Box
            {
                PositionMode = PositionMode.AbsoluteCenter,
                Size = new IntVector2D(300, 150),
                UseStencil = true
            };
            topLvl.Add(dialogBox);

            // Label and button positions are given as percentages of the dialog box.
            _statusLbl = new Label
            {
                PercentilePosition = new Rect(0, 0, 100, 50),
                Text = "Connecting to host..."
            };
            dialogBox.Add(_statusLbl);

            _cancelBtn = new Button
            {
                PercentilePosition = new Rect(25, 55, 50, 40),
                Text = "Cancel"
            };
            dialogBox.Add(_cancelBtn);
            // This one handler acts as Cancel and, after a timeout or denial, as Okay; either way
            // it drops every pending request and pops this dialog.
            _cancelBtn.Clicked += (s, evt) =>
            {
                _messenger.CancelAllConnectionRequests();
                App.Controller.PopState(this);
            };
        }

        public static Task Show(NetworkMessenger messenger)
        {
            ConnectingDialog dlg = new ConnectingDialog(messenger);
            return App.Controller.PushState(dlg);
        }

        protected override void Update(StateMethodInvoker updateParent)
        {
            // Pumps messenger traffic on each update of this state, before the base update runs.
            _messenger.SendReceiveMessages();
            base.Update(updateParent);
        }

        protected override void Pushed()
        {
            base.Pushed();
            _messenger.ConnectionRequestTimedOut += OnConnectionTimedOut;
            _messenger.ConnectionDenied += OnConnectionDenied;
            _messenger.ConnectionAccepted += OnConnectionAccepted;
        }

        protected override void Popped()
        {
            base.Popped();
            _messenger.ConnectionRequestTimedOut -= OnConnectionTimedOut;
            _messenger.ConnectionDenied -= OnConnectionDenied;
            _messenger.ConnectionAccepted -= OnConnectionAccepted;
        }

        void OnConnectionTimedOut(object sender, EndPointEventArgs e)
        {
            _statusLbl.Text = "Connection timed out.";
            _cancelBtn.Text = "Okay";
        }

        void OnConnectionDenied(object sender, ConnectionDeniedEventArgs e)
        {
            string reasonText;
            // The first byte of the denial message's data holds the cause; any value other than
            // the four listed causes gets the default text.
            var causeVal = (JoinDenyCause)e.Message.Data.GetReader(true).ReadByte();
            switch (causeVal)
            {
                case JoinDenyCause.GameFull:
                    reasonText = "Game is full.";
                    break;
                case JoinDenyCause.InvalidGameType:
                    reasonText = "Game type incompatible. Are you trying to join the right type of game?";
                    break;
                case JoinDenyCause.InvalidGameVersion:
                    reasonText = "Game versions incompatible.";
                    break;
                case JoinDenyCause.InvalidRulesHash:
                    reasonText = "Game rules incompatible.";
                    break;
                default:
                    reasonText = "Reason unknown.";
                    break;
            }

            _statusLbl.Text = "Connection denied.\n" + reasonText;
            _cancelBtn.Text = "Okay";
        }

        void OnConnectionAccepted(object sender, ConnectionAcceptedEventArgs e)
        {
            // Acceptance leaves nothing to report, so the dialog removes itself, and Popped then
            // detaches the handlers.
            App.Controller.PopState(this);
        }
    }
}
