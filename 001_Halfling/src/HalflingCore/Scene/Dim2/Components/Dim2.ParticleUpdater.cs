using Halfling.Graphics;
using Halfling.Mathematics;
using Halfling.Particles.Dim2;
using Halfling.Timing;
using System;
using System.Collections.Generic;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// A component that updates particles.
    /// </summary>
    public class ParticleUpdater : Component
    {
        /// <summary>
        /// The <see cref="IParticleUpdater"/> that controls the movement of particles.
        /// </summary>
        public IParticleUpdater Updater { get; }

        /// <summary>
        /// The list of particles to update.
        /// </summary>
        public List<Particle> Particles { get; } = new List<Particle>();

        /// <summary>
        /// Creates a new <see cref="ParticleUpdater"/>.
        /// </summary>
        public ParticleUpdater(IParticleUpdater updater)
        {
            if (updater == null)
            {
                throw new ArgumentNullException(nameof(updater));
            }

            Updater = updater;
        }

        /// <summary>
        /// <see cref="Component.Update(SceneRoot)"/>
        /// </summary>
        protected override void Update(SceneRoot root)
        {
            // update all particles
            this.Updater.UpdateParticles(root.Clock.DeltaTime, this.Particles);

            // remove all of the particles that have timed-out
            this.Particles.RemoveAll(p => 
            {
                if (p.TimeRemaining <= Time.Zero)
                {
                    p.Recycle();
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// <see cref="Component.GetClone(IDictionary{object, object})"/>
        /// </summary>
        protected override Component GetClone(IDictionary<object, object> clones)
        {
            return new ParticleUpdater(Updater);
        }
    }
}
