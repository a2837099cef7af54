/*
 * Streams a sound into an XAudio2 source voice in quarter-second chunks and keeps at least about
 * one second of audio queued ahead of the play cursor. InitAndPlay takes a pooled voice from the
 * manager, routes it to the group's submix voice and starts it. UpdateBuffers is then called again
 * and again: it reads samples into pooled data streams and submits them. The voice's BufferEnd
 * callback gives each stream back once it has played. Position comes from the voice's running
 * SamplesPlayed count minus an offset, so seeking and stopping change that offset and never reset
 * the counter. UpdateState fires position callbacks and stops a finished non-looping sound.
 */
using System;
using System.Collections.Concurrent;
using Halfling.Timing;
using SharpDX;
using SharpDX.XAudio2;

namespace Halfling.Audio.XA2
{
    internal class XA2StreamingSoundInstance : XA2BaseSoundInstance
    {
        private readonly XA2AudioManager _aud;
        
        private XA2StreamingSound _sound;
        private XA2AudioGroup _audioGroup;
        private SourceVoice _sourceVoice;
        /// <summary>
        /// Target queue depth in seconds, before scaling by playback rate; each submitted chunk
        /// holds DATA_STREAM_SIZE_SECONDS of audio, for example 11025 samples at 44100 Hz.
        /// </summary>
        private const float MIN_BUFFERED_SECONDS = 1;
        private const float DATA_STREAM_SIZE_SECONDS = 0.25f;
        
        /// <summary>
        /// Keyed by the ID passed as each buffer's context, so OnVoiceBufferEnded can find the
        /// stream without taking the lock, which is why a concurrent dictionary is used.
        /// </summary>
        private readonly ConcurrentDictionary<int, DataStream> _submittedData = new ConcurrentDictionary<int, DataStream>();
        //> Total number of samples submitted to the source voice (used to calculate how soon we should submit next buffer).
        private long _totalSubmittedSamples;
        //> This is subtracted from SamplesPlayed to get sound samples. Allows us to stop, reset playback position and have
        //  SamplesPlayed start back at zero.
        private long _subtractSamplesPlayed;
        private bool _paused;
        private bool _loop;
        /// <summary>
        /// Increments once per submitted buffer; it travels through XAudio2 as an IntPtr context
        /// and is cast back to int in the callback.
        /// </summary>
        private int _nextSubmittedDataID = Int32.MinValue;
        /// <summary>
        /// Start of the range passed to InvokePositionCallbacks on the next UpdateState.
        /// </summary>
        private Time _prevPosition = Time.MinValue;
        
        private float _volume;
        private float _speed;
        private FilterParams? _filter;
        
        public override Sound Sound => _sound;
        
        public override AudioGroup AudioGroup => _audioGroup;
        
        public override bool IsStopped => _sourceVoice == null;

        public override bool Paused
        {
            get => _paused;
            set
            {
                lock (_lockObj)
                {
                    // While stopped the value is only stored; InitAndPlay overwrites it with
                    // false.
                    if (value != _paused)
                    {
                        _paused = value;
                        if (_sourceVoice != null)
                            UpdateVoicePlaying();
                    }
                }
            }
        }

        public override bool Loop
        {
            get => _loop;
            set
            {
                lock (_lockObj)
                    _loop = value;
            }
        }

        public override float Volume
        {
            get => _volume;
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(nameof(value), "Volume must not be less than zero.");

                lock (_lockObj)
                {
                    if (!(value).Equals(_volume))
                    {
                        // Values above XAudio2's maximum are kept here but clamped when applied in
                        // UpdateVoiceVolume.
                        _volume = value;
                        if (_sourceVoice != null)
                            UpdateVoiceVolume();
                    }
                }
            }
        }
        
