/*
 * Event data carrying one typed character, fixed at construction.
 */
using System;

namespace Halfling.Input
{
    public partial class CharTypedEventArgs : EventArgs
    {
        public CharTypedEventArgs(char c)
        {
            Char = c;
        }
    }
}
