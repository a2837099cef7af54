namespace ZennoVik
{
    /// <summary>
    /// Priority for particle render order.
    /// </summary>
    enum ParticleBucket
    {
        /// <summary>
        /// Less important, low priority.
        /// </summary>
        Lower = 0,
        /// <summary>
        /// Common priority.
        /// </summary>
        Middle = 1,
        /// <summary>
        /// Higher priority.
        /// </summary>
        Upper = 2,
    }
}
