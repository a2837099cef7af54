using System;
using System.Collections.Generic;
using Halfling.Audio;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System.Linq;

namespace Halfling.Factories
{
    /// <summary>
    /// Sound factory.
    /// </summary>
    public class SoundFactory : ISoundFactory, IGenericSerializer, IGenericDeserializer
    {
        private readonly Squawker _squawker;

        private readonly List<WeakReference<Sound>> _sounds = new List<WeakReference<Sound>>();

        /// <summary>
        /// Initializes a new sound factory that uses the given squawker
        /// to create sounds.
        /// </summary>
        /// <param name="squawker">Audio renderer</param>
        /// <exception cref="ArgumentNullException">if the squawker is null.</exception>
        public SoundFactory(Squawker squawker)
        {
            if (squawker == null)
                throw new ArgumentNullException(nameof(squawker));

            _squawker = squawker;
        }

        /// <summary>
        /// Creates a new sound using the supplied information.
        /// If the sound for the given filename is already
        /// open, then the existing sound is returned. While
        /// the sound is in use, it is cached and reused so
        /// that it the sound resource is only used once.
        /// </summary>
        /// <param name="filename">Path of the file to load. May be 
        /// absolute or relative.</param>
        /// <returns>Gets the sound.</returns>
        public Sound Create(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            // Search for an existing sound.
            var existing = Find(filename);
            if (existing != null)
                return existing;

            // Load a new sound.
            var created = _squawker.CreateSound(filename);
            Store(created);
            return created;
        }

        /// <summary>
        /// Stores the given sound in this factory.
        /// </summary>
        /// <param name="sound">Sound to store.</param>
        public void Store(Sound sound)
        {
            if (sound == null)
                return;

            var weakRef = new WeakReference<Sound>(sound, false);
            _sounds.Add(weakRef);
        }

        /// <summary>
        /// Removes the given sound from being stored
        /// in this factory.
        /// </summary>
        /// <param name="sound">Sound to remove.</param>
        public void Remove(Sound sound)
        {
            if (sound == null)
                return;

            foreach (var weakRef in _sounds.ToList())
            {
                Sound s;
                if (!weakRef.TryGetTarget(out s) || ReferenceEquals(s, sound))
                {
                    _sounds.Remove(weakRef);
                }
            }
        }

        /// <summary>
        /// Sees if a sound has already been created
        /// for the given filename.
        /// </summary>
        /// <param name="filename">Filename to search for.</param>
        /// <returns>Gets the found sound, if any.</returns>
        public Sound Find(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Sound found = null;
            var cleanup = new List<WeakReference<Sound>>();
            var filePath = new AbsolutePath(filename);
            foreach (var weakRef in _sounds)
            {
                Sound s;
                if (weakRef.TryGetTarget(out s))
                {
                    if (found == null)
                    {
                        var sound = s;
                        if (sound.FilePath == filePath)
                        {
                            found = sound;
                        }
                    }
                }
                else
                {
                    cleanup.Add(weakRef);
                }
            }
            foreach (var dead in cleanup)
            {
                _sounds.Remove(dead);
            }
            return found;
        }
        
        bool IGenericSerializer.CanWrite(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return type == typeof(Sound) || type.IsSubclassOf(typeof(Sound));
        }

        void IGenericSerializer.Write(GenericSerialWriter writer, object obj, Type type,
            ProgressTracker progressTracker)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            var snd = (Sound) obj;
            var filePath = snd != null ? (string)snd.FilePath : "";
            if (filePath == null)
            {
                throw new SerializeException("Cannot serialize the path of a sound that " +
                                             "was not originally created from a file.");
            }
            writer.Write((Path)filePath);
        }

        bool IGenericDeserializer.CanRead(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return type == typeof(Sound);
        }

        object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            string file = reader.Read<string>();

            if (file != "")
            {
                return Create((string)new AbsolutePath(file));
            }
            return Create("");
        }
    }
}
