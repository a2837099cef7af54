using System;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Sizing;
using Halfling.Timing;
using Halfling.Windows;
using Halfling.Graphics;
using Halfling.Math;
using Transform = Halfling.Math.Transform;
using Halfling.Events;

namespace Halfling.Gui
{
    public partial class GuiRoot : GuiRoot<SimpleBox>
    {
        /// <summary>
        /// Event fired when <see cref="GlobalUIScale"/> is changed
        /// </summary>
        public static event EventHandler<ValueChangedEventArgs<float>> GlobalUIScaleChanged;

        /// <summary>
        /// Gets or Sets the global UI Scale which applies a transform to all GuiRoot instances, but not TopMostGui.
        /// </summary>
        public static float GlobalUIScale
        {
            get
            {
                return p_globalUiScale;
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException(nameof(value));
                if (!value.Equals(p_globalUiScale))
                {
                    var old = p_globalUiScale;
                    p_globalUiScale = value;
                    GlobalUIScaleChanged?.Invoke(null, new ValueChangedEventArgs<float>(old, value));
                }
            }
        }

        public GuiRoot(IRectProvider customBoundsProvider = null, bool initSimpleBox = true) : base(customBoundsProvider)
        {
            if (initSimpleBox)
            {
                RootWidget = new SimpleBox(null);
                RootWidget.AnchorRect = AnchorPresets.Fill;
                RootWidget.NineSlice.SelfActive = false;
                RootWidget.NineSlice.Flags = NineSliceFlags.None;
                RootWidget.NineSlice.Borders = new Borders(0);
                RootWidget.InputBlockMode = InputBlockMode.Auto;
            }
        }

        /// <summary>
        /// Adds a <see cref="Widget"/> to the <see cref="GuiRoot{TRootWidget}.RootWidget"/>
        /// </summary>
        public void AddChild(Widget child)
        {
            RootWidget.AddChild(child);
        }

        /// <summary>
        /// Static Constructor
        /// </summary>
        static GuiRoot()
        {
            p_globalUiScale = 1f;
        }
    }
}
