/*
 * Wraps an XAudio2 engine and a stereo 44.1 kHz mastering voice, keeps a list of every sound
 * instance it starts, and pools the objects instances need: source voices keyed by wave format,
 * data streams keyed by byte size, audio buffer descriptors, and both kinds of instance. Play
 * hands a sound to its own Play method and registers the returned instance. From then on a timer
 * thread calls UpdateBuffers on it every 100 ms, while HandleEvents, called from outside, updates
 * its state and drops it once stopped. The same timer thread returns released source voices to
 * their pools after their queued buffers drain. Dispose halts the timer before anything else is
 * torn down.
 */
using Halfling.Logging;
using Halfling.Pooling;
using Halfling.Timing;
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.XAudio2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Threading;

namespace Halfling.Audio.XA2
{
    internal class XA2AudioManager : AudioManager
    {
        public override AudioGroup DefaultAudioGroup { get; }
        internal XAudio2 Device { get; }
        internal MasteringVoice MasteringVoice { get; }

        private Timer _timer;
        private bool _disposed;

        /// <summary>
        /// Number of milliseconds elapsed before each update.
        /// </summary>
        private readonly int UPDATE_INTERVAL_MS = 100;

        // Pooling variables and restrictions
        // Each of the following ConcurrentDictionaries are K/V pairs to be in pools of numerous properties, like in unused buffers.

        private readonly ConcurrentDictionary<WaveFormat, ConcurrentQueue<SourceVoice>> _unusedSourceVoices =
            new ConcurrentDictionary<WaveFormat, ConcurrentQueue<SourceVoice>>();
        /// <summary>
        /// Voices released while they still had buffers queued; Updater moves each one into its
        /// format pool once BuffersQueued reaches zero.
        /// </summary>
        private readonly ConcurrentQueue<KeyValuePair<WaveFormat, SourceVoice>> _pendingUnusedSourceVoices =
            new ConcurrentQueue<KeyValuePair<WaveFormat, SourceVoice>>();
        /// <summary>
        /// Keyed by stream length in bytes; ReleaseDataStream finds the pool through stream.Length,
        /// so a stream must keep the size it was allocated with.
        /// </summary>
        private readonly ConcurrentDictionary<int, ConcurrentQueue<SharpDX.DataStream>> _unusedDataStreams =
            new ConcurrentDictionary<int, ConcurrentQueue<SharpDX.DataStream>>();
        private readonly ConcurrentQueue<XA2SimpleSoundInstance> _unusedSimpleSoundInstances = new ConcurrentQueue<XA2SimpleSoundInstance>();
        private readonly ConcurrentQueue<XA2StreamingSoundInstance> _unusedStreamingSoundInstances = new ConcurrentQueue<XA2StreamingSoundInstance>();
        /// <summary>
        /// Static, so these descriptors are shared by every manager in the process.
        /// </summary>
        private static readonly ConcurrentQueue<AudioBuffer> s_unusedBuffers = new ConcurrentQueue<AudioBuffer>();

        /// <summary>
        /// Starts at 1 and AllocOperationSet increments before returning, so the first id handed
        /// out is 2.
        /// </summary>
        private int _nextOperationSet = 1;
        /// <summary>
        /// Also serves as its own lock, because the timer thread, HandleEvents, Play,
        /// GetAllSoundInstances and Dispose all touch it.
        /// </summary>
        private readonly List<XA2BaseSoundInstance> _instancesThreaded = new List<XA2BaseSoundInstance>();
        /// <summary>
        /// Only the keys matter and every value is null. WeakReference does not override equality,
        /// so an entry is found only through the exact WeakReference instance that was added.
        /// </summary>
        private readonly ConcurrentDictionary<WeakReference<IDisposable>, object> _ownedDisposables =
            new ConcurrentDictionary<WeakReference<IDisposable>, object>();

        public override SoundFactory Sounds { get; } = new XA2SoundFactory();

        public XA2AudioManager()
        {
            // Listing devices is informational: any failure is logged and construction carries on.
            Console.WriteLine("Audio devices present on system:");
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SoundDevice");
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementBaseObject device in collection)
                {
                    Console.WriteLine("\t" + device["Name"]);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Error while enumerating sound devices: " + e);
            }

