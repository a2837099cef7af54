using System;
using Halfling.Serialization.Base;

namespace Halfling.Serialization.Generic
{
	/// <summary>
	/// Marks the constructor or static method that makes an object from a GenericSerialReader.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
	public class GenericConstructorAttribute : Attribute
	{ }
}
