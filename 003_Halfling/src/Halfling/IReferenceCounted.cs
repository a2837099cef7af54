/*
 * Contract exposing paired Retain and Release operations for reference-counted objects.
 */
namespace Halfling
{
	public interface IReferenceCounted
	{
		void Retain();
		void Release();
	}
}
