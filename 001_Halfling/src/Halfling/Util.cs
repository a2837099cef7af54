using System;
using System.Collections.Generic;
using System.Reflection;
using Halfling.Logging;

namespace Halfling
{
    /// <summary>
    /// Static utility class.
    /// </summary>
    public static partial class Util
    {
        /// <summary>
        /// Returns all types of a given base type that have the specified attribute.
        /// </summary>
        /// <typeparam name="TAttribute">The attribute to get the types of.</typeparam>
        /// <param name="baseType">The base type that all types must inherit from.</param>
        /// <returns></returns>
        public static IEnumerable<(Type type, TAttribute attribute)> GetAttributedTypes<TAttribute>(Type baseType)
            where TAttribute : Attribute
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    Logger.LogError($"Error getting types form assembly: {assembly.FullName}");
                    Logger.LogError("LoaderExceptions:");

                    foreach (var exception in ex.LoaderExceptions)
                    {
                        Logger.LogError("\t" + exception.Message);
                    }

                    throw;
                }

                foreach (var type in types)
                {
                    if (baseType != null && !baseType.IsAssignableFrom(type)) continue;

                    if (!(Attribute.GetCustomAttribute(type, typeof(TAttribute)) is TAttribute attribute))
                        continue;

                    yield return (type, attribute);
                }
            }
        }
    }
}
