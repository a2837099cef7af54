/*
 * Scans every type in every loaded assembly for classes or structs carrying this attribute that
 * also implement IEditor, and lazily yields one cached instance per matching type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Halfling.Developer.Editing
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class DefaultEditorAttribute : Attribute
	{
		private static readonly Dictionary<Type, IEditor> _editorInstances = new Dictionary<Type, IEditor>();


		public static IEnumerable<IEditor> GetDefaultEditors()
		{
			var editorType = typeof (IEditor);
			var defaultEditorAttrType = typeof (DefaultEditorAttribute);

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (var type in assembly.GetTypes())
				{
					if (!Attribute.IsDefined(type, defaultEditorAttrType))
					{
						continue;
					}

					if (!editorType.IsAssignableFrom(type))
					{
						continue;
					}

					IEditor editor;
					// The lock lets enumerations on several threads share the cache, and each type
					// is instantiated at most once.
					lock (_editorInstances)
					{
						if (!_editorInstances.TryGetValue(type, out editor))
						{
							// Needs a parameterless constructor; otherwise Activator throws and
							// the enumeration stops.
							editor = (IEditor)Activator.CreateInstance(type);
							_editorInstances.Add(type, editor);
						}
					}

					yield return editor;
				}
			}
		}
	}
}
