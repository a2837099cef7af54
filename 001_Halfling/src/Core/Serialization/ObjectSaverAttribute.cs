using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Halfling.Serialization
{
    /// <summary>
    /// States that a field or property is to be saved/loaded by a serializer attribute marked class or struct.
    /// </summary>
    [System.AttributeUsage( System.AttributeTargets.Field )]
    public class ObjectSaverAttribute : Attribute
    {
        /// <summary>
        /// Gets all fields with this attribute applied to it for the given type.
        /// </summary>
        /// <param name="type">The type to search.</param>
        /// <returns>Computed fields in arbitrary order.</returns>
        public static IEnumerable<FieldInfo> GotAllFieldsForType( Type type )
        {
            return type.GetFields( BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic ).Where( field => Attribute.IsDefined( field, typeof( ObjectSaverAttribute ) ) );
        }
    }
}
