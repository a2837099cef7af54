using System;

namespace Halfling.Developer.Editing
{
    /// <summary>
    /// Attribute signaling that the method to which is is attached is suitable for invocation in a reflective environment.
    /// The method may also have a single <see cref="IQuickGui"/> parameter, assuming the environment is a gui.
    /// The class containing this method must have <see cref="ReflectiveEditingAttribute"/> declared on it in some way.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class InvokableAttribute: Attribute
    {
        public InvokableAttribute()
        {
        }
    }
}
