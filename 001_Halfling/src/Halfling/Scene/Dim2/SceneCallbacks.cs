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