            Device = new XAudio2(XAudio2Flags.None, ProcessorSpecifier.Processor1);
            try
            {
                MasteringVoice = new MasteringVoice(Device, 2, 44100);
                Logger.Log("Created XAudio2 device.");
            }
            catch
            {
                // Logs the native pointer in hex, then rethrows so the constructor fails.
                Logger.Log("XAudio2 Device NativePointer: " + Device.NativePointer.ToString("X"));
                throw;
            }

            // Runs after Device and MasteringVoice are set, since the group is given this manager.
            DefaultAudioGroup = CreateAudioGroup("Default", null);

            // A due time of 0 fires Updater straight away; the timer is created last so the device
            // and every pool already exist by then.
            _timer = new Timer(Updater, null, 0, UPDATE_INTERVAL_MS);
        }

        ~XA2AudioManager()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // On this path teardown is ordered: timer, instances, owned disposables,
                    // sounds, pooled native objects, then the mastering voice and engine.
                    GC.SuppressFinalize(this);

                    // Halt the update timer and wait until its last callback has finished.
                    var wh = new ManualResetEvent(false);
                    // Timer.Dispose(WaitHandle) signals wh only after any running callback has
                    // finished, so once WaitOne returns Updater can no longer touch the pools or
                    // the instance list.
                    _timer.Dispose(wh);
                    wh.WaitOne();
                    _timer = null;

                    // Confirm that all instances of sounds are stopped.
                    lock (_instancesThreaded)
                    {
                        foreach (var inst in _instancesThreaded)
                        {
                            // Instances are stopped before the pools are emptied, so they give
                            // their voices back first.
                            inst.Stop();
                        }
                        _instancesThreaded.Clear();
                    }

                    // Kill all the owned disposables.
                    foreach (var owned in _ownedDisposables)
                    {
                        var wr = owned.Key;
                        // Targets that were already collected are skipped.
                        if (wr.TryGetTarget(out IDisposable disp))
                        {
                            disp.Dispose();
                        }
                    }

                    // Kill all the sound assets.
                    foreach (var sound in Sounds)
                    {
                        sound.Dispose();
                    }

                    // Kill all unused native XAudio2 objects.
                    while (s_unusedBuffers.Count > 0)
                    {
                        // Descriptors hold only managed fields, so dropping them is enough.
                        s_unusedBuffers.TryDequeue(out AudioBuffer buffer);
                        // No native pointer is here to be destroyed.
                    }

                    foreach (var poolAtFormat in _unusedSourceVoices.Values)
                    {
                        while (poolAtFormat.Count > 0)
                        {
                            if (poolAtFormat.TryDequeue(out SourceVoice voice))
                            {
                                // DestroyVoice frees the native voice; Dispose then releases the
                                // managed wrapper.
                                voice.DestroyVoice();
                                voice.Dispose();
                            }
                        }
                    }
                    _unusedSourceVoices.Clear();

                    foreach (var poolAtSize in _unusedDataStreams.Values)
                    {
                        while (poolAtSize.Count > 0)
                        {
                            if (poolAtSize.TryDequeue(out SharpDX.DataStream stream))
                            {
                                stream.Dispose();
                            }
                        }
                    }

                    // The mastering voice goes only after every pooled source voice is destroyed,
                    // and the engine is stopped and disposed last.
                    MasteringVoice?.DestroyVoice();
                    MasteringVoice?.Dispose();

