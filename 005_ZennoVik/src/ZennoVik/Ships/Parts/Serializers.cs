/*
 * Converts part-component rules to and from serialized form. PartComponentRulesSerializer writes a
 * "Type" tag naming the concrete rules class, then the object itself. On reading it takes that tag
 * first and uses it to pick the concrete type to read, so the tag must come before the body in
 * both directions. PartComponentRulesDictionarySerializer stores a name-to-rules dictionary as an
 * object-text group with one child per entry and updates an existing group in place. On reading it
 * rebuilds the dictionary, taking each entry's ID from its child's name.
 */
using System;
using System.Collections.Generic;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using ZennoVik.Ships.Parts.Ammo;
using ZennoVik.Ships.Parts.Colliders;
using ZennoVik.Ships.Parts.Crew;
using ZennoVik.Ships.Parts.Graphics;
using ZennoVik.Ships.Parts.Propulsion;
using ZennoVik.Ships.Parts.Weapons;

namespace ZennoVik.Ships.Parts
{
    [DefaultSerializer]
    internal class PartComponentRulesSerializer
     : IGenericSerializer
        ,IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return (type == typeof(PartComponentRules));
        }

        public void
        Write(
            GenericSerialWriter writer,
            object obj,
            Type type,
            ProgressTracker progressTracker)
        {
            // The checks run in order and the first match wins, so if one listed rules class
            // derives from another, the derived class must be tested first or it gets written with
            // its base's tag.
            PartComponentType compType;
            if (obj is ThrusterRules)
            {
                compType = PartComponentType.Thruster;
            }
            else if (obj is PartSpriteRules)
            {
                compType = PartComponentType.Sprite;
            }
            else if (obj is PartGraphicsRules)
            {
                compType = PartComponentType.Graphics;
            }
            else if (obj is PartBlendSpriteRules)
            {
                compType = PartComponentType.BlendSprite;
            }
            else if (obj is PartAmmoSpritesRules)
            {
                compType = PartComponentType.AmmoSprites;
            }
            else if (obj is PartParticleEffectRules)
            {
                compType = PartComponentType.ParticleEffect;
            }
            else if (obj is TurretRules)
            {
                compType = PartComponentType.Turret;
            }
            else if (obj is AmmoConsumerRules)
            {
                compType = PartComponentType.AmmoConsumer;
            }
            else if (obj is AmmoStorageRules)
            {
                compType = PartComponentType.AmmoStorage;
            }
            else if (obj is AmmoConverterRules)
            {
                compType = PartComponentType.AmmoConverter;
            }
            else if (obj is CircleColliderRules)
            {
                compType = PartComponentType.CircleCollider;
            }
            else if (obj is PartCrewRules)
            {
                compType = PartComponentType.PartCrew;
            }
            else if (obj is CrewLocationRules)
            {
                compType = PartComponentType.CrewLocation;
            }
            else
            {
                // A rules class with no check here cannot be written until it gets a tag and a
                // matching case in Read.
                throw new NotSupportedException(
                    "Unable to serialize part component rules of type '" +
                        obj.GetType() + "'."
                );
            }

            // The tag goes before the body because Read needs it to decide which concrete type to
            // read next.
            writer.Write("Type", compType);
            writer.Write(obj);
        }

        public bool CanRead(Type type)
        {
            return (type == typeof(PartComponentRules));
        }

        public object
        Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            PartComponentType compType
                = reader.Read<PartComponentType>("Type");

            // The switch has to cover every tag Write can produce; case order does not matter here
            // since each case matches one exact enum value.
            switch (compType)
            {
            case PartComponentType.Thruster:
                return reader.Read<ThrusterRules>();
            case PartComponentType.Sprite:
                return reader.Read<PartSpriteRules>();
            case PartComponentType.Graphics:
                return reader.Read<PartGraphicsRules>();
            case PartComponentType.BlendSprite:
                return reader.Read<PartBlendSpriteRules>();
            case PartComponentType.AmmoSprites:
                return reader.Read<PartAmmoSpritesRules>();
            case PartComponentType.ParticleEffect:
                return reader.Read<PartParticleEffectRules>();
            case PartComponentType.Turret:
                return reader.Read<TurretRules>();
            case PartComponentType.AmmoStorage:
                return reader.Read<AmmoStorageRules>();
            case PartComponentType.AmmoConsumer:
                return reader.Read<AmmoConsumerRules>();
            case PartComponentType.AmmoConverter:
                return reader.Read<AmmoConverterRules>();
            case PartComponentType.CircleCollider:
                return reader.Read<CircleColliderRules>();
            case PartComponentType.PartCrew:
                return reader.Read<PartCrewRules>();
            case PartComponentType.CrewLocation:
                return reader.Read<CrewLocationRules>();
            // Reached for a tag value that has no case below, so the read stops instead of
            // guessing a type.
            default:
                throw new NotSupportedException(
                    "Unable to deserialize part component rules of type '" +
                        compType + "'."
                );
            }
        }
    }

    [DefaultSerializer]
    internal class PartComponentRulesDictionarySerializer
     : IObjectTextSerializer
        ,IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return (type == typeof(Dictionary<string,PartComponentRules>));
        }

        public void
        Write(
            ObjectTextSerializer s,
            INode node,
            object obj,
            Type type,
            ProgressTracker progressTracker)
        {
            var dict = (Dictionary<string,PartComponentRules> )obj;

            // An existing group is reused, so children whose names match keys are written over in
            // place rather than rebuilt.
            var group = node as Group;
            if (group == null)
            {
                // When the node is not a group, it is swapped through Replace, given the
                // dictionary's keys, and the result serves as the group.
                var keys = new string[dict.Count];
                dict.Keys.CopyTo(keys, 0);
                group = node.Replace(keys);
            }

            // Children whose names are no longer dictionary keys are collected first and removed
            // afterwards, so LocalChildren is not changed while it is being enumerated.
            var toRemove = new List<INode>();
            foreach (var child in group.LocalChildren)
            {
                if (!dict.ContainsKey(child.Name))
                {
                    toRemove.Add(child);
                }
            }
            foreach (var child in toRemove)
            {
                group.LocalChildren.Remove(child);
            }

            // Each value is written under its own ID, not under the dictionary key it is stored
            // at.
            foreach (var part in dict.Values)
            {
                s.Write(group, part.ID, part);
            }
        }

        public bool CanRead(Type type)
        {
            return (type == typeof(Dictionary<string,PartComponentRules>));
        }

        public object
        Read(
            ObjectTextSerializer s,
            INode node,
            Type type,
            ProgressTracker progressTracker)
        {
            // Only a group can hold one child per entry, so any other node kind is rejected.
            var group = node as Group;
            if (group == null)
            {
                throw new InvalidOperationException(
                    "Dictionaries of PartComponentRules can " +
                    "only be deserialized from group nodes."
                );
            }

            var dict = new Dictionary<string,PartComponentRules>();
            foreach (var child in group)
            {
                var components
                    = s.Read<PartComponentRules>(child);
                // The ID comes from the child's name and overwrites whatever the body held; for
                // example, a child named "Engine" yields an entry whose ID and key are both
                // "Engine".
                components.ID = child.Name;
                // Dictionary.Add throws on a duplicate key, so two children with the same name
                // make the read fail.
                dict.Add(components.ID, components);
            }
            return dict;
        }
    }
}
