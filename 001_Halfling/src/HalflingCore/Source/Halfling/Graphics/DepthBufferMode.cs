using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Halfling.Graphics
{
	/// <summary>
	/// Provides information on how to use the depth buffer.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial struct DepthBufferMode : IBinarySerializable, IBinaryContentDeserializable, IObjectTextSerializable, IObjectTextContentDeserializable, IObjectBitsSerializable, IObjectBitsContentDeserializable
	{
		// Bit 0: TestingEnabled
		// Bit 1: WritingEnabled

		static DepthBufferMode()
		{
			Enabled =  new DepthBufferMode(true, true);
			Disabled = new DepthBufferMode(false, false);
			TestOnly = new DepthBufferMode(true, false);
			WriteOnly = new DepthBufferMode(false, true);

			s_builtinModes = new Dictionary<string, DepthBufferMode>(StringComparer.OrdinalIgnoreCase);
			var type = typeof(DepthBufferMode);
			foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public))
			{
				if (field.FieldType == type)
					s_builtinModes.Add(field.Name, (DepthBufferMode)field.GetValue(null));
			}
		}

		/// <summary>
		/// Constructs a <see cref="DepthBufferMode"/> based on the specified parameters.
		/// </summary>
		/// <param name="testingEnabled">Whether tests should be done to each pixel to determine whether to cull it.</param>
		/// <param name="writingEnabled">Whether to record the depth of each pixel that passes its depth test.</param>
		public DepthBufferMode(bool testingEnabled, bool writingEnabled)
		{
			_flags = 0;

			if (testingEnabled)
				_flags |= 1;

			if (writingEnabled)
				_flags |= 2;
		}



		#region Properties

		/// <summary>
		/// Gets or sets whether tests should be done to each pixel to determine whether to cull it.
		/// </summary>
		[Serialize(Optional = true, DefaultValue = false)]
		public bool TestingEnabled
		{ 
			// Bit 0
			get => (_flags & 1) != 0;
			set
			{
				if (value) _flags |= 1;
				else _flags &= 0xFE;
			}
		}

		/// <summary>
		/// Gets or sets whether to record the depth of each pixel that passes its depth test.
		/// </summary>
		[Serialize(Optional = true, DefaultValue = false)]
		public bool WritingEnabled
		{
			// Bit 1
			get => (_flags & 2) != 0;
			set
			{
				if (value) _flags |= 2;
				else _flags &= 0xFD;
			}
		}

		#endregion



		#region Casting

		/// <summary>
		/// Explicitly casts a <see cref="DepthBufferMode"/> to a byte.
		/// The value returned is valid in the Direct3D API.
		/// </summary>
		/// <param name="dbm"></param>
		/// <returns></returns>
		public static explicit operator byte(DepthBufferMode dbm) => dbm._flags;

		#endregion



		#region Comparison

		/// <summary>
		/// Determines whether this instance and another specified DepthBufferMode instance have the same value.
		/// </summary>
		/// <param name="other">The DepthBufferMode to compare to this instance.</param>
		public bool Equals(DepthBufferMode other) => _flags == other._flags;

		/// <summary>
		/// Determines whether this instance and a specified object have the same value.
		/// </summary>
		/// <param name="obj">The object to compare to this instance. If this is not a <see cref="DepthBufferMode"/>, the method returns false.</param>
		/// <returns>true if the value of the value parameter is the same as the value of this instance; otherwise, false.</returns>
		public override bool Equals(object obj) => obj is DepthBufferMode other && Equals(other);

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode() => _flags.GetHashCode();

		/// <summary>
		/// Determines whether two DepthBufferMode objects have the same value.
		/// </summary>
		/// <param name="dbm1">The left DepthBufferMode to compare.</param>
		/// <param name="dbm2">The right DepthBufferMode to compare.</param>
		public static bool operator ==(DepthBufferMode dbm1, DepthBufferMode dbm2) => dbm1.Equals(dbm2);

		/// <summary>
		/// Determines whether two DepthBufferMode objects have unequal values.
		/// </summary>
		/// <param name="dbm1">The left DepthBufferMode to compare.</param>
		/// <param name="dbm2">The right DepthBufferMode to compare.</param>
		public static bool operator !=(DepthBufferMode dbm1, DepthBufferMode dbm2) => !dbm1.Equals(dbm2);

		#endregion



		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns></returns>
		public override string ToString() => $"{nameof(TestingEnabled)}: {TestingEnabled}, {nameof(WritingEnabled)}: {WritingEnabled}";



		void IBaseSerializable<BinarySerializer, System.IO.BinaryWriter>.WriteTo(BinarySerializer s, System.IO.BinaryWriter writer, ProgressTracker progressTracker) => writer.Write(_flags);
		void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker)
		{
			using (var writer = node.GetDataWriter())
				writer.Write(_flags);
		}

		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			if (node is OTFieldNode || node is OTVoidNode)
			{
				if (s_builtinModes.Values.Contains(this))
				{
					DepthBufferMode dbm = this;
					s.Write(node, s_builtinModes.First(kvp => kvp.Value == dbm).Key);
					return;
				}
			}

			//method 2: do it naively, writes out each individual flag
			s.ReflectiveWrite(node, this);
		}



		void IBaseContentDeserializable<BinarySerializer, System.IO.BinaryReader>.ReadContentFrom(BinarySerializer s, System.IO.BinaryReader source, ProgressTracker progressTracker) => _flags = source.ReadByte();
		void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker)
		{
			using (var reader = source.GetDataReader())
				_flags = reader.ReadByte();
		}

		void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker)
		{
			if (source is OTFieldNode)
			{
				//Method 1: check for a predefined DepthBufferMode
				_flags = s_builtinModes[s.Read<string>(source)]._flags;
			}
			else
			{
				//Method 2: do it naively, reads each individual flag
				// Boxing optimization: Box only once to avoid double boxing on the ReflectiveRead
				object thisBoxed = default(DepthBufferMode);
				s.ReflectiveRead(source, thisBoxed, false);
				_flags = ((DepthBufferMode)thisBoxed)._flags;
			}
		}




	}
}
