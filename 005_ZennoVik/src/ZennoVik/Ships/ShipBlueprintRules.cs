/*
 * Holds serialized settings for showing ship blueprints: a normal and an invalid material,
 * external wall rules, and a darkening color.
 */
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.PortableHashing;
using ZennoVik.Ships.Blueprints;

namespace ZennoVik.Ships {
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	class ShipBlueprintRules {
		[Serial]	public IMaterial Material;
		[Serial]	public IMaterial InvalidMaterial;
		[Serial]	public ExternalBlueprintWallRules ExternalWalls;
		[Serial]	public Color DarkenColorWhenShowingBlueprints;
	}
}
