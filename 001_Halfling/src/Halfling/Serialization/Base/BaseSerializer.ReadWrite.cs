/*
 * Writes objects to a destination and reads them back from a source, where both are abstract types
 * that a concrete subclass supplies. The public Write, Read, ReadContent and Reflective entry
 * points check their arguments and pass the work to private overloads. Those overloads look up a
 * plan for each type, build it lazily under a lock and cache it. A plan is an ordered list of
 * candidate methods: custom serializers found on this serializer or up its chain of base
 * serializers, derived-type handling, self-serialization, constructors and reflection. Registering
 * a custom serializer clears the cached plans, and events clear them in every serializer built on
 * this one.
 */
using Halfling.Events;
using Halfling.Logging;
using Halfling.Reflection;
using Halfling.Serialization.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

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
		/// <summary>
		/// DeclaredOnly stops each type from also returning its inherited members. The reflection
		/// scans walk the whole hierarchy themselves, so without this flag a base class member
		/// would be listed once for every type that derives from it.
		/// </summary>
		private const BindingFlags BINDING_FLAGS = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// This instance cast once to the concrete serializer type. It is handed to methods and
		/// constructors that take a TSerializer, and it starts every walk up the base chain.
		/// </summary>
		private readonly TSerializer _self;
		/// <summary>
		/// The serializer this one was created on top of. It stays null for serializers built with
		/// registerDefaults. The plan builders climb this chain to find custom serializers, and the
		/// reflection-info lookups hand their work to it.
		/// </summary>
		private readonly TSerializer _base;

		/// <summary>
		/// The six registration lists are kept sorted by InsertByOrder, highest order first. The
		/// Get*Serializer helpers take the first entry that accepts a type, so the higher order
		/// wins.
		/// </summary>
		private readonly List<Ordered<TIBaseSerializer, int>> _customSpecificSerializers = new List<Ordered<TIBaseSerializer, int>>();
		private readonly List<Ordered<IGenericSerializer, int>> _customGenericSerializers = new List<Ordered<IGenericSerializer, int>>();
		private readonly List<Ordered<TIBaseDeserializer, int>> _customSpecificDeserializers = new List<Ordered<TIBaseDeserializer, int>>();
		private readonly List<Ordered<IGenericDeserializer, int>> _customGenericDeserializers = new List<Ordered<IGenericDeserializer, int>>();
		private readonly List<Ordered<TIBaseContentDeserializer, int>> _customSpecificContentDeserializers = new List<Ordered<TIBaseContentDeserializer, int>>();
		private readonly List<Ordered<IGenericContentDeserializer, int>> _customGenericContentDeserializers = new List<Ordered<IGenericContentDeserializer, int>>();

		/// <summary>
		/// These caches are keyed by the type being written or read. Registering a custom
		/// serializer or deserializer clears the two plan caches, _serializationInfos and
		/// _deserializationInfos. The two reflection caches are never cleared.
		/// </summary>
		private readonly Dictionary<Type, SerializationInfo> _serializationInfos = new Dictionary<Type, SerializationInfo>();
		private readonly Dictionary<Type, SerializationReflectionInfo> _serializationReflectionInfos = new Dictionary<Type, SerializationReflectionInfo>();
		private readonly Dictionary<Type, DeserializationInfo> _deserializationInfos = new Dictionary<Type, DeserializationInfo>();
		private readonly Dictionary<Type, DeserializationReflectionInfo> _deserializationReflectionInfos = new Dictionary<Type, DeserializationReflectionInfo>();
		/// <summary>
		/// Objects read from types marked with DeserializeOnceAndSaveAttribute, grouped by type, so
		/// that a later read of the same source tracking key returns the saved instance.
		/// </summary>
		private readonly Dictionary<Type, List<StoredObject>> _storedObjects = new Dictionary<Type, List<StoredObject>>();

		protected abstract string GetSourceName(TSource source);
		protected abstract string GetDestName(TDest dest);

		/// <summary>
		/// These path helpers take the alias lists built by GetAliasList. ReflectiveRead checks
		/// SourceHasPaths before it calls GetSourceAtPaths, and it reports a missing member when
		/// the check fails.
		/// </summary>
		protected abstract bool SourceHasPath(TSource source, string path);
		protected abstract bool SourceHasPaths(TSource source, List<string> paths);
		protected abstract TSource GetSourceAtPath(TSource source, string path);
		protected abstract TSource GetSourceAtPaths(TSource source, List<string> paths);
		/// <summary>
		/// The destination is passed by ref, so an implementation may update the caller's dest
		/// while it returns the child destination for the path.
		/// </summary>
		protected abstract TDest MakeDestAtPath(ref TDest dest, string path);

		protected abstract bool SourceIsNull(TSource source);
		/// <summary>
		/// When this returns false, Write falls through and hands the null object to the normal
		/// serialization methods.
		/// </summary>
		protected abstract bool TryPutNullToDest(ref TDest dest);

		/// <summary>
		/// Tracking keys identify a position in the source or destination. Reference tracking uses
		/// them, and so does the stored-object cache in Read.
		/// </summary>
		protected abstract object GetSourceTrackingKey(TSource source);
		protected abstract object GetDestTrackingKey(TDest dest);
		protected abstract void PutTrackingKeyToDest(ref TDest dest, object trackingKey);

		protected abstract object GetGenericSourceKey(TSource source);
		protected abstract object GetGenericDestKey(TDest dest);

		protected abstract TDestSymlink GetSymlinkForDest(TDest dest);
		protected abstract TDest GetDestFromSymlink(TDestSymlink symlink);

		protected abstract TSource DereferenceSource(TSource source);

		protected abstract IObjectSaver CreateObjectSaverForSource(TSource source);
		protected abstract IObjectSaver CreateObjectSaverForDest(TDest dest);

		protected abstract TSerializer CreateNewSerializer(bool registerDefaults);
		protected abstract TSerializer CreateNewSerializer(TSerializer baseSerializer);

		/// <summary>
		/// Raised after every registration. Serializers created on top of this one subscribe in
		/// their constructor so their own plan caches are rebuilt, because those plans may have
		/// picked up this serializer's custom serializers through the base chain.
		/// </summary>
		protected event EventHandler<EventArgs> _customSerializerRegistered;
		protected event EventHandler<EventArgs> _customDeserializerRegistered;

		/// <summary>
		/// Registers every default serializer of the six kinds, each with the order its attribute
		/// declares. Each registration clears the plan caches and raises an event, which costs
		/// little here because the caches are still empty. _base stays null, so this serializer
		/// ends any base chain.
		/// </summary>
		protected BaseSerializer(bool registerDefaults)
		{
			_self = (TSerializer)this;

			if(registerDefaults)
			{
				foreach((TIBaseSerializer specificSerializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<TIBaseSerializer>())
					RegisterCustomSerializer(specificSerializer, order);
				foreach((IGenericSerializer genericSerializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<IGenericSerializer>())
					RegisterCustomSerializer(genericSerializer, order);

				foreach((TIBaseDeserializer specificDeserializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<TIBaseDeserializer>())
					RegisterCustomDeserializer(specificDeserializer, order);
				foreach((IGenericDeserializer genericDeserializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<IGenericDeserializer>())
					RegisterCustomDeserializer(genericDeserializer, order);

				foreach((TIBaseContentDeserializer specificContentDeserializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<TIBaseContentDeserializer>())
					RegisterCustomContentDeserializer(specificContentDeserializer, order);
				foreach((IGenericContentDeserializer genericContentDeserializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<IGenericContentDeserializer>())
					RegisterCustomContentDeserializer(genericContentDeserializer, order);
			}
		}

		/// <summary>
		/// A null baseSerializer gives a serializer with no registrations and no base. Otherwise
		/// the base is kept as the fallback for custom serializers. The subscriptions then clear
		/// this instance's plan caches whenever the base registers a new serializer or
		/// deserializer, because those plans may have resolved to a serializer found on the base.
		/// </summary>
		protected BaseSerializer(TSerializer baseSerializer)
		{
			_self = (TSerializer)this;

			if(baseSerializer != null)
			{
				_base = baseSerializer;
				WeakEventHandler.Subscribe<TSerializer, EventArgs>(_base, nameof(_customSerializerRegistered), (_, __) =>
				{
					_serializationInfos.Clear();
				}, true);
				WeakEventHandler.Subscribe<TSerializer, EventArgs>(_base, nameof(_customDeserializerRegistered), (_, __) =>
				{
					_deserializationInfos.Clear();
				}, true);
			}
		}

		/// <summary>
		/// The runtime type of obj picks the plan, so obj cannot be null here. Use the overload
		/// that takes a type to write null.
		/// </summary>
		public void Write(TDest dest, object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
		{
			if(dest == null)
				throw new ArgumentNullException(nameof(dest));
			if(obj == null)
				throw new ArgumentNullException(nameof(obj));

			Write(dest, obj, obj.GetType(), flags, progressTracker, weight: 1.0f, sliceName: null, overrideSpecificSerializer: null, overrideGenericSerializer: null);
		}

		/// <summary>
		/// obj is not checked, so a null can be written against a declared type. The null path in
		/// the private Write then applies, including polymorphic null writing.
		/// </summary>
		public void Write(TDest dest, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
		{
			if(dest == null)
				throw new ArgumentNullException(nameof(dest));
			if(type == null)
				throw new ArgumentNullException(nameof(type));

			Write(dest, obj, type, flags, progressTracker, weight: 1.0f, sliceName: null, overrideSpecificSerializer: null, overrideGenericSerializer: null);
		}

		/// <summary>
		/// Skips the plan of candidate methods entirely and writes the fields and properties that
		/// the reflection info selects for the object's runtime type.
		/// </summary>
		public void ReflectiveWrite(TDest dest, object obj, ProgressTracker progressTracker = null)
		{
			if(dest == null)
				throw new ArgumentNullException(nameof(dest));
			if(obj == null)
				throw new ArgumentNullException(nameof(obj));

			ReflectiveWrite(dest, obj, GetSerializationReflectionInfo(obj.GetType()), progressTracker);
		}

		public void ReflectiveWrite(TDest dest, object obj, Type type, ProgressTracker progressTracker = null)
		{
			if(dest == null)
				throw new ArgumentNullException(nameof(dest));
			if(obj == null)
				throw new ArgumentNullException(nameof(obj));

			ReflectiveWrite(dest, obj, GetSerializationReflectionInfo(type), progressTracker);
		}

		/// <summary>
		/// Passes a full weight of 1.0 and no slice name, and leaves every override null so the
		/// cached plan decides how the type is read.
		/// </summary>
		public object Read(TSource source, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			if(source == null)
				throw new ArgumentNullException(nameof(source));
			if(type == null)
				throw new ArgumentNullException(nameof(type));

			return Read(source, type, flags, progressTracker, weight: 1.0f, sliceName: null, overrideSpecificDeserializer: null, overrideGenericDeserializer: null, overrideSpecificContentDeserializer: null, overrideGenericContentDeserializer: null);
		}

		/// <summary>
		/// The result is only cast. Any failure to produce a T surfaces from the non-generic Read
		/// as a DeserializeException.
		/// </summary>
		public T Read<T>(TSource source, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			return (T)Read(source, typeof(T), flags, progressTracker);
		}

		/// <summary>
		/// Fills an existing object instead of creating one, using only the content deserialization
		/// methods of its runtime type.
		/// </summary>
		public void ReadContent(TSource source, object target, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			if(source == null)
				throw new ArgumentNullException(nameof(source));
			if(target == null)
				throw new ArgumentNullException(nameof(target));

			ReadContent(source, target, target.GetType(), flags, progressTracker, weight: 1.0f, sliceName: null, overrideSpecificContentDeserializer: null, overrideGenericContentDeserializer: null);
		}

		public void ReadContent(TSource source, object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			if(source == null)
				throw new ArgumentNullException(nameof(source));
			if(target == null)
				throw new ArgumentNullException(nameof(target));

			ReadContent(source, target, type, flags, progressTracker, weight: 1.0f, sliceName: null, overrideSpecificContentDeserializer: null, overrideGenericContentDeserializer: null);
		}

		/// <summary>
		/// forceNoOption makes members marked optional behave as required, so a missing one throws
		/// instead of being skipped or defaulted.
		/// </summary>
		public void ReflectiveRead(TSource source, object target, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			if(source == null)
				throw new ArgumentNullException(nameof(source));
			if(target == null)
				throw new ArgumentNullException(nameof(target));

			ReflectiveRead(source, target, GetDeserializationReflectionInfo(target.GetType()), forceNoOption, progressTracker);
		}

		public void ReflectiveRead(TSource source, object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			if(source == null)
				throw new ArgumentNullException(nameof(source));
			if(target == null)
				throw new ArgumentNullException(nameof(target));

			ReflectiveRead(source, target, GetDeserializationReflectionInfo(type), forceNoOption, progressTracker);
		}

		/// <summary>
		/// Registering clears this serializer's write plans, because a cached plan may have chosen
		/// a lower-priority serializer or none. The event then clears the plans of serializers
		/// built on this one.
		/// </summary>
		public void RegisterCustomSerializer(TIBaseSerializer s, int order = 0)
		{
			if(s == null)
				throw new ArgumentNullException(nameof(s));

			var os = new Ordered<TIBaseSerializer, int>(s, order);
			InsertByOrder(_customSpecificSerializers, os);

			_serializationInfos.Clear();
			_customSerializerRegistered?.Invoke(this, EventArgs.Empty);
		}

		public void RegisterCustomSerializer(IGenericSerializer s, int order = 0)
		{
			if(s == null)
				throw new ArgumentNullException(nameof(s));

			var os = new Ordered<IGenericSerializer, int>(s, order);
			InsertByOrder(_customGenericSerializers, os);

			_serializationInfos.Clear();
			_customSerializerRegistered?.Invoke(this, EventArgs.Empty);
		}

		public void RegisterCustomDeserializer(TIBaseDeserializer d, int order = 0)
		{
			if(d == null)
				throw new ArgumentNullException(nameof(d));

			var od = new Ordered<TIBaseDeserializer, int>(d, order);
			InsertByOrder(_customSpecificDeserializers, od);

			_deserializationInfos.Clear();
			_customDeserializerRegistered?.Invoke(this, EventArgs.Empty);
		}

		public void RegisterCustomDeserializer(IGenericDeserializer d, int order = 0)
		{
			if(d == null)
				throw new ArgumentNullException(nameof(d));

			var od = new Ordered<IGenericDeserializer, int>(d, order);
			InsertByOrder(_customGenericDeserializers, od);

			_deserializationInfos.Clear();
			_customDeserializerRegistered?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Unlike the other Register methods, the content deserializer registrations do not check
		/// their argument for null before inserting it.
		/// </summary>
		public void RegisterCustomContentDeserializer(TIBaseContentDeserializer d, int order = 0)
		{
			var od = new Ordered<TIBaseContentDeserializer, int>(d, order);
			InsertByOrder(_customSpecificContentDeserializers, od);

			_deserializationInfos.Clear();
			_customDeserializerRegistered?.Invoke(this, EventArgs.Empty);
		}

		public void RegisterCustomContentDeserializer(IGenericContentDeserializer d, int order = 0)
		{
			var od = new Ordered<IGenericContentDeserializer, int>(d, order);
			InsertByOrder(_customGenericContentDeserializers, od);

			_deserializationInfos.Clear();
			_customDeserializerRegistered?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Wraps this serializer and the destination for serializers that work through the generic
		/// writer interface. Write uses it when a generic override is given.
		/// </summary>
		public GenericSerialWriter CreateGenericSerialWriter(TDest dest)
		{
			return new GenericSerialWriterImpl(_self, dest);
		}

		public GenericSerialReader CreateGenericSerialReader(TSource source)
		{
			return new GenericSerialReaderImpl(_self, source);
		}

		/// <summary>
		/// weight is this call's share of the parent progress operation, and sliceName labels the
		/// slice. A non-null override serializer replaces the cached method list for this single
		/// call. The overrides come from a member's Serialize attribute.
		/// </summary>
		private void Write(TDest dest, object obj, Type type, WriteFlags flags, ProgressTracker pt, float weight, string sliceName, TIBaseSerializer overrideSpecificSerializer, IGenericSerializer overrideGenericSerializer)
		{
			pt?.BeginSubOperation(1.0f, sliceName, weight);

			// Paired with EndOperation in the finally block, so the serial state is released on
			// the early returns below and on exceptions.
			SerialState ss = SerialState.BeginOperation();
			try
			{
				SerializationInfo serializationInfo = GetSerializationInfo(type);

				// If obj is null and the type allows nulls, the method first tries a polymorphic
				// null marker, unless DisablePolymorphism is set. It then tries the destination's
				// own null form. If both refuse, it carries on with obj still null.
				if(!serializationInfo.DisableNullSerialization && obj == null)
				{
					if((flags & WriteFlags.DisablePolymorphism) == 0 && TryWriteNullPolymorphically(dest, type, flags, pt, serializationInfo))
						return;
					if(TryPutNullToDest(ref dest))
						return;
				}

				// On the first sighting of obj, the method records the destination's tracking key
				// for it. A later write of the same object in this operation puts that key in
				// place of a second copy.
				if(serializationInfo.TrackMultipleReferences && (flags & WriteFlags.DontTrackMultipleReferences) == 0)
				{
					if(ss.TryGetTrackedSource(obj, out object trackingKey))
					{
						PutTrackingKeyToDest(ref dest, trackingKey);
						return; // No need to write the object again
					}
					else
					{
						ss.TrackSource(obj, GetDestTrackingKey(dest));
					}
				}

				// The saver is attached before any serialization method runs, so the object holds
				// it while its own serialization code executes.
				if((flags & WriteFlags.DontSetObjectSaver) == 0 && serializationInfo.ObjectSaverField != null)
				{
					IObjectSaver saver = CreateObjectSaverForDest(dest);
					if(saver != null)
						serializationInfo.ObjectSaverField.SetValue(obj, saver);
				}

				bool hadMethod = false;
				if(overrideSpecificSerializer != null)
				{
					overrideSpecificSerializer.Write(_self, dest, obj, type, pt);
					hadMethod = true;
				}
				else if(overrideGenericSerializer != null)
				{
					overrideGenericSerializer.Write(CreateGenericSerialWriter(dest), obj, type, pt);
					hadMethod = true;
				}
				else
				{
					// The methods follow the order GetSerializationInfo gave them. The first one
					// whose TrySerialize returns true ends the search. If none accepts, the
					// exception below is thrown.
					foreach(SerializationMethod method in serializationInfo.SerializationMethods)
					{
						if(method.TrySerialize(_self, dest, obj, type, flags, pt))
						{
							hadMethod = true;
							break;
						}
					}
				}

				if(!hadMethod)
					throw new SerializeException($"No serialization method found for object of type {type.Name}.");
			}
			catch(Exception e) when(!(e is System.Threading.ThreadAbortException) && !(e is SerializeException))
			{
				throw new SerializeException($"Serialization to destination \"{GetDestName(dest)}\" failed.", e);
			}
			finally
			{
				SerialState.EndOperation();
				pt?.EndSubOperation();
			}
		}

		/// <summary>
		/// Each selected field or property is written to a child destination named by its alias.
		/// Each member's Write opens a progress slice of that member's weight.
		/// </summary>
		private void ReflectiveWrite(TDest dest, object obj, SerializationReflectionInfo sri, ProgressTracker pt)
		{
			if(obj == null)
				throw new ArgumentNullException(nameof(obj), "Cannot write null objects reflectively.");

			try
			{
				// Total progress equals the sum of the member weights. For example, two fields of
				// weight 1 and a property of weight 2 give 4, so each member's slice is measured
				// against 4.
				pt?.BeginSubOperation(GetTotalWeights(sri.ReflectiveSerialFields) + GetTotalWeights(sri.ReflectiveSerialProperties));

				foreach(FieldSerializationInfo fsi in sri.ReflectiveSerialFields)
				{
					object val = fsi.Field.GetValue(obj);
					Write(MakeDestAtPath(ref dest, fsi.Alias), val, fsi.Field.FieldType, fsi.WriteFlags, pt, fsi.Weight, fsi.Alias, fsi.OverrideSpecificSerializer, fsi.OverrideGenericSerializer);
				}

				foreach(PropertySerializationInfo psi in sri.ReflectiveSerialProperties)
				{
					// Attributed properties with no getter are skipped when writing. Implicitly
					// chosen properties always have a public getter.
					if(psi.Property.CanRead)
					{
						object val = psi.Property.GetValue(obj);
						Write(MakeDestAtPath(ref dest, psi.Alias), val, psi.Property.PropertyType, psi.WriteFlags, pt, psi.Weight, psi.Alias, psi.OverrideSpecificSerializer, psi.OverrideGenericSerializer);
					}
				}
			}
			catch(Exception e) when(!(e is System.Threading.ThreadAbortException) && !(e is SerializeException))
			{
				throw new SerializeException($"Writing reflectively to destination \"{GetDestName(dest)}\" failed.", e);
			}
			finally
			{
				pt?.EndSubOperation();
			}
		}

		/// <summary>
		/// This method follows the steps of a read in order: the null check, dereferencing, the
		/// stored-object and tracking lookups, creation by a deserialization method, a fallback
		/// construction, then filling by a content method and attaching the object saver.
		/// </summary>
		private object Read(TSource source, Type type, ReadFlags flags, ProgressTracker pt, float weight, string sliceName, TIBaseDeserializer overrideSpecificDeserializer, IGenericDeserializer overrideGenericDeserializer, TIBaseContentDeserializer overrideSpecificContentDeserializer, IGenericContentDeserializer overrideGenericContentDeserializer)
		{
			pt?.BeginSubOperation(1.0f, sliceName, weight);
			SerialState ss = SerialState.BeginOperation();

			try
			{
				DeserializationInfo deserializationInfo = GetDeserializationInfo(type);

				// The null check runs on the source before DereferenceSource. For example, a null
				// source asked for int throws, while the same source returns null for int? or for
				// string.
				if(!deserializationInfo.DisableNullSerialization)
				{
					if(SourceIsNull(source))
					{
						Type underlyingNullableType = Nullable.GetUnderlyingType(type);
						if(type.IsValueType && underlyingNullableType == null)
							throw new DeserializeException($"Deserializing from null source '{GetSourceName(source)}' but the requested type '{type}' isn't nullable.");

						return null;
					}
				}

				source = DereferenceSource(source);

				// Storing is turned off for any read that bypasses the normal method choice:
				// skipped custom or self deserializers, ForceNoOption or DisablePolymorphism. A
				// plain read never returns an object saved by such a read.
				bool store = deserializationInfo.Store && (flags & (ReadFlags.SkipCustomDeserializer | ReadFlags.SkipSelfDeserializer | ReadFlags.ForceNoOption | ReadFlags.DisablePolymorphism)) == 0;
				if(store && StoredObject.TryGetStoredObject(type, GetSourceTrackingKey(source), _storedObjects, out object storedObj))
					return storedObj;

				object trackingKey = null;
				// trackingKey stays null when tracking is off. The TrackObject call below checks
				// it, so only reads that looked up a key record their result.
				if(deserializationInfo.TrackMultipleReferences && (flags & ReadFlags.DontTrackMultipleReferences) == 0)
				{
					trackingKey = GetSourceTrackingKey(source);
					if(ss.TryGetTrackedObject(trackingKey, type, out object result))
						return result;
				}

				bool hadMethod = false;
				object retObj = null;
				if(overrideSpecificDeserializer != null)
				{
					retObj = overrideSpecificDeserializer.Read(_self, source, type, pt);
					hadMethod = true;
				}
				else if(overrideGenericDeserializer != null)
				{
					retObj = overrideGenericDeserializer.Read(CreateGenericSerialReader(source), type, pt);
					hadMethod = true;
				}
				else
				{
					foreach(DeserializationMethod method in deserializationInfo.DeserializationMethods)
					{
						if(method.TryDeserialize(_self, source, type, flags, pt, out retObj))
						{
							hadMethod = true;
							break;
						}
					}
				}

				// No creating method ran, so an empty instance is made and then filled by content
				// deserialization. The parameterless constructor is used when the plan kept one.
				// Otherwise GetSafeUninitializedObject allocates the object without running any
				// constructor.
				if(!hadMethod)
				{
					if(deserializationInfo.DefaultConstructor != null)
						retObj = deserializationInfo.DefaultConstructor.Invoke(new object[0]);
					else
						retObj = FormatterServices.GetSafeUninitializedObject(type);
				}

				// The new object is registered, and saved when storing, before its content is
				// read. A nested read of the same tracking key during content reading therefore
				// gets this instance, so cyclic references resolve to the same object.
				if(deserializationInfo.TrackMultipleReferences && retObj != null && trackingKey != null)
					ss.TrackObject(trackingKey, retObj);

				if(store)
					StoredObject.SaveStoredObject(retObj, type, GetSourceTrackingKey(source), _storedObjects);

				// Content deserialization runs only for an object the fallback constructed. An
				// object returned by a deserialization method is taken as complete.
				if(!hadMethod)
				{
					if(overrideSpecificContentDeserializer != null)
					{
						overrideSpecificContentDeserializer.ReadContent(_self, source, retObj, type, pt);
						hadMethod = true;
					}
					else if(overrideGenericContentDeserializer != null)
					{
						overrideGenericContentDeserializer.ReadContent(CreateGenericSerialReader(source), retObj, type, pt);
						hadMethod = true;
					}
					else
					{
						foreach(ContentDeserializationMethod method in deserializationInfo.ContentDeserializationMethods)
						{
							if(method.TryDeserializeContent(_self, source, retObj, type, flags, pt))
							{
								hadMethod = true;
								break;
							}
						}
					}
				}

				// This SerializeException is not excluded by the catch filter below, so callers
				// receive it wrapped in a DeserializeException that names the source.
				if(!hadMethod)
					throw new SerializeException($"No deserialization method found for object of type {type.Name}.");

				if((flags & ReadFlags.DontSetObjectSaver) == 0 && deserializationInfo.ObjectSaverField != null)
				{
					IObjectSaver saver = CreateObjectSaverForSource(source);
					if(saver != null)
						deserializationInfo.ObjectSaverField.SetValue(retObj, saver);
				}

				return retObj;
			}
			catch(Exception e) when(!(e is System.Threading.ThreadAbortException) && !(e is DeserializeException))
			{
				throw new DeserializeException($"Deserialization from source \"{GetSourceName(source)}\" failed.", e);
			}
			finally
			{
				SerialState.EndOperation();
				pt?.EndSubOperation();
			}
		}

		/// <summary>
		/// Fills target in place. It skips the null check, reference tracking and the stored-object
		/// cache that Read performs, because the object already exists.
		/// </summary>
		private void ReadContent(TSource source, object target, Type type, ReadFlags flags, ProgressTracker pt, float weight, string sliceName, TIBaseContentDeserializer overrideSpecificContentDeserializer, IGenericContentDeserializer overrideGenericContentDeserializer)
		{
			pt?.BeginSubOperation(1.0f, sliceName, weight);

			SerialState ss = SerialState.BeginOperation();
			try
			{
				DeserializationInfo deserializationInfo = GetDeserializationInfo(type);

				source = DereferenceSource(source);

				bool hadMethod = false;
				if(overrideSpecificContentDeserializer != null)
				{
					overrideSpecificContentDeserializer.ReadContent(_self, source, target, type, pt);
					hadMethod = true;
				}
				else if(overrideGenericContentDeserializer != null)
				{
					overrideGenericContentDeserializer.ReadContent(CreateGenericSerialReader(source), target, type, pt);
					hadMethod = true;
				}
				else
				{
					foreach(ContentDeserializationMethod method in deserializationInfo.ContentDeserializationMethods)
					{
						if(method.TryDeserializeContent(_self, source, target, type, flags, pt))
						{
							hadMethod = true;
							break;
						}
					}
				}

				if(!hadMethod)
					throw new SerializeException($"No content deserialization method found for object of type {type.Name}.");

				if((flags & ReadFlags.DontSetObjectSaver) == 0 && deserializationInfo.ObjectSaverField != null)
				{
					IObjectSaver saver = CreateObjectSaverForSource(source);
					if(saver != null)
						deserializationInfo.ObjectSaverField.SetValue(target, saver);
				}
			}
			catch(Exception e) when(!(e is System.Threading.ThreadAbortException) && !(e is DeserializeException))
			{
				throw new DeserializeException($"Deserialization from source \"{GetSourceName(source)}\" failed.", e);
			}
			finally
			{
				SerialState.EndOperation();
				pt?.EndSubOperation();
			}
		}

		/// <summary>
		/// Fields are handled first, then properties. A member with ReadContentOnly fills the
		/// object it currently holds. Any other member is read afresh through Read and assigned.
		/// </summary>
		private void ReflectiveRead(TSource source, object target, DeserializationReflectionInfo dri, bool forceNoOption, ProgressTracker pt)
		{
			if(target == null)
				throw new ArgumentNullException(nameof(target), "Cannot fill null objects.");

			pt?.BeginSubOperation(GetTotalWeights(dri.ReflectiveSerialFields) + GetTotalWeights(dri.ReflectiveSerialProperties));
			try
			{
				source = DereferenceSource(source);

				foreach(FieldDeserializationInfo fdi in dri.ReflectiveSerialFields)
				{
					if(fdi.ReadContentOnly)
					{
						// For a value-type field, GetValue returns a boxed copy. ReadContent fills
						// that box, and the SetValue below writes the filled copy back, since
						// otherwise the change would be lost.
						object val = fdi.Field.GetValue(target);
						if(val == null)
							throw new DeserializeException($"ReadContentOnly was set to true but the object's '{fdi.Aliases[0]}' field was null.");

						if(SourceHasPaths(source, fdi.Aliases))
						{
							ReadContent(GetSourceAtPaths(source, fdi.Aliases), val, fdi.Field.FieldType, fdi.ReadFlags, pt, fdi.Weight, fdi.Aliases[0], fdi.OverrideSpecificContentDeserializer, fdi.OverrideGenericContentDeserializer);
							if(fdi.Field.FieldType.IsValueType)
								fdi.Field.SetValue(target, val);
						}
						else if(!fdi.Optional | forceNoOption)
						{
							throw new DeserializeException($"Unable to find source for non-optional field \"{fdi.Aliases[0]}\" in source \"{GetSourceName(source)}\".");
						}
					}
					else
					{
						if(SourceHasPaths(source, fdi.Aliases))
						{
							object val = Read(GetSourceAtPaths(source, fdi.Aliases), fdi.Field.FieldType, fdi.ReadFlags, pt, fdi.Weight, fdi.Aliases[0], fdi.OverrideSpecificDeserializer, fdi.OverrideGenericDeserializer, fdi.OverrideSpecificContentDeserializer, fdi.OverrideGenericContentDeserializer);
							fdi.Field.SetValue(target, val);
						}
						else if(fdi.Optional && !forceNoOption)
						{
							// A missing optional member with no default value keeps whatever the
							// target already holds, for example a value set by its constructor.
							if(fdi.DefaultValue != null)
								fdi.Field.SetValue(target, fdi.DefaultValue);
						}
						else
						{
							throw new DeserializeException($"Unable to find source for non-optional field \"{fdi.Aliases[0]}\" in source \"{GetSourceName(source)}\".");
						}
					}
				}

				foreach(PropertyDeserializationInfo pdi in dri.ReflectiveSerialProperties)
				{
					// A ReadContentOnly property without a getter does not take this branch. When
					// it has a setter it is read as a whole in the branch below. A property with
					// neither a usable getter nor a setter is skipped silently.
					if(pdi.ReadContentOnly && pdi.Property.CanRead)
					{
						object val = pdi.Property.GetValue(target);
						if(val == null)
							throw new DeserializeException($"ReadContentOnly was set to true but the object's '{pdi.Aliases[0]}' property was null.");

						if(SourceHasPaths(source, pdi.Aliases))
						{
							ReadContent(GetSourceAtPaths(source, pdi.Aliases), val, pdi.Property.PropertyType, pdi.ReadFlags, pt, pdi.Weight, pdi.Aliases[0], pdi.OverrideSpecificContentDeserializer, pdi.OverrideGenericContentDeserializer);
							// The filled box can only be written back through a setter, so a
							// value-type property with ReadContentOnly set and no setter throws
							// instead of silently losing the content.
							if(pdi.Property.PropertyType.IsValueType)
							{
								if(pdi.Property.CanWrite)
									pdi.Property.SetValue(target, val);
								else
									throw new DeserializeException($"ReadContentOnly was set to true on an object's '{pdi.Aliases[0]}' value-type property with no setter.");
							}
						}
						else if(!pdi.Optional | forceNoOption)
						{
							throw new DeserializeException($"Unable to find source for non-optional property \"{pdi.Aliases[0]}\" in source \"{GetSourceName(source)}\".");
						}
					}
					else if(pdi.Property.CanWrite)
					{
						if(SourceHasPaths(source, pdi.Aliases))
						{
							object val = Read(GetSourceAtPaths(source, pdi.Aliases), pdi.Property.PropertyType, pdi.ReadFlags, pt, pdi.Weight, pdi.Aliases[0], pdi.OverrideSpecificDeserializer, pdi.OverrideGenericDeserializer, pdi.OverrideSpecificContentDeserializer, pdi.OverrideGenericContentDeserializer);
							pdi.Property.SetValue(target, val, null);
						}
						else if(pdi.Optional && !forceNoOption)
						{
							if(pdi.DefaultValue != null)
								pdi.Property.SetValue(target, pdi.DefaultValue);
						}
						else
						{
							throw new DeserializeException($"Unable to find source for non-optional property \"{pdi.Aliases[0]}\" in source \"{GetSourceName(source)}\".");
						}
					}
				}
			}
			catch(Exception e) when(!(e is System.Threading.ThreadAbortException) && !(e is DeserializeException))
			{
				throw new DeserializeException($"Reflecting from source \"{GetSourceName(source)}\" failed.", e);
			}
			finally
			{
				pt?.EndSubOperation();
			}
		}

		/// <summary>
		/// Synchronized locks this instance for each call, so two threads cannot build and add the
		/// same type's plan at once, which would make Dictionary.Add throw.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private SerializationInfo GetSerializationInfo(Type type)
		{
			if(_serializationInfos.TryGetValue(type, out SerializationInfo info))
				return info;

			info = new SerializationInfo();
			info.TrackMultipleReferences = type.GetCustomAttribute<TrackMultipleReferencesAttribute>()?.AppliesToSerializer(typeof(TSerializer)) ?? false;
			info.DisableNullSerialization = type.GetCustomAttribute<DisableNullSerializationAttribute>()?.AppliesToSerializer(typeof(TSerializer)) ?? false;
			info.ObjectSaverField = ObjectSaverAttribute.GetObjectSaverField(type);

			List<SerializationMethod> serializationMethods = new List<SerializationMethod>();

			// The search checks this serializer first, then its bases, and stops at the nearest
			// one that has a matching custom serializer. At each level a specific serializer takes
			// precedence over a generic one, so at most one custom method enters the plan.
			TSerializer curBase = _self;
			do
			{
				if(SpecificSerializerSerializationMethod.TryCreate(curBase, type, out SerializationMethod method))
				{
					serializationMethods.Add(method);
					break;
				}
				else if(GenericSerializerSerializationMethod.TryCreate(curBase, type, out method))
				{
					serializationMethods.Add(method);
					break;
				}

				curBase = curBase._base;
			} while(curBase != null);

			// The plan's fallbacks follow in fixed order: derived-type handling, DeserializeAs,
			// self-serialization with specific taking precedence over generic, and reflection.
			// Write tries them in this order.
			if(DerivedTypeSerializationMethod.TryCreate(type, out SerializationMethod derivedTypeMethod))
				serializationMethods.Add(derivedTypeMethod);

			if(DeserializeAsSerializationMethod.TryCreate(type, out SerializationMethod dwmdMethod))
				serializationMethods.Add(dwmdMethod);

			if(SpecificSelfSerializationMethod.TryCreate(type, out SerializationMethod specificSelfMethod))
				serializationMethods.Add(specificSelfMethod);
			else if(GenericSelfSerializationMethod.TryCreate(type, out SerializationMethod genericSelfMethod))
				serializationMethods.Add(genericSelfMethod);

			if(ReflectionSerializationMethod.TryCreate(_self, type, out SerializationMethod reflectionMethod))
				serializationMethods.Add(reflectionMethod);

			info.SerializationMethods = serializationMethods.ToArray();

			_serializationInfos.Add(type, info);
			return info;
		}

		/// <summary>
		/// A serializer with a base keeps only a reference to the base's result. Every serializer
		/// in a chain therefore shares the reflection info computed by the root.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private SerializationReflectionInfo GetSerializationReflectionInfo(Type type)
		{
			if(_serializationReflectionInfos.TryGetValue(type, out SerializationReflectionInfo info))
				return info;
			if(_base != null)
			{
				info = _base.GetSerializationReflectionInfo(type);
				_serializationReflectionInfos.Add(type, info);
				return info;
			}

			info = new SerializationReflectionInfo();

			// Includes base classes and interfaces. Together with DeclaredOnly, each member is
			// listed once, under the type that declares it.
			List<Type> allTypes = GetAllTypes(type);

			ReflectiveSerialization reflectiveAttrib = GetReflectiveSerializationAttribute(type);
			bool isExplicit = reflectiveAttrib?.Explicit ?? false;

			// Fields
			{
				List<FieldSerializationInfo> fieldInfos = new List<FieldSerializationInfo>();

				foreach(FieldInfo field in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
				{
					SerializeAttribute serializeAttrib = GetSerializeAttribute(field);
					// An attribute that applies but has Write false excludes the member
					// completely, even when the member is public and would otherwise be picked
					// implicitly.
					if(serializeAttrib != null && serializeAttrib.AppliesToSerializer(typeof(TSerializer)))
					{
						if(serializeAttrib.Write)
						{
							// The cached override is cast to both interfaces. If it implements
							// neither, both are null and the member falls back to the type's
							// normal plan.
							object overrideSerializer = serializeAttrib.OverrideSerializer != null ? SerializerCache.Get(serializeAttrib.OverrideSerializer) : null;

							FieldSerializationInfo fieldInfo = new FieldSerializationInfo()
							{
								Field = field,
								WriteFlags = serializeAttrib.WriteFlags,
								Weight = serializeAttrib.ProgressWeight,
								Alias = serializeAttrib.Alias ?? field.Name,
								OverrideSpecificSerializer = overrideSerializer as TIBaseSerializer,
								OverrideGenericSerializer = overrideSerializer as IGenericSerializer,
							};

							fieldInfos.Add(fieldInfo);
						}
					}
					else if(!isExplicit && field.IsPublic)
					{
						FieldSerializationInfo fieldInfo = new FieldSerializationInfo()
						{
							Field = field,
							WriteFlags = WriteFlags.None,
							Weight = 1.0f,
							Alias = field.Name,
						};

						fieldInfos.Add(fieldInfo);
					}
				}

				info.ReflectiveSerialFields = fieldInfos.ToArray();
			}

			// Properties
			{
				List<PropertySerializationInfo> propertyInfos = new List<PropertySerializationInfo>();

				foreach(PropertyInfo property in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
				{
					if(property.GetIndexParameters().Length != 0)
						continue;

					SerializeAttribute serializeAttrib = GetSerializeAttribute(property);
					if(serializeAttrib != null && serializeAttrib.AppliesToSerializer(typeof(TSerializer)))
					{
						if(serializeAttrib.Write)
						{
							object overrideSerializer = serializeAttrib.OverrideSerializer != null ? SerializerCache.Get(serializeAttrib.OverrideSerializer) : null;

							PropertySerializationInfo propertyInfo = new PropertySerializationInfo()
							{
								Property = property,
								WriteFlags = serializeAttrib.WriteFlags,
								Weight = serializeAttrib.ProgressWeight,
								Alias = serializeAttrib.Alias ?? property.Name,
								OverrideSpecificSerializer = overrideSerializer as TIBaseSerializer,
								OverrideGenericSerializer = overrideSerializer as IGenericSerializer,
							};

							propertyInfos.Add(propertyInfo);
						}
					}
					else if(!isExplicit && property.CanRead && property.CanWrite && property.GetMethod.IsPublic && property.SetMethod.IsPublic)
					{
						PropertySerializationInfo propertyInfo = new PropertySerializationInfo()
						{
							Property = property,
							WriteFlags = WriteFlags.None,
							Weight = 1.0f,
							Alias = property.Name,
						};

						propertyInfos.Add(propertyInfo);
					}
				}

				info.ReflectiveSerialProperties = propertyInfos.ToArray();
			}

			// True when a reflective attribute is present, even if that attribute selects no
			// members.
			info.CanReflectiveWrite = reflectiveAttrib != null || info.ReflectiveSerialFields.Length != 0 || info.ReflectiveSerialProperties.Length != 0;

			_serializationReflectionInfos.Add(type, info);
			return info;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		private DeserializationInfo GetDeserializationInfo(Type type)
		{
			if(_deserializationInfos.TryGetValue(type, out DeserializationInfo info))
				return info;

			info = new DeserializationInfo();
			info.TrackMultipleReferences = type.GetCustomAttribute<TrackMultipleReferencesAttribute>()?.AppliesToSerializer(typeof(TSerializer)) ?? false;
			info.DisableNullSerialization = type.GetCustomAttribute<DisableNullSerializationAttribute>()?.AppliesToSerializer(typeof(TSerializer)) ?? false;
			info.ObjectSaverField = ObjectSaverAttribute.GetObjectSaverField(type);
			// Unlike the tracking and null attributes, this one is only tested for presence and
			// not checked against the serializer type.
			info.Store = Attribute.IsDefined(type, typeof(DeserializeOnceAndSaveAttribute));

			ReflectiveSerialization reflectiveAttrib = GetReflectiveSerializationAttribute(type);
			// The parameterless constructor, public or not, is kept unless a reflective attribute
			// sets InvokeDefaultConstructor to false. A null constructor makes Read allocate the
			// object without running any constructor.
			if(reflectiveAttrib == null || reflectiveAttrib.InvokeDefaultConstructor)
				info.DefaultConstructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null);

			List<DeserializationMethod> deserializationMethods = new List<DeserializationMethod>();

			TSerializer curBase = _self;
			do
			{
				if(SpecificDeserializerDeserializationMethod.TryCreate(curBase, type, out DeserializationMethod method))
				{
					deserializationMethods.Add(method);
					break;
				}
				else if(GenericDeserializerDeserializationMethod.TryCreate(curBase, type, out method))
				{
					deserializationMethods.Add(method);
					break;
				}

				curBase = curBase._base;
			} while(curBase != null);

			if(DerivedTypeDeserializationMethod.TryCreate(type, out DeserializationMethod derivedTypeMethod))
				deserializationMethods.Add(derivedTypeMethod);

			if(DeserializeAsDeserializationMethod.TryCreate(type, out DeserializationMethod dWMethod))
				deserializationMethods.Add(dWMethod);

			// A constructor method is added only once per plan: a specific one takes precedence
			// over a generic one, and each is tried after the custom, derived-type and
			// DeserializeAs methods.
			if(SpecificConstructorDeserializationMethod.TryCreate(_self, type, out DeserializationMethod specificConstructorMethod))
				deserializationMethods.Add(specificConstructorMethod);
			else if(GenericConstructorDeserializationMethod.TryCreate(type, out DeserializationMethod genericConstructorMethod))
				deserializationMethods.Add(genericConstructorMethod);

			info.DeserializationMethods = deserializationMethods.ToArray();


			List<ContentDeserializationMethod> contentDeserializationMethods = new List<ContentDeserializationMethod>();

			// The content plan is built the same way: the nearest custom content deserializer in
			// the base chain, then self content deserialization with specific taking precedence
			// over generic, then reflection.
			curBase = _self;
			do
			{
				if(SpecificDeserializerContentDeserializationMethod.TryCreate(curBase, type, out ContentDeserializationMethod method))
				{
					contentDeserializationMethods.Add(method);
					break;
				}
				else if(GenericDeserializerContentDeserializationMethod.TryCreate(curBase, type, out method))
				{
					contentDeserializationMethods.Add(method);
					break;
				}

				curBase = curBase._base;
			} while(curBase != null);

			if(SpecificSelfContentDeserializationMethod.TryCreate(type, out ContentDeserializationMethod selfContentDeserializationMethod))
				contentDeserializationMethods.Add(selfContentDeserializationMethod);
			else if(GenericSelfContentDeserializationMethod.TryCreate(type, out ContentDeserializationMethod genericContentDeserializationMethod))
				contentDeserializationMethods.Add(genericContentDeserializationMethod);

			if(ReflectionContentDeserializationMethod.TryCreate(_self, type, out ContentDeserializationMethod reflectionMethod))
				contentDeserializationMethods.Add(reflectionMethod);

			info.ContentDeserializationMethods = contentDeserializationMethods.ToArray();

			_deserializationInfos.Add(type, info);
			return info;
		}

		/// <summary>
		/// This mirrors GetSerializationReflectionInfo, including handing the work to the root of
		/// the base chain.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private DeserializationReflectionInfo GetDeserializationReflectionInfo(Type type)
		{
			if(_deserializationReflectionInfos.TryGetValue(type, out DeserializationReflectionInfo info))
				return info;
			if(_base != null)
			{
				info = _base.GetDeserializationReflectionInfo(type);
				_deserializationReflectionInfos.Add(type, info);
				return info;
			}

			info = new DeserializationReflectionInfo();

			List<Type> allTypes = GetAllTypes(type);

			ReflectiveSerialization reflectiveAttrib = GetReflectiveSerializationAttribute(type);
			bool isExplicit = reflectiveAttrib?.Explicit ?? false;

			// Fields
			{
				List<FieldDeserializationInfo> fieldInfos = new List<FieldDeserializationInfo>();

				foreach(FieldInfo field in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
				{
					SerializeAttribute serializeAttrib = GetSerializeAttribute(field);
					if(serializeAttrib != null && serializeAttrib.AppliesToSerializer(typeof(TSerializer)))
					{
						if(serializeAttrib.Read)
						{
							// Creating and filling have separate overrides, so a member can be
							// given a custom deserializer, a custom content deserializer, or both.
							object overrideDeserializer = serializeAttrib.OverrideDeserializer != null ? SerializerCache.Get(serializeAttrib.OverrideDeserializer) : null;
							object overrideContentDeserializer = serializeAttrib.OverrideContentDeserializer != null ? SerializerCache.Get(serializeAttrib.OverrideContentDeserializer) : null;

							FieldDeserializationInfo fieldInfo = new FieldDeserializationInfo()
							{
								Field = field,
								ReadFlags = serializeAttrib.ReadFlags,
								Weight = serializeAttrib.ProgressWeight,
								Aliases = GetAliasList(serializeAttrib.Alias, field.Name, serializeAttrib.AlternateAliases),
								Optional = serializeAttrib.Optional,
								ReadContentOnly = serializeAttrib.ReadContentOnly,
								DefaultValue = serializeAttrib.DefaultValue,
								OverrideSpecificDeserializer = overrideDeserializer as TIBaseDeserializer,
								OverrideGenericDeserializer = overrideDeserializer as IGenericDeserializer,
								OverrideSpecificContentDeserializer = overrideContentDeserializer as TIBaseContentDeserializer,
								OverrideGenericContentDeserializer = overrideContentDeserializer as IGenericContentDeserializer,
							};

							fieldInfos.Add(fieldInfo);
						}
					}
					else if(!isExplicit && field.IsPublic)
					{
						// Implicitly selected members are optional and have no default value, so a
						// missing entry in the source leaves the member unchanged.
						FieldDeserializationInfo fieldInfo = new FieldDeserializationInfo()
						{
							Field = field,
							ReadFlags = ReadFlags.None,
							Weight = 1.0f,
							Aliases = GetAliasList(null, field.Name, null),
							Optional = true,
							ReadContentOnly = false,
							DefaultValue = null,
						};
						fieldInfos.Add(fieldInfo);
					}
				}

				info.ReflectiveSerialFields = fieldInfos.ToArray();
			}

			// Properties
			{
				List<PropertyDeserializationInfo> propertyInfos = new List<PropertyDeserializationInfo>();

				foreach(PropertyInfo property in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
				{
					if(property.GetIndexParameters().Length != 0)
						continue;

					SerializeAttribute serializeAttrib = GetSerializeAttribute(property);
					if(serializeAttrib != null && serializeAttrib.AppliesToSerializer(typeof(TSerializer)))
					{
						if(serializeAttrib.Read)
						{
							object overrideDeserializer = serializeAttrib.OverrideDeserializer != null ? SerializerCache.Get(serializeAttrib.OverrideDeserializer) : null;
							object overrideContentDeserializer = serializeAttrib.OverrideContentDeserializer != null ? SerializerCache.Get(serializeAttrib.OverrideContentDeserializer) : null;

							PropertyDeserializationInfo propertyInfo = new PropertyDeserializationInfo()
							{
								Property = property,
								ReadFlags = serializeAttrib.ReadFlags,
								Weight = serializeAttrib.ProgressWeight,
								Aliases = GetAliasList(serializeAttrib.Alias, property.Name, serializeAttrib.AlternateAliases),
								Optional = serializeAttrib.Optional,
								ReadContentOnly = serializeAttrib.ReadContentOnly,
								DefaultValue = serializeAttrib.DefaultValue,
								OverrideSpecificDeserializer = overrideDeserializer as TIBaseDeserializer,
								OverrideGenericDeserializer = overrideDeserializer as IGenericDeserializer,
								OverrideSpecificContentDeserializer = overrideContentDeserializer as TIBaseContentDeserializer,
								OverrideGenericContentDeserializer = overrideContentDeserializer as IGenericContentDeserializer,
							};

							propertyInfos.Add(propertyInfo);
						}
					}
					else if(!isExplicit && property.CanRead && property.CanWrite && property.GetMethod.IsPublic && property.SetMethod.IsPublic)
					{
						PropertyDeserializationInfo propertyInfo = new PropertyDeserializationInfo()
						{
							Property = property,
							ReadFlags = ReadFlags.None,
							Weight = 1.0f,
							Aliases = GetAliasList(null, property.Name, null),
							Optional = true,
							ReadContentOnly = false,
							DefaultValue = null,
						};
						propertyInfos.Add(propertyInfo);
					}
				}

				info.ReflectiveSerialProperties = propertyInfos.ToArray();
			}

			// As in the write case, a reflective attribute alone is enough even when no members
			// are selected.
			info.CanReflectiveRead = reflectiveAttrib != null || info.ReflectiveSerialFields.Length != 0 || info.ReflectiveSerialProperties.Length != 0;

			_deserializationReflectionInfos.Add(type, info);
			return info;
		}

		/// <summary>
		/// Puts a custom serializer in its list: a higher order is tried first ([DefaultSerializer(Order = -1)] ones,
		/// such as the catch-all string dictionary serializer, after the others); equal orders keep the order in
		/// which they were registered.
		/// </summary>
		private static void InsertByOrder<T>(List<Ordered<T, int>> list, Ordered<T, int> item)
		{
			// The method skips every entry whose order is greater than or equal to the new one.
			// For example, orders [5, 0, 0] plus a new 0 give index 3, and plus a new 3 give index
			// 1.
			int index = 0;
			while(index < list.Count && list[index].Order >= item.Order)
				index++;
			list.Insert(index, item);
		}

		/// <summary>
		/// The type's [ReflectiveSerialization] or [ReflectiveSerializable]: the one nearest to the type in its
		/// hierarchy (the two may both stand in a hierarchy).
		/// </summary>
		private static ReflectiveSerialization GetReflectiveSerializationAttribute(Type type)
		{
			for(Type t = type; t != null; t = t.BaseType)
			{
				object[] attribs = t.GetCustomAttributes(typeof(ReflectiveSerialization), false);
				if(attribs.Length != 0)
					return (ReflectiveSerialization)attribs[0];
			}
			return null;
		}

		/// <summary>
		/// Writes a null object of a [SerialBaseType(AllowNull = true)] type as its null type name.
		/// </summary>
		private bool TryWriteNullPolymorphically(TDest dest, Type type, WriteFlags flags, ProgressTracker pt, SerializationInfo serializationInfo)
		{
			// Only a derived-type method whose AllowsNull is set may write the null. The method is
			// given a null object and the declared type.
			foreach(SerializationMethod method in serializationInfo.SerializationMethods)
			{
				if(method is DerivedTypeSerializationMethod derived && derived.AllowsNull)
					return derived.TrySerialize(_self, dest, null, type, flags, pt);
			}
			return false;
		}

		/// <summary>
		/// Returns the first Serialize attribute on the member that applies to this serializer
		/// type. A member carrying attributes only for other serializers is treated as having none.
		/// </summary>
		private static SerializeAttribute GetSerializeAttribute(MemberInfo mi)
		{
			SerializeAttribute[] serialAttribs = (SerializeAttribute[])Attribute.GetCustomAttributes(mi, typeof(SerializeAttribute));
			foreach(SerializeAttribute sa in serialAttribs)
			{
				if(sa.AppliesToSerializer(typeof(TSerializer)))
					return sa;
			}
			return null;
		}

		/// <summary>
		/// The primary alias comes first, because error messages and progress slice names use
		/// Aliases[0]. For example, alias null, member "Size" and alternates ["Sz"] give ["Size",
		/// "Sz"].
		/// </summary>
		private static List<string> GetAliasList(string mainAlias, string memberName, string[] alternateAliases)
		{
			List<string> aliases = new List<string>(1 + alternateAliases?.Length ?? 0);
			aliases.Add(mainAlias ?? memberName);
			if(alternateAliases != null)
				aliases.AddRange(alternateAliases);
			return aliases;
		}

		/// <summary>
		/// These six lookups scan lists that InsertByOrder keeps sorted, so among the matching
		/// entries the one with the highest order wins, and among equal orders the one registered
		/// first.
		/// </summary>
		private TIBaseSerializer GetSpecificSerializer(Type type)
		{
			return _customSpecificSerializers.FirstOrDefault(s => s.Value.CanWrite(type)).Value;
		}

		private IGenericSerializer GetGenericSerializer(Type type)
		{
			return _customGenericSerializers.FirstOrDefault(s => s.Value.CanWrite(type)).Value;
		}

		private TIBaseDeserializer GetSpecificDeserializer(Type type)
		{
			return _customSpecificDeserializers.FirstOrDefault(d => d.Value.CanRead(type)).Value;
		}

		private IGenericDeserializer GetGenericDeserializer(Type type)
		{
			return _customGenericDeserializers.FirstOrDefault(d => d.Value.CanRead(type)).Value;
		}

		private TIBaseContentDeserializer GetSpecificContentDeserializer(Type type)
		{
			return _customSpecificContentDeserializers.FirstOrDefault(d => d.Value.CanReadContent(type)).Value;
		}

		private IGenericContentDeserializer GetGenericContentDeserializer(Type type)
		{
			return _customGenericContentDeserializers.FirstOrDefault(d => d.Value.CanReadContent(type)).Value;
		}

		/// <summary>
		/// The four overloads sum the member weights that ReflectiveWrite and ReflectiveRead use as
		/// the total of their progress operation.
		/// </summary>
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

		/// <summary>
		/// The search is depth first: the base class chain comes before the interfaces. The
		/// Contains check removes interfaces seen more than once. For example, B : A with A : IFoo
		/// yields [B, A, Object, IFoo].
		/// </summary>
		private static void FindAllTypes(Type type, List<Type> allTypes)
		{
			if(allTypes.Contains(type))
				return;

			allTypes.Add(type);

			if(type.BaseType != null)
				FindAllTypes(type.BaseType, allTypes);

			foreach(Type iface in type.GetInterfaces())
				FindAllTypes(iface, allTypes);
		}

		/// <summary>
		/// Scans every assembly loaded in the current AppDomain for concrete types assignable to
		/// baseType, including baseType itself when it is not abstract. With explicitOnly set, a
		/// type qualifies only if it declares SerialDerivedTypeAttribute directly.
		/// </summary>
		private static Dictionary<string, Type> GetAllPolymorphicSubclasses(Type baseType, bool explicitOnly)
		{
			Dictionary<string, Type> retDict = new Dictionary<string, Type>();

			foreach(Assembly asbly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = asbly.GetTypes();
				}
				catch(ReflectionTypeLoadException e)
				{
					Logger.LogError("Error getting types from assembly: " + asbly.FullName);
					Logger.LogError("LoaderExceptions:");
					foreach(Exception le in e.LoaderExceptions)
						Logger.LogError("\t" + le.Message);
					// The types that did load can still be sub-types.
					types = e.Types.Where(t => t != null).ToArray();
				}

				foreach(Type t in types)
				{
					if(t.IsAbstract)
						continue;

					if(!baseType.IsAssignableFrom(t))
						continue;

					if(explicitOnly && !Attribute.IsDefined(t, typeof(SerialDerivedTypeAttribute), inherit: false))
						continue;

					SerialDerivedTypeAttribute sdta = (SerialDerivedTypeAttribute)Attribute.GetCustomAttribute(t, typeof(SerialDerivedTypeAttribute), inherit: false);
					// The attribute's TypeName, or else the short class name, becomes the key. Two
					// qualifying classes both named Circle in different namespaces, neither with a
					// TypeName, make this throw.
					string typeName = sdta?.TypeName ?? t.Name;
					if(!retDict.ContainsKey(typeName))
						retDict.Add(typeName, t);
					else
						throw new InvalidOperationException($"There are multiple sub-types of '{baseType}' that map to type name '{typeName}'.");
				}
			}

			return retDict;
		}

		/// <summary>
		/// These two hooks must stay in step: every parameter type accepted here has to be produced
		/// by TryGetConstructorArgument. Matching uses exact type equality, so a parameter declared
		/// as a base class or interface of TSerializer is not accepted.
		/// </summary>
		protected virtual bool AllowsConstructorParameterType(Type argType)
		{
			return
				argType == typeof(TSerializer) ||
				argType == typeof(TSource) ||
				argType == typeof(ProgressTracker);
		}

		/// <summary>
		/// Supplies this serializer, the source being read or the current progress tracker, which
		/// may be null. An unknown type returns false with a null argument.
		/// </summary>
		protected virtual bool TryGetConstructorArgument(Type argType, TSource source, ProgressTracker pt, out object arg)
		{
			if(argType == typeof(TSerializer))
			{
				arg = _self;
				return true;
			}
			else if(argType == typeof(TSource))
			{
				arg = source;
				return true;
			}
			else if(argType == typeof(ProgressTracker))
			{
				arg = pt;
				return true;
			}
			else
			{
				arg = null;
				return false;
			}
		}
	}
}
