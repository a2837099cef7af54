/*
 * Describes a placed map tile: its grid coordinates, its pixel rectangle, its resolved tile type
 * and the key that type was looked up by. Tiles compare by value on all five fields.
 * `TileDrawInfo` pairs a quad with the texture it should be drawn with.
 */
using System;
using Halfling.Game.Maps.Terrain;
using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Game.Maps
{
	public struct Tile<TKey, TTileType> where TKey : struct where TTileType : ITileType
	{
		public int X;
		public int Y;
		public Rect Position;
		public TTileType Type;
		public TKey TypeKey;

		public Tile(int x, int y, Rect pos, TTileType type, TKey typeKey)
		{
			this.X = x;
			this.Y = y;
			this.Position = pos;
			this.Type = type;
			this.TypeKey = typeKey;
		}
		public Tile(int x, int y, Vector2D tileSize, TKey typeKey, ITileSet<TKey, TTileType> tileSet)
		{
			if (tileSet == null)
				throw new ArgumentNullException("tileSet");

			this.X = x;
			this.Y = y;
			// Converts grid position to pixels: x = 2, y = 3 with 16×16 tiles gives a rectangle at
			// (32, 48) of size 16×16.
			this.Position = new Rect(x * tileSize.X, y * tileSize.Y, tileSize.X, tileSize.Y);
			this.TypeKey = typeKey;
			// The type is resolved through the tile set's indexer, so a key that is not in the set
			// fails here.
			this.Type = tileSet[typeKey];
		}

		public override bool Equals(object obj)
		{
			return obj is Tile<TKey, TTileType> && this.Equals((Tile<TKey, TTileType>)obj);
		}
		public bool Equals(Tile<TKey, TTileType> t)
		{
			return this.X == t.X && this.Y == t.Y && this.Position == t.Position && Object.Equals(this.Type, t.Type) && this.TypeKey.Equals(t.TypeKey);
		}

		public override int GetHashCode()
		{
			// Mixes the same five fields that `Equals` compares, so equal tiles give equal hashes.
			int hash = 17;
			hash = hash * 23 + this.X.GetHashCode();
			hash = hash * 23 + this.Y.GetHashCode();
			hash = hash * 23 + this.Position.GetHashCode();
			hash = hash * 23 + this.Type.GetHashCode();
			hash = hash * 23 + this.TypeKey.GetHashCode();
			return hash;
		}

		public static bool operator ==(Tile<TKey, TTileType> t1, Tile<TKey, TTileType> t2)
		{
			return t1.Equals(t2);
		}
		public static bool operator !=(Tile<TKey, TTileType> t1, Tile<TKey, TTileType> t2)
		{
			return !t1.Equals(t2);
		}
	}
	public struct TileDrawInfo
	{
		public Quad Quad;
		public Texture Texture;

		/// <summary>
		/// Calling `this()` zeroes every field first, which a struct constructor with parameters
		/// needs in older C# versions before assigning to fields.
		/// </summary>
		public TileDrawInfo(Quad quad, Texture texture)
			: this()
		{
			this.Quad = quad;
			this.Texture = texture;
		}
	}
}
