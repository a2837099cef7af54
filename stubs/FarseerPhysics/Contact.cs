// Stand-in for FarseerPhysics.Dynamics.Contacts.Contact and FarseerPhysics.Collision.Manifold: a touching pair of
// fixtures with its world normal and points.
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
	/// <summary>
	/// Contact geometry in world space: the normal points from fixture A to fixture B.
	/// </summary>
	public struct Manifold
	{
		public Vector2 Normal;
		public FixedArray2<Vector2> Points;
		public int PointCount;
		public float Penetration;
	}
}

namespace FarseerPhysics.Dynamics.Contacts
{
	public class Contact
	{
		internal Contact(Fixture fixtureA, Fixture fixtureB)
		{
			FixtureA = fixtureA;
			FixtureB = fixtureB;
			Enabled = true;
		}

		public Fixture FixtureA { get; private set; }

		public Fixture FixtureB { get; private set; }

		public Collision.Manifold Manifold;

		public bool IsTouching { get; internal set; }

		/// <summary>
		/// False when a collision handler rejected the contact; it stays off until the fixtures separate.
		/// </summary>
		public bool Enabled { get; set; }

		public float Friction { get; set; }

		public float Restitution { get; set; }

		public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
		{
			normal = Manifold.Normal;
			points = Manifold.Points;
		}
	}
}
