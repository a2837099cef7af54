/*
 * Serializable rules for the blend sprite component, covering its ambiguous sprite set, its render
 * layer and the categories it blends with. On first use the ambiguous sprites are expanded into a
 * table keyed by neighbour code, which the component indexes with its computed code.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Parts.Graphics
{
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "BlendSprite")]
	class PartBlendSpriteRules : ChainablePartComponentRules
	{
		Dictionary<byte, UnambiguousBlendSprite> _unambiguousSprites;

		[Serial] public AmbiguousBlendSprite[] AmbiguousSprites;
		[Serial] public string Layer;
		[Serial] public PartCategory[] BlendsWithCategories;

		public override IEnumerable<Type> ComponentTypes { get { yield return typeof(PartBlendSprite); } }

		public UnambiguousBlendSprite GetUnambiguousSprite(byte sitCode)
		{
			if (_unambiguousSprites == null)
			{
				Dictionary<byte, UnambiguousBlendSprite> unambiguousSprites = new Dictionary<byte, UnambiguousBlendSprite>();
				AmbiguousBlendSprite.CreateUnambiguousSprites(AmbiguousSprites, unambiguousSprites);
				// The field is assigned only after the table is filled, so a failed build leaves
				// it null and the build is retried on the next call.
				_unambiguousSprites = unambiguousSprites;
			}
			// This throws KeyNotFoundException if the expansion produced no sprite for this code.
			return _unambiguousSprites[sitCode];
		}

		public override int GetRenderOrder(ShipRules shipRules)
		{
			if (shipRules == null) throw new ArgumentNullException(nameof(shipRules));

			return shipRules.RenderLayers[Layer].UniqueBucket;
		}

		public override PartComponent CreateComponent(Part part)
		{
			return new PartBlendSprite(part, this);
		}

		public override IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
		{
			// Every damage level of every ambiguous sprite is yielded, but only for this rules'
			// own layer; any other layer gets nothing.
			if (layerName == Layer)
			{
				foreach (AmbiguousBlendSprite ambiguousSprite in AmbiguousSprites)
				{
					foreach (AtlasSprite atlasSprite in ambiguousSprite.DamageLevels)
					{
						yield return atlasSprite;
					}
				}
			}
		}
	}
}
