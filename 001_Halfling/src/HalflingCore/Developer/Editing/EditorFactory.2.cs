/*
 * Builds immediate-mode editor GUIs for arbitrary objects by resolving each (type, member) pair to
 * a cached EditingInfo. Edit requests are dispatched in priority order: a registered custom
 * editor, then a base factory, then the value's own IEditable implementation, and finally a
 * reflective editor. The reflective editor walks fields, properties and [Invokable] methods and
 * sends each member back through the same dispatch. GetEditorFormFactor follows the same priority
 * to choose how a member is laid out. The factory passed down as ef is the one that received the
 * outer call, so nested members always restart dispatch there rather than in a base factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Serialization;
using Halfling.Utilities;

namespace Halfling.Developer.Editing
{
	public partial class EditorFactory
	{
		/// <summary>
		/// Registers every editor supplied by DefaultEditorAttribute.GetDefaultEditors, so these
		/// are tried before any editor registered later.
		/// </summary>
		public EditorFactory()
			: this(registerDefaults: true)
		{
		}

		/// <summary>
		/// Starts with no editors of its own; anything its own custom editors reject is handed to
		/// baseFactory, which then also handles the IEditable and reflective steps.
		/// </summary>
		public EditorFactory(EditorFactory baseFactory)
			: this(registerDefaults: false)
		{
			if (baseFactory == null) throw new ArgumentNullException(nameof(baseFactory));

			_baseFactory = baseFactory;
		}

		public static EditorFactory MakeWithoutDefaults()
		{
			return new EditorFactory(registerDefaults: false);
		}

		/// <summary>
		/// The editor list and the editing-info cache are created here before any registration,
		/// because RegisterCustomEditor walks the cache.
		/// </summary>
		protected EditorFactory(bool registerDefaults)
		{
			_editors = new List<IEditor>();
			_editingInfos = new Dictionary<(Type, MemberInfo), EditingInfo>();

			if (registerDefaults)
			{
				foreach (IEditor defaultEditor in DefaultEditorAttribute.GetDefaultEditors())
				{
					RegisterCustomEditor(defaultEditor);
				}
			}
		}

		/// <summary>
		/// Editors are tried in registration order, so an earlier editor wins when several accept
		/// the same type. An editor added after entries are cached fills in only the entries that
		/// have no custom editor yet; entries that already have one keep it.
		/// </summary>
		public void RegisterCustomEditor(IEditor editor)
		{
			_editors.Add(editor);

			foreach (var ((type, member), info) in _editingInfos)
			{
				if (info.CustomEditor == null && editor.CanEdit(this, type, member))
				{
					info.CustomEditor = editor;
				}
			}
		}

		public QuickWindowBox CreateEditorWindow(object obj, QuickWindowBox copySettingsFrom = null, QuickGuiCallback preGuiCllback = null, QuickGuiCallback postGuiCallback = null)
		{
			// A null object has no runtime type, so the window falls back to typeof(object).
			return CreateEditorWindow(obj?.GetType() ?? typeof(object), obj, copySettingsFrom, preGuiCllback, postGuiCallback);
		}

		public QuickWindowBox CreateEditorWindow(Type type, object obj, QuickWindowBox copySettingsFrom = null, QuickGuiCallback preGuiCllback = null, QuickGuiCallback postGuiCallback = null)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));

			// The callback runs on every GUI pass and edits the object from the root path "ROOT"
			// with no member, so the root cache entry is keyed on (type, null).
			var wnd = new QuickWindowBox(gui =>
			{
				gui.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;

				preGuiCllback?.Invoke(gui);

				OnEditorGui(gui, type, null, obj, "ROOT", EditorFlags.None);

				postGuiCallback?.Invoke(gui);
			}, copySettingsFrom ?? QuickWindowBox.Default)
			{
				TitleText = type.Name,
				Size = new Geometry.Vector2D(250, 250)
			};

			if (obj != null)
			{
				// The Save button is added only when there is an object and a saver is found for
				// it and its type.
				var saver = ObjectSaverAttribute.GetObjectSaver(obj, type);

				if (saver != null)
				{
					var save = new Button();
					save.Text = "Save";
					save.Size = new Geometry.Vector2D(50, 0);
					save.DockMode = DockMode.Right;
					save.StateNormalNineSlice.Flags = NineSliceFlags.Center;
					save.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
					save.StatePressedNineSlice.Flags = NineSliceFlags.Center;
					save.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

					// The object is written into the saver before SaveFiles runs, so the files
					// contain the current edited state.
					save.Clicked += (a, b) =>
					{
						saver.Write(obj, type, null);
						saver.SaveFiles();
					};

					wnd.TitleBox.DockedChildren.Add(save);
				}
			}

			return wnd;
		}

		public object OnEditorGui(QuickGui gui, Type type, MemberInfo member, object curValue, string curPath = "ROOT", EditorFlags flags = EditorFlags.None, bool skipCustomEditor = false, bool skipSelfEditor = false)
		{
			return OnEditorGui(gui, this, type, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
		}

		/// <summary>
		/// The edited type comes from the value's runtime type, which is why a null value is
		/// rejected here.
		/// </summary>
		public object OnEditorGui(QuickGui gui, MemberInfo member, object curValue, string curPath = "ROOT", EditorFlags flags = EditorFlags.None, bool skipCustomEditor = false, bool skipSelfEditor = false)
		{
			if (curValue == null) throw new ArgumentNullException(nameof(curValue));

			return OnEditorGui(gui, this, curValue.GetType(), member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
		}

		public EditorFormFactor GetEditorFormFactor(Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags = EditorFlags.None, bool skipCustomEditor = false, bool skipSelfEditor = false)
		{
			return GetEditorFormFactor(this, type, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
		}

		private object OnEditorGui(QuickGui gui, EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags, bool skipCustomEditor, bool skipSelfEditor)
		{
			// With Polymorphic set, the runtime type replaces the declared type, so editors see a
			// derived class's members.
			if ((flags & EditorFlags.Polymorphic) != 0 && curValue != null)
			{
				type = curValue.GetType();
			}

			return EditorHelpers.WrapNullableGui(gui, type, curValue, curPath, flags, () =>
			{
				var actualType = type;

				// Nullable<T> is unwrapped, so custom editors and the cache see T, while
				// WrapNullableGui still receives the original type.
				if (actualType.IsGenericType && actualType.GetGenericTypeDefinition() == typeof(Nullable<>))
				{
					actualType = actualType.GenericTypeArguments[0];
				}

				var ei = GetEditingInfo(actualType, member);

				if (ei.CustomEditor != null && !skipCustomEditor)
				{
					return ei.CustomEditor.OnEditorGui(gui, ef, actualType, member, curValue, curPath, flags);
				}

				// A base factory receives the already unwrapped type and the outer ef. It makes
				// its own decisions from its own cache, so this factory's IEditable and reflective
				// steps are not used.
				if (_baseFactory != null)
				{
					return _baseFactory.OnEditorGui(gui, ef, actualType, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
				}

				if (ei.ImplementsIEditable && !skipSelfEditor)
				{
					return ((IEditable)curValue).OnEditorGui(gui, ef, member, curPath, flags);
				}

				return OnReflectiveGui(gui, ef, ei, curValue, curPath, flags);
			});
		}

		/// <summary>
		/// Form factor lookup uses the type exactly as passed, with no Nullable unwrapping or
		/// polymorphic substitution. A null value is always laid out inline.
		/// </summary>
		private EditorFormFactor GetEditorFormFactor(EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags, bool skipCustomEditor, bool skipSelfEditor)
		{
			if (curValue != null)
			{
				var ei = GetEditingInfo(type, member);

				if (ei.CustomEditor != null && !skipCustomEditor)
				{
					return ei.CustomEditor.GetEditorFormFactor(ef, type, member, curValue, curPath, flags);
				}

				else if (_baseFactory != null)
				{
					return _baseFactory.GetEditorFormFactor(ef, type, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
				}

				else if (ei.ImplementsIEditable && !skipSelfEditor)
				{
					return ((IEditable)curValue).GetEditorFormFactor(ef, member, curPath, flags);
				}

				else if (type.IsValueType)
				{
					return EditorFormFactor.ExpandableBelow;
				}

				else
				{
					return EditorFormFactor.ExpandableBelowOrPopout;
				}
			}
			else
			{
				return EditorFormFactor.Inline;
			}
		}

		/// <summary>
		/// Renders every cached member in a top-to-bottom region and writes edited values back into
		/// curValue. Children get paths such as "ROOT/Position/X". For a boxed struct, SetValue
		/// updates the box itself, and that box is what gets returned, so callers must store the
		/// return value.
		/// </summary>
		private static object OnReflectiveGui(QuickGui gui, EditorFactory ef, EditingInfo ei, object curValue, string curPath, EditorFlags flags)
		{
			// For reference types the mask removes ConcreteType, so that bit is not passed down to
			// member editors.
			flags &= ei.ReflectiveFlagsMask;

			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom))
			{
				foreach (var member in ei.ReflectiveEditableMembers)
				{
					if (member is FieldEditingInfo field)
					{
						var memberFlags = field.Flags;

						// A read-only parent makes each of its children read-only too.
						if ((flags & EditorFlags.ReadOnly) != 0)
						{
							memberFlags |= EditorFlags.ReadOnly;
						}

						var curFieldValue = field.Field.GetValue(curValue);
						var fieldPath = curPath + "/" + field.Name;

						// The form factor is chosen with the parent's flags, but the member is
						// edited with its own memberFlags.
						var form = ef.GetEditorFormFactor(ef, field.Field.FieldType, field.Field, curFieldValue, fieldPath, flags, false, false);

						curFieldValue = EditorHelpers.WrapWithLabeledFormFactor(gui, ef, field.Name, curFieldValue, fieldPath, form, () => ef.OnEditorGui(gui, ef, field.Field.FieldType, field.Field, curFieldValue, fieldPath, memberFlags, false, false), field.ToolTip != null ? QuickWidgetModifiers.ToolTip(field.ToolTip) : null);

						// Read-only members are displayed but never written back, even if the
						// nested editor returned a new value.
						if ((memberFlags & EditorFlags.ReadOnly) == 0)
						{
							field.Field.SetValue(curValue, curFieldValue);
						}
					}
					else if (member is PropertyEditingInfo property)
					{
						var memberFlags = property.Flags;

						if ((flags & EditorFlags.ReadOnly) != 0)
						{
							memberFlags |= EditorFlags.ReadOnly;
						}

						var curPropertyValue = property.Property.GetValue(curValue);
						var propertyPath = curPath + "/" + property.Name;

						var form = ef.GetEditorFormFactor(ef, property.Property.PropertyType, property.Property, curPropertyValue, propertyPath, flags, false, false);

						curPropertyValue = EditorHelpers.WrapWithLabeledFormFactor(gui, ef, property.Name, curPropertyValue, propertyPath, form, () => ef.OnEditorGui(gui, ef, property.Property.PropertyType, property.Property, curPropertyValue, propertyPath, memberFlags, false, false), property.ToolTip != null ? QuickWidgetModifiers.ToolTip(property.ToolTip) : null);

						if ((memberFlags & EditorFlags.ReadOnly) == 0)
						{
							property.Property.SetValue(curValue, curPropertyValue);
						}
					}
					else if (member is MethodEditingInfo m)
					{
						// Each [Invokable] method appears as a button and runs on the instance
						// with no arguments when clicked.
						if (gui.Button(m.Name, m.ToolTip != null ? QuickWidgetModifiers.ToolTip(m.ToolTip) : null))
						{
							m.Method.Invoke(curValue, null);
						}
					}
				}
			}

			return curValue;
		}

		/// <summary>
		/// Entries are cached per (type, member) pair, so one type reached through different
		/// members can get different custom editors. Members are listed [Invokable] methods first,
		/// then fields and properties, with base-class members before derived ones. Two members
		/// with the same display name throw.
		/// </summary>
		private EditingInfo GetEditingInfo(Type type, MemberInfo member)
		{
			var key = (type, member);

			if (_editingInfos.TryGetValue(key, out var existing))
			{
				return existing;
			}

			// Without the attribute, data is null and members are chosen implicitly: public fields
			// and properties with public getters.
			var data = (ReflectiveEditingAttribute)Attribute.GetCustomAttribute(type, typeof(ReflectiveEditingAttribute));

			var ei = new EditingInfo
			{
				CustomEditor = _editors.FirstOrDefault(e => e.CanEdit(this, type, member)),
				ImplementsIEditable = typeof(IEditable).IsAssignableFrom(type),
				ReflectiveFlagsMask = type.IsValueType ? ~EditorFlags.None : ~EditorFlags.ConcreteType
			};

			var editableMembers = new List<MemberEditingInfo>();

			foreach (MethodInfo method in GetMethods(type))
			{
				var attr = EditorHelpers.GetAttribute<InvokableAttribute>(method);

				if (attr != null)
				{
					// Invokable methods must take no parameters; any parameter throws when the
					// type is first edited.
					if (method.GetParameters().Length != 0)
					{
						throw new InvalidOperationException(string.Format("An {0} was applied to method '{1}' which has more than zero parameters.", nameof(InvokableAttribute), method));
					}

					// Without an explicit name, a method shows as its name in angle brackets, e.g.
					// Reset becomes "<Reset>".
					var mei = new MethodEditingInfo
					{
						Name = attr.Name ?? ("<" + method.Name + ">"),
						ToolTip = attr.ToolTip,
						Method = method
					};

					if (editableMembers.Any(m => m.Name == mei.Name))
					{
						throw new InvalidOperationException(string.Format("Type {0} contains multiple members with name '{1}'", type, mei.Name));
					}

					editableMembers.Add(mei);
				}
			}

			foreach (MemberInfo member2 in GetMembers(type))
			{
				if (member2 is FieldInfo field)
				{
					var attr = EditorHelpers.GetAttribute<EditableAttribute>(field);

					// A field is included if it is marked [Editable], or if the type is not
					// Explicit and the field is public and has no ObjectSaverAttribute.
					if (attr != null || (data?.Explicit != true && field.IsPublic && !Attribute.IsDefined(field, typeof(ObjectSaverAttribute))))
					{
						var flags = EditorFlags.None;

						if (attr?.Nullable == true)
						{
							flags |= EditorFlags.Nullable;
						}

						if (attr?.ElementsNullable == true)
						{
							flags |= EditorFlags.ElementsNullable;
						}

						if (attr?.Polymorphic == true)
						{
							flags |= EditorFlags.Polymorphic;
						}

						if (attr?.ElementsPolymorphic == true)
						{
							flags |= EditorFlags.ElementsPolymorphic;
						}

						// Readonly fields become read-only unless ForceWritable is set, and
						// ForceReadOnly always wins.
						if (attr?.ForceReadOnly == true || (field.IsInitOnly && attr?.ForceWritable != true))
						{
							flags |= EditorFlags.ReadOnly;
						}

						var fei = new FieldEditingInfo
						{
							Name = attr?.Name ?? field.Name,
							ToolTip = attr?.ToolTip,
							Field = field,
							Flags = flags
						};

						if (editableMembers.Any(m => m.Name == fei.Name))
						{
							throw new InvalidOperationException(string.Format("Type {0} contains multiple members with name '{1}'", type, fei.Name));
						}

						editableMembers.Add(fei);
					}
				}
				else if (member2 is PropertyInfo property)
				{
					var attr = EditorHelpers.GetAttribute<EditableAttribute>(property);

					// Only readable properties that are not indexers can be edited, since GetValue
					// is called without index arguments.
					if (property.CanRead && property.GetIndexParameters().Length == 0)
					{
						if (attr != null || (data?.Explicit != true && property.GetMethod.IsPublic))
						{
							var flags = EditorFlags.None;

							if (attr?.Nullable == true)
							{
								flags |= EditorFlags.Nullable;
							}

							if (attr?.ElementsNullable == true)
							{
								flags |= EditorFlags.ElementsNullable;
							}

							if (attr?.Polymorphic == true)
							{
								flags |= EditorFlags.Polymorphic;
							}

							if (attr?.ElementsPolymorphic == true)
							{
								flags |= EditorFlags.ElementsPolymorphic;
							}

							// With ForceWritable, a non-public setter counts too; otherwise only a
							// public setter does. A property with no usable setter becomes
							// read-only.
							if (attr?.ForceReadOnly == true || property.GetSetMethod(attr?.ForceWritable ?? false) == null)
							{
								flags |= EditorFlags.ReadOnly;
							}

							var pei = new PropertyEditingInfo
							{
								Name = attr?.Name ?? property.Name,
								ToolTip = attr?.ToolTip,
								Property = property,
								Flags = flags
							};

							if (editableMembers.Any(m => m.Name == pei.Name))
							{
								throw new InvalidOperationException(string.Format("Type {0} contains multiple members with name '{1}'", type, pei.Name));
							}

							editableMembers.Add(pei);
						}
					}
				}
			}

			// The ordinal sort covers methods as well, so the methods-first order no longer holds.
			// Uppercase sorts before lowercase, so "Zeta" comes before "alpha".
			if (data?.SortAlphabetically == true)
			{
				editableMembers.Sort((m1, m2) => string.Compare(m1.Name, m2.Name, StringComparison.Ordinal));
			}

			ei.ReflectiveEditableMembers = editableMembers.ToArray();

			_editingInfos.Add((type, member), ei);

			return ei;
		}

		/// <summary>
		/// Recursing first yields the base type's methods before the derived type's. DeclaredOnly
		/// keeps each level from returning inherited members again, and NonPublic exposes private
		/// methods at each level.
		/// </summary>
		private static IEnumerable<MethodInfo> GetMethods(Type type)
		{
			var baseType = type.BaseType;

			if (baseType != null)
			{
				foreach (var m in GetMethods(baseType))
				{
					yield return m;
				}
			}

			foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				yield return m;
			}
		}

		/// <summary>
		/// Uses the same base-first, declared-only walk as GetMethods, but over all members, which
		/// are later filtered to fields and properties.
		/// </summary>
		private static IEnumerable<MemberInfo> GetMembers(Type type)
		{
			var baseType = type.BaseType;

			if (baseType != null)
			{
				foreach (var member in GetMembers(baseType))
				{
					yield return member;
				}
			}

			foreach (var member in type.GetMembers(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				yield return member;
			}
		}

		/// <summary>
		/// Cache entry built once per (type, member) pair by GetEditingInfo. Only CustomEditor
		/// changes afterwards, when RegisterCustomEditor fills it in.
		/// </summary>
		private class EditingInfo
		{
			// The custom per-type or per-member editor the user has registered with this EditorFactory to edit
			// the member in question.  May be null.
			public IEditor CustomEditor;

			// Whether or not this member's type implements the IEditable interface.  If it does, this factory
			// forwards editing control to the instance when neither a custom editor nor a base factory handles it.
			public bool ImplementsIEditable;

			// Cached array of members to edit in the "simple reflective" editor: [Invokable] methods first,
			// then editable fields and readable non-indexed properties, sorted by name when the type requests it.
			public MemberEditingInfo[] ReflectiveEditableMembers;

			// The EditorFlags that should be filtered into editor-created EditorFlags ORed-together value.
			// Reference types (which might be polymorphic) should have EditorFlags.ConcreteType mask off since
			// the editor cannot know whether or not the inexact polymorphic type is itself a value or reference
			// type.  Value types (which are not polymorphic) don't need to include EditorFlags.ConcreteType
			// for this reason.
			public EditorFlags ReflectiveFlagsMask;
		}

		/// <summary>
		/// The display name is used for labels, path segments, duplicate checks and sorting.
		/// </summary>
		private abstract class MemberEditingInfo
		{
			// The display name of the member.
			public string Name;
		}

		private class FieldEditingInfo : MemberEditingInfo
		{
			/// <summary>
			/// A null tooltip means no tooltip modifier is attached to the member's widget.
			/// </summary>
			public string ToolTip;

			// The field itself.
			public FieldInfo Field;

			// Flags to be used when editing the field's value.
			public EditorFlags Flags;
		}

		private class PropertyEditingInfo : MemberEditingInfo
		{
			public string ToolTip;
			public PropertyInfo Property;
			/// <summary>
			/// Computed once when cached; ReadOnly is set when there is no usable setter or
			/// ForceReadOnly is applied.
			/// </summary>
			public EditorFlags Flags;
		}

		/// <summary>
		/// Represents an [Invokable] parameterless method, drawn as a button in the reflective
		/// editor.
		/// </summary>
		private class MethodEditingInfo : MemberEditingInfo
		{
			public string ToolTip;

			// The method itself.
			public MethodInfo Method;
		}
	}
}
