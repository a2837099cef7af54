using System;
using Halfling.Serialization;
using System.Linq;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.ResourceAssignment;
using Halfling.Gui.Components.Resources;
using Halfling.Geometry;
using Halfling.Gui.Components.Sizing;
using Halfling.Gui.Components.Dock;
using Halfling.Gui.Components.Text;
using Halfling.Graphics.Text;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Input;
using Transform = Halfling.Math.Transform;

namespace Halfling.Gui
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class ToolTipLabel : Label
    {

        #region Statics

        /// <summary>
        /// A Label which is used to show a ToolTip
        /// </summary>
        public static ToolTipLabel Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new ToolTipLabel(null);
                    p_default.CopySettingsFrom(Label.Default);
                    p_default.NineSlice.Flags = NineSliceFlags.All;
                    p_default.InputBlockMode = InputBlockMode.Always;
                    p_default.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                    p_default.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                    p_default.AutoSize.MaxWidth = 200;
                    p_default.TextRenderer.HAlignment = HAlignment.Left;
                    p_default.TextRenderer.VAlignment = VAlignment.Top;
                    p_default.TextRenderer.Padding = new Borders(4);
                    p_default.ToolTipDisplayController.ClearTextWhenSourceCleared = false;
                    p_default.ToolTipDisplayController.ToggleWidgetActive = true;
                    p_default.ToolTipDisplayController.AutoPosition = true;
                    p_default.ToolTipDisplayController.AutoRaise = true;
                    p_default.ToolTipDisplayController.SourceCorner = Corner.TopRight;
                    p_default.ToolTipDisplayController.ToolTipCorner = Corner.TopLeft;
                    p_default.ToolTipDisplayController.PreferredHorizontalSpace = 200;
                    p_default.ToolTipDisplayController.PreferredVerticalSpace = float.MaxValue;
                    p_default.ToolTipDisplayController.Delay = 0.5f;
                    p_default.ToolTipDisplayController.PositionOffset = new Vector2D(5, 0);
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="ToolTipLabel"/>
        /// </summary>
        /// <param name="copySettingsFrom">If not null, the newly created <see cref="ToolTipLabel"/>'s settings will be a copy of these settings</param>
        public ToolTipLabel(ToolTipLabel copySettingsFrom) : base(null)
        {
            ToolTipDisplayController = new WidgetToolTipDisplayController(this);
            Components.Add(ToolTipDisplayController);

            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <inheritdoc cref="ToolTipLabel(ToolTipLabel)"/>
        public ToolTipLabel() : this(Default)
        {
        }

        #endregion

        /// <summary>
        /// Copies all settings from another <see cref="ToolTipLabel"/>
        /// </summary>
        public void CopySettingsFrom(ToolTipLabel other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {

                ToolTipDisplayController.CopySettingsFrom(other.ToolTipDisplayController);
            });
        }

        #region ToolTipDisplayController Forwarded Functions

        /// <summary>
        /// Sets the <see cref="IToolTipSource"/> which is being displayed and handles the input to show this widget.
        /// </summary>
        public void SetToolTipSource(IToolTipSource source)
        {
            ToolTipDisplayController.SetToolTipSource(source);
        }

        /// <summary>
        /// Clears the <see cref="IToolTipSource"/> which is being displayed.
        /// </summary>
        /// <param name="currentSource">Only clears the ToolTipSource if the ToolTipSource Equals the provided value</param>
        public void ClearToolTipSource(IToolTipSource currentSource)
        {
            ToolTipDisplayController.ClearToolTipSource(currentSource);
        }

        #endregion

    }
}
