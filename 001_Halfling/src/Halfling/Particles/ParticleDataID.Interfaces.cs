using Halfling.Developer.Editing;

namespace Halfling.Particles
{
	// ParticleDataID implements IEditable explicitly in HalflingCore/Particles/ParticleDataID.cs but its declaration doesn't list it.
	public partial struct ParticleDataID : IEditable
	{
	}
}
