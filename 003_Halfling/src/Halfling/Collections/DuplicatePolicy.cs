/*
 * Internal enum with five choices: insert first or last, replace first or last, or do nothing.
 */
namespace Halfling.Collections
{
	internal enum DuplicatePolicy
	{
		InsertFirst,
		InsertLast,
		ReplaceFirst,
		ReplaceLast,
		DoNothing,
	}
}
