/*
 * Finds every type in the loaded assemblies that carries DefaultSerializerAttribute and implements
 * the requested interface, and yields one shared instance of each. Instances are made lazily
 * through the parameterless constructor and cached in a static dictionary keyed by type. Later
 * enumerations, for the same or another interface, therefore hand back the same object for a given
 * type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Halfling.Serialization
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct)]
    public class DefaultSerializerAttribute : Attribute
    {
        private static readonly Dictionary<Type, object> _serializerInstances = new Dictionary<Type, object>();

        public static IEnumerable<TInterface> GetDefaultSerializers<TInterface>()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var defaultSerializers = from type in assembly.GetTypes()
                                         where Attribute.IsDefined(type, typeof(DefaultSerializerAttribute)) &&
                                               typeof(TInterface).IsAssignableFrom(type)
                                         select type;

                foreach (var defaultSerializer in defaultSerializers)
                {
                    object instance;
                    // The lock covers only the cache lookup and insert, so concurrent enumerations
                    // still create at most one instance per type. The yield runs outside the lock,
                    // so a caller's loop body never holds it.
                    lock (_serializerInstances)
                    {
                        if (!_serializerInstances.TryGetValue(defaultSerializer, out instance))
                        {
                            instance = Activator.CreateInstance(defaultSerializer);
                            _serializerInstances.Add(defaultSerializer, instance);
                        }
                    }
                    Debug.Assert(instance != null);

                    yield return (TInterface) instance;
                }
            }
        }
    }
}
