using Halfling.Geometry;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true)]
	[SerialDerivedType(TypeName = "UvSprites")]
	public class ParticleUvSprites : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID SpriteIndexIn { get; set; }

		[Serialize(Optional = true)]
		public ParticleDataID UvRectOut { get; set; }

		[Serialize(Optional = true)]
		public IntVector2D TextureSize { get; set; }

		[Serialize(Optional = true)]
		public IntVector2D SpriteSize { get; set; }

		[Serialize(Optional = true)]
		public int SpriteCount { get; set; }

		[Serialize(Optional = true)]
		public int SpritesPerRow { get; set; }

		[Serialize(Optional = true)]
		public IntVector2D PixelOffset { get; set; }
	}
}
