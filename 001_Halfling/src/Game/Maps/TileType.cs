/*
 * Wraps a required sprite as a tile type. It can build a tile quad for batching, or draw
 * immediately through the application renderer. Two tile types are equal only when their runtime
 * types match and their sprites are equal.
 */
namespace Halfling.Game.Maps
{
	using System;

	using Halfling.Graphics;
	using Halfling.Geometry;
	using Halfling.PortableHashing;
	using Halfling.Serialization;

	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	[DeserializeOnceAndSave]
	public class TileType : ITileType, IEquatable<ITileType>, IEquatable<TileType>
	{
		public TileType(ISprite sprite)
		{
			if (sprite == null)
			{
				throw new ArgumentNullException("sprite");
			}

			this.Sprite = sprite;
		}

		public ISprite Sprite
		{ get; private set; }

		Texture ITileType.Texture
		{ get { return this.Sprite.Texture; } }

		public override bool Equals(object obj)
		{ return obj is TileType && this.Equals((TileType)obj); }

		/// <summary>
		/// Overload resolution picks Equals(object) here, so any ITileType that is not a TileType
		/// compares unequal.
		/// </summary>
		bool IEquatable<ITileType>.Equals(ITileType tileType)
		{ return this.Equals(tileType); }

		public virtual bool Equals(TileType tileType)
		{
			// The GetType check keeps a base TileType from equalling a subclass instance with the
			// same sprite.
			return tileType != null
				&& this.GetType() == tileType.GetType()
				&& this.Sprite.Equals(tileType.Sprite);
		}

		public override int GetHashCode()
		{
			return this.Sprite.GetHashCode();
		}

		public virtual TileDrawInfo? MakeDrawInfo(Rect tilePos)
		{
			// A fully transparent sprite yields null, meaning there is nothing to draw.
			if (this.Sprite.VertexColor.A > 0)
			{
				var quad = new Quad(tilePos, this.Sprite.VertexColor, this.Sprite.UVRect);
				return new TileDrawInfo(quad, this.Sprite.Texture);
			}
			return null;
		}

		public virtual void Draw(Rect pos)
		{
			// The material is set first, so the following Draw uses this sprite's texture and
			// settings.
			App.Renderer.SetToMaterial(this.Sprite);
			var quad = new Quad(pos, this.Sprite.VertexColor, this.Sprite.UVRect);
			App.Renderer.Draw(ref quad);
		}
	}
}
