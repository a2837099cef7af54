/*
 * Plays one whole in-memory sound from a single AudioBuffer on a SourceVoice borrowed from the
 * manager. InitAndPlay takes the voice, routes it to the group's submix voice and submits the
 * buffer. StopImpl flushes the voice and hands it back, and ReleaseToManagerImpl returns the
 * instance to its pool. Position is derived from the voice's SamplesPlayed counter minus an
 * offset, _subtractSamplesPlayed, wrapped by the sound length. Loop and position changes stop the
 * voice and resubmit the buffer from the current or requested sample. UpdateState fires position
 * callbacks and stops the instance once its buffer has drained.
 */
using Halfling.Timing;
using SharpDX.XAudio2;
using System;

namespace Halfling.Audio.XA2
{
    internal class XA2SimpleSoundInstance : XA2BaseSoundInstance
    {
        public override Sound Sound => _sound;
        public override AudioGroup AudioGroup => _audioGroup;
        public override bool IsStopped => _sourceVoice == null;

        /// <summary>
        /// On a stopped instance the flag is only recorded; with a voice it starts or stops
        /// playback at once.
        /// </summary>
        public override bool Paused
        {
            get { return _paused; }
            set
            {
                lock (_lockObj)
                {
                    if (value != _paused)
                    {
                        _paused = value;
                        if (_sourceVoice != null)
                        {
                            UpdateVoicePlaying();
                        }
                    }
                }
            }
        }
        public override bool Loop
        {
            get { return _loop; }
            set
            {
                lock (_lockObj)
                {
                    if (value != _loop)
                    {
                        _loop = value;
                        if (_sourceVoice != null)
                        {
                            // The voice is stopped before reading the position, so the resubmitted
                            // buffer starts exactly where playback halted.
                            _sourceVoice.Stop();
                            int playStartPos = GetSamplePosition();
                            var buffer = XA2AudioManager.AllocAudioBuffer(_sound.Data, value, playStartPos);
                            // Flushing drops the old buffer with the previous loop setting; the
                            // new one carries the new flag.
                            _sourceVoice.FlushSourceBuffers();
                            _sourceVoice.SubmitSourceBuffer(buffer, null);
                            UpdateVoicePlaying();
                            XA2AudioManager.ReleaseAudioBuffer(buffer);
                        }
                    }
                }
            }
        }
        public override float Volume
        {
            get { return _volume; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Volume must not be less than zero.");
                }

                lock (_lockObj)
                {
                    if (!value.Equals(_volume))
                    {
                        _volume = value;
                        if (_sourceVoice != null)
                        {
                            // Applied through UpdateVoiceVolume, which caps it at 16777216.
                            UpdateVoiceVolume();
                        }
                    }
                }
            }
        }
        public override float Speed
        {
            get { return _speed; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Speed must not be less than zero.");
                }

                lock (_lockObj)
                {
                    if (!value.Equals(_speed))
                    {
                        _speed = value;
                        if (_sourceVoice != null)
                        {
                            // Passing true also re-evaluates start/stop, since a combined speed of
                            // 0 must halt the voice.
                            UpdateVoiceSpeed(true);
                        }
                    }
                }
            }
        }
        public override Time Position
        {
            get
            {
                lock (_lockObj)
                {
                    // Sample position over sample rate: at 44100 Hz, sample 11800 reads as about
                    // 0.268 s.
                    return (float)GetSamplePosition() / _sound.Format.SampleRate;
                }
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Position must not be less than zero.");
                }

                lock (_lockObj)
                {
                    if (_sourceVoice != null)
                    {
                        // Seconds to samples, clamped to the last sample: 2 s at 44100 Hz is
                        // 88200, which becomes 59999 for a 60000-sample sound.
                        int playStartPos = Mathx.Min((int)((float)value * _sound.Format.SampleRate), _sound.TotalSamples - 1);
                        var buffer = XA2AudioManager.AllocAudioBuffer(_sound.Data, Loop, playStartPos);
                        _sourceVoice.Stop();
                        // With this offset the next GetSamplePosition returns playStartPos plus
                        // whatever plays afterward.
                        _subtractSamplesPlayed = _sourceVoice.State.SamplesPlayed - playStartPos;
                        _sourceVoice.FlushSourceBuffers();
                        _sourceVoice.SubmitSourceBuffer(buffer, null);
                        UpdateVoicePlaying();
                        XA2AudioManager.ReleaseAudioBuffer(buffer);

                        // The next UpdateState fires callbacks from the seek target onward, not
                        // across the jumped range.
                        _prevPosition = value;
                    }
                }
            }
        }
        public override FilterParams? Filter
        {
            get { return _filter; }
            set
            {
                if (value != _filter)
                {
                    _filter = value;
                    if (_sourceVoice != null)
                    {
                        // Converted against the voice's input sample rate.
                        SharpDX.XAudio2.FilterParameters xaudioParams =
                            _filter.ToXAudio2(_sourceVoice.VoiceDetails.InputSampleRate);
                        _sourceVoice.SetFilterParameters(xaudioParams);
                    }
                }
            }
        }
        private XA2SimpleSound _sound;
        private SourceVoice _sourceVoice;
        private XA2AudioGroup _audioGroup;
        /// <summary>
        /// Subtracted from the voice's SamplesPlayed to get this instance's position; after a stop
        /// it instead holds TotalSamples minus the stop position.
        /// </summary>
        private long _subtractSamplesPlayed;
        private bool _paused;
        private bool _loop;
        private float _volume;
        private float _speed;
        private FilterParams? _filter;
        /// <summary>
        /// Position reported at the last UpdateState; starts at Time.MinValue so the first callback
        /// range covers everything up to the current position.
        /// </summary>
        private Time _prevPosition = Time.MinValue;

        private readonly XA2AudioManager _aud;

        public XA2SimpleSoundInstance(XA2AudioManager aud)
        {
            _aud = aud;
        }

        public void InitAndPlay(XA2SimpleSound sound, float volume, float speed, bool loop, XA2AudioGroup audioGroup, FilterParams? filter)
        {
            _sound = sound;
            _paused = false;
            _loop = loop;
            _volume = volume;
            _speed = speed;
            _audioGroup = audioGroup;
            _filter = filter;
            _sourceVoice = _aud.AllocSourceVoice(sound.Format);

            // A pooled voice keeps counting SamplesPlayed from its previous use,
            // so remember the current count to make the position start at zero.
            _subtractSamplesPlayed = _sourceVoice.State.SamplesPlayed;

            // Output goes only to the group's submix voice.
            _sourceVoice.SetOutputVoices(new VoiceSendDescriptor(audioGroup.SubmixVoice));
            _sourceVoice.SetFilterParameters(filter.ToXAudio2(sound.Format.SampleRate));
            var buffer = XA2AudioManager.AllocAudioBuffer(sound.Data, loop, 0);
            _sourceVoice.SubmitSourceBuffer(buffer, null);
            // Returned at once, because it has already been submitted.
            XA2AudioManager.ReleaseAudioBuffer(buffer);
            UpdateVoiceVolume();
            UpdateVoiceSpeed(false);
            UpdateVoicePlaying();
            // The group is told after the voice is configured and started.
            audioGroup.AddInstance(this);
        }

        protected override void StopImpl()
        {
            _sourceVoice.Stop();
            // Chosen so the voice-less branch of GetSamplePosition yields the stop position:
            // TotalSamples - (TotalSamples - pos) = pos.
            _subtractSamplesPlayed = _sound.TotalSamples - GetSamplePosition();
            _sourceVoice.FlushSourceBuffers();
            _sourceVoice.SetOutputVoices();
            // The voice may still report queued buffers; the manager then parks it until Updater
            // sees it drain.
            _aud.ReleaseSourceVoice(_sourceVoice, _sound.Format);
            _sourceVoice = null;
            _audioGroup.RemoveInstance(this);
        }

        protected override void ReleaseToManagerImpl()
        {
            // Clears references so a pooled instance holds neither the sound nor the group.
            _sound = null;
            _audioGroup = null;
            _aud.ReleaseSimpleSoundInstance(this);
        }

        private int GetSamplePosition()
        {
            if (_sourceVoice != null)
            {
                // Modulo wraps looping playback: 100000 samples since the offset with TotalSamples
                // 44100 gives 11800.
                return (int)((_sourceVoice.State.SamplesPlayed - _subtractSamplesPlayed) % _sound.TotalSamples);
            }
            else
            {
                return (int)(_sound.TotalSamples - _subtractSamplesPlayed);
            }
        }

        private void UpdateVoicePlaying()
        {
            // Instance speed times the group's total speed: speed 1 in a group at 0 keeps the
            // voice stopped.
            float totalSpeed = Speed * _audioGroup.TotalSpeed;
            if (!Paused && totalSpeed > 0)
            {
                _sourceVoice.Start();
            }
            else
            {
                _sourceVoice.Stop();
            }
        }

        private void UpdateVoiceVolume()
        {
            // Volume has no upper bound on input, so it is clamped to 16777216 here.
            _sourceVoice.SetVolume(Mathx.Min(Volume, 16777216f));
        }

        internal override void UpdateVoiceSpeed(bool updatePlaying)
        {
            float totalSpeed = Speed * _audioGroup.TotalSpeed;
            // Below 1/1024 the ratio is left as it was; above 1024 it is clamped to the limit the
            // voice was created with.
            if (totalSpeed >= 0.0009765625f)
            {
                float actualSpeed = Mathx.Min(totalSpeed, 1024f);
                _sourceVoice.SetFrequencyRatio(actualSpeed);
            }
            if (updatePlaying)
            {
                UpdateVoicePlaying();
            }
        }

        internal override void UpdateState()
        {
            lock (_lockObj)
            {
                if (_sourceVoice != null)
                {
                    // A non-looping buffer has played out when nothing is queued.
                    if (_sourceVoice.State.BuffersQueued == 0)
                    {
                        // Callbacks run up to Time.MaxValue so every one past the previous
                        // position fires before the instance stops.
                        InvokePositionCallbacks(_prevPosition, Time.MaxValue);
                        Stop();
                        return;
                    }

                    // Reads Position under the same lock; the lock is reentrant on this thread.
                    var pos = Position;
                    InvokePositionCallbacks(_prevPosition, pos);
                    _prevPosition = pos;
                }
            }
        }
    }
}
