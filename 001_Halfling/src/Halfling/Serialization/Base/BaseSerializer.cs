/*
 * Provides the strategies a serializer uses to write an object, to create an object while reading,
 * and to fill an existing object while reading. It also provides the generic writer and reader
 * that let format-neutral code call back into the serializer. Each strategy class has a static
 * TryCreate that looks only at a Type: a registered serializer, an implemented interface, a
 * DeserializeAs or SerialBaseType attribute, a marked constructor, or reflection info. On a match
 * it yields an instance; otherwise it returns false with a null out value. The instance's Try
 * method then handles one object and returns false when a WriteFlags or ReadFlags bit turns that
 * strategy off. Generic strategies wrap the TDest or TSource in a generic writer or reader, and
 * GenericSerialWriterImpl and GenericSerialReaderImpl forward each call back to TSerializer
 * methods.
 */
using Halfling.Pooling;
using Halfling.Serialization.Generic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Halfling.Serialization.Base
{
	public abstract partial class BaseSerializer<TSerializer, TSource, TDest, TDestSymlink,
		TIBaseSerializable,
		TIBaseSerializer, TIBaseDeserializer,
		TIBaseContentDeserializable,
		TIBaseContentDeserializer,
		TConstructorAttribute
		>
		where TSerializer : BaseSerializer<TSerializer, TSource, TDest, TDestSymlink,TIBaseSerializable,TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable,TIBaseContentDeserializer,TConstructorAttribute>
		where TIBaseSerializable : class, IBaseSerializable<TSerializer, TDest>
		where TIBaseSerializer : class, IBaseSerializer<TSerializer, TDest>
		where TIBaseDeserializer : class, IBaseDeserializer<TSerializer, TSource>
		where TIBaseContentDeserializable : class, IBaseContentDeserializable<TSerializer, TSource>
		where TIBaseContentDeserializer : class, IBaseContentDeserializer<TSerializer, TSource>
		where TConstructorAttribute : BaseConstructorAttribute
	{
		#region Serialization

		#region SerializationInfo

		#region SerializationInfo

		partial class SerializationInfo
		{
		}

		#endregion

		#region SerializationReflectionInfo

		partial class SerializationReflectionInfo
		{
			public SerializationReflectionInfo()
			{
			}
		}

		#endregion

		#region FieldSerializationInfo

		partial class FieldSerializationInfo
		{
			public FieldSerializationInfo()
			{
			}
		}

		#endregion

		#region PropertySerializationInfo

		partial class PropertySerializationInfo
		{
			public PropertySerializationInfo()
			{
			}
		}

		#endregion

		#endregion

		#region SerializationMethod

		#region SerializationMethod

		/// <summary>
		/// Base of the write strategies. TryCreate in each subclass decides from the Type alone
		/// whether the strategy applies. TrySerialize writes obj into dest. A false result means
		/// this strategy wrote nothing, either because a flag switched it off or because it does
		/// not fit the object.
		/// </summary>
		abstract class SerializationMethod
		{
			protected SerializationMethod() { }

			public abstract bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker);
		}

		#endregion

		#region SpecificSerializerSerializationMethod

		class SpecificSerializerSerializationMethod : SerializationMethod
		{
			/// <summary>
			/// Registered writer for the type, looked up once in TryCreate and reused for every
			/// object this instance writes.
			/// </summary>
			TIBaseSerializer _serializer;

			private SpecificSerializerSerializationMethod(TIBaseSerializer serializer)
			{
				_serializer = serializer;
			}

			public static bool TryCreate(TSerializer s, Type type, out SerializationMethod sm)
			{
				// A null answer means no writer is registered for the type, so no instance is made
				// and sm is null.
				var serializer = s.GetSpecificSerializer(type);
				
				if (serializer != null)
				{
					sm = new SpecificSerializerSerializationMethod(serializer);
					return true;
				}

				sm = null;
				return false;
			}

			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				// SkipCustomSerializer turns this strategy off for one call only; the cached
				// instance stays valid for later calls.
				if (flags.HasFlag(WriteFlags.SkipCustomSerializer))
					return false;
				
				// Specific writers get the TSerializer and the raw TDest directly, unlike the
				// generic variant, which sees only a GenericSerialWriter.
				_serializer.Write(s, dest, obj, type, progressTracker);

				return true;
			}
		}

		#endregion

		#region GenericSerializerSerializationMethod

		class GenericSerializerSerializationMethod : SerializationMethod
		{
			/// <summary>
			/// Format-neutral writer registered for the type, looked up once and reused.
			/// </summary>
			Generic.IGenericSerializer _serializer;

			private GenericSerializerSerializationMethod(Generic.IGenericSerializer serializer)
			{
				_serializer = serializer;
			}

			public static bool TryCreate(TSerializer s, Type type, out SerializationMethod sm)
			{
				// Same pattern as the specific lookup: a null result means no generic writer
				// exists for this type.
				var serializer = s.GetGenericSerializer(type);

				if (serializer != null)
				{
					sm = new GenericSerializerSerializationMethod(serializer);
					return true;
				}

				sm = null;
				return false;
			}

			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				if (flags.HasFlag(WriteFlags.SkipCustomSerializer))
					return false;
				
				// A new generic writer is made over dest on every call, so nothing about dest is
				// cached in this instance.
				_serializer.Write(s.CreateGenericSerialWriter(dest), obj, type, progressTracker);

				return true;
			}
		}

		#endregion

		#region SpecificSelfSerializationMethod

		class SpecificSelfSerializationMethod : SerializationMethod
		{
			/// <summary>
			/// Holds no state because the object writes itself, so one shared instance serves every
			/// type that matches.
			/// </summary>
			static readonly SpecificSelfSerializationMethod s_instance = new SpecificSelfSerializationMethod();

			private SpecificSelfSerializationMethod() { }

			public static bool TryCreate(Type type, out SerializationMethod sm)
			{
				// The check uses the declared type passed in, not the runtime type of any object
				// written later.
				if (typeof(TIBaseSerializable).IsAssignableFrom(type))
				{
					sm = s_instance;
					return true;
				}

				sm = null;
				return false;
			}

			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				// SkipSelfSerializer turns this off; otherwise obj is cast to TIBaseSerializable,
				// so it must be non-null and implement that interface.
				if (flags.HasFlag(WriteFlags.SkipSelfSerializer))
					return false;
				
				((TIBaseSerializable)obj).WriteTo(s, dest, progressTracker);

				return true;
			}
		}

		#endregion

		#region GenericSelfSerializationMethod

		class GenericSelfSerializationMethod : SerializationMethod
		{
			static readonly GenericSelfSerializationMethod s_instance = new GenericSelfSerializationMethod();

			private GenericSelfSerializationMethod() { }

			public static bool TryCreate(Type type, out SerializationMethod sm)
			{
				// Matches types that implement the format-neutral IGenericSerializable; the shared
				// instance is reused for all of them.
				if (typeof(Generic.IGenericSerializable).IsAssignableFrom(type))
				{
					sm = s_instance;
					return true;
				}

				sm = null;
				return false;
			}

			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				// Same skip flag as the specific self strategy; the object writes itself through a
				// generic writer made over dest.
				if (flags.HasFlag(WriteFlags.SkipSelfSerializer))
					return false;
				
				((Generic.IGenericSerializable)obj).WriteTo(s.CreateGenericSerialWriter(dest), progressTracker);

				return true;
			}
		}

		#endregion
		
		#region DeserializeAsSerializationMethod

		class DeserializeAsSerializationMethod : SerializationMethod
		{
			/// <summary>
			/// Target type taken from the DeserializeAsAttribute on the declared type.
			/// </summary>
			Type _deserializeAsType;

			private DeserializeAsSerializationMethod(Type deserializeAsType)
			{
				_deserializeAsType = deserializeAsType;
			}

			public static bool TryCreate(Type type, out SerializationMethod sm)
			{
				// With inherit set to false, only an attribute declared on this exact type counts;
				// one on a base class is ignored.
				var attrib = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute), false);
				
				if (attrib != null)
				{
					sm = new DeserializeAsSerializationMethod(attrib.Type);
					return true;
				}

				sm = null;
				return false;
			}

			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				// IsInstanceOfType is false for null and for objects not of the target type, and
				// then this returns false. Otherwise obj re-enters s.Write with the attribute's
				// type and unchanged flags. Example: for Foo marked DeserializeAs(typeof(Bar)), a
				// Bar instance is written as a Bar.
				if (_deserializeAsType.IsInstanceOfType(obj))
				{
					s.Write(dest, obj, _deserializeAsType, flags, progressTracker);
					return true;
				}

				return false;
			}
		}

		#endregion

		#region DerivedTypeSerializationMethod

		class DerivedTypeSerializationMethod : SerializationMethod
		{
			/// <summary>
			/// Path of the field that holds the subtype's name.
			/// </summary>
			private string _typeFieldName;
			/// <summary>
			/// Path of the field that holds the value; empty or null means the value's members go
			/// beside the type name.
			/// </summary>
			private string _valueFieldName;
			/// <summary>
			/// Null unless AllowNull is set, so one null check in TrySerialize covers both the flag
			/// and the name.
			/// </summary>
			private string _nullTypeName;

			/// <summary>
			/// Reverse of the name-to-subtype map, used to find the name to write for an object's
			/// exact runtime type.
			/// </summary>
			Dictionary<Type, string> _namesByType;

			private DerivedTypeSerializationMethod(Type type, SerialBaseTypeAttribute sbta)
			{
				_typeFieldName = sbta.TypeFieldName;
				_valueFieldName = sbta.ValueFieldName;
				_nullTypeName = sbta.AllowNull ? sbta.NullTypeName : null;

				// Yields (name, subtype) pairs for the base type, with the attribute's Explicit
				// setting passed through.
				var polySubclasses = BaseSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>.GetAllPolymorphicSubclasses(type, sbta.Explicit);

				_namesByType = new Dictionary<Type, string>(polySubclasses.Count);

				// Dictionary.Add throws if two names map to the same subtype, so each subtype
				// needs exactly one name for writing.
				foreach (var (name, subtype) in polySubclasses)
					_namesByType.Add(subtype, name);
			}

			public static bool TryCreate(Type type, out SerializationMethod sm)
			{
				// As with DeserializeAs, only an attribute declared directly on the type is found.
				var attrib =
					(SerialBaseTypeAttribute)Attribute.GetCustomAttribute(type, typeof(SerialBaseTypeAttribute), false);

				if (attrib != null)
				{
					sm = new DerivedTypeSerializationMethod(type, attrib);
					return true;
				}

				sm = null;
				return false;
			}

			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				// The nested write below also sets DisablePolymorphism, so a value is never
				// wrapped in a second type name.
				if (flags.HasFlag(WriteFlags.DisablePolymorphism))
					return false;

				// Made before the null check because both the null branch and the normal branch
				// write through it.
				var writer = s.CreateGenericSerialWriter(dest);

				// A null object writes only the null type name into the type field; no value field
				// is written. Example: AllowNull true and NullTypeName "none" give a type field of
				// "none".
				if (obj == null)
				{
					// _nullTypeName is null when AllowNull is false, so a null object throws
					// SerializeException.
					if (_nullTypeName == null)
						throw new SerializeException("Cannot serialize a null type polymorphically unless the AllowNull property is true on the SerialBaseType attribute.");
					writer.WriteToPath(_typeFieldName, _nullTypeName, progressTracker: null);
					return true;
				}

				// The lookup uses the exact runtime type, so a subclass of a listed subtype throws
				// unless it is listed itself.
				if (!_namesByType.TryGetValue(obj.GetType(), out string name))
					throw new SerializeException($"Type of type '{obj.GetType()}' is not a serializable subclass of '{type}'.");

				// The type name is written first and without a progress tracker, so only the
				// value's write reports progress.
				writer.WriteToPath(_typeFieldName, name, progressTracker: null);

				// An empty value field name puts the value's members next to the type name.
				WriteFlags valueFlags = flags | WriteFlags.DisablePolymorphism | WriteFlags.DontSetObjectSaver | WriteFlags.DontTrackMultipleReferences;
				// The value is written as its runtime type. The added flags keep this strategy
				// from handling it again, and they set DontSetObjectSaver and
				// DontTrackMultipleReferences for that nested write.
				if (string.IsNullOrEmpty(_valueFieldName))
					writer.Write(obj, obj.GetType(), valueFlags, progressTracker);
				else
					writer.WriteToPath(_valueFieldName, obj, obj.GetType(), valueFlags, progressTracker);

				return true;
			}

			/// <summary>True if null objects of the type are written as the null type name.</summary>
			public bool AllowsNull => _nullTypeName != null;
		}

		#endregion
		
		#region ReflectionSerializationMethod

		class ReflectionSerializationMethod : SerializationMethod
		{
			/// <summary>
			/// Reflection info for the type, kept so each write skips the lookup.
			/// </summary>
			SerializationReflectionInfo _sri;

			private ReflectionSerializationMethod(SerializationReflectionInfo sri)
			{
				_sri = sri;
			}

			public static bool TryCreate(TSerializer s, Type type, out SerializationMethod sm)
			{
				// The info is fetched for any type tried; CanReflectiveWrite alone decides whether
				// this strategy applies.
				var sri = s.GetSerializationReflectionInfo(type);

				if (sri.CanReflectiveWrite)
				{
					sm = new ReflectionSerializationMethod(sri);
					return true;
				}

				sm = null;
				return false;
			}

			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				// SkipReflectionSerializer lets a caller bypass member-by-member writing for one
				// call.
				if (flags.HasFlag(WriteFlags.SkipReflectionSerializer))
					return false;

				// The cached info is passed straight to ReflectiveWrite.
				s.ReflectiveWrite(dest, obj, _sri, progressTracker);

				return true;
			}
		}

		#endregion

		#endregion

		#endregion

		#region Deserialization

		#region DeserializationInfo

		#region DeserializationInfo

		partial class DeserializationInfo
		{
		}

		#endregion

		#region DeserializationReflectionInfo

		partial class DeserializationReflectionInfo
		{
			public DeserializationReflectionInfo()
			{
			}
		}

		#endregion

		#region FieldDeserializationInfo

		partial class FieldDeserializationInfo
		{
			public FieldDeserializationInfo()
			{
			}
		}

		#endregion

		#region PropertyDeserializationInfo

		partial class PropertyDeserializationInfo
		{
			public PropertyDeserializationInfo()
			{
			}
		}

		#endregion

		#endregion

		#region DeserializationMethod

		#region DeserializationMethod

		/// <summary>
		/// Base of the read strategies that create an object. True means obj holds the result,
		/// which may be null. False means the strategy declined and obj is null.
		/// </summary>
		abstract class DeserializationMethod
		{
			protected DeserializationMethod() { }

			public abstract bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj);
		}

		#endregion

		#region SpecificDeserializerDeserializationMethod

		class SpecificDeserializerDeserializationMethod : DeserializationMethod
		{
			TIBaseDeserializer _deserializer;

			private SpecificDeserializerDeserializationMethod(TIBaseDeserializer deserializer)
			{
				_deserializer = deserializer;
			}

			public static bool TryCreate(TSerializer s, Type type, out DeserializationMethod dm)
			{
				// A null result means no reader is registered for the type, so dm is null and
				// false is returned.
				var deserializer = s.GetSpecificDeserializer(type);
				
				if (deserializer != null)
				{
					dm = new SpecificDeserializerDeserializationMethod(deserializer);
					return true;
				}

				dm = null;
				return false;
			}

			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				// SkipCustomDeserializer makes this strategy decline and set obj to null, as every
				// out path must assign it.
				if (flags.HasFlag(ReadFlags.SkipCustomDeserializer))
				{
					obj = null;
					return false;
				}

				// Specific readers get the TSerializer and raw TSource; the requested type is
				// passed through.
				obj = _deserializer.Read(s, source, type, progressTracker);
				return true;
			}
		}

		#endregion

		#region GenericDeserializerDeserializationMethod

		class GenericDeserializerDeserializationMethod : DeserializationMethod
		{
			Generic.IGenericDeserializer _deserializer;

			private GenericDeserializerDeserializationMethod(Generic.IGenericDeserializer deserializer)
			{
				_deserializer = deserializer;
			}

			public static bool TryCreate(TSerializer s, Type type, out DeserializationMethod dm)
			{
				// Generic reader lookup; null means none is registered for this type.
				var deserializer = s.GetGenericDeserializer(type);

				if (deserializer != null)
				{
					dm = new GenericDeserializerDeserializationMethod(deserializer);
					return true;
				}

				dm = null;
				return false;
			}

			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				if (flags.HasFlag(ReadFlags.SkipCustomDeserializer))
				{
					obj = null;
					return false;
				}

				// A new generic reader is made over source for each read.
				obj = _deserializer.Read(s.CreateGenericSerialReader(source), type, progressTracker);
				return true;
			}
		}

		#endregion

		#region DerivedTypeDeserializationMethod

		class DerivedTypeDeserializationMethod : DeserializationMethod
		{
			string _typeFieldName;
			string _valueFieldName;
			/// <summary>
			/// Null unless AllowNull is set, so a stored name equal to NullTypeName is treated as
			/// null only when AllowNull is true.
			/// </summary>
			string _nullTypeName;

			/// <summary>
			/// Name-to-subtype map, used directly to look up the name read from the source.
			/// </summary>
			Dictionary<string, Type> _typesByName;

			private DerivedTypeDeserializationMethod(Type type, SerialBaseTypeAttribute sbta)
			{
				_typeFieldName = sbta.TypeFieldName;
				_valueFieldName = sbta.ValueFieldName;
				_nullTypeName = sbta.AllowNull ? sbta.NullTypeName : null;

				_typesByName =
					BaseSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>.GetAllPolymorphicSubclasses(type, sbta.Explicit);
			}

			public static bool TryCreate(Type type, out DeserializationMethod dm)
			{
				var attrib =
					(SerialBaseTypeAttribute)Attribute.GetCustomAttribute(type, typeof(SerialBaseTypeAttribute), false);

				if (attrib != null)
				{
					dm = new DerivedTypeDeserializationMethod(type, attrib);
					return true;
				}

				dm = null;
				return false;
			}

			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				// The nested read below sets DisablePolymorphism, so the subtype is not sent back
				// through this strategy.
				if (flags.HasFlag(ReadFlags.DisablePolymorphism))
				{
					obj = null;
					return false;
				}

				// The type name is read first as a string from the type field, without a progress
				// tracker.
				TSource nameSrc = s.GetSourceAtPath(source, _typeFieldName);
				string name = s.Read<string>(nameSrc, progressTracker: null);

				// A matching null name gives a null object and true, and no value field is read.
				if (_nullTypeName != null && name == _nullTypeName)
				{
					obj = null;
					return true;
				}

				// An unknown name throws and reports the source path where the name was found.
				if (!_typesByName.TryGetValue(name, out Type subType))
					throw new DeserializeException($"Type name '{name}' at path '{s.GetSourceName(nameSrc)}' is not a deserializable subclass of '{type}'.");
				
				// An empty value field name means the value's members are next to the type name.
				TSource valueSrc = string.IsNullOrEmpty(_valueFieldName) ? source : s.GetSourceAtPath(source, _valueFieldName);
				// The value is read from the value field, or from the same source when the value
				// field name is empty. Example: a type field of "circle" mapped to Circle reads a
				// Circle there, with polymorphism turned off for that nested read.
				obj = s.Read(valueSrc, subType, flags | ReadFlags.DisablePolymorphism | ReadFlags.DontSetObjectSaver | ReadFlags.DontTrackMultipleReferences, progressTracker);
				
				return true;
			}
		}

		#endregion

		#region DeserializeAsDeserializationMethod

		class DeserializeAsDeserializationMethod : DeserializationMethod
		{
			/// <summary>
			/// Type named by DeserializeAsAttribute on the declared type.
			/// </summary>
			Type _deserializeAsType;
			
			private DeserializeAsDeserializationMethod(Type deserializeAsType)
			{
				_deserializeAsType = deserializeAsType;
			}

			public static bool TryCreate(Type type, out DeserializationMethod dm)
			{
				// Only an attribute declared on this exact type is found.
				var attrib = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute), false);

				if (attrib != null)
				{
					dm = new DeserializeAsDeserializationMethod(attrib.Type);
					return true;
				}

				dm = null;
				return false;
			}

			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				// No flag can skip this strategy; it reads the attribute's type with the caller's
				// flags and returns that object, ignoring the type parameter.
				obj = s.Read(source, _deserializeAsType, flags, progressTracker);
				return true;
			}
		}

		#endregion
		
		#region SpecificConstructorDeserializationMethod

		class SpecificConstructorDeserializationMethod : DeserializationMethod
		{
			/// <summary>
			/// Either an instance constructor or a static factory method; the Invoke call in
			/// TryDeserialize tells them apart.
			/// </summary>
			MethodBase _method;
			/// <summary>
			/// Parameters are fetched once here, so each read only fills in arguments.
			/// </summary>
			ParameterInfo[] _params;
			
			private SpecificConstructorDeserializationMethod(TSerializer s, MethodBase method)
			{
				_method = method;
				_params = _method.GetParameters();

				foreach (var par in _params)
				{
					var parType = par.ParameterType;
					// Every parameter type is checked when the strategy is created, so an
					// unsupported signature throws DeserializeException before any read.
					if (!s.AllowsConstructorParameterType(parType))
						throw new DeserializeException($"Unrecognized parameter type '{parType}' in deserialization constructor/method '{_method.Name}' of type '{_method.DeclaringType}'.");
				}
			}

			public static bool TryCreate(TSerializer s, Type type, out DeserializationMethod dm)
			{
				// Takes the first instance constructor of any visibility marked with
				// TConstructorAttribute; if several are marked, only the first one reflection
				// returns is used.
				var cons = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(ci2 => Attribute.IsDefined(ci2, typeof(TConstructorAttribute)));

				if (cons != null)
				{
					dm = new SpecificConstructorDeserializationMethod(s, cons);
					return true;
				}
				else
				{
					// Reached only when no marked constructor exists: a marked static method of
					// any visibility stands in as the factory.
					var meth = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(mi2 => Attribute.IsDefined(mi2, typeof(TConstructorAttribute)));

					if (meth != null)
					{
						// The factory's declared return type must be assignable to the type.
						// Example: a marked method returning object on type Foo throws here.
						if (!type.IsAssignableFrom(meth.ReturnType))
							throw new DeserializeException($"Static constructor method '{meth.Name}' returns a '{meth.ReturnType}' which is not assignable to expected type '{type}'.");

						dm = new SpecificConstructorDeserializationMethod(s, meth);
						return true;
					}
				}

				// Types without the attribute are read by a public (serializer, source[, progress tracker]) constructor.
				if (!type.IsAbstract)
				{
					// Tried only after both marked lookups fail. GetConstructor with a type array
					// finds public instance constructors only, and the three-parameter form wins
					// when both exist.
					cons = type.GetConstructor(new[] { typeof(TSerializer), typeof(TSource), typeof(ProgressTracker) })
						?? type.GetConstructor(new[] { typeof(TSerializer), typeof(TSource) });
					if (cons != null)
					{
						dm = new SpecificConstructorDeserializationMethod(s, cons);
						return true;
					}
				}

				// No marked member and no matching public constructor, or the type is abstract, so
				// the strategy does not apply.
				dm = null;
				return false;
			}

			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				// SkipConstructorDeserializer makes this strategy decline with obj null.
				if (flags.HasFlag(ReadFlags.SkipConstructorDeserializer))
				{
					obj = null;
					return false;
				}

				// The argument array comes from a pool and is returned when the using block ends,
				// including when an exception is thrown.
				using (TempArray<object> argss = TempArray<object>.Alloc(_params.Length))
				{
					for (int i = 0; i < _params.Length; i++)
					{
						var par = _params[i];

						// Arguments are filled in parameter order, each by parameter type. If the
						// serializer cannot supply one, a plain Exception is thrown.
						if (!s.TryGetConstructorArgument(par.ParameterType, source, progressTracker, out argss.Array[i]))
							throw new Exception("Internal error.");
					}

					// Constructors are invoked directly and static factories with a null target.
					// Exceptions thrown by that code arrive wrapped in TargetInvocationException.
					if (_method is ConstructorInfo cons)
						obj = cons.Invoke(argss.Array);
					else
						obj = _method.Invoke(null, argss.Array);
				}

				return true;
			}
		}

		#endregion

		#region GenericConstructorDeserializationMethod

		class GenericConstructorDeserializationMethod : DeserializationMethod
		{
			/// <summary>
			/// Constructor or static method marked with GenericConstructorAttribute, or a public
			/// constructor found by signature.
			/// </summary>
			MethodBase _method;
			ParameterInfo[] _params;

			private GenericConstructorDeserializationMethod(MethodBase method)
			{
				_method = method;
				_params = _method.GetParameters();

				foreach (var par in _params)
				{
					var parType = par.ParameterType;
					// Only GenericSerialReader and ProgressTracker parameters are accepted, in any
					// order or count; any other type throws at creation.
					if (parType != typeof(GenericSerialReader) && parType != typeof(ProgressTracker))
						throw new DeserializeException($"Unrecognized parameter type '{parType}' in deserialization constructor '{_method.Name}' of type '{_method.DeclaringType}'.");
				}
			}

			public static bool TryCreate(Type type, out DeserializationMethod dm)
			{
				// Uses the fixed GenericConstructorAttribute, not TConstructorAttribute, so this
				// works the same for every serializer type.
				var cons = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(ci2 => Attribute.IsDefined(ci2, typeof(GenericConstructorAttribute)));

				if (cons != null)
				{
					dm = new GenericConstructorDeserializationMethod(cons);
					return true;
				}
				else
				{
					var meth = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(mi2 => Attribute.IsDefined(mi2, typeof(GenericConstructorAttribute)));

					if (meth != null)
					{
						// Same return-type rule as the specific strategy: the factory's result
						// must be assignable to the type.
						if (!type.IsAssignableFrom(meth.ReturnType))
							throw new DeserializeException($"Static constructor method '{meth.Name}' returns a '{meth.ReturnType}' which is not assignable to expected type '{type}'.");

						dm = new GenericConstructorDeserializationMethod(meth);
						return true;
					}
				}

				// Types without the attribute are read by a public (GenericSerialReader[, ProgressTracker]) constructor.
				if (!type.IsAbstract)
				{
					// Fallback for unmarked, non-abstract types; the form that takes a progress
					// tracker is preferred.
					cons = type.GetConstructor(new[] { typeof(GenericSerialReader), typeof(ProgressTracker) })
						?? type.GetConstructor(new[] { typeof(GenericSerialReader) });
					if (cons != null)
					{
						dm = new GenericConstructorDeserializationMethod(cons);
						return true;
					}
				}

				dm = null;
				return false;
			}

			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				// Shares the SkipConstructorDeserializer flag with the specific constructor
				// strategy.
				if (flags.HasFlag(ReadFlags.SkipConstructorDeserializer))
				{
					obj = null;
					return false;
				}

				using (TempArray<object> argss = TempArray<object>.Alloc(_params.Length))
				{
					for (int i = 0; i < _params.Length; i++)
					{
						var par = _params[i];

						// Each GenericSerialReader parameter gets its own new reader over the same
						// source, and each ProgressTracker parameter gets the caller's tracker,
						// which may be null. Example: (GenericSerialReader r, ProgressTracker p)
						// receives a reader and the tracker.
						if (par.ParameterType == typeof(GenericSerialReader))
							argss.Array[i] = s.CreateGenericSerialReader(source);
						else if (par.ParameterType == typeof(ProgressTracker))
							argss.Array[i] = progressTracker;
						else
							throw new Exception("Internal error.");
					}

					// Same invoke rule as the specific constructor strategy: null target for a
					// static factory.
					if (_method is ConstructorInfo cons)
						obj = cons.Invoke(argss.Array);
					else
						obj = _method.Invoke(null, argss.Array);
				}

				return true;
			}
		}

		#endregion
		
		#region ContentDeserializationMethod

		#region ContentDeserializationMethod

		/// <summary>
		/// Base of the read strategies that fill an object that already exists instead of creating
		/// one. False means nothing was read into obj.
		/// </summary>
		abstract class ContentDeserializationMethod
		{
			protected ContentDeserializationMethod() { }

			public abstract bool TryDeserializeContent(TSerializer s, TSource source, object obj, Type type, ReadFlags flags, ProgressTracker progressTracker);
		}

		#endregion

		#region SpecificDeserializerContentDeserializationMethod

		class SpecificDeserializerContentDeserializationMethod : ContentDeserializationMethod
		{
			TIBaseContentDeserializer _deserializer;

			private SpecificDeserializerContentDeserializationMethod(TIBaseContentDeserializer deserializer)
			{
				_deserializer = deserializer;
			}

			public static bool TryCreate(TSerializer s, Type type, out ContentDeserializationMethod cdm)
			{
				// A null result means no content reader is registered for the type.
				var deserializer = s.GetSpecificContentDeserializer(type);

				if (deserializer != null)
				{
					cdm = new SpecificDeserializerContentDeserializationMethod(deserializer);
					return true;
				}

				cdm = null;
				return false;
			}

			public override bool TryDeserializeContent(TSerializer s, TSource source, object obj, Type type, ReadFlags flags, ProgressTracker progressTracker)
			{
				// SkipCustomContentDeserializer makes this strategy decline and leave obj
				// untouched.
				if (flags.HasFlag(ReadFlags.SkipCustomContentDeserializer))
					return false;

				// The specific content reader gets the serializer, raw source, target object and
				// type.
				_deserializer.ReadContent(s, source, obj, type, progressTracker);

				return true;
			}
		}

		#endregion

		#region GenericDeserializerContentDeserializationMethod

		class GenericDeserializerContentDeserializationMethod : ContentDeserializationMethod
		{
			Generic.IGenericContentDeserializer _deserializer;

			private GenericDeserializerContentDeserializationMethod(Generic.IGenericContentDeserializer deserializer)
			{
				_deserializer = deserializer;
			}

			public static bool TryCreate(TSerializer s, Type type, out ContentDeserializationMethod cdm)
			{
				// Generic content reader lookup; null means none is registered.
				var deserializer = s.GetGenericContentDeserializer(type);

				if (deserializer != null)
				{
					cdm = new GenericDeserializerContentDeserializationMethod(deserializer);
					return true;
				}

				cdm = null;
				return false;
			}

			public override bool TryDeserializeContent(TSerializer s, TSource source, object obj, Type type, ReadFlags flags, ProgressTracker progressTracker)
			{
				if (flags.HasFlag(ReadFlags.SkipCustomContentDeserializer))
					return false;

				// The target is filled through a new generic reader made over source.
				_deserializer.ReadContent(s.CreateGenericSerialReader(source), obj, type, progressTracker);

				return true;
			}
		}

		#endregion
		
		#region SpecificSelfContentDeserializationMethod

		class SpecificSelfContentDeserializationMethod : ContentDeserializationMethod
		{
			/// <summary>
			/// Stateless because the target reads into itself, so one shared instance serves every
			/// matching type.
			/// </summary>
			static readonly SpecificSelfContentDeserializationMethod s_instance = new SpecificSelfContentDeserializationMethod();

			private SpecificSelfContentDeserializationMethod() { }

			public static bool TryCreate(Type type, out ContentDeserializationMethod cdm)
			{
				// Checked against the declared type, as in the self-writing strategies.
				if (typeof(TIBaseContentDeserializable).IsAssignableFrom(type))
				{
					cdm = s_instance;
					return true;
				}

				cdm = null;
				return false;
			}

			public override bool TryDeserializeContent(TSerializer s, TSource source, object obj, Type type, ReadFlags flags, ProgressTracker progressTracker)
			{
				// SkipSelfContentDeserializer turns this off; otherwise obj is cast, so it must be
				// non-null and implement TIBaseContentDeserializable.
				if (flags.HasFlag(ReadFlags.SkipSelfContentDeserializer))
					return false;

				((TIBaseContentDeserializable)obj).ReadContentFrom(s, source, progressTracker);

				return true;
			}
		}

		#endregion

		#region GenericSelfContentDeserializationMethod
		
		class GenericSelfContentDeserializationMethod : ContentDeserializationMethod
		{
			static readonly GenericSelfContentDeserializationMethod s_instance = new GenericSelfContentDeserializationMethod();

			private GenericSelfContentDeserializationMethod() { }

			public static bool TryCreate(Type type, out ContentDeserializationMethod cdm)
			{
				// Matches types implementing IGenericContentDeserializable; the shared instance is
				// reused for all of them.
				if (typeof(Generic.IGenericContentDeserializable).IsAssignableFrom(type))
				{
					cdm = s_instance;
					return true;
				}

				cdm = null;
				return false;
			}

			public override bool TryDeserializeContent(TSerializer s, TSource source, object obj, Type type, ReadFlags flags, ProgressTracker progressTracker)
			{
				// The same skip flag covers both self content strategies; the target reads itself
				// through a generic reader over source.
				if (flags.HasFlag(ReadFlags.SkipSelfContentDeserializer))
					return false;

				((Generic.IGenericContentDeserializable)obj).ReadContentFrom(s.CreateGenericSerialReader(source), progressTracker);

				return true;
			}
		}

		#endregion

		#region ReflectionContentDeserializationMethod

		class ReflectionContentDeserializationMethod : ContentDeserializationMethod
		{
			/// <summary>
			/// Reflection info cached for the type, so each read skips the lookup.
			/// </summary>
			DeserializationReflectionInfo _dri;

			private ReflectionContentDeserializationMethod(DeserializationReflectionInfo dri)
			{
				_dri = dri;
			}

			public static bool TryCreate(TSerializer s, Type type, out ContentDeserializationMethod cdm)
			{
				var dri = s.GetDeserializationReflectionInfo(type);

				// CanReflectiveRead alone decides whether this strategy applies.
				if (dri.CanReflectiveRead)
				{
					cdm = new ReflectionContentDeserializationMethod(dri);
					return true;
				}

				cdm = null;
				return false;
			}

			public override bool TryDeserializeContent(TSerializer s, TSource source, object obj, Type type, ReadFlags flags, ProgressTracker progressTracker)
			{
				if (flags.HasFlag(ReadFlags.SkipReflectionDeserializer))
					return false;

				// The ForceNoOption flag is turned into the bool that ReflectiveRead expects.
				bool forceNoOption = flags.HasFlag(ReadFlags.ForceNoOption);

				s.ReflectiveRead(source, obj, _dri, forceNoOption, progressTracker);

				// The after-read hook runs only after the reflective read finishes; in this file
				// no other content strategy calls it.
				if (obj is IAfterReflectiveDeserialize afterDeserialize)
					afterDeserialize.AfterReflectiveDeserialize();

				return true;
			}
		}

		#endregion

		#endregion

		#endregion

		#endregion

		/// <summary>
		/// Generic writer over a TSerializer. It stores a symlink instead of the TDest and resolves
		/// the TDest through GetDestFromSymlink on each call.
		/// </summary>
		class GenericSerialWriterImpl : Generic.GenericSerialWriter
		{
			TSerializer _serializer;
			TDestSymlink _symlink;

			/// <summary>
			/// Resolved from the symlink each time it is read, not cached.
			/// </summary>
			public override object DestKey => _serializer.GetGenericDestKey(_serializer.GetDestFromSymlink(_symlink));

			public GenericSerialWriterImpl(TSerializer serializer, TDest dest)
			{
				_serializer = serializer;
				// The public constructor turns the given dest into a symlink once; later calls
				// work only from that symlink.
				_symlink = serializer.GetSymlinkForDest(dest);
			}

			/// <summary>
			/// Used to share an existing symlink with a writer that has a different serializer.
			/// </summary>
			private GenericSerialWriterImpl(TSerializer serializer, TDestSymlink symlink)
			{
				_serializer = serializer;
				_symlink = symlink;
			}

			public override void Write(object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
			{
				// The dest is resolved fresh for each write, then passed to the serializer's full
				// Write.
				TDest dest = _serializer.GetDestFromSymlink(_symlink);
				_serializer.Write(dest, obj, type, flags, progressTracker);
			}

			public override void WriteToPath(string path, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
			{
				TDest dest = _serializer.GetDestFromSymlink(_symlink);
				// MakeDestAtPath takes the resolved dest by ref, so it may replace this local
				// copy; the writer itself keeps only the symlink.
				TDest pathDest = _serializer.MakeDestAtPath(ref dest, path);

				_serializer.Write(pathDest, obj, type, flags, progressTracker);
			}

			public override void ReflectiveWrite(object obj, Type type, ProgressTracker progressTracker = null)
			{
				TDest dest = _serializer.GetDestFromSymlink(_symlink);
				// Forces member-by-member writing at the current dest with the given type.
				_serializer.ReflectiveWrite(dest, obj, type, progressTracker);
			}

			public override void ReflectiveWriteToPath(string path, object obj, Type type, ProgressTracker progressTracker = null)
			{
				TDest dest = _serializer.GetDestFromSymlink(_symlink);
				// Same as ReflectiveWrite, but at a child dest made from the relative path.
				TDest pathDest = _serializer.MakeDestAtPath(ref dest, path);

				_serializer.ReflectiveWrite(pathDest, obj, type, progressTracker);
			}

			public override GenericSerialWriter GetWriterAtPath(string relativePath)
			{
				TDest dest = _serializer.GetDestFromSymlink(_symlink);
				TDest pathDest = _serializer.MakeDestAtPath(ref dest, relativePath);
				// The child writer is built by the public constructor, so it gets its own symlink
				// for the child dest.
				return new GenericSerialWriterImpl(_serializer, pathDest);
			}

			public override GenericSerialWriter GetWriterWithCustomSerializers(params IGenericSerializer[] customSerializers)
			{
				// A null array throws; the elements themselves are passed on without a check.
				if (customSerializers == null)
					throw new ArgumentNullException(nameof(customSerializers));

				// Registrations go to a new serializer made from the current one, and the current
				// serializer is not given them here. The returned writer shares this writer's
				// symlink, so it writes to the same place.
				TSerializer newSerializer = _serializer.CreateNewSerializer(_serializer);

				foreach (var cs in customSerializers)
					newSerializer.RegisterCustomSerializer(cs);

				return new GenericSerialWriterImpl(newSerializer, _symlink);
			}
		}

		/// <summary>
		/// Generic reader over a TSerializer that keeps the TSource directly, with no symlink.
		/// </summary>
		class GenericSerialReaderImpl : Generic.GenericSerialReader
		{
			TSerializer _serializer;
			TSource _source;

			/// <summary>
			/// Derived from the stored source each time it is read.
			/// </summary>
			public override object SourceKey => _serializer.GetGenericSourceKey(_source);

			public GenericSerialReaderImpl(TSerializer serializer, TSource source)
			{
				_serializer = serializer;
				_source = source;
			}

			public override bool HasValueAt(string path)
			{
				// Lets format-neutral code test for an optional value before reading it.
				return _serializer.SourceHasPath(_source, path);
			}

			public override object Read(Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
			{
				// Reads at the current source through the serializer's full Read, so all read
				// strategies apply.
				return _serializer.Read(_source, type, flags, progressTracker);
			}

			public override object ReadFromPath(string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
			{
				// Each path call resolves a child source from the stored one; the stored source
				// itself never changes.
				var pathSource = _serializer.GetSourceAtPath(_source, path);
				return _serializer.Read(pathSource, type, flags, progressTracker);
			}

			public override void ReadContent(object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
			{
				// Fills an existing target, which sends the call to the content read strategies
				// rather than the creating ones.
				_serializer.ReadContent(_source, target, type, flags, progressTracker);
			}

			public override void ReadContentFromPath(string path, object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
			{
				var pathSource = _serializer.GetSourceAtPath(_source, path);
				_serializer.ReadContent(pathSource, target, type, flags, progressTracker);
			}

			public override void ReflectiveRead(object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null)
			{
				// Forces member-by-member reading into target; forceNoOption is passed through
				// unchanged.
				_serializer.ReflectiveRead(_source, target, type, forceNoOption, progressTracker);
			}

			public override void ReflectiveReadFromPath(string path, object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null)
			{
				var pathSource = _serializer.GetSourceAtPath(_source, path);
				_serializer.ReflectiveRead(pathSource, target, type, forceNoOption, progressTracker);
			}

			public override GenericSerialReader GetReaderAtPath(string relativePath)
			{
				var pathSource = _serializer.GetSourceAtPath(_source, relativePath);
				// The child reader keeps the same serializer and the resolved child source.
				return new GenericSerialReaderImpl(_serializer, pathSource);
			}

			public override GenericSerialReader GetReaderWithCustomDeserializers(params IGenericDeserializer[] customDeserializers)
			{
				if (customDeserializers == null)
					throw new ArgumentNullException(nameof(customDeserializers));

				// Same pattern as the writer: a new serializer gets the registrations, and the
				// returned reader uses the same source.
				TSerializer newSerializer = _serializer.CreateNewSerializer(_serializer);
				
				foreach (var cd in customDeserializers)
					newSerializer.RegisterCustomDeserializer(cd);

				return new GenericSerialReaderImpl(newSerializer, _source);
			}

			public override GenericSerialReader GetReaderWithCustomContentDeserializers(params IGenericContentDeserializer[] customContentDeserializers)
			{
				if (customContentDeserializers == null)
					throw new ArgumentNullException(nameof(customContentDeserializers));

				// Content deserializers are registered on a new serializer the same way; this
				// reader's serializer is not given them here.
				TSerializer newSerializer = _serializer.CreateNewSerializer(_serializer);

				foreach (var ccd in customContentDeserializers)
					newSerializer.RegisterCustomContentDeserializer(ccd);

				return new GenericSerialReaderImpl(newSerializer, _source);
			}
		}
	}
}
