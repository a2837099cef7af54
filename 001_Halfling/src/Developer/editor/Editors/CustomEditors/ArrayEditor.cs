/*
 * Draws an editable view of a one-dimensional array and returns the array to store after any
 * edits. A length field, per-element context menus (delete, insert before, move up or down) and an
 * "Add One" button record what the user asked for while the elements are drawn. Each element is
 * drawn by the factory's editor for the element type, and its value is written back into the
 * current array. After the loop at most one structural change is applied, which builds a new array
 * for resize, delete or insert, or swaps two slots in place for a move.
 */
using Halfling.Game;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Modding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Halfling.Developer.Editing.CustomEditors
{
	/// <summary>
	/// Handles single-dimensional arrays only: CanEdit accepts int[] and jagged int[][], but
	/// rejects int[,] because its rank is 2.
	/// </summary>
	public class ArrayEditor
	{
		public bool CanEdit(EditorFactory ef, Type type, MemberInfo member)
		{
			return type.IsArray && type.GetArrayRank() == 1;
		}

		public EditorFormFactor GetEditorFormFactor(EditorFactory ef,
			Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags)
		{
			return EditorFormFactor.ExpandableBelowOrPopout;
		}

		/// <summary>
		/// Returns either the same array, edited in place, or a new array after a resize, delete or
		/// insert, so the caller must store the returned value rather than rely on the original
		/// reference.
		/// </summary>
		public object OnEditorGui(QuickGui gui, EditorFactory ef, Type type, MemberInfo member,
			object curValue, string curPath, EditorFlags flags)
		{
			var array = (Array)curValue;
			var elementType = type.GetElementType();
			var isReadOnly = (flags & EditorFlags.ReadOnly) != 0;

			uint length;
			using (gui.InlineLabelLayout("Length"))
			{
				// The edited length is only compared with array.Length after the element loop, so
				// typing a new length here resizes the array at the end of this call.
				length = gui.UInt32EditField((uint)array.Length,
					EditorHelpers.ReadOnly(flags),
					isReadOnly ? QuickWidgetModifiers.ToolTip("Cannot change length because the array reference is read-only.") : null);
			}

			// Menu choices are only recorded here and applied after the loop, so the array being
			// drawn does not change size while it is iterated.
			int? deleteAtIndex = null;
			int? insertBeforeIndex = null;
			(int, int)? swapWithNeighborIndex = null;

			// Draw array elements
			for (int i = 0; i < array.Length; i++)
			{
				// Create every item's context menu
				ContextMenuRef menu = null;
				// Read-only arrays get no context menu, and menu stays null when it is passed to
				// the element's label.
				if (!isReadOnly)
				{
					using (gui.ContextMenu(out menu))
					{
						if (gui.MenuItem("Delete"))
							deleteAtIndex = i;

						if (gui.MenuItem("Insert Before"))
							insertBeforeIndex = i;

						if (i > 0)
						{
							if (gui.MenuItem("Move Up"))
								swapWithNeighborIndex = (i, i - 1);
						}

						if (i < array.Length - 1)
						{
							if (gui.MenuItem("Move Down"))
								swapWithNeighborIndex = (i, i + 1);
						}
					}
				}

				// Each element gets Nullable or Polymorphic only when the array carries the
				// matching Elements flag; the array's own flags such as ReadOnly are not carried
				// over.
				var elementFlags = EditorFlags.None;
				if ((flags & EditorFlags.ElementsNullable) != 0)
					elementFlags |= EditorFlags.Nullable;
				if ((flags & EditorFlags.ElementsPolymorphic) != 0)
					elementFlags |= EditorFlags.Polymorphic;

				var elementPath = curPath + "." + i;
				var elementValue = array.GetValue(i);
				var elementFormFactor = ef.GetEditorFormFactor(elementType, null, elementValue, elementPath, flags);
				// Inline elements are forced to the small-label layout, which has room only for
				// the index.
				if (elementFormFactor == EditorFormFactor.Inline)
					elementFormFactor = EditorFormFactor.InlineSmallLabel;
				// Small-label rows show just the index, for example "2"; other layouts also show
				// the value's ToString, for example "2 Sword".
				var elementName = elementFormFactor == EditorFormFactor.InlineSmallLabel ? i.ToString() : $"{i} {elementValue}";

				elementValue = EditorHelpers.WrapWithLabeledFormFactor(gui, ef, elementName, elementValue, elementPath, elementFormFactor,
					() => ef.OnEditorGui(gui, elementType, null, elementValue, elementPath, elementFlags),
					menu, EditorHelpers.ContextMenuTooltip);
				// Writing back before any resize lets the Array.Copy calls below carry this
				// frame's element edits into a new array.
				array.SetValue(elementValue, i);
			}

			// Add One button
			var addOneButtonElementType = elementType;
			if (!isReadOnly)
			{
				// Non-nullable elements whose type asks for subclass instantiation get a type drop
				// list beside the Add button, so the new slot can be filled with the chosen
				// subclass.
				if ((flags & EditorFlags.ElementsNullable) == 0
					&& Attribute.IsDefined(elementType, typeof(EditorInstantiateSubclassesAttribute)))
				{
					using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight,
						QuickWidgetModifiers.DisableAutoHeight, QuickWidgetModifiers.Height(28)))
					{
						var subclasses = new List<Type>(EditorHelpers.GetInstantiatableSubclassesOf(elementType));
						if (subclasses.Count > 0)
						{
							var nameList = new List<string>(subclasses.Select(subclass => subclass.Name));
							// The chosen subclass name is kept in a GUI variable keyed by this
							// array's path, so it persists between frames and defaults to the
							// first subclass found.
							var selectedNewInstanceType = gui.GetVariable(curPath + ".selectedNewInstanceType", nameList[0]);

							int index = nameList.IndexOf(selectedNewInstanceType);
							if (gui.Button(" Add One ", QuickWidgetModifiers.AutoWidth))
							{
								length++;
								addOneButtonElementType = subclasses[index];
							}
							gui.DropList(nameList, ref index, QuickWidgetModifiers.Width(300));
							selectedNewInstanceType.Value = (index >= 0 ? nameList[index] : null);
						}
					}
				}
				else
				{
					if (gui.Button("Add One"))
						length++;
				}
			}

			// This else-if chain applies only one change per call, and a length change wins over
			// delete, insert or move when several happen in the same frame.
			if (length != array.Length)
			{
				// Resize required
				var newArray = Array.CreateInstance(elementType, new long[] { length });
				// Growing from 3 to 5 copies elements 0 to 2, and shrinking from 5 to 3 copies
				// only the first 3.
				Array.Copy(array, newArray, Math.Min(length, array.Length));
				if ((flags & EditorFlags.ElementsNullable) == 0)
				{
					// New trailing slots get fresh instances of the Add One type, or null when it
					// cannot be built; with nullable elements they keep the element type's
					// default.
					for (int i = array.Length; i < newArray.Length; i++)
						newArray.SetValue(EditorHelpers.CreateNewInstanceOf(addOneButtonElementType, true), i);
				}
				array = newArray;
			}
			else if (deleteAtIndex != null)
			{
				var newArray = Array.CreateInstance(elementType, array.Length - 1);
				Array.Copy(array, 0, newArray, 0, deleteAtIndex.Value);
				// Deleting index 1 from 4 elements copies element 0, then copies elements 2 and 3
				// into slots 1 and 2 of the 3-element array.
				Array.Copy(array, deleteAtIndex.Value + 1, newArray, deleteAtIndex.Value, newArray.Length - deleteAtIndex.Value);
				array = newArray;
			}
			else if (insertBeforeIndex != null)
			{
				var newArray = Array.CreateInstance(elementType, array.Length + 1);
				Array.Copy(array, 0, newArray, 0, insertBeforeIndex.Value);
				// Inserting before index 1 in 3 elements copies element 0, then moves elements 1
				// and 2 to slots 2 and 3, leaving slot 1 for the new value.
				Array.Copy(array, insertBeforeIndex.Value, newArray, insertBeforeIndex.Value + 1, array.Length - insertBeforeIndex.Value);
				if ((flags & EditorFlags.ElementsNullable) == 0)
					newArray.SetValue(EditorHelpers.CreateNewInstanceOf(elementType, true), insertBeforeIndex.Value);
				array = newArray;
			}
			else if (swapWithNeighborIndex != null)
			{
				// A move swaps two existing slots in place, so no new array is built.
				var i = swapWithNeighborIndex.Value.Item1;
				var j = swapWithNeighborIndex.Value.Item2;
				var tmp = array.GetValue(i);
				array.SetValue(array.GetValue(j), i);
				array.SetValue(tmp, j);
			}

			return array;
		}
	}
}
