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
	/// Represents how a DynamicTarget is to blend its backbuffer with pixel colors output by a DynamicShader.
	/// Unfortunetly not all of the .NET languages known to Halfling version 2 suppport 64-bit integers, neccessitating the API.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	public partial struct TargetBlendMode : IBinarySerializable, IObjectTextSerializable
	{
		#region Private Fields

		// Binary mode of converting this struct to uint in a combination of endians:
		//  SourceRgbFactor (4 bits)
		//  DestRgbFactor (4 bits)
		//  RgbOperator (4 bits)

		//  SourceAlphaFactor (4 bits)
		//  DestAlphaFactor (4 bits)
		//  AlphaOperator (4 bits)

		//  ChannelWriteMask (4 bits)
		uint _mode;

		// A lot of manual bitflag manipulation - for speed reasons.

		// Masks.
		const uint MODE_SOURCERGBFACTOR_MASK = (1 << 4) - 1,
		           MODE_DESTRGBFACTOR_MASK = MODE_SOURCERGBFACTOR_MASK << 4,
		           MODE_RGBOPERATOR_MASK = MODE_DESTRGBFACTOR_MASK << 4,
		           MODE_SOURCEALPHAFACTOR_MASK = MODE_RGBOPERATOR_MASK << 4,
		           MODE_DESTALPHAFACTOR_MASK = MODE_SOURCEALPHAFACTOR_MASK << 4,
		           MODE_ALPHAOPERATOR_MASK = MODE_DESTALPHAFACTOR_MASK << 4,
		           MODE_CHANNELMASK_MASK = (1 << 4) - 1 << 24;

		// Offsets.
		const byte MODE_SOURCEALPHAFACTOR_OFFSET = 12,
		           MODE_DESTALPHAFACTOR_OFFSET = 16,
		           MODE_ALPHAOPERATOR_OFFSET = 20,
		           MODE_CHANNELMASK_OFFSET = 24;

		#endregion

		#region Public Properties

		#region TargetBlendMode Properties

		/// <summary>
		/// Gets or sets the rgb portion of the source blend factor.
		/// </summary>
		public BlendFactor SourceRgbFactor
		{
			get { return (BlendFactor) (byte) (this._mode & MODE_SOURCERGBFACTOR_MASK); }
			set
			{
				if (!Enum.IsDefined(typeof(BlendFactor), value))
					throw new InvalidEnumArgumentException(nameof(value), (byte) value, typeof(BlendFactor));

				unchecked
				{
					// Clear all bits of _mode except SourceRgbFactor.
					this._mode &= ~MODE_SOURCERGBFACTOR_MASK;

					// ORs value into _mode to set it.
					this._mode |= (byte) value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the rgb portion of the destination blend factor.
		/// </summary>
		public BlendFactor DestRgbFactor
		{
			get { return (BlendFactor) (byte) ((this._mode & MODE_DESTRGBFACTOR_MASK) >> 4); }
			set
			{
				if (!Enum.IsDefined(typeof(BlendFactor), value))
					throw new InvalidEnumArgumentException(nameof(value), (byte) value, typeof(BlendFactor));

				unchecked
				{
					// Clear all bits of _mode except DestRgbFactor.
					this._mode &= ~MODE_DESTRGBFACTOR_MASK;

					// ORs value into _mode to set it.
					this._mode |= (uint) ((byte) value) << 4;
				}
			}
		}
		/// <summary>
		/// Gets or sets the rgb portion of the blend operator.
		/// </summary>
		public BlendOperator RgbOperator
		{
			get { return (BlendOperator) (byte) ((this._mode & MODE_RGBOPERATOR_MASK) >> 8); }
			set
			{
				if (!Enum.IsDefined(typeof(BlendOperator), value))
					throw new InvalidEnumArgumentException(nameof(value), (byte) value, typeof(BlendOperator));

				unchecked
				{
					// Clear all bits of _mode except RgbOperator.
					this._mode &= ~MODE_RGBOPERATOR_MASK;

					// ORs value into _mode to set it.
					this._mode |= (uint) ((byte) value) << 8;
				}
			}
		}
		/// <summary>
		/// Gets or sets the alpha portion of the source blend factor.
		/// </summary>
		public BlendFactor SourceAlphaFactor
		{
			get { return (BlendFactor) (byte) ((this._mode & MODE_SOURCEALPHAFACTOR_MASK) >> MODE_SOURCEALPHAFACTOR_OFFSET); }
			set
			{
				if (!Enum.IsDefined(typeof(BlendFactor), value))
					throw new InvalidEnumArgumentException(nameof(value), (byte) value, typeof(BlendFactor));


				if (value == BlendFactor.SourceColor || value == BlendFactor.InverseSourceColor || value == BlendFactor.DestColor ||
					value == BlendFactor.InverseDestColor)
					throw new ArgumentException("Cannot use a *Color BlendFactor with SourceAlphaFactor or DestAlphaFactor.", "value");

				unchecked
				{
					// Clear all bits of _mode except SourceAlphaFactor.
					this._mode &= ~MODE_SOURCEALPHAFACTOR_MASK;

					// ORs value into _mode to set it.
					this._mode |= ((uint) (byte) value) << MODE_SOURCEALPHAFACTOR_OFFSET;
				}
			}
		}
		/// <summary>
		/// Gets or sets the alpha portion of the destination blend factor.
		/// </summary>
		public BlendFactor DestAlphaFactor
		{
			get { return (BlendFactor) (byte) ((this._mode & MODE_DESTALPHAFACTOR_MASK) >> MODE_DESTALPHAFACTOR_OFFSET); }
			set
			{
				if (!Enum.IsDefined(typeof(BlendFactor), value))
					throw new InvalidEnumArgumentException(nameof(value), (byte) value, typeof(BlendFactor));


				if (value == BlendFactor.SourceColor || value == BlendFactor.InverseSourceColor || value == BlendFactor.DestColor ||
					value == BlendFactor.InverseDestColor)
					throw new ArgumentException("Cannot use a *Color BlendFactor with SourceAlphaFactor or DestAlphaFactor.", "value");

				unchecked
				{
					// Clear all bits of _mode except DestAlphaFactor.
					this._mode &= ~MODE_DESTALPHAFACTOR_MASK;

					// ORs value into _mode to set it.
					this._mode |= (uint) ((byte) value) << MODE_DESTALPHAFACTOR_OFFSET;
				}
			}
		}
		/// <summary>
		/// Gets or sets the alpha portion of the blend operator.
		/// </summary>
		public BlendOperator AlphaOperator
		{
			get { return (BlendOperator) (byte) ((this._mode & MODE_ALPHAOPERATOR_MASK) >> MODE_ALPHAOPERATOR_OFFSET); }
			set
			{
				if (!Enum.IsDefined(typeof(BlendOperator), value))
					throw new InvalidEnumArgumentException(nameof(value), (byte) value, typeof(BlendOperator));

				unchecked
				{
					// Clear all bits of _mode except AlphaOperator.
					this._mode &= ~MODE_ALPHAOPERATOR_MASK;

					// ORs value into _mode to set it.
					this._mode |= (uint) ((byte) value) << MODE_ALPHAOPERATOR_OFFSET;
				}
			}
		}
		/// <summary>
		/// Gets or sets the channel write mask.
		/// </summary>
		public ChannelMask ChannelWriteMask
		{
			get { return (ChannelMask) (byte) ((this._mode & MODE_CHANNELMASK_MASK) >> MODE_CHANNELMASK_OFFSET); }
			set
			{
				unchecked
				{
					// Clear all bits of _mode except ChannelWriteMask.
					this._mode &= ~MODE_CHANNELMASK_MASK;

					// ORs value into _mode to set it.
					this._mode |= (uint) ((byte) value) << MODE_CHANNELMASK_OFFSET;
				}
			}
		}

		#endregion

		#endregion

		#region Public Constructors

		static TargetBlendMode()
		{
			// Initialize the unchanging fields AlphaBlend etc.
			AlphaBlend = new TargetBlendMode(BlendFactor.SourceAlpha, BlendFactor.InverseSourceAlpha, BlendOperator.Add,
				BlendFactor.InverseDestAlpha, BlendFactor.One, BlendOperator.Add, ChannelMask.RGBA);
			AlphaBlendPreMultiplied = new TargetBlendMode(BlendFactor.One, BlendFactor.InverseSourceAlpha, BlendOperator.Add,
				BlendFactor.InverseDestAlpha, BlendFactor.One, BlendOperator.Add, ChannelMask.RGBA);

			ReplaceNoBlend = new TargetBlendMode(BlendFactor.One, BlendFactor.Zero, BlendOperator.Add, BlendFactor.One, BlendFactor.Zero,
				BlendOperator.Add, ChannelMask.RGBA);
			Add = new TargetBlendMode(BlendFactor.One, BlendFactor.One, BlendOperator.Add, BlendFactor.One, BlendFactor.One,
				BlendOperator.Add, ChannelMask.RGBA);
			SubtractSourceFromDest = new TargetBlendMode(BlendFactor.One, BlendFactor.One, BlendOperator.Subtract, BlendFactor.One, BlendFactor.One,
				BlendOperator.Subtract, ChannelMask.RGBA);
			SubtractDestFromSource = new TargetBlendMode(BlendFactor.One, BlendFactor.One, BlendOperator.ReverseSubtract, BlendFactor.One,
				BlendFactor.One, BlendOperator.ReverseSubtract, ChannelMask.RGBA);

			Multiply = new TargetBlendMode(BlendFactor.DestColor, BlendFactor.Zero, BlendOperator.Add, BlendFactor.DestAlpha, BlendFactor.Zero,
				BlendOperator.Add, ChannelMask.RGBA);

			Min = new TargetBlendMode(BlendFactor.One, BlendFactor.One, BlendOperator.Min, BlendFactor.One, BlendFactor.One,
				BlendOperator.Min, ChannelMask.RGBA);
			Max = new TargetBlendMode(BlendFactor.One, BlendFactor.One, BlendOperator.Max, BlendFactor.One, BlendFactor.One,
				BlendOperator.Max, ChannelMask.RGBA);

			DisableWriting = new TargetBlendMode(BlendFactor.Zero, BlendFactor.Zero, BlendOperator.Add, BlendFactor.Zero, BlendFactor.Zero,
				BlendOperator.Add, ChannelMask.None);


			// Initialize s_builtinModes.
			s_builtinModes = new Dictionary<string, TargetBlendMode>(StringComparer.OrdinalIgnoreCase);

			// Find all public static TargetBlendModes in a clever way and put them in the Dictionary.
			var type = typeof(TargetBlendMode);
			foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (field.FieldType == type)
					s_builtinModes.Add(field.Name, (TargetBlendMode) field.GetValue(null));
			}
		}
		/// <summary>
		/// Constructs a TargetBlendMode.
		/// </summary>
		public TargetBlendMode(BlendFactor sourceRgbFactor, BlendFactor destRgbFactor, BlendOperator rgbOperator, BlendFactor sourceAlphaFactor,
			BlendFactor destAlphaFactor, BlendOperator alphaOperator, ChannelMask channelWriteMask)
		{
			this._mode = 0;

			// Use TargetBlendMode properties to set values by reference.
			SourceRgbFactor = sourceRgbFactor;
			DestRgbFactor = destRgbFactor;
			RgbOperator = rgbOperator;
			SourceAlphaFactor = sourceAlphaFactor;
			DestAlphaFactor = destAlphaFactor;
			AlphaOperator = alphaOperator;
			ChannelWriteMask = channelWriteMask;
			// No need for errors; all bits are preserved when another TargetBlendMode is bit-ored in.
		}

		public TargetBlendMode(BinarySerializer s, BinaryReader reader)
		{
			this._mode = reader.ReadUInt32();
		}
		public TargetBlendMode(ObjectTextSerializer s, INode node)
		{
			if (node is Field)
				_mode = s_builtinModes[s.Read<string>(node)]._mode;
			else
				_mode = s.ReflectiveRead<TargetBlendMode>(node)._mode;
		}

		#endregion

		#region Public Methods

		#region Object Overriden Methods

		/// <summary>
		/// Compares two TargetBlendModes.
		/// </summary>
		public bool Equals(TargetBlendMode other)
		{
			return this._mode == other._mode;
		}

		/// <summary>
		/// Compares this TargetBlendMode to another shader state object.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			return obj is TargetBlendMode && Equals((TargetBlendMode) obj);
		}
		/// <summary>
		/// Gets the hash code for this TargetBlendMode.
		/// In this case the hash code is the underlying unsigned int.
		/// </summary>
		public override int GetHashCode()
		{
			return (int) this._mode;
		}
		/// <summary>
		/// Returns a one-line string in the form: "SourceRgbFactor: {0}, DestRgbFactor: {1}, RgbOperator: {2},  SourceAlphaFactor: {3}, DestAlphaFactor: {4}, AlphaOperator: {5}, ChannelWriteMask: {6}".
		/// </summary>
		public override string ToString()
		{
			return string.Format("SourceRgbFactor: {0}, DestRgbFactor: {1}, RgbOperator: {2}, " + "SourceAlphaFactor: {3}, DestAlphaFactor: {4}, AlphaOperator: {5}, ChannelWriteMask: {6}", SourceRgbFactor, DestRgbFactor, RgbOperator, SourceAlphaFactor, DestAlphaFactor, AlphaOperator, ChannelWriteMask);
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
					var tbm = this;
					s.Write(node, s_builtinModes.First(kvp => kvp.Value == tbm).Key);
					return;
				}


			s.ReflectiveWrite(node, this);
		}

		#region Static

		#region Operators
		/// <summary>
		/// Tests whether two TargetBlendModes are equivalent.
		/// </summary>
		/// <param name="tbm1">The first TargetBlendMode.</param>
		/// <param name="tbm2">The second TargetBlendMode.</param>
		public static bool operator ==(TargetBlendMode tbm1, TargetBlendMode tbm2)
		{
			return tbm1.Equals(tbm2);
		}
		/// <summary>
		/// Tests whether two TargetBlendModes are not equivalent.
		/// </summary>
		/// <param name="tbm1">The first TargetBlendMode.</param>
		/// <param name="tbm2">The second TargetBlendMode.</param>
		public static bool operator !=(TargetBlendMode tbm1, TargetBlendMode tbm2)
		{
			return !tbm1.Equals(tbm2);
		}

		/// <summary>
		/// Converts a TargetBlendMode to an unsigned integer, discarding no information.
		/// </summary>
		public static explicit operator uint(TargetBlendMode tbm)
		{
			return tbm._mode;
		}
		#endregion

		#endregion

		#endregion
	}
}
