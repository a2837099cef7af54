namespace Halfling.Particles
{
	/// <summary>Called after <paramref name="count"/> particles were added at the end of the state.</summary>
	public delegate void ParticlesAllocatedCallback(ParticleSystemState state, int count);

	/// <summary>Called after the particles from <paramref name="startIndex"/> on were deleted.</summary>
	public delegate void ParticlesDeletedCallback(ParticleSystemState state, int startIndex, int count);
}
