using System;
using System.Collections.Generic;

namespace Halfling
{
	/// <summary>
	/// Allows for the construction of a deep copy in an object that has this interface.
	/// </summary>
	public interface ICloneable<out T> : ICloneable
	{
		/// <summary>
		/// Creates a new deep cloned object. Some objects like strings are immutable and clone may just return itself.
		/// </summary>
		/// <returns>Returns a copy of the object with all of its members copied as well.</returns>
		new T Clone();
	}

	/// <summary>
	/// Provides a method for making a deep clone.
	/// </summary>
	public interface IComplexCloneable<out T>
	{
		T Clone(IDictionary<object, object> clones);
	}
}
