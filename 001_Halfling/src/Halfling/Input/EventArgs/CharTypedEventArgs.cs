/*
 * Immutable event payload holding one character, set once by the constructor.
 */
using System;

namespace Halfling.Input
{
    public class CharTypedEventArgs : EventArgs
    {
        public char Char { get; }

        public CharTypedEventArgs(char c)
        {
            Char = c;
        }
    }
}
