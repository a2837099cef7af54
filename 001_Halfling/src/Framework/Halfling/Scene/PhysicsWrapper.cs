using System;
using System.Collections.Generic;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using Halfling.Timing;
using Halfling.Model;
using Halfling.Geometry;
using Microsoft.Xna.Framework;
using Halfling.Geometry;
using System.Linq;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// Component that interacts with a 2D physics body.
	/// </summary>
	public partial class PhysicsWrapper : Component
	{
		/// <summary>
		/// Gets or sets the position, in world space, of the wrapped physics body.
		/// </summary>
		/// <value>
		/// The location, in world space, of the wrapped physics body.
		/// </value>
		public Vector2D Location
		{
			get
			{
				if (Body != null)
					return Body.Position;
				else
					return _storedLocation;
			}
			set
			{
				if (Body != null)
					Body.Position = value;
				else
					_storedLocation = value;
			}
		}
		/// <summary>
		/// Gets or sets the rotation, in world space, of the wrapped physics body.
		/// </summary>
		/// <value>
		/// The rotation, in world space, of the wrapped physics body.
		/// </value>
		public Direction Rotation
		{
			get
			{
				if (Body != null)
					return Body.Rotation;
				else
					return _storedRotation;
			}
			set
			{
				if (Body != null)
					Body.Rotation = value;
				else
					_storedRotation = value;
			}
		}

		/// <summary>
		/// Gets or sets the linear velocity of the wrapped physics body.
		/// </summary>
		/// <value>
		/// The linear velocity of the wrapped physics body.
		/// </value>
		public Vector2D LinearVelocity
		{
			get
			{
				if (Body != null)
					return Body.LinearVelocity;
				else
					return _storedLinearVelocity;
			}
			set
			{
				if (Body != null)
					Body.LinearVelocity = value;
				else
					_storedLinearVelocity = value;
			}
		}
		/// <summary>
		/// Gets or sets the angular velocity of the wrapped physics body.
		/// </summary>
		/// <value>
		/// The angular velocity of the wrapped physics body.
		/// </value>
		public Angle AngularVelocity
		{
			get
			{
				if (Body != null)
					return Body.AngularVelocity;
				else
					return _storedAngularVelocity;
			}
			set
			{
				if (Body != null)
					Body.AngularVelocity = value;
				else
					_storedAngularVelocity = value;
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
		/// Gets or sets the bucket of this component's <see cref="Component.FixedUpdate"/> method.
		/// </summary>
		/// <value>
		/// The bucket of this component's <see cref="Component.FixedUpdate"/> method.
		/// </value>
		public new int FixedUpdateBucket
		{
			get { return base.FixedUpdateBucket; }
			set { base.FixedUpdateBucket = value; }
		}

		/// <summary>
		/// Occurs when this component begins creating its body.
		/// </summary>
		public event EventHandler<EventArgs> CreatingBody;
		/// <summary>
		/// Occurs when this component finishes creating its body.
		/// </summary>
		public event EventHandler<EventArgs> CreatedBody;
		/// <summary>
		/// Occurs when this component begins to destroy its body.
		/// </summary>
		public event EventHandler<EventArgs> DestroyingBody;
		/// <summary>
		/// Occurs when this component finishes destroying its body.
		/// </summary>
		public event EventHandler<EventArgs> DestroyedBody;

		/// <summary>
		/// Initializes a new instance of the <see cref="PhysicsWrapper"/> class.
		/// </summary>
		/// <param name="body">The physics body to be wrapped.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="body"/> is <c>null</c>.</exception>
		public PhysicsWrapper(Body body)
		{
			if (body == null)
				throw new ArgumentNullException("body");
			Body = body;
			MaxAbsLinearVelocity = float.PositiveInfinity;
			MaxAbsAngularVelocity = float.PositiveInfinity;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="PhysicsWrapper"/> class.
		/// </summary>
		/// <param name="createBody">
		/// A function that returns a physics body to be wrapped.
		/// The function is called on this component's parent node attach and detach operations.
		/// </param>
		/// <exception cref="System.ArgumentNullException"><paramref name="createBody"/> is <c>null</c>.</exception>
		public PhysicsWrapper(Func<Body> createBody)
		{
			if (createBody == null)
				throw new ArgumentNullException("createBody");
			_createBody = createBody;
			MaxAbsLinearVelocity = float.PositiveInfinity;
			MaxAbsAngularVelocity = float.PositiveInfinity;
		}

		/// <summary>
		/// Sets the physics body to the specified values
		/// and begins interpolation from the specified values to its current values.
		/// </summary>
		/// <param name="fromLoc">The initial location.</param>
		/// <param name="fromRot">The initial rotation.</param>
		/// <param name="now">The time at which <paramref name="fromLoc"/> and <paramref name="fromRot"/> refer to.</param>
		/// <param name="duration">The interpolation duration.</param>
		public void SetInterpolatingFrom(Vector2D fromLoc, Direction fromRot, Time now, Time duration)
		{
			_startTime = now;
			_endTime = now + duration;
			_startLoc = fromLoc;
			_endLoc = Location;
			_startRot = fromRot;
			_endRot = Rotation;
		}

		/// <summary>
		/// Transforms a point to world space from the space local to the body.
		/// </summary>
		/// <param name="point">The point, in local space, to be transformed.</param>
		/// <returns>The transformed point.</returns>
		public Vector2D TransformPointToWorld(Vector2D point)
		{
			return point.RotateAroundOrigin(Rotation) + Location;
		}
		/// <summary>
		/// Transforms a point from world space to the space local to the body.
		/// </summary>
		/// <param name="point">The point to be transformed.</param>
		/// <returns>The transformed point in local space.</returns>
		public Vector2D TransformPointFromWorld(Vector2D point)
		{
			return (point - Location).RotateAroundOrigin(-Rotation);
		}
		/// <summary>
		/// Transforms a shape to world space from the space local to the body.
		/// </summary>
		/// <typeparam name="T">The type of shape.</typeparam>
		/// <param name="shape">The shape, in local space, to be transformed.</param>
		/// <returns>The transformed shape.</returns>
		public T TransformShapeToWorld<T>(T shape)
			where T : IShape
		{
			return (T)(Matrix.Translation(Location) * Matrix.RotationZ(Rotation)).Transform(shape);
		}
		/// <summary>
		/// Transforms a shape from world space to the space local to the body.
		/// </summary>
		/// <typeparam name="T">The type of shape.</typeparam>
		/// <param name="shape">The shape to be transformed.</param>
		/// <returns>The transformed shape in local space.</returns>
		public T TransformShapeFromWorld<T>(T shape)
			where T : IShape
		{
			return (T)(Matrix.RotationZ(-Rotation) * Matrix.Translation(-Location)).Transform(shape);
		}

		/// <summary>
		/// Transforms a vector to world space from the space local to the body.
		/// </summary>
		/// <param name="vector">The vector, in local space, to be transformed.</param>
		/// <returns>The transformed vector.</returns>
		public Vector2D TransformVectorToWorld(Vector2D vector)
		{
			return vector.RotateAroundOrigin(Rotation);
		}
		/// <summary>
		/// Transforms a vector from world space to the space local to the body.
		/// </summary>
		/// <param name="vector">The vector to be transformed.</param>
		/// <returns>The transformed vector in local space.</returns>
		public Vector2D TransformVectorFromWorld(Vector2D vector)
		{
			return vector.RotateAroundOrigin(-Rotation);
		}

		/// <summary>
		/// Transforms a rotation to world space from the space local to the body.
		/// </summary>
		/// <param name="rotation">The rotation, in local space, to be transformed.</param>
		/// <returns>The transformed rotation.</returns>
		public Direction TransformRotationToWorld(Direction rotation)
		{
			return rotation + (float)Rotation;
		}
		/// <summary>
		/// Transforms a rotation from world space to the space local to the body.
		/// </summary>
		/// <param name="rotation">The rotation to be transformed.</param>
		/// <returns>The transformed vector in local space.</returns>
		public Direction TransformRotationFromWorld(Direction rotation)
		{
			return rotation - Rotation;
		}

		#region Partial implementation

		#region Update logic

		protected override void Update(SceneRoot root)
		{
			if (Body == null)
				return;

			if (Interpolate)
			{
				_updating = true;
				float alpha = Mathx.InverseLerp((float)_startTime, (float)_endTime, (float)root.Clock.Time);
				Direction rot = Direction.Lerp(_startRot, _endRot, alpha);
				Vector2D startLoc = _startLoc + ((Vector2D)Body.LocalCenter).RotateAroundOrigin(_startRot);
				Vector2D endLoc = _endLoc + ((Vector2D)Body.LocalCenter).RotateAroundOrigin(_endRot);
				Vector2D loc = Vector2D.Lerp(startLoc, endLoc, alpha);
				Vector2D nodeLoc = loc - ((Vector2D)Body.LocalCenter).RotateAroundOrigin(rot);
				Node.SetTransform(nodeLoc, rot);
				_updating = false;
			}
		}
		protected override void FixedUpdate(Timing.FixedUpdater fixedUpdater, SceneRoot root)
		{
			if (Body == null)
				return;
			
			if (Body.LinearVelocity.LengthSquared() > MaxAbsLinearVelocity * MaxAbsLinearVelocity)
				Body.LinearVelocity = ((Vector2D)Body.LinearVelocity).Normalize() * MaxAbsLinearVelocity;
			if (Mathx.Abs(Body.AngularVelocity) > MaxAbsAngularVelocity)
				Body.AngularVelocity = Mathx.Sign(Body.AngularVelocity) * MaxAbsAngularVelocity;

			if (Interpolate)
			{
				float interpolationOffset = (float)(fixedUpdater.AccumulatedTime - fixedUpdater.LogicalTime);
				SetInterpolatingFrom(_endLoc, _endRot, root.Clock.Time - (Time)interpolationOffset, fixedUpdater.Interval);
			}
			else
			{
				_updating = true;
				Node.Location = Body.Position;
				Node.Rotation = Body.Rotation;
				_updating = false;
				SetInterpolatingFrom(Body.Position, Body.Rotation, root.Clock.Time, (Time)0.0f);
			}
		}

		#endregion

		#region Other events and functions

		/// <summary>
		/// Called when the parent node of this component is attached to a scene node.
		/// </summary>
		protected override void OnComponentActivated()
		{
			if (_createBody == null)
			{
				Body.Enabled = true;
				Node.LocalTransformChanged += OnLocalTransformChanged;
				OnLocalTransformChanged(null, null);
			}
			else
			{
				if (CreatingBody != null)
					CreatingBody(this, EventArgs.Empty);
				Body = _createBody();
				Body.Position = _storedLocation;
				Body.Rotation = _storedRotation;
				Body.LinearVelocity = _storedLinearVelocity;
				Body.AngularVelocity = _storedAngularVelocity;
				Node.LocalTransformChanged += OnLocalTransformChanged;
				OnLocalTransformChanged(null, null);
				if (CreatedBody != null)
					CreatedBody(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Called when the parent node of this component is detached from a scene node.
		/// </summary>
		protected override void OnComponentDeactivated()
		{
			if (_createBody == null)
			{
				Body.Enabled = false;
				Node.LocalTransformChanged -= OnLocalTransformChanged;
			}
			else
			{
				if (DestroyingBody != null)
					DestroyingBody(this, EventArgs.Empty);
				_storedLocation = Body.Position;
				_storedRotation = Body.Rotation;
				_storedLinearVelocity = Body.LinearVelocity;
				_storedAngularVelocity = Body.AngularVelocity;
				Body.Dispose();
				Body = null;
				Node.LocalTransformChanged -= OnLocalTransformChanged;
				if (DestroyedBody != null)
					DestroyedBody(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Called when the local transform of this component's parent node changes.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event arguments.</param>
		void OnLocalTransformChanged(object sender, EventArgs e)
		{
			// If Body is modified from the node, and the node is modified from Body,
			// cycles of node-body-modification occur. For this reason, when Body is modified,
			// this component sets _updating to true first. While _updating is true,
			// node modifications are completely ignored by this component.
			if (_updating)
				return;

			if (Body != null)
			{
				Body.Position = Node.Location;
				Body.Rotation = Node.Rotation;
			}
			else
			{
				_storedLocation = Node.Location;
				_storedRotation = Node.Rotation;
			}
			_startTime = (Time)0.0f;
			_endTime = (Time)0.0f;
			_startLoc = Node.Location;
			_endLoc = Node.Location;
			_startRot = Node.Rotation;
			_endRot = Node.Rotation;
		}

		#endregion

		#endregion

		#region Cloning

		protected override Component GetClone(IDictionary<object, object> clones)
		{
			if (_createBody != null)
				return new PhysicsWrapper(_createBody)
				{
					Interpolate = Interpolate,
					MaxAbsLinearVelocity = MaxAbsLinearVelocity,
					MaxAbsAngularVelocity = MaxAbsAngularVelocity
				};
			else
				return new PhysicsWrapper(Body.DeepClone())
				{
					Interpolate = Interpolate,
					MaxAbsLinearVelocity = MaxAbsLinearVelocity,
					MaxAbsAngularVelocity = MaxAbsAngularVelocity
				};
		}

		#endregion
	}
}
