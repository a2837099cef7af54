/*
 * Converts objects to and from ObjectText node trees. For each type it picks one strategy from an
 * ordered chain: registered custom (de)serializers, the GenericSerializer's handlers, a
 * polymorphic type-name envelope, a base serializer this instance layers over, self-serialization,
 * or reflective member dumping and filling. Public Write and Read overloads check arguments and
 * resolve paths, then enter the private recursive Write and Read, which nested members re-enter
 * through ReflectiveWrite and ReflectiveRead. Per-type plans are built once by reflection, cached
 * in dictionaries, and patched when custom handlers are registered later. Each level pushes and
 * pops a progress slice and wraps unexpected exceptions with the node path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
namespace Halfling.Serialization.ObjectText
{
    /// <summary>
    /// Each instance owns its own caches and registrations. The serializer passed down as s is the
    /// outermost layer. Nested values written or read by any layer, a base layer included,
    /// therefore start dispatch again at that outer layer.
    /// </summary>
    public class ObjectTextSerializer
    {
        /// <summary>
        /// Applied to every type GetAllTypes returns. DeclaredOnly keeps each member to the type
        /// that declares it, so a subclass does not list it a second time. NonPublic reaches
        /// private members of base classes, which a lookup on the derived type alone would miss.
        /// </summary>
        private const BindingFlags BINDING_FLAGS = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Layer to fall back on for types this instance has no handling for; null for a root
        /// serializer. Only the two-argument constructor sets it.
        /// </summary>
        private readonly ObjectTextSerializer _baseSerializer;
        /// <summary>
        /// Null on layers made by the IObjectTextSerializer and IObjectTextDeserializer overloads
        /// of GetSerializerWith…; every use below checks it for null first.
        /// </summary>
        private readonly GenericSerializer _genericSerializer;

        /// <summary>
        /// Root serializer with a fresh GenericSerializer and every default serializer and
        /// deserializer registered through the protected constructor.
        /// </summary>
        public ObjectTextSerializer() : this(new GenericSerializer())
        {
            // Nothing to do here.
        }

        /// <summary>
        /// Root serializer, no base layer, with the defaults found by DefaultSerializerAttribute
        /// registered.
        /// </summary>
        public ObjectTextSerializer(GenericSerializer genericSerializer) : this(true, genericSerializer)
        {
            // Nothing to do here.
        }

        /// <summary>
        /// Layering constructor. It registers no defaults, so the new instance holds only what is
        /// registered on it afterwards and defers everything else to baseSerializer.
        /// </summary>
        public ObjectTextSerializer(
            ObjectTextSerializer baseSerializer, GenericSerializer genericSerializer)
        {
            this._baseSerializer = baseSerializer;
            this._genericSerializer = genericSerializer;
        }

        /// <summary>
        /// Root serializer with empty custom lists, so only the types' own attributes and
        /// interfaces and genericSerializer decide how they are handled.
        /// </summary>
        public static ObjectTextSerializer MakeWithoutDefaults(GenericSerializer genericSerializer)
        {
            return new ObjectTextSerializer(false, genericSerializer);
        }

        /// <summary>
        /// With registerDefaults true, the defaults are registered in enumeration order. Lookups
        /// take the first match, so an earlier default wins for a type several can handle.
        /// _baseSerializer stays null here.
        /// </summary>
        protected ObjectTextSerializer(bool registerDefaults, GenericSerializer genericSerializer)
        {
            this._genericSerializer = genericSerializer;
            if(registerDefaults)
            {
                foreach(IObjectTextSerializer defaultSerializer in
                    DefaultSerializerAttribute.GetDefaultSerializers<IObjectTextSerializer>())
                {
                    this.RegisterCustomSerializer(defaultSerializer);
                }
                foreach(IObjectTextDeserializer defaultDeserializer in
                    DefaultSerializerAttribute.GetDefaultSerializers<IObjectTextDeserializer>())
                {
                    this.RegisterCustomDeserializer(defaultDeserializer);
                }
            }
        }

        #region Serialization

        /// <summary>
        /// _customSerializers is searched in registration order; _serializationInfos caches the
        /// per-type write plan built by GetSerializationInfo.
        /// </summary>
        private readonly List<IObjectTextSerializer> _customSerializers = new List<IObjectTextSerializer>();
        private readonly Dictionary<Type, SerializationInfo> _serializationInfos =
            new Dictionary<Type, SerializationInfo>();

        /// <summary>
        /// The runtime type of obj picks the plan, not a declared base type. To get a polymorphic
        /// envelope for a derived object, pass the base type to the overload that takes a Type.
        /// </summary>
        public void Write(INode node, object obj, WriteFlags flags = WriteFlags.None,
            ProgressTracker progressTracker = null)
        {
            if(node == null) throw new ArgumentNullException("node");
            if(obj == null) throw new ArgumentNullException("obj");
            this.Write(this, node, obj, obj.GetType(), flags, progressTracker, 1f, null);
        }

        /// <summary>
        /// obj may be null here. Whether null is accepted depends on the strategy chosen; for
        /// example a polymorphic base type with AllowNull writes only its null type name.
        /// </summary>
        public void Write(INode node, object obj, Type type, WriteFlags flags = WriteFlags.None,
            ProgressTracker progressTracker = null)
        {
            if(node == null) throw new ArgumentNullException("node");
            if(type == null) throw new ArgumentNullException("type");
            this.Write(this, node, obj, type, flags, progressTracker, 1f, null);
        }

        /// <summary>
        /// The path overloads take the node's own type from obj, so obj must not be null.
        /// </summary>
        public void Write(INode node, string path, object obj, WriteFlags flags = WriteFlags.None,
            ProgressTracker progressTracker = null)
        {
            if(obj == null) throw new ArgumentNullException("obj");
            this.Write(node, path, obj, obj.GetType(), flags, progressTracker);
        }

        /// <summary>
        /// Creates the node at path first, with creation errors wrapped by MakeNodeAtPath, and then
        /// writes into the new node.
        /// </summary>
        public void Write(INode node, string path, object obj, Type type, WriteFlags flags = WriteFlags.None,
            ProgressTracker progressTracker = null)
        {
            if(node == null) throw new ArgumentNullException("node");
            if(path == null) throw new ArgumentNullException("path");
            this.Write(MakeNodeAtPath(node, path), obj, type, flags, progressTracker);
        }

        /// <summary>
        /// Dumps the members of obj even when a custom or self serializer exists for its type. The
        /// member list still comes from the cached GetSerializationInfo plan.
        /// </summary>
        public void ReflectiveWrite(INode node, object obj,
            ProgressTracker progressTracker = null)
        {
            if(node == null) throw new ArgumentNullException("node");
            if(obj == null) throw new ArgumentNullException("obj");
            ReflectiveWrite(this, node, obj, this.GetSerializationInfo(obj.GetType()), progressTracker);
        }

        /// <summary>
        /// Unlike Write with a path, the node is created by node.MakeAtPath directly, so errors
        /// while creating it are not wrapped with the path.
        /// </summary>
        public void ReflectiveWrite(INode node, string path, object obj,
            ProgressTracker progressTracker = null)
        {
            if(node == null) throw new ArgumentNullException("node");
            if(path == null) throw new ArgumentNullException("path");
            if(obj == null) throw new ArgumentNullException("obj");
            ReflectiveWrite(this, node.MakeAtPath(path), obj, this.GetSerializationInfo(obj.GetType()),
                progressTracker);
        }

        /// <summary>
        /// Existing cache entries get the new serializer only if they have none yet. This matches
        /// GetCustomSerializer, which takes the first match in list order, so an earlier
        /// registration keeps precedence over a later one.
        /// </summary>
        public void RegisterCustomSerializer(IObjectTextSerializer s)
        {
            this._customSerializers.Add(s);
            foreach(Type t in this._serializationInfos.Keys)
            {
                SerializationInfo si = this._serializationInfos[t];
                if(si.CustomSerializer == null && s.CanWrite(t)) si.CustomSerializer = s;
            }
        }

        /// <summary>
        /// Returns a layer over this instance holding only the given serializers. Types none of
        /// them can write fall through to this instance's chain. The layer has no GenericSerializer
        /// of its own. An empty array returns this unchanged.
        /// </summary>
        public ObjectTextSerializer GetSerializerWithCustomSerializers(
            params IObjectTextSerializer[] customSerializers)
        {
            if(customSerializers == null) throw new ArgumentNullException("customSerializers");
            if(customSerializers.Length == 0) return this;
            ObjectTextSerializer newSerializer = new ObjectTextSerializer(this, null);
            foreach(IObjectTextSerializer customSerializer in customSerializers)
            {
                newSerializer.RegisterCustomSerializer(customSerializer);
            }
            return newSerializer;
        }

        /// <summary>
        /// Same layering, but the handlers go into a GenericSerializer made without defaults. The
        /// new layer consults only those handlers before deferring to this instance.
        /// </summary>
        public ObjectTextSerializer GetSerializerWithCustomSerializers(
            params IGenericSerializer[] customSerializers)
        {
            if(customSerializers == null) throw new ArgumentNullException("customSerializers");
            if(customSerializers.Length == 0) return this;
            GenericSerializer genericSerializer = GenericSerializer.MakeWithoutDefaults();
            foreach(IGenericSerializer customSerializer in customSerializers)
            {
                genericSerializer.RegisterCustomSerializer(customSerializer);
            }
            return new ObjectTextSerializer(this, genericSerializer);
        }

        /// <summary>
        /// The order of the checks is the priority of the strategies: layer custom serializer,
        /// generic custom serializer, polymorphic envelope, base layer, IObjectTextSerializable,
        /// generic self-serializer, reflective dump, and last the DeserializeAs type when obj is an
        /// instance of it. s is handed to every strategy so nested values dispatch from the
        /// outermost layer. weight and sliceName size this call's slice within the caller's.
        /// </summary>
        private void Write(ObjectTextSerializer s, INode node, object obj, Type type, WriteFlags flags,
            ProgressTracker pt, float weight, string sliceName)
        {
            SerializationInfo si = this.GetSerializationInfo(type);
            try
            {
                // Matched by the PopSlice in finally, so each level leaves the tracker as it found
                // it.
                pt?.PushSlice(weight, 1f, sliceName);
                // Set object saver.
                if((flags & WriteFlags.DontSetObjectSaver) == 0 && si.ObjectSaverField != null)
                {
                    // Set only while the flag is clear. Branches that hand the same object to
                    // another Write (polymorphic value, base layer) add DontSetObjectSaver, so the
                    // saver is set once, by the outer call, with the node the caller gave.
                    ObjectTextObjectSaver saver = new ObjectTextObjectSaver(node, s);
                    si.ObjectSaverField.SetValue(obj, saver);
                }

                // ReSharper disable once PossibleNullReferenceException
                if((flags & WriteFlags.SkipCustomSerializer) == 0 && si.CustomSerializer != null)
                    si.CustomSerializer.Write(s, node, obj, type, pt);
                else if((flags & WriteFlags.SkipCustomSerializer) == 0 && this._genericSerializer != null &&
                    this._genericSerializer.HasCustomSerializer(type))
                    this._genericSerializer.UseCustomSerializer(
                        new ObjectTextSerialWriter(node.FileRoot, node.FullPath, s), obj, type, pt);
                else if((flags & WriteFlags.DisablePolymorphism) == 0 && si.IsPolymorphicBaseType)
                {
                    // Envelope layout, e.g. with TypeFieldName "type", ValueFieldName "value" and
                    // a derived class Circle with no SerialDerivedType name: the node gets type =
                    // Circle and a value child. The Circle is written there with polymorphism
                    // disabled, so it is not wrapped a second time.
                    if(obj != null)
                    {
                        string typeName;
                        // Only the non-abstract subclasses found when this type's plan was first
                        // built are listed; any other runtime type is rejected here.
                        if(!si.PolymorphicDerivedTypes.TryGetValue(obj.GetType(), out typeName))
                            throw new SerializeException(
                                $"Type of type \'{obj.GetType()}\' is not a serializable subclass of \'{type}\'.");
                        // The writer addresses this same node through its file root and full path,
                        // so both entries become children of node.
                        ObjectTextSerialWriter childNode = new ObjectTextSerialWriter(node.FileRoot, node.FullPath, s);
                        ((GenericSerialWriter)childNode).Write(si.TypeFieldName, typeName);
                        childNode.Write(si.ValueFieldName, obj,
                            flags | WriteFlags.DisablePolymorphism | WriteFlags.DontSetObjectSaver, pt);
                    }
                    else
                    {
                        // A null is recorded as just the NullTypeName under TypeFieldName, with no
                        // value child. NullTypeName is non-null only when AllowNull was set.
                        if(si.NullTypeName != null) this.Write(node, si.TypeFieldName, si.NullTypeName);
                        else
                            throw new SerializeException(
                                "Cannot serialize a null type polymorphically unless the AllowNull property is true on the SerialBaseType attribute.");
                    }
                }
                else if(this._baseSerializer != null)
                    this._baseSerializer.Write(s, node, obj, type,
                        flags | WriteFlags.DontSetObjectSaver, pt, 1f, null);
                else if((flags & WriteFlags.SkipSelfSerializer) == 0 && si.ImplementsIObjectTextSerializable)
                {
                    // Reached only on a root serializer, since a layer defers to its base before
                    // this branch.
                    if(obj == null)
                        throw new SerializeException("Cannot use an object's self-serializer with null objects.");
                    ((IObjectTextSerializable)obj).WriteTo(s, node, pt);
                }
                else if((flags & WriteFlags.SkipSelfSerializer) == 0 && this._genericSerializer != null &&
                    this._genericSerializer.HasSelfSerializer(type))
                {
                    // The same null rule applies to the GenericSerializer's self-serializer, which
                    // is given a writer over this node.
                    if(obj == null)
                        throw new SerializeException("Cannot use an object's self-serializer with null objects.");
                    this._genericSerializer.UseSelfSerializer(
                        new ObjectTextSerialWriter(node.FileRoot, node.FullPath, s), obj, pt);
                }
                else if(si.CanReflectiveWrite) ReflectiveWrite(s, node, obj, si, pt);
                else if(si.DeserializeAsType != null && si.DeserializeAsType.IsInstanceOfType(obj))
                    this.Write(s, node, obj, si.DeserializeAsType, flags, pt, 1f, null);
                else
                    throw new SerializeException(
                        $"Serialization of objects of type {type.Name} to ObjectText nodes is not supported.");
            }
            catch(Exception e) when(!(e is ThreadAbortException || e is SerializeException))
            {
                // SerializeException is not caught, so only the innermost failing level adds its
                // path and outer levels let it through. ThreadAbortException also passes
                // unchanged.
                throw new SerializeException($"Serialization to node at path \"{node.FullPath}\" failed.", e);
            }
            finally
            {
                pt?.PopSlice();
            }
        }

        /// <summary>
        /// Writes each planned field, then each property, in GetAllTypes order, to a child named by
        /// the member's alias. The slice total is the sum of all member weights, and each member
        /// write is pushed with its own weight; for example, fields of weight 1 and 1 and a
        /// property of weight 2 give a total of 4.
        /// </summary>
        private static void ReflectiveWrite(ObjectTextSerializer s, INode node, object obj,
            SerializationInfo si, ProgressTracker pt)
        {
            if(obj == null) throw new ArgumentNullException("obj", "Cannot dump null objects.");
            try
            {
                pt?.PushSlice(1f,
                    GetTotalWeights(si.ReflectiveSerialFields) + GetTotalWeights(si.ReflectiveSerialProperties), null);
                foreach(FieldSerializationInfo fsi in si.ReflectiveSerialFields)
                {
                    // Node.MakeAtPath below takes node by ref and may replace it. Capturing the
                    // name and the parent first lets the loop fetch the current node from the
                    // parent again after each member. A node with no parent is not fetched again.
                    string parentName = node.Parent != null ? node.Name : null;
                    Parent parent = node.Parent;
                    object value = fsi.Field.GetValue(obj);
                    // ForceReflective dumps the member's own members at the alias even if its type
                    // has a custom or self serializer, so the value must not be null.
                    if(fsi.ForceReflective)
                    {
                        if(value == null)
                            throw new SerializeException(
                                $"ForceReflective was set to true but the object\'s \'{fsi.Alias}\' field was null.");
                        s.ReflectiveWrite(node, fsi.Alias, value, pt);
                    }
                    else s.Write(s, Node.MakeAtPath(ref node, fsi.Alias), value, fsi.Field.FieldType, WriteFlags.None, pt,
                        fsi.Weight, fsi.Alias);
                    // Fetch by name again so the next member is written under the node as it now
                    // stands in the tree.
                    if(parentName != null) node = parent[parentName];
                }
                foreach(PropertySerializationInfo psi in si.ReflectiveSerialProperties)
                {
                    string parentName = node.Parent != null ? node.Name : null;
                    Parent parent = node.Parent;
                    // Write-only properties are skipped without error, but the fetch below still
                    // runs for them.
                    if(psi.Property.CanRead)
                    {
                        object value = psi.Property.GetValue(obj);
                        if(psi.ForceReflective)
                        {
                            if(value == null)
                                throw new SerializeException(
                                    $"ForceReflective was set to true but the object\'s \'{psi.Alias}\' property was null.");
                            s.ReflectiveWrite(node, psi.Alias, value, pt);
                        }
                        else s.Write(s, Node.MakeAtPath(ref node, psi.Alias), value, psi.Property.PropertyType,
                            WriteFlags.None, pt, psi.Weight, psi.Alias);
                    }
                    if(parentName != null) node = parent[parentName];
                }
            }
            catch(Exception e) when(!(e is ThreadAbortException || e is SerializeException))
            {
                throw new SerializeException(
                    $"Dumping to path at path \"{node.FullPath}\" relative to node at path \"{node.FullPath}\" failed.",
                    e);
            }
            finally
            {
                pt?.PopSlice();
            }
        }

        #endregion

        #region Deserialization

        /// <summary>
        /// _customDeserializers is searched in registration order; _deserializationInfos caches
        /// per-type read plans.
        /// </summary>
        private readonly List<IObjectTextDeserializer> _customDeserializers = new List<IObjectTextDeserializer>();
        private readonly Dictionary<Type, DeserializationInfo> _deserializationInfos =
            new Dictionary<Type, DeserializationInfo>();

        /// <summary>
        /// Instances of DeserializeOnceAndSave types, grouped by type, saved and looked up with the
        /// node through StoredObject's helpers.
        /// </summary>
        private readonly Dictionary<Type, List<StoredObject>> _storedObjects = new Dictionary<Type, List<StoredObject>>();

        /// <summary>
        /// Reads at node itself. A Reference node is followed to its final target before any
        /// strategy runs.
        /// </summary>
        public object Read(INode node, Type type, ReadFlags flags = ReadFlags.None,
            ProgressTracker progressTracker = null)
        {
            if(node == null) throw new ArgumentNullException("node");
            if(type == null) throw new ArgumentNullException("type");
            return this.Read(this, node, type, flags, progressTracker, 1f, null);
        }

        /// <summary>
        /// The cast throws if the result is not a T. A null result also fails when T is a value
        /// type.
        /// </summary>
        public T Read<T>(INode node, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
        {
            return (T)this.Read(node, typeof(T), flags, progressTracker);
        }

        /// <summary>
        /// Unlike Write, a missing path is not created; GetNodeAtPath throws DeserializeException.
        /// </summary>
        public object Read(INode node, string path, Type type, ReadFlags flags = ReadFlags.None,
            ProgressTracker progressTracker = null)
        {
            if(node == null) throw new ArgumentNullException("node");
            if(path == null) throw new ArgumentNullException("path");
            return this.Read(GetNodeAtPath(node, path), type, flags, progressTracker);
        }

        public T Read<T>(INode node, string path, ReadFlags flags = ReadFlags.None,
            ProgressTracker progressTracker = null)
        {
            return (T)this.Read(node, path, typeof(T), flags, progressTracker);
        }

        /// <summary>
        /// Fills the existing target in place and returns it. forceNoOption makes optional members
        /// required at this level and in ForceReflective members. Members read through the normal
        /// Read path use ReadFlags.None, so it does not reach them.
        /// </summary>
        public T ReflectiveRead<T>(INode node, T target, bool forceNoOption = false,
            ProgressTracker progressTracker = null)
        {
            if((object)target == null) throw new ArgumentNullException("target");
            if(node == null) throw new ArgumentNullException("node");
            return (T)ReflectiveRead(this, node, target, this.GetDeserializationInfo(target.GetType()),
                forceNoOption, progressTracker);
        }

        public T ReflectiveRead<T>(INode node, string path, T target, bool forceNoOption = false,
            ProgressTracker progressTracker = null)
        {
            if((object)target == null) throw new ArgumentNullException("target");
            if(node == null) throw new ArgumentNullException("node");
            if(path == null) throw new ArgumentNullException("path");
            return (T)ReflectiveRead(this, GetNodeAtPath(node, path), target,
                this.GetDeserializationInfo(target.GetType()), forceNoOption, progressTracker);
        }

        /// <summary>
        /// Existing cache entries get the new deserializer only if they have none, so the first
        /// registered match keeps precedence, as in GetCustomDeserializer.
        /// </summary>
        public void RegisterCustomDeserializer(IObjectTextDeserializer d)
        {
            this._customDeserializers.Add(d);
            foreach(Type t in this._deserializationInfos.Keys)
            {
                DeserializationInfo di = this._deserializationInfos[t];
                if(di.CustomDeserializer == null && d.CanRead(t)) di.CustomDeserializer = d;
            }
        }

        /// <summary>
        /// Returns a layer holding only these deserializers over this instance, with no
        /// GenericSerializer. Unhandled types fall through to this instance. An empty array returns
        /// this.
        /// </summary>
        public ObjectTextSerializer GetSerializerWithCustomDeserializers(
            params IObjectTextDeserializer[] customDeserializers)
        {
            if(customDeserializers == null) throw new ArgumentNullException("customDeserializers");
            if(customDeserializers.Length == 0) return this;
            ObjectTextSerializer newSerializer = new ObjectTextSerializer(this, null);
            foreach(IObjectTextDeserializer customDeserializer in customDeserializers)
            {
                newSerializer.RegisterCustomDeserializer(customDeserializer);
            }
            return newSerializer;
        }

        /// <summary>
        /// The handlers go into a GenericSerializer made without defaults, and the layer uses only
        /// those before deferring to this instance.
        /// </summary>
        public ObjectTextSerializer GetSerializerWithCustomDeserializers(
            params IGenericDeserializer[] customDeserializers)
        {
            if(customDeserializers == null) throw new ArgumentNullException("customDeserializers");
            if(customDeserializers.Length == 0) return this;
            GenericSerializer genericSerializer = GenericSerializer.MakeWithoutDefaults();
            foreach(IGenericDeserializer customDeserializer in customDeserializers)
            {
                genericSerializer.RegisterCustomDeserializer(customDeserializer);
            }
            return new ObjectTextSerializer(this, genericSerializer);
        }

        /// <summary>
        /// Priority: layer custom deserializer, generic custom deserializer, polymorphic envelope,
        /// base layer, DeserializeAs type (read with DisablePolymorphism cleared so that type's own
        /// envelope applies), a public (ObjectTextSerializer, INode[, ProgressTracker])
        /// constructor, generic self-deserializer, reflective construction. The base-layer branch
        /// returns directly, so this layer neither stores nor sets a saver for it. Only the
        /// reflective route sets filled.
        /// </summary>
        private object Read(ObjectTextSerializer s, INode node, Type type, ReadFlags flags, ProgressTracker pt,
            float weight, string sliceName)
        {
            object obj;
            bool filled = false;
            try
            {
                pt?.PushSlice(weight, 1f, sliceName);
                DeserializationInfo di = this.GetDeserializationInfo(type);
                Reference r = node as Reference;
                // The target replaces the Reference, so the store lookup, the saver and every
                // strategy see the referenced node.
                if(r != null) node = r.FindFinalTarget();
                // Stored instances are used only on a plain read. Any of these four flags bypasses
                // both this lookup and the save after construction.
                if(di.Store && (flags &
                    (ReadFlags.SkipCustomDeserializer |
                    ReadFlags.SkipSelfDeserializer | ReadFlags.
                        ForceNoOption | ReadFlags.DisablePolymorphism)) == 0)
                {
                    object storedInstance;
                    if(StoredObject.TryGetStoredObject(type, node, this._storedObjects,
                           out storedInstance)) return storedInstance;
                }
                if((flags & ReadFlags.SkipCustomDeserializer) == 0 && di.CustomDeserializer != null)
                    obj = di.CustomDeserializer.Read(s, node, type, pt);
                else if((flags & ReadFlags.SkipCustomDeserializer) == 0 && this._genericSerializer != null &&
                    this._genericSerializer.HasCustomDeserializer(type))
                    obj = this._genericSerializer.UseCustomDeserializer(
                        new ObjectTextSerialReader(node.FileRoot, node.FullPath, s), type, pt);
                else if((flags & ReadFlags.DisablePolymorphism) == 0 && di.IsPolymorphicBaseType)
                {
                    // The type name is read as a string from TypeFieldName. If it equals
                    // NullTypeName, which is set only with AllowNull, the result is null and the
                    // value child is not read.
                    string derivedTypeName = this.Read<string>(node, di.TypeFieldName);
                    if(di.NullTypeName != null && derivedTypeName == di.NullTypeName) obj = null;
                    else
                    {
                        Type derivedType;
                        // Names come from SerialDerivedType or the simple class name, so type =
                        // Circle selects the loaded non-abstract subclass so named.
                        if(!di.PolymorphicDerivedTypes.TryGetValue(derivedTypeName, out derivedType))
                            throw new DeserializeException(
                                $"Type name \'{derivedTypeName}\' is not a deserializable subclass of \'{type}\'.");
                        // Disabling polymorphism stops the derived type's plan from expecting a
                        // second envelope. The saver is left to this outer call, which gives it
                        // the envelope node.
                        obj = this.Read(s, GetNodeAtPath(node, di.ValueFieldName), derivedType,
                            flags | ReadFlags.DisablePolymorphism | ReadFlags.DontSetObjectSaver, pt, 1f, null);
                    }
                }
                else if(this._baseSerializer != null)
                    return this._baseSerializer.Read(s, node, type, flags, pt, 1f, null);
                else if(di.DeserializeAsType != null)
                    obj = this.Read(s, node, di.DeserializeAsType, flags & ~ReadFlags.DisablePolymorphism, pt, 1f, null);
                else if(di.Constructor != null &&
                    (flags & ReadFlags.SkipSelfDeserializer) == 0)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    if(di.ConstructorParameterCount == 3)
                        obj = di.Constructor.Invoke(new object[]
                            {s, node, pt});
                    else obj = di.Constructor.Invoke(new object[]
                        {s, node});
                }
                else if((flags & ReadFlags.SkipSelfDeserializer) == 0 && this._genericSerializer != null &&
                    this._genericSerializer.HasSelfDeserializer(type))
                    obj = this._genericSerializer.UseSelfDeserializer(
                        new ObjectTextSerialReader(node.FileRoot, node.FullPath, s), type, pt);
                else if(di.CanReflectiveRead)
                {
                    // The public parameterless constructor is used when it exists and the
                    // attribute allows it. Otherwise the object is created without running any
                    // constructor, so its fields hold default values until filled.
                    if(di.ReflectiveDefaultConstructor != null) obj = di.ReflectiveDefaultConstructor.Invoke(new object[0]);
                    else obj = FormatterServices.GetSafeUninitializedObject(type);
                    filled = true;
                }
                else
                    throw new DeserializeException(
                        $"Deserialization of objects of type {type.FullName} from ObjectText nodes is not supported.");
                // Saved before the fill, so a read of the same node and type made while the
                // members are being read can already find this instance.
                if(di.Store && (flags &
                    (ReadFlags.SkipCustomDeserializer |
                    ReadFlags.SkipSelfDeserializer | ReadFlags.
                        ForceNoOption | ReadFlags.DisablePolymorphism)) == 0)
                    StoredObject.SaveStoredObject(obj, type, node, this._storedObjects);
                // AfterReflectiveDeserialize runs only on the reflective route, after every member
                // has been set.
                if(filled)
                {
                    obj = ReflectiveRead(s, node, obj, di,
                        (flags & ReadFlags.ForceNoOption) != 0, pt);
                    if(di.ImplementsAutoDeserializable)
                        ((IAfterReflectiveDeserialize)obj).AfterReflectiveDeserialize();
                }
                // Set object saver.
                if((flags & ReadFlags.DontSetObjectSaver) == 0 && di.ObjectSaverField != null)
                {
                    // For a polymorphic read, the saver on the derived object points at the
                    // envelope node, since the inner read carried DontSetObjectSaver.
                    ObjectTextObjectSaver saver = new ObjectTextObjectSaver(node, s);
                    di.ObjectSaverField.SetValue(obj, saver);
                }
            }
            catch(Exception e) when(!(e is ThreadAbortException || e is DeserializeException))
            {
                // DeserializeException passes through unwrapped, so only the innermost failing
                // level adds its path.
                throw new DeserializeException($"Deserialization from node at path \"{node.FullPath}\" failed.", e);
            }
            finally
            {
                pt?.PopSlice();
            }
            return obj;
        }

        /// <summary>
        /// Fills fields first, then properties, each from the child named by its alias. A present
        /// child is read with the member's weight and assigned. A missing child is skipped for an
        /// optional member, which takes DefaultValue if that is non-null. It is an error for a
        /// required member, or for any member when forceNoOption is set.
        /// </summary>
        private static object ReflectiveRead(ObjectTextSerializer s, INode node, object target,
            DeserializationInfo di, bool forceNoOption, ProgressTracker pt)
        {
            if(target == null) throw new ArgumentNullException("target", "Cannot fill null objects.");
            try
            {
                pt?.PushSlice(1f,
                    GetTotalWeights(di.ReflectiveSerialFields) +
                    GetTotalWeights(di.ReflectiveSerialProperties), null);
                foreach(FieldDeserializationInfo fdi in di.ReflectiveSerialFields)
                {
                    // ForceReflective fills the object already held in the field instead of
                    // creating one, so a constructor or initializer must have set it, and its
                    // child node must exist.
                    if(fdi.ForceReflective)
                    {
                        object fieldValue = fdi.Field.GetValue(target);
                        if(fieldValue == null)
                            throw new DeserializeException(
                                $"ForceReflective was set to true but the object\'s \'{fdi.Alias}\' field was null.");
                        s.ReflectiveRead(node, fdi.Alias, fieldValue, forceNoOption, pt);
                    }
                    else if(NodeExistsAtPath(node, fdi.Alias))
                        fdi.Field.SetValue(target, s.Read(s, GetNodeAtPath(node, fdi.Alias), fdi.Field.FieldType,
                            ReadFlags.None, pt, fdi.Weight, fdi.Alias));
                    else if(fdi.Optional && !forceNoOption)
                    {
                        // A null DefaultValue cannot be assigned this way. The field keeps what
                        // the constructor set, or its default value for an uninitialized object.
                        if(fdi.DefaultValue != null) fdi.Field.SetValue(target, fdi.DefaultValue);
                    }
                    else throw new DeserializeException(
                        $"Unable to find node for non-optional field \"{fdi.Alias}\" in node at path \"{node.FullPath}\".");
                }
                foreach(PropertyDeserializationInfo pdi in di.ReflectiveSerialProperties)
                {
                    // A ForceReflective property that cannot be read falls to the CanWrite branch
                    // and is read normally. Read-only properties without ForceReflective are
                    // ignored without error.
                    if(pdi.ForceReflective && pdi.Property.CanRead)
                    {
                        object propertyValue = pdi.Property.GetValue(target);
                        if(propertyValue == null)
                            throw new DeserializeException(
                                $"ForceReflective was set to true but the object\'s \'{pdi.Alias}\' property was null.");
                        s.ReflectiveRead(node, pdi.Alias, propertyValue, forceNoOption, pt);
                    }
                    else if(pdi.Property.CanWrite)
                    {
                        if(NodeExistsAtPath(node, pdi.Alias))
                            pdi.Property.SetValue(target,
                                s.Read(s, GetNodeAtPath(node, pdi.Alias), pdi.Property.PropertyType,
                                    ReadFlags.None,
                                    pt, pdi.Weight, pdi.Alias));
                        else if(pdi.Optional && !forceNoOption)
                        {
                            if(pdi.DefaultValue != null) pdi.Property.SetValue(target, pdi.DefaultValue);
                        }
                        else throw new DeserializeException(
                            $"Unable to find node for non-optional property \"{pdi.Alias}\" in node at path \"{node.FullPath}\".");
                    }
                }
            }
            catch(Exception e) when(!(e is ThreadAbortException || e is DeserializeException))
            {
                // Same wrapping rule as Read: errors already carrying a path pass through.
                throw new DeserializeException($"Filling from node at path \"{node.FullPath}\" failed.", e);
            }
            finally
            {
                pt?.PopSlice();
            }
            return target;
        }

        /// <summary>
        /// Synchronized locks on the instance, so concurrent first calls for one type cannot both
        /// add it to the dictionary. The plan is built once per type: strategy facts from
        /// attributes and interfaces, then the member list ReflectiveWrite uses. Later calls return
        /// the cached entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private SerializationInfo GetSerializationInfo(Type type)
        {
            // NOTE: Must be called asynchronously or synchronously -- synced to avoid overwriting of dictionaries.
            SerializationInfo si;
            if(this._serializationInfos.TryGetValue(type, out si)) return si;

            si = new SerializationInfo();
            // May still be null here and filled later by RegisterCustomSerializer.
            si.CustomSerializer = this.GetCustomSerializer(type);
            si.ImplementsIObjectTextSerializable = typeof(IObjectTextSerializable).IsAssignableFrom(type);
            if(Attribute.IsDefined(type, typeof(DeserializeAsAttribute)))
            {
                DeserializeAsAttribute attr =
                    (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute));
                si.DeserializeAsType = attr.Type;
            }
            else si.DeserializeAsType = null;
            if(Attribute.IsDefined(type, typeof(SerialBaseTypeAttribute)))
            {
                SerialBaseTypeAttribute a =
                    (SerialBaseTypeAttribute)Attribute.GetCustomAttribute(type, typeof(SerialBaseTypeAttribute));
                si.IsPolymorphicBaseType = true;
                si.TypeFieldName = a.TypeFieldName;
                si.ValueFieldName = a.ValueFieldName;
                si.NullTypeName = a.AllowNull ? a.NullTypeName : null;
                // The scan gives name to type for reading, and writing needs the reverse, so the
                // map is inverted. Only assemblies loaded now are scanned, and the result stays
                // cached for this type.
                Dictionary<string, Type> derivedTypes = GetAllPolymorphicSubclasses(type, a.Explicit);
                si.PolymorphicDerivedTypes = new Dictionary<Type, string>(derivedTypes.Count);
                foreach(KeyValuePair<string, Type> pair in derivedTypes) si.PolymorphicDerivedTypes.Add(pair.Value, pair.Key);
            }
            // The type, its base chain and all interfaces, so the declared members of each are
            // enumerated once.
            List<Type> allTypes = GetAllTypes(type);
            // First, determine reflective dump info.
            ReflectiveSerializableAttribute rsAttr =
                (ReflectiveSerializableAttribute)Attribute.GetCustomAttribute(type,
                    typeof(ReflectiveSerializableAttribute));
            // Member filter: an explicit ReflectiveObjectTextSerializable counts only
            // [ObjectTextSerial] members, and an explicit ReflectiveSerializable also counts
            // [Serial] members. Otherwise, or with no attribute, public fields and public
            // read-write properties are added too. ReflectiveObjectTextSerializable is used if
            // both attributes are present.
            ReflectiveObjectTextSerializableAttribute rotsAttr =
                (ReflectiveObjectTextSerializableAttribute)Attribute.GetCustomAttribute(type,
                    typeof(ReflectiveObjectTextSerializableAttribute));
            // The filter for non-serialized items.
            bool defaultIncludeAll, explicitOnly;
            if(rotsAttr != null)
            {
                defaultIncludeAll = rotsAttr.Explicit;
                explicitOnly = defaultIncludeAll;
            }
            else if(rsAttr != null)
            {
                defaultIncludeAll = rsAttr.Explicit;
                explicitOnly = false;
            }
            else
            {
                defaultIncludeAll = false;
                explicitOnly = false;
            }
            // Enumerate fields.
            List<FieldSerializationInfo> fields = new List<FieldSerializationInfo>();
            foreach(FieldInfo f in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
            {
                // ObjectTextSerial is checked first, so it overrides a Serial attribute on the
                // same member. Write = false drops the member even if it is public.
                if(Attribute.IsDefined(f, typeof(ObjectTextSerialAttribute)))
                {
                    ObjectTextSerialAttribute sa =
                        (ObjectTextSerialAttribute)Attribute.GetCustomAttribute(f, typeof(ObjectTextSerialAttribute));
                    if(!sa.Write) continue;
                    FieldSerializationInfo fsi = new FieldSerializationInfo
                    {
                        Field = f,
                        Weight = sa.ProgressWeight,
                        Alias = sa.Alias ?? f.Name,
                        ForceReflective = sa.ForceReflective
                    };
                    fields.Add(fsi);
                }
                else if(!explicitOnly && Attribute.IsDefined(f, typeof(SerialAttribute)))
                {
                    SerialAttribute sa = (SerialAttribute)Attribute.GetCustomAttribute(f, typeof(SerialAttribute));
                    if(!sa.Write) continue;
                    FieldSerializationInfo fsi = new FieldSerializationInfo
                    {
                        Field = f,
                        Weight = sa.ProgressWeight,
                        Alias = sa.Alias ?? f.Name,
                        ForceReflective = sa.ForceReflective
                    };
                    fields.Add(fsi);
                }
                else if(!defaultIncludeAll && f.IsPublic)
                {
                    FieldSerializationInfo fsi = new FieldSerializationInfo
                    {
                        Field = f,
                        Weight = 1f,
                        Alias = f.Name,
                        ForceReflective = false
                    };
                    fields.Add(fsi);
                }
            }
            si.ReflectiveSerialFields = fields.ToArray();
            // Enumerate properties.
            List<PropertySerializationInfo> properties = new List<PropertySerializationInfo>();
            foreach(PropertyInfo p in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
            {
                // Indexers are skipped since they need index arguments to read.
                if(p.GetIndexParameters().Length != 0) continue;
                if(Attribute.IsDefined(p, typeof(ObjectTextSerialAttribute)))
                {
                    ObjectTextSerialAttribute sa =
                        (ObjectTextSerialAttribute)Attribute.GetCustomAttribute(p, typeof(ObjectTextSerialAttribute));
                    if(!sa.Write) continue;
                    PropertySerializationInfo psi = new PropertySerializationInfo
                    {
                        Property = p,
                        Weight = sa.ProgressWeight,
                        Alias = sa.Alias ?? p.Name,
                        ForceReflective = sa.ForceReflective
                    };
                    properties.Add(psi);
                }
                else if(!explicitOnly && Attribute.IsDefined(p, typeof(SerialAttribute)))
                {
                    SerialAttribute sa = (SerialAttribute)Attribute.GetCustomAttribute(p, typeof(SerialAttribute));
                    if(!sa.Write) continue;
                    PropertySerializationInfo psi = new PropertySerializationInfo
                    {
                        Property = p,
                        Weight = sa.ProgressWeight,
                        Alias = sa.Alias ?? p.Name,
                        ForceReflective = sa.ForceReflective
                    };
                    properties.Add(psi);
                }
                else if(!defaultIncludeAll && p.CanRead && p.CanWrite &&
                    p.GetMethod.IsPublic && p.SetMethod.IsPublic)
                {
                    PropertySerializationInfo psi = new PropertySerializationInfo
                    {
                        Property = p,
                        Weight = 1f,
                        Alias = p.Name,
                        ForceReflective = false
                    };
                    properties.Add(psi);
                }
            }
            si.ReflectiveSerialProperties = properties.ToArray();
            // ReSharper disable once PossibleNullReferenceException
            si.CanReflectiveWrite = rsAttr != null || rotsAttr != null || si.ReflectiveSerialFields.Length != 0 ||
                si.ReflectiveSerialProperties.Length != 0;
            si.ObjectSaverField = ObjectSaverAttribute.GetObjectSaverField(type);
            this._serializationInfos.Add(type, si);
            return si;
        }

        /// <summary>
        /// Same locking and caching as GetSerializationInfo. The read plan also records
        /// constructors, optional flags, default values, the after-fill hook and the store flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private DeserializationInfo GetDeserializationInfo(Type type)
        {
            // NOTE: Must be called asynchronously or synchronously -- synced to avoid overwriting of dictionaries.
            DeserializationInfo di;
            if(this._deserializationInfos.TryGetValue(type, out di)) return di;

            di = new DeserializationInfo();
            di.CustomDeserializer = this.GetCustomDeserializer(type);
            // The three-parameter constructor is preferred over the two-parameter one, and both
            // must be public. ConstructorParameterCount is 3, 2, or -1 when neither exists; Read
            // picks the argument array by it.
            di.Constructor = type.GetConstructor(new[] {typeof(ObjectTextSerializer), typeof(INode), typeof(ProgressTracker)});
            if(di.Constructor == null)
                di.Constructor =
                    type.GetConstructor(new[] {typeof(ObjectTextSerializer), typeof(INode)});
            di.ConstructorParameterCount = di.Constructor?.GetParameters().Length ?? -1;
            if(Attribute.IsDefined(type, typeof(DeserializeAsAttribute)))
            {
                DeserializeAsAttribute attr =
                    (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute));
                di.DeserializeAsType = attr.Type;
            }
            else di.DeserializeAsType = null;
            if(Attribute.IsDefined(type, typeof(SerialBaseTypeAttribute)))
            {
                SerialBaseTypeAttribute a =
                    (SerialBaseTypeAttribute)Attribute.GetCustomAttribute(type, typeof(SerialBaseTypeAttribute));
                di.IsPolymorphicBaseType = true;
                di.TypeFieldName = a.TypeFieldName;
                di.ValueFieldName = a.ValueFieldName;
                di.NullTypeName = a.AllowNull ? a.NullTypeName : null;
                // Kept as name to type, the direction Read looks up.
                di.PolymorphicDerivedTypes = GetAllPolymorphicSubclasses(type, a.Explicit);
            }
            List<Type> allTypes = GetAllTypes(type);
            bool defaultIncludeAll, explicitOnly, defaultConstructor;
            ReflectiveSerializableAttribute rsAttr =
                (ReflectiveSerializableAttribute)Attribute.GetCustomAttribute(type,
                    typeof(ReflectiveSerializableAttribute));
            ReflectiveObjectTextSerializableAttribute rotsAttr =
                (ReflectiveObjectTextSerializableAttribute)Attribute.GetCustomAttribute(type,
                    typeof(ReflectiveObjectTextSerializableAttribute));
            // Same member filter as for writing, plus whether to run the parameterless
            // constructor: true with no attribute, taken from the attribute otherwise.
            if(rotsAttr != null)
            {
                defaultIncludeAll = rotsAttr.Explicit;
                explicitOnly = defaultIncludeAll;
                defaultConstructor = rotsAttr.InvokeDefaultConstructor;
            }
            else if(rsAttr != null)
            {
                defaultIncludeAll = rsAttr.Explicit;
                explicitOnly = false;
                defaultConstructor = rsAttr.InvokeDefaultConstructor;
            }
            else
            {
                defaultIncludeAll = false;
                explicitOnly = false;
                defaultConstructor = true;
            }
            // Enumerate fields.
            List<FieldDeserializationInfo> fields = new List<FieldDeserializationInfo>();
            foreach(FieldInfo f in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
            {
                if(Attribute.IsDefined(f, typeof(ObjectTextSerialAttribute)))
                {
                    ObjectTextSerialAttribute sa =
                        (ObjectTextSerialAttribute)Attribute.GetCustomAttribute(f, typeof(ObjectTextSerialAttribute));
                    if(!sa.Read) continue;
                    FieldDeserializationInfo fdi = new FieldDeserializationInfo
                    {
                        Field = f,
                        Weight = sa.ProgressWeight,
                        Alias = sa.Alias ?? f.Name,
                        Optional = sa.Optional,
                        ForceReflective = sa.ForceReflective,
                        DefaultValue = sa.DefaultValue
                    };
                    fields.Add(fdi);
                }
                else if(!explicitOnly && Attribute.IsDefined(f, typeof(SerialAttribute)))
                {
                    SerialAttribute sa = (SerialAttribute)Attribute.GetCustomAttribute(f, typeof(SerialAttribute));
                    if(!sa.Read) continue;
                    FieldDeserializationInfo fdi = new FieldDeserializationInfo
                    {
                        Field = f,
                        Weight = sa.ProgressWeight,
                        Alias = sa.Alias ?? f.Name,
                        Optional = sa.Optional,
                        ForceReflective = sa.ForceReflective,
                        DefaultValue = sa.DefaultValue
                    };
                    fields.Add(fdi);
                }
                else if(!defaultIncludeAll && f.IsPublic)
                {
                    // Unattributed public fields are optional with no default, so a missing child
                    // leaves them untouched.
                    FieldDeserializationInfo fdi = new FieldDeserializationInfo
                    {
                        Field = f,
                        Weight = 1f,
                        Alias = f.Name,
                        Optional = true,
                        ForceReflective = false,
                        DefaultValue = null
                    };
                    fields.Add(fdi);
                }
            }
            di.ReflectiveSerialFields = fields.ToArray();
            List<PropertyDeserializationInfo> properties = new List<PropertyDeserializationInfo>();
            foreach(PropertyInfo p in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
            {
                if(p.GetIndexParameters().Length != 0) continue;
                if(Attribute.IsDefined(p, typeof(ObjectTextSerialAttribute)))
                {
                    ObjectTextSerialAttribute sa =
                        (ObjectTextSerialAttribute)Attribute.GetCustomAttribute(p, typeof(ObjectTextSerialAttribute));
                    if(!sa.Read) continue;
                    PropertyDeserializationInfo pdi = new PropertyDeserializationInfo
                    {
                        Property = p,
                        Weight = sa.ProgressWeight,
                        Alias = sa.Alias ?? p.Name,
                        Optional = sa.Optional,
                        ForceReflective = sa.ForceReflective,
                        DefaultValue = sa.DefaultValue
                    };
                    properties.Add(pdi);
                }
                else if(!explicitOnly && Attribute.IsDefined(p, typeof(SerialAttribute)))
                {
                    SerialAttribute sa = (SerialAttribute)Attribute.GetCustomAttribute(p, typeof(SerialAttribute));
                    if(!sa.Read) continue;
                    PropertyDeserializationInfo pdi = new PropertyDeserializationInfo
                    {
                        Property = p,
                        Weight = sa.ProgressWeight,
                        Alias = sa.Alias ?? p.Name,
                        Optional = sa.Optional,
                        ForceReflective = sa.ForceReflective,
                        DefaultValue = sa.DefaultValue
                    };
                    properties.Add(pdi);
                }
                else if(!defaultIncludeAll && p.CanRead && p.CanWrite &&
                    p.GetMethod.IsPublic && p.SetMethod.IsPublic)
                {
                    // Unattributed public properties are likewise optional with no default value.
                    PropertyDeserializationInfo pdi = new PropertyDeserializationInfo
                    {
                        Property = p,
                        Weight = 1f,
                        Alias = p.Name,
                        Optional = true,
                        ForceReflective = false,
                        DefaultValue = null
                    };
                    properties.Add(pdi);
                }
            }
            di.ReflectiveSerialProperties = properties.ToArray();
            // ReSharper disable once PossibleNullReferenceException
            di.CanReflectiveRead = rsAttr != null || rotsAttr != null ||
                di.ReflectiveSerialFields.Length != 0 || di.ReflectiveSerialProperties.Length != 0;
            // Stays null when it is not wanted or no public parameterless constructor exists; Read
            // then creates the object uninitialized.
            if(defaultConstructor) di.ReflectiveDefaultConstructor = type.GetConstructor(new Type[0]);
            di.ImplementsAutoDeserializable = typeof(IAfterReflectiveDeserialize).IsAssignableFrom(type);
            // Enables the stored-instance lookup and save in Read for this type.
            di.Store = Attribute.IsDefined(type, typeof(DeserializeOnceAndSaveAttribute));
            di.ObjectSaverField = ObjectSaverAttribute.GetObjectSaverField(type);
            this._deserializationInfos.Add(type, di);
            return di;
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// First serializer in registration order that can write the type, or null.
        /// </summary>
        private IObjectTextSerializer GetCustomSerializer(Type type)
        {
            return this._customSerializers.FirstOrDefault(s => s.CanWrite(type));
        }
        /// <summary>
        /// First deserializer in registration order that can read the type, or null.
        /// </summary>
        private IObjectTextDeserializer GetCustomDeserializer(Type type)
        {
            return this._customDeserializers.FirstOrDefault(d => d.CanRead(type));
        }

        /// <summary>
        /// The weight sums set the total of a reflective slice; a plan with no members sums to 0.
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
        /// A missing path is a DeserializeException, which Read and ReflectiveRead pass on without
        /// wrapping it again.
        /// </summary>
        private static INode GetNodeAtPath(INode node, string path)
        {
            INode result;
            if(node.TryFindAtPath(path, out result)) return result;
            throw new DeserializeException($"Unable to find node at path \"{path}\".");
        }

        /// <summary>
        /// Wraps creation failures with the path and the parent's path; SerializeException and
        /// ThreadAbortException pass unchanged.
        /// </summary>
        private static INode MakeNodeAtPath(INode node, string path)
        {
            try
            {
                return node.MakeAtPath(path);
            }
            catch(ThreadAbortException)
            {
                throw;
            }
            catch(SerializeException)
            {
                throw;
            }
            catch(Exception e)
            {
                throw new SerializeException(
                    $"Serialization to path \"{path}\" relative to node at path \"{node.FullPath}\" failed.", e);
            }
        }

        private static bool NodeExistsAtPath(INode node, string path)
        {
            return node.ExistsAtPath(path);
        }

        private static List<Type> GetAllTypes(Type type)
        {
            List<Type> allTypes = new List<Type>();
            FindAllTypes(type, allTypes);
            return allTypes;
        }

        /// <summary>
        /// Depth-first: the type, then its whole base chain with their interfaces, then its own
        /// interfaces. The Contains check stops an interface reached by several routes, such as one
        /// implemented by both a class and its base, from being listed twice.
        /// </summary>
        private static void FindAllTypes(Type type, List<Type> allTypes)
        {
            if(allTypes.Contains(type)) return;
            allTypes.Add(type);
            if(type.BaseType != null)
                FindAllTypes(type.BaseType, allTypes);
            foreach(Type i in type.GetInterfaces())
                FindAllTypes(i, allTypes);
        }

        /// <summary>
        /// Scans every type of every assembly loaded in the current AppDomain. A type qualifies if
        /// it is non-abstract and assignable to baseType, baseType itself included; with
        /// explicitOnly it also needs SerialDerivedType. Two qualifying classes named Circle in
        /// different namespaces, neither with a TypeName, throw InvalidOperationException.
        /// </summary>
        private static Dictionary<string, Type> GetAllPolymorphicSubclasses(Type baseType, bool explicitOnly)
        {
            Dictionary<string, Type> derivedTypes = new Dictionary<string, Type>();
            foreach(Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach(Type type in asm.GetTypes())
                    if(!type.IsAbstract && baseType.IsAssignableFrom(type) &&
                        (!explicitOnly || Attribute.IsDefined(type, typeof(SerialDerivedTypeAttribute))))
                    {
                        SerialDerivedTypeAttribute sdta =
                            (SerialDerivedTypeAttribute)
                            Attribute.GetCustomAttribute(type, typeof(SerialDerivedTypeAttribute));
                        string typeName = sdta?.TypeName ?? type.Name;
                        if(!derivedTypes.ContainsKey(typeName))
                            derivedTypes.Add(typeName, type);
                        else
                            throw new InvalidOperationException(
                                $"There are multiple sub-types of \'{baseType}\' that map to type name \'{typeName}\'.");
                    }
            return derivedTypes;
        }

        /// <summary>
        /// Per-type write plan kept in _serializationInfos. Only CustomSerializer is changed after
        /// GetSerializationInfo builds it.
        /// </summary>
        private class SerializationInfo
        {
            // Custom serialization support.
            public IObjectTextSerializer CustomSerializer;

            // Self-serializer support.
            public bool ImplementsIObjectTextSerializable;

            // DeserializeAs support.
            public Type DeserializeAsType;

            // Polymorphism support.
            public bool IsPolymorphicBaseType;
            /// <summary>
            /// Runtime type to the name written under TypeFieldName.
            /// </summary>
            public Dictionary<Type, string> PolymorphicDerivedTypes;

            /// <summary>
            /// TypeFieldName and ValueFieldName name the envelope's children; a null NullTypeName
            /// means null values are rejected.
            /// </summary>
            public string TypeFieldName;
            public string ValueFieldName;
            public string NullTypeName;

            // Reflective dumping support.
            public bool CanReflectiveWrite;
            /// <summary>
            /// In GetAllTypes order, which is the order members are written.
            /// </summary>
            public FieldSerializationInfo[] ReflectiveSerialFields;
            public PropertySerializationInfo[] ReflectiveSerialProperties;

            // ObjectSaver support.
            public FieldInfo ObjectSaverField;
        }
        /// <summary>
        /// Alias names the child node; Weight is this member's share of the reflective progress
        /// slice.
        /// </summary>
        private class FieldSerializationInfo
        {
            public FieldInfo Field;
            public string Alias;
            public bool ForceReflective;
            public float Weight;
        }
        private class PropertySerializationInfo
        {
            public PropertyInfo Property;
            public string Alias;
            public bool ForceReflective;
            public float Weight;
        }

        /// <summary>
        /// Per-type read plan kept in _deserializationInfos. Only CustomDeserializer is changed
        /// after GetDeserializationInfo builds it.
        /// </summary>
        private class DeserializationInfo
        {
            // Custom deserialization support.
            public IObjectTextDeserializer CustomDeserializer;

            // Constructor support.
            public ConstructorInfo Constructor;
            /// <summary>
            /// 3, 2, or -1 when no matching constructor was found.
            /// </summary>
            public int ConstructorParameterCount;

            // DeserializeAs support.
            public Type DeserializeAsType;

            // Polymorphism support.
            public bool IsPolymorphicBaseType;
            /// <summary>
            /// Type name read from the node to the concrete type to construct.
            /// </summary>
            public Dictionary<string, Type> PolymorphicDerivedTypes;

            public string TypeFieldName;
            public string ValueFieldName;
            public string NullTypeName;

            // Reflective filling support.
            public bool CanReflectiveRead;
            public FieldDeserializationInfo[] ReflectiveSerialFields;
            public PropertyDeserializationInfo[] ReflectiveSerialProperties;
            /// <summary>
            /// Null means the object is created without running a constructor.
            /// </summary>
            public ConstructorInfo ReflectiveDefaultConstructor;

            // AutoDeserializable support.
            public bool ImplementsAutoDeserializable;

            // Store support.
            public bool Store;

            // ObjectSaver support.
            public FieldInfo ObjectSaverField;
        }
        /// <summary>
        /// An optional member with a null DefaultValue keeps its constructed value when its child
        /// node is missing.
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
        private class PropertyDeserializationInfo
        {
            public PropertyInfo Property;
            public string Alias;
            public bool Optional;
            public bool ForceReflective;
            public object DefaultValue;
            public float Weight;
        }

        #endregion
    }
}
