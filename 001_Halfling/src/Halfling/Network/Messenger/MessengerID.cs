/*
 * A 64-bit identifier value that prints and parses as hexadecimal. The generic serializer stores
 * it as that hex text, while the binary and object-bits serializers store the raw eight-byte
 * ulong. Equality, hashing and ordering compare only the wrapped ulong, and the explicit ulong
 * conversions expose it unchanged. NewRandom draws from a cryptographic generator and rejects
 * zero, so a generated ID never equals Zero.
 */
using System;
using System.Globalization;
using System.IO;

namespace Halfling.Network
{
    using ObjectBits;
    using Random;
    using Serialization;
    using Serialization.Base;
    using Serialization.Binary;
    using Serialization.Generic;
    using Serialization.ObjectBits;

    public partial struct MessengerID : IGenericSerializable, IBinarySerializable
    {
        #region Construction

        private MessengerID( ulong id ) { _id = id; }

        [GenericConstructor]
        private MessengerID( GenericSerialReader reader )
        {
            // Reads the text written by the generic WriteTo below and assigns the whole struct
            // from Parse, so malformed text fails here the same way Parse does.
            var str = reader.Read<string>( progressTracker: null );
            this = Parse( str );
        }

        [BinaryConstructor]
        [ObjectBitsConstructor]
        private MessengerID( BinaryReader reader )
        {
            _id = reader.ReadUInt64();
        }

        static MessengerID()
        {
            Zero = new MessengerID( 0 );
        }

        public static MessengerID NewRandom()
        {
            ulong id;
            // Redraws while the value is zero, keeping random IDs distinct from Zero and from
            // default(MessengerID), which both hold 0.
            do
            {
                id = CryptoRand.Instance.UInt64();
            } while( id == 0 );
            return new MessengerID( id );
        }

        public static MessengerID Parse( string str )
        {
            // Reads hex digits under the invariant culture; ulong.Parse throws on empty or non-hex
            // text and on values too large for a ulong.
            var value = ulong.Parse( str, NumberStyles.HexNumber, CultureInfo.InvariantCulture );
            return new MessengerID( value );
        }

        public static bool TryParse( string str, out MessengerID id )
        {
            ulong value;
            if( ulong.TryParse( str, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value ) )
            {
                id = new MessengerID( value );
                return true;
            }
            // On failure the out value holds 0, the same as Zero.
            id = default( MessengerID );
            return false;
        }

        #endregion
        #region Members

        public override bool Equals( object obj )
        {
            if( obj == null )
                return false;

            if( obj is MessengerID )
            {
                MessengerID other = ( MessengerID ) obj;
                return Equals( other );
            }

            return false;
        }
        public bool Equals( MessengerID other ) => _id == other._id;
        public override int GetHashCode() => _id.GetHashCode();
        public int CompareTo( MessengerID other ) => _id.CompareTo( other._id );
        /// <summary>
        /// Always 16 uppercase hex digits, zero-padded; e.g. 255 becomes 00000000000000FF, which
        /// Parse reads back to 255.
        /// </summary>
        public override string ToString() => _id.ToString( "X16" );

        #endregion
        #region IGenericSerializable

        void IGenericSerializable.WriteTo( GenericSerialWriter writer, ProgressTracker progressTracker )
        {
            writer.Write( ToString(), flags: WriteFlags.None, progressTracker: null );
        }

        #endregion
        #region IBinarySerializable

        void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo( BinarySerializer s, BinaryWriter dest, ProgressTracker progressTracker )
        {
            dest.Write( _id );
        }

        void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo( ObjectBitsSerializer s, OBNode dest, ProgressTracker progressTracker )
        {
            // Writes the same eight-byte value as the binary form into the node's data writer,
            // which the using block disposes.
            using( var writer = dest.GetDataWriter() )
                writer.Write( _id );
        }

        #endregion
        #region Operators

        public static bool operator ==( MessengerID left, MessengerID right ) => left.Equals( right );
        public static bool operator !=( MessengerID left, MessengerID right ) => !left.Equals( right );

        public static explicit operator ulong( MessengerID mid ) => mid._id;
        public static explicit operator MessengerID( ulong value ) => new MessengerID( value );

        #endregion
    }
}
