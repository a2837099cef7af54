/*
 * Holds the serialized, optional placement settings for a chainable component. The total methods
 * derive its placement from the part's rules by following ChainedTo, using the same offset and
 * rotation math as the runtime component.
 */
using Halfling.Geometry;
using Halfling.Serialization;

using System;

namespace ZennoVik.Ships.Parts {
    [ReflectiveSerializable(Explicit = true)]
    internal abstract class ChainablePartComponentRules : PartComponentRules {
        [Serial(Optional = true)]
        public Vector2D Location;

        [Serial(Optional = true)]
        public Direction Rotation;

        [Serial(Optional = true)]
        public string ChainedTo;

        public override Vector2D GetTotalLocation(PartRules part) {
            if (part == null) { throw new ArgumentNullException(nameof(part)); }
            if (ChainedTo != null) {
                var chainedRules = part.Components[ChainedTo];
                // Recurses through the chained rules, so a chain A→B→C resolves C first, then B,
                // then this component's offset.
                var relative = Location.Rotate(chainedRules.GetTotalRotation(part));
                return relative + chainedRules.GetTotalLocation(part);
            }
            return Location;
        }

        public override Direction GetTotalRotation(PartRules part) {
            if (part == null) { throw new ArgumentNullException(nameof(part)); }
            if (ChainedTo != null) {
                var chainedRules = part.Components[ChainedTo];
                return chainedRules.GetTotalRotation(part) + (Angle)Rotation;
            }
            // Unchained rules return their own values unchanged, with no part transform applied.
            return Rotation;
        }
    }
}
