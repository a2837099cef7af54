using System;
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
    /// A dialog meant to display information, tips, or articles.
    /// </summary>
    public class ZeroButtonDialog : DialogBase
    {
        /// <summary>
        /// Dialog appearance and behavior to use when creating new instances
        /// </summary>
        private static ZeroButtonDialog p_default;

        /// <summary>
        /// Dialog appearance and behavior to use when creating new instances
        /// </summary>
        public static ZeroButtonDialog Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new ZeroButtonDialog(null, "");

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
                    p_default.OuterBox.AutoSize.MinHeight      = 100;
                    p_default.OuterBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                    p_default.OuterBox.Children.BorderPadding = new Borders(10);
                    p_default.OuterBox.DockedChildren.BorderPadding = new Borders(10, 10, 10, 10);

                    // Static render mode.
                    p_default.OuterBox.RenderSettings.PerformanceMode = RenderPerformanceMode.Static;

                    // Label
                    p_default.MessageLabel.CopySettingsFrom(Label.Default);
                    p_default.MessageLabel.AnchorRect              = AnchorPresets.Fill;
                    p_default.MessageLabel.AutoSize.AutoHeightMode = AutoSizeMode.CalculateOnly;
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
        /// Initializes a new instance of the <see cref="ZeroButtonDialog" /> class.
        /// </summary>
        /// <param name="copySettingsFrom">Another dialog to copy settings from - if null, only settings from 
        ///  the parameters passed to this constructor will be used.</param>
        /// <param name="message">The message that will be displayed to the user</param>
        /// <exception cref="ArgumentNullException">If the message is null</exception>
        public ZeroButtonDialog(ZeroButtonDialog copySettingsFrom, string message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // Primary dialog box - contains message widget
            OuterBox   = new LayoutBox(null);
            RootWidget = OuterBox;

            // Label to show the message
            MessageLabel = new Label(null);
            OuterBox.AddChild(MessageLabel);

            // Settings
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
            MessageLabel.Text = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZeroButtonDialog" /> class.
        /// </summary>
        /// <param name="message">The message that will be displayed to the user</param>
        /// <exception cref="ArgumentNullException">If the message is null</exception>
        public ZeroButtonDialog(string message) : this(Default, message)
        {
            // Nothing to do
        }

        /// <summary>
        /// Copies another ZeroButtonDialog's settings into this one
        /// </summary>
        /// <param name="other">The ZeroButtonDialog to copy from</param>
        /// <exception cref="ArgumentNullException">If other is null</exception>
        public void CopySettingsFrom(ZeroButtonDialog other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            base          .CopySettingsFrom(other);
            OuterBox      .CopySettingsFrom(other.OuterBox);
            MessageLabel  .CopySettingsFrom(other.MessageLabel);
        }
    }
}
