/*
 * Computes a part component's world location, rotation and effect factor lazily, caching each
 * until it is invalidated. A component whose rules name another through ChainedTo positions itself
 * relative to that component and subscribes to its change events. Because each invalidation raises
 * its own event, a change at the head of a chain clears the caches of every component chained
 * after it. Unchained components take their values from the owning part's transform instead.
 */
using Halfling.Geometry;
using ZennoVik;
using ZennoVik.Ships.Parts;
using System;

namespace ZennoVik.Ships.Parts {
    internal abstract class ChainablePartComponent : PartComponent {
        /// <summary>
        /// A null cache value means stale; the next read of the matching property recomputes and
        /// stores it.
        /// </summary>
        private Vector2D? _loc;
        private Direction? _rot;
        private float? _ef;

        public event EventHandler<EventArgs> LocationChanged;
        public event EventHandler<EventArgs> RotationChanged;
        public event EventHandler<EventArgs> EffectFactorChanged;

        public ChainablePartComponentRules Rules { get; }

        public override sealed Vector2D Location {
            get {
                if (!_loc.HasValue) { _loc = GetLocation(); }
                return _loc.Value;
            }
        }

        public override sealed Direction Rotation {
            get {
                if (!_rot.HasValue) { _rot = GetRotation(); }
                return _rot.Value;
            }
        }

        public override sealed float EffectFactor {
            get {
                if (!_ef.HasValue) { _ef = GetEffectFactor(); }
                return _ef.Value;
            }
        }

        public ChainablePartComponent ChainedComponent { get; }

        protected ChainablePartComponent(Part part, ChainablePartComponentRules rules)
            : base(part, rules) {
            Rules = rules;

            if (rules.ChainedTo != null) {
                // The lookup runs during construction, so the target component must already be
                // resolvable by this key, and the cast requires it to be chainable.
                ChainedComponent = (ChainablePartComponent)part.Components[rules.ChainedTo];
                ChainedComponent.LocationChanged += OnAttachedLocationChanged;
                ChainedComponent.RotationChanged += OnAttachedRotationChanged;
                ChainedComponent.EffectFactorChanged += OnAttachedEffectFactorChanged;
            }
        }

        /// <summary>
        /// The cache is cleared before notifying, so handlers that read Location recompute it
        /// rather than see the old value.
        /// </summary>
        protected void InvalidateLocation() {
            _loc = null;
            OnLocationChanged();
            LocationChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void InvalidateRotation() {
            _rot = null;
            OnRotationChanged();
            RotationChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void InvalidateEffectFactor() {
            _ef = null;
            OnEffectFactorChanged();
            EffectFactorChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual Vector2D GetLocation() {
            if (ChainedComponent != null) {
                // The offset turns with the chained component: an offset of (2,0) on a component
                // turned a quarter turn is rotated by that turn, then the chained location is
                // added, so the result lies 2 units away along its turned axis.
                var relative = Rules.Location.Rotate(ChainedComponent.Rotation);
                return relative + ChainedComponent.Location;
            }
            return Part.TransformPointFromRules(Rules.Location);
        }

        protected virtual Direction GetRotation() {
            if (ChainedComponent != null) {
                return ChainedComponent.Rotation + (Angle)Rules.Rotation;
            }
            return Part.TransformRotationFromRules(Rules.Rotation);
        }

        protected virtual float GetEffectFactor() {
            // An unchained component has a factor of 1; a chained one takes its target's factor
            // unchanged.
            return ChainedComponent?.EffectFactor ?? 1f;
        }

        protected virtual void OnAttachedLocationChanged(object sender, EventArgs e) {
            InvalidateLocation();
        }

        protected virtual void OnAttachedRotationChanged(object sender, EventArgs e) {
            InvalidateRotation();
            // A zero offset stays zero under any rotation, so location is invalidated only when
            // the offset can move.
            if (Rules.Location != Vector2D.Zero) {
                InvalidateLocation();
            }
        }

        protected virtual void OnAttachedEffectFactorChanged(object sender, EventArgs e) {
            InvalidateEffectFactor();
        }

        protected virtual void OnLocationChanged() { }
        protected virtual void OnRotationChanged() { }
        protected virtual void OnEffectFactorChanged() { }
    }
}
