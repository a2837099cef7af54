/*
 * Packs a stencil setup into one uint, with the test mask, write mask, reference, comparison and
 * modification each in its own bit field; the properties mask and shift that word. Equality,
 * hashing and binary and ObjectBits serialization all use the whole word. A static constructor
 * gathers the public static modes, such as Disabled, into a case-insensitive name table, which
 * ObjectText serialization uses to write and read a mode by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
	/// <summary>
	/// Represents a StencilBufferState.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	public partial struct StencilBufferMode :
		IBinarySerializable,
		IObjectTextSerializable,
		IObjectBitsSerializable
	{
		/// <summary>
		/// A 3d device in Disabled mode disables stencil-buffer testing and writing.
		/// </summary>
		public static readonly StencilBufferMode Disabled;

		/// <summary>
		/// Filled in the static constructor; names match ignoring case, so "disabled" finds
		/// Disabled.
		/// </summary>
		private static readonly Dictionary<string, StencilBufferMode> s_builtinModes;

		/// <summary>
		/// Gets/Sets the mask used in stencil-buffer-testing operations to 
		/// compute logical ANDs between itself and the mask used in the 
		/// stencil-buffer test instructions.
		/// </summary>
		[Serial(Optional = true, DefaultValue = (byte)0xFF)]
		public byte TestMask
		{
			get { return (byte)(_mode & MODE_TEST_MASK_MASK); }
			// Clears the low byte and then ORs the new value in, with no shift, because this field
			// starts at bit 0.
			set
			{
				_mode &= ~MODE_TEST_MASK_MASK;
				_mode |= (uint)value;
			}
		}

		/// <summary>
		/// Gets/Sets the mask used in stencil-buffer-writing operations to 
		/// compute logical ANDs between itself and the mask used in the 
		/// stencil-buffer test instructions.
		/// </summary>
		[Serial(Optional = true, DefaultValue = (byte)0xFF)]
		public byte WriteMask
		{
			get { return (byte)((_mode & MODE_WRITE_MASK_MASK) >> MODE_WRITE_MASK_OFFSET); }
			set
			{
				_mode &= ~MODE_WRITE_MASK_MASK;
				// Example: the value 0xAB shifts by 8 to 0x0000AB00 and so touches only bits 8-15.
				_mode |= ((uint)value << MODE_WRITE_MASK_OFFSET);
			}
		}

		/// <summary>
		/// Gets/Sets the reference value that is combined with 
		/// the stencil value for stencil-buffer test and write operations.
		/// </summary>
		[Serial(Optional = true, DefaultValue = (byte)0)]
		public byte Reference
		{
			get { return (byte)((_mode & MODE_REFERENCE_MASK) >> MODE_REFERENCE_OFFSET); }
			set
			{
				_mode &= ~MODE_REFERENCE_MASK;
				_mode |= ((uint)value << MODE_REFERENCE_OFFSET);
			}
		}

		/// <summary>
		/// Gets/Sets the StencilComparison to use with stencil-buffer testing.
		/// </summary>
		[Serial(Optional = true)]
		public StencilComparison Comparison
		{
			get { return (StencilComparison)(byte)((_mode & MODE_COMPARISON_MASK) >> MODE_COMPARISON_OFFSET); }
			set
			{
				// The field is four bits wide and the defined values 0-7 fit in it; an undefined
				// value such as 20 would shift to 0x14000000 and set a bit in the modification
				// field.
				if (!Enum.IsDefined(typeof(StencilComparison), value))
					throw new InvalidEnumArgumentException(@"value", (Int32)value, typeof(StencilComparison));
				_mode &= ~MODE_COMPARISON_MASK;
				_mode |= ((uint)((byte)value) << MODE_COMPARISON_OFFSET);
			}
		}

		/// <summary>
		/// Gets/Sets the StencilModification operator to perform on the stencil buffer.
		/// </summary>
		[Serial(Optional = true)]
		public StencilModification Modification
		{
			get { return (StencilModification)(byte)((_mode & MODE_MODIFICATION_MASK) >> MODE_MODIFICATION_OFFSET); }
			set
			{
				// Same guard as Comparison; here an undefined value such as 16 would shift clean
				// out of the 32-bit word and read back as Keep.
				if (!Enum.IsDefined(typeof(StencilModification), value))
					throw new InvalidEnumArgumentException(@"value", (Int32)value, typeof(StencilModification));
				_mode &= ~MODE_MODIFICATION_MASK;
				_mode |= ((uint)((byte)value) << MODE_MODIFICATION_OFFSET);
			}
		}


		static StencilBufferMode()
		{
			// This must come before the reflection loop, which reads Disabled's current value;
			// Always (7) and Keep (0) give the word 0x07000000.
			Disabled = new StencilBufferMode(0, 0, 0, StencilComparison.Always, StencilModification.Keep);

			//Populate dictionary of builtin modes
			s_builtinModes = new Dictionary<string, StencilBufferMode>(StringComparer.OrdinalIgnoreCase);
			Type type = typeof(StencilBufferMode);
			foreach (var fi in type.GetFields(BindingFlags.Static | BindingFlags.Public))
			{
				// Keeps only fields of this type; Add throws if two such names differ only in
				// case, because the table ignores case.
				if (fi.FieldType != type)
					continue;
				s_builtinModes.Add(fi.Name, (StencilBufferMode)fi.GetValue(null));
			}
		}
		public StencilBufferMode(byte testMask, byte writeMask, byte reference, StencilComparison comparison, StencilModification modification)
		{
			// A struct constructor must assign every field before it calls setters on this, and
			// starting from zero leaves no stray bits for the setters' OR steps.
			_mode = 0;
			TestMask = testMask;
			WriteMask = writeMask;
			Reference = reference;
			Comparison = comparison;
			Modification = modification;
		}

		#region Serialization

		[BinaryConstructor]
		[ObjectBitsConstructor]
		private StencilBufferMode(BinaryReader reader)
		{
			// Reads back the exact word that the binary and ObjectBits WriteTo methods write, so
			// all five fields round-trip.
			_mode = reader.ReadUInt32();
		}

		[ObjectTextConstructor]
		private StencilBufferMode(ObjectTextSerializer s, Halfling.ObjectText.IOTNode node)
		{
			if (node is Halfling.ObjectText.OTFieldNode)
			{
				// A field node holds a builtin name; an unknown name makes the indexer throw
				// KeyNotFoundException.
				_mode = s_builtinModes[s.Read<string>(node)]._mode;
				return;
			}
			// Otherwise reads the Serial-marked properties reflectively and keeps only the packed
			// word of the result.
			_mode = s.ReflectiveRead<StencilBufferMode>(node)._mode;
		}

		#endregion

		#region Methods

		#region Equals

		public bool Equals(StencilBufferMode other)
		{
			return _mode == other._mode;
		}

		public override bool Equals(Object obj)
		{
			if (obj == null)
				return false;
			return (obj is StencilBufferMode && Equals((StencilBufferMode)obj));
		}

		public override int GetHashCode()
		{
			// unchecked reinterprets the bits, so a word such as 0xFF000000 hashes to a negative
			// int instead of throwing in a checked context.
			return unchecked((Int32)_mode);
		}

		#endregion // Equals

		public override string ToString()
		{
			return String.Format("TestMask: {0}, WriteMask: {1}, Reference: {2}, Comparison: {3}, Modification: {4}",
				TestMask, WriteMask, Reference, Comparison, Modification);
		}

		#region Serialization

		void Halfling.Serialization.Base.IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
		{
			writer.Write(_mode);
		}

		void Halfling.Serialization.Base.IBaseSerializable<ObjectBitsSerializer, Halfling.ObjectBits.OBNode>.WriteTo(ObjectBitsSerializer s, Halfling.ObjectBits.OBNode node, ProgressTracker progressTracker)
		{
			using (BinaryWriter writer = node.GetDataWriter())
				writer.Write(_mode);
		}

		void Halfling.Serialization.Base.IBaseSerializable<ObjectTextSerializer, Halfling.ObjectText.IOTNode>.WriteTo(ObjectTextSerializer s, Halfling.ObjectText.IOTNode node, ProgressTracker progressTracker)
		{
			if (node is Halfling.ObjectText.OTFieldNode || node is Halfling.ObjectText.OTVoidNode)
			{
				// Only field or void nodes take the short name form, and the lookup compares whole
				// packed words.
				if (s_builtinModes.Values.Contains(this))
				{
					// A lambda inside a struct cannot capture this, so the value is copied to a
					// local first.
					StencilBufferMode sbm = this;
					// If several names share one mode, the first in enumeration order is written.
					s.Write(node, s_builtinModes.First(kvp => kvp.Value == sbm).Key);
					return;
				}
			}
			// Modes not in the table, and any mode written into other node kinds, are written
			// property by property.
			s.ReflectiveWrite(node, this);
		}

		#endregion // Serialization

		#region Operators

		public static bool operator ==(StencilBufferMode sbm1, StencilBufferMode sbm2)
		{
			return sbm1.Equals(sbm2);
		}

		public static bool operator !=(StencilBufferMode sbm1, StencilBufferMode sbm2)
		{
			return !sbm1.Equals(sbm2);
		}

		/// <summary>
		/// Exposes the raw packed word; for example, Disabled converts to 0x07000000.
		/// </summary>
		public static explicit operator uint(StencilBufferMode sbm)
		{
			return sbm._mode;
		}

		#endregion // Operators

		#endregion // Methods
	}
}
