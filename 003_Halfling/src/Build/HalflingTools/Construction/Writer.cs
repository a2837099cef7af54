/*
 * Mirrors the reader side: an abstract writer over serialized terms and a binary implementation
 * that forwards to a BinarySerializer. The base class adds overloads that take the type from the
 * object's runtime type. The binary writer ignores paths and returns itself for child paths, so
 * values land in the stream strictly in call order, which is the order a BinarySerialReader must
 * read them back in.
 */
using System;
using System.IO;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.Generic
{
    /// <summary>
    /// A unified interface for writing serialized terms.
    /// </summary>
    public abstract class GenericSerialWriter
    {
        /// <summary>Writes a serialized value.</summary>
        /// <param name="obj">The object to serialize.</param>
        public abstract void Write(object obj, Type type, bool skipCustomSerializer = false,
            bool skipSelfSerializer = false, ProgressTracker progressTracker = null);

        /// <summary>Writes a serialized value.</summary>
        /// <param name="path">The path to the value.</param>
        /// <param name="obj">The object to serialize.</param>
        public abstract void Write(string path, object obj, Type type, bool skipCustomSerializer = false,
            bool skipSelfSerializer = false, ProgressTracker progressTracker = null);

        /// <summary>Writes a reflectively serialized object.</summary>
        /// <remarks>Mainly for use in debugging.</remarks>
        public abstract void ReflectiveWrite(object obj, ProgressTracker progressTracker = null);

        /// <summary>Writes a reflectively serialized object.</summary>
        /// <remarks>Mainly for use in debugging.</remarks>
        public abstract void ReflectiveWrite(string path, object obj, ProgressTracker progressTracker = null);

        /// <summary>
        /// Gets a writer for a child term of this writer.
        /// </summary>
        /// <param name="relativePath">Should be relative to a valid expression in the possible formats.</param>
        public abstract GenericSerialWriter GetWriterAtPath(string relativePath);

        /// <summary>
        /// Derived writers decide how the given serializers are combined; the binary writer returns
        /// itself when the array is empty.
        /// </summary>
        public abstract GenericSerialWriter GetWriterWithCustomSerializers(params IGenericSerializer[] customSerializers);

        public void Write(object obj, bool skipCustomSerializer = false,
            bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
        {
            // Null is rejected because the type is taken from obj.GetType(); the overloads that
            // take an explicit Type do not make this check.
            if (obj == null)
                throw new ArgumentNullException("obj");

            // The runtime type is used, not the declared type of the caller's variable: an
            // instance of a derived class held in a base-typed variable is written as the derived
            // type.
            Write(obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker);
        }

        public void Write(string path, object obj, bool skipCustomSerializer = false,
            bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            Write(path, obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker);
        }
    }
}

namespace Halfling.Serialization.Binary
{
    /// <summary>
    /// Writes terms one after another to a BinaryWriter by handing each call to a BinarySerializer;
    /// both are required and fixed for the writer's lifetime.
    /// </summary>
    public class BinarySerialWriter : GenericSerialWriter
    {
        private readonly BinaryWriter _writer;
        private readonly BinarySerializer _serializer;

        public BinarySerialWriter(BinaryWriter writer, BinarySerializer serializer)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            if (serializer == null) throw new ArgumentNullException("serializer");

            _writer = writer;
            _serializer = serializer;
        }

        public override void Write(object obj, Type type, bool skipCustomSerializer = false,
            bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
        {
            _serializer.Write(_writer, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
        }

        public override void Write(string path, object obj, Type type, bool skipCustomSerializer = false,
            bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
        {
            // The path is dropped; the value is appended at the current stream position.
            Write(obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
        }

        public override void ReflectiveWrite(object obj, ProgressTracker progressTracker = null)
        {
            // Reflective writes go straight to the serializer with no type argument.
            _serializer.ReflectiveWrite(_writer, obj, progressTracker: progressTracker);
        }

        public override void ReflectiveWrite(string path, object obj, ProgressTracker progressTracker = null)
        {
            ReflectiveWrite(obj, progressTracker: progressTracker);
        }

        /// <summary>
        /// Returns the same instance, so a "child" writer appends to the same stream as this one.
        /// </summary>
        public override GenericSerialWriter GetWriterAtPath(string relativePath) => this;

        public override GenericSerialWriter GetWriterWithCustomSerializers(
            params IGenericSerializer[] customSerializers)
        {
            if (customSerializers == null)
                throw new ArgumentNullException("customSerializers");

            // An empty array needs no new serializer, so the current writer is reused.
            if (customSerializers.Length == 0)
                return this;

            // The new writer wraps the same BinaryWriter, so output from either writer is
            // interleaved in call order in one stream.
            var newS = _serializer.GetSerializerWithCustomSerializers(customSerializers);
            return new BinarySerialWriter(_writer, newS);
        }
    }
}
