namespace Halfling.Particles.Dim2
{
    /// <summary>
    /// Abstraction of a particle emitter, which can spawn particles, update their properties, and draw them.
    /// </summary>
    [Serialization.SerializeContent(Explicit = true)]
    public partial class ParticleEffect
    {
        public ParticleEffect(IParticleSpawner spawner, IParticleUpdater updater, IParticleRenderer renderer)
        {
            Spawner = spawner;
            Updater = updater;
            Renderer = renderer;
        }
    }
}
