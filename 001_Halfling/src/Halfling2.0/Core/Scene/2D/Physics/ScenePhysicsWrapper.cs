/*
 * Wraps a Farseer physics Body as a scene component and keeps the body and its scene node in step.
 * With a body factory, a body is created on activation and disposed on deactivation, and its pose
 * and velocities are kept in the _stored fields while no body exists. Without a factory, the body
 * given at construction is only enabled and disabled. FixedUpdate caps the velocities and records
 * a start and end pose, and Update lerps the node between those two poses. The _updating flag
 * stops the node changes made here from flowing back into the body through
 * OnLocalTransformChanged.
 */
using System;
using System.Diagnostics;
using FarseerPhysics.Dynamics;
using Halfling.Geometry;
using Halfling.Timing;

namespace Halfling.Scene.Dim2.Physics
{
	public partial class ScenePhysicsWrapper : SceneComponent
	{
		public Body Body { get; private set; }
		public event EventHandler<EventArgs> CreatingBody;
		public event EventHandler<EventArgs> CreatedBody;
		public event EventHandler<EventArgs> DestroyingBody;
		public event EventHandler<EventArgs> DestroyedBody;

		#region High-level state

		/// <summary>
		/// This is stored as UpdatingEnabled. FixedUpdate reads it to choose between setting up
		/// interpolation and snapping the node straight to the body.
		/// </summary>
		public bool Interpolate { get { return UpdatingEnabled; } set { UpdatingEnabled = value; } }

		/// <summary>
		/// Reads and writes go to the Body while one exists, and otherwise to the _stored fields,
		/// which OnComponentActivated copies into a newly created body.
		/// </summary>
		public Vector2D Location
		{
			get { if(Body != null) return Body.Position; else return _storedLocation; }
			set { RootNode?.AssertOnSceneThread(); if(Body != null) Body.Position = value; else _storedLocation = value; }
		}
		
		public Direction Rotation
		{
			get { if(Body != null) return Body.Rotation; else return _storedRotation; }
			set { RootNode?.AssertOnSceneThread(); if(Body != null) Body.Rotation = value; else _storedRotation = value; }
		}
		
		public Vector2D LinearVelocity
		{
			get { if(Body != null) return Body.LinearVelocity; else return _storedLinearVelocity; }
			set { RootNode?.AssertOnSceneThread(); if(Body != null) Body.LinearVelocity = value; else _storedLinearVelocity = value; }
		}
		
		public Angle AngularVelocity
		{
			get { if(Body != null) return Body.AngularVelocity; else return _storedAngularVelocity; }
			set { RootNode?.AssertOnSceneThread(); if(Body != null) Body.AngularVelocity = value; else _storedAngularVelocity = value; }
		}

		public new int UpdateBucket { get { return base.UpdateBucket; } set { base.UpdateBucket = value; } }
		public new int FixedUpdateBucket { get { return base.FixedUpdateBucket; } set { base.FixedUpdateBucket = value; } }

		#endregion
		
		#region Space conversions

		/// <summary>
		/// The end pose is the current body pose read through Location and Rotation, and Update
		/// lerps from the given start toward it.
		/// </summary>
		public void SetInterpolatingFrom(Vector2D fromLoc, Direction fromRot)
		{
			_startLoc = fromLoc;
			_endLoc = Location;
			
			_startRot = fromRot;
			_endRot = Rotation;
			
			Debug.Assert(Mathx.IsFinite(_startLoc.X));
			Debug.Assert(Mathx.IsFinite(_startLoc.Y));
			Debug.Assert(Mathx.IsFinite(_endLoc.X));
			Debug.Assert(Mathx.IsFinite(_endLoc.Y));
			Debug.Assert(Mathx.IsFinite((float)_startRot));
			Debug.Assert(Mathx.IsFinite((float)_endRot));
		}

		/// <summary>
		/// This rotates the point, then translates it. Example: with Location (10,5) and zero
		/// rotation, the point (1,2) maps to (11,7), and TransformPointFromWorld maps it back.
		/// </summary>
		public Vector2D TransformPointToWorld(Vector2D point)
		{
			return point.RotateAroundOrigin(Rotation) + Location;
		}
		
		public Vector2D TransformPointFromWorld(Vector2D point)
		{
			return (point - Location).RotateAroundOrigin(-Rotation);
		}

		/// <summary>
		/// The matrix combines the same translation and rotation. The FromWorld versions invert it
		/// by negating both and reversing their order.
		/// </summary>
		public T TransformShapeToWorld<T>(T shape)
			where T : struct, IShape
		{
			return (Matrix.Translation(Location) * Matrix.RotationZ(Rotation)).TransformShape(shape);
		}
		
		public IShape TransformShapeToWorld(IShape shape)
		{
			return (Matrix.Translation(Location) * Matrix.RotationZ(Rotation)).TransformShape(shape);
		}

		public T TransformShapeFromWorld<T>(T shape)
			where T : struct, IShape
		{
			return (Matrix.RotationZ(-Rotation) * Matrix.Translation(-Location)).TransformShape(shape);
		}
		
		public IShape TransformShapeFromWorld(IShape shape)
		{
			return (Matrix.RotationZ(-Rotation) * Matrix.Translation(-Location)).TransformShape(shape);
		}
		
		/// <summary>
		/// Vectors are only rotated and never translated, so directions and velocities keep their
		/// length and are not shifted.
		/// </summary>
		public Vector2D TransformVectorToWorld(Vector2D vector)
		{
			return vector.RotateAroundOrigin(Rotation);
		}
		
		public Vector2D TransformVectorFromWorld(Vector2D vector)
		{
			return vector.RotateAroundOrigin(-Rotation);
		}
		
