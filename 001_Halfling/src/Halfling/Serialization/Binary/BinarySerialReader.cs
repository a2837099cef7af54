using System;
using System.IO;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.Binary {
    /// <summary> Provides methods to read objects from a stream generically. </summary>
    public class BinarySerialReader : GenericSerialReader {
        private readonly BinaryReader _reader;
        private readonly BinarySerializer _serializer;

        /// <summary> Constructs a generic reader extension that utilizes a <see cref="BinaryReader"/> and <see cref="BinarySerializer"/>. </summary>
        public BinarySerialReader(BinaryReader reader, BinarySerializer serializer) {
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }
            if (serializer == null) {
                throw new ArgumentNullException("serializer");
            }
            _reader = reader;
            _serializer = serializer;
        }

        /// <summary> Determines if the reader has a serializable value at the given path. Always <b>true</b> for sequential binary deserialization. </summary>
        public override bool HasValueAt(string path) => true;


        /// <summary> Reads an object of the given type from the derived format. </summary>
        public override object Read(Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null) =>
            _serializer.Read(_reader, type, flags, progressTracker);
        /// <summary> Reads an object of the given type from the given path of the derived format. </summary>
        public override object ReadFromPath(string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null) => Read(type, flags, progressTracker);
        /// <summary> Reads the content of an existing object from the derived format. </summary>
        public override void ReadContent(object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null) =>
            _serializer.ReadContent(_reader, target, progressTracker);
        /// <summary> Reads the content of an existing object from the given path of the derived format. </summary>
        public override void ReadContentFromPath(string path, object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null) =>
            ReadContent(target, type, flags, progressTracker);
        /// <summary> Reads an existing object from the derived format, reading from its serializable members as well as its base types. </summary>
        public override void ReflectiveRead(object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null) =>
            _serializer.ReflectiveRead(_reader, target, progressTracker);
        /// <summary> Reads an existing object from the given path of the derived format, reading from its serializable members as well as its base types. </summary>
        public override void ReflectiveReadFromPath(string path, object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null) =>
            ReflectiveRead(target, type, forceNoOption, progressTracker);

        /// <summary> The binary stream read from. </summary>
        public override object SourceKey => _reader;


        /// <summary> Returns the same reader, because reading <b>at a path</b> is the same as calling Read. </summary>
        public override GenericSerialReader GetReaderAtPath(string relativePath) => this;
        /// <summary> Returns a deeply-copied reader with only the given custom deserializers appended. </summary>
        public override GenericSerialReader GetReaderWithCustomDeserializers(params IGenericDeserializer[] customDeserializers) {
            if (customDeserializers == null) {
                throw new ArgumentNullException("customDeserializers");
            }
            if (customDeserializers.Length == 0) {
                return this;
            }//if
            var newSerializer = _serializer.GetSerializerWithCustomDeserializers(customDeserializers);
            return new BinarySerialReader(_reader, newSerializer);
        }
        /// <summary> Binary streams read content with the object's own deserializers only. </summary>
        public override GenericSerialReader GetReaderWithCustomContentDeserializers(params IGenericContentDeserializer[] customContentDeserializers) =>
            throw new NotSupportedException("Binary streams do not take custom content deserializers.");
    }
}
