namespace Halfling.Performance
{
    /// <summary>
    /// A reference-type, empty class to provide synchronization & locking to Fast*DArrays.
    /// Arguably, this is better than locking on the object itself, since then locking on an existing object might leave a call-stack level
    /// with access to the locked contents.
    /// </summary>
    public sealed class LockObject
    {
        /// <summary>
        /// Initializes the LockObject.
        /// </summary>
        public LockObject()
        {
        }
    }
}
