using System;
using System.IO;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.Binary {
    /// <summary> Provides methods to write objects to a stream generically. </summary>
    public class BinarySerialWriter : GenericSerialWriter {
        private readonly BinaryWriter _writer;
        private readonly BinarySerializer _serializer;

        /// <summary> Constructs a generic writer extension that utilizes a <see cref="BinaryWriter"/> and <see cref="BinarySerializer"/>. </summary>
        public BinarySerialWriter(BinaryWriter writer, BinarySerializer serializer) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            if (serializer == null) {
                throw new ArgumentNullException("serializer");
            }
            _writer = writer;
            _serializer = serializer;
        }

        /// <summary> Writes an object in the derived format as the given type. </summary>
        public override void Write(object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null) =>
            _serializer.Write(_writer, obj, type, flags, progressTracker);
        /// <summary> Writes an object in the derived format as the given type at the given path. </summary>
        public override void WriteToPath(string path, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null) => Write(obj, type, flags, progressTracker);
        /// <summary> Writes an object in the derived format, reading from its serializable members as well as its base types. </summary>
        public override void ReflectiveWrite(object obj, Type type, ProgressTracker progressTracker = null) => _serializer.ReflectiveWrite(_writer, obj, progressTracker);
        /// <summary> Writes an object in the derived format at the given path, reading from its serializable members as well as its base types. </summary>
        public override void ReflectiveWriteToPath(string path, object obj, Type type, ProgressTracker progressTracker = null) => ReflectiveWrite(obj, type, progressTracker);

        /// <summary> The binary stream written to. </summary>
        public override object DestKey => _writer;


        /// <summary> Returns the same writer, because writing <b>at a path</b> is the same as calling Write. </summary>
        public override GenericSerialWriter GetWriterAtPath(string relativePath) => this;
        /// <summary> Returns a deeply-copied writer with only the given custom serializers appended. </summary>
        public override GenericSerialWriter GetWriterWithCustomSerializers(params IGenericSerializer[] customSerializers) {
            if (customSerializers == null) {
                throw new ArgumentNullException("customSerializers");
            }
            if (customSerializers.Length == 0) {
                return this;
            }
            var newSerializer = _serializer.GetSerializerWithCustomSerializers(customSerializers);
            return new BinarySerialWriter(_writer, newSerializer);
        }
    }
}
