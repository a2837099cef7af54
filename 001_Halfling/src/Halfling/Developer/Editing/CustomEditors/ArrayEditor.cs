/*
 * Edits a one-dimensional array: a length field, a labeled sub-editor per element supplied by the
 * EditorFactory, per-element context menus and an Add One button. Element edits are written into
 * the existing array inside the loop, and afterwards at most one structural change is applied.
 * Resize, delete and insert build a new array, so callers must keep the returned value.
 */
using System;
using System.Reflection;
using JetBrains.Annotations;
using Halfling.Collections;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Developer.Editing.CustomEditors
{
	[DefaultEditor]
	public class ArrayEditor : IEditor
	{
		public bool CanEdit(EditorFactory ef, Type type, MemberInfo member)
		{
			// Jagged arrays pass because each level is rank 1; multi-dimensional arrays do not.
			return type.IsArray && type.GetArrayRank () == 1;
		}

		public EditorFormFactor GetEditorFormFactor
		(
			EditorFactory	ef,
			Type		type,
			MemberInfo	member,
			object		curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			return EditorFormFactor.ExpandableBelowOrPopout;
		}

		public object OnEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			Type		type,
			MemberInfo	member,
			object		curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			Array arr = (Array) curValue;
			Type elemType = type.GetElementType ();
			// Read-only locks the length field and suppresses both the context menus and the Add
			// One button.
			bool readOnly = (flags & EditorFlags.ReadOnly) != 0;

			uint len;
			using(gui.InlineLabelLayout ("Length"))
			{
				len = gui.UInt32EditField (
					(uint) arr.Length,
					EditorHelpers.ReadOnly (flags),
					readOnly ? QuickWidgetModifiers.ToolTip ("Cannot change length because the array reference is read-only.") : null
				);
			}

			int? removeIdx = null;
			int? insertIdx = null;
			Pair<int, int>? mvIndices = null;
			for(int i = 0; i < arr.Length; i++)
			{
				ContextMenuRef menu = null;
				if(!readOnly)
				{
					using(gui.ContextMenu (out menu))
					{
						if(gui.MenuItem ("Delete"))
						{
							removeIdx = i;
						}
						if(gui.MenuItem ("Insert Before"))
						{
							insertIdx = i;
						}
						if(i > 0 && gui.MenuItem ("Move Up"))
						{
							mvIndices = new Pair<int, int> (i, i - 1);
						}
						if(i < arr.Length - 1 && gui.MenuItem ("Move Down"))
						{
							mvIndices = new Pair<int, int> (i, i + 1);
						}
					}
				}

				EditorFlags elementFlags = EditorFlags.None;
				if((flags & EditorFlags.ElementsNullable) != 0)
				{
					elementFlags |= EditorFlags.Nullable;
				}
				if((flags & EditorFlags.ElementsPolymorphic) != 0)
				{
					elementFlags |= EditorFlags.Polymorphic;
				}

				// Paths nest by index, e.g. "root.items" at index 3 gives "root.items.3".
				string elementPath = curPath + "." + i;
				object elementValue = arr.GetValue (i);
				var elemEditor = ef.GetEditorFormFactor (elemType,
									 null,
									 elementValue,
									 elementPath,
									 flags);
				// Element types that report no form factor fall back to the small inline label.
				if(elemEditor == EditorFormFactor.None)
				{
					elemEditor = EditorFormFactor.InlineSmallLabel;
				}

				// Inline editors show only the index; larger ones add the element's string form,
				// e.g. "2 Foo".
				string elemLabel = elemEditor == EditorFormFactor.InlineSmallLabel
							? i.ToString ()
							: $"{i} {elementValue}";
				elementValue = EditorHelpers.WrapWithLabeledFormFactor
				(
					gui,
					ef,
					elemLabel,
					elementValue,
					elementPath,
					elemEditor,
					() =>
					{
						return ef.OnEditorGui
						(
							gui,
							elemType,
							null,
							elementValue,
							elementPath,
							elementFlags
						);
					},
					menu,
					EditorHelpers.ContextMenuTooltip
				);

				arr.SetValue (elementValue, i);
			}

			if(!readOnly)
			{
				if(gui.Button ("Add One"))
				{
					++len;
				}
			}

			// A length change wins over any menu action. Growing from 3 to 5 copies 3 elements and
			// fills indices 3 and 4 with new instances unless elements are nullable. Shrinking
			// from 5 to 2 keeps the first 2.
			if(len != arr.Length)
			{
				Array newArr = Array.CreateInstance (elemType, (long) len);
				Array.Copy (arr, newArr, Math.Min (len, arr.Length));
				if((flags & EditorFlags.ElementsNullable) == 0)
				{
					for(int i = arr.Length; i < newArr.Length; ++i)
					{
						newArr.SetValue (EditorHelpers.CreateNewInstanceOf (elemType, true), i);
					}
				}
				arr = newArr;
			}
			else if(removeIdx.HasValue)
			{
				Array newArr = Array.CreateInstance (elemType, arr.Length - 1);
				Array.Copy (arr, 0, newArr, 0, removeIdx.Value);
				// For length 4 with index 1 removed, one element is copied, then the 2 elements
				// from index 2 onward shift to 1 and 2.
				Array.Copy (arr, removeIdx.Value + 1, newArr, removeIdx.Value, newArr.Length - removeIdx.Value);
				arr = newArr;
			}
			else if(insertIdx.HasValue)
			{
				Array newArr = Array.CreateInstance (elemType, arr.Length + 1);
				Array.Copy (arr, 0, newArr, 0, insertIdx.Value);
				// For length 4 with an insert at 1, indices 1..3 move to 2..4, which frees slot 1.
				Array.Copy (arr, insertIdx.Value, newArr, insertIdx.Value + 1, arr.Length - insertIdx.Value);
				if((flags & EditorFlags.ElementsNullable) == 0)
				{
					newArr.SetValue (EditorHelpers.CreateNewInstanceOf (elemType, true), insertIdx.Value);
				}
				arr = newArr;
			}
			else if(mvIndices != null)
			{
				int idx1 = mvIndices.Value.First;
				int idx2 = mvIndices.Value.Second;

				// Moves swap in place, so the original array is returned.
				object tmp = arr.GetValue (idx1);
				arr.SetValue (arr.GetValue (idx2), idx1);
				arr.SetValue (tmp, idx2);
			}

			return arr;
		}
	}
}
