using System;

namespace Halfling.Serialization
{
	[Flags]
	public enum WriteFlags
	{
		None = 0,
		SkipCustomSerializer = 1 << 0,
		SkipSelfSerializer = 1 << 1,
		DisablePolymorphism = 1 << 2,
		DontSetObjectSaver = 1 << 3,
		DontTrackMultipleReferences = 1 << 4,
		SkipReflectionSerializer = 1 << 5,

		// Older names of SkipCustomSerializer: a custom serializer writes the object it was
		// given in place (inline, without its own metadata) without running itself again.
		AllowRecursion = SkipCustomSerializer,
		ForceInline = SkipCustomSerializer,
		NoGenericMetadata = SkipCustomSerializer,
		IgnoreGenericSerializers = SkipCustomSerializer
	}
}
