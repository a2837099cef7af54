/*
 * Shows an exception's full text in a modal popup drawn over a translucent overlay. Show builds
 * the dialog and pushes it as a controller state. Clicking Okay pops that state and then raises
 * OkayClicked.
 */
using System;
using System.Threading.Tasks;
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;

namespace ZennoVik.Menus
{
    internal class ExceptionDialog : PopupDialog
    {
        #region Events

        /// <summary>
        /// Occurs when the okay button is clicked.
        /// </summary>
        public event EventHandler<EventArgs> OkayClicked;

        #endregion

        #region Constructors

        public ExceptionDialog(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException(nameof(ex));

            // Create GUI.
            var back = new Box
            {
                // Fill whole screen.
                PositionMode = PositionMode.Fill,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Free,
                // Don't accept input (would break clicking okay).
                InputTransparent = true
            };

            Root = back;

            var dialog = new Box
            {
                PositionMode = PositionMode.OffsetFromHorizontalCenterAndVerticalCenter,
                Size = new IntVector2D(600, 500),
                UseStencil = true
            };

            // Children of the dialog use PercentilePosition rectangles: the caption fills the top
            // 10, the scroll box spans 10 to 80 down and 10 to 90 across, and Okay sits at 85 to
            // 95, centered because 35 + 30 + 35 = 100.
            back.Add(dialog);

            var okay = new Button
            {
                PercentilePosition = new Rect(35, 85, 30, 10),
                Text = "Okay"
            };

            dialog.Add(new Label
            {
                PercentilePosition = new Rect(0, 0, 100, 10),
                Text = "An unexpected error has occured."
            });

            {
                var ctrlBox = new Box
                {
                    PercentilePosition = new Rect(10, 10, 80, 70),
                    AutoScrollbars = true
                };
                dialog.Add(ctrlBox);

                // Auto-sizing with wrapping turned off lets long stack-trace lines widen the
                // label, so the AutoScrollbars box scrolls it instead of breaking lines.
                var label = new Label
                {
                    AutoWidth = true,
                    AutoHeight = true,
                    Text = ex.ToString()
                };
                label.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
                label.TextRenderer.AutoWrap = false;
                ctrlBox.Add(label);
            }

            dialog.Add(okay);

            okay.Clicked += delegate
            {
                // The state is popped before the event fires, so OkayClicked handlers run after
                // this dialog has left the controller's stack.
                App.Controller.PopState(this);
                InvokeOkayClicked();
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows an exception.
        /// </summary>
        public static Task Show(Exception ex)
        {
            var dialog = new ExceptionDialog(ex);
            // A null exception throws in the constructor, before anything is pushed.
            return App.Controller.PushState(dialog);
        }

        private void InvokeOkayClicked()
        {
            // With no subscribers this does nothing.
            OkayClicked?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
