using System;
using System.Collections.Generic;
using System.Reflection;

namespace Halfling.Serialization.Binary
{
    public partial class BinarySerializer
    {
        /// <summary>
        /// Gets all fields (private and public) declared by the given type.  This doesn't include the type's inherited fields.  Ignores constants.
        /// </summary>
        /// <param name="t">Type to get fields for.</param>
        /// <returns>Enumerator to iterate through all fields of the type.</returns>
        private static IEnumerable<FieldInfo> get_fields(Type t)
        {
            return t.GetFields(
                BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public
                );
        }
    }
}
