/*
 * Turns each particle's time value into a sprite-sheet frame and writes that frame's UV rectangle
 * into a Vector4D buffer. The frame number is time × Framerate, truncated. Looping wraps it by
 * FrameCount, and otherwise it is held at the last frame. ParticleUvSprites.GetUvRect then maps
 * the frame to a rectangle using the row, frame size, offset and texture settings.
 */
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

		protected override unsafe void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			var timeIn = (float*) state.GetParticleData(TimeIn, ParticleDataType.Float) + startIndex;
			var uvRectOut = (Rect*) state.GetParticleData(UvRectOut, ParticleDataType.Vector4D) + startIndex;

			for (var i = 0; i < count; i++)
			{
				var frame = (int) (timeIn[i] * Framerate);
				// Time 1.3 at Framerate 10 gives frame 13; with FrameCount 8 that becomes 5 when
				// looping and 7 otherwise. With Looping on, a FrameCount of 0 makes the modulo
				// throw DivideByZeroException.
				frame = Looping ? frame % FrameCount : Mathx.Min(frame, FrameCount - 1);
				uvRectOut[i] = ParticleUvSprites.GetUvRect(frame, FramesPerRow, FrameSize, PixelOffset, TextureSize);
			}
		}
	}
}
