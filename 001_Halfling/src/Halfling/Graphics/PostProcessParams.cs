/*
 * Compares, hashes and binary-serializes a set of post-processing settings: a color key, two
 * boolean flags, a mip level count and a compression setting. Equality, hashing, WriteTo and
 * ReadFrom each handle these same five members, so adding a member means updating all four.
 * WriteTo and ReadFrom must keep one field order, since the binary form carries no names or
 * markers.
 */
using System;
using System.Drawing;
using System.IO;
using Halfling.Serialization;

namespace Halfling.Graphics
{
    [ReflectiveSerialization(Explicit = true)]
    public partial struct PostProcessParams
    {
        #region Methods

        #region General

        public bool Equals(PostProcessParams other)
        {
            // Compression is compared with ==, so that type's own equality decides this part.
            return ColorKey.Equals(other.ColorKey)
                && MultiplyByAlpha == other.MultiplyByAlpha
                && FixTransparentColors == other.FixTransparentColors
                && MipLevels == other.MipLevels
                && Compression == other.Compression;
        }

        public override bool Equals(object obj)
        {
            return obj is PostProcessParams && Equals((PostProcessParams) obj);
        }

        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            int hashCode = ColorKey.GetHashCode();
            // Each step multiplies the running hash by 397 before XOR-ing the next member, so
            // member order changes the result; overflow wraps under the default unchecked
            // arithmetic.
            hashCode = (hashCode*397) ^ MultiplyByAlpha.GetHashCode();
            hashCode = (hashCode*397) ^ FixTransparentColors.GetHashCode();
            hashCode = (hashCode*397) ^ MipLevels.GetHashCode();
            hashCode = (hashCode*397) ^ Compression.GetHashCode();
            return hashCode;
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }

        #endregion
        #region Serialization

        #region Content

        public void WriteTo(BinaryWriter writer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            // Stream layout is the color key, two one-byte booleans, MipLevels as a four-byte int,
            // then whatever Compression writes; ReadFrom must read in exactly this order.
            writer.Write(ColorKey);
            writer.Write(MultiplyByAlpha);
            writer.Write(FixTransparentColors);
            writer.Write(MipLevels);
            Compression.WriteTo(writer);
        }

        public PostProcessParams ReadFrom(BinaryReader reader)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            // A fresh value is built and returned while this instance's own fields are not
            // assigned, so callers must use the return value.
            var result = new PostProcessParams();
            result.ColorKey = reader.ReadIntColor();
            result.MultiplyByAlpha = reader.ReadBoolean();
            result.FixTransparentColors = reader.ReadBoolean();
            result.MipLevels = reader.ReadInt32();
            // Compression consumes its own portion of the stream, mirroring Compression.WriteTo in
            // WriteTo.
            result.Compression = Compression.ReadFrom(reader);
            return result;
        }

        #endregion

        #endregion

        #endregion

        #region Operators

        /// <summary>
        /// Both operators defer to the typed Equals, so they compare the same five members without
        /// boxing.
        /// </summary>
        public static bool operator ==(PostProcessParams p1, PostProcessParams p2)
        {
            return p1.Equals(p2);
        }

        public static bool operator !=(PostProcessParams p1, PostProcessParams p2)
        {
            return !p1.Equals(p2);
        }

        #endregion
    }
}
