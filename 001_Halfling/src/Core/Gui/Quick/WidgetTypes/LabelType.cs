/*
 * Supplies Labels for quick GUI declarations. Create builds each one from a static prototype that
 * the getter makes from Label.Default on first read. The single Instance is the type object the
 * manager uses, by reference, to match a declared Label with the previous frame's one.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The widget type of a quickly created Label.
    /// </summary>
    public class LabelType : IQuickWidgetType<Label>
    {
        // ========================================
        // Variables
        // ========================================
        private static Label p_defaultLabel;

        // ========================================
        // Constructors
        // ========================================

        private LabelType() { }

        // ========================================
        // Properties
        // ========================================

        public static Label DefaultLabel
        {
            get
            {
                if (p_defaultLabel == null)
                {
                    p_defaultLabel = new Label(Label.Default);
                    p_defaultLabel.Width = 100f;
                    p_defaultLabel.Height = 28f;
                    // Automatic wrapping is switched off on the prototype's text renderer, so
                    // labels built from it start with AutoWrap false.
                    p_defaultLabel.TextRenderer.AutoWrap = false;
                }
                return p_defaultLabel;
            }
            // An assigned prototype is used as given, so it keeps whatever AutoWrap and size it
            // already has.
            set { p_defaultLabel = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly LabelType Instance = new LabelType();

        // ========================================
        // Methods
        // ========================================

        public Label Create()
        {
            return new Label(DefaultLabel);
        }
    }
}
