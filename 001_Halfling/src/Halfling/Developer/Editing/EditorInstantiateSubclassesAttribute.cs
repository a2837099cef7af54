/*
 * Flag-only attribute for classes, structs and interfaces; it carries no settings.
 */
using System;

namespace Halfling.Developer.Editing
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public class EditorInstantiateSubclassesAttribute : Attribute
	{
	}
}
