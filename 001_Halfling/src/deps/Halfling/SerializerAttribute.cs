using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Halfling.Serialization
{
    /// <summary>
    /// Attribute marking a serializer type that should be used by default.
    /// Every type carrying this attribute that implements the requested
    /// serializer interface is instantiated and returned together with its order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    [MeansImplicitUse]
    public partial class DefaultSerializerAttribute : Attribute
    {
        internal static IEnumerable<(TInterface serializer, int order)> GetDefaultSerializers<TInterface>()
        {
            foreach (var (type, attribute) in Util.GetTypesWithAttribute<DefaultSerializerAttribute>(typeof(TInterface)))
            {
                var serializer = (TInterface)SerializerCache.Get(type);
                yield return (serializer, attribute.Order);
            }
        }
    }
}
