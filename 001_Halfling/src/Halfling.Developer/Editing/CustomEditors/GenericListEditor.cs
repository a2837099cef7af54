/*
 * Edits List<T>, ListDataSource<T> and IList<T> values row by row, drawing each element with the
 * editor factory for its element type. OnEditorGui binds the element type at runtime and invokes
 * the generic OnListEditorGui by reflection. Element edits are written back as each row is drawn.
 * Structural changes (count, delete, insert, move, add) are only recorded during the loop and
 * applied once after it, so indices stay valid while iterating. At most one kind of structural
 * change is applied per frame, and a count change takes precedence over delete, then insert, then
 * move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.Gui;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Quick;
using JetBrains.Annotations;

namespace Halfling.Developer.Editing.CustomEditors
{


	public class GenericListEditor
	{


		public bool CanEdit( EditorFactory ef, Type type, MemberInfo member )
		{
			// Only closed constructed types of the three list shapes qualify, because the element
			// type must be concrete to bind the generic method below.
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
					( type.GetGenericTypeDefinition() == typeof( List<> ) || type.GetGenericTypeDefinition() == typeof( ListDataSource<> ) ||
					  type.GetGenericTypeDefinition() == typeof( IList<> ) );
		}



		public EditorFormFactor GetEditorFormFactor( EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags )
		{
			return EditorFormFactor.ExpandableBelowOrPopout;
		}


		public object OnEditorGui( QuickGui gui, EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags )
		{
			Type elementType = type.GetGenericArguments()[ 0 ];
			// The lookup is by name with Static and NonPublic binding, so renaming or changing the
			// visibility of OnListEditorGui breaks it. UsedImplicitly tells tools the method has
			// callers.
			MethodInfo method = typeof( GenericListEditor ).GetMethod( "OnListEditorGui", BindingFlags.Static | BindingFlags.NonPublic ).MakeGenericMethod( elementType );
			return method.Invoke( null, new object[] { gui, ef, elementType, member, curValue, curPath, flags } );
		}


		[UsedImplicitly]
		static IList<TElement> OnListEditorGui<TElement>( QuickGui gui, EditorFactory ef, Type elementType, MemberInfo member, IList<TElement> list, string curPath, EditorFlags flags )
		{
			uint length;

			// The count field edits a copy; the list is resized only after all rows are drawn.
			using( gui.InlineLabelLayout( "Count" ) )
				length = gui.UInt32EditField( (uint)list.Count );

			// Pending structural edits. If several rows report the same kind of action in one
			// frame, the last row wins.
			int? deleteElementIndex = null;
			int? insertElementIndex = null;
			( int, int )? swapElementIndices = null;

			for( int i = 0; i < list.Count; i++ )
			{
				ContextMenuRef menu;
				using( gui.ContextMenu( out menu ) )
				{
					if( gui.MenuItem( "Delete" ) ) deleteElementIndex = i;
					if( gui.MenuItem( "Insert Before" ) ) insertElementIndex = i;
					// Move Up is not offered on the first row and Move Down is not offered on the
					// last, so a swap always stays in range.
					if( i > 0 && gui.MenuItem( "Move Up" ) ) swapElementIndices = ( i, i - 1 );
					if( i < list.Count - 1 && gui.MenuItem( "Move Down" ) ) swapElementIndices = ( i, i + 1 );
				}

				// Only ElementsNullable and ElementsPolymorphic carry over, becoming Nullable and
				// Polymorphic on each element.
				EditorFlags elementFlags = EditorFlags.None;
				if( ( flags & EditorFlags.ElementsNullable ) != 0 ) elementFlags |= EditorFlags.Nullable;
				if( ( flags & EditorFlags.ElementsPolymorphic ) != 0 ) elementFlags |= EditorFlags.Polymorphic;

				string elementPath = curPath + "." + i;
				TElement elementValue = list[ i ];

				EditorFormFactor formFactor = ef.GetEditorFormFactor( elementType, null, elementValue, elementPath, flags, false, false );
				// An inline editor gets a small label, since its label is only the index.
				if( formFactor == EditorFormFactor.Inline ) formFactor = EditorFormFactor.InlineSmallLabel;

				// Example: at row 2, a value whose ToString is "Foo" is labeled "2 Foo" in an
				// expandable form and "2" inline.
				string elementLabel = formFactor == EditorFormFactor.InlineSmallLabel
					? i.ToString()
					: i + " " + elementValue;

				elementValue = (TElement)EditorHelpers.WrapWithLabeledFormFactor( gui,
				                                                                  ef,
				                                                                  elementLabel,
				                                                                  elementValue,
				                                                                  elementPath,
				                                                                  formFactor,
				                                                                  () => ef.OnEditorGui( gui, elementType, null, elementValue, elementPath, elementFlags, false, false ),
				                                                                  menu,
				                                                                  EditorHelpers.ContextMenuTooltip );

				// The element is written back on every frame, even when it is unchanged.
				list[ i ] = elementValue;
			}


			Type createNewElementType = elementType;

			// When elements may not be null and the element type carries
			// EditorInstantiateSubclassesAttribute, Add One creates the subclass chosen in the
			// drop list. Otherwise a plain button adds one element of the declared type.
			if( ( flags & EditorFlags.ElementsNullable ) == 0 && Attribute.IsDefined( elementType, typeof( EditorInstantiateSubclassesAttribute ) ) )
			{
				using( gui.LayoutRegion( LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.DisableAutoHeight, QuickWidgetModifiers.Height( 28 ) ) )
				{
					List<Type> subclasses = new List<Type>( EditorHelpers.GetInstantiatableSubclassesOf( elementType ) );

					if( subclasses.Count > 0 )
					{
						List<string> subclassNames = new List<string>( subclasses.Select( subclass => subclass.Name ) );

						// The chosen subclass name is remembered per list path; the first subclass
						// is the default.
						QuickVar<string> selectedName = gui.GetVariable<string>( curPath + ".selectedNewInstanceType", subclassNames[ 0 ] );
						int dropplistInd = subclassNames.IndexOf( selectedName );

						if( gui.Button( " Add One ", QuickWidgetModifiers.AutoWidth ) )
						{
							length++;
							createNewElementType = subclasses[ dropplistInd ];
						}

						// The drop list is drawn after the button, so a new choice takes effect on
						// the next Add One.
						gui.DropList( subclassNames, ref dropplistInd, QuickWidgetModifiers.Width( 300 ) );
						selectedName.Value = dropplistInd >= 0 ? subclassNames[ dropplistInd ] : null;
					}
				}
			}
			else
			{
				if( gui.Button( "Add One" ) ) length++;
			}


			// Example: for a list of 3, a typed count of 5 appends two elements and a typed count
			// of 1 removes the last two. New non-null elements are instances of
			// createNewElementType, which is the declared type unless Add One picked a subclass.
			if( length > list.Count )
			{
				do
				{
					if( ( flags & EditorFlags.ElementsNullable ) == 0 )
						list.Add( (TElement)EditorHelpers.CreateNewInstanceOf( createNewElementType, true ) );
					else
						list.Add( default );
				} while( length > list.Count );
			}
			else if( length < list.Count )
			{
				do
				{
					list.RemoveAt( list.Count - 1 );
				} while( length < list.Count );
			}
			else if( deleteElementIndex != null )
			{
				list.RemoveAt( deleteElementIndex.Value );
			}
			else if( insertElementIndex != null )
			{
				// Insert Before always creates the declared element type, never a chosen subclass.
				if( ( flags & EditorFlags.ElementsNullable ) == 0 )
					list.Insert( insertElementIndex.Value, (TElement)EditorHelpers.CreateNewInstanceOf( elementType, true ) );
				else
					list.Insert( insertElementIndex.Value, default );
			}
			else if( swapElementIndices != null )
			{
				int i = swapElementIndices.Value.Item1;
				int j = swapElementIndices.Value.Item2;
				TElement temp = list[ i ];
				list[ i ] = list[ j ];
				list[ j ] = temp;
			}


			// The same list instance is returned, modified in place.
			return list;
		}
	}
}
