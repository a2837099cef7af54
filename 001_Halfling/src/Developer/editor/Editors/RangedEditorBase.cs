/*
 * Adds optional range limits and a slider on top of a plain value editor for any TValue that
 * converts to and from double and float. Without a RangedAttribute on the member, drawing is
 * passed straight to OnUnrangedEditorGui. A ranged member without a slider uses that plain editor
 * and then clamps the result. A ranged member with a slider gets a right-click menu that switches
 * between a clamped text field and a scroll bar, and the choice is kept per path in a GUI
 * variable.
 */
using System;
using System.Reflection;
using Halfling.Gui;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing
{
	public abstract partial class RangedEditorBase<TValue> : EditorBase<TValue>
	{
		/// <summary>
		/// Sealed, so subclasses provide only OnUnrangedEditorGui and every ranged member goes
		/// through the clamping below.
		/// </summary>
		protected sealed override TValue OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
			TValue curValue, string curPath, EditorFlags flags)
		{
			var rangedAttr = EditorHelpers.GetAttribute<RangedAttribute>(member);
			if (rangedAttr == null)
			{
				// Editor is not ranged
				return OnUnrangedEditorGui(gui, ef, member, curValue, curPath, flags);
			}
			else if (!rangedAttr.HasSlider)
			{
				// Editor is ranged without slider
				curValue = OnUnrangedEditorGui(gui, ef, member, curValue, curPath, flags);
				double unrangedValue = Convert.ToDouble(curValue);
				// The value is clamped as a double and then converted back, so 150 with range 0 to
				// 100 becomes 100 of the original type.
				double newRangedValue = Mathx.Clamp(unrangedValue, rangedAttr.MinValue, rangedAttr.MaxValue);

				// Cast back to original type after casting to double
				return (TValue)Convert.ChangeType(newRangedValue, typeof(TValue));
			}

			// Editor is ranged type with slider

			var noSlider = gui.GetVariable(curPath + ".noSlider", false);

			ContextMenuRef contextMenu;
			using (gui.ContextMenu(out contextMenu))
			{
				// The current mode is read once, so both radio items show the same state, and the
				// variable is written only when the user picks the other mode.
				bool noSliderValue = noSlider;

				if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Slider", !noSliderValue))
				{
					if (noSliderValue)
						noSlider.Value = false;
				}

				if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Text", noSliderValue))
				{
					if (!noSliderValue)
						noSlider.Value = true;
				}
			}

			if (noSlider)
			{
				// The text field is wrapped in a region that carries the context menu, so
				// right-clicking still lets the user switch back to the slider.
				using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
					contextMenu, EditorHelpers.ContextMenuTooltip))
				{
					curValue = OnUnrangedEditorGui(gui, ef, member, curValue, curPath, flags);
				}

				double unrangedValue = Convert.ToDouble(curValue);
				double newRangedValue = Mathx.Clamp(unrangedValue, rangedAttr.MinValue, rangedAttr.MaxValue);

				// Cast back to original type after casting to double
				return (TValue)Convert.ChangeType(newRangedValue, typeof(TValue));
			}
			else
			{
				// Slider
				float sliderInterval;
				// An explicit interval is first converted to TValue, so for an integer type an
				// interval of 2.7 becomes 3.
				if (rangedAttr.SliderInterval > 0)
					sliderInterval = Convert.ToSingle(Convert.ChangeType(rangedAttr.SliderInterval, typeof(TValue)));
				else if (Convert.ToDouble(Convert.ChangeType(0.5, typeof(TValue))).Equals(0))
					sliderInterval = 1;
				else
					sliderInterval = 0;

				// The scroll bar works in float, so limits and values pass through single
				// precision, and the result is converted back to TValue at the end.
				float floatValue = Convert.ToSingle(curValue);
				floatValue = gui.HorizontalScrollBar(floatValue,
					QuickWidgetModifiers.MinValue((float)rangedAttr.MinValue),
					QuickWidgetModifiers.MaxValue((float)rangedAttr.MaxValue),
					QuickWidgetModifiers.ScrollInterval(sliderInterval),
					QuickWidgetModifiers.ShowValueText,
					contextMenu, EditorHelpers.ContextMenuTooltip, EditorHelpers.ReadOnly(flags)
				);

				// Convert back into TValue
				return (TValue)Convert.ChangeType(floatValue, typeof(TValue));
			}
		}
	}
}
