/*
 * Turns objects into trees of ObjectText nodes and rebuilds objects from them. For each type it
 * tries, in a fixed order, registered custom handlers, a GenericSerializer's handlers, a base
 * serializer, a self-serializing type or constructor, and member-by-member reflection. The public
 * Write, Read, ReflectiveWrite and ReflectiveRead overloads check their arguments and turn a path
 * into a node. They then call private workers that carry the outermost serializer `s`, so nested
 * members go back through that serializer even when a clone has delegated to its base. Per-type
 * plans built by reflection are cached and later patched when handlers are registered. Each worker
 * pushes a progress slice and pops it in finally, and wraps foreign exceptions with the node path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Halfling.Serialization.ObjectText
{
	/// <summary>
	/// Serializes and deserializes objects to and from nodes.
	/// </summary>
	/// <seealso cref="IObjectTextSerializer"/>
	/// <seealso cref="IObjectTextDeserializer"/>
	public class ObjectTextSerializer
	{
		/// <summary>
		/// Builds a fresh GenericSerializer and, through the chained constructors, registers the
		/// default object text serializers and deserializers.
		/// </summary>
		public ObjectTextSerializer()
			: this(new GenericSerializer())
		{
		}

		/// <summary>
		/// Default registration also happens here; MakeWithoutDefaults is the route that skips it.
		/// </summary>
		public ObjectTextSerializer(GenericSerializer genericSerializer)
			: this(true, genericSerializer)
		{
		}

		/// <summary>
		/// Creates a new serializer that is a clone of the given one with a different <see cref="GenericSerializer"/>,
		/// instead of that serializer's own generic serializer. This may cause certain overridden behaviors to be skipped.
		/// </summary>
		/// <param name="baseSerializer"></param>
		/// <param name="genericSerializer"></param>
		public ObjectTextSerializer(ObjectTextSerializer baseSerializer, GenericSerializer genericSerializer)
		{
			// The clone's own custom lists start empty and no defaults are registered. Any type
			// its own custom handlers and generic custom handlers do not take is passed to this
			// base in Write and Read.
			_baseSerializer = baseSerializer;
			// This may be null, as the GetSerializerWithCustomSerializers and
			// GetSerializerWithCustomDeserializers overloads pass it. Every generic branch in
			// Write and Read checks for null before using it.
			_genericSerializer = genericSerializer;
		}

		/// <summary>
		/// GetAllTypes walks every base type and interface, and DeclaredOnly is applied to each of
		/// them. Together they list each declared instance member once per declaring type,
		/// including private members of base classes, which a flattened lookup on the derived type
		/// would not return.
		/// </summary>
		private const BindingFlags BINDING_FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance;

		/// <summary>
		/// A serializer that this one is based on. Some behaviors will call
		/// the base serializer's corresponding methods.
		/// </summary>
		private readonly ObjectTextSerializer _baseSerializer;

		/// <summary>
		/// A generic serializer that this one uses for serializing values.
		/// </summary>
		private readonly GenericSerializer _genericSerializer;

		/// <summary>
		/// Creates a new serializer that does not register the default object text serializers.
		/// </summary>
		/// <param name="genericSerializer"></param>
		/// <returns></returns>
		public static ObjectTextSerializer MakeWithoutDefaults(GenericSerializer genericSerializer)
		{
			return new ObjectTextSerializer(false, genericSerializer);
		}

		/// <summary>
		/// _baseSerializer stays null here, so an instance built this way ends any delegation chain
		/// and must handle or reject every type itself.
		/// </summary>
		protected ObjectTextSerializer(bool registerDefaults, GenericSerializer genericSerializer)
		{
			_genericSerializer = genericSerializer;
			if (registerDefaults)
			{
				// Registration order sets priority, because the first handler whose CanWrite or
				// CanRead accepts a type is used. Defaults therefore rank ahead of anything
				// registered later.
				foreach (IObjectTextSerializer cs in DefaultSerializerAttribute.GetDefaultSerializers<IObjectTextSerializer>())
				{
					RegisterCustomSerializer(cs);
				}

				foreach (IObjectTextDeserializer cs in DefaultSerializerAttribute.GetDefaultSerializers<IObjectTextDeserializer>())
				{
					RegisterCustomDeserializer(cs);
				}
			}
		}

		/// <summary>
		/// This list is ordered: GetCustomSerializer returns the earliest entry that accepts a
		/// type.
		/// </summary>
		private readonly List<IObjectTextSerializer> _customSerializers = new List<IObjectTextSerializer>();

		/// <summary>
		/// This list is ordered the same way, and GetCustomDeserializer reads it.
		/// </summary>
		private readonly List<IObjectTextDeserializer> _customDeserializers = new List<IObjectTextDeserializer>();

		/// <summary>
		/// Per-type write plans built once by GetSerializationInfo and never removed.
		/// </summary>
		private readonly Dictionary<Type, SerializationInfo> _serializationInfos = new Dictionary<Type, SerializationInfo>();

		/// <summary>
		/// Per-type read plans built once by GetDeserializationInfo and never removed.
		/// </summary>
		private readonly Dictionary<Type, DeserializationInfo> _deserializationInfos = new Dictionary<Type, DeserializationInfo>();

		/// <summary>
		/// Holds objects for types marked with DeserializeOnceAndSaveAttribute. It is read and
		/// filled only through the StoredObject helpers in Read.
		/// </summary>
		private readonly Dictionary<Type, List<StoredObject>> _storedObjects = new Dictionary<Type, List<StoredObject>>();

		/// <summary>
		/// Writes an object to a node.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="obj"></param>
		/// <param name="skipCustomSerializer"></param>
		/// <param name="skipSelfSerializer"></param>
		/// <param name="progressTracker"></param>
		public void Write(INode node, object obj, bool skipCustomSerializer = false, bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (obj == null)
				throw new ArgumentNullException("obj");

			// The runtime type is used, so a derived object is planned by its own type. The
			// top-level slice gets weight 1 and no name.
			Write(this, node, obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker, 1, null);
		}

		/// <summary>
		/// Writes an object to a node.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="obj"></param>
		/// <param name="type"></param>
		/// <param name="skipCustomSerializer"></param>
		/// <param name="skipSelfSerializer"></param>
		/// <param name="progressTracker"></param>
		public void Write(INode node, object obj, Type type, bool skipCustomSerializer = false, bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
		{
			// obj is not checked here, so a null obj can reach a custom serializer. Both
			// self-serializer branches throw SerializeException for null, and reflective writing
			// rejects it as well.
			if (node == null)
				throw new ArgumentNullException("node");
			if (type == null)
				throw new ArgumentNullException("type");

			Write(this, node, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker, 1, null);
		}

		/// <summary>
		/// Writes an object to a node at the given path relative to it.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="path"></param>
		/// <param name="obj"></param>
		/// <param name="skipCustomSerializer"></param>
		/// <param name="skipSelfSerializer"></param>
		/// <param name="progressTracker"></param>
		public void Write(INode node, string path, object obj, bool skipCustomSerializer = false, bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// The runtime type is passed, so a null obj is rejected first.
			Write(node, path, obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		/// <summary>
		/// Writes an object to a node at the given path relative to it.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="path"></param>
		/// <param name="obj"></param>
		/// <param name="type"></param>
		/// <param name="skipCustomSerializer"></param>
		/// <param name="skipSelfSerializer"></param>
		/// <param name="progressTracker"></param>
		public void Write(INode node, string path, object obj, Type type, bool skipCustomSerializer = false, bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (path == null)
				throw new ArgumentNullException("path");

			// Failures from MakeAtPath are wrapped with both the relative path and the starting
			// node's full path. A SerializeException passes through unchanged.
			try
			{
				node = node.MakeAtPath(path);
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SerializeException("Serialization to path \"" + path + "\" relative to node at path \"" + node.FullPath + "\" failed.", ex);
			}

			Write(node, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		/// <summary>
		/// Uses reflection to serialize an object to ObjectText nodes beginning at the given node.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="obj"></param>
		/// <param name="progressTracker"></param>
		public void ReflectiveWrite(INode node, object obj, ProgressTracker progressTracker = null)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (obj == null)
				throw new ArgumentNullException("obj");

			// This skips the dispatch in the private Write and goes straight to member reflection
			// with the runtime type's plan, even if the type has a custom or self serializer.
			ReflectiveWrite(this, node, obj, GetSerializationInfo(obj.GetType()), progressTracker);
		}

		/// <summary>
		/// Uses reflection to serialize an object to ObjectText nodes beginning at the node at the given path.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="path"></param>
		/// <param name="obj"></param>
		/// <param name="progressTracker"></param>
		public void ReflectiveWrite(INode node, string path, object obj, ProgressTracker progressTracker = null)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (path == null)
				throw new ArgumentNullException("path");
			if (obj == null)
				throw new ArgumentNullException("obj");

			// Exceptions from MakeAtPath are not wrapped here, unlike in the path overload of
			// Write.
			ReflectiveWrite(this, node.MakeAtPath(path), obj, GetSerializationInfo(obj.GetType()), progressTracker);
		}

		/// <summary>
		/// Attempts to read an object of the given type from a node.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="type"></param>
		/// <param name="skipCustomDeserializer"></param>
		/// <param name="skipSelfDeserializer"></param>
		/// <param name="forceNoOption"></param>
		/// <param name="progressTracker"></param>
		/// <returns></returns>
		public object Read(INode node, Type type, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (type == null)
				throw new ArgumentNullException("type");

			// The top-level read gets weight 1 and no slice name.
			return Read(this, node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker, 1, null);
		}

		/// <summary>
		/// Attempts to read an object of type T from a node.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="skipCustomDeserializer"></param>
		/// <param name="skipSelfDeserializer"></param>
		/// <param name="forceNoOption"></param>
		/// <param name="progressTracker"></param>
		public T Read<T>(INode node, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			// The result is unboxed or cast to T. A null result with a value-type T throws
			// NullReferenceException.
			return (T)Read(node, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>
		/// Attempts to read an object of the given type from a node at the given path.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="path"></param>
		/// <param name="type"></param>
		/// <param name="skipCustomDeserializer"></param>
		/// <param name="skipSelfDeserializer"></param>
		/// <param name="forceNoOption"></param>
		/// <param name="progressTracker"></param>
		/// <returns></returns>
		public object Read(INode node, string path, Type type, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (path == null)
				throw new ArgumentNullException("path");

			// GetNodeAtPath throws DeserializeException for a missing path rather than returning
			// null. A null type is rejected by the called overload.
			return Read(GetNodeAtPath(node, path), type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>
		/// Attempts to read an object of type T from a node at the given path.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="path"></param>
		/// <param name="skipCustomDeserializer"></param>
		/// <param name="skipSelfDeserializer"></param>
		/// <param name="forceNoOption"></param>
		/// <param name="progressTracker"></param>
		public T Read<T>(INode node, string path, bool skipCustomDeserializer = false, bool skipSelfDeserializer = false, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			return (T)Read(node, path, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>
		/// Uses reflection to fill an existing object from ObjectText nodes beginning at the given node.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="target"></param>
		/// <param name="forceNoOption"></param>
		/// <param name="progressTracker"></param>
		/// <returns></returns>
		public T ReflectiveRead<T>(INode node, T target, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			if (target == null)
				throw new ArgumentNullException("target");
			if (node == null)
				throw new ArgumentNullException("node");

			// The plan comes from the target's runtime type, not from T. The same object is
			// returned after it has been filled in place.
			return (T)ReflectiveRead(this, node, target, GetDeserializationInfo(target.GetType()), forceNoOption, progressTracker);
		}

		/// <summary>
		/// Uses reflection to fill an existing object from ObjectText nodes beginning at the node at the given path.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="path"></param>
		/// <param name="target"></param>
		/// <param name="forceNoOption"></param>
		/// <param name="progressTracker"></param>
		/// <returns></returns>
		public T ReflectiveRead<T>(INode node, string path, T target, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			if (target == null)
				throw new ArgumentNullException("target");
			if (node == null)
				throw new ArgumentNullException("node");
			if (path == null)
				throw new ArgumentNullException("path");

			// A missing path throws DeserializeException even when every member of the target is
			// optional.
			return (T)ReflectiveRead(this, GetNodeAtPath(node, path), target, GetDeserializationInfo(target.GetType()), forceNoOption, progressTracker);
		}

		/// <summary>
		/// Returns a clone of this serializer that has an additional custom serializer specified.
		/// </summary>
		/// <param name="customSerializers"></param>
		/// <returns></returns>
		public ObjectTextSerializer GetSerializerWithCustomSerializers(params IObjectTextSerializer[] customSerializers)
		{
			if (customSerializers == null)
				throw new ArgumentNullException("customSerializers");

			// An empty array returns this instance itself, not a clone, so registering on the
			// result changes this serializer.
			if (customSerializers.Length == 0)
				return this;

			// The clone has no generic serializer and holds only the given custom serializers.
			// Every type those do not accept falls through to this instance as its base.
			ObjectTextSerializer ser = new ObjectTextSerializer(this, null);
			foreach (var s in customSerializers)
				ser.RegisterCustomSerializer(s);
			return ser;
		}

		/// <summary>
		/// Returns a clone of this serializer that has an additional custom serializer specified.
		/// Also uses the given generic serializer instead of this'es.
		/// </summary>
		/// <param name="customSerializers"></param>
		/// <returns></returns>
		public ObjectTextSerializer GetSerializerWithCustomSerializers(params Generic.IGenericSerializer[] customSerializers)
		{
			if (customSerializers == null)
				throw new ArgumentNullException("customSerializers");

			if (customSerializers.Length == 0)
				return this;

			// The new generic serializer has no defaults, so it holds only the given handlers. Its
			// custom branch runs in the clone before delegation, and this instance keeps its own
			// generic serializer for everything else.
			GenericSerializer genericSer = GenericSerializer.MakeWithoutDefaults();
			foreach (var s in customSerializers)
				genericSer.RegisterCustomSerializer(s);
			return new ObjectTextSerializer(this, genericSer);
		}

		/// <summary>
		/// Returns a clone of this serializer that has an additional custom deserializer specified.
		/// </summary>
		/// <param name="customDeserializers"></param>
		/// <returns></returns>
		public ObjectTextSerializer GetSerializerWithCustomDeserializers(params IObjectTextDeserializer[] customDeserializers)
		{
			if (customDeserializers == null)
				throw new ArgumentNullException("customDeserializers");

			if (customDeserializers.Length == 0)
				return this;

			// This mirrors the serializer overload: only the given deserializers live in the
			// clone, and every other type is read by this instance.
			ObjectTextSerializer ser = new ObjectTextSerializer(this, null);
			foreach (var d in customDeserializers)
			{
				ser.RegisterCustomDeserializer(d);
			}
			return ser;
		}

		/// <summary>
		/// Returns a clone of this serializer that has an additional custom deserializer specified.
		/// Also uses the given generic serializer instead of this'es.
		/// </summary>
		/// <param name="customDeserializers"></param>
		/// <returns></returns>
		public ObjectTextSerializer GetSerializerWithCustomDeserializers(params Generic.IGenericDeserializer[] customDeserializers)
		{
			if (customDeserializers == null)
				throw new ArgumentNullException("customDeserializers");

			if (customDeserializers.Length == 0)
				return this;

			// Only the given generic deserializers are held, and they are consulted before the
			// read is delegated to this instance.
			GenericSerializer genericSer = GenericSerializer.MakeWithoutDefaults();
			foreach (var d in customDeserializers)
				genericSer.RegisterCustomDeserializer(d);
			return new ObjectTextSerializer(this, genericSer);
		}

		/// <summary>
		/// Registers a custom serializer.
		/// The first registered serializer to accept an object will be used to serialize it.
		/// Custom serializers take priority over self serializers.
		/// </summary>
		/// <param name="s"></param>
		public void RegisterCustomSerializer(IObjectTextSerializer s)
		{
			// Cached plans without a custom serializer are patched, so the new handler also
			// applies to types already seen. Plans that already have one keep it. Example: type A
			// is cached with none, registering S (accepting A) gives A's plan S, and a later T
			// accepting A leaves S in place.
			_customSerializers.Add(s);
			SerializationInfo si;
			foreach (Type t in _serializationInfos.Keys)
			{
				si = _serializationInfos[t];
				if (si.CustomSerializer == null && s.CanWrite(t))
					si.CustomSerializer = s;
			}
		}

		/// <summary>
		/// Registers a custom deserializer.
		/// The first registered deserializer to accept an object will be used to deserialize it.
		/// Custom deserializers take priority over self deserializers.
		/// </summary>
		/// <param name="d"></param>
		public void RegisterCustomDeserializer(IObjectTextDeserializer d)
		{
			// This is the same patching rule applied to read plans, so first-registered-wins holds
			// for types already cached.
			_customDeserializers.Add(d);
			DeserializationInfo di;
			foreach (Type t in _deserializationInfos.Keys)
			{
				di = _deserializationInfos[t];
				if (di.CustomDeserializer == null && d.CanRead(t))
					di.CustomDeserializer = d;
			}
		}

		/// <summary>
		/// `s` is what handlers and nested writes receive. It differs from this when a clone has
		/// delegated here. weight and sliceName label this call's progress slice within the
		/// caller's.
		/// </summary>
		private void Write(ObjectTextSerializer s, INode node, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker pt, float weight, string sliceName)
		{
			// This call sits outside the try, so an exception while building the plan is neither
			// wrapped with the node path nor paired with a PopSlice.
			SerializationInfo si = GetSerializationInfo(type);
			try
			{
				if (pt != null)
					pt.PushSlice(weight, 1, sliceName);

				// The saver is set before any handler writes. It is bound to this node and to this
				// instance rather than to `s`.
				if (si.ObjectSaverField != null)
				{
					ObjectTextObjectSaver objectSaver = new ObjectTextObjectSaver(node, this);
					si.ObjectSaverField.SetValue(obj, objectSaver);
				}

				// Order: own custom serializer, generic custom, base, IObjectTextSerializable,
				// generic self, reflection, DeserializeAsType. Skip flags disable the two custom
				// or the two self branches, but the base receives the flags unchanged.
				if (!skipCustomSerializer && si.CustomSerializer != null)
				{
					si.CustomSerializer.Write(s, node, obj, type, pt);
				}
				else if (!skipCustomSerializer && _genericSerializer != null && _genericSerializer.HasCustomSerializer(type))
				{
					// Generic handlers get a writer addressed by file root and full path, plus `s`
					// for nested writes, rather than the node itself.
					_genericSerializer.UseCustomSerializer(new ObjectTextSerialWriter(node.FileRoot, node.FullPath, s), obj, type, pt);
				}
				else if (_baseSerializer != null)
				{
					// `s` is passed rather than the base, so the base's handlers still route
					// nested members through the clone. Weight 1 and no name are used because this
					// call already pushed the caller's slice.
					_baseSerializer.Write(s, node, obj, type, skipCustomSerializer, skipSelfSerializer, pt, 1, null);
				}
				else if (!skipSelfSerializer && si.ImplementsIObjectTextSerializable)
				{
					if (obj == null)
						throw new SerializeException("Cannot use an object's self-serializer with null objects.");
					((IObjectTextSerializable)obj).WriteTo(s, node, pt);
				}
				else if (!skipSelfSerializer && _genericSerializer != null && _genericSerializer.HasSelfSerializer(type))
				{
					if (obj == null)
						throw new SerializeException("Cannot use an object's self-serializer with null objects.");
					_genericSerializer.UseSelfSerializer(new ObjectTextSerialWriter(node.FileRoot, node.FullPath, s), obj, pt);
				}
				else if (si.CanReflectiveWrite)
				{
					// This branch is also reached for plain types with public fields or public
					// read-write properties, since CanReflectiveWrite is true whenever any member
					// was collected.
					ReflectiveWrite(s, node, obj, si, pt);
				}
				else if (si.DeserializeAsType != null && si.DeserializeAsType.IsInstanceOfType(obj))
				{
					// The retry happens only when obj is an instance of DeserializeAsType. The
					// node then holds that type's form, which Read also uses for such a type.
					Write(s, node, obj, si.DeserializeAsType, skipCustomSerializer, skipSelfSerializer, pt, 1, null);
				}
				else
				{
					throw new SerializeException("Serialization of objects of type " + type.Name + " to ObjectText nodes is not supported.");
				}
			}
			catch (SerializeException)
			{
				// A SerializeException is rethrown unchanged so the innermost path stays in the
				// message. Other exceptions are wrapped with this node's path.
				throw;
			}
			catch (Exception ex)
			{
				throw new SerializeException("Serialization to node at path \"" + node.FullPath + "\" failed.", ex);
			}
			finally
			{
				// Popping in finally keeps pushes and pops balanced on every exit, whether by
				// return or by exception.
				if (pt != null)
					pt.PopSlice();
			}
		}

		/// <summary>
		/// The worker is static and recurses through `s`, so each member is dispatched by the
		/// outermost serializer's rules.
		/// </summary>
		private static void ReflectiveWrite(ObjectTextSerializer s, INode node, object obj, SerializationInfo si, ProgressTracker pt)
		{
			// This throw happens before the try, so no slice is pushed. When reached from Write,
			// the exception is wrapped in a SerializeException there.
			if (obj == null)
				throw new ArgumentNullException("obj", "Cannot dump null objects.");

			try
			{
				// The slice total is the sum of member weights, and each member write pushes its
				// own weight against it. Example: fields weighted 1 and 3 give a total of 4, and
				// their writes push 1 and 3.
				if (pt != null)
					pt.PushSlice(1, GetTotalWeights(si.ReflectiveSerialFields) + GetTotalWeights(si.ReflectiveSerialProperties), null);

				string temp;
				Parent p;
				object target;
				foreach (var fsi in si.ReflectiveSerialFields)
				{
					// Node.MakeAtPath takes node by ref and may assign it. The name and parent are
					// therefore remembered, and node is fetched again from the parent by name
					// after each member. A node with no parent is not restored.
					temp = node.Parent != null ? node.Name : null;
					p = node.Parent;
					// The value is read before branching, so the optional check and the forced
					// path both see the current value.
					target = fsi.Field.GetValue(obj);

					// ForceReflective bypasses handler dispatch and writes the member's object at
					// its alias with the plan of the object's runtime type. A null value is
					// rejected.
					if (fsi.ForceReflective)
					{
						if (target == null)
							throw new SerializeException("ForceReflective was set to true but the object's '" + fsi.Alias + "' field was null.");

						s.ReflectiveWrite(node, fsi.Alias, target, pt);
					}
					else if (!fsi.Optional || !ValueEqualsDefaultValue(target, fsi) || node.ExistsAtPath(fsi.Alias))
					{
						// The declared field type is passed, not the value's runtime type, so plan
						// and handler choice follow the declaration.
						s.Write(s, Node.MakeAtPath(ref node, fsi.Alias), target, fsi.Field.FieldType, false, false, pt, fsi.Weight, fsi.Alias);
					}
					
					if (temp != null)
						node = p[temp];
				}

				foreach (var psi in si.ReflectiveSerialProperties)
				{
					temp = node.Parent != null ? node.Name : null;
					p = node.Parent;

					// Properties without a getter are skipped, though the node restore below still
					// runs.
					if (psi.Property.CanRead)
					{
						target = psi.Property.GetValue(obj);

						if (psi.ForceReflective)
						{
							if (target == null)
								throw new SerializeException("ForceReflective was set to true but the object's '" + psi.Alias + "' property was null.");
							s.ReflectiveWrite(node, psi.Alias, target, pt);
						}
						else if (!psi.Optional || !ValueEqualsDefaultValue(target, psi) || node.ExistsAtPath(psi.Alias))
						{
							s.Write(s, Node.MakeAtPath(ref node, psi.Alias), target, psi.Property.PropertyType, false, false, pt, psi.Weight, psi.Alias);
						}
					}

					if (temp != null)
						node = p[temp];
				}
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SerializeException("Dumping to path at path \"" + node.FullPath + "\" relative to node at path \"" + node.FullPath + "\" failed.", ex);
			}
			finally
			{
				if (pt != null)
					pt.PopSlice();
			}
		}

		/// <summary>
		/// `s` goes to handlers and nested reads. The result is a new object, a stored one, or the
		/// base serializer's result.
		/// </summary>
		private object Read(ObjectTextSerializer s, INode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker pt, float weight, string sliceName)
		{
			object result;
			bool reflectiveRead = false;
			try
			{
				if (pt != null)
					pt.PushSlice(weight, 1, sliceName);

				DeserializationInfo di = GetDeserializationInfo(type);

				// Reference nodes are resolved to their final target first, so stored-object
				// lookup, handlers and the saver all see the target node.
				var refNode = node as Reference;
				if (refNode != null)
					node = refNode.FindFinalTarget();

				// The lookup runs only on a normal read. Any skip flag or forceNoOption bypasses
				// both the lookup and the saving below, so such reads always build a fresh object.
				if (di.Store && !skipCustomDeserializer && !skipSelfDeserializer && !forceNoOption)
				{
					object storedObj;
					if (StoredObject.TryGetStoredObject(type, node, _storedObjects, out storedObj))
						return storedObj;
				}

				// Order: own custom deserializer, generic custom, base, DeserializeAsType,
				// constructor, generic self, reflection. The skip flags gate the custom and self
				// branches.
				if (!skipCustomDeserializer && di.CustomDeserializer != null)
				{
					result = di.CustomDeserializer.Read(s, node, type, pt);
				}
				else if (!skipCustomDeserializer && _genericSerializer != null && _genericSerializer.HasCustomDeserializer(type))
				{
					result = _genericSerializer.UseCustomDeserializer(new ObjectTextSerialReader(node.FileRoot, node.FullPath, s), type, pt);
				}
				else if (_baseSerializer != null)
				{
					// The base result is returned directly, so storing, reflective filling and the
					// saver below do not run in this instance; the base performs its own steps
					// with `s`.
					return _baseSerializer.Read(s, node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, pt, 1, null);
				}
				else if (di.DeserializeAsType != null)
				{
					// The retry passes false skip flags, so the caller's skip choices do not carry
					// over to the substitute type.
					result = Read(s, node, di.DeserializeAsType, false, false, forceNoOption, pt, 1, null);
				}
				else if (di.Constructor != null && !skipSelfDeserializer)
				{
					if (di.ConstructorParameterCount == 3)
					{
						result = di.Constructor.Invoke(new object[] { s, node, pt });
					}
					else
					{
						result = di.Constructor.Invoke(new object[] { s, node });
					}
				}
				else if (!skipSelfDeserializer && _genericSerializer != null && _genericSerializer.HasSelfDeserializer(type))
				{
					result = _genericSerializer.UseSelfDeserializer(new ObjectTextSerialReader(node.FileRoot, node.FullPath, s), type, pt);
				}
				else if (di.CanReflectiveRead)
				{
					// If no public parameterless constructor was recorded, the object is created
					// with no constructor run and every field zero or null. Members are filled
					// only after the storing step.
					if (di.ReflectiveDefaultConstructor != null)
						result = di.ReflectiveDefaultConstructor.Invoke(new object[0]);
					else
						result = FormatterServices.GetSafeUninitializedObject(type);
					reflectiveRead = true;
				}
				else
				{
					throw new DeserializeException("Deserialization of objects of type " + type.FullName + " from ObjectText nodes is not supported.");
				}

				// The object is saved before the reflective fill, so it is already registered
				// while its own members are being read.
				if (di.Store && !skipCustomDeserializer && !skipSelfDeserializer && !forceNoOption)
				{
					StoredObject.SaveStoredObject(result, type, node, _storedObjects);
				}

				if (reflectiveRead)
				{
					// The fill and the AfterReflectiveDeserialize call happen only on the
					// reflective path, after every member has been assigned.
					result = ReflectiveRead(s, node, result, di, forceNoOption, pt);
					if (di.ImplementsAutoDeserializable)
					{
						((IAfterReflectiveDeserialize)result).AfterReflectiveDeserialize();
					}
				}

				// The saver is set last and bound to this instance and the resolved node. It
				// replaces any value the constructor or the fill placed in that field.
				if (di.ObjectSaverField != null)
				{
					ObjectTextObjectSaver objectSaver = new ObjectTextObjectSaver(node, this);
					di.ObjectSaverField.SetValue(result, objectSaver);
				}
			}
			catch (DeserializeException)
			{
				// A DeserializeException is rethrown unchanged to keep the innermost path. Other
				// exceptions are wrapped with this node's path.
				throw;
			}
			catch (Exception ex)
			{
				throw new DeserializeException("Deserialization from node at path \"" + node.FullPath + "\" failed.", ex);
			}
			finally
			{
				if (pt != null)
					pt.PopSlice();
			}
			return result;
		}

		/// <summary>
		/// The target is filled in place and returned. Each member's node is looked up relative to
		/// `node` by its alias.
		/// </summary>
		private static object ReflectiveRead(ObjectTextSerializer s, INode node, object target, DeserializationInfo di, bool forceNoOption, ProgressTracker pt)
		{
			if (target == null)
				throw new ArgumentNullException("target", "Cannot fill null objects.");

			try
			{
				if (pt != null)
					pt.PushSlice(1, GetTotalWeights(di.ReflectiveSerialFields) + GetTotalWeights(di.ReflectiveSerialProperties), null);

				object value;
				foreach (FieldDeserializationInfo fdi in di.ReflectiveSerialFields)
				{
					// ForceReflective fills the member's existing object instead of replacing it,
					// through the public ReflectiveRead. That call throws if the alias node is
					// missing, whatever the Optional setting.
					if (fdi.ForceReflective)
					{
						value = fdi.Field.GetValue(target);
						if (value == null)
							throw new DeserializeException("ForceReflective was set to true but the object's '" + fdi.Alias + "' field was null.");
						s.ReflectiveRead(node, fdi.Alias, value, forceNoOption, pt);
					}
					else
					{
						if (NodeExistsAtPath(node, fdi.Alias))
						{
							// Nested reads pass false for forceNoOption. The flag therefore
							// governs missing members only at this level and inside
							// ForceReflective members.
							fdi.Field.SetValue(target, s.Read(s, GetNodeAtPath(node, fdi.Alias), fdi.Field.FieldType, false, false, false, pt, fdi.Weight, fdi.Alias));
						}
						else
						{
							// A missing optional member is set to DefaultValue if one is given.
							// Otherwise it keeps its constructed value, or zero or null for an
							// uninitialized object. forceNoOption makes every missing member an
							// error.
							if (fdi.Optional && !forceNoOption)
							{
								if (fdi.DefaultValue != null)
									fdi.Field.SetValue(target, fdi.DefaultValue);
							}
							else
							{
								throw new DeserializeException("Unable to find node for non-optional field \"" + fdi.Alias + "\" in node at path \"" + node.FullPath + "\".");
							}
						}
					}
				}

				foreach (PropertyDeserializationInfo pdi in di.ReflectiveSerialProperties)
				{
					// A ForceReflective property needs a getter to fetch the object it fills, and
					// any other property needs a setter. Properties failing the test are skipped
					// without error.
					if (pdi.ForceReflective ? pdi.Property.CanRead : pdi.Property.CanWrite)
					{
						if (pdi.ForceReflective)
						{
							value = pdi.Property.GetValue(target);
							if (value == null)
								throw new DeserializeException("ForceReflective was set to true but the object's '" + pdi.Alias + "' property was null.");
							s.ReflectiveRead(node, pdi.Alias, value, forceNoOption, pt);
						}
						else
						{
							if (NodeExistsAtPath(node, pdi.Alias))
							{
								pdi.Property.SetValue(target, s.Read(s, GetNodeAtPath(node, pdi.Alias), pdi.Property.PropertyType, false, false, false, pt, pdi.Weight, pdi.Alias));
							}
							else
							{
								if (pdi.Optional && !forceNoOption)
								{
									if (pdi.DefaultValue != null)
										pdi.Property.SetValue(target, pdi.DefaultValue);
								}
								else
								{
									throw new DeserializeException("Unable to find node for non-optional property \"" + pdi.Alias + "\" in node at path \"" + node.FullPath + "\".");
								}
							}
						}
					}
				}
			}
			catch (DeserializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new DeserializeException("Filling from node at path \"" + node.FullPath + "\" failed.", ex);
			}
			finally
			{
				if (pt != null)
					pt.PopSlice();
			}

			return target;
		}

		/// <summary>
		/// Synchronized locks this instance, so concurrent first lookups of a type build and add
		/// its plan one at a time rather than racing on the dictionary.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private SerializationInfo GetSerializationInfo(Type type)
		{
			SerializationInfo si;
			if (_serializationInfos.TryGetValue(type, out si))
			{
				return si;
			}

			si = new SerializationInfo();

			// The custom serializer is resolved once here. Later registrations reach this plan
			// through RegisterCustomSerializer.
			si.CustomSerializer = GetCustomSerializer(type);

			si.ImplementsIObjectTextSerializable = typeof(IObjectTextSerializable).IsAssignableFrom(type);

			if (Attribute.IsDefined(type, typeof(DeserializeAsAttribute)))
			{
				var dataTypeAttribute = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute));
				si.DeserializeAsType = dataTypeAttribute.Type;
			}
			else
			{
				si.DeserializeAsType = null;
			}

			var allTypes = GetAllTypes(type);

			var rs = (ReflectiveSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(ReflectiveSerializableAttribute));
			var ors = (ReflectiveObjectTextSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(ReflectiveObjectTextSerializableAttribute));
			bool explicitProps;
			bool explicitField;
			// ReflectiveObjectTextSerializableAttribute's Explicit turns off both SerialAttribute
			// members and implicit public members. ReflectiveSerializableAttribute's Explicit
			// turns off only implicit ones. ObjectTextSerialAttribute members always count.
			if (ors != null)
			{
				explicitProps = ors.Explicit;
				explicitField = explicitProps;
			}
			else if (rs != null)
			{
				explicitProps = rs.Explicit;
				explicitField = false;
			}
			else
			{
				explicitProps = false;
				explicitField = false;
			}

			var rsFields = new List<FieldSerializationInfo>();
			// ObjectTextSerialAttribute is checked before SerialAttribute. A member whose
			// attribute has Write false is excluded entirely, including from the implicit public
			// fallback.
			foreach (FieldInfo f in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
			{
				if (Attribute.IsDefined(f, typeof(ObjectTextSerialAttribute)))
				{
					var os = (ObjectTextSerialAttribute)Attribute.GetCustomAttribute(f, typeof(ObjectTextSerialAttribute));
					if (os.Write)
					{
						var fsi = new FieldSerializationInfo()
						{
							Field = f,
							Weight = os.ProgressWeight,
							Alias = os.Alias ?? f.Name,
							Optional = os.Optional,
							ForceReflective = os.ForceReflective,
							DefaultValue = os.DefaultValue
						};
						rsFields.Add(fsi);
					}
				}
				else if (!explicitField && Attribute.IsDefined(f, typeof(SerialAttribute)))
				{
					var s = (SerialAttribute)Attribute.GetCustomAttribute(f, typeof(SerialAttribute));
					if (s.Write)
					{
						var fsi = new FieldSerializationInfo()
						{
							Field = f,
							Weight = s.ProgressWeight,
							Alias = s.Alias ?? f.Name,
							Optional = s.Optional,
							ForceReflective = s.ForceReflective,
							DefaultValue = s.DefaultValue
						};
						rsFields.Add(fsi);
					}
				}
				else if (!explicitProps && f.IsPublic)
				{
					// Implicit public fields are non-optional when writing and carry weight 1, so
					// they are always written.
					var fsi = new FieldSerializationInfo()
					{
						Field = f,
						Weight = 1,
						Alias = f.Name,
						Optional = false,
						ForceReflective = false,
						DefaultValue = null
					};
					rsFields.Add(fsi);
				}
			}
			si.ReflectiveSerialFields = rsFields.ToArray();

			var rsProps = new List<PropertySerializationInfo>();
			// Properties follow the same precedence as fields, including the use of explicitField
			// for SerialAttribute members.
			foreach (PropertyInfo p in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
			{
				if (Attribute.IsDefined(p, typeof(ObjectTextSerialAttribute)))
				{
					var os = (ObjectTextSerialAttribute)Attribute.GetCustomAttribute(p, typeof(ObjectTextSerialAttribute));
					if (os.Write)
					{
						var psi = new PropertySerializationInfo()
						{
							Property = p,
							Weight = os.ProgressWeight,
							Alias = os.Alias ?? p.Name,
							Optional = os.Optional,
							ForceReflective = os.ForceReflective,
							DefaultValue = os.DefaultValue
						};
						rsProps.Add(psi);
					}
				}
				else if (!explicitField && Attribute.IsDefined(p, typeof(SerialAttribute)))
				{
					var s = (SerialAttribute)Attribute.GetCustomAttribute(p, typeof(SerialAttribute));
					if (s.Write)
					{
						var psi = new PropertySerializationInfo()
						{
							Property = p,
							Weight = s.ProgressWeight,
							Alias = s.Alias ?? p.Name,
							Optional = s.Optional,
							ForceReflective = s.ForceReflective,
							DefaultValue = s.DefaultValue
						};
						rsProps.Add(psi);
					}
				}
				else if (!explicitProps && p.CanRead && p.CanWrite && p.GetMethod.IsPublic && p.SetMethod.IsPublic)
				{
					var psi = new PropertySerializationInfo()
					{
						Property = p,
						Weight = 1,
						Alias = p.Name,
						Optional = false,
						ForceReflective = false,
						DefaultValue = null
					};
					rsProps.Add(psi);
				}
			}
			si.ReflectiveSerialProperties = rsProps.ToArray();

			// Either attribute or any collected member enables reflective writing. A type with an
			// attribute but no members writes nothing under its node.
			si.CanReflectiveWrite = rs != null || ors != null || si.ReflectiveSerialFields.Length > 0 || si.ReflectiveSerialProperties.Length > 0;

			si.ObjectSaverField = ObjectSaverAttribute.GetObjectSaverField(type);

			_serializationInfos.Add(type, si);

			return si;
		}

		/// <summary>
		/// This uses the same lock and per-type caching for read plans.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private DeserializationInfo GetDeserializationInfo(Type type)
		{
			DeserializationInfo di;
			if (_deserializationInfos.TryGetValue(type, out di))
			{
				return di;
			}

			di = new DeserializationInfo();

			di.CustomDeserializer = GetCustomDeserializer(type);

			// GetConstructor(Type[]) finds only public instance constructors, so non-public ones
			// with these signatures are not used.
			di.Constructor = type.GetConstructor(new Type[] { typeof(ObjectTextSerializer), typeof(INode), typeof(ProgressTracker) });
			if (di.Constructor == null)
				di.Constructor = type.GetConstructor(new Type[] { typeof(ObjectTextSerializer), typeof(INode) });
			// -1 marks that no constructor was found. Read only tests for 3 when choosing the
			// argument list.
			di.ConstructorParameterCount = di.Constructor != null ? di.Constructor.GetParameters().Length : -1;

			if (Attribute.IsDefined(type, typeof(DeserializeAsAttribute)))
			{
				var attr = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute));
				di.DeserializeAsType = attr.Type;
			}
			else
			{
				di.DeserializeAsType = null;
			}

			var allTypes = GetAllTypes(type);

			var rs = (ReflectiveSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(ReflectiveSerializableAttribute));
			var ors = (ReflectiveObjectTextSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(ReflectiveObjectTextSerializableAttribute));
			bool explicitProps;
			bool explicitField;
			bool invokeDefaultConstructor;
			// Without either attribute the default constructor is used if present. Either
			// attribute can turn that off.
			if (ors != null)
			{
				explicitProps = ors.Explicit;
				explicitField = explicitProps;
				invokeDefaultConstructor = ors.InvokeDefaultConstructor;
			}
			else if (rs != null)
			{
				explicitProps = rs.Explicit;
				explicitField = false;
				invokeDefaultConstructor = rs.InvokeDefaultConstructor;
			}
			else
			{
				explicitProps = false;
				explicitField = false;
				invokeDefaultConstructor = true;
			}

			var rsFields = new List<FieldDeserializationInfo>();
			foreach (FieldInfo f in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
			{
				if (Attribute.IsDefined(f, typeof(ObjectTextSerialAttribute)))
				{
					var os = (ObjectTextSerialAttribute)Attribute.GetCustomAttribute(f, typeof(ObjectTextSerialAttribute));
					if (os.Read)
					{
						var fdi = new FieldDeserializationInfo()
						{
							Field = f,
							Weight = os.ProgressWeight,
							Alias = os.Alias ?? f.Name,
							Optional = os.Optional,
							ForceReflective = os.ForceReflective,
							DefaultValue = os.DefaultValue
						};
						rsFields.Add(fdi);
					}
				}
				else if (!explicitField && Attribute.IsDefined(f, typeof(SerialAttribute)))
				{
					var s = (SerialAttribute)Attribute.GetCustomAttribute(f, typeof(SerialAttribute));
					if (s.Read)
					{
						var fdi = new FieldDeserializationInfo()
						{
							Field = f,
							Weight = s.ProgressWeight,
							Alias = s.Alias ?? f.Name,
							Optional = s.Optional,
							ForceReflective = s.ForceReflective,
							DefaultValue = s.DefaultValue
						};
						rsFields.Add(fdi);
					}
				}
				else if (!explicitProps && f.IsPublic)
				{
					// Implicit public fields are optional when reading, unlike when writing, so a
					// node lacking them leaves their values as constructed.
					var fdi = new FieldDeserializationInfo()
					{
						Field = f,
						Weight = 1,
						Alias = f.Name,
						Optional = true,
						ForceReflective = false,
						DefaultValue = null
					};
					rsFields.Add(fdi);
				}
			}
			di.ReflectiveSerialFields = rsFields.ToArray();

			var rsProps = new List<PropertyDeserializationInfo>();
			foreach (PropertyInfo p in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
			{
				if (Attribute.IsDefined(p, typeof(ObjectTextSerialAttribute)))
				{
					var os = (ObjectTextSerialAttribute)Attribute.GetCustomAttribute(p, typeof(ObjectTextSerialAttribute));
					if (os.Read)
					{
						var pdi = new PropertyDeserializationInfo()
						{
							Property = p,
							Weight = os.ProgressWeight,
							Alias = os.Alias ?? p.Name,
							Optional = os.Optional,
							ForceReflective = os.ForceReflective,
							DefaultValue = os.DefaultValue
						};
						rsProps.Add(pdi);
					}
				}
				else if (!explicitField && Attribute.IsDefined(p, typeof(SerialAttribute)))
				{
					var s = (SerialAttribute)Attribute.GetCustomAttribute(p, typeof(SerialAttribute));
					if (s.Read)
					{
						var pdi = new PropertyDeserializationInfo()
						{
							Property = p,
							Weight = s.ProgressWeight,
							Alias = s.Alias ?? p.Name,
							Optional = s.Optional,
							ForceReflective = s.ForceReflective,
							DefaultValue = s.DefaultValue
						};
						rsProps.Add(pdi);
					}
				}
				else if (!explicitProps && p.CanRead && p.CanWrite && p.GetMethod.IsPublic && p.SetMethod.IsPublic)
				{
					var pdi = new PropertyDeserializationInfo()
					{
						Property = p,
						Weight = 1,
						Alias = p.Name,
						Optional = true,
						ForceReflective = false,
						DefaultValue = null
					};
					rsProps.Add(pdi);
				}
			}
			di.ReflectiveSerialProperties = rsProps.ToArray();

			di.CanReflectiveRead = rs != null || ors != null || di.ReflectiveSerialFields.Length > 0 || di.ReflectiveSerialProperties.Length > 0;
			// Only a public parameterless constructor is found. Null leads Read to create an
			// uninitialized object.
			if (invokeDefaultConstructor)
				di.ReflectiveDefaultConstructor = type.GetConstructor(new Type[0]);

			di.ImplementsAutoDeserializable = typeof(IAfterReflectiveDeserialize).IsAssignableFrom(type);

			// A type with this attribute has its read results kept in _storedObjects and reused by
			// Read.
			di.Store = Attribute.IsDefined(type, typeof(DeserializeOnceAndSaveAttribute));

			di.ObjectSaverField = ObjectSaverAttribute.GetObjectSaverField(type);

			_deserializationInfos.Add(type, di);

			return di;
		}

		private IObjectTextSerializer GetCustomSerializer(Type type)
		{
			// Returns the first registered serializer that accepts the type, or null if none does.
			return _customSerializers.FirstOrDefault(s => s.CanWrite(type));
		}

		private IObjectTextDeserializer GetCustomDeserializer(Type type)
		{
			// Returns the first registered deserializer that accepts the type, or null if none
			// does.
			return _customDeserializers.FirstOrDefault(d => d.CanRead(type));
		}

		/// <summary>
		/// The cached write plan for one type, filled by GetSerializationInfo and patched by
		/// RegisterCustomSerializer.
		/// </summary>
		private class SerializationInfo
		{
			public IObjectTextSerializer CustomSerializer;
			public bool ImplementsIObjectTextSerializable;
			public Type DeserializeAsType;
			public bool CanReflectiveWrite;
			public FieldSerializationInfo[] ReflectiveSerialFields;
			public PropertySerializationInfo[] ReflectiveSerialProperties;
			public FieldInfo ObjectSaverField;
		}

		/// <summary>
		/// Alias names the child node, Weight sizes the progress slice, and DefaultValue feeds the
		/// optional-member comparison.
		/// </summary>
		private class FieldSerializationInfo
		{
			public FieldInfo Field;
			public string Alias;
			public bool Optional;
			public bool ForceReflective;
			public object DefaultValue;
			public float Weight;
		}

		/// <summary>
		/// The property counterpart of FieldSerializationInfo, with the same meaning for each
		/// entry.
		/// </summary>
		private class PropertySerializationInfo
		{
			public PropertyInfo Property;
			public string Alias;
			public bool Optional;
			public bool ForceReflective;
			public object DefaultValue;
			public float Weight;
		}

		/// <summary>
		/// The cached read plan for one type. Constructor and ConstructorParameterCount are always
		/// set together.
		/// </summary>
		private class DeserializationInfo
		{
			public IObjectTextDeserializer CustomDeserializer;
			public ConstructorInfo Constructor;
			public int ConstructorParameterCount;
			public Type DeserializeAsType;
			public bool CanReflectiveRead;
			public FieldDeserializationInfo[] ReflectiveSerialFields;
			public PropertyDeserializationInfo[] ReflectiveSerialProperties;
			public ConstructorInfo ReflectiveDefaultConstructor;
			public bool ImplementsAutoDeserializable;
			public bool Store;
			public FieldInfo ObjectSaverField;
		}

		/// <summary>
		/// DefaultValue is assigned when an optional member's node is missing; a null DefaultValue
		/// leaves the member untouched.
		/// </summary>
		private class FieldDeserializationInfo
		{
			public FieldInfo Field;
			public string Alias;
			public bool Optional;
			public bool ForceReflective;
			public object DefaultValue;
			public float Weight;
		}

		/// <summary>
		/// The property counterpart of FieldDeserializationInfo, used the same way by
		/// ReflectiveRead.
		/// </summary>
		private class PropertyDeserializationInfo
		{
			public PropertyInfo Property;
			public string Alias;
			public bool Optional;
			public bool ForceReflective;
			public object DefaultValue;
			public float Weight;
		}

		/// <summary>
		/// Sums the member weights for a slice total; an empty list gives 0.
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

		/// <summary>
		/// Unlike TryFindAtPath, this turns a missing node into a DeserializeException that names
		/// the path.
		/// </summary>
		private static INode GetNodeAtPath(INode node, string path)
		{
			INode result;
			if (node.TryFindAtPath(path, out result))
				return result;
			throw new DeserializeException("Unable to find node at path \"" + path + "\".");
		}

		private static bool NodeExistsAtPath(INode node, string path)
		{
			return node.ExistsAtPath(path);
		}

		/// <summary>
		/// Equals is called on the value, so boxed value types compare by value and reference types
		/// use their own Equals. A null value equals only a null default.
		/// </summary>
		private static bool ValueEqualsDefaultValue(object value, FieldSerializationInfo fsi)
		{
			object defValue = GetDefaultValue(fsi);

			return (value == null && defValue == null) || (value != null && value.Equals(defValue));
		}

		private static bool ValueEqualsDefaultValue(object value, PropertySerializationInfo psi)
		{
			object defValue = GetDefaultValue(psi);

			return (value == null && defValue == null) || (value != null && value.Equals(defValue));
		}

		/// <summary>
		/// A given DefaultValue wins. Otherwise value types get their zeroed instance (0 for int,
		/// false for bool) and reference types get null, so a null DefaultValue means the same as
		/// none.
		/// </summary>
		private static object GetDefaultValue(FieldSerializationInfo fsi)
		{
			if (fsi.DefaultValue != null)
				return fsi.DefaultValue;
			if (fsi.Field.FieldType.IsValueType)
				return Activator.CreateInstance(fsi.Field.FieldType);
			return null;
		}

		private static object GetDefaultValue(PropertySerializationInfo psi)
		{
			if (psi.DefaultValue != null)
				return psi.DefaultValue;
			if (psi.Property.PropertyType.IsValueType)
				return Activator.CreateInstance(psi.Property.PropertyType);
			return null;
		}

		private static List<Type> GetAllTypes(Type type)
		{
			var list = new List<Type>();
			// Members are later collected in this list's order, so the declared type's own members
			// come before inherited ones.
			FindAllTypes(type, list);
			return list;
		}

		/// <summary>
		/// The walk is depth-first: the type, then its base chain, then its interfaces, and
		/// Contains stops repeats. Example: Derived : Base, IFoo with Base : IFoo gives Derived,
		/// Base, object, IFoo.
		/// </summary>
		private static void FindAllTypes(Type type, List<Type> allTypes)
		{
			if (allTypes.Contains(type))
				return;
			allTypes.Add(type);
			if (type.BaseType != null)
				FindAllTypes(type.BaseType, allTypes);
			foreach (Type t in type.GetInterfaces())
			{
				FindAllTypes(t, allTypes);
			}
		}
	}
}
