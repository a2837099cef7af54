using Halfling.Geometry;

namespace ZennoVik.Game
{
    /// <summary>
    /// An object that can be targeted by projectiles.
    /// </summary>
    interface ITarget
    {
        /// <summary>
        /// Location of center of mass in world coordinates.
        /// </summary>
        Vector2D WorldCenter { get; }

        /// <summary>
        /// Whether or not the object is still operating.
        /// </summary>
        bool IsAlive { get; }

        /// <summary>
        /// Get a corrected position in world coordinates that projectiles should use when calculating their velocity.
        /// </summary>
        /// <param name="shooterLoc">Location of the shooter (or the weapon itself).</param>
        /// <param name="shooterVel">Velocity of the shooter (or the weapon itself).</param>
        /// <param name="projectileSpeed">Speed of the projectile.</param>
        /// <param name="projectileSpawnDist">Distance away from the shooter where the projectile will be spawned.</param>
        Vector2D GetCorrectedWorldCenter(Vector2D shooterLoc, Vector2D shooterVel, float projectileSpeed, float projectileSpawnDist);
    }
}
