/*
 * Derives a camera transform from the attached scene node's inverse world transform scaled to the
 * lens size, and serves it and its inverse from lazily rebuilt caches. A change of lens size or of
 * the node's world transform clears both caches and raises CameraTransformChanged. The next read
 * of either property rebuilds under one shared lock, and the inverse is always built from a
 * freshly checked forward transform.
 */
using System;
using System.Collections.Generic;

using Halfling.Performance;
using Halfling.Geometry;
using Halfling.Rendering;
using Halfling.Input;
using Halfling.Utility.Event;
using Halfling.Scene.Animation;
using Halfling.Application;
using System.Numerics;

namespace Halfling.Scene.Dim2
{
    public partial class SceneCamera : SceneComponent
    {
        #region Events

        public event EventHandler<EventArgs> CameraTransformChanged;

        #endregion

        #region Properties

        public Vector2D LensSize
        {
            get { return p_lensSize; }
            set
            {
                // Setting an equal size does nothing: the caches stay valid and no event fires.
                if (!value.Equals(p_lensSize))
                {
                    p_lensSize = value;
                    _hasCachedCameraTransform = false;
                    _hasCachedInverseCameraTransform = false;
                    CameraTransformChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public MaskFlags RenderMaskFlags
        {
            get { return (MaskFlags)RenderMask; }
            set { RenderMask = (uint)value; }
        }

        public Halfling.Geometry.Matrix CameraTransform
        {
            get
            {
                UpdateCachedCameraTransform();
                return _cachedCameraTransform;
            }
        }

        public Halfling.Geometry.Matrix InverseCameraTransform
        {
            get
            {
                UpdateCachedInverseCameraTransform();
                return _cachedInverseCameraTransform;
            }
        }

        #endregion

        #region Construction

        public SceneCamera()
        {
            _cacheLock = new LockObject();
            p_lensSize = new Vector2D(2.0f, 2.0f);
            // With all bits set, a new camera accepts every mask flag.
            RenderMask = ~(uint)0;
        }

        private void UpdateCachedCameraTransform()
        {
            if (!_hasCachedCameraTransform)
            {
                // The flag is checked again inside the lock so that two threads that both missed
                // the cache build the transform only once.
                lock (_cacheLock)
                {
                    if (!_hasCachedCameraTransform)
                    {
                        if (Node != null)
                        {
                            // A 2 by 2 lens scales by 1, which leaves just the inverse world
                            // transform; a 4 by 2 lens gives 0.5 by 1, which fits a 4-unit wide
                            // view into the same 2-unit span.
                            var scaling = 2.0f / LensSize;
                            var scale = Halfling.Geometry.Matrix.Scaling(scaling);
                            var inv = Node.InverseWorldTransform;
                            _cachedCameraTransform = scale * inv;
                        }
                        else
                        {
                            // The cached identity stays until an attach or a lens size change
                            // clears it.
                            _cachedCameraTransform = Halfling.Geometry.Matrix.Identity;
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
                        // Monitor locks are re-entrant, so this nested call on the same lock
                        // cannot block.
                        UpdateCachedCameraTransform();
                        _cachedInverseCameraTransform = _cachedCameraTransform.Invert();
                        _hasCachedInverseCameraTransform = true;
                    }
                }
            }
        }

        #endregion

        protected override void OnComponentAttached(SceneNode node)
        {
            // The forced call drops any identity transform cached while the camera was unattached,
            // and the subscription makes later moves of the node clear the caches too.
            Node.WorldTransformChanged += OnWorldTransformChanged;
            OnWorldTransformChanged(null, null);
        }

        protected override void OnComponentDetaching(SceneNode node)
        {
            Node.WorldTransformChanged -= OnWorldTransformChanged;
            OnWorldTransformChanged(null, null);
        }

        void OnWorldTransformChanged(object sender, EventArgs e)
        {
            _hasCachedCameraTransform = false;
            _hasCachedInverseCameraTransform = false;
            CameraTransformChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override SceneComponent GetClone(IDictionary<object, object> clones)
        {
            // The clone starts unattached, with only the lens size and render mask copied; the
            // clones map is not used.
            return new SceneCamera()
            {
                LensSize = this.LensSize,
                RenderMask = this.RenderMask,
            };
        }
    }
}
