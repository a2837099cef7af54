namespace Halfling.Gui.Components.Selection
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Halfling.Gui.Components.Rects;
    using Halfling.Gui.Components;
    using Halfling.Utilities.Iteration;
    using System.Linq;

    /// <summary>
    /// Manages a set of selected <see cref="Widget"/>s.
    /// Enforces that a Widget is only selected once.
    /// By default only one Widget can be selected at a time.
    /// </summary>
    public class SelectionManager : ISelectionManager, ICollection<Widget>, IEnumerable<Widget>, IEnumerable
    {
        #region Events

        /// <summary>
        /// Fires when a Widget is newly selected.
        /// If a Widget was already selected, this does not fire.
        /// </summary>
        public event EventHandler<WidgetEventArgs> WidgetSelected;

        /// <summary>
        /// Fires when a Widget is deselected.
        /// </summary>
        public event EventHandler<WidgetEventArgs> WidgetDeselected;

        /// <summary>
        /// Fires when a Widget is re-selected.
        /// This only occurs when a Widget is already selected, and then 
        /// <see cref="AttemptToSelect"/> is called with that Widget.
        /// </summary>
        public event EventHandler<WidgetEventArgs> WidgetReSelected;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the minimum number of <see cref="Widget"/>s able to be selected at one time.
        /// Meant for cases that there must always be at least one selected.
        /// By default, this value is 1.
        /// </summary>
        public int MinSelected {
            get { return p_minSelected; }
            set { p_minSelected = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of <see cref="Widget"/>s able to be selected at one time.
        /// By default, this value is 1.
        /// </summary>
        public int MaxSelected {
            get { return p_maxSelected; }
            set { p_maxSelected = value; }
        }

        /// <summary>
        /// Gets or sets what happens when <see cref="MaxSelected"/> is reached
        /// and <see cref="AttemptToSelect"/> is called.
        /// </summary>
        public MaxSelectedMode MaxSelectedMode {
            get { return p_maxSelectedMode; }
            set { p_maxSelectedMode = value; }
        }

        /// <summary>
        /// Gets the number of <see cref="Widget"/>s that are selected.
        /// </summary>
        public int SelectedCount {
            get { return _queue.Count; }
        }

        /// <summary>
        /// Gets the selected <see cref="Widget"/> at an index, in order of when they were selected.
        /// </summary>
        public Widget this[int index] {
            get { return _queue[index]; }
        }

        int ICollection<Widget>.Count {
            get { return SelectedCount; }
        }

        bool ICollection<Widget>.IsReadOnly {
            get { return false; }
        }

        #endregion

        #region Methods

        public void CopySettingsFrom(SelectionManager other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            MinSelected = other.MinSelected;
            MaxSelected = other.MaxSelected;
            MaxSelectedMode = other.MaxSelectedMode;
        }

        /// <summary>
        /// Adds the <see cref="Widget"/> to the selected <see cref="Widget"/>s.
        /// This ignores <see cref="MaxSelected"/>. Use <see cref="AttemptToSelect"/>
        /// to ensure that <see cref="MaxSelected"/> is enforced.
        /// </summary>
        /// <param name="widget">The <see cref="Widget"/> to select.</param>
        /// <returns>True if it was selected, or false if it was already selected.</returns>
        public bool SelectWidget(Widget widget)
        {
            if (widget == null)
                throw new ArgumentNullException("widget");

            if (_set.Add(widget))
            {
                _queue.Add(widget);

                if (WidgetSelected != null)
                    WidgetSelected(this, new WidgetEventArgs(widget));

                return true;
            }

            return false;
        }

        void ICollection<Widget>.Add(Widget widget)
        {
            SelectWidget(widget);
        }

        /// <summary>
        /// Removes the <see cref="Widget"/> from the selected <see cref="Widget"/>s.
        /// This ignores <see cref="MinSelected"/>. Use <see cref="AttemptToDeselect"/>
        /// to ensure that <see cref="MinSelected"/> is enforced.
        /// </summary>
        /// <param name="widget">The <see cref="Widget"/> to deselect.</param>
        /// <returns>True if it was deselected, or false if it was not already selected.</returns>
        public bool DeselectWidget(Widget widget)
        {
            if (widget == null)
                throw new ArgumentNullException("widget");

            if (_set.Remove(widget))
            {
                _queue.Remove(widget);

                if (WidgetDeselected != null)
                    WidgetDeselected(this, new WidgetEventArgs(widget));

                return true;
            }

            return false;
        }

        bool ICollection<Widget>.Remove(Widget widget)
        {
            return DeselectWidget(widget);
        }

        /// <summary>
        /// Clears all selected Widgets.
        /// This ignores <see cref="MinSelected"/>. To enforce that,
        /// use <see cref="SetSelectedWidgets"/> with the Widgets or sequence wanted to be set.
        /// </summary>
        public void ClearSelected()
        {
            while (SelectedCount > 0)
                DeselectWidget(_queue[_queue.Count - 1]);
        }

        void ICollection<Widget>.Clear()
        {
            ClearSelected();
        }

        /// <summary>
        /// Sets the provided Widgets to be the selected Widgets.
        /// Deselects the selected Widgets that are not provided, and then calls
        /// <see cref="SelectWidget"/> with each provided widget.
        /// </summary>
        /// <param name="widgets">The Widgets to select.</param>
        public void SetSelectedWidgets(IEnumerable<Widget> widgets)
        {
            var toSelect = new HashSet<Widget>(widgets);

            // Deselect widgets that are not in our new set.
            var widgetsToDeselect = new List<Widget>(this.Where(w => !toSelect.Contains(w)));

            foreach (var w in widgetsToDeselect)
                DeselectWidget(w);

            // Select all widgets in the new set.
            foreach (var w in toSelect)
                SelectWidget(w);
        }

        /// <summary>
        /// Sets the provided Widgets to be the selected Widgets.
        /// Deselects the selected Widgets that are not provided, and then calls
        /// <see cref="SelectWidget"/> with each provided widget.
        /// </summary>
        /// <param name="widgets">The Widgets to select.</param>
        public void SetSelectedWidgets(params Widget[] widgets)
        {
            SetSelectedWidgets((IEnumerable<Widget>)widgets);
        }

        public bool AttemptToSelect(Widget widget)
        {
            if (widget == null)
                throw new ArgumentNullException("widget");

            if (!IsWidgetSelected(widget))
            {
                if (SelectedCount < MaxSelected)
                {
                    SelectWidget(widget);
                    return true;
                }
                else if (MaxSelected > 0)
                {
                    switch (MaxSelectedMode)
                    {
                        case MaxSelectedMode.DontSelect:
                            return false;
                        case MaxSelectedMode.DeselectPrevious:
                        case MaxSelectedMode.DeselectOldest:
                            DeselectWidget(_queue[0]);
                            SelectWidget(widget);
                            return true;
                        default:
                            throw new NotSupportedException(string.Format("Unknown MaxSelectedMode '{0}'.", MaxSelectedMode));
                    }
                }

                return false;
            }
            else
            {
                if (WidgetReSelected != null)
                    WidgetReSelected(this, new WidgetEventArgs(widget));

                return true;
            }
        }

        public bool AttemptToDeselect(Widget widget)
        {
            if (widget == null)
                throw new ArgumentNullException("widget");

            if (IsWidgetSelected(widget))
            {
                if (SelectedCount > MinSelected)
                {
                    DeselectWidget(widget);
                    return true;
                }
                else
                    return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Returns whether a <see cref="Widget"/> is selected.
        /// </summary>
        /// <param name="widget">The <see cref="Widget"/> to check for.</param>
        /// <returns>True if the <see cref="Widget"/> is selected, false otherwise.</returns>
        public bool IsWidgetSelected(Widget widget)
        {
            return _set.Contains(widget);
        }

        bool ICollection<Widget>.Contains(Widget widget)
        {
            return IsWidgetSelected(widget);
        }

        /// <summary>
        /// Gets an enumerator to enumerate the selected Widgets in order of when they were selected.
        /// </summary>
        public IEnumerator<Widget> GetEnumerator()
        {
            return _queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyTo(Widget[] array, int arrayIndex)
        {
            _queue.CopyTo(array, arrayIndex);
        }

        #endregion

        #region Fields

        private readonly HashSet<Widget> _set = new HashSet<Widget>();
        private readonly List<Widget> _queue = new List<Widget>();
        private int p_minSelected = 1;
        private int p_maxSelected = 1;
        private MaxSelectedMode p_maxSelectedMode = MaxSelectedMode.DeselectPrevious;

        #endregion
    }
}
