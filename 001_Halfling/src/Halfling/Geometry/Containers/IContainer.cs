using System;
using System.Collections.Generic;

namespace Halfling.Geometry.Containers
{
	public interface IContainer<TObj, TPos> : ICollection<Geo<TObj, TPos>>
		where TPos : IShape
	{
		IEnumerable<TObj> Objects
		{
			get;
		}

		IEnumerable<TPos> Positions
		{
			get;
		}

		void Add(TObj obj, TPos pos, int layer = 0);

		/// <summary>
		/// Removes the object and/or position specified from the container. Any combination of at least one matching specifier will remove the object.
		/// </summary>
		/// <param name="obj">Object to remove.</param>
		/// <param name="pos">Position to remove.</param>
		/// <returns>True when the object was removed.</returns>
		bool Remove(TObj obj, TPos pos, uint layerMask = uint.MaxValue);

		bool RemoveObject(TObj obj, uint layerMask = uint.MaxValue);

		bool RemovePosition(TPos pos, uint layerMask = uint.MaxValue);

		/// <summary>
		/// Checks whether the container has the geo specified (either 1 or more).
		/// </summary>
		bool Contains(TObj obj, TPos pos, uint layerMask = uint.MaxValue);

		bool ContainsObject(TObj obj, uint layerMask = uint.MaxValue);

		bool ContainsPosition(TPos pos, uint layerMask = uint.MaxValue);

		IEnumerable<Geo<TObj, TPos>> GetGeos(uint layerMask = uint.MaxValue);

		void GetGeos(ICollection<Geo<TObj, TPos>> geos, uint layerMask = uint.MaxValue);

		IEnumerable<TObj> GetObjects(uint layerMask = uint.MaxValue);

		void GetObjects(ICollection<TObj> objects, uint layerMask = uint.MaxValue);

		IEnumerable<TPos> GetPositions(uint layerMask = uint.MaxValue);

		void GetPositions(ICollection<TPos> positions, uint layerMask = uint.MaxValue);

		IEnumerable<Geo<TObj, TPos>> FindAt(IShape search, uint layerMask = uint.MaxValue);

		void FindAt(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue);

		IEnumerable<Geo<TObj, TPos>> FindWithin(IShape search, uint layerMask = uint.MaxValue);

		void FindWithin(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue);

		IEnumerable<Geo<TObj, TPos>> FindContains(IShape search, uint layerMask = uint.MaxValue);

		void FindContains(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue);

		IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(IShape search, uint layerMask = uint.MaxValue);

		void FindIntersectsWith(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue);
	}
}
