/*
 * Draws an outline around a glyph within padding sized to the stroke thickness. InitDistMap builds
 * the squared distance from each pixel in the padded rect to its nearest glyph pixel. ApplyEffect
 * then paints Color with an alpha that falls off with that distance. It blends the stroke under
 * partly covered glyph pixels and leaves fully opaque ones alone.
 */
using Halfling.Geometry;
using Halfling.Geometry.Faceted;
using Halfling.Performance;
using Halfling.Pooling;
using Halfling.Serialization;

namespace Halfling.Graphics.Text
{
	[SerialDerivedType(TypeName = "OuterStroke")]
	[ReflectiveSerialization(Explicit = true)]
	internal partial class OuterStrokeFontEffect : IFontEffect
	{
		void IFontEffect.GetExtraGlyphPadding(int fontSize, out GlyphPadding padding)
		{
			var thickness = (int) Mathx.Ceiling(GetThickness(fontSize));
			padding = new GlyphPadding(thickness);
		}

		void IFontEffect.ApplyEffect(TextureData data, int fontSize, Geometry.IntRect baseGlyphRect, GlyphPadding padding)
		{
			var glyphRect = padding.ExtendRect(baseGlyphRect);

			var thickness = GetThickness(fontSize);

			Fast2DArray<(int, IntVector2D)> distMap = new Fast2DArray<(int, IntVector2D)>(glyphRect.Width, glyphRect.Height);
			InitDistMap(distMap, data, glyphRect.Location);

			var thicknessSq = thickness.Squared();

			for (var y = glyphRect.Top; y < glyphRect.Bottom; y++)
			{
				for (var x = glyphRect.Left; x < glyphRect.Right; x++)
				{

					var origA = data[x, y].A;

					// Example: thickness 2.5 gives thicknessSq 6.25. A pixel two across and one
					// down from the nearest glyph pixel has dSq 5, so it is stroked with d ≈
					// 2.236, and with Falloff 1 that gives dA = (1 - 0.894) * 255 ≈ 26.
					if (origA < 255 && distMap[x - glyphRect.Left, y - glyphRect.Top].Item1 is var dSq && dSq < thicknessSq)
					{
						var d = Mathx.Sqrt(dSq);

						var dA = (byte) (Mathx.Pow(1 - d / thickness, Falloff) * 255);

						var c = Color;
						c.A = (byte) (c.A * dA / 255);

						// Partly covered pixels keep the glyph colour, weighted by its alpha, over
						// the stroke colour. Alpha is combined as c.A + (255 - c.A) * origA / 255.
						if (origA > 0)
						{
							c.R = (byte) Mathx.Min(origA * data[x, y].R / 255 + (255 - origA) * c.R / 255, 255);
							c.G = (byte) Mathx.Min(origA * data[x, y].G / 255 + (255 - origA) * c.G / 255, 255);
							c.B = (byte) Mathx.Min(origA * data[x, y].B / 255 + (255 - origA) * c.B / 255, 255);
							c.A = (byte) Mathx.Min((255 - c.A) * origA / 255 + c.A, 255);
						}

						data[x, y] = c;
					}
				}
			}
		}

		private static void InitDistMap(Fast2DArray<(int, IntVector2D)> distMap, TextureData data, IntVector2D dataOffset)
		{
			using (TempQueue<IntVector2D> dirtyPxs = TempQueue<IntVector2D>.Alloc())
			{
				for (var y = 0; y < distMap.Height; y++)
				{
					for (var x = 0; x < distMap.Width; x++)
					{
						if (data[x + dataOffset.X, y + dataOffset.Y].A > 0)
						{
							var initPx = new IntVector2D(x, y);
							distMap[x, y] = (0, initPx);
							dirtyPxs.Enqueue(initPx);
						}
						else
						{
							distMap[x, y] = (int.MaxValue, IntVector2D.Zero);
						}
					}
				}


				// Each dequeued pixel offers its nearest seed to its eight neighbours. A neighbour
				// that would be closer to that seed takes it and is queued again, which yields an
				// approximate Euclidean distance map.
				while (dirtyPxs.Count > 0)
				{
					var (dX, dY) = dirtyPxs.Dequeue();

					var (dS, (initX, initY)) = distMap[dX, dY];

					var box = IntRect.FromEdges(Mathx.Max(dX - 1, 0),
					                            Mathx.Max(dY - 1, 0),
					                            Mathx.Min(dX + 1, distMap.Width - 1),
					                            Mathx.Min(dY + 1, distMap.Height - 1));

					for (var yB = box.Top; yB <= box.Bottom; yB++)
					{
						for (var xB = box.Left; xB <= box.Right; xB++)
						{
							if (xB == dX && yB == dY) continue;

							var (nS, _) = distMap[xB, yB];

							if (dS < nS)
							{

								var nSNew = Extensions.Squared(initX - xB) + Extensions.Squared(yB - initY);

								if (nSNew < nS)
								{
									distMap[xB, yB] = (nSNew, new IntVector2D(initX, initY));
									dirtyPxs.Enqueue(new IntVector2D(xB, yB));
								}
							}
						}
					}
				}
			}
		}

		private float GetThickness(int fontSize) => RelativeThickness * fontSize + AbsoluteThickness;
	}
}
