using System;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using System.Collections.Generic;
using System.Linq;
using Halfling;

namespace ZennoVik.Game.Cameras
{
	// Controls the screenshake effect based on the registered screen shakers.
	internal class ScreenShakeController : Component
	{
		private readonly List<IScreenShaker> _screenShakers = new List<IScreenShaker>();

		public ScreenShakeController()
		{
			// Set up our buckets to be early for input and late for updates.
			InputBucket = -1;
			UpdateBucket = UpdateBuckets.ScreenShakeController;
		}

		public void AddScreenShaker(IScreenShaker screenShaker)
		{
			// Validate our inputs.
			if (screenShaker == null) throw new ArgumentNullException("screenShaker");

			_screenShakers.Add(screenShaker);
		}

		public void RemoveScreenShaker(IScreenShaker screenShaker)
		{
			// Validate our inputs.
			if (screenShaker == null) throw new ArgumentNullException("screenShaker");

			_screenShakers.Remove(screenShaker);
		}

		protected override void Input(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root)
		{
			// Zero out our location so screen shakes from our last input are removed.
			Node.Location = Vector2D.Zero;
		}

		protected override void Update(SceneRoot root)
		{
			// Update our location to be shaky.
			float screenShake = (root.Clock.DeltaTime > 0) ? _screenShakers.Sum((ss) => ss.ScreenShakeAmount) : 0;

			float shakeMagnitude = App.Rand.Single() * screenShake / ParentNode.UniformScale;
			Node.Location = Vector2D.FromAngle(App.Rand.Direction()) * shakeMagnitude;
		}
	}
}
