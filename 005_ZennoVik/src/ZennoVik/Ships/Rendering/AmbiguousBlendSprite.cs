/*
 * Expands eight-character situation codes made of '0', '1' and '*' into a byte-keyed table of
 * UnambiguousBlendSprite. Each '*' branches into both bit values, and each resulting code is also
 * stored under its three rotations by two, four and six bits, with UV rotations 1 to 3. Entries
 * already present are never overwritten, so sprites processed earlier win. The static entry point
 * then requires the table to cover codes 0 through 254.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Serialization;

namespace ZennoVik.Ships.Rendering
{
	[ReflectiveSerializable(Explicit = true)]
	class AmbiguousBlendSprite
	{
        [Serial]
        public string SituationCode;
        [Serial]
        public AtlasSprite[] DamageLevels;
        [Serial(Optional = true, DefaultValue = 0f)]
        public float MinDamageFraction;
        [Serial(Optional = true, DefaultValue = 1f)]
        public float MaxDamageFraction;

        public void CreateUnambiguousSprites(Dictionary<byte, UnambiguousBlendSprite> unambiguousSprites)
        {
            if (unambiguousSprites == null) throw new ArgumentNullException("unambiguousSprites");
            // Exactly eight characters are required because each becomes one bit of the byte key.
            if (SituationCode.Length != 8)
            {
                throw new InvalidOperationException("The length of an AmbiguousBlendSprite's SituationCode must be 8.");
            }
            CreateUnambiguousSprites(0, 0, unambiguousSprites);
        }

        public static void CreateUnambiguousSprites(IEnumerable<AmbiguousBlendSprite> ambiguousSprites, Dictionary<byte, UnambiguousBlendSprite> unambiguousSprites)
        {
            if (ambiguousSprites == null) throw new ArgumentNullException("ambiguousSprites");
            if (unambiguousSprites == null) throw new ArgumentNullException("unambiguousSprites");

            foreach (var ambSprite in ambiguousSprites)
            {
                ambSprite.CreateUnambiguousSprites(unambiguousSprites);
            }
            // Runs after all sprites have been expanded, so a gap left by the whole set is
            // reported with its code in binary.
            for (byte curSituation = 0; curSituation < 255; curSituation++)
            {
                if (!unambiguousSprites.ContainsKey(curSituation))
                {
                    throw new InvalidOperationException("No unambiguous sprite was generated for situation code '" + Convert.ToString(curSituation, 2) + "'.");
                }
            }
        }

        /// <summary>
        /// Character i becomes the next lower bit as curSituation is shifted left, so the first
        /// character ends up as bit 7. Example: "1*000000" yields 0b10000000 and 0b11000000.
        /// </summary>
        void CreateUnambiguousSprites(byte curSituation, int i, Dictionary<byte, UnambiguousBlendSprite> unambiguousSprites)
        {
            if (i >= SituationCode.Length)
            {
                CreateUnambiguousSpritesForRotations(curSituation, unambiguousSprites);
                return;
            }
            char c = SituationCode[i];
            switch (c)
            {
                case '0':
                	CreateUnambiguousSprites((byte)(curSituation << 1), i + 1, unambiguousSprites);
                    break;
                case '1':
                	CreateUnambiguousSprites((byte)((curSituation << 1) | 1), i + 1, unambiguousSprites);
                    break;
                case '*':
                	CreateUnambiguousSprites((byte)(curSituation << 1), i + 1, unambiguousSprites);
                	CreateUnambiguousSprites((byte)((curSituation << 1) | 1), i + 1, unambiguousSprites);
                    break;
                default:
                    throw new InvalidOperationException("Character '" + c + "' in situation code is not valid.");
            }
        }

        void CreateUnambiguousSpritesForRotations(byte baseSituation, Dictionary<byte, UnambiguousBlendSprite> unambiguousSprites)
        {
            if (!unambiguousSprites.ContainsKey(baseSituation))
            {
                unambiguousSprites.Add(baseSituation, MakeUnambiguous(0));
            }
            // Rotates the code right by two bits: the low two bits move to the top. For base
            // 0b00000011 the three rotations are 0b11000000, 0b00110000 and 0b00001100. A code
            // equal to its own rotation, such as 0b01010101, keeps its first entry.
            var rotateBy2 = (byte)(((baseSituation & 0x3) << 6) | ((baseSituation & 0xFC) >> 2));
            if (!unambiguousSprites.ContainsKey(rotateBy2))
            {
                unambiguousSprites.Add(rotateBy2, MakeUnambiguous(1));
            }
            var rotateBy4 = (byte)(((baseSituation & 0xF) << 4) | ((baseSituation & 0xF0) >> 4));
            if (!unambiguousSprites.ContainsKey(rotateBy4))
            {
                unambiguousSprites.Add(rotateBy4, MakeUnambiguous(2));
            }
            var rotateBy6 = (byte)(((baseSituation & 0x3F) << 2) | ((baseSituation & 0xC0) >> 6));
            if (!unambiguousSprites.ContainsKey(rotateBy6))
            {
                unambiguousSprites.Add(rotateBy6, MakeUnambiguous(3));
            }
        }

        /// <summary>
        /// Builds a copy with the same damage range whose every damage level is remade with the
        /// given UV rotation, 0 for the base code up to 3 for the six-bit rotation.
        /// </summary>
        UnambiguousBlendSprite MakeUnambiguous(int uvRot)
        {
            var unambiguousSprite = new UnambiguousBlendSprite
            {
                DamageLevels = new AtlasSprite[DamageLevels.Length],
                MinDamageFraction = MinDamageFraction,
                MaxDamageFraction = MaxDamageFraction
            };
            for (int i = 0; i < DamageLevels.Length; i++)
            {
                unambiguousSprite.DamageLevels[i] = DamageLevels[i].MakeWithUVRotation(uvRot);
            }
            return unambiguousSprite;
        }
	}
}
