/*
 * Turns each particle's sprite index into the UV rectangle of that sprite on a sprite sheet, and
 * writes the result as a four-float rect per particle.
 */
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

		unsafe protected override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			var indexPtr = (int*) state.GetParticleData(SpriteIndexIn, ParticleDataType.Int) + startIndex;
			// The rect is written into a Vector4D channel, viewed as Rect.
			var uvRectPtr = (Rect*) state.GetParticleData(UvRectOut, ParticleDataType.Vector4D) + startIndex;

			for(int i = 0; i < count; ++i)
			{
				// A positive SpriteCount wraps the index: with 8 sprites, index 10 uses sprite 2.
				// A negative index stays negative under %, and a SpriteCount of 0 or less leaves
				// the index as it is.
				int index = SpriteCount > 0 ? indexPtr[i] % SpriteCount : indexPtr[i];
				uvRectPtr[i] = GetUvRect(index, SpritesPerRow, SpriteSize, PixelOffset, TextureSize);
			}
		}

		/// <summary>The UV rect of sprite <paramref name="index"/> of a sheet of <paramref name="size"/> sprites laid out
		/// row by row from <paramref name="pixelOffset"/>; a <paramref name="perRow"/> of 0 fills the texture's width.</summary>
		internal static Rect GetUvRect(int index, int perRow, IntVector2D size, IntVector2D pixelOffset, IntVector2D textureSize)
		{
			// Example: a 256 by 128 texture of 32 by 32 sprites with no offset and perRow 0 gives
			// 8 per row. Index 10 is then column 2, row 1, so the rect is (0.25, 0.25, 0.125,
			// 0.25).
			if(perRow <= 0)
				perRow = (textureSize.X - pixelOffset.X) / size.X;
			return new Rect((float) (pixelOffset.X + index % perRow * size.X) / textureSize.X,
				(float) (pixelOffset.Y + index / perRow * size.Y) / textureSize.Y,
				(float) size.X / textureSize.X, (float) size.Y / textureSize.Y);
		}
	}
}
