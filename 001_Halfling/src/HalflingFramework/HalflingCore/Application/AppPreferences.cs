using Halfling.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Application;

/// <summary>
/// A serializable dictionary for storing user defined application preferences/settings.
/// </summary>
[ReflectiveSerialization(Explicit = true,InvokeDefaultConstructor = false)]
public class AppPreferences : IDictionary<string, object>
{
	private Dictionary<string, object> _prefs;

	/// <summary>
	/// Initializes a new instance of the <see cref="AppPreferences"/> class.
	/// </summary>
	public AppPreferences() => _prefs = [];

	/// <inheritdoc/>
	public int Count => _prefs.Count;

	/// <inheritdoc/>
	bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

	/// <inheritdoc/>
	object IDictionary<string, object>.this[string key] { get => _prefs[key]; set => _prefs[key] = value; }

	/// <inheritdoc/>
	ICollection<string> IDictionary<string, object>.Keys => _prefs.Keys;

	/// <inheritdoc/>
	public Dictionary<string, object>.KeyCollection Keys => _prefs.Keys;

	/// <inheritdoc/>
	ICollection<object> IDictionary<string, object>.Values => _prefs.Values;

	/// <summary>
	/// Sets a value.
	/// </summary>
	/// <param name="key">The key to which the value will be assigned.</param>
	/// <param name="value">The value.</param>
	public void Set(string key, object value)
	{
		_prefs[key] = value;
	}

	/// <inheritdoc cref="IDictionary{TKey, TValue}.Add(TKey, TValue)"/>
	void IDictionary<string, object>.Add(string key, object value)
	{
		_prefs.Add(key, value);
	}

	/// <inheritdoc/>
	void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
	{
		_prefs.Add(item.Key, item.Value);
	}

	/// <summary>
	/// Removes the preference value with the specified key.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns><see langword="true"/>, if the value was removed; otherwise <see langword="false"/> is returned.</returns>
	public bool Remove(string key)
	{
		return _prefs.Remove(key);
	}

	/// <inheritdoc/>
	bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
	{
		if (_prefs.TryGetValue(item.Key, out object value) && object.Equals(value, item.Value))
		{
			_prefs.Remove(item.Key);
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Removes all preferences.
	/// </summary>
	public void Clear()
	{
		_prefs.Clear();
	}

	/// <inheritdoc/>
	public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
	{
		return _prefs.GetEnumerator();
	}

	/// <inheritdoc/>
	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	/// <summary>
	/// Determines whether the preferences contain the specified key.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns><see langword="true" />, if the key exists; otherwise, <see langword="false" />.</returns>
	public bool ContainsKey(string key)
	{
		return _prefs.ContainsKey(key);
	}

	/// <inheritdoc/>
	bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
	{
		return _prefs.TryGetValue(item.Key, out object val) && object.Equals(val, item.Value);
	}

	/// <summary>
	/// Gets an untyped value.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns>The value.</returns>
	/// <exception cref="KeyNotFoundException">The key does not exist in the preferences.</exception>
	public object Get(string key)
	{
		return _prefs[key];
	}

	/// <summary>
	/// Gets an untyped value and returns the specified default value if the key is not present.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <param name="defaultValue">The default value that is returned when the key does not exist.</param>
	/// <returns>The value, or the specified default value if the key does not exist.</returns>
	public object Get(string key, object defaultValue)
	{
		if (_prefs.TryGetValue(key, out object val))
			return val;
		else
		{
			Set(key, defaultValue);
			return defaultValue;
		}
	}

	/// <summary>
	/// Gets a typed value.
	/// </summary>
	/// <typeparam name="T">The expected type of the value.</typeparam>
	/// <param name="key">The key.</param>
	/// <returns>The value.</returns>
	/// <exception cref="KeyNotFoundException">The key does not exist, or the value is not of the expected
	/// type.</exception>
	public T Get<T>(string key)
	{
		object val = _prefs[key];
		if (val is T || (val == null && !typeof(T).IsValueType))
			return (T)val;
		else
			throw new KeyNotFoundException($"The value associated with key '{key}' is not of type '{typeof(T)}'.");
	}

	/// <summary>
	/// Gets a typed value and returns the specified default value if the key is not present, or the value is not
	/// of the expected type.
	/// </summary>
	/// <typeparam name="T">The expected type of the value.</typeparam>
	/// <param name="key">The key.</param>
	/// <param name="defaultValue">The default value that is returned when the key does not exist, or the value is
	/// not of the expected type.</param>
	/// <returns>The value, or the specified default value if the key does not exist, or the value is not of the
	/// expected type.</returns>
	public T Get<T>(string key, T defaultValue)
	{
		if (_prefs.TryGetValue(key, out object val) && (val is T || (val == null && !typeof(T).IsValueType)))
			return (T)val;
		else
		{
			Set(key, defaultValue);
			return defaultValue;
		}
	}

	/// <summary>
	/// Gets a typed value and executes the specified default value generator if the key is not present, or the
	/// value is not of the expected type.
	/// </summary>
	/// <typeparam name="T">The expected type of the value.</typeparam>
	/// <param name="key">The key.</param>
	/// <param name="defaultValueGenerator">A function without parameters returning a default value that is 
	/// assigned and returned when the key does not exist, or the value is not of the expected type.</param>
	/// <returns>The value, or the default value returned by the specified default value function if the key 
	/// does not exist, or the value is not of the expected type.</returns>
	public T Get<T>(string key, Func<T> defaultValueGenerator)
	{
		if (defaultValueGenerator is null)
			throw new ArgumentNullException(nameof(defaultValueGenerator));

		if (_prefs.TryGetValue(key, out object val) && (val is T || (val == null && !typeof(T).IsValueType)))
			return (T)val;
		else
		{
			T value = defaultValueGenerator();
			Set(key, value);
			return value;
		}
	}

	/// <summary>
	/// Tries to get an untyped value.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <param name="value">Variable to save the value into if the key was found.</param>
	/// <returns><see langword="true" />, if the key was found in the preferences, and the value was retrieved;
	/// otherwise, <see langword="false" />.</returns>
	public bool TryGet(string key, out object value)
	{
		return _prefs.TryGetValue(key, out value);
	}

	/// <summary>
	/// Tries to get a typed value.
	/// </summary>
	/// <typeparam name="T">The expected type of the value.</typeparam>
	/// <param name="key">The key.</param>
	/// <param name="value">Variable to save the value into if the key was found and the value is of the
	/// correct type.</param>
	/// <returns><see langword="true" />, if the key exists and the value is of the expected type, and the
	/// value was retrieved; otherwise <see langword="false" />.</returns>
	public bool TryGet<T>(string key, out T value)
	{
		if (_prefs.TryGetValue(key, out object val) && (val is T || (val == null && !typeof(T).IsValueType)))
		{
			value = (T)val;
			return true;
		}
		else
		{
			value = default;
			return false;
		}
	}

	/// <inheritdoc cref="IDictionary{TKey, TValue}.TryGetValue(TKey, out TValue)"/>
	bool IDictionary<string, object>.TryGetValue(string key, out object value)
	{
		return _prefs.TryGetValue(key, out value);
	}

	/// <inheritdoc/>
	void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
	{
		((ICollection<KeyValuePair<string, object>>)_prefs).CopyTo(array, arrayIndex);
	}

}
