/*
 * Provides shared reflection and GUI helpers for the property editors: null-safe attribute lookup,
 * a read-only input modifier, and wrappers that draw a value with a null state or inside a
 * labelled layout. The wrappers take the actual editor as a callback and return whatever value it,
 * or the wrapper's own buttons, produced for this frame. Per-value GUI state such as expansion or
 * the chosen subclass is stored with gui.GetVariable under keys built from curPath. Instance
 * creation and subclass discovery are shared by the null wrapper and the array editor, and
 * discovery scans every loaded assembly.
 */
using Halfling.Developer.Editing.CustomEditors;
using Halfling.Game;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.IO;
using Halfling.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Halfling.Developer.Editing
{
	public static class EditorHelpers
	{
		public static bool HasAttribute(MemberInfo member, Type attributeType)
		{
			// Array elements are edited with a null member, so these lookups report no attribute
			// for them instead of failing.
			return member != null && Attribute.IsDefined(member, attributeType);
		}

		public static TAttribute GetAttribute<TAttribute>(MemberInfo member)
			where TAttribute : Attribute
		{
			return member == null
				? default(TAttribute)
				: (TAttribute)Attribute.GetCustomAttribute(member, typeof(TAttribute));
		}

		public static Attribute GetAttribute(MemberInfo member, Type attributeType)
		{
			return member == null
				? null
				: Attribute.GetCustomAttribute(member, attributeType);
		}

		public static IQuickWidgetModifier<Widget> ReadOnly(EditorFlags flags) =>
			(flags & EditorFlags.ReadOnly) != 0 ? QuickWidgetModifiers.InputDisabled : null;

		public static object WrapNullableGui(QuickGui gui, Type type, object curValue,
			string curPath, EditorFlags flags, Func<object> onEditorGui)
		{
			// Make Null is offered only when the value is both editable and marked Nullable.
			bool canMakeNull = (flags & EditorFlags.ReadOnly) == 0 && (flags & EditorFlags.Nullable) != 0;

			if (curValue != null)
			{
				// Clicking Make Null skips the inner editor for this frame and returns null.
				if (canMakeNull && gui.Button("Make Null"))
					curValue = null;
				else
					curValue = onEditorGui();
			}
			else
			{
				using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight,
					QuickWidgetModifiers.DisableAutoHeight, QuickWidgetModifiers.Height(28)))
				{
					gui.Label("NULL", QuickWidgetModifiers.AutoWidth);
					if ((flags & EditorFlags.ReadOnly) == 0)
					{
						// Types that ask for subclass instantiation get a drop list of concrete
						// types; otherwise a single New button appears when the type itself can be
						// built.
						if (Attribute.IsDefined(type, typeof(EditorInstantiateSubclassesAttribute)))
						{
							var subclasses = new List<Type>(GetInstantiatableSubclassesOf(type));
							if (subclasses.Count > 0)
							{
								var nameList = new List<string>(subclasses.Select(subclass => subclass.Name));
								var selectedNewInstanceType = gui.GetVariable(curPath + ".selectedNewInstanceType", nameList[0]);

								int index = nameList.IndexOf(selectedNewInstanceType);
								if (gui.Button(" New ", QuickWidgetModifiers.AutoWidth))
									curValue = CreateNewInstanceOf(subclasses[index]);
								gui.DropList(nameList, ref index, QuickWidgetModifiers.Width(300));
								// The chosen name is written back so the selection survives to the
								// next frame under this path's key.
								selectedNewInstanceType.Value = (index >= 0 ? nameList[index] : null);
							}
						}
						else if (CanCreateNewInstanceOf(type))
						{
							if (gui.Button("New " + type.Name, QuickWidgetModifiers.AutoWidth))
								curValue = CreateNewInstanceOf(type);
						}
					}
				}
			}

			return curValue;
		}

		public static object WrapWithLabeledFormFactor(QuickGui gui, EditorFactory ef,
			string labelName, object curValue, string curPath, EditorFormFactor formFactor,
			Func<object> onEditorGui, params IQuickWidgetModifier<Label>[] labelModifiers)
		{
			// Chooses how the label and the editor are arranged; the expandable cases call the
			// editor only while expanded.
			switch (formFactor)
			{
				case EditorFormFactor.Inline:
					using (gui.InlineLabelLayout(labelName, labelModifiers))
					{
						return onEditorGui();
					}

				case EditorFormFactor.InlineSmallLabel:
					using (gui.InlineSmallLabelLayout(labelName, labelModifiers))
					{
						return onEditorGui();
					}

				case EditorFormFactor.Below:
					using (gui.BelowLabelLayout(labelName, labelModifiers))
					{
						return onEditorGui();
					}

				case EditorFormFactor.ExpandableBelow:
				case EditorFormFactor.ExpandableBelowOrPopout:
					var expanded = gui.GetVariable(curPath + ".expanded", false);
					using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom))
					{
						// The popout button is drawn only when the factory allows popouts, the
						// root is a GuiRoot and the form factor permits popping out; the && order
						// means gui.Button is not reached otherwise.
						if (ef.AllowPopouts
							&& gui.Root is GuiRoot guiRoot
							&& formFactor == EditorFormFactor.ExpandableBelowOrPopout
							&& gui.Button(">>", QuickWidgetModifiers.Width(36), QuickWidgetModifiers.Dock(DockMode.Right)))
						{
							var popout = ef.CreateEditorWindow(curValue);
							guiRoot.AddChild(popout);
							// The new window opens at the mouse position and keeps its own size.
							popout.ScreenRect = new Rect(guiRoot.UIMouseLocation, popout.ScreenRect.Size);
							// Closing the window removes it from the root's children.
							popout.CloseButton.Clicked += (sender, e) => guiRoot.RootWidget.Children.Remove(popout);
						}

						if (gui.Button(expanded ? "-" : "+", QuickWidgetModifiers.Width(28), QuickWidgetModifiers.Dock(DockMode.Right)))
							expanded.Value = !expanded;
						gui.Label(labelName, QuickWidgetModifiers.TextAlignLeft, QuickWidgetModifiers.ClipText,
							new QuickWidgetModifierArray<Label>(labelModifiers));
					}
					if (expanded)
					{
						// The expanded body is indented 24 units on the left under its header row.
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.BorderPadding(24, 0 ,0 ,0)))
						{
							return onEditorGui();
						}
					}
					else
					{
						// While collapsed, the editor is not drawn and the value passes through
						// unchanged.
						return curValue;
					}

				default:
					throw new NotSupportedException($"GuiFormFactor '{formFactor}' is not supported.");
			}
		}

		public static readonly IQuickWidgetModifier<Widget> ContextMenuTooltip =
			QuickWidgetModifiers.ToolTip("right-click for more options");

		public static bool CanCreateNewInstanceOf(Type type) =>
			type.IsValueType || type.IsArray || (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null);

		public static object CreateNewInstanceOf(Type type, bool returnNullOnFailure = false)
		{
			// Nullable<T> is unwrapped, so int? yields a boxed 0 instead of null.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
				type = type.GetGenericArguments()[0];

			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			else if (type.IsArray)
			{
				// Arrays are created with every dimension of length zero, for example an empty
				// int[,] of size 0 by 0.
				return Array.CreateInstance(type.GetElementType(), new int[type.GetArrayRank()]);
			}
			else
			{
				var constructor = type.GetConstructor(Type.EmptyTypes);
				if (constructor != null)
					return constructor.Invoke(Array.Empty<object>());
				else if (returnNullOnFailure)
					return null;
				else
					throw new InvalidOperationException($"Cannot create a new instance of type '{type.Name}'.");
			}
		}

		/// <summary>
		/// The iterator is lazy and scans every loaded assembly, and the base type itself is
		/// included when it can be instantiated, since IsAssignableFrom is true for the same type.
		/// </summary>
		public static IEnumerable<Type> GetInstantiatableSubclassesOf(Type baseType)
		{
			if (baseType.IsValueType)
				yield return baseType;

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					Logger.LogError("Error getting types form assembly: " + assembly.FullName);
					Logger.LogError("LoaderExceptions:");
					foreach (var e in ex.LoaderExceptions)
						Logger.LogError("\t" + e.Message);
					// After the loader errors are logged the exception is rethrown, so one
					// assembly whose types cannot be loaded stops the whole enumeration.
					throw;
				}

				foreach (var type in types)
				{
					if (baseType.IsAssignableFrom(type) && CanCreateNewInstanceOf(type))
						yield return type;
				}
			}
		}
	}
}
