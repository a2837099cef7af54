using System;
using System.Reflection;

namespace Halfling.Serialization.Generic
{
    public partial class GenericSerializer
    {
        /// <summary>
        /// Determines whether the given constructor info is a constructor meant for the manager.
        /// </summary>
        /// <param name="ci">Constructor info to check.</param>
        /// <returns>True if the constructor is a constructor meant for the manager.  False otherwise.</returns>
        private static bool is_accepted_constructor(ConstructorInfo ci)
        {
            return Attribute.IsDefined(ci, typeof(GenericConstructorAttribute));
        }

        /// <summary>
        /// Determines whether the given method is one meant for the manager.
        /// </summary>
        /// <param name="mi">Method info to check.</param>
        /// <returns>True if the method is meant for the manager.  False otherwise.</returns>
        private static bool is_accepted_method(MethodInfo mi)
        {
            return Attribute.IsDefined(mi, typeof(GenericConstructorAttribute));
        }
    }
}
