/*
 * Serialized rules for circular colliders, read under the type name CircleCollider; each
 * CreateComponent call builds a new CircleCollider sized by Radius.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;

namespace ZennoVik.Ships.Parts.Colliders
{
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "CircleCollider")]
	class CircleColliderRules : BaseColliderRules
	{
		[Serial] public float Radius;

		public override IEnumerable<Type> ComponentTypes { get { yield return typeof(CircleCollider); } }

		public override PartComponent CreateComponent(Part part)
		{
			return new CircleCollider(part, this);
		}
	}
}
