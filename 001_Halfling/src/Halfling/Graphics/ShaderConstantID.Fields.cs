/*
 * Holds the ID as one uint, plus a shared comparer that both tests IDs for equality and orders
 * them.
 */
using System.Collections.Generic;

namespace Halfling.Graphics
{
	public partial struct ShaderConstantID
	{
		private uint _id;

		private partial class ShaderConstantIDComparer : IEqualityComparer<ShaderConstantID>, IComparer<ShaderConstantID>
		{
			public static ShaderConstantIDComparer Instance { get; private set; }
		}
	}
}
