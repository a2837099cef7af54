/*
 * Holds the per-type strategies that this serializer base uses to write, construct and fill
 * objects, plus the generic writer and reader adapters handed to user code. Each strategy class
 * has a static TryCreate that inspects a Type and either builds an instance or returns false with
 * a null out value. Most Try* methods also return false without doing anything when a WriteFlags
 * or ReadFlags bit tells them to step aside. Several strategies call back into the owning
 * TSerializer's Write or Read with added flags, and the adapters route every call back to the same
 * TSerializer, so everything re-enters one dispatch path.
 */
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Halfling.Serialization.Base
{
	public abstract partial class BaseSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>
		where TSerializer : BaseSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>
		where TIBaseSerializable : class, IBaseSerializable<TSerializer, TDest>
		where TIBaseSerializer : class, IBaseSerializer<TSerializer, TDest>
		where TIBaseDeserializer : class, IBaseDeserializer<TSerializer, TSource>
		where TIBaseContentDeserializable : class, IBaseContentDeserializable<TSerializer, TSource>
		where TIBaseContentDeserializer : class, IBaseContentDeserializer<TSerializer, TSource>
		where TConstructorAttribute : BaseConstructorAttribute
	{
		private class SerializationInfo
		{ }

		private partial class SerializationReflectionInfo
		{ }

		private class FieldSerializationInfo
		{ }

		private class PropertySerializationInfo
		{ }

		private class DeserializationInfo
		{ }

		private partial class DeserializationReflectionInfo
		{ }

		private class FieldDeserializationInfo
		{ }

		private class PropertyDeserializationInfo
		{ }

		private abstract partial class SerializationMethod
		{ }

		private partial class SpecificSerializerSerializationMethod : SerializationMethod
		{
			private SpecificSerializerSerializationMethod(TIBaseSerializer serializer)
			{ _serializer = serializer; }

			/// <summary>
			/// Asks the serializer for a specific serializer registered for this type; a null
			/// result means none is registered, so no method is created.
			/// </summary>
			public static bool TryCreate(TSerializer s, Type type, out SerializationMethod sm)
			{
				TIBaseSerializer serializer = s.GetSpecificSerializer(type);
				if (serializer != null)
				{
					sm = new SpecificSerializerSerializationMethod(serializer);
					return true;
				}
				sm = null;
				return false;
			}

			/// <summary>
			/// The declared type and the tracker pass straight through, and the serializer itself
			/// is passed so the custom serializer can write nested values through it.
			/// </summary>
			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				// With SkipCustomSerializer set, this returns false before touching dest, so
				// nothing has been written when it declines.
				if ((flags & WriteFlags.SkipCustomSerializer) != 0)
					return false;

				_serializer.Write(s, dest, obj, type, progressTracker);
				return true;
			}
		}

		private partial class GenericSerializerSerializationMethod : SerializationMethod
		{
			private GenericSerializerSerializationMethod(IGenericSerializer serializer)
			{ _serializer = serializer; }

			public static bool TryCreate(TSerializer s, Type type, out SerializationMethod sm)
			{
				IGenericSerializer serializer = s.GetGenericSerializer(type);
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
				if ((flags & WriteFlags.SkipCustomSerializer) != 0)
					return false;

				// A fresh generic writer is wrapped around dest on every call, so the generic
				// serializer sees only the GenericSerialWriter view of the destination and never
				// TDest itself.
				_serializer.Write(s.CreateGenericSerialWriter(dest), obj, type, progressTracker);
				return true;
			}
		}

		private class SpecificSelfSerializationMethod : SerializationMethod
		{
			/// <summary>
			/// Holds no state, so the one static instance below serves every type that qualifies.
			/// </summary>
			private SpecificSelfSerializationMethod() // One instance is used for all.
			{ }

			private static readonly SpecificSelfSerializationMethod s_instance = new SpecificSelfSerializationMethod();

			/// <summary>
			/// Checks only the declared type; the cast in TrySerialize relies on obj being an
			/// instance of that type.
			/// </summary>
			public static bool TryCreate(Type type, out SerializationMethod sm)
			{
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
				// SkipSelfSerializer lets the object's own WriteTo be bypassed, for example from
				// inside that WriteTo, without turning off the other strategies.
				if ((flags & WriteFlags.SkipSelfSerializer) != 0)
					return false;

				((TIBaseSerializable)obj).WriteTo(s, dest, progressTracker);
				return true;
			}
		}

		private class GenericSelfSerializationMethod : SerializationMethod
		{
			private GenericSelfSerializationMethod() // One instance is used for all.
			{ }

			private static readonly GenericSelfSerializationMethod s_instance = new GenericSelfSerializationMethod();

			/// <summary>
			/// Same check as the specific self method, but against the generic interface, so the
			/// object writes through a GenericSerialWriter instead of TDest.
			/// </summary>
			public static bool TryCreate(Type type, out SerializationMethod sm)
			{
				if (typeof(IGenericSerializable).IsAssignableFrom(type))
				{
					sm = s_instance;
					return true;
				}
				sm = null;
				return false;
			}

			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				if ((flags & WriteFlags.SkipSelfSerializer) != 0)
					return false;

				((IGenericSerializable)obj).WriteTo(s.CreateGenericSerialWriter(dest), progressTracker);
				return true;
			}
		}

		private partial class DeserializeAsSerializationMethod : SerializationMethod
		{
			private DeserializeAsSerializationMethod(Type deserializeAsType)
			{ _deserializeAsType = deserializeAsType; }

			public static bool TryCreate(Type type, out SerializationMethod sm)
			{
				// With inherit set to false, only an attribute placed directly on this type
				// counts; a subclass of an annotated type does not pick it up.
				var dsaa = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute), false);
				if (dsaa != null)
				{
					sm = new DeserializeAsSerializationMethod(dsaa.Type);
					return true;
				}
				sm = null;
				return false;
			}

			/// <summary>
			/// Unlike most strategies this checks no flag: when obj is an instance of the target
			/// type, it re-enters Write with that type and the same flags, and the nested call does
			/// the writing. If obj is not such an instance it declines.
			/// </summary>
			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				if (_deserializeAsType.IsInstanceOfType(obj))
				{
					s.Write(dest, obj, _deserializeAsType, flags, progressTracker);
					return true;
				}
				return false;
			}
		}

		private partial class DerivedTypeSerializationMethod : SerializationMethod
		{
			/// <summary>
			/// Inverts the name-to-type map from GetAllPolymorphicSubclasses into a type-to-name
			/// map used for writing. If one subclass were listed under two names, Dictionary.Add
			/// would throw ArgumentException here.
			/// </summary>
			private DerivedTypeSerializationMethod(Type type, SerialBaseTypeAttribute sbta)
			{
				_typeFieldName = sbta.TypeFieldName;
				_valueFieldName = sbta.ValueFieldName;

				var subclassesByName = GetAllPolymorphicSubclasses(type, sbta.Explicit);
				_namesByType = new Dictionary<Type, string>(subclassesByName.Count);
				foreach (KeyValuePair<string, Type> kvp in subclassesByName)
				{
					string name = kvp.Key;
					Type subType = kvp.Value;
					_namesByType.Add(subType, name);
				}
			}

			/// <summary>
			/// Like the DeserializeAs check, this reads the attribute non-inherited, so only the
			/// annotated base type itself gets this method.
			/// </summary>
			public static bool TryCreate(Type type, out SerializationMethod sm)
			{
				var sbta = (SerialBaseTypeAttribute)Attribute.GetCustomAttribute(type, typeof(SerialBaseTypeAttribute), false);
				if (sbta != null)
				{
					sm = new DerivedTypeSerializationMethod(type, sbta);
					return true;
				}
				sm = null;
				return false;
			}

			public override bool TrySerialize(TSerializer s, TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker progressTracker)
			{
				// DisablePolymorphism makes this decline, which is how the nested write below
				// avoids wrapping the value a second time.
				if ((flags & WriteFlags.DisablePolymorphism) != 0)
					return false;

				// The lookup uses the exact runtime type, so an instance of a type derived from a
				// listed subclass, but not listed itself, throws rather than falling back to its
				// parent's name.
				Type objType = obj.GetType();
				string name;
				if (!_namesByType.TryGetValue(objType, out name))
					throw new SerializeException($"Type of type '{objType}' is not a serializable subclass of '{type}'.");

				// Writes two entries under dest: the subclass name at TypeFieldName and the object
				// at ValueFieldName. For example, with field names "type" and "value", an instance
				// registered as "Circle" writes "Circle" at "type" and its content at "value".
				GenericSerialWriter gsw = s.CreateGenericSerialWriter(dest);
				gsw.WriteToPath(_typeFieldName, name);
				// The extra flags stop polymorphism from being applied again to the inner value
				// and turn off object-saver setup and multiple-reference tracking for that nested
				// write.
				gsw.WriteToPath(_valueFieldName, obj, flags | WriteFlags.DisablePolymorphism | WriteFlags.DontSetObjectSaver | WriteFlags.DontTrackMultipleReferences, progressTracker);

				return true;
			}
		}

		private partial class ReflectionSerializationMethod : SerializationMethod
		{
			private ReflectionSerializationMethod(SerializationReflectionInfo sri)
			{ _sri = sri; }

			public static bool TryCreate(TSerializer s, Type type, out SerializationMethod sm)
			{
				// The reflection info comes from the serializer, and this method exists only when
				// that info reports the type can be written reflectively.
				SerializationReflectionInfo sri = s.GetSerializationReflectionInfo(type);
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
				if ((flags & WriteFlags.SkipReflectionSerializer) != 0)
					return false;

				// Writing uses the cached reflection info rather than the Type, so no member
				// lookup happens on each call.
				s.ReflectiveWrite(dest, obj, _sri, progressTracker);
				return true;
			}
		}

		private abstract partial class DeserializationMethod
		{ }

		private partial class SpecificDeserializerDeserializationMethod : DeserializationMethod
		{
			private SpecificDeserializerDeserializationMethod(TIBaseDeserializer deserializer)
			{ _deserializer = deserializer; }

			/// <summary>
			/// Mirrors the specific serializer lookup on the read side; a null deserializer yields
			/// no method.
			/// </summary>
			public static bool TryCreate(TSerializer s, Type type, out DeserializationMethod dm)
			{
				TIBaseDeserializer deserializer = s.GetSpecificDeserializer(type);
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
				// A declining deserialization method still has to assign its out value, so obj is
				// set to null before returning false.
				if ((flags & ReadFlags.SkipCustomDeserializer) != 0)
				{
					obj = null;
					return false;
				}

				// The deserializer builds and returns the new object itself; whatever it returns,
				// null included, is passed on as success.
				obj = _deserializer.Read(s, source, type, progressTracker);
				return true;
			}
		}

		private partial class GenericDeserializerDeserializationMethod : DeserializationMethod
		{
			private GenericDeserializerDeserializationMethod(IGenericDeserializer deserializer)
			{ _deserializer = deserializer; }

			public static bool TryCreate(TSerializer s, Type type, out DeserializationMethod dm)
			{
				IGenericDeserializer genericDeserializer = s.GetGenericDeserializer(type);
				if (genericDeserializer != null)
				{
					dm = new GenericDeserializerDeserializationMethod(genericDeserializer);
					return true;
				}
				dm = null;
				return false;
			}

			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				if ((flags & ReadFlags.SkipCustomDeserializer) != 0)
				{
					obj = null;
					return false;
				}

				// As with writing, the generic deserializer gets a new GenericSerialReader over
				// the same source instead of TSource.
				obj = _deserializer.Read(s.CreateGenericSerialReader(source), type, progressTracker);
				return true;
			}
		}

		private partial class DerivedTypeDeserializationMethod : DeserializationMethod
		{
			/// <summary>
			/// Keeps the name-to-type map exactly as GetAllPolymorphicSubclasses returns it,
			/// because reading looks subclasses up by the name stored in the data.
			/// </summary>
			private DerivedTypeDeserializationMethod(Type type, SerialBaseTypeAttribute sbta)
			{
				_typeFieldName = sbta.TypeFieldName;
				_valueFieldName = sbta.ValueFieldName;
				_typesByName = GetAllPolymorphicSubclasses(type, sbta.Explicit);
			}

			public static bool TryCreate(Type type, out DeserializationMethod dm)
			{
				var sbta = (SerialBaseTypeAttribute)Attribute.GetCustomAttribute(type, typeof(SerialBaseTypeAttribute), false);
				if (sbta != null)
				{
					dm = new DerivedTypeDeserializationMethod(type, sbta);
					return true;
				}
				dm = null;
				return false;
			}

			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				if ((flags & ReadFlags.DisablePolymorphism) != 0)
				{
					obj = null;
					return false;
				}

				// The type name is read with ReadFlags.None rather than the caller's flags, so
				// flags such as DisablePolymorphism do not change how the plain string is read.
				TSource typeField = s.GetSourceAtPath(source, _typeFieldName);
				string name = s.Read<string>(typeField, ReadFlags.None);
				Type derivedType;
				// A name absent from the map throws, and the message uses the source name of the
				// type field so the faulty entry can be found in the data.
				if (!_typesByName.TryGetValue(name, out derivedType))
				{
					string path = s.GetSourceName(typeField);
					throw new DeserializeException($"Type name '{name}' at path '{path}' is not a deserializable subclass of '{type}'.");
				}
				TSource value = s.GetSourceAtPath(source, _valueFieldName);
				// Reads the value as the chosen subclass; DisablePolymorphism keeps this method
				// from running again on the nested read, and the other two flags match those the
				// writer adds.
				obj = s.Read(value, derivedType, flags | ReadFlags.DisablePolymorphism | ReadFlags.DontSetObjectSaver | ReadFlags.DontTrackMultipleReferences, progressTracker);

				return true;
			}
		}

		private partial class DeserializeAsDeserializationMethod : DeserializationMethod
		{
			private DeserializeAsDeserializationMethod(Type deserializeAsType)
			{ _deserializeAsType = deserializeAsType; }

			public static bool TryCreate(Type type, out DeserializationMethod dm)
			{
				var dsaa = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute), false);
				if (dsaa != null)
				{
					dm = new DeserializeAsDeserializationMethod(dsaa.Type);
					return true;
				}
				dm = null;
				return false;
			}

			/// <summary>
			/// Checks no flag and always reports success, so the target type's own strategies
			/// decide the outcome, including any exception for data that does not fit.
			/// </summary>
			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				obj = s.Read(source, _deserializeAsType, flags, progressTracker);
				return true;
			}
		}

		private partial class SpecificConstructorDeserializationMethod : DeserializationMethod
		{
			/// <summary>
			/// Every parameter type is checked when the method is built, so a signature the
			/// serializer cannot fill throws a DeserializeException at creation instead of partway
			/// through a read.
			/// </summary>
			private SpecificConstructorDeserializationMethod(TSerializer s, MethodBase method)
			{
				_method = method;
				_params = _method.GetParameters();

				foreach (ParameterInfo param in _params)
				{
					Type paramType = param.ParameterType;
					if (!s.AllowsConstructorParameterType(paramType))
						throw new DeserializeException($"Unrecognized parameter type '{paramType}' in deserialization constructor/method '{_method.Name}' of type '{_method.DeclaringType}'.");
				}
			}

			public static bool TryCreate(TSerializer s, Type type, out DeserializationMethod dm)
			{
				// Instance constructors of any visibility are searched first, and a tagged
				// constructor wins over a tagged static method. If several carry the attribute,
				// FirstOrDefault takes whichever reflection lists first.
				ConstructorInfo constructor = type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(ci2 => Attribute.IsDefined(ci2, typeof(TConstructorAttribute)));
				if (constructor != null)
				{
					dm = new SpecificConstructorDeserializationMethod(s, constructor);
					return true;
				}

				// Static factory methods are the fallback when no constructor is tagged; they are
				// searched in the same way.
				MethodInfo method =
					type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)
						.FirstOrDefault(mi2 => Attribute.IsDefined(mi2, typeof(TConstructorAttribute)));
				if (method != null)
				{
					Type returnType = method.ReturnType;
					// The factory's declared return type must be assignable to the requested type.
					// A method returning object for a type Foo fails here even if it would return
					// a Foo at run time.
					if (!type.IsAssignableFrom(returnType))
						throw new DeserializeException($"Static constructor method '{method.Name}' returns a '{returnType}' which is not assignable to expected type '{type}'.");
					dm = new SpecificConstructorDeserializationMethod(s, method);
					return true;
				}
				dm = null;
				return false;
			}

			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				// SkipConstructorDeserializer lets a caller bypass this strategy, which is then
				// treated like any other declined method.
				if ((flags & ReadFlags.SkipConstructorDeserializer) != 0)
				{
					obj = null;
					return false;
				}

				// The argument array comes from TempArray's Alloc, sized to the parameter count,
				// and is handed back by the using block after Invoke returns.
				using (TempArray<object> paramValues = TempArray<object>.Alloc(_params.Length))
				{
					for (int i = 0; i < _params.Length; i++)
					{
						ParameterInfo param = _params[i];
						// Each argument is written straight into its slot via out. Since the
						// constructor already checked every parameter type with
						// AllowsConstructorParameterType, a false result here is treated as an
						// internal error, not a data error.
						if (!s.TryGetConstructorArgument(param.ParameterType, source, progressTracker, out paramValues.Array[i]))
							throw new Exception("Internal error.");
					}
					// A ConstructorInfo creates a new instance, while a static method is invoked
					// with a null target. Either way, reflection wraps exceptions thrown by the
					// invoked code in TargetInvocationException.
					if (_method is ConstructorInfo constructor)
						obj = constructor.Invoke(paramValues.Array);
					else
						obj = _method.Invoke(null, paramValues.Array);
				}
				return true;
			}
		}

		private partial class GenericConstructorDeserializationMethod : DeserializationMethod
		{
			/// <summary>
			/// Only two parameter types are accepted, GenericSerialReader and ProgressTracker, in
			/// any order and any number, so user code needs no serializer-specific types.
			/// </summary>
			private GenericConstructorDeserializationMethod(MethodBase method)
			{
				_method = method;
				_params = _method.GetParameters();

				foreach (ParameterInfo param in _params)
				{
					Type paramType = param.ParameterType;
					if (paramType != typeof(GenericSerialReader) &&
						paramType != typeof(ProgressTracker))
						throw new DeserializeException($"Unrecognized parameter type '{paramType}' in deserialization constructor '{_method.Name}' of type '{_method.DeclaringType}'.");
				}
			}

			public static bool TryCreate(Type type, out DeserializationMethod dm)
			{
				// Same search order as the specific constructor method, constructors before static
				// methods, but keyed on GenericConstructorAttribute instead of
				// TConstructorAttribute.
				ConstructorInfo constructor = type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(ci2 => Attribute.IsDefined(ci2, typeof(GenericConstructorAttribute)));
				if (constructor != null)
				{
					dm = new GenericConstructorDeserializationMethod(constructor);
					return true;
				}

				MethodInfo method =
					type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)
						.FirstOrDefault(mi2 => Attribute.IsDefined(mi2, typeof(GenericConstructorAttribute)));
				if (method != null)
				{
					Type returnType = method.ReturnType;
					// Applies the same return-type rule as the specific constructor path.
					if (!type.IsAssignableFrom(returnType))
						throw new DeserializeException($"Static constructor method '{method.Name}' returns a '{returnType}' which is not assignable to expected type '{type}'.");
					dm = new GenericConstructorDeserializationMethod(method);
					return true;
				}
				dm = null;
				return false;
			}

			public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker progressTracker, out object obj)
			{
				if ((flags & ReadFlags.SkipConstructorDeserializer) != 0)
				{
					obj = null;
					return false;
				}

				using (TempArray<object> paramValues = TempArray<object>.Alloc(_params.Length))
				{
					for (int i = 0; i < _params.Length; i++)
					{
						ParameterInfo param = _params[i];
						Type paramType = param.ParameterType;
						// Every GenericSerialReader parameter gets its own new reader over the
						// same source, and every ProgressTracker parameter gets the tracker passed
						// in, which may be null.
						if (paramType == typeof(GenericSerialReader))
							paramValues.Array[i] = s.CreateGenericSerialReader(source);
						else if (paramType == typeof(ProgressTracker))
							paramValues.Array[i] = progressTracker;
						else
							throw new Exception("Internal error.");
					}
					if (_method is ConstructorInfo constructor)
						obj = constructor.Invoke(paramValues.Array);
					else
						obj = _method.Invoke(null, paramValues.Array);
				}
				return true;
			}
		}

		private abstract partial class ContentDeserializationMethod
		{ }

		private partial class SpecificDeserializerContentDeserializationMethod : ContentDeserializationMethod
		{
			private SpecificDeserializerContentDeserializationMethod(TIBaseContentDeserializer deserializer)
			{ _deserializer = deserializer; }

			public static bool TryCreate(TSerializer s, Type type, out ContentDeserializationMethod cdm)
			{
				TIBaseContentDeserializer contentDeserializer = s.GetSpecificContentDeserializer(type);
				if (contentDeserializer != null)
				{
					cdm = new SpecificDeserializerContentDeserializationMethod(contentDeserializer);
					return true;
				}
				cdm = null;
				return false;
			}

			/// <summary>
			/// Content methods fill an object that already exists instead of creating one, so obj
			/// is an input here, not an out value.
			/// </summary>
			public override bool TryDeserializeContent(TSerializer s, TSource source, object obj, Type type, ReadFlags flags, ProgressTracker progressTracker)
			{
				if ((flags & ReadFlags.SkipCustomContentDeserializer) != 0)
					return false;

				// The declared type goes to the content deserializer alongside obj, so it can pick
				// how to read when obj's runtime type is more derived.
				_deserializer.ReadContent(s, source, obj, type, progressTracker);
				return true;
			}
		}

		private partial class GenericDeserializerContentDeserializationMethod : ContentDeserializationMethod
		{
			private GenericDeserializerContentDeserializationMethod(IGenericContentDeserializer deserializer)
			{ _deserializer = deserializer; }

			public static bool TryCreate(TSerializer s, Type type, out ContentDeserializationMethod cdm)
			{
				IGenericContentDeserializer genericContentDeserializer = s.GetGenericContentDeserializer(type);
				if (genericContentDeserializer != null)
				{
					cdm = new GenericDeserializerContentDeserializationMethod(genericContentDeserializer);
					return true;
				}
				cdm = null;
				return false;
			}

			public override bool TryDeserializeContent(TSerializer s, TSource source, object obj, Type type, ReadFlags flags, ProgressTracker progressTracker)
			{
				if ((flags & ReadFlags.SkipCustomContentDeserializer) != 0)
					return false;

				// Wraps source in a new generic reader for the generic content deserializer, as
				// the other generic methods do.
				_deserializer.ReadContent(s.CreateGenericSerialReader(source), obj, type, progressTracker);
				return true;
			}
		}

		private class SpecificSelfContentDeserializationMethod : ContentDeserializationMethod
		{
			private SpecificSelfContentDeserializationMethod() // One instance is used for all.
			{ }

			private static readonly SpecificSelfContentDeserializationMethod s_instance = new SpecificSelfContentDeserializationMethod();

			/// <summary>
			/// Stateless like the other self methods, so one shared instance is returned for every
			/// type that implements the interface.
			/// </summary>
			public static bool TryCreate(Type type, out ContentDeserializationMethod cdm)
			{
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
				// SkipSelfContentDeserializer lets the object's own ReadContentFrom be bypassed
				// without disabling the other content strategies.
				if ((flags & ReadFlags.SkipSelfContentDeserializer) != 0)
					return false;

				((TIBaseContentDeserializable)obj).ReadContentFrom(s, source, progressTracker);
				return true;
			}
		}

		private class GenericSelfContentDeserializationMethod : ContentDeserializationMethod
		{
			private GenericSelfContentDeserializationMethod() // One instance is used for all.
			{ }

			private static readonly GenericSelfContentDeserializationMethod s_instance = new GenericSelfContentDeserializationMethod();

			public static bool TryCreate(Type type, out ContentDeserializationMethod cdm)
			{
				// The check uses the declared type, so the cast on obj in TryDeserializeContent
				// depends on obj being an instance of it.
				if (typeof(IGenericContentDeserializable).IsAssignableFrom(type))
				{
					cdm = s_instance;
					return true;
				}
				cdm = null;
				return false;
			}

			public override bool TryDeserializeContent(TSerializer s, TSource source, object obj, Type type, ReadFlags flags, ProgressTracker progressTracker)
			{
				if ((flags & ReadFlags.SkipSelfContentDeserializer) != 0)
					return false;

				((IGenericContentDeserializable)obj).ReadContentFrom(s.CreateGenericSerialReader(source), progressTracker);
				return true;
			}
		}

		private partial class ReflectionContentDeserializationMethod : ContentDeserializationMethod
		{
			private ReflectionContentDeserializationMethod(DeserializationReflectionInfo dri)
			{ _dri = dri; }

			/// <summary>
			/// Returns a method only when the serializer's reflection info says the type can be
			/// read reflectively.
			/// </summary>
			public static bool TryCreate(TSerializer s, Type type, out ContentDeserializationMethod cdm)
			{
				DeserializationReflectionInfo dri = s.GetDeserializationReflectionInfo(type);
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
				if ((flags & ReadFlags.SkipReflectionDeserializer) != 0)
					return false;

				// The ForceNoOption flag is turned into the bool that ReflectiveRead takes, so no
				// other flags reach the reflective read.
				bool forceNoOption = (flags & ReadFlags.ForceNoOption) != 0;
				s.ReflectiveRead(source, obj, _dri, forceNoOption, progressTracker);
				return true;
			}
		}

		private partial class GenericSerialWriterImpl : GenericSerialWriter
		{
			/// <summary>
			/// The key is computed from the dest the symlink currently resolves to, each time the
			/// property is read.
			/// </summary>
			public override object DestKey => _serializer.GetGenericDestKey(_serializer.GetDestFromSymlink(_symlink));

			/// <summary>
			/// The writer keeps a symlink rather than the TDest, and every operation resolves the
			/// destination from it again.
			/// </summary>
			public GenericSerialWriterImpl(TSerializer serializer, TDest dest)
			{
				_serializer = serializer;
				_symlink = serializer.GetSymlinkForDest(dest);
			}

			/// <summary>
			/// Lets GetWriterWithCustomSerializers pair a different serializer with the same
			/// symlink, so both writers target the same destination.
			/// </summary>
			private GenericSerialWriterImpl(TSerializer serializer, TDestSymlink symlink)
			{
				_serializer = serializer;
				_symlink = symlink;
			}

			/// <summary>
			/// Resolves the destination from the symlink on each call, then defers to the
			/// serializer's full Write, so all flags and strategies apply.
			/// </summary>
			public override void Write(object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
			{
				TDest dest = _serializer.GetDestFromSymlink(_symlink);
				_serializer.Write(dest, obj, type, flags, progressTracker);
			}

			public override void WriteToPath(string path, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
			{
				TDest dest = _serializer.GetDestFromSymlink(_symlink);
				// MakeDestAtPath takes dest by ref and may change the local copy; only the
				// returned pathed dest is written to.
				TDest pathedDest = _serializer.MakeDestAtPath(ref dest, path);
				_serializer.Write(pathedDest, obj, type, flags, progressTracker);
			}

			/// <summary>
			/// Goes straight to the serializer's reflective writer for the given type, so only
			/// reflection-based writing is used here.
			/// </summary>
			public override void ReflectiveWrite(object obj, Type type, ProgressTracker progressTracker = null)
			{
				TDest dest = _serializer.GetDestFromSymlink(_symlink);
				_serializer.ReflectiveWrite(dest, obj, type, progressTracker);
			}

			public override void ReflectiveWriteToPath(string path, object obj, Type type, ProgressTracker progressTracker = null)
			{
				TDest dest = _serializer.GetDestFromSymlink(_symlink);
				TDest pathedDest = _serializer.MakeDestAtPath(ref dest, path);
				_serializer.ReflectiveWrite(pathedDest, obj, type, progressTracker);
			}

			/// <summary>
			/// The new writer is built from the pathed dest via the public constructor, so it gets
			/// its own symlink for that sub-destination.
			/// </summary>
			public override GenericSerialWriter GetWriterAtPath(string relativePath)
			{
				TDest dest = _serializer.GetDestFromSymlink(_symlink);
				TDest pathedDest = _serializer.MakeDestAtPath(ref dest, relativePath);
				return new GenericSerialWriterImpl(_serializer, pathedDest);
			}

			/// <summary>
			/// A null array throws ArgumentNullException; the individual entries are not checked
			/// here.
			/// </summary>
			public override GenericSerialWriter GetWriterWithCustomSerializers(params IGenericSerializer[] customSerializers)
			{
				if (customSerializers == null)
					throw new ArgumentNullException(nameof(customSerializers));

				// The serializer comes from CreateNewSerializer given the current one, and each
				// custom serializer is registered on it with the value 0. Only the returned writer
				// uses that serializer.
				TSerializer serializer = _serializer.CreateNewSerializer(_serializer);
				foreach (IGenericSerializer customSerializer in customSerializers)
					serializer.RegisterCustomSerializer(customSerializer, 0);

				return new GenericSerialWriterImpl(serializer, _symlink);
			}
		}

		private partial class GenericSerialReaderImpl : GenericSerialReader
		{
			/// <summary>
			/// The key is taken from the stored source directly, because the reader holds a TSource
			/// rather than a symlink.
			/// </summary>
			public override object SourceKey => _serializer.GetGenericSourceKey(_source);

			public GenericSerialReaderImpl(TSerializer serializer, TSource source)
				: base()
			{
				_serializer = serializer;
				_source = source;
			}

			/// <summary>
			/// Lets user code test whether a path exists before reading from it.
			/// </summary>
			public override bool HasValueAt(string path)
			{
				return _serializer.SourceHasPath(_source, path);
			}

			/// <summary>
			/// Defers to the serializer's full Read, so polymorphism, construction and the other
			/// strategies all apply to the value at this source.
			/// </summary>
			public override object Read(Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
			{
				return _serializer.Read(_source, type, flags, progressTracker);
			}

			/// <summary>
			/// The path is resolved against this reader's source for this one read; the reader
			/// keeps pointing at its original source.
			/// </summary>
			public override object ReadFromPath(string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
			{
				TSource pathedSource = _serializer.GetSourceAtPath(_source, path);
				return _serializer.Read(pathedSource, type, flags, progressTracker);
			}

			/// <summary>
			/// Fills an existing target instead of creating an object, going through the
			/// serializer's content strategies.
			/// </summary>
			public override void ReadContent(object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
			{
				_serializer.ReadContent(_source, target, type, flags, progressTracker);
			}

			public override void ReadContentFromPath(string path, object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
			{
				TSource pathedSource = _serializer.GetSourceAtPath(_source, path);
				_serializer.ReadContent(pathedSource, target, type, flags, progressTracker);
			}

			/// <summary>
			/// Only the reflective path is used; forceNoOption passes straight through to the
			/// serializer.
			/// </summary>
			public override void ReflectiveRead(object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null)
			{
				_serializer.ReflectiveRead(_source, target, type, forceNoOption, progressTracker);
			}

			public override void ReflectiveReadFromPath(string path, object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null)
			{
				TSource pathedSource = _serializer.GetSourceAtPath(_source, path);
				_serializer.ReflectiveRead(pathedSource, target, type, forceNoOption, progressTracker);
			}

			/// <summary>
			/// Returns a reader scoped to the sub-source that shares this reader's serializer.
			/// </summary>
			public override GenericSerialReader GetReaderAtPath(string relativePath)
			{
				TSource pathedSource = _serializer.GetSourceAtPath(_source, relativePath);
				return new GenericSerialReaderImpl(_serializer, pathedSource);
			}

			/// <summary>
			/// Like the writer version: the array must not be null, and each deserializer is
			/// registered with the value 0 on a serializer from CreateNewSerializer, which then
			/// reads the same source.
			/// </summary>
			public override GenericSerialReader GetReaderWithCustomDeserializers(params IGenericDeserializer[] customDeserializers)
			{
				if (customDeserializers == null)
					throw new ArgumentNullException(nameof(customDeserializers));

				TSerializer serializer = _serializer.CreateNewSerializer(_serializer);
				foreach (IGenericDeserializer customDeserializer in customDeserializers)
					serializer.RegisterCustomDeserializer(customDeserializer, 0);

				return new GenericSerialReaderImpl(serializer, _source);
			}

			/// <summary>
			/// Same pattern again for content deserializers; the returned reader differs from this
			/// one only in the serializer it uses.
			/// </summary>
			public override GenericSerialReader GetReaderWithCustomContentDeserializers(params IGenericContentDeserializer[] customContentDeserializers)
			{
				if (customContentDeserializers == null)
					throw new ArgumentNullException(nameof(customContentDeserializers));

				TSerializer serializer = _serializer.CreateNewSerializer(_serializer);
				foreach (IGenericContentDeserializer customContentDeserializer in customContentDeserializers)
					serializer.RegisterCustomContentDeserializer(customContentDeserializer, 0);

				return new GenericSerialReaderImpl(serializer, _source);
			}
		}
	}
}
