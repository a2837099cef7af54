using System;
using System.Collections.Generic;

namespace Halfling.Serialization
{
	public partial class DefaultSerializerAttribute
	{
		private static readonly Dictionary<Type, object> _serializerInstances = new Dictionary<Type, object>();

		/// <summary>Serializers of lower order are asked first.</summary>
		public int Order { get; set; }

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