        public override float Speed
        {
            get => _speed;
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(nameof(value), "Speed must not be less than zero.");

                lock (_lockObj)
                {
                    if (!(value).Equals(_speed))
                    {
                        _speed = value;
                        // Passing true lets a change to or from zero speed also stop or restart
                        // the voice.
                        if (_sourceVoice != null)
                            UpdateVoiceSpeed(true);
                    }
                }
            }
        }
        
        public override Time Position
        {
            get
            {
                // Samples to seconds, for example sample 22050 at 44100 Hz gives 0.5.
                lock (_lockObj)
                    return (float)GetSamplePosition() / _sound.Format.SampleRate;
            }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(nameof(value), "Position must not be less than zero.");

                lock (_lockObj)
                {
                    if (_sourceVoice != null)
                    {
                        // Clamps, for example with 88200 total samples any seek past the end
                        // becomes sample 88199.
                        var samplePosition = Mathx.Min((int)(value * _sound.Format.SampleRate), _sound.TotalSamples-1);
                        //^ -1 so that we still fire our "sound ended" event (by submitting a 0-sized buffer).
                        
                        _sourceVoice.Stop();
                        // Rebases the offset so that SamplesPlayed minus it equals the target, for
                        // example 100000 played and target 22050 give 77950. Setting the submitted
                        // total to SamplesPlayed makes the flushed queue count as empty, so the
                        // next UpdateBuffers reads from the new position.
                        var samplesPlayed = _sourceVoice.State.SamplesPlayed;
                        _subtractSamplesPlayed = samplesPlayed - samplePosition;
                        _totalSubmittedSamples = samplesPlayed;
                        _sourceVoice.FlushSourceBuffers();
                        // The flush leaves no buffers, so sound resumes only after UpdateBuffers
                        // submits more.
                        UpdateVoicePlaying();

                        // Starting the callback range at the new position means callbacks between
                        // the old and new position are not fired.
                        _prevPosition = value;
                    }
                }
            }
        }
        
        public override FilterParams? Filter
        {
            get => _filter;
            set
            {
                if (value != _filter)
                {
                    _filter = value;
                    if (_sourceVoice != null)
                    {
                        // The filter is converted using the voice's input sample rate.
                        var xa2Filter = value.ToXAudio2(_sourceVoice.VoiceDetails.InputSampleRate);
                        _sourceVoice.SetFilterParameters(xa2Filter, 0);
                    }
                }
            }
        }

        public XA2StreamingSoundInstance(XA2AudioManager aud)
        {
            _aud = aud;
        }
        
        public void InitAndPlay(XA2StreamingSound sound, float volume, float speed, bool loop, XA2AudioGroup audioGroup, FilterParams? filter)
        {
            _sound = sound;
            _paused = false;
            _loop = loop;
            _volume = volume;
            _speed = speed;
            _audioGroup = audioGroup;
            _filter = filter;

            _sourceVoice = _aud.AllocSourceVoice(sound.Format);
            _sourceVoice.SetFilterParameters(filter.ToXAudio2(sound.Format.SampleRate), 0);
            // Both counters start at whatever count the voice reports, so the position reads zero
            // and nothing counts as queued.
            _totalSubmittedSamples = _subtractSamplesPlayed = _sourceVoice.State.SamplesPlayed;
            _sourceVoice.BufferEnd += OnVoiceBufferEnded;
            // Output goes only to the group's submix voice.
            _sourceVoice.SetOutputVoices(new VoiceSendDescriptor(audioGroup.SubmixVoice));
            
            UpdateVoiceVolume();
            UpdateVoiceSpeed(false);
            UpdateVoicePlaying();
            
            audioGroup.AddInstance(this);
        }

        protected override void StopImpl()
        {
            _sourceVoice.Stop();
            // Chosen so the stopped branch of GetSamplePosition, TotalSamples minus this value,
            // returns the position at the stop: with 88200 total samples and position 30000 the
            // offset is 58200.
            _subtractSamplesPlayed = _sound.TotalSamples - GetSamplePosition();
            // Detaching before the flush means buffer-end notifications it triggers no longer
            // reach the handler; the loop below releases every stream still held instead.
            _sourceVoice.BufferEnd -= OnVoiceBufferEnded;
            _sourceVoice.FlushSourceBuffers();

            _sourceVoice.SetOutputVoices();
            // The voice goes back to the manager's pool for this format.
            _aud.ReleaseSourceVoice(_sourceVoice, _sound.Format);
            _sourceVoice = null;

            foreach (var dataStream in _submittedData.Values)
                _aud.ReleaseDataStream(dataStream);
            _submittedData.Clear();
            
            _audioGroup.RemoveInstance(this);
        }

        protected override void ReleaseToManagerImpl()
        {
            // Drops references before the instance is returned to the manager's pool.
            _sound = null;
            _audioGroup = null;
            _aud.ReleaseStreamingSoundInstance(this);
        }

        //> Call when lockObj is locked.
        private int GetSamplePosition()
        {
            if (_sourceVoice != null)
            {
                var totalSamplesPlayed = _sourceVoice.State.SamplesPlayed;
                // The modulo wraps looping playback: 100000 samples past the offset with 88200
                // total gives 11800.
                var samplePosition = (int)((totalSamplesPlayed - _subtractSamplesPlayed) % _sound.TotalSamples);
                // A zero remainder after some playback on a non-looping sound means it reached the
                // end exactly, so TotalSamples is returned, which UpdateState compares against to
                // detect the end.
                if (samplePosition == 0 && !Loop && totalSamplesPlayed != _subtractSamplesPlayed)
                    return _sound.TotalSamples; //Ended, samples position is reset to 0 from past stopping and restarting.
                else return samplePosition;
            }
            else return (int)(_sound.TotalSamples - _subtractSamplesPlayed); //Stopped, return total.
        }
        
        //> Call when _sourceVoice != null && audio thread is locked.
        private void UpdateVoicePlaying()
        {
            // Effective speed is the instance speed times the group's total speed; zero or less
            // stops the voice.
            var speed = Speed * _audioGroup.TotalSpeed;
            if (!Paused && speed > 0)
                _sourceVoice.Start();
            else _sourceVoice.Stop();
        }

        //> Call when _sourceVoice != null && audio thread is locked.
        private void UpdateVoiceVolume()
        {
            _sourceVoice.SetVolume(Mathx.Min(Volume, XAudio2.MaximumVolumeLevel), 0);
        }

        //^ INTERNAL. Call when source voice != null && audio thread is locked.
        internal override void UpdateVoiceSpeed(bool updatePlaying)
        {
            var speed = Speed * _audioGroup.TotalSpeed;
            // Ratios below XAudio2's minimum leave the current ratio in place; ratios above its
            // maximum are clamped.
            if (speed >= XAudio2.MinimumFrequencyRatio)
                _sourceVoice.SetFrequencyRatio(Mathx.Min(speed, XAudio2.MaximumFrequencyRatio));
            if (updatePlaying)
                UpdateVoicePlaying();
        }

        internal override void UpdateBuffers()
        {
            lock (_lockObj)
            {
                //If we don't have enough buffers submitted, submit more.
                if (_sourceVoice != null && 
                    _sourceVoice.State.BuffersQueued < XAudio2.MaximumBufferCount)
                {
                    // This mirrors GetSamplePosition, reading SamplesPlayed once so the position
                    // and queued count below use the same value.
                    var samplesPlayed = _sourceVoice.State.SamplesPlayed;
                    var samplePosition = (int)((samplesPlayed - _subtractSamplesPlayed) % _sound.TotalSamples);
                    if (samplePosition == 0 && !Loop && samplesPlayed != _subtractSamplesPlayed)
                        samplePosition = _sound.TotalSamples; //Ended, don't wrap back to the start.

                    //Submit more data.
                    var speed = Mathx.Max(MIN_BUFFERED_SECONDS, _sourceVoice.FrequencyRatio);
                    var samplesPerMinBufferedSeconds = (int)(MIN_BUFFERED_SECONDS * speed * _sound.Format.SampleRate);

                    // Without looping, the target is capped at the samples left, so nothing past
                    // the end is requested.
                    if (!Loop)
                        samplesPerMinBufferedSeconds = Mathx.Min(samplesPerMinBufferedSeconds, _sound.TotalSamples - samplePosition);

                    //Calculate samples already queued up to _sourceVoice.
                    var samplesQueued = (int)(_totalSubmittedSamples - samplesPlayed);
                    // Only the shortfall between the target and what is already queued gets
                    // streamed.
                    var samplesToStream = samplesPerMinBufferedSeconds - samplesQueued;

                    while (samplesToStream > 0) //Enough to still refill buffer queue.
                    {
                        var numSamples = (int)(DATA_STREAM_SIZE_SECONDS * _sound.Format.SampleRate);
                        // Each stream holds a full chunk in bytes, sample count times BlockAlign.
                        var dataStream = _aud.AllocDataStream(numSamples * _sound.Format.BlockAlign);
                        // Reading continues after the queued audio and wraps to the start for
                        // looping sounds.
                        var readStart = (samplePosition + samplesQueued) % _sound.TotalSamples;
                        // Near the end fewer samples than requested may come back, and only the
                        // bytes actually read are submitted.
                        var numRead = _sound.ReadSamples(dataStream, readStart, numSamples);
                        var numReadInBytes = numRead * _sound.Format.BlockAlign;

                        //Generate a new data ID and store the stream in our dictionary.
                        var submittedDataID = _nextSubmittedDataID++;
                        // The ID rides along as the buffer context; the buffer descriptor is
                        // released right after submitting, while the data stream stays in the
                        // dictionary until its buffer ends.
                        var xa2Buffer = XA2AudioManager.AllocAudioBuffer(
                            new DataPointer(dataStream.DataPointer, numReadInBytes), 
                            false, 0, BufferFlags.None, (IntPtr)submittedDataID);
                        _sourceVoice.SubmitSourceBuffer(xa2Buffer, null);
                        XA2AudioManager.ReleaseAudioBuffer(xa2Buffer);
                        
                        // A duplicate ID would lose track of a stream, so it throws.
                        if (!_submittedData.TryAdd(submittedDataID, dataStream))
                            throw new Exception("Internal error.");

                        //Submitted more:
                        samplesQueued += numRead;
                        samplesToStream -= numRead;
                        
                        // Keeps the running total in step with SamplesPlayed for the next
                        // queued-sample calculation.
                        _totalSubmittedSamples += numRead;
                    }
                }
            }
        }

        private void OnVoiceBufferEnded(IntPtr context)
        {
            // IDs not found, for example streams already released by StopImpl, are ignored.
            var submittedDataID = (int)context;
            if (_submittedData.TryRemove(submittedDataID, out var dataStream))
                _aud.ReleaseDataStream(dataStream);
        }

        //Call on main thread.
        internal override void UpdateState()
        {
            lock (_lockObj)
            {
                if (_sourceVoice != null)
                {
                    // Ends only when nothing is queued, something was submitted, it is not looping
                    // and the position is at the end; the final callbacks run up to Time.MaxValue
                    // before stopping.
                    if (_sourceVoice.State.BuffersQueued == 0 && _totalSubmittedSamples > 0 && !Loop && GetSamplePosition() == _sound.TotalSamples)
                    {
                        InvokePositionCallbacks(_prevPosition, Time.MaxValue);
                        Stop();
                    }
                    else
                    {
                        // The Position getter takes the same lock again, which C# allows on the
                        // thread that already holds it.
                        var position = Position;
                        InvokePositionCallbacks(_prevPosition, position);
                        _prevPosition = position;
                    }
                }
            }
        }
    }
}
