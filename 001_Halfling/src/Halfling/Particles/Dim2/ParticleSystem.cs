using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Random;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace Halfling.Particles.Dim2
{
    /// <summary>
    /// Physics simulation consisting of particles.
    /// </summary>
    public partial class ParticleSystem : List<Particle>
    {
        public ParticleSystem(IParticleSpawner particleSpawner, IParticleUpdater particleUpdater, IParticleRenderer particleRenderer, Halfling.Random.Rand rand, int capacity = 256)
			: base(capacity)
        {
            _accumulatedTime = new Wrapper<Timing.Time>((Timing.Time)0f);

            if(particleSpawner == null)
            {
                throw new ArgumentNullException("particleSpawner");
            }
            if (particleUpdater == null)
            {
                throw new ArgumentNullException("particleUpdater");
            }
            if (particleRenderer == null)
            {
                throw new ArgumentNullException("particleRenderer");
            }
            if(rand == null)
            {
                throw new ArgumentNullException("rand");
            }

            _spawner = particleSpawner;
            _updater = particleUpdater;
            _renderer = particleRenderer;
            _rand = rand;
        }

        /// <summary>
        /// Updates the particles in this system using the application clock's delta time.
        /// </summary>
        public void Update()
        {
            Update(App.Clock.DeltaTime);
        }

        /// <summary>
        /// Updates the particles in this system using the specified delta time.
        /// </summary>
        public void Update(Timing.Time deltaTime)
        {
            _updater.UpdateParticles(deltaTime, this);

            // Remove dead particles, making sure to recycle as we go.
            RemoveAll(p =>
            {
                bool remove = p.TimeRemaining <= 0f;

                if (remove)
                {
                    p.Recycle();
                }

                return remove;
            });
        }

        /// <summary>
        /// Spawns new particles using the particle spawner, inserting them into the system.
        /// </summary>
        public void Spawn()
        {
            Spawn(App.Clock.DeltaTime);
        }

        /// <summary>
        /// Spawns new particles using the particle spawner, inserting them into the system.
        /// </summary>
        public void Spawn(Timing.Time deltaTime)
        {
            _accumulatedTime.Value += deltaTime;
            _accumulatedTime.Value = (Timing.Time)Mathx.Max((float)_accumulatedTime.Value, 0f);

            _spawner.SpawnParticles(this, _accumulatedTime, _rand);
        }

        /// <summary>
        /// Spawns a single new particle using the particle spawner, inserting it into the system.
        /// </summary>
        public void SpawnOneShot()
        {
            // Create an accumulatedTime value of one spawn interval since we are only spawning one particle.
            var oneInterval = new Wrapper<Timing.Time>(_spawner is ParticleSpawner spawner ? spawner.SpawnInterval : (Timing.Time)1.0f);

            _spawner.SpawnParticles(this, oneInterval, _rand);
        }

        /// <summary>
        /// Calculates the bounds of the particles in this system.
        /// </summary>
        /// <returns>The rect encapsulating the bounds of the particles; or, null if there are no particles being rendered.</returns>
        public Rect? CalculateBounds()
        {
            return _renderer.CalculateBounds(this);
        }

        /// <summary>
        /// Draws the particles in this system.
        /// </summary>
        public void Draw()
        {
            _renderer.DrawParticles(this);
        }
    }
}
