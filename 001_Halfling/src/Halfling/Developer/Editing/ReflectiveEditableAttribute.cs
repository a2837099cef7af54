/*
 * Class-, struct- or interface-level flags Explicit and SortAlphabetically, both false by default.
 */
using System;

namespace Halfling.Developer.Editing
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public class ReflectiveEditableAttribute : Attribute
	{
		public bool Explicit { get; set; }
		public bool SortAlphabetically { get; set; }
	}
}
