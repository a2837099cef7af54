using System;
using JetBrains.Annotations;

namespace Halfling.Serialization.ObjectText
{
    /// <summary>
    /// Used to mark classes which can be guaranteed to serialize all of their fields.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Interface)]
    public class ReflectiveObjectTextSerializableAttribute : Attribute
    {
        public bool Explicit { get; set; }
        public bool InvokeDefaultConstructor { get; set; }

        public ReflectiveObjectTextSerializableAttribute()
        {
            InvokeDefaultConstructor = true;
        }
    }


    /// <summary>
    /// Used to mark which members of serializable classes should be serialized.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Property |
        AttributeTargets.Field)]
    [MeansImplicitUse]
    public class ObjectTextSerialAttribute : Attribute
    {
        public bool Read { get; set; }
        public bool Write { get; set; }
        public bool Optional { get; set; }
        public bool ForceReflective { get; set; }
        public string Alias { get; set; }
        public object DefaultValue { get; set; }
        public float ProgressWeight { get; set; }

        public ObjectTextSerialAttribute()
        {
            Read = true;
            Write = true;
            ProgressWeight = 1;
        }
    }
}
