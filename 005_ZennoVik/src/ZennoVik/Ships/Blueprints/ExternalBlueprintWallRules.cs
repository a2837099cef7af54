using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Blueprints
{
    [ReflectiveSerializable(Explicit = true)]
    internal class ExternalBlueprintWallRules
    {
        [Serial]
        public AmbiguousBlendSprite[] AmbiguousSprites;

        private Dictionary<byte, UnambiguousBlendSprite> _unambiguousSprites;

        public UnambiguousBlendSprite GetUnambiguousSprite(byte sitCode)
        {
            // The lookup is built once, on the first call, from AmbiguousSprites and then reused.
            // A sitCode missing from it makes the dictionary indexer throw KeyNotFoundException.
            if (_unambiguousSprites == null)
            {
                _unambiguousSprites = new Dictionary<byte, UnambiguousBlendSprite>();
                AmbiguousBlendSprite.CreateUnambiguousSprites(AmbiguousSprites, _unambiguousSprites);
            }
            return _unambiguousSprites[sitCode];
        }

        public IEnumerable<AtlasSprite> GetAtlasSprites()
        {
            foreach (var ambiguousSprite in AmbiguousSprites)
                foreach (var unambiguousSprite in ambiguousSprite.DamageLevels)
                    yield return unambiguousSprite;
        }
    }
}
