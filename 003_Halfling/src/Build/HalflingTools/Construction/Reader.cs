/*
 * Defines a reader abstraction over serialized terms and a binary implementation that forwards to
 * a BinarySerializer. The abstract base declares path-free and path-based reads, and builds the
 * typed Read<T> and ReadOptional helpers on top of them, so a subclass supplies only the core
 * members. BinarySerialReader has no notion of paths: it ignores every path argument and returns
 * itself as the child reader, so each read takes the next bytes of the one shared BinaryReader.
 * Callers must therefore read values in the same order, and with the same types, as they were
 * written.
 */
using System;
using System.IO;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.Generic
{
    /// <summary>
    /// A unified interface for reading serialized terms.
    /// </summary>
    public abstract class GenericSerialReader
    {
        /// <returns>whether any value exists at a path.</returns>
        public abstract bool HasValueAt(string path);

        /// <summary>Reads a serialized value.</summary>
        /// <remarks>The term must be a direct term.</remarks>
        /// <param name="type">The type to deserialize.</param>
        /// <returns>The deserialized value.</returns>
        public abstract object Read(Type type, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false,
            bool forceNoOption = false, ProgressTracker progressTracker = null);

        /// <summary>Reads a serialized value.</summary>
        /// <param name="path">The path to the value.</param>
        /// <param name="type">The type to deserialize.</param>
        /// <returns>The deserialized value.</returns>
        public abstract object Read(string path, Type type, bool skipCustomDeserializer = false,
            bool skipSelfDeserializer = false, bool forceNoOption = false, ProgressTracker progressTracker = null);

        /// <summary>Reflectively reads a serialized object into an object.</summary>
        public abstract T ReflectiveRead<T>(T target, bool forceNoOption = false, ProgressTracker progressTracker = null);

        /// <summary>Reflectively reads a serialized object into an object.</summary>
        public abstract T ReflectiveRead<T>(string path, T target, bool forceNoOption = false,
            ProgressTracker progressTracker = null);

        /// <summary>
        /// Gets a reader for a child term of this reader.
        /// </summary>
        /// <param name="relativePath">Should be relative to a valid expression in the possible formats.</param>
        public abstract GenericSerialReader GetReaderAtPath(string relativePath);

        /// <summary>
        /// Derived readers decide how the given deserializers are combined with their own; the
        /// binary reader returns itself unchanged when the array is empty.
        /// </summary>
        public abstract GenericSerialReader GetReaderWithCustomDeserializers(
            params IGenericDeserializer[] customDeserializers);

        /// <summary>
        /// The untyped result is cast to T, so if the serializer returns something T cannot hold,
        /// the cast throws here rather than inside the serializer.
        /// </summary>
        public T Read<T>(bool skipCustomDeserializer = false, bool skipSelfDeserializer = false,
            bool forceNoOption = false, ProgressTracker progressTracker = null) =>
                (T)Read(typeof (T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);

        public object ReadOptional(string path, Type type, object defaultValue, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false,
            bool forceNoOption = false, ProgressTracker progressTracker = null)
        {
            // The default is returned only when HasValueAt reports nothing at the path, and it is
            // not checked against type. For the binary reader HasValueAt is always true, so there
            // the default is never returned and a value is always taken from the stream.
            if (HasValueAt(path))
                return Read(path, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
            return defaultValue;
        }

        public T Read<T>(string path, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false,
            bool forceNoOption = false, ProgressTracker progressTracker = null) =>
                (T)Read(path, typeof (T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);

        /// <summary>
        /// Same rule as the untyped overload: defaultValue is used only when HasValueAt is false,
        /// which never happens for the binary reader.
        /// </summary>
        public T ReadOptional<T>(string path, T defaultValue, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false,
            bool forceNoOption = false, ProgressTracker progressTracker = null)
        {
            if (HasValueAt(path))
                return Read<T>(path, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
            return defaultValue;
        }
    }
}

namespace Halfling.Serialization.Binary
{
    /// <summary>
    /// Reads terms one after another from a BinaryReader by handing each call to a
    /// BinarySerializer; both are required and fixed for the reader's lifetime.
    /// </summary>
    public class BinarySerialReader : GenericSerialReader
    {
        private readonly BinaryReader _reader;
        private readonly BinarySerializer _serializer;

        public BinarySerialReader(BinaryReader reader, BinarySerializer serializer)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (serializer == null) throw new ArgumentNullException("serializer");

            _reader = reader;
            _serializer = serializer;
        }

        /// <summary>
        /// A binary stream carries no names to look up, so presence cannot be checked; answering
        /// true makes every ReadOptional call consume a value.
        /// </summary>
        public override bool HasValueAt(string path) => true;

        /// <summary>
        /// forceNoOption is accepted to match the shared signature but is not passed on to the
        /// serializer.
        /// </summary>
        public override object Read(Type type, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false,
            bool forceNoOption = false, ProgressTracker progressTracker = null) =>
                _serializer.Read(_reader, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker);

        /// <summary>
        /// The path is dropped, so the value returned is simply the next one in the stream.
        /// </summary>
        public override object Read(string path, Type type, bool skipCustomDeserializer = false,
            bool skipSelfDeserializer = false, bool forceNoOption = false, ProgressTracker progressTracker = null) =>
                Read(type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);

        /// <summary>
        /// Only target and the tracker reach the serializer; forceNoOption is not used.
        /// </summary>
        public override T ReflectiveRead<T>(T target, bool forceNoOption = false, ProgressTracker progressTracker = null) =>
            _serializer.ReflectiveRead(_reader, target, progressTracker);

        public override T ReflectiveRead<T>(string path, T target, bool forceNoOption = false, ProgressTracker progressTracker = null) =>
            ReflectiveRead(target, forceNoOption, progressTracker);

        /// <summary>
        /// Returns the same instance, so a "child" reader shares and advances the same stream
        /// position as this one.
        /// </summary>
        public override GenericSerialReader GetReaderAtPath(string relativePath) => this;

        public override GenericSerialReader GetReaderWithCustomDeserializers(
            params IGenericDeserializer[] customDeserializers)
        {
            if (customDeserializers == null)
                throw new ArgumentNullException("customDeserializers");

            // An empty array needs no new serializer, so the current reader is reused.
            if (customDeserializers.Length == 0)
                return this;

            // The new reader wraps the same BinaryReader, so reads through either reader move the
            // same stream position.
            var newS = _serializer.GetSerializerWithCustomDeserializers(customDeserializers);
            return new BinarySerialReader(_reader, newS);
        }
    }
}
