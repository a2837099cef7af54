using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Audio;
using Halfling.Developer.Editing;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Plays sounds from its node's location.
    /// </summary>
    public class AudioSource : Component, IEffect
    {
        // Nested Classes

        /// <summary>
        /// An IUpdateableSceneObject that keeps a sound instance in sync with its AudioSource.
        /// </summary>
        private class SoundInstanceWrapper : IUpdateableSceneObject
        {
            // Private Fields

            private readonly AudioSource _source;

            // Properties

            public SoundInstance Instance { get; }

            // Constructors

            public SoundInstanceWrapper(AudioSource source, SoundInstance instance)
            {
                _source = source;
                Instance = instance;
            }
            public void UpdateVolume()
            {
                if (!_source.IsActive)
                    Instance.Volume = 0f;
                else if (_source.Positional)
                    Instance.Volume = _source.Volume * _source.GetCurListenerVolume();
                else
                    Instance.Volume = _source.Volume;
            }
            public void UpdateSpeed()
            {
                Instance.Speed = _source.Speed;
            }
            public void UpdateLoop()
            {
                Instance.Loop = _source.Loop;
            }
            public void Update(SceneRoot root)
            {
                if (Instance.IsStopped)
                {
                    _source._instances.Remove(this);
                    root.Updateables.Remove(WRAPPER_UPDATE_BUCKET, this);
                }
                else
                    UpdateVolume();
            }
        }

        // Constants

        private const int WRAPPER_UPDATE_BUCKET = int.MaxValue;

        // Private Fields

        private readonly List<SoundInstanceWrapper> _instances = new List<SoundInstanceWrapper>();

        private float? _cachedListenerVolume;
        private float p_volume = 1f;
        private float p_speed = 1f;
        private bool p_loop = false;
        private bool p_positional = true;

        // Properties

        /// <summary>
        /// The sound this source plays.
        /// </summary>
        public Sound Sound { get; set; }

        /// <summary>
        /// Iff true, the source should consider its environment when computing its volume.
        /// It will also update its volume based on the environment every update.
        /// </summary>
        public bool Positional
        {
            get { return p_positional; }
            set
            {
                if (value != p_positional)
                {
                    p_positional = value;
                    if (IsActive)
                    {
                        foreach (var i in _instances)
                        {
                            i.UpdateVolume();
                            if (value)
                                RootNode.Updateables.Add(WRAPPER_UPDATE_BUCKET, i);
                            else
                                RootNode.Updateables.Remove(WRAPPER_UPDATE_BUCKET, i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base volume of the source.
        /// When changed while active, updates the volume of all playing instances.
        /// </summary>
        public float Volume
        {
            get { return p_volume; }
            set
            {
                if (value != p_volume)
                {
                    p_volume = value;
                    if (IsActive)
                    {
                        foreach (var i in _instances)
                            i.UpdateVolume();
                    }
                }
            }
        }

        /// <summary>
        /// The base speed of the source.
        /// When changed, updates the speed of all playing instances.
        /// </summary>
        public float Speed
        {
            get { return p_speed; }
            set
            {
                if (value != p_speed)
                {
                    p_speed = value;
                    foreach (var i in _instances)
                        i.UpdateSpeed();
                }
            }
        }

        /// <summary>
        /// Whether instances of this sound loop.
        /// When changed, updates the looping of all playing instances.
        /// </summary>
        public bool Loop
        {
            get { return p_loop; }
            set
            {
                if (value != p_loop)
                {
                    p_loop = value;
                    foreach (var i in _instances)
                        i.UpdateLoop();
                }
            }
        }

        /// <summary>
        /// The number of sound instances this source has playing.
        /// Those that have been stopped with Stop or by reaching
        /// the end are not accounted for.
        /// </summary>
        public int InstanceCount
        {
            get { return _instances.Count; }
        }

        /// <summary>
        /// Gets all of the instances of this source.
        /// </summary>
        public IEnumerable<SoundInstance> Instances
        {
            get { return _instances.Select(w => w.Instance); }
        }

        // Constructors

        /// <summary>
        /// Initializes a new instance of AudioSource,
        /// using Sound, Volume, Speed, and Loop from effect.
        /// </summary>
        public AudioSource(IEffect effect)
            : this()
        {
            SetTo(effect);
        }

        /// <summary>
        /// Initializes a new instance of AudioSource.
        /// </summary>
        public AudioSource() { }

        // Public Methods

        /// <summary>
        /// Sets the state of this soruce to match that of effect.
        /// </summary>
        public void SetTo(IEffect effect)
        {
            if (effect == null)
            {
                Sound = null;
                Volume = 1f;
                Speed = 1f;
                Loop = false;
            }
            else
            {
                Sound = effect.Sound;
                Volume = effect.Volume;
                Speed = effect.Speed;
                Loop = effect.Loop;
            }
        }

        /// <summary>
        /// Begins playing a new instance of this source's Sound at this source's location.
        /// </summary>
        /// <returns>The new instance.</returns>
        [Invokable]
        public SoundInstance Play()
        {
            var newInstance = App.Squawker.Play(Sound, !IsActive ? 0f : Positional ? Volume * GetCurListenerVolume() : Volume, Speed, Loop);
            var newWrapper = new SoundInstanceWrapper(this, newInstance);
            _instances.Add(newWrapper);
            if (IsActive)
                RootNode.Updateables.Add(WRAPPER_UPDATE_BUCKET, newWrapper);
            return newInstance;
        }

        // Protected Methods

        protected override void OnComponentActivated()
        {
            _cachedListenerVolume = null;
            foreach (var w in _instances)
            {
                w.UpdateVolume();
                if (Positional)
                    RootNode.Updateables.Add(WRAPPER_UPDATE_BUCKET, w);
            }
        }
        protected override void OnComponentDeactivated()
        {
            foreach (var w in _instances)
            {
                w.UpdateVolume();
                if (Positional)
                    RootNode.Updateables.Remove(WRAPPER_UPDATE_BUCKET, w);
            }
        }
        protected override Component GetClone(IDictionary<object, object> clones)
        {
            return new AudioSource(this)
            {
                Positional = Positional
            };
        }

        // Private Methods

        private float GetCurListenerVolume()
        {
            if (!_cachedListenerVolume.HasValue)
            {
                _cachedListenerVolume = ComputeListenerVolume();
                AddOneTimePreSceneUpdateCallback(ClearCachedListenerVolumeCallback);
            }
            return _cachedListenerVolume.Value;
        }
        private void ClearCachedListenerVolumeCallback(SceneRoot root)
        {
            _cachedListenerVolume = null;
        }
        protected virtual float ComputeListenerVolume()
        {
            float result = 0f;
            foreach (AudioListener l in RootNode.AudioListeners)
            {
                var v = Node.GetLocation(l.Node);
                float dist = v.Magnitude;
                float vol = Mathx.InverseLerp(l.ZeroVolumeDistance, l.FullVolumeDistance, dist);
                vol *= l.VolumeFactor;
                result = Math.Max(result, vol);
            }
            return result;
        }
    }
}
