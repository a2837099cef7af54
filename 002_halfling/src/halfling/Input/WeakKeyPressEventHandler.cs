using System;

using Halfling.Weak;

namespace Halfling.Input
{
    /// <summary>
    /// A weak event handler wrapper for a KeyPress event.
    /// </summary>
    internal class WeakKeyPressEventHandler : WeakEventHandler<System.Windows.Forms.KeyPressEventArgs>
    {
        /// <summary>
        /// Constructs a new <see cref="WeakKeyPressEventHandler"/> with a <see cref="System.EventHandler{KeyPressEventArgs}"/>.
        /// </summary>
        /// <param name="eh">The handler to store.</param>
        public WeakKeyPressEventHandler(EventHandler<System.Windows.Forms.KeyPressEventArgs> eh)
            : base(eh)
        {
        }

        /// <summary>
        /// Implicitly converts a <see cref="WeakKeyPressEventHandler"/> to <see cref="System.Windows.Forms.KeyPressEventHandler"/>.
        /// </summary>
        /// <param name="wkpeh">The event handler to convert.</param>
        /// <returns>The wrapped event handler.</returns>
        public static implicit operator System.Windows.Forms.KeyPressEventHandler(WeakKeyPressEventHandler wkpeh)
        {
            return new System.Windows.Forms.KeyPressEventHandler(wkpeh.Invoke);
        }
    }
}
