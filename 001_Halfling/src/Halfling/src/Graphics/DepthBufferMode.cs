/*
 * Packs a depth-buffer setting into a byte, with bit 0 for testing and bit 1 for writing, and
 * offers the four combinations as named presets. The static constructor builds the presets, then
 * collects every public static field of this type into a case-insensitive name table. The
 * object-text writer uses that table to emit a preset name, and the reader uses it to turn a name
 * back into flags. Binary and object-bits forms store just the flags byte, and equality, hashing
 * and the byte conversion all work on that byte alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
    [ReflectiveSerialization(Explicit = true)]
    public partial struct DepthBufferMode : IBinarySerializable, IObjectBitsSerializable, IObjectTextSerializable,
        IBinaryContentDeserializable, IObjectBitsContentDeserializable, IObjectTextContentDeserializable
    {
        #region Fields

        /// <summary>
        /// Maps each public static DepthBufferMode field name to its value, compared
        /// case-insensitively, so "testonly" and "TestOnly" both resolve.
        /// </summary>
        private static readonly Dictionary<string, DepthBufferMode> s_builtinModes;

        #endregion

        #region Properties

        #region Flags

        [Serialize(Optional = true, DefaultValue = false)]
        public bool TestingEnabled
        {
            get { return (_flags & 1) != 0; }
            set
            {
                // Clearing ANDs with ~1 cut to a byte, 0xFE, so only bit 0 changes; for example,
                // flags 3 become 2.
                if (value) _flags |= 1;
                else _flags &= unchecked((byte) ~1);

                Debug.Assert(value == TestingEnabled);
            } 
        }

        [Serialize(Optional = true, DefaultValue = false)]
        public bool WritingEnabled
        {
            get { return (_flags & 2) != 0; }
            set
            {
                // Same pattern on bit 1: setting ORs in 2 and clearing ANDs with 0xFD; for
                // example, flags 3 become 1.
                if (value) _flags |= 2;
                else _flags &= unchecked((byte) ~2);

                Debug.Assert(value == WritingEnabled);
            }
        }

        #endregion

        #endregion
        
        #region Constructors

        static DepthBufferMode()
        {
            // The presets are assigned before the reflection loop below reads them; otherwise the
            // table would capture zeroed values.
            Enabled = new DepthBufferMode(true, true);
            Disabled = new DepthBufferMode(false, false);
            TestOnly = new DepthBufferMode(true, false);
            WriteOnly = new DepthBufferMode(false, true);

            s_builtinModes = new Dictionary<string, DepthBufferMode>(StringComparer.OrdinalIgnoreCase);
            Type thisType = typeof (DepthBufferMode);
            // Picks up every public static field of this struct's own type, so a new public static
            // preset field registers its name automatically.
            foreach (FieldInfo field in thisType.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (field.FieldType == thisType)
                    s_builtinModes.Add(field.Name, (DepthBufferMode) field.GetValue(null));
            }
        }

        public DepthBufferMode(bool testingEnabled, bool writingEnabled)
        {
            // Flags start at zero because a struct constructor must assign every field; for
            // example, (true, false) gives 1 and (false, true) gives 2.
            _flags = 0;
            if (testingEnabled) _flags |= 1;
            if (writingEnabled) _flags |= 2;
        }

        #endregion

        #region Methods

        #region General

        public bool Equals(DepthBufferMode other)
        {
            // Equality rests on the flags byte alone, so a mode read back from any format equals
            // the preset it was written from.
            return _flags == other._flags;
        }

        public override bool Equals(object obj)
        {
            return obj is DepthBufferMode && Equals((DepthBufferMode) obj);
        }

        public override int GetHashCode()
        {
            return _flags.GetHashCode();
        }

        public override string ToString()
        {
            return $"TestingEnabled: {TestingEnabled}, WritingEnabled: {WritingEnabled}";
        }

        #endregion

        #region Serialization

        #region Binary

        void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
        {
            writer.Write(_flags);
        }

        #endregion
        #region Object Bits

        void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write(_flags);
            }
        }

        #endregion
        #region Object Text

        void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
        {
            // A field or void node gets the preset's name when the value matches one; any other
            // case is written by reflection over the two Serialize-marked flag properties. The
            // four presets cover every combination of bits 0 and 1, so any mode with its other
            // bits clear takes the name path.
            if ((node is OTFieldNode || node is OTVoidNode) && s_builtinModes.Values.Contains(this))
            {
                // Copied to a local because a lambda inside a struct member cannot capture this.
                DepthBufferMode dbm = this;
                s.Write(node, s_builtinModes.First(kvp => kvp.Value == dbm).Key);
            }
            else
                s.ReflectiveWrite(node, this);
        }

        #endregion

        #region Deserialization

        #region Binary

        void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker)
        {
            // Reads back the single byte that WriteTo stores and takes any bit pattern as it is.
            _flags = (byte)source.ReadByte();
        }

        #endregion
        #region Object Bits

        void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker)
        {
            using (BinaryReader reader = source.GetDataReader())
            {
                _flags = (byte) reader.ReadByte();
            }
        }

        #endregion
        #region Object Text

        void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker)
        {
            // A name not in the table throws KeyNotFoundException from the dictionary indexer.
            if (source is OTFieldNode)
                _flags = s_builtinModes[s.Read<string>(source)]._flags;
            else
            {
                // Boxed first so ReflectiveRead sets properties on one shared object; reading into
                // an unboxed struct would change a copy and lose the values.
                object obj = new DepthBufferMode();
                s.ReflectiveRead(source, obj);
                _flags = ((DepthBufferMode) obj)._flags;
            }
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region Operators

        public static bool operator ==(DepthBufferMode dbm1, DepthBufferMode dbm2)
        {
            return dbm1.Equals(dbm2);
        }

        public static bool operator !=(DepthBufferMode dbm1, DepthBufferMode dbm2)
        {
            return !dbm1.Equals(dbm2);
        }

        public static explicit operator byte(DepthBufferMode dbm)
        {
            // Exposes the raw flags: Enabled gives 3, TestOnly 1, WriteOnly 2 and Disabled 0.
            return dbm._flags;
        }

        #endregion
    }
}
