/*
 * Builds immediate-mode editor GUIs for arbitrary objects and writes the edited values back into
 * them. For each (type, member) pair, EditorFactory picks one way to edit and caches it: a
 * registered custom editor, the base factory when one is set, the object's own IEditable
 * implementation, or reflection over attributed fields, properties and parameterless methods.
 * OnEditorGui draws the editor for the current value and returns the value to keep, which may be a
 * new or nulled instance; the reflective path recurses through OnEditorGui for each member and
 * stores the results with reflection. EditorHelpers supplies the null row with its "Make Null" and
 * "New" controls, labeled and expandable layouts keyed by a slash-separated path, and instance
 * creation. CreateEditorWindow wraps a root editor in a window, adding a Save button when an
 * object saver exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Geometry;
using Halfling.Gui.Quick.Components;

namespace Halfling.Developer.Editing {
	/// <summary>
	/// Factories can be chained: a derived factory tries its own custom editors first and then
	/// hands the same call to its base factory.
	/// </summary>
	public class EditorFactory {
		#region State

		/// <summary>
		/// Order matters: GetEditingInfo takes the first registered editor whose CanEdit accepts
		/// the type and member.
		/// </summary>
		private readonly List<IEditor> _editors = new List<IEditor>();

		/// <summary>
		/// Entries are built lazily on first lookup and never removed. The member is null for a
		/// root value. RegisterCustomEditor can later fill in CustomEditor on entries that have
		/// none.
		/// </summary>
		private readonly Dictionary<Collections.Pair<Type, MemberInfo>, EditingInfo> _editingInfos = new Dictionary<Collections.Pair<Type, MemberInfo>, EditingInfo>();
		
		/// <summary>
		/// When set, any call that no custom editor of this factory handles is forwarded here, so
		/// this factory's own IEditable and reflective paths are not used.
		/// </summary>
		private readonly EditorFactory _baseFactory;

		/// <summary>
		/// Read by WrapWithLabeledFormFactor to decide whether to show the "&gt;&gt;" popout
		/// button. It starts out false.
		/// </summary>
		public bool AllowPopouts { get; set; }

		#endregion

		#region Instantiation

		public EditorFactory() : this(true) { }

		/// <summary>
		/// A derived factory registers no defaults of its own; the base factory's editors are still
		/// reached through forwarding.
		/// </summary>
		public EditorFactory(EditorFactory baseFactory) : this(false) {

			if (baseFactory == null) {
				throw new ArgumentNullException(nameof(baseFactory));
			}

			this._baseFactory = baseFactory;

		}

		protected EditorFactory(bool registerDefaults) {

			if (registerDefaults) {
				foreach (IEditor defaultEditor in DefaultEditorAttribute.GetDefaultEditors()) {
					this.RegisterCustomEditor(defaultEditor);
				}
			}

		}

		/// <summary>
		/// A factory built this way has no editors and no base, so each type falls back to
		/// IEditable or reflection until editors are registered.
		/// </summary>
		public static EditorFactory MakeWithoutDefaults() {
			return new EditorFactory(false);
		}

		#endregion

		#region Edit Handling

		/// <summary>
		/// The cached decision for one (type, member) pair. CustomEditor can change after caching;
		/// the other fields are set once.
		/// </summary>
		private sealed class EditingInfo {
			// custom
			public IEditor CustomEditor;

			// self-edit
			public bool ImplementsIEditable;
			// reflection
			public EditorFlags ReflectiveFlagsMask;
			/// <summary>
			/// Holds methods first, then fields and properties in reflection order, unless the type
			/// asks for alphabetical sorting.
			/// </summary>
			public MemberEditingInfo[] ReflectiveEditableMembers;
		}

		/// <summary>
		/// Name is the display label and must be unique within a type; GetEditingInfo throws on
		/// duplicates.
		/// </summary>
		private abstract class MemberEditingInfo {
			public string Name;
			public string ToolTip;
		}

		private sealed class FieldEditingInfo : MemberEditingInfo {
			public FieldInfo Field;
			public EditorFlags Flags;
		}

		private sealed class PropertyEditingInfo : MemberEditingInfo {
			public PropertyInfo Property;
			public EditorFlags Flags;
		}

		private sealed class MethodEditingInfo : MemberEditingInfo {
			public MethodInfo Method;
		}

		#endregion

		#region Editor Registry

		/// <summary>
		/// Adding the same editor twice stores it twice. Cache entries that already have a custom
		/// editor keep it even if this one also accepts them.
		/// </summary>
		public void RegisterCustomEditor(IEditor editor) {

			this._editors.Add(editor);

			foreach (var kv in this._editingInfos) {
				var type = kv.Key.First;
				var member = kv.Key.Second;
				var ei = kv.Value;
				if (ei.CustomEditor == null && editor.CanEdit(this, type, member)) {
					ei.CustomEditor = editor;
				}
			}

		}

		#endregion

		#region GUI

		public QuickWindowBox CreateEditorWindow(object? obj, QuickWindowBox? copySettingsFrom = null) {
			return this.CreateEditorWindow(obj?.GetType() ?? typeof(object), obj, copySettingsFrom);
		}

		/// <summary>
		/// The callback draws the root with no member and the path "ROOT", so nested GUI state keys
		/// start from "ROOT/...".
		/// </summary>
		public QuickWindowBox CreateEditorWindow(Type type, object? obj, QuickWindowBox? copySettingsFrom = null) {

			if (type == null) {
				throw new ArgumentNullException(nameof(type));
			}
			
			QuickGuiCallback editorGui = gui => {
				gui.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
				this.OnEditorGui(gui, type, null, obj, "ROOT", EditorFlags.None, false, false);
			};

			// Settings come from QuickWindowBox.Default when no window is given to copy from.
			var result = new QuickWindowBox(editorGui, copySettingsFrom ?? QuickWindowBox.Default) {
				TitleText = type.Name,
				Size = new Vector2D(250, 250),
			};

			// The Save button appears only for a non-null object with a saver. The click handler
			// captures this obj and type.
			if (obj != null) {
				var objSaver = Serialization.ObjectSaverAttribute.GetObjectSaver(obj, type);
				if (objSaver != null) {
					var saveButton = new Button {
						Text = "Save",
						Size = new Vector2D(50, 0),
						DockMode = DockMode.Right,
					};
					saveButton.StateNormalNineSlice.Flags = NineSliceFlags.Center;
					saveButton.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
					saveButton.StatePressedNineSlice.Flags = NineSliceFlags.Center;
					saveButton.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
					saveButton.Clicked += (sender, args) => objSaver.Save(obj, type, null);
					result.TitleBox.DockedChildren.Add(saveButton);
				}
			}


			return result;
		}

		#region Gui Methods

		public object? OnEditorGui(QuickGui gui, Type type, MemberInfo? member, object? curValue, string curPath = "ROOT", EditorFlags flags = EditorFlags.None, bool skipCustomEditor = false, bool skipSelfEditor = false) {
			return this.OnEditorGui(gui, this, type, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
		}

		/// <summary>
		/// The type is taken from the value at run time, so a null value cannot be drawn through
		/// this overload.
		/// </summary>
		public object? OnEditorGui(QuickGui gui, MemberInfo? member, object? curValue, string curPath = "ROOT", EditorFlags flags = EditorFlags.None, bool skipCustomEditor = false, bool skipSelfEditor = false) {

			if (curValue == null) {
				throw new ArgumentNullException(nameof(curValue));
			}

			return this.OnEditorGui(gui, this, curValue.GetType(), member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);

		}

		public EditorFormFactor GetEditorFormFactor(Type type, MemberInfo? member, object? curValue, string curPath, EditorFlags flags = EditorFlags.None, bool skipCustomEditor = false, bool skipSelfEditor = false) {
			return this.GetEditorFormFactor(this, type, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
		}

		#endregion

		/// <summary>
		/// ef is the outermost factory and is passed down unchanged, so nested members go back
		/// through it even when the base factory handles this level. With Polymorphic set, the
		/// run-time type replaces the declared one, and the cache is looked up under that type.
		/// WrapNullableGui runs the lambda only for a non-null value, so the non-null casts inside
		/// it hold.
		/// </summary>
		private object OnEditorGui(QuickGui gui, EditorFactory ef, Type type, MemberInfo? member, object? curValue, string curPath, EditorFlags flags, bool skipCustomEditor, bool skipSelfEditor) {
			if ((flags & EditorFlags.Polymorphic) != 0 && curValue != null) {
				type = curValue.GetType();
			}

			return EditorHelpers.WrapNullableGui(gui, type, curValue, curPath, flags, () => {

				var ei = this.GetEditingInfo(type, member);

				if (ei.CustomEditor != null && !skipCustomEditor) {
					return ei.CustomEditor.OnEditorGui(gui, ef, type, member, curValue, curPath, flags);
				} else if (this._baseFactory != null) {
					return this._baseFactory.OnEditorGui(gui, ef, type, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
				} else if (ei.ImplementsIEditable && !skipSelfEditor) {
					return ((IEditable) curValue!).OnEditorGui(gui, ef, member, curPath, flags);
				} else {
					return EditorFactory.OnReflectiveGui(gui, ef, ei, curValue!, curPath, flags);
				}

			});
		}

		/// <summary>
		/// Mirrors the dispatch order of OnEditorGui. A null value is always Inline so the NULL row
		/// sits beside its label. In the reflective fallback, value types get ExpandableBelow and
		/// never the popout option.
		/// </summary>
		private EditorFormFactor GetEditorFormFactor(EditorFactory ef, Type type, MemberInfo? member, object? curValue, string curPath, EditorFlags flags, bool skipCustomEditor, bool skipSelfEditor) {

			if (curValue != null) {

				var ei = this.GetEditingInfo(type, member);

				if (ei.CustomEditor != null && !skipCustomEditor) {
					return ei.CustomEditor.GetEditorFormFactor(ef, type, member, curValue, curPath, flags);
				} else if (this._baseFactory != null) {
					return this._baseFactory.GetEditorFormFactor(ef, type, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
				} else if (ei.ImplementsIEditable && !skipSelfEditor) {
					return ((IEditable) curValue).GetEditorFormFactor(ef, member, curPath, flags);
				} else {
					
					if (type.IsValueType) {
						return EditorFormFactor.ExpandableBelow;
					} else {
						return EditorFormFactor.ExpandableBelowOrPopout;
					}

				}

			} else {
				return EditorFormFactor.Inline;
			}

		}

		/// <summary>
		/// For reference types the mask clears Nullable, so a nullable parent does not pass that
		/// bit to its members; value types keep every bit. Example: class flags ReadOnly|Nullable
		/// become ReadOnly, and each member then gets ReadOnly added.
		/// </summary>
		private static object OnReflectiveGui(QuickGui gui, EditorFactory ef, EditingInfo ei, object curValue, string curPath, EditorFlags flags) {

			flags &= ei.ReflectiveFlagsMask;

			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom)) {

				foreach (var memberInfo in ei.ReflectiveEditableMembers) {

					if (memberInfo is FieldEditingInfo fei) {

						var memberFlags = fei.Flags;
						if ((flags & EditorFlags.ReadOnly) != 0) {
							memberFlags |= EditorFlags.ReadOnly;
						}
						// The path adds the display name, e.g. field "Speed" under a root member
						// "Body" gives "ROOT/Body/Speed". GUI variables such as ".expanded" are
						// keyed by it.
						var curFieldValue = fei.Field.GetValue(curValue);
						var fieldPath = curPath + "/" + fei.Name;
						// The form factor is chosen with the parent's masked flags, while the
						// editor itself receives the member's own flags.
						var guiFormFactor = ef.GetEditorFormFactor(ef, fei.Field.FieldType, fei.Field, curFieldValue, fieldPath, flags, false, false);

						curFieldValue = EditorHelpers.WrapWithLabeledFormFactor(gui, ef, fei.Name, curFieldValue, fieldPath, guiFormFactor, () => ef.OnEditorGui(gui, ef, fei.Field.FieldType, fei.Field, curFieldValue, fieldPath, memberFlags, false, false), (fei.ToolTip != null) ? QuickWidgetModifiers.ToolTip(fei.ToolTip) : null);

						// Writable fields are written back on every call, even when the editor
						// returned the same value or the section was collapsed.
						if ((memberFlags & EditorFlags.ReadOnly) == 0) {
							fei.Field.SetValue(curValue, curFieldValue);
						}

					}

					if (memberInfo is PropertyEditingInfo pei) {

						var memberFlags = pei.Flags;
						if ((flags & EditorFlags.ReadOnly) != 0) {
							memberFlags |= EditorFlags.ReadOnly;
						}
						var curPropertyValue = pei.Property.GetValue(curValue);
						var propertyPath = curPath + "/" + pei.Name;
						var guiFormFactor = ef.GetEditorFormFactor(ef, pei.Property.PropertyType, pei.Property, curPropertyValue, propertyPath, flags, false, false);

						curPropertyValue = EditorHelpers.WrapWithLabeledFormFactor(gui, ef, pei.Name, curPropertyValue, propertyPath, guiFormFactor, () => ef.OnEditorGui(gui, ef, pei.Property.PropertyType, pei.Property, curPropertyValue, propertyPath, memberFlags, false, false), (pei.ToolTip != null) ? QuickWidgetModifiers.ToolTip(pei.ToolTip) : null);

						if ((memberFlags & EditorFlags.ReadOnly) == 0) {
							pei.Property.SetValue(curValue, curPropertyValue);
						}

					}

					// The Invokable check in GetEditingInfo ensures that the method takes no
					// arguments, so it is invoked with a null argument list.
					if (memberInfo is MethodEditingInfo mei) {
						if (gui.Button(mei.Name, (mei.ToolTip != null) ? QuickWidgetModifiers.ToolTip(mei.ToolTip) : null)) {
							mei.Method.Invoke(curValue, null);
						}
					}

				}

			}

			// The same instance is returned; for a boxed value type, the field and property writes
			// went into this box.
			return curValue;
		}

		#endregion Gui Methods

		#region Helpers

		/// <summary>
		/// Builds the cache entry in one pass. If it throws, nothing is cached, so the same error
		/// occurs on every later lookup for that pair.
		/// </summary>
		private EditingInfo GetEditingInfo(Type type, MemberInfo? member) {
			EditingInfo result;
			var pair = new Collections.Pair<Type, MemberInfo>(type, member);
			if (this._editingInfos.TryGetValue(pair, out result)) {
				return result;
			}

			// The type-level attribute controls Explicit member selection and alphabetical
			// sorting.
			ReflectiveEditableAttribute? reflectiveEditable = (ReflectiveEditableAttribute?) System.Attribute.GetCustomAttribute(type, typeof(ReflectiveEditableAttribute));
			List<MemberEditingInfo> reflectiveEditableMembers;

			result = new EditingInfo {
				CustomEditor = this._editors.FirstOrDefault(e => e.CanEdit(this, type, member)),
				ImplementsIEditable = typeof(IEditable).IsAssignableFrom(type),
				ReflectiveFlagsMask = (type.IsValueType ? ~EditorFlags.None : ~EditorFlags.Nullable),
			};

			reflectiveEditableMembers = new List<MemberEditingInfo>();

			// Methods
			foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				var attrib = EditorHelpers.GetAttribute<InvokableAttribute>(method);
				if (attrib != null) {
					if (method.GetParameters().Length != 0) {
						throw new InvalidOperationException($"An {nameof(InvokableAttribute)} was applied to method '{method}' which has more than zero parameters.");
					}
					var mei = new MethodEditingInfo {
						Name = attrib.Name ?? $"<{method.Name}>",
						ToolTip = attrib.ToolTip,
						Method = method,
					};
					if (reflectiveEditableMembers.Any(m => m.Name == mei.Name)) {
						throw new InvalidOperationException($"Type {type} contains multiple members with name '{mei.Name}'");
					}
					reflectiveEditableMembers.Add(mei);
				}
			}
			
			// Fields and properties
			foreach (var member2 in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (member2 is FieldInfo field) {
					var attrib = EditorHelpers.GetAttribute<EditableAttribute>(field);
					// A field with EditableAttribute is always included. Otherwise it is skipped
					// when the type is Explicit, when the field is not public, or when it carries
					// an ObjectSaverAttribute.
					if (attrib == null && (reflectiveEditable?.Explicit == true || !field.IsPublic || field.IsDefined(typeof(Serialization.ObjectSaverAttribute)))) { // explicit or not visible or has saver
						continue;
					}
					var memberFlags = EditorFlags.None;
					if (attrib?.Nullable == true) {
						memberFlags |= EditorFlags.Nullable;
					}
					if (attrib?.ElementsNullable == true) {
						memberFlags |= EditorFlags.ElementsNullable;
					}
					if (attrib?.Polymorphic == true) {
						memberFlags |= EditorFlags.Polymorphic;
					}
					if (attrib?.ElementsPolymorphic == true) {
						memberFlags |= EditorFlags.ElementsPolymorphic;
					}
					// An init-only field is read-only unless ForceWritable is set; ForceReadOnly
					// always wins.
					if (attrib?.ForceReadOnly == true || (field.IsInitOnly && attrib?.ForceWritable != true)) {
						memberFlags |= EditorFlags.ReadOnly;
					}
					var fei = new FieldEditingInfo {
						Name = attrib?.Name ?? field.Name,
						ToolTip = attrib?.ToolTip,
						Field = field,
						Flags = memberFlags,
					};
					if (reflectiveEditableMembers.Any(m => m.Name == fei.Name)) {
						throw new InvalidOperationException($"Type {type} contains multiple members with name '{fei.Name}'");
					}
					reflectiveEditableMembers.Add(fei);
				}
				if (member2 is PropertyInfo property) {
					var attrib = EditorHelpers.GetAttribute<EditableAttribute>(property);
					// A property needs a getter and no index parameters, plus either
					// EditableAttribute or a public getter on a type that is not Explicit.
					if (property.CanRead && property.GetIndexParameters().Length == 0 && (attrib != null || (reflectiveEditable?.Explicit != true && property.GetMethod.IsPublic))) { // explicit or not visible
						var memberFlags = EditorFlags.None;
						if (attrib?.Nullable == true) {
							memberFlags |= EditorFlags.Nullable;
						}
						if (attrib?.ElementsNullable == true) {
							memberFlags |= EditorFlags.ElementsNullable;
						}
						if (attrib?.Polymorphic == true) {
							memberFlags |= EditorFlags.Polymorphic;
						}
						if (attrib?.ElementsPolymorphic == true) {
							memberFlags |= EditorFlags.ElementsPolymorphic;
						}
						// With ForceWritable, a non-public setter counts; otherwise only a public
						// setter does. No usable setter makes the property read-only.
						if (attrib?.ForceReadOnly == true || property.GetSetMethod(attrib?.ForceWritable ?? false) == null) {
							memberFlags |= EditorFlags.ReadOnly;
						}
						var pei = new PropertyEditingInfo {
							Name = attrib?.Name ?? property.Name,
							ToolTip = attrib?.ToolTip,
							Property = property,
							Flags = memberFlags,
						};
						if (reflectiveEditableMembers.Any(m => m.Name == pei.Name)) {
							throw new InvalidOperationException($"Type {type} contains multiple members with name '{pei.Name}'");
						}
						reflectiveEditableMembers.Add(pei);
					}
				}
			}

			// Ordinal sorting by display name mixes methods in with fields and properties.
			if (reflectiveEditable?.SortAlphabetically == true) {
				reflectiveEditableMembers.Sort((m1, m2) => string.Compare(m1.Name, m2.Name, StringComparison.Ordinal));
			}

			result.ReflectiveEditableMembers = reflectiveEditableMembers.ToArray();

			// Add runs only after every check has passed, so a failed build leaves no partial
			// entry.
			this._editingInfos.Add(pair, result);

			return result;
		}

		#endregion
	}

	public static class EditorHelpers {
		public static readonly IQuickWidgetModifier<Widget> ContextMenuTooltip = QuickWidgetModifiers.ToolTip("right-click for more options");
		
		public static bool HasAttribute(MemberInfo? member, Type attributeType) {
			return member != null && System.Attribute.IsDefined(member, attributeType);
		}

		public static TAttribute? GetAttribute<TAttribute>(MemberInfo? member) where TAttribute : System.Attribute {
			return member != null ? (TAttribute?) System.Attribute.GetCustomAttribute(member, typeof(TAttribute)) : null;
		}

		public static System.Attribute? GetAttribute(MemberInfo? member, Type attributeType) {
			return member != null ? System.Attribute.GetCustomAttribute(member, attributeType) : null;
		}

		/// <summary>
		/// Returns null when writable, so callers can pass the result as an optional modifier.
		/// </summary>
		public static IQuickWidgetModifier<Widget> ReadOnly(EditorFlags flags) {
			return (flags & EditorFlags.ReadOnly) != 0 ? QuickWidgetModifiers.InputDisabled : null;
		}

		/// <summary>
		/// Null can be chosen only when the value is both writable and Nullable. A non-null value
		/// gets a "Make Null" button in that case; clicking it skips the editor for that call and
		/// returns null.
		/// </summary>
		public static object? WrapNullableGui(QuickGui gui, Type type, object? curValue, string curPath, EditorFlags flags, Func<object?> onEditorGui) {
			bool allowNull = (flags & EditorFlags.ReadOnly) == 0 && (flags & EditorFlags.Nullable) != 0;

			if (curValue != null) {

				if (allowNull && gui.Button("Make Null")) {
					curValue = null;
				} else {
					curValue = onEditorGui();
				}
				
			} else {

				using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.DisableAutoHeight, QuickWidgetModifiers.Height(28))) {

					gui.Label("NULL", QuickWidgetModifiers.AutoWidth);

					if ((flags & EditorFlags.ReadOnly) == 0) {
						// Types marked this way show a drop list of creatable subclasses; other
						// types show a single "New" button if they can be built.
						if (type.IsDefined(typeof(EditorInstantiateSubclassesAttribute))) {

							// do it this way so the user can't change the list while it's in use
							var subclasses = new List<Type>(GetInstantiatableSubclassesOf(type));
							if (subclasses.Count > 0) {

								var subclassNames = new List<string>(subclasses.Select(subclass => subclass.Name));

								// The chosen subclass name is kept per path and starts as the
								// first entry. The drop list is drawn after the button, so a new
								// choice applies to the next click.
								var curSelection = gui.GetVariable        (curPath + ".selectedNewInstanceType", subclassNames[0]);
								int newSelection = subclassNames.IndexOf((string) curSelection);

								if (gui.Button(" New ", QuickWidgetModifiers.AutoWidth)) {
									curValue = CreateNewInstanceOf(subclasses[newSelection], false);
								}

								gui.DropList(subclassNames, ref newSelection, QuickWidgetModifiers.Width(200));
								curSelection.Value = (newSelection >= 0) ? subclassNames[newSelection] : null;
								
							}

						} else if (CanCreateNewInstanceOf(type)) {

							if (gui.Button($"New {type.Name}", QuickWidgetModifiers.AutoWidth)) {
								curValue = CreateNewInstanceOf(type, false);
							}

						}
					}

				}

			}

			return curValue;
		}

		public static object WrapWithLabeledFormFactor(QuickGui gui, EditorFactory ef, string labelName, object curValue, string curPath, EditorFormFactor formFactor, Func<object> onEditorGui, params IQuickWidgetModifier<Label>[] labelModifiers) {

			switch (formFactor) {

				case EditorFormFactor.Inline: {
					using (gui.InlineLabelLayout(labelName, labelModifiers)) {
						return onEditorGui();
					}
				}
				case EditorFormFactor.InlineSmallLabel: {
					using (gui.InlineSmallLabelLayout(labelName, labelModifiers)) {
						return onEditorGui();
					}
				}
				case EditorFormFactor.Below: {
					using (gui.BelowLabelLayout(labelName, labelModifiers)) {
						return onEditorGui();
					}
				}
				case EditorFormFactor.ExpandableBelow:
				case EditorFormFactor.ExpandableBelowOrPopout: {

					var expanded = gui.GetVariable<bool>(curPath + ".expanded");

					using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom)) {
						// The popout appears only when popouts are allowed, the root is a GuiRoot
						// and the form factor allows it. The window opens at the mouse position
						// and is removed from the root widget when its close button is clicked.
						if (ef.AllowPopouts && gui.Root is GuiRoot && formFactor == EditorFormFactor.ExpandableBelowOrPopout && gui.Button(">>", QuickWidgetModifiers.Width(36), QuickWidgetModifiers.Dock(DockMode.Right))) {
							var popout = ef.CreateEditorWindow(curValue, null);
							((GuiRoot) gui.Root).AddChild(popout);
							popout.ScreenRect = new Rect(gui.Root.UIMouseLocation, popout.ScreenRect.Size);
							popout.CloseButton.Clicked += (sender, e) => ((GuiRoot) gui.Root).RootWidget.Children.Remove(popout);
						}
						if (gui.Button(expanded ? "-" : "+", QuickWidgetModifiers.Width(28), QuickWidgetModifiers.Dock(DockMode.Right))) {
							expanded.Value = !expanded;
						}
						gui.Label(labelName, QuickWidgetModifiers.TextAlignLeft, QuickWidgetModifiers.ClipText, new QuickWidgetModifierArray<Label>(labelModifiers));
					}

					// A collapsed section returns the value unchanged, so the caller's write-back
					// stores the same value.
					if (expanded) {
						// The 24-unit left padding indents the expanded members under their label.
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.BorderPadding(24, 0, 0, 0))) {
							return onEditorGui();
						}
					} else {
						return curValue;
					}

				}
				default:
					throw new NotSupportedException($"GuiFormFactor '{formFactor}' is not supported.");
			}
		}

		/// <summary>
		/// Value types, arrays, and non-abstract types with a public parameterless constructor
		/// qualify.
		/// </summary>
		public static bool CanCreateNewInstanceOf(Type type) {
			return type.IsValueType || type.IsArray || (!type.IsAbstract && type.GetConstructor(new Type[0]) != null);
		}

		/// <summary>
		/// Arrays are created empty in every dimension, e.g. int[,] gives a 0-by-0 array. Value
		/// types get their default value.
		/// </summary>
		public static object? CreateNewInstanceOf(Type type, bool returnNullOnFailure) {
			if (type.IsValueType) {
				return Activator.CreateInstance(type);
			} else if (type.IsArray) {
				var length = new int[type.GetArrayRank()];
				return Array.CreateInstance(type.GetElementType()!, length);
			} else {
				var ctor = type.GetConstructor(new Type[0]);
				if (ctor != null) {
					return ctor.Invoke(new object[0]);
				} else if (returnNullOnFailure) {
					return null;
				} else {
					throw new InvalidOperationException($"Cannot create a new instance of type '{type.Name}'.");
				}
			}
		}

		/// <summary>
		/// Scans every loaded assembly lazily, so the base type itself appears when it can be
		/// instantiated.
		/// </summary>
		public static IEnumerable<Type> GetInstantiatableSubclassesOf(Type baseType) {
			
			if (baseType.IsValueType) {
				yield return baseType;
			}
			
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				foreach (var type in assembly.GetTypes()) {
					if (baseType.IsAssignableFrom(type) && CanCreateNewInstanceOf(type)) {
						yield return type;
					}
				}
			}

		}
	}
}
