/*
 * Pairs a grid cell with the direction in which building may extend from it. Structure modules
 * receive one as their starting point and append new ones for later builds. Ordering, equality and
 * hashing all use the same two fields, so a value acts consistently as a sorted or hashed key.
 */
namespace ZennoVik.Ships.Generators.Stages.Structural {
	using System;
	using H = Halfling;
	using Halfling.Geometry;
	using HS = Halfling.Serialization;
	/// <summary>
	/// A point in the build grid to start building on, plus the allowed directions of builds.
	/// </summary>
	internal struct BuildPoint : IEquatable<BuildPoint>, IComparable<BuildPoint> {
		#region Fields
		public IntVector2D Location;
		public BuildPointDirection Direction;
		#endregion Fields
		#region Constructors
		public BuildPoint(IntVector2D loc, BuildPointDirection dir) {
			Location = loc;
			Direction = dir;
		}
		public BuildPoint(int x, int y, BuildPointDirection dir) {
			Location = new IntVector2D(x, y);
			Direction = dir;
		}
		#endregion Constructors
		#region Comparers and Sorters
		/// <summary>
		/// Location decides first; Direction only breaks ties between equal locations. For example,
		/// two points at the same cell sort by their direction values alone.
		/// </summary>
		public int CompareTo(BuildPoint bp) {
			int result = Location.CompareTo(bp.Location);
			return result == 0 ? Direction.CompareTo(bp.Direction) : result;
		}
		#endregion Comparers and Sorters
		#region Equality
		public override bool Equals(object obj) {
			return obj is BuildPoint && Equals((BuildPoint)obj);
		}
		public bool Equals(BuildPoint bp) {
			return Location == bp.Location && Direction == bp.Direction;
		}
		/// <summary>
		/// Combines both fields with the same 17/23 scheme used by CarriedAmmo; Equals still
		/// decides between values whose hashes collide.
		/// </summary>
		public override int GetHashCode() {
			int hash = 17;
			hash = hash * 23 + Location.GetHashCode();
			hash = hash * 23 + Direction.GetHashCode();
			return hash;
		}
		public static bool operator ==(BuildPoint bp1, BuildPoint bp2) {
			return bp1.Equals(bp2);
		}
		public static bool operator !=(BuildPoint bp1, BuildPoint bp2) {
			return !bp1.Equals(bp2);
		}
		#endregion Equality
	} // BuildPoint
} // ZennoVik.Ships.Generators.Stages.Structural
