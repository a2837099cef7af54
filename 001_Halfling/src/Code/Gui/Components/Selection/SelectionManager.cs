using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Gui.Components.Selection
{
    [Serialization.ReflectiveSerialization(Explicit = true)]
    public partial class SelectionManager : IEnumerable<Widget>, ICollection<Widget>
    {
        public event EventHandler<WidgetEventArgs> WidgetSelected;
        public event EventHandler<WidgetEventArgs> WidgetDeselected;
        public event EventHandler<WidgetEventArgs> WidgetReSelected;

        #region Simple Propertiess

        public int SelectedCount
        {
            get { return _queue.Count; }
        }

        /// <summary>
        /// Gets the selected widget at the specified index.
        /// Index 0 is the least recently selected Widget.
        /// </summary>
        public Widget this[int index]
        {
            get
            {
                return _queue[index];
            }
        }

        #region ICollection<Widget>

        int ICollection<Widget>.Count
        {
            get { return SelectedCount; }
        }

        bool ICollection<Widget>.IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #endregion

        /// <summary>
        /// Copies the settings from another selection manager.
        /// The Widgets contained in the manager are unaffected.
        /// </summary>
        public void CopySettingsFrom(SelectionManager other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            MinSelected = other.MinSelected;
            MaxSelected = other.MaxSelected;
            MaxSelectedMode = other.MaxSelectedMode;
            SelectionChangeOrder = other.SelectionChangeOrder;
        }

        #region SelectWidget

        /// <summary>
        /// Selects a Widget.
        /// This is equivalent to selecting the Widget in Microsoft Windows by holding Control and clicking it.
        /// </summary>
        /// <returns>True if the Widget was not previously selected.</returns>
        public bool SelectWidget(Widget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }
            if (_set.Add(widget))
            {
                _queue.Add(widget);
                if (WidgetSelected != null)
                {
                    WidgetSelected(this, new WidgetEventArgs(widget));
                }
                return true;
            }
            return false;
        }

        #region ICollection<Widget>

        void ICollection<Widget>.Add(Widget widget)
        {
            SelectWidget(widget);
        }

        #endregion

        #endregion

        #region DeselectWidget

        /// <summary>
        /// Deselects a Widget.
        /// This allows you to deselect a specific Widget instead of just selecting which Widgets you care about.
        /// </summary>
        /// <returns>True if the Widget was previously selected.</returns>
        public bool DeselectWidget(Widget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }
            if (_set.Remove(widget))
            {
                _queue.Remove(widget);
                if (WidgetDeselected != null)
                {
                    WidgetDeselected(this, new WidgetEventArgs(widget));
                }
                return true;
            }
            return false;
        }

        #region ICollection<Widget>

        bool ICollection<Widget>.Remove(Widget widget)
        {
            return DeselectWidget(widget);
        }

        #endregion

        #endregion

        #region ClearSelected

        /// <summary>
        /// Deselects all currently selected Widgets.
        /// </summary>
        public void ClearSelected()
        {
            while (SelectedCount > 0)
            {
                DeselectWidget(_queue[_queue.Count - 1]);
            }
        }

        #region ICollection<Widget>

        void ICollection<Widget>.Clear()
        {
            ClearSelected();
        }

        #endregion

        #endregion

        #region SetSelectedWidget

        /// <summary>
        /// Deselects any Widgets with a different selected state than the one passed in as widget
        /// and selects the specified Widget, if it is not already selected.
        /// This is equivalent to selecting the Widget in Microsoft Windows by clicking without holding Control.
        /// This violates MaxSelected.
        /// </summary>
        public void SetSelectedWidget(Widget widget)
        {
            for (int i = 0; i < _queue.Count; ++i)
            {
                Widget otherWidget = _queue[i];
                if (otherWidget != widget)
                {
                    DeselectWidget(otherWidget);
                    i--;
                }
            }
            if (widget != null)
            {
                SelectWidget(widget);
            }
        }

        public void SetSelectedWidgets(IEnumerable<Widget> widgets)
        {
            HashSet<Widget> set = new HashSet<Widget>(widgets);
            for (int i = 0; i < _queue.Count; ++i)
            {
                Widget otherWidget = _queue[i];
                if (!set.Contains(otherWidget))
                {
                    DeselectWidget(otherWidget);
                    i--;
                }
            }
            foreach (Widget widget in set)
            {
                SelectWidget(widget);
            }
        }

        public void SetSelectedWidgets(params Widget[] widgets)
        {
            SetSelectedWidgets((IEnumerable<Widget>)widgets);
        }

        #endregion

        #region AttemptToSelect

        /// <summary>
        /// Attempts to select a Widget, which can fail if MaxSelected is exceeded.
        /// If the Widget is already selected, this method raises WidgetReSelected and returns true.
        /// Otherwise it behaves like SelectWidget.
        /// </summary>
        public bool AttemptToSelect(Widget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }

            if (IsWidgetSelected(widget))
            {
                if (WidgetReSelected != null)
                {
                    WidgetReSelected(this, new WidgetEventArgs(widget));
                }
                return true;
            }
            else if (SelectedCount < MaxSelected)
            {
                SelectWidget(widget);
                return true;
            }
            else if (MaxSelected <= 0)
            {
                return false;
            }
            else
            {
                switch (MaxSelectedMode)
                {
                    case MaxSelectedMode.DontSelect:
                        {
                            return false;
                        }
                    case MaxSelectedMode.DeselectPrevious:
                    case MaxSelectedMode.DeselectOldest:
                        {
                            switch (SelectionChangeOrder)
                            {
                                case SelectionChangeOrder.DeselectThenSelect:
                                    {
                                        DeselectWidget(_queue[0]);
                                        SelectWidget(widget);
                                        break;
                                    }
                                case SelectionChangeOrder.SelectThenDeselect:
                                    {
                                        SelectWidget(widget);
                                        DeselectWidget(_queue[0]);
                                        break;
                                    }
                                default:
                                    {
                                        throw new ArgumentOutOfRangeException();
                                    }
                            }
                            return true;
                        }
                    default:
                        {
                            throw new NotSupportedException(string.Format("Unknown MaxSelectedMode '{0}'.", MaxSelectedMode));
                        }
                }
            }
        }

        #endregion

        #region AttemptToDeselect

        /// <summary>
        /// Attempts to deselect a Widget and returns false if the Widget is selected
        /// and this causes the number of selected Widgets to fall below MinSelected.
        /// Otherwise behaves like DeselectWidget.
        /// </summary>
        public bool AttemptToDeselect(Widget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }
            if (IsWidgetSelected(widget))
            {
                if (SelectedCount > MinSelected)
                {
                    DeselectWidget(widget);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region IsWidgetSelected

        /// <summary>
        /// Returns whether a Widget is selected.
        /// </summary>
        public bool IsWidgetSelected(Widget widget)
        {
            return _set.Contains(widget);
        }

        #region ICollection<Widget>

        bool ICollection<Widget>.Contains(Widget widget)
        {
            return IsWidgetSelected(widget);
        }

        #endregion

        #endregion

        #region Enumeration

        public List<Widget>.Enumerator GetEnumerator()
        {
            return _queue.GetEnumerator();
        }

        #region IEnumerable<Widget>

        IEnumerator<Widget> IEnumerable<Widget>.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IEnumerator

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #endregion

        public void CopyTo(Widget[] array, int arrayIndex)
        {
            _queue.CopyTo(array, arrayIndex);
        }
    }
}
