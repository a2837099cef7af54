using System.Collections;
using System.Collections.Generic;
using Halfling.Geometry;

namespace ZennoVik.Ships.Parts
{
	/// <summary>
	/// The abstract base class for a part collection used by ship structural and compartment information.
	/// </summary>
	abstract class ContiguousStructureSet : IEnumerable<Part>
	{
		/// <summary>
		/// The number of parts in this structure set.
		/// </summary>
		public abstract int Count { get; }

		/// <summary>
		/// An IEnumerable of sets adjacent to this set.
		/// </summary>
		/// <remarks>Depending the implementation, the return of this property may require a combination operation or similar, so cache the result if necessary.</remarks>
		public abstract IEnumerable<ContiguousStructureSet> AdjacentSets { get; }

		/// <summary>
		/// An identifying number that is unique among the other structure contiguity sets from other ship compartments and structure levels.
		/// </summary>
		public abstract int ContiguityNumber { get; }

		/// <summary>
		/// Gets the bounding box of the set, including all parts.
		/// </summary>
		public abstract IntRect Bounds { get; }

		/// <summary>
		/// Gets an enumerator for the parts.
		/// </summary>
		/// <returns>The parts.</returns>
		public abstract IEnumerator<Part> GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
