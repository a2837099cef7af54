using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// A component describing an area with which <see cref="Collider"/> objects will collide.
    /// </summary>
    public class Collidee : Component
    {
        #region Public Members
        /// <summary>
        /// The <see cref="IShape"/> delimiting the collidee area.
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
        /// Gets or sets the integral value (0 - 31; 0 being the least significant bit of a 32-bit integer)
        /// denoting the layer to which to add the <see cref="Collidee"/> to the parent scene's 
        /// <see cref="CollidableQuadTree"/>. Collidee objects in the same collision layer will be
        /// checked for collisions with <see cref="Collider"/> objects with overlapping collision masks.
        /// </summary>
        public int CollisionLayer
        {
            get { return p_collisionLayer; }
            set
            {
                if (value < 0 || value > 31)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "The specified collision layer " +
                        "must be between 0 and 31, inclusive.");
                }

                if (value != p_collisionLayer)
                {
                    if (RootNode != null)
                        RemoveFromCollidables();
                    p_collisionLayer = value;
                    SetNeedsReAddCollidable();
                }
            }
        }
        #endregion

        #region Component Overrides
        /// <summary>
        /// <see cref="Component.OnComponentActivated"/>
        /// </summary>
        protected override void OnComponentActivated()
        {
            Node.WorldTransformChanged += OnTransformOrShapeChanged;
            OnTransformOrShapeChanged(null, null);
        }

        /// <summary>
        /// <see cref="Component.OnComponentDeactivated"/>
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            Node.WorldTransformChanged -= OnTransformOrShapeChanged;
            RemoveFromCollidables();
        }

        /// <summary>
        /// <see cref="Component.GetClone(IDictionary{object, object})"/>
        /// </summary>
        protected override Component GetClone(IDictionary<object, object> clones)
        {
            return new Collidee()
            {
                Shape = Shape,
                CollisionLayer = CollisionLayer
            };
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Backing value for the <see cref="Shape"/> property.
        /// </summary>
        private IShape p_shape = new Rect(-1f, -1f, 2f, 2f).ToPolygon();

        /// <summary>
        /// Whether the collidee needs to be removed from and re-added to the scene's <see cref="CollidableQuadTree"/>.
        /// </summary>
        private bool _needsReAdd = false;

        /// <summary>
        /// Stores the shape of this collidee transformed to world space.
        /// </summary>
        private IBounded2DShape _transformedShape = null;

        /// <summary>
        /// Backing value for the <see cref="Collidee.CollisionLayer"/> property.
        /// </summary>
        private int p_collisionLayer = 0;
        #endregion

        #region Collidee Helpers
        /// <summary>
        /// This method is invoked whenever the world transformation of this component's node
        /// changes. It saves extraneous processes running when an object is non-colliding.
        /// </summary>
        private void OnTransformOrShapeChanged(object sender, EventArgs e)
        {
            // no matter what the changes are, we need to remove collidable for later re-add
            RemoveFromCollidables();

            // update the current transformed shape
            _transformedShape = (IBounded2DShape)Node.TransformShapeToWorld(Shape);

            // we'll re-add the collidee if it is currently part of a game
            SetNeedsReAddCollidable();
        }

        /// <summary>
        /// Sets that the collidee needs to be removed from and re-added to the scene's <see cref="CollidableQuadTree"/>.
        /// Call this method when shifting from inactive to active and when the transform of the parent node changes.
        /// </summary>
        protected void SetNeedsReAddCollidable()
        {
            // does nothing if there is no scene or a re-add is already scheduled
            if (RootNode != null && !_needsReAdd)
            {
                // indicate that we need to be re-added to the scene's quadtree
                _needsReAdd = true;

                // schedule the task
                AddOneTimePreSceneUpdateCallback(ReAddCollidableCallback);
            }
        }

        /// <summary>
        /// This is a one-time update callback that is invoked by the parent scene once before the 
        /// <see cref="CollidableQuadTree"/> is updated.
        /// </summary>
        private void ReAddCollidableCallback(SceneRoot root)
        {
            ReAddCollidable();
        }

        /// <summary>
        /// Re-adds the collidee to the scene's <see cref="CollidableQuadTree"/> if it is active.
        /// </summary>
        private void ReAddCollidable()
        {
            if (_needsReAdd)
            {
                // re-add if active
                if (IsActive)
                {
                    AddToCollidables();
                }

                // done
                _needsReAdd = false;
            }
        }

        /// <summary>
        /// Adds the transformed shape to the parent collidable quad tree for testing collisions with other
        /// collidee instances.
        /// </summary>
        private void AddToCollidables()
        {
            if (_transformedShape != null)
            {
                RootNode.Collidables.Add(this, _transformedShape, CollisionLayer);
            }
        }

        /// <summary>
        /// Removes the transformed shape from the parent collidable quad tree for testing collisions with other
        /// collidee instances.
        /// </summary>
        private void RemoveFromCollidables()
        {
            if (_transformedShape != null)
            {
                RootNode.Collidables.Remove(this, _transformedShape, uint.MaxValue);
            }
        }
        #endregion
    }
}
