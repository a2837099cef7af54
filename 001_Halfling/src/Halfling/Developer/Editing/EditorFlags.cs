using System;

namespace Halfling.Developer.Editing
{
	/// <summary>
	/// Options for how the developer editor shows a value.
	/// </summary>
	[Flags]
	public enum EditorFlags
	{
		None = 0,
		/// <summary>The value can't be changed.</summary>
		ReadOnly = 1 << 0,
		/// <summary>The value may be null.</summary>
		Nullable = 1 << 1,
		/// <summary>The value may be of a derived type.</summary>
		Polymorphic = 1 << 2,
		/// <summary>Elements of a collection may be null.</summary>
		ElementsNullable = 1 << 3,
		/// <summary>Elements of a collection may be of a derived type.</summary>
		ElementsPolymorphic = 1 << 4,
		/// <summary>The value's declared type is its concrete type.</summary>
		ConcreteType = 1 << 5,
	}
}
