using System;
using System.Linq;
using System.Reflection;

namespace Halfling.Serialization.Generic
{
    public partial class GenericSerializer
    {
        /// <summary>
        /// Creates a deserializer that reads an object by calling the given constructor or static method.
        /// The deserializer takes the reader to read the data from and the progress tracker to use to track progress.
        /// </summary>
        /// <param name="ci">Constructor to call, or null to call the method instead.</param>
        /// <param name="mb">Static method to call when there is no constructor.</param>
        /// <param name="parameters">Parameters of the constructor or method.</param>
        /// <returns>Deserializer returning the de-serialized object.</returns>
        private static Func<GenericSerialReader, ProgressTracker, object> create_default_deserializer(ConstructorInfo ci, MethodBase mb, ParameterInfo[] parameters)
        {
            return (reader, pt) =>
            {
                var p = parameters;
                object[] a = new object[p.Length];

                for (int i = 0; i < a.Length; ++i)
                {
                    var param = p[i];

                    if (param.ParameterType == typeof(GenericSerialReader))
                    {
                        a[i] = reader;
                    }
                    else if (param.ParameterType == typeof(ProgressTracker))
                    {
                        a[i] = pt;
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
