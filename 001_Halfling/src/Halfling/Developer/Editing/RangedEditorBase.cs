/*
 * Wraps a subclass's plain editor with range handling driven by a RangedAttribute on the member.
 * Without the attribute it calls OnUnrangedEditorGui directly, and without a slider it clamps
 * whatever that editor returns. With a slider, a context menu switches between a clamped text
 * editor and a horizontal scroll bar. Values pass through double or float and back with
 * Convert.ChangeType, so TValue must support those conversions.
 */
using System;
using System.Reflection;
using JetBrains.Annotations;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Developer.Editing
{
	public abstract class RangedEditorBase<TValue> : EditorBase<TValue>
	{
		protected abstract TValue OnUnrangedEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			MemberInfo	member,
			TValue		curValue,
			string		curPath,
			EditorFlags	flags
		);

		protected sealed override TValue OnEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			MemberInfo	member,
			TValue		curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			var rangedAttrib = EditorHelpers.GetAttribute<RangedAttribute> (member);
			if(rangedAttrib == null)
			{
				return OnUnrangedEditorGui (gui, ef, member, curValue, curPath, flags);
			}

			if(!rangedAttrib.HasSlider)
			{
				curValue = OnUnrangedEditorGui (gui, ef, member, curValue, curPath, flags);
				double v = Convert.ToDouble (curValue);
				// For an int member ranged 0 to 10, typing 15 gives 15.0, which is clamped to 10.0
				// and then converted back to 10.
				v = Mathx.Clamp (v, rangedAttrib.MinValue, rangedAttrib.MaxValue);
				return (TValue) Convert.ChangeType (v, typeof (TValue));
			}

			// A per-path GUI variable holds the chosen mode; false means the slider is shown.
			var noSlider = gui.GetVariable<bool> (curPath + ".noSlider");
			ContextMenuRef menu;
			using(gui.ContextMenu (out menu))
			{
				bool noTog = noSlider;
				if(gui.MenuToggleItem (ToggleButton.Style.Radio, "Slider", !noTog) && noTog)
				{
					noSlider.Value = false;
				}
				if(gui.MenuToggleItem (ToggleButton.Style.Radio, "Text", noTog) && !noTog)
				{
					noSlider.Value = true;
				}
			}

			if(noSlider)
			{
				// The menu goes on a layout region around the plain editor because
				// OnUnrangedEditorGui takes no modifiers.
				using(gui.LayoutRegion (LayoutAlgorithms.StretchTopToBottom, menu, EditorHelpers.ContextMenuTooltip))
				{
					curValue = OnUnrangedEditorGui (gui, ef, member, curValue, curPath, flags);
				}
				double v = Convert.ToDouble (curValue);
				v = Mathx.Clamp (v, rangedAttrib.MinValue, rangedAttrib.MaxValue);
				return (TValue) Convert.ChangeType (v, typeof (TValue));
			}
			else
			{
				float scrollIntv;
				if(rangedAttrib.SliderInterval > 0.0)
				{
					// The interval is converted to TValue first, so an int member with
					// SliderInterval 2.5 steps by 2, since Convert rounds half to even.
					scrollIntv = Convert.ToSingle (Convert.ChangeType (rangedAttrib.SliderInterval, typeof (TValue)));
				}
				else
				{
					// Converting 0.5 to an integral TValue gives 0, so integer types step by 1
					// while floating-point types get an interval of 0.
					TValue oneHalf = (TValue) Convert.ChangeType (0.5, typeof (TValue));
					scrollIntv = Convert.ToDouble (oneHalf) == 0.0 ? 1 : 0;
				}

				float v = Convert.ToSingle (curValue);
				v = gui.HorizontalScrollBar
				(
					v,
					QuickWidgetModifiers.MinValue ((float) rangedAttrib.MinValue),
					QuickWidgetModifiers.MaxValue ((float) rangedAttrib.MaxValue),
					QuickWidgetModifiers.ScrollInterval (scrollIntv),
					QuickWidgetModifiers.ShowValueText,
					menu,
					EditorHelpers.ContextMenuTooltip,
					EditorHelpers.ReadOnly (flags)
				);
				// The float from the scroll bar is converted back to TValue, which rounds it for
				// integer types.
				return (TValue) Convert.ChangeType (v, typeof (TValue));
			}
		}
	}
}
