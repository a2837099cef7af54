using System;
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui;
using Halfling.Gui.Animation;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Selection;
using Halfling.Serialization;

namespace ZennoVik.Game.Overlays
{
	/// <summary>
	/// Defines a set of borders that are simple stretchable, while the center is not stretched.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class NineSlice
	{
		/// <summary>
		/// The sprite to draw.
		/// </summary>
		[Serial]
		public ISprite Sprite;
		/// <summary>
		/// The border thickness on the left side.
		/// </summary>
		[Serial]
		public float LeftBorderPixels;
		/// <summary>
		/// The border thickness on the right side.
		/// </summary>
		[Serial]
		public float RightBorderPixels;
		/// <summary>
		/// The border thickness on the top.
		/// </summary>
		[Serial]
		public float TopBorderPixels;
		/// <summary>
		/// The border thickness on the bottom.
		/// </summary>
		[Serial]
		public float BottomBorderPixels;

		/// <summary>
		/// The adjustment to the left side of the provided rectangle: alters the destination.
		/// </summary>
		[Serial(Optional = true)]
		public float InflateLeftPixels;
		/// <summary>
		/// The adjustment to the right side of the provided rectangle: alters the destination.
		/// </summary>
		[Serial(Optional = true)]
		public float InflateRightPixels;
		/// <summary>
		/// The adjustment to the top side of the provided rectangle: alters the destination.
		/// </summary>
		[Serial(Optional = true)]
		public float InflateTopPixels;
		/// <summary>
		/// The adjustment to the bottom side of the provided rectangle: alters the destination.
		/// </summary>
		[Serial(Optional = true)]
		public float InflateBottomPixels;

		/// <summary>
		/// Draws this nine-slice via the app drawing APIs directly.
		/// </summary>
		public void Draw(Rect rect, Direction rot, Color colorFactor, float zDepth = 0, float pixelScale = 1)
		{
			//Determine the border thickness in world space
			IntVector2D tex = Sprite.Texture.ActualSize; //Texture size in pixels
			float pixelToWorld_X = Sprite.Size.X / (tex.X * pixelScale); //Pixels-to-world-space conversion
			float pixelToWorld_Y = Sprite.Size.Y / (tex.Y * pixelScale);
			float leftBorder = LeftBorderPixels * pixelToWorld_X;
			float rightBorder = RightBorderPixels * pixelToWorld_X;
			float topBorder = TopBorderPixels * pixelToWorld_Y;
			float bottomBorder = BottomBorderPixels * pixelToWorld_Y;

			//Actual rectangle after inflation
			rect.Left -= InflateLeftPixels * pixelToWorld_X;
			rect.Right += InflateRightPixels * pixelToWorld_X;
			rect.Top -= InflateTopPixels * pixelToWorld_Y;
			rect.Bottom += InflateBottomPixels * pixelToWorld_Y;

			//Screen rect coordinates
			float x0 = rect.Left, x1 = rect.Left + leftBorder, x2 = rect.Right - rightBorder, x3 = rect.Right;
			float y0 = rect.Top, y1 = rect.Top + topBorder, y2 = rect.Bottom - bottomBorder, y3 = rect.Bottom;

			//UV rect coordinates
			Rect uv = Sprite.UVRect;
			float u0 = uv.Left, u1 = uv.Left + LeftBorderPixels / tex.X, u2 = uv.Right - RightBorderPixels / tex.X, u3 = uv.Right;
			float v0 = uv.Top, v1 = uv.Top + TopBorderPixels / tex.Y, v2 = uv.Bottom - BottomBorderPixels / tex.Y, v3 = uv.Bottom;

			//Drawing color
			Color vertColor = Sprite.VertexColor * colorFactor;

			//Verts v00->v03 on the top row
			//Verts v10->v13 below the top border
			//Verts v20->v23 above the bottom border
			//Verts v30->v33 on the bottom row
			Vert v00 = new Vert(new Vector3D(x0, y0, zDepth), vertColor, new Vector2D(u0, v0));
			Vert v01 = new Vert(new Vector3D(x1, y0, zDepth), vertColor, new Vector2D(u1, v0));
			Vert v02 = new Vert(new Vector3D(x2, y0, zDepth), vertColor, new Vector2D(u2, v0));
			Vert v03 = new Vert(new Vector3D(x3, y0, zDepth), vertColor, new Vector2D(u3, v0));

			Vert v10 = new Vert(new Vector3D(x0, y1, zDepth), vertColor, new Vector2D(u0, v1));
			Vert v11 = new Vert(new Vector3D(x1, y1, zDepth), vertColor, new Vector2D(u1, v1));
			Vert v12 = new Vert(new Vector3D(x2, y1, zDepth), vertColor, new Vector2D(u2, v1));
			Vert v13 = new Vert(new Vector3D(x3, y1, zDepth), vertColor, new Vector2D(u3, v1));

			Vert v20 = new Vert(new Vector3D(x0, y2, zDepth), vertColor, new Vector2D(u0, v2));
			Vert v21 = new Vert(new Vector3D(x1, y2, zDepth), vertColor, new Vector2D(u1, v2));
			Vert v22 = new Vert(new Vector3D(x2, y2, zDepth), vertColor, new Vector2D(u2, v2));
			Vert v23 = new Vert(new Vector3D(x3, y2, zDepth), vertColor, new Vector2D(u3, v2));

			Vert v30 = new Vert(new Vector3D(x0, y3, zDepth), vertColor, new Vector2D(u0, v3));
			Vert v31 = new Vert(new Vector3D(x1, y3, zDepth), vertColor, new Vector2D(u1, v3));
			Vert v32 = new Vert(new Vector3D(x2, y3, zDepth), vertColor, new Vector2D(u2, v3));
			Vert v33 = new Vert(new Vector3D(x3, y3, zDepth), vertColor, new Vector2D(u3, v3));

			if (rot != Direction.Zero)
			{
				//Perform the rotation as necessary
				Vector2D pivot = rect.Center;
				float sin = (float)Math.Cos((float)rot), cos = (float)Math.Sin((float)rot);
				v00.Location = new Vector3D(((Vector2D)v00.Location).RotateAround(pivot, sin, cos), zDepth);
				v01.Location = new Vector3D(((Vector2D)v01.Location).RotateAround(pivot, sin, cos), zDepth);
				v02.Location = new Vector3D(((Vector2D)v02.Location).RotateAround(pivot, sin, cos), zDepth);
				v03.Location = new Vector3D(((Vector2D)v03.Location).RotateAround(pivot, sin, cos), zDepth);

				v10.Location = new Vector3D(((Vector2D)v10.Location).RotateAround(pivot, sin, cos), zDepth);
				v11.Location = new Vector3D(((Vector2D)v11.Location).RotateAround(pivot, sin, cos), zDepth);
				v12.Location = new Vector3D(((Vector2D)v12.Location).RotateAround(pivot, sin, cos), zDepth);
				v13.Location = new Vector3D(((Vector2D)v13.Location).RotateAround(pivot, sin, cos), zDepth);

				v20.Location = new Vector3D(((Vector2D)v20.Location).RotateAround(pivot, sin, cos), zDepth);
				v21.Location = new Vector3D(((Vector2D)v21.Location).RotateAround(pivot, sin, cos), zDepth);
				v22.Location = new Vector3D(((Vector2D)v22.Location).RotateAround(pivot, sin, cos), zDepth);
				v23.Location = new Vector3D(((Vector2D)v23.Location).RotateAround(pivot, sin, cos), zDepth);

				v30.Location = new Vector3D(((Vector2D)v30.Location).RotateAround(pivot, sin, cos), zDepth);
				v31.Location = new Vector3D(((Vector2D)v31.Location).RotateAround(pivot, sin, cos), zDepth);
				v32.Location = new Vector3D(((Vector2D)v32.Location).RotateAround(pivot, sin, cos), zDepth);
				v33.Location = new Vector3D(((Vector2D)v33.Location).RotateAround(pivot, sin, cos), zDepth);
			}

			//Immediately draw
			App.Graphics.SetToMaterial(Sprite);
			Quad quad;

			quad = new Quad(v00, v01, v10, v11);
			App.Graphics.Draw(ref quad);

			quad = new Quad(v01, v02, v11, v12);
			App.Graphics.Draw(ref quad);

			quad = new Quad(v02, v03, v12, v13);
			App.Graphics.Draw(ref quad);
			
			quad = new Quad(v10, v11, v20, v21);
			App.Graphics.Draw(ref quad);

			quad = new Quad(v11, v12, v21, v22);
			App.Graphics.Draw(ref quad);

			quad = new Quad(v12, v13, v22, v23);
			App.Graphics.Draw(ref quad);
			
			quad = new Quad(v20, v21, v30, v31);
			App.Graphics.Draw(ref quad);

			quad = new Quad(v21, v22, v31, v32);
			App.Graphics.Draw(ref quad);

			quad = new Quad(v22, v23, v32, v33);
			App.Graphics.Draw(ref quad);
		}
	}
}
