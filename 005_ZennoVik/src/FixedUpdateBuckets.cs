namespace ZennoVik
{
    /// <summary>
    /// Arbitrary buckets used for dim-2 object update order.
    /// </summary>
    static class FixedUpdateBuckets
    {
        /// <summary>
        /// Applies unit input commands.
        /// </summary>
        public const int Commands = -4;
        /// <summary>
        /// Applies thrust to ships.
        /// </summary>
        public const int Thrusters = -3;
        /// <summary>
        /// Applies fire requests to weapons.
        /// </summary>
        public const int Weapons = -2;
        /// <summary>
        /// Mark ship bodies for network correction.
        /// </summary>
        public const int NetworkPhysics = -1;
        /// <summary>
        /// Update physics state.
        /// </summary>
        public const int Physics = 0;
    }
}
