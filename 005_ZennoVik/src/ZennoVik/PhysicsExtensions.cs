using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Halfling.Geometry;
using Halfling.Timing;
using Microsoft.Xna.Framework;
using System;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;

namespace ZennoVik
{
    internal static class PhysicsExtensions
    {
        // Optimized ray-casting systems to avoid allocations:
        #region Private Fields

        [ThreadStatic]
        private static Func<Fixture, Vector2D, bool> s_condition;

        [ThreadStatic]
        private static Fixture s_hitFixture;

        [ThreadStatic]
        private static Vector2D s_hitPoint;
        #endregion Private Fields

        #region Public Methods

        /// <summary>
        ///        Does a ray cast and reports the fixture closest to the
        ///        starting point that collides with the ray.
        /// </summary>
        /// <param name="world">
        ///        The world.
        /// </param>
        /// <param name="start">
        ///        The start of the ray.
        /// </param>
        /// <param name="end">
        ///        The end of the ray.
        /// </param>
        /// <param name="hitPoint">
        ///        On return, contains the position in space where the ray hit
        ///        the fixture.
        /// </param>
        /// <param name="collisionCategories">
        ///        One or more collision categories to consider.
        /// </param>
        /// <param name="condition">
        ///        An optional condition a fixture and hit point must meet.
        /// </param>
        /// <returns>
        ///        The first fixture that matches all criteria, or
        ///        <see langword="null"/> if none match.
        /// </returns>
        public static Fixture RayCastFirst(this World world, Vector2D start, Vector2D end,
            out Vector2D hitPoint, Category collisionCategories = Category.All,
            Func<Fixture, Vector2D, bool> condition = null)
        {
            s_condition = condition;
            world.RayCast((fixture, point, normal, fraction) =>
            {
                if ((fixture.CollisionCategories & collisionCategories) != Category.None)
                {
                    if (s_condition is null || s_condition(fixture, point))
                    {
                        s_hitFixture = fixture;
                        s_hitPoint = point;
                        return fraction;
                    }
                }
                else
                {
                    // Skip this fixture quickly
                    return -1;
                }

                return -1;
            }, start, end);

            var result = s_hitFixture;
            hitPoint = s_hitPoint;
            s_condition = null;
            s_hitFixture = null;
            s_hitPoint = Vector2D.Zero;

            return result;
        }

        /// <summary>
        ///        Does a ray cast and reports any fixture found that matches
        ///        the criteria, with no regard for distance from the starting
        ///        point. This is useful for quick collision detection with
        ///        no regard for ordering, because it immediately aborts the
        ///        ray cast once it finds any fixture.
        /// </summary>
        /// <param name="world">
        ///        The world.
        /// </param>
        /// <param name="start">
        ///        The start of the ray.
        /// </param>
        /// <param name="end">
        ///        The end of the ray.
        /// </param>
        /// <param name="hitPoint">
        ///        On return, contains the position in space where the ray hit
        ///        the fixture.
        /// </param>
        /// <param name="collisionCategories">
        ///        One or more collision categories to consider.
        /// </param>
        /// <param name="condition">
        ///        An optional condition a fixture and hit point must meet.
        /// </param>
        /// <returns>
        ///        The first fixture that matches all criteria, or
        ///        <see langword="null"/> if none match.
        /// </returns>
        public static Fixture RayCastAny(this World world, Vector2D start, Vector2D end,
            out Vector2D hitPoint, Category collisionCategories = Category.All,
            Func<Fixture, Vector2D, bool> condition = null)
        {
            s_condition = condition;
            world.RayCast((fixture, point, normal, fraction) =>
            {
                if ((fixture.CollisionCategories & collisionCategories) != Category.None)
                {
                    if (s_condition is null || s_condition(fixture, point))
                    {
                        s_hitFixture = fixture;
                        s_hitPoint = point;
                        return 0;
                    }
                }
                else
                {
                    // Skip this fixture quickly
                    return -1;
                }

                return -1;
            }, start, end);

            var result = s_hitFixture;
            hitPoint = s_hitPoint;
            s_condition = null;
            s_hitFixture = null;
            s_hitPoint = Vector2D.Zero;

            return result;
        }
        #endregion Public Methods
    }
}
