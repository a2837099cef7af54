/*
 * Holds camera settings as nine public fields, each marked [Serial] for the class's explicit
 * reflective serialization: eight floats and one sound effect, with no methods and no checks on
 * the values.
 */
using Halfling.Audio;
using Halfling.Serialization;

namespace ZennoVik.Game.Cameras
{
    [ReflectiveSerializable(Explicit = true)]
    class CameraRules
    {
        [Serial]
        public float PixelOrthographicFactor;

        [Serial]
        public float DefaultScale;

        [Serial]
        public float MinScale;

        [Serial]
        public float MaxScale;

        [Serial]
        public float MousePanBorderThickness;

        [Serial]
        public float MouseWheelZoomSpeed;

        [Serial]
        public float BorderClampPanSpeed;

        [Serial]
        public float FollowFactor;

        [Serial]
        public ISoundEffect ZoomClickSound;
    }
}
