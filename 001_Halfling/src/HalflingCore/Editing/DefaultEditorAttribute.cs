using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Halfling.Developer.Editing
{
    /// <summary>
    /// Attribute type that declares a class as implementing a default <see cref="IEditor"/> for the given type
    /// with which the attribute is tagged. "Default" editors can be instantiated by <see cref="ReflectiveEditorFactory"/>
    /// without prompt. All subclasses will be tracked (overriding the inherited attribute value).
    /// The same editor instance will be shared by all consumers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    [MeansImplicitUse]
    public class DefaultEditorAttribute : Attribute
    {
        private static readonly Dictionary<Type, IEditor> _editorInstances = new Dictionary<Type, IEditor>();

        /// <summary>
        /// Gets the shared instances of all default editor types in the application assembly.
        /// </summary>
        public static IEnumerable<IEditor> GetDefaultEditors()
        {
            foreach ((var type, var _) in Util.GetTypesWithAttribute<DefaultEditorAttribute>(typeof(IEditor)))
            {
                IEditor instance;
                lock (_editorInstances)
                {
                    if (!_editorInstances.TryGetValue(type, out instance))
                    {
                        instance = (IEditor) Activator.CreateInstance(type);
                        _editorInstances.Add(type, instance);
                    }
                }
                yield return instance;
            }
        }

        public DefaultEditorAttribute()
        {
        }
    }
}
