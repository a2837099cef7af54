/*
 * Edits a System.Drawing.Point as two side-by-side half-width columns, each holding a 24-unit
 * left-docked label and an integer field for X or Y. Point is a struct, so the fields are set on
 * the local copy and the caller must use the returned value.
 */
using System.Reflection;
using System.Drawing;
using JetBrains.Annotations;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Developer.Editing.CustomEditors
{
	[DefaultEditor]
	public class PointEditor : EditorBase<Point>
	{
		protected override Point OnEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			MemberInfo	member,
			Point		curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			// The read-only modifier goes to this outer region only, not to the two integer
			// fields.
			using(gui.LayoutRegion
			(
				LayoutAlgorithms.StretchLeftToRight,
				QuickWidgetModifiers.WidgetPadding (0, 0),
				EditorHelpers.ReadOnly (flags)
			))
			{
				using(gui.LayoutRegion
				(
					LayoutAlgorithms.StretchTopToBottom,
					QuickWidgetModifiers.DisableAutoWidth,
					QuickWidgetModifiers.PercentileWidth (50),
					QuickWidgetModifiers.WidgetPadding (0, 0)
				))
				{
					gui.Label ("X:", QuickWidgetModifiers.Dock (DockMode.Left), QuickWidgetModifiers.Width (24));
					curValue.X = gui.Int32EditField (curValue.X);
				}

				using(gui.LayoutRegion
				(
					LayoutAlgorithms.StretchTopToBottom,
					QuickWidgetModifiers.DisableAutoWidth,
					QuickWidgetModifiers.PercentileWidth (50),
					QuickWidgetModifiers.WidgetPadding (0, 0)
				))
				{
					gui.Label ("Y:", QuickWidgetModifiers.Dock (DockMode.Left), QuickWidgetModifiers.Width (24));
					curValue.Y = gui.Int32EditField (curValue.Y);
				}
			}

			return curValue;
		}
	}
}
