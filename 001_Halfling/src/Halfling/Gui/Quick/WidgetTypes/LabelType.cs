namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Gui.Components;
    using Halfling.Graphics.Text;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.Label(LabelType)"/> and <see cref="QuickGui.Label(LabelType, Graphics.Text.DocumentBase)"/>.
    /// </summary>
    public partial class LabelType
    {
        #region Constructor

        private LabelType() { }

        static LabelType()
        {
            Instance = new LabelType();
        }

        #endregion
        #region DefaultLabel

        /// <summary>
        /// Gets or sets the <see cref="Label"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static Label DefaultLabel
        {
            get
            {
                if (p_defaultLabel == null)
                {
                    p_defaultLabel = new Label(Label.Default);
                    p_defaultLabel.Width = 100;
                    p_defaultLabel.Height = 28;
                    p_defaultLabel.TextRenderer.OversizeMode = OversizeMode.None;
                }
                return p_defaultLabel;
            }
            set { p_defaultLabel = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="Label"/>.
        /// </summary>
        public Label Create()
        {
            return new Label(LabelType.DefaultLabel);
        }

        #endregion
    }
}
