/*
 * Provides reflection helpers and squaring extension methods that share no state and can be called
 * in any order. IsSubclassOfRawGeneric climbs a type's base-class chain looking for a given open
 * generic definition. GetGenericMethod searches a type's methods for one whose name, generic arity
 * and closed parameter types all match. The Squared overloads multiply a value by itself for
 * eleven numeric types.
 */
using System;
using System.Linq;
using System.Reflection;


namespace Halfling
{
    public static class Extensions
    {
        /// <summary>
        /// Returns true when toCheck itself, or any base class, is generic or is constructed from
        /// it; for example, typeof(List&lt;int&gt;) checked against typeof(List&lt;&gt;) matches on
        /// the first pass. Only BaseType is followed, so interfaces are never matched.
        /// </summary>
        public static bool IsSubclassOfRawGeneric(this Type toCheck, Type generic)
        {
            if (toCheck == null)
            {
                throw new ArgumentNullException("toCheck");
            }

            if (generic == null)
            {
                throw new ArgumentNullException("generic");
            }

            while (toCheck != null && toCheck != typeof(Object))
            {
                // Constructed generics are reduced to their open definition before comparing. A
                // closed type such as List<int> passed as generic therefore never matches a
                // generic class.
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }

        /// <summary>
        /// Attempts to locate a specified generic method on the current Type.
        /// </summary>
        /// <param name="type">The current type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="bindingFlags">The binding flags.</param>
        /// <param name="genericTypeArguments">The generic type arguments.</param>
        /// <param name="parameterTypes">The parameter types.</param>
        /// <returns>The generic method.</returns>
        public static MethodInfo GetGenericMethod(this Type type, string methodName, BindingFlags bindingFlags, Type[] genericTypeArguments, Type[] parameterTypes)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (methodName == null)
            {
                throw new ArgumentNullException("methodName");
            }

            if (genericTypeArguments == null)
            {
                throw new ArgumentNullException("genericTypeArguments");
            }

            if (parameterTypes == null)
            {
                throw new ArgumentNullException("parameterTypes");
            }

            var methods = type.GetMethods(bindingFlags);

            foreach (var mi in methods)
            {
                // Checking generic arity first means MakeGenericMethod always receives the right
                // number of type arguments. An empty genericTypeArguments array selects only
                // non-generic methods.
                if (mi.Name == methodName && mi.GetGenericArguments().Length == genericTypeArguments.Length)
                {
                    var miTmp = genericTypeArguments.Length > 0 ? mi.MakeGenericMethod(genericTypeArguments) : mi;

                    var parameters = miTmp.GetParameters();

                    if (parameters.Length == parameterTypes.Length)
                    {
                        // Types are compared exactly and in order after the method is closed. A T
                        // parameter matches typeof(int) when int is the type argument, but base
                        // types or interfaces of a parameter type do not match.
                        if (parameterTypes.SequenceEqual(parameters.Select(pi => pi.ParameterType)))
                        {
                            return miTmp;
                        }
                    }
                }
            }

            // The first method found is returned; null rather than an exception signals that
            // nothing matched.
            return null;
        }

        /// <summary>
        /// C# promotes byte operands to int, so the product is computed as int and then cast back.
        /// The sbyte, short and ushort overloads work the same way.
        /// </summary>
        public static byte Squared(this byte num)
        {
            return (byte)(num * num);
        }

        public static sbyte Squared(this sbyte num)
        {
            return (sbyte)(num * num);
        }

        public static short Squared(this short num)
        {
            return (short)(num * num);
        }

        public static ushort Squared(this ushort num)
        {
            return (ushort)(num * num);
        }

        public static int Squared(this int num)
        {
            return num * num;
        }

        public static uint Squared(this uint num)
        {
            return num * num;
        }

        public static long Squared(this long num)
        {
            return num * num;
        }

        public static ulong Squared(this ulong num)
        {
            return num * num;
        }

        public static float Squared(this float num)
        {
            return num * num;
        }

        public static double Squared(this double num)
        {
            return num * num;
        }

        public static decimal Squared(this decimal num)
        {
            return num * num;
        }
    }
}
