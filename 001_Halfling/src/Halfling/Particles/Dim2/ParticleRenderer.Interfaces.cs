using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;

namespace Halfling.Particles.Dim2
{
	// Settings of ParticleRenderer (ParticleRenderer.cs); its CalculateBounds and DrawParticles are the IParticleRenderer surface.
	public partial class ParticleRenderer : IParticleRenderer
	{
		#region Settings

		/// <summary>The sprite drawn for each particle; null draws untextured unit quads.</summary>
		[Serialize(Optional = true)]
		public ISprite Sprite { get; set; }

		/// <summary>Depth (Z) of the particles' quads.</summary>
		[Serialize(Optional = true)]
		public float DrawDepth { get; set; }

		#endregion
	}
}
