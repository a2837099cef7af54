using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Halfling.Serialization
{
	public partial class DefaultSerializerAttribute
	{
		private static readonly Dictionary<Type, object> _serializerInstances = new Dictionary<Type, object>();

		/// <summary>Serializers of higher order are asked first; those of equal order in the order they were registered.</summary>
		public int Order { get; set; }

		/// <summary>
		/// The types of the assembly that can be loaded (an assembly whose references are not all there, as on a
		/// platform without one of its libraries, still gives the rest).
		/// </summary>
		internal static Type[] GetLoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null).ToArray();
			}
		}

		/// <summary>
		/// Gets one instance of every type marked [DefaultSerializer] that implements <typeparamref name="TInterface"/>,
		/// with its order.
		/// </summary>
		public static IEnumerable<(TInterface Value, int Order)> GetDefaultSerializers<TInterface>()
		{
			foreach (KeyValuePair<int, TInterface> pair in GetDefaultSerializerInterfaceInstances<TInterface>())
				yield return (pair.Value, pair.Key);
		}
	}
}
