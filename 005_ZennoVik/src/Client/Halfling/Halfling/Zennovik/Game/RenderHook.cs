/*
 * A scene component whose constructor stores the given value as its RenderBucket and whose Draw
 * override does nothing.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Scene.Dim2;

namespace ZennoVik.Game
{
    class RenderHook : Component
    {
        public RenderHook(int bucket)
        {
            RenderBucket = bucket;
        }

        protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {

        }
    }
}
