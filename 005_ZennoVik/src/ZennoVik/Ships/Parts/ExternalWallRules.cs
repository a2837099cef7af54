/*
 * Holds serialized ambiguous blend sprites for one named layer and serves unambiguous sprites by
 * situation code, building the lookup table from AmbiguousSprites on first request.
 */
namespace ZennoVik.Ships.Parts {
	using System.Collections.Generic;
	using Rendering;
	using Halfling.Serialization;

	[ReflectiveSerializable(Explicit = true)]
	internal class ExternalWallRules {
		[Serial]
		public AmbiguousBlendSprite[] AmbiguousSprites;
		[Serial]
		public string Layer;

		private Dictionary<byte, UnambiguousBlendSprite> _unambiguousSprites;

		public UnambiguousBlendSprite GetUnambiguousSprite(byte sitCode) {
			// Built lazily and cached; a sitCode with no entry makes the indexer throw
			// KeyNotFoundException.
			if(_unambiguousSprites == null) {
				var unambiguousSprites = new Dictionary<byte, UnambiguousBlendSprite>();
				AmbiguousBlendSprite.CreateUnambiguousSprites(AmbiguousSprites, unambiguousSprites);
				_unambiguousSprites = unambiguousSprites;
			}
			
			return _unambiguousSprites[sitCode];
		}

		public IEnumerable<AtlasSprite> GetAtlasSprites(string layerName) {
			// Any other layer name yields nothing; a match yields every damage level of each
			// sprite.
			if(layerName == Layer) {
				foreach(var sprite in AmbiguousSprites) {
					foreach(var atlasSprite in sprite.DamageLevels) {
						yield return atlasSprite;
					}
				}
			}
		}
	}
}
