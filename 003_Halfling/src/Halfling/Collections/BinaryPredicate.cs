/*
 * Delegate that tests a pair of same-typed items and returns a boolean result.
 */
namespace Halfling.Collections
{
	public delegate bool BinaryPredicate<T>(T item1, T item2);
}
