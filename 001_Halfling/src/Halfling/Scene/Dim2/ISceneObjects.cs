/*
 * Capabilities a 2D scene object can implement: update, fixed-step update, drawing, and mouse
 * input. Each method receives the scene root.
 */
using System;
using Halfling.Geometry;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
	public interface IUpdateableSceneObject
	{
		void Update(SceneRoot root);
	}
	public interface IFixedUpdateableSceneObject
	{
		void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root);
	}
	public interface IRenderableSceneObject
	{
		/// <summary>
		/// Renderable objects expose both a bucket and a layer number.
		/// </summary>
		Int32 RenderBucket { get; }
		Int32 RenderLayer { get; }

		void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect);
	}
	public interface IInputableSceneObject
	{
		/// <summary>
		/// Receives the mouse location already in world coordinates, plus the viewport.
		/// </summary>
		void Input(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root);
	}
}
