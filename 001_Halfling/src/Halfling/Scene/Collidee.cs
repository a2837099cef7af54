using System;
using System.Collections.Generic;
using Halfling.Model;
using Halfling.Geometry;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// Component that notifies its parent node as the collidee of a collider.
	/// </summary>
	public partial class Collidee : Component
	{
		#region Public interface

		/// <summary>
		/// Gets or sets the shape of this collidee.
		/// The shape is constrained to have a positive area, and must conform to the AABB setting.
		/// </summary>
		/// <value>
		/// The shape of this collidee.
		/// </value>
		/// <exception cref="System.ArgumentNullException">
		/// The value of a set operation is <c>null</c>.
		/// </exception>
		public IShape Shape
		{
			get { return p_shape; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (!value.Equals(p_shape))
				{
					p_shape = value;
					if (Node != null)
						OnTransformOrShapeChanged(null, null);
				}
			}
		}

		/// <summary>
		/// Gets the collision layer of this collidee. The collision layer is a superset of the
		/// collision mask of this collidee's parent node. When a collider checks for intersections
		/// with its collision mask, its collision mask bits are compared only with the collision
		/// layer bits of each colliding collider.
		/// </summary>
		/// <value>
		/// The collision layer of this collidee.
		/// </value>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// The collision layer must be between 0 and 31, inclusive, in a set operation.
		/// </exception>
		public int CollisionLayer
		{
			get { return p_collisionLayer; }
			set
			{
				if (value < 0 || value > 31)
					throw new ArgumentOutOfRangeException("value",
						"The specified collision layer must be between 0 and 31, inclusive.");
				if (value != p_collisionLayer)
				{
					p_collisionLayer = value;
					if (IsActive)
						RemoveFromCollidables();
					SetNeedsReAddCollidable();
				}
			}
		}

		#endregion

		public Collidee()
		{
			p_shape = new RotRect(-1.0f, -1.0f, 2.0f, 2.0f, Direction.Zero);
		}

		#region Partial implementation

		#region Other events and functions

		/// <summary>
		/// Called when the parent node of this component is attached to a scene node.
		/// </summary>
		protected override void OnComponentActivated()
		{
			Node.WorldTransformChanged += OnTransformOrShapeChanged;
			OnTransformOrShapeChanged(null, null);
		}
		/// <summary>
		/// Called when the parent node of this component is detached from a scene node.
		/// </summary>
		protected override void OnComponentDeactivated()
		{
			Node.WorldTransformChanged -= OnTransformOrShapeChanged;
			RemoveFromCollidables();
		}

		/// <summary>
		/// Called when the world transform of this component's parent node or
		/// the shape of this component changes.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event arguments.</param>
		void OnTransformOrShapeChanged(object sender, EventArgs e)
		{
			RemoveFromCollidables();
			_transformedShape = (IBounded2DShape)Node.TransformShapeToWorld(Shape);
			SetNeedsReAddCollidable();
		}

		protected void SetNeedsReAddCollidable()
		{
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
				RootNode.Collidables.Remove(this, _transformedShape, uint.MaxValue);
		}

		#endregion

		#endregion

		#region Cloning

		protected override Component GetClone(IDictionary<object, object> clones)
		{
			return new Collidee()
			{
				Shape = Shape,
				CollisionLayer = CollisionLayer
			};
		}

		#endregion
	}
}
