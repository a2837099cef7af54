namespace ZennoVik
{
    /// <summary>
    /// Arbitrary buckets used for dim-2 object update order.
    /// </summary>
    static class UpdateBuckets
    {
        public const int SplitShips = -5;
        public const int BlueprintContiguity = -4;
        public const int AddFixtures = -3;
        public const int Weapons = -2;
        public const int BlueprintParts = -1;
        public const int Parts = 0;

        public const int ResetPathfinding = 7;
        public const int PathContiguity = 8;
        public const int Jobs = 9;
        public const int Crew = 10;
        
        /// <summary>
        /// Where particles' elapsed times and positions are updated.
        /// </summary>
        public const int ParticleUpdate = 20;
        /// <summary>
        /// Where new particles are spawned.
        /// </summary>
        public const int ParticleSpawn = 21;
        /// <summary>
        /// Where particles are rendered.
        /// </summary>
        public const int ParticleRender = 22;
    }
}
