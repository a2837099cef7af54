/*
 * Keeps each IActiveStateToggled object's Active flag equal to the IsOn of the one IToggle paired
 * with it. Add gives each pair its own handler on the toggle's IsOnChanged and stores it with the
 * toggle in a ToggleWithCallback. Remove and Clear use that stored delegate to detach the handler.
 * ObjectCollection and ToggleCollection are read-only live views over the same dictionary and
 * serve as Keys and Values. XorToggle is on when exactly one of the toggles it was given is on,
 * and it follows them through weak subscriptions.
 */
using Halfling.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Gui.Components.Toggles
{
	public partial class ActiveStateToggleCollection : IDictionary<IActiveStateToggled, IToggle>
	{
		public int Count
		{
			get
			{
				return _toggles.Count;
			}
		}

		public IToggle this[IActiveStateToggled obj]
		{
			get
			{
				// The dictionary indexer throws KeyNotFoundException for an object that was never
				// added.
				return _toggles[obj].Toggle;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				// Assigning the toggle already paired with the object does nothing. A different
				// toggle detaches the old handler, subscribes the new one, and immediately copies
				// its IsOn to the object.
				if (TryGetToggle(obj, out IToggle existing))
				{
					if (existing != value)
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

		bool ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.IsReadOnly
		{
			get
			{
				return false;
			}
		}

		ICollection<IActiveStateToggled> IDictionary<IActiveStateToggled, IToggle>.Keys
		{
			get
			{
				return Objects;
			}
		}

		ICollection<IToggle> IDictionary<IActiveStateToggled, IToggle>.Values
		{
			get
			{
				return Toggles;
			}
		}

		public ActiveStateToggleCollection()
		{
			_toggles = new Dictionary<IActiveStateToggled, ToggleWithCallback>();
			Objects = new ObjectCollection(this);
			Toggles = new ToggleCollection(this);
		}

		public ActiveStateToggleCollection(IEnumerable<KeyValuePair<IActiveStateToggled, IToggle>> copyFrom) : this()
		{
			if (copyFrom == null)
				throw new ArgumentNullException(nameof(copyFrom));

			// A null or repeated object, or a null toggle, makes Add throw, and the exception ends
			// the constructor.
			foreach ((IActiveStateToggled obj, IToggle toggle) in copyFrom)
			{
				Add(obj, toggle);
			}
		}

		public void Add(IActiveStateToggled obj, IToggle toggle)
		{
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			if (toggle == null)
				throw new ArgumentNullException(nameof(toggle));
			if (_toggles.ContainsKey(obj))
				throw new ArgumentException("The specified component has already been added to the " + nameof(ActiveStateToggleCollection) + " collection.");

			// The local handler captures this pair's obj and toggle, so every entry has a distinct
			// delegate. That same delegate is stored below so it can later be unsubscribed.
			toggle.IsOnChanged += OnToggleIsOnChanged;

			void OnToggleIsOnChanged(object sender, EventArgs args)
			{
				obj.Active = toggle.IsOn;
			}

			_toggles.Add(obj, new ToggleWithCallback(toggle, OnToggleIsOnChanged));
			// The object is synchronised right away instead of waiting for the toggle's next
			// change.
			obj.Active = toggle.IsOn;
		}

		void ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.Add(KeyValuePair<IActiveStateToggled, IToggle> objTogglePair)
		{
			Add(objTogglePair.Key, objTogglePair.Value);
		}

		public bool Remove(IActiveStateToggled obj)
		{
			if (_toggles.TryGetValue(obj, out ToggleWithCallback twc))
			{
				// The object's Active flag is left as it was; only the link is removed.
				twc.Toggle.IsOnChanged -= twc.Callback;
				_toggles.Remove(obj);
				return true;
			}
			return false;
		}

		bool ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.Remove(KeyValuePair<IActiveStateToggled, IToggle> objTogglePair)
		{
			// The pair is removed only if the stored toggle is the same reference as the one in
			// the pair.
			if (((ICollection<KeyValuePair<IActiveStateToggled, IToggle>>)this).Contains(objTogglePair))
			{
				Remove(objTogglePair.Key);
				return true;
			}
			return false;
		}

		public void Clear()
		{
			foreach (ToggleWithCallback twc in _toggles.Values)
			{
				twc.Toggle.IsOnChanged -= twc.Callback;
			}
			_toggles.Clear();
		}

		public bool ContainsObject(IActiveStateToggled obj)
		{
			return _toggles.ContainsKey(obj);
		}

		bool IDictionary<IActiveStateToggled, IToggle>.ContainsKey(IActiveStateToggled key)
		{
			return ContainsObject(key);
		}

		bool ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.Contains(KeyValuePair<IActiveStateToggled, IToggle> objTogglePair)
		{
			// IToggle is an interface, so == here compares references.
			return _toggles.TryGetValue(objTogglePair.Key, out ToggleWithCallback twc) && objTogglePair.Value == twc.Toggle;
		}
		public bool TryGetToggle(IActiveStateToggled obj, out IToggle toggle)
		{
			if (_toggles.TryGetValue(obj, out ToggleWithCallback twc))
			{
				toggle = twc.Toggle;
				return true;
			}
			toggle = null;
			return false;
		}
		bool IDictionary<IActiveStateToggled, IToggle>.TryGetValue(IActiveStateToggled obj, out IToggle toggle)
		{
			return TryGetToggle(obj, out toggle);
		}

		public IEnumerator<KeyValuePair<IActiveStateToggled, IToggle>> GetEnumerator()
		{
			foreach ((IActiveStateToggled obj, ToggleWithCallback toggle) in _toggles)
				yield return new KeyValuePair<IActiveStateToggled, IToggle>(obj, toggle.Toggle);
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		void ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.CopyTo(KeyValuePair<IActiveStateToggled, IToggle>[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			// Entries are written in enumeration order starting at arrayIndex. There is no size
			// check beforehand, so an array that is too short throws during the copy.
			foreach (var item in this)
			{
				array[arrayIndex] = item;
				++arrayIndex;
			}
		}

		/// <summary>
		/// Pushes every toggle's current IsOn to its object, which restores Active values that were
		/// changed from outside this collection.
		/// </summary>
		public void RefreshAll()
		{
			foreach ((IActiveStateToggled obj, ToggleWithCallback toggle) in _toggles)
			{
				obj.Active = toggle.Toggle.IsOn;
			}
		}


		private partial class ToggleWithCallback
		{
			/// <summary>
			/// Holds a toggle together with the exact handler subscribed to it, so unsubscribing
			/// removes that handler.
			/// </summary>
			public ToggleWithCallback(IToggle toggle, EventHandler<EventArgs> callback)
			{
				Toggle = toggle;
				Callback = callback;
			}
		}

		public partial class ObjectCollection : System.Collections.IEnumerable, ICollection<IActiveStateToggled>
		{
			/// <summary>
			/// This view reads through to the owning collection, so it reflects later additions and
			/// removals without being rebuilt.
			/// </summary>
			public int Count { get { return _wct.Count; } }

			bool ICollection<IActiveStateToggled>.IsReadOnly { get { return true; } }

			public ObjectCollection(ActiveStateToggleCollection wct)
			{
				if (wct == null)
					throw new ArgumentNullException(nameof(wct));

				_wct = wct;
			}

			public bool Contains(IActiveStateToggled obj)
			{
				return _wct.ContainsObject(obj);
			}

			public IEnumerator<IActiveStateToggled> GetEnumerator()
			{
				return _wct._toggles.Keys.GetEnumerator();
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
			void ICollection<IActiveStateToggled>.CopyTo(IActiveStateToggled[] array, int arrayIndex)
			{
				if (array == null)
					throw new ArgumentNullException(nameof(array));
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
			/// Although public, Remove always throws, as do Add and Clear, matching IsReadOnly
			/// returning true.
			/// </summary>
			public bool Remove(IActiveStateToggled item)
			{
				throw new NotSupportedException();
			}
			void ICollection<IActiveStateToggled>.Clear()
			{
				throw new NotSupportedException();
			}
		}
		public partial class ToggleCollection : System.Collections.IEnumerable, ICollection<IToggle>
		{
			public int Count { get { return _wct.Count; } }

			bool ICollection<IToggle>.IsReadOnly { get { return true; } }

			public ToggleCollection(ActiveStateToggleCollection wct)
			{
				if (wct == null)
					throw new ArgumentNullException(nameof(wct));

				_wct = wct;
			}

			public bool Contains(IToggle toggle)
			{
				if (toggle == null)
					throw new ArgumentNullException(nameof(toggle));

				// This is a linear scan over all entries, because the dictionary is keyed by
				// object, not by toggle.
				return _wct._toggles.Values.Any(twc => twc.Toggle == toggle);
			}
			public IEnumerator<IToggle> GetEnumerator()
			{
				foreach (ToggleWithCallback twc in _wct._toggles.Values)
				{
					yield return twc.Toggle;
				}
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
			void ICollection<IToggle>.CopyTo(IToggle[] array, int arrayIndex)
			{
				if (array == null)
					throw new ArgumentNullException(nameof(array));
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
		}
	}
	public partial class XorToggle : BaseToggle
	{
		public XorToggle(params IToggle[] toggles) : base()
		{
			if(toggles == null)
			{
				throw new ArgumentNullException(nameof(toggles));
			}

			// The toggles are copied, so later changes to the caller's array do not affect this
			// toggle.
			_toggles = new IToggle[toggles.Length];

			for(int i = 0;i < toggles.Length; ++i)
			{
				IToggle toggle = toggles[i];

				_toggles[i] = toggle ?? throw new ArgumentException($"The specified toggle at index {i} is null.");

				WeakEventHandler.Subscribe<IToggle, EventArgs>(toggle, nameof(toggle.IsOnChanged), OnToggleIsOnChanged, false);
			}

			// Computes the initial state. The handler ignores its arguments, so null is passed for
			// both.
			OnToggleIsOnChanged(null, null);
		}

		private void OnToggleIsOnChanged(object sender, EventArgs e)
		{
			// This means exactly one, not odd parity. States on, off, off give true; on, off, on
			// give false; three toggles all on give false; an empty list gives false.
			IsOn = _toggles.Count(t => t.IsOn) == 1;
		}
	}
}
