/*
 * Represents one concrete drawable tile variant: a parent ambiguous type shown at one of four
 * rotations. The constructor turns the parent's eight-character situation code to match the
 * rotation and chooses which sprite UV corner goes to each quad vertex. Drawing takes the parent's
 * draw info and replaces only its UVs. The static helpers convert between eight-character binary
 * situation codes and integers from 0 to 255.
 */
using System;
using System.Text;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.PortableHashing;

namespace Halfling.Game.Maps.Terrain
{
	[ReflectivePortableHashable]
	public class UnambiguousType<TGeneral> : ITileType, IEquatable<ITileType>, IEquatable<UnambiguousType<TGeneral>> where TGeneral : GeneralType<TGeneral>
	{
		/// <summary>
		/// UV coordinates for quad vertices V1 to V4, in that order, already permuted for the
		/// rotation.
		/// </summary>
		protected readonly Vector2D _source1, _source2, _source3, _source4;

		[PortableHash]
		public TGeneral GeneralType { get { return this.AmbiguousType.GeneralType; } }
		public AmbiguousType<TGeneral> AmbiguousType { get; private set; }
		[PortableHash]
		public string SituationCode { get; private set; }
		[PortableHash]
		public int SituationCodeInt { get; private set; }
		public TypeRotation Rotation { get; private set; }
		public virtual Texture Texture { get { return this.AmbiguousType.Sprite.Texture; } }

		public UnambiguousType(AmbiguousType<TGeneral> parentType, string sitCode, TypeRotation rot)
		{
			if (parentType == null)
				throw new ArgumentNullException("parentType");
			if (sitCode == null)
				throw new ArgumentNullException("sitCode");

			this.AmbiguousType = parentType;
			this.Rotation = rot;
			Rect sourceRect = parentType.Sprite.UVRect;
			switch (rot)
			{
				case TypeRotation.Rot0:
					this.SituationCode = sitCode;
					this._source1 = sourceRect.TopLeft;
					this._source2 = sourceRect.TopRight;
					this._source3 = sourceRect.BottomLeft;
					this._source4 = sourceRect.BottomRight;
					break;
				case TypeRotation.Rot90:
					// Moves the last two characters to the front: "10000000" becomes "00100000",
					// so the integer changes from 128 to 32.
					this.SituationCode = sitCode.Substring(6, 2) + sitCode.Substring(0, 6);
					this._source1 = sourceRect.BottomLeft;
					this._source2 = sourceRect.TopLeft;
					this._source3 = sourceRect.BottomRight;
					this._source4 = sourceRect.TopRight;
					break;
				case TypeRotation.Rot180:
					// Swaps the two four-character halves: "11000000" becomes "00001100".
					this.SituationCode = sitCode.Substring(4, 4) + sitCode.Substring(0, 4);
					this._source1 = sourceRect.BottomRight;
					this._source2 = sourceRect.BottomLeft;
					this._source3 = sourceRect.TopRight;
					this._source4 = sourceRect.TopLeft;
					break;
				case TypeRotation.Rot270:
					// Moves the first two characters to the end, which undoes the Rot90 shift.
					this.SituationCode = sitCode.Substring(2, 6) + sitCode.Substring(0, 2);
					this._source1 = sourceRect.TopRight;
					this._source2 = sourceRect.BottomRight;
					this._source3 = sourceRect.TopLeft;
					this._source4 = sourceRect.BottomLeft;
					break;

				default:
					throw new InvalidOperationException("Unknown TypeRotation.");
			}
			this.SituationCodeInt = SitCodeToInt(this.SituationCode);
		}

		public override bool Equals(object obj)
		{
			return (obj is UnambiguousType<TGeneral>) && this.Equals((UnambiguousType<TGeneral>)obj);
		}
		bool IEquatable<ITileType>.Equals(ITileType tileType)
		{
			return (tileType is UnambiguousType<TGeneral>) && this.Equals((UnambiguousType<TGeneral>)tileType);
		}
		public bool Equals(UnambiguousType<TGeneral> unambiguousType)
		{
			// Parents are compared by reference, so two equal-looking ambiguous types that are
			// separate objects give unequal variants.
			return (unambiguousType != null) && (System.Object.ReferenceEquals(this.AmbiguousType, unambiguousType.AmbiguousType)
				&& this.SituationCode == unambiguousType.SituationCode && this.Rotation == unambiguousType.Rotation);
		}
		public override int GetHashCode()
		{
			int hash = 17;
			hash *= this.AmbiguousType.GetHashCode();
			hash *= this.SituationCode.GetHashCode();
			hash *= this.Rotation.GetHashCode();
			return hash;
		}

		public virtual TileDrawInfo? MakeDrawInfo(Rect tilePos)
		{
			// A null from the parent is passed straight through; otherwise only the four UVs are
			// replaced and the position and texture are kept.
			TileDrawInfo? parentDrawInfo = this.AmbiguousType.MakeDrawInfo(tilePos);
			if (parentDrawInfo.HasValue)
			{
				TileDrawInfo info = parentDrawInfo.Value;
				info.Quad.V1.TextureUV = this._source1;
				info.Quad.V2.TextureUV = this._source2;
				info.Quad.V3.TextureUV = this._source3;
				info.Quad.V4.TextureUV = this._source4;

				return info;
			}
			else
				return null;
		}
		public virtual void Draw(Rect pos)
		{
			TileDrawInfo? drawInfo = this.MakeDrawInfo(pos);
			if (drawInfo.HasValue)
			{
				// The material is set before drawing so the quad is drawn with this tile's
				// texture.
				App.Renderer.SetToMaterial(drawInfo.Value.Texture);
				Quad quad = drawInfo.Value.Quad;
				App.Renderer.Draw(ref quad);
			}
		}

		public static int SitCodeToInt(string sitCode)
		{
			if (sitCode == null)
				throw new ArgumentNullException("sitCode");
			if (sitCode.Length != 8)
				throw new ArgumentException("The specified situation code must have length 8.");

			// Reads the code as binary with the last character as the least significant bit:
			// "00000101" gives 1 + 4 = 5.
			int ret = 0;
			int accum = 1;
			for (int i = sitCode.Length - 1; i >= 0; i--)
			{
				switch (sitCode[i])
				{
					case '0':
						break;
					case '1':
						ret += accum;
						break;

					default:
						throw new ArgumentException("Unknown situation code character: " + sitCode[i]);
				}

				accum *= 2;
			}

			return ret;
		}
		public static string IntToSitCode(int sitCodeInt)
		{
			if (sitCodeInt < 0 || sitCodeInt > 255)
				throw new ArgumentOutOfRangeException("sitCodeInt", "The specified situation code integer must be between 0 and 255.");

			StringBuilder builder = new StringBuilder(8);
			// Tests bit values from 128 down to 1, so 5 gives "00000101"; the result always has
			// eight characters.
			for (int i = 128; i > 0; i /= 2)
			{
				if (sitCodeInt >= i)
				{
					builder.Append('1');
					sitCodeInt -= i;
				}
				else
					builder.Append('0');
			}

			return builder.ToString();
		}
	}
}
