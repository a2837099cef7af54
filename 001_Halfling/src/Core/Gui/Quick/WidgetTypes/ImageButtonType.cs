/*
 * Supplies ImageButtons for quick GUI declarations. Create builds each one from a lazily made
 * static prototype, and the private constructor leaves Instance as the single type object.
 * QuickWidgetManager calls Create only when no earlier ImageButton with the same type object and
 * equal modifiers can be reused. Its modifiers are applied after Create, so the prototype supplies
 * the starting state before those modifiers run.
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
    /// The type of a quickly created ImageButton.
    /// </summary>
    public class ImageButtonType : IQuickWidgetType<ImageButton>
    {
        // ========================================
        // Variables
        // ========================================
        private static ImageButton p_defaultImageButton;
        
        // ========================================
        // Constructors
        // ========================================

        private ImageButtonType() { }

        // ========================================
        // Properties
        // ========================================

        public static ImageButton DefaultImageButton
        {
            get
            {
                if (p_defaultImageButton == null)
                {
                    // The prototype is derived from ImageButton.Default the first time it is read,
                    // or after null has been assigned.
                    p_defaultImageButton = new ImageButton(ImageButton.Default);
                    p_defaultImageButton.Width = 100f;
                    // The prototype is 100 wide like the Button one, but 50 high instead of 28.
                    p_defaultImageButton.Height = 50f;
                }
                return p_defaultImageButton;
            }
            set { p_defaultImageButton = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly ImageButtonType Instance = new ImageButtonType();

        // ========================================
        // Methods
        // ========================================

        public ImageButton Create()
        {
            // Reads DefaultImageButton through the property, so the first Create also triggers the
            // prototype's construction.
            return new ImageButton(DefaultImageButton);
        }
    }
}
