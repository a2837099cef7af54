/*
 * Declares two Arg structs nested in DeviceFactory, each pairing a value with a System.Type.
 */
using System;

namespace Halfling.Platform
{
    /// <summary>
    /// Class for generating system dependent things.
    /// </summary>
    public partial class DeviceFactory
    {
        #region Methods
        private partial struct Arg<T> : IArg
        {
            public Type Type { get { return typeof( T ); } }
            /// <summary>
            /// Explicit IArg implementation that returns the value as object, which boxes it when T
            /// is a value type.
            /// </summary>
            object IArg.Value { get { return _value; } }

            /// <summary>
            /// Chaining to this() zero-initialises every field first, so the struct is fully
            /// assigned before the constructor writes to it.
            /// </summary>
            public Arg( T value )
                : this()
            {
                _value = value;
            }
        }
        private partial struct Arg
        {
            public Arg( string typeName, object value )
                : this()
            {
                Value = value;
                // This overload of Type.GetType returns null when it cannot find the name, so Type
                // can end up null.
                Type = Type.GetType( typeName );
            }
        }
        #endregion
    }
}
