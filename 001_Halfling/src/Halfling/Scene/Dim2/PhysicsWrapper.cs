using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Timing;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Represents a physical body.
    /// </summary>
    public class PhysicsWrapper : Component
    {
        // Private Fields
        private readonly Func<Body> _createBody;

        private bool _updating = false;
        private Time _startTime, _endTime;
        private Vector2D _startLoc, _endLoc;
        private Direction _startRot, _endRot;

        private Vector2D _storedLocation;
        private Direction _storedRotation;
        private Vector2D _storedLinearVelocity;
        private Angle _storedAngularVelocity;

        // Events
        /// <summary>
        /// When we activate and have a creation method, raised before the body is created.
        /// </summary>
        public event EventHandler<EventArgs> CreatingBody;
        /// <summary>
        /// When we have a creation method, raised immediately after the body is created.
        /// </summary>
        public event EventHandler<EventArgs> CreatedBody;
        /// <summary>
        /// When we are deactivating and have a creation method, raised before the body is destroyed.
        /// </summary>
        public event EventHandler<EventArgs> DestroyingBody;
        /// <summary>
        /// When we have a creation method, raised immediately after the body is destroyed.
        /// </summary>
        public event EventHandler<EventArgs> DestroyedBody;

        // Properties

        /// <summary>
        /// The physical body. When created by a creation method, it is null while this component is inactive.
        /// </summary>
        public Body Body { get; private set; }

        /// <summary>
        /// Whether to interpolate between the current state and the determined state during the fixed updates.
        /// </summary>
        public bool Interpolate { get; set; }

        /// <summary>
        /// The maximum speed that the body can attain.
        /// </summary>
        public float MaxAbsLinearVelocity { get; set; }
        /// <summary>
        /// The maximum angular velocity that the body can attain.
        /// </summary>
        public float MaxAbsAngularVelocity { get; set; }

        /// <summary>
        /// The location of the body.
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
        /// <summary>
        /// The rotation of the body.
        /// </summary>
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
        /// <summary>
        /// The linear velocity of the body.
        /// </summary>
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
        /// <summary>
        /// The angular velocity of the body.
        /// </summary>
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

        // Constructors

        /// <summary>
        /// Gets or sets the bucket of this component's FixedUpdate method.
        /// </summary>
        public new int FixedUpdateBucket
        {
            get { return base.FixedUpdateBucket; }
            set { base.FixedUpdateBucket = value; }
        }

        /// <summary>
        /// Initializes a new instance of PhysicsWrapper with an actual body.
        /// </summary>
        /// <param name="body">The body to set.</param>
        public PhysicsWrapper(Body body)
        {
            if (body == null)
                throw new ArgumentNullException("body");

            Body = body;
            MaxAbsLinearVelocity = float.PositiveInfinity;
            MaxAbsAngularVelocity = float.PositiveInfinity;
        }

        /// <summary>
        /// Initializes a new instance of PhysicsWrapper with a body creation method.
        /// </summary>
        /// <param name="createBody">The method to use to create the body.</param>
        public PhysicsWrapper(Func<Body> createBody)
        {
            if (createBody == null)
                throw new ArgumentNullException("createBody");

            _createBody = createBody;
            MaxAbsLinearVelocity = float.PositiveInfinity;
            MaxAbsAngularVelocity = float.PositiveInfinity;
        }

        // Public Methods

        /// <summary>
        /// Sets the interpolation state of the body.
        /// </summary>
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
        public Vector2D TransformPointToWorld(Vector2D point)
        {
            return point.RotateAroundOrigin(Rotation) + Location;
        }

        /// <summary>
        /// Transforms a point from world space to the space local to the body.
        /// </summary>
        public Vector2D TransformPointFromWorld(Vector2D point)
        {
            return (point - Location).RotateAroundOrigin(-Rotation);
        }

        /// <summary>
        /// Transforms a shape to world space from the space local to the body.
        /// </summary>
        public T TransformShapeToWorld<T>(T shape)
            where T : IShape
        {
            return (Halfling.Geometry.Matrix.Translation(Location) * Halfling.Geometry.Matrix.RotationZ(Rotation)).Transform(shape);
        }

        /// <summary>
        /// Transforms a shape from world space to the space local to the body.
        /// </summary>
        public T TransformShapeFromWorld<T>(T shape)
            where T : IShape
        {
            return (Halfling.Geometry.Matrix.RotationZ(-Rotation) * Halfling.Geometry.Matrix.Translation(-Location)).Transform(shape);
        }

        /// <summary>
        /// Transforms a vector to world space from the space local to the body.
        /// </summary>
        public Vector2D TransformVectorToWorld(Vector2D vector)
        {
            return vector.RotateAroundOrigin(Rotation);
        }

        /// <summary>
        /// Transforms a vector from world space to the space local to the body.
        /// </summary>
        public Vector2D TransformVectorFromWorld(Vector2D vector)
        {
            return vector.RotateAroundOrigin(-Rotation);
        }

        /// <summary>
        /// Transforms a rotation to world space from the space local to the body.
        /// </summary>
        public Direction TransformRotationToWorld(Direction rotation)
        {
            return rotation + (float)Rotation;
        }

        /// <summary>
        /// Transforms a rotation from world space to the space local to the body.
        /// </summary>
        public Direction TransformRotationFromWorld(Direction rotation)
        {
            return rotation - Rotation;
        }

        // Protected Methods

        protected override void Update(SceneRoot root)
        {
            if (Body == null)
                return;

            if (Interpolate)
            {
                _updating = true;

                float t = Mathx.InverseLerp(_startTime, _endTime, root.Clock.Time);
                Node.Rotation = Direction.Lerp(_startRot, _endRot, t);        // Interpolate the rotation

                var startLoc = _startLoc + ((Vector2D)Body.LocalCenter).Rotate(_startRot);
                var endLoc = _endLoc + ((Vector2D)Body.LocalCenter).Rotate(_endRot);
                var nodeLoc = Vector2D.Lerp(startLoc, endLoc, t);
                Node.Location = nodeLoc - ((Vector2D)Body.LocalCenter).Rotate(Node.Rotation);

                _updating = false;
            }
        }
        protected override void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
        {
            if (Body == null)
                return;

            if (Body.LinearVelocity.LengthSquared() > MaxAbsLinearVelocity * MaxAbsLinearVelocity)
                Body.LinearVelocity = ((Vector2D)Body.LinearVelocity).Normalize() * MaxAbsLinearVelocity;
            if (Math.Abs(Body.AngularVelocity) > MaxAbsAngularVelocity)
                Body.AngularVelocity = Math.Sign(Body.AngularVelocity) * MaxAbsAngularVelocity;

            if (Interpolate)
            {
                float factor = (float)(fixedUpdater.AccumulatedTime - fixedUpdater.LogicalTime);
                Time pastTime = root.Clock.Time - factor;
                SetInterpolatingFrom(_endLoc, _endRot, pastTime, fixedUpdater.Interval);
            }
            else
            {
                _updating = true;
                Node.Location = Body.Position;
                Node.Rotation = Body.Rotation;
                _updating = false;

                SetInterpolatingFrom(Body.Position, Body.Rotation, root.Clock.Time, 0f);
            }
        }

        protected override void OnComponentActivated()
        {
            if (_createBody != null)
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
            else
            {
                Body.Enabled = true;
                Node.LocalTransformChanged += OnLocalTransformChanged;
                OnLocalTransformChanged(null, null);
            }
        }
        protected override void OnComponentDeactivated()
        {
            if (_createBody != null)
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
            else
            {
                Body.Enabled = false;
                Node.LocalTransformChanged -= OnLocalTransformChanged;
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

            _startTime = 0f;
            _endTime = 0f;
            _startLoc = Node.Location;
            _endLoc = Node.Location;
            _startRot = Node.Rotation;
            _endRot = Node.Rotation;
        }

        protected override Component GetClone(IDictionary<object, object> clones)
        {
            if (_createBody != null)
            {
                return new PhysicsWrapper(_createBody)
                {
                    Interpolate = Interpolate,
                    MaxAbsLinearVelocity = MaxAbsLinearVelocity,
                    MaxAbsAngularVelocity = MaxAbsAngularVelocity
                };
            }
            else
            {
                return new PhysicsWrapper(Body.DeepClone())
                {
                    Interpolate = Interpolate,
                    MaxAbsLinearVelocity = MaxAbsLinearVelocity,
                    MaxAbsAngularVelocity = MaxAbsAngularVelocity
                };
            }
        }
    }
}
