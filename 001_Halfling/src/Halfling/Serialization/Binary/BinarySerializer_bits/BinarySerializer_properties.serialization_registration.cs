using System;
using System.Collections.Generic;
using System.Reflection;

namespace Halfling.Serialization.Binary
{
    public partial class BinarySerializer
    {
        /// <summary>
        /// Gets all properties (private and public) declared by the given type.  This doesn't include the type's inherited properties.
        /// </summary>
        /// <param name="t">Type to get properties for.</param>
        /// <returns>Enumerator to iterate through all properties of the type.</returns>
        private static IEnumerable<PropertyInfo> get_properties(Type t)
        {
            return t.GetProperties(
                BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public
                );
        }
    }

}
