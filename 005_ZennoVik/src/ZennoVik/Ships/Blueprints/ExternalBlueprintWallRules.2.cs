/*
 * Holds the serialized sprite set for external blueprint walls. After deserialization it also
 * holds a lookup from situation code to sprite, built from that set.
 */
namespace ZennoVik.Ships.Blueprints
{
    using System.Collections.Generic;
    using Halfling.PortableHashing;
    using Halfling.Serialization;
    using ZennoVik.Ships.Rendering;

    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    internal class ExternalBlueprintWallRules :
        IAfterReflectiveDeserialize
    {
        [Serial]
        public AmbiguousBlendSprite[] AmbiguousSprites;

        private Dictionary<byte, UnambiguousBlendSprite> _unambiguousSprites;

        /// <summary>
        /// The dictionary is only created in AfterReflectiveDeserialize. A code without an entry
        /// makes the indexer throw KeyNotFoundException.
        /// </summary>
        public UnambiguousBlendSprite GetUnambiguousSprite(byte sitCode)
        {
            return _unambiguousSprites[sitCode];
        }

        public IEnumerable<AtlasSprite> GetAtlasSprites()
        {
            // Yields every damage-level sprite of every ambiguous sprite, in array order.
            foreach (AmbiguousBlendSprite abs in AmbiguousSprites)
                foreach (AtlasSprite s in abs.DamageLevels)
                    yield return s;
        }

        void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
        {
            _unambiguousSprites = new Dictionary<byte, UnambiguousBlendSprite>();
            AmbiguousBlendSprite.CreateUnambiguousSprites(AmbiguousSprites, _unambiguousSprites);
        }
    }
}
