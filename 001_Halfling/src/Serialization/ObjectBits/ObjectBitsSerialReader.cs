using System;
using Halfling.ObjectBits;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.ObjectBits
{
    /// <summary>
    /// A generic serialization reader for reading from an <see cref="OBNode"/>.
    /// </summary>
    public partial class ObjectBitsSerialReader : GenericSerialReader
    {
        /// <summary>
        /// Gets an <see cref="object"/> usable as an <see cref="ISerialStateSource"/> keeping track of the source of the serialized data.
        /// </summary>
        public override object SerialStateSource => _node;

        /// <summary>
        /// Creates a generic serial reader over an OB node using a specific serialization provider.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="serializer"></param>
        public ObjectBitsSerialReader( OBNode node, ObjectBitsSerializer serializer )
        {
            if( node == null ) throw new ArgumentNullException( nameof( node ) );
            if( serializer == null ) throw new ArgumentNullException( nameof( serializer ) );

            _node = node;
            _serializer = serializer;
        }

        /// <summary>
        /// Returns whether or not a value exists at a certain path relative to the current node.
        /// </summary>
        /// <param name="path"></param>
        public override bool HasValueAt( string path )
        {
            return _node.ExistsAtPath( path );
        }
        
        /// <summary>
        /// Reads the current node as a certain type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="flags"></param>
        /// <param name="progressTracker"></param>
        /// <returns></returns>
        public override object Read( Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null )
        {
            return _serializer.Read( _node, type, flags, progressTracker );
        }
        
        /// <summary>
        /// Reads the current node at a certain path as a certain type.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="type"></param>
        /// <param name="flags"></param>
        /// <param name="progressTracker"></param>
        /// <returns></returns>
        public override object Read( string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null )
        {
            return _serializer.Read( _node.GetAtPath( path ), type, flags, progressTracker );
        }
        
        /// <summary>
        /// Reads the current node, reflectively populating fields of an existing instance.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="forceNoOption"></param>
        /// <param name="progressTracker"></param>
        /// <returns></returns>
        public override T ReflectiveRead<T>( T target, bool forceNoOption = false, ProgressTracker progressTracker = null )
        {
            return _serializer.ReflectiveRead( _node, target, forceNoOption, progressTracker );
        }
        
        /// <summary>
        /// Reads the current node at the path, reflectively populating fields of an existing instance.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="target"></param>
        /// <param name="forceNoOption"></param>
        /// <param name="progressTracker"></param>
        /// <returns></returns>
        public override T ReflectiveRead<T>( string path, T target, bool forceNoOption = false, ProgressTracker progressTracker = null )
        {
            return _serializer.ReflectiveRead( _node.GetAtPath( path ), target, forceNoOption, progressTracker );
        }

        /// <summary>
        /// Given a relative path, returns a <see cref="GenericSerialReader"/> that reads from the specified sub-path.
        /// </summary>
        /// <param name="relativePath"></param>
        public override GenericSerialReader GetReaderAtPath( string relativePath )
        {
            return new ObjectBitsSerialReader( _node.GetAtPath( relativePath ), _serializer );
        }

        /// <summary>
        /// Given a list of custom deserializers, returns a new deserializer that uses the supplied deserializer functions.
        /// </summary>
        /// <param name="customDeserializers"></param>
        /// <returns></returns>
        public override GenericSerialReader GetReaderWithCustomDeserializers( params IGenericDeserializer[] customDeserializers )
        {
            if( customDeserializers == null ) throw new ArgumentNullException( nameof( customDeserializers ) );

            // check if extra custom deserializers necessary
            if( customDeserializers.Length == 0 )
            {
                return this;
            }
            
            // get new serializer
            ObjectBitsSerializer sp = _serializer.GetSerializerWithCustomDeserializers( customDeserializers );

            // create a new reader on the new serializer
            return new ObjectBitsSerialReader( _node, sp );
        }
    }
}
