/*
 * A stationary, zero-velocity camera focus point whose cancel event discards handlers; it exists
 * only until the camera reaches it.
 */
using System;
using Halfling.Geometry;

namespace ZennoVik.Game.Cameras
{
	internal class FixedPointViewTarget : IViewTarget
	{
		private readonly CameraNode _camera;

		event Action<IViewTarget> IViewTarget.FocusCanceled
		{
			add { }
			remove { }
		}

		public Vector2D WorldCenter
		{
			get;
		}

		bool IViewTarget.Exists
		{
			// Squared distance against 0.1: ends within about 0.32 units of the point plus focus
			// offset.
			get { return _camera.WorldLocation.DistanceSquaredTo(WorldCenter + _camera.ViewController.FocusTargetOffset) > 0.1f; }
		}

		public Vector2D LinearVelocity
		{
			get { return Vector2D.Zero; }
		}

		public FixedPointViewTarget(CameraNode camera, Vector2D worldCenter)
		{
			// Validate parameters.
			if (camera == null) throw new ArgumentNullException("camera");

			_camera = camera;
			WorldCenter = worldCenter;
		}
	}
}
