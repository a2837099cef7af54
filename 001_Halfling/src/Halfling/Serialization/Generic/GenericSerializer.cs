/*
 * Decides, type by type, how objects are written and read: through a registered custom serializer
 * or deserializer, through the object's own IGenericSerializable.WriteTo, or through a constructor
 * taking a GenericSerialReader (optionally with a ProgressTracker). What it finds for a type is
 * worked out once and cached in two dictionaries. Each Has and Use method answers from this
 * instance first and otherwise asks the base serializer, recursively; a Use method throws
 * InvalidOperationException when no level of the chain can handle the type. Registering after
 * types are cached fills in only entries that had no match yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Halfling.Serialization.Generic;

public partial class GenericSerializer
{
    /// <summary>
    /// Consulted only when this instance has no answer for a type; null ends the chain.
    /// </summary>
    private readonly GenericSerializer _baseSerializer;

    /// <summary>
    /// Registers every [DefaultSerializer] serializer and deserializer; MakeWithoutDefaults starts
    /// with empty lists.
    /// </summary>
    public GenericSerializer() : this(true) { }

    /// <summary>
    /// Kept in registration order, and lookups take the first entry whose CanWrite or CanRead
    /// accepts the type, so an earlier registration wins over a later one.
    /// </summary>
    private readonly List<IGenericSerializer> _customSerializers = [];
    private readonly List<IGenericDeserializer> _customDeserializers = [];

    private class SerializationInfo
    {
        public IGenericSerializer CustomSerializer;
        public bool ImplementsIGenericSerializable;
    }

    /// <summary>
    /// Keyed by the exact type asked for, so a base class and its subclass get separate entries.
    /// </summary>
    private readonly Dictionary<Type, SerializationInfo> _serializationInfos = [];

    private class DeserializationInfo
    {
        public IGenericDeserializer CustomDeserializer;
        /// <summary>
        /// The (reader, tracker) constructor if there is one, else the reader-only constructor,
        /// else null.
        /// </summary>
        public ConstructorInfo Constructor;
        /// <summary>
        /// 2 or 1 for the constructor found, -1 when there is none.
        /// </summary>
        public int ConstructorParameterCount;
    }

    private readonly Dictionary<Type, DeserializationInfo> _deserializationInfos = [];

    /// <summary>
    /// Registers no defaults of its own, so default handling comes from the base chain, if the base
    /// has them.
    /// </summary>
    public GenericSerializer(GenericSerializer baseSerializer)
    {
        _baseSerializer = baseSerializer;
    }

    public static GenericSerializer MakeWithoutDefaults()
    {
        return new GenericSerializer(false);
    }
    
    /// <summary>
    /// Protected so a subclass can choose whether the defaults are registered; the order value
    /// returned with each default is dropped.
    /// </summary>
    protected GenericSerializer(bool registerDefaults)
    {
        if (registerDefaults)
        {
            // register the default serializers and deserializers
            var defaultSerializers = DefaultSerializerAttribute.GetDefaultSerializers<IGenericSerializer>();
            foreach ((IGenericSerializer s, int _) in defaultSerializers)
            {
                RegisterCustomSerializer(s);
            }

            var defaultDeserializers = DefaultSerializerAttribute.GetDefaultSerializers<IGenericDeserializer>();
            foreach ((IGenericDeserializer d, int _) in defaultDeserializers)
            {
                RegisterCustomDeserializer(d);
            }
        }
    }
    
    public bool HasCustomSerializer(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        SerializationInfo si = GetSerializationInfo(type);
        // True if this level has a match or any serializer further down the base chain does.
        return si.CustomSerializer != null ||
            (_baseSerializer != null && _baseSerializer.HasCustomSerializer(type));
    }

    public bool HasSelfSerializer(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }
        
        SerializationInfo si = GetSerializationInfo(type);
        return si.ImplementsIGenericSerializable ||
               (_baseSerializer != null && _baseSerializer.HasSelfSerializer(type));
    }

    public bool HasCustomDeserializer(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }
        
        DeserializationInfo di = GetDeserializationInfo(type);
        return di.CustomDeserializer != null ||
               (_baseSerializer != null && _baseSerializer.HasCustomDeserializer(type));
    }

    public bool HasSelfDeserializer(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }
        
        DeserializationInfo di = GetDeserializationInfo(type);
        return di.Constructor != null ||
               (_baseSerializer != null && _baseSerializer.HasSelfDeserializer(type));
    }

    public void UseCustomSerializer(GenericSerialWriter writer, object obj, Type type, ProgressTracker pt)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        SerializationInfo si = GetSerializationInfo(type);
        if (si.CustomSerializer != null)
        {
            // A type with no match here is passed down the base chain; e.g. a serializer made with
            // MakeWithoutDefaults over a default one writes a plain type with the base's default
            // serializer.
            si.CustomSerializer.Write(writer, obj, type, pt);
        }
        else if (_baseSerializer != null)
        {
            _baseSerializer.UseCustomSerializer(writer, obj, type, pt);
        }
        else
        {
            throw new InvalidOperationException("The specified type does not have a generic serializer registered for it.");
        }
    }

    public void UseSelfSerializer(GenericSerialWriter writer, object obj, ProgressTracker pt)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }
        
        // Uses the object's runtime type, so a subclass that implements IGenericSerializable is
        // written by its own WriteTo.
        SerializationInfo si = GetSerializationInfo(obj.GetType());
        if (si.ImplementsIGenericSerializable)
        {
            ((IGenericSerializable)obj).WriteTo(writer, pt);
        }
        else if (_baseSerializer != null)
        {
            _baseSerializer.UseSelfSerializer(writer, obj, pt);
        }
        else
        {
            throw new InvalidOperationException("The specified type does not implement IGenericSerializable.");
        }
    }

    public object UseCustomDeserializer(GenericSerialReader reader, Type type, ProgressTracker pt)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        DeserializationInfo di = GetDeserializationInfo(type);
        if (di.CustomDeserializer != null)
        {
            return di.CustomDeserializer.Read(reader, type, pt);
        }
        if (_baseSerializer != null)
        {
            return _baseSerializer.UseCustomDeserializer(reader, type, pt);
        }

        throw new InvalidOperationException("The specified type does not have a generic deserializer registered for it.");
    }

    public object UseSelfDeserializer(GenericSerialReader reader, Type type, ProgressTracker pt)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        DeserializationInfo di = GetDeserializationInfo(type);
        if (di.Constructor != null)
        {
            // add the progress tracker
            return di.ConstructorParameterCount == 2 ? di.Constructor.Invoke([reader, pt]) : di.Constructor.Invoke([reader]);
        }
        if (_baseSerializer != null)
        {
            return _baseSerializer.UseSelfDeserializer(reader, type, pt);
        }

        throw new InvalidOperationException("The specified type does not have a generic deserialization constructor defined.");
    }

    public void RegisterCustomSerializer(IGenericSerializer s)
    {
        // Only cached entries that still have no serializer are filled in, so for those types the
        // first registered serializer that accepts the type stays in charge, the same rule
        // GetCustomSerializer applies to types not cached yet.
        _customSerializers.Add(s);
        
        // update serializer infos, just in case some stuff slips through the cracks...
        foreach (var t in _serializationInfos.Keys)
        {
            SerializationInfo si = _serializationInfos[t];
            if (si.CustomSerializer == null && s.CanWrite(t))
            {
                si.CustomSerializer = s;
            }
        }
    }

    public void RegisterCustomDeserializer(IGenericDeserializer d)
    {
        _customDeserializers.Add(d);
        
        // update deserializer infos, just in case some stuff slips through the cracks...
        foreach (var t in _deserializationInfos.Keys)
        {
            DeserializationInfo di = _deserializationInfos[t];
            if (di.CustomDeserializer == null && d.CanRead(t))
            {
                di.CustomDeserializer = d;
            }
        }
    }

    /// <summary>
    /// Synchronized locks on this instance, so two threads cannot both miss the cache and then both
    /// Add the same key, which would throw.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private SerializationInfo GetSerializationInfo(Type type)
    {
        if (_serializationInfos.TryGetValue(type, out var si))
        {
            return si;
        }

        si = new SerializationInfo
        {
            CustomSerializer = GetCustomSerializer(type),
            ImplementsIGenericSerializable = typeof(IGenericSerializable).IsAssignableFrom(type)
        };

        _serializationInfos.Add(type, si);
        return si;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    private DeserializationInfo GetDeserializationInfo(Type type)
    {
        if (_deserializationInfos.TryGetValue(type, out var di))
        {
            return di;
        }
        di = new DeserializationInfo
        {
            CustomDeserializer = GetCustomDeserializer(type),
            Constructor = type.GetConstructor([typeof(GenericSerialReader), typeof(ProgressTracker)])
        };

        di.Constructor ??= type.GetConstructor([typeof(GenericSerialReader)]);

        // -1 means no constructor; UseSelfDeserializer never reads the count in that case because
        // Constructor is null.
        di.ConstructorParameterCount = di.Constructor?.GetParameters().Length ?? -1;
        _deserializationInfos.Add(type, di);
        return di;
    }

    private IGenericSerializer GetCustomSerializer(Type type)
    {
        // Scans in registration order and returns null when none accepts the type.
        return _customSerializers.FirstOrDefault(s => s.CanWrite(type));
    }

    private IGenericDeserializer GetCustomDeserializer(Type type)
    {
        return _customDeserializers.FirstOrDefault(d => d.CanRead(type));
    }
}
