/*
 * Emits particles from a ship part while that part is active. The constructor subscribes to the
 * part's Activated and Deactivated events and resolves the optional named extra components.
 * Activation creates a game particle effect node that calls back into this object as its spawner,
 * and deactivation releases that node. Rotation and effect factor are derived from the chained
 * component and the extra components, weighted by their factors. SpawnParticles scales each new
 * particle by that factor, moves it from part space into world space and adds the ship's velocity.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Particles.Dim2;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Timing;
using Microsoft.Xna.Framework;
using ZennoVik.Game;
using ZennoVik.Game.Effects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZennoVik.Ships.Parts.Graphics
{
    class PartParticleEffect : ChainablePartComponent, IParticleSpawner
    {
        private ZennoVik.Game.ParticleEffect _effectNode;

        public PartParticleEffectRules Rules { get; }
        public ReadOnlyCollection<PartComponent> AdditionalEffectsFrom { get; }

        /// <summary>
        /// With other sources, each one adds a unit vector along its rotation, scaled by its effect
        /// factor; for example, factor-1 sources at 0° and 90° sum to 45°, and the rules rotation
        /// is then added as an offset.
        /// </summary>
        protected override Direction GetRotation()
        {
            {
                if (ChainedComponent == null && AdditionalEffectsFrom.Count == 0)
                    return Part.TransformRotationFromRules(Rules.Rotation);

                var chainedVect = 
                    (ChainedComponent == null ? Vector2D.Zero : Vector2D.FromAngle(ChainedComponent.Rotation) * ChainedComponent.EffectFactor) +
                    AdditionalEffectsFrom.Aggregate(Vector2D.Zero, (v, c) => v + Vector2D.FromAngle(c.Rotation) * c.EffectFactor);

                // Sources that cancel out leave no direction, so the rotation falls back to the
                // one in the rules.
                if (chainedVect != Vector2D.Zero)
                    return chainedVect.Direction + Rules.Rotation;
                else
                    return Part.TransformRotationFromRules(Rules.Rotation);
            }
        }

        /// <summary>
        /// A standalone component runs at factor 1; the additional factors are summed before the
        /// absolute value, so chained -0.3 with additional 0.2 and 0.4 gives 0.3 + 0.6 = 0.9.
        /// </summary>
        protected override float GetEffectFactor()
        {
            {
                if (ChainedComponent == null && AdditionalEffectsFrom.Count == 0)
                    return 1.0f;
                else
                    return 
                        (ChainedComponent == null ? 0f : System.Math.Abs(ChainedComponent.EffectFactor)) +
                        System.Math.Abs(AdditionalEffectsFrom.Sum(c => c.EffectFactor));
            }
        }

        public PartParticleEffect(Part part, PartParticleEffectRules rules) : base(part, rules)
        {
            Rules = rules;
            part.Activated += OnPartActivated;
            part.Deactivated += OnPartDeactivated;
            var additional = new List<PartComponent>();
            if (Rules.AdditionalEffectsFrom != null)
            {
                foreach (var additionalName in Rules.AdditionalEffectsFrom)
                {
                    // Names are resolved once here, and their list order is kept.
                    additional.Add(part.Components[additionalName]);
                }
            }
            AdditionalEffectsFrom = additional.AsReadOnly();
        }

        private void OnPartActivated(object sender, EventArgs e)
        {
            _effectNode =
                new ZennoVik.Game.ParticleEffect(this, Rules.ParticleEffect.Effect.Updater, Rules.ParticleEffect.Effect.Renderer, Rules.ParticleEffect.Bucket, false)
                {
                    Parent = Game
                };
        }

        private void OnPartDeactivated(object sender, EventArgs e)
        {
            // The node is flagged rather than removed directly, and the reference is dropped so
            // the next activation builds a fresh node.
            _effectNode.AutoRemove = true;
            _effectNode = null;
        }

        #region IParticleSpawner Implementation
        public int SpawnParticles(List<Particle> particles, Wrapper<Time> accumulatedTime, Rand rand)
        {
            float weightedScale = EffectFactor;
            
            // Resetting the accumulated time keeps idle time from being carried into later
            // spawning.
            if (weightedScale < 0.025f || Game == null)
            {
                accumulatedTime.Value = 0;
                return 0;
            }

            // New particles are appended at the end of the list, and the loop below relies on the
            // returned count.
            int spawned = Rules.ParticleEffect.Effect.Spawner.SpawnParticles(particles, accumulatedTime, Halfling.App.Rand);
			
			Vector2D loc = Location;
			Angle rot = Rotation;
			// The body velocity at the emission point includes the rotational part, so particles
			// inherit the hull's motion at that spot.
			Vector2D worldLoc = Ship.TransformPointToWorld(loc);
			Vector2D vel = (Vector2D)Ship.Physics.Body.GetLinearVelocityFromWorldPoint((Vector2)worldLoc);
			
			for (int i = particles.Count - spawned; i < particles.Count; i++)
            {
                Particle p = particles[i];
				// Order matters: scale and offset in part space, convert to world, then add the
				// world-space body velocity last.
				p.Scale *= weightedScale;
                p.Location += loc;
                p.Rotation += rot;
                p.Velocity = p.Velocity.Rotate(rot);

                p.Location = Ship.TransformPointToWorld(p.Location);
				p.Rotation = Ship.TransformRotationToWorld(p.Rotation);
                p.Scale = Ship.TransformScaleToWorld(p.Scale);
                p.Velocity = Ship.TransformVectorToWorld(p.Velocity);
                p.ScaleVelocity = Ship.TransformScaleToWorld(p.ScaleVelocity);
				
				p.Velocity += vel;
            }
            return spawned;
        }
        #endregion
    }

    [SerialDerivedType(TypeName = "ParticleEffect")]
    [ReflectiveSerializable(Explicit = true)]
    class PartParticleEffectRules : ChainablePartComponentRules
    {
        [Serial]
        public ParticleEffectRules ParticleEffect;
        [Serial(Optional = true)]
        public string[] AdditionalEffectsFrom;

        public override IEnumerable<Type> ComponentTypes { get { yield return typeof(PartParticleEffect); } }

        public override PartComponent CreateComponent(Part part)
        {
            return new PartParticleEffect(part, this);
        }
    }
}
