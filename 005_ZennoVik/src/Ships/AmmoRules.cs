using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships
{
	/// <summary>
	/// Defines the rules for a type of ammo
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	class AmmoRules
	{
		/// <summary>
		/// The ID for this type of ammo
		/// </summary>
		[PortableHash]
		[Serial]
		public string ID;

		// ---------------------------------------------
		// Munitions
		// ---------------------------------------------

		/// <summary>
		/// The max amount of this ammo that can be carried for a single ship
		/// </summary>
		[PortableHash]
		[Serial]
		public int MaxCarried;

		/// <summary>
		/// The max number of sprites that represent the amount of ammo carried
		/// </summary>
		[PortableHash]
		[Serial(Optional = true, DefaultValue = 1)]
		public int MaxCarriedSprites;

		[Serial]
		public AtlasSprite CarriedSprite;

		[Serial]
		public Vector2D CarriedSpriteOffset;

		[Serial]
		public Vector2D AdditionalCarriedSpriteCumulativeOffset;
	}
}
