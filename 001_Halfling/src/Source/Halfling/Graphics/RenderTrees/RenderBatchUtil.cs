/*
 * Helpers for grouping render leaves into batches: NeedsClip decides whether a clip rectangle
 * actually cuts a leaf, AreClippersCompatible uses it to decide whether two clippers give the same
 * result for that leaf, and TransformQuad applies render settings to a quad in place.
 */
using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	public static class RenderBatchUtil
	{
		public static bool NeedsClip(Rect? leafBounds, Rect? clipper)
		{
			if (clipper.HasValue)
			{
				if (leafBounds.HasValue)
				{
					return !clipper.Value.Contains(leafBounds.Value);
				}
				// Leaves without known bounds are always treated as needing the clip.
				return true;
			}
			return false;
		}
		public static bool AreClippersCompatible(Rect? ourClipper, Rect? leafBounds, Rect? theirClipper)
		{
			bool ourClip = RenderBatchUtil.NeedsClip(leafBounds, ourClipper);
			bool theirClip = RenderBatchUtil.NeedsClip(leafBounds, theirClipper);
			// If neither clipper cuts the leaf, the clippers' own values do not matter.
			if (!ourClip && !theirClip)
			{
				return true;
			}
			if (ourClip != theirClip)
			{
				return false;
			}
			if (ourClipper.HasValue != theirClipper.HasValue)
			{
				return false;
			}
			if (!ourClipper.HasValue)
			{
				return true;
			}
			// When both clip, they match only if the rectangles are equal.
			return ourClipper.GetValueOrDefault() == theirClipper.GetValueOrDefault();
		}
		public static void TransformQuad(ref Quad quad, ref RenderTreeRoot.InternalRenderSettings renderSettings)
		{

                // The quad is passed by ref, so all four vertices are rewritten in place.
                quad.V1.Location = renderSettings.Transform.Transform(quad.V1.Location);
                quad.V2.Location = renderSettings.Transform.Transform(quad.V2.Location);
                quad.V3.Location = renderSettings.Transform.Transform(quad.V3.Location);
                quad.V4.Location = renderSettings.Transform.Transform(quad.V4.Location);
                quad.V1.Color *= renderSettings.ColorScale;
                quad.V2.Color *= renderSettings.ColorScale;
                quad.V3.Color *= renderSettings.ColorScale;
                quad.V4.Color *= renderSettings.ColorScale;
		}
	}
}
