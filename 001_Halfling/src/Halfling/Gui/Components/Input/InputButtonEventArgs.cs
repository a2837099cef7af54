using System;
using Halfling.Input;

namespace Halfling.Gui.Components.Input
{
    /// <summary>
    /// Event args for an input button.
    /// </summary>
    public partial class InputButtonEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs this InputButtonEventArgs.
        /// </summary>
        /// <param name="button">The input button.</param>
        public InputButtonEventArgs(IInputButton button)
        {
            Button = button;
        }
    }
}
