using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// A shape used to determine collisions with <see cref="Collidee"/> areas during updates.
    /// </summary>
    public class Collider : Component
    {
        #region Public Members
        /// <summary>
        /// The <see cref="IShape"/> that will collide when it comes in contact with another
        /// <see cref="Collidee"/>'s <see cref="Collidee.CollisionLayer"/>.
        /// </summary>
        public IShape Shape
        {
            get { return p_shape; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (!value.Equals(p_shape))
                {
                    p_shape = value;

                    if (Node != null)
                    {
                        OnTransformOrShapeChanged(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Defines the mask of collision layers that may potentially come in contact with this
        /// collider.
        /// </summary>
        public uint CollisionMask { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// Raised when <see cref="Collider"/> begins to overlap with another object.
        /// </summary>
        public event EventHandler<CollisionEventArgs> CollisionEntered;

        /// <summary>
        /// Raised when <see cref="Collider"/> overlaps and already-colliding object.
        /// </summary>
        public event EventHandler<CollisionEventArgs> CollisionContinued;

        /// <summary>
        /// Raised when <see cref="Collider"/> no longer overlaps an object with which it had previously overlapped.
        /// </summary>
        public event EventHandler<CollisionEventArgs> CollisionLeft;
        #endregion

        #region Constructors
        public Collider()
        {
            this.CollisionMask = uint.MaxValue;
        }
        #endregion

        /// <summary>
        /// Set of objects that were colliding in the previous scene update.
        /// </summary>
        private readonly HashSet<Collidee> _prevCollisions = new HashSet<Collidee>();

        /// <summary>
        /// Set of previous collisions that have not been found again during the current update.
        /// </summary>
        private readonly HashSet<Collidee> _marked = new HashSet<Collidee>();

        /// <summary>
        /// Backing value for the <see cref="Collider.Shape"/> property.
        /// </summary>
        private IShape p_shape = new Rect(-1f, -1f, 2f, 2f).ToPolygon();

        /// <summary>
        /// Stores the transformed bounding box of this collidable.
        /// </summary>
        private IBounded2DShape _transformedShape;

        /// <summary>
        /// <see cref="Component.Update(SceneRoot)"/>
        /// </summary>
        protected override void Update(SceneRoot root)
        {
            // mark all previous collisions; the ones found again below are unmarked
            foreach (var collision in _prevCollisions)
            {
                _marked.Add(collision);
            }

            // piggyback on the scene's collidable quadtree
            var searchResults = RootNode.Collidables.FindIntersectsWith(_transformedShape, CollisionMask);
            var collisions = searchResults.Select(geo => geo.Object);

            // process collisions
            foreach (var collidee in collisions)
            {
                // don't check againt ourself
                if (collidee.Node != this.Node)
                {
                    // if the objects are colliding, then we don't need to mark the collidee as left
                    _marked.Remove(collidee);

                    // first let's find out if this is a continued collision
                    if (_prevCollisions.Contains(collidee))
                    {
                        // raise the continued event
                        CollisionContinued?.Invoke(
                            this,
                            new CollisionEventArgs(this, collidee));
                    }
                    else
                    {
                        // raise the new collision event
                        CollisionEntered?.Invoke(
                            this,
                            new CollisionEventArgs(this, collidee));

                        // add to the previous set of collisions
                        _prevCollisions.Add(collidee);
                    }
                }
            }

            foreach (var marked in _marked)
            {
                // remove from the collisions set
                _prevCollisions.Remove(marked);

                // raise the collision left event
                CollisionLeft?.Invoke(this, new CollisionEventArgs(this, marked));
            }

            // clear the marked set for the next round
            this._marked.Clear();
        }

        /// <summary>
        /// Hook on the activation of the <see cref="Collider"/> - we use this for tracking
        /// the world transform of the node.
        /// </summary>
        protected override void OnComponentActivated()
        {
            Node.WorldTransformChanged += OnTransformOrShapeChanged;
            OnTransformOrShapeChanged(null, null);
        }

        /// <summary>
        /// Companion function to OnComponentActivated. This stops tracking the world transform of the node.
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            Node.WorldTransformChanged -= OnTransformOrShapeChanged;
        }

        /// <summary>
        /// This method is invoked whenever the world transformation of this component's node
        /// changes. It saves extraneous processes running when an object is non-colliding.
        /// </summary>
        private void OnTransformOrShapeChanged(object sender, EventArgs e)
        {
            // update the current transformed shape
            _transformedShape = (IBounded2DShape)Node.TransformShapeToWorld(Shape);
        }

        /// <summary>
        /// <see cref="Component.GetClone(IDictionary{object, object})"/>
        /// </summary>
        protected override Component GetClone(IDictionary<object, object> clones)
        {
            return new Collider()
            { 
                Shape = Shape,
                CollisionMask = CollisionMask
            };
        }
    }
}
