using System.Collections.Generic;

namespace Halfling.Graphics
{
	/// <summary>
	/// Bulk add and pair lookup of ShaderConstantCollection (its constructor and materials copy constants with AddRange).
	/// </summary>
	public partial class ShaderConstantCollection
	{
		#region Range

		/// <summary>
		/// Adds or overwrites every constant of <paramref name="constants"/> in this collection.
		/// </summary>
		public void AddRange(IEnumerable<KeyValuePair<(ShaderConstantID, ShaderConstantType), object>> constants)
		{
			if (constants == null)
				throw new System.ArgumentNullException(nameof(constants));
			foreach (var pair in constants)
				this[pair.Key] = pair.Value;
		}

		/// <summary>
		/// Whether the collection holds the constant of the pair with an equal value.
		/// </summary>
		public bool Contains(KeyValuePair<(ShaderConstantID, ShaderConstantType), object> item)
		{
			return TryGetValue(item.Key, out object value) && Equals(value, item.Value);
		}

		#endregion
	}
}
