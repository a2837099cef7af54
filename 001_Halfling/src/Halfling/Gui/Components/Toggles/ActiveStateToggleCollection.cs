using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Halfling.Events;

namespace Halfling.Gui.Components.Toggles
{

	/// <summary>
	/// Provides a collection of objects, each attached to an IToggle, such that the IActiveStateToggle in the ActiveStateToggleCollection will be set to the ActiveStateToggleCollection's corresponding IToggle's value. The object and
	/// toggle are also associated together for easy retrieval. The type of collection is a Dictionary of pairs. The IToggle is attached to the object such that whenever the IToggle changes, the object's Active property changes
	/// to reflect.
	/// </summary>
	public class ActiveStateToggleCollection : IEnumerable<KeyValuePair<IActiveStateToggled, IToggle>>, IDictionary<IActiveStateToggled, IToggle>
	{
		/// <summary>
		/// Returns the number of object-toggle pairs in the collection.
		/// </summary>
		public int Count
		{
			get { return _toggles.Count; }
		}
		/// <summary>
		/// Returns the IToggle attached to the specified object. The specified object must be contained in the collection. To determine if the object is in the collection, use ContainsObject.
		/// </summary>
		public IToggle this[IActiveStateToggled obj]
		{
			get { return _toggles[obj].Toggle; }
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (TryGetToggle(obj, out IToggle inCollection))
				{
					if (!ReferenceEquals(inCollection, value))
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
		/// <summary>
		/// Always returns false.
		/// </summary>
		bool ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.IsReadOnly
		{
			get { return false; }
		}
		/// <summary>
		/// Returns the list of objects in this ActiveStateToggleCollection.
		/// </summary>
		ICollection<IActiveStateToggled> IDictionary<IActiveStateToggled, IToggle>.Keys
		{
			get { return Objects; }
		}
		/// <summary>
		/// Returns the list of toggles in this ActiveStateToggleCollection.
		/// </summary>
		ICollection<IToggle> IDictionary<IActiveStateToggled, IToggle>.Values
		{
			get { return Toggles; }
		}

		/// <summary>
		/// Returns the list of objects in this ActiveStateToggleCollection.
		/// </summary>
		public ObjectCollection Objects { get; }
		/// <summary>
		/// Returns the list of toggles in this ActiveStateToggleCollection.
		/// </summary>
		public ToggleCollection Toggles { get;  }

		/// <summary>
		/// Constructs an empty ActiveStateToggleCollection.
		/// </summary>
		public ActiveStateToggleCollection()
		{
			_toggles = new Dictionary<IActiveStateToggled, ToggleWithCallback>();
			Objects = new ObjectCollection(this);
			Toggles = new ToggleCollection(this);
		}
		/// <summary>
		/// Constructs an ActiveStateToggleCollection as a copy of another
		/// collection of objects and associated toggles. This method is useful
		/// for constructing an ActiveStateToggleCollection from a Dictionary.
		/// </summary>
		public ActiveStateToggleCollection(IEnumerable<KeyValuePair<IActiveStateToggled, IToggle>> copyFrom) : this()
		{
			if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));
			foreach (var (obj, toggle) in copyFrom)
			{
				Add(obj, toggle);
			}
		}

		/// <summary>
		/// Adds a pair of the specified object and its associated toggle.
		/// </summary>
		/// <param name="obj">The object to add.</param>
		/// <param name="toggle">The toggle to attach to the object.</param>
		public void Add(IActiveStateToggled obj, IToggle toggle)
		{
			if (obj == null) throw new ArgumentNullException(nameof(obj));
			if (toggle == null) throw new ArgumentNullException(nameof(toggle));
			if (_toggles.ContainsKey(obj))
				throw new ArgumentException(
					$"The specified component has already been added to the {nameof(ActiveStateToggleCollection)} collection."
				);
			var callback = WeakEventHandler<EventArgs>.Create(
				(sender, args) => obj.Active = toggle.IsOn,
				e => { toggle.IsOnChanged -= e; }
			);
			toggle.IsOnChanged += callback;
			_toggles.Add(obj, new ToggleWithCallback(toggle, callback));
			obj.Active = toggle.IsOn;
		}
		/// <summary>
		/// Adds a pair of the specified object and its associated toggle using a Key-Value pair.
		/// </summary>
		/// <param name="objTogglePair">The object-toggle pair to add to the collection.</param>
		void ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.Add(KeyValuePair<IActiveStateToggled, IToggle> objTogglePair)
		{
			Add(objTogglePair.Key, objTogglePair.Value);
		}

