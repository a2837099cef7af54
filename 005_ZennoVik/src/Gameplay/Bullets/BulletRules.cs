/*
 * Describes one bullet type as read from the rules data: body size and mass, speed before and
 * after contact, range, penetration budget, the push on hit ships, and damage for six situations.
 * The six cases split by whether the part has operational integrity, and by whether the bullet is
 * entering, passing through or stopping. Fields marked PortableHash feed a portable hash; Sprite
 * and ParticleEffect are left out.
 */
using System;
using Halfling;
using Halfling.Asset;
using Halfling.Developer;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.ObjectText;
using Halfling.Platform;
using Halfling.System;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Scene.Dim2;
using Halfling.Serialization.Generic;
using Halfling.PortableHashing;
using Halfling.Graphics;
using Halfling.Plugins;
using Halfling.Timing;
using Halfling.Network;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using ZennoVik;
using ZennoVik.Game;

namespace ZennoVik.Bullets
{
    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    class BulletRules
    {
        [ObjectSaver]
        public IObjectSaver Saver;
        /// <summary>
        /// Key that GetBulletRules uses to find these rules again when a saved bullet is loaded.
        /// </summary>
        [Serial, PortableHash]
        public string ID;
        [Serial, PortableHash]
        public float Radius;
        [Serial, PortableHash]
        public float Density;
        [Serial]
        public ISprite Sprite;
        /// <summary>
        /// Compared with the total distance moved, including distance inside ships.
        /// </summary>
        [Serial, PortableHash]
        public float Range;
        [Serial, PortableHash]
        public float Speed;
        /// <summary>
        /// Speed the bullet is set to on each contact, replacing its flight speed.
        /// </summary>
        [Serial, PortableHash]
        public float PenetrationSpeed;
        [Serial, PortableHash]
        public Angle SpinSpeed;

        /// <summary>
        /// Penetration budget; a bullet stops once distance times part resistance, summed over
        /// steps, uses it up.
        /// </summary>
        [Serial, PortableHash]
        public float Penetration;
        [Serial, PortableHash]
        public float ExplosionImpulse;

        /// <summary>
        /// Entering hits, full strength; the operational one applies at most once per bullet.
        /// </summary>
        [Serial, PortableHash]
        public BulletHitRules HitOperational;
        [Serial, PortableHash]
        public BulletHitRules HitStructure;
        /// <summary>
        /// Per-step damage while passing through, multiplied by the step's distance.
        /// </summary>
        [Serial, PortableHash]
        public BulletHitRules PenetratingOperational;
        [Serial, PortableHash]
        public BulletHitRules PenetratingStructure;
        /// <summary>
        /// Flat damage on the step that exhausts the budget.
        /// </summary>
        [Serial, PortableHash]
        public BulletHitRules FinishedPenetratingOperational;
        [Serial, PortableHash]
        public BulletHitRules FinishedPenetratingStructure;
    }

    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    class BulletHitRules
    {
        /// <summary>
        /// Damage may be omitted from the data; penetrating hits scale it by distance and truncate
        /// it.
        /// </summary>
        [Serial(Optional = true), PortableHash]
        public int OperationalDamage;
        [Serial(Optional = true), PortableHash]
        public int StructuralDamage;
        [Serial(Optional = true)]
        public ParticleEffectRules ParticleEffect;
    }
}
