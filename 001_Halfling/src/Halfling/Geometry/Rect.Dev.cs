/*
 * Builds the inline developer-editor GUI for a Rect, letting its four numbers be edited either as
 * position and size or as the four edges. A boolean keyed by the member's path picks the mode. A
 * right-click context menu on the editor region flips that boolean, and the layout below then
 * shows two rows of two labelled float fields for the chosen mode. The edited value is returned
 * boxed.
 */
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Microsoft.Xna.Framework;

namespace Halfling.Geometry
{
	public partial struct Rect : IEditable
	{
		/// <summary>
		/// Gets the editor form factor
		/// </summary>
		/// <returns>The editor form factor.</returns>
		/// <param name="ef">The editor factory.</param>
		/// <param name="member">The member being edited.</param>
		/// <param name="curPath">The current path to where the constant numeric value is stored.</param>
		/// <param name="flags">Editor flags.</param>
		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath,
			EditorFlags flags)
		{
			// The shorter forms work nicely.
			return EditorFormFactor.Inline;
		}

		/// <summary>
		/// Builds a GUI to edit this object.
		/// </summary>
		/// <returns>The GUI's return type.</returns>
		/// <param name="gui">The GUI generator.</param>
		/// <param name="ef">The editor factory.</param>
		/// <param name="member">The member being edited.</param>
		/// <param name="curPath">The current path to where the constant numeric value is stored.</param>
		/// <param name="flags">Editor flags.</param>
		object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath,
			EditorFlags flags)
		{
			// The key is curPath plus a fixed suffix, so each edited member path gets its own mode
			// flag rather than one shared flag.
			QuickVar<bool> useLtrb = gui.GetVariable<bool>(curPath + ".useLtrb");

			// The menu is built before the layout region because the region below takes ctxMenu as
			// an argument to attach it.
			ContextMenuRef ctxMenu;
			using (gui.ContextMenu(out ctxMenu))
			{
				// This snapshot lets both radio items render and compare against the same state,
				// even after the first item has written a new value.
				bool ltrb = useLtrb;

				// Writing happens only when the user picks the option that is not already active,
				// so clicking the current mode leaves the flag unchanged.
				if (gui.MenuToggleItem(ToggleButton.Style.Radio, "XYWH", !ltrb) && ltrb)
				{
					useLtrb.Value = false;
				}

				if (gui.MenuToggleItem(ToggleButton.Style.Radio, "LTRB", ltrb) && !ltrb)
				{
					useLtrb.Value = true;
				}
			}

			// Editability comes from the editor flags, and the context menu with its tooltip is
			// attached here, so right-clicking anywhere in the fields switches modes.
			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, EditorHelpers.ReadOnly(flags), ctxMenu, EditorHelpers.ContextMenuTooltip))
			{
				if (useLtrb)
				{
					using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
					{
						// The two 50% columns with zero padding place a pair of fields side by
						// side in one row.
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
						{
							gui.Label("L:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							// The edges go through their setters, which keep the opposite edge
							// fixed. For example, with X=10 and Width=20 (Right=30), setting Left
							// to 15 gives X=15 and Width=15, so Right stays 30. Right and Bottom
							// are then read after the Left and Top changes.
							Left = gui.SingleEditField(Left);
						}

						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
						{
							gui.Label("T:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Top = gui.SingleEditField(Top);
						}
					}

					using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
					{
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
						{
							gui.Label("R:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Right = gui.SingleEditField(Right);
						}

						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
						{
							gui.Label("B:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Bottom = gui.SingleEditField(Bottom);
						}
					}
				}
				else
				{
					using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
					{
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
						{
							gui.Label("X:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							// In this mode the raw fields are edited in place by ref, so changing
							// X moves the rectangle without altering Width.
							gui.SingleEditField(ref X);
						}

						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
						{
							gui.Label("Y:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref Y);
						}
					}

					using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
					{
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
						{
							gui.Label("W:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref Width);
						}

						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
						{
							gui.Label("H:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref Height);
						}
					}
				}
			}
			// Boxes the struct's current value, with every edit made above, as the result.
			return this;
		}
	}
}
