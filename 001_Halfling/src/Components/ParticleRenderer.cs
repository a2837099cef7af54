/*
 * Draws the particles of a list of ParticleUpdater objects through one IParticleRenderer, in the
 * node's space. Particles whose updater sits on another node are moved into this node's space
 * while each one is yielded. They are set back once the consumer asks for the next particle, so
 * the updater's own data ends up unchanged. Update flags the bounds as stale every frame, and
 * GetRenderBounds runs the same enumeration to get a fresh rect.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Particles.Dim2;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Draws the particles of one or more particle updaters.
    /// </summary>
    public class ParticleRenderer : Component
    {
        // Properties

        /// <summary>
        /// The render object for this renderer.
        /// </summary>
        public IParticleRenderer Renderer { get; }

        /// <summary>
        /// The update objects for this renderer.
        /// </summary>
        public List<ParticleUpdater> UpdateComponents { get; } = new List<ParticleUpdater>();

        // Constructors

        /// <summary>
        /// Initializes a new instance of ParticleRenderer, with an optional updater for its particles.
        /// </summary>
        public ParticleRenderer(IParticleRenderer renderer, ParticleUpdater updater = null)
        {
            // The renderer is required, but updaters are optional and can be added to
            // UpdateComponents later.
            if (renderer == null)
                throw new ArgumentNullException("renderer");

            Renderer = renderer;
            if (updater != null)
                UpdateComponents.Add(updater);
            // ParticleSpawner uses bucket 1, so renderers and spawners are placed in different
            // update buckets.
            UpdateBucket = 2;
        }
        /// <summary>
        /// Casting the array makes overload resolution pick the enumerable constructor instead of
        /// this one again.
        /// </summary>
        public ParticleRenderer(IParticleRenderer renderer, params ParticleUpdater[] updaters)
            : this(renderer, (IEnumerable<ParticleUpdater>)updaters) { }
        /// <summary>
        /// This chains with a null updater so that only the sequence's items are added. A null
        /// sequence makes AddRange throw.
        /// </summary>
        public ParticleRenderer(IParticleRenderer renderer, IEnumerable<ParticleUpdater> updaters)
            : this(renderer, (ParticleUpdater)null)
        {
            UpdateComponents.AddRange(updaters);
        }

        // Protected Methods

        protected override void Update(SceneRoot root)
        {
            // Particles move every frame, so last frame's bounds cannot be reused.
            SetNeedsReBound();
        }
        protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            // The node's world transform is installed while drawing and the previous one is put
            // back afterwards, so later drawing is unaffected.
            var prevTransform = App.Renderer.WorldTransform;
            App.Renderer.WorldTransform = Node.WorldTransform;
            Renderer.DrawParticles(GetAndTransformParticles());
            App.Renderer.WorldTransform = prevTransform;
        }
        protected override Rect? GetRenderBounds(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            Rect rect = Renderer.CalculateBounds(GetAndTransformParticles());
            // A negative width or height is taken as "no bounds" and gives null.
            if (rect.Width >= 0f && rect.Height >= 0f)
                return Node.WorldTransform.Transform(rect);
            else
                return null;
        }
        protected override Component GetClone(IDictionary<object, object> clones)
        {
            // The IParticleRenderer object is shared with the clone. Each updater is cloned with
            // the same clones map that was passed in.
            var result = new ParticleRenderer(Renderer);
            foreach (var u in UpdateComponents)
                result.UpdateComponents.Add((ParticleUpdater)u.Clone(clones));
            return result;
        }

        // Private Methods

        private IEnumerable<Particle> GetAndTransformParticles()
        {
            foreach (var u in UpdateComponents)
            {
                // Particles need no conversion when the updater has no node or shares this node.
                if (u.Node == null || u.Node == Node)
                    foreach (var p in u.Particles)
                        yield return p;
                else
                    foreach (var p in u.Particles)
                    {
                        // The originals are saved, because the particle objects themselves are
                        // modified and must be put back.
                        var oldLoc = p.Location;
                        var oldRot = p.Rotation;
                        var oldScale = p.Scale;
                        var oldVelocity = p.Velocity;
                        var oldScaleVelocity = p.ScaleVelocity;

                        // Each field is converted from the updater node's space into this node's
                        // space.
                        p.Location = Node.TransformPointFrom(p.Location, u.Node);
                        p.Rotation = Node.TransformRotationFrom(p.Rotation, u.Node);
                        p.Scale = Node.TransformScaleFrom(p.Scale, u.Node);
                        p.Velocity = Node.TransformVectorFrom(p.Velocity, u.Node);
                        p.ScaleVelocity = Node.TransformScaleFrom(p.ScaleVelocity, u.Node);

                        yield return p;

                        // This runs only when enumeration resumes after the yield, so it restores
                        // the particle before the next one is changed.
                        p.Location = oldLoc;
                        p.Rotation = oldRot;
                        p.Scale = oldScale;
                        p.Velocity = oldVelocity;
                        p.ScaleVelocity = oldScaleVelocity;
                    }
            }
        }
    }
}
