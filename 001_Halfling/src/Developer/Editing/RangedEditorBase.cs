/*
 * Wraps a subclass's plain editor with range handling driven by a RangedAttribute on the member.
 * Without the attribute, the plain editor is used unchanged. If the attribute has no slider, or
 * the user picks "Text" from the context menu, the plain editor's result is clamped to the range
 * through double. Otherwise a horizontal scroll bar edits the value as a float, and the result is
 * converted back to TValue.
 */
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using System;
using System.Reflection;

namespace Halfling.Developer.Editing
{
	public abstract partial class RangedEditorBase<TValue>
		: EditorBase<TValue>
	{
		/// <summary>
		/// Sealed so subclasses supply only OnUnrangedEditorGui, and the range rules stay in one
		/// place.
		/// </summary>
		protected sealed override TValue OnEditorGui(
			QuickGui gui,
			EditorFactory ef,
			MemberInfo member,
			TValue curValue,
			string curPath,
			EditorFlags flags
		)
		{
			var rangedAttribute = EditorHelpers.GetAttribute<RangedAttribute>( member );
			if ( rangedAttribute == null ) {
				return OnUnrangedEditorGui( gui, ef, member, curValue, curPath, flags );
			}

			if ( !rangedAttribute.HasSlider ) {
				curValue = OnUnrangedEditorGui( gui, ef, member, curValue, curPath, flags );
				var x2 = Convert.ToDouble(curValue);
				// Example: with range 0..10, a typed 15 becomes 10 and a typed -3 becomes 0.
				x2 = Mathx.Clamp( x2, rangedAttribute.MinValue, rangedAttribute.MaxValue );
				return (TValue)Convert.ChangeType( x2, typeof(TValue) );
			}

			// The slider/text choice is stored per path, so each field keeps its own mode.
			var _noSlider = gui.GetVariable<bool>( curPath+".noSlider" );

			ContextMenuRef contextMenu;
			bool noSlider;
			using ( gui.ContextMenu( out contextMenu ) ) {
				noSlider = _noSlider;
				// The flag is written only when the clicked item differs from the current mode.
				if ( gui.MenuToggleItem( ToggleButton.Style.Radio, "Slider", !noSlider ) && noSlider ) {
					_noSlider.Value = false;
				}
				if ( gui.MenuToggleItem( ToggleButton.Style.Radio, "Text", noSlider ) && !noSlider ) {
					_noSlider.Value = true;
				}
			}

			if ( _noSlider ) {
				using ( gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, contextMenu, EditorHelpers.ContextMenuTooltip ) ) {
					curValue = OnUnrangedEditorGui( gui, ef, member, curValue, curPath, flags );
				}
				var x3 = Convert.ToDouble(curValue);
				x3 = Mathx.Clamp( x3, rangedAttribute.MinValue, rangedAttribute.MaxValue );
				return (TValue)Convert.ChangeType( x3, typeof(TValue) );
			}

			float scrollInterval;
			if ( rangedAttribute.SliderInterval > 0 ) {
				scrollInterval = Convert.ToSingle( Convert.ChangeType(rangedAttribute.SliderInterval,typeof(TValue)) );
			} else {
				// For integral TValue, 0.5 converts to 0 and the interval becomes 1, so the slider
				// moves in whole steps. For floating types the interval is 0.
				scrollInterval = Convert.ToDouble( Convert.ChangeType(0.5,typeof(TValue)) ).Equals(0) ? 1 : 0 ;
			}
			var x = Convert.ToSingle(curValue);
			x = gui.HorizontalScrollBar( x,
				QuickWidgetModifiers.MinValue( (float)rangedAttribute.MinValue ),
				QuickWidgetModifiers.MaxValue( (float)rangedAttribute.MaxValue ),
				QuickWidgetModifiers.ScrollInterval( scrollInterval ),
				QuickWidgetModifiers.ShowValueText,
				contextMenu, EditorHelpers.ContextMenuTooltip,
				EditorHelpers.ReadOnly(flags)
			);
			// The float from the scroll bar is converted back, so integral types round; for
			// example, 2.6 becomes 3.
			return (TValue)Convert.ChangeType( x, typeof(TValue) );
		}
	}
}
