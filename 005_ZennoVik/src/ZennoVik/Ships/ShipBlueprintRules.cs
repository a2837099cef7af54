using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.PortableHashing;
using Zennovik.Ships.Blueprints;

namespace Zennovik.Ships {
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	class ShipBlueprintRules {
		[Serial]	public IMaterial Material;
		[Serial]	public IMaterial InvalidMaterial;
		[Serial]	public ExternalBlueprintWallRules ExternalWalls;
		[Serial]	public Color DarkenColorWhenShowingBlueprints;
	}
}
