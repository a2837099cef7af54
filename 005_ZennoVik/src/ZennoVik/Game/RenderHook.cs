using Halfling;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Application;

namespace ZennoVik.Game {
    /// <summary>
    /// A component that draws nothing but occupies a render bucket.
    /// </summary>
    internal class RenderHook : Component {

        /// <summary>
        /// Creates a new <tt>RenderHook</tt>.
        /// </summary>
        /// <param name="bucket">The render bucket to draw in.</param>
        public RenderHook(int bucket) {
            RenderBucket = bucket;
        }

        protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect) { }
    }
}
