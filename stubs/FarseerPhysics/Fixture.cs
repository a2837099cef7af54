// Stand-in for FarseerPhysics.Dynamics.Fixture: a shape attached to a body, with collision filtering and callbacks.
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
	/// <summary>
	/// Called when two fixtures start touching. Return false to ignore the contact.
	/// </summary>
	public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

	/// <summary>
	/// Called when two fixtures stop touching.
	/// </summary>
	public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

	public class Fixture
	{
		public Fixture(Body body, Shape shape, object userData = null)
		{
			Body = body;
			Shape = shape;
			UserData = userData;
			Friction = 0.2f;
			CollisionCategories = Category.Cat1;
			CollidesWith = Category.All;
			body.AddFixture(this);
		}

		public Body Body { get; internal set; }

		public Shape Shape { get; private set; }

		public object UserData { get; set; }

		public Category CollisionCategories { get; set; }

		public Category CollidesWith { get; set; }

		public bool IsSensor { get; set; }

		public float Friction { get; set; }

		public float Restitution { get; set; }

		public OnCollisionEventHandler OnCollision;

		public OnSeparationEventHandler OnSeparation;

		/// <summary>
		/// World bounding box of this fixture at the body's current transform.
		/// </summary>
		public AABB GetAABB()
		{
			return Shape.ComputeAABB(Body.Position, Body.Rotation);
		}

		public bool TestPoint(ref Microsoft.Xna.Framework.Vector2 worldPoint)
		{
			return Shape.TestPoint(Transform.Inverse(Body.Position, Body.Rotation, worldPoint));
		}

		internal bool ShouldCollide(Fixture other)
		{
			return (CollidesWith & other.CollisionCategories) != 0 && (other.CollidesWith & CollisionCategories) != 0;
		}

		internal Fixture CloneOnto(Body body)
		{
			return new Fixture(body, Shape.Clone(), UserData)
			{
				CollisionCategories = CollisionCategories,
				CollidesWith = CollidesWith,
				IsSensor = IsSensor,
				Friction = Friction,
				Restitution = Restitution,
				OnCollision = OnCollision,
				OnSeparation = OnSeparation,
			};
		}
	}
}
