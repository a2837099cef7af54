/*
 * Serializable player-value bounds for a bounty tier; omitted bounds default to the full int
 * range.
 */
using System;
using Halfling.Serialization;

namespace ZennoVik.Game.BountyMode
{
    [ReflectiveSerializable(Explicit = true)]
    class BountyTierRules
    {
        [Serial(Optional = true)] public int MinPlayerValue = Int32.MinValue;
        [Serial(Optional = true)] public int MaxPlayerValue = Int32.MaxValue;
    }
}
