/*
 * Converts CharFilter delegates to and from object text by method name. Write finds the public
 * static CharFilters method that the delegate wraps and writes its name. Read looks that name up
 * again and rebuilds the delegate. A filter survives a round trip only if it points straight at a
 * CharFilters method.
 */
using System;
using System.Reflection;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

namespace Halfling.Input
{
	/// <summary>
	/// Serializes CharFilters from CharFilter.MemberName.
	/// </summary>
	[DefaultSerializer]
	public class CharFilterSerializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(CharFilter);
		}

		public void Write(ObjectTextSerializer s, IOTNode dest, object obj, Type type, ProgressTracker progressTracker)
		{
			CharFilter filter = (CharFilter)obj;

			foreach ( MethodInfo method in typeof(CharFilters).GetMethods(BindingFlags.Public | BindingFlags.Static) )
			{
				// Matching is on the wrapped MethodInfo, so a lambda or a method from another
				// class never matches and reaches the exception below.
				if ( filter.Method == method )
				{
					s.Write(dest, method.Name);
					return;
				}
			}

			throw new SerializeException("Could not serialize CharFilter \"" + filter + "\" because it is not a member of CharFilters.");
		}

		public bool CanRead(Type type)
		{
			return type == typeof(CharFilter);
		}

		public object Read(ObjectTextSerializer s, IOTNode source, Type type, ProgressTracker progressTracker)
		{
			string methodText = s.Read<string>(source);

			MethodInfo method = typeof(CharFilters).GetMethod(methodText, BindingFlags.Public | BindingFlags.Static);

			if ( method == null )
				throw new DeserializeException("Could not deserialize CharFilter named \"" + methodText + "\" because that is not a member of CharFilters.");

			return Delegate.CreateDelegate(typeof(CharFilter), method);
		}
	}
}
