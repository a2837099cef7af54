using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Selection
{
	/// <summary>
	/// Non-visual class that provides a means of
	/// managing a selection of Widgets.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial class SelectionManager : ISelectionManager, ICollection<Widget>
	{
		public event EventHandler<WidgetEventArgs> WidgetSelected;
		public event EventHandler<WidgetEventArgs> WidgetDeselected;
		public event EventHandler<WidgetEventArgs> WidgetReSelected;
		
		public int SelectedCount => _queue.Count;
		public Widget this[int index] => _queue[index];
		int ICollection<Widget>.Count => SelectedCount;
		bool ICollection<Widget>.IsReadOnly => false;

		public void CopySettingsFrom(SelectionManager other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			MinSelected = other.MinSelected;
			MaxSelected = other.MaxSelected;
			MaxSelectedMode = other.MaxSelectedMode;
			SelectionChangeOrder = other.SelectionChangeOrder;
		}
		
		//////////////////////////////////////////
		// Selection/Deselection of Widgets.//
		
		public bool SelectWidget(Widget widget)
		{
			if (widget == null)
				throw new ArgumentNullException(nameof(widget));
			
			// Check whether Widget is already selected.
			if (_set.Add(widget))
			{
				// NOTE: Widget added TO BACK of queue.
				_queue.Add(widget);
				
				// Raise event.
				WidgetSelected?.Invoke(this, new WidgetEventArgs(widget));
				return true;
			}
			return false;
		}
		/// <inheritdoc cref="SelectWidget"/>
		void ICollection<Widget>.Add(Widget widget) { SelectWidget(widget); }
		
		/// <summary>
		/// Deselects the Widget, so long as it is selected. Returns true
		/// is deselection occured.
		/// </summary>
		public bool DeselectWidget(Widget widget)
		{
			if (widget == null)
				throw new ArgumentNullException(nameof(widget));
			
			// Attempt to remove from queue and HashSet.
			if (_set.Remove(widget))
			{
				_queue.Remove(widget);
				
				// Raise event.
				WidgetDeselected?.Invoke(this, new WidgetEventArgs(widget));
				return true;
			}
			return false;
		}
		/// <inheritdoc cref="DeselectWidget"/>
		bool ICollection<Widget>.Remove(Widget widget) { return DeselectWidget(widget); }

		/// <summary>
		/// Deselects all Widgets managed with SelectionManager.
		/// </summary>
		public void ClearSelected()
		{
			while (SelectedCount > 0)
				DeselectWidget(_queue[_queue.Count - 1]);
		}
		/// <inheritdoc cref="ClearSelected"/>
		void ICollection<Widget>.Clear() { ClearSelected(); }

		/// <summary>
		/// This function automatically manages selection of Widgets, only
		/// selecting the single specified Widget, and deselecting all
		/// else.
		/// </summary>
		public void SetSelectedWidget(Widget widget)
		{
			for (int i = 0; i < _queue.Count; i++)
			{
				Widget w = _queue[i];
				if (w != widget)
				{
					DeselectWidget(w);
					i--;
				}
			}
			
			if (widget != null)
				SelectWidget(widget);
		}
		/// <summary>
		/// Sets selected widgets only to those specified.
		/// </summary>
		public void SetSelectedWidgets(IEnumerable<Widget> widgets)
		{
			Debug.Assert(widgets != null);
			
			var set = new HashSet<Widget>(widgets);
			
			// Deselect all widgets that don't appear.
			for (int i = 0; i < _queue.Count; i++)
			{
				var w = _queue[i];
				if (!set.Contains(w))
				{
					DeselectWidget(w);
					i--;
				}
			}
			
			// Select remaining widgets.
			foreach (var w in set)
			{
				SelectWidget(w);
			}
		}
		/// <inheritdoc cref="SetSelectedWidgets(IEnumerable{Widget})"/>
		public void SetSelectedWidgets(params Widget[] widgets)
		{
			SetSelectedWidgets((IEnumerable<Widget>)widgets);
		}
		/// <summary>
		/// Attempts to select the Widget, returning the success of the operation.
		/// Is influenced by the MaxSelected and MaxSelectMode properties.
		/// </summary>
		public bool AttemptToSelect(Widget widget)
		{
			if (widget == null)
				throw new ArgumentNullException(nameof(widget));
			
			if (!IsWidgetSelected(widget))
			{
				// Widget not yet selected. Select it if can.
				if (SelectedCount < MaxSelected)
				{
					// More availability. Select Ok.
					SelectWidget(widget);
					return true;
				}
				else if (MaxSelected > 0)
				{
					// New widget wants to be selected, but over limit.
					switch (MaxSelectedMode)
					{
						case MaxSelectedMode.DontSelect:
							return false;
						case MaxSelectedMode.DeselectPrevious:
						case MaxSelectedMode.DeselectOldest:
							switch (SelectionChangeOrder)
							{
								case SelectionChangeOrder.DeselectThenSelect:
									DeselectWidget(_queue[0]);
									SelectWidget(widget);
									break;
								case SelectionChangeOrder.SelectThenDeselect:
									SelectWidget(widget);
									DeselectWidget(_queue[0]);
									break;
								default:
									throw new ArgumentOutOfRangeException();
							}
							return true;
						default:
							throw new NotSupportedException($"Unknown MaxSelectedMode '{MaxSelectedMode}'.");
					}
				}
				// else: do nothing.
			}
			else
			{
				// Already selected. Raise event.
				WidgetReSelected?.Invoke(this, new WidgetEventArgs(widget));
				return true;
			}
			return false;
		}
		/// <summary>
		/// Attempts to deselect the Widget, returning the success of the
		/// operation. Is influenced by the MinSelected property.
		/// </summary>
		public bool AttemptToDeselect(Widget widget)
		{
			if (widget == null)
				throw new ArgumentNullException(nameof(widget));
			
			if (IsWidgetSelected(widget))
			{
				// Already selected.
				if (SelectedCount > MinSelected)
				{
					DeselectWidget(widget);
					return true;
				}
				// else do nothing.
			}
			else
			{
				// Not selected, no need to do anything.
				return true;
			}
			return false;
		}

		public bool IsWidgetSelected(Widget widget) { return _set.Contains(widget); }
		bool ICollection<Widget>.Contains(Widget widget) { return IsWidgetSelected(widget); }
		
		///////////////////////////
		// Collection operations //
		
		public List<Widget>.Enumerator GetEnumerator() { return _queue.GetEnumerator(); }
		IEnumerator<Widget> IEnumerable<Widget>.GetEnumerator() { return GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public void CopyTo(Widget[] array, int arrayIndex) { _queue.CopyTo(array, arrayIndex); }
	}
}
