using System;
using System.Linq;
using Halfling.Geometry;
using Halfling.Timing;
namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// Callback for when the Scene Object writes its state to the stream.
	/// </summary>
	public delegate void WriteStateCallback(System.IO.BinaryWriter writer);
	/// <summary>
	/// Callback for when the Scene Object reads its state from the given reader.
	/// </summary>
	public delegate void ReadStateCallback(System.IO.BinaryReader reader);
	/// <summary>
	/// Callback for when the Scene Object updates with the given update frequency
	/// </summary>
	public delegate void UpdateCallback(SceneRoot root);
	/// <summary>
	/// Callback for when the Scene Object updates with a fixed frequency
	/// </summary>
	public delegate void FixedUpdateCallback(FixedUpdater fixedUpdater, SceneRoot root);
	/// <summary>
	/// Callback for when the Scene Object receives input
	/// </summary>
	public delegate void InputCallback(Vector2D worldMouseLoc, SceneRoot root);
	/// <summary>
	/// Called when the Scene Object should draw itself to the screen.
	/// </summary>
	public delegate void DrawCallback(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect);
}
