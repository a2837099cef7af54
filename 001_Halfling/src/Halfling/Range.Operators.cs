/*
 * Both operators defer to Equals, so == and != always agree.
 */
namespace Halfling
{
	public partial struct Range<T>
	{
		#region Operators

		public static bool operator ==(Range<T> a, Range<T> b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Range<T> a, Range<T> b)
		{
			return !a.Equals(b);
		}

		#endregion
	}
}
