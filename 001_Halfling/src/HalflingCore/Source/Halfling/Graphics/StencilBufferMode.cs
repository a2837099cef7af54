using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectBits;

namespace Halfling.Graphics
{
	/// <summary>
	/// Provides information on how to use the stencil buffer.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial struct StencilBufferMode : IBinarySerializable, IBinaryContentDeserializable, IObjectTextSerializable, IObjectTextContentDeserializable, IObjectBitsSerializable, IObjectBitsContentDeserializable
	{
		// Bits 0..7: 8-bit unsigned integer; the 1-bit mask to apply to stencil values before test
		// Bits 8..15: 8-bit unsigned integer; the 1-bit mask to apply to stencil values before write
		// Bits 16..23: 8-bit unsigned integer; the reference value to compare against
		// Bits 24..27: 4-bit StencilComparison; the function to compare stencil values
		// Bits 28..31: 4-bit StencilModification; what modification should be done on the stencil buffer

		// Mode bit-layout
		const uint MODE_TEST_MASK_MASK = 0x_00000000_000000FF;
		const uint MODE_WRITE_MASK_MASK = 0x_00000000_0000FF00;
		const int MODE_REFERENCE_OFFSET = 16;
		const uint MODE_REFERENCE_MASK = 0x_00000000_00FF0000;
		const int MODE_COMPARISON_OFFSET = 24;
		const uint MODE_COMPARISON_MASK = 0x_00000000_0F000000;
		const int MODE_MODIFICATION_OFFSET = 28;
		const uint MODE_MODIFICATION_MASK = 0x_00000000_F0000000;

		static StencilBufferMode()
		{
			Disabled = new StencilBufferMode(0x_00, 0x_00, 0x_00, StencilComparison.AlwaysPass, StencilModification.None);

			s_builtinModes = new Dictionary<string, StencilBufferMode>(StringComparer.OrdinalIgnoreCase);
			var type = typeof(StencilBufferMode);
			foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public))
			{
				if (field.FieldType == type)
					s_builtinModes.Add(field.Name, (StencilBufferMode)field.GetValue(null));
			}
		}

		/// <summary>
		/// Constructs a <see cref="StencilBufferMode"/> based on the specified parameters.
		/// </summary>
		/// <param name="testMask">The 1-bit masks (0..255) that are applied before the stencil test.</param>
		/// <param name="writeMask">The 1-bit masks (0..255) that are applied before writing to the stencil buffer.</param>
		/// <param name="reference">The reference value to compare against masked buffer values.</param>
		/// <param name="comparison">The comparison to perform the stencil test.</param>
		/// <param name="modification">The method of modification to use when a pixel passes or fails the depth test.</param>
		public StencilBufferMode(byte testMask, byte writeMask, byte reference,
			StencilComparison comparison, StencilModification modification)
		{
			_mode = 0;

			TestMask = testMask;
			WriteMask = writeMask;
			Reference = reference;
			Comparison = comparison;
			Modification = modification;
		}



		#region Properties

		/// <summary>
		/// Gets or sets a mask that is applied to stencil values before the stencil test.
		/// </summary>
		[Serialize(Optional = true, DefaultValue = (byte)255)]
		public byte TestMask
		{
			get => (byte)_mode;
			set
			{
				_mode &= ~MODE_TEST_MASK_MASK;
				_mode |= value;
			}
		}

		/// <summary>
		/// Gets or sets a mask that is applied to stencil values before writing to the stencil buffer.
		/// </summary>
		[Serialize(Optional = true, DefaultValue = (byte)255)]
		public byte WriteMask
		{
			get => (byte)(_mode >> 8);
			set
			{
				_mode &= ~MODE_WRITE_MASK_MASK;
				_mode |= ((uint)value << 8);
			}
		}

		/// <summary>
		/// Gets or sets the reference value to compare against masked buffer values.
		/// </summary>
		[Serialize(Optional = true, DefaultValue = (byte)0)]
		public byte Reference
		{
			get => (byte)(_mode >> MODE_REFERENCE_OFFSET);
			set
			{
				_mode &= ~MODE_REFERENCE_MASK;
				_mode |= ((uint)value << MODE_REFERENCE_OFFSET);
			}
		}

		/// <summary>
		/// Gets or sets the comparison function to perform the stencil test.
		/// </summary>
		public StencilComparison Comparison
		{
			get => (StencilComparison)(byte)((_mode & MODE_COMPARISON_MASK) >> MODE_COMPARISON_OFFSET);
			set
			{
				if (!Enum.IsDefined(typeof(StencilComparison), value))
					throw new InvalidEnumArgumentException(nameof(value), (byte)value, typeof(StencilComparison));
				_mode &= ~MODE_COMPARISON_MASK;
				_mode |= (((uint)(byte)value) << MODE_COMPARISON_OFFSET);
			}
		}

		/// <summary>
		/// Gets or sets a method to modify the stencil buffer based on the outcome of the stencil and depth tests.
		/// </summary>
		public StencilModification Modification
		{
			get => (StencilModification)(byte)((_mode & MODE_MODIFICATION_MASK) >> MODE_MODIFICATION_OFFSET);
			set
			{
				if (!Enum.IsDefined(typeof(StencilModification), value))
					throw new InvalidEnumArgumentException(nameof(value), (byte)value, typeof(StencilModification));
				_mode &= ~MODE_MODIFICATION_MASK;
				_mode |= (((uint)(byte)value) << MODE_MODIFICATION_OFFSET);
			}
		}

		#endregion



		#region Casting

		/// <summary>
		/// Explicitly casts a <see cref="StencilBufferMode"/> to an unsigned int.
		/// The value returned is valid in the Direct3D API.
		/// </summary>
		/// <param name="sbm"></param>
		/// <returns></returns>
		public static explicit operator uint(StencilBufferMode sbm) => sbm._mode;

		#endregion



		#region Comparison

		/// <summary>
		/// Determines whether this instance and another specified StencilBufferMode instance have the same value.
		/// </summary>
		/// <param name="other">The StencilBufferMode to compare to this instance.</param>
		public bool Equals(StencilBufferMode other) => _mode == other._mode;

		/// <summary>
		/// Determines whether this instance and a specified object have the same value.
		/// </summary>
		/// <param name="obj">The object to compare to this instance. If this is not a <see cref="StencilBufferMode"/>, the method returns false.</param>
		/// <returns>true if the value of the value parameter is the same as the value of this instance; otherwise, false.</returns>
		public override bool Equals(object obj) => obj is StencilBufferMode other && Equals(other);

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode() => (int)_mode;

		/// <summary>
		/// Determines whether two StencilBufferMode objects have the same value.
		/// </summary>
		/// <param name="sbm1">The left StencilBufferMode to compare.</param>
		/// <param name="sbm2">The right StencilBufferMode to compare.</param>
		public static bool operator ==(StencilBufferMode sbm1, StencilBufferMode sbm2) => sbm1.Equals(sbm2);

		/// <summary>
		/// Determines whether two StencilBufferMode objects have unequal values.
		/// </summary>
		/// <param name="sbm1">The left StencilBufferMode to compare.</param>
		/// <param name="sbm2">The right StencilBufferMode to compare.</param>
		public static bool operator !=(StencilBufferMode sbm1, StencilBufferMode sbm2) => !sbm1.Equals(sbm2);
		#endregion



		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns></returns>
		public override string ToString() => $"{nameof(TestMask)}: {TestMask}, {nameof(WriteMask)}: {WriteMask}, " +
				$"{nameof(Reference)}: {Reference}, {nameof(Comparison)}: {Comparison}, {nameof(Modification)}: {Modification}";



		void IBaseSerializable<BinarySerializer, System.IO.BinaryWriter>.WriteTo(BinarySerializer s, System.IO.BinaryWriter writer, ProgressTracker progressTracker) => writer.Write(_mode);
		void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker)
		{
			using (var writer = node.GetDataWriter())
				writer.Write(_mode);
		}

		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			if (node is OTFieldNode || node is OTVoidNode)
			{
				if (s_builtinModes.Values.Contains(this))
				{
					StencilBufferMode sbm = this;
					s.Write(node, s_builtinModes.First(kvp => kvp.Value == sbm).Key);
					return;
				}
			}

			s.ReflectiveWrite(node, this);
		}



		void IBaseContentDeserializable<BinarySerializer, System.IO.BinaryReader>.ReadContentFrom(BinarySerializer s, System.IO.BinaryReader source, ProgressTracker progressTracker) => _mode = source.ReadUInt32();
		void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker)
		{
			using (var reader = source.GetDataReader())
				_mode = reader.ReadUInt32();
		}

		void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker)
		{
			//Method 1: check for a predefined StencilBufferMode
			if (source is OTFieldNode)
				_mode = s_builtinModes[s.Read<string>(source)]._mode;
			else
			{
				// Boxing optimization: Box only once to avoid double boxing on the ReflectiveRead
				object thisBoxed = default(StencilBufferMode);
				s.ReflectiveRead(source, thisBoxed, false);
				_mode = ((StencilBufferMode)thisBoxed)._mode;
			}
		}
	}
}
