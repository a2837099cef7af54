using System;
using System.Linq;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Selection;
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// Represents a list box widget containing one
    /// or more selectable buttons.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class ListBox : ListBox<SelectableButton>
    {
        /// <summary>
        /// Provides a default list box created once and cached.
        /// </summary>
        public static new ListBox Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new ListBox(null);
                    p_default.CopySettingsFrom(ScrollBox.Default);
                    p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                    p_default.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
                    p_default.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
                    p_default.HorizontalScrollBar.SelfActive = false;
                    p_default.VerticalScrollBar.SelfActive = false;
                    p_default.SelectionManager.MaxSelectedMode = MaxSelectedMode.DeselectPrevious;
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        /// <summary>
        /// Constructs a copy of another list box.
        /// </summary>
        /// <param name="copySettingsFrom">The list box to copy settings from.</param>
        public ListBox(ListBox copySettingsFrom) : base(copySettingsFrom)
        {
        }

        /// <summary>
        /// Constructs a new list box.
        /// </summary>
        public ListBox() : base(Default)
        {
        }
    }

    /// <summary>
    /// Represents a list box widget containing one
    /// or more selectable buttons.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class ListBox<TChild> : ScrollBox<TChild>
        where TChild : Widget, ISelectableWidget
    {
        /// <summary>
        /// Gets or sets the currently selected widget.
        /// </summary>
        public TChild SelectedWidget
        {
            get
            {
                if (SelectionManager.SelectedCount == 0)
                {
                    return default(TChild);
                }
                else if (SelectionManager.SelectedCount == 1)
                {
                    return (TChild) SelectionManager.First();
                }
                else
                {
                    throw new InvalidOperationException("Multiple widgets are selected.");
                }
            }
            set
            {
                if (value != null)
                {
                    SelectionManager.SetSelectedWidget(value);
                }
                else
                {
                    SelectionManager.ClearSelected();
                }
            }
        }

        /// <summary>
        /// Constructs a copy of another list box.
        /// </summary>
        /// <param name="copySettingsFrom">The list box to copy settings from.</param>
        public ListBox(ListBox<TChild> copySettingsFrom) : base(null)
        {
            SelectionManager = new SelectionManager();

            Children.ChildAdded += OnChildAdded;
            Children.ChildRemoved += OnChildRemoved;

            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Constructs a copy of another list box, copying
        /// all settings from the default list box to ensure
        /// type safety.
        /// </summary>
        /// <param name="copySettingsFrom">The list box to copy settings from.</param>
        public ListBox(ListBox copySettingsFrom) : this(default(ListBox<TChild>))
        {
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Constructs a new list box.
        /// </summary>
        public ListBox() : this(ListBox.Default)
        {
        }

        /// <summary>
        /// Copies settings from another list box.
        /// </summary>
        public void CopySettingsFrom<T>(ListBox<T> other)
            where T : Widget, ISelectableWidget
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                SelectionManager.CopySettingsFrom(other.SelectionManager);
            });
        }

        ListBox<TChild> IHasListBox.GetListBox()
        {
            return this;
        }

        // Triggered when a new child is added to the layout of this
        // ListBox.
        private void OnChildAdded(object sender, ChildEventArgs<TChild> e)
        {
            e.Child.SelectionManager = SelectionManager;
        }

        // Triggered when a child is being removed from the layout of
        // this ListBox.
        private void OnChildRemoved(object sender, ChildEventArgs<TChild> e)
        {
            SelectionManager.DeselectWidget(e.Child);
            e.Child.SelectionManager = null;
        }
    }
}
