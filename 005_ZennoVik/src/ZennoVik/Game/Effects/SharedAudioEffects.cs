/*
 * Limits how many copies of a sound can play at once, using per-rule settings from
 * AudioEffectRules. ConcurrentSoundEffectManager.Play plays a sound directly when MaxConcurrent is
 * zero. For one-shot sounds it counts active copies per rule and returns null once the limit is
 * reached. For looping sounds it keeps a list of SharedSoundEffect per rule, each wrapping one
 * real SoundInstance; once the list is full, new requests get a VirtualSoundInstance attached to
 * the quietest shared effect. The real instance then plays at the sum of its virtual volumes,
 * capped by MaxConcurrentVolume, and virtual instances are pooled and recycled when they stop.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling;
using Halfling.Audio;
using Halfling.Logging;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Timing;

namespace ZennoVik.Game.Effects
{
    /// <summary>
    /// One real playing sound shared by one or more virtual handles, whose volumes are summed to
    /// drive it.
    /// </summary>
    class SharedSoundEffect
    {
        private readonly SoundInstance _actualInstance;
        private readonly float _maxConcurrentVolume;

        /// <summary>
        /// Every live handle on this effect; the real instance is stopped when the last one leaves.
        /// </summary>
        private readonly List<VirtualSoundInstance> _virtualInstances = new List<VirtualSoundInstance>();

        /// <summary>
        /// Handlers attach straight to the real instance, so they fire only when the whole shared
        /// sound ends, not when a single virtual handle stops.
        /// </summary>
        public event EventHandler<EventArgs> Stopped
        {
            add { _actualInstance.Stopped += value; }
            remove { _actualInstance.Stopped -= value; }
        }

        /// <summary>
        /// Uncapped sum of the virtual volumes; the manager compares these to pick the least loud
        /// effect for a new handle.
        /// </summary>
        public float TotalVolume { get; private set; }

        public SharedSoundEffect(Sound sound, AudioGroup audioGroup, float volume, float speed, bool loop, float maxConcurrentVolume, out SoundInstance virtualInstance)
        {
            _maxConcurrentVolume = maxConcurrentVolume;
            // The starting volume is capped here, which is why the constructor does not call
            // UpdateVolume; e.g. volume 0.8 with a cap of 0.5 plays at 0.5.
            _actualInstance = App.Audio.Play(sound, audioGroup, Math.Min(volume, _maxConcurrentVolume), speed, loop);

            // The first handle is handed back through the out parameter and counts toward
            // TotalVolume like any later one.
            virtualInstance = VirtualSoundInstance.Alloc();
            ((VirtualSoundInstance)virtualInstance).Init(this, volume);
            _virtualInstances.Add((VirtualSoundInstance)virtualInstance);
        }

        public SoundInstance AddVirtualInstance(float volume)
        {
            var virtualInstance = VirtualSoundInstance.Alloc();
            virtualInstance.Init(this, volume);
            _virtualInstances.Add(virtualInstance);
            // E.g. an existing handle at 0.3 plus a new one at 0.4 gives TotalVolume 0.7, and with
            // a cap of 0.5 the real instance plays at 0.5.
            UpdateVolume();
            return virtualInstance;
        }

        private void UpdateVolume()
        {
            var totalVolume = 0.0f;
            for (int i = 0; i < _virtualInstances.Count; ++i)
                totalVolume += _virtualInstances[i].Volume;
            // Stored before capping, so effects at the cap still differ in TotalVolume.
            TotalVolume = totalVolume;
            totalVolume = Math.Min(totalVolume, _maxConcurrentVolume);
            try
            {
                _actualInstance.Volume = totalVolume;
            }
            catch
            {
                // Logs the value that was attempted, then rethrows the same exception to the
                // caller.
                Logger.Log("Failed setting volume to: " + totalVolume);
                throw;
            }
        }

        /// <summary>
        /// Handle for one share of a SharedSoundEffect; only Volume and Stop affect playback, while
        /// pause, loop, speed and position setters throw and several members are not supported.
        /// </summary>
        class VirtualSoundInstance : SoundInstance
        {
            private SharedSoundEffect _sse;
            private float _volume;

            /// <summary>
            /// Registers the allocator before the first Alloc, since the constructor is private.
            /// </summary>
            static VirtualSoundInstance()
            {
                ObjectPool<VirtualSoundInstance>.Allocator = () => new VirtualSoundInstance();
            }

            public static VirtualSoundInstance Alloc()
            {
                return ObjectPool<VirtualSoundInstance>.Alloc();
            }

            private VirtualSoundInstance()
            { }

            /// <summary>
            /// Instances come from a pool, so Init must fully reset state from any earlier use.
            /// </summary>
            public void Init(SharedSoundEffect sse, float volume)
            {
                if (float.IsNaN(volume))
                    throw new ArgumentOutOfRangeException(nameof(volume), "Is NaN.");
                // Drops Stopped handlers left by a previous owner of this pooled object.
                Stopped = null;
                _sse = sse;
                _volume = volume;
                _sse._actualInstance.Stopped += OnActualInstanceStopped;
            }

            public override event EventHandler<EventArgs> Stopped;

            public override Sound Sound => _sse._actualInstance.Sound;
            public override AudioGroup AudioGroup => _sse._actualInstance.AudioGroup;
            /// <summary>
            /// _sse is cleared when the handle stops, so this turns true after Stop or after the
            /// real sound ends.
            /// </summary>
            public override bool IsStopped => _sse == null;
            public override bool Paused
            {
                get { return false; }
                set { throw new InvalidOperationException("Cannot pause a shared sound effect."); }
            }

            public override bool Loop
            {
                get { return _sse._actualInstance.Loop; }
                set { throw new InvalidOperationException("Cannot modify the looping of a shared sound effect."); }
            }

            public override float Volume
            {
                get { return _volume; }
                set
                {
                    // NaN fails both comparisons, so it passes this range check and is caught by
                    // the next one.
                    if (value < 0 || value > 1)
                        throw new ArgumentOutOfRangeException(nameof(value));
                    if (float.IsNaN(value))
                        throw new ArgumentOutOfRangeException(nameof(value), "Is NaN.");

                    // Recomputes the shared volume only on a real change.
                    if (value != _volume)
                    {
                        _volume = value;
                        _sse.UpdateVolume();
                    }
                }
            }
            public override float Speed
            {
                get { return _sse._actualInstance.Speed; }
                set { throw new InvalidOperationException("Cannot change the speed of a shared sound effect."); }
            }
            public override Time Position
            {
                get { return _sse._actualInstance.Position; }
                set { throw new InvalidOperationException("Cannot change the position of a shared sound effect."); }
            }

            /// <summary>
            /// Detaching leaves the shared effect; the last handle to leave stops the real
            /// instance, otherwise the remaining volumes are re-summed.
            /// </summary>
            public override void Stop()
            {
                // A second Stop on the same handle returns early here.
                if (_sse == null)
                    return;
                // Unsubscribed first, so stopping the real instance below does not run
                // OnActualInstanceStopped for this handle as well.
                _sse._actualInstance.Stopped -= OnActualInstanceStopped;
                _sse._virtualInstances.Remove(this);

                if (_sse._virtualInstances.Count == 0)
                {
                    _sse._actualInstance.Stop();
                }
                else
                {
                    _sse.UpdateVolume();
                }

                // Cleared before Stopped is raised, so handlers already see IsStopped as true.
                _sse = null;
                Stopped?.Invoke(this, EventArgs.Empty);

                // Returned to the pool; a caller that keeps the reference after Stop may be
                // touching a handle reused elsewhere.
                ObjectPool<VirtualSoundInstance>.Recycle(this);
            }

            public override void Retain()
            {
                throw new NotSupportedException();
            }

            public override void Release()
            {
                throw new NotSupportedException();
            }

            public override Task UntilStopped()
            {
                throw new NotSupportedException();
            }

            public override void AddPositionCallback(Time pos, EventHandler<EventArgs> callback, bool fireOnce = false)
            {
                throw new NotSupportedException();
            }

            public override Task UntilPosition(Time pos)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Runs for each attached handle when the real instance stops, either on its own or
            /// from the last Stop; no volume update is needed because the sound is over.
            /// </summary>
            private void OnActualInstanceStopped(object sender, EventArgs e)
            {
                _sse._actualInstance.Stopped -= OnActualInstanceStopped;
                _sse._virtualInstances.Remove(this);
                _sse = null;
                Stopped?.Invoke(this, EventArgs.Empty);

                ObjectPool<VirtualSoundInstance>.Recycle(this);
            }
        }
    }

    /// <summary>
    /// Applies concurrency limits per AudioEffectRules key for sounds played into one audio group.
    /// </summary>
    class ConcurrentSoundEffectManager
    {
        private readonly AudioGroup _audioGroup;
        /// <summary>
        /// Number of currently counted one-shot copies per rule.
        /// </summary>
        private readonly Dictionary<AudioEffectRules, int> _oneShotEffects = new Dictionary<AudioEffectRules, int>();
        /// <summary>
        /// Shared looping effects per rule; a key is removed once its list is empty.
        /// </summary>
        private readonly Dictionary<AudioEffectRules, List<SharedSoundEffect>> _loopingEffects = new Dictionary<AudioEffectRules, List<SharedSoundEffect>>();

        public ConcurrentSoundEffectManager(AudioGroup audioGroup)
        {
            if (audioGroup == null)
                throw new ArgumentNullException(nameof(audioGroup));
            _audioGroup = audioGroup;
        }

        public SoundInstance Play(AudioEffectRules effect, float volume, bool loop)
        {
            // MaxConcurrent of zero means no limit, so nothing is tracked.
            if (effect.MaxConcurrent == 0)
                return App.Audio.Play(effect.Sound, _audioGroup, volume, effect.GetRandomSpeed(), loop);
            if (loop)
            {
                List<SharedSoundEffect> list;
                // This lock guards only the dictionary; the list itself is locked separately
                // below.
                lock (_loopingEffects)
                {
                    if (!_loopingEffects.TryGetValue(effect, out list))
                        _loopingEffects.Add(effect, list = new List<SharedSoundEffect>());
                }
                lock (list)
                {
                    if (list.Count < effect.MaxConcurrent)
                    {
                        var soundEffect = new SharedSoundEffect(effect.Sound, _audioGroup, volume, effect.GetRandomSpeed(), true,
                             effect.MaxConcurrentVolume, out var instance);
                        // When the real looping instance stops, the shared effect leaves the list,
                        // freeing a slot for a new real instance.
                        soundEffect.Stopped += (a, b) => RemoveLoopingSharedSoundEffect(effect, soundEffect);
                        list.Add(soundEffect);
                        return instance;
                    }
                    else
                    {
                        // Picks the lowest TotalVolume, keeping the first on ties; e.g. totals
                        // 0.9, 0.4, 0.4 select the second effect.
                        var min = float.MaxValue;
                        SharedSoundEffect minSSE = null;
                        for (int i = 0; i < list.Count; ++i)
                        {
                            var sse = list[i];
                            var total = sse.TotalVolume;
                            if (total < min)
                            {
                                min = total;
                                minSSE = sse;
                            }
                        }
                        return minSSE.AddVirtualInstance(volume);
                    }
                }
            }
            else
            {
                int count;
                lock (_oneShotEffects)
                {
                    // A missing key leaves count at 0.
                    _oneShotEffects.TryGetValue(effect, out count);
                }
                if (count < effect.MaxConcurrent)
                {
                    lock (_oneShotEffects)
                    {
                        _oneShotEffects[effect] = count + 1;
                    }
                    
                    var instance = App.Audio.Play(effect.Sound, _audioGroup, volume, effect.GetRandomSpeed(), false);
                    // Shared by both handlers below, so each instance lowers the counter at most
                    // once.
                    var decremented = false;
                    // Frees the slot once playback reaches ConcurrencyDuration, letting a new copy
                    // start while this one's tail still plays.
                    if (effect.ConcurrencyDuration != null)
                    {
                        instance.AddPositionCallback(effect.ConcurrencyDuration.Value, (a, b) =>
                        {
                            if (!decremented)
                            {
                                lock (_oneShotEffects)
                                {
                                    _oneShotEffects[effect]--;
                                }
                                decremented = true;
                            }
                        });
                    }

                    instance.Stopped += (a, b) =>
                    {
                        if (!decremented)
                        {
                            lock (_oneShotEffects)
                            {
                                _oneShotEffects[effect]--;
                            }
                            decremented = true;
                        }
                    };

                    return instance;
                }
            }
            // Reached only for a one-shot sound whose limit is already met; callers get null and
            // no sound plays.
            return null;
        }

        /// <summary>
        /// Takes the dictionary lock and then the list lock; Play never holds both at once.
        /// </summary>
        private void RemoveLoopingSharedSoundEffect(AudioEffectRules key, SharedSoundEffect sse)
        {
            lock (_loopingEffects)
            {
                var soundEffects = _loopingEffects[key];
                lock (soundEffects)
                {
                    soundEffects.Remove(sse);
                    if (soundEffects.Count == 0)
                    {
                        _loopingEffects.Remove(key);
                    }
                }
            }
        }
    }
}
