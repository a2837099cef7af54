/*
 * Plays a particle effect as a game effect, either as one burst or as a continuous stream that can
 * be ended. The constructor builds a spawner that feeds an updater and a renderer that draws the
 * updater's particles, and puts them in update buckets that run updater, spawner, renderer in that
 * order. Changes to the parameters' intensity and inherited velocity reach the spawner through
 * event handlers, which are removed on detach. Both ways of playing end the same way: each update
 * checks whether the spawner is inactive and no particles are left, and if so calls OnFinished.
 */
using System;
using Halfling;
using Halfling.Particles.Dim2;
using Halfling.Scene.Dim2;
using Halfling.Timing;
using ParticleSpawner = Halfling.Scene.Dim2.ParticleSpawner;
using ParticleUpdater = Halfling.Scene.Dim2.ParticleUpdater;
using ParticleRenderer = Halfling.Scene.Dim2.ParticleRenderer;

namespace ZennoVik.Game.Effects
{
    internal class ParticleEffect : GameEffect
    {
        private readonly ParticleSpawner _spawner;
        private readonly ParticleUpdater _updater;
        private readonly ParticleRenderer _renderer;

        public ParticleEffectRules Rules { get; }

        public ParticleEffect(ParticleEffectRules rules, EffectParameters parameters) : base(rules, parameters)
        {
            if (rules == null)
                throw new ArgumentNullException(nameof(rules));

            Rules = rules;

            _updater = new ParticleUpdater(Rules.Effect.Updater);
            _updater.UpdateBucket = (int)GameUpdateBucket.ParticleUpdater;
            _spawner = new ParticleSpawner(Rules.Effect.Spawner, App.Rand, _updater);
            _spawner.UpdateBucket = (int)GameUpdateBucket.ParticleSpawner;
            _renderer = new ParticleRenderer(Rules.Effect.Renderer, _updater);
            _renderer.UpdateBucket = (int)GameUpdateBucket.ParticleRenderer;
            _renderer.RenderBucket = Rules.Bucket.ToRenderBucket();

            parameters.IntensityChanged += OnIntensityChanged;
            parameters.InheritVelocityChanged += OnInheritVelocityChanged;
        }

        /// <summary>
        /// When ConfigureOneShotDelay returns true the method returns at once without spawning.
        /// Otherwise the spawner is switched off so that only the single burst from SpawnOneShot is
        /// produced, and the finish check is hooked before spawning.
        /// </summary>
        public override bool PlayOneShot(bool suppressDelay = false)
        {
            if (ConfigureOneShotDelay(Rules.Delay, suppressDelay))
                return true;

            _spawner.ComponentActive = false;
            _updater.AfterUpdate += OnAfterUpdateParticles;

            _spawner.Node = Node;
            // A one-shot burst spawns and renders in the node's local space, while PlayContinuous
            // uses world space.
            _spawner.SpawnInWorldSpace = false;
            _updater.Node = Node;
            _renderer.Node = Node;
            _renderer.RenderInWorldSpace = false;

            _spawner.SpawnOneShot();

            return true;
        }

        public override void PlayContinuous()
        {
            _spawner.ComponentActive = true;

            _spawner.Node = Node;
            _spawner.SpawnInWorldSpace = true;
            _updater.Node = Node;
            _renderer.Node = Node;
            _renderer.RenderInWorldSpace = true;
        }

        public override void EndContinuous()
        {
            _spawner.ComponentActive = false;
            _updater.AfterUpdate += OnAfterUpdateParticles;
        }

        public override string ToString()
        {
            return base.ToString() + $" ({_spawner.ScaleFactor})";
        }

        protected override void OnComponentDetached(Node node)
        {
            Parameters.IntensityChanged -= OnIntensityChanged;
            Parameters.InheritVelocityChanged -= OnInheritVelocityChanged;
        }

        private void OnIntensityChanged(object sender, EventArgs e)
        {
            // Intensity scales the spawn factor and both velocity axes equally; at zero or below
            // the spawner is given no updater.
            _spawner.ScaleFactor = Parameters.Intensity;
            _spawner.ScaleVelocityFactor = new Halfling.Geometry.Vector2D(Parameters.Intensity, Parameters.Intensity);
            _spawner.UpdaterComponent = Parameters.Intensity > 0 ? _updater : null;
        }

        private void OnInheritVelocityChanged(object sender, EventArgs e)
        {
            _spawner.AdditionalVelocity = Parameters.InheritVelocity;
        }

        private void OnAfterUpdateParticles(object sender, UpdateEventArgs e)
        {
            if (!_spawner.ComponentActive &&
                _updater.Particles.Count == 0)
            {
                // Unhooking before OnFinished makes the finish fire only once per hook.
                _updater.AfterUpdate -= OnAfterUpdateParticles;
                OnFinished();
            }
        }
    }
}
