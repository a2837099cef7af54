/*
 * A scroll box that hosts a widget manager component and its own tooltip label, with a lazily
 * built shared default whose settings seed new instances. The constructor attaches both parts,
 * optionally copies settings, and hooks the activation events. While the box is active, the
 * tooltip label is registered as a drop target on the root, and deactivation removes it again.
 */
using System;

using Halfling.Geometry;
using Halfling.Gui.Quick.Components;

namespace Halfling.Gui.Quick
{
    public class QuickScrollBox : ScrollBox
    {
        #region Fields

        /// <summary>
        /// Backing store for Default; while it is null, the next read builds a fresh default.
        /// </summary>
        private static QuickScrollBox p_default;

        #endregion

        #region Properties

        public static QuickScrollBox Default
        {
            get
            {
                if (p_default == null)
                {
                    // Null for copySettingsFrom is required here: the one-argument constructor
                    // reads Default, and p_default stays null until this constructor returns, so
                    // that path would recurse without end.
                    p_default = new QuickScrollBox(callback: null, copySettingsFrom: null);

                    p_default.CopySettingsFrom(ScrollBox.Default);

                    p_default.Children.WidgetPadding = new Vector2D(2, 2);
                    p_default.Children.BorderPadding = new Borders(2);

                    p_default.ToolTipLabel.CopySettingsFrom(ToolTipLabel.Default);
                }

                return p_default;
            }
            set { p_default = value; }
        }

        #endregion

        #region QuickWidgetManager Property

        public QuickWidgetManager QuickWidgetManager { get; }

        #endregion

        #region ToolTipLabel Property

        public ToolTipLabel ToolTipLabel { get; }

        #endregion

        #region Constructors

        public QuickScrollBox(QuickGuiCallback callback, QuickScrollBox copySettingsFrom)
            : base(null)
        {
            QuickWidgetManager = new QuickWidgetManager(callback, this);
            Components.Add(QuickWidgetManager);

            ToolTipLabel = new ToolTipLabel(null);
            ToolTipDisplay = ToolTipLabel;

            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }

            Activated += OnActivated;
            Deactivated += OnDeactivated;
        }

        /// <summary>
        /// Each box built this way copies from Default when it is constructed, so later changes to
        /// Default affect only boxes created afterwards.
        /// </summary>
        public QuickScrollBox(QuickGuiCallback callback)
            : this(callback, Default)
        {
        }

        #endregion

        #region Methods

        public void CopySettingsFrom(QuickScrollBox other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                QuickWidgetManager.CopySettingsFrom(other.QuickWidgetManager);
                ToolTipLabel.CopySettingsFrom(other.ToolTipLabel);
            });
        }

        private void OnActivated(object sender, EventArgs e)
        {
            Root.AddDropTarget(ToolTipLabel);
        }

        private void OnDeactivated(object sender, EventArgs e)
        {
            Root.RemoveDropTarget(ToolTipLabel);
        }

        #endregion
    }
}
