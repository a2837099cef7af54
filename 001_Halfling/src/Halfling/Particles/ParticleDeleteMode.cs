namespace Halfling.Particles
{
	/// <summary>
	/// How dead particles are removed from a particle buffer.
	/// </summary>
	public enum ParticleDeleteMode
	{
		/// <summary>The last particle is moved into the hole (order changes).</summary>
		Fast,
		/// <summary>The following particles are moved down (order kept).</summary>
		KeepOrder,
	}
}
