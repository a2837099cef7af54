using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.ThreeDee;
using Halfling.Collision.Dim2;
using Halfling.Timing;
using Halfling.Collision;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// Component that detects collisions with collidees in its collision mask.
	/// </summary>
	/// <seealso cref="Halfling.Scene.Dim2.Collidee"/>
	public partial class Collider : Component
	{
		#region Public interface

		/// <summary>
		/// Gets or sets the shape of this collider. The shape must conform to the AABB setting.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">
		/// The property is set to be <c>null</c>.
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
		/// Gets or sets the bucket of this component's <see cref="Component.Update"/> method.
		/// </summary>
		/// <value>
		/// The bucket of this component's <see cref="Component.Update"/> method.
		/// </value>
		public new int UpdateBucket
		{
			get { return base.UpdateBucket; }
			set { base.UpdateBucket = value; }
		}

		/// <summary>
		/// Occurs when this component detects the start of a collision.
		/// </summary>
		public event EventHandler<CollisionEventArgs> CollisionEntered;
		/// <summary>
		/// Occurs when this component detects the continuation of a collision.
		/// </summary>
		public event EventHandler<CollisionEventArgs> CollisionContinued;
		/// <summary>
		/// Occurs when this component detects the end of a collision.
		/// </summary>
		public event EventHandler<CollisionEventArgs> CollisionLeft;

		/// <summary>
		/// Initializes a new instance of the <see cref="Collider"/> class.
		/// </summary>
		public Collider()
		{
			_prevCollisions = new HashSet<Collidee>();
			_marked = new HashSet<Collidee>();
			p_shape = new RotRect(-1.0f, -1.0f, 2.0f, 2.0f, Direction.Zero);
			CollisionMask = uint.MaxValue;
		}

		#endregion

		#region Partial implementation

		#region Update logic

		protected override void Update(SceneRoot root)
		{
			foreach (var c in _prevCollisions)
				_marked.Add(c);
			foreach (var c in RootNode.Collidables.FindIntersectsWith(_transformedShape, CollisionMask).GetObjects<Collidee, IBounded2DShape>())
			{
				if (c.Node != Node)
				{
					_marked.Remove(c);
					if (_prevCollisions.Contains(c))
					{
						if (CollisionContinued != null)
							CollisionContinued(this, new CollisionEventArgs(this, c));
					}
					else
					{
						if (CollisionEntered != null)
							CollisionEntered(this, new CollisionEventArgs(this, c));
						_prevCollisions.Add(c);
					}
				}
			}
			foreach (var c in _marked)
			{
				_prevCollisions.Remove(c);
				if (CollisionLeft != null)
					CollisionLeft(this, new CollisionEventArgs(this, c));
			}
			_marked.Clear();
		}

		#endregion

		#region Other events and functions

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

		#endregion

		#endregion

		#region Cloning

		protected override Component GetClone(IDictionary<object, object> clones)
		{
			return new Collider()
			{
				Shape = Shape,
				CollisionMask = CollisionMask
			};
		}

		#endregion
	}
}
