using Halfling.Geometry;
using Halfling.Graphics;
using System;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// A 2D camera.
    /// </summary>
    public class Camera : Component
    {
        #region Events
        /// <summary>
        /// Raised when the value of <see cref="Camera.CameraTransform"/> changes.
        /// </summary>
        public event EventHandler<EventArgs> CameraTransformChanged;
        #endregion

        #region Public Members
        /// <summary>
        /// The size of the lens.
        /// </summary>
        public Vector2D LensSize
        {
            get { return p_lensSize; }

            set
            {
                if (value != p_lensSize)
                {
                    p_lensSize = value;

                    // flag the cached values for recalculation
                    _hasCachedCameraTransform = false;
                    _hasCachedInverseCameraTransform = false;

                    // raise the CameraTransformChanged event
                    CameraTransformChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The bitwise render mask. A sprite will not be rendered by the camera if the 
        /// result of (camera.LayerMask | sprite.LayerMask) == 0 where | is the bitwise
        /// OR operator.
        /// </summary>
        public uint RenderMask
        {
            get;
            set;
        }

        public MaskFlags RenderMaskFlags
        {
            get { return (MaskFlags)RenderMask; }
            set { RenderMask = (uint)value; }
        }

        /// <summary>
        /// Gets the transform matrix that transforms world space to view space.
        /// </summary>
        public Matrix CameraTransform { get { UpdateCachedCameraTransform(); return _cachedCameraTransform; } }

        /// <summary>
        /// Gets the inverse of the transform matrix that transforms world space to view space.
        /// </summary>
        public Matrix InverseCameraTransform { get { UpdateCachedInverseCameraTransform(); return _cachedInverseCameraTransform; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new <see cref="Camera"/> instance.
        /// </summary>
        public Camera()
        {
            // the default render mask is to render to all maskings
            RenderMask = UInt32.MaxValue;
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Updates the cached camera transformation matrices.
        /// </summary>
        private void UpdateCachedCameraTransform()
        {
            if (!_hasCachedCameraTransform)
            {
                // the rendering transform calcuation involves two steps:
                // root node: node with this camera component
                // stage width: stage.Width
                // stage height: stage.Height
                // node: node to be transformed
                // stage transform: transformation to place the -1..1 coordinate plane
                // into the same shape as the stage
                //
                // T = translate
                // S = scale
                // C = root node's inverse world transform
                // stage = scale(1 / (stage width / 2), 1 / (stage height / 2))
                //
                // translate(node) = C * S(stage) * node

                if (Node != null)
                {
                    Vector2D stageTransform = 2f / LensSize;
                    Matrix stageTransformMatrix = Matrix.Scaling(stageTransform);
                    Matrix viewTransformMatrix = Node.InverseWorldTransform;

                    // view transform must be computed this way because matrix multiplication is not commutative
                    _cachedCameraTransform = Matrix.Product(stageTransformMatrix, viewTransformMatrix);
                }
                else
                {
                    _cachedCameraTransform = Matrix.Identity;
                }

                _hasCachedCameraTransform = true;
            }
        }

        /// <summary>
        /// Updates the inverted cached camera transformation matrices.
        /// </summary>
        private void UpdateCachedInverseCameraTransform()
        {
            if (!_hasCachedInverseCameraTransform)
            {
                UpdateCachedCameraTransform();

                _cachedCameraTransform.Invert(out _cachedInverseCameraTransform);
                _hasCachedInverseCameraTransform = true;
            }
        }
        #endregion

        #region Component Overrides
        /// <summary>
        /// <see cref="Component.OnComponentAttached(Node)"/>
        /// </summary>
        protected override void OnComponentAttached(Node node)
        {
            Node.WorldTransformChanged += OnWorldTransformChanged;
            OnWorldTransformChanged(null, null);
        }

        /// <summary>
        /// <see cref="Component.OnComponentDetaching(Node)"/>
        /// </summary>
        protected override void OnComponentDetaching(Node node)
        {
            Node.WorldTransformChanged -= OnWorldTransformChanged;
            OnWorldTransformChanged(null, null);
        }

        /// <summary>
        /// Invalidates the cached camera transform due to world transform change.
        /// </summary>
        private void OnWorldTransformChanged(object sender, EventArgs e)
        {
            // flag recalculation of the cached camera transforms
            _hasCachedCameraTransform = false;
            _hasCachedInverseCameraTransform = false;

            // raise the CameraTransformChanged event (because the transformation has, in fact, changed)
            CameraTransformChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// <see cref="Component.GetClone(IDictionary{object, object})"/>
        /// </summary>
        protected override Component GetClone(System.Collections.Generic.IDictionary<object, object> clones)
        {
            return new Camera()
            {
                LensSize = LensSize,
                RenderMask = RenderMask
            };
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Stores the transform matrix.
        /// </summary>
        private Matrix _cachedCameraTransform;

        /// <summary>
        /// Whether <see cref="_cachedCameraTransform"/> is up to date.
        /// </summary>
        private bool _hasCachedCameraTransform;

        /// <summary>
        /// Stores the inverse transformation matrix.
        /// </summary>
        private Matrix _cachedInverseCameraTransform;

        /// <summary>
        /// Whether <see cref="_cachedInverseCameraTransform"/> is up to date.
        /// </summary>
        private bool _hasCachedInverseCameraTransform;

        /// <summary>
        /// Backing value for the <see cref="LensSize"/> property.
        /// </summary>
        private Vector2D p_lensSize = new Vector2D(2f, 2f);
        #endregion
    }
}
