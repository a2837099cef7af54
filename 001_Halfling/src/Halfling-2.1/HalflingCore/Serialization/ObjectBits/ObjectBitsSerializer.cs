using Halfling.ObjectBits;
using Halfling.Serialization.Generic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;

namespace Halfling.Serialization.ObjectBits
{
    /// <summary>
    /// Object that's capable of serializing and deserializing (saving and loading) 
    /// other objects to and from OBNodes.
    /// 
    /// This class is thread-safe (although changes to its set of custom serializers & deserializers are not).
    /// </summary>
    public partial class ObjectBitsSerializer
    {
        /// <summary>
        /// DeclaredOnly makes each type report only the members it declares itself. Combined with
        /// GetAllTypes walking the whole hierarchy, this picks up private fields of base classes
        /// too, and lists each member once under its declaring type.
        /// </summary>
        private const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Serializer this one delegates to when none of its own custom handlers, generic custom
        /// handlers or polymorphic handling apply. Only the two-argument public constructor sets
        /// it, so a root serializer runs the self, reflective and substitute-type fallbacks itself.
        /// </summary>
        private readonly ObjectBitsSerializer _baseSerializer;
        /// <summary>
        /// May be null, as in serializers made by the GetSerializerWithCustom... overloads taking
        /// IObjectBits handlers. Every use checks for null first, so those serializers skip all
        /// generic branches.
        /// </summary>
        private readonly GenericSerializer _genericSerializer;

        /// <summary>
        /// Both lists are kept sorted by binary-search insertion in the Register methods, so
        /// GetCustomSerializer/GetCustomDeserializer can take the first matching entry as the
        /// highest-priority one.
        /// </summary>
        private List<Ordered<IObjectBitsSerializer, int>> _customSerializers = new List<Ordered<IObjectBitsSerializer, int>>();
        private List<Ordered<IObjectBitsDeserializer, int>> _customDeserializers = new List<Ordered<IObjectBitsDeserializer, int>>();
        /// <summary>
        /// Per-type caches filled lazily under the instance lock and emptied on each registration,
        /// because each entry stores which custom handler matched when the entry was built.
        /// </summary>
        private Dictionary<Type, SerializationInfo> _serializationInfos = new Dictionary<Type, SerializationInfo>();
        private Dictionary<Type, DeserializationInfo> _deserializationInfos = new Dictionary<Type, DeserializationInfo>();

        /// <summary>
        /// Construct a serializer.
        /// </summary>
        public ObjectBitsSerializer() : this(new GenericSerializer())
        {
        }

        /// <summary>
        /// Construct a serializer.
        /// </summary>
        /// <param name="genericSerializer">Generic serializer to use for primitive types.</param>
        public ObjectBitsSerializer(GenericSerializer genericSerializer) : this(true, genericSerializer)
        {
        }

        /// <summary>
        /// Construct a serializer.
        /// </summary>
        /// <param name="baseSerializer">Base serializer to use for objects.</param>
        /// <param name="genericSerializer">Generic serializer to use for primitive types.</param>
        public ObjectBitsSerializer(ObjectBitsSerializer baseSerializer, GenericSerializer genericSerializer)
        {
            // Registers no default serializers, so the new instance starts with empty custom lists
            // and relies on baseSerializer for everything those lists do not cover.
            _baseSerializer = baseSerializer;
            _genericSerializer = genericSerializer;
        }

        /// <summary>
        /// Constructs a serializer without any default serializers or deserializers registered.
        /// </summary>
        /// <param name="genericSerializer">Generic serializer to use for primitive types.</param>
        public static ObjectBitsSerializer MakeWithoutDefaults(GenericSerializer genericSerializer)
        {
            // Uses the protected constructor with registerDefaults false. The result is a root
            // serializer with no base and empty custom lists, so only the generic serializer and
            // the built-in fallbacks apply.
            return new ObjectBitsSerializer(false, genericSerializer);
        }

        protected ObjectBitsSerializer(bool registerDefaults, GenericSerializer genericSerializer)
        {
            _genericSerializer = genericSerializer;

            if (registerDefaults)
            {
                // Each pair from the attribute lookup is registered with its key as the order and
                // its value as the handler. Defaults therefore sit in the same priority list as
                // later user registrations.
                foreach (var kv in DefaultSerializerAttribute.GetDefaultSerializers<IObjectBitsSerializer>())
                    RegisterCustomSerializer(kv.Value, kv.Key);

                foreach (var kv in DefaultSerializerAttribute.GetDefaultSerializers<IObjectBitsDeserializer>())
                    RegisterCustomDeserializer(kv.Value, kv.Key);
            }
        }

        #region Write

        /// <summary>
        /// Write an object to an OBNode.
        /// </summary>
        /// <param name="node">The target OBNode.</param>
        /// <param name="obj">The object to write.</param>
        /// <param name="flags">Flags to control write behavior.</param>
        /// <param name="progressTracker">Object to track progress of operation (optional).</param>
        public void Write(OBNode node, object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (obj == null)
                throw new ArgumentNullException("obj");

            // The runtime type of obj picks the strategy, so a value is written as its own
            // concrete type. Weight 1 and a null slice name make this a single full-size progress
            // sub-operation.
            Write(this, node, obj, obj.GetType(), flags, progressTracker, 1, null);
        }

        /// <summary>
        /// Write an object to an OBNode.
        /// </summary>
        /// <param name="node">The target OBNode.</param>
        /// <param name="obj">The object to write (may be null).</param>
        /// <param name="type">The type as which to save the object.</param>
        /// <param name="flags">Flags to control write behavior.</param>
        /// <param name="progressTracker">Object to track progress of operation (optional).</param>
        public void Write(OBNode node, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (type == null)
                throw new ArgumentNullException("type");

            // Unlike the overload above, obj may be null here because the declared type still
            // decides which info is used. A null obj turns the node into a Null node.
            Write(this, node, obj, type, flags, progressTracker, 1, null);
        }

        /// <summary>
        /// Writes an object reflectively into an OBNode.
        /// 
        /// Must only be used for a single complex object. 
        /// The target node must not already contain details about a serialized value.
        /// References to other complex objects cannot be preserved. 
        /// </summary>
        public void ReflectiveWrite(OBNode node, object obj, ProgressTracker progressTracker = null)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Writes member by member using the runtime type's info. This bypasses custom
            // serializers, polymorphism and reference tracking at the top level, so the node
            // receives only the children for the reflective fields and properties.
            ReflectiveWrite(this, node, obj, GetSerializationInfo(obj.GetType()), progressTracker);
        }

