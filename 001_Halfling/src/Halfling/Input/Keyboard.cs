using Halfling.Collections;
using System;
using System.Collections.Generic;

namespace Halfling.Input
{
   /// <summary>
   /// Implementations of this abstract base class represent hardware keyboards.  Inherited classes represent
   /// what you connect as a keyboard to the game and what actually gets polled to give you an idea of key
   /// presses, releases, and typing strings.  Unless you are creating a new platform, you should never need to
   /// create an instance of this class.
   /// </summary>
   public abstract class Keyboard : IDisposable, IGenericInputDevice
   {
      /// <summary>
      /// Gets all keys.
      /// </summary>
      public static IEnumerable<Key> Keys
      {
         get
         {
            foreach(var k in _keyValues)
               yield return k;
         }
      }

      /// <summary>
      /// If true, then the keyboard is disabled and input will return false and typed characters will not be added.
      /// </summary>
      public bool IsDisabled { get { return _disabledCount > 0; } }

      /// <summary>
      /// Gets the number of characters that have been typed since the last poll.
      /// </summary>
      /// <returns>The count of typed characters.</returns>
      public abstract int TypedCharacterCount { get; }

      /// <summary>
      /// Enumerates the keys that are down right now.
      /// </summary>
      /// <returns>The enumeration.</returns>
      public abstract IEnumerable<Key> KeysDown { get; }

      /// <summary>
      /// Enumerates the keys that were down in the last poll.
      /// </summary>
      /// <returns>The enumeration.</returns>
      public abstract IEnumerable<Key> PrevKeysDown { get; }

      /// <summary>
      /// Gets or sets the flags that determine what key modifiers are exclusive, which means if they are pressed, then
      /// no other keys will be down or report that they are down.  So, if keyboard.ExclusiveModifiers == ModifierMask.Alt,
      /// then keyboard.KeysAreDown((Key.Alt, Key.E)) will return false when Alt is down because E is masked out by
      /// the exclusive flag of Alt.
      /// </summary>
      public ModifierMask ExclusiveModifiers { get; set; }

      /// <summary>
      /// Disables the keyboard by adding to its disabled count.  This returns an IDisposable that can be used with using()
      /// to enable or disable some part of the game easily.  While the keyboard is disabled, it does not have
      /// to be polled; you basically leave the keyboard as it was when you disabled it.
      /// </summary>
      /// <returns>The new keyboard enabler object.  You can use it with using() to disable the keyboard inside the block.</returns>
      public KeyboardEnabler Disable()
      {
         _disabledCount++;
         return _enabler;
      }

      /// <summary>
      /// Enables the keyboard by decrementing its disabled count.
      /// </summary>
      public void Enable()
      {
         _disabledCount--;
      }

      /// <summary>
      /// Returns an array of all possible keys.  Preferred over Keyboard.Keys if you need an array.
      /// </summary>
      /// <returns>An array of keys.</returns>
      public static Key[] GetKeys()
      {
         return (Key[])_keyValues.Clone();
      }

      /// <summary>
      /// Polls the keyboard, which will update the key and typing states of the keyboard.  You will need to call this
      /// every frame you want to take input in your game.
      /// </summary>
      public abstract void Poll();

      /// <summary>
      /// Disposes of the keyboard, but since the keyboard doesn't hold native resources (it is not a terribly good
      /// implementation of the dispose pattern because of this), this function does nothing.
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
      }

      /// <summary>
      /// Called on disposal.
      /// </summary>
      /// <param name="disposing">If true, then this function is being called from the Dispose() function.</param>
      protected virtual void Dispose(bool disposing) { }

      /// <summary>
      /// Checks if the specified key or key combination is currently down.
      /// </summary>
      /// <param name="exclusiveModifiers">If true, then the keyboard's current ExclusiveModifiers
      /// are triggered when they are down.  If false, then ExclusiveModifiers have no effect on this function.</param>
      /// <param name="keys">The keys to check.</param>
      /// <returns>True if all of the keys are down simultaneously.</returns>
      public abstract bool KeysAreDown(bool exclusiveModifiers, params Key[] keys);

      /// <summary>
      /// Shortcut for this.KeysAreDown(true, keys).
      /// </summary>
      /// <param name="keys">See this.KeysAreDown(), but this.ExclusiveModifiers is left as they were on construction.</param>
      /// <returns>See this.KeysAreDown().</returns>
      public bool KeysAreDown(params Key[] keys)
      {
         return KeysAreDown(true, keys);
      }

      /// <summary>
      /// Checks if the specified key is currently down.
      /// </summary>
      /// <param name="key">The key to check.</param>
      /// <returns>True if the key is down.</returns>
      public bool KeyIsDown(Key key)
      {
         return KeysAreDown(true, key);
      }

