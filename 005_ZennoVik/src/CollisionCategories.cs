using FarseerPhysics.Dynamics;

namespace ZennoVik
{
    /// <summary>
    /// Categories used by the Farseer physics library.
    /// </summary>
    static class CollisionCategories
    {
        public const Category Ships = (Category)(1 << 0);
        public const Category Bullets = (Category)(1 << 1);
        public const Category Debris = (Category)(1 << 2);
    }
}
