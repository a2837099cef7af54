using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true), SerialDerivedType(TypeName = "UvAnimation")]
	public class ParticleUvAnimation : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID TimeIn { get; set; }
		[Serialize(Optional = true)]
		public ParticleDataID UvRectOut { get; set; }
		[Serialize(Optional = true)]
		public float Framerate { get; set; }
		[Serialize(Optional = true)]
		public IntVector2D TextureSize { get; set; }
		[Serialize(Optional = true)]
		public IntVector2D FrameSize { get; set; }
		[Serialize(Optional = true)]
		public int FrameCount { get; set; }
		[Serialize(Optional = true)]
		public int FramesPerRow { get; set; }
		[Serialize(Optional = true)]
		public IntVector2D PixelOffset { get; set; }

		[Serialize(Optional = true)]
		public bool Looping { get; set; }
	}
}
