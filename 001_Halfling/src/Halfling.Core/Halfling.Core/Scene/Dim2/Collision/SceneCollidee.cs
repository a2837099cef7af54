using System;
using System.Collections.Generic;
using System.Numerics;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Debug;

namespace Halfling.Scene.Dim2.Collision
{
	/* Pairs with SceneCollider for collision eventing. */
	public partial class SceneCollidee : SceneComponent
	{
		public IShape Shape
		{
			get => p_shape;
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				RootNode?.AssertOnSceneThread();

				if (!value.Equals(p_shape))
				{
					p_shape = value;
					if (Node != null)
						OnTransformOrShapeChanged(null, null);
				}
			}
		}

		public int CollisionLayer
		{
			get => p_collisionLayer;
			set
			{
				if (value < 0 || value > 31)
				{
					throw new ArgumentOutOfRangeException(nameof(value),
						"The specified collision layer must be between 0 and 31, inclusive.");
				}

				RootNode?.AssertOnSceneThread();

				if (value != p_collisionLayer)
				{
					if (RootNode != null)
						RemoveFromCollidables();
					p_collisionLayer = value;
					SetNeedsReAddCollidable();
				}
			}
		}
		
		/*=====================================================================*/
		public SceneCollidee()
		{
			// Default is a 2x2 rotatable square.
			p_shape = new RotRect(-1, -1, 2, 2);
		}
		
		/*---------------------------------------------------------------------*/
		protected override void OnComponentActivated()
		{
			Node.WorldTransformChanged += OnTransformOrShapeChanged;
			OnTransformOrShapeChanged(null, null);
		}
		
		protected override void OnComponentDeactivated()
		{
			Node.WorldTransformChanged -= OnTransformOrShapeChanged;
			RemoveFromCollidables();
		}
		
		/*---------------------------------------------------------------------*/
		private void OnTransformOrShapeChanged(object sender, EventArgs e)
		{
			RemoveFromCollidables();
			_transformedShape = (IBounded2DShape)Node.TransformShapeToWorld(Shape);
			SetNeedsReAddCollidable();
		}
		
		/*=====================================================================*/
		protected void SetNeedsReAddCollidable()
		{
			RootNode?.AssertOnSceneThread();
			// If we're already declared to "need to be re-added", then
			// no need to add it again.
			// Also, if RootNode is null, it can't go in the collidables until
			// we're added to a scene.
			if (RootNode != null && !_needsReAdd)
			{
				_needsReAdd = true;
				AddOneTimePreSceneUpdateCallback(ReAddCollidableCallback);
			}
		}
		
		private void ReAddCollidableCallback(SceneRoot root)
		{
			ReAddCollidable();
		}

		private void ReAddCollidable()
		{
			if (_needsReAdd)
			{
				if (IsActive)
					AddToCollidables();
				_needsReAdd = false;
			}
		}
		
		private void AddToCollidables()
		{
			if (_transformedShape != null)
				RootNode.Collidables.Add(this, _transformedShape, CollisionLayer);
		}
		
		private void RemoveFromCollidables()
		{
			if (_transformedShape != null)
				RootNode.Collidables.Remove(this, _transformedShape);
		}

		/*---------------------------------------------------------------------*/
		protected override SceneComponent GetClone(IDictionary<object, object> clones)
		{
			// No need to add to clones list - our own children can't contain our
			// shapes.
			return new SceneCollidee()
			{
				Shape = Shape, // we don't need to clone this, it's a struct
				CollisionLayer = CollisionLayer,
			};
		}
	}
}