		public Direction TransformRotationToWorld(Direction rotation)
		{
			return rotation + Rotation;
		}
		
		public Direction TransformRotationFromWorld(Direction rotation)
		{
			return rotation - Rotation;
		}

		#endregion
		
		#region Scene implementation
		
		/// <summary>
		/// Interpolation uses the centre of mass. The body's local center is rotated into each end
		/// pose and the two centres are lerped, then the node origin is recovered by subtracting
		/// the local center rotated by the lerped rotation. This way a body whose centre of mass is
		/// off its origin swings about that centre.
		/// </summary>
		protected override void Update(SceneRoot root)
		{
			if(Body == null) return;
			
			_updating = true;
			
			// TValue is the fraction of time elapsed between fixed steps, so 0.5 places the node
			// halfway between the two poses.
			float tValue = RootNode.FixedUpdater.TValue;
			
			Direction newRot = Direction.Lerp(_startRot, _endRot, tValue);
			Vector2D fromCenter = _startLoc + ((Vector2D)Body.LocalCenter).RotateAroundOrigin(_startRot);
			Vector2D toCenter = _endLoc + ((Vector2D)Body.LocalCenter).RotateAroundOrigin(_endRot);
			Vector2D newCenter = Vector2D.Lerp(fromCenter, toCenter, tValue);
			Vector2D newLoc = newCenter - ((Vector2D)Body.LocalCenter).RotateAroundOrigin(newRot);
			
			Node.SetTransform(newLoc, newRot);
			
			_updating = false;
		}
		
		/// <summary>
		/// Comparing squared lengths avoids a square root. Example: a cap of 5 and a velocity of
		/// (6,8), length 10, gives (0.6,0.8)*5 = (3,4).
		/// </summary>
		protected override void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
		{	
			if(Body == null) return;
			
			//Enforce max velocities
			if(Body.LinearVelocity.LengthSquared() > MaxAbsLinearVelocity*MaxAbsLinearVelocity) Body.LinearVelocity = ((Vector2D)Body.LinearVelocity).Normalize()*MaxAbsLinearVelocity;
			// The sign is kept, so -7 with a cap of 5 becomes -5.
			if(Mathx.Abs(Body.AngularVelocity) > MaxAbsAngularVelocity) Body.AngularVelocity = Mathx.Sign(Body.AngularVelocity)*MaxAbsAngularVelocity;
			
			if(Interpolate)
			{
				// The previous end becomes the new start and the current body pose becomes the new
				// end, so Update follows the body with one fixed step of delay.
				SetInterpolatingFrom(_endLoc, _endRot);
			}
			else
			{
				// The node snaps to the body. The call below then sets the start and end poses to
				// the same pose, so Update's lerp leaves the node where it is.
				_updating = true;
				
				Node.Location = Body.Position;
				Node.Rotation = Body.Rotation;
				
				_updating = false;
				
				SetInterpolatingFrom(Body.Position, Body.Rotation);
			}
		}
		
		/// <summary>
		/// The handler is called right after subscribing, so the node's current transform
		/// overwrites the body's position and rotation, and both end poses collapse to it. Only the
		/// stored velocities survive from the restored values.
		/// </summary>
		protected override void OnComponentActivated()
		{
			if(_createBody == null)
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
				OnLocalTransformChanged(null, null);
				
				CreatedBody?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Position, rotation and velocities are saved before the body is disposed, so the next
		/// activation can apply them to a new body.
		/// </summary>
		protected override void OnComponentDeactivated()
		{
			if(_createBody == null)
			{
				Body.Enabled = false;
				Node.LocalTransformChanged -= OnLocalTransformChanged;
			}
			else
			{
				DestroyingBody?.Invoke(this, EventArgs.Empty);
				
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
			// This skips the node changes made by Update and FixedUpdate themselves.
			if(_updating) return;
			
			if(Body != null)
			{
				Body.Position = Node.Location;
				Body.Rotation = Node.Rotation;
			}
			else
			{
				_storedLocation = Node.Location;
				_storedRotation = Node.Rotation;
			}
			
			// Both end poses collapse to the node's pose, so the next Update doesn't lerp from an
			// old pose across an external move.
			_startLoc = Node.Location;
			_endLoc = Node.Location;
			
			_startRot = Node.Rotation;
			_endRot = Node.Rotation;

			Debug.Assert(Mathx.IsFinite(_startLoc.X));
			Debug.Assert(Mathx.IsFinite(_startLoc.Y));
			Debug.Assert(Mathx.IsFinite(_endLoc.X));
			Debug.Assert(Mathx.IsFinite(_endLoc.Y));
			Debug.Assert(Mathx.IsFinite((float)_startRot));
			Debug.Assert(Mathx.IsFinite((float)_endRot));
		}

		/// <summary>
		/// In factory mode the clone shares the factory and builds its own body when activated, and
		/// otherwise the body is deep-cloned. The initializer copies Interpolate and the two
		/// velocity caps.
		/// </summary>
		protected override SceneComponent GetClone(System.Collections.Generic.IDictionary<object, object> clones)
		{
			if(_createBody != null)
			{
				return new ScenePhysicsWrapper(_createBody)
				{
					Interpolate = Interpolate,
					MaxAbsLinearVelocity = MaxAbsLinearVelocity,
					MaxAbsAngularVelocity = MaxAbsAngularVelocity,
				};
			}
			else
			{
				return new ScenePhysicsWrapper(Body.DeepClone(null))
				{
					Interpolate = Interpolate,
					MaxAbsLinearVelocity = MaxAbsLinearVelocity,
					MaxAbsAngularVelocity = MaxAbsAngularVelocity,
				};
			}
		}
		
		#endregion
	}
}
