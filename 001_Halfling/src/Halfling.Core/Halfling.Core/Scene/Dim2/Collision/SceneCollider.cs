using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Debug;

namespace Halfling.Scene.Dim2.Collision
{
	/*
	 * This is a base SceneComponent from which all objects which can actually collide
	 * with something can be derived.
	 * 
	 * Any "alternate-universe" type objects such as background images on a
	 * universe-overlay scene, or "background" items in a universe, will NOT descend from this guy
	 * because they cannot actually collide with anything.
	*/
	public partial class SceneCollider : SceneComponent
	{
		public event EventHandler<CollisionEventArgs> CollisionEntered;
		public event EventHandler<CollisionEventArgs> CollisionContinued;
		public event EventHandler<CollisionEventArgs> CollisionLeft;

		public IShape Shape
		{
			get => p_shape;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				if (!value.Equals(p_shape))
				{
					p_shape = value;
					if (Node != null)
						OnTransformOrShapeChanged(null, null);
				}
			}
		}
		
		public int UpdateBucket { get => base.UpdateBucket; set => base.UpdateBucket = value; }

		/*---------------------------------------------------------------------*/
		public SceneCollider()
		{
			_prevCollisions = new HashSet<SceneCollidee>();
			_marked = new HashSet<SceneCollidee>();
			p_shape = new RotRect(-1, -1, 2, 2);
			CollisionMask = uint.MaxValue;
		}

		/*=====================================================================*/
		protected override void Update(SceneRoot root)
		{
			// At the beginning, we mark all collisions for removal.
			// If we don't find them during collisions, they will be removed.
			foreach (var collidee in _prevCollisions)
				_marked.Add(collidee);

			// Log which collidees are being hit, and were hit during
			// the previous update.
			// Those not hit will be marked for removal.
			var hits = RootNode.Collidables.FindIntersectsWith(_transformedShape, CollisionMask);
			foreach (SceneCollidee collidee in hits.GetObjects<SceneCollidee, IBounded2DShape>())
			{
				// Ignore collidees on our own node.
				if (collidee.Node == Node)
					continue;
				_marked.Remove(collidee);
				
				if (_prevCollisions.Contains(collidee))
				{
					CollisionContinued?.Invoke(this, new CollisionEventArgs(this, collidee));
				}
				else
				{
					CollisionEntered?.Invoke(this, new CollisionEventArgs(this, collidee));
					_prevCollisions.Add(collidee);
				}
			}

			// Fire the "collision left" events for the ones that weren't detected.
			// And remove them from the previous collisions.
			foreach (var collidee in _marked)
			{
				_prevCollisions.Remove(collidee);
				CollisionLeft?.Invoke(this, new CollisionEventArgs(this, collidee));
			}

			_marked.Clear();
		}
		
		protected override void OnComponentActivated()
		{
			Node.WorldTransformChanged += OnTransformOrShapeChanged;
			OnTransformOrShapeChanged(null, null);
		}
		
		protected override void OnComponentDeactivated()
		{
			Node.WorldTransformChanged -= OnTransformOrShapeChanged;
		}

		private void OnTransformOrShapeChanged(object sender, EventArgs e)
		{
			_transformedShape = (IBounded2DShape)Node.TransformShapeToWorld(Shape);
		}

		/*---------------------------------------------------------------------*/
		protected override SceneComponent GetClone(IDictionary<object, object> clones)
		{
			return new SceneCollider()
			{
				Shape = this.Shape, // we don't need to clone this, it's a struct
				CollisionMask = CollisionMask,
			};
		}
	}
}
