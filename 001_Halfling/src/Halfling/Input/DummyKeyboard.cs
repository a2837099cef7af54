using Halfling.Collections;
using System;
using System.Collections.Generic;

namespace Halfling.Input
{
   /// <summary>
   /// Implementation of a Keyboard that does nothing; it never reports that any key is down and does not have
   /// any typed characters.  Useful for games that do not support keyoard input.  You give a game a
   /// keyboard using IGameBase.Keyboard.
   /// </summary>
   public class DummyKeyboard : Keyboard
   {
      /// <summary>
      /// Gets the number of characters that have been typed, which is always 0.
      /// </summary>
      public override int TypedCharacterCount { get { return 0; } }

      /// <summary>
      /// An empty list of keys.
      /// </summary>
      public override IEnumerable<Key> KeysDown { get { return EmptyEnumerable<Key>.Instance; } }

      /// <summary>
      /// An empty list of keys.
      /// </summary>
      public override IEnumerable<Key> PrevKeysDown { get { return EmptyEnumerable<Key>.Instance; } }

      /// <summary>
      /// Does nothing.
      /// </summary>
      public override void Poll() { }

      /// <summary>
      /// Returns false, indicating that the specified key or key combination is not pressed.
      /// </summary>
      /// <param name="exclusiveModifiers">Ignored.</param>
      /// <param name="keys">Ignored.</param>
      /// <returns>False.</returns>
      public override bool KeysAreDown(bool exclusiveModifiers, params Key[] keys) { return false; }

      /// <summary>
      /// Returns false, indicating that the specified key or key combination was not pressed in the last poll.
      /// </summary>
      /// <param name="exclusiveModifiers">Ignored.</param>
      /// <param name="keys">Ignored.</param>
      /// <returns>False.</returns>
      public override bool KeysWereDown(bool exclusiveModifiers, params Key[] keys) { return false; }


      /// <summary>
      /// Returns false, indicating that the specified key or key combination was not pressed in the last poll.
      /// </summary>
      /// <param name="exclusiveModifiers">Ignored.</param>
      /// <param name="keys">Ignored.</param>
      /// <returns>False.</returns>
      public override bool KeysWerePressed(bool exclusiveModifiers, params Key[] keys) { return false; }

      /// <summary>
      /// Returns false, indicating that the specified key or key combination was not released in the last poll.
      /// </summary>
      /// <param name="exclusiveModifiers">Ignored.</param>
      /// <param name="keys">Ignored.</param>
      /// <returns>False.</returns>
      public override bool KeysWereReleased(bool exclusiveModifiers, params Key[] keys) { return false; }

      /// <summary>
      /// Throws an InvalidOperationException for lack of typable keys.
      /// </summary>
      /// <returns>Nothing; throws.</returns>
      /// <exception cref="InvalidOperationException">Always; there are no typed characters.</exception>
      public override char DequeueTypedChar()
      {
         throw new InvalidOperationException("No typed characters to dequeue.");
      }

      /// <summary>
      /// Throws an InvalidOperationException for lack of typable keys.
      /// </summary>
      /// <returns>Nothing; throws.</returns>
      /// <exception cref="InvalidOperationException">Always; there are no typed characters.</exception>
      public override char PeekTypedChar()
      {
         throw new InvalidOperationException("No typed characters to peek.");
      }

      /// <summary>
      /// Gets debug info on what keys are down.  Because this kind of device does not support any key though, it
      /// just returns the name of this input device.  Pressed keys are subsequently supposed to be appended.
      /// </summary>
      /// <returns>A string with a brief debug message.</returns>
      public override string GetDebugText()
      {
         return string.Format("{0}\n", this.GetType().Name);
      }
   }
}
