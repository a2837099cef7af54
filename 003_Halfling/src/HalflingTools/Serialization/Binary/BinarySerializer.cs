using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.Binary
{
  /// <summary>
  ///   Serializes and deserializes objects to and from binary streams, using a combination of data-only classes and
  ///   custom serializers.
  /// </summary>
  public class BinarySerializer
  {
    /// <summary>
    ///   Holds information about an object's serialization. To save time when serializing multiple objects of the same
    ///   type, we extract information ahead of time and store it for future use.
    /// </summary>
    private class SerializationInfo
    {
      /// <summary>
      ///   A custom serializer for use with the object's type, or null.
      /// </summary>
      public IBinarySerializer CustomSerializer;

      /// <summary>
      ///   Whether or not the object implements IBinarySerializable, and can use its own serializer.
      /// </summary>
      public bool ImplementsIBinarySerializable;

      /// <summary>
      ///   If specified, deserialize using this type instead.
      /// </summary>
      public Type DeserializeAsType;

      /// <summary>
      ///   Whether or not the object can be reflective-serialized.
      /// </summary>
      public bool CanReflectiveWrite;

      /// <summary>
      ///   Fields that can and should be reflective-serialized.
      /// </summary>
      public FieldSerializationInfo[] ReflectiveSerialFields;


      /// <summary>
      ///   Properties that can and should be reflective-serialized.
      /// </summary>
      public PropertySerializationInfo[] ReflectiveSerialProperties;
    }

    private class FieldSerializationInfo
    {
      public FieldInfo Field;
      public float     Weight;
      public bool      ForceReflective;
    }

    private class PropertySerializationInfo
    {
      public PropertyInfo Property;
      public float        Weight;
      public bool         ForceReflective;
    }

    private class DeserializationInfo
    {
      /// <summary>
      ///   A custom deserializer for use with the object's type, or null.
      /// </summary>
      public IBinaryDeserializer CustomDeserializer;

      /// <summary>
      ///   The constructor used to construct the object, or null.
      /// </summary>
      public ConstructorInfo Constructor;

      /// <summary>
      ///   The number of parameters the above constructor takes.
      /// </summary>
      public int ConstructorParameterCount;

      /// <summary>
      ///   If specified, deserialize using this type instead.
      /// </summary>
      public Type DeserializeAsType;

      /// <summary>
      ///   Whether or not the object can be reflective-deserialized.
      /// </summary>
      public bool CanReflectiveRead;

      /// <summary>
      ///   Fields that can and should be reflective-deserialized.
      /// </summary>
      public FieldDeserializationInfo[] ReflectiveSerialFields;


      /// <summary>
      ///   Properties that can and should be reflective-deserialized.
      /// </summary>
      public PropertyDeserializationInfo[] ReflectiveSerialProperties;


      /// <summary>
      ///   The default constructor, if it should be invoked on an object during reflective-deserialization.
      /// </summary>
      public ConstructorInfo ReflectiveDefaultConstructor;

      /// <summary>
      ///   Whether or not the object type implements IAfterReflectiveDeserialize.
      /// </summary>
      public bool ImplementsAutoDeserializable;
    }

    private class FieldDeserializationInfo
    {
      public FieldInfo Field;
      public float     Weight;
      public bool      ForceReflective;
    }

    private class PropertyDeserializationInfo
    {
      public PropertyInfo Property;
      public float        Weight;
      public bool         ForceReflective;
    }


    private const BindingFlags BINDING_FLAGS = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    private readonly BinarySerializer _baseSerializer;
    private readonly GenericSerializer _genericSerializer;


    /// <summary>
    ///   Constructs a new BinarySerializer.
    /// </summary>
    public BinarySerializer()
      : this(new GenericSerializer())
    {
    }

    /// <summary>
    ///   Constructs a new BinarySerializer.
    /// </summary>
    /// <param name="genericSerializer">The GenericSerializer to associate this serializer with, if any.</param>
    public BinarySerializer(GenericSerializer genericSerializer)
      : this(true, genericSerializer)
    {
    }


    private readonly List<IBinarySerializer> _customSerializers = new List<IBinarySerializer>();
    private readonly List<IBinaryDeserializer> _customDeserializers = new List<IBinaryDeserializer>();

    private readonly Dictionary<Type, SerializationInfo> _serializationInfos =
      new Dictionary<Type, SerializationInfo>();


    /// <summary>
    ///   A private dictionary that maps type to construction/serialization information.
    /// </summary>
    private readonly Dictionary<Type, DeserializationInfo> _deserializationInfos =
      new Dictionary<Type, DeserializationInfo>();


    /// <summary>
    ///   Constructs a new BinarySerializer to be used as a proxy for another BinarySerializer instance.
    /// </summary>
    public BinarySerializer(BinarySerializer baseSerializer,
      GenericSerializer genericSerializer)
    {
      _baseSerializer = baseSerializer;
      _genericSerializer = genericSerializer;
    }

    /// <summary>
    ///   Creates a BinarySerialize with no default serializers/deserializers.
    /// </summary>
    public static BinarySerializer MakeWithoutDefaults(GenericSerializer genericSerializer)
    {
      return new BinarySerializer(false, genericSerializer);
    }


    /// <summary>
    ///   Constructs a new BinarySerializer.
    /// </summary>
    /// <param name="registerDefaults">
    ///   Whether or not to register the default serializers/deserializers in DefaultSerializerAttribute.GetDefaultSerializers.
    /// </param>
    /// <param name="genericSerializer">The GenericSerializer to associate this serializer with, if any.</param>
    protected BinarySerializer(bool registerDefaults,
      GenericSerializer genericSerializer)
    {
      _genericSerializer = genericSerializer;
      if (registerDefaults)
        // Register all default serializers/deserializers.
      {
        foreach (IBinarySerializer serializer in DefaultSerializerAttribute.GetDefaultSerializers<IBinarySerializer>())
        {
          RegisterCustomSerializer(serializer);
        }
        foreach (
          IBinaryDeserializer deserializer in DefaultSerializerAttribute.GetDefaultSerializers<IBinaryDeserializer>())
        {
          RegisterCustomDeserializer(deserializer);
        }
      }
    }


    /// <summary>
    ///   Writes an object to a stream.
    /// </summary>
    /// <param name="writer">The stream to write the object to.</param>
    /// <param name="obj">The object to write.</param>
    /// <param name="skipCustomSerializer">
    ///   TRUE to skip any registered custom serializers, FALSE to allow them.
    ///   If no IBinarySerializable method was used, this will be ignored.
    /// </param>
    /// <param name="skipSelfSerializer">
    ///   TRUE to skip an object's self-serializer (i.e., skip IBinarySerializable methods), FALSE to allow them.
    /// </param>
    /// <param name="progressTracker">
    ///   An optional ProgressTracker to update during the serialization.
    /// </param>
    public void Write(BinaryWriter writer, object obj, bool skipCustomSerializer = false,
      bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");
      if (obj == null)
        throw new ArgumentNullException("obj");

      Write(this, writer, obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker, 1.0f, null);
    }


    /// <summary>
    ///   Writes an object to a stream, using a specific type to serialize it as.
    /// </summary>
    /// <param name="writer">The stream to write the object to.</param>
    /// <param name="obj">The object to write.</param>
    /// <param name="type">The type of the object to use when serializing.</param>
    /// <param name="skipCustomSerializer">
    ///   True to skip any registered custom serializers, FALSE to allow them.
    ///   If no BinarySerializable method was used, this will be ignored.
    /// </param>
    /// <param name="skipSelfSerializer">
    ///   TRUE to skip an object's self-serializer (i.e., skip IBinarySerializable methods), FALSE to allow them.
    /// </param>
    /// <param name="progressTracker">
    ///   An optional ProgressTracker to update during the serialization.
    /// </param>
    public void Write(BinaryWriter writer, object obj, Type type, bool skipCustomSerializer = false,
      bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");
      if (type == null)
        throw new ArgumentNullException("type");

      Write(this, writer, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker, 1.0f, null);
    }

    /// <summary>
    ///   Writes an object to a byte array.
    /// </summary>
    /// <param name="obj">The object to write.</param>
    /// <param name="skipCustomSerializer">
    ///   True to skip any registered custom serializers, FALSE to allow them.
    ///   If no BinarySerializable method was used, this will be ignored.
    /// </param>
    /// <param name="skipSelfSerializer">
    ///   TRUE to skip an object's self-serializer (i.e., skip IBinarySerializable methods), FALSE to allow them.
    /// </param>
    /// <param name="progressTracker">
    ///   An optional ProgressTracker to update during the serialization.
    /// </param>
    /// <returns>The object, as written in binary code.</returns>
    public byte[] Write(object obj, bool skipCustomSerializer = false, bool skipSelfSerializer = false,
      ProgressTracker progressTracker = null)
    {
      if (obj == null)
        throw new ArgumentNullException("obj");

      return Write(obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker);
    }

    /// <summary>
    ///   Writes an object to a byte array, using a specific type to serialize it as.
    /// </summary>
    /// <param name="obj">The object to write.</param>
    /// <param name="type">The type of the object to use when serializing.</param>
    /// <param name="skipCustomSerializer">
    ///   True to skip any registered custom serializers, FALSE to allow them.
    ///   If no BinarySerializable method was used, this will be ignored.
    /// </param>
    /// <param name="skipSelfSerializer">
    ///   TRUE to skip an object's self-serializer (i.e., skip IBinarySerializable methods), FALSE to allow them.
    /// </param>
    /// <param name="progressTracker">
    ///   An optional ProgressTracker to update during the serialization.
    /// </param>
    /// <returns>The object, as written in binary code.</returns>
    public byte[] Write(object obj, Type type, bool skipCustomSerializer = false, bool skipSelfSerializer = false,
      ProgressTracker progressTracker = null)
    {
      if (type == null)
        throw new ArgumentNullException("type");

      MemoryStream stream = new MemoryStream();
      BinaryWriter writer = new BinaryWriter(stream);

      Write(writer, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);

      return stream.ToArray();
    }


    /// <summary>
    ///   Reflectively writes an object to a stream, ignoring any IBinarySerializable methods it may or may not have. Note
    ///   that
    ///   this method DOES NOT ignore custom serializers that may be registered with this instance.
    /// </summary>
    /// <param name="writer">The stream to write the object to.</param>
    /// <param name="obj">The object to write.</param>
    /// <param name="progressTracker">
    ///   An optional ProgressTracker to update during the serialization.
    /// </param>
    public void ReflectiveWrite(BinaryWriter writer, object obj, ProgressTracker progressTracker = null)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");
      if (obj == null)
        throw new ArgumentNullException("obj");

      ReflectiveWrite(this, writer, obj, GetSerializationInfo(obj.GetType()), progressTracker);
    }


    /// <summary>
    ///   Reads an object of a specified type from a stream.
    /// </summary>
    /// <param name="reader">The stream to read from.</param>
    /// <param name="type">The type of the object to read.</param>
    /// <param name="skipCustomDeserializer">
    ///   True to skip any registered custom deserializers, FALSE to allow them.
    ///   If no IBinaryDeserializable method was used, this will be ignored.
    /// </param>
    /// <param name="skipSelfDeserializer">
    ///   TRUE to skip an object's self-deserializer (i.e., a deserializing constructor or
    ///   IBinaryDeserializable methods), FALSE to allow them.
    /// </param>
    /// <param name="progressTracker">
    ///   An optional ProgressTracker to update during the deserialization.
    /// </param>
    /// <returns>The object read from the stream.</returns>
    public object Read(BinaryReader reader, Type type, bool skipCustomDeserializer = false,
      bool skipSelfDeserializer = false, ProgressTracker progressTracker = null)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");
      if (type == null)
        throw new ArgumentNullException("type");

      return Read(this, reader, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker, 1.0f, null);
    }

    /// <summary>
    ///   Reads an object of a specified type from a stream.
    /// </summary>
    /// <typeparam name="T">The type of the object to read.</typeparam>
    /// <param name="reader">The stream to read from.</param>
    /// <param name="skipCustomDeserializer">
    ///   True to skip any registered custom deserializers, FALSE to allow them.
    ///   If no IBinaryDeserializable method was used, this will be ignored.
    /// </param>
    /// <param name="skipSelfDeserializer">
    ///   TRUE to skip an object's self-deserializer (i.e., a deserializing constructor or
    ///   IBinaryDeserializable methods), FALSE to allow them.
    /// </param>
    /// <returns>The object read from the stream.</returns>
    public T Read<T>(BinaryReader reader, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false,
      ProgressTracker progressTracker = null)
    {
      return (T) Read(reader, typeof (T), skipCustomDeserializer, skipSelfDeserializer, progressTracker);
    }


    /// <summary>
    ///   Reads an object of a specified type from a byte array.
    /// </summary>
    /// <param name="bytes">A byte[] representing the object's serialized code.</param>
    /// <param name="type">The type of the object to read.</param>
    /// <param name="skipCustomDeserializer">
    ///   True to skip any registered custom deserializers, FALSE to allow them.
    ///   If no IBinaryDeserializable method was used, this will be ignored.
    /// </param>
    /// <param name="skipSelfDeserializer">
    ///   TRUE to skip an object's self-deserializer (i.e., a deserializing constructor or
    ///   IBinaryDeserializable methods), FALSE to allow them.
    /// </param>
    /// <param name="progressTracker">
    ///   An optional ProgressTracker to update during the deserialization.
    /// </param>
    /// <returns>The object read from the stream.</returns>
    public object Read(byte[] bytes, Type type, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false,
      ProgressTracker progressTracker = null)
    {
      if (bytes == null)
        throw new ArgumentNullException("bytes");

      MemoryStream stream = new MemoryStream(bytes);
      BinaryReader reader = new BinaryReader(stream);

      return Read(reader, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker);
    }

    /// <summary>
    ///   Reads an object of a specified type from a byte array.
    /// </summary>
    /// <typeparam name="T">The type of the object to read.</typeparam>
    /// <param name="bytes">A byte[] representing the object's serialized code.</param>
    /// <param name="skipCustomDeserializer">
    ///   True to skip any registered custom deserializers, FALSE to allow them.
    ///   If no IBinaryDeserializable method was used, this will be ignored.
    /// </param>
    /// <param name="skipSelfDeserializer">
    ///   TRUE to skip an object's self-deserializer (i.e., a deserializing constructor or
    ///   IBinaryDeserializable methods), FALSE to allow them.
    /// </param>
    /// <param name="progressTracker">
    ///   An optional ProgressTracker to update during the deserialization.
    /// </param>
    /// <returns>The object read from the stream.</returns>
    public T Read<T>(byte[] bytes, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false,
      ProgressTracker progressTracker = null)
    {
      return (T) Read(bytes, typeof (T), skipCustomDeserializer, skipSelfDeserializer, progressTracker);
    }


    /// <summary>
    ///   Reflectively reads an object from a stream into a target object, ignoring any IBinaryDeserializable methods the
    ///   target
    ///   may have. Note that
    ///   this method DOES NOT ignore any custom deserializers that may be registered with this instance.
    /// </summary>
    /// <param name="reader">The stream to read from.</param>
    /// <param name="target">The object instance to read into.</param>
    /// <param name="progressTracker">
    ///   An optional ProgressTracker to update during the deserialization.
    /// </param>
    /// <returns>The object read from the stream.</returns>
    public T ReflectiveRead<T>(BinaryReader reader, T target, ProgressTracker progressTracker = null)
    {
      if (target == null)
        throw new ArgumentNullException("target");
      if (reader == null)
        throw new ArgumentNullException("reader");

      return (T)
        ReflectiveRead(this, reader, target, GetDeserializationInfo(target.GetType()),
          progressTracker);
    }


    /// <summary>
    ///   Registers a custom serializer with this BinarySerializer instance.
    /// </summary>
    /// <param name="s">The serializer to register.</param>
    public void RegisterCustomSerializer(IBinarySerializer s)
    {
      _customSerializers.Add(s);

      foreach (Type type in _serializationInfos.Keys)
      {
        SerializationInfo info = _serializationInfos[type];
        if (info.CustomSerializer == null && s.CanWrite(type))
          info.CustomSerializer = s;
      }
    }

    /// <summary>
    ///   Registers a custom deserializer with this BinarySerializer instance.
    /// </summary>
    /// <param name="d">The deserializer to register.</param>
    public void RegisterCustomDeserializer(IBinaryDeserializer d)
    {
      _customDeserializers.Add(d);

      foreach (Type type in _deserializationInfos.Keys)
      {
        DeserializationInfo info = _deserializationInfos[type];
        if (info.CustomDeserializer == null && d.CanRead(type))
          info.CustomDeserializer = d;
      }
    }


    /// <summary>
    ///   Returns a new serializer based off this one, but with added custom serializers. This new serializer is for
    ///   temporary
    ///   use only and will not fetch new custom serializers added to its proxied base.
    /// </summary>
    /// <param name="customSerializers">An array of serializers to append.</param>
    /// <returns>A new custom serializer with which to serialize objects.</returns>
    public BinarySerializer GetSerializerWithCustomSerializers(params IBinarySerializer[] customSerializers)
    {
      if (customSerializers == null)
        throw new ArgumentNullException("customSerializers");
      if (customSerializers.Length == 0)
        // No custom serializers supplied, return this instance.
      {
        return this;
      }

      BinarySerializer temp = new BinarySerializer(this, null);
      foreach (IBinarySerializer s in customSerializers)
      {
        temp.RegisterCustomSerializer(s);
      }

      return temp;
    }

    /// <summary>
    ///   Returns a new serializer based off this one, but with added custom serializers. This new serializer is for
    ///   temporary
    ///   use only and will not fetch new custom serializers added to its proxied base.
    /// </summary>
    /// <param name="customSerializers">An array of serializers to append.</param>
    /// <returns>A new custom serializer with which to serialize objects.</returns>
    public BinarySerializer GetSerializerWithCustomSerializers(params IGenericSerializer[] customSerializers)
    {
      if (customSerializers == null)
        throw new ArgumentNullException("customSerializers");
      if (customSerializers.Length == 0)
        // No custom serializers supplied, return this instance.
      {
        return this;
      }

      GenericSerializer temp = GenericSerializer.MakeWithoutDefaults();
      foreach (IGenericSerializer s in customSerializers)
      {
        temp.RegisterCustomSerializer(s);
      }

      return new BinarySerializer(this, temp);
    }

    /// <summary>
    ///   Returns a new serializer based off this one, but with added custom deserializers. This new serializer is for
    ///   temporary
    ///   use only and will not fetch new custom deserializers added to its proxied base.
    /// </summary>
    /// <param name="customDeserializers">An array of deserializers to append.</param>
    /// <returns>A new custom serializer with which to serialize objects.</returns>
    public BinarySerializer GetSerializerWithCustomDeserializers(params IBinarySerializer[] customDeserializers)
    {
      if (customDeserializers == null)
        throw new ArgumentNullException("customDeserializers");
      if (customDeserializers.Length == 0)
        // No custom deserializers supplied, return this instance.
      {
        return this;
      }

      BinarySerializer temp = new BinarySerializer(this, null);
      foreach (IBinarySerializer s in customDeserializers)
      {
        temp.RegisterCustomSerializer(s);
        IBinaryDeserializer d = s as IBinaryDeserializer;
        if (d != null)
          temp.RegisterCustomDeserializer(d);
      }

      return temp;
    }

    /// <summary>
    ///   Returns a new serializer based off this one, but with added custom deserializers. This new serializer is for
    ///   temporary
    ///   use only and will not fetch new custom deserializers added to its proxied base.
    /// </summary>
    /// <param name="customDeserializers">An array of deserializers to append.</param>
    /// <returns>A new custom serializer with which to serialize objects.</returns>
    public BinarySerializer GetSerializerWithCustomDeserializers(params IGenericDeserializer[] customDeserializers)
    {
      if (customDeserializers == null)
        throw new ArgumentNullException("customDeserializers");
      if (customDeserializers.Length == 0)
        // No custom deserializers supplied, return this instance.
      {
        return this;
      }

      GenericSerializer temp = GenericSerializer.MakeWithoutDefaults();
      foreach (IGenericDeserializer d in customDeserializers)
      {
        temp.RegisterCustomDeserializer(d);
      }

      return new BinarySerializer(this, temp);
    }


    /// <summary>
    ///   Writes an object to a BinaryWriter.
    /// </summary>
    /// <param name="s">The BinarySerializer to use when serializing sub-elements.</param>
    /// <param name="writer">The writer to use.</param>
    /// <param name="obj">The object to serialize.</param>
    /// <param name="type">The type of the object to use when serializing it.</param>
    /// <param name="skipCustomSerializer">
    ///   True to skip any registered custom serializers, FALSE to allow them.
    ///   If no BinarySerializable method was used, this will be ignored.
    /// </param>
    /// <param name="skipSelfSerializer">
    ///   TRUE to skip an object's self-serializer (i.e., skip IBinarySerializable methods), FALSE to allow them.
    /// </param>
    /// <param name="progressTracker">An optional progress tracker.</param>
    /// <param name="weight">The weight of this serializer's progress, in relation to its parent.</param>
    /// <param name="sliceName">The name of the progress slice being serialized.</param>
    private void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, bool skipCustomSerializer,
      bool skipSelfSerializer, ProgressTracker progressTracker, float weight, string sliceName)
    {
      SerializationInfo info = GetSerializationInfo(type);

      try
      {
        if (progressTracker != null)
          progressTracker.PushSlice(weight, 1.0f, sliceName);


        if (!skipCustomSerializer && info.CustomSerializer != null)
          info.CustomSerializer.Write(s, writer, obj, type, progressTracker);

        else if (!skipCustomSerializer & _genericSerializer != null && _genericSerializer.HasCustomSerializer(type))
          _genericSerializer.UseCustomSerializer(new BinarySerialWriter(writer, s), obj, type, progressTracker);

        else if (_baseSerializer != null)
          _baseSerializer.Write(s, writer, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker, 1.0f,
            null);

        else if (!skipSelfSerializer && info.ImplementsIBinarySerializable)
        {
          if (obj == null)
            throw new SerializeException("Cannot use an object's self-serializer with null objects.");

          ((IBinarySerializable) obj).WriteTo(s, writer, progressTracker);
        }

        else if (!skipSelfSerializer && _genericSerializer != null && _genericSerializer.HasSelfSerializer(type))
        {
          if (obj == null)
            throw new SerializeException("Cannot use an object's self-serializer with null objects.");

          _genericSerializer.UseSelfSerializer(new BinarySerialWriter(writer, s), obj, progressTracker);
        }

        else if (info.CanReflectiveWrite)
          ReflectiveWrite(s, writer, obj, info, progressTracker);

        else if (info.DeserializeAsType != null && info.DeserializeAsType.IsInstanceOfType(obj))
          Write(s, writer, obj, info.DeserializeAsType, skipCustomSerializer, skipSelfSerializer, progressTracker, 1.0f,
            null);

        else
          throw new SerializeException("Serialization of objects of type " + type.Name +
                                       " to binary streams is not supported.");
      }
      catch (SerializeException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new SerializeException("Serialization to binary stream failed.", e);
      }
      finally
      {
        if (progressTracker != null)
          progressTracker.PopSlice();
      }
    }


    /// <summary>
    ///   Reflectively writes an object to a BinaryWriter.
    /// </summary>
    /// <param name="s">The BinarySerializer to use when serializing sub-elements.</param>
    /// <param name="writer">The writer to use.</param>
    /// <param name="obj">The object to serialize.</param>
    /// <param name="si">The serialization info to use.</param>
    /// <param name="progressTracker">An optional progress tracker.</param>
    private static void ReflectiveWrite(BinarySerializer s, BinaryWriter writer, object obj,
      SerializationInfo si, ProgressTracker progressTracker)
    {
      if (obj == null)
        throw new SerializeException("Cannot reflective-serialize null objects.");

      try
      {
        if (progressTracker != null)
          progressTracker.PushSlice(1.0f,
            GetTotalWeights(si.ReflectiveSerialFields) + GetTotalWeights(si.ReflectiveSerialProperties), null);


        foreach (FieldSerializationInfo fieldInfo in si.ReflectiveSerialFields)
        {
          object fieldValue = fieldInfo.Field.GetValue(obj);

          if (fieldInfo.ForceReflective)
          {
            if (fieldValue == null)
              throw new SerializeException("ForceReflective was set to true but the object's '" +
                                           fieldInfo.Field.Name + "' field was null.");

            s.ReflectiveWrite(writer, fieldValue, progressTracker);
          }
          else
            s.Write(s, writer, fieldValue, fieldInfo.Field.FieldType, false, false, progressTracker, fieldInfo.Weight,
              fieldInfo.Field.Name);
        }

        foreach (PropertySerializationInfo propInfo in si.ReflectiveSerialProperties)
        {
          if (propInfo.Property.CanRead)
          {
            object propValue = propInfo.Property.GetValue(obj);

            if (propInfo.ForceReflective)
            {
              if (propValue == null)
                throw new SerializeException("ForceReflective was set to true but the object's '" +
                                             propInfo.Property.Name + "' property was null.");

              s.ReflectiveWrite(writer, propValue, progressTracker);
            }
            else
              s.Write(s, writer, propValue, propInfo.Property.PropertyType, false, false, progressTracker,
                propInfo.Weight, propInfo.Property.Name);
          }
        }
      }
      catch (SerializeException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new SerializeException("Serialization to binary stream failed.", e);
      }
      finally
      {
        if (progressTracker != null)
          progressTracker.PopSlice();
      }
    }


    /// <summary>
    ///   Reads an object from a BinaryReader.
    /// </summary>
    /// <param name="s">The BinarySerializer instance to pass to deserializing constructors.</param>
    /// <param name="reader">The reader to use when reading the object.</param>
    /// <param name="type">The type of the object to use.</param>
    /// <param name="skipCustomDeserializer">
    ///   True to skip any registered custom deserializers, FALSE to allow them.
    ///   If no IBinaryDeserializable method was used, this will be ignored.
    /// </param>
    /// <param name="skipSelfDeserializer">
    ///   TRUE to skip an object's self-deserializer (i.e., a deserializing constructor or
    ///   IBinaryDeserializable methods), FALSE to allow them.
    /// </param>
    /// <param name="progressTracker">An optional progress tracker.</param>
    /// <param name="weight">The weight of this serializer's progress, in relation to its parent.</param>
    /// <param name="sliceName">The name of the progress slice being deserialized.</param>
    /// <returns>The deserialized object.</returns>
    private object Read(BinarySerializer s, BinaryReader reader, Type type, bool skipCustomDeserializer,
      bool skipSelfDeserializer, ProgressTracker progressTracker, float weight, string sliceName)
    {
      object obj;

      try
      {
        if (progressTracker != null)
          progressTracker.PushSlice(weight, 1.0f, sliceName);

        DeserializationInfo info = GetDeserializationInfo(type);

        if (!skipCustomDeserializer && info.CustomDeserializer != null)
          obj = info.CustomDeserializer.Read(s, reader, type, progressTracker);

        else if (!skipCustomDeserializer && _genericSerializer != null && _genericSerializer.HasCustomDeserializer(type))
          obj = _genericSerializer.UseCustomDeserializer(new BinarySerialReader(reader, s), type, progressTracker);

        else if (_baseSerializer != null)
          obj = _baseSerializer.Read(s, reader, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker,
            1.0f, null);

        else if (info.DeserializeAsType != null)
          obj = Read(s, reader, info.DeserializeAsType, false, false, progressTracker, 1.0f, null);

        else if (!skipSelfDeserializer && info.Constructor != null)
        {
          if (info.ConstructorParameterCount == 3)
          {
            obj = info.Constructor.Invoke(new object[] {s, reader, progressTracker});
          }
          else
          {
            obj = info.Constructor.Invoke(new object[] {s, reader});
          }
        }

        else if (!skipSelfDeserializer && _genericSerializer != null && _genericSerializer.HasSelfDeserializer(type))
          obj = _genericSerializer.UseSelfDeserializer(new BinarySerialReader(reader, s), type, progressTracker);

        else if (info.CanReflectiveRead)
        {
          if (info.ReflectiveDefaultConstructor != null)
            obj = info.ReflectiveDefaultConstructor.Invoke(new object[0]);
          else
            obj = FormatterServices.GetSafeUninitializedObject(type);

          obj = ReflectiveRead(s, reader, obj, info, progressTracker);

          if (info.ImplementsAutoDeserializable)
            ((IAfterReflectiveDeserialize) obj).AfterReflectiveDeserialize();
        }

        else
          throw new DeserializeException("Deserialization of objects of type " + type.FullName +
                                         " from binary streams is not supported.");
      }
      catch (DeserializeException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new DeserializeException("Deserialization from binary stream failed.", e);
      }
      finally
      {
        if (progressTracker != null)
          progressTracker.PopSlice();
      }

      return obj;
    }

    /// <summary>
    ///   Reflectively fill an existing object with values read from a BinaryReader.
    /// </summary>
    /// <param name="s">The BinarySerializer instance to pass to deserializing constructors.</param>
    /// <param name="reader">The reader to use when reading the object.</param>
    /// <param name="target">The object instance to read into.</param>
    /// <param name="di">Deserialization information.</param>
    /// <param name="progressTracker">An optional progress tracker.</param>
    /// <returns>The object that was filled by this reader.</returns>
    private static object ReflectiveRead(BinarySerializer s, BinaryReader reader, object target,
      DeserializationInfo di, ProgressTracker progressTracker)
    {
      if (target == null)
        throw new ArgumentNullException("target", "Cannot fill null objects.");

      try
      {
        if (progressTracker != null)
          progressTracker.PushSlice(1.0f,
            GetTotalWeights(di.ReflectiveSerialFields) + GetTotalWeights(di.ReflectiveSerialProperties), null);

        foreach (FieldDeserializationInfo fieldInfo in di.ReflectiveSerialFields)
        {
          if (fieldInfo.ForceReflective)
          {
            object fieldTarget = fieldInfo.Field.GetValue(target);
            if (fieldTarget == null)
              throw new DeserializeException("ForceReflective was set to true but the object's '" +
                                             fieldInfo.Field.Name + "' field was null.");

            s.ReflectiveRead(reader, fieldTarget, progressTracker);
          }
          else
          {
            fieldInfo.Field.SetValue(target,
              s.Read(s, reader, fieldInfo.Field.FieldType, false, false, progressTracker, fieldInfo.Weight,
                fieldInfo.Field.Name));
          }
        }

        foreach (PropertyDeserializationInfo propInfo in di.ReflectiveSerialProperties)
        {
          if (propInfo.Property.CanWrite)
          {
            if (propInfo.ForceReflective)
            {
              object propTarget = propInfo.Property.GetValue(target);
              if (propTarget == null)
                throw new DeserializeException("ForceReflective was set to true but the object's '" +
                                               propInfo.Property.Name + "' field was null.");

              s.ReflectiveRead(reader, propTarget, progressTracker);
            }
            else
              propInfo.Property.SetValue(target,
                s.Read(s, reader, propInfo.Property.PropertyType, false, false, progressTracker, propInfo.Weight,
                  propInfo.Property.Name), null);
          }
        }
      }
      catch (DeserializeException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new DeserializeException("Deserialization from binary stream failed.", e);
      }
      finally
      {
        if (progressTracker != null)
          progressTracker.PopSlice();
      }

      return target;
    }

    /// <summary>
    ///   Returns information related to the serialization of objects of a given type. If data about the type has already
    ///   been extracted, this method returns that data, otherwise it extracts data and stores it for future usage.
    /// </summary>
    /// <param name="type">The type to get serialization information for.</param>
    /// <returns>Information about serializing the given type.</returns>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private SerializationInfo GetSerializationInfo(Type type)
    {
      SerializationInfo info;

      if (_serializationInfos.TryGetValue(type, out info))
        return info;

      info = new SerializationInfo();
      info.CustomSerializer = GetCustomSerializer(type);
      info.ImplementsIBinarySerializable = typeof (IBinarySerializable).IsAssignableFrom(type);


      if (Attribute.IsDefined(type, typeof (DeserializeAsAttribute)))
      {
        DeserializeAsAttribute deserializeAs =
          (DeserializeAsAttribute) Attribute.GetCustomAttribute(type, typeof (DeserializeAsAttribute));
        info.DeserializeAsType = deserializeAs.Type;
      }
      else
        info.DeserializeAsType = null;



      List<Type> allTypes = GetAllTypes(type);


      ReflectiveSerializableAttribute deprecatedRsa =
        (ReflectiveSerializableAttribute) Attribute.GetCustomAttribute(type, typeof (ReflectiveSerializableAttribute));
      ReflectiveBinarySerializableAttribute rsa =
        (ReflectiveBinarySerializableAttribute) Attribute.GetCustomAttribute(type,
          typeof (ReflectiveBinarySerializableAttribute));


      bool isExplicit;
      bool deprecatedExplicit;
      if (rsa != null)
      {
        isExplicit = rsa.Explicit;
        deprecatedExplicit = isExplicit;
      }
      else if (deprecatedRsa != null)
      {
        isExplicit = deprecatedRsa.Explicit;
        deprecatedExplicit = false;
      }
      else
      {
        isExplicit = false;
        deprecatedExplicit = false;
      }



      List<FieldSerializationInfo> srFields = new List<FieldSerializationInfo>();
      foreach (
        FieldInfo field in
          allTypes.SelectMany(t => t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
      {
        if (Attribute.IsDefined(field, typeof (BinarySerialAttribute)))
        {
          BinarySerialAttribute attr = (BinarySerialAttribute) Attribute.GetCustomAttribute(field, typeof (BinarySerialAttribute));
          if (attr.Write)
          {
            FieldSerializationInfo fsi = new FieldSerializationInfo();
            fsi.Field = field;
            fsi.Weight = attr.ProgressWeight;
            fsi.ForceReflective = attr.ForceReflective;
            srFields.Add(fsi);
          }
        }
        else if (!deprecatedExplicit && Attribute.IsDefined(field, typeof (SerialAttribute)))
        {
          SerialAttribute attr = (SerialAttribute) Attribute.GetCustomAttribute(field, typeof (SerialAttribute));
          if (attr.Write)
          {
            FieldSerializationInfo fsi = new FieldSerializationInfo();
            fsi.Field = field;
            fsi.Weight = attr.ProgressWeight;
            fsi.ForceReflective = attr.ForceReflective;
            srFields.Add(fsi);
          }
        }
        else if (!isExplicit && field.IsPublic)
        {
          FieldSerializationInfo fsi = new FieldSerializationInfo();
          fsi.Field = field;
          fsi.Weight = 1.0f;
          fsi.ForceReflective = false;
          srFields.Add(fsi);
        }
      }
      info.ReflectiveSerialFields = srFields.ToArray();

      List<PropertySerializationInfo> srProps = new List<PropertySerializationInfo>();
      foreach (
        PropertyInfo prop in
          allTypes.SelectMany(t => t.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
      {
        if (Attribute.IsDefined(prop, typeof (BinarySerialAttribute)))
        {
          BinarySerialAttribute attr =
            (BinarySerialAttribute) Attribute.GetCustomAttribute(prop, typeof (BinarySerialAttribute));
          if (attr.Write)
          {
            PropertySerializationInfo psi = new PropertySerializationInfo();
            psi.Property = prop;
            psi.Weight = attr.ProgressWeight;
            psi.ForceReflective = attr.ForceReflective;
            srProps.Add(psi);
          }
        }
        else if (!deprecatedExplicit && Attribute.IsDefined(prop, typeof (SerialAttribute)))
        {
          SerialAttribute attr = (SerialAttribute) Attribute.GetCustomAttribute(prop, typeof (SerialAttribute));
          if (attr.Write)
          {
            PropertySerializationInfo psi = new PropertySerializationInfo();
            psi.Property = prop;
            psi.Weight = attr.ProgressWeight;
            psi.ForceReflective = attr.ForceReflective;
            srProps.Add(psi);
          }
        }
        else if (!isExplicit && prop.CanRead && prop.CanWrite && prop.GetMethod.IsPublic &&
                 prop.SetMethod.IsPublic)
        {
          PropertySerializationInfo psi = new PropertySerializationInfo();
          psi.Property = prop;
          psi.Weight = 1.0f;
          psi.ForceReflective = false;
          srProps.Add(psi);
        }
      }
      info.ReflectiveSerialProperties = srProps.ToArray();


      info.CanReflectiveWrite = deprecatedRsa != null || rsa != null || info.ReflectiveSerialFields.Length > 0 ||
                                info.ReflectiveSerialProperties.Length > 0;


      _serializationInfos.Add(type, info);
      return info;
    }

    /// <summary>
    ///   Returns information related to the deserialization of objects of a given type. If data about the type has already
    ///   been extracted, this method returns that data, otherwise it extracts data and stores it for future usage.
    /// </summary>
    /// <param name="type">The type to get deserialization information for.</param>
    /// <returns>Information about deserializing the given type.</returns>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private DeserializationInfo GetDeserializationInfo(Type type)
    {
      DeserializationInfo info;

      if (_deserializationInfos.TryGetValue(type, out info))
        return info;

      info = new DeserializationInfo();
      info.CustomDeserializer = GetCustomDeserializer(type);
      info.Constructor = type.GetConstructor(new[] {typeof (BinarySerializer), typeof (BinaryReader), typeof (ProgressTracker)});
      if (info.Constructor == null)
        info.Constructor = type.GetConstructor(new[] {typeof (BinarySerializer), typeof (BinaryReader)});
      info.ConstructorParameterCount = info.Constructor != null ? info.Constructor.GetParameters().Length : -1;

      if (Attribute.IsDefined(type, typeof (DeserializeAsAttribute)))
      {
        DeserializeAsAttribute deserializeAs =
          (DeserializeAsAttribute) Attribute.GetCustomAttribute(type, typeof (DeserializeAsAttribute));
        info.DeserializeAsType = deserializeAs.Type;
      }
      else
        info.DeserializeAsType = null;

      List<Type> allTypes = GetAllTypes(type);


      ReflectiveSerializableAttribute deprecatedRsa =
        (ReflectiveSerializableAttribute) Attribute.GetCustomAttribute(type, typeof (ReflectiveSerializableAttribute));
      ReflectiveBinarySerializableAttribute rsa =
        (ReflectiveBinarySerializableAttribute) Attribute.GetCustomAttribute(type,
          typeof (ReflectiveBinarySerializableAttribute));

      bool isExplicit;
      bool deprecatedExplicit;
      bool invokeDefaultConstructor;
      if (rsa != null)
      {
        isExplicit = rsa.Explicit;
        deprecatedExplicit = isExplicit;
        invokeDefaultConstructor = rsa.InvokeDefaultConstructor;
      }
      else if (deprecatedRsa != null)
      {
        isExplicit = deprecatedRsa.Explicit;
        deprecatedExplicit = false;
        invokeDefaultConstructor = deprecatedRsa.InvokeDefaultConstructor;
      }
      else
      {
        isExplicit = false;
        deprecatedExplicit = false;
        invokeDefaultConstructor = true;
      }



      List<FieldDeserializationInfo> srFields = new List<FieldDeserializationInfo>();
      foreach (
        FieldInfo field in
          allTypes.SelectMany(t => t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
      {
        if (Attribute.IsDefined(field, typeof (BinarySerialAttribute)))
        {
          BinarySerialAttribute attr = (BinarySerialAttribute) Attribute.GetCustomAttribute(field, typeof (BinarySerialAttribute));
          if (attr.Read)
          {
            FieldDeserializationInfo fdi = new FieldDeserializationInfo();
            fdi.Field = field;
            fdi.Weight = attr.ProgressWeight;
            fdi.ForceReflective = attr.ForceReflective;
            srFields.Add(fdi);
          }
        }
        else if (!deprecatedExplicit && Attribute.IsDefined(field, typeof (SerialAttribute)))
        {
          SerialAttribute attr = (SerialAttribute) Attribute.GetCustomAttribute(field, typeof (SerialAttribute));
          if (attr.Read)
          {
            FieldDeserializationInfo fdi = new FieldDeserializationInfo();
            fdi.Field = field;
            fdi.Weight = attr.ProgressWeight;
            fdi.ForceReflective = attr.ForceReflective;
            srFields.Add(fdi);
          }
        }
        else if (!isExplicit && field.IsPublic)
        {
          FieldDeserializationInfo fdi = new FieldDeserializationInfo();
          fdi.Field = field;
          fdi.Weight = 1.0f;
          fdi.ForceReflective = false;
          srFields.Add(fdi);
        }
      }
      info.ReflectiveSerialFields = srFields.ToArray();

      List<PropertyDeserializationInfo> srProps = new List<PropertyDeserializationInfo>();
      foreach (
        PropertyInfo prop in
          allTypes.SelectMany(t => t.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
      {
        if (Attribute.IsDefined(prop, typeof (BinarySerialAttribute)))
        {
          BinarySerialAttribute attr =
            (BinarySerialAttribute) Attribute.GetCustomAttribute(prop, typeof (BinarySerialAttribute));
          if (attr.Read)
          {
            PropertyDeserializationInfo pdi = new PropertyDeserializationInfo();
            pdi.Property = prop;
            pdi.Weight = attr.ProgressWeight;
            pdi.ForceReflective = attr.ForceReflective;
            srProps.Add(pdi);
          }
        }
        else if (!deprecatedExplicit && Attribute.IsDefined(prop, typeof (SerialAttribute)))
        {
          SerialAttribute attr = (SerialAttribute) Attribute.GetCustomAttribute(prop, typeof (SerialAttribute));
          if (attr.Read)
          {
            PropertyDeserializationInfo pdi = new PropertyDeserializationInfo();
            pdi.Property = prop;
            pdi.Weight = attr.ProgressWeight;
            pdi.ForceReflective = attr.ForceReflective;
            srProps.Add(pdi);
          }
        }
        else if (!isExplicit && prop.CanRead && prop.CanWrite && prop.GetMethod.IsPublic &&
                 prop.SetMethod.IsPublic)
        {
          PropertyDeserializationInfo pdi = new PropertyDeserializationInfo();
          pdi.Property = prop;
          pdi.Weight = 1.0f;
          pdi.ForceReflective = false;
          srProps.Add(pdi);
        }
      }
      info.ReflectiveSerialProperties = srProps.ToArray();


      info.CanReflectiveRead = deprecatedRsa != null || rsa != null || info.ReflectiveSerialFields.Length > 0 ||
                               info.ReflectiveSerialProperties.Length > 0;

      if (invokeDefaultConstructor)
        info.ReflectiveDefaultConstructor = type.GetConstructor(new Type[0]);


      info.ImplementsAutoDeserializable = typeof (IAfterReflectiveDeserialize).IsAssignableFrom(type);


      _deserializationInfos.Add(type, info);

      return info;
    }


    /// <summary>
    ///   Returns the first class custom serializer that can serialize the specified type. Returns null if none exist.
    /// </summary>
    /// <param name="type">The type to search for.</param>
    /// <returns>The custom serializer for the type, or null.</returns>
    private IBinarySerializer GetCustomSerializer(Type type)
    {
      return _customSerializers.FirstOrDefault<IBinarySerializer>(s => s.CanWrite(type));
    }

    /// <summary>
    ///   Returns the first class custom deserializer that can deserialize the specified type. Returns null if none exist.
    /// </summary>
    /// <param name="type">The type to search for.</param>
    /// <returns>The custom deserializer for the type, or null.</returns>
    private IBinaryDeserializer GetCustomDeserializer(Type type)
    {
      return _customDeserializers.FirstOrDefault<IBinaryDeserializer>(d => d.CanRead(type));
    }


    /// <summary>
    ///   Returns the total weights from a list of serializers.
    /// </summary>
    /// <param name="infos">A list of serializers containing weights.</param>
    /// <returns>The total weights.</returns>
    private static float GetTotalWeights(IEnumerable<FieldSerializationInfo> infos)
    {
      return infos.Sum(fsi => fsi.Weight);
    }

    /// <summary>
    ///   Returns the total weights from a list of serializers.
    /// </summary>
    /// <param name="infos">A list of serializers containing weights.</param>
    /// <returns>The total weights.</returns>
    private static float GetTotalWeights(IEnumerable<PropertySerializationInfo> infos)
    {
      return infos.Sum(psi => psi.Weight);
    }

    /// <summary>
    ///   Returns the total weights from a list of deserializers.
    /// </summary>
    /// <param name="infos">A list of deserializers containing weights.</param>
    /// <returns>The total weights.</returns>
    private static float GetTotalWeights(IEnumerable<FieldDeserializationInfo> infos)
    {
      return infos.Sum(fdi => fdi.Weight);
    }

    /// <summary>
    ///   Returns the total weights from a list of deserializers.
    /// </summary>
    /// <param name="infos">A list of deserializers containing weights.</param>
    /// <returns>The total weights.</returns>
    private static float GetTotalWeights(IEnumerable<PropertyDeserializationInfo> infos)
    {
      return infos.Sum(pdi => pdi.Weight);
    }


    /// <summary>
    ///   Returns all base types and interfaces that type inherits from.
    /// </summary>
    /// <param name="type">Type to get base types from.</param>
    /// <returns>A list containing all base classes and interfaces.</returns>
    private static List<Type> GetAllTypes(Type type)
    {
      List<Type> allTypes = new List<Type>();
      FindAllTypes(type, allTypes);

      return allTypes;
    }

    /// <summary>
    ///   Recursively finds all base types and interfaces that type inherits from.
    /// </summary>
    /// <param name="type">Type to get base types from.</param>
    /// <param name="allTypes">The list to append to.</param>
    private static void FindAllTypes(Type type, List<Type> allTypes)
    {
      if (allTypes.Contains(type))
        return;
      allTypes.Add(type);

      if (type.BaseType != null)
        FindAllTypes(type.BaseType, allTypes);

      foreach (Type interfaceType in type.GetInterfaces())
        FindAllTypes(interfaceType, allTypes);
    }
  }
}
