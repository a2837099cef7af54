/*
 * Maps world space to screen space for a 2D camera attached to a scene node. The camera transform
 * is a lens scaling multiplied by the node's inverse world transform, and its inverse is derived
 * from that product. Both matrices are computed lazily and cached under one shared lock. Changing
 * the lens size or the node's world transform clears both cache flags and raises
 * CameraTransformChanged. Attaching subscribes to the node's world-transform event and detaching
 * unsubscribes, and each also clears the caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Assets;
using Halfling.Geometry;
using Halfling.Performance;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Represents a camera in the scene, viewing its node's origin at the center.
    /// </summary>
    public partial class SceneCamera : SceneComponent
    {
        /// <summary>
        /// Occurs when the camera transform is changed.
        /// </summary>
        public event EventHandler<EventArgs> CameraTransformChanged;

        /// <summary>
        /// Gets or sets the size of the camera lens in world meters.
        /// </summary>
        public Vector2D LensSize
        {
            get { return p_lensSize; }

            set
            {
                RootNode?.AssertOnSceneThread();

                // Assigning an equal size does nothing, so no cache reset or event occurs.
                if (!value.Equals(p_lensSize))
                {
                    p_lensSize = value;
                    // Both flags must be reset, because the inverse is derived from the forward
                    // matrix and would otherwise stay stale.
                    _hasCachedCameraTransform = false;
                    _hasCachedInverseCameraTransform = false;
                    CameraTransformChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the render mask flags.
        /// </summary>
        public MaskFlags RenderMaskFlags
        {
            // The cast reinterprets the raw RenderMask bits as flags, and the setter stores them
            // back unchanged.
            get => (MaskFlags)RenderMask;
            set => RenderMask = (UInt32)value;
        }

        /// <summary>
        /// Gets the world-to-screen transformation matrix.
        /// </summary>
        public Matrix CameraTransform
        {
            get
            {
                UpdateCachedCameraTransform();
                return _cachedCameraTransform;
            }
        }

        /// <summary>
        /// Gets the screen-to-world transformation matrix.
        /// </summary>
        public Matrix InverseCameraTransform
        {
            get
            {
                UpdateCachedInverseCameraTransform();
                return _cachedInverseCameraTransform;
            }
        }

        /// <summary>
        /// Initializes a new instance of the SceneCamera class.
        /// </summary>
        public SceneCamera()
        {
            _cacheLock = new LockObject();
            // The default 2 by 2 lens gives a scale of 2 / 2 = 1, so world units pass through
            // unscaled after the node's inverse transform.
            p_lensSize = new Vector2D(2.0f, 2.0f);
            // All bits are set, so the mask starts fully enabled.
            RenderMask = UInt32.MaxValue;
        }

        private void UpdateCachedCameraTransform()
        {
            // The unlocked check skips the lock once a value is cached. The check inside the lock
            // is repeated because another thread may have filled the cache meanwhile.
            if (!_hasCachedCameraTransform)
            {
                lock (_cacheLock)
                {
                    if (!_hasCachedCameraTransform)
                    {
                        if (Node != null)
                        {
                            // For example, a lens of (4, 2) gives a scale of (0.5, 1), so a 4
                            // meter wide view maps to a span of 2.
                            var invLensSize = 2.0f / LensSize;
                            var screenTransform = Matrix.Scaling(invLensSize);
                            var inverseWorldTransform = Node.InverseWorldTransform;
                            _cachedCameraTransform = screenTransform * inverseWorldTransform;
                        }
                        else
                        {
                            // Without a node the camera falls back to identity.
                            _cachedCameraTransform = Matrix.Identity;
                        }

                        _hasCachedCameraTransform = true;
                    }
                }
            }
        }

        private void UpdateCachedInverseCameraTransform()
        {
            if (!_hasCachedInverseCameraTransform)
            {
                lock (_cacheLock)
                {
                    if (!_hasCachedInverseCameraTransform)
                    {
                        // This nested lock on the same object succeeds because C# locks are
                        // reentrant for the owning thread.
                        UpdateCachedCameraTransform();
                        _cachedInverseCameraTransform = _cachedCameraTransform.Invert();
                        _hasCachedInverseCameraTransform = true;
                    }
                }
            }
        }

        protected override void OnComponentAttached(SceneNode node)
        {
            Node.WorldTransformChanged += OnWorldTransformChanged;
            // Clears the caches and notifies listeners, so the next read reflects the newly
            // attached node.
            OnWorldTransformChanged(null, null);
        }

        protected override void OnComponentDetaching(SceneNode node)
        {
            Node.WorldTransformChanged -= OnWorldTransformChanged;
            // Clears the caches again, so nothing computed from the old node's transform is
            // reused.
            OnWorldTransformChanged(null, null);
        }

        private void OnWorldTransformChanged(object sender, EventArgs e)
        {
            _hasCachedCameraTransform = false;
            _hasCachedInverseCameraTransform = false;
            CameraTransformChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override SceneComponent GetClone(IDictionary<object, object> clones)
        {
            // Only the lens size and mask are copied; the clone has no node or event subscribers
            // until it is attached.
            return new SceneCamera
            {
                LensSize = LensSize,
                RenderMask = RenderMask,
            };
        }
    }
}
