/*
 * Helpers shared by the quad render batches: they decide when a batch must keep a clipper and bake
 * render settings into quad vertices.
 */
using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	public static class RenderBatchUtil
	{
		#region Methods
		/// <summary>
		/// Clipping is needed only when a clipper exists and the leaf's bounds are either unknown
		/// or not fully inside it.
		/// </summary>
		public static bool NeedsClip(Rect? leafBounds, Rect? clipper)
		{
			return clipper.HasValue && (!leafBounds.HasValue || !clipper.Value.Contains(leafBounds.Value));
		}

		/// <summary>
		/// When both sides need clipping, both clippers are non-null, and they must then be equal.
		/// </summary>
		public static bool AreClippersCompatible(Rect? ourClipper, Rect? leafBounds, Rect? theirClipper)
		{
			bool needsClipOurs = NeedsClip(leafBounds, ourClipper);
			bool needsClipTheirs = NeedsClip(leafBounds, theirClipper);
			
			if (!needsClipOurs && !needsClipTheirs)
				return true;
			else if (needsClipOurs != needsClipTheirs)
				return false;
			else
				return ourClipper.Value.Equals(theirClipper.Value);
		}

		public static void TransformQuad(ref Quad quad, ref RenderTreeRoot.InternalRenderSettings renderSettings)
		{
			quad.V1.Location = renderSettings.Transform.TransformPoint(quad.V1.Location, true);
			quad.V2.Location = renderSettings.Transform.TransformPoint(quad.V2.Location, true);
			quad.V3.Location = renderSettings.Transform.TransformPoint(quad.V3.Location, true);
			quad.V4.Location = renderSettings.Transform.TransformPoint(quad.V4.Location, true);
			quad.V1.Color *= renderSettings.ColorScale;
			quad.V2.Color *= renderSettings.ColorScale;
			quad.V3.Color *= renderSettings.ColorScale;
			quad.V4.Color *= renderSettings.ColorScale;
		}
		#endregion
	}
}
