/*
 * Tracks how many times a ship door has been asked to open, and swaps its rendered quad between
 * the closed and open atlas sprites only when that count goes from 0 to 1 or from 1 back to 0. On
 * each swap, the new animation's start time is shifted so it carries on from the frame the old one
 * had reached. One-shot open or close effects then play on the main thread, and the new sound
 * takes over the old one. The quads exist only between OnComponentAttached and
 * OnComponentDetaching, and Open and Close use them whenever Ship is set.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Timing;
using ZennoVik.Game.Effects;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Parts.Doors
{
    internal class Door : CommonBaseDoor
    {
        private ManagedShipQuad _quad;
        private ManagedShipQuad _stencilQuad;
        /// <summary>
        /// Nesting count of Open calls not yet balanced by Close; the door is drawn open while it
        /// is above zero.
        /// </summary>
        private int _openCount;
        /// <summary>
        /// Audio of the most recent open/close effect, read and replaced only inside the
        /// main-thread delegate, so the next sound can start where this one left off.
        /// </summary>
        private AudioEffect _curAudioEffect;

        public event EventHandler<EventArgs> Matched;
        public event EventHandler<EventArgs> Unmatched;

        public BlueprintDoor MatchingBlueprintDoor { get; private set; }

        public Door(DoorRules rules, DoorLocation loc)
            : base(rules, loc)
        {
        }

        public void Open()
        {
            _openCount++;
            // Only the first Open switches sprites and plays effects; later ones just count. The
            // count still changes when Ship is null.
            if (_openCount == 1)
            {
                if (Ship != null)
                {
                    var openSprite = Rules.GetAtlasSprite(this.Location.Orientation, true);
                    _quad.Sprite = openSprite;

                    // We need to adjust the animation start time of the sprite to make it so that
                    // it renders the new sprite in the same exact world location that the previously
                    // changing animation was in.
                    var closeSprite = Rules.GetAtlasSprite(this.Location.Orientation, false);
                    var curTime = Ship.Game.Clock.Time;
                    // Example with both durations 0.4: if the close animation started at 10.0 and
                    // the time is now 10.1, the fraction is 0.25. The new start is 10.1 - 0.75 *
                    // 0.4 = 9.8, so the open animation shows its 75% frame, the same position as
                    // the closing one.
                    var oldInverseLerp = Mathx.InverseLerp((float)_quad.AnimationStartTime, (float)(_quad.AnimationStartTime + closeSprite.AnimationDuration), (float)curTime);
                    _quad.AnimationStartTime = curTime - (Time)((1 - oldInverseLerp) * (float)openSprite.AnimationDuration);

                    PlayOpenCloseEffects(Rules.OpenEffects);
                }
            }
        }

        public void Close()
        {
            _openCount--;
            // More Close calls than Open calls throw here rather than leaving the door in an
            // unbalanced state silently.
            if (_openCount < 0)
            {
                throw new InvalidOperationException("Door.Close() called too many times.");
            }
            if (_openCount == 0)
            {
                if (Ship != null)
                {
                    var closeSprite = Rules.GetAtlasSprite(this.Location.Orientation, false);
                    _quad.Sprite = closeSprite;

                    // We need to adjust the animation start time of the sprite to make it so that
                    // it renders the new sprite in the same exact world location that the previously
                    // changing animation was in.
                    var openSprite = Rules.GetAtlasSprite(this.Location.Orientation, true);
                    var curTime = Ship.Game.Clock.Time;
                    // Same mirroring as in Open, with the open and close durations swapped.
                    var oldInverseLerp = Mathx.InverseLerp((float)_quad.AnimationStartTime, (float)(_quad.AnimationStartTime + openSprite.AnimationDuration), (float)curTime);
                    _quad.AnimationStartTime = curTime - (Time)((1 - oldInverseLerp) * (float)closeSprite.AnimationDuration);

                    PlayOpenCloseEffects(Rules.CloseEffects);
                }
            }
        }

        public void OnMatched(BlueprintDoor matchingDoor)
        {
            this.MatchingBlueprintDoor = matchingDoor;
            if (Matched != null)
                Matched(this, EventArgs.Empty);
        }

        public void OnUnmatched()
        {
            this.MatchingBlueprintDoor = null;
            if (Unmatched != null)
                Unmatched(this, EventArgs.Empty);
        }

        private void PlayOpenCloseEffects(MultiEffectRules effects)
        {
            if (effects == null)
                return;

            // The world position is taken now, on the calling thread; the effect itself is spawned
            // later on the main thread.
            var loc = this.Ship.TransformPointToWorld(this.Location.Center);
            Game.ExecuteOnMainThread(delegate
            {
                var multiEffectNode = effects.PlayOneShot(
                    this.Game, 
                    loc, 
                    this.Location.Direction, 
                    Vector2D.Zero);
                AudioEffect audioEffect;
                if (multiEffectNode.Components.TryGet(out audioEffect))
                {
                    if (_curAudioEffect != null)
                    {
                        // Starts the new sound at the mirror point of the old one, so a door
                        // reversing halfway plays from halfway, and stops the old sound so they
                        // never overlap.
                        audioEffect.NormalizedTime = 1 - _curAudioEffect.NormalizedTime;
                        _curAudioEffect.Stop();
                    }

                    _curAudioEffect = audioEffect;
                }
            });
        }

        protected override void OnComponentAttached(Node node)
        {
            // Both quads start from closed sprites, so a newly attached door is shown closed
            // whatever _openCount holds. The stencil quad is never changed by Open or Close.
            this._quad = new ManagedShipQuad(
                this.Ship.Renderer.GetLayerQuads(this.Rules.Layer),
                this.Rules.GetAtlasSprite(this.Location.Orientation, false),
                false,
                this.Location.Center,
                Vector2D.Zero,
                Direction.Zero,
                this.Ship.Root?.Clock);
            this._stencilQuad = new ManagedShipQuad(
                this.Ship.Renderer.GetLayerQuads(this.Rules.StencilLayer),
                this.Rules.GetStencilAtlasSprite(this.Location.Orientation),
                false,
                this.Location.Center,
                Vector2D.Zero,
                Direction.Zero,
                this.Ship.Root?.Clock);
        }

        protected override void OnComponentDetaching(Node node)
        {
            // Each sprite is cleared before its reference is dropped.
            this._quad.Sprite = null;
            this._quad = null;
            this._stencilQuad.Sprite = null;
            this._stencilQuad = null;
        }
    }
}
