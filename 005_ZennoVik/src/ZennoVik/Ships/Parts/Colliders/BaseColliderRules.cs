/*
 * Shared serialized setting for collider rules: a density scaling collider mass.
 */
using Halfling.Serialization;

namespace ZennoVik.Ships.Parts.Colliders
{
	abstract class BaseColliderRules : ChainablePartComponentRules
	{
		[Serial] public float Density;
	}
}
