/*
 * Holds the tunable camera settings taken from the game rules. Only the orthographic factor and
 * the three scale limits are part of the portable hash. The pan, zoom-speed, follow and fit
 * settings are serialized but not hashed.
 */
namespace ZennoVik.Game.Cameras
{
	using Halfling.PortableHashing;
	using Halfling.Serialization;

	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	class CameraRules
	{
		[ObjectSaver]
		public IObjectSaver Saver;

		[Serial, PortableHash]
		public float PixelOrthographicFactor;
		[Serial, PortableHash]
		public float DefaultScale;
		[Serial, PortableHash]
		public float MinScale;
		[Serial, PortableHash]
		public float MaxScale;
		[Serial]
		public float KeyboardPanSpeed;
		[Serial]
		public float KeyboardZoomFactor;
		[Serial]
		public float MousePanSpeed;
		[Serial]
		public float MousePanBorderThickness;
		[Serial]
		public float MouseWheelZoomFactor;
		[Serial]
		public float MouseWheelZoomSpeed;
		[Serial]
		public float BorderClampPanSpeed;
		/// <summary>
		/// FollowFactor is the damping passed to SmoothDamp when the camera follows focused ships.
		/// </summary>
		[Serial]
		public float FollowFactor;
		[Serial]
		public float ZoomToFitFactor;
	}
}
