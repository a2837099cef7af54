using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Extensions;
using Halfling.Serialization;

namespace Halfling.Application
{
	/// <summary>Provides easy access to a dictionary of application preferences in fundamental format</summary>
	[ReflectiveSerializable(Explicit = true, InvokeDefaultConstructor = false)]
	public class AppPreferences : IDictionary<string, object>, IEnumerable
	{
		/// <summary>Gets the number of key/value pairs contained within the preferences</summary>
		public int Count => _prefs.Count;

		bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

		object IDictionary<string, object>.this[string key]
		{
			get => _prefs[key];
			set => _prefs[key] = value;
		}

		ICollection<string> IDictionary<string, object>.Keys => _prefs.Keys;
		ICollection<object> IDictionary<string, object>.Values => _prefs.Values;

		/// <summary>Sets the preference for the specified key to the specified value</summary>
		/// <param name="key">The name of the preference</param>
		/// <param name="value">The value of the preference</param>
		/// <exception cref="ArgumentNullException">
		///     <paramref name="key" /> is <see langword="null" />
		/// </exception>
		public void Set(string key, object value)
		{
			_prefs[key] = value;
		}

		void IDictionary<string, object>.Add(string key, object value)
		{
			_prefs.Add(key, value);
		}

		void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
		{
			_prefs.Add(item.Key, item.Value);
		}

		/// <summary>Removes the preference with the specified key</summary>
		/// <param name="key">The name of the preference to be removed</param>
		/// <returns>Whether the preference was removed</returns>
		/// <exception cref="ArgumentNullException">
		///     <paramref name="key" /> is <see langword="null" />
		/// </exception>
		public bool Remove(string key)
		{
			return _prefs.Remove(key);
		}

		bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
		{
			object value;
			if (_prefs.TryGetValue(item.Key, out value) && Equals(value, item.Value))
			{
				_prefs.Remove(item.Key);
				return true;
			}
			return false;
		}

		/// <summary>Removes all preferences.</summary>
		public void Clear()
		{
			_prefs.Clear();
		}

		/// <summary>Returns an enumerator that iterates through the preferences</summary>
		/// <returns>The enumerator</returns>
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return _prefs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>Determines whether the preferences contains a preference with the specified key</summary>
		/// <param name="key">The name of the preference to check for</param>
		/// <returns>Whether a preference with that name exists</returns>
		public bool ContainsKey(string key)
		{
			return _prefs.ContainsKey(key);
		}

		bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
		{
			object value;
			return _prefs.TryGetValue(item.Key, out value) && Equals(value, item.Value);
		}

		/// <summary>Gets a preference by name</summary>
		/// <param name="key">The name of the preference</param>
		/// <returns>The value of the preference</returns>
		public object Get(string key)
		{
			return _prefs[key];
		}

		/// <summary>Gets a preference by name, or stores and returns the default value if the preference cannot be found</summary>
		/// <param name="key">The name of the preference</param>
		/// <param name="defaultValue">The value to use if the preference cannot be found</param>
		/// <returns>The value of the preference</returns>
		public object Get(string key, object defaultValue)
		{
			object value;
			if (_prefs.TryGetValue(key, out value))
				return value;
			Set(key, defaultValue);
			return defaultValue;
		}

		/// <summary>Gets a preference by name, or throws an exception if the preference cannot be found or is not of the appropriate type</summary>
		/// <typeparam name="T">The type of the preference value</typeparam>
		/// <param name="key">The name of the preference</param>
		/// <returns>The casted value of the preference</returns>
		public T Get<T>(string key)
		{
			var value = _prefs[key];
			if (value is T || ((value == null) && !typeof(T).IsValueType))
				return (T) value;
			throw new KeyNotFoundException($"The value associated with key '{key}' is not of type '{typeof(T)}'.");
		}

		/// <summary>Gets a preference by name, or stores and returns the default value if the preference cannot be found or is not of the appropriate type</summary>
		/// <typeparam name="T">The type of the preference value</typeparam>
		/// <param name="key">The name of the preference</param>
		/// <param name="defaultValue">The value to use if the preference cannot be found or is not of the appropriate type</param>
		/// <returns>The casted value of the preference</returns>
		public T Get<T>(string key, T defaultValue)
		{
			object value;
			if (_prefs.TryGetValue(key, out value))
				if (value is T || ((value == null) && !typeof(T).IsValueType))
					return (T) value;
			Set(key, defaultValue);
			return defaultValue;
		}

		/// <summary>Gets a preference by name, or sets the value to default and returns false if the preference cannot be found</summary>
		/// <param name="key">The name of the preference</param>
		/// <param name="value">The casted value of the preference</param>
		/// <returns>Whether the preference was retrieved</returns>
		public bool TryGet(string key, out object value)
		{
			return _prefs.TryGetValue(key, out value);
		}

		/// <summary>Gets a preference by name, or sets the value to default and returns false if the preference cannot be found</summary>
		/// <typeparam name="T">The type of the preference value</typeparam>
		/// <param name="key">The name of the preference</param>
		/// <param name="value">The casted value of the preference</param>
		/// <returns>Whether the preference was found</returns>
		public bool TryGet<T>(string key, out T value)
		{
			object untypedValue;
			if (_prefs.TryGetValue(key, out untypedValue))
				if (untypedValue is T || ((untypedValue == null) && !typeof(T).IsValueType))
				{
					value = (T) untypedValue;
					return true;
				}
			value = default(T);
			return false;
		}

		bool IDictionary<string, object>.TryGetValue(string key, out object value)
		{
			return _prefs.TryGetValue(key, out value);
		}

		void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<string, object>>) _prefs).CopyTo(array, arrayIndex);
		}

		[Serial(Alias = "")]
		private readonly Dictionary<string, object> _prefs = new Dictionary<string, object>();
	}
}
