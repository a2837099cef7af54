using System;
using Halfling.Serialization;

namespace Halfling.Reflection
{
	/// <summary>
	/// Objects of the type are never written as null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
	public class DisableNullSerializationAttribute : SerializerSpecificAttribute
	{ }
}
