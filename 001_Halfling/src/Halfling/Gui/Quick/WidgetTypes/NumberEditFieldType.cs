namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Graphics;
    using Halfling.Gui.Components;
    using Halfling.Graphics.Text;
    using Halfling.Graphics.Text.UndoRedo;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.NumberEditField(NumberEditFieldType)"/>.
    /// </summary>
    public partial class NumberEditFieldType
    {
        #region Constructor

        private NumberEditFieldType() { }

        static NumberEditFieldType()
        {
            Instance = new NumberEditFieldType();
        }

        #endregion
        #region DefaultNumberEditField

        /// <summary>
        /// Gets or sets the <see cref="TextEditField"/> that <see cref="Create"/> originally clones.
        /// </summary>
        /// <remarks>
        /// The default <see cref="Width"/> of this <see cref="TextEditField"/> is equal to 100.<br />
        /// The default <see cref="Height"/> of this <see cref="TextEditField"/> is equal to 28.
        /// </remarks>
        public static TextEditField DefaultNumberEditField
        {
            get
            {
                if (p_defaultNumberEditField == null)
                {
                    p_defaultNumberEditField = new TextEditField(TextEditField.DefaultSingleLine);
                    p_defaultNumberEditField.Width = 100;
                    p_defaultNumberEditField.Height = 28;
                }
                return p_defaultNumberEditField;
            }
            set { p_defaultNumberEditField = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="TextEditField"/>.
        /// </summary>
        public TextEditField Create()
        {
            return new TextEditField(NumberEditFieldType.DefaultNumberEditField);
        }

        #endregion
    }
}
