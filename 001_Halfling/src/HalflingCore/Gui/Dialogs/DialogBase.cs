/*
 * Holds the behavior shared by the dialog states. The root widget is switched on when a push
 * completes and off when a pop completes. The state below is updated only when UpdateParent is
 * set, and it is drawn first whenever the background is not fully opaque. A popped dialog stays in
 * limbo for as long as its root widget still reports rendering active.
 */
using System;
using Halfling;
using Halfling.Application;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Display;
using Halfling.Input;

namespace Halfling.Gui.Dialogs
{
	[ReflectiveSerialization(Explicit = true)]
	public abstract partial class DialogBase : GuiRoot
	{
		/// <summary>
		/// Copies the root widget settings, BackgroundColor and UpdateParent. Each derived dialog
		/// calls this before copying its own children.
		/// </summary>
		public void CopySettingsFrom(DialogBase other)
		{
			if (other == null) { throw new ArgumentNullException("other"); }
			RootWidget.CopySettingsFrom(other.RootWidget);
			BackgroundColor = other.BackgroundColor;
			UpdateParent = other.UpdateParent;
		}

		protected override void PushedDelayed()
		{
			base.PushedDelayed();
			RootWidget.SelfActive = true;
		}

		protected override void PoppedDelayed()
		{
			base.PoppedDelayed();
			RootWidget.SelfActive = false;
		}

		protected override void Update(StateMethodInvoker updateParent)
		{
			base.Update(updateParent);

			if (UpdateParent)
			{
				updateParent();
			}
		}

		protected override void Draw(StateMethodInvoker drawParent)
		{
			// do this to support BackgroundColor.A < 1.0f
			if (BackgroundColor.A < 1.0f)
			{
				drawParent();
			}

			base.Draw(drawParent);
		}

		private void DrawTranslucentOverlay(GraphicsManager gfx, IntRect pixelrect, Rect uiscreenrect, Color colorscale)
		{
			// The full-screen quad spans -1 to 1 on both axes with the Y-flip transform and no
			// material. It is skipped when the scaled colour has zero alpha.
			Color bg = BackgroundColor * RootWidget.RenderSettings.ColorScale;
			if (bg.A > 0.0f)
			{
				using (App.Graphics.PushTransform())
				{
					App.Graphics.Transform = Matrix.YFlip;
					App.Graphics.SetToMaterial(null);
					App.Graphics.Draw(new Quad(Rect.FromEdges(-1.0f, -1.0f, 1.0f, 1.0f), bg));
				}
			}
		}

		protected override bool KeepInLimbo()
		{
			return RootWidget.IsRenderingActive;
		}

	}
}