      /// <summary>
      /// Checks if the specified key is currently down.
      /// </summary>
      /// <param name="exclusiveModifiers">If true, then the keyboard's current ExclusiveModifiers
      /// are triggered when they are down.  If false, then ExclusiveModifiers have no effect on this function.</param>
      /// <param name="key">The key to check.</param>
      /// <returns>True if the key is down.</returns>
      public bool KeyIsDown(bool exclusiveModifiers, Key key)
      {
         return KeysAreDown(exclusiveModifiers, key);
      }

      /// <summary>
      /// Gets whether the specified key or key combination was down in the last poll.
      /// </summary>
      /// <param name="exclusiveModifiers">If true, then the keyboard's current ExclusiveModifiers
      /// are triggered when they are down.  If false, then ExclusiveModifiers have no effect on this function.</param>
      /// <param name="keys">The keys to check.</param>
      /// <returns>True if all of the keys were down in the last poll.</returns>
      public abstract bool KeysWereDown(bool exclusiveModifiers, params Key[] keys);

      /// <summary>
      /// Shortcut for this.KeysWereDown(true, keys).
      /// </summary>
      /// <param name="keys">See this.KeysWereDown(), but this.ExclusiveModifiers is left as they were on construction.</param>
      /// <returns>See this.KeysWereDown().</returns>
      public bool KeysWereDown(params Key[] keys)
      {
         return KeysWereDown(true, keys);
      }

      /// <summary>
      /// Gets whether the specified key was down in the last keyboard poll.
      /// </summary>
      /// <param name="key">The key to check.</param>
      /// <returns>True if the key was down in the last poll.</returns>
      public bool KeyWasDown(Key key)
      {
         return KeysWereDown(true, key);
      }

      /// <summary>
      /// Gets whether the specified key was down in the last keyboard poll.
      /// </summary>
      /// <param name="exclusiveModifiers">If true, then the keyboard's current ExclusiveModifiers
      /// are triggered when they are down.  If false, then ExclusiveModifiers have no effect on this function.</param>
      /// <param name="key">The key to check.</param>
      /// <returns>True if the key was down in the last poll.</returns>
      public bool KeyWasDown(bool exclusiveModifiers, Key key)
      {
         return KeysWereDown(exclusiveModifiers, key);
      }

      /// <summary>
      /// Gets whether the specified key or key combination was pressed in the last poll.
      /// </summary>
      /// <param name="exclusiveModifiers">If true, then the keyboard's current ExclusiveModifiers
      /// are triggered when they are down.  If false, then ExclusiveModifiers have no effect on this function.</param>
      /// <param name="keys">The keys to check.</param>
      /// <returns>True if all of the keys were pressed in the last poll.</returns>
      public abstract bool KeysWerePressed(bool exclusiveModifiers, params Key[] keys);

      /// <summary>
      /// Shortcut for this.KeysWerePressed(true, keys).
      /// </summary>
      /// <param name="keys">See this.KeysWerePressed(), but this.ExclusiveModifiers is left as they were on construction.</param>
      /// <returns>See this.KeysWerePressed().</returns>
      public bool KeysWerePressed(params Key[] keys)
      {
         return KeysWerePressed(true, keys);
      }

      /// <summary>
      /// Gets whether the specified key was pressed in the last keyboard poll.  A key is considered "pressed" if
      /// it is down now but was not down during the last poll.
      /// 
      /// It is possible that key is pressed but during the same poll it was also released, in which case this would return
      /// false and KeyWasReleased() would return true.
      /// </summary>
      /// <param name="key">The key to check.</param>
      /// <returns>True if the key was pressed in the last poll.</returns>
      public bool KeyWasPressed(Key key)
      {
         return KeysWerePressed(true, key);
      }

      /// <summary>
      /// Gets whether the specified key was pressed in the last keyboard poll.  A key is considered "pressed" if
      /// it is down now but was not down during the last poll.
      /// 
      /// It is possible that key is pressed but during the same poll it was also released, in which case this would return
      /// false and KeyWasReleased() would return true.
      /// </summary>
      /// <param name="exclusiveModifiers">If true, then the keyboard's current ExclusiveModifiers
      /// are triggered when they are down.  If false, then ExclusiveModifiers have no effect on this function.</param>
      /// <param name="key">The key to check.</param>
      /// <returns>True if the key was pressed in the last poll.</returns>
      public bool KeyWasPressed(bool exclusiveModifiers, Key key)
      {
         return KeysWerePressed(exclusiveModifiers, key);
      }

      /// <summary>
      /// Gets whether the specified key or key combination was released in the last poll.
      /// </summary>
      /// <param name="exclusiveModifiers">If true, then the keyboard's current ExclusiveModifiers
      /// are triggered when they are down.  If false, then ExclusiveModifiers have no effect on this function.</param>
      /// <param name="keys">The keys to check.</param>
      /// <returns>True if all of the keys were released in the last poll.</returns>
      public abstract bool KeysWereReleased(bool exclusiveModifiers, params Key[] keys);

