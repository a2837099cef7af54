using Halfling.Scene.Dim2;
using Halfling.Timing;

namespace Halfling.Application.Bases {
	/// <summary>
	/// It has helpul preimplemented post-initialization to get a basic application with a scene running
	/// extremely quickly, with AppState helpers build in.
	/// </summary>
	public abstract partial class GenericAppWithScene : GenericApp {

		protected sealed override void Initialize() {
			Root = new SceneRoot(GetRootName(), (float)GetFixedUpdateInterval());
			SceneNode cameraNode = new SceneNode("Camera");
			cameraNode.Components.Add(Camera = new SceneCamera());
			Root.Children.Add(cameraNode);
			Viewport = new SceneViewport(null, Camera);
			InitializeScene();
		}

		/// <summary>
		/// This is called once the app has finished its default initialization. You can override this function to perform extra initialization for the app.
		/// It's recommended to make it as small and simple as possible, instead having initialization in your states.
		/// </summary>
		protected virtual void InitializeScene() { }

		protected virtual string GetRootName() { return "unnamed root"; }

		/// <summary>
		/// Gets the interval in seconds when the app will fixed update. By default it is about 60fps (0.016666 seconds). Override it to give a custom value.
		/// </summary>
		/// <returns>The interval in seconds the app will fixed update.</returns>
		protected virtual Time GetFixedUpdateInterval() { return (Time)0.016666f; }

		protected override void Input(StateMethodInvoker inputParent) {
			Viewport.Input();
		}

		protected override void Draw(StateMethodInvoker drawParent) {
			Viewport.Draw();
		}

		protected override void Update(StateMethodInvoker updateParent) {
			Root.Update();
		}
	}
}
