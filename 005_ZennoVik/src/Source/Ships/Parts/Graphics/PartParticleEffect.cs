/*
 * Drives a particle effect for a ship part. When the part activates it creates a particle node
 * under the game root, and it drops that node when the part deactivates. As the node's spawner, it
 * takes particles from the rules' spawner, scales them by the effect factor and moves them from
 * part space into world space. It also adds the ship's velocity at the part's location. Direction
 * and strength can follow a chained component plus extra components named in the rules.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Halfling;
using Halfling.Collision;
using Halfling.Editor.PropertyEditing;
using Halfling.Geometry;
using Halfling.Particles.Dim2;
using Halfling.Physics.Dim2.Fixtures;
using Halfling.Physics.Internal.Dim2.Generic.Vertices;
using Halfling.PortableHashing;
using Halfling.Random;
using Halfling.Scene.Dim2;
using Halfling.Serialization.BinaryStream;
using Halfling.Serialization;
using Halfling.Timing;
using Microsoft.Xna.Framework;
using ZennoVik.Game;
using Halfling.Serialization.BinaryStream.Surrogates;

namespace ZennoVik.Ships.Parts.Graphics
{
    internal class PartParticleEffect : ChainablePartComponent, IParticleSpawner
    {
        public new PartParticleEffectRules Rules { get; private set; }

        private ParticleEffect _effectNode;

        public ReadOnlyCollection<PartComponent> AdditionalEffectsFrom { get; private set; }

        public PartParticleEffect(Part part, PartParticleEffectRules rules) : base(part, rules, false)
        {
            Rules = rules;

            part.Activated += this.OnPartActivated;
            part.Deactivated += this.OnPartDeactivated;

            var additionalEffectsFrom = new List<PartComponent>();
            if (Rules.AdditionalEffectsFrom != null)
            {
                foreach (var name in Rules.AdditionalEffectsFrom)
                {
                    // Names are resolved once, here, so components added to the part later are not
                    // picked up.
                    additionalEffectsFrom.Add(part.Components[name]);
                }
            }
            this.AdditionalEffectsFrom = additionalEffectsFrom.AsReadOnly();
        }

        private void OnPartActivated(object sender, EventArgs e)
        {
            // The node is given this component as its spawner, so its updates call SpawnParticles
            // below.
            _effectNode = new ParticleEffect(this, Rules.ParticleEffect.Effect.Updater, Rules.ParticleEffect.Effect.Renderer, Rules.ParticleEffect.Bucket, false) {Parent = this.GameRoot};
        }

        private void OnPartDeactivated(object sender, EventArgs e)
        {
            // The node is flagged for auto-removal and the reference released; the next activation
            // builds a fresh node.
            _effectNode.AutoRemove = true;
            _effectNode = null;
        }

        public override Direction Rotation
        {
            get
            {
                if (this.ChainedComponent != null || AdditionalEffectsFrom.Count > 0)
                {
                    // Each source adds a unit vector at its rotation scaled by its factor. For
                    // example, sources at 0° and 90° with factor 1 each sum to (1,1), a 45°
                    // direction, which is then offset by the rules' rotation. A zero sum falls
                    // back to the part's own rotation.
                    var vector = ChainedComponent != null ? Vector2D.FromAngle((Angle)ChainedComponent.Rotation) * ChainedComponent.EffectFactor : Vector2D.Zero;
                    foreach (var component in AdditionalEffectsFrom) vector += Vector2D.FromAngle((Angle)component.Rotation) * component.EffectFactor;
                    return vector == Vector2D.Zero ? this.Part.TransformRotationFromRules(this.Rules.Rotation) : vector.Direction + (Angle)Rules.Rotation;
                }
                else return this.Part.TransformRotationFromRules(this.Rules.Rotation);
            }
        }

        public override float EffectFactor
        {
            get
            {
                // With no sources the factor is 1. Otherwise the additional factors are summed
                // before taking the absolute value, so opposite signs cancel. For example, chained
                // -0.5 with extras 0.3 and -0.6 gives 0.5 + |-0.3| = 0.8.
                return ChainedComponent != null || AdditionalEffectsFrom.Count > 0 ? (ChainedComponent != null ? Math.Abs(ChainedComponent.EffectFactor) : 0) + Math.Abs(AdditionalEffectsFrom.Sum(c => c.EffectFactor)) : 1;
            }
        }

        public IEnumerable<Particle> SpawnParticles(Wrapper<Time> accumulatedTime, IRand rand)
        {
            float factor;
            // Below the 0.025 threshold, or with no game root, accumulated time is reset so idle
            // time does not carry over into a later burst.
            if ((factor = this.EffectFactor) < 0.025 || this.GameRoot == null)
            {
                accumulatedTime.Value = 0;
                yield break;
            }
            var spawner = Rules.ParticleEffect.Effect.Spawner;
            var particles = spawner.SpawnParticles(accumulatedTime, App.Rand);
            var itselfOffset = this.Location;
            var itselfRotation = (Angle)this.Rotation;
            var thisPointWorld = this.Ship.TransformPointToWorld(itselfOffset);

            // This is the body's velocity at the part's world point, so it includes the effect of
            // the ship's spin as well as its linear motion.
            var shipVelocityVector = (Vector2D)this.Ship.Physics.Body.GetLinearVelocityFromWorldPoint((Vector2)thisPointWorld);
            foreach (var particle in particles)
            {
                // Particles are scaled and placed in ship space first, then converted to world
                // space. The ship velocity is added last because it is already a world vector.
                particle.Scale *= factor;
                particle.Location += itselfOffset;
                particle.Rotation += itselfRotation;
                particle.Velocity = particle.Velocity.Rotate(itselfRotation);
                particle.Location = this.Ship.TransformPointToWorld(particle.Location);
                particle.Rotation = this.Ship.TransformRotationToWorld(particle.Rotation);
                particle.Scale = this.Ship.TransformScaleToWorld(particle.Scale);
                particle.Velocity = this.Ship.TransformVectorToWorld(particle.Velocity);
                particle.ScaleVelocity = this.Ship.TransformScaleToWorld(particle.ScaleVelocity);
                particle.Velocity += shipVelocityVector;
                _effectNode.Updater.Particles.Add(particle);
            }
        }
    }

    [ReflectiveSerializable(Explicit = true), ReflectivePortableHashable]
    internal class PartParticleEffectRules : ChainablePartComponentRules
    {
        [Serial]
        public ParticleEffectRules ParticleEffect;

        /// <summary>
        /// Optional; when null, no additional sources are used.
        /// </summary>
        [Serial(Optional = true)]
        public string[] AdditionalEffectsFrom;

        public override IEnumerable<Type> ComponentTypes
        {
            get
            {
                yield return typeof(PartParticleEffect);
            }
        }

        public override PartComponent CreateComponent(Part part)
        {
            return new PartParticleEffect(part, this);
        }
    }
}
