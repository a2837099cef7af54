/*
 * Helpers that place a caption and hand back an open layout region for the caller's widgets. Each
 * method returns the popper of a region that is still open, so the caller must dispose it,
 * typically with using, after declaring its widgets. The inline variants draw the label in a
 * left-docked inner region that closes before returning. BelowLabelLayout instead draws the label
 * first and opens an indented region under it.
 */
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;
using Halfling.Graphics;

namespace Halfling.Developer.Editing
{
	public static class QuickGuiExtensions
	{
		public static LayoutPopper InlineLabelLayout(this QuickGui gui, string labelText, params IQuickWidgetModifier<Label>[] labelModifiers)
		{
			var retVal = gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom);
			// The label column is docked left at 40% width and closed at once, so widgets declared
			// before the returned popper is disposed fill the space beside it.
			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, 
				QuickWidgetModifiers.Dock(DockMode.Left),
				QuickWidgetModifiers.PercentileWidth(40),
				QuickWidgetModifiers.DisableAutoWidth,
				QuickWidgetModifiers.BorderPadding(2, 0, 2, 0)))
			{
				gui.Label(labelText,
					QuickWidgetModifiers.TextAlignLeft,
					QuickWidgetModifiers.ClipText,
					new QuickWidgetModifierArray<Label>(labelModifiers));
			}

			return retVal;
		}


		public static LayoutPopper InlineSmallLabelLayout(this QuickGui gui, string labelText, params IQuickWidgetModifier<Label>[] labelModifiers)
		{
			var retVal = gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom);
			// Unlike InlineLabelLayout, this column sizes to the label text, with 24 as its
			// minimum width.
			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, 
				QuickWidgetModifiers.Dock(DockMode.Left),
				QuickWidgetModifiers.MinAutoWidth(24),
				QuickWidgetModifiers.BorderPadding(2, 0, 2, 0)))
			{
				gui.Label(labelText,
					QuickWidgetModifiers.TextAlignLeft,
					QuickWidgetModifiers.ClipText,
					QuickWidgetModifiers.AutoWidth,
					new QuickWidgetModifierArray<Label>(labelModifiers));
			}

			return retVal;
		}


		public static LayoutPopper BelowLabelLayout(this QuickGui gui, string labelText, params IQuickWidgetModifier<Label>[] labelModifiers)
		{
			gui.Label(labelText, 
				QuickWidgetModifiers.TextAlignLeft,
				new QuickWidgetModifierArray<Label>(labelModifiers));
			// The 24-unit left padding indents the caller's widgets under the label.
			var retVal = gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, 
				QuickWidgetModifiers.BorderPadding(24, 0, 0, 0));

			return retVal;
		}
	}
}
