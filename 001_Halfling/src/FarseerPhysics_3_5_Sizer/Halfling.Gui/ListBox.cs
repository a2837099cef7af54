/*
 * Turns a scroll box into a selectable list by sharing one SelectionManager with every child added
 * to it and unlinking children as they leave. The non-generic ListBox uses SelectableButton
 * children and lazily builds a Default that stacks children top to bottom, shows scroll bars when
 * needed and deselects the previous item on a new selection. SelectedWidget reads and writes the
 * selection through the manager. Constructors create the manager and subscribe to child events
 * before copying settings, so the copy reaches a manager that exists.
 */
namespace Halfling.Gui
{
    using System;
    using System.Linq;
    using Components.Children;
    using Components.Layout;
    using Components.Selection;
    using Serialization;

    [ReflectiveSerialization(Explicit = true)]
    public class ListBox : ListBox<SelectableButton>
    {
        #region static fields

        private static ListBox p_default;

        #endregion

        #region static properties

        public static new ListBox Default
        {
            get
            {
                if (p_default == null)
                {
                    // Passing null means nothing is copied from Default while Default itself is
                    // being built.
                    p_default = new ListBox(null);
                    p_default.CopySettingsFrom(ScrollBox.Default);
                    p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                    p_default.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
                    p_default.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
                    p_default.HorizontalScrollBar.SelfActive = false;
                    p_default.VerticalScrollBar.SelfActive = false;

                    // A new selection drops the previous one, so the default list behaves as
                    // single-select.
                    p_default.SelectionManager.MaxSelectedMode = MaxSelectedMode.DeselectPrevious;
                }

                return p_default;
            }

            set { p_default = value; }
        }

        #endregion

        #region constructors

        public ListBox(ListBox copySettingsFrom)
            : base(copySettingsFrom)
        {
        }

        public ListBox() : base(Default)
        {
        }

        #endregion
    }

    [ReflectiveSerialization(Explicit = true)]
    public partial class ListBox<TChild> : ScrollBox<TChild>
        where TChild : Widget, ISelectableWidget
    {
        #region properties

        public TChild SelectedWidget
        {
            get
            {
                // No selection gives null and exactly one gives that widget; with two or more
                // selected, which other modes allow, there is no single answer and the getter
                // throws.
                if (SelectionManager.SelectedCount == 0)
                    return null;
                if (SelectionManager.SelectedCount == 1)
                    return (TChild) SelectionManager.First();
                throw new InvalidOperationException("Multiple widgets are selected.");
            }
            set
            {
                // A non-null value is passed to SetSelectedWidgets; assigning null clears the
                // selection instead.
                if (value != null)
                    SelectionManager.SetSelectedWidgets(value);
                else
                    SelectionManager.ClearSelected();
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// default(ScrollBox&lt;TChild&gt;) is null, so the base copies nothing before the manager
        /// is created here.
        /// </summary>
        public ListBox(ListBox<TChild> copySettingsFrom) : base(default(ScrollBox<TChild>))
        {
            SelectionManager = new SelectionManager();
            Children.ChildAdded += OnChildAdded;
            Children.ChildRemoved += OnChildRemoved;

            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// The cast picks the generic constructor, which sets up the manager and events, and the
        /// copy from the non-generic source follows.
        /// </summary>
        public ListBox(ListBox copySettingsFrom) : this((ListBox<TChild>) null)
        {
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        public ListBox() : this(ListBox.Default)
        {
        }

        #endregion

        #region methods

        public void CopySettingsFrom<T>(ListBox<T> other)
            where T : Widget, ISelectableWidget
        {
            if (other == null) throw new ArgumentNullException("other");

            // The base copy handles scroll-box settings; the callback adds the selection manager's
            // settings from the other list.
            DoCopySettingsFrom(base.CopySettingsFrom<T>, other, () =>
            {
                SelectionManager.CopySettingsFrom(other.SelectionManager);
            });
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Lets code that only knows the IHasListBox interface reach this list.
        /// </summary>
        ListBox<TChild> IHasListBox.GetListBox()
        {
            return this;
        }

        private void OnChildAdded(object sender, ChildEventArgs<TChild> e)
        {
            // Each added child is pointed at the shared manager, which is what ties its selection
            // to this list.
            e.Child.SelectionManager = SelectionManager;
        }

        private void OnChildRemoved(object sender, ChildEventArgs<TChild> e)
        {
            // The child is deselected before its link is cleared, so it no longer counts in
            // SelectedCount or shows up as SelectedWidget.
            SelectionManager.DeselectWidget(e.Child);
            e.Child.SelectionManager = null;
        }

        #endregion
    }
}
