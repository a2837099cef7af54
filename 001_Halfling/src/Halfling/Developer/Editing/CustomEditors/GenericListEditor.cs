/*
 * Edits closed List<T>, ListDataSource<T> and IList<T> values with the same layout as the array
 * editor. It shows a count field, per-element context menus and labeled element sub-editors
 * obtained from the EditorFactory, then applies at most one count change or menu action. The
 * public entry point closes the private generic helper over the element type via reflection, so
 * the list is handled through its typed IList<T> interface. Unlike the array editor, it changes
 * the list in place and returns that same instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;
using Halfling.Gui.Components.DataBinding;
using Halfling.Collections;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Developer.Editing.CustomEditors
{
	[DefaultEditor]
	public class GenericListEditor : IEditor
	{
		public bool CanEdit(EditorFactory ef, Type type, MemberInfo member)
		{
			// Open generic types and generic definitions are excluded so that GetGenericArguments
			// yields a concrete element type.
			return
				type.IsGenericType &&
				!type.ContainsGenericParameters &&
				!type.IsGenericTypeDefinition &&
				(
					type.GetGenericTypeDefinition () == typeof (List<>) ||
					type.GetGenericTypeDefinition () == typeof (ListDataSource<>) ||
					type.GetGenericTypeDefinition () == typeof (IList<>)
				);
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
			// Only the first type argument is used; each accepted definition has exactly one.
			var targ = type.GetGenericArguments ()[0];
			var mtd = typeof (GenericListEditor).GetMethod
			(
				"OnListEditorGui",
				BindingFlags.NonPublic | BindingFlags.Static
			).MakeGenericMethod (targ);
			// curValue must implement IList<T> for the call to bind, and exceptions thrown inside
			// the helper arrive wrapped in TargetInvocationException.
			return mtd.Invoke (null, new object [] { gui, ef, targ, member, curValue, curPath, flags });
		}

		/// <summary>
		/// Reached only through reflection from OnEditorGui, hence the attribute.
		/// </summary>
		[UsedImplicitly]
		private static IList <TElement> OnListEditorGui <TElement>
		(
			QuickGui		gui,
			EditorFactory		ef,
			Type			elementType,
			MemberInfo		member,
			IList <TElement>	list,
			string			curPath,
			EditorFlags		flags
		)
		{
			uint len;
			using(gui.InlineLabelLayout ("Count"))
			{
				len = gui.UInt32EditField
				(
					(uint) list.Count
				);
			}

			int? removeIdx = null;
			int? insertIdx = null;
			Pair <int, int>? mvIndices = null;
			for(int i = 0; i < list.Count; i++)
			{
				ContextMenuRef menu;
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
					if(i < list.Count - 1 && gui.MenuItem ("Move Down"))
					{
						mvIndices = new Pair<int, int> (i, i + 1);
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

				string elementPath = curPath + "." + i;
				TElement elementValue = list[i];
				var elemEditor = ef.GetEditorFormFactor (elementType,
									 null,
									 elementValue,
									 elementPath,
									 flags);
				if(elemEditor == EditorFormFactor.None)
				{
					elemEditor = EditorFormFactor.InlineSmallLabel;
				}

				// Elements are always labeled by index alone; the result is cast back to TElement
				// and stored in place.
				elementValue = (TElement) EditorHelpers.WrapWithLabeledFormFactor
				(
					gui,
					ef,
					i.ToString (),
					(object) elementValue,
					elementPath,
					elemEditor,
					() =>
					{
						return ef.OnEditorGui
						(
							gui,
							elementType,
							null,
							elementValue,
							elementPath,
							elementFlags
						);
					},
					menu,
					EditorHelpers.ContextMenuTooltip
				);

				list[i] = elementValue;
			}

			if(gui.Button ("Add One"))
			{
				++len;
			}

			// Growing appends new instances, or default values when elements are nullable.
			// Shrinking from 5 to 2 removes indices 4, 3 and 2 from the end. A count change takes
			// precedence over any menu action chosen in the same pass.
			if(len > list.Count)
			{
				while(len > list.Count)
				{
					if((flags & EditorFlags.ElementsNullable) == 0)
					{
						list.Add ((TElement) EditorHelpers.CreateNewInstanceOf (elementType, true));
					}
					else
					{
						list.Add (default (TElement));
					}
				}
			}
			else if(len < list.Count)
			{
				while(len < list.Count)
				{
					list.RemoveAt (list.Count - 1);
				}
			}
			else if(removeIdx.HasValue)
			{
				list.RemoveAt (removeIdx.Value);
			}
			else if(insertIdx.HasValue)
			{
				if((flags & EditorFlags.ElementsNullable) == 0)
				{
					list.Insert (insertIdx.Value, (TElement) EditorHelpers.CreateNewInstanceOf (elementType, true));
				}
				else
				{
					list.Insert (insertIdx.Value, default (TElement));
				}
			}
			else if(mvIndices != null)
			{
				int idx1 = mvIndices.Value.First;
				int idx2 = mvIndices.Value.Second;

				// Swaps the two neighbouring entries chosen by Move Up or Move Down.
				var tmp = list[idx1];
				list[idx1] = list[idx2];
				list[idx2] = tmp;
			}

			return list;
		}
	}
}
