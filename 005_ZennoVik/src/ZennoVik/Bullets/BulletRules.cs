/*
 * Describes one kind of bullet as serialized data: its size, density, sprite, range, speed and
 * penetration values. It also holds seven sets of hit rules, one for each impact case: operational
 * or structural targets, on first hit, while penetrating and after penetrating, plus shields. Each
 * set gives damage and effects.
 */
using System;
using Halfling.Graphics;
using ZennoVik.Game.Effects;
using Halfling.Serialization;
using Halfling.Game;
using Halfling.Geometry;


namespace ZennoVik.Bullets
{
    [ReflectiveSerializable(Explicit = true)]
    class BulletRules
    {
        [Serial]
        public string ID;
        [Serial]
        public float Radius;
        [Serial]
        public float Density;
        [Serial]
        public ISprite Sprite;
        [Serial]
        public float Range;
        [Serial]
        public float IdealRange;
        [Serial]
        public float Speed;
        [Serial]
        public float PenetrationSpeed;
        [Serial(Optional = true)]
        public Angle SpinSpeed;
        [Serial(Optional = true)]
        public float Penetration;
        [Serial(Optional = true)]
        public float ExplosionImpulse;


        [Serial]
        public HitRules HitOperational, HitStructural,
                        PenetratingOperational, PenetratingStructural,
                        FinishedPenetratingOperational, FinishedPenetratingStructural,
                        HitShield;

        /// <summary>
        /// Seconds of flight, taken from range over speed; Range 600 at Speed 300 gives 2. A zero
        /// Speed yields infinity, or NaN if Range is also zero.
        /// </summary>
        public float Lifetime { get { return Range / Speed; } }


        [ReflectiveSerializable(Explicit = true)]
        public class HitRules
        {
            [Serial(Optional = true)]
            public int Damage;
            [Serial(Optional = true)]
            public MultiEffectRules Effects;
        }


        public BulletRules()
        {
        }
    }
}
