/*
 * Base for particle updaters that holds the serialized Name, Enabled and UpdateAfterInit settings
 * and implements IParticleDataUpdater explicitly. The interface's UpdateParticles call reaches the
 * subclass's UpdateParticles only while Enabled is true, and AllowMultithreading defaults to true
 * unless a subclass overrides it.
 */
using Halfling.Serialization;
using System;

namespace Halfling.Particles.Updaters
{
    [ReflectiveSerialization(Explicit = true)]
    public abstract partial class BaseParticleDataUpdater : IParticleDataUpdater
    {
        [Serialize(Optional = true)]
        public string Name { get; set; }

        [Serialize(Optional = true)]
        public bool Enabled { get; set; }

        [Serialize(Optional = true)]
        public bool UpdateAfterInit { get; set; }

        public override string ToString()
        {
            // A null or empty Name falls back to the runtime type name, e.g. "ParticleLifetime".
            if (String.IsNullOrEmpty(Name))
                return GetType().Name;
            return Name;
        }

        bool IParticleDataUpdater.AllowMultithreading => AllowMultithreading();

        protected virtual bool AllowMultithreading()
        {
            return true;
        }

        void IParticleDataUpdater.UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            if (Enabled)
                UpdateParticles(state, dt, startIndex, count);
        }
    }
}
