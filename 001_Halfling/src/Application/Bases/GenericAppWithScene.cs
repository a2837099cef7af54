using Halfling.Lexic;
using Halfling.Models;
using Halfling.Scene.Dim2;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Application.Bases
{
	/// <summary>
	/// A generic app with a scene.
	/// </summary>
	public abstract class GenericAppWithScene
		: GenericApp
	{
		#region Methods

		/// <summary>
		/// Handle initialization of this app.
		/// </summary>
		protected sealed override void Initialize()
		{
			Root = new SceneRoot(
				GetRootName(),
				GetFixedUpdateInterval());

			var cameraNode = new SceneNode("Camera");

			cameraNode.Components.Add(Camera = new SceneCamera());

			Root.Children.Add(cameraNode);

			Viewport = new SceneViewport(null, Camera);

			this.InitializeScene();
		}

		/// <summary>
		/// Handle initialization of scene for this app.
		/// </summary>
		protected virtual void InitializeScene()
		{
		}

		/// <summary>
		/// Get the name of the root.
		/// </summary>
		/// <returns>
		/// The name of the root.
		/// </returns>
		protected virtual string GetRootName()
		{
			return "unnamed root";
		}

		/// <summary>
		/// Get the fixed update interval.
		/// </summary>
		/// <returns>
		/// The fixed update interval.
		/// </returns>
		protected virtual Time GetFixedUpdateInterval()
		{
			return 1.0f / 60f;
		}

		/// <summary>
		/// Handle input.
		/// </summary>
		/// <param name="inputParent">
		/// The parent of this input call.
		/// </param>
		protected override void Input(StateMethodInvoker inputParent)
		{
			Viewport.Input();
		}

		/// <summary>
		/// Draw to the canvas.
		/// </summary>
		/// <param name="drawParent">
		/// The parent of this draw call.
		/// </param>
		protected override void Draw(StateMethodInvoker drawParent)
		{
			Viewport.Draw();
		}

		/// <summary>
		/// Update the application.
		/// </summary>
		/// <param name="updateParent">
		/// The parent of this update call.
		/// </param>
		protected override void Update(StateMethodInvoker updateParent)
		{
			Root.Update();
		}

		#endregion
	}
}
