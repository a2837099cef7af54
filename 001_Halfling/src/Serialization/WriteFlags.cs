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
		SkipReflectionSerializer = 1 << 5
	}
}
