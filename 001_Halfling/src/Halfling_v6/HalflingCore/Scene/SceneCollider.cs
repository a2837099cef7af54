/*
 * SceneCollidee moves its shape into world space and registers it in the root's Collidables under
 * a layer. SceneCollider queries that store on each update and raises entered, continued and left
 * events. When a collidee's transform, shape or layer changes, it removes its old entry at once.
 * It re-adds the entry only in a one-time callback before the next scene update, and _needsReAdd
 * stops that callback from being queued twice. Both components recompute their world shape on
 * activation and whenever the node's world transform changes.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Scene.Dim2.Collision
{
	public partial class SceneCollidee : SceneComponent
	{
		public IShape Shape
		{
			get
			{
				return p_shape;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// Equal shapes are ignored. With no Node yet, the world shape is computed later,
				// when OnComponentActivated runs.
				if (!value.Equals(p_shape))
				{
					p_shape = value;
					if (Node != null)
					{
						this.OnTransformOrShapeChanged(null, null);
					}
				}
			}
		}

		public int CollisionLayer
		{
			get
			{
				return p_collisionLayer;
			}
			set
			{
				if (value < 0 || value > 31)
				{
					throw new ArgumentOutOfRangeException("value", "The specified collision layer must be between 0 and 31, inclusive.");
				}
				if (value != p_collisionLayer)
				{
					// The existing entry, added under the old layer, comes out first.
					// SetNeedsReAddCollidable then queues it to be added again under the new
					// layer.
					if (this.RootNode != null)
						this.RemoveFromCollidables();
					p_collisionLayer = value;
					this.SetNeedsReAddCollidable();
				}
			}
		}

		protected override void OnComponentActivated()
		{
			this.Node.WorldTransformChanged += this.OnTransformOrShapeChanged;
			this.OnTransformOrShapeChanged(null, null);
		}

		protected override void OnComponentDeactivated()
		{
			this.Node.WorldTransformChanged -= this.OnTransformOrShapeChanged;
			this.RemoveFromCollidables();
		}

		private void OnTransformOrShapeChanged(object sender, EventArgs e)
		{
			// Removal passes the current _transformedShape, so it must happen before that field is
			// replaced by the new world shape.
			this.RemoveFromCollidables();
			this._transformedShape = (IBounded2DShape)this.Node.TransformShapeToWorld(this.Shape);
			this.SetNeedsReAddCollidable();
		}

		protected void SetNeedsReAddCollidable()
		{
			if (this.RootNode != null && !this._needsReAdd)
			{
				this._needsReAdd = true;
				this.AddOneTimePreSceneUpdateCallback(this.ReAddCollidableCallback);
			}
		}

		private void ReAddCollidableCallback(SceneRoot root)
		{
			this.ReAddCollidable();
		}

		private void ReAddCollidable()
		{
			// The flag is cleared even when the component is inactive, so a later change can queue
			// a new callback; an inactive collidee is just not re-added.
			if (this._needsReAdd)
			{
				if (IsActive)
				{
					this.AddToCollidables();
				}
				this._needsReAdd = false;
			}
		}

		private void AddToCollidables()
		{
			if (this._transformedShape != null)
			{
				this.RootNode.Collidables.Add(this, this._transformedShape, this.CollisionLayer);
			}
		}

		private void RemoveFromCollidables()
		{
			if (this._transformedShape != null)
			{
				// Removal passes a mask with all 32 bits set instead of the single layer used when
				// adding.
				this.RootNode.Collidables.Remove(this, this._transformedShape, uint.MaxValue);
			}
		}
		
		protected override SceneComponent GetClone(IDictionary<object, object> clones)
		{
			return new SceneCollidee
			{
				Shape = this.Shape,
				CollisionLayer = this.CollisionLayer
			};
		}

		public SceneCollidee() : base()
		{ 
			p_shape = new RotRect(-1, -1, 2, 2, Direction.Zero);
		}
	}

	public partial class SceneCollider : SceneComponent
	{
		public event EventHandler<CollisionEventArgs> CollisionEntered;

		public event EventHandler<CollisionEventArgs> CollisionContinued;

		public event EventHandler<CollisionEventArgs> CollisionLeft;

		public IShape Shape
		{
			get
			{
				return p_shape;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if (!value.Equals(p_shape))
				{
					p_shape = value;
					if (Node != null)
					{
						this.OnTransformOrShapeChanged(null, null);
					}
				}
			}
		}

		public new int UpdateBucket
		{
			get
			{
				return base.UpdateBucket;
			}
			set
			{
				base.UpdateBucket = value;
			}
		}

		public SceneCollider() : base()
		{
			this._prevCollisions = new HashSet<SceneCollidee>();
			this._marked = new HashSet<SceneCollidee>();
			p_shape = new RotRect(-1, -1, 2, 2, Direction.Zero);
			CollisionMask = uint.MaxValue;
		}

		protected override void Update(SceneRoot root)
		{
			// _marked starts as a copy of the last update's hits, and each collidee found again is
			// taken out of it, so whatever remains has stopped intersecting. With previous {A, B}
			// and found {B, C}, B raises Continued, C raises Entered and is recorded, and A stays
			// marked and raises Left.
			foreach (var prevCollision in this._prevCollisions)
			{
				this._marked.Add(prevCollision);
			}
			foreach (var collidee in 
				this.RootNode.Collidables.FindIntersectsWith(this._transformedShape, CollisionMask)
				.GetObjects<SceneCollidee, IBounded2DShape>())
			{
				// Collidees on the collider's own node are skipped, so a node carrying both
				// components never reports a hit on itself.
				if (collidee.Node != this.Node)
				{
					this._marked.Remove(collidee);
					if (this._prevCollisions.Contains(collidee))
					{
						// Continued
						this.CollisionContinued?.Invoke(this, new CollisionEventArgs(this, collidee));
					}
					else
					{
						// Entered
						this.CollisionEntered?.Invoke(this, new CollisionEventArgs(this, collidee));
						this._prevCollisions.Add(collidee);
					}
				}
			}
			foreach (var collidee in this._marked)
			{
				this._prevCollisions.Remove(collidee);
				// Left
				this.CollisionLeft?.Invoke(this, new CollisionEventArgs(this, collidee));
			}
			// Emptied so the next update starts its marking from scratch.
			this._marked.Clear();
		}

		protected override void OnComponentActivated()
		{
			this.Node.WorldTransformChanged += this.OnTransformOrShapeChanged;
			this.OnTransformOrShapeChanged(null, null);
		}

		protected override void OnComponentDeactivated()
		{
			this.Node.WorldTransformChanged -= this.OnTransformOrShapeChanged;
		}

		private void OnTransformOrShapeChanged(object sender, EventArgs e)
		{
			this._transformedShape = (IBounded2DShape)this.Node.TransformShapeToWorld(this.Shape);
		}

		protected override SceneComponent GetClone(IDictionary<object, object> clones)
		{
			return new SceneCollider
			{
				Shape = this.Shape,
				CollisionMask = this.CollisionMask
			};
		}
	}
}
