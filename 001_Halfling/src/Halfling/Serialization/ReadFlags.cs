using System;
using System.Linq;

namespace Halfling.Serialization
{
	[Flags]
	public enum ReadFlags
	{
		None = 0,

		/// <summary>
		/// If set, the item will not attempt to
		/// be deserialized by any deserializers
		/// specified in the Serializer. 
		/// </summary>
		SkipCustomDeserializer = 1,

		/// <summary>
		/// If set, the item will not attempt to
		/// be deserialized via IBinaryReadable
		/// or IObjectTextReadable.
		/// 
		/// If combined with SkipCustomDeserializer,
		/// the item will be read via reflection.
		/// </summary>
		SkipSelfDeserializer = 2,

		/// <summary>
		/// Sets the option to None
		/// </summary>
		ForceNoOption = 4,

		DisablePolymorphism = 8,

		/// <summary>
		/// Stop the Serializer from setting its static
		/// Current Object Saver with whatever it's currently
		/// reading.
		/// </summary>
		DontSetObjectSaver = 16,

		DontTrackMultipleReferences = 32,

		SkipConstructorDeserializer = 64,

		SkipCustomContentDeserializer = 128,

		SkipReflectionDeserializer = 256,

		SkipSelfContentDeserializer = 512,

		/// <summary>
		/// Older name of <see cref="SkipCustomDeserializer"/>: a custom deserializer reads
		/// its own type without running itself again.
		/// </summary>
		SkipOtherDeserializers = SkipCustomDeserializer,

		/// <summary>
		/// Older name of <see cref="SkipCustomDeserializer"/> (the custom deserializers were the
		/// generic ones).
		/// </summary>
		IgnoreGenericSerializers = SkipCustomDeserializer
	}
}
