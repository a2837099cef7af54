namespace Halfling.Particles
{
	/// <summary>
	/// Changes the data of a range of particles (initializers and updaters; the surface BaseParticleDataUpdater implements).
	/// </summary>
	public interface IParticleDataUpdater
	{
		/// <summary>Whether UpdateParticles may run on several ranges at once.</summary>
		bool AllowMultithreading { get; }

		/// <summary>Whether the updater also runs on newly emitted particles, right after the initializers.</summary>
		bool UpdateAfterInit { get; }

		void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count);
	}
}
