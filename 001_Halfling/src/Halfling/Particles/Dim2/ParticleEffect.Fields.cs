namespace Halfling.Particles.Dim2
{
	// Properties of ParticleEffect (ParticleEffect.cs): the three strategies an effect is made of.

	public partial class ParticleEffect
	{
		/// <summary>Makes the effect's particles.</summary>
		[Serialization.Serialize]
		public IParticleSpawner Spawner { get; set; }

		/// <summary>Moves and ages the effect's particles.</summary>
		[Serialization.Serialize]
		public IParticleUpdater Updater { get; set; }

		/// <summary>Draws the effect's particles.</summary>
		[Serialization.Serialize]
		public IParticleRenderer Renderer { get; set; }

		/// <summary>Creates an empty effect (for deserialization).</summary>
		public ParticleEffect()
		{
		}
	}
}
