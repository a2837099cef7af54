/*
 * Bit flags for construction work; Default combines every flag except RebuildDestroyed, giving
 * 0x1D.
 */
using System;
using ZennoVik.Ships.Generators;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships
{
	[Flags]
	public enum ConstructionFlags
	{
		None = 0,
		RepairExisting = 0x1,
		RebuildDestroyed = 0x2,
		MatchBlueprints = 0x4,
		FireCrew = 0x8,
		HireCrew = 0x10,
		Default = RepairExisting | MatchBlueprints | FireCrew | HireCrew
	}
}
