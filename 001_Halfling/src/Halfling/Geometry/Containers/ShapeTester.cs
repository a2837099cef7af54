namespace Halfling.Geometry.Containers
{
	/// <summary>
	/// Tests a searched shape against the shapes stored in a container. The base implementation works through
	/// the <see cref="IShape"/>/<see cref="I2DShape"/> interfaces; derived testers override the tests for speed or
	/// for special rules.
	/// </summary>
	/// <typeparam name="TSearch">The type of the searched shape.</typeparam>
	/// <typeparam name="TPos">The type of the stored shapes.</typeparam>
	public class ShapeTester<TSearch, TPos> : IShapeTester<TSearch, TPos>
		where TSearch : IShape
		where TPos : IShape
	{
		#region Static

		static ShapeTester()
		{
			if (Default == null)
				Default = new ShapeTester<TSearch, TPos>();
		}

		/// <summary>
		/// The tester used when a container is given none.
		/// </summary>
		public static ShapeTester<TSearch, TPos> Default { get; protected set; }

		/// <summary>
		/// The bounding rectangle of a shape that has none (a line, a ray): the whole plane.
		/// </summary>
		private static readonly Rect Unbounded = Rect.FromEdges(float.NegativeInfinity, float.NegativeInfinity,
			float.PositiveInfinity, float.PositiveInfinity);

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a tester.
		/// </summary>
		protected ShapeTester()
		{
		}

		#endregion

		#region Tests

		public virtual bool SearchEqualsPos(TSearch search, TPos pos)
		{
			return search.Equals(pos);
		}

		public virtual bool SearchContainsPos(TSearch search, TPos pos)
		{
			return search.Contains(pos);
		}

		public virtual bool PosContainsSearch(TPos pos, TSearch search)
		{
			return pos.Contains(search);
		}

		public virtual bool SearchIntersectsWithPos(TSearch search, TPos pos)
		{
			return search.IntersectsWith(pos);
		}

		public virtual IShape FindSearchPosIntersection(TSearch search, TPos pos)
		{
			return search.FindIntersection(pos);
		}

		public virtual float DistanceBetweenSearchPos(TSearch search, TPos pos)
		{
			return search.DistanceTo(pos);
		}

		public virtual float DistanceSquaredBetweenSearchPos(TSearch search, TPos pos)
		{
			return search.DistanceSquaredTo(pos);
		}

		#endregion

		#region Sides

		public virtual bool SearchIsLeftOf(TSearch search, float x)
		{
			return search is I2DShape s && s.IsLeftOf(x);
		}

		public virtual bool SearchIsRightOf(TSearch search, float x)
		{
			return search is I2DShape s && s.IsRightOf(x);
		}

		public virtual bool SearchIsAbove(TSearch search, float y)
		{
			return search is I2DShape s && s.IsAbove(y);
		}

		public virtual bool SearchIsBelow(TSearch search, float y)
		{
			return search is I2DShape s && s.IsBelow(y);
		}

		public virtual bool PosIsLeftOf(TPos pos, float x)
		{
			return pos is I2DShape s && s.IsLeftOf(x);
		}

		public virtual bool PosIsRightOf(TPos pos, float x)
		{
			return pos is I2DShape s && s.IsRightOf(x);
		}

		public virtual bool PosIsAbove(TPos pos, float y)
		{
			return pos is I2DShape s && s.IsAbove(y);
		}

		public virtual bool PosIsBelow(TPos pos, float y)
		{
			return pos is I2DShape s && s.IsBelow(y);
		}

		#endregion

		#region Bounds

		public virtual Rect GetSearchBoundingRect(TSearch search)
		{
			return search is IBounded2DShape b ? b.BoundingRect : Unbounded;
		}

		public virtual Rect GetPosBoundingRect(TPos pos)
		{
			return pos is IBounded2DShape b ? b.BoundingRect : Unbounded;
		}

		#endregion
	}
}