		/// <summary>
		/// Removes an object and its associated toggle from the collection.
		/// </summary>
		/// <param name="obj">The object to remove from the collection.</param>
		/// <returns>Returns true if the object was removed from the collection, or false if the object was not a member of the collection.</returns>
		public bool Remove(IActiveStateToggled obj)
		{
			if (_toggles.TryGetValue(obj, out ToggleWithCallback twc))
			{
				twc.Toggle.IsOnChanged -= twc.Callback;
				_toggles.Remove(obj);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Removes an object-toggle pair from this ActiveStateToggleCollection using Key-Value pairs. If the pair's object isn't associated precisely to the pair's toggle,
		/// the object won't be removed from the collection and true won't be returned.
		/// </summary>
		/// <param name="objTogglePair">The object-toggle pair to remove from the collection.</param>
		/// <returns>Returns true if the object and its specified associated toggle were removed from the collection, or false if the object wasn't a member of the collection or
		/// the object's associated toggle isn't the same as the specified toggle in the KeyValuePair.</returns>
		bool ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.Remove(KeyValuePair<IActiveStateToggled, IToggle> objTogglePair)
		{
			if (((ICollection<KeyValuePair<IActiveStateToggled, IToggle>>)this).Contains(objTogglePair))
			{
				Remove(objTogglePair.Key);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears the collection of objects and their associated toggles.
		/// </summary>
		public void Clear()
		{
			foreach (var twc in _toggles.Values)
			{
				twc.Toggle.IsOnChanged -= twc.Callback;
			}
			_toggles.Clear();
		}

		/// <summary>
		/// Determines if the specified object is in the collection.
		/// </summary>
		/// <returns>Returns true if the Specified object is in the collection, otherwise returns false.</returns>
		public bool ContainsObject(IActiveStateToggled obj)
		{
			return _toggles.ContainsKey(obj);
		}
		/// <summary>
		/// Determines if the specified object is in the collection.
		/// </summary>
		/// <param name="key">The object to search for.</param>
		/// <returns>Returns true if the specified object is in the collection, otherwise returns false.</returns>
		bool IDictionary<IActiveStateToggled, IToggle>.ContainsKey(IActiveStateToggled key)
		{
			return ContainsObject(key);
		}
		/// <summary>
		/// Determines if the object of this object-toggle pair is associated with the toggle of the object-toggle pair.
		/// </summary>
		/// <param name="objTogglePair">The object-toggle pair containing the object and toggle to search for.</param>
		/// <returns>Returns true if the object-toggle pair's object exists in the collection with that exact object-toggle association, otherwise returns false.</returns>
		bool ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.Contains(KeyValuePair<IActiveStateToggled, IToggle> objTogglePair)
		{
			return _toggles.TryGetValue(objTogglePair.Key, out ToggleWithCallback twc) && ReferenceEquals(objTogglePair.Value, twc.Toggle);
		}

		/// <summary>
		/// Attempts to get the IToggle associated with the specified object. Returns true upon success, or false if an associated
		/// IToggle couldn't be found.
		/// </summary>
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
		/// <summary>
		/// Attempts to get the IToggle associated with the specified object. Returns true upon success, or false if an associated
		/// IToggle couldn't be found.
		/// </summary>
		bool IDictionary<IActiveStateToggled, IToggle>.TryGetValue(IActiveStateToggled obj, out IToggle toggle)
		{
			return TryGetToggle(obj, out toggle);
		}

		/// <summary>
		/// Provides an enumerator for this ActiveStateToggleCollection that provides one-by-one access to the collection's pairs of objects and toggles.
		/// </summary>
		public IEnumerator<KeyValuePair<IActiveStateToggled, IToggle>> GetEnumerator()
		{
			foreach (var (obj, twc) in _toggles) yield return new KeyValuePair<IActiveStateToggled, IToggle>(obj, twc.Toggle);
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Copies the objet-toggle pairs of this collection to the specified array.
		/// </summary>
		void ICollection<KeyValuePair<IActiveStateToggled, IToggle>>.CopyTo(KeyValuePair<IActiveStateToggled, IToggle>[] array, int arrayIndex)
		{
			if (array == null) throw new ArgumentNullException(nameof(array));
			foreach (var objTogglePair in this)
			{
				array[arrayIndex] = objTogglePair;
				arrayIndex++;
			}
		}

		/// <summary>
		/// Sets the Active state of each object in this ActiveStateToggleCollection to the IsOn state of each Toggle in this ActiveStateToggleCollection.
		/// </summary>
		public void RefreshAll()
		{
			foreach (var (obj, twc) in _toggles)
				obj.Active = twc.Toggle.IsOn;
		}

		#region Variables

		/// <summary>
		/// Holds a toggle and its callback function for when its IsOn state changes. The callback is used to
		/// unregister from its associated toggle's IsOnChanged event.
		/// </summary>
		private class ToggleWithCallback
		{
			/// <summary>
			/// The toggle attached to an object.
			/// </summary>
			public IToggle Toggle { get; }
			/// <summary>
			/// The callback registered to the toggle's IsOnChanged event.
			/// </summary>
			public EventHandler<EventArgs> Callback { get; }

			public ToggleWithCallback(IToggle toggle, EventHandler<EventArgs> callback)
			{
				Toggle = toggle;
				Callback = callback;
			}
		}

		/// <summary>
		/// Holds a dictionary of objects and their toggles.
		/// </summary>
		private readonly Dictionary<IActiveStateToggled, ToggleWithCallback> _toggles;

		#endregion

		#region Embedded Types
		/// <summary>
		/// Provides an ICollection instance acting as a proxy for an ActiveStateToggleCollection's objects. The proxy exposes only selective members that behave predictably and are safe to use.
		/// </summary>
		public class ObjectCollection : ICollection<IActiveStateToggled>
		{
			/// <summary>
			/// Returns the number of objects in this ObjectCollection.
			/// </summary>
			public int Count
			{
				get { return _wct.Count; }
			}
			/// <summary>
			/// Always returns true.
			/// </summary>
			bool ICollection<IActiveStateToggled>.IsReadOnly
			{
				get { return true; }
			}

			/// <summary>
			/// Constructs an ObjectCollection that wraps the objects of the given ActiveStateToggleCollection.
			/// </summary>
			public ObjectCollection(ActiveStateToggleCollection wct)
			{
				if (wct == null) throw new ArgumentNullException(nameof(wct));
				_wct = wct;
			}

			/// <summary>
			/// Determines if the specified object is in this collection.
			/// </summary>
			/// <param name="obj">The object to search for.</param>
			/// <returns>Returns true if the specified object is in this collection, otherwise returns false.</returns>
			public bool Contains(IActiveStateToggled obj)
			{
				return _wct.ContainsObject(obj);
			}

			/// <summary>
			/// Provides an enumerator for this collection's objects.
			/// </summary>
			public IEnumerator<IActiveStateToggled> GetEnumerator()
			{
				return _wct._toggles.Keys.GetEnumerator();
			}
			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// Copies the objects of this collection to the specified array.
			/// </summary>
			void ICollection<IActiveStateToggled>.CopyTo(IActiveStateToggled[] array, int arrayIndex)
			{
				if (array == null) throw new ArgumentNullException(nameof(array));
				foreach (var obj in this)
				{
					array[arrayIndex] = obj;
					arrayIndex++;
				}
			}

			/// <summary>
			/// This operation is not supported by the ObjectCollection and always throws a NotSupportedException.
			/// </summary>
			void ICollection<IActiveStateToggled>.Add(IActiveStateToggled item)
			{
				throw new NotSupportedException();
			}
			/// <summary>
			/// This operation is not supported by the ObjectCollection and always throws a NotSupportedException.
			/// </summary>
			public bool Remove(IActiveStateToggled item)
			{
				throw new NotSupportedException();
			}
			/// <summary>
			/// This operation is not supported by the ObjectCollection and always throws a NotSupportedException.
			/// </summary>
			void ICollection<IActiveStateToggled>.Clear()
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Holds the collection whose objects are exposed.
			/// </summary>
			private readonly ActiveStateToggleCollection _wct;
		}

		/// <summary>
		/// Provides an ICollection instance acting as a proxy for an ActiveStateToggleCollection's toggles. The proxy exposes only selective members that behave predictably and are safe to use.
		/// </summary>
		public class ToggleCollection : ICollection<IToggle>
		{
			/// <summary>
			/// Returns the number of toggles in the collection.
			/// </summary>
			public int Count
			{
				get { return _wct.Count; }
			}
			/// <summary>
			/// Always returns true.
			/// </summary>
			bool ICollection<IToggle>.IsReadOnly
			{
				get { return true; }
			}

			/// <summary>
			/// Constructs a new ToggleCollection that wraps the toggles of the given ActiveStateToggleCollection.
			/// </summary>
			public ToggleCollection(ActiveStateToggleCollection wct)
			{
				if (wct == null) throw new ArgumentNullException(nameof(wct));
				_wct = wct;
			}

			/// <summary>
			/// Determines if this collection contains the specified toggle.
			/// </summary>
			public bool Contains(IToggle toggle)
			{
				if (toggle == null) throw new ArgumentNullException(nameof(toggle));
				return _wct._toggles.Values.Any(twc => ReferenceEquals(twc.Toggle, toggle));
			}

			/// <summary>
			/// Provides an enumerator for this ToggleCollection's toggles.
			/// </summary>
			public IEnumerator<IToggle> GetEnumerator()
			{
				foreach (var twc in _wct._toggles.Values) yield return twc.Toggle;
			}
			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// Copies the toggles of this collection to the specified array.
			/// </summary>
			void ICollection<IToggle>.CopyTo(IToggle[] array, int arrayIndex)
			{
				if (array == null) throw new ArgumentNullException(nameof(array));
				foreach (var toggle in this)
				{
					array[arrayIndex] = toggle;
					arrayIndex++;
				}
			}

			/// <summary>
			/// This operation is not supported by the ToggleCollection and always throws a NotSupportedException.
			/// </summary>
			void ICollection<IToggle>.Add(IToggle item)
			{
				throw new NotSupportedException();
			}
			/// <summary>
			/// This operation is not supported by the ToggleCollection and always throws a NotSupportedException.
			/// </summary>
			bool ICollection<IToggle>.Remove(IToggle item)
			{
				throw new NotSupportedException();
			}
			/// <summary>
			/// This operation is not supported by the ToggleCollection and always throws a NotSupportedException.
			/// </summary>
			void ICollection<IToggle>.Clear()
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Holds the collection whose toggles are exposed.
			/// </summary>
			private readonly ActiveStateToggleCollection _wct;
		}
		#endregion
	}
}
