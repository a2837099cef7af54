namespace Halfling.Particles
{
	// ParticleSystem has the EmitOneShot an emitter calls; this lists the interface.
	public partial class ParticleSystem : IParticleEmitterTarget
	{
	}
}
