using System;

namespace Halfling.Developer.Editing
{
    // Indicates that while the type may have an IEnumerable<T> implementation, don't use this feature of a type
    // to allow looking at its items in the editor - instead, edit it as if it was normal/a struct/value type
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public class SuppressEnumerableAttribute : Attribute
    {
        public SuppressEnumerableAttribute()
        { }
    }
}
