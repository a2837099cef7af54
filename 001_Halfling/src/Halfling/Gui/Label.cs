using System;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Text;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Events;

namespace Halfling.Gui
{
    public partial class Label : StaticWidget
    {
        #region Static methods and properties

        private static Label p_default = null;
        
        /// <summary>
        /// Default value for a newly created instance of this class. This value must not be modified, only copied.       
        /// </summary>
        public static Label Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new Label(null);
                    p_default.CopySettingsFrom(StaticWidget.Default);

                    p_default.NineSlice.ComponentActive = false;
                    p_default.BlocksInput = false;
                    p_default.TextRenderer.Font = DynamicFont.Default;
                    p_default.TextRenderer.Color = Graphics.Color.White;
                    p_default.TextRenderer.BackgroundColor = Graphics.Color.Zero;
                    p_default.TextRenderer.FontSize = 16;
                    p_default.TextRenderer.FontStyle = System.Drawing.FontStyle.Regular;
                    p_default.TextRenderer.HAlignment = HAlignment.Center;
                    p_default.TextRenderer.VAlignment = VAlignment.Center;
                    p_default.TextRenderer.AutoWrap = true;
                    p_default.TextRenderer.XmlFormatting = false;
                }
                return p_default;
            }
            set 
            {
                p_default = value;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Text of this label was changed
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<string>> TextChanged
        {
            add
            {
                TextRenderer.TextChanged += value;
            }
            remove
            {
                TextRenderer.TextChanged -= value;
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// <see cref="WidgetTextRenderer.Text"/> gettter/setter alias
        /// </summary>
        public string Text 
        { 
            get 
            {
                return TextRenderer.Text;
            } 
            set
            {
                TextRenderer.Text = value;
            }
        }

        /// <summary>
        /// Text provider giving this label's text. It must have a unique resource name,
        /// which will be used to identify the value in localization system.
        /// </summary>
        public ITextProvider TextProvider
        {
            get
            {
                return TextRenderer.TextProvider; 
            }
            set 
            {
                TextRenderer.TextProvider = value;
            }
        }
        #endregion

        #region Constructors and destructor

        /// <summary>
        /// Create a new instance
        /// </summary>
        public Label(Label copySettingsFrom) :
            base(null)
        {
            TextRenderer = new WidgetTextRenderer(this);
            Components.Add(TextRenderer);

            AutoSize.DesiredSizeProvider = TextRenderer;

            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// Create a new instance, copying its settings from default.
        /// </summary>
        public Label() :
            this(Default)
        {
        }

        #endregion

        #region Component copy handling

        /// <summary>
        /// Copy all settings from another instance
        /// </summary>
        /// <param name="other">Instance to copy settings from</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="other"/> is null</exception>
        public void CopySettingsFrom(Label other)
        {
            if (other == null) throw new ArgumentNullException("other");

            DoCopySettingsFrom(
                (w) => { base.CopySettingsFrom(w); },
                other,
                () => 
                {
                    TextRenderer.CopySettingsFrom(other.TextRenderer);
                }
            );
        }
        #endregion
    }
}
