/*
 * Names the Farseer collision category bits used by physics bodies and combines them for part
 * bodies.
 */
using FarseerPhysics.Dynamics;
using ZennoVik.Ships.Parts;

namespace ZennoVik {

    /// <summary>
    /// Collision categories for physics bodies.
    /// </summary>
    internal static class CollisionCategories {
        public const Category Ships =             Category.Cat1;
        public const Category OperationalParts =  Category.Cat2;
        public const Category StructuralParts =   Category.Cat3;
        public const Category Bullets =           Category.Cat4;
        public const Category Shields =           Category.Cat5;
        public const Category Debris =            Category.Cat6;

        /// <summary>
        /// Get the collision categoies for the body of a part.
        /// </summary>
        public static Category GetCollisionCategoriesFor(PartRules part) {
            // Every part body carries the Ships bit plus one part bit. Operational health gives
            // Cat1|Cat2, and any other HealthType gives Cat1|Cat3.
            Category cat = Ships;
            if (part.HealthType == HealthType.Operational) {
                cat |= OperationalParts;
            }
            else {
                cat |= StructuralParts;
            }
            return cat;
        }
    }
}
