/*
 * Abstract XAudio2 playback instance; subclasses must supply state and speed updates, while buffer
 * updating defaults to doing nothing.
 */
namespace Halfling.Audio.XA2
{
    internal abstract class XA2BaseSoundInstance : BaseSoundInstance
    {
        internal abstract void UpdateState();
        internal abstract void UpdateVoiceSpeed(bool updatePlaying);
        internal virtual void UpdateBuffers() { }
    }
}
