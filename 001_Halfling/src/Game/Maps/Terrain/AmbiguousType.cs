/*
 * Represents a family of terrain tiles with one sprite: an 8-character situation code of '0', '1'
 * and '*', plus a 4-character rotation mask of '0' and '1'. The constructor validates both codes
 * before storing them. MakeUnambiguousTypes expands each '*' into both '0' and '1' by recursion.
 * For every fully resolved code, it asks the supplied maker delegate for one type per rotation
 * whose mask bit is '1'. Drawing reuses the base quad but sets each vertex's Z to the depth
 * reported by the owning general type.
 */
namespace Halfling.Game.Maps.Terrain
{
	#region

	using System;
	using Collections;
	using Graphics;
	using Geometry;
	using PortableHashing;
	using Serialization;
	using System.Collections.Generic;

	#endregion

	#region AmbiguousTerrainType Class

	[ReflectivePortableHashable]
	[ReflectiveSerializable(Explicit = true)]
	[DeserializeOnceAndSave]
	public class AmbiguousType<TGeneral> : TileType, IEquatable<AmbiguousType<TGeneral>>
		where TGeneral : GeneralType<TGeneral>
	{
		#region Constructors

		public AmbiguousType(TGeneral generalType, ISprite sprite, string sitCode, string rotCode) : base(sprite)
		{
			if (generalType == null)
			{
				throw new ArgumentNullException("generalType");
			}
			if (sprite == null)
			{
				throw new ArgumentNullException("sprite");
			}
			// Null codes are rejected inside ValidateCodes as well. It also enforces lengths 8 and
			// 4, which the expansion and its fixed RotationCode[0..3] indexing rely on without
			// further checks.
			ValidateCodes(sitCode, rotCode);

			this.GeneralType = generalType;
			this.SituationCode = sitCode;
			this.RotationCode = rotCode;
		}

		#endregion

		#region Properties

		[PortableHash]
		[Serial]
		public string SituationCode
		{ get; private set; }

		[Serial]
		[PortableHash]
		public string RotationCode
		{ get; private set; }

		[Serial]
		public TGeneral GeneralType
		{ get; private set; }

		#endregion

		#region Methods

		#region Equality & Hashing

		public override bool Equals(object obj)
		{ return obj is AmbiguousType<TGeneral> && this.Equals((AmbiguousType<TGeneral>)obj); }

		public override bool Equals(TileType tileType)
		{ return tileType is AmbiguousType<TGeneral> && this.Equals((AmbiguousType<TGeneral>)tileType); }

		public bool Equals(AmbiguousType<TGeneral> ambType)
		{
			// base.Equals also requires the same runtime type and equal sprites. GeneralType is
			// compared with ==, which is reference comparison here because GeneralType declares no
			// == operator.
			return base.Equals(ambType)
				&& this.GeneralType == ambType.GeneralType
				&& this.SituationCode == ambType.SituationCode
				&& this.RotationCode == ambType.RotationCode;
		}

		public override int GetHashCode()
		{
			// GeneralType is left out of the hash; types equal under Equals still hash alike, so
			// this stays consistent.
			var ret = base.GetHashCode();
			ret = ret * 23 + this.SituationCode.GetHashCode();
			ret = ret * 23 + this.RotationCode.GetHashCode();

			return ret;
		}

		#endregion

		public override TileDrawInfo? MakeDrawInfo(Rect tilePos)
		{
			// The base returns null when the sprite's alpha is 0, and that null is passed straight
			// through.
			var curDi = base.MakeDrawInfo(tilePos);
			if (curDi.HasValue)
			{
				// Nullable.Value yields a copy, so the depth is written into this local value,
				// which is then returned.
				var di = curDi.Value;
				var depth = this.GeneralType.GetTileDepth();
				di.Quad.V1.Location.Z = depth;
				di.Quad.V2.Location.Z = depth;
				di.Quad.V3.Location.Z = depth;
				di.Quad.V4.Location.Z = depth;

				return di;
			}
			return null;
		}

		/// <summary>
		/// Creates the unambiguous terrain types described by this type's situation and rotation codes.
		/// </summary>
		public List<UnambiguousType<TGeneral>> MakeUnambiguousTypes(UnambiguousTypeMakeer<TGeneral> maker)
		{
			if (maker == null)
			{
				throw new ArgumentNullException("maker");
			}

			var ret = new List<UnambiguousType<TGeneral>>();

			// Recursion starts at character 0 of the stored code and appends every result to ret,
			// in depth-first order.
			this.MakeUnambiguousTypes(this.SituationCode, 0, ret, maker);

			return ret;
		}

		/// <summary>
		/// Each '*' doubles the branches, so k wildcards give 2^k codes, each producing one type
		/// per '1' in the mask. Example: "0*1*0000" with mask "1010" gives 00100000, 00110000,
		/// 01100000 and 01110000, each at Rot0 and Rot180, for 8 types.
		/// </summary>
		void MakeUnambiguousTypes(string curSit, int curChar, ICollection<UnambiguousType<TGeneral>> ret, UnambiguousTypeMakeer<TGeneral> maker)
		{
			// If past the last character, add a type for each allowed rotation of this situation code.
			if (curChar == curSit.Length)
			{
				// Mask index 0..3 maps to Rot0, Rot90, Rot180 and Rot270; a mask of "0000" adds
				// nothing.
				if (this.RotationCode[0] == '1')
				{
					ret.Add(maker(this, curSit, TypeRotation.Rot0));
				}
				if (this.RotationCode[1] == '1')
				{
					ret.Add(maker(this, curSit, TypeRotation.Rot90));
				}
				if (this.RotationCode[2] == '1')
				{
					ret.Add(maker(this, curSit, TypeRotation.Rot180));
				}
				if (this.RotationCode[3] == '1')
				{
					ret.Add(maker(this, curSit, TypeRotation.Rot270));
				}
			}
			else
			{
				if (curSit[curChar] == '*')
				{
					// Characters before curChar are already resolved, so only this position
					// changes between the '0' and '1' variants.
					var newSitCode1 = curSit.Substring(0, curChar) + '0' + curSit.Substring(curChar + 1, curSit.Length - curChar - 1);
					var newSitCode2 = curSit.Substring(0, curChar) + '1' + curSit.Substring(curChar + 1, curSit.Length - curChar - 1);
					this.MakeUnambiguousTypes(newSitCode1, curChar + 1, ret, maker);
					this.MakeUnambiguousTypes(newSitCode2, curChar + 1, ret, maker);
					// Returning here keeps the unresolved code, which still holds '*', from also
					// being recursed on below.
					return;
				}
				// A '0' or '1' is kept as it is, and the scan moves on.
				this.MakeUnambiguousTypes(curSit, curChar + 1, ret, maker);
			}
		}

		private static void ValidateCodes(string sitCode, string rotCode)
		{
			if (sitCode == null)
			{
				throw new ArgumentNullException("sitCode");
			}
			if (rotCode == null)
			{
				throw new ArgumentNullException("rotCode");
			}
			// Exactly 8 situation characters give 256 possible resolved codes.
			if (sitCode.Length != 8)
			{
				throw new ArgumentException("The specified situation code must have length 8.");
			}
			if (rotCode.Length != 4)
			{
				throw new ArgumentException("The specified rotation code must have length 4.");
			}

			foreach (var c in sitCode)
			{
				if (c != '0' && c != '1' && c != '*')
				{
					throw new ArgumentException("The specified situation code may only 0, 1, and * characters.");
				}
			}

			foreach (var c in rotCode)
			{
				if (c != '0' && c != '1')
				{
					throw new ArgumentException("The specified rotation code may only contain 0 and 1 characters.");
				}
			}
		}

		#endregion
	}

	#endregion
}
