/*
 * Holds a whole sound in memory for XAudio2 playback. The constructor copies the entire source
 * stream into a DataStream, builds the wave format from the stream's frequency, sample size and
 * channel count, and closes the source when it owns it. Play allocates a simple instance from the
 * manager and initialises it with this sound.
 */
using Halfling.Timing;
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.XAudio2;

namespace Halfling.Audio.XA2
{
    internal class XA2SimpleSound : XA2BaseSound
    {
        public override Time Duration { get; }

        internal DataPointer Data => new DataPointer(_data.DataPointer, (int)_data.Length);
        internal WaveFormat Format { get; }
        /// <summary>
        /// Counts sample frames, not bytes: for 16-bit stereo BlockAlign is 4, so 4000 bytes give
        /// 1000 frames.
        /// </summary>
        internal int TotalSamples => Data.Size / Format.BlockAlign;

        private readonly DataStream _data;

        public XA2SimpleSound(SoundStream stream, Sound.CreationParameters createParams, bool ownsStream)
            : base(createParams)
        {
            Duration = stream.Duration;

            _data = new DataStream((int)stream.Length, false, true);
            var temp = new byte[1024];
            // Read can return fewer than 1024 bytes, so only the bytes actually read are written.
            while (stream.Position < stream.Length)
            {
                var read = stream.Read(temp, 0, temp.Length);
                _data.Write(temp, 0, read);
            }

            Format = new WaveFormat(stream.Frequency, stream.BytesPerSample * 8, stream.ChannelCount);

            if (ownsStream)
            {
                stream.Close();
            }
        }

        ~XA2SimpleSound()
        {
            Dispose(false);
        }

        /// <summary>
        /// The buffer is released on both explicit disposal and finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                System.GC.SuppressFinalize(this);
            }
            _data.Dispose();
            base.Dispose(disposing);
        }

        internal override XA2BaseSoundInstance Play(XA2AudioManager aud, float volume, float speed,
            bool loop, XA2AudioGroup audioGroup, FilterParams? filter)
        {
            var inst = aud.AllocSimpleSoundInstance();
            inst.InitAndPlay(this, volume, speed, loop, audioGroup, filter);
            return inst;
        }
    }
}
