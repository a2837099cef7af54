using System.Collections.Generic;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Listens to the scene for AudioSources.
    /// </summary>
    public class AudioListener : Component
    {
        // Properties

        /// <summary>
        /// When the listener is within this distance of a source, the volume is
        /// at full.
        /// </summary>
        public float FullVolumeDistance { get; set; }

        /// <summary>
        /// When the listener is this distance or more from a source, the volume is at zero.
        /// </summary>
        public float ZeroVolumeDistance { get; set; }

        /// <summary>
        /// The volume factor of the listener.
        /// </summary>
        public float VolumeFactor { get; set; }

        // Constructors

        /// <summary>
        /// Initializes a new instance of AudioListener.
        /// </summary>
        public AudioListener()
        {
            FullVolumeDistance = 0f;
            ZeroVolumeDistance = 1f;
            VolumeFactor = 1f;
        }

        // Protected Methods

        protected override void OnComponentActivated()
        {
            RootNode.AudioListeners.Add(this);
        }
        protected override void OnComponentDeactivated()
        {
            RootNode.AudioListeners.Remove(this);
        }
        protected override Component GetClone(IDictionary<object, object> clones)
        {
            return new AudioListener
            {
                FullVolumeDistance = FullVolumeDistance,
                ZeroVolumeDistance = ZeroVolumeDistance,
                VolumeFactor = VolumeFactor
            };
        }
    }
}
