using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Halfling.Mathematics;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
	/// <summary>
	/// Represents how the stencil buffer is to be tested and modified by a DynamicShader.
	/// Unfortunetly not all of the .NET languages known to Halfling version 2 suppport 64-bit integers, neccessitating the API.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	public partial struct StencilBufferMode : IBinarySerializable, IObjectTextSerializable
	{
		#region Private Fields

		// Binary mode of converting this struct to uint 1 byte at a time:
		//  TestMask
		//  WriteMask
		//  Reference
		//  Comparison (4 bits)
		//  Modification (4 bits)
		uint _mode;

		// A lot of manual bitflag manipulation - for speed reasons.

		// Masks.
		const uint MODE_TESTMASK_MASK = (1 << 8) - 1,
		           MODE_WRITEMASK_MASK = MODE_TESTMASK_MASK << 8,
		           MODE_REFERENCE_MASK = MODE_WRITEMASK_MASK << 8,
		           MODE_COMPARISON_MASK = (1 << 4) - 1 << 24,
		           MODE_MODIFICATION_MASK = MODE_COMPARISON_MASK << 4;

		// Offsets.
		const byte MODE_REFERENCE_OFFSET = 16,
		           MODE_COMPARISON_OFFSET = 24,
		           MODE_MODIFICATION_OFFSET = 28;

		#endregion

		#region Public Properties

		#region StencilBufferMode Properties

		/// <summary>
		/// Gets or sets the StencilTestMask to and from this StencilBufferMode.
		/// </summary>
		[Serial(Optional = true, DefaultValue = (byte) 0xFF)]
		public byte TestMask
		{
			get { return (byte) this._mode; }
			set
			{
				unchecked
				{
					// Clear all bits of _mode except TestMask.
					this._mode &= ~MODE_TESTMASK_MASK;

					// ORs value into _mode to set it.
					this._mode |= value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the StencilWriteMask to and from this StencilBufferMode.
		/// </summary>
		[Serial(Optional = true, DefaultValue = (byte) 0xFF)]
		public byte WriteMask
		{
			get { return (byte) (this._mode >> 8); }
			set
			{
				unchecked
				{
					// Clear all bits of _mode except WriteMask.
					this._mode &= ~MODE_WRITEMASK_MASK;

					// ORs value into _mode to set it.
					this._mode |= (uint) value << 8;
				}
			}
		}
		/// <summary>
		/// Gets or sets the StencilReference to and from this StencilBufferMode.
		/// </summary>
		[Serial(Optional = true, DefaultValue = (byte) 0)]
		public byte Reference
		{
			get { return (byte) (this._mode >> MODE_REFERENCE_OFFSET); }
			set
			{
				unchecked
				{
					// Clear all bits of _mode except Reference.
					this._mode &= ~MODE_REFERENCE_MASK;

					// ORs value into _mode to set it.
					this._mode |= (uint) value << MODE_REFERENCE_OFFSET;
				}
			}
		}
		/// <summary>
		/// Gets or sets the StencilComparison to and from this StencilBufferMode.
		/// </summary>
		public StencilComparison Comparison
		{
			get { return (StencilComparison) (byte) ((this._mode & MODE_COMPARISON_MASK) >> MODE_COMPARISON_OFFSET); }
			set
			{
				if (!Enum.IsDefined(typeof(StencilComparison), value))
					throw new InvalidEnumArgumentException(nameof(value), (byte) value, typeof(StencilComparison));

				unchecked
				{
					// Clear all bits of _mode except Comparison.
					this._mode &= ~MODE_COMPARISON_MASK;

					// ORs value into _mode to set it.
					this._mode |= (uint) ((byte) value) << MODE_COMPARISON_OFFSET;
				}
			}
		}
		/// <summary>
		/// Gets or sets the StencilModification to and from this StencilBufferMode.
		/// </summary>
		public StencilModification Modification
		{
			get { return (StencilModification) (byte) ((this._mode & MODE_MODIFICATION_MASK) >> MODE_MODIFICATION_OFFSET); }
			set
			{
				if (!Enum.IsDefined(typeof(StencilModification), value))
					throw new InvalidEnumArgumentException(nameof(value), (byte) value, typeof(StencilModification));

				unchecked
				{
					// Clear all bits of _mode except Modification.
					this._mode &= ~MODE_MODIFICATION_MASK;

					// ORs value into _mode to set it.
					this._mode |= (uint) ((byte) value) << MODE_MODIFICATION_OFFSET;
				}
			}
		}

		#endregion

		#endregion
		#region Public Constructors

		static StencilBufferMode()
		{
			// Initialize the unchanging field Disabled.
			Disabled = new StencilBufferMode(0x00, 0x00, 0x00, StencilComparison.Never, StencilModification.Keep);

			// Initialize s_builtinModes.
			s_builtinModes = new Dictionary<string, StencilBufferMode>(StringComparer.OrdinalIgnoreCase);

			// Find all public static StencilBufferModes in a clever way and put them in the Dictionary.
			var type = typeof(StencilBufferMode);
			foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (field.FieldType == type)
					s_builtinModes.Add(field.Name, (StencilBufferMode) field.GetValue(null));
			}
		}
		/// <summary>
		/// Constructs a StencilBufferMode.
		/// </summary>
		public StencilBufferMode(byte testMask, byte writeMask, byte reference, StencilComparison comparison, StencilModification modification)
		{
			this._mode = 0;

			// Use StencilBufferMode properties to set values by reference.
			TestMask = testMask;
			WriteMask = writeMask;
			Reference = reference;
			Comparison = comparison;
			Modification = modification;
			// No need for errors; all bits are preserved when another uint is bit-ored in.
		}

		public StencilBufferMode(BinarySerializer s, BinaryReader reader)
		{
			this._mode = reader.ReadUInt32();
		}
		public StencilBufferMode(ObjectTextSerializer s, INode node)
		{
			if (node is Field)
				_mode = s_builtinModes[s.Read<string>(node)]._mode;
			else
				_mode = s.ReflectiveRead<StencilBufferMode>(node)._mode;
		}

		#endregion

		#region Public Methods

		#region Object Overriden Methods

		/// <summary>
		/// Compares two StencilBufferModes.
		/// </summary>
		public bool Equals(StencilBufferMode other)
		{
			return this._mode == other._mode;
		}

		/// <summary>
		/// Compares this StencilBufferMode to another shader state object.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			return obj is StencilBufferMode && Equals((StencilBufferMode) obj);
		}
		/// <summary>
		/// Gets the hash code for this StencilBufferMode.
		/// In this case the hash code is the underlying unsigned int.
		/// </summary>
		public override int GetHashCode()
		{
			return (int) this._mode;
		}
		/// <summary>
		/// Returns a one-line string in the form: "TestMask: {0}, WriteMask: {1}, Reference: {2}, Comparison: {3}, Modification: {4}".
		/// </summary>
		public override string ToString()
		{
			return string.Format("TestMask: {0}, WriteMask: {1}, Reference: {2}, Comparison: {3}, Modification: {4}", TestMask, WriteMask, Reference, Comparison, Modification);
		}

		#endregion

		void IBinarySerializable.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
		{
			writer.Write(this._mode);
		}


		void IObjectTextSerializable.WriteTo(ObjectTextSerializer s, INode node, ProgressTracker progressTracker)
		{
			if (node is Field || node is Dummy)
				if (s_builtinModes.Values.Contains(this))
				{
					var sbm = this;
					s.Write(node, s_builtinModes.First(kvp => kvp.Value == sbm).Key);
					return;
				}


			s.ReflectiveWrite(node, this);
		}
		#region Static

		#region Operators
		/// <summary>
		/// Tests whether two StencilBufferModes are equivalent.
		/// </summary>
		/// <param name="sbm1">The first StencilBufferMode.</param>
		/// <param name="sbm2">The second StencilBufferMode.</param>
		public static bool operator ==(StencilBufferMode sbm1, StencilBufferMode sbm2)
		{
			return sbm1.Equals(sbm2);
		}
		/// <summary>
		/// Tests whether two StencilBufferModes are not equivalent.
		/// </summary>
		/// <param name="sbm1">The first StencilBufferMode.</param>
		/// <param name="sbm2">The second StencilBufferMode.</param>
		public static bool operator !=(StencilBufferMode sbm1, StencilBufferMode sbm2)
		{
			return !sbm1.Equals(sbm2);
		}

		/// <summary>
		/// Converts a StencilBufferMode to an unsigned integer, discarding no information.
		/// </summary>
		public static explicit operator uint(StencilBufferMode sbm)
		{
			return sbm._mode;
		}
		#endregion

		#endregion

		#endregion
	}
}
