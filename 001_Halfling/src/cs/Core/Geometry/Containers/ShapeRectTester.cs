/*
 * Answers shape tests for positions stored as Rect values by forwarding each check to the search
 * shape or to the Rect, with the other as the argument. The static constructor creates one
 * instance and assigns it to Default; the constructor is protected, so only this type and its
 * subclasses can build others. GetPosBoundingRect returns the Rect unchanged, since a Rect is its
 * own bounding rectangle.
 */
using System;
using System.Linq;

namespace Halfling.Geometry.Containers
{
    /// <summary>
    /// An <see cref="IShapeTester{TSearch, TPos}"/> which uses <see cref="Rect"/> for its positions.
    /// </summary>
    /// <typeparam name="TSearch">The search shape type.</typeparam>
    internal class ShapeRectTester<TSearch> : ShapeTester<TSearch, Rect> where TSearch : I2DShape
    {
        /// <summary>
        /// Runs once per TSearch type argument, so each closed generic type gets its own Default
        /// instance.
        /// </summary>
        static ShapeRectTester()
        {
            Default = new ShapeRectTester<TSearch>();
        }

        protected ShapeRectTester() : base() { }
        // Search vs position checks.
        public override bool SearchEqualsPos(TSearch search, Rect pos) => search.Equals(pos);
        /// <summary>
        /// Argument order matters here: this asks whether the search encloses the Rect, while
        /// PosContainsSearch asks the reverse.
        /// </summary>
        public override bool SearchContainsPos(TSearch search, Rect pos) => search.Contains(pos);
        public override bool PosContainsSearch(Rect pos, TSearch search) => pos.Contains(search);
        public override bool SearchIntersectsWithPos(TSearch search, Rect pos) => search.IntersectsWith(pos);

        // Search vs position operations.
        public override IShape FindSearchPosIntersection(TSearch search, Rect pos) => search.FindIntersection(pos);

        // Single shape intersection checks.
        public override float DistanceBetweenSearchPos(TSearch search, Rect pos) => search.DistanceTo(pos);
        public override float DistanceSquaredBetweenSearchPos(TSearch search, Rect pos) => search.DistanceSquaredTo(pos);
        public override bool PosIsLeftOf(Rect pos, float x) => pos.IsLeftOf(x);
        public override bool PosIsRightOf(Rect pos, float x) => pos.IsRightOf(x);
        public override bool PosIsAbove(Rect pos, float y) => pos.IsAbove(y);
        public override bool PosIsBelow(Rect pos, float y) => pos.IsBelow(y);

        // Single shape operations.
        public override Rect GetPosBoundingRect(Rect pos) => pos;
    }
}
