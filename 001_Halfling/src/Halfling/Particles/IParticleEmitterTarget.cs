using System.Collections.Generic;
using Halfling.Timing;

namespace Halfling.Particles
{
	/// <summary>
	/// Where a particle emitter puts the particles it emits (a particle system, or a scene component holding one).
	/// </summary>
	public interface IParticleEmitterTarget
	{
		void EmitOneShot(int count, Time dt, List<IParticleDataUpdater> preInitializers = null, List<IParticleDataUpdater> postInitializers = null, bool useEmissionScale = true);
	}
}
