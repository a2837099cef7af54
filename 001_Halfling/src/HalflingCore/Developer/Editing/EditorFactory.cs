/*
 * Builds editor GUIs for arbitrary objects. For each (type, member) pair it picks one route: a
 * registered custom editor, a base factory, the value's own IEditable implementation, or a
 * reflective walk over fields, properties and invokable methods. GetEditingInfo works out that
 * choice and the member list once and caches both in _editingInfos. RegisterCustomEditor later
 * fills in cached entries that still lack an editor. The reflective walk recurses through the
 * factory passed as ef, so nested members also go through the outermost factory. Each editor call
 * returns the possibly edited value, which the reflective walk writes back unless the member is
 * read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Developer.Editing {
  public class EditorFactory {
    /// <summary>
    /// Set only by the constructor that takes a base. When it is non-null, any lookup with no
    /// usable custom editor here is delegated to it. This factory's own IEditable and reflective
    /// routes are then never reached.
    /// </summary>
    private readonly EditorFactory _baseFactory;
    /// <summary>
    /// Kept in registration order. GetEditingInfo takes the first editor whose CanEdit accepts, so
    /// earlier registrations win.
    /// </summary>
    private readonly List<IEditor> _editors;
    /// <summary>
    /// Keyed by both type and member. The same type reached through two different members, or
    /// through a null member at the root, gets separate entries and may get different custom
    /// editors.
    /// </summary>
    private readonly Dictionary<(Type type, MemberInfo member), EditingInfo> _editingInfos;

    /// <summary>
    /// Whether reference-type values get a "&gt;&gt;" button that opens their editor in a window of its own.
    /// </summary>
    public bool AllowPopouts { get; set; }

    /// <summary>
    /// Registers every editor that DefaultEditorAttribute reports. The derived-factory constructor
    /// passes false instead, so the defaults live only in the base it delegates to.
    /// </summary>
    public EditorFactory() : this(true) { }

    /// <summary>
    /// Creates a new editor factory with the specified editor factory used as a base that this factory can fallback to
    /// for properties for which it doesn't have a custom editor.
    /// </summary>
    public EditorFactory(EditorFactory baseFactory) : this(false) {
      if (baseFactory is null) throw new ArgumentNullException(nameof(baseFactory));
      _baseFactory = baseFactory;
    }

    /// <summary>
    /// With no editors and no base, values go only through IEditable or the reflective walk.
    /// </summary>
    public static EditorFactory MakeWithoutDefaults() {
      return new EditorFactory(false);
    }

    protected EditorFactory(bool registerDefaults) {
      _editors = new List<IEditor>();
      _editingInfos = new Dictionary<(Type type, MemberInfo member), EditingInfo>();

      if (registerDefaults) {
        foreach (var defaultEditor in DefaultEditorAttribute.GetDefaultEditors()) {
          RegisterCustomEditor(defaultEditor);
        }
      }
    }

    /// <summary>
    /// The new editor is appended, so it never outranks editors registered earlier. Cached entries
    /// get it only if they had no editor yet and it accepts their key. Entries built later find it
    /// through GetEditingInfo. Changing fields of the cached objects is allowed during enumeration
    /// because the dictionary itself is not modified.
    /// </summary>
    public void RegisterCustomEditor(IEditor editor) {
      _editors.Add(editor);

      foreach (var ((type, member), ei) in _editingInfos) {
        if (ei.CustomEditor == null && editor.CanEdit(this, type, member)) {
          ei.CustomEditor = editor;
        }
      }
    }

    public QuickWindowBox CreateEditorWindow(object obj,
        QuickWindowBox copySettingsFrom = null,
        QuickGuiCallback preGuiCllback = null,
        QuickGuiCallback postGuiCallback = null) {
      // A null object falls back to typeof(object) as the edited type.
      return CreateEditorWindow(obj?.GetType() ?? typeof(object), obj, copySettingsFrom, preGuiCllback, postGuiCallback);
    }

    public QuickWindowBox CreateEditorWindow(Type type, object obj,
        QuickWindowBox copySettingsFrom = null,
        QuickGuiCallback preGuiCllback = null,
        QuickGuiCallback postGuiCallback = null) {
      if (type is null) throw new ArgumentNullException(nameof(type));
      
      // The root is edited with a null member, the default "ROOT" path and ReadOnly. That stops
      // the root value itself from being replaced. For a reference type, the reflective mask then
      // clears ReadOnly, so its members stay writable.
      var window = new QuickWindowBox(gui => {
        gui.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
        preGuiCllback?.Invoke(gui);
        OnEditorGui(gui, type, null, obj, flags: EditorFlags.ReadOnly);
        postGuiCallback?.Invoke(gui);
      }, copySettingsFrom ?? QuickWindowBox.Default) {
        TitleText = type.Name,
        Size = new Geometry.Vector2D(250, 250)
      };

      // The Save button appears only for a non-null object that has a saver for this type.
      if (obj is object && Serialization.ObjectSaverAttribute.GetObjectSaver(obj, type) is Serialization.IObjectSaver saver) {
        var saveButton = new Gui.Button {
          Text = "Save",
          Size = new Geometry.Vector2D(50, 0),
          DockMode = DockMode.Right,
          StateNormalNineSlice = { Flags = NineSliceFlags.Center },
          StateHighlightedNineSlice = { Flags = NineSliceFlags.Center },
          StatePressedNineSlice = { Flags = NineSliceFlags.Center },
          StateDisabledNineSlice = { Flags = NineSliceFlags.Center },
        };

        // Each click first writes the object into the saver, then asks the saver to save its
        // files; the order matters because SaveFiles runs only after the current values are
        // written.
        saveButton.Clicked += (a, b) => {
          saver.Write(obj, type, null);
          saver.SaveFiles();
        };

        window.TitleBox.DockedChildren.Add(saveButton);
      }

      return window;
    }

    /// <summary>
    /// Creates a new editor GUI on the specified QuickGui for the specified type and current value. The type
    /// parameter may differ from the value's actual type (which is discovered at runtime). The type parameter
    /// may be somewhere in a hierarchy.
    /// </summary>
    public object OnEditorGui(QuickGui gui, Type type, MemberInfo member, object curValue, string curPath = "ROOT", EditorFlags flags = EditorFlags.None, bool skipCustomEditor = false, bool skipSelfEditor = false) {
      // Passes this factory as ef, so it stays the outermost factory for the whole recursion.
      return OnEditorGui(gui, this, type, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
    }

    public object OnEditorGui(QuickGui gui, MemberInfo member, object curValue, string curPath = "ROOT", EditorFlags flags = EditorFlags.None, bool skipCustomEditor = false, bool skipSelfEditor = false) {
      // The type comes from the runtime value, which is why null is rejected here rather than
      // edited.
      if (curValue is null) throw new ArgumentNullException(nameof(curValue));
      return OnEditorGui(gui, this, curValue.GetType(), member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
    }

    public EditorFormFactor GetEditorFormFactor(Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags = EditorFlags.None, bool skipCustomEditor = false, bool skipSelfEditor = false) {
      return GetEditorFormFactor(this, type, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
    }

    /// <summary>
    /// ef is the outermost factory. It is handed unchanged to custom editors, to the base factory
    /// and to the reflective walk, so nested members start their lookup from it again even when
    /// this call was delegated.
    /// </summary>
    private object OnEditorGui(QuickGui gui, EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags, bool skipCustomEditor, bool skipSelfEditor) {
      // With Polymorphic, a non-null value is edited as its runtime type. For example, a field
      // declared as a base class but holding a derived object shows the derived members.
      if (flags.HasFlag(EditorFlags.Polymorphic) && curValue != null) {
        type = curValue.GetType();
      }

      return EditorHelpers.WrapNullableGui(gui, type, curValue, curPath, flags, () => {
        // For a Nullable struct such as int?, the lookup and the editors use the underlying int.
        var innerType = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>) ? type.GetGenericArguments()[0] : type;

        var ei = GetEditingInfo(innerType, member);

        // Precedence: custom editor here, then the base factory, then IEditable, then reflection.
        // The skip flags pass through to the base unchanged.
        if (ei.CustomEditor != null && !skipCustomEditor) {
          return ei.CustomEditor.OnEditorGui(gui, ef, innerType, member, curValue, curPath, flags);
        } else if (_baseFactory != null) {
          return _baseFactory.OnEditorGui(gui, ef, innerType, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
        } else if (ei.ImplementsIEditable && !skipSelfEditor) {
          return ((IEditable)curValue).OnEditorGui(gui, ef, member, curPath, flags);
        } else {
          return OnReflectiveGui(gui, ef, ei, curValue, curPath, flags);
        }
      });
    }

    /// <summary>
    /// Follows the same precedence as OnEditorGui. A null value is always Inline. Without an editor
    /// or IEditable, a struct expands below and a reference type may expand below or pop out.
    /// </summary>
    private EditorFormFactor GetEditorFormFactor(EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags, bool skipCustomEditor, bool skipSelfEditor) {
      if (curValue != null) {
        var ei = GetEditingInfo(type, member);

        if (ei.CustomEditor != null && !skipCustomEditor) {
          return ei.CustomEditor.GetEditorFormFactor(ef, type, member, curValue, curPath, flags);
        } else if (_baseFactory != null) {
          return _baseFactory.GetEditorFormFactor(ef, type, member, curValue, curPath, flags, skipCustomEditor, skipSelfEditor);
        } else if (ei.ImplementsIEditable && !skipSelfEditor) {
          return ((IEditable)curValue).GetEditorFormFactor(ef, member, curPath, flags);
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
    /// Draws one labelled row per cached member in a vertical region. It reads each member's value,
    /// edits it through ef and writes the result back.
    /// </summary>
    private static object OnReflectiveGui(QuickGui gui, EditorFactory ef, EditingInfo ei, object curValue, string curPath, EditorFlags flags) {
      // For value types the mask keeps every flag. For reference types it strips ReadOnly.
      // Example: a class edited with ReadOnly continues with None, so its children use their own
      // flags; a read-only struct keeps ReadOnly.
      flags &= ei.ReflectiveFlagsMask;

      using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom)) {
        foreach (var memberInfo in ei.ReflectiveEditableMembers) {
          if (memberInfo is FieldEditingInfo field) {
            // Starts from the flags computed for this field, such as ReadOnly for an initonly
            // field.
            var memberFlags = field.Flags;

            // Don't allow the read-only flag to be stripped away when populating child member flags
            if (flags.HasFlag(EditorFlags.ReadOnly)) {
              memberFlags |= EditorFlags.ReadOnly;
            }

            var curFieldValue = field.Field.GetValue(curValue);
            var fieldPath = $"{curPath}/{field.Name}";

            // The form factor is chosen with the masked parent flags, while the editor itself runs
            // with memberFlags.
            var ff = ef.GetEditorFormFactor(ef,
              type: field.Field.FieldType,
              member: field.Field,
              curValue: curFieldValue,
              curPath: fieldPath,
              flags: flags,
              skipCustomEditor: false,
              skipSelfEditor: false);

            // The helper returns the edited value, which replaces the value just read. The lambda
            // captures curFieldValue, so the editor sees the value read above.
            curFieldValue = EditorHelpers.WrapWithLabeledFormFactor(gui, ef, 
              labelName: field.Name,
              curValue: curFieldValue,
              curPath: fieldPath,
              formFactor: ff,
              onEditorGui: () => ef.OnEditorGui(gui, ef,
                type: field.Field.FieldType,
                member: field.Field,
                curValue: curFieldValue,
                curPath: fieldPath,
                flags: memberFlags,
                skipCustomEditor: false,
                skipSelfEditor: false),
              field.ToolTip == null ? null : QuickWidgetModifiers.ToolTip(field.ToolTip));

            // For read-only members the editor's result is discarded, so a value replaced in the
            // GUI is never stored.
            if (!memberFlags.HasFlag(EditorFlags.ReadOnly)) {
              field.Field.SetValue(curValue, curFieldValue);
            }
          } else if (memberInfo is PropertyEditingInfo property) {
            // Follows the same steps as the field case, with PropertyInfo in place of FieldInfo.
            var memberFlags = property.Flags;

            // Don't allow the read-only flag to be stripped away when populating child member flags
            if (flags.HasFlag(EditorFlags.ReadOnly)) {
              memberFlags |= EditorFlags.ReadOnly;
            }

            var curPropertyValue = property.Property.GetValue(curValue);
            var propertyPath = $"{curPath}/{property.Name}";

            var ff = ef.GetEditorFormFactor(ef,
              type: property.Property.PropertyType,
              member: property.Property,
              curValue: curPropertyValue,
              curPath: propertyPath,
              flags: flags,
              skipCustomEditor: false,
              skipSelfEditor: false);

            curPropertyValue = EditorHelpers.WrapWithLabeledFormFactor(gui, ef, 
              labelName: property.Name,
              curValue: curPropertyValue,
              curPath: propertyPath,
              formFactor: ff,
              onEditorGui: () => ef.OnEditorGui(gui, ef,
                type: property.Property.PropertyType,
                member: property.Property,
                curValue: curPropertyValue,
                curPath: propertyPath,
                flags: memberFlags,
                skipCustomEditor: false,
                skipSelfEditor: false),
              property.ToolTip == null ? null : QuickWidgetModifiers.ToolTip(property.ToolTip));

            if (!memberFlags.HasFlag(EditorFlags.ReadOnly)) {
              property.Property.SetValue(curValue, curPropertyValue);
            }
          } else if (memberInfo is MethodEditingInfo method) {
            // Fires the method only on the frame its button reports a click. GetEditingInfo has
            // already ensured the method takes no parameters, so passing null arguments matches.
            if (gui.Button(method.Name, method.ToolTip == null ? null : QuickWidgetModifiers.ToolTip(method.ToolTip))) {
              method.Method.Invoke(curValue, null);
            }
          }
        }
      }

      // Returns the same object reference. For a boxed struct, SetValue changed the box itself, so
      // returning it hands the edited struct back to the caller.
      return curValue;
    }

    /// <summary>
    /// One cached entry per (type, member) key. CustomEditor can still be set later by
    /// RegisterCustomEditor.
    /// </summary>
    private class EditingInfo {
      public IEditor CustomEditor;
      public bool ImplementsIEditable;
      public EditorFlags ReflectiveFlagsMask;
      public MemberEditingInfo[] ReflectiveEditableMembers;
    }

    /// <summary>
    /// Name is the displayed label and must be unique among a type's editable members.
    /// </summary>
    private abstract class MemberEditingInfo {
      public string Name;
    }

    private class FieldEditingInfo : MemberEditingInfo {
      public FieldInfo Field;
      public EditorFlags Flags;
      public string ToolTip;
    }

    private class PropertyEditingInfo : MemberEditingInfo {
      public PropertyInfo Property;
      public EditorFlags Flags;
      public string ToolTip;
    }

    private class MethodEditingInfo : MemberEditingInfo {
      public string ToolTip;
      public MethodInfo Method;
    }

    /// <summary>
    /// Builds the entry on the first lookup of a key and reuses it after that. Invalid members
    /// throw here, before anything is cached.
    /// </summary>
    private EditingInfo GetEditingInfo(Type type, MemberInfo member) {
      if (!_editingInfos.TryGetValue((type, member), out var ei)) {
        var reflective = (ReflectiveEditableAttribute)Attribute.GetCustomAttribute(type, typeof(ReflectiveEditableAttribute));

        // CustomEditor is chosen by the first accepting editor. ImplementsIEditable is checked
        // against the type, not the value. The mask is all bits for structs and everything but
        // ReadOnly for classes.
        ei = new EditingInfo {
          CustomEditor = _editors.FirstOrDefault(e => e.CanEdit(this, type, member)),
          ImplementsIEditable = typeof(IEditable).IsAssignableFrom(type),
          ReflectiveFlagsMask = type.IsValueType ? unchecked((EditorFlags)~0) : ~EditorFlags.ReadOnly,
        };

        var editableMembersList = new List<MemberEditingInfo>();

        // Methods are collected before fields and properties, so they come first unless sorting is
        // on. Base-class members come before derived ones.
        foreach (var methodInfo in GetMethods(type)) {
          if (EditorHelpers.GetAttribute<InvokableAttribute>(methodInfo) is InvokableAttribute a) {
            if (methodInfo.GetParameters().Length != 0) {
              throw new InvalidOperationException($"An {nameof(InvokableAttribute)} was applied to method '{methodInfo}' which has more than zero parameters.");
            }

            // Without an explicit name, the label wraps the method name in angle brackets; Reset
            // becomes "<Reset>".
            var mei = new MethodEditingInfo {
              Name = a.Name ?? $"<{methodInfo.Name}>",
              ToolTip = a.ToolTip,
              Method = methodInfo,
            };

            // Names share one namespace across methods, fields and properties, so any repeat
            // throws.
            if (editableMembersList.Any(m => m.Name == mei.Name)) throw new InvalidOperationException($"Type {type} contains multiple members with name '{mei.Name}'");

            editableMembersList.Add(mei);
          }
        }

        foreach (var memberInfo in GetMembers(type)) {
          if (memberInfo is FieldInfo fi) {
            var attr = EditorHelpers.GetAttribute<EditableAttribute>(fi);

            // Without [Editable], a field is skipped if the type is marked Explicit, the field is
            // non-public, or it carries ObjectSaverAttribute. A private field with [Editable] is
            // kept.
            if (attr is null && ((reflective?.Explicit == true || !fi.IsPublic) || Attribute.IsDefined(fi, typeof(Serialization.ObjectSaverAttribute)))) {
              continue;
            }

            var flags = EditorFlags.None;
            if (attr?.Nullable ?? false) flags |= EditorFlags.Nullable;
            if (attr?.ElementsNullable ?? false) flags |= EditorFlags.ElementsNullable;
            if (attr?.Polymorphic ?? false) flags |= EditorFlags.Polymorphic;
            if (attr?.ElementsPolymorphic ?? false) flags |= EditorFlags.ElementsPolymorphic;
            // ForceReadOnly always makes the field read-only. An initonly field is read-only
            // unless ForceWritable is set.
            if (attr?.ForceReadOnly == true || (fi.IsInitOnly && attr?.ForceWritable != true)) flags |= EditorFlags.ReadOnly;

            var fei = new FieldEditingInfo {
              Name = attr?.Name ?? fi.Name,
              ToolTip = attr?.ToolTip,
              Field = fi,
              Flags = flags,
            };

            if (editableMembersList.Any(m => m.Name == fei.Name)) throw new InvalidOperationException($"Type {type} contains multiple members with name '{fei.Name}'");

            editableMembersList.Add(fei);
          } else if (memberInfo is PropertyInfo pi) {
            var attr = EditorHelpers.GetAttribute<EditableAttribute>(pi);

            // Write-only properties and indexers are skipped even if they carry [Editable].
            if (!pi.CanRead || pi.GetIndexParameters().Length != 0) {
              continue;
            }

            // Without [Editable], only properties with a public getter are kept. CanRead was
            // checked above, so GetMethod is non-null here.
            if (attr is null && (reflective?.Explicit == true || !pi.GetMethod.IsPublic)) {
              continue;
            }

            var flags = EditorFlags.None;
            if (attr?.Nullable ?? false) flags |= EditorFlags.Nullable;
            if (attr?.ElementsNullable ?? false) flags |= EditorFlags.ElementsNullable;
            if (attr?.Polymorphic ?? false) flags |= EditorFlags.Polymorphic;
            if (attr?.ElementsPolymorphic ?? false) flags |= EditorFlags.ElementsPolymorphic;
            // GetSetMethod(false) finds only a public setter; ForceWritable passes true and also
            // accepts a non-public one. For { get; private set; } the property is read-only unless
            // ForceWritable is set.
            if (attr?.ForceReadOnly == true || pi.GetSetMethod(attr?.ForceWritable ?? false) == null) flags |= EditorFlags.ReadOnly;

            var pei = new PropertyEditingInfo {
              Name = attr?.Name ?? pi.Name,
              ToolTip = attr?.ToolTip,
              Property = pi,
              Flags = flags,
            };

            if (editableMembersList.Any(m => m.Name == pei.Name)) throw new InvalidOperationException($"Type {type} contains multiple members with name '{pei.Name}'");

            editableMembersList.Add(pei);
          }
        }

        // The ordinal comparison puts uppercase before lowercase, so "Zeta" sorts ahead of
        // "alpha".
        if (reflective?.SortAlphabetically ?? false) {
          editableMembersList.Sort((m1, m2) => string.Compare(m1.Name, m2.Name, StringComparison.Ordinal));
        }

        ei.ReflectiveEditableMembers = editableMembersList.ToArray();

        // Reached only after TryGetValue missed, so Add does not meet an existing key here.
        _editingInfos.Add((type, member), ei);
      }

      return ei;
    }

    /// <summary>
    /// Gets all methods of the specified type and all its parent classes.
    /// </summary>
    private static IEnumerable<MethodInfo> GetMethods(Type type) {
      // Recurses to the root base first. DeclaredOnly keeps each level from repeating inherited
      // members, and NonPublic makes private base methods visible too.
      if (type.BaseType is Type baseType) {
        foreach (var mi in GetMethods(baseType)) yield return mi;
      }

      foreach (var mi in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return mi;
    }

    /// <summary>
    /// Gets all members of the specified type and all its parent classes.
    /// </summary>
    private static IEnumerable<MemberInfo> GetMembers(Type type) {
      // Also yields constructors, events and nested types. The caller uses only fields and
      // properties.
      if (type.BaseType is Type baseType) {
        foreach (var mi in GetMembers(baseType)) yield return mi;
      }

      foreach (var mi in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return mi;
    }
  }
}
