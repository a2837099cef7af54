/*
 * This scene component ties a scene node to a physics body. The body is either supplied up front
 * and enabled or disabled with the component, or built by a factory on activation and disposed on
 * deactivation. While the body is absent, its pose and velocities are held in stored fields. Fixed
 * updates clamp the body's velocities and record a start and an end pose; frame updates run only
 * while Interpolate is on and blend between those poses onto the node. Moves of the node made
 * elsewhere are pushed back into the body, and the _updating flag keeps the component's own writes
 * from echoing.
 */
using System;
using System.Collections.Generic;
using C2 = Microsoft.Xna.Framework.Vector2;
using Body = FarseerPhysics.Dynamics.Body;
using Halfling.Geometry;
using Halfling.Timing;

namespace Halfling.Scene.Dim2.Physics
{
	public partial class ScenePhysicsWrapper : SceneComponent
	{
		public event EventHandler<EventArgs> CreatingBody;
		public event EventHandler<EventArgs> CreatedBody;
		public event EventHandler<EventArgs> DestroyingBody;
		public event EventHandler<EventArgs> DestroyedBody;

		/// <summary>
		/// Interpolate is the component's UpdatingEnabled flag, so turning it off stops Update
		/// entirely, and FixedUpdate then snaps the node instead.
		/// </summary>
		public bool Interpolate { get => UpdatingEnabled; set => UpdatingEnabled = value; }
		/// <summary>
		/// Reads and writes go to the body when one exists; otherwise they go to the stored field,
		/// which seeds the next body the factory creates.
		/// </summary>
		public Vector2D Location
		{
			get
			{
				if (Body != null)
					return Body.Position;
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

		public Direction Rotation
		{
			get
			{
				if (Body != null)
					return Body.Rotation;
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
		public Vector2D LinearVelocity
		{
			get
			{
				if (Body != null)
					return Body.LinearVelocity;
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
		public Angle AngularVelocity
		{
			get
			{
				if (Body != null)
					return Body.AngularVelocity;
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
		public int UpdateBucket { get => base.UpdateBucket; set => base.UpdateBucket = value; }
		public int FixedUpdateBucket { get => base.FixedUpdateBucket; set => base.FixedUpdateBucket = value; }
		/// <summary>
		/// The end pose is taken from the current Location and Rotation, so the blend finishes at
		/// the pose present at the time of this call.
		/// </summary>
		public void SetInterpolatingFrom(Vector2D fromLoc, Direction fromRot)
		{
			_startLoc = fromLoc;
			_endLoc = Location;
			_startRot = fromRot;
			_endRot = Rotation;
		}
		public Vector2D TransformPointToWorld(Vector2D point) => point.RotateAroundOrigin(Rotation) + Location;
		public Vector2D TransformPointFromWorld(Vector2D point) => (point - Location).RotateAroundOrigin(-Rotation);
		public T TransformShapeToWorld<T>(T shape) where T : struct, IShape => (Matrix.Translation(Location) * Matrix.RotationZ(Rotation)).TransformShape(shape);
		public IShape TransformShapeToWorld(IShape shape) => (Matrix.Translation(Location) * Matrix.RotationZ(Rotation)).TransformShape(shape);
		public T TransformShapeFromWorld<T>(T shape) where T : struct, IShape => (Matrix.RotationZ(-Rotation) * Matrix.Translation(-Location)).TransformShape(shape);
		public IShape TransformShapeFromWorld(IShape shape) => (Matrix.RotationZ(-Rotation) * Matrix.Translation(-Location)).TransformShape(shape);
		public Vector2D TransformVectorToWorld(Vector2D vector) => vector.RotateAroundOrigin(Rotation);
		public Vector2D TransformVectorFromWorld(Vector2D vector) => vector.RotateAroundOrigin(-Rotation);
		public Direction TransformRotationToWorld(Direction rotation) => rotation + Rotation;
		public Direction TransformRotationFromWorld(Direction rotation) => rotation - Rotation;

		protected override void Update(SceneRoot root)
		{
			if (Body == null)
				return;
			_updating = true;
			float lerpTValue = RootNode.FixedUpdater.TValue;
			Direction lerpRot = Direction.Lerp(_startRot, _endRot, lerpTValue);
			// The blend turns around the body's center of mass rather than its origin. The
			// center's world position is lerped, then the origin is placed back from it using the
			// blended rotation, so an off-center spinning body does not slide its origin along a
			// straight chord. At TValue 0.5 the center sits midway between its start and end
			// positions.
			Vector2D rotCenterStart = _startLoc + Body.LocalCenter.RotateAroundOrigin(_startRot);
			Vector2D rotCenterEnd = _endLoc + Body.LocalCenter.RotateAroundOrigin(_endRot);
			Vector2D rotCenterCurrent = Vector2D.Lerp(rotCenterStart, rotCenterEnd, lerpTValue);
			Vector2D lerpLoc = rotCenterCurrent - Body.LocalCenter.RotateAroundOrigin(lerpRot);
			Node.SetTransform(lerpLoc, lerpRot);
			_updating = false;
		}
		protected override void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
		{
			if (Body == null)
				return;
			// Speed is clamped by magnitude: with a limit of 10, a velocity of (12, 16) has length
			// 20 and becomes (6, 8).
			if (Body.LinearVelocity.LengthSquared() > MaxAbsLinearVelocity * MaxAbsLinearVelocity)
				Body.LinearVelocity = ((Vector2D)Body.LinearVelocity).Normalize() * MaxAbsLinearVelocity;
			if (Mathx.Abs(Body.AngularVelocity) > MaxAbsAngularVelocity)
				Body.AngularVelocity = Mathx.Sign(Body.AngularVelocity) * MaxAbsAngularVelocity;
			if (Interpolate)
				// last frame values become from values
				SetInterpolatingFrom(_endLoc, _endRot);
			else
			{
				// The node is snapped to the body, and _updating keeps OnLocalTransformChanged
				// from writing the same pose back into the body.
				_updating = true;
				Node.Location = Body.Position;
				Node.Rotation = Body.Rotation;
				_updating = false;
				SetInterpolatingFrom(Body.Position, Body.Rotation);
			}
		}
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
				CreatingBody?.Invoke(this, EventArgs.Empty);
				Body = _createBody(this);
				Body.Position = _storedLocation;
				Body.Rotation = _storedRotation;
				Body.LinearVelocity = _storedLinearVelocity;
				Body.AngularVelocity = _storedAngularVelocity;
				Node.LocalTransformChanged += OnLocalTransformChanged;
				// This sync overwrites the just-restored location and rotation with the node's
				// current transform, so only the stored velocities carry over into the new body.
				OnLocalTransformChanged(null, null);
				CreatedBody?.Invoke(this, EventArgs.Empty);
			}
		}
		protected override void OnComponentDeactivated()
		{
			if (_createBody == null)
			{
				Body.Enabled = false;
				Node.LocalTransformChanged -= OnLocalTransformChanged;
			}
			else
			{
				DestroyingBody?.Invoke(this, EventArgs.Empty);
				// The body's state is saved before disposal so the next activation can restore its
				// velocities.
				_storedLocation = Body.Position;
				_storedRotation = Body.Rotation;
				_storedLinearVelocity = Body.LinearVelocity;
				_storedAngularVelocity = Body.AngularVelocity;
				Body.Dispose();
				Body = null;
				Node.LocalTransformChanged -= OnLocalTransformChanged;
				DestroyedBody?.Invoke(this, EventArgs.Empty);
			}
		}
		private void OnLocalTransformChanged(object sender, EventArgs e)
		{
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
			// Start and end collapse onto the new node pose, so an external move acts as a
			// teleport rather than being blended into.
			_startLoc = Node.Location;
			_endLoc = Node.Location;
			_startRot = Node.Rotation;
			_endRot = Node.Rotation;
		}

		protected override SceneComponent GetClone(IDictionary<object, object> clones)
		{
			if (_createBody != null)
				return new ScenePhysicsWrapper(_createBody)
				{
					Interpolate = this.Interpolate,
					MaxAbsLinearVelocity = this.MaxAbsLinearVelocity,
					MaxAbsAngularVelocity = this.MaxAbsAngularVelocity
				};
			// Without a factory, the clone gets a deep copy of the existing body.
			return new ScenePhysicsWrapper(Body.DeepClone(null))
			{
				Interpolate = this.Interpolate,
				MaxAbsLinearVelocity = this.MaxAbsLinearVelocity,
				MaxAbsAngularVelocity = this.MaxAbsAngularVelocity
			};
		}
	}
}