      /// <summary>
      /// Shortcut for this.KeysWereReleased(true, keys).
      /// </summary>
      /// <param name="keys">See this.KeysWereReleased(), but this.ExclusiveModifiers is left as they were on construction.</param>
      /// <returns>See this.KeysWereReleased().</returns>
      public bool KeysWereReleased(params Key[] keys)
      {
         return KeysWereReleased(true, keys);
      }

      /// <summary>
      /// Gets whether the specified key was released in the last keyboard poll.  A key is considered "released" if
      /// it is down during the last poll but is up now.
      /// 
      /// It is possible that key is released but during the same poll it was also pressed again, in which case this would return
      /// false and KeyWasPressed() would return true.
      /// </summary>
      /// <param name="key">The key to check.</param>
      /// <returns>True if the key was released in the last poll.</returns>
      public bool KeyWasReleased(Key key)
      {
         return KeysWereReleased(true, key);
      }

      /// <summary>
      /// Gets whether the specified key was released in the last keyboard poll.  A key is considered "released" if
      /// it is down during the last poll but is up now.
      /// 
      /// It is possible that key is released but during the same poll it was also pressed again, in which case this would return
      /// false and KeyWasPressed() would return true.
      /// </summary>
      /// <param name="exclusiveModifiers">If true, then the keyboard's current ExclusiveModifiers
      /// are triggered when they are down.  If false, then ExclusiveModifiers have no effect on this function.</param>
      /// <param name="key">The key to check.</param>
      /// <returns>True if the key was released in the last poll.</returns>
      public bool KeyWasReleased(bool exclusiveModifiers, Key key)
      {
         return KeysWereReleased(exclusiveModifiers, key);
      }

      /// <summary>
      /// Dequeues a typed character from the typed character queue.  If there are no typed characters in the queue,
      /// this function throws an exception.  The character is filtered through the keyboard's CharFilter, which may
      /// block normally valid characters from being accepted as input.
      /// </summary>
      /// <returns>The dequeued character.</returns>
      public abstract char DequeueTypedChar();

      /// <summary>
      /// Peeks at a typed character from the typed character queue.  If there are no typed characters in the queue,
      /// this function throws an exception.  The character is filtered through the keyboard's CharFilter, which may
      /// block normally valid characters from being accepted as input.
      /// </summary>
      /// <returns>The next character.</returns>
      public abstract char PeekTypedChar();

      /// <summary>
      /// Gets the generic button version of the keyboard key.
      /// </summary>
      /// <param name="key">The key to get the generic button for.</param>
      /// <returns>The GenericButton.</returns>
      public GenericButton GetGenericButton(Key key)
      {
         GenericButton ret;

         if(!_genericButtons.TryGetValue(key, out ret))
         {
            ret = new GenericButton(string.Format("Key {0}", key));
            ret.UpdateState(KeyWasDown(key));
            ret.UpdateState(KeyIsDown(key));
            _genericButtons.Add(key, ret);
         }

         return ret;
      }

      /// <summary>
      /// Gets debug info on what keys are down.  This is mostly useful for debugging playstation, which doesn't have
      /// a keyboard by nature.
      /// </summary>
      /// <returns>The debug string.  \n are at the end, except for the empty string.</returns>
      public abstract string GetDebugText();

      protected Keyboard()
      {
         this.ExclusiveModifiers = ModifierMask.All;
         this._enabler = new KeyboardEnabler(this);
      }

      protected void UpdateGenericDevices()
      {
         foreach(var gk in _genericButtons)
         {
            var key = gk.Key;
            var gb = gk.Value;

            gb.UpdateState(KeyIsDown(key));
         }
      }

      private int _disabledCount;
      private readonly KeyboardEnabler _enabler;

      /// <summary>
      /// Utility object that can be used to disable the keyboard for some segment of code easily.  You get one of
      /// these from Keyboard.Disable.  Using it with the using() statement enables the Keyboard after the scope
      /// is closed.  Or use Dispose().
      /// </summary>
      public class KeyboardEnabler : IDisposable
      {
         /// <summary>
         /// Constructor.
         /// </summary>
         /// <param name="keyboard">The keyboard to enable.  Must not be null.</param>
         public KeyboardEnabler(Keyboard keyboard)
         {
            if(keyboard == null)
               throw new ArgumentNullException("keyboard");

            _keyboard = keyboard;
         }

         /// <summary>
         /// Enables the keyboard.
         /// </summary>
         public void Dispose()
         {
            _keyboard.Enable();
         }

         private readonly Keyboard _keyboard;
      }

      // Cache of keys.
      private static readonly Key[] _keyValues = (Key[])Enum.GetValues(typeof(Key));
      // Mapping of keys to their generic button equivalents.
      private readonly Dictionary<Key, GenericButton> _genericButtons = new Dictionary<Key, GenericButton>();

      IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons()
      {
         foreach(var k in Keys)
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
   }
}
