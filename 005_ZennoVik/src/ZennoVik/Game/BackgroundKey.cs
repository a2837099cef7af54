using System;
using Halfling.Serialization;

namespace ZennoVik.Game
{
	/// <summary>
	/// Identifies a game background: the ID of its style in the background rules and the seed that lays it out,
	/// so that a saved game gets the same background back.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	internal struct BackgroundKey : IEquatable<BackgroundKey>
	{
		#region Fields

		/// <summary>ID of the background style.</summary>
		[Serial]
		public string Style;

		/// <summary>Random seed of the background layout.</summary>
		[Serial]
		public ulong Seed;

		#endregion

		#region Constructors

		public BackgroundKey(string style, ulong seed)
		{
			Style = style;
			Seed = seed;
		}

		#endregion

		#region Methods

		public bool Equals(BackgroundKey other)
		{
			return Style == other.Style && Seed == other.Seed;
		}

		public override bool Equals(object obj)
		{
			return obj is BackgroundKey && Equals((BackgroundKey)obj);
		}

		public override int GetHashCode()
		{
			return (Style?.GetHashCode() ?? 0) * 397 ^ Seed.GetHashCode();
		}

		public override string ToString()
		{
			return Style + ":" + Seed;
		}

		#endregion
	}
}
