using Halfling.Particles;

namespace Halfling.Scene.Dim2.Particles
{
	// SceneParticleSystem has the EmitOneShot an emitter calls (SceneParticleEmitter emits into it); this lists the interface.
	public partial class SceneParticleSystem : IParticleEmitterTarget
	{
	}
}
