/*
 * Which transform parts persist; Default omits Scale, while All includes it.
 */
using System;

namespace Halfling.Scene.Dim2
{
	[Flags]
	public enum TransformPersistFlags : Int32
	{
		Location = 1,
		Rotation = 2,
		Scale    = 4,
		All      = Location | Rotation | Scale,
		Default  = Location | Rotation
	}
}
