using System;
using System.Collections.Generic;

namespace Halfling.Input
{
	/// <summary>
	/// Base class for keyboard input devices.
	/// </summary>
	public abstract partial class Keyboard : IDisposable, IGenericInputDevice
	{
		public static IEnumerable<Key> Keys
		{
			get
			{
				foreach (var k in _keyValues)
					yield return k;
			}
		}

		#region Fields

		public bool IsDisabled { get { return _disabledCount > 0; } }

		static Keyboard()
		{
			_keyValues = (Key[])Enum.GetValues(typeof(Key));
		}

		protected Keyboard()
		{
			_genericButtons = new Dictionary<Key, GenericButton>();
			_tempKeys1 = new Key[1];
			_tempKeys2 = new Key[2];
			_tempKeys3 = new Key[3];
			ExclusiveModifiers = ModifierMask.All;
			_enabler = new KeyboardEnabler(this);
		}

		#endregion

		#region IDevice Members

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing) { }

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns true if all the given keys are currently down.
		/// </summary>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <returns>True if the keys are currently down, false otherwise.</returns>
		public bool KeysAreDown(Key key1, Key key2) { return KeysAreDown(true, key1, key2); }

		/// <summary>
		/// Returns true if all the given keys are currently down.
		/// </summary>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <param name="key3">The third key to check.</param>
		/// <returns>True if the keys are currently down, false otherwise.</returns>
		public bool KeysAreDown(Key key1, Key key2, Key key3) { return KeysAreDown(true, key1, key2, key3); }

		/// <summary>
		/// Returns true if the given keys are currently down.
		/// </summary>
		/// <param name="keys">The keys to check.</param>
		/// <returns>True if the keys are currently down, false otherwise.</returns>
		public bool KeysAreDown(params Key[] keys) { return KeysAreDown(true, keys); }

		/// <summary>
		/// Returns true if all the given keys are currently down.
		/// Allows more precise control over whether exclusive modifier will be ignored for the check, or not.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <returns>True if the keys are currently down, false otherwise.</returns>
		public bool KeysAreDown(bool exclusiveModifiers, Key key1, Key key2)
		{
            lock (_tempKeys2)
            {
                _tempKeys2[0] = key1;
                _tempKeys2[1] = key2;
                return KeysAreDown(exclusiveModifiers, _tempKeys2);
            }
		}
	
		/// <summary>
		/// Returns true if all the given keys are currently down.
		/// Allows more precise control over whether exclusive modifier will be ignored for the check, or not.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <param name="key3">The third key to check.</param>
		/// <returns>True if the keys are currently down, false otherwise.</returns>
		public bool KeysAreDown(bool exclusiveModifiers, Key key1, Key key2, Key key3)
		{
            lock (_tempKeys3)
            {
                _tempKeys3[0] = key1;
                _tempKeys3[1] = key2;
                _tempKeys3[2] = key3;
                return KeysAreDown(exclusiveModifiers, _tempKeys3);
            }
		}

		/// <summary>
		/// Returns true if the given key is currently down.
		/// </summary>
		/// <param name="key">The key to check.</param>
		/// <returns>True if the key is currently down, false otherwise.</returns>
		public bool KeyIsDown(Key key)
		{
            lock (_tempKeys1)
            {
                _tempKeys1[0] = key;
                return KeysAreDown(true, _tempKeys1);
            }
		}

		/// <summary>
		/// Returns true if the given key is currently down.
		/// Allows more precise control over whether exclusive modifier will be ignored for the check, or not.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key">The key to check.</param>
		/// <returns>True if the key is currently down, false otherwise.</returns>
		public bool KeyIsDown(bool exclusiveModifiers, Key key)
		{
            lock (_tempKeys1)
            {
                _tempKeys1[0] = key;
                return KeysAreDown(exclusiveModifiers, _tempKeys1);
            }
		}

		/// <summary>
		/// Returns true if all the given keys were down on the last poll.
		/// </summary>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <returns>True if the keys were down last poll, false otherwise.</returns>
		public bool KeysWereDown(Key key1, Key key2) { return KeysWereDown(true, key1, key2); }

		/// <summary>
		/// Returns true if all the given keys were down on the last poll.
		/// </summary>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <param name="key3">The third key to check.</param>
		/// <returns>True if the keys were down last poll, false otherwise.</returns>
		public bool KeysWereDown(Key key1, Key key2, Key key3) { return KeysWereDown(true, key1, key2, key3); }

		/// <summary>
		/// Returns true if all the given keys were down in the last poll.
		/// </summary>
		/// <param name="keys">The keys to check.</param>
		/// <returns>True if all the keys were down on the last poll, false otherwise.</returns>
		public bool KeysWereDown(params Key[] keys) { return KeysWereDown(true, keys); }

