using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Performance;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// Component that can act as a 2D rendering camera.
	/// </summary>
	public partial class Camera : Component
	{
		#region Members

		/// <summary>
		/// Gets or sets the lens size of this camera. The lens size defines a world-space bounding
		/// rectangle of the contents rendered by this camera. Specifically, the bounding
		/// rectangle extends one-half of its size in either direction from this camera's origin.
		/// For example, with an origin of (0, 0) and a lens size of (2, 2), this camera will
		/// render and capture collision of objects from the perspective of (-1, -1) to (1, 1).
		/// </summary>
		public Vector2D LensSize
		{
			get { return p_lensSize; }
			set
			{
				if (!value.Equals(p_lensSize))
				{
					p_lensSize = value;
					_hasCachedCameraTransform = false;
					_hasCachedInverseCameraTransform = false;
					if (CameraTransformChanged != null)
						CameraTransformChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the mask that partitions renderables into different sets.
		/// Each renderable is assigned a mask that defines its render set.
		/// In combination with the per-render-layer bitmask, only the renderables
		/// with the specified mask are rendered by this camera.
		/// </summary>
		public MaskFlags RenderMaskFlags
		{
			get { return (MaskFlags)RenderMask; }
			set { RenderMask = (uint)value; }
		}

		/// <summary>
		/// Gets the camera transform for this camera. After applying this transformation matrix
		/// to a point in 2D world space, the resulting point will be the location of the camera,
		/// where (0, 0) is at the center of the rendering area on the screen,
		/// and ( -1, -1) is at the area's bottom left corner.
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
		/// Gets the inverse camera transform for this camera. After applying this transformation matrix
		/// to a point on the screen, the resulting point will be the point with the same coordinates
		/// in this camera's 2D world space. Specifically, it will be at the exact same location on the
		/// screen after this camera's <see cref="CameraTransform"/> is applied.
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
		/// Occurs when the <see cref="CameraTransform"/> of this component is changed.
		/// </summary>
		public event EventHandler<EventArgs> CameraTransformChanged;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Camera"/> class.
		/// </summary>
		public Camera()
		{
			_cacheLock = new LockObject();
			p_lensSize = new Vector2D(2.0f, 2.0f);
			RenderMask = uint.MaxValue;
		}

		#endregion

		#region Cache

		private void UpdateCachedCameraTransform()
		{
			// If the camera transform is invalidated, recalculate it.
			// Possibility of multi-threading is considered.
			bool needsToUpdateCachedCameraTransform = !_hasCachedCameraTransform;
			if (needsToUpdateCachedCameraTransform)
			{
				lock (_cacheLock)
				{
					needsToUpdateCachedCameraTransform = !_hasCachedCameraTransform;
					if (needsToUpdateCachedCameraTransform)
					{
						if (Node != null)
						{
							// Calculate the world-local space to normalized viewport transform
							// calculate the world-world to world-local transform
							Vector2D normalizeLens = 2.0f / LensSize;
							Matrix normalizeViewport = Matrix.Scaling(normalizeLens);
							Matrix world = Node.InverseWorldTransform;

							_cachedCameraTransform = normalizeViewport * world;
						}
						else
							_cachedCameraTransform = Matrix.Identity;
						_hasCachedCameraTransform = true;
					}
				}
			}
		}
		private void UpdateCachedInverseCameraTransform()
		{
			// If the inverse camera transform is invalidated, recalculate it.
			// Possibility of multi-threading is considered.
			bool needsToUpdateCachedInverseCameraTransform = !_hasCachedInverseCameraTransform;
			if (needsToUpdateCachedInverseCameraTransform)
			{
				lock (_cacheLock)
				{
					needsToUpdateCachedInverseCameraTransform = !_hasCachedInverseCameraTransform;
					if (needsToUpdateCachedInverseCameraTransform)
					{
						UpdateCachedCameraTransform();
						_cachedInverseCameraTransform = _cachedCameraTransform.Invert();
						_hasCachedInverseCameraTransform = true;
					}
				}
			}
		}

		#endregion

		#region Other events and functions

		/// <summary>
		/// Called when the parent node of this component is attached to a scene node.
		/// </summary>
		protected override void OnComponentAttached(Node node)
		{
			Node.WorldTransformChanged += OnWorldTransformChanged;
			OnWorldTransformChanged(null, null);
		}
		/// <summary>
		/// Called when the parent node of this component is detached from a scene node.
		/// </summary>
		protected override void OnComponentDetaching(Node node)
		{
			Node.WorldTransformChanged -= OnWorldTransformChanged;
			OnWorldTransformChanged(null, null);
		}

		/// <summary>
		/// Called when the world transform of this component's parent node changes.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event arguments.</param>
		void OnWorldTransformChanged(object sender, EventArgs e)
		{
			_hasCachedCameraTransform = false;
			_hasCachedInverseCameraTransform = false;
			if (CameraTransformChanged != null)
				CameraTransformChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Cloning

		protected override Component GetClone(IDictionary<object, object> clones)
		{
			return new Camera()
			{
				LensSize = LensSize,
				RenderMask = RenderMask
			};
		}

		#endregion
	}
}
