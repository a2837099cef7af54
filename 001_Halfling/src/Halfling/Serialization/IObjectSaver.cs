using System;

using Halfling.ObjectText;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization
{
	/// <summary>
	/// Can save a single object to a formatter.
	/// </summary>
	public interface IObjectSaver
	{
		void Write(Object obj, Type type, IOTFormatter formatter = null);

		void SaveFiles();
	}
}
