/*
 * Builds the scene node that holds the camera: it attaches a Camera and a ViewController for the
 * given viewport, then starts at the configured default scale.
 */
namespace ZennoVik.Game.Cameras
{
	using Halfling.Scene.Dim2;

	class CameraNode : Node
	{
		public Camera Camera { get; private set; }
		public ViewController ViewController { get; private set; }

		public CameraNode(Viewport viewport)
			: base("Camera")
		{
			if(viewport == null)
				throw new System.ArgumentNullException("viewport");

			Camera = new Camera();
			Components.Add(Camera);

			ViewController = new ViewController(viewport);
			Components.Add(ViewController);

			UniformScale = ZennoVikApp.Rules.Game.Camera.DefaultScale;
		}
	}
}
