using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Selection
{
	/// <summary>
	/// Keeps an ordered collection of selected widgets, optionally constrained by <see cref="MinSelected"/>/<see cref="MaxSelected"/>,
	/// and raises events when widgets are selected, deselected or selected again.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public partial class SelectionManager : ICollection<Widget>
	{
		public event EventHandler<WidgetEventArgs>
			WidgetSelected,
			WidgetDeselected,
			WidgetReSelected;

		public int SelectedCount
		{ get => _queue.Count; }

		public Widget this[int index]
		{ get => _queue[index]; }
		int ICollection<Widget>.Count
		{ get => this.SelectedCount; }
		bool ICollection<Widget>.IsReadOnly
		{ get => false; }

		#region Public - void CopySettingsFrom(SelectionManager other)

		/// <summary>
		/// Copy settings from another <see cref="SelectionManager"/>
		/// </summary>
		public void CopySettingsFrom(SelectionManager other)
		{
			if(other == null)
				throw new ArgumentNullException(nameof(other));

			this.MinSelected = other.MinSelected;
			this.MaxSelected = other.MaxSelected;
			this.MaxSelectedMode = other.MaxSelectedMode;
			this.SelectionChangeOrder = other.SelectionChangeOrder;
		}
		#endregion
		#region Public - bool SelectWidget(Widget widget)

		/// <summary>
		/// Tries to add the widget to the internal collection, but does not obey <see cref="MinSelected"/> nor <see cref="MaxSelected"/>.
		/// </summary>
		public bool SelectWidget(Widget widget)
		{
			if(widget == null)
				throw new ArgumentNullException(nameof(widget));

			if(_set.Add(widget))
			{
				_queue.Add(widget);
				WidgetSelected?.Invoke(this, new WidgetEventArgs(widget));
				return true;
			}

			return false;
		}
		void ICollection<Widget>.Add(Widget widget) => this.SelectWidget(widget);
		#endregion
		#region Public - bool DeselectWidget(Widget widget)

		/// <summary>
		/// Tries to deselect the widget, but does not obey the min/max selected constraints
		/// </summary>
		public bool DeselectWidget(Widget widget)
		{
			if(widget == null)
				throw new ArgumentNullException(nameof(widget));

			if(_set.Remove(widget))
			{
				_queue.Remove(widget);
				WidgetDeselected?.Invoke(this, new WidgetEventArgs(widget));
				return true;
			}

			return false;
		}
		bool ICollection<Widget>.Remove(Widget widget) => this.DeselectWidget(widget);
		#endregion
		#region Public - void ClearSelected()

		/// <summary>
		/// Deselect all selected widgets. Ignores all min/max constraints
		/// </summary>
		public void ClearSelected()
		{
			while(this.SelectedCount > 0)
				this.DeselectWidget(_queue[_queue.Count - 1]);
		}
		void ICollection<Widget>.Clear() => this.ClearSelected();
		#endregion
		#region Public - void SetSelectedWidget(Widget widget)

		/// <summary>
		/// Without regard to min/max selected, this function will deselect all selected widgets that do not match widget, and then selects the non-null widget if it isn't already selected.
		/// Its proper intended usage is to allow nulls to always clear all selected widgets regardless of min/max constraints.
		/// </summary>
		public void SetSelectedWidget(Widget widget)
		{
			for(var i = 0; i < _queue.Count; i++)
			{
				var wid = _queue[i];
				if(wid == widget)
					continue;

				this.DeselectWidget(wid);
				--i;
			}

			if(widget != null)
				this.SelectWidget(widget);
		}
		#endregion
		#region Public - void SetSelectedWidgets(IEnumerable<Widget> widgets)

		/// <summary>
		/// Deselects any currrently selected items that aren't in widgets, then selects any items not in the collection, without regard to min/max selected constraints.
		/// </summary>
		public void SetSelectedWidgets(IEnumerable<Widget> widgets)
		{
			var widgetSet = new HashSet<Widget>(widgets);
			for(var i = 0; i < _queue.Count; i++)
			{
				var wid = _queue[i];
				if(widgetSet.Contains(wid))
					continue;

				this.DeselectWidget(wid);
				--i;
			}

			foreach(var wid in widgetSet)
				this.SelectWidget(wid);
		}
		#endregion
		#region Public - void SetSelectedWidgets(params Widget[] widgets)

		/// <summary>
		/// Same as <see cref="SetSelectedWidgets(IEnumerable{Widget})"/>, just an overload as params.
		/// </summary>
		public void SetSelectedWidgets(params Widget[] widgets)
		{ this.SetSelectedWidgets((IEnumerable<Widget>)widgets); }
		#endregion
		#region Public - bool AttemptToSelect(Widget widget)

		/// <summary>
		/// Selects the widget into selection if it can, on top of being subject to <see cref="MinSelected"/>/<see cref="MaxSelected"/>/<see cref="MaxSelectedMode"/>/<see cref="SelectionChangeOrder"/>..
		/// </summary>
		public bool AttemptToSelect(Widget widget)
		{
			if(widget == null)
				throw new ArgumentNullException(nameof(widget));

			if(this.IsWidgetSelected(widget) == false)
			{
				if(this.SelectedCount < this.MaxSelected)
				{
					this.SelectWidget(widget);
					return true;
				}
				else
				{
					if(this.MaxSelected > 0)
					{
						switch(this.MaxSelectedMode)
						{
						case MaxSelectedMode.DontSelect:
							return false;
						case MaxSelectedMode.DeselectPrevious:
						case MaxSelectedMode.DeselectOldest:
							switch(this.SelectionChangeOrder)
							{
							case SelectionChangeOrder.DeselectThenSelect:
								this.DeselectWidget(_queue[0]);
								this.SelectWidget(widget);
								break;
							case SelectionChangeOrder.SelectThenDeselect:
								this.SelectWidget(widget);
								this.DeselectWidget(_queue[0]);
								break;
							default:
								throw new ArgumentOutOfRangeException();
							}
							return true;
						default:
							throw new NotSupportedException($"Unknown {nameof(MaxSelectedMode)} '{this.MaxSelectedMode}'.");
						}
					}
					else
					{
						return false;
					}
				}
			}
			else
			{
				WidgetReSelected?.Invoke(this, new WidgetEventArgs(widget));
				return true;
			}
		}
		#endregion
		#region Public - bool AttemptToDeselect(Widget widget)

		/// <summary>
		/// Attempts to deselect a widget, and while ignoring <see cref="MaxSelectedMode"/> and <see cref="SelectionChangeOrder"/>, does behave along <see cref="MinSelected"/> (allowing or disallowing deselection because of the min value).
		/// The return value only tells you the widget is no longer selected, not whether it specifically went from selected to deselected.
		/// </summary>
		public bool AttemptToDeselect(Widget widget)
		{
			if(widget == null)
				throw new ArgumentNullException(nameof(widget));

			if(this.IsWidgetSelected(widget))
			{
				if(this.SelectedCount > this.MinSelected)
				{
					this.DeselectWidget(widget);
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}
		#endregion

		#region Public - bool IsWidgetSelected(Widget widget)

		/// <summary>
		/// Checks whether the widget is contained within the collection.
		/// </summary>
		public bool IsWidgetSelected(Widget widget) => _set.Contains(widget);
		bool ICollection<Widget>.Contains(Widget widget) => this.IsWidgetSelected(widget);
		#endregion
		#region Public - List<Widget>.Enumerator GetEnumerator()

		/// <summary>
		/// Get an Enumerator for the internal <see cref="List{Widget}"/>
		/// </summary>
		public List<Widget>.Enumerator GetEnumerator() => _queue.GetEnumerator();
		IEnumerator<Widget> IEnumerable<Widget>.GetEnumerator() => this.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
		#endregion
		#region Public - void CopyTo(Widget[] array, int arrayIndex)

		/// <summary>
		/// Copies the current widgets into an array
		/// </summary>
		public void CopyTo(Widget[] array, int arrayIndex) => _queue.CopyTo(array, arrayIndex);
		#endregion
	}
}
