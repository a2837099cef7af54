/*
 * A circular collision shape for a ship part, which adds itself to and removes itself from the
 * ship's physics using the rules' radius and density, and reports its mass and center.
 */
using Halfling.Geometry;

namespace ZennoVik.Ships.Parts.Colliders
{
	class CircleCollider : BaseCollider
	{
		public new CircleColliderRules Rules { get; }

		public CircleCollider(Part part, CircleColliderRules rules) : base(part, rules, false)
		{
			Rules = rules;
		}

		protected override void AddCollider()
		{
			Circle circle = new Circle(Location, Rules.Radius);
			Ship.Physics.AddCustomCollider(
				this, circle, Rules.Density,
				CollisionCategories.GetCollisionCategoriesFor(Part.Rules), Part);
		}

		protected override void RemoveCollider()
		{
			Ship.Physics.RemoveCustomCollider(this);
		}

		protected override void GetMassInfo(out float mass, out Vector2D center)
		{
			var circle = new Circle(Location, Rules.Radius);
			// Mass is area times density; for example, radius 2 and density 0.5 give about 12.57 ×
			// 0.5 ≈ 6.28.
			mass = circle.Area * Rules.Density;
			center = circle.Center;
		}
	}
}
