/*
 * Shows a message in a 300 by 50 box centered on the screen and raises Updating on each Update
 * call, after the base update has run, so a caller can track progress and change Message while the
 * dialog is shown. The absolutely positioned root draws nothing and is input-transparent, so only
 * the inner box is visible.
 */
using System;
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Graphics.Text;

namespace ZennoVik.Menus
{
    /// <summary>
    /// A popup menu used to display the status of something.
    /// </summary>
    internal class StatusDialog : PopupDialog
    {
        public event Action Updating;
        private readonly Label _messageLbl;

        public string Message
        {
            set
            {
                _messageLbl.Text = value;
            }
            get
            {
                return _messageLbl.Text;
            }
        }

        public StatusDialog(string message)
        {
            // Only the constructor rejects null; the Message setter passes any value straight to
            // the label.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            var root = new Box
            {
                PositionMode = PositionMode.Absolute,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.HBox,
                InputTransparent = true
            };
            Root = root;

            var rectBox = new Box
            {
                PositionMode = PositionMode.Center,
                Size = new IntVector2D(300, 50),
                UseStencil = true,
            };
            root.Add(rectBox);


            _messageLbl = new Label
            {
                PercentilePosition = new Halfling.Geometry.Rect(0.0f, 0.0f, 100.0f, 100.0f),
                Text = message,
            };
            // The percentile rectangle from 0 to 100 in both directions makes the label cover the
            // whole box.
            rectBox.Add(_messageLbl);
        }

        protected override void Update(StateMethodInvoker updateParent)
        {
            base.Update(updateParent);
            // Subscribers run after the base class has updated this state, once per Update call.
            InvokeUpdating();
        }

        private void InvokeUpdating()
        {
            if (Updating != null)
            {
                Updating();
            }
        }
    }
}
