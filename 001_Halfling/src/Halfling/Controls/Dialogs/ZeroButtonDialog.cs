/*
 * Builds a centred message box with no buttons, styled from a lazily built `Default` template. The
 * constructor creates the outer box and label, copies the template's settings, then sets the
 * message. No code in this class pops the dialog, so closing it is left to whoever shows it.
 */
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Serialization;
using System;

namespace Halfling.Gui.Dialogs
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class ZeroButtonDialog : DialogBase
    {
        #region Public Static Properties

        /// <summary>
        /// Template copied by the message-only constructor and built on first read. Because the
        /// dialog has no button row, the minimum height is 100 instead of the 150 that the button
        /// dialogs use.
        /// </summary>
        public static ZeroButtonDialog Default
        {
            get
            {
                if (p_default == null)
                {
                    // A null template keeps construction from reading `Default` while it is still
                    // being built.
                    p_default = new ZeroButtonDialog(null, "");

                    p_default.OuterBox.CopySettingsFrom(LayoutBox.Default);
                    p_default.OuterBox.AnchorRect = AnchorPresets.Center;
                    p_default.OuterBox.X = -200;
                    p_default.OuterBox.Width = 400;

                    p_default.OuterBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                    p_default.OuterBox.AutoSize.Anchor = new Vector2D(.5f, .5f);
                    p_default.OuterBox.AutoSize.MinHeight = 100;

                    p_default.OuterBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                    p_default.OuterBox.Children.BorderPadding = new Borders(10);
                    p_default.OuterBox.DockedChildren.BorderPadding = new Borders(10, 10, 10, 10);
                    p_default.OuterBox.RenderSettings.PerformanceMode = Graphics.RenderTrees.RenderPerformanceMode.Static;


                    p_default.MessageLabel.CopySettingsFrom(Label.Default);
                    p_default.MessageLabel.AnchorRect = AnchorPresets.Fill;
                    p_default.MessageLabel.AutoSize.AutoHeightMode = AutoSizeMode.CalculateOnly;
                }
                return p_default;
            }
            set => p_default = value;
        }

        #endregion Public Static Properties

        #region Public Constructors

        public ZeroButtonDialog(ZeroButtonDialog copySettingsFrom, string message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            OuterBox = new LayoutBox();
            AddChild(OuterBox);

            MessageLabel = new Label();
            OuterBox.AddChild(MessageLabel);


            // This must follow creation of the children, which `CopySettingsFrom` writes into. The
            // message is set afterwards so the copy cannot replace it.
            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);

            MessageLabel.Text = message;
        }

        public ZeroButtonDialog(string message) : this(Default, message) { }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Copies the base settings, then the outer box and label settings, from `other`; a null
        /// `other` throws.
        /// </summary>
        public void CopySettingsFrom(ZeroButtonDialog other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            base.CopySettingsFrom(other);

            OuterBox.CopySettingsFrom(other.OuterBox);
            MessageLabel.CopySettingsFrom(other.MessageLabel);
        }

        public override string ToString()
        {
            return base.ToString() + " \"" + MessageLabel.Text + "\"";
        }

        #endregion Public Methods
    }
}
