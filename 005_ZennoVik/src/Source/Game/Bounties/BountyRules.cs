/*
 * Defines one bounty from the bounty mode data: its tier, selection weight, spawn distance,
 * reward, target ship, condition script, self-destruct time and optional AI. The constructor reads
 * every Serial field by reflection through a reader that resolves part and door references against
 * the player ship rules. The manager uses Tier and RandomWeight to pick bounties, RewardMoney for
 * payouts and labels, and ID for metrics.
 */
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVik.Ships.Generators;
using ZennoVik.Ships.Parts;
using Microsoft.Scripting.Hosting;

namespace ZennoVik.Game.Bounties
{
    [ReflectiveSerializable(Explicit = true)]
    internal class BountyRules
    {
        [Serial]
        public int Tier;
        [Serial]
        public float RandomWeight;
        [Serial]
        public float MinDistanceFromPlayer;
        [Serial]
        public float MaxDistanceFromPlayer;
        [Serial]
        public int RewardMoney;
        [Serial]
        public float RewardMoneyAsFractionOfShipValue;
        [Serial(Optional = true)]
        public SerialSavedShip DesignedShip;
        [Serial(Optional = true)]
        public ShipGenerator RandomShip;
        [Serial]
        public string ShipName;
        [Serial]
        public int ShipPlayerIndex;
        [Serial]
        public ScriptSource SignificantShipCondition;
        [Serial]
        public Time TargetSelfDestructDuration;
        [Serial(Optional = true)]
        public string ShipAI;
        /// <summary>
        /// Has no Serial attribute, so the explicit reflective read leaves it unset.
        /// </summary>
        public string ID;

        public BountyRules(GenericSerialReader reader, ProgressTracker pt)
        {
            // Part and door references in the data are resolved against ShipRules.Player.
            reader = reader.GetReaderWithCustomDeserializers(
                new PartRulesReferenceSerializer(ShipRules.Player),
                new ZennoVik.Ships.Parts.Doors.DoorRulesReferenceSerializer(ShipRules.Player));
            reader.ReflectiveRead(this, false);
        }
    }
}
