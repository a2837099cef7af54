using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.Serialization;
using Halfling.Timing;

namespace ZennoVik.Game.Backgrounds
{
	/// <summary>
	/// One kind of object scattered over a background region (stars, dust, nebulae): its textures and the random
	/// ranges of how many there are, where, how large, turned, colored and twinkling.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	internal class BackgroundObjectRules
	{
		/// <summary>The images; each object shows one of them, from the background atlas.</summary>
		[Serial]
		public AbsolutePath[] TextureFiles;

		/// <summary>How many objects a region holds.</summary>
		[Serial]
		public Range<int> Count;

		[Serial]
		public Range<Vector2D> Size;

		[Serial(Optional = true)]
		public Range<float> Scale = new Range<float>(1f, 1f);

		[Serial(Optional = true)]
		public Range<Direction> Rot;

		/// <summary>Depth, for parallax.</summary>
		[Serial(Optional = true)]
		public Range<float> Z;

		[Serial(Optional = true)]
		public Range<Angle> RotSpeed;

		[Serial(Optional = true)]
		public Range<Color> Color = new Range<Color>(Halfling.Graphics.Color.White, Halfling.Graphics.Color.White);

		/// <summary>Color added in a random fraction to each object.</summary>
		[Serial(Optional = true)]
		public Color AddRandomColor;

		[Serial(Optional = true)]
		public Range<Time> TwinkleInterval;

		[Serial(Optional = true)]
		public Range<Color> TwinkleAddColor;

		/// <summary>Where each texture lies in the background atlas (set when the atlas is built).</summary>
		public Rect[] UVRects;
	}
}
