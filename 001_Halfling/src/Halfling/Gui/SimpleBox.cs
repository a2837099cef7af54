using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Children;
using System;
namespace Halfling.Gui
{
    /// <summary>
    /// Basic widget with 9-slice background and a dynamically managed container for its children.
    /// </summary>
    public class SimpleBox : SimpleBox<Widget>
    {
        #region Static methods and properties
        /// <summary>
        /// Default value for a newly created instance of this class. This value must not be modified, only copied.       
        /// </summary>
        public new static SimpleBox<Widget> Default
        {
            get
            {
                return SimpleBox<Widget>.Default;
            }
            set 
            {
                SimpleBox<Widget>.Default = value;
            }
        }
        #endregion
        
        #region Constructors and destructor

        /// <summary>
        /// Create a new instance
        /// </summary>
        public SimpleBox(SimpleBox<Widget> copySettingsFrom) :
            base(copySettingsFrom)
        {
        }

        /// <summary>
        /// Create a new instance, copying its settings from default.
        /// </summary>
        public SimpleBox() :
            base(Default)
        {
        }
        #endregion
    }

    /// <summary>
    /// Basic widget with a 9-slice background and a container for children. 
    /// </summary>
    public partial class SimpleBox<TChild> : StaticWidget where TChild : class, IChildWidget
    {
        #region Static methods and properties

        private static SimpleBox<TChild> p_default = null;
        
        /// <summary>
        /// Default value for a newly created instance of this class. This value must not be modified, only copied.       
        /// </summary>
        public static SimpleBox<TChild> Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new SimpleBox<TChild>(null);

                    p_default.CopySettingsFrom(StaticWidget.Default);
                }
                return p_default;
            }
            set 
            {
                p_default = value;
            }
        }
        #endregion
        
        #region Constructors and destructor

        /// <summary>
        /// Create a new instance
        /// </summary>
        public SimpleBox(SimpleBox<TChild> copySettingsFrom) :
            base(null)
        {
            Children = new Components.Children.WidgetChildren<TChild>(this.NineSlice);
            Components.Add(Children);

            AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
                DesiredSizeMultiOperation.Add, 
                new IDesiredSizeProvider[] { NineSlice, Children }
            );

            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// Create a new instance, copying its settings from default.
        /// </summary>
        public SimpleBox() :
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
        public void CopySettingsFrom(SimpleBox<TChild> other)
        {
            if (other == null) throw new ArgumentNullException("other");

            DoCopySettingsFrom(
                (w) => { base.CopySettingsFrom(w); },
                other,
                () => 
                {
                    Children.CopySettingsFrom(other.Children);
                }
            );
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Add a child to this widget
        /// </summary>
        /// <param name="child">Child widget</param>
        public void AddChild(TChild child)
        {
            Children.Add(child);
        }
        #endregion
    }
}
