using System;
using System.Collections.Generic;
using System.IO;
using Halfling.Serialization.Base;

namespace Halfling.Serialization.Binary
{
	/// <summary>
	/// Reads and writes objects as a binary stream. Binary has no paths: members are written one after the other,
	/// and read back in the same order, so a path below a reader or writer is the reader or writer itself.
	/// Null is not written by this serializer (types that may be null write their own marker, as NullableSerializer).
	/// </summary>
	public class BinarySerializer :
		BaseSerializer
		<
		BinarySerializer,
		BinaryReader,
		BinaryWriter,
		BinaryWriter,
		IBinarySerializable,
		IBinarySerializer,
		IBinaryDeserializer,
		IBinaryContentDeserializable,
		IBinaryContentDeserializer,
		BinaryConstructorAttribute
		>
	{
		public BinarySerializer(bool registerDefaults = true)
			: base(registerDefaults)
		{ }

		public BinarySerializer(BinarySerializer baseSerializer)
			: base(baseSerializer)
		{ }

		protected override string GetSourceName(BinaryReader source)
		{
			return "binary stream at " + PositionOf(source.BaseStream);
		}

		protected override string GetDestName(BinaryWriter dest)
		{
			return "binary stream at " + PositionOf(dest.BaseStream);
		}

		private static string PositionOf(Stream stream)
		{
			return stream.CanSeek ? stream.Position.ToString() : "?";
		}

		protected override bool SourceHasPath(BinaryReader source, string path)
		{
			return true;
		}

		protected override bool SourceHasPaths(BinaryReader source, List<string> paths)
		{
			return true;
		}

		protected override BinaryReader GetSourceAtPath(BinaryReader source, string path)
		{
			return source;
		}

		protected override BinaryReader GetSourceAtPaths(BinaryReader source, List<string> paths)
		{
			return source;
		}

		protected override BinaryWriter MakeDestAtPath(ref BinaryWriter dest, string path)
		{
			return dest;
		}

		protected override bool SourceIsNull(BinaryReader source)
		{
			return false;
		}

		protected override bool TryPutNullToDest(ref BinaryWriter dest)
		{
			return false;
		}

		protected override object GetSourceTrackingKey(BinaryReader source)
		{
			return null;
		}

		protected override object GetDestTrackingKey(BinaryWriter dest)
		{
			return null;
		}

		protected override void PutTrackingKeyToDest(ref BinaryWriter dest, object trackingKey)
		{
			throw new SerializeException("Binary streams cannot refer back to objects written before.");
		}

		protected override object GetGenericSourceKey(BinaryReader source)
		{
			return source;
		}

		protected override object GetGenericDestKey(BinaryWriter dest)
		{
			return dest;
		}

		protected override BinaryWriter GetSymlinkForDest(BinaryWriter dest)
		{
			return dest;
		}

		protected override BinaryWriter GetDestFromSymlink(BinaryWriter symlink)
		{
			return symlink;
		}

		protected override BinaryReader DereferenceSource(BinaryReader source)
		{
			return source;
		}

		protected override IObjectSaver CreateObjectSaverForSource(BinaryReader source)
		{
			return null;
		}

		protected override IObjectSaver CreateObjectSaverForDest(BinaryWriter dest)
		{
			return null;
		}

		protected override BinarySerializer CreateNewSerializer(bool registerDefaults)
		{
			return new BinarySerializer(registerDefaults);
		}

		protected override BinarySerializer CreateNewSerializer(BinarySerializer baseSerializer)
		{
			return new BinarySerializer(baseSerializer);
		}
	}
}
