/*
 * Modal dialog base that sits over a parent state. Each update runs the dialog's own widgets, and
 * also the parent's when UpdateParent is set. Each draw can render the parent first, then a
 * full-screen tint in BackgroundColor, then the dialog's widgets. Subclasses build their widget
 * tree in RootWidget and copy shared settings through CopySettingsFrom.
 */
using System;
using Halfling.Input;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Graphics.RenderTrees;

namespace Halfling.Gui.Dialogs
{
   public abstract class DialogBase : GuiRoot<Widget>
   {
      public Graphics.Color BackgroundColor { get; set; }
      public bool UpdateParent { get; set; }

      protected DialogBase() : base(null)
      {
         AutoClear = false;
      }

      /// <summary>
      /// Adds a child to the dialog, under a full-screen box that is made the root widget when the dialog has none (as GuiRoot does);
      /// a root widget of another kind is kept, moved under that box.
      /// </summary>
      public void AddChild(Widget child)
      {
         var box = RootWidget as SimpleBox;
         if (box == null)
         {
            var existing = RootWidget;
            box = new SimpleBox { AnchorRect = AnchorPresets.Fill, BlocksInput = false };
            box.NineSlice.ComponentActive = false;
            RootWidget = box;
            if (existing != null)
            {
               box.AddChild(existing);
            }
         }
         box.AddChild(child);
      }

      public void CopySettingsFrom(DialogBase other)
      {
         if (other == null)
         {
            throw new ArgumentNullException(nameof(other));
         }
         BackgroundColor = other.BackgroundColor;
         UpdateParent = other.UpdateParent;
      }

      /// <summary>
      /// The dialog's own update runs first; the parent state is advanced afterwards only if
      /// UpdateParent is set, otherwise it is not updated at all.
      /// </summary>
      protected override void Update(StateMethodInvoker updateParent)
      {
         base.Update(updateParent);
         if (UpdateParent)
         {
            updateParent.Invoke();
         }
      }

      /// <summary>
      /// Alpha decides the layers. At 0.5 the parent is drawn and then tinted; at 1 the parent is
      /// skipped because the opaque overlay would hide it; at 0 only the parent is drawn, with no
      /// overlay. The widgets are always drawn last, on top.
      /// </summary>
      protected override void Draw(StateMethodInvoker drawParent)
      {
         if (BackgroundColor.A < 1)
         {
            drawParent.Invoke();
         }
         if (BackgroundColor.A > 0)
         {
            DrawTranslucentOverlay();
         }
         base.Draw(drawParent);
      }

      void DrawTranslucentOverlay()
      {
         // The quad spans -1 to 1 on both axes under the YFlip matrix with no material; the
         // caller's transform is saved here and restored after the draw.
         var transform = App.Graphics.Transform;
         App.Graphics.Transform = Matrix.YFlip;
         App.Graphics.SetToMaterial(null);
         var gfx = new Graphics.Quad(Rect.FromEdges(-1, -1, 1, 1), BackgroundColor);
         App.Graphics.Draw(ref gfx);
         App.Graphics.Transform = transform;
      }
   }
}
