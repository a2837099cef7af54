/*
 * Implements a keyboard that never reports input: the typed-character count is zero, both key
 * collections are empty, every key query returns false regardless of its arguments, and polling
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Input.Null
{
    public class NullKeyboard : Keyboard
    {
        public override int TypedCharacterCount
        {
            // Zero is what callers should check before dequeuing or peeking, since both of those
            // always throw here.
            get { return 0; }
        }

        public override IEnumerable<Key> KeysDown
        {
            get { return Enumerable.Empty<Key>(); }
        }

        public override IEnumerable<Key> PrevKeysDown
        {
            get { return Enumerable.Empty<Key>(); }
        }

        public override void Poll()
        {
        }

        public override bool KeysAreDown(bool exclusiveModifiers, params Key[] keys)
        {
            return false;
        }

        public override bool KeysWereDown(bool exclusiveModifiers, params Key[] keys)
        {
            return false;
        }

        public override bool KeysWerePressed(bool exclusiveModifiers, params Key[] keys)
        {
            return false;
        }

        public override bool KeysWereReleased(bool exclusiveModifiers, params Key[] keys)
        {
            return false;
        }

        public override char DequeueTypedChar()
        {
            // Throws rather than returning a placeholder character, consistent with the
            // typed-character count being zero.
            throw new InvalidOperationException("No typed characters to dequeue.");
        }

        public override char PeekTypedChar()
        {
            throw new InvalidOperationException("No typed characters to peek.");
        }

        public override string GetDebugText()
        {
            // The debug text is only the runtime type name followed by a newline.
            return String.Format("{0}\n", GetType().Name);
        }
    }
}
