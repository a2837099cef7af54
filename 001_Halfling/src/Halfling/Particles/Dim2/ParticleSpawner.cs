using Halfling.Geometry;
using Halfling.Random;
using System;
using System.Collections.Generic;

namespace Halfling.Particles.Dim2
{
    /// <summary>
    /// Repeatable strategy for spawning particles, where the probability of each property being a certain value is described by a probability distribution.
    /// </summary>
    [Serialization.SerializeContent(Explicit = true)]
    public partial class ParticleSpawner
    {
        public ParticleSpawner()
        {
            // Set sane initial defaults.
            SpawnInterval = 1.0f;
            SpawnArc = Arc.ThreeSixty;
            RotationRange = Arc.ThreeSixty;
            MinScale = MaxScale = Vector2D.One;
            VelocityDirectionRange = Arc.ThreeSixty;
            MinLifetime = MaxLifetime = 1.0f;
        }

        /// <summary>
        /// Convenience property to set the SpawnInterval property (in seconds).
        /// </summary>
        [Serialization.Serialize(Optional = true, DefaultValue = 1.0f)]
        public float SpawnPerSecond { get { return 1.0f / (float)SpawnInterval; } set { SpawnInterval = 1.0f / value; } }

        /// <summary>
        /// Determines how many new particles should be spawned based on the accumulated time, creates and initializes them, adds them to the particles list passed in.
        /// </summary>
        /// <param name="particles">The list of particles to which new particles should be added.</param>
        /// <param name="accumulatedTime">The accumulated time from which new particles can be spawned, which will be updated.</param>
        /// <returns>The number of particles spawned.</returns>
        public int SpawnParticles(List<Particle> particles, Wrapper<Timing.Time> accumulatedTime, Rand rand)
        {
            if (rand == null)
            {
                throw new ArgumentNullException("rand");
            }

            int numSpawned = 0;

            while (accumulatedTime.Value >= SpawnInterval)
            {
                // Subtract the particle spawning interval that we are now going to spawn as many times as we can pay for, instead of simply setting start time to 0.
                // We do this because there may be time remaining, but not enough to spawn another particle.
                // If there are 0.55 seconds left to spawn another particle that needs 0.5 seconds, we want to subtract only 0.5, and then spawn an additional particle the next frame because there is still 0.05 seconds left of time.
                // It is also an effective way of catching up, if spawning is an expensive operation and the tick stalled for one or more frames.
                accumulatedTime.Value -= SpawnInterval;
                var particle = Particle.Alloc();

                // Generate a random distance from the center to the specified radius.
                float spawnDistance = rand.Single(SpawnMinDistance, SpawnMaxDistance);

                // Generate a spawn direction.
                var spawnDirection = rand.Direction(SpawnArc);

                // Generate the new particle's location.
                particle.Location = SpawnCenter + Vector2D.FromAngle((float)spawnDirection) * spawnDistance;

                // Generate the new particle's initial rotation.
                particle.Rotation = rand.Direction(RotationRange);

                // Generate the particle's initial scale.
                particle.Scale = new Vector2D(rand.Single(MinScale.X, MaxScale.X), rand.Single(MinScale.Y, MaxScale.Y));

                // Generate the particle's initial speed.
                float speed = rand.Single(MinVelocityMagnitude, MaxVelocityMagnitude);

                // Generate the particle's initial velocity direction.
                var velocityDirection = rand.Direction(VelocityDirectionRange);

                particle.Velocity = Vector2D.FromAngle((float)velocityDirection) * speed;

                // Generate the particle's rotational velocity.
                particle.RotationVelocity = (Angle)rand.Single((float)MinRotationVelocity, (float)MaxRotationVelocity);

                // Generate the particle's scale change per second.
                particle.ScaleVelocity = new Vector2D(rand.Single(MinScaleVelocity.X, MaxScaleVelocity.X), rand.Single(MinScaleVelocity.Y, MaxScaleVelocity.Y));

                // Generate the particle's lifetime.
                particle.Lifetime = rand.Time(MinLifetime, MaxLifetime);

                // Lastly, add the new particle to the list.
                particles.Add(particle);
                numSpawned++;
            }

            return numSpawned;
        }
    }
}
