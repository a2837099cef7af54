/*
 * Describes one ship render layer as serialized data: bucket number, render stage, material, ghost
 * flag, and a stencil-texture flag that may be omitted.
 */
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.PortableHashing;

namespace ZennoVik.Ships {
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	class ShipRenderLayerRules {
		[Serial] public int UniqueBucket;
		[Serial] public ShipRenderStage RenderStage;
		[Serial] public IMaterial Material;
		[Serial] public bool DrawWithShipGhost;
		[Serial(Optional = true)] public bool DrawToStencilTexture;
	}
}
