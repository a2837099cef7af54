namespace Halfling.Pooling
{
	public abstract partial class ReferenceCounted
	{
		/// <summary>
		/// Called once, when the last reference is released: gives the object's resources back (typically
		/// recycles it into its pool).
		/// </summary>
		protected abstract void Destroy();
	}
}
