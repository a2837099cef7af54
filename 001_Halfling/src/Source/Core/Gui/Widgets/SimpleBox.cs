/*
 * SimpleBox<TChild> is a container whose children collection is built around its nine-slice and
 * whose auto-size adds the nine-slice and children desired sizes. The non-generic SimpleBox fixes
 * children to Widget and owns the shared Default template that parameterless constructors of both
 * forms copy from. CopySettingsFrom accepts a box with any child type, running the base copy and
 * then the children copy.
 */
using Halfling.Gui.Components;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Children;
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// A simple container widget.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class SimpleBox : SimpleBox<Widget>
    {
        public static new SimpleBox Default
        {
            get
            {
                // Passing null avoids the parameterless constructor, which would read Default
                // while it is being built.
                if (p_default == null)
                {
                    p_default = new SimpleBox(null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        public SimpleBox(SimpleBox copySettingsFrom) : base(copySettingsFrom)
        {
        }

        /// <summary>
        /// Resolves to the base overload taking SimpleBox, which builds the components and then
        /// copies from Default.
        /// </summary>
        public SimpleBox() : base(Default)
        {
        }
    }

    /// <summary>
    /// A simple container widget.
    /// </summary>
    /// <typeparam name="TChild">The type of widget which can be added to the container.</typeparam>
    [ReflectiveSerialization(Explicit = true)]
    public partial class SimpleBox<TChild> : StaticWidget
        where TChild : class, IChildWidget
    {
        public SimpleBox(SimpleBox<TChild> copySettingsFrom)
            : base(null)
        {
            Children = new WidgetChildren<TChild>(NineSlice);
            Components.Add(Children);

            // Add combines the two providers, so the nine-slice's size is added to the children's
            // size.
            AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add, new IDesiredSizeProvider[]
            {
                NineSlice,
                Children
            });

            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// The cast selects the generic-typed overload, which builds the components without
        /// copying; the copy then runs here once.
        /// </summary>
        public SimpleBox(SimpleBox copySettingsFrom) : this((SimpleBox<TChild>)null)
        {
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Every child type uses the non-generic Default, so all boxes share one template.
        /// </summary>
        public SimpleBox() : this(SimpleBox.Default)
        {
        }

        /// <summary>
        /// Copies settings from another widget.
        /// </summary>
        public void CopySettingsFrom<T>(SimpleBox<T> other) where T : class, IChildWidget
        {
            if (other == null)
            {
                throw new System.ArgumentNullException("other");
            }
            else
            {
                // The callback adds the children collection's settings after the base copy.
                DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
                {
                    Children.CopySettingsFrom(other.Children);
                });
            }
        }
                
        public void AddChild(TChild child)
        {
            Children.Add(child);
        }
    }
}
