/*
 * Maps objects to toggles and keeps each object's Active flag equal to its toggle's IsOn. Add
 * subscribes a closure to the toggle's IsOnChanged and stores it beside the toggle, so Remove,
 * Clear and the indexer setter can detach exactly that handler. The class implements IDictionary,
 * mostly through explicit members that forward to the public ones. It exposes keys and toggles as
 * two read-only views over the same inner dictionary.
 */
namespace Halfling.Gui.Components.Toggles
{
	using Halfling.Events;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	
	public partial class ActiveStateToggleCollection : IDictionary<IActiveStateToggled, IToggle>
	{
		public int Count => _toggles.Count;

		public IToggle this[IActiveStateToggled obj]
		{
			// A missing object throws from the inner dictionary rather than returning null.
			get => _toggles[obj].Toggle;
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));

				if (TryGetToggle(obj, out var toggle))
				{
					// Replacing goes through Remove and Add, so the old toggle's handler is
					// detached and the object is synced to the new toggle at once. Assigning the
					// same toggle does nothing.
					if (toggle != value)
					{
						Remove(obj);
						Add(obj, value);
					}
				}
				else
				{
					Add(obj, value);
				}
			}
		}

		bool ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.IsReadOnly => false;

		ICollection<IActiveStateToggled> IDictionary<IActiveStateToggled, IToggle>.Keys => this.Objects;

		ICollection<IToggle> IDictionary<IActiveStateToggled, IToggle>.Values => this.Toggles;

		public ObjectCollection Objects { get; }

		[SuppressMessage("ReSharper", "UnassignedGetOnlyAutoProperty")]
		public ToggleCollection Toggles { get; }

		private partial class ToggleWithCallback
		{
			/// <summary>
			/// Pairs a toggle with the handler attached to it. Each Add creates a new closure, so
			/// only this stored delegate can be detached later.
			/// </summary>
			public ToggleWithCallback(IToggle toggle, EventHandler<EventArgs> callback)
			{
				this.Toggle = toggle;
				this.Callback = callback;
			}
		}

		#region Constructors
		public ActiveStateToggleCollection()
		{
			_toggles = new Dictionary<IActiveStateToggled, ToggleWithCallback>();
			this.Objects = new ObjectCollection(this);
			this.Toggles = new ToggleCollection(this);
		}

		public ActiveStateToggleCollection(IEnumerable<KeyValuePair<IActiveStateToggled, IToggle>> copyFrom) : this()
		{
			if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));
			// A duplicate or null entry throws partway through, after the earlier entries have
			// already been added and subscribed.
			foreach (var (obj, toggle) in copyFrom)
			{
				Add(obj, toggle);
			}
		}
		#endregion

		#region Members
		public void Add(IActiveStateToggled obj, IToggle toggle)
		{
			if (obj == null) throw new ArgumentNullException(nameof(obj));
			if (toggle == null) throw new ArgumentNullException(nameof(toggle));
			// Duplicates are refused rather than replaced. The indexer setter is the way to swap
			// an object's toggle.
			if (_toggles.ContainsKey(obj)) throw new ArgumentException($"The specified component has already been added to the {nameof(ActiveStateToggleCollection)} collection.");

			// Captures this object and this toggle, so the handler ignores its sender and
			// arguments.
			void OnToggleIsOnChanged(object sender, EventArgs args)
			{
				obj.Active = toggle.IsOn;
			}

			toggle.IsOnChanged += OnToggleIsOnChanged;
			_toggles.Add(obj, new ToggleWithCallback(toggle, OnToggleIsOnChanged));
			// Syncs the object right away, because the handler only runs on later changes.
			obj.Active = toggle.IsOn;
		}

		void ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.Add(KeyValuePair<IActiveStateToggled, IToggle> objTogglePair)
		{
			this.Add(objTogglePair.Key, objTogglePair.Value);
		}

		public bool Remove(IActiveStateToggled obj)
		{
			if (_toggles.TryGetValue(obj, out var twc))
			{
				// Only the stored handler is detached. The object's Active flag keeps its last
				// value.
				twc.Toggle.IsOnChanged -= twc.Callback;
				_toggles.Remove(obj);
				return true;
			}
			else return false;
		}

		bool ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.Remove(KeyValuePair<IActiveStateToggled, IToggle> objTogglePair)
		{
			// A pair is removed only if its toggle is the same reference as the stored one.
			if (((ICollection<KeyValuePair<IActiveStateToggled, IToggle>>)this).Contains(objTogglePair))
			{
				this.Remove(objTogglePair.Key);
				return true;
			}
			else return false;
		}

		public void Clear()
		{
			// Every handler is detached before the map is emptied, so toggles stop updating the
			// removed objects.
			foreach (var twc in _toggles.Values) twc.Toggle.IsOnChanged -= twc.Callback;
			_toggles.Clear();
		}

		public bool ContainsObject(IActiveStateToggled obj)
		{
			return _toggles.ContainsKey(obj);
		}

		bool IDictionary<IActiveStateToggled, IToggle>.ContainsKey(IActiveStateToggled key)
		{
			return this.ContainsObject(key);
		}

		bool ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.Contains(KeyValuePair<IActiveStateToggled, IToggle> objTogglePair)
		{
			return _toggles.TryGetValue(objTogglePair.Key, out var twc) && objTogglePair.Value == twc.Toggle;
		}

		public bool TryGetToggle(IActiveStateToggled obj, out IToggle toggle)
		{
			if (_toggles.TryGetValue(obj, out var twc))
			{
				toggle = twc.Toggle;
				return true;
			}
			else
			{
				toggle = null;
				return false;
			}
		}

		bool IDictionary<IActiveStateToggled, IToggle>.TryGetValue(IActiveStateToggled obj, out IToggle toggle)
		{
			return this.TryGetToggle(obj, out toggle);
		}

		public IEnumerator<KeyValuePair<IActiveStateToggled, IToggle>> GetEnumerator()
		{
			foreach (var (obj, twc) in _toggles)
			{
				yield return new KeyValuePair<IActiveStateToggled, IToggle>(obj, twc.Toggle);
			}
		}

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

		void ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.CopyTo(KeyValuePair<IActiveStateToggled, IToggle>[] array, int arrayIndex)
		{
			if (array == null) throw new ArgumentNullException(nameof(array));

			foreach (var item in this)
			{
				// Fills one slot per entry, starting at arrayIndex. An array that is too small
				// throws on the array write, after the earlier slots have been filled.
				array[arrayIndex] = item;
				++arrayIndex;
			}
		}

		public void RefreshAll()
		{
			// Reapplies each toggle's IsOn to its object, overwriting any Active value that was
			// set directly.
			foreach (var (obj, twc) in _toggles)
			{
				obj.Active = twc.Toggle.IsOn;
			}
		}
		#endregion

		#region Nested Types
		public partial class ObjectCollection : ICollection<IActiveStateToggled>
		{
			/// <summary>
			/// Read-only view of the keys. It reads the parent's dictionary on each call, so it
			/// reflects later adds and removes.
			/// </summary>
			public int Count => _wct.Count;
			bool ICollection<IActiveStateToggled>.IsReadOnly => true;

			public ObjectCollection(ActiveStateToggleCollection wct)
			{
				if (wct == null) throw new ArgumentNullException(nameof(wct));
				_wct = wct;
			}

			#region Members
			public bool Contains(IActiveStateToggled obj)
			{
				return _wct.ContainsObject(obj);
			}

			public IEnumerator<IActiveStateToggled> GetEnumerator()
			{
				return _wct._toggles.Keys.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

			void ICollection<IActiveStateToggled>.CopyTo(IActiveStateToggled[] array, int arrayIndex)
			{
				if (array == null) throw new ArgumentNullException(nameof(array));

				foreach (var item in this)
				{
					array[arrayIndex] = item;
					++arrayIndex;
				}
			}

			void ICollection<IActiveStateToggled>.Add(IActiveStateToggled item)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Public, but it throws like the other mutators. Removals go through the parent
			/// collection.
			/// </summary>
			public bool Remove(IActiveStateToggled item)
			{
				throw new NotSupportedException();
			}

			void ICollection<IActiveStateToggled>.Clear()
			{
				throw new NotSupportedException();
			}
			#endregion
		}

		public partial class ToggleCollection : ICollection<IToggle>
		{
			/// <summary>
			/// Read-only view of the toggles, read from the parent's dictionary on each call.
			/// </summary>
			public int Count => _wct.Count;
			bool ICollection<IToggle>.IsReadOnly => true;

			public ToggleCollection(ActiveStateToggleCollection wct)
			{
				if (wct == null) throw new ArgumentNullException(nameof(wct));
				_wct = wct;
			}

			#region Members
			public bool Contains(IToggle toggle)
			{
				if (toggle == null) throw new ArgumentNullException(nameof(toggle));
				// A linear scan comparing references, unlike the hashed key lookup.
				return _wct._toggles.Values.Any(twc => twc.Toggle == toggle);
			}

			public IEnumerator<IToggle> GetEnumerator()
			{
				foreach (var twc in _wct._toggles.Values) yield return twc.Toggle;
			}

			IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

			void ICollection<IToggle>.CopyTo(IToggle[] array, int arrayIndex)
			{
				if (array == null) throw new ArgumentNullException(nameof(array));

				foreach (var item in this)
				{
					array[arrayIndex] = item;
					++arrayIndex;
				}
			}

			void ICollection<IToggle>.Add(IToggle item)
			{
				throw new NotSupportedException();
			}

			bool ICollection<IToggle>.Remove(IToggle item)
			{
				throw new NotSupportedException();
			}

			void ICollection<IToggle>.Clear()
			{
				throw new NotSupportedException();
			}
			#endregion
		}
		#endregion
	}
}
