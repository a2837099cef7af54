/*
 * Serialized snapshot of a part: its rules ID string, cell location and rotation index, where
 * Rotation is marked optional in serialized data.
 */
using System;
using Halfling.Geometry;
using Halfling.Serialization;

namespace ZennoVik.Ships.Parts
{
	[ReflectiveSerializable(Explicit = true)]
	struct PartSaveData
	{
		[Serial] public readonly string IDString;
		[Serial] public readonly IntVector2D Location;
		[Serial(Optional = true)] public readonly int Rotation;

		public PartSaveData(Part part)
		{
			if (part == null) throw new ArgumentNullException("part");
			IDString = part.Rules.IDString;
			Location = part.Location;
			Rotation = part.Rotation;
		}
	}
}