                    Device?.StopEngine();
                    Device?.Dispose();
                }

                // On the finalizer path (disposing false) only this log and the flag run; no
                // native object is touched.
                Logger.Log("Disposed XA2AudioManager device.");

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called from outside the timer thread. UpdateState may stop an instance, and a stopped
        /// one is dropped from the list.
        /// </summary>
        public override void HandleEvents()
        {
            lock (_instancesThreaded)
            {
                for (int i = 0; i < _instancesThreaded.Count; i++)
                {
                    var inst = _instancesThreaded[i];
                    inst.UpdateState();
                    if (inst.IsStopped)
                    {
                        // The i-- keeps the loop on the element that shifted into the removed
                        // slot: removing index 2 of 5 moves the old index 3 to 2, which is checked
                        // next.
                        _instancesThreaded.RemoveAt(i--);
                    }
                }
            }
        }

        public override AudioGroup CreateAudioGroup(string name, AudioGroup parentGroup)
        {
            return new XA2AudioGroup(this, name, parentGroup);
        }

        public override SoundInstance Play(Sound sound, AudioGroup audioGroup, float volume = 1, float speed = 1, bool loop = false, FilterParams? filter = default)
        {
            // Both ranges are checked before the null test, so a negative volume throws even when
            // sound is null.
            if (volume < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(volume), "Volume must not be less than zero.");
            }
            if (speed < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(speed), "Speed must not be less than zero.");
            }

            if (sound == null)
            {
                // A null sound plays nothing and registers nothing.
                return null;
            }

            // Any Sound not derived from XA2BaseSound makes this cast throw InvalidCastException.
            var s = (XA2BaseSound)sound;
            // A null group falls back to DefaultAudioGroup.
            var inst = s.Play(this, volume, speed, loop, (XA2AudioGroup)(audioGroup ?? DefaultAudioGroup), filter);
            lock (_instancesThreaded)
            {
                // Registering is what lets Updater feed the instance's buffers and HandleEvents
                // update its state.
                _instancesThreaded.Add(inst);
            }
            return inst;
        }

        public override void GetAllSoundInstances(IList<SoundInstance> instances)
        {
            if (instances == null)
            {
                throw new ArgumentNullException(nameof(instances));
            }

            lock (_instancesThreaded)
            {
                // Appends to the caller's list without clearing it first.
                foreach (var inst in _instancesThreaded)
                {
                    instances.Add(inst);
                }
            }
        }

        public override string GetDebugText()
        {
            var sb = new StringBuilder("");
            sb.Append(string.Format("{0}\n", GetType().Name));
            sb.Append(string.Format("  Sound Instances: {0}\n", _instancesThreaded.Count));
            return sb.ToString();
        }

        internal void AddOwnedDisposable(WeakReference<IDisposable> wr)
        {
            // Adding the same WeakReference twice throws, and so does removing one that was never
            // added.
            if (!_ownedDisposables.TryAdd(wr, null))
            {
                throw new Exception("Internal error.");
            }
        }

        internal void RemoveOwnedDisposable(WeakReference<IDisposable> wr)
        {
            if (!_ownedDisposables.TryRemove(wr, out _))
            {
                throw new Exception("Internal error.");
            }
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread every UPDATE_INTERVAL_MS.
        /// </summary>
        private void Updater(object state)
        {
            using (var pending = TempList<KeyValuePair<WaveFormat, SourceVoice>>.Alloc())
            {
                // Voices that are still busy go to a temp list and are re-queued only after the
                // drain, so the while loop can end instead of dequeuing the same voice forever.
                while (_pendingUnusedSourceVoices.TryDequeue(out KeyValuePair<WaveFormat, SourceVoice> kv))
                {
                    var format = kv.Key;
                    var sourceVoice = kv.Value;
                    if (sourceVoice.State.BuffersQueued == 0)
                    {
                        // The pool for this format exists, because the voice came from
                        // AllocSourceVoice, which creates it with GetOrAdd.
                        var poolAtFormat = _unusedSourceVoices[format];
                        poolAtFormat.Enqueue(sourceVoice);
                    }
                    else
                    {
                        pending.Add(kv);
                    }
                }

                for (int i = 0; i < pending.Count; i++)
                {
                    _pendingUnusedSourceVoices.Enqueue(pending[i]);
                }
            }

            lock (_instancesThreaded)
            {
                foreach (var inst in _instancesThreaded)
                {
                    // Lets each live instance top up its queued buffers.
                    inst.UpdateBuffers();
                }
            }
        }

        /// <summary>
        /// A pooled descriptor has every field overwritten, so nothing carries over from its last
        /// use. loop maps to LoopInfinite, else 0; playPos is the first sample to play.
        /// </summary>
        internal static AudioBuffer AllocAudioBuffer(DataPointer data, bool loop, int playPos,
            BufferFlags flags = BufferFlags.None, IntPtr context = default)
        {
            if (!s_unusedBuffers.TryDequeue(out AudioBuffer buffer))
            {
                buffer = new AudioBuffer();
            }

            buffer.AudioDataPointer = data.Pointer;
            buffer.AudioBytes = data.Size;
            buffer.LoopCount = loop ? AudioBuffer.LoopInfinite : 0;
            buffer.PlayBegin = playPos;
            buffer.Flags = flags;
            buffer.Context = context;

            return buffer;
        }

        internal static void ReleaseAudioBuffer(AudioBuffer buf)
        {
            // Callers return a descriptor right after SubmitSourceBuffer, so the next
            // AllocAudioBuffer may reuse and overwrite it.
            s_unusedBuffers.Enqueue(buf);
        }

        internal SourceVoice AllocSourceVoice(WaveFormat format)
        {
            var poolAtFormat = _unusedSourceVoices.GetOrAdd(format, wf =>
            {
                // No pool exists, create a new pool.
                return new ConcurrentQueue<SourceVoice>();
            });

            if (poolAtFormat.TryDequeue(out SourceVoice sourceVoice))
            {
                return sourceVoice;
            }
            else
            {
                // No voice available, create a new one.
                return new SourceVoice(Device, format, VoiceFlags.UseFilter, 1024f);
            }
        }

        internal void ReleaseSourceVoice(SourceVoice sourceVoice, WaveFormat format)
        {
            // A voice with nothing queued goes straight back to its pool; a busy one waits in the
            // pending queue.
            if (sourceVoice.State.BuffersQueued == 0)
            {
                var poolAtFormat = _unusedSourceVoices[format];
                poolAtFormat.Enqueue(sourceVoice);
            }
            else
            {
                // Add to queue, will be checked later in Updater().
                _pendingUnusedSourceVoices.Enqueue(new KeyValuePair<WaveFormat, SourceVoice>(format, sourceVoice));
            }
        }

        internal SharpDX.DataStream AllocDataStream(int bytes)
        {
            var poolAtSize = _unusedDataStreams.GetOrAdd(bytes, b =>
            {
                // No pool exists, create a new pool.
                return new ConcurrentQueue<SharpDX.DataStream>();
            });

            if (poolAtSize.TryDequeue(out SharpDX.DataStream stream))
            {
                return stream;
            }
            else
            {
                // No stream available, create a new one.
                return new SharpDX.DataStream(bytes, false, true);
            }
        }

        internal void ReleaseDataStream(SharpDX.DataStream stream)
        {
            // Rewinds so the next user starts writing at offset 0.
            stream.Position = 0;
            var poolAtSize = _unusedDataStreams[(int)stream.Length];
            poolAtSize.Enqueue(stream);
        }

        internal XA2SimpleSoundInstance AllocSimpleSoundInstance()
        {
            if (_unusedSimpleSoundInstances.TryDequeue(out XA2SimpleSoundInstance instance))
            {
                return instance;
            }
            return new XA2SimpleSoundInstance(this);
        }

        internal void ReleaseSimpleSoundInstance(XA2SimpleSoundInstance instance)
        {
            _unusedSimpleSoundInstances.Enqueue(instance);
        }

        internal XA2StreamingSoundInstance AllocStreamingSoundInstance()
        {
            if (_unusedStreamingSoundInstances.TryDequeue(out XA2StreamingSoundInstance instance))
            {
                return instance;
            }
            return new XA2StreamingSoundInstance(this);
        }

        internal void ReleaseStreamingSoundInstance(XA2StreamingSoundInstance instance)
        {
            _unusedStreamingSoundInstances.Enqueue(instance);
        }

        internal int AllocOperationSet()
        {
            // Atomic, so threads calling at once always receive distinct ids.
            return Interlocked.Increment(ref _nextOperationSet);
        }
    }
}
