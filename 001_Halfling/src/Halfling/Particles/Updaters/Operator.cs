namespace Halfling.Particles.Updaters
{
	/// <summary>
	/// The operation a particle operator updater (ParticleOperator, ParticleOperatorConst) applies:
	/// result = A op B. "Dt" operations scale B by the update's delta time; "Inv" operations swap A and B.
	/// </summary>
	public enum Operator
	{
		Add,
		AddDt,
		Subtract,
		SubtractDt,
		InvSubtract,
		Multiply,
		Divide,
		InvDivide,
		Modulus,
		InvModulus,
		Min,
		Max,
	}
}
