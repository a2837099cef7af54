using Halfling.Graphics;
using Halfling.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Application
{
    [SerializeContent(Explicit = true, InvokeDefaultConstructor = false)]
    public class AppPreferences : IDictionary<string, object>
    {
        #region Internal Fields

        [Serial(Alias = "")]
        private Dictionary<string, object> _prefs;

        #endregion Internal Fields

        #region IDictionary Implementation

        /// <summary>
        /// Gets the amount of key-value pairs stored.
        /// </summary>
        public int Count => _prefs.Count;
        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

        object IDictionary<string, object>.this[string key]
        {
            get => _prefs[key];
            set => _prefs[key] = value;
        }
        ICollection<string> IDictionary<string, object>.Keys => _prefs.Keys;
        /// <summary>
        /// A collection of all the preferences' keys.
        /// </summary>
        public Dictionary<string, object>.KeyCollection Keys => _prefs.Keys;
        ICollection<object> IDictionary<string, object>.Values => _prefs.Values;

        /// <summary>
        /// Sets or replaces a key-value pair. Alias for IDictionary[key] = value.
        /// </summary>
        /// <param name="key">The key of the value to set.</param>
        /// <param name="value">The value to assign.</param>
        public void Set(string key, object value) => _prefs[key] = value;
        void IDictionary<string, object>.Add(string key, object value) => _prefs.Add(key, value);
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => _prefs.Add(item.Key, item.Value);
        /// <summary>
        /// Removes a pair that has the key provided.
        /// </summary>
        /// <param name="key">The key of the pair to be removed.</param>
        /// <returns>True if a pair with the key could be found and removed. False otherwise.</returns>
        public bool Remove(string key) => _prefs.Remove(key);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
        {
            object value;
            if (_prefs.TryGetValue(item.Key, out value) && object.Equals(value, item.Value))
            {
                _prefs.Remove(item.Key);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears all the key-value pairs.
        /// </summary>
        public void Clear() => _prefs.Clear();

        /// <summary>
        /// Gets an enumerator over the key-value pairs.
        /// </summary>
        /// <returns>An IEnumerator of KeyValuePairs with strings as keys and objects as values.</returns>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _prefs.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Answers if the AppPreferences contains a key-value pair with the key.
        /// </summary>
        /// <param name="key">The key to be checked.</param>
        /// <returns>True if there is a key-value pair with the key. False otherwise.</returns>
        public bool ContainsKey(string key) => _prefs.ContainsKey(key);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
        {
            object value;
            return _prefs.TryGetValue(item.Key, out value) && object.Equals(value, item.Value);
        }

        /// <summary>
        /// Gets a value if it exists.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <returns>The value if it's present.</returns>
        /// <exception cref="KeyNotFoundException">Thrown if no value could be found.</exception>
        public object Get(string key) => _prefs[key];
        /// <summary>
        /// Gets a value if it exists. If not, assigns it the default value provided.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <param name="defaultValue">The value to assign if a value isn't present.</param>
        /// <returns>The value if it is present, or the default value provided.</returns>
        public object Get(string key, object defaultValue)
        {
            object value;
            if (_prefs.TryGetValue(key, out value))
                return value;
            else
            {
                Set(key, defaultValue);
                return defaultValue;
            }
        }
        /// <summary>
        /// Gets a value if it exists and is of the generic type provided.
        /// </summary>
        /// <typeparam name="T">The type of the value to retrieve.</typeparam>
        /// <param name="key">The key of the value to get.</param>
        /// <returns>The value if it is present and is of the generic type provided.</returns>
        /// <exception cref="KeyNotFoundException">Thrown when no value would be found or the value found isn't of type 'T'.</exception>
        public T Get<T>(string key)
        {
            var value = _prefs[key];
            if (value is T || (value is null && !typeof(T).IsValueType))
            {
                return (T)value;
            }
            throw new KeyNotFoundException($"The value associated with key '{key}' is not of type '{typeof(T)}'.");
        }
        /// <summary>
        /// Gets a value. If it is not present, a default value is assigned and returned instead.
        /// </summary>
        /// <typeparam name="T">The type of the value to get and the default value provided.</typeparam>
        /// <param name="key">The key of the value to get.</param>
        /// <param name="defaultValue">The value to assign if a value isn't present.</param>
        /// <returns>The value if it is present, or the default value provided.</returns>
        public T Get<T>(string key, T defaultValue)
        {
            object value;
            if (_prefs.TryGetValue(key, out value))
            {
                if (value is T || (value is null && !typeof(T).IsValueType))
                {
                    return (T)value;
                }
            }
            Set(key, defaultValue);
            return defaultValue;
        }
        /// <summary>
        /// Gets a value. If it is not present, a default value generator inkoved to which a default value is assigned and returned.
        /// </summary>
        /// <typeparam name="T">The type of the value to get and the default value generator to be provided.</typeparam>
        /// <param name="key">The key of the value to get.</param>
        /// <param name="defaultValueGenerator">The method that generates the default value to assign, should the value be not present.</param>
        /// <returns>The value if it is present, otherwise a newly generated default value by the default value generator provided.</returns>
        public T Get<T>(string key, Func<T> defaultValueGenerator)
        {
            if (defaultValueGenerator is null)
                throw new ArgumentNullException(nameof(defaultValueGenerator));
            object value;
            if (_prefs.TryGetValue(key, out value))
            {
                if (value is T || (value is null && !typeof(T).IsValueType))
                {
                    return (T)value;
                }
            }
            T _defaultValue = defaultValueGenerator.Invoke();
            Set(key, _defaultValue);
            return _defaultValue;
        }

        /// <summary>
        /// Tries to get the value associated with the key provided.
        /// </summary>
        /// <param name="key">The key of the value.</param>
        /// <param name="value">When this method returns, contains the value associated with key if present, or a default if not. This parameter is passed uninitialized.</param>
        /// <returns>True if the value is present, and false otherwise.</returns>
        public bool TryGet(string key, out object value) => _prefs.TryGetValue(key, out value);
        /// <summary>
        /// Tries to get the value associated with the key provided that is also the generic type provided.
        /// </summary>
        /// <typeparam name="T">The type that the value must be.</typeparam>
        /// <param name="key">The key of the value.</param>
        /// <param name="value">When this method returns, contains the value associated with key if it's the right type, or a default if not. This parameter is passed uninitialized.</param>
        /// <returns>True if the value is present and is of type 'T', and false otherwise.</returns>
        public bool TryGet<T>(string key, out T value)
        {
            object val;
            if (_prefs.TryGetValue(key, out val))
            {
                if(val is T || (val is null && !typeof(T).IsValueType))
                {
                    value = (T)val;
                    return true;
                }
            }
            value = default;
            return false;
        }
        bool IDictionary<string, object>.TryGetValue(string key, out object value) => _prefs.TryGetValue(key, out value);

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
            => (_prefs as ICollection<KeyValuePair<string, object>>).CopyTo(array, arrayIndex);

        #endregion IDictionary Implementation

        #region Constructors

        /// <summary>
        /// Creates an AppPreferences with an empty preferences dictionary.
        /// </summary>
        public AppPreferences()
        {
            _prefs = new Dictionary<string, object>();
        }

        #endregion Constructors
    }
}
