/*
 * Declares typed cloning contracts; the complex variant's Clone takes an object-to-object
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace Halfling
{
	public interface ICloneable<out T> : ICloneable
	{
		T Clone();
	}

	public interface IComplexCloneable<out T>
	{
		T Clone(IDictionary<object, object> clones);
	}

}
