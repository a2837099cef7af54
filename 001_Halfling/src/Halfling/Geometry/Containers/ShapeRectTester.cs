namespace Halfling.Geometry.Containers
{
    /// <summary>
    /// A shape tester for testing one shape type against rectangles.
    /// </summary>
    /// <typeparam name="TSearch">The shape type to be tested.</typeparam>
    internal class ShapeRectTester<TSearch> : ShapeTester<TSearch, Rect> where TSearch : I2DShape
    {
        static ShapeRectTester() => Default = new ShapeRectTester<TSearch>();

        /// <summary>
        /// Initialize the rectangle shape tester.
        /// </summary>
        protected ShapeRectTester()
        {
            // do nothing
        }


        /// <summary>
        /// Checks if the first shape exactly matches the second shape.
        /// </summary>
        /// <param name="search">The shape to exactly match with.</param>
        /// <param name="pos">The second shape.</param>
        /// <returns><c>true</c> if the first shape exactly matches the second shape; otherwise, <c>false</c>.</returns>
        public override bool SearchEqualsPos(TSearch search, Rect pos) => search.Equals((object)pos);

        /// <summary>
        /// Checks if the first shape contains the second shape.
        /// </summary>
        /// <param name="search">The shape to check it contains in the other.</param>
        /// <param name="pos">The second shape.</param>
        /// <returns><c>true</c> if the first shape contains the second shape; otherwise, <c>false</c>.</returns>
        public override bool SearchContainsPos(TSearch search, Rect pos) => search.Contains(pos);

        /// <summary>
        /// Checks if the first shape contains the second shape.
        /// </summary>
        /// <param name="pos">The shape to check it contains in the other.</param>
        /// <param name="search">The second shape.</param>
        /// <returns><c>true</c> if the first shape contains the second shape; otherwise, <c>false</c>.</returns>
        public override bool PosContainsSearch(Rect pos, TSearch search) => pos.Contains((IShape)search);

        /// <summary>
        /// Checks if the first shape intersects with the second shape.
        /// </summary>
        /// <param name="search">The first shape.</param>
        /// <param name="pos">The shape to intersect the first shape with.</param>
        /// <returns><c>true</c> if the first shape intersects with the second shape; otherwise, <c>false</c>.</returns>
        public override bool SearchIntersectsWithPos(TSearch search, Rect pos) => search.IntersectsWith(pos);

        /// <summary>
        /// Finds the intersection between the first and second shape.
        /// </summary>
        /// <param name="search">The shape to intersect with the second shape.</param>
        /// <param name="pos">The second shape.</param>
        /// <returns>
        /// <c>null</c> if the shapes do not intersect,
        /// the first shape if it is completely within the second, the second shape if it is completely within the first,
        /// or a new shape constructed from the intersection.</returns>
        public override IShape FindSearchPosIntersection(TSearch search, Rect pos) => search.FindIntersection(pos);

        /// <summary>
        /// Retrieves the distance between the first and second shape.
        /// </summary>
        /// <param name="search">The first shape.</param>
        /// <param name="pos">The second shape.</param>
        /// <returns>The distance between the shapes, or <c>0.0f</c> if they intersect.</returns>
        public override float DistanceBetweenSearchPos(TSearch search, Rect pos) => search.DistanceTo(pos);

        /// <summary>
        /// Retrieves the squared distance between the first and second shape.
        /// </summary>
        /// <param name="search">The first shape.</param>
        /// <param name="pos">The second shape.</param>
        /// <returns>The squared distance between the shapes, or <c>0.0f</c> if they intersect.</returns>
        public override float DistanceSquaredBetweenSearchPos(TSearch search, Rect pos) => search.DistanceSquaredTo(pos);

        /// <summary>
        /// Checks if the shape is left of the specified x-axis value.
        /// </summary>
        /// <param name="pos">The shape to check.</param>
        /// <param name="x">The x-axis value to check with.</param>
        /// <returns><c>true</c> if the shape is left of the specified x-axis value; otherwise, <c>false</c>.</returns>
        public override bool PosIsLeftOf(Rect pos, float x) => pos.IsLeftOf(x);

        /// <summary>
        /// Checks if the shape is right of the specified x-axis value.
        /// </summary>
        /// <param name="pos">The shape to check.</param>
        /// <param name="x">The x-axis value to check with.</param>
        /// <returns><c>true</c> if the shape is right of the specified x-axis value; otherwise, <c>false</c>.</returns>
        public override bool PosIsRightOf(Rect pos, float x) => pos.IsRightOf(x);

        /// <summary>
        /// Checks if the shape is above the specified y-axis value.
        /// </summary>
        /// <param name="pos">The shape to check.</param>
        /// <param name="y">The y-axis value to check with.</param>
        /// <returns><c>true</c> if the shape is above the specified y-axis value; otherwise, <c>false</c>.</returns>
        public override bool PosIsAbove(Rect pos, float y) => pos.IsAbove(y);

        /// <summary>
        /// Checks if the shape is below the specified y-axis value.
        /// </summary>
        /// <param name="pos">The shape to check.</param>
        /// <param name="y">The y-axis value to check with.</param>
        /// <returns><c>true</c> if the shape is below the specified y-axis value; otherwise, <c>false</c>.</returns>
        public override bool PosIsBelow(Rect pos, float y) => pos.IsBelow(y);

        /// <summary>
        /// Retrieves the bounding rectangle of the shape.
        /// </summary>
        /// <param name="pos">The shape.</param>
        /// <returns>The bounding rectangle of the shape.</returns>
        public override Rect GetPosBoundingRect(Rect pos) => pos;
    }
}
