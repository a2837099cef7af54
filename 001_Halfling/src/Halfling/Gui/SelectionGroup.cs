using System;
using Halfling.Developer.Editing;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Halfling.Gui
{
	public class SelectionGroup<T> : ICollection<T>, ISelector where T : ISelectable
	{
		#region Fields

		/// <summary>
		/// Every object in the group, in insertion order; membership checks in the other methods
		/// use this list.
		/// </summary>
		private readonly List<T> _objs = new List<T>();
		/// <summary>
		/// Selected members in the order they were selected; index 0 is the oldest, which
		/// auto-deselect drops first.
		/// </summary>
		private readonly List<T> _selected = new List<T>();
		/// <summary>
		/// Per-object selection-change delegates, combined with delegate addition so one entry can
		/// hold several subscribers.
		/// </summary>
		private readonly IDictionary<T, EventHandler<SelectionEventArgs>> _handlers = new Dictionary<T, EventHandler<SelectionEventArgs>>();

		#endregion

		#region Properties

		/// <summary>
		/// Exposes the group to the editing tooling through the Editable attribute without adding a
		/// public member.
		/// </summary>
		[Editable(Name = "[Selectables]")]
		private IEnumerable<T> EditableSelectables
		{
			get { return this; }
		}

		public int Count
		{
			get { return _objs.Count; }
		}

		/// <summary>
		/// A read-only wrapper over _selected that is created once in the constructor, so readers
		/// see later selection changes through the same instance.
		/// </summary>
		public ReadOnlyCollection<T> SelectedObjects
		{
			get; private set;
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return false; }
		}

		private int p_maxSelected = int.MaxValue;

		public int MaxSelected
		{
			get { return p_maxSelected; }
			set { SetMaxSelected(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// The default int.MinValue means a deselect is never refused until a minimum is set.
		/// </summary>
		private int p_minSelected = int.MinValue;

		public int MinSelected
		{
			get { return p_minSelected; }
			set { SetMinSelected(value, PropertyChangedSource.API); }
		}

		private bool p_autoDeselect;

		public bool AutoDeselect
		{
			get { return p_autoDeselect; }
			set { SetAutoDeselect(value, PropertyChangedSource.API); }
		}

		#endregion

		#region Events

		public event EventHandler<PropertyChangedEventArgs> MaxSelectedChanged;
		public event EventHandler<PropertyChangedEventArgs> MinSelectedChanged;
		public event EventHandler<PropertyChangedEventArgs> AutoDeselectChanged;
		public event EventHandler<PropertyChangedEventArgs> SelectedObjectsChanged;

		#endregion

		#region Constructors

		public SelectionGroup()
		{
			// Wrapping once here keeps SelectedObjects valid, since _selected is only cleared and
			// refilled and never replaced.
			SelectedObjects = _selected.AsReadOnly();
		}

		#endregion

		#region Methods

		#region ICollection Ops

		public void Add(T obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			if (_objs.Contains(obj))
				throw new InvalidOperationException("The specified SelectionGroup already contains the specified object.");

			_objs.Add(obj);
			// Links the object back to this group, presumably so it can query and change its own
			// selection through the ISelector members.
			obj.SettableSelector = this;
		}

		public bool Remove(T obj)
		{
			if (obj == null)
				return false;

			// Detaches the selector and drops any selection and handlers before removing the
			// object; no change events are raised here.
			obj.SettableSelector = null;
			_selected.Remove(obj);
			_handlers.Remove(obj);
			return _objs.Remove(obj);
		}

		public void Clear()
		{
			// Removes from the end so each Remove avoids shifting the remaining list items.
			while (Count > 0)
				Remove(_objs[_objs.Count - 1]);
		}

		public bool Contains(T obj)
		{
			return obj != null && _objs.Contains(obj);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _objs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region ISelector Ops

		public bool GetSelected(T obj)
		{
			if (!Contains(obj))
				throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");
			return _selected.Contains(obj);
		}

		bool ISelector.GetSelected(ISelectable obj)
		{
			if (!(obj is T))
				throw new ArgumentException("The specified object is of the incorrect type.", "obj");
			return GetSelected((T) obj);
		}

		/// <summary>
		/// Returns false only when a limit refuses the change; a request that matches the current
		/// state returns true and raises nothing.
		/// </summary>
		public bool SetSelected(T obj, bool value)
		{
			if (!Contains(obj))
				throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");

			if (GetSelected(obj) == value)
				return true;
			if (value)
			{
				// Snapshot taken before mutation, because _selected itself is passed as the new
				// set when events are raised.
				List<T> oldSelected = new List<T>(_selected);
				// At the cap, auto-deselect evicts the oldest selection; for example, with
				// MaxSelected 2 and [A, B] selected, selecting C gives [B, C].
				if (_selected.Count >= p_maxSelected)
				{
					if (p_autoDeselect)
						_selected.RemoveAt(0);
					else
						return false;
				}

				_selected.Add(obj);
				InvokeSelectedObjectsChanged(oldSelected, _selected, PropertyChangedSource.API);

				return true;
			}
			else
			{
				List<T> oldSelected = new List<T>(_selected);
				// Refuses a deselect that would take the count below MinSelected; with MinSelected
				// 1 and one item selected the call returns false.
				if (_selected.Count <= p_minSelected)
					return false;

				_selected.Remove(obj);
				InvokeSelectedObjectsChanged(oldSelected, _selected, PropertyChangedSource.API);

				return true;
			}
		}

		bool ISelector.SetSelected(ISelectable obj, bool value)
		{
			if (!(obj is T))
				throw new ArgumentException("The specified object is of the incorrect type.", "obj");
			return SetSelected((T) obj, value);
		}

		/// <summary>
		/// Applies each item separately, so limits hold per item and a refused item is skipped
		/// silently.
		/// </summary>
		public void SetSelected(IEnumerable<T> objs, bool value)
		{
			foreach (var obj in objs)
				SetSelected(obj, value);
		}
		
		/// <summary>
		/// Replaces the whole selection after checking that every item belongs to the group;
		/// MaxSelected and MinSelected are not checked here.
		/// </summary>
		public void SetSelected(IEnumerable<T> objs)
		{
			List<T> oldSelected = new List<T>(_selected);
			List<T> newSelected = new List<T>(objs);
			if (newSelected.Any(obj => !Contains(obj)))
				throw new InvalidOperationException("An object in the specified collection does not belong to the specified SelectionGroup.");
			_selected.Clear();
			_selected.AddRange(newSelected);
			InvokeSelectedObjectsChanged(oldSelected, _selected, PropertyChangedSource.API);
		}

		/// <summary>
		/// Selects every member regardless of MaxSelected and raises the change events once for the
		/// whole batch.
		/// </summary>
		public void SelectAll()
		{
			List<T> oldSelected = new List<T>(_selected);
			_selected.Clear();
			_selected.AddRange(_objs);
			InvokeSelectedObjectsChanged(oldSelected, _selected, PropertyChangedSource.API);
		}

		public void SelectNone()
		{
			List<T> oldSelected = new List<T>(_selected);
			_selected.Clear();
			InvokeSelectedObjectsChanged(oldSelected, _selected, PropertyChangedSource.API);
		}

		public void SubscribeSelectionChanged(T obj, EventHandler<SelectionEventArgs> handler)
		{
			if (!Contains(obj))
				throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");
			EventHandler<SelectionEventArgs> _value;
			// An object that already has subscribers gets the new handler combined with its
			// existing delegate.
			if (_handlers.TryGetValue(obj, out _value))
				_handlers[obj] = _value + handler;
			else
				_handlers.Add(obj, handler);
		}

		void ISelector.SubscribeSelectionChanged(ISelectable obj, EventHandler<SelectionEventArgs> handler)
		{
			if (!(obj is T))
				throw new ArgumentException("The specified object is of the incorrect type.", "obj");
			SubscribeSelectionChanged((T) obj, handler);
		}

		public void UnsubscribeSelectionChanged(T obj, EventHandler<SelectionEventArgs> handler)
		{
			if (!Contains(obj))
				throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");
			EventHandler<SelectionEventArgs> eh;
			if (_handlers.TryGetValue(obj, out eh))
			{
				// Removing the last subscriber yields null, so the entry is dropped rather than
				// stored as null.
				eh -= handler;
				if (eh == null)
					_handlers.Remove(obj);
				else
					_handlers[obj] = eh;
			}
		}

		void ISelector.UnsubscribeSelectionChanged(ISelectable obj, EventHandler<SelectionEventArgs> handler)
		{
			if (!(obj is T))
				throw new ArgumentException("The specified object is of the incorrect type.", "obj");
			UnsubscribeSelectionChanged((T) obj, handler);
		}

		void ICollection<T>.CopyTo(T[] array, int arrayIndex)
		{
			_objs.CopyTo(array, arrayIndex);
		}

		#endregion

		#region Events

		private void InvokeMaxSelectedChanged(PropertyChangedSource source)
		{
			var _event = MaxSelectedChanged;
			if (_event != null)
				_event(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeMinSelectedChanged(PropertyChangedSource source)
		{
			var _event = MinSelectedChanged;
			if (_event != null)
				_event(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeAutoDeselectChanged(PropertyChangedSource source)
		{
			var _event = AutoDeselectChanged;
			if (_event != null)
				_event(this, new PropertyChangedEventArgs(source));
		}

		/// <summary>
		/// Builds the symmetric difference of the two sets, raises SelectedObjectsChanged once if
		/// it is non-empty, then calls each changed object's own handlers.
		/// </summary>
		private void InvokeSelectedObjectsChanged(ICollection<T> oldSelected, ICollection<T> newSelected, PropertyChangedSource source)
		{
			List<T> allSelected = new List<T>();
			// Objects that were deselected come first.
			foreach (var obj in oldSelected)
				if (!newSelected.Contains(obj))
					allSelected.Add(obj);

			// Newly selected objects follow; for old [A, B] and new [B, C] the result is [A, C],
			// so the handlers for A and C run and B's do not.
			foreach (var obj in newSelected)
				if (!oldSelected.Contains(obj) && !allSelected.Contains(obj))
					allSelected.Add(obj);

			if (allSelected.Count > 0)
			{
				var _event = SelectedObjectsChanged;
				if (_event != null)
					_event(this, new PropertyChangedEventArgs(source));
			}

			EventHandler<SelectionEventArgs> handler;
			// Both selected and deselected objects get the same SelectionEventArgs, so a handler
			// reads the object's current state to tell which happened.
			foreach (var obj in allSelected)
				if (_handlers.TryGetValue(obj, out handler))
					handler(this, new SelectionEventArgs(obj));
		}

		/// <summary>
		/// Raises the event only when the value differs; shrinking the cap does not deselect
		/// anything already selected.
		/// </summary>
		protected void SetMaxSelected(int value, PropertyChangedSource source)
		{
			var old = p_maxSelected;
			p_maxSelected = value;
			if (old != p_maxSelected)
				InvokeMaxSelectedChanged(source);
		}

		protected void SetMinSelected(int value, PropertyChangedSource source)
		{
			var old = p_minSelected;
			p_minSelected = value;
			if (old != p_minSelected)
				InvokeMinSelectedChanged(source);
		}

		protected void SetAutoDeselect(bool value, PropertyChangedSource source)
		{
			var old = p_autoDeselect;
			p_autoDeselect = value;
			if (old != p_autoDeselect)
				InvokeAutoDeselectChanged(source);
		}

		#endregion

		#endregion
	}

	/// <summary>
	/// Non-generic form that holds any ISelectable.
	/// </summary>
	public class SelectionGroup : SelectionGroup<ISelectable>
	{
		#region Constructors

		public SelectionGroup()
		{
		}

		#endregion
	}
}
