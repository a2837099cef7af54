/*
 * Declares the records the serializer uses to describe how a type is written and read: the
 * per-type method lists and options, the members that reflective reading and writing cover, and
 * settings for each field or property. A writing member has one Alias, while a reading member has
 * a list of Aliases, so reading can match more than one name. Reading members also add Optional,
 * DefaultValue and ReadContentOnly. Every member can carry a specific override typed to this
 * serializer family's interfaces, or a generic override from Halfling.Serialization.Generic.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.Base
{
	public abstract partial class BaseSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>
	{
		#region Serialization infos

		/// <summary>How objects of a type are written: the methods to try in order, and the type's options.</summary>
		partial class SerializationInfo
		{
			public SerializationMethod[] SerializationMethods;
			public bool TrackMultipleReferences;
			public bool DisableNullSerialization;
			public FieldInfo ObjectSaverField;
		}

		/// <summary>The members that reflective serialization writes.</summary>
		partial class SerializationReflectionInfo
		{
			public FieldSerializationInfo[] ReflectiveSerialFields;
			public PropertySerializationInfo[] ReflectiveSerialProperties;
			public bool CanReflectiveWrite;
		}

		partial class FieldSerializationInfo
		{
			public FieldInfo Field;
			public WriteFlags WriteFlags;
			public float Weight;
			public string Alias;
			/// <summary>
			/// The specific override uses this serializer family's serializer interface; the
			/// generic one is not tied to TSerializer.
			/// </summary>
			public TIBaseSerializer OverrideSpecificSerializer;
			public IGenericSerializer OverrideGenericSerializer;
		}

		partial class PropertySerializationInfo
		{
			public PropertyInfo Property;
			public WriteFlags WriteFlags;
			public float Weight;
			public string Alias;
			public TIBaseSerializer OverrideSpecificSerializer;
			public IGenericSerializer OverrideGenericSerializer;
		}

		#endregion

		#region Deserialization infos

		/// <summary>How objects of a type are read: the methods to try in order, and the type's options.</summary>
		partial class DeserializationInfo
		{
			public DeserializationMethod[] DeserializationMethods;
			/// <summary>
			/// Content methods fill an existing object rather than creating one, matching
			/// ReadContent.
			/// </summary>
			public ContentDeserializationMethod[] ContentDeserializationMethods;
			public ConstructorInfo DefaultConstructor;
			public bool TrackMultipleReferences;
			/// <summary>[DeserializeOnceAndSave]: a source is read once per serializer; later reads give the same object.</summary>
			public bool Store;
			public bool DisableNullSerialization;
			public FieldInfo ObjectSaverField;
		}

		/// <summary>The members that reflective deserialization reads.</summary>
		partial class DeserializationReflectionInfo
		{
			public FieldDeserializationInfo[] ReflectiveSerialFields;
			public PropertyDeserializationInfo[] ReflectiveSerialProperties;
			public bool CanReflectiveRead;
		}

		partial class FieldDeserializationInfo
		{
			public FieldInfo Field;
			public ReadFlags ReadFlags;
			public float Weight;
			public List<string> Aliases;
			public bool Optional;
			/// <summary>
			/// Held as object, so a value-type default is boxed.
			/// </summary>
			public object DefaultValue;
			public bool ReadContentOnly;
			/// <summary>
			/// Each member has both plain and content override pairs, because ReadContentOnly picks
			/// between reading a new value and filling the current one.
			/// </summary>
			public TIBaseDeserializer OverrideSpecificDeserializer;
			public IGenericDeserializer OverrideGenericDeserializer;
			public TIBaseContentDeserializer OverrideSpecificContentDeserializer;
			public IGenericContentDeserializer OverrideGenericContentDeserializer;
		}

		partial class PropertyDeserializationInfo
		{
			/// <summary>
			/// Mirrors FieldDeserializationInfo, but for a PropertyInfo.
			/// </summary>
			public PropertyInfo Property;
			public ReadFlags ReadFlags;
			public float Weight;
			public List<string> Aliases;
			public bool Optional;
			public object DefaultValue;
			public bool ReadContentOnly;
			public TIBaseDeserializer OverrideSpecificDeserializer;
			public IGenericDeserializer OverrideGenericDeserializer;
			public TIBaseContentDeserializer OverrideSpecificContentDeserializer;
			public IGenericContentDeserializer OverrideGenericContentDeserializer;
		}

		#endregion
	}
}
