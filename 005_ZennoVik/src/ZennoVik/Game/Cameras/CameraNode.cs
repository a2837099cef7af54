using System;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Serialization.Generic;

namespace ZennoVik.Game.Cameras
{
	internal class CameraNode : Node
	{
		public Camera Camera
		{
			get;
		}

		public ViewController ViewController
		{
			get;
		}

		public ScreenShakeController ScreenShakeController
		{
			get;
		}

		public CameraNode(GameRoot gameRoot)
			: base("Camera")
		{
			// Validate our inputs.
			if (gameRoot == null) throw new ArgumentNullException("gameRoot");

			// Create our screen shake node.
			Node screenShake = new Node("Screen Shake");
			screenShake.Parent = this;

			// Add a camera.
			Camera = new Camera();
			screenShake.Components.Add(Camera);

			// Add a ScreenShakeController to reset our screen shaking behavior each frame.
			ScreenShakeController = new ScreenShakeController();
			screenShake.Components.Add(ScreenShakeController);

			// Add a ViewController to control our location and zoom.
			ViewController = new ViewController(gameRoot);
			Components.Add(ViewController);

			// Initialize our scale to default since our settings aren't serialized.
			UniformScale = ZennoVikApp.Rules.Game.Camera.DefaultScale;
		}

		public void WriteTo(GenericSerialWriter writer)
		{
			// Validate our inputs.
			if (writer == null) throw new ArgumentNullException("writer");

			writer.Write("Location", Location);
			writer.Write("Scale", UniformScale);
		}

		public void ReadFrom(GenericSerialReader reader)
		{
			// Validate our inputs.
			if (reader == null) throw new ArgumentNullException("reader");

			Location = reader.Read<Vector2D>("Location");
			UniformScale = reader.Read<float>("Scale");
		}
	}
}
