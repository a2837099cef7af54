using System;
using Halfling;

namespace ZennoVik.Ships.Rendering
{
	/// <summary>
	/// The sprites for one exact neighbour situation of a blended sprite (walls, blended floors), one per damage level.
	/// Made by <see cref="AmbiguousBlendSprite"/> from the situation codes in the rules, already turned for the situation.
	/// </summary>
	internal class UnambiguousBlendSprite
	{
		/// <summary>The sprites from undamaged to most damaged.</summary>
		public AtlasSprite[] DamageLevels;

		/// <summary>Damage fraction at which the first damage level starts.</summary>
		public float MinDamageFraction;

		/// <summary>Damage fraction above which no sprite shows.</summary>
		public float MaxDamageFraction = 1f;

		/// <summary>
		/// The sprite for a damage fraction (0 undamaged, 1 destroyed), or null above the maximum.
		/// </summary>
		public AtlasSprite GetAtlasSpriteForDamage(float damageFraction)
		{
			if (DamageLevels == null || DamageLevels.Length == 0 || damageFraction > MaxDamageFraction)
				return null;

			damageFraction = Mathx.InverseLerp(MinDamageFraction, MaxDamageFraction, damageFraction);
			int spriteIndex = (int)(damageFraction * DamageLevels.Length);
			spriteIndex = Math.Max(0, Math.Min(DamageLevels.Length - 1, spriteIndex));
			return DamageLevels[spriteIndex];
		}
	}
}
