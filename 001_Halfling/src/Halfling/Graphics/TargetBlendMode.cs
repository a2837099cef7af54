using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Halfling.Graphics;

/// <summary>
/// Describes how two <see cref="Target"/>s are to be blended in an <see cref="IGraphicsAPI"/>
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[StructLayout(LayoutKind.Explicit, Size = sizeof(uint))]
public partial struct TargetBlendMode :
	IBinarySerializable,
	IBinaryContentDeserializable
{
	private const uint MODE_SOURCERGBFACTOR_MASK = 0x0000000Fu;
	private const uint MODE_DESTRGBFACTOR_MASK = 0x000000F0u;
	private const int MODE_DESTRGBFACTOR_OFFSET = 4;
	private const uint MODE_RGBOPERATOR_MASK = 0x00000F00u;
	private const int MODE_RGBOPERATOR_OFFSET = 8;
	private const uint MODE_SOURCEALPHAFACTOR_MASK = 0x0000F000u;
	private const int MODE_SOURCEALPHAFACTOR_OFFSET = 12;
	private const uint MODE_DESTALPHAFACTOR_MASK = 0x000F0000u;
	private const int MODE_DESTALPHAFACTOR_OFFSET = 16;
	private const uint MODE_ALPHAOPERATOR_MASK = 0x00F00000u;
	private const int MODE_ALPHAOPERATOR_OFFSET = 20;
	private const uint MODE_CHANNELMASK_MASK = 0x0F000000u;
	private const int MODE_CHANNELMASK_OFFSET = 24;

	/// <summary>
	/// Blends the source over the destination using the source's alpha.
	/// </summary>
	public static readonly TargetBlendMode AlphaBlend = new TargetBlendMode(BlendFactor.SourceAlpha, BlendFactor.InverseSourceAlpha, BlendOperator.Add, BlendFactor.InverseDestAlpha, BlendFactor.One, BlendOperator.Add, ChannelMask.All);
	/// <summary>
	/// Blends a source whose colors are premultiplied by alpha over the destination.
	/// </summary>
	public static readonly TargetBlendMode AlphaBlendPreMultiplied = new TargetBlendMode(BlendFactor.One, BlendFactor.InverseSourceAlpha, BlendOperator.Add, BlendFactor.InverseDestAlpha, BlendFactor.One, BlendOperator.Add, ChannelMask.All);
	/// <summary>
	/// Replaces the destination with the source without blending.
	/// </summary>
	public static readonly TargetBlendMode ReplaceNoBlend = new TargetBlendMode(BlendFactor.One, BlendFactor.Zero, BlendOperator.Add, BlendFactor.One, BlendFactor.Zero, BlendOperator.Add, ChannelMask.All);
	/// <summary>
	/// Adds the source to the destination.
	/// </summary>
	public static readonly TargetBlendMode Add = new TargetBlendMode(BlendFactor.One, BlendFactor.One, BlendOperator.Add, BlendFactor.One, BlendFactor.One, BlendOperator.Add, ChannelMask.All);
	/// <summary>
	/// Subtracts the source from the destination.
	/// </summary>
	public static readonly TargetBlendMode SubtractSourceFromDest = new TargetBlendMode(BlendFactor.One, BlendFactor.One, BlendOperator.SubtractSourceFromDest, BlendFactor.One, BlendFactor.One, BlendOperator.SubtractSourceFromDest, ChannelMask.All);
	/// <summary>
	/// Subtracts the destination from the source.
	/// </summary>
	public static readonly TargetBlendMode SubtractDestFromSource = new TargetBlendMode(BlendFactor.One, BlendFactor.One, BlendOperator.SubtractDestFromSource, BlendFactor.One, BlendFactor.One, BlendOperator.SubtractDestFromSource, ChannelMask.All);
	/// <summary>
	/// Multiplies the source with the destination.
	/// </summary>
	public static readonly TargetBlendMode Multiply = new TargetBlendMode(BlendFactor.DestColor, BlendFactor.Zero, BlendOperator.Add, BlendFactor.DestAlpha, BlendFactor.Zero, BlendOperator.Add, ChannelMask.All);
	/// <summary>
	/// Keeps the minimum of the source and destination.
	/// </summary>
	public static readonly TargetBlendMode Min = new TargetBlendMode(BlendFactor.One, BlendFactor.One, BlendOperator.Min, BlendFactor.One, BlendFactor.One, BlendOperator.Min, ChannelMask.All);
	/// <summary>
	/// Keeps the maximum of the source and destination.
	/// </summary>
	public static readonly TargetBlendMode Max = new TargetBlendMode(BlendFactor.One, BlendFactor.One, BlendOperator.Max, BlendFactor.One, BlendFactor.One, BlendOperator.Max, ChannelMask.All);
	/// <summary>
	/// Writes no color channels.
	/// </summary>
	public static readonly TargetBlendMode DisableWriting = new TargetBlendMode(BlendFactor.Zero, BlendFactor.Zero, BlendOperator.Add, BlendFactor.Zero, BlendFactor.Zero, BlendOperator.Add, ChannelMask.None);

	private static readonly Dictionary<string, TargetBlendMode> s_builtinModes = new Dictionary<string, TargetBlendMode>(StringComparer.OrdinalIgnoreCase);

	[FieldOffset(0)]
	private uint _mode;

	/// <summary>
	/// The <see cref="BlendFactor"/> to use for the source's RGB values.
	/// </summary>
	public BlendFactor SourceRgbFactor
	{
		get => (BlendFactor)(byte)(_mode & MODE_SOURCERGBFACTOR_MASK);
		set
		{
			if (!Enum.IsDefined(typeof(BlendFactor), value)) throw new InvalidEnumArgumentException(nameof(value), (int)(byte)value, typeof(BlendFactor));
			_mode &= ~MODE_SOURCERGBFACTOR_MASK;
			_mode |= (byte)value;
			Debug.Assert(value == SourceRgbFactor);
		}
	}
	/// <summary>
	/// The <see cref="BlendFactor"/> to use for the destination's RGB values.
	/// </summary>
	public BlendFactor DestRgbFactor
	{
		get => (BlendFactor)(byte)((_mode & MODE_DESTRGBFACTOR_MASK) >> MODE_DESTRGBFACTOR_OFFSET);
		set
		{
			if (!Enum.IsDefined(typeof(BlendFactor), value)) throw new InvalidEnumArgumentException(nameof(value), (int)(byte)value, typeof(BlendFactor));
			_mode &= ~MODE_DESTRGBFACTOR_MASK;
			_mode |= (uint)((byte)value << MODE_DESTRGBFACTOR_OFFSET);
			Debug.Assert(value == DestRgbFactor);
		}
	}
	/// <summary>
	/// The <see cref="BlendOperator"/> to use between the source and destination RGB values.
	/// </summary>
	public BlendOperator RgbOperator
	{
		get => (BlendOperator)(byte)((_mode & MODE_RGBOPERATOR_MASK) >> MODE_RGBOPERATOR_OFFSET);
		set
		{
			if (!Enum.IsDefined(typeof(BlendOperator), value)) throw new InvalidEnumArgumentException(nameof(value), (int)(byte)value, typeof(BlendOperator));
			_mode &= ~MODE_RGBOPERATOR_MASK;
			_mode |= (uint)((byte)value << MODE_RGBOPERATOR_OFFSET);
			Debug.Assert(value == RgbOperator);
		}
	}
	/// <summary>
	/// The <see cref="BlendFactor"/> to use for the source's Alpha value.
	/// </summary>
	public BlendFactor SourceAlphaFactor
	{
		get => (BlendFactor)(byte)((_mode & MODE_SOURCEALPHAFACTOR_MASK) >> MODE_SOURCEALPHAFACTOR_OFFSET);
		set
		{
			if (!Enum.IsDefined(typeof(BlendFactor), value)) throw new InvalidEnumArgumentException(nameof(value), (int)(byte)value, typeof(BlendFactor));
			if (value == BlendFactor.SourceColor || value == BlendFactor.InverseSourceColor || value == BlendFactor.DestColor || value == BlendFactor.InverseDestColor) throw new ArgumentException($"Cannot use a *Color {nameof(BlendFactor)} with {nameof(SourceAlphaFactor)} or {nameof(DestAlphaFactor)}.", nameof(value));
			_mode &= ~MODE_SOURCEALPHAFACTOR_MASK;
			_mode |= (uint)((byte)value << MODE_SOURCEALPHAFACTOR_OFFSET);
			Debug.Assert(value == SourceAlphaFactor);
		}
	}
	/// <summary>
	/// The <see cref="BlendFactor"/> to use for the destination's Alpha value.
	/// </summary>
	public BlendFactor DestAlphaFactor
	{
		get => (BlendFactor)(byte)((_mode & MODE_DESTALPHAFACTOR_MASK) >> MODE_DESTALPHAFACTOR_OFFSET);
		set
		{
			if (!Enum.IsDefined(typeof(BlendFactor), value)) throw new InvalidEnumArgumentException(nameof(value), (int)(byte)value, typeof(BlendFactor));
			if (value == BlendFactor.SourceColor || value == BlendFactor.InverseSourceColor || value == BlendFactor.DestColor || value == BlendFactor.InverseDestColor) throw new ArgumentException($"Cannot use a *Color {nameof(BlendFactor)} with {nameof(SourceAlphaFactor)} or {nameof(DestAlphaFactor)}.", nameof(value));
			_mode &= ~MODE_DESTALPHAFACTOR_MASK;
			_mode |= (uint)((byte)value << MODE_DESTALPHAFACTOR_OFFSET);
			Debug.Assert(value == DestAlphaFactor);
		}
	}
	/// <summary>
	/// The <see cref="BlendOperator"/> to use between the source and destination Alpha values.
	/// </summary>
	public BlendOperator AlphaOperator
	{
		get => (BlendOperator)(byte)((_mode & MODE_ALPHAOPERATOR_MASK) >> MODE_ALPHAOPERATOR_OFFSET);
		set
		{
			if (!Enum.IsDefined(typeof(BlendOperator), value)) throw new InvalidEnumArgumentException(nameof(value), (int)(byte)value, typeof(BlendOperator));
			_mode &= ~MODE_ALPHAOPERATOR_MASK;
			_mode |= (uint)((byte)value << MODE_ALPHAOPERATOR_OFFSET);
			Debug.Assert(value == AlphaOperator);
		}
	}
	/// <summary>
	/// The <see cref="ChannelMask"/> to use when writing pixel data; i.e. what color channels to write.
	/// </summary>
	public ChannelMask ChannelWriteMask
	{
		get => (ChannelMask)(byte)((_mode & MODE_CHANNELMASK_MASK) >> MODE_CHANNELMASK_OFFSET);
		set
		{
			_mode &= ~MODE_CHANNELMASK_MASK;
			_mode |= (uint)((byte)value << MODE_CHANNELMASK_OFFSET);
			Debug.Assert(value == ChannelWriteMask);
		}
	}

	static TargetBlendMode()
	{
		Type type = typeof(TargetBlendMode);
		foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public))
		{
			if (field.FieldType == type)
				s_builtinModes.Add(field.Name, (TargetBlendMode)field.GetValue(null)!);
		}
	}

	/// <summary>
	/// Creates a new <see cref="TargetBlendMode"/> with the specified parameters.
	/// </summary>
	/// <param name="sourceRgbFactor">The <see cref="BlendFactor"/> to use for the source's RGB values.</param>
	/// <param name="destRgbFactor">The <see cref="BlendFactor"/> to use for the destination's RGB values.</param>
	/// <param name="rgbOperator">The <see cref="BlendOperator"/> to use between the source and destination RGB values.</param>
	/// <param name="sourceAlphaFactor">The <see cref="BlendFactor"/> to use for the source's Alpha value.</param>
	/// <param name="destAlphaFactor">The <see cref="BlendFactor"/> to use for the destination's Alpha value.</param>
	/// <param name="alphaOperator">The <see cref="BlendOperator"/> to use between the source and destination Alpha values.</param>
	/// <param name="channelWriteMask">The <see cref="ChannelMask"/> to use when writing pixel data; i.e. what color channels to write.</param>
	public TargetBlendMode(BlendFactor sourceRgbFactor,
						   BlendFactor destRgbFactor,
						   BlendOperator rgbOperator,
						   BlendFactor sourceAlphaFactor,
						   BlendFactor destAlphaFactor,
						   BlendOperator alphaOperator,
						   ChannelMask channelWriteMask)
	{
		_mode = 0;
		SourceRgbFactor = sourceRgbFactor;
		DestRgbFactor = destRgbFactor;
		RgbOperator = rgbOperator;
		SourceAlphaFactor = sourceAlphaFactor;
		DestAlphaFactor = destAlphaFactor;
		AlphaOperator = alphaOperator;
		ChannelWriteMask = channelWriteMask;
	}

	/// <summary>
	/// Determines if this <see cref="TargetBlendMode"/> is equal to another.
	/// </summary>
	/// <param name="other">The other <see cref="TargetBlendMode"/>.</param>
	/// <returns><c>true</c> if equal, <c>false</c> otherwise.</returns>
	public bool Equals(TargetBlendMode other)
	{
		return _mode == other._mode;
	}
	/// <inheritdoc/>
	public override bool Equals(object? obj)
	{
		return obj is TargetBlendMode tbm
			? Equals(tbm)
			: false;
	}
	/// <summary>
	/// Determines if two <see cref="TargetBlendMode"/>s are equal.
	/// </summary>
	/// <param name="tbm1">The first <see cref="TargetBlendMode"/>.</param>
	/// <param name="tbm2">The second <see cref="TargetBlendMode"/>.</param>
	public static bool operator ==(TargetBlendMode tbm1, TargetBlendMode tbm2)
	{
		return tbm1.Equals(tbm2);
	}
	/// <summary>
	/// Determines if two <see cref="TargetBlendMode"/>s are NOT equal.
	/// </summary>
	/// <param name="tbm1">The first <see cref="TargetBlendMode"/>.</param>
	/// <param name="tbm2">The second <see cref="TargetBlendMode"/>.</param>
	public static bool operator !=(TargetBlendMode tbm1, TargetBlendMode tbm2)
	{
		return !tbm1.Equals(tbm2);
	}
	/// <inheritdoc/>
	public override int GetHashCode()
	{
		return (int)_mode;
	}

	/// <inheritdoc/>
	public override string ToString()
	{
		return $"{nameof(SourceRgbFactor)}: {SourceRgbFactor}, {nameof(DestRgbFactor)}: {DestRgbFactor}, {nameof(RgbOperator)}: {RgbOperator}, {nameof(SourceAlphaFactor)}: {SourceAlphaFactor}, {nameof(DestAlphaFactor)}: {DestAlphaFactor}, {nameof(AlphaOperator)}: {AlphaOperator}, {nameof(ChannelWriteMask)}: {ChannelWriteMask}";
	}

	/// <summary>
	/// Converts this <see cref="TargetBlendMode"/> to a <see cref="uint"/>.
	/// </summary>
	public static explicit operator uint(TargetBlendMode tbm)
	{
		return tbm._mode;
	}

	void IBaseSerializable<BinarySerializer, System.IO.BinaryWriter>.WriteTo(BinarySerializer s, System.IO.BinaryWriter writer, ProgressTracker? progressTracker)
	{
		writer.Write(_mode);
	}
	void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker? progressTracker)
	{
		using (System.IO.BinaryWriter writer = node.GetDataWriter())
			writer.Write(_mode);
	}
	void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker)
	{
		if ((node is OTFieldNode || node is OTVoidNode) && s_builtinModes.Values.Contains(this))
		{
			TargetBlendMode tbm = this;
			s.Write(node, s_builtinModes.First(kvp => kvp.Value == tbm).Key);
		}
		else
			s.ReflectiveWrite(node, this);
	}

	void IBaseContentDeserializable<BinarySerializer, System.IO.BinaryReader>.ReadContentFrom(BinarySerializer s, System.IO.BinaryReader source, ProgressTracker? progressTracker)
	{
		_mode = source.ReadUInt32();
	}
	void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker? progressTracker)
	{
		using (System.IO.BinaryReader reader = source.GetDataReader())
			_mode = reader.ReadUInt32();
	}
	void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker)
	{
		if (source is OTFieldNode fieldNode)
			_mode = s_builtinModes[s.Read<string>(fieldNode)]._mode;
		else
		{
			object tbmBoxed = default(TargetBlendMode);
			s.ReflectiveRead(source, tbmBoxed);
			_mode = ((TargetBlendMode)tbmBoxed)._mode;
		}
	}
}
