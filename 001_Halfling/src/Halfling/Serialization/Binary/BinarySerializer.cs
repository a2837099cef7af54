using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using Halfling.Serialization.Base;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.Binary
{
    /// <summary>
    /// Serializes objects to binary.
    /// </summary>
    public class BinarySerializer
    {
        private const BindingFlags BINDING_FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance;

        private readonly List<IBinarySerializer> _customSerializers = new List<IBinarySerializer>();
        private readonly List<IBinaryDeserializer> _customDeserializers = new List<IBinaryDeserializer>();
        private readonly BinarySerializer _baseSerializer;
        private readonly GenericSerializer _genericSerializer;

        private readonly Dictionary<Type, SerializationInfo> _serializationInfos = new Dictionary<Type, SerializationInfo>();
        private readonly Dictionary<Type, DeserializationInfo> _deserializationInfos = new Dictionary<Type, DeserializationInfo>();

        /// <summary>
        /// Initializes a new BinarySerializer.
        /// </summary>
        public BinarySerializer()
            : this(new GenericSerializer()) { }

        /// <summary>
        /// Initializes a new BinarySerializer.
        /// </summary>
        /// <param name="genericSerializer">The GenericSerializer the new BinarySerializer will delegate to.</param>
        public BinarySerializer(GenericSerializer genericSerializer)
            : this(true, genericSerializer) { }

        /// <summary>
        /// Initializes a BinarySerializer as a clone with a new base.
        /// </summary>
        /// <param name="baseSerializer">The base serializer.</param>
        /// <param name="genericSerializer">The GenericSerializer the new BinarySerializer will delegate to.</param>
        public BinarySerializer(BinarySerializer baseSerializer, GenericSerializer genericSerializer)
        {
            _baseSerializer = baseSerializer;
            _genericSerializer = genericSerializer;
        }

        /// <summary>
        /// Initializes a new BinarySerializer without default custom serializers registered.
        /// </summary>
        /// <param name="genericSerializer">The GenericSerializer the new BinarySerializer will delegate to.</param>
        /// <returns>The new BinarySerializer.</returns>
        public static BinarySerializer MakeWithoutDefaults(GenericSerializer genericSerializer)
        {
            return new BinarySerializer(false, genericSerializer);
        }

        /// <summary>
        /// Initializes a new BinarySerializer.
        /// </summary>
        /// <param name="registerDefaults">True to register defaults, false otherwise.</param>
        /// <param name="genericSerializer">The GenericSerializer the new BinarySerializer will delegate to.</param>
        protected BinarySerializer(bool registerDefaults, GenericSerializer genericSerializer)
        {
            _genericSerializer = genericSerializer;

            // If registering defaults, find all IBinarySerializer and IBinaryDeserializer extensions
            //  and register them with the new serializer.
            if (registerDefaults)
            {
                foreach ((IBinarySerializer s, int _) in DefaultSerializerAttribute.GetDefaultSerializers<IBinarySerializer>())
                {
                    RegisterCustomSerializer(s);
                }

                foreach ((IBinaryDeserializer d, int _) in DefaultSerializerAttribute.GetDefaultSerializers<IBinaryDeserializer>())
                {
                    RegisterCustomDeserializer(d);
                }
            }
        }

        /// <summary>
        /// Write an object to a binary stream with a BinaryWriter.
        /// </summary>
        /// <remarks>
        /// The object may potentially be a subclass of the type specified by the caller.
        /// </remarks>
        /// <param name="writer">The binary stream.</param>
        /// <param name="obj">The object.</param>
        /// <param name="flags">The write flags.</param>
        /// <param name="progressTracker">The optional progress tracker.</param>
        public void Write(BinaryWriter writer, object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (obj == null)
                throw new ArgumentNullException("obj");

            Write(this, writer, obj, obj.GetType(), flags, progressTracker, 1.0f, null);
        }

        /// <summary>
        /// Write an object of a given known type to a binary stream with a BinaryWriter.
        /// </summary>
        /// <param name="writer">The binary stream.</param>
        /// <param name="obj">The object.</param>
        /// <param name="type">The type of the object.</param>
        /// <param name="flags">The write flags.</param>
        /// <param name="progressTracker">The optional progress tracker.</param>
        public void Write(BinaryWriter writer, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (type == null)
                throw new ArgumentNullException("type");

            Write(this, writer, obj, type, flags, progressTracker, 1.0f, null);
        }

        /// <summary>
        /// Serializes an object to a binary stream, then returns the raw binary data in a byte array.
        /// </summary>
        /// <remarks>
        /// The object may potentially be a subclass of the type specified by the caller.
        /// </remarks>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="flags">Write flags.</param>
        /// <param name="progressTracker">The optional progress tracker.</param>
        public byte[] Write(object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            return Write(obj, obj.GetType(), flags, progressTracker);
        }

        /// <summary>
        /// Serializes an object to a binary stream, then returns the raw binary data in a byte array.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="type">The type of the object.</param>
        /// <param name="flags">The write flags.</param>
        /// <param name="progressTracker">The optional progress tracker.</param>
        public byte[] Write(object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            Write(bw, obj, type, flags, progressTracker);
            return ms.ToArray();
        }

        /// <summary>
        /// Write all exposed fields and properties and object to a stream with a BinaryWriter.
        /// </summary>
        /// <param name="writer">The binary stream to write to.</param>
        /// <param name="obj">The object.</param>
        /// <param name="progressTracker">The progress tracker (or null).</param>
        public void ReflectiveWrite(BinaryWriter writer, object obj, ProgressTracker progressTracker = null)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (obj == null)
                throw new ArgumentNullException("obj");

            ReflectiveWrite(this, writer, obj, GetSerializationInfo(obj.GetType()), progressTracker);
        }

        /// <summary>
        /// Read an object from a binary stream.
        /// </summary>
        /// <param name="reader">The binary stream.</param>
        /// <param name="type">The expected type.</param>
        /// <param name="flags">The read flags.</param>
        /// <param name="progressTracker">The optional progress tracker.</param>
        /// <returns>The object.</returns>
        public object Read(BinaryReader reader, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (type == null)
                throw new ArgumentNullException("type");

            return Read(this, reader, type, flags, progressTracker, 1.0f, null);
        }

        /// <summary>
        /// Read an object from a binary stream.
        /// </summary>
        /// <typeparam name="T">The expected type.</typeparam>
        /// <param name="reader">The binary stream.</param>
        /// <param name="flags">The read flags.</param>
        /// <param name="progressTracker">The optional progress tracker.</param>
        public T Read<T>(BinaryReader reader, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
        {
            return (T)Read(reader, typeof(T), flags, progressTracker);
        }

        /// <summary>
        /// Read an object from a byte array.
        /// </summary>
        /// <param name="bytes">The byte array with serialized object data.</param>
        /// <param name="type">The expected type.</param>
        /// <param name="flags">The read flags.</param>
        /// <param name="progressTracker">The optional progress tracker.</param>
        /// <returns>The object.</returns>
        public object Read(byte[] bytes, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            MemoryStream ms = new MemoryStream(bytes);
            BinaryReader reader = new BinaryReader(ms);
            return Read(reader, type, flags, progressTracker);
        }

        /// <summary>
        /// Read an object from a byte array.
        /// </summary>
        /// <param name="bytes">The byte array with serialized object data.</param>
        /// <typeparam name="T">The expected type.</typeparam>
        /// <param name="flags">The read flags.</param>
        /// <param name="progressTracker">The optional progress tracker.</param>
        /// <returns>The object.</returns>
        public T Read<T>(byte[] bytes, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
        {
            return (T)Read(bytes, typeof(T), flags, progressTracker);
        }

        /// <summary>
        /// Read all fields and properties of a serializable object from a binary stream.
        /// </summary>
        /// <remarks>
        /// The object is assumed initialized and constructed with a parameterless (default) constructor.
        /// </remarks>
        /// <typeparam name="T">The serialized type of the object.</typeparam>
        /// <param name="reader">The reader to use.</param>
        /// <param name="target">The object to fill with read-data.</param>
        /// <param name="progressTracker">The progress tracker (or null).</param>
        /// <returns>The fully-serialized object.</returns>
        public T ReflectiveRead<T>(BinaryReader reader, T target, ProgressTracker progressTracker = null)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (reader == null)
                throw new ArgumentNullException("reader");

            return (T)ReflectiveRead(this, reader, target, GetDeserializationInfo(target.GetType()), progressTracker);
        }

        /// <summary>
        /// Read the content of an existing object from a binary stream: with its own content reader, else its serializable members.
        /// </summary>
        /// <param name="reader">The binary stream.</param>
        /// <param name="target">The object to fill with read-data.</param>
        /// <param name="progressTracker">The progress tracker (or null).</param>
        public void ReadContent(BinaryReader reader, object target, ProgressTracker progressTracker = null)
        {
            if (target is IBinaryContentDeserializable content)
                content.ReadContentFrom(this, reader, progressTracker);
            else
                ReflectiveRead(reader, target, progressTracker);
        }

        /// <summary>
        /// Registers a custom serializer.
        /// </summary>
        /// <param name="s">The custom serializer.</param>
        public void RegisterCustomSerializer(IBinarySerializer s)
        {
            _customSerializers.Add(s);

            foreach (Type type in _serializationInfos.Keys)
            {
                SerializationInfo si = _serializationInfos[type];
                if (si.CustomSerializer == null)
                {
                    if (((IBaseSerializer<BinarySerializer, BinaryWriter>)s).CanWrite(type))
                    {
                        si.CustomSerializer = s;
                    }
                }
            }
        }

        /// <summary>
        /// Registers a custom deserializer.
        /// </summary>
        /// <param name="d">The custom deserializer.</param>
        public void RegisterCustomDeserializer(IBinaryDeserializer d)
        {
            _customDeserializers.Add(d);

            foreach (Type type in _deserializationInfos.Keys)
            {
                DeserializationInfo di = _deserializationInfos[type];
                if (di.CustomDeserializer == null)
                {
                    if (((IBaseDeserializer<BinarySerializer, BinaryReader>)d).CanRead(type))
                    {
                        di.CustomDeserializer = d;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new BinarySerializer that shares all the same settings as this one, but with
        /// new locally-registered custom serializers.
        /// </summary>
        /// <param name="customSerializers">The custom serializers.</param>
        public BinarySerializer GetSerializerWithCustomSerializers(params IBinarySerializer[] customSerializers)
        {
            if (customSerializers == null)
            {
                throw new ArgumentNullException("customSerializers");
            }

            if (customSerializers.Length == 0)
            {
                return this;
            }

            BinarySerializer b = new BinarySerializer(this, null);
            foreach (IBinarySerializer s in customSerializers)
            {
                b.RegisterCustomSerializer(s);
            }

            return b;
        }

        /// <summary>
        /// Returns a new BinarySerializer that shares all the same settings as this one, but with
        /// new locally-registered custom serializers.
        /// </summary>
        /// <param name="customSerializers">The custom serializers.</param>
        public BinarySerializer GetSerializerWithCustomSerializers(params IGenericSerializer[] customSerializers)
        {
            if (customSerializers == null)
            {
                throw new ArgumentNullException("customSerializers");
            }

            if (customSerializers.Length == 0)
            {
                return this;
            }

            GenericSerializer g = GenericSerializer.MakeWithoutDefaults();
            foreach (IGenericSerializer s in customSerializers)
            {
                g.RegisterCustomSerializer(s);
            }

            return new BinarySerializer(this, g);
        }

        /// <summary>
        /// Returns a new BinarySerializer that shares all the same settings as this one, but with
        /// new locally-registered custom serializers.
        /// </summary>
        /// <param name="customDeserializers">The custom serializers.</param>
        public BinarySerializer GetSerializerWithCustomDeserializers(params IBinarySerializer[] customDeserializers)
        {
            if (customDeserializers == null)
            {
                throw new ArgumentNullException("customDeserializers");
            }

            if (customDeserializers.Length == 0)
            {
                return this;
            }

            BinarySerializer b = new BinarySerializer(this, null);
            foreach (IBinarySerializer s in customDeserializers)
            {
                if (s is IBinaryDeserializer d)
                {
                    b.RegisterCustomDeserializer(d);
                }
            }

            return b;
        }

        /// <summary>
        /// Returns a new BinarySerializer that shares all the same settings as this one, but with
        /// new locally-registered custom deserializers.
        /// </summary>
        /// <param name="customDeserializers">The custom deserializers.</param>
        public BinarySerializer GetSerializerWithCustomDeserializers(params IGenericDeserializer[] customDeserializers)
        {
            if (customDeserializers == null)
            {
                throw new ArgumentNullException("customDeserializers");
            }

            if (customDeserializers.Length == 0)
            {
                return this;
            }

            GenericSerializer g = GenericSerializer.MakeWithoutDefaults();
            foreach (IGenericDeserializer d in customDeserializers)
            {
                g.RegisterCustomDeserializer(d);
            }

            return new BinarySerializer(this, g);
        }

        private void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, WriteFlags flags, ProgressTracker pt, float weight, string sliceName)
        {
            SerializationInfo si = GetSerializationInfo(type);

            try
            {
                pt?.PushSlice(weight, 1.0f, sliceName);

                if ((flags & WriteFlags.SkipCustomSerializer) == 0 &&
                    si.CustomSerializer != null)
                {
                    si.CustomSerializer.Write(s, writer, obj, type, pt);
                }
                else if ((flags & WriteFlags.SkipCustomSerializer) == 0 &&
                          _genericSerializer != null &&
                          _genericSerializer.HasCustomSerializer(type))
                {
                    _genericSerializer.UseCustomSerializer(new BinarySerialWriter(writer, s), obj, type, pt);
                }
                else if ((flags & WriteFlags.DisablePolymorphism) == 0 && si.IsPolymorphicBaseType)
                {
                    // If the type is declared as a polymorphic base type, this means it can be one of many sub-types.
                    //  To properly serialize it, the type name of the object must be written so it can be read as the
                    //  right sub-type later.

                    // Write the object's type name first.
                    if (obj != null)
                    {
                        string resolver;
                        if (!si.PolymorphicDerivedTypes.TryGetValue(obj.GetType(), out resolver))
                            throw new SerializeException(string.Format("Type of type '{0}' is not a serializable subclass of '{1}'.", obj.GetType(), type));

                        // Write the type name.
                        this.Write(writer, resolver);

                        // Write the object without re-resolving polymorphic serialization.
                        Write(s, writer, obj, obj.GetType(), flags | WriteFlags.DisablePolymorphism, pt, 1f, null);
                    }
                    else if (si.NullTypeName != null)
                    {
                        // Write the null segment, and do not write any more fields.
                        this.Write(writer, si.NullTypeName);
                    }
                    else
                    {
                        throw new SerializeException("Cannot serialize a null type polymorphically unless the AllowNull property is true on the SerialBaseType attribute.");
                    }
                }
                else if (_baseSerializer != null)
                {
                    // If none of the conditions above were satisfied, then check the base serializer as to
                    //  how the type should be serialized.  If there is no base serializer, this is the root
                    //  of the delegation and we're done (if we haven't written/read it yet, an exception will
                    //  get thrown at the bottom).
                    _baseSerializer.Write(s, writer, obj, type, flags, pt, 1f, null);
                }
                else if ((flags & WriteFlags.SkipSelfSerializer) == 0 &&
                         si.ImplementsIBinarySerializable)
                {
                    if (obj == null)
                        throw new SerializeException("Cannot use an object's self-serializer with null objects.");
                    ((IBinarySerializable)obj).WriteTo(s, writer, pt);
                }
                else if ((flags & WriteFlags.SkipSelfSerializer) == 0 &&
                         _genericSerializer != null &&
                         _genericSerializer.HasSelfSerializer(type))
                {
                    if (obj == null)
                        throw new SerializeException("Cannot use an object's self-serializer with null objects.");
                    _genericSerializer.UseSelfSerializer(new BinarySerialWriter(writer, s), obj, pt);
                }
                else if (si.CanReflectiveWrite)
                {
                    // These weights have already been computed, so it'd be easier to just
                    //  call ReflectiveWrite and manually assign these sub-serializations
                    //  weights/slices.
                    ReflectiveWrite(s, writer, obj, si, pt);
                }
                else if (
                    si.DeserializeAsType != null &&
                    si.DeserializeAsType.IsInstanceOfType(obj))
                {
                    // When writing a type declared to be convertible to another, if the object
                    //  is already an instance of that other type, write it as if it were that
                    //  other type.
                    Write(s, writer, obj, si.DeserializeAsType, flags, pt, 1.0f, null);
                }
                else
                {
                    throw new SerializeException(
                        string.Format(
                            "Serialization of objects of type {0} to binary streams is not supported.", type.Name));
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException || e is SerializeException))
            {
                throw new SerializeException("Serialization to binary stream failed.", e);
            }
            finally
            {
                pt?.PopSlice();
            }
        }

        private static void ReflectiveWrite(BinarySerializer s, BinaryWriter writer, object obj, SerializationInfo si, ProgressTracker pt)
        {
            if (obj == null)
            {
                throw new SerializeException("Cannot reflective-serialize null objects.");
            }

            try
            {
                pt?.PushSlice(1.0f, GetTotalWeights(si.ReflectiveSerialFields) + GetTotalWeights(si.ReflectiveSerialProperties), null);
                foreach (FieldSerializationInfo info in si.ReflectiveSerialFields)
                {
                    object o = info.Field.GetValue(obj);
                    if (info.ForceReflective)
                    {
                        if (o == null)
                        {
                            throw new SerializeException(string.Format("ForceReflective was set to true but the object's '{0}' field was null.", info.Field.Name));
                        }

                        s.ReflectiveWrite(writer, o, pt);
                    }
                    else
                    {
                        s.Write(
                            s,
                            writer,
                            o,
                            info.Field.FieldType,
                            WriteFlags.None,
                            pt,
                            info.Weight,
                            info.Field.Name);
                    }
                }
                foreach (PropertySerializationInfo info in si.ReflectiveSerialProperties)
                {
                    if (info.Property.CanRead)
                    {
                        object o = info.Property.GetValue(obj);
                        if (info.ForceReflective)
                        {
                            if (o == null)
                            {
                                throw new SerializeException(string.Format("ForceReflective was set to true but the object's '{0}' property was null.", info.Property.Name));
                            }

                            s.ReflectiveWrite(writer, o, pt);
                        }
                        else
                        {
                            s.Write(
                                s,
                                writer,
                                o,
                                info.Property.PropertyType,
                                WriteFlags.None,
                                pt,
                                info.Weight,
                                info.Property.Name);
                        }
                    }
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException || e is SerializeException))
            {
                throw new SerializeException("Serialization to binary stream failed.", e);
            }
            finally
            {
                pt?.PopSlice();
            }
        }

        private object Read(
            BinarySerializer s, BinaryReader reader, Type type, ReadFlags flags, ProgressTracker pt, float weight,
            string sliceName)
        {
            object result;

            try
            {
                pt?.PushSlice(weight, 1.0f, sliceName);

                DeserializationInfo di = GetDeserializationInfo(type);

                if ((flags & ReadFlags.SkipCustomDeserializer) == 0 &&
                    di.CustomDeserializer != null)
                {
                    result = di.CustomDeserializer.Read(s, reader, type, pt);
                }
                else if ((flags & ReadFlags.SkipCustomDeserializer) == 0 &&
                         _genericSerializer != null &&
                         _genericSerializer.HasCustomDeserializer(type))
                {
                    result = _genericSerializer.UseCustomDeserializer(new BinarySerialReader(reader, s), type, pt);
                }
                else if ((flags & ReadFlags.DisablePolymorphism) == 0 && di.IsPolymorphicBaseType)
                {
                    // If the type is a polymorphic base type, it was serialized with its type name
                    //  so the mapped type can be used to effectively serialize it.
                    string typeName = this.Read<string>(reader);

                    // If the type name is the null type name, return null.
                    if (di.NullTypeName != null && typeName == di.NullTypeName)
                    {
                        result = null;
                    }
                    else
                    {
                        // Otherwise, remap the object to be read using the subclass.
                        Type derivedType;
                        if (!di.PolymorphicDerivedTypes.TryGetValue(typeName, out derivedType))
                            throw new DeserializeException(string.Format("Type name '{0}' is not a deserializable subclass of '{1}'.", typeName, type));

                        result = Read(s, reader, derivedType, flags | ReadFlags.DisablePolymorphism | ReadFlags.DontSetObjectSaver, pt, 1.0f, null);
                    }
                }
                else if (_baseSerializer != null)
                {
                    // If none of the conditions above were satisfied, check the base serializer for
                    //  how the type should be deserialized.  If there is no base serializer, this
                    //  is the root base of the delegation, and if none of the potential deserialization
                    //  mediums were satisfied, an exception will be thrown below.
                    result = _baseSerializer.Read(s, reader, type, flags, pt, 1.0f, null);
                }
                else if (di.DeserializeAsType != null)
                {
                    // If the type is allowed to be converted to another using DeserializeAs, re-read the object
                    //  from the middle of the binary data using that type instead.
                    result = Read(s, reader, di.DeserializeAsType, (ReadFlags)((int)flags & ~3), pt, 1.0f, null);
                }
                else if ((flags & ReadFlags.SkipSelfDeserializer) == 0 &&
                         di.MarkedConstructor != null)
                {
                    object[] args = di.MarkedParameters.Select(p => p.ParameterType == typeof(BinaryReader) ? reader : p.ParameterType == typeof(ProgressTracker) ? (object)pt : s).ToArray();
                    result = di.MarkedConstructor is ConstructorInfo ci ? ci.Invoke(args) : di.MarkedConstructor.Invoke(null, args);
                }
                else if ((flags & ReadFlags.SkipSelfDeserializer) == 0 &&
                         di.Constructor != null)
                {
                    if (di.ConstructorParameterCount == 3)
                    {
                        result = di.Constructor.Invoke(new object[] { s, reader, pt });
                    }
                    else
                    {
                        result = di.Constructor.Invoke(new object[] { s, reader });
                    }
                }
                else if ((flags & ReadFlags.SkipSelfDeserializer) == 0 &&
                         _genericSerializer != null &&
                         _genericSerializer.HasSelfDeserializer(type))
                {
                    result = _genericSerializer.UseSelfDeserializer(new BinarySerialReader(reader, s), type, pt);
                }
                else if ((flags & ReadFlags.SkipSelfDeserializer) == 0 &&
                         di.ImplementsContentDeserializable)
                {
                    result = di.ReflectiveDefaultConstructor?.Invoke(new object[0]) ?? FormatterServices.GetSafeUninitializedObject(type);
                    ((IBinaryContentDeserializable)result).ReadContentFrom(s, reader, pt);
                }
                else if (di.CanReflectiveRead)
                {
                    // If none of the deserialization conditions above are triggered, read in the
                    //  classes with the reflective serializer.  These can use any generic/custom
                    //  serializers in the BinarySerializer for fields and properties.

                    if (di.ReflectiveDefaultConstructor != null)
                    {
                        result = di.ReflectiveDefaultConstructor.Invoke(new object[0]);
                    }
                    else
                    {
                        result = FormatterServices.GetSafeUninitializedObject(type);
                    }

                    result = ReflectiveRead(s, reader, result, di, pt);

                    // If the deserialized type wants to receive a read-complete notification, call it.
                    if (di.ImplementsAutoDeserializable)
                    {
                        ((IAfterReflectiveDeserialize)result).AfterReflectiveDeserialize();
                    }
                }
                else
                {
                    throw new DeserializeException(string.Format("Deserialization of objects of type {0} from binary streams is not supported.", type.FullName));
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException || e is DeserializeException))
            {
                throw new DeserializeException("Deserialization from binary stream failed.", e);
            }
            finally
            {
                pt?.PopSlice();
            }

            return result;
        }

        private static object ReflectiveRead(BinarySerializer s, BinaryReader reader, object target, DeserializationInfo di, ProgressTracker pt)
        {
            if (target == null)
                throw new ArgumentNullException("target", "Cannot fill null objects.");

            try
            {
                pt?.PushSlice(1.0f, GetTotalWeights(di.ReflectiveSerialFields) + GetTotalWeights(di.ReflectiveSerialProperties), null);
                foreach (FieldDeserializationInfo info in di.ReflectiveSerialFields)
                {
                    if (info.ForceReflective)
                    {
                        object o = info.Field.GetValue(target);
                        if (o == null)
                        {
                            throw new DeserializeException(string.Format("ForceReflective was set to true but the object's '{0}' field was null.", info.Field.Name));
                        }

                        s.ReflectiveRead(reader, o, pt);
                    }
                    else
                    {
                        info.Field.SetValue(
                            target,
                            s.Read(
                                s,
                                reader,
                                info.Field.FieldType,
                                ReadFlags.None,
                                pt,
                                info.Weight,
                                info.Field.Name));
                    }
                }
                foreach (PropertyDeserializationInfo info in di.ReflectiveSerialProperties)
                {
                    if (info.ForceReflective && info.Property.CanRead)
                    {
                        object o = info.Property.GetValue(target);
                        if (o == null)
                        {
                            throw new DeserializeException(string.Format("ForceReflective was set to true but the object's '{0}' field was null.", info.Property.Name));
                        }

                        s.ReflectiveRead(reader, o, pt);
                    }
                    else if (info.Property.CanWrite)
                    {
                        info.Property.SetValue(
                            target,
                            s.Read(
                                s,
                                reader,
                                info.Property.PropertyType,
                                ReadFlags.None,
                                pt,
                                info.Weight,
                                info.Property.Name),
                            null);
                    }
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException || e is DeserializeException))
            {
                throw new DeserializeException("Deserialization from binary stream failed.", e);
            }
            finally
            {
                pt?.PopSlice();
            }

            return target;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private SerializationInfo GetSerializationInfo(Type type)
        {
            SerializationInfo info;
            if (_serializationInfos.TryGetValue(type, out info))
            {
                return info;
            }

            info = new SerializationInfo();
            info.CustomSerializer = GetCustomSerializer(type);
            info.ImplementsIBinarySerializable = typeof(IBinarySerializable).IsAssignableFrom(type);

            // Read if the type needs to be deserialized as another type.
            if (Attribute.IsDefined(type, typeof(DeserializeAsAttribute)))
            {
                DeserializeAsAttribute da = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute));
                info.DeserializeAsType = da.Type;
            }
            else
            {
                info.DeserializeAsType = null;
            }

            // If the type specifies to be polymorphic on its type name, gather all derived types instead.
            if (Attribute.IsDefined(type, typeof(SerialBaseTypeAttribute)))
            {
                SerialBaseTypeAttribute sbt = (SerialBaseTypeAttribute)Attribute.GetCustomAttribute(type, typeof(SerialBaseTypeAttribute));
                info.IsPolymorphicBaseType = true;
                info.NullTypeName = sbt.AllowNull ? sbt.NullTypeName : null;

                Dictionary<string, Type> polymorphicDerivedTypes = GetAllPolymorphicSubclasses(type, sbt.Explicit);
                info.PolymorphicDerivedTypes = new Dictionary<Type, string>(polymorphicDerivedTypes.Count);
                foreach (var kvp in polymorphicDerivedTypes)
                {
                    info.PolymorphicDerivedTypes.Add(kvp.Value, kvp.Key);
                }
            }

            // Get a list of all inheritance to test them for reflective composite.
            List<Type> allTypes = GetAllTypes(type);

            // Find all the reflective serializable members.
            ReflectiveSerializableAttribute ratt =
                (ReflectiveSerializableAttribute)
                Attribute.GetCustomAttribute(type, typeof(ReflectiveSerializableAttribute));

            ReflectiveBinarySerializableAttribute matt =
                (ReflectiveBinarySerializableAttribute)
                Attribute.GetCustomAttribute(type, typeof(ReflectiveBinarySerializableAttribute));

            // Check for explicit-ness.
            bool isExplicit, superExplicit;
            if (matt != null)
            {
                isExplicit = matt.Explicit;
                superExplicit = isExplicit;
            }
            else if (ratt != null)
            {
                isExplicit = ratt.Explicit;
                superExplicit = false;
            }
            else
            {
                isExplicit = false;
                superExplicit = false;
            }

            // Find all reflectively serializable members.
            List<FieldSerializationInfo> rsi = new List<FieldSerializationInfo>();
            foreach (FieldInfo field in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
            {
                if (Attribute.IsDefined(field, typeof(BinarySerialAttribute)))
                {
                    BinarySerialAttribute ba = (BinarySerialAttribute)Attribute.GetCustomAttribute(field, typeof(BinarySerialAttribute));
                    if (ba.Write)
                    {
                        FieldSerializationInfo fi = new FieldSerializationInfo() { Field = field, Weight = ba.ProgressWeight, ForceReflective = ba.ForceReflective };
                        rsi.Add(fi);
                    }
                }
                else if (!superExplicit && Attribute.IsDefined(field, typeof(SerialAttribute)))
                {
                    SerialAttribute sa =
                        (SerialAttribute)Attribute.GetCustomAttribute(field, typeof(SerialAttribute));

                    if (sa.Write)
                    {
                        FieldSerializationInfo fi = new FieldSerializationInfo() { Field = field, Weight = sa.ProgressWeight, ForceReflective = sa.ForceReflective };
                        rsi.Add(fi);
                    }
                }
                else if (!isExplicit)
                {
                    if (field.IsPublic)
                    {
                        FieldSerializationInfo fi = new FieldSerializationInfo() { Field = field, Weight = 1.0f, ForceReflective = false };
                        rsi.Add(fi);
                    }
                }
            }

            info.ReflectiveSerialFields = rsi.ToArray();

            List<PropertySerializationInfo> rpi = new List<PropertySerializationInfo>();
            foreach (PropertyInfo property in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
            {
                if (property.GetIndexParameters().Length == 0)
                {
                    if (Attribute.IsDefined(property, typeof(BinarySerialAttribute)))
                    {
                        BinarySerialAttribute ba = (BinarySerialAttribute)Attribute.GetCustomAttribute(property, typeof(BinarySerialAttribute));
                        if (ba.Write)
                        {
                            PropertySerializationInfo pi = new PropertySerializationInfo() { Property = property, Weight = ba.ProgressWeight, ForceReflective = ba.ForceReflective };
                            rpi.Add(pi);
                        }
                    }
                    else if (!superExplicit && Attribute.IsDefined(property, typeof(SerialAttribute)))
                    {
                        SerialAttribute sa =
                            (SerialAttribute)Attribute.GetCustomAttribute(property, typeof(SerialAttribute));

                        if (sa.Write)
                        {
                            PropertySerializationInfo pi = new PropertySerializationInfo() { Property = property, Weight = sa.ProgressWeight, ForceReflective = sa.ForceReflective };
                            rpi.Add(pi);
                        }
                    }
                    else if (!isExplicit)
                    {
                        if (property.CanRead && property.CanWrite)
                        {
                            if (property.GetMethod.IsPublic && property.SetMethod.IsPublic)
                            {
                                PropertySerializationInfo pi = new PropertySerializationInfo() { Property = property, Weight = 1.0f, ForceReflective = false };
                                rpi.Add(pi);
                            }
                        }
                    }
                }
            }

            info.ReflectiveSerialProperties = rpi.ToArray();
            info.CanReflectiveWrite = ratt != null || matt != null || info.ReflectiveSerialFields.Length != 0 || info.ReflectiveSerialProperties.Length != 0;

            _serializationInfos.Add(type, info);

            return info;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private DeserializationInfo GetDeserializationInfo(Type type)
        {
            DeserializationInfo info;
            if (_deserializationInfos.TryGetValue(type, out info))
            {
                return info;
            }

            info = new DeserializationInfo();
            info.CustomDeserializer = GetCustomDeserializer(type);

            info.Constructor = type.GetConstructor(new[] { typeof(BinarySerializer), typeof(BinaryReader), typeof(ProgressTracker) });
            if (info.Constructor == null)
            {
                info.Constructor = type.GetConstructor(new[] { typeof(BinarySerializer), typeof(BinaryReader) });
            }

            info.ConstructorParameterCount = info.Constructor?.GetParameters().Length ?? -1;

            // A constructor or static method marked [BinaryConstructor] takes any of the serializer, the reader and the progress tracker.
            info.MarkedConstructor = type.GetConstructors(BINDING_FLAGS).Cast<MethodBase>()
                .Concat(type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                .FirstOrDefault(m => Attribute.IsDefined(m, typeof(BinaryConstructorAttribute)));
            info.MarkedParameters = info.MarkedConstructor?.GetParameters();
            info.ImplementsContentDeserializable = typeof(IBinaryContentDeserializable).IsAssignableFrom(type);

            // Read if the type needs to be deserialized as another type.
            if (Attribute.IsDefined(type, typeof(DeserializeAsAttribute)))
            {
                DeserializeAsAttribute da = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute));
                info.DeserializeAsType = da.Type;
            }
            else
            {
                info.DeserializeAsType = null;
            }

            // If the type specifies to be polymorphic on its type name, gather all derived types instead.
            if (Attribute.IsDefined(type, typeof(SerialBaseTypeAttribute)))
            {
                SerialBaseTypeAttribute sbt = (SerialBaseTypeAttribute)Attribute.GetCustomAttribute(type, typeof(SerialBaseTypeAttribute));
                info.IsPolymorphicBaseType = true;
                info.NullTypeName = sbt.AllowNull ? sbt.NullTypeName : null;
                info.PolymorphicDerivedTypes = GetAllPolymorphicSubclasses(type, sbt.Explicit);
            }

            // Get a list of all inheritance to test them for reflective composite.
            List<Type> allTypes = GetAllTypes(type);

            // Find all the reflective serializable members.
            ReflectiveSerializableAttribute ratt =
                (ReflectiveSerializableAttribute)
                Attribute.GetCustomAttribute(type, typeof(ReflectiveSerializableAttribute));

            ReflectiveBinarySerializableAttribute matt =
                (ReflectiveBinarySerializableAttribute)
                Attribute.GetCustomAttribute(type, typeof(ReflectiveBinarySerializableAttribute));

            // Check for explicit-ness.
            bool isExplicit, superExplicit;
            bool invokeDefault;
            if (matt != null)
            {
                isExplicit = matt.Explicit;
                superExplicit = isExplicit;
                invokeDefault = matt.InvokeDefaultConstructor;
            }
            else if (ratt != null)
            {
                isExplicit = ratt.Explicit;
                superExplicit = false;
                invokeDefault = ratt.InvokeDefaultConstructor;
            }
            else
            {
                isExplicit = false;
                superExplicit = false;
                invokeDefault = true;
            }

            // Find all reflectively serializable members.
            List<FieldDeserializationInfo> rsi = new List<FieldDeserializationInfo>();
            foreach (FieldInfo field in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
            {
                if (Attribute.IsDefined(field, typeof(BinarySerialAttribute)))
                {
                    BinarySerialAttribute ba = (BinarySerialAttribute)Attribute.GetCustomAttribute(field, typeof(BinarySerialAttribute));
                    if (ba.Read)
                    {
                        FieldDeserializationInfo fi = new FieldDeserializationInfo() { Field = field, Weight = ba.ProgressWeight, ForceReflective = ba.ForceReflective };
                        rsi.Add(fi);
                    }
                }
                else if (!superExplicit && Attribute.IsDefined(field, typeof(SerialAttribute)))
                {
                    SerialAttribute sa =
                        (SerialAttribute)Attribute.GetCustomAttribute(field, typeof(SerialAttribute));

                    if (sa.Read)
                    {
                        FieldDeserializationInfo fi = new FieldDeserializationInfo() { Field = field, Weight = sa.ProgressWeight, ForceReflective = sa.ForceReflective };
                        rsi.Add(fi);
                    }
                }
                else if (!isExplicit)
                {
                    if (field.IsPublic)
                    {
                        FieldDeserializationInfo fi = new FieldDeserializationInfo() { Field = field, Weight = 1.0f, ForceReflective = false };
                        rsi.Add(fi);
                    }
                }
            }

            info.ReflectiveSerialFields = rsi.ToArray();

            List<PropertyDeserializationInfo> rpi = new List<PropertyDeserializationInfo>();
            foreach (PropertyInfo property in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
            {
                if (property.GetIndexParameters().Length == 0)
                {
                    if (Attribute.IsDefined(property, typeof(BinarySerialAttribute)))
                    {
                        BinarySerialAttribute ba = (BinarySerialAttribute)Attribute.GetCustomAttribute(property, typeof(BinarySerialAttribute));
                        if (ba.Read)
                        {
                            PropertyDeserializationInfo pi = new PropertyDeserializationInfo() { Property = property, Weight = ba.ProgressWeight, ForceReflective = ba.ForceReflective };
                            rpi.Add(pi);
                        }
                    }
                    else if (!superExplicit && Attribute.IsDefined(property, typeof(SerialAttribute)))
                    {
                        SerialAttribute sa =
                            (SerialAttribute)Attribute.GetCustomAttribute(property, typeof(SerialAttribute));

                        if (sa.Read)
                        {
                            PropertyDeserializationInfo pi = new PropertyDeserializationInfo() { Property = property, Weight = sa.ProgressWeight, ForceReflective = sa.ForceReflective };
                            rpi.Add(pi);
                        }
                    }
                    else if (!isExplicit)
                    {
                        if (property.CanRead && property.CanWrite)
                        {
                            if (property.GetMethod.IsPublic && property.SetMethod.IsPublic)
                            {
                                PropertyDeserializationInfo pi = new PropertyDeserializationInfo() { Property = property, Weight = 1.0f, ForceReflective = false };
                                rpi.Add(pi);
                            }
                        }
                    }
                }
            }

            info.ReflectiveSerialProperties = rpi.ToArray();
            info.CanReflectiveRead = ratt != null || matt != null || info.ReflectiveSerialFields.Length != 0 || info.ReflectiveSerialProperties.Length != 0;

            // Reflectors cannot abstract the construction of the object.
            if (invokeDefault)
            {
                info.ReflectiveDefaultConstructor = type.GetConstructor(new Type[0]);
            }

            // Check if the object wants self-after-reflective-read callbacks.
            info.ImplementsAutoDeserializable = typeof(IAfterReflectiveDeserialize).IsAssignableFrom(type);

            _deserializationInfos.Add(type, info);

            return info;
        }

        private IBinarySerializer GetCustomSerializer(Type type)
        {
            return _customSerializers.FirstOrDefault(s => ((IBaseSerializer<BinarySerializer, BinaryWriter>)s).CanWrite(type));
        }

        private IBinaryDeserializer GetCustomDeserializer(Type type)
        {
            return _customDeserializers.FirstOrDefault(d => ((IBaseDeserializer<BinarySerializer, BinaryReader>)d).CanRead(type));
        }

        private class SerializationInfo
        {
            public IBinarySerializer CustomSerializer;
            public bool ImplementsIBinarySerializable;

            public Type DeserializeAsType;
            public bool IsPolymorphicBaseType;
            public Dictionary<Type, string> PolymorphicDerivedTypes;
            public string NullTypeName;

            public bool CanReflectiveWrite;
            public FieldSerializationInfo[] ReflectiveSerialFields;
            public PropertySerializationInfo[] ReflectiveSerialProperties;
        }

        private class FieldSerializationInfo
        {
            public FieldInfo Field;
            public float Weight;
            public bool ForceReflective;
        }

        private class PropertySerializationInfo
        {
            public PropertyInfo Property;
            public float Weight;
            public bool ForceReflective;
        }

        private class DeserializationInfo
        {
            public IBinaryDeserializer CustomDeserializer;
            public ConstructorInfo Constructor;
            public int ConstructorParameterCount;
            public MethodBase MarkedConstructor;
            public ParameterInfo[] MarkedParameters;
            public bool ImplementsContentDeserializable;

            public Type DeserializeAsType;
            public bool IsPolymorphicBaseType;
            public Dictionary<string, Type> PolymorphicDerivedTypes;
            public string NullTypeName;

            public bool CanReflectiveRead;
            public FieldDeserializationInfo[] ReflectiveSerialFields;
            public PropertyDeserializationInfo[] ReflectiveSerialProperties;
            public ConstructorInfo ReflectiveDefaultConstructor;
            public bool ImplementsAutoDeserializable;
        }

        private class FieldDeserializationInfo
        {
            public FieldInfo Field;
            public float Weight;
            public bool ForceReflective;
        }

        private class PropertyDeserializationInfo
        {
            public PropertyInfo Property;
            public float Weight;
            public bool ForceReflective;
        }

        private static float GetTotalWeights(IEnumerable<FieldSerializationInfo> infos)
        {
            return infos.Sum(fsi => fsi.Weight);
        }

        private static float GetTotalWeights(IEnumerable<PropertySerializationInfo> infos)
        {
            return infos.Sum(psi => psi.Weight);
        }

        private static float GetTotalWeights(IEnumerable<FieldDeserializationInfo> infos)
        {
            return infos.Sum(fdi => fdi.Weight);
        }

        private static float GetTotalWeights(IEnumerable<PropertyDeserializationInfo> infos)
        {
            return infos.Sum(pdi => pdi.Weight);
        }

        private static List<Type> GetAllTypes(Type type)
        {
            List<Type> allTypes = new List<Type>();
            FindAllTypes(type, allTypes);
            return allTypes;
        }

        private static void FindAllTypes(Type type, List<Type> allTypes)
        {
            if (allTypes.Contains(type))
            {
                return;
            }

            allTypes.Add(type);

            if (type.BaseType != null)
            {
                FindAllTypes(type.BaseType, allTypes);
            }

            foreach (Type interfaceType in type.GetInterfaces())
            {
                FindAllTypes(interfaceType, allTypes);
            }
        }

        private static Dictionary<string, Type> GetAllPolymorphicSubclasses(Type baseType, bool explicitOnly)
        {
            Dictionary<string, Type> subclasses = new Dictionary<string, Type>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in a.GetTypes())
                {
                    if (!t.IsAbstract && baseType.IsAssignableFrom(t))
                    {
                        if (!explicitOnly || Attribute.IsDefined(t, typeof(SerialDerivedTypeAttribute)))
                        {
                            SerialDerivedTypeAttribute sdt = (SerialDerivedTypeAttribute)Attribute.GetCustomAttribute(t, typeof(SerialDerivedTypeAttribute));
                            string typeName = sdt?.TypeName ?? t.Name;
                            if (!subclasses.ContainsKey(typeName))
                            {
                                subclasses.Add(typeName, t);
                            }
                            else
                            {
                                throw new InvalidOperationException(string.Format("There are multiple sub-types of '{0}' that map to type name '{1}'.", baseType, typeName));
                            }
                        }
                    }
                }
            }

            return subclasses;
        }
    }
}
