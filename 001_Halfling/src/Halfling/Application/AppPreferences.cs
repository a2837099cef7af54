/*
 * Keeps application preferences as string keys mapped to arbitrary objects, all held in the single
 * dictionary _prefs, which every member reads or writes directly. The full IDictionary contract is
 * offered, mostly through explicit interface members, while callers of the class itself get Set,
 * typed and untyped Get overloads, and TryGet. Get overloads that take a default write it back
 * into the dictionary when the key is missing, and the typed ones also when the stored value has
 * the wrong type. So the first read of an absent preference also creates it.
 */
using Halfling.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Application
{
    [ReflectiveSerialization(Explicit = true, InvokeDefaultConstructor = false)]
    public partial class AppPreferences : IDictionary<string, object>
    {
        public int Count => _prefs.Count;

        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

        object IDictionary<string, object>.this[string key] { get => _prefs[key]; set => _prefs[key] = value; }
        ICollection<string> IDictionary<string, object>.Keys => _prefs.Keys;
        /// <summary>
        /// Returns the dictionary's own live key view, so keys added or removed later show up in
        /// it.
        /// </summary>
        public Dictionary<string, object>.KeyCollection Keys => _prefs.Keys;
        ICollection<object> IDictionary<string, object>.Values => _prefs.Values;

        /// <summary>
        /// Overwrites any existing entry, unlike the interface Add below, which goes to
        /// Dictionary.Add and throws on a duplicate key.
        /// </summary>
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

        public bool Remove(string key)
        {
            return _prefs.Remove(key);
        }

        /// <summary>
        /// Removes the pair only when the key exists and its stored value equals item.Value by
        /// Object.Equals, so a matching key with another value is left in place.
        /// </summary>
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
        {
            if (_prefs.TryGetValue(item.Key, out object value) && Object.Equals(value, item.Value))
            {
                _prefs.Remove(item.Key);
                return true;
            }
            return false;
        }

        public void Clear()
        {
            _prefs.Clear();
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _prefs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool ContainsKey(string key)
        {
            return _prefs.ContainsKey(key);
        }
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
        {
            return _prefs.TryGetValue(item.Key, out object value) && Object.Equals(value, item.Value);
        }

        public object Get(string key)
        {
            return _prefs[key];
        }
        public object Get(string key, object defaultValue)
        {
            if (_prefs.TryGetValue(key, out object value))
            {
                return value;
            }
            Set(key, defaultValue);
            return defaultValue;
        }
        /// <summary>
        /// A missing key throws from the dictionary indexer; a present value that is not a T throws
        /// KeyNotFoundException too. A stored null counts as a match only when T is not a value
        /// type.
        /// </summary>
        public T Get<T>(string key)
        {
            object value = _prefs[key];
            if ((value == null && !typeof(T).IsValueType) || value is T)
            {
                return (T)value;
            }
            throw new KeyNotFoundException($"The value associated with key '{key}' is not of type '{typeof(T)}'.");
        }
        /// <summary>
        /// A value of the wrong type is replaced: with "volume" holding the string "loud",
        /// Get&lt;int&gt;("volume", 5) fails the type test, stores 5 and returns 5.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            if (_prefs.TryGetValue(key, out object value) && ((value == null && !typeof(T).IsValueType) || value is T))
            {
                return (T)value;
            }
            Set(key, defaultValue);
            return defaultValue;
        }
        /// <summary>
        /// The generator runs only when the lookup misses or the type test fails, and its result is
        /// stored, so later calls find it without calling the generator again.
        /// </summary>
        public T Get<T>(string key, Func<T> defaultValueGenerator)
        {
            if (defaultValueGenerator == null)
            {
                throw new ArgumentNullException(nameof(defaultValueGenerator));
            }
            if (_prefs.TryGetValue(key, out object value) && ((value == null && !typeof(T).IsValueType) || value is T))
            {
                return (T)value;
            }
            T defaultValue = defaultValueGenerator();
            Set(key, defaultValue);
            return defaultValue;
        }

        public bool TryGet(string key, out object value)
        {
            return _prefs.TryGetValue(key, out value);
        }
        /// <summary>
        /// Gives false and default(T) both when the key is missing and when the value has another
        /// type; unlike the Get overloads with defaults, it never writes.
        /// </summary>
        public bool TryGet<T>(string key, out T value)
        {
            if (_prefs.TryGetValue(key, out object objValue) && ((objValue == null && !typeof(T).IsValueType) || objValue is T))
            {
                value = (T)objValue;
                return true;
            }
            value = default;
            return false;
        }
        bool IDictionary<string, object>.TryGetValue(string key, out object value)
        {
            return _prefs.TryGetValue(key, out value);
        }

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            (_prefs as ICollection<KeyValuePair<string, object>>).CopyTo(array, arrayIndex);
        }

        public AppPreferences()
        {
            _prefs = new Dictionary<string, object>();
        }
    }
}
