/*
 * A depth-buffer setting kept in one flags byte, so testing and writing can be turned on
 * independently; four named presets cover the combinations. The static constructor builds the
 * presets and then copies every public static field of this type into a name table. Object text
 * uses that table both ways: a field node is read as a preset name, and a preset is written by
 * name. Any other value is read and written reflectively. The binary and object-bits forms store
 * just the byte, and equality and hashing both work on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
	/// <summary>
	/// Represents a DepthBufferState.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	public partial struct DepthBufferMode :
		IBinarySerializable,
		IObjectTextSerializable,
		IObjectBitsSerializable
	{
		/// <summary>
		/// A 3d device in Enabled mode enables depth-buffer testing and writing.
		/// </summary>
		public static readonly DepthBufferMode Enabled;

		/// <summary>
		/// A 3d device in Disabled mode disables depth-buffer testing and writing.
		/// </summary>
		public static readonly DepthBufferMode Disabled;

		/// <summary>
		/// A 3d device in TestOnly mode enables depth-buffer testing, but disables writing.
		/// </summary>
		public static readonly DepthBufferMode TestOnly;

		/// <summary>
		/// A 3d device in WriteOnly mode enables depth-buffer writing, but disables testing.
		/// </summary>
		public static readonly DepthBufferMode WriteOnly;

		/// <summary>
		/// The table ignores case, so the text "testonly" finds TestOnly.
		/// </summary>
		private static readonly Dictionary<string, DepthBufferMode> s_builtinModes;


		/// <summary>
		/// Gets/Sets whether depth-buffer-testing is enabled.
		/// </summary>
		[Serial(Optional = true, DefaultValue = false)]
		public bool TestingEnabled
		{
			get { return (_flags & FLAG_TESTING_ENABLED) != 0; }
			// The setter clears a bit by ANDing with its complement. For flag 1, ~ gives the int
			// -2, and the unchecked cast turns it into the byte 0xFE, so only that bit drops.
			set
			{
				if (value)
					_flags |= FLAG_TESTING_ENABLED;
				else
					_flags &= unchecked((byte)~FLAG_TESTING_ENABLED);
			}
		}

		/// <summary>
		/// Gets/Sets whether depth-buffer-writing is enabled.
		/// </summary>
		[Serial(Optional = true, DefaultValue = false)]
		public bool WritingEnabled
		{
			get { return (_flags & FLAG_WRITING_ENABLED) != 0; }
			set
			{
				if (value)
					_flags |= FLAG_WRITING_ENABLED;
				else
					_flags &= unchecked((byte)~FLAG_WRITING_ENABLED);
			}
		}


		/// <summary>
		/// The presets must be assigned before the loop reads them through reflection. Any public
		/// static DepthBufferMode field lands in the table, and two names equal ignoring case would
		/// make Add throw.
		/// </summary>
		static DepthBufferMode()
		{
			Enabled = new DepthBufferMode(true, true);
			Disabled = new DepthBufferMode(false, false);
			TestOnly = new DepthBufferMode(true, false);
			WriteOnly = new DepthBufferMode(false, true);

			//Populate dictionary of builtin modes
			s_builtinModes = new Dictionary<string, DepthBufferMode>(StringComparer.OrdinalIgnoreCase);
			Type type = typeof(DepthBufferMode);
			foreach (var fi in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
			{
				if (fi.FieldType != type)
					continue;
				s_builtinModes.Add(fi.Name, (DepthBufferMode)fi.GetValue(null));
			}
		}
		/// <summary>
		/// With both arguments false the flags are 0, the same as default(DepthBufferMode) and
		/// Disabled.
		/// </summary>
		public DepthBufferMode(bool testingEnabled, bool writingEnabled)
		{
			_flags = 0;
			if (testingEnabled)
				_flags |= FLAG_TESTING_ENABLED;
			if (writingEnabled)
				_flags |= FLAG_WRITING_ENABLED;
		}

		#region Serialization

		[BinaryConstructor]
		[ObjectBitsConstructor]
		private DepthBufferMode(BinaryReader reader)
		{
			// The byte is taken unmasked, so stray high bits survive and make the value equal no
			// preset.
			_flags = reader.ReadByte();
		}

		[ObjectTextConstructor]
		private DepthBufferMode(ObjectTextSerializer s, Halfling.ObjectText.IOTNode node)
		{
			// The node's string is used as a preset name; an unknown name makes the indexer throw
			// KeyNotFoundException. Other nodes read the Serial properties, which default to false
			// when they are absent.
			if (node is Halfling.ObjectText.OTFieldNode)
			{
				_flags = s_builtinModes[s.Read<string>(node)]._flags;
				return;
			}
			_flags = s.ReflectiveRead<DepthBufferMode>(node)._flags;
		}

		#endregion

		#region Methods

		#region Equals

		public bool Equals(DepthBufferMode other)
		{
			return _flags == other._flags;
		}

		public override bool Equals(Object obj)
		{
			if (obj == null)
				return false;
			return (obj is DepthBufferMode && Equals((DepthBufferMode)obj));
		}

		/// <summary>
		/// The byte is itself the hash, so the presets hash to 0 through 3.
		/// </summary>
		public override int GetHashCode()
		{
			return _flags.GetHashCode();
		}

		#endregion

		public override string ToString()
		{
			return String.Format("TestingEnabled: {0}, WritingEnabled: {1}", TestingEnabled, WritingEnabled);
		}

		#region Serialization

		void Halfling.Serialization.Base.IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
		{
			writer.Write(_flags);
		}

		void Halfling.Serialization.Base.IBaseSerializable<ObjectBitsSerializer, Halfling.ObjectBits.OBNode>.WriteTo(ObjectBitsSerializer s, Halfling.ObjectBits.OBNode node, ProgressTracker progressTracker)
		{
			using (BinaryWriter writer = node.GetDataWriter())
				writer.Write(_flags);
		}

		void Halfling.Serialization.Base.IBaseSerializable<ObjectTextSerializer, Halfling.ObjectText.IOTNode>.WriteTo(ObjectTextSerializer s, Halfling.ObjectText.IOTNode node, ProgressTracker progressTracker)
		{
			// Only a field or empty node can hold a bare name, and only a preset is written by
			// name. With flags 1, First finds the key "TestOnly".
			if (node is Halfling.ObjectText.OTFieldNode || node is Halfling.ObjectText.OTVoidNode)
			{
				if (s_builtinModes.Values.Contains(this))
				{
					// A lambda inside a struct cannot capture this, so the value is first copied
					// to a local.
					DepthBufferMode dbm = this;
					s.Write(node, s_builtinModes.First(kvp => kvp.Value == dbm).Key);
					return;
				}
			}
			s.ReflectiveWrite(node, this);
		}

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

		/// <summary>
		/// Enabled converts to 3, TestOnly to 1, WriteOnly to 2 and Disabled to 0.
		/// </summary>
		public static explicit operator byte(DepthBufferMode dbm)
		{
			return dbm._flags;
		}

		#endregion

		#endregion
	}
}
