/*
 * Converts CharFilter delegates to and from object text by method name. Writing finds the public
 * static CharFilters method the delegate targets and stores its name. Reading looks that name up
 * and rebuilds the delegate. Filters backed by any other method cannot be written.
 */
using System;
using System.Reflection;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

namespace Halfling.Input
{
	[DefaultSerializer()]
	public class CharFilterSerializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(CharFilter);
		}
		public void Write(ObjectTextSerializer s, IOTNode dest, object obj, Type type, ProgressTracker progressTracker)
		{
			var f = (CharFilter)obj;

			foreach (var m in typeof(CharFilters).GetMethods(BindingFlags.Static | BindingFlags.Public))
			{
				// Compares by MethodInfo, so a filter pointing to any other method matches nothing
				// here and reaches the exception.
				if (f.Method == m)
				{
					s.Write(dest, m.Name);
					return;
				}
			}

			throw new SerializeException(string.Format("Could not serialize CharFilter \"{0}\" because it is not a member of CharFilters.", f));
		}

		public bool CanRead(Type type)
		{
			return type == typeof(CharFilter);
		}
		public object Read(ObjectTextSerializer s, IOTNode source, Type type, ProgressTracker progressTracker)
		{
			var name = s.Read<string>(source);
			// An unknown name yields null.
			var m = typeof(CharFilters).GetMethod(name, BindingFlags.Static | BindingFlags.Public);
			if (m == null)
			{
				throw new DeserializeException("Could not deserialize CharFilter named \"" + name + "\" because that is not a member of CharFilters.");
			}
			return Delegate.CreateDelegate(typeof(CharFilter), m);
		}
	}
}