		/// <summary>
		/// Returns true if all the given keys were down on the last poll.
		/// Allows more precise control over whether exclusive modifier will be ignored for the check, or not.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <returns>True if the keys were down at the last poll, false otherwise.</returns>
		public bool KeysWereDown(bool exclusiveModifiers, Key key1, Key key2)
		{
            lock (_tempKeys2)
            {
                _tempKeys2[0] = key1;
                _tempKeys2[1] = key2;
                return KeysWereDown(exclusiveModifiers, _tempKeys2);
            }
		}

		/// <summary>
		/// Returns true if all the given keys were down on the last poll.
		/// Allows more precise control over whether exclusive modifier will be ignored for the check, or not.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <param name="key3">The third key to check.</param>
		/// <returns>True if the keys were down at the last poll, false otherwise.</returns>
		public bool KeysWereDown(bool exclusiveModifiers, Key key1, Key key2, Key key3)
		{
            lock (_tempKeys3)
            {
                _tempKeys3[0] = key1;
                _tempKeys3[1] = key2;
                _tempKeys3[2] = key3;
                return KeysWereDown(exclusiveModifiers, _tempKeys3);
            }
		}

		/// <summary>
		/// Returns true if the given key was down on the last poll.
		/// </summary>
		/// <param name="key">The key to check.</param>
		/// <returns>True if the key was down last poll, false otherwise.</returns>
		public bool KeyWasDown(Key key)
		{
            lock (_tempKeys1)
            {
                _tempKeys1[0] = key;
                return KeysWereDown(true, _tempKeys1);
            }
		}

		/// <summary>
		/// Returns true if the given key was down on the last poll.
		/// Allows more precise control over whether exclusive modifier will be ignored for the check, or not.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key">The key to check.</param>
		/// <returns>True if the key was down at the last poll, false otherwise.</returns>
		public bool KeyWasDown(bool exclusiveModifiers, Key key)
		{
            lock (_tempKeys1)
            {
                _tempKeys1[0] = key;
                return KeysWereDown(exclusiveModifiers, _tempKeys1);
            }
		}

		/// <summary>
		/// Returns true if all the given keys were pressed since the last poll.
		/// </summary>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <returns>True if all the keys were just pressed since the last poll, false otherwise.</returns>
		public bool KeysWerePressed(Key key1, Key key2) { return KeysWerePressed(true, key1, key2); }

		/// <summary>
		/// Returns true if all the given keys were pressed since the last poll.
		/// </summary>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <param name="key3">The third key to check.</param>
		/// <returns>True if all the keys were just pressed since the last poll, false otherwise.</returns>
		public bool KeysWerePressed(Key key1, Key key2, Key key3) { return KeysWerePressed(true, key1, key2, key3); }

		/// <summary>
		/// Returns true if all the given keys were pressed since the last poll.
		/// </summary>
		/// <param name="keys">The keys to check.</param>
		/// <returns>True if all the keys were just pressed since the last poll, false otherwise.</returns>
		public bool KeysWerePressed(params Key[] keys) { return KeysWerePressed(true, keys); }

		/// <summary>
		/// Returns true if all the given keys were pressed since the last poll.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <returns>True if all the keys were just pressed since the last poll, false otherwise.</returns>
		public bool KeysWerePressed(bool exclusiveModifiers, Key key1, Key key2)
		{
            lock (_tempKeys2)
            {
                _tempKeys2[0] = key1;
                _tempKeys2[1] = key2;
                return KeysWerePressed(exclusiveModifiers, _tempKeys2);
            }
		}

		/// <summary>
		/// Returns true if all the given keys were pressed since the last poll.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <param name="key3">The third key to check.</param>
		/// <returns>True if all the keys were just pressed since the last poll, false otherwise.</returns>
		public bool KeysWerePressed(bool exclusiveModifiers, Key key1, Key key2, Key key3)
		{
            lock (_tempKeys3)
            {
                _tempKeys3[0] = key1;
                _tempKeys3[1] = key2;
                _tempKeys3[2] = key3;
                return KeysWerePressed(exclusiveModifiers, _tempKeys3);
            }
		}

		/// <summary>
		/// Returns true if the given key was pressed since the last poll.
		/// </summary>
		/// <param name="key">The key to check.</param>
		/// <returns>True if the key was just pressed since the last poll, false otherwise.</returns>
		public bool KeyWasPressed(Key key)
		{
            lock (_tempKeys1)
            {
                _tempKeys1[0] = key;
                return KeysWerePressed(true, _tempKeys1);
            }
		}

		/// <summary>
		/// Returns true if the given key was pressed since the last poll.
		/// Allows more precise control over whether exclusive modifier will be ignored for the check, or not.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key">The key to check.</param>
		/// <returns>True if the key was just pressed since the last poll, false otherwise.</returns>
		public bool KeyWasPressed(bool exclusiveModifiers, Key key)
		{
            lock (_tempKeys1)
            {
                _tempKeys1[0] = key;
                return KeysWerePressed(exclusiveModifiers, _tempKeys1);
            }
		}

