/*
 * Plays a sound by reading from its source stream on demand instead of loading it all. The stream
 * stays open for the sound's lifetime and, when owned, is disposed only on explicit Dispose.
 * ReadSamples copies a range of sample frames into a caller's DataStream, locking the stream so
 * the seek and the reads are not interleaved with another reader or with disposal. Play allocates
 * a streaming instance from the manager and initialises it with this sound.
 */
using Halfling.Timing;
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.XAudio2;

namespace Halfling.Audio.XA2
{
    internal class XA2StreamingSound : XA2BaseSound
    {
        public override Time Duration => _stream.Duration;
        internal WaveFormat Format { get; }
        internal int TotalSamples => (int)(_stream.Length / Format.BlockAlign);

        private readonly SoundStream _stream;
        private readonly bool _ownsStream;
        /// <summary>
        /// Scratch buffer shared by every ReadSamples call; it is only used while holding the
        /// stream lock.
        /// </summary>
        private readonly byte[] _temp = new byte[1024];

        public XA2StreamingSound(SoundStream stream, Sound.CreationParameters createParams, bool ownsStream)
            : base(createParams)
        {
            _stream = stream;
            _ownsStream = ownsStream;
            Format = new WaveFormat(stream.Frequency, stream.BytesPerSample * 8, stream.ChannelCount);
        }

        ~XA2StreamingSound()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                System.GC.SuppressFinalize(this);
                if (_ownsStream)
                {
                    // Taking the same lock as ReadSamples keeps disposal from happening in the
                    // middle of a read.
                    lock (_stream)
                    {
                        _stream.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        internal override XA2BaseSoundInstance Play(XA2AudioManager aud, float volume, float speed,
            bool loop, XA2AudioGroup audioGroup, FilterParams? filter)
        {
            var inst = aud.AllocStreamingSoundInstance();
            inst.InitAndPlay(this, volume, speed, loop, audioGroup, filter);
            return inst;
        }

        /// <summary>
        /// Returns the number of frames copied after clamping to the end of the sound.
        /// </summary>
        internal int ReadSamples(DataStream toStream, int sampleStart, int sampleCount)
        {
            // Clamps to the frames left: with 1000 total, start 900 and a request of 256, only 100
            // are copied.
            sampleCount = Mathx.Min(sampleCount, TotalSamples - sampleStart);
            int blockAlign = Format.BlockAlign;
            lock (_stream)
            {
                _stream.Position = sampleStart * blockAlign;
                int bytesToCopy = sampleCount * blockAlign;
                // Copies in buffer-sized chunks, since each Read may return fewer bytes than
                // asked.
                while (bytesToCopy > 0)
                {
                    var read = _stream.Read(_temp, 0, Mathx.Min(_temp.Length, bytesToCopy));
                    toStream.Write(_temp, 0, read);
                    bytesToCopy -= read;
                }
            }
            return sampleCount;
        }
    }
}
