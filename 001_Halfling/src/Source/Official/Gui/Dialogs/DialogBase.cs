/*
 * Runs a dialog as a state on the director stack. Its root widget is switched on when the push
 * finishes and off when the pop finishes. Each update can also update the state beneath it, and
 * each draw can draw that state first. While the root widget is still rendering, the dialog asks
 * to stay in limbo.
 */
using Halfling.Application;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Menu;
using System;

namespace Halfling.Gui.Dialogs
{
	[Serialization.ReflectiveSerialization(Explicit = true)]
	public abstract partial class DialogBase : GuiRoot
	{
		public void CopySettingsFrom(DialogBase other)
		{
			// A null source throws. Otherwise the root widget's settings, the background colour
			// and the UpdateParent flag are copied over.
			if (other == null) throw new ArgumentNullException(nameof(other));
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
			// The dialog's own update always runs first. The state beneath updates afterwards, and
			// only when UpdateParent is true.
			base.Update(updateParent);
			if (UpdateParent)
				updateParent.Invoke();
		}

		/// <summary>
		/// For a background alpha of 0.5, the state below is drawn first and the dialog then draws
		/// over it. At alpha 1 that draw is skipped entirely.
		/// </summary>
		protected override void Draw(StateMethodInvoker drawParent)
		{
			// Draw the parent first if we aren't opaque
			if (BackgroundColor.A < 1)
				drawParent.Invoke();
            // Now draw the box
			base.Draw(drawParent);
		}

		void DrawTranslucentOverlay(GraphicsManager gfx, IntRect pixelrect, Rect uiscreenrect, Graphics.Color colorscale)
		{
			// Draw translucent overlay
			var overlayColor = BackgroundColor * RootWidget.RenderSettings.ColorScale;
			// The background is multiplied by the root's colour scale. A result with zero alpha
			// draws nothing.
			if (overlayColor.A > 0)
			{
				// The using block restores the previous transform after the quad spanning -1 to 1
				// is drawn unmaterialled under a Y-flip.
				using (App.Graphics.PushTransform())
				{
					App.Graphics.Transform = Matrix.YFlip;
					App.Graphics.SetToMaterial(null);
					App.Graphics.Draw(new Quad(Rect.FromEdges(-1, -1, 1, 1), overlayColor));
				}
			}
		}

		protected override bool KeepInLimbo()
		{
			// The dialog stays in limbo for as long as its root widget reports rendering as
			// active.
			return RootWidget.IsRenderingActive;
		}
	}
}
