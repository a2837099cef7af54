/*
 * Holds the serialized external wall sprites and their layer, and after deserialization expands
 * each ambiguous sprite into an entry keyed by sit code, so that walls can look up a sprite from a
 * neighbour code.
 */
using System.Collections.Generic;
using Halfling.PortableHashing;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;
using System.Diagnostics.Contracts;

namespace ZennoVik.Ships.Parts {
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	class ExternalWallRules : IAfterReflectiveDeserialize {
		[Serial]
		public AmbiguousBlendSprite[] AmbiguousSprites;
		[Serial]
		public string Layer;
		/// <summary>
		/// Stays null until AfterReflectiveDeserialize runs, so lookups before then fail.
		/// </summary>
		private Dictionary<byte, UnambiguousBlendSprite> _unambiguousSprites;
		/// <summary>
		/// Throws for any sit code that the expansion did not produce.
		/// </summary>
		public UnambiguousBlendSprite GetUnambiguousSprite(byte sitCode)
		{
			return _unambiguousSprites[sitCode];
		}
		/// <summary>
		/// Yields every damage level of every ambiguous sprite, and only when the layer name
		/// matches.
		/// </summary>
		public IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
		{
			if(layerName == Layer)
				foreach(AmbiguousBlendSprite ambiguousSprite in AmbiguousSprites)
					foreach(AtlasSprite sprite in ambiguousSprite.DamageLevels)
						yield return sprite;
		}
		void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
		{
			_unambiguousSprites = new Dictionary<byte, UnambiguousBlendSprite>();
			AmbiguousBlendSprite.CreateUnambiguousSprites(AmbiguousSprites, _unambiguousSprites);
		}
	}
}
