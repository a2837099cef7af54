/*
 * Adds particles from an IParticleSpawner to a target ParticleUpdater's list every update. When
 * the updater lives on another node, each particle is converted from this node's space into the
 * updater node's space. Elapsed time is kept in a wrapper that is passed itself to SpawnParticles,
 * so the spawner reads, and can change, the amount carried between updates. SpawnOneShot uses its
 * own wrapper and leaves the carried time alone.
 */
using System;
using System.Collections.Generic;
using Halfling.Particles.Dim2;
using Halfling.Random;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Spawns particles into a particle updater.
    /// </summary>
    public class ParticleSpawner : Component
    {
        // Private Fields

        private readonly IRand _rand;
        /// <summary>
        /// This starts at zero and persists across updates. A clone gets its own zeroed wrapper.
        /// </summary>
        private readonly Wrapper<Time> _accumulatedTime = new Wrapper<Time>(0f);

        // Properties

        /// <summary>
        /// The spawn object for this spawner.
        /// </summary>
        public IParticleSpawner Spawner { get; }

        /// <summary>
        /// The update object for this spawner.
        /// </summary>
        public ParticleUpdater UpdaterComponent { get; set; }

        // Constructors

        /// <summary>
        /// Initializes a new instance of ParticleSpawner.
        /// </summary>
        public ParticleSpawner(IParticleSpawner spawner, IRand rand, ParticleUpdater updater = null)
        {
            // The spawner and the random source are required, but the updater can be null and set
            // later.
            if (spawner == null)
                throw new ArgumentNullException("spawner");
            if (rand == null)
                throw new ArgumentNullException("rand");

            Spawner = spawner;
            _rand = rand;
            UpdaterComponent = updater;
            // This bucket differs from ParticleRenderer's bucket 2.
            UpdateBucket = 1;
        }

        // Public Methods
        public void SpawnOneShot()
        {
            // Without an updater nothing spawns and no time accumulates.
            if (UpdaterComponent != null)
            {
                // A fresh wrapper holding 1 is used, so a one-shot call spawns as if one unit of
                // time had built up.
                var interval = new Wrapper<Time>(1f);
                if (UpdaterComponent.Node == null || UpdaterComponent.Node == Node)
                    UpdaterComponent.Particles.AddRange(Spawner.SpawnParticles(interval, _rand));
                else
                    foreach (var p in Spawner.SpawnParticles(interval, _rand))
                    {
                        // This is the reverse of ParticleRenderer's conversion: each field goes
                        // from this node's space into the updater node's space.
                        p.Location = UpdaterComponent.Node.TransformPointFrom(p.Location, Node);
                        p.Rotation = UpdaterComponent.Node.TransformRotationFrom(p.Rotation, Node);
                        p.Scale = UpdaterComponent.Node.TransformScaleFrom(p.Scale, Node);
                        p.Velocity = UpdaterComponent.Node.TransformVectorFrom(p.Velocity, Node);
                        p.ScaleVelocity = UpdaterComponent.Node.TransformScaleFrom(p.ScaleVelocity, Node);
                        UpdaterComponent.Particles.Add(p);
                    }
            }
        }

        // Protected Methods

        protected override void Update(SceneRoot root)
        {
            if (UpdaterComponent != null)
            {
                // The frame delta is added and the total is clamped at zero. For example, 0.1 plus
                // a delta of -0.3 gives -0.2, which becomes 0.
                _accumulatedTime.Value += root.Clock.DeltaTime;
                _accumulatedTime.Value = Math.Max(_accumulatedTime.Value, 0f);
                // Particles are added directly when the updater has no node or shares this one.
                if (UpdaterComponent.Node == null || UpdaterComponent.Node == Node)
                    UpdaterComponent.Particles.AddRange(Spawner.SpawnParticles(_accumulatedTime, _rand));
                else
                    foreach (var p in Spawner.SpawnParticles(_accumulatedTime, _rand))
                    {
                        p.Location = UpdaterComponent.Node.TransformPointFrom(p.Location, Node);
                        p.Rotation = UpdaterComponent.Node.TransformRotationFrom(p.Rotation, Node);
                        p.Scale = UpdaterComponent.Node.TransformScaleFrom(p.Scale, Node);
                        p.Velocity = UpdaterComponent.Node.TransformVectorFrom(p.Velocity, Node);
                        p.ScaleVelocity = UpdaterComponent.Node.TransformScaleFrom(p.ScaleVelocity, Node);
                        UpdaterComponent.Particles.Add(p);
                    }
            }
        }
        protected override Component GetClone(IDictionary<object, object> clones)
        {
            // The spawner and random source are shared with the clone, while the updater is cloned
            // through the clones map.
            return new ParticleSpawner(Spawner, _rand,
                UpdaterComponent == null ? null : (ParticleUpdater)UpdaterComponent.Clone(clones));
        }
    }
}