		/// <summary>
		/// Returns true if all the given keys were released since the last poll.
		/// </summary>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <returns>True if the keys were just released since the last poll, false otherwise.</returns>
		public bool KeysWereReleased(Key key1, Key key2) { return KeysWereReleased(true, key1, key2); }

		/// <summary>
		/// Returns true if all the given keys were released since the last poll.
		/// </summary>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <param name="key3">The third key to check.</param>
		/// <returns>True if the keys were just released since the last poll, false otherwise.</returns>
		public bool KeysWereReleased(Key key1, Key key2, Key key3) { return KeysWereReleased(true, key1, key2, key3); }

		/// <summary>
		/// Returns true if all the given keys were released since the last poll.
		/// </summary>
		/// <param name="keys">The keys to check.</param>
		/// <returns>True if the keys were just released since the last poll, false otherwise.</returns>
		public bool KeysWereReleased(params Key[] keys) { return KeysWereReleased(true, keys); }

		/// <summary>
		/// Returns true if all the given keys were released since the last poll.
		/// Allows more precise control over whether exclusive modifier will be ignored for the check, or not.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <returns>True if the keys were released at the last poll, false otherwise.</returns>
		public bool KeysWereReleased(bool exclusiveModifiers, Key key1, Key key2)
		{
            lock (_tempKeys2)
            {
                _tempKeys2[0] = key1;
                _tempKeys2[1] = key2;
                return KeysWereReleased(exclusiveModifiers, _tempKeys2);
            }
		}

		/// <summary>
		/// Returns true if all the given keys were released since the last poll.
		/// Allows more precise control over whether exclusive modifier will be ignored for the check, or not.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key1">The first key to check.</param>
		/// <param name="key2">The second key to check.</param>
		/// <param name="key3">The third key to check.</param>
		/// <returns>True if the keys were released at the last poll, false otherwise.</returns>
		public bool KeysWereReleased(bool exclusiveModifiers, Key key1, Key key2, Key key3)
		{
            lock (_tempKeys3)
            {
                _tempKeys3[0] = key1;
                _tempKeys3[1] = key2;
                _tempKeys3[2] = key3;
                return KeysWereReleased(exclusiveModifiers, _tempKeys3);
            }
		}

		/// <summary>
		/// Returns true if the given key was released since the last poll.
		/// </summary>
		/// <param name="key">The key to check.</param>
		/// <returns>True if the key was just released since the last poll, false otherwise.</returns>
		public bool KeyWasReleased(Key key)
		{
            lock (_tempKeys1)
            {
                _tempKeys1[0] = key;
                return KeysWereReleased(true, _tempKeys1);
            }
		}

		/// <summary>
		/// Returns true if the given key was released since the last poll.
		/// Allows more precise control over whether exclusive modifier will be ignored for the check, or not.
		/// </summary>
		/// <param name="exclusiveModifiers">Whether modifiers will be ignored in this check or not.</param>
		/// <param name="key">The key to check.</param>
		/// <returns>True if the key was released at the last poll, false otherwise.</returns>
		public bool KeyWasReleased(bool exclusiveModifiers, Key key)
		{
            lock (_tempKeys1)
            {
                _tempKeys1[0] = key;
                return KeysWereReleased(exclusiveModifiers, _tempKeys1);
            }
		}

		public GenericButton GetGenericButton(Key key)
		{
			GenericButton b;
			if (!_genericButtons.TryGetValue(key, out b))
			{
				b = new GenericButton(string.Format("Key {0}", key));
				b.UpdateState(KeyWasDown(key));
				b.UpdateState(KeyIsDown(key));
				_genericButtons.Add(key, b);
			}

			return b;
		}

		public KeyboardEnabler Disable()
		{
			++_disabledCount;
			return _enabler;
		}

		public void Enable()
		{
			--_disabledCount;
		}

		#endregion

		#region Private/Protected Methods

		public static Key[] GetKeys()
		{
			return (Key[])_keyValues.Clone();
		}

		protected void UpdateGenericDevices()
		{
			foreach (KeyValuePair<Key, GenericButton> kv in _genericButtons)
			{
				Key key = kv.Key;
				GenericButton b = kv.Value;
				b.UpdateState(KeyIsDown(key));
			}
		}

		#region IGenericInputDevice Members

		IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons()
		{
			foreach (Key k in Keys)
				yield return GetGenericButton(k);
		}

		IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs()
		{
			yield break;
		}

		IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds()
		{
			yield break;
		}

		#endregion
		#endregion

		public partial class KeyboardEnabler : IDisposable
		{
			public KeyboardEnabler(Keyboard keyboard)
			{
				if (keyboard == null) throw new ArgumentNullException("keyboard");

				_keyboard = keyboard;
			}

			public void Dispose()
			{
				_keyboard.Enable();
			}
		}
	}
}
