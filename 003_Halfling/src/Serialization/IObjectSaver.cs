using System;

namespace Halfling.Serialization
{
	/// <summary>
	/// Allows for a class or serializer to save its
	/// types to be saved for automatic serialization
	/// later.
	/// </summary>
	public interface IObjectSaver
	{
		/// <summary>
		/// Save the specified obj to the specified type.<br/>
		/// Used to save references.
		/// </summary>
		void Save(object obj, Type type);
	}
}
