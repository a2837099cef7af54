/*
 * Draws an editor for single-dimension arrays: a length field, one row per element drawn by the
 * EditorFactory, and buttons for adding elements. Each element's edited value is written back into
 * the array as it is drawn. Delete, insert and move requests from the row context menus are only
 * recorded during the loop. After the loop, at most one structural change is applied per call, in
 * this priority: length change, delete, insert, swap. The method returns either the same array or
 * a new one, so the caller must store the returned value.
 */
using Halfling.Gui;
using Halfling.Gui.Quick;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class ArrayEditor
	{
		/// <summary>
		/// Only rank-1 arrays are accepted, so `int[]` qualifies but `int[,]` does not; the rest of
		/// the editor indexes elements with a single int.
		/// </summary>
		public bool CanEdit( EditorFactory ef, Type type, MemberInfo member ) {
			return type.IsArray && type.GetArrayRank() == 1;
		}

		public EditorFormFactor GetEditorFormFactor(
			EditorFactory ef,
			Type type, MemberInfo member,
			object curValue, string curPath,
			EditorFlags flags
		) {
			return EditorFormFactor.ExpandableBelowOrPopout;
		}
		
		public object OnEditorGui(
			QuickGui gui,
			EditorFactory ef,
			Type type,
			MemberInfo member,
			object curValue,
			string curPath,
			EditorFlags flags
		)
		{
			var array = (Array)curValue;
			var elementType = type.GetElementType();

			// When read-only, the length field is disabled, no context menus are built and no add
			// button is shown, so the array can only change through element editors.
			bool isReadOnly = (flags & EditorFlags.ReadOnly) != 0;
			
			uint newLength = 0;
			// A length typed here that differs from `array.Length` triggers the resize branch
			// after the element loop.
			using ( gui.InlineLabelLayout( "Length" ) ) {
				newLength = gui.UInt32EditField( (uint)array.Length,
					EditorHelpers.ReadOnly( flags ),
					isReadOnly? QuickWidgetModifiers.ToolTip("Cannot change length because the array reference is read-only.") : null
				);
			}

			// The requests are applied only after every row is drawn, so the loop indices stay
			// valid while iterating; if several are set, only the first matching branch below
			// runs.
			int? requestedDeleteIdx = null;
			int? requestedInsertPos = null;
			(int,int)? requestedSwap = null;
			Type possiblyNewInstanceType;

			for ( int i=0; i<array.Length; i++ ) {
				ContextMenuRef menu = null;
				if ( !isReadOnly ) {
					// Move Up is offered only from index 1 and Move Down only before the last
					// index, so a recorded swap always stays in bounds.
					using ( gui.ContextMenu( out menu ) ) {
						if ( gui.MenuItem( "Delete" ) ) {
							requestedDeleteIdx = i;
						}
						if ( gui.MenuItem( "Insert Before" ) ) {
							requestedInsertPos = i;
						}
						if ( i > 0 ) {
							if ( gui.MenuItem( "Move Up" ) ) {
								requestedSwap = (i, i-1);
							}
						}
						if ( i < array.Length-1 ) {
							if ( gui.MenuItem( "Move Down" ) ) {
								requestedSwap = (i, i+1);
							}
						}
					}
				}

				// Array-level ElementsNullable and ElementsPolymorphic become plain Nullable and
				// Polymorphic on each element, so the element editor treats each element as an
				// ordinary nullable or polymorphic value.
				EditorFlags elementFlags = EditorFlags.None;
				if ( (flags & EditorFlags.ElementsNullable) != 0 ) {
					elementFlags |= EditorFlags.Nullable;
				}
				if ( (flags & EditorFlags.ElementsPolymorphic) != 0 ) {
					elementFlags |= EditorFlags.Polymorphic;
				}
				
				// Paths such as "items.3" key each element's GUI state, such as its expanded flag,
				// separately from its siblings.
				var elementPath = curPath+"."+i;
				var elementValue = array.GetValue( i );

				var elementFormFactor = ef.GetEditorFormFactor( elementType, null, elementValue, elementPath, flags, false, false );

				// WrapWithLabeledFormFactor throws on forms it does not handle, so None falls back
				// to a small inline label.
				if ( elementFormFactor == EditorFormFactor.None ) {
					elementFormFactor = EditorFormFactor.InlineSmallLabel;
				}

				// Inline elements show only the index, such as "2". Other forms show the index and
				// the value's ToString, such as "2 Foo", because the header may be collapsed.
				var labelText = elementFormFactor == EditorFormFactor.InlineSmallLabel? i.ToString() : $"{i} {elementValue}" ;
				elementValue = EditorHelpers.WrapWithLabeledFormFactor(
					gui, ef, labelText,
					elementValue, elementPath, elementFormFactor,
					() => ef.OnEditorGui( gui, elementType, null, elementValue, elementPath, elementFlags, false, false ),
					menu, EditorHelpers.ContextMenuTooltip
				);

				// Elements are edited in place, so changes made by the element editor affect the
				// current array even when no structural change follows.
				array.SetValue( elementValue, i );
			}

			// New elements use the declared element type unless "Add One" picks a subclass below.
			possiblyNewInstanceType = elementType;

			if ( !isReadOnly ) {
				// The subclass picker is shown only when elements may not be null and the element
				// type carries EditorInstantiateSubclassesAttribute; otherwise a plain button
				// appends one element.
				if ( (flags & EditorFlags.ElementsNullable) == 0 && Attribute.IsDefined( elementType, typeof(EditorInstantiateSubclassesAttribute) ) ) {
					using ( gui.LayoutRegion( LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.DisableAutoHeight,QuickWidgetModifiers.Height(28) ) ) {
						var instantiableSubclasses = new List<Type>(EditorHelpers.GetInstantiatableSubclassesOf( elementType ));
						if ( instantiableSubclasses.Count > 0 ) {
							var instantiableSubclassNames = new List<string>( instantiableSubclasses.Select( (subclass) => subclass.Name ) );
							// The chosen subclass name is stored under the array's path, so the
							// drop list keeps its selection between calls; it defaults to the
							// first subclass.
							var _selectedNewInstanceType = gui.GetVariable<string>( curPath+".selectedNewInstanceType", instantiableSubclassNames[0] );
							var selectedNewInstanceTypeIdx = instantiableSubclassNames.IndexOf( _selectedNewInstanceType );
							if ( gui.Button(" Add One ", QuickWidgetModifiers.AutoWidth) ) {
								newLength++;
								possiblyNewInstanceType = instantiableSubclasses[selectedNewInstanceTypeIdx];
							}
							gui.DropList(
								instantiableSubclassNames,
								ref selectedNewInstanceTypeIdx,
								QuickWidgetModifiers.Width(300)
							);
							_selectedNewInstanceType.Value = selectedNewInstanceTypeIdx>=0? instantiableSubclassNames[selectedNewInstanceTypeIdx] : null;
						}
					}
				} else {
					if ( gui.Button("Add One") ) {
						newLength++;
					}
				}
			}

			// Example: shrinking 5 to 3 copies elements 0..2; growing 3 to 5 copies 3 and, unless
			// elements are nullable, fills slots 3 and 4 with new instances, or null where
			// creation fails.
			if ( newLength != array.Length ) {
				var newArray = Array.CreateInstance( elementType, new long[]{ newLength } );
				Array.Copy( array, newArray, Mathx.Min((long)newLength,(long)array.Length) );
				if ( (flags & EditorFlags.ElementsNullable) == 0 ) {
					for ( int i=array.Length; i<newArray.Length; i++ ) {
						newArray.SetValue( EditorHelpers.CreateNewInstanceOf(possiblyNewInstanceType,true), i );
					}
				}
				array = newArray;

			} else if ( requestedDeleteIdx != null ) {
				var newArray = Array.CreateInstance( elementType, array.Length-1 );
				Array.Copy( array, 0, newArray, 0, requestedDeleteIdx.Value );
				Array.Copy( array, requestedDeleteIdx.Value+1, newArray, requestedDeleteIdx.Value, newArray.Length-requestedDeleteIdx.Value );
				array = newArray;
				
			} else if ( requestedInsertPos != null ) {
				var newArray = Array.CreateInstance( elementType, array.Length+1 );
				Array.Copy( array, 0, newArray, 0, requestedInsertPos.Value );
				Array.Copy( array, requestedInsertPos.Value, newArray, requestedInsertPos.Value+1, array.Length-requestedInsertPos.Value );
				if ( (flags & EditorFlags.ElementsNullable) == 0 ) {
					newArray.SetValue( EditorHelpers.CreateNewInstanceOf(elementType,true), requestedInsertPos.Value );
				}
				array = newArray;

			} else if ( requestedSwap != null ) {
				int idx0 = requestedSwap.Value.Item1;
				int idx1 = requestedSwap.Value.Item2;
				var swap = array.GetValue( idx0 );
				array.SetValue( array.GetValue( idx1 ), idx0 );
				array.SetValue( swap, idx1 );
			}
			
			return array;
		}
	}
}
