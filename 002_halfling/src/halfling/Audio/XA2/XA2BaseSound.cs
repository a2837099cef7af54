/*
 * Abstract base for XAudio2-backed sounds; each subclass's Play obtains an instance from the audio
 * manager, initialises it with this sound and returns it.
 */
using SharpDX.Multimedia;
using SharpDX.XAudio2;

namespace Halfling.Audio.XA2
{
    internal abstract class XA2BaseSound : Sound
    {
        internal abstract XA2BaseSoundInstance Play(XA2AudioManager aud, float volume, float speed,
            bool loop, XA2AudioGroup audioGroup, FilterParams? filter);

        protected XA2BaseSound(Sound.CreationParameters createParams) : base(createParams)
        {

        }
    }
}
