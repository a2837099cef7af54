/*
 * Packs a stencil-buffer setting into one 32-bit value, following the setters' clear masks. The
 * test mask uses bits 0–7, the write mask bits 8–15, the reference bits 16–23, the comparison bits
 * 24–27 and the modification bits 28–31. Each setter clears its own bit range and ORs in the new
 * value, leaving the other ranges untouched. The static constructor registers public static fields
 * as named presets for object text, while the binary and object-bits forms store the raw 32-bit
 * value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    public partial struct StencilBufferMode : IBinarySerializable, IObjectBitsSerializable, IObjectTextSerializable,
        IBinaryContentDeserializable, IObjectBitsContentDeserializable, IObjectTextContentDeserializable
    {
        #region Fields

        /// <summary>
        /// Case-insensitive table from name to value for the public static presets, built once in
        /// the static constructor.
        /// </summary>
        private static readonly Dictionary<string, StencilBufferMode> s_builtinModes;

        #endregion

        #region Properties

        #region Mode

        [Serialize(Optional = true, DefaultValue = (byte) 255)]
        public byte TestMask
        {
            // Truncating to byte keeps bits 0–7 only.
            get { return (byte) _mode; }
            set
            {
                // Example: _mode 0x12345678 with TestMask 0xAB becomes 0x12345600, then
                // 0x123456AB.
                _mode &= 0xFFFFFF00u;
                _mode |= value;

                Debug.Assert(value == TestMask);
            }
        }

        [Serialize(Optional = true, DefaultValue = (byte) 255)]
        public byte WriteMask
        {
            get { return (byte) (_mode >> 8); }
            set
            {
                // Clearing comes first because OR alone can only add bits; for example, _mode
                // 0x12345678 with WriteMask 0xAB becomes 0x12340078, then 0x1234AB78.
                _mode &= 0xFFFF00FFu;
                _mode |= (uint) value << 8;

                Debug.Assert(value == WriteMask);
            }
        }

        [Serialize(Optional = true, DefaultValue = (byte) 0)]
        public byte Reference
        {
            get { return (byte) (_mode >> MODE_REFERENCE_OFFSET); }
            set
            {
                // Clears bits 16–23 before the value is shifted by MODE_REFERENCE_OFFSET and ORed
                // in.
                _mode &= 0xFF00FFFFu;
                _mode |= (uint) value << MODE_REFERENCE_OFFSET;

                Debug.Assert(value == Reference);
            }
        }

        public StencilComparison Comparison
        {
            // Masks out the comparison bits and shifts them down; unchecked lets the resulting
            // number become an enum value.
            get { return unchecked((StencilComparison) ((_mode & MODE_COMPARISON_MASK) >> MODE_COMPARISON_OFFSET)); }
            set
            {
                // An undefined value throws InvalidEnumArgumentException before _mode is touched,
                // so a failed set leaves the mode unchanged.
                if (!Enum.IsDefined(typeof (StencilComparison), value))
                    throw new InvalidEnumArgumentException(nameof(value), unchecked((int) value),
                        typeof (StencilComparison));
                // Clears bits 24–27, the 4-bit comparison slot.
                _mode &= 0xF0FFFFFFu;
                _mode |= (uint) value << MODE_COMPARISON_OFFSET;

                Debug.Assert(value == Comparison);
            }
        }

        public StencilModification Modification
        {
            get { return unchecked((StencilModification) ((_mode & MODE_MODIFICATION_MASK) >> MODE_MODIFICATION_OFFSET)); }
            set
            {
                if (!Enum.IsDefined(typeof (StencilModification), value))
                    throw new InvalidEnumArgumentException(nameof(value), unchecked((int) value),
                        typeof (StencilModification));
                // Clears the top four bits, 28–31, for the modification, in the same validate,
                // clear, then OR order as Comparison.
                _mode &= 0x0FFFFFFFu;
                _mode |= (uint) value << MODE_MODIFICATION_OFFSET;

                Debug.Assert(value == Modification);
            }
        }

        #endregion

        #endregion

        #region Constructors

        #region Static

        static StencilBufferMode()
        {
            // Disabled is the one preset assigned here, so it is the name object text can use.
            Disabled = new StencilBufferMode(0, 0, 0, StencilComparison.AlwaysPass, StencilModification.None);

            s_builtinModes = new Dictionary<string, StencilBufferMode>(StringComparer.OrdinalIgnoreCase);
            Type thisType = typeof(StencilBufferMode);
            // Runs after Disabled is assigned so the table stores its real value.
            foreach (FieldInfo field in thisType.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (field.FieldType == thisType) 
                    s_builtinModes.Add(field.Name, (StencilBufferMode) field.GetValue(null));
            }
        }

        #endregion

        public StencilBufferMode(byte testMask, byte writeMask, byte reference,
            StencilComparison comparison, StencilModification modification)
        {
            // Zeroing first meets the struct rule that every field is assigned before properties
            // are used, and gives each setter empty bits to OR into. Comparison and Modification
            // are validated here too, so a constructor call with an undefined enum throws.
            _mode = 0;
            TestMask = testMask;
            WriteMask = writeMask;
            Reference = reference;
            Comparison = comparison;
            Modification = modification;
        }

        #endregion

        #region Methods
        
        #region General
        
        public bool Equals(StencilBufferMode other)
        {
            // Equality compares all five packed settings in a single 32-bit comparison.
            return _mode == other._mode;
        }

        public override bool Equals(object obj)
        {
            return obj is StencilBufferMode && Equals((StencilBufferMode) obj);
        }

        public override int GetHashCode()
        {
            // Reinterprets the bits as an int; unchecked lets values above int.MaxValue wrap to
            // negatives instead of throwing in a checked build.
            return unchecked((int) _mode);
        }

        public override string ToString()
        {
            return $"TestMask: {TestMask}, WriteMask: {WriteMask}, Reference: {Reference}, Comparison: {Comparison}, " +
                   $"Modification: {Modification}";
        }

        #endregion

        #region Serialization

        #region Binary

        void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer,
            ProgressTracker progressTracker)
        {
            // BinaryWriter writes the uint as four little-endian bytes, which ReadUInt32 reads
            // back.
            writer.Write(_mode);
        }

        #endregion
        #region Object Bits

        void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write(_mode);
            }
        }

        #endregion
        #region Object Text

        void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
        {
            // A field or void node gets a preset name when the value equals a registered preset
            // such as Disabled. Anything else, and every group node, goes through reflective
            // writing of the Serialize-marked properties.
            if ((node is OTFieldNode || node is OTVoidNode) && s_builtinModes.Values.Contains(this))
            {
                // Copied to a local because a lambda inside a struct member cannot capture this.
                StencilBufferMode sbm = this;
                s.Write(node, s_builtinModes.First(kvp => kvp.Value == sbm).Key);
            }
            else
                s.ReflectiveWrite(node, this);
        }

        #endregion

        #region Deserialization

        #region Binary

        void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker)
        {
            // Takes the four bytes as they are; unlike the property setters, no enum check runs
            // here.
            _mode = source.ReadUInt32();
        }

        #endregion
        #region Object Bits

        void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker)
        {
            using (BinaryReader reader = source.GetDataReader())
            {
                _mode = reader.ReadUInt32();
            }
        }

        #endregion
        #region Object Text

        void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker)
        {
            // A name not in the table throws KeyNotFoundException from the dictionary indexer.
            if (source is OTFieldNode)
                _mode = s_builtinModes[s.Read<string>(source)]._mode;
            else
            {
                // Boxed so that the property sets made by ReflectiveRead land on the same object,
                // which starts from _mode 0.
                object obj = new StencilBufferMode();
                s.ReflectiveRead(source, obj);
                _mode = ((StencilBufferMode) obj)._mode;
            }
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region Operators

        public static bool operator ==(StencilBufferMode sbm1, StencilBufferMode sbm2)
        {
            return sbm1.Equals(sbm2);
        }

        public static bool operator !=(StencilBufferMode sbm1, StencilBufferMode sbm2)
        {
            return !sbm1.Equals(sbm2);
        }

        public static explicit operator uint(StencilBufferMode sbm)
        {
            // Exposes the packed bits; for example, TestMask 0x0F and WriteMask 0xF0 give low 16
            // bits of 0xF00F.
            return sbm._mode;
        }

        #endregion
    }
}
