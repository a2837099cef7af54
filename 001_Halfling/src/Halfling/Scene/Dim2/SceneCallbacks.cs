using Halfling.Geometry;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
	// One-time callbacks queued on a SceneRoot (AddOneTimePre/Post...Callback); customData is what was passed when queuing.

	/// <summary>Called before or after the scene is drawn through a viewport.</summary>
	public delegate void SceneDrawCallback(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect, object customData);

	/// <summary>Called before or after the scene is updated.</summary>
	public delegate void SceneUpdateCallback(SceneRoot root, object customData);

	/// <summary>Called before or after a fixed-interval update of the scene.</summary>
	public delegate void SceneFixedUpdateCallback(FixedUpdater fixedUpdater, SceneRoot root, object customData);

	/// <summary>Called before or after the scene handles input; worldMouseLoc is the mouse in world space.</summary>
	public delegate void SceneInputCallback(Vector2D worldMouseLoc, SceneRoot root, object customData);
}

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// Handles, in place of the scene, every object of a bucket for which it was set (SceneRoot.SetCustom...BucketHandler):
	/// the objects are objects[startIndex] to objects[startIndex + count - 1].
	/// </summary>
	public delegate void CustomHandler<T>(T[] objects, int startIndex, int count);
}
