using Halfling.Collections;
using Halfling.ObjectBits;
using Halfling.RawBits;
using System;
using System.Linq;
using System.Reflection;

namespace Halfling.Serialization.ObjectBits
{
    public partial class ObjectBitsSerializer
    {
        /// <summary>
        /// Creates a deserializer that turns a node into an object by calling the given constructor or static method.
        /// The deserializer takes the serializer to use to deserialize the object's fields, the node to read the data from
        /// and the progress tracker to use to track progress.
        /// </summary>
        /// <param name="ci">Constructor to call, or null to call the method instead.</param>
        /// <param name="mb">Static method to call when there is no constructor.</param>
        /// <param name="parameters">Parameters of the constructor or method.</param>
        /// <returns>Deserializer returning the de-serialized object.</returns>
        private static Func<ObjectBitsSerializer, OBNode, ProgressTracker, object> create_default_deserializer(ConstructorInfo ci, MethodBase mb, ParameterInfo[] parameters)
        {
            return (s, node, pt) =>
            {
                var p = parameters;
                object[] a = new object[p.Length];

                for (int i = 0; i < a.Length; ++i)
                {
                    var param = p[i];

                    if (param.ParameterType == typeof(ObjectBitsSerializer))
                    {
                        a[i] = s;
                    }
                    else if (param.ParameterType == typeof(OBNode))
                    {
                        a[i] = node;
                    }
                    else if (param.ParameterType == typeof(ProgressTracker))
                    {
                        a[i] = pt;
                    }
                    else if (param.ParameterType == typeof(System.IO.MemoryStream))
                    {
                        a[i] = new System.IO.MemoryStream(node.Data);
                    }
                    else if (param.ParameterType == typeof(System.IO.BinaryReader))
                    {
                        a[i] = new System.IO.BinaryReader(new System.IO.MemoryStream(node.Data));
                    }
                    else
                    {
                        throw new Exception("Internal error.");
                    }
                }

                if (ci != null) return ci.Invoke(a);
                return mb.Invoke(null, a);
            };
        }
    }
}
