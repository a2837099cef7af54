using System;
using System.Collections.Generic;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;
using Math = System.Math;

namespace ZennoVik.Ships.Parts.Graphics
{
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "AmmoSprites")]
	class PartAmmoSpritesRules : ChainablePartComponentRules
	{
		[Serial] public string AmmoStorage;
		[Serial] public AtlasSprite[] AmmoLevels;
		[Serial] public string Layer;
		// If these are not both 0, the current amount of ammo x is interpolated within the range;
		// let RangeHigh be h, and RangeLow be l.
		// Instead of s_n = x/max, we use s_n = (x - l + 1)/(h - l + 1)
		[Serial(Optional = true)] public int RangeLow;
		[Serial(Optional = true)] public int RangeHigh;
		[Serial(Optional = true)] public bool HasZeroAmmoSprite;

		public override IEnumerable<Type> ComponentTypes { get { yield return typeof(PartAmmoSprites); } }

		public override int GetRenderOrder(ShipRules shipRules)
		{
			if (shipRules == null) throw new ArgumentNullException(nameof(shipRules));

			return shipRules.RenderLayers[Layer].UniqueBucket;
		}

		public override PartComponent CreateComponent(Part part)
		{
			return new PartAmmoSprites(part, this);
		}

		public AtlasSprite GetAtlasSpriteForAmmo(int ammo, int maxAmmo)
		{
			if(AmmoLevels.Length == 0)
			{
				return null;
			}
			double ammoLevel = RangeLow == 0 && RangeHigh == 0
				? (double)ammo / maxAmmo
				: (double)(ammo - RangeLow + 1) / (RangeHigh - RangeLow + 1);
			// Should work with zero and without.
			int spriteIndex;
			if(HasZeroAmmoSprite)
			{
				spriteIndex = (int)Math.Ceiling(ammoLevel * (AmmoLevels.Length - 1));
			}
			else
			{
				spriteIndex = (int)Math.Ceiling(ammoLevel * AmmoLevels.Length) - 1;
			}

			if(spriteIndex < 0)
			{
				return null;
			}
			if(spriteIndex >= AmmoLevels.Length)
			{
				return AmmoLevels[AmmoLevels.Length - 1];
			}
			return AmmoLevels[spriteIndex];
		}

		public override IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
		{
			if (layerName == Layer)
			{
				foreach (AtlasSprite sprite in AmmoLevels)
				{
					yield return sprite;
				}
			}
		}
	}
}
