/*
 * Keeps a part's physics collider in step with the ship's physics body and counts the part's mass
 * in the ship's total. Subclasses supply the add, remove and mass calls; this base decides when to
 * run them as the part attaches, detaches, moves or turns, and as the body is destroyed and
 * created.
 */
using Halfling.Geometry;

namespace ZennoVik.Ships.Parts.Colliders
{
	abstract class BaseCollider : ChainablePartComponent
	{
		/// <summary>
		/// When false, rotation changes leave the collider alone, while location changes still
		/// rebuild it.
		/// </summary>
		readonly bool _rotationSensitive;

		protected abstract void AddCollider();
		protected abstract void RemoveCollider();
		protected abstract void GetMassInfo(out float mass, out Vector2D center);

		protected BaseCollider(Part part, BaseColliderRules rules, bool rotationSensitive) : base(part, rules)
		{
			_rotationSensitive = rotationSensitive;
		}
		
		public override void OnPartAttached()
		{
			if (Ship.Physics.Body != null)
			{
				AddCollider();
				Ship.Physics.PhysicsWrapper.DestroyingBody += OnDestroyingBody;
			}
			else
			{
				Ship.Physics.PhysicsWrapper.CreatedBody += OnCreatedBody;
			}

			// Mass is counted whether or not a body exists yet, and detaching subtracts it again,
			// so GetMassInfo must give the same mass both times.
			GetMassInfo(out var mass, out _);
			Ship.Parts.AddArbitraryMass(mass);
		}

		public override void OnPartDetaching()
		{
			if (Ship.Physics.Body != null)
			{
				Ship.Physics.PhysicsWrapper.DestroyingBody -= OnDestroyingBody;
				RemoveCollider();
			}
			else
			{
				Ship.Physics.PhysicsWrapper.CreatedBody -= OnCreatedBody;
			}

			GetMassInfo(out var mass, out _);
			Ship.Parts.AddArbitraryMass(-mass);
		}

		private void OnCreatedBody(object sender, System.EventArgs e)
		{
			Ship.Physics.PhysicsWrapper.CreatedBody -= OnCreatedBody;
			AddCollider();
			Ship.Physics.PhysicsWrapper.DestroyingBody += OnDestroyingBody;
		}

		private void OnDestroyingBody(object sender, System.EventArgs e)
		{
			Ship.Physics.PhysicsWrapper.DestroyingBody -= OnDestroyingBody;
			RemoveCollider();
			// Swapping back to CreatedBody lets the collider be added again once a new body is
			// built.
			Ship.Physics.PhysicsWrapper.CreatedBody += OnCreatedBody;
		}

		protected override void OnLocationChanged()
		{
			OnLocationRotationChanged();
		}

		protected override void OnRotationChanged()
		{
			if (_rotationSensitive)
			{
				OnLocationRotationChanged();
			}
		}

		private void OnLocationRotationChanged()
		{
			if (Ship.Physics.Body != null)
			{
				RemoveCollider();
				AddCollider();
			}
		}
	}
}