        /// <summary>
        /// s is the serializer at the top of the chain and is handed to every handler and nested
        /// member write. When a derived serializer falls back to this one, member writes therefore
        /// still start at the derived serializer and see its registrations.
        /// </summary>
        private void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, WriteFlags flags, 
            ProgressTracker pt, float weight, string sliceName)
        {
            // Fetched before the try block, so errors while building the info are not wrapped and
            // no progress sub-operation has been opened. One example is the
            // InvalidOperationException for duplicate polymorphic names.
            var si = GetSerializationInfo(type);

            try
            {
                // Opens a sub-operation of size 1 that counts as weight in the parent. The finally
                // block closes it on every path, including the early returns for null and for
                // already written objects.
                pt?.BeginSubOperation(1.0f, sliceName, weight);

                // The finally block calls EndOperation on every exit, so each BeginOperation stays
                // paired. The returned state holds the reference-tracking table consulted below.
                var ss = SerialState.BeginOperation();
                
                // A null obj needs no strategy and is not tracked; the node becomes a Null node,
                // which Read maps back to null.
                if (obj == null)
                {
                    node.ChangeToNull();
                    return;
                }

                // The node is recorded for obj before any strategy writes members. A lookup of obj
                // made later through this state, including one made while obj's own members are
                // written, finds this node.
                if (si.TrackMultipleReferences && (flags & WriteFlags.DontTrackMultipleReferences) == 0)
                {
                    object otherObj;
                    if (ss.TryGetTrackedSource(obj, out otherObj))
                    {
                        // The stored value is the node that first received obj. Making this node a
                        // link to it keeps a single copy of the data, which Read resolves through
                        // FinalLinkTarget.
                        var oNode = (OBNode)otherObj;
                        node.LinkTarget = oNode;
                        return;
                    }

                    ss.TrackSource(obj, node);
                }

                // Custom serializers
                if ((flags & WriteFlags.SkipCustomSerializer) == 0 && si.CustomSerializer != null)
                {
                    si.CustomSerializer.Write(s, node, obj, type, pt);
                }
                else if ((flags & WriteFlags.SkipCustomSerializer) == 0 && _genericSerializer != null && _genericSerializer.HasCustomSerializer(type))
                {
                    // The generic serializer sees the node through an ObjectBitsSerialWriter
                    // adapter bound to the top-level serializer s.
                    _genericSerializer.UseCustomSerializer(new ObjectBitsSerialWriter(node, s), obj, type, pt);
                }

                // Polymorphism
                else if ((flags & WriteFlags.DisablePolymorphism) == 0 && si.IsPolymorphicBaseType)
                {
                    string typeName;
                    // Looked up by exact runtime type, so obj must be a non-abstract type that
                    // GetAllPolymorphicSubclasses found when the info was built. For example, with
                    // Explicit set, a subclass lacking SerialDerivedTypeAttribute ends in this
                    // exception.
                    if (!si.PolymorphicDerivedTypes.TryGetValue(obj.GetType(), out typeName))
                        throw new SerializeException(string.Format("Type of type '{0}' is not a serializable subclass of '{1}'.", obj.GetType(), type));
                    var typeNode = new ObjectBitsSerialWriter(node, s);
                    typeNode.Write(si.TypeFieldName, typeName);
                    // The added flags stop the value child from dispatching polymorphically again
                    // and from being tracked a second time; the parent node was already recorded
                    // for obj above.
                    typeNode.Write(si.ValueFieldName, obj, flags | WriteFlags.DisablePolymorphism | WriteFlags.DontSetObjectSaver | WriteFlags.DontTrackMultipleReferences, pt);
                }

                // Fallback to base serializer
                else if (_baseSerializer != null)
                {
                    // DontTrackMultipleReferences is added because this level has already recorded
                    // obj. Weight 1 makes the base's sub-operation fill this one entirely.
                    _baseSerializer.Write(s, node, obj, type, flags | WriteFlags.DontSetObjectSaver | WriteFlags.DontTrackMultipleReferences, pt, 1.0f, null);
                }

                // Self serializers
                else if ((flags & WriteFlags.SkipSelfSerializer) == 0 && si.ImplementsIObjectBitsSerializable)
                {
                    ((IObjectBitsSerializable)obj).WriteTo(s, node, pt);
                }
                else if ((flags & WriteFlags.SkipSelfSerializer) == 0 && _genericSerializer != null && _genericSerializer.HasSelfSerializer(type))
                {
                    _genericSerializer.UseSelfSerializer(new ObjectBitsSerialWriter(node, s), obj, pt);
                }

                // Reflective serializer
                else if (si.CanReflectiveWrite)
                {
                    // Any type with a reflective attribute or at least one collected field or
                    // property qualifies. That includes every type with a public field or a
                    // property whose getter and setter are both public.
                    ReflectiveWrite(s, node, obj, si, pt);
                }

                // Object is explicitly serialized as a different type
                else if (si.DeserializeAsType != null && si.DeserializeAsType.IsInstanceOfType(obj))
                {
                    // Retries with the substitute type's info and the same flags. This applies
                    // only when obj is an instance of that type; otherwise the chain ends in the
                    // exception below.
                    Write(s, node, obj, si.DeserializeAsType, flags, pt, 1.0f, null);
                }

                // Cannot serialize, sorry, man.
                else
                {
                    throw new SerializeException(string.Format("Serialization of objects of type {0} to ObjectText nodes is not supported.", type.Name));
                }
            }
            catch(Exception e) when (!(e is ThreadAbortException) && !(e is SerializeException))
            {
                throw new SerializeException("Serialization to ObjectBits failed.", e);
            }
            finally
            {
                SerialState.EndOperation();
                pt?.EndSubOperation();
            }
        }

        /// <summary>
        /// Each selected field and property is written to a child at its alias through s's
        /// recursive Write, using the member's declared type. Members therefore get the full
        /// strategy chain, including reference tracking.
        /// </summary>
        private static void ReflectiveWrite(ObjectBitsSerializer s, OBNode node, object obj, SerializationInfo si, ProgressTracker pt)
        {
            if (obj == null)
                throw new ArgumentNullException("obj", "Cannot dump null objects.");

            try
            {
                // The sub-operation's total is the sum of member weights, and each member's Write
                // reports its own weight. For example, fields weighing 1 and 2 plus one property
                // of 1 give a total of 4, of which the second field covers half.
                pt?.BeginSubOperation(GetTotalWeights(si.ReflectiveSerialFields) + GetTotalWeights(si.ReflectiveSerialProperties), null, 1.0f);

                foreach (var fsi in si.ReflectiveSerialFields)
                {
                    var value = fsi.Field.GetValue(obj);

                    // A ForceReflective member is written member by member into its child through
                    // the public ReflectiveWrite, with no type dispatch for the member. That
                    // requires an actual instance, hence the null check.
                    if (fsi.ForceReflective)
                    {
                        if (value == null)
                            throw new SerializeException(string.Format("ForceReflective was set to true but the object's '{0}' field was null.", fsi.Alias));

                        s.ReflectiveWrite(node.MakeAtPath(fsi.Alias), value, pt);
                    }
                    else
                    {
                        // The declared field type, not the value's runtime type, selects the info.
                        // This is how a field typed as a polymorphic base writes its type-name
                        // wrapper. Flags reset to None for each member.
                        s.Write(s, node.MakeAtPath(fsi.Alias), value, fsi.Field.FieldType, WriteFlags.None, pt, fsi.Weight, fsi.Alias);
                    }
                }

                foreach (var psi in si.ReflectiveSerialProperties)
                {
                    // Properties without a getter are skipped silently, even though an attribute
                    // may have selected them.
                    if (psi.Property.CanRead)
                    {
                        var value = psi.Property.GetValue(obj);

                        if (psi.ForceReflective)
                        {
                            if (value == null)
                                throw new SerializeException(string.Format("ForceReflective was set to true but the object's '{0}' property was null.", psi.Alias));

                            s.ReflectiveWrite(node.MakeAtPath(psi.Alias), value, pt);
                        }
                        else
                        {
                            s.Write(s, node.MakeAtPath(psi.Alias), value, psi.Property.PropertyType, WriteFlags.None, pt, psi.Weight, psi.Alias);
                        }
                    }
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException) && !(e is SerializeException))
            {
                throw new SerializeException("Dumping to ObjectBits failed.", e);
            }
            finally
            {
                pt?.EndSubOperation();
            }
        }
        #endregion

        #region Read

        /// <summary>
        /// Read an object from an OBNode.
        /// </summary>
        /// <param name="node">The OBNode from which to read.</param>
        /// <param name="type">The runtime type of the target object.</param>
        /// <param name="flags">Flags to control read behavior.</param>
        /// <param name="progressTracker">Object to track progress of operation (optional).</param>
        public object Read(OBNode node, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (type == null)
                throw new ArgumentNullException("type");

            // Flags apply only to this top-level value; nested member reads start again from
            // ReadFlags.None.
            return Read(this, node, type, flags, progressTracker, 1.0f, null);
        }

        /// <summary>
        /// Read an object from an OBNode.
        /// </summary>
        /// <typeparam name="T">The type of the target object.</typeparam>
        /// <param name="node">The OBNode from which to read.</param>
        /// <param name="flags">Flags to control read behavior.</param>
        /// <param name="progressTracker">Object to track progress of operation (optional).</param>
        public T Read<T>(OBNode node, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
        {
            // Casts the boxed result; validation and Null-node handling are those of the
            // non-generic overload.
            return (T)Read(node, typeof(T), flags, progressTracker);
        }

        /// <summary>
        /// Fills an object from an OBNode. This may only be used when the object
        /// is immutable and its constructor parameters are also serialized, or when
        /// all required properties and fields are mutable or accessible via non-public properties or fields.
        /// 
        /// Complex objects referenced cannot be preserved.
        /// </summary>
        /// <param name="target">The target complex object to fill.</param>
        /// <param name="forceNoOption">If true, options specified as part of the serialization attribute will be ignored.</param>
        /// <param name="progressTracker">Object to track progress of operation.</param>
        public T ReflectiveRead<T>(OBNode node, T target, bool forceNoOption = false, ProgressTracker progressTracker = null)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (node == null)
                throw new ArgumentNullException("node");

            // Uses the target's runtime type for the member lists and ignores custom
            // deserializers, constructors and tracking. The same instance is filled in place and
            // returned.
            return (T)ReflectiveRead(this, node, target, GetDeserializationInfo(target.GetType()), forceNoOption, progressTracker);
        }

        /// <summary>
        /// Mirrors the private Write: s is the top-level serializer handed to every handler.
        /// needsToFill marks the reflective path, where the instance is created and registered for
        /// tracking first, and its members are filled afterwards.
        /// </summary>
        private object Read(ObjectBitsSerializer s, OBNode node, Type type, ReadFlags flags, 
            ProgressTracker pt, float weight, string sliceName)
        {
            bool needsToFill = false;

            try
            {
                pt?.BeginSubOperation(1.0f, sliceName, weight);

                var ss = SerialState.BeginOperation();

                // Null value?
                if (node.NodeType == OBNodeType.Null)
                {
                    // Reference types and Nullable<T> accept a Null node and yield null. A plain
                    // value type such as int throws here, because null cannot become such a value.
                    if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                        throw new DeserializeException(string.Format("Deserializing from Null OBNode but the requested type '{0}' isn't nullable.", type));
                    return null;
                }

                // Non-null reference
                var di = GetDeserializationInfo(type);

                // Follows the links written for repeated references to the node that holds the
                // data. Tracking and every strategy below therefore work on one node for all
                // occurrences.
                node = node.FinalLinkTarget;
                if (node == null)
                    throw new DeserializeException("Final link target of specified node is null.");

                object otherObj;
                // Keyed by the resolved node and the requested type. A hit returns the instance
                // already built for that node, so shared references come back as one object.
                if (di.TrackMultipleReferences && (flags & ReadFlags.DontTrackMultipleReferences) == 0 && ss.TryGetTrackedObject(node, type, out otherObj))
                {
                    return otherObj;
                }

                object obj;
                if ((flags & ReadFlags.SkipCustomDeserializer) == 0 && di.CustomDeserializer != null)
                {
                    // Custom deserializers take precedence; SkipCustomDeserializer bypasses both
                    // custom branches.
                    obj = di.CustomDeserializer.Read(s, node, type, pt);
                }
                else if ((flags & ReadFlags.SkipCustomDeserializer) == 0 && _genericSerializer != null && _genericSerializer.HasCustomDeserializer(type))
                {
                    obj = _genericSerializer.UseCustomDeserializer(new ObjectBitsSerialReader(node, s), type, pt);
                }

                else if ((flags & ReadFlags.DisablePolymorphism) == 0 && di.IsPolymorphicBaseType)
                {
                    // The type name is read as a string from the TypeFieldName child through this
                    // serializer's public Read. It is then resolved in the name-to-type map built
                    // with the info, and an unknown name throws.
                    var typeName = Read<string>(node.GetAtPath(di.TypeFieldName));
                    Type subtype;
                    if (!di.PolymorphicDerivedTypes.TryGetValue(typeName, out subtype))
                        throw new DeserializeException(string.Format("Type name '{0}' is not a deserializable subclass of '{1}'.", typeName, type));
                    // The value child is read as the resolved subtype with polymorphism disabled,
                    // so a subtype that is also a SerialBaseType does not look for another
                    // wrapper. The child is not tracked; the outer node is tracked with the result
                    // below.
                    obj = Read(s, node.GetAtPath(di.ValueFieldName), subtype, flags | ReadFlags.DisablePolymorphism | ReadFlags.DontSetObjectSaver | ReadFlags.DontTrackMultipleReferences, pt, 1.0f, null);
                }

                // Fallback to base serializer
                else if (_baseSerializer != null)
                {
                    // Returns directly, so this level neither tracks nor fills the result; the
                    // base does both with its own info. Unlike Write, the incoming flags are
                    // passed on unchanged.
                    return _baseSerializer.Read(s, node, type, flags, pt, 1.0f, null);
                }

                // Object was serialized as something else
                else if (di.DeserializeAsType != null)
                {
                    // Reads the node as the substitute type with the custom and self skip flags
                    // cleared, so that type gets its whole chain. The result is then tracked under
                    // this node below.
                    obj = Read(s, node, di.DeserializeAsType, flags & ~(ReadFlags.SkipCustomDeserializer | ReadFlags.SkipSelfDeserializer), pt, 1.0f, null);
                }
                else if (di.Constructor != null && (flags & ReadFlags.SkipConstructorDeserializer) == 0)
                {
                    // Built by GetDeserializationInfo from a constructor or static method marked
                    // with ObjectBitsConstructorAttribute. SkipConstructorDeserializer turns off
                    // both this branch and the generic constructor branch.
                    obj = di.Constructor(s, node, pt);
                }

                // Generic serializer stuff
                else if ((flags & ReadFlags.SkipConstructorDeserializer) == 0 && _genericSerializer != null && _genericSerializer.HasConstructorDeserializer(type))
                {
                    obj = _genericSerializer.UseConstructorDeserializer(new ObjectBitsSerialReader(node, s), type, pt);
                }

                // Reflective read
                else if (di.CanReflectiveRead)
                {
                    // If invokeDC was set and a public parameterless constructor exists, the
                    // object is built normally. Otherwise GetSafeUninitializedObject creates it
                    // without running any constructor or field initializer, so members that are
                    // not filled keep zero defaults.
                    if (di.ReflectiveDefaultConstructor != null)
                        obj = di.ReflectiveDefaultConstructor.Invoke(new object[0]);
                    else
                        obj = FormatterServices.GetSafeUninitializedObject(type);
                    needsToFill = true;
                }

                // Cannot serialize, sorry, man.
                else
                {
                    throw new DeserializeException(string.Format("Deserialization of objects of type {0} from ObjectText nodes is not supported.", type.FullName));
                }

                // Registering before the fill step means nested member reads that lead back to
                // this node get this same, partly filled instance rather than building a new one.
                if (di.TrackMultipleReferences && obj != null)
                    ss.TrackObject(node, obj);

                // ReadFlags.ForceNoOption becomes forceNoOption for the fill, which makes every
                // member required.
                return (needsToFill) ? ReflectiveRead(s, node, obj, di, (flags & ReadFlags.ForceNoOption) != 0, pt) : obj;
            }
            catch (Exception e) when (!(e is ThreadAbortException) && !(e is DeserializeException))
            {
                throw new DeserializeException("Deserialization from ObjectBits failed.", e);
            }
            finally
            {
                SerialState.EndOperation();
                pt?.EndSubOperation();
            }
        }

        /// <summary>
        /// Fills an existing object from child nodes. Each member is looked up under its aliases in
        /// order and read with its declared type through s's recursive Read. A missing member
        /// either throws or keeps or receives its default, depending on Optional and forceNoOption.
        /// </summary>
        private static object ReflectiveRead(ObjectBitsSerializer s, OBNode node, object target, DeserializationInfo di, bool forceNoOption, ProgressTracker pt)
        {
            if (target == null)
                throw new ArgumentNullException("target", "Cannot fill null objects.");

            try
            {
                // Same weighting as in ReflectiveWrite: the total is the sum of member weights,
                // and each member read reports its own.
                pt?.BeginSubOperation(GetTotalWeights(di.ReflectiveSerialFields) + GetTotalWeights(di.ReflectiveSerialProperties), null, 1.0f);

                foreach (var fdi in di.ReflectiveSerialFields)
                {
                    // A ForceReflective field is filled in place. Its current value must already
                    // be an instance, such as one made by a field initializer or a constructor; it
                    // is populated through the public ReflectiveRead and never replaced.
                    if (fdi.ForceReflective)
                    {
                        var value = fdi.Field.GetValue(target);
                        if (value == null)
                            throw new DeserializeException(string.Format("ForceReflective was set to true but the object's '{0}' field was null.", fdi.Aliases[0]));

                        if (NodeHasChildWithNames(node, fdi.Aliases))
                            s.ReflectiveRead(GetChildWithNames(node, fdi.Aliases), value, forceNoOption, pt);
                        else if (!fdi.Optional | forceNoOption)
                            throw new DeserializeException(string.Format("Unable to find node for non-optional field \"{0}\" in ObjectBits node.", fdi.Aliases[0]));
                    }
                    else
                    {
                        if (NodeHasChildWithNames(node, fdi.Aliases))
                            fdi.Field.SetValue(target, s.Read(s, GetChildWithNames(node, fdi.Aliases), fdi.Field.FieldType, ReadFlags.None, pt, fdi.Weight, fdi.Aliases[0]));
                        else if (fdi.Optional && !forceNoOption)
                        {
                            if (fdi.DefaultValue != null)
                                fdi.Field.SetValue(target, fdi.DefaultValue);
                        }
                        else
                            throw new DeserializeException(string.Format("Unable to find node for non-optional field \"{0}\" in ObjectBits node.", fdi.Aliases[0]));
                    }
                }

                foreach (var pdi in di.ReflectiveSerialProperties)
                {
                    // A ForceReflective property without a getter falls through to the CanWrite
                    // branch and is replaced instead. A property with neither path is passed over
                    // silently.
                    if (pdi.ForceReflective && pdi.Property.CanRead)
                    {
                        var value = pdi.Property.GetValue(target);
                        if (value == null)
                            throw new DeserializeException(string.Format("ForceReflective was set to true but the object's '{0}' property was null.", pdi.Aliases[0]));

                        if (NodeHasChildWithNames(node, pdi.Aliases))
                            s.ReflectiveRead(GetChildWithNames(node, pdi.Aliases), value, forceNoOption, pt);
                        else if (!pdi.Optional | forceNoOption)
                            throw new DeserializeException(string.Format("Unable to find node for non-optional property \"{0}\" in ObjectBits node.", pdi.Aliases[0]));
                    }
                    else if (pdi.Property.CanWrite)
                    {
                        // Same presence, optional and default rules as for fields, applied through
                        // the property setter.
                        if (NodeHasChildWithNames(node, pdi.Aliases))
                            pdi.Property.SetValue(target, s.Read(s, GetChildWithNames(node, pdi.Aliases), pdi.Property.PropertyType, ReadFlags.None, pt, pdi.Weight, pdi.Aliases[0]));
                        else if (pdi.Optional && !forceNoOption)
                        {
                            if (pdi.DefaultValue != null)
                                pdi.Property.SetValue(target, pdi.DefaultValue);
                        }
                        else
                            throw new DeserializeException(string.Format("Unable to find node for non-optional property \"{0}\" in ObjectBits node.", pdi.Aliases[0]));
                    }
                }

                // The same instance passed in is returned, so callers that cast it get the object
                // they supplied.
                return target;
            }
            catch (Exception e) when (!(e is ThreadAbortException) && !(e is DeserializeException))
            {
                throw new DeserializeException("Filling from ObjectBits node failed.", e);
            }
            finally
            {
                pt?.EndSubOperation();
            }
        }
        #endregion

        #region Custom (De)Serializers

        /// <summary>
        /// Register a new custom object serializer.
        /// </summary>
        /// <param name="s">Serializer to add.</param>
        /// <param name="order">Serializers with higher orders are tried first. Serializers with the same order are tried in arbitrary order.</param>
        public void RegisterCustomSerializer(IObjectBitsSerializer s, int order = 0)
        {
            // BinarySearch returns the index of an equal entry, or the bitwise complement of the
            // insertion point; for example, -3 becomes 2. Inserting there keeps the list sorted by
            // Ordered's comparison, with no fixed position among equal orders.
            var t = new Ordered<IObjectBitsSerializer, int>(s, order);
            var i = _customSerializers.BinarySearch(t);
            if (i < 0)
                i = ~i;
            _customSerializers.Insert(i, t);

            // Cached infos store the custom serializer chosen for each type, so all are dropped to
            // let the new registration take part in the next lookup of every type.
            _serializationInfos.Clear();
        }

        /// <summary>
        /// Register a new custom object deserializer.
        /// </summary>
        /// <param name="d">Deserializer to add.</param>
        /// <param name="order">Deserializers with higher orders are tried first. Deserializers with the same order are tried in arbitrary order.</param>
        public void RegisterCustomDeserializer(IObjectBitsDeserializer d, int order = 0)
        {
            var t = new Ordered<IObjectBitsDeserializer, int>(d, order);
            var i = _customDeserializers.BinarySearch(t);
            if (i < 0)
                i = ~i;
            _customDeserializers.Insert(i, t);

            // Same reasoning as for serializers: cached infos hold the deserializer chosen
            // earlier.
            _deserializationInfos.Clear();
        }

        /// <summary>
        /// Get a new serializer from the current serializer with custom serializers.
        /// 
        /// *Not* thread-safe with regards to all operations on the resulting serializer. 
        /// </summary>
        /// <param name="customSerializers">Serializers to use instead of the current serializers.</param>
        public ObjectBitsSerializer GetSerializerWithCustomSerializers(params IObjectBitsSerializer[] customSerializers)
        {
            if (customSerializers == null)
                throw new ArgumentNullException("customSerializers");
            // An empty argument returns this same instance rather than a new wrapper.
            if (customSerializers.Length == 0)
                return this;

            // The new serializer has this one as base and no generic serializer. Its own list
            // holds only the given handlers at order 0, and everything they reject falls back to
            // this instance, where its defaults and generic serializer still apply.
            var s = new ObjectBitsSerializer(this, null);
            foreach (var cs in customSerializers)
                s.RegisterCustomSerializer(cs);
            return s;
        }

        /// <summary>
        /// Get a new serializer from the current serializer with custom serializers.
        /// 
        /// *Not* thread-safe with regards to all operations on the resulting serializer. 
        /// </summary>
        /// <param name="customSerializers">Serializers to use instead of the current serializers.</param>
        public ObjectBitsSerializer GetSerializerWithCustomSerializers(params IGenericSerializer[] customSerializers)
        {
            if (customSerializers == null)
                throw new ArgumentNullException("customSerializers");
            if (customSerializers.Length == 0)
                return this;

            // The handlers go into a fresh GenericSerializer without defaults. The new serializer
            // therefore has no ObjectBits custom handlers of its own and consults only these
            // generic ones before delegating to this instance.
            var cgs = GenericSerializer.MakeWithoutDefaults();
            foreach (var cs in customSerializers)
                cgs.RegisterCustomSerializer(cs);
            return new ObjectBitsSerializer(this, cgs);
        }

        /// <summary>
        /// Get a new serializer from the current serializer with custom deserializers.
        /// 
        /// *Not* thread-safe with regards to all operations on the resulting serializer. 
        /// </summary>
        /// <param name="customDeserializers">Deserializers to use instead of the current deserializers.</param>
        public ObjectBitsSerializer GetSerializerWithCustomDeserializers(params IObjectBitsDeserializer[] customDeserializers)
        {
            if (customDeserializers == null)
                throw new ArgumentNullException("customDeserializers");
            if (customDeserializers.Length == 0)
                return this;

            // Same layering as the serializer overload: only the given deserializers, at order 0,
            // before falling back to this instance.
            var s = new ObjectBitsSerializer(this, null);
            foreach (var cd in customDeserializers)
                s.RegisterCustomDeserializer(cd);
            return s;
        }

        /// <summary>
        /// Get a new serializer from the current serializer with custom deserializers.
        /// 
        /// *Not* thread-safe with regards to all operations on the resulting serializer. 
        /// </summary>
        /// <param name="customDeserializers">Deserializers to use instead of the current deserializers.</param>
        public ObjectBitsSerializer GetSerializerWithCustomDeserializers(params IGenericDeserializer[] customDeserializers)
        {
            if (customDeserializers == null)
                throw new ArgumentNullException("customDeserializers");
            if (customDeserializers.Length == 0)
                return this;

            // Only the given generic deserializers are consulted before the fallback to this
            // instance.
            var cgs = GenericSerializer.MakeWithoutDefaults();
            foreach (var cd in customDeserializers)
                cgs.RegisterCustomDeserializer(cd);
            return new ObjectBitsSerializer(this, cgs);
        }

        #endregion

        /// <summary>
        /// Calculates and caches serialization details. Thread-safe.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private SerializationInfo GetSerializationInfo(Type type)
        {
            SerializationInfo si;
            // The Synchronized option locks on this instance for the whole call, so the lookup,
            // the build and the Add for a type cannot interleave with another thread doing the
            // same.
            if (_serializationInfos.TryGetValue(type, out si))
                return si;

            si = new SerializationInfo();
            // Evaluated against the current custom list; a later registration clears the cache so
            // this is recomputed.
            si.CustomSerializer = GetCustomSerializer(type);
            si.ImplementsIObjectBitsSerializable = typeof(IObjectBitsSerializable).IsAssignableFrom(type);

            if (Attribute.IsDefined(type, typeof(DeserializeAsAttribute)))
            {
                var attr = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute));
                si.DeserializeAsType = attr.Type;
            }
            else
            {
                si.DeserializeAsType = null;
            }

            // Passing false for inherit limits polymorphic handling to the type that declares the
            // attribute. Its subclasses get ordinary info and are written as themselves.
            if (Attribute.IsDefined(type, typeof(SerialBaseTypeAttribute), false))
            {
                var attr = (SerialBaseTypeAttribute)Attribute.GetCustomAttribute(type, typeof(SerialBaseTypeAttribute), false);
                si.IsPolymorphicBaseType = true;
                si.TypeFieldName = attr.TypeFieldName;
                si.ValueFieldName = attr.ValueFieldName;
                var derivedTypes = GetAllPolymorphicSubclasses(type, attr.Explicit);
                // The name-to-type map is inverted for writing. Names are unique because
                // duplicates throw while collecting, and types are unique because each type is
                // added under one name.
                si.PolymorphicDerivedTypes = new Dictionary<Type, string>(derivedTypes.Count);
                foreach (var kv in derivedTypes)
                    si.PolymorphicDerivedTypes.Add(kv.Value, kv.Key);
            }

            var allTypes = GetAllTypes(type);
            
            // With Explicit on the ObjectBits-specific attribute, only ObjectBitsSerialAttribute
            // members count. With Explicit on the general attribute, SerialAttribute members count
            // too. Without Explicit, or without either attribute, public members are also
            // included.
            var rsa = (ReflectiveSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(ReflectiveSerializableAttribute));
            var rosa = (ReflectiveObjectBitsSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(ReflectiveObjectBitsSerializableAttribute));
            bool explicitMembers, explicitOOBS;
            if (rosa != null)
            {
                explicitMembers = rosa.Explicit;
                explicitOOBS = explicitMembers;
            }
            else if (rsa != null)
            {
                explicitMembers = rsa.Explicit;
                explicitOOBS = false;
            }
            else
            {
                explicitMembers = false;
                explicitOOBS = false;
            }

            var fieldInfos = new List<FieldSerializationInfo>();
            // Each field is tested in precedence order. An ObjectBitsSerialAttribute decides on
            // its own, so Write false there excludes the field even when a SerialAttribute or
            // public visibility would have included it.
            foreach (var fi in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
            {
                if (Attribute.IsDefined(fi, typeof(ObjectBitsSerialAttribute)))
                {
                    var attr = (ObjectBitsSerialAttribute)Attribute.GetCustomAttribute(fi, typeof(ObjectBitsSerialAttribute));
                    if (attr.Write)
                    {
                        var fisi = new FieldSerializationInfo
                        {
                            Field = fi,
                            Weight = attr.ProgressWeight,
                            Alias = attr.Alias ?? fi.Name,
                            ForceReflective = attr.ForceReflective
                        };
                        fieldInfos.Add(fisi);
                    }
                }
                else if (!explicitOOBS && Attribute.IsDefined(fi, typeof(SerialAttribute)))
                {
                    var attr = (SerialAttribute)Attribute.GetCustomAttribute(fi, typeof(SerialAttribute));
                    if (attr.Write)
                    {
                        var fisi = new FieldSerializationInfo
                        {
                            Field = fi,
                            Weight = attr.ProgressWeight,
                            Alias = attr.Alias ?? fi.Name,
                            ForceReflective = attr.ForceReflective
                        };
                        fieldInfos.Add(fisi);
                    }
                }
                else if (!explicitMembers && fi.IsPublic)
                {
                    var fisi = new FieldSerializationInfo
                    {
                        Field = fi,
                        Weight = 1.0f,
                        Alias = fi.Name,
                        ForceReflective = false
                    };
                    fieldInfos.Add(fisi);
                }
            }
            si.ReflectiveSerialFields = fieldInfos.ToArray();

            var propInfos = new List<PropertySerializationInfo>();
            foreach (var pi in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
            {
                // Indexers are skipped because values are read and written with no index
                // arguments.
                if (pi.GetIndexParameters().Length == 0) // Ignore index properties.
                {
                    if (Attribute.IsDefined(pi, typeof(ObjectBitsSerialAttribute)))
                    {
                        var attr = (ObjectBitsSerialAttribute)Attribute.GetCustomAttribute(pi, typeof(ObjectBitsSerialAttribute));
                        if (attr.Write)
                        {
                            var pisi = new PropertySerializationInfo
                            {
                                Property = pi,
                                Weight = attr.ProgressWeight,
                                Alias = attr.Alias ?? pi.Name,
                                ForceReflective = attr.ForceReflective
                            };
                            propInfos.Add(pisi);
                        }
                    }
                    else if (!explicitOOBS && Attribute.IsDefined(pi, typeof(SerialAttribute)))
                    {
                        var attr = (SerialAttribute)Attribute.GetCustomAttribute(pi, typeof(SerialAttribute));
                        if (attr.Write)
                        {
                            var pisi = new PropertySerializationInfo
                            {
                                Property = pi,
                                Weight = attr.ProgressWeight,
                                Alias = attr.Alias ?? pi.Name,
                                ForceReflective = attr.ForceReflective
                            };
                            propInfos.Add(pisi);
                        }
                    }
                    else if (!explicitMembers && pi.CanRead && pi.CanWrite && pi.GetMethod.IsPublic && pi.SetMethod.IsPublic)
                    {
                        var pisi = new PropertySerializationInfo
                        {
                            Property = pi,
                            Weight = 1.0f,
                            Alias = pi.Name,
                            ForceReflective = false
                        };
                        propInfos.Add(pisi);
                    }
                }
            }
            si.ReflectiveSerialProperties = propInfos.ToArray();
            
            // Either attribute enables reflective writing even with zero members, in which case
            // the node simply gets no children.
            si.CanReflectiveWrite = (rsa != null || rosa != null || si.ReflectiveSerialFields.Length > 0 || si.ReflectiveSerialProperties.Length > 0);
            // Attribute.IsDefined on a type also looks at base classes, so a subclass of a tracked
            // type is tracked too.
            si.TrackMultipleReferences = Attribute.IsDefined(type, typeof(TrackMultipleReferencesAttribute));
            _serializationInfos.Add(type, si);

            return si;
        }

        /// <summary>
        /// Calculates and caches deserialization details. Thread-safe.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private DeserializationInfo GetDeserializationInfo(Type type)
        {
            DeserializationInfo di;
            if (_deserializationInfos.TryGetValue(type, out di))
                return di;

            di = new DeserializationInfo();
            // Evaluated against the current deserializer list; registering a deserializer clears
            // the cache so this is recomputed.
            di.CustomDeserializer = GetCustomDeserializer(type);

            // Get deserialization constructor.
            {
                // The first instance constructor carrying ObjectBitsConstructorAttribute is
                // preferred. A static method with the attribute is searched only when there is
                // none, so mi stays null in the constructor case and the return-type check below
                // is skipped.
                var ci = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(ci2 => Attribute.IsDefined(ci2, typeof(ObjectBitsConstructorAttribute)));
                MethodBase mb = ci;
                MethodInfo mi = null;
                if (mb == null)
                {
                    mb = mi = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(mi2 => Attribute.IsDefined(mi2, typeof(ObjectBitsConstructorAttribute)));
                }

                if (mb != null)
                {
                    if (mi != null && !type.IsAssignableFrom(mi.ReturnType))
                        throw new DeserializeException(string.Format("Static constructor method '{0}' returns a '{1}' which is not assignable to expected type '{2}'.", mi.Name, mi.ReturnType, type));

                    var parameters = mb.GetParameters();
                    // Parameters are validated once here, so an unsupported parameter type fails
                    // when the info is built rather than on every read.
                    foreach (var pi in parameters)
                    {
                        var pt = pi.ParameterType;
                        if (pt != typeof(ObjectBitsSerializer) && pt != typeof(OBNode) && pt != typeof(ProgressTracker) &&
                            pt != typeof(MemoryStream) && pt != typeof(BinaryReader))
                        {
                            throw new DeserializeException(string.Format("Unrecognized parameter type '{0}' in ObjectBits deserialization constructor '{1}' of type '{2}'.",
                                pt, mb.Name, type));
                        }
                    }

                    // The delegate fills each parameter by type: the serializer, the node, the
                    // tracker, or a new MemoryStream or BinaryReader over node.Data. A constructor
                    // taking both stream types gets two independent streams over the same bytes.
                    di.Constructor = (s, node, pt) =>
                    {
                        var pis = new object[parameters.Length];
                        for (int i = 0; i < pis.Length; i++)
                        {
                            var pi = parameters[i];
                            if (pi.ParameterType == typeof(ObjectBitsSerializer))
                                pis[i] = s;
                            else if (pi.ParameterType == typeof(OBNode))
                                pis[i] = node;
                            else if (pi.ParameterType == typeof(ProgressTracker))
                                pis[i] = pt;
                            else if (pi.ParameterType == typeof(MemoryStream))
                                pis[i] = new MemoryStream(node.Data);
                            else if (pi.ParameterType == typeof(BinaryReader))
                                pis[i] = new BinaryReader(new MemoryStream(node.Data));
                            else
                                throw new Exception("Internal error.");
                        }
                        // Constructors are invoked directly; a static method is invoked with a
                        // null target.
                        if (ci != null)
                            return ci.Invoke(pis);
                        else
                            return mb.Invoke(null, pis);
                    };
                }
            }

            if (Attribute.IsDefined(type, typeof(DeserializeAsAttribute)))
            {
                var attr = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute));
                di.DeserializeAsType = attr.Type;
            }
            else
            {
                di.DeserializeAsType = null;
            }

            if (Attribute.IsDefined(type, typeof(SerialBaseTypeAttribute), false))
            {
                var attr = (SerialBaseTypeAttribute)Attribute.GetCustomAttribute(type, typeof(SerialBaseTypeAttribute), false);
                di.IsPolymorphicBaseType = true;
                di.TypeFieldName = attr.TypeFieldName;
                di.ValueFieldName = attr.ValueFieldName;
                // The name-to-type direction is kept here because reading resolves the stored
                // name.
                di.PolymorphicDerivedTypes = GetAllPolymorphicSubclasses(type, attr.Explicit);
            }

            var allTypes = GetAllTypes(type);

            // The member rules match the serialization side, plus InvokeDefaultConstructor, which
            // defaults to true when the type has neither attribute.
            var rsa = (ReflectiveSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(ReflectiveSerializableAttribute));
            var rosa = (ReflectiveObjectBitsSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(ReflectiveObjectBitsSerializableAttribute));
            bool explicitMembers, explicitOOBS, invokeDC;
            if (rosa != null)
            {
                explicitMembers = rosa.Explicit;
                explicitOOBS = explicitMembers;
                invokeDC = rosa.InvokeDefaultConstructor;
            }
            else if (rsa != null)
            {
                explicitMembers = rsa.Explicit;
                explicitOOBS = false;
                invokeDC = rsa.InvokeDefaultConstructor;
            }
            else
            {
                explicitMembers = false;
                explicitOOBS = false;
                invokeDC = true;
            }

            var fieldInfos = new List<FieldDeserializationInfo>();
            foreach (var fi in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
            {
                if (Attribute.IsDefined(fi, typeof(ObjectBitsSerialAttribute)))
                {
                    var attr = (ObjectBitsSerialAttribute)Attribute.GetCustomAttribute(fi, typeof(ObjectBitsSerialAttribute));
                    if (attr.Read)
                    {
                        var fidi = new FieldDeserializationInfo
                        {
                            Field = fi,
                            Weight = attr.ProgressWeight,
                            Aliases = GetAliasList(attr.Alias, fi.Name, attr.AlternateAliases),
                            Optional = attr.Optional,
                            ForceReflective = attr.ForceReflective, 
                            DefaultValue = attr.DefaultValue
                        };
                        fieldInfos.Add(fidi);
                    }
                }
                else if (!explicitOOBS && Attribute.IsDefined(fi, typeof(SerialAttribute)))
                {
                    var attr = (SerialAttribute)Attribute.GetCustomAttribute(fi, typeof(SerialAttribute));
                    if (attr.Read)
                    {
                        var fidi = new FieldDeserializationInfo
                        {
                            Field = fi,
                            Weight = attr.ProgressWeight,
                            Aliases = GetAliasList(attr.Alias, fi.Name, attr.AlternateAliases),
                            Optional = attr.Optional,
                            ForceReflective = attr.ForceReflective, 
                            DefaultValue = attr.DefaultValue
                        };
                        fieldInfos.Add(fidi);
                    }
                }
                else if (!explicitMembers && fi.IsPublic)
                {
                    var fidi = new FieldDeserializationInfo
                    {
                        Field = fi,
                        Weight = 1.0f,
                        Aliases = GetAliasList(null, fi.Name, null),
                        Optional = true,
                        ForceReflective = false
                    };
                    fieldInfos.Add(fidi);
                }
            }
            di.ReflectiveSerialFields = fieldInfos.ToArray();

            var propInfos = new List<PropertyDeserializationInfo>();
            foreach (var pi in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
            {
                if (pi.GetIndexParameters().Length == 0) // Ignore index properties.
                {
                    if (Attribute.IsDefined(pi, typeof(ObjectBitsSerialAttribute)))
                    {
                        var attr = (ObjectBitsSerialAttribute)Attribute.GetCustomAttribute(pi, typeof(ObjectBitsSerialAttribute));
                        if (attr.Read)
                        {
                            var pidi = new PropertyDeserializationInfo
                            {
                                Property = pi,
                                Weight = attr.ProgressWeight,
                                Aliases = GetAliasList(attr.Alias, pi.Name, attr.AlternateAliases),
                                Optional = attr.Optional,
                                ForceReflective = attr.ForceReflective, 
                                DefaultValue = attr.DefaultValue
                            };
                            propInfos.Add(pidi);
                        }
                    }
                    else if (!explicitOOBS && Attribute.IsDefined(pi, typeof(SerialAttribute)))
                    {
                        var attr = (SerialAttribute)Attribute.GetCustomAttribute(pi, typeof(SerialAttribute));
                        if (attr.Read)
                        {
                            var pidi = new PropertyDeserializationInfo
                            {
                                Property = pi,
                                Weight = attr.ProgressWeight,
                                Aliases = GetAliasList(attr.Alias, pi.Name, attr.AlternateAliases),
                                Optional = attr.Optional,
                                ForceReflective = attr.ForceReflective, 
                                DefaultValue = attr.DefaultValue
                            };
                            propInfos.Add(pidi);
                        }
                    }
                    else if (!explicitMembers && pi.CanRead && pi.CanWrite && pi.GetMethod.IsPublic && pi.SetMethod.IsPublic)
                    {
                        var pidi = new PropertyDeserializationInfo
                        {
                            Property = pi,
                            Weight = 1.0f,
                            Aliases = GetAliasList(null, pi.Name, null),
                            Optional = true,
                            ForceReflective = false
                        };
                        propInfos.Add(pidi);
                    }
                }
            }
            di.ReflectiveSerialProperties = propInfos.ToArray();

            // Either attribute enables reflective reading even with zero members, which then
            // yields a constructed but unfilled object.
            di.CanReflectiveRead = (rsa != null || rosa != null || di.ReflectiveSerialFields.Length > 0 || di.ReflectiveSerialProperties.Length > 0);
            if (invokeDC)
            {
                // GetConstructor with an empty type array finds only a public parameterless
                // instance constructor. When none is found, or invokeDC is false, Read creates an
                // uninitialized object instead.
                di.ReflectiveDefaultConstructor = type.GetConstructor(new Type[0]);
            }
            // The same attribute check as in GetSerializationInfo, so writing and reading agree on
            // which types share instances.
            di.TrackMultipleReferences = Attribute.IsDefined(type, typeof(TrackMultipleReferencesAttribute));
            _deserializationInfos.Add(type, di);

            return di;
        }

        /// <summary>
        /// Builds the ordered alias list used for lookup: the main alias, or the member name when
        /// it is null, then the alternates. For example, alias null, name "Size" and alternates
        /// {"Sz"} give ["Size", "Sz"], so data under either name is found, preferring the first.
        /// </summary>
        private static List<string> GetAliasList(string mainAlias, string memberName, string[] alternateAliases)
        {
            var list = new List<string>(1 + alternateAliases?.Length ?? 0);
            list.Add(mainAlias ?? memberName);
            if (alternateAliases != null)
                list.AddRange(alternateAliases);
            return list;
        }

        #region GetSerializationInfo subfunctions

        /// <summary>
        /// Takes the first entry in list order whose CanWrite accepts the type, so among several
        /// matching serializers the earliest in the sorted list wins.
        /// </summary>
        private IObjectBitsSerializer GetCustomSerializer(Type type)
            => _customSerializers.FirstOrDefault(s => s.Value.CanWrite(type)).Value;

        private IObjectBitsDeserializer GetCustomDeserializer(Type type)
            => _customDeserializers.FirstOrDefault(d => d.Value.CanRead(type)).Value;

        /// <summary>
        /// Sums per-member weights to size the sub-operation that ReflectiveWrite and
        /// ReflectiveRead open.
        /// </summary>
        private static float GetTotalWeights(IEnumerable<FieldSerializationInfo> infos) => infos.Sum(fsi => fsi.Weight);
        private static float GetTotalWeights(IEnumerable<PropertySerializationInfo> infos) => infos.Sum(psi => psi.Weight);
        private static float GetTotalWeights(IEnumerable<FieldDeserializationInfo> infos) => infos.Sum(fdi => fdi.Weight);
        private static float GetTotalWeights(IEnumerable<PropertyDeserializationInfo> infos) => infos.Sum(pdi => pdi.Weight);

        /// <summary>
        /// Returns true as soon as any alias exists at its path. The child itself is then fetched
        /// by GetChildWithNames, which tries the aliases in the same order.
        /// </summary>
        private static bool NodeHasChildWithNames(OBNode node, List<string> names)
        {
            foreach (var name in names)
            {
                if (node.ExistsAtPath(name))
                    return true;
            }
            return false;
        }

        private static OBNode GetChildWithNames(OBNode node, List<string> names)
        {
            foreach (var name in names)
            {
                // An empty alias maps the member to this node itself, so the member's data sits
                // directly in the parent node. Other aliases are looked up as direct children, and
                // the first present one wins.
                if (name == "")
                {
                    return node;
                }
                else
                {
                    OBNode c;
                    if (node.TryGetChild(name, out c))
                        return c;
                }
            }
            // The message names the primary alias, even when alternates were also tried.
            throw new DeserializeException(string.Format("Unable to find child node named '{0}' or any of its aliases.", names[0]));
        }

        /// <summary>
        /// Gets a list of all recursively base-types & interface-types of a type.
        /// </summary>
        private static List<Type> GetAllTypes(Type type)
        {
            var allTypes = new List<Type>();
            // Depth-first: the type, then its base chain, then its interfaces, each added once.
            // For example, class C : B, IFoo, with B implementing no interface, gives C, B,
            // object, IFoo; the Contains check stops an interface implemented at several levels
            // from appearing twice.
            FindAllTypes(type, allTypes);
            return allTypes;
        }

        private static void FindAllTypes(Type type, List<Type> allTypes)
        {
            if (allTypes.Contains(type))
                return;
            allTypes.Add(type);
            if (type.BaseType != null)
                FindAllTypes(type.BaseType, allTypes);
            foreach (var t in type.GetInterfaces())
                FindAllTypes(t, allTypes);
        }

        /// <summary>
        /// Gets all the subclasses of a base type that can be polymorphically serialized.
        /// </summary>
        private static Dictionary<string, Type> GetAllPolymorphicSubclasses(Type baseType, bool explicitOnly)
        {
            var dict = new Dictionary<string, Type>();

            // Scans every type in every assembly loaded at this point. A type from an assembly
            // loaded after the info is cached is not included until a registration clears the
            // cache.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var subType in a.GetTypes())
                {
                    // The base type itself qualifies when it is not abstract, because
                    // IsAssignableFrom holds for a type and itself.
                    if (!subType.IsAbstract && baseType.IsAssignableFrom(subType))
                    {
                        if (!explicitOnly || Attribute.IsDefined(subType, typeof(SerialDerivedTypeAttribute), false))
                        {
                            var attr = (SerialDerivedTypeAttribute)Attribute.GetCustomAttribute(subType, typeof(SerialDerivedTypeAttribute), false);
                            // The name defaults to the simple Name, so two types sharing a Name in
                            // different namespaces collide and throw unless one has a
                            // SerialDerivedTypeAttribute name.
                            var name = attr?.TypeName ?? subType.Name;
                            if (!dict.ContainsKey(name))
                                dict.Add(name, subType);
                            else
                                throw new InvalidOperationException(string.Format("There are multiple sub-types of '{0}' that map to type name '{1}'.", baseType, name));
                        }
                    }
                }
            }

            return dict;
        }
        #endregion
    }
}
