/*
 * Declares the attributes that steer reflective serialization. They mark which types are handled
 * reflectively, which members are read and written and how, what concrete type to build on read,
 * how polymorphic base and derived types are named, and where an object keeps its saver. Most are
 * plain markers or settings consumed elsewhere. ObjectSaverAttribute also carries reflection
 * helpers that find the marked field and get or set the IObjectSaver stored in it.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

namespace Halfling.Serialization
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Interface)]
    public class ReflectiveSerializableAttribute : ReflectiveSerialization
    {
        public ReflectiveSerializableAttribute()
        {
            // This sets the inherited InvokeDefaultConstructor flag on by default. A usage can
            // still turn it off with a named argument, because named arguments are applied after
            // the constructor runs.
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
    public class SerialAttribute : SerializeAttribute
    {
        private bool _forceReflective;

        /// <summary>
        /// The member's existing object is read into and written reflectively (it must not be null).
        /// </summary>
        public bool ForceReflective
        {
            get { return _forceReflective; }
            // The setter couples several inherited settings at once. Setting true makes reads fill
            // the existing object, skipping the custom and self content deserializers, and makes
            // writes skip the custom and self serializers with polymorphism disabled. Setting
            // false resets ReadContentOnly, ReadFlags and WriteFlags to off or None, discarding
            // any values given for them earlier.
            set
            {
                _forceReflective = value;
                ReadContentOnly = value;
                ReadFlags = value ? ReadFlags.SkipCustomContentDeserializer | ReadFlags.SkipSelfContentDeserializer : ReadFlags.None;
                WriteFlags = value ? WriteFlags.SkipCustomSerializer | WriteFlags.SkipSelfSerializer | WriteFlags.DisablePolymorphism : WriteFlags.None;
            }
        }

        public SerialAttribute()
        {
            // By default the member is both read and written, and counts with weight 1 toward
            // progress.
            Read = true;
            Write = true;
            ProgressWeight = 1;
        }
    }

    /// <summary>
    /// Tells the deserializer to create instances of the specified type instead of the tagged one.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Interface)]
    public class DeserializeAsAttribute : Attribute
    {
        public Type Type { get; }

        public DeserializeAsAttribute(Type type)
        {
            Type = type;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Interface)]
    public class SerialBaseTypeAttribute : Attribute
    {
        public SerialBaseTypeAttribute()
        {
        }

        /// <summary>
        /// This overload overrides only the type field name; the value field and null names keep
        /// their defaults.
        /// </summary>
        public SerialBaseTypeAttribute(string typeFieldName)
        {
            TypeFieldName = typeFieldName;
        }

        /// <summary>
        /// These defaults apply when a usage sets nothing: "Type" and "Value" as field names, and
        /// "NULL" as the type name for a null.
        /// </summary>
        public string TypeFieldName { get; set; } = "Type";
        public string ValueFieldName { get; set; } = "Value";
        public string NullTypeName { get; set; } = "NULL";
        public bool Explicit { get; set; }
        public bool AllowNull { get; set; }
    }


    /// <summary>
    /// Same as <see cref="SerialAttribute"/> with Optional set: the member may be missing when reading.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Property |
        AttributeTargets.Field)]
    [MeansImplicitUse]
    public class SerialOptionalAttribute : SerialAttribute
    {
        public SerialOptionalAttribute()
        {
            // Only Optional differs from SerialAttribute; Read, Write and ProgressWeight keep the
            // defaults set by the base constructor.
            Optional = true;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct)]
    public class SerialDerivedTypeAttribute : Attribute
    {
        public string TypeName { get; set; }
    }

	[AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Interface)]
    public class DeserializeOnceAndSaveAttribute : Attribute
    {
    }


    [AttributeUsage(
        AttributeTargets.Field)]
    public class ObjectSaverAttribute : Attribute
    {
        /// <summary>
        /// Gets the field with the ObjectSaverAttribute in the specified type
        /// </summary>
        public static FieldInfo GetObjectSaverField(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // The helper searches instance fields, public or not, and returns null when none is
            // marked. If several fields are marked, the one returned depends on GetFields order,
            // which is not guaranteed.
            return type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(field => field.IsDefined(typeof(ObjectSaverAttribute)));
        }

        /// <summary>
        /// The type is passed separately from obj, so a caller can search a type other than obj's
        /// runtime type. A null type throws from GetObjectSaverField. The result is null when the
        /// type has no marked field or the field is empty.
        /// </summary>
        public static IObjectSaver GetObjectSaver(object obj, Type type)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var field = GetObjectSaverField(type);
            return (IObjectSaver) field?.GetValue(obj);
        }

        public static void SetObjectSaver(object obj, Type type, IObjectSaver saver)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var field = GetObjectSaverField(type);
            // When the type has no marked field, nothing is stored and no error is raised.
            field?.SetValue(obj, saver);
        }
    }
}
