using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Halfling.Serialization.Generic
{
    /// <summary>
    /// Serializer for generic objects.
    /// </summary>
    public class GenericSerializer
    {
        # region Memonized Information
        /// <summary>
        /// Memonized information for serialization.
        /// </summary>
        class SerializationInfo
        {
            public IGenericSerializer CustomSerializer;
            public bool ImplementsIGenericSerializable;
        }

        /// <summary>
        /// Memonized information for deserialization.
        /// </summary>
        class DeserializationInfo
        {
            public IGenericDeserializer CustomDeserializer;
            public ConstructorInfo Constructor;
            public int ConstructorParameterCount;
        }
        # endregion

        # region Member-variables

        readonly GenericSerializer _baseSerializer;

        readonly List<IGenericSerializer> _customSerializers = new List<IGenericSerializer>();

        readonly List<IGenericDeserializer> _customDeserializers = new List<IGenericDeserializer>();

        readonly Dictionary<Type, SerializationInfo> _serializationInfos = new Dictionary<Type, SerializationInfo>();

        readonly Dictionary<Type, DeserializationInfo> _deserializationInfos = new Dictionary<Type, DeserializationInfo>();

        # endregion

        # region Constructors

        /// <summary>
        /// Constructs a generic serializer that registers all defined default serializers.
        /// </summary>
        public GenericSerializer()
            : this(true)
        {
        }

        /// <summary>
        /// Constructs a generic serializer that, in the event that there is not a registered serializer
        /// for an object, uses custom serializers found in an underlying serializer.
        /// </summary>
        /// <param name="baseSerializer">The <see cref="GenericSerializer"/> to fall back to.</param>
        public GenericSerializer(GenericSerializer baseSerializer)
        {
            this._baseSerializer = baseSerializer;
        }

        /// <summary>
        /// Constructs a generic serializer.
        /// </summary>
        /// <remarks>
        /// This constructor automatically registers all defined default serializers on this assembly (if registerDefaults is true).
        /// </remarks>
        protected GenericSerializer(bool registerDefaults)
        {
            if (registerDefaults)
            {
                foreach (var s in DefaultSerializerAttribute.GetDefaultSerializers<IGenericSerializer>())
                {
                    RegisterCustomSerializer(s);
                }

                foreach (var d in DefaultSerializerAttribute.GetDefaultSerializers<IGenericDeserializer>())
                {
                    RegisterCustomDeserializer(d);
                }
            }
        }

        public static GenericSerializer MakeWithoutDefaults()
        {
            return new GenericSerializer(registerDefaults: false);
        }

        # endregion

        # region Inspection methods

        /// <summary>
        /// Checks whether a custom serializer is registered for an object type, either here or in
        /// a base serializer.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>Whether a custom serializer is registered for the type.</returns>
        /// <exception cref="ArgumentNullException">Thrown when type is null.</exception>
        public bool HasCustomSerializer(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            var info = GetSerializationInfo(type);
            return info.CustomSerializer != null ||
                   _baseSerializer != null && _baseSerializer.HasCustomSerializer(type);
        }

        /// <summary>
        /// Checks whether the specified type implements <see cref="IGenericSerializable"/>, either here or
        /// in a base serializer.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>Whether the type implements <see cref="IGenericSerializable"/>.</returns>
        /// <exception cref="ArgumentNullException">Thrown when type is null.</exception>
        public bool HasSelfSerializer(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            var info = GetSerializationInfo(type);
            return info.ImplementsIGenericSerializable ||
                   _baseSerializer != null && _baseSerializer.HasSelfSerializer(type);
        }

        /// <summary>
        /// Checks whether a custom deserializer is registered for an object type, either here or in
        /// a base serializer.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>Whether a custom deserializer is registered for the type.</returns>
        /// <exception cref="ArgumentNullException">Thrown when type is null.</exception>
        public bool HasCustomDeserializer(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            var info = GetDeserializationInfo(type);
            return info.CustomDeserializer != null ||
                   _baseSerializer != null && _baseSerializer.HasCustomDeserializer(type);
        }

        /// <summary>
        /// Checks whether the specified type defines a constructor that takes a <see cref="GenericSerialReader"/>
        /// as its parameter; if it finds it, it uses it to deserialize the object.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>Whether the type has a defined deserialization constructor.</returns>
        /// <exception cref="ArgumentNullException">Thrown when type is null.</exception>
        public bool HasSelfDeserializer(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            var info = GetDeserializationInfo(type);
            return info.Constructor != null ||
                   _baseSerializer != null && _baseSerializer.HasSelfDeserializer(type);
        }
        # endregion

        # region Binary Serialization

        /// <summary>
        /// Serializes an object with a custom serializer.
        /// </summary>
        /// <param name="writer">The <see cref="GenericSerialWriter"/> that will write serialized data.</param>
        /// <param name="obj">The object being serialized.</param>
        /// <param name="type">The type of the object.</param>
        /// <param name="pt">A <see cref="ProgressTracker"/> for tracking progress.</param>
        /// <exception cref="ArgumentNullException">Thrown when writer or type is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown when there is no custom serializer registered for the type.</exception>
        public void UseCustomSerializer(GenericSerialWriter writer, object obj, Type type, ProgressTracker pt)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            if (type == null) throw new ArgumentNullException("type");
            var info = GetSerializationInfo(type);
            if (info.CustomSerializer != null) info.CustomSerializer.Write(writer, obj, type, pt);
            else if (_baseSerializer != null) _baseSerializer.UseCustomSerializer(writer, obj, type, pt);
            else throw new InvalidOperationException("The specified type does not have a generic serializer registered for it.");
        }

        /// <summary>
        /// Serializes an object with the <see cref="IGenericSerializable"/> interface, if it implements it.
        /// </summary>
        /// <param name="writer">The <see cref="GenericSerialWriter"/> that will write serialized data.</param>
        /// <param name="obj">The object being serialized.</param>
        /// <param name="pt">A <see cref="ProgressTracker"/> for tracking progress.</param>
        /// <exception cref="ArgumentNullException">Thrown when writer or obj is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the object doesn't implement the <see cref="IGenericSerializable"/> interface.</exception>
        public void UseSelfSerializer(GenericSerialWriter writer, object obj, ProgressTracker pt)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            if (obj == null) throw new ArgumentNullException("obj");
            var info = GetSerializationInfo(obj.GetType());
            if (info.ImplementsIGenericSerializable) ((IGenericSerializable)obj).WriteTo(writer, pt);
            else if (_baseSerializer != null) _baseSerializer.UseSelfSerializer(writer, obj, pt);
            else throw new InvalidOperationException("The specified type does not implement IGenericSerializable.");
        }

        /// <summary>
        /// Deserializes an object with a custom deserializer.
        /// </summary>
        /// <param name="reader">The <see cref="GenericSerialReader"/> reading serialized data.</param>
        /// <param name="type">The type of the object being deserialized.</param>
        /// <param name="pt">A <see cref="ProgressTracker"/> for tracking progress.</param>
        /// <returns>A deserialized object.</returns>
        /// <exception cref="ArgumentNullException">Thrown when reader or type is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown when there is no registered deserializer for the type and its base serializer.</exception>
        public object UseCustomDeserializer(GenericSerialReader reader, Type type, ProgressTracker pt)
        {
            if (reader  == null) throw new ArgumentNullException("reader");
            if (type    == null) throw new ArgumentNullException("type");
            var info = GetDeserializationInfo(type);
            if (info.CustomDeserializer != null) return info.CustomDeserializer.Read(reader, type, pt);
            if (_baseSerializer != null) return _baseSerializer.UseCustomDeserializer(reader, type, pt);
            throw new InvalidOperationException("The specified type does not have a generic deserializer registered for it.");
        }

        /// <summary>
        /// Deserializes an object with a deserialization constructor, if it has one.
        /// </summary>
        /// <param name="reader">The <see cref="GenericSerialReader"/> reading serialized data.</param>
        /// <param name="type">The type of the object being deserialized.</param>
        /// <param name="pt">A <see cref="ProgressTracker"/> for tracking progress.</param>
        /// <exception cref="ArgumentNullException">Thrown when reader or type is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown when there is no defined deserialization constructor for the type or its base serializer.</exception>
        public object UseSelfDeserializer(GenericSerialReader reader, Type type, ProgressTracker pt)
        {
            if (reader  == null) throw new ArgumentNullException("reader");
            if (type    == null) throw new ArgumentNullException("type");
            var info = GetDeserializationInfo(type);
            if (info.Constructor != null)
            {
                if (info.ConstructorParameterCount == 2)
                {
                    return info.Constructor.Invoke(new object[] {reader, pt});
                }
                return info.Constructor.Invoke(new object[] {reader});
            }
            if (_baseSerializer != null) return _baseSerializer.UseSelfDeserializer(reader, type, pt);
            throw new InvalidOperationException("The specified type does not have a generic deserialization constructor defined.");

        }
        # endregion

        # region 'Registration' methods

        /// <summary>
        /// Registers a custom serializer.
        /// </summary>
        public void RegisterCustomSerializer(IGenericSerializer s)
        {
            _customSerializers.Add(s);
            foreach (Type t in _serializationInfos.Keys)
            {
                SerializationInfo info = _serializationInfos[t];
                if (info.CustomSerializer == null && s.CanWrite(t)) info.CustomSerializer = s;
            }
        }

        /// <summary>
        /// Registers a custom deserializer.
        /// </summary>
        public void RegisterCustomDeserializer(IGenericDeserializer d)
        {
            _customDeserializers.Add(d);
            foreach (Type t in _deserializationInfos.Keys)
            {
                DeserializationInfo info = _deserializationInfos[t];
                if (info.CustomDeserializer == null && d.CanRead(t)) info.CustomDeserializer = d;
            }
        }
        # endregion

        # region Private internal methods

        [MethodImpl(MethodImplOptions.Synchronized)]
        private SerializationInfo GetSerializationInfo(Type type)
        {
            SerializationInfo info;
            if (_serializationInfos.TryGetValue(type, out info)) return info;

            info = new SerializationInfo();
            info.CustomSerializer = GetCustomSerializer(type);
            info.ImplementsIGenericSerializable = typeof(IGenericSerializable).IsAssignableFrom(type);

            _serializationInfos.Add(type, info);
            return info;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private DeserializationInfo GetDeserializationInfo(Type type)
        {
            DeserializationInfo info;
            if (_deserializationInfos.TryGetValue(type, out info)) return info;

            info = new DeserializationInfo();
            info.CustomDeserializer = GetCustomDeserializer(type);
            info.Constructor = type.GetConstructor(new[] { typeof(GenericSerialReader), typeof(ProgressTracker) });
            if (info.Constructor == null) info.Constructor = type.GetConstructor(new[] { typeof(GenericSerialReader) });
            info.ConstructorParameterCount = info.Constructor != null ? info.Constructor.GetParameters().Length : -1;

            _deserializationInfos.Add(type, info);
            return info;
        }


        private IGenericSerializer GetCustomSerializer(Type type)
        {
            return _customSerializers.FirstOrDefault(s => s.CanWrite(type));
        }

        private IGenericDeserializer GetCustomDeserializer(Type type)
        {
            return _customDeserializers.FirstOrDefault(d => d.CanRead(type));
        }
        # endregion
    }
}
