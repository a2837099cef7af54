using System;
using System.Linq;

namespace Halfling.Serialization
{
	/// <summary>
	/// An attribute that may be limited to some serializers (by default it applies to all of them).
	/// </summary>
	public abstract class SerializerSpecificAttribute : Attribute
	{
		/// <summary>The serializer types (as ObjectTextSerializer) the attribute applies to; null for all.</summary>
		public Type[] Serializers { get; set; }

		public bool AppliesToSerializer(Type serializerType)
		{
			return Serializers == null || Serializers.Length == 0 || Serializers.Any(t => t.IsAssignableFrom(serializerType));
		}
	}

	/// <summary>
	/// Marks a field or property that reflective serialization reads and writes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class SerializeAttribute : SerializerSpecificAttribute
	{
		/// <summary>The member is read. Default true.</summary>
		public bool Read { get; set; } = true;

		/// <summary>The member is written. Default true.</summary>
		public bool Write { get; set; } = true;

		/// <summary>The member may be missing when reading; it then keeps its value or takes DefaultValue.</summary>
		public bool Optional { get; set; }

		/// <summary>The value an optional member takes when it is missing (if set).</summary>
		public object DefaultValue { get; set; }

		/// <summary>The member's object is not made: its content is read into the object the member holds.</summary>
		public bool ReadContentOnly { get; set; }

		/// <summary>The name under which the member is stored (default: the member's name).</summary>
		public string Alias { get; set; }

		/// <summary>Other names the member is read from.</summary>
		public string[] AlternateAliases { get; set; }

		/// <summary>The share of progress that the member takes. Default 1.</summary>
		public float ProgressWeight { get; set; } = 1.0f;

		/// <summary>A serializer type that writes this member instead of the default one.</summary>
		public Type OverrideSerializer { get; set; }

		/// <summary>A deserializer type that reads this member instead of the default one.</summary>
		public Type OverrideDeserializer { get; set; }

		/// <summary>A content deserializer type that reads this member's content instead of the default one.</summary>
		public Type OverrideContentDeserializer { get; set; }

		public ReadFlags ReadFlags { get; set; }

		public WriteFlags WriteFlags { get; set; }
	}

	/// <summary>
	/// Tells how reflective serialization treats a type's members: Explicit means only members marked [Serialize].
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
	public class ReflectiveSerialization : Attribute
	{
		public bool Explicit { get; set; }

		/// <summary>The default constructor is run before members are read. Default true.</summary>
		public bool InvokeDefaultConstructor { get; set; } = true;
	}

	/// <summary>
	/// Like <see cref="ReflectiveSerialization"/>, for types whose content is read into an existing object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
	public class SerializeContentAttribute : ReflectiveSerialization
	{
		/// <summary>The name of the type when it is written polymorphically.</summary>
		public string TypeName { get; set; }
	}

	/// <summary>
	/// Objects of the type that are met more than once are written once and referenced after.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
	public class TrackMultipleReferencesAttribute : SerializerSpecificAttribute
	{ }
}
