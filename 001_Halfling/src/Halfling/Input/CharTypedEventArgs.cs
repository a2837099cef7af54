/*
 * Wraps one typed character in an event argument object.
 */
using System;
using System.Windows.Forms;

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
