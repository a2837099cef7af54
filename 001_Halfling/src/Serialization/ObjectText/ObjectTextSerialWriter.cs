using System;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.ObjectText
{
    /// <summary>
    /// An implementation of <see cref="GenericSerialWriter"/> for <see cref="IOTNode"/>.
    /// </summary>
    public partial class ObjectTextSerialWriter : GenericSerialWriter
    {
        /// <summary>
        /// Gets an <see cref="object"/> usable as an <see cref="ISerialStateSource"/> keeping track of the source of the serialized data.
        /// </summary>
        public override object SerialStateSource => new OTSymLink( _root, _path );

        /// <summary>
        /// Creates a generic serial writer over an OT node using a specific serialization provider.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="path"></param>
        /// <param name="serializer"></param>
        public ObjectTextSerialWriter( IOTNode root, string path, ObjectTextSerializer serializer )
        {
            if( root == null ) throw new ArgumentNullException( nameof( root ) );
            if( path == null ) throw new ArgumentNullException( nameof( path ) );
            if( serializer == null ) throw new ArgumentNullException( nameof( serializer ) );

            _root = root;
            _path = path;
            _serializer = serializer;
        }

        /// <summary>
        /// Writes an object to the current node as a certain type.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="flags"></param>
        /// <param name="progressTracker"></param>
        public override void Write( object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null )
        {
            _serializer.Write( _root.MakeAtPath( _path ), obj, type, flags, progressTracker );
        }
        
        /// <summary>
        /// Writes an object to a certain path relative to the current node as a certain type.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="flags"></param>
        /// <param name="progressTracker"></param>
        public override void Write( string path, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null )
        {
            _serializer.Write( _root.MakeAtPath( _path ), path, obj, type, flags, progressTracker );
        }
        
        /// <summary>
        /// Reflectively writes an object to the current node.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="progressTracker"></param>
        public override void ReflectiveWrite( object obj, ProgressTracker progressTracker = null )
        {
            _serializer.ReflectiveWrite( _root.MakeAtPath( _path ), obj, progressTracker );
        }

        /// <summary>
        /// Reflectively writes an object to a certain path relative to the current node.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="obj"></param>
        /// <param name="progressTracker"></param>
        public override void ReflectiveWrite( string path, object obj, ProgressTracker progressTracker = null )
        {
            _serializer.ReflectiveWrite( _root.MakeAtPath( _path ), path, obj, progressTracker );
        }

        /// <summary>
        /// Given a relative path, returns a new <see cref="GenericSerialWriter"/> that writes to the specified sub-path.
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public override GenericSerialWriter GetWriterAtPath( string relativePath )
        {
            return new ObjectTextSerialWriter( _root, _path + "/" + relativePath, _serializer );
        }

        /// <summary>
        /// Given a list of custom serializers, returns a new writer using the supplied serializer functions.
        /// </summary>
        /// <param name="customSerializers"></param>
        /// <returns></returns>
        public override GenericSerialWriter GetWriterWithCustomSerializers( params IGenericSerializer[] customSerializers )
        {
            if( customSerializers == null ) throw new ArgumentNullException( nameof( customSerializers ) );

            // check if extra custom serializers necessary
            if( customSerializers.Length == 0 )
            {
                return this;
            }
            
            // get new serializer
            ObjectTextSerializer sp = _serializer.GetSerializerWithCustomSerializers( customSerializers );

            // create a new writer on the new serializer
            return new ObjectTextSerialWriter( _root, _path, sp );
        }
    }
}
