/*
 * Defines a serializable record of bounty settings, plus a text serializer that maps a dictionary
 * of these records to and from a group node. Reading builds one record from each child node and
 * sets its ID from the child's name. Writing first prunes children whose names are not dictionary
 * keys, then writes each record under its ID. ID has no Serial attribute, so the reflective read
 * leaves it alone and the dictionary reader fills it in.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Timing;
using JetBrains.Annotations;
using Microsoft.Scripting.Hosting;
using ZennoVik.Ships;
using ZennoVik.Ships.Generators;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using Time = Halfling.Timing.Time;

namespace ZennoVik.Game.BountyMode
{
    [ReflectiveSerializable(Explicit = true)]
    class BountyRules
    {
        [Serial] public int Tier;

        [Serial] public float RandomWeight;

        [Serial] public float MinDistanceFromPlayer, MaxDistanceFromPlayer;

        [Serial] public int RewardMoney;
        [Serial] public float RewardMoneyAsFractionOfShipValue;


        [Serial(Optional = true)] public SerialSavedShip DesignedShip;
        [Serial(Optional = true)] public ShipGenerator RandomShip;

        [Serial] public string ShipName;

        [Serial] public int ShipPlayerIndex;

        [Serial] public CompiledCode SignificantShipCondition;

        [Serial] public Time TargetSelfDestructDuration;

        [Serial(Optional = true)] public string ShipAI;

        public string ID;


        /// <summary>
        /// Fills every Serial field through reflection. Fields marked Optional may be missing from
        /// the input.
        /// </summary>
        public BountyRules([NotNull] GenericSerialReader reader, [CanBeNull] ProgressTracker pt)
        {
            // The wrapped reader resolves part and door rule references against ShipRules.Player
            // during the read. It must replace the reader before ReflectiveRead, or those
            // references would be read without the custom deserializers.
            reader = reader.GetReaderWithCustomDeserializers(new PartRulesReferenceSerializer(ShipRules.Player), new DoorRulesReferenceSerializer(ShipRules.Player));
            reader.ReflectiveRead(this);
        }
    }


    [DefaultSerializer]
    class BountyRulesDictionarySerializer : IObjectTextSerializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            // Matches only this exact dictionary type. Subclasses and dictionaries with other key
            // or value types are not claimed.
            return (type == typeof(Dictionary<string, BountyRules>));
        }

        public void Write([NotNull] ObjectTextSerializer s, [NotNull] INode node, [NotNull] object obj, [NotNull] Type type, [CanBeNull] ProgressTracker progressTracker)
        {
            var dict = (Dictionary<string, BountyRules>)obj;

            // Reuses the node when it is already a group. Otherwise it is replaced by a new group
            // built from the dictionary's keys.
            var group = node as Group;
            if(group == null)
            {
                string[] keysArray = new string[dict.Count];
                dict.Keys.CopyTo(keysArray, 0);
                group = Group.Replace(node, keysArray);
            }

            //Remove unused keys from the group
            var removeList = new List<INode>();
            // Children are collected first and removed in a second loop, so LocalChildren is not
            // changed while it is being enumerated.
            foreach(var child in group.LocalChildren)
            {
                if(!dict.ContainsKey(child.Name))
                    removeList.Add(child);
            }
            foreach(var rm in removeList)
                group.LocalChildren.Remove(rm);

            //Add or overwrite all values
            foreach(var value in dict.Values)
            {
                // Each record is written under its ID. The reader sets the ID equal to the
                // dictionary key, so a read-then-write keeps the same child names.
                s.Write(group, value.ID, value);
            }
        }

        public bool CanRead(Type type)
        {
            return (type == typeof(Dictionary<string, BountyRules>));
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            var group = node as Group;
            // Only group nodes can hold the named children that become the dictionary's keys.
            if(group == null) throw new InvalidOperationException("Dictionaries of BountyRules can only be deserialized from group nodes.");

            var dict = new Dictionary<string, BountyRules>();

            // An empty group yields an empty dictionary.
            foreach(IGroupedNode child in group)
            {
                BountyRules rules = s.Read<BountyRules>(child);
                rules.ID = child.Name;
                // Add throws if two children share a name, so duplicate names abort the whole
                // read.
                dict.Add(rules.ID, rules);
            }

            return dict;
        }
    }
}
