/*
 * Supplies Buttons for quick GUI declarations. The private constructor leaves the static Instance
 * as the only ButtonType object. A prototype Button is built lazily in a static field, and Create
 * builds each new Button from it. QuickWidgetManager calls Create only when no earlier Button with
 * equal type and modifiers can be reused. Its compatibility check compares the type object by
 * reference, so passing this same Instance every frame is what lets a declared Button be matched
 * again in the next frame.
 */
using Halfling.Application;
using Halfling.Gui;
using Halfling.Gui.Animations;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Drawing;
using Halfling.Gui.Drawing;
using Halfling.Gui.Quick.EventBindings;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;
using Halfling.Utilities;
using Halfling.AssetManagement;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Geometry;

namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The widget type of a quickly created Button.
    /// </summary>
    public class ButtonType : IQuickWidgetType<Button>
    {
        // ========================================
        // Variables
        // ========================================
        private static Button p_defaultButton;

        // ========================================
        // Constructors
        // ========================================

        private ButtonType() { }

        // ========================================
        // Properties
        // ========================================

        public static Button DefaultButton
        {
            get
            {
                // The field is null on first read, and again after the setter is given null;
                // either way the next read builds a fresh prototype.
                if (p_defaultButton == null)
                {
                    p_defaultButton = new Button(Button.Default);
                    // The size of 100 by 28 is applied once, to the prototype, before any Button
                    // is created from it.
                    p_defaultButton.Width = 100f;
                    p_defaultButton.Height = 28f;
                }
                return p_defaultButton;
            }
            set { p_defaultButton = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly ButtonType Instance = new ButtonType();

        // ========================================
        // Methods
        // ========================================

        public Button Create()
        {
            return new Button(DefaultButton);
        }
    }
}
