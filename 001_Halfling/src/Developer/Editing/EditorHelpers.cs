/*
 * Shared reflection and layout helpers used by the custom editors. The attribute lookups accept a
 * null member, which array elements pass. WrapNullableGui shows either the inner editor or a
 * "NULL" row with creation controls. WrapWithLabeledFormFactor lays out a label and the inner
 * editor for a given form factor, including a collapsible header and popout windows.
 * CanCreateNewInstanceOf and CreateNewInstanceOf apply the same rules for which types can be
 * instantiated, and GetInstantiatableSubclassesOf uses them to fill the subclass pickers.
 */
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Components.Hierarchy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Halfling.Developer.Editing
{
	public static partial class EditorHelpers
	{
		public static bool HasAttribute( MemberInfo member, Type attributeType )
		{
			// Callers such as ArrayEditor pass a null member for array elements, so null is
			// treated as having no attributes.
			if ( member == null ) { return false; }
			return Attribute.IsDefined( member, attributeType );
		}
		
		public static TAttribute GetAttribute<TAttribute>( MemberInfo member )
			where TAttribute : Attribute
		{
			if ( member == null ) { return null; }
			return (TAttribute)Attribute.GetCustomAttribute( member, typeof(TAttribute) );
		}

		public static Attribute GetAttribute( MemberInfo member, Type attributeType )
		{
			if ( member == null ) { return null; }
			return Attribute.GetCustomAttribute( member, attributeType );
		}
		
		/// <summary>
		/// Returns null when the value is editable and InputDisabled otherwise, so callers can pass
		/// the result straight into a widget's modifier list.
		/// </summary>
		public static IQuickWidgetModifier<Widget> ReadOnly( EditorFlags flags )
		{
			if ( (flags & EditorFlags.ReadOnly) == 0 ) { return null; }
			return QuickWidgetModifiers.InputDisabled;
		}



		public static object WrapNullableGui(
			QuickGui gui,
			Type type,
			object curValue,
			string curPath,
			EditorFlags flags,
			Func<object> onEditorGui
			)
		{
			var isGuiReadOnly = (flags & EditorFlags.ReadOnly) != 0;
			var isGuiNullable = (flags & EditorFlags.Nullable) != 0;
			// Make Null is offered only when the value is nullable and not read-only.
			var canEditNullability = !isGuiReadOnly && isGuiNullable;
			
			if ( curValue != null ) {
				// Clicking Make Null skips the inner editor for this call and returns null.
				if ( canEditNullability && gui.Button("Make Null") ) {
					curValue = null;
				} else {
					curValue = onEditorGui();
				}

			} else {
				using ( gui.LayoutRegion(
					LayoutAlgorithms.StretchLeftToRight,
					QuickWidgetModifiers.DisableAutoHeight,
					QuickWidgetModifiers.Height(28)
				) )
				{
					gui.Label( "NULL", QuickWidgetModifiers.AutoWidth );
					
					if ( (flags & EditorFlags.ReadOnly) == 0 ) {
						// Types marked with EditorInstantiateSubclassesAttribute get a "New"
						// button with a subclass drop list. Other types get a single "New
						// TypeName" button, but only if they can be instantiated.
						if ( Attribute.IsDefined( type, typeof(EditorInstantiateSubclassesAttribute) ) ) {
							List<Type> instantiableSubclasses
								= new List<Type>(
									GetInstantiatableSubclassesOf( type )
								);
							if ( instantiableSubclasses.Count > 0 ) {
								var instantiableSubclassNames = new List<string>(
									instantiableSubclasses.Select( (subclass) => subclass.Name )
								);
								// The drop-list selection is stored under the value's path with a
								// ".selectedNewInstanceType" suffix and defaults to the first
								// subclass found.
								var _selectedNewInstanceType = gui.GetVariable<string>( curPath+".selectedNewInstanceType", instantiableSubclassNames[0] );
								var selectedNewInstanceTypeIdx = instantiableSubclassNames.IndexOf( _selectedNewInstanceType );
								if ( gui.Button(" New ", QuickWidgetModifiers.AutoWidth) ) {
									// Passing false makes creation throw rather than return null,
									// though the listed subclasses have already passed
									// CanCreateNewInstanceOf.
									curValue = CreateNewInstanceOf( instantiableSubclasses[selectedNewInstanceTypeIdx], false );
								}
								gui.DropList(
									instantiableSubclassNames,
									ref selectedNewInstanceTypeIdx,
									QuickWidgetModifiers.Width(300)
								);
								_selectedNewInstanceType.Value = selectedNewInstanceTypeIdx>=0? instantiableSubclassNames[selectedNewInstanceTypeIdx] : null ;
							}
							
						} else if ( CanCreateNewInstanceOf( type ) ) {
							if ( gui.Button( "New "+type.Name, QuickWidgetModifiers.AutoWidth ) ) {
								curValue = CreateNewInstanceOf( type, false );
							}
						}
					}
				}
			}

			return curValue;
		}

		public static object WrapWithLabeledFormFactor(
			QuickGui gui,
			EditorFactory ef,
			string labelName,
			object curValue,
			string curPath,
			EditorFormFactor formFactor,
			Func<object> onEditorGui,
			params IQuickWidgetModifier<Label>[] labelModifiers
		)
		{
			// Only Inline, InlineSmallLabel, Below and the two expandable forms are handled; any
			// other value, including None, throws.
			switch ( formFactor ) {
				case EditorFormFactor.Inline: {
					using ( gui.InlineLabelLayout( labelName, labelModifiers ) ) {
						return onEditorGui();
					}
				}
				case EditorFormFactor.InlineSmallLabel: {
					using ( gui.InlineSmallLabelLayout( labelName, labelModifiers ) ) {
						return onEditorGui();
					}
				}
				case EditorFormFactor.Below: {
					using ( gui.BelowLabelLayout( labelName, labelModifiers ) ) {
						return onEditorGui();
					}
				}
				case EditorFormFactor.ExpandableBelow:
				case EditorFormFactor.ExpandableBelowOrPopout: {
					// The expanded flag is kept per path, so each nested editor remembers whether
					// it is open.
					var _expanded = gui.GetVariable<bool>( curPath+".expanded" );
					using ( gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom ) ) {
						// A popout button appears only for ExpandableBelowOrPopout, when the
						// factory allows popouts and the GUI root is a GuiRoot.
						if ( ef.AllowPopouts ) {
							if ( gui.Root is GuiRoot guiRoot ) {
								if ( formFactor == EditorFormFactor.ExpandableBelowOrPopout ) {
									if ( gui.Button(">>", QuickWidgetModifiers.Width(36), QuickWidgetModifiers.Dock(DockMode.Right)) ) {
										var popout = ef.CreateEditorWindow( curValue );
										guiRoot.AddChild( popout );
										// The popout opens at the mouse position and keeps the
										// size it was created with. Its close button removes it
										// from the root widget's children.
										popout.ScreenRect = new Geometry.Rect(
											guiRoot.UIMouseLocation,
											popout.ScreenRect.Size
										);
										popout.CloseButton.Clicked += (sender, e) => {
											guiRoot.RootWidget.Children.Remove( popout );
										};
									}
								}
							}
						}
						if ( gui.Button( _expanded? "-" : "+", QuickWidgetModifiers.Width(28), QuickWidgetModifiers.Dock(DockMode.Right) ) ) {
							_expanded.Value = !_expanded;
						}
						gui.Label( labelName, QuickWidgetModifiers.TextAlignLeft, QuickWidgetModifiers.ClipText, new QuickWidgetModifierArray<Label>(labelModifiers) );
					}
					// While collapsed, the inner editor is not called at all and the current value
					// is returned unchanged.
					if ( _expanded ) {
						using ( gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.BorderPadding(24,0,0,0) ) ) {
							// The 24-unit left padding indents the expanded content under its
							// header.
							return onEditorGui();
						}
					} else {
						return curValue;
					}
				}

				default: throw new NotSupportedException( $"GuiFormFactor '{formFactor}' is not supported." );
			}
		}

		/// <summary>
		/// Builds the shared right-click tooltip that ArrayEditor and RangedEditorBase attach to
		/// widgets that have context menus.
		/// </summary>
		static EditorHelpers()
		{
			ContextMenuTooltip = QuickWidgetModifiers.ToolTip("right-click for more options");
		}
		
		public static bool CanCreateNewInstanceOf( Type type )
		{
			// Value types and arrays always count as creatable. Classes need to be non-abstract
			// and have a public parameterless constructor, which also excludes interfaces, because
			// they are abstract.
			return type.IsValueType || type.IsArray
				|| (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
				;
		}
		
		public static object CreateNewInstanceOf( Type type, bool returnNullOnFailure )
		{
			// Nullable<T> is unwrapped, so a new `int?` becomes 0 instead of null.
			if ( type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>) ) {
				type = type.GetGenericArguments()[0];
			}
			if ( type.IsValueType ) {
				return Activator.CreateInstance( type );
			}
			if ( type.IsArray ) {
				var rank = type.GetArrayRank();
				// `new int[rank]` is all zeros, so the new array has length 0 in each dimension,
				// such as an empty `T[]`.
				return Array.CreateInstance(type.GetElementType(), new int[rank]);
			}
			var constructor = type.GetConstructor( Type.EmptyTypes );
			if ( constructor != null ) {
				return constructor.Invoke( Array.Empty<object>() );
			}

			// ArrayEditor passes true so that an element type that cannot be created leaves a null
			// slot instead of throwing.
			if ( returnNullOnFailure ) { return null; }

			throw new InvalidOperationException($"Cannot create a new instance of type '{type.Name}'.");
		}

		/// <summary>
		/// The enumeration is lazy: assemblies are scanned only when the result is enumerated, such
		/// as when callers copy it into a List, and every loaded type is tested each time.
		/// </summary>
		public static IEnumerable<Type> GetInstantiatableSubclassesOf( Type baseType )
		{
			if ( baseType.IsValueType ) {
				// A value type is yielded itself before the scan.
				yield return baseType;
			}
			
			foreach ( var assembly in AppDomain.CurrentDomain.GetAssemblies() ) {
				Type[] assemblyTypes;
				try {
					assemblyTypes = assembly.GetTypes();
				}
				catch ( ReflectionTypeLoadException ex ) {
					Logging.Logger.LogError( $"Error getting types form assembly: {assembly.FullName}" );
					Logging.Logger.LogError( $"LoaderExceptions:" );
					foreach ( var loaderExc in ex.LoaderExceptions ) {
						Logging.Logger.LogError( $"\t{loaderExc.Message}" );
					}
					// Loader errors are logged in detail and then rethrown to whoever is
					// enumerating.
					throw;
				}
				foreach ( var type in assemblyTypes ) {
					// `IsAssignableFrom` is true for the base type itself, so a creatable base
					// class appears in the list alongside its subclasses.
					if ( baseType.IsAssignableFrom(type) && CanCreateNewInstanceOf(type) ) {
						yield return type;
					}
				}
			}
		}

	}
}
