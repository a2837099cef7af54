using System;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Serialization;
using JetBrains.Annotations;

namespace Halfling.Gui
{
    /// <inheritdoc cref="SimpleBox{T}" />
    [ReflectiveSerialization(Explicit = true)]
    public partial class SimpleBox : SimpleBox<Widget>
    {
        /// <summary>
        ///   The default instance used to populate new instances of <see cref="SimpleBox" />.
        /// </summary>
        public new static SimpleBox Default
        {
            get
            {
                if (p_default is null)
                {
                    p_default = new SimpleBox(null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                }
                return p_default;
            }
            set => p_default = value;
        }

        /// <inheritdoc cref="SimpleBox{T}(SimpleBox{T})"/>
        public SimpleBox([CanBeNull] SimpleBox copySettingsFrom)
            : base(copySettingsFrom) { }

        /// <inheritdoc cref="SimpleBox()"/>
        public SimpleBox()
            : base(Default) { }
    }

    /// <summary>
    ///   This widget simply displays a background.
    /// </summary>
    /// <remarks>
    ///   This widget also supports adding child widgets.
    /// </remarks>
    [ReflectiveSerialization(Explicit = true)]
    public partial class SimpleBox<TChild> : StaticWidget
        where TChild : class, IChildWidget
    {
        /// <inheritdoc cref="SimpleBox(SimpleBox)"/>
        public SimpleBox([CanBeNull] SimpleBox<TChild> copySettingsFrom)
            : base(null)
        {
            // Components
            Children = new WidgetChildren<TChild>(NineSlice);
            Components.Add(Children);

            // Properties
            AutoSize.DesiredSizeProvider   = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add, NineSlice, Children);

            // Copy settings
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <inheritdoc cref="SimpleBox()"/>
        public SimpleBox([CanBeNull] SimpleBox copySettingsFrom)
            : this((SimpleBox<TChild>)null)
        {
            // Copy settings
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <inheritdoc cref="StaticWidget()"/>
        public SimpleBox()
            : this(SimpleBox.Default) { }
        
        /// <summary>
        ///   Copies settings from <paramref name="other"/> into this instance.
        /// </summary>
        /// <param name="other">The instance to copy settings from.</param>
        public void CopySettingsFrom<T>([NotNull] SimpleBox<T> other)
            where T : class, IChildWidget
        {
            if (other is null)
                throw new ArgumentNullException(nameof(other));

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                Children.CopySettingsFrom(other.Children);
            });
        }

        /// <summary>
        ///   Adds a child to <see cref="Children"/>.
        /// </summary>
        /// <param name="child">The child to add to <see cref="Children"/>.</param>
        public void AddChild(TChild child) => Children.Add(child);
    }
}
