/*
 * Event data carrying the collider and collidee of one collision event.
 */
using System;

namespace Halfling.Scene.Dim2.Collision
{
	public partial class CollisionEventArgs : EventArgs
	{
		public CollisionEventArgs(SceneCollider collider, SceneCollidee collidee)
		{
			Collider = collider;
			Collidee = collidee;
		}
	}
}
