/*
 * Groups the effects built from one MultiEffectRules under a single scene node, and they all share
 * one EffectParameters. Play calls attach each effect to the node and subscribe to its Finished
 * event. When an effect finishes, it is detached and removed on the main thread, and once none
 * remain the node unparents itself and raises Finished. An optional velocity component moves the
 * node each frame.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Timing;

namespace ZennoVik.Game.Effects
{
    internal class MultiEffectNode : Node
    {
        /// <summary>
        /// Moves its node by Velocity × frame delta; for example, (100, 0) over 0.016 s moves the
        /// node 1.6 units.
        /// </summary>
        private class SimpleEffectVelocity : Component
        {
            public Vector2D Velocity  { get; set; }

            public SimpleEffectVelocity(Vector2D velocity)
            {
                Velocity = velocity;
                UpdateBucket = UpdateBuckets.EffectPositionUpdate;
            }

            protected override void Update(SceneRoot root)
            {
                Node.Location +=
                    Velocity
                    * (float)root.Clock.DeltaTime;
            }
        }

        public event EventHandler<EventArgs> Finished;

        /// <summary>
        /// Created on the first Velocity set, so a node never given a velocity carries no extra
        /// component.
        /// </summary>
        private SimpleEffectVelocity _velocityComponent = null;
        
        private readonly List<GameEffect> _allEffects = new List<GameEffect>();
        /// <summary>
        /// The effects that have been started and have not yet finished, a subset of _allEffects.
        /// </summary>
        private readonly List<GameEffect> _playingEffects = new List<GameEffect>();
        /// <summary>
        /// A single stored delegate, so the same handler instance can later be unsubscribed.
        /// </summary>
        private readonly EventHandler<EventArgs> _finishedEventHandler;

        public GameRoot Game => Root as GameRoot;
        public EffectParameters Parameters { get; } = new EffectParameters();

        public Vector2D Velocity
        {
            get => _velocityComponent?.Velocity ?? Vector2D.Zero;
            set
            {
                if (_velocityComponent is null)
                {
                    Components.Add(
                        _velocityComponent = new SimpleEffectVelocity(value)
                    );
                }
                else
                {
                    _velocityComponent.Velocity = value;
                }
            }
        }

        public MultiEffectNode(MultiEffectRules rules) 
            : base("unnamed node")
        {
            _finishedEventHandler = OnEffectFinished;
            for (var i = 0; i < rules.Effects.Length; i++)
            {
                var effectRules = rules.Effects[i];
                // Every effect receives this node's Parameters object, so updates such as
                // EffectAnchor's reach all of them.
                var effect = effectRules.CreateGameEffect(
                    Parameters
                );
                _allEffects.Add(effect);
            }
        }

        public bool PlayOneShot()
        {
            for (int i = 0; i < _allEffects.Count; i++)
            {
                var effect = _allEffects[i];
                effect.Node = this;
                // An effect whose PlayOneShot returns false is detached at once and is not
                // tracked.
                if (effect.PlayOneShot())
                {
                    _playingEffects.Add(effect);
                    effect.Finished += _finishedEventHandler;
                }
                else
                {
                    effect.Node = null;
                }
            }

            // If nothing started, the node removes itself and returns false without raising
            // Finished.
            if (_playingEffects.Count == 0)
            {
                Parent = null;
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// The result is not checked here, so every effect is tracked as playing.
        /// </summary>
        public void PlayContinuous()
        {
            for (int i = 0; i < _allEffects.Count; i++)
            {
                var effect = _allEffects[i];
                effect.Node = this;
                _playingEffects.Add(effect);
                effect.Finished += _finishedEventHandler;
                effect.PlayContinuous();
            }
        }
        public void EndContinuous()
        {
            for (int i = 0; i < _playingEffects.Count; i++)
            {
                // If an effect is removed from _playingEffects during its EndContinuous call, the
                // index moves back by the number removed so that no effect is skipped. For
                // example, with three playing, a removal at i = 0 sets i to −1, and the loop's
                // increment brings it back to 0.
                int probPlayingCount = _playingEffects.Count;
                _playingEffects[i].EndContinuous();
                int postPlayingCount = _playingEffects.Count;
                i -= (probPlayingCount - postPlayingCount);
            }
        }

        public override string ToString()
        {
            // The output is "*" followed by each playing effect on its own line.
            StringBuilder sb = new StringBuilder("*");
            for (int i = 0; i < _playingEffects.Count; i++)
            {
                sb.Append("\n");
                sb.Append(_playingEffects[i]);
            }

            return sb.ToString();
        }

        private void OnEffectFinished(object sender, EventArgs e)
        {
            var effect = (GameEffect)sender;
            effect.Finished -= _finishedEventHandler; // Just in case.

            // Detaching, list removal and the final Finished event all run through
            // ExecuteOnMainThread.
            effect.Game.ExecuteOnMainThread(() =>
            {
                effect.Node = null;
                _playingEffects.Remove(effect);
                if (_playingEffects.Count == 0)
                {
                    // Once the last effect has finished, the node leaves its parent before raising
                    // Finished.
                    Parent = null;

                    var eh = Finished; // Copy to avoid race condition.
                    eh?.Invoke(this, EventArgs.Empty);
                }
            });
        }
    }
}
