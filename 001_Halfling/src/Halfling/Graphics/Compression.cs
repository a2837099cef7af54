using System;
using System.IO;

namespace Halfling.Graphics
{
    /// <summary>
    /// Defines the compression format and quality for textures.
    /// </summary>
    [Serialization.ReflectiveSerialization(Explicit = true)]
    public partial struct Compression
        : IEquatable<Compression>
    {
        #region Predefined compression values

        /// <summary>
        /// No compression.
        /// </summary>
        public static readonly Compression None;
        /// <summary>
        /// Compression using <see cref="CompressionFormat.NoAlpha"/> and <see cref="CompressionQuality.Fast"/>.
        /// </summary>
        public static readonly Compression NoAlphaFast;
        /// <summary>
        /// Compression using <see cref="CompressionFormat.NoAlpha"/> and <see cref="CompressionQuality.Normal"/>.
        /// </summary>
        public static readonly Compression NoAlphaNormal;
        /// <summary>
        /// Compression using <see cref="CompressionFormat.NoAlpha"/> and <see cref="CompressionQuality.Best"/>.
        /// </summary>
        public static readonly Compression NoAlphaBest;
        /// <summary>
        /// Compression using <see cref="CompressionFormat.AlphaCutout"/> and <see cref="CompressionQuality.Fast"/>.
        /// </summary>
        public static readonly Compression AlphaCutoutFast;
        /// <summary>
        /// Compression using <see cref="CompressionFormat.AlphaCutout"/> and <see cref="CompressionQuality.Normal"/>.
        /// </summary>
        public static readonly Compression AlphaCutoutNormal;
        /// <summary>
        /// Compression using <see cref="CompressionFormat.AlphaCutout"/> and <see cref="CompressionQuality.Best"/>.
        /// </summary>
        public static readonly Compression AlphaCutoutBest;
        /// <summary>
        /// Compression using <see cref="CompressionFormat.FullAlpha"/> and <see cref="CompressionQuality.Fast"/>.
        /// </summary>
        public static readonly Compression FullAlphaFast;
        /// <summary>
        /// Compression using <see cref="CompressionFormat.FullAlpha"/> and <see cref="CompressionQuality.Normal"/>.
        /// </summary>
        public static readonly Compression FullAlphaNormal;
        /// <summary>
        /// Compression using <see cref="CompressionFormat.FullAlpha"/> and <see cref="CompressionQuality.Best"/>.
        /// </summary>
        public static readonly Compression FullAlphaBest;

        #endregion

        /// <summary>
        /// Initializes the <see cref="Compression"/> struct.
        /// </summary>
        static Compression()
        {
            None = new Compression(CompressionFormat.None);
            NoAlphaFast = new Compression(CompressionFormat.NoAlpha, CompressionQuality.Fast);
            NoAlphaNormal = new Compression(CompressionFormat.NoAlpha, CompressionQuality.Normal);
            NoAlphaBest = new Compression(CompressionFormat.NoAlpha, CompressionQuality.Best);
            AlphaCutoutFast = new Compression(CompressionFormat.AlphaCutout, CompressionQuality.Fast);
            AlphaCutoutNormal = new Compression(CompressionFormat.AlphaCutout, CompressionQuality.Normal);
            AlphaCutoutBest = new Compression(CompressionFormat.AlphaCutout, CompressionQuality.Best);
            FullAlphaFast = new Compression(CompressionFormat.FullAlpha, CompressionQuality.Fast);
            FullAlphaNormal = new Compression(CompressionFormat.FullAlpha, CompressionQuality.Normal);
            FullAlphaBest = new Compression(CompressionFormat.FullAlpha, CompressionQuality.Best);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Compression"/> struct.
        /// </summary>
        /// <param name="format">The compression format.</param>
        /// <param name="quality">The compression quality.</param>
        public Compression(CompressionFormat format, CompressionQuality quality = CompressionQuality.Normal)
        {
            Format = format;
            Quality = quality;
        }

        /// <summary>
        /// Determines if this instance is equal to <paramref name="other"/>.
        /// </summary>
        /// <param name="other">The other compression structure.</param>
        /// <returns><c>true</c> if they are equal, <c>false</c> if not.</returns>
        public bool Equals(Compression other)
        {
            return Format == other.Format && Quality == other.Quality;
        }

        /// <summary>
        /// Determines if this instance is equal to <paramref name="obj"/>.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns><c>true</c> if they are equal, <c>false</c> if not.</returns>
        public override bool Equals(object obj)
        {
            return obj is Compression && Equals((Compression)obj);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((byte)Format * 397) ^ (byte)Quality;
            }
        }

        /// <summary>
        /// Gets a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// The string representation.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{{Format={0}, Quality={1}}}", Format, Quality);
        }

        /// <summary>
        /// Writes the contents to the specified <see cref="BinaryWriter"/>.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <c>null</c>.</exception>
        public void WriteTo(BinaryWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write((byte)Format);
            if (Format != CompressionFormat.None)
                writer.Write((byte)Quality);
        }

        /// <summary>
        /// Reads the contents from the specified <see cref="BinaryReader"/>.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>The compression contents.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <c>null</c>.</exception>
        public static Compression ReadFrom(BinaryReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            var result = new Compression();
            result.Format = (CompressionFormat)reader.ReadByte();
            if (result.Format != CompressionFormat.None)
                result.Quality = (CompressionQuality)reader.ReadByte();
            else
                result.Quality = CompressionQuality.Normal;

            return result;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="c1">The first compression object.</param>
        /// <param name="c2">The second compression object.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(Compression c1, Compression c2)
        {
            return c1.Equals(c2);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="c1">The first compression object.</param>
        /// <param name="c2">The second compression object.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(Compression c1, Compression c2)
        {
            return !c1.Equals(c2);
        }
    }
}
