/*
 * Shows a particle effect as a scene node that owns its own spawner, updater and renderer
 * components, built from effect rules. The spawner and renderer are both handed the updater, so it
 * holds the particles that one makes and the other draws. With AutoRemove set, the node takes
 * itself out of the scene after any update that leaves no particles.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Particles.Dim2;
using Halfling.Scene.Dim2;
using System;
using ZennoVik.Game.Effects;
using ParticleSpawner = Halfling.Scene.Dim2.ParticleSpawner;
using ParticleUpdater = Halfling.Scene.Dim2.ParticleUpdater;
using ParticleRenderer = Halfling.Scene.Dim2.ParticleRenderer;

namespace ZennoVik.Game
{
    class ParticleEffect : Node
    {
        public ParticleSpawner Spawner { get; }
        public ParticleUpdater Updater { get; }
        public ParticleRenderer Renderer { get; }
        public bool AutoRemove { get; set; }

        public ParticleEffect(ParticleEffectRules rules, bool autoRemove)
            : this(rules.Effect.Spawner, rules.Effect.Updater, rules.Effect.Renderer, rules.Bucket, autoRemove) { }

        public ParticleEffect(IParticleSpawner spawner, IParticleUpdater updater, IParticleRenderer renderer, EffectBucket bucket, bool autoRemove) : base("Particle Effect")
        {
            // Each component is made only when its rules are given; without updater rules Updater
            // stays null, and the spawner and renderer are built with null.
            if (updater != null)
            {
                Updater = new ParticleUpdater(updater) { UpdateBucket = UpdateBuckets.ParticleUpdate };
                Updater.AfterUpdate += OnAfterUpdateParticles;
                Components.Add(Updater);
            }

            if (spawner != null)
            {
                Spawner = new ParticleSpawner(spawner, App.Rand, Updater) { UpdateBucket = UpdateBuckets.ParticleSpawn };
                Components.Add(Spawner);
            }

            if (renderer != null)
            {
                Renderer = new ParticleRenderer(renderer, Updater) { UpdateBucket = UpdateBuckets.ParticleRender, RenderBucket = bucket.ToRenderBucket() };
                Components.Add(Renderer);
            }

            AutoRemove = autoRemove;
        }

        public static ParticleEffect SpawnOneShot(Vector2D loc, Direction rot, ParticleEffectRules rules, GameRoot gameRoot)
        {
            if (gameRoot == null)
                throw new ArgumentNullException(nameof(gameRoot));
            if (rules == null)
                return null;

            var effect = new ParticleEffect(rules, true)
            {
                Location = loc,
                Rotation = rot,
                AutoRemove = true
            };
            // The spawner is switched off so it makes only the single burst from SpawnOneShot,
            // letting the particle count fall to zero so the auto-removal can run.
            effect.Spawner.ComponentActive = false;
            effect.Parent = gameRoot;

            effect.Spawner.SpawnOneShot();
            return effect;
        }

        void OnAfterUpdateParticles(object sender, UpdateEventArgs e)
        {
            // Removal holds a lock on the root node, so it cannot overlap other code that locks
            // the same root.
            if (AutoRemove && Updater.Particles.Count == 0)
                lock (Root)
                    Parent = null;
        }
    }
}
