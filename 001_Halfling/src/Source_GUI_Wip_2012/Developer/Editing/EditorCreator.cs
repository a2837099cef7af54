/*
 * Builds editing GUIs for arbitrary objects by reflection. A request for a type, field or property
 * is resolved in a fixed order: first the earliest registered IEditor whose CanEdit accepts it,
 * then the optional base creator, then an IEditable value type that draws itself, and last an
 * automatic box that lists the object's members. Each of those members is routed back through the
 * creator that started the request, so nested values follow the same order. Every GUI hands back a
 * GuiUpdater that refreshes it from a newer instance, and edits travel upward through chained
 * ValueChangedCallbacks so changed value types reach their container. CreateWindowBox puts the
 * result in a window, with a save button when a saver exists.
 */
using Halfling.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.Collections;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui;

namespace Halfling.Developer.Editing
{
    /// <summary>
    /// Besides building GUIs, the creator is an IEditor itself. Its CanEdit overloads accept every
    /// type, field and property, and its IEditor.CreateGui overloads run the full resolution with
    /// this creator as context. If one creator were registered inside another, it would receive
    /// every request that the editors registered before it decline.
    /// </summary>
    public class EditorCreator : IEditor
    {
        #region EditingInfo

        /// <summary>
        /// Resolution result for one type, field or property: the editor that claims it, if any,
        /// and whether the value may build its own GUI through IEditable.
        /// </summary>
        private class EditingInfo
        {
            /// <summary>
            /// First registered editor whose CanEdit returned true. Null passes resolution on to
            /// the base creator, self-editing or the automatic GUI. RegisterCustomEditor fills it
            /// in later while it is still null.
            /// </summary>
            public IEditor Editor;
            /// <summary>
            /// True only for value types that implement IEditable; reference types implementing
            /// IEditable are not drawn through this path.
            /// </summary>
            public bool IsSelfEditable;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Registers every editor from DefaultEditorAttribute.GetDefaultEditors, so those defaults
        /// sit at the front of the editor list and win over any editor registered afterwards for
        /// the same request.
        /// </summary>
        public EditorCreator() : this(true) { }
        /// <summary>
        /// Starts with an empty editor list, so only editors registered on this instance are tried
        /// before a request is handed to the base creator. The base then applies its own editors,
        /// defaults and fallbacks.
        /// </summary>
        public EditorCreator(EditorCreator baseCreator)
            : this(false)
        {
            if (baseCreator == null) { throw new ArgumentNullException("baseCreator"); }
            _baseCreator = baseCreator;
        }
        /// <summary>
        /// Produces a creator with no editors and no base, so until editors are registered every
        /// request falls through to IEditable value types or the automatic member GUI.
        /// </summary>
        public static EditorCreator MakeWithoutDefaults()
        {
            return new EditorCreator(false);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Null except when built from another creator. When set, any request that no local editor
        /// claims goes to it, and the self-editing and automatic steps of this instance are never
        /// reached.
        /// </summary>
        private readonly EditorCreator _baseCreator;
        /// <summary>
        /// Kept in registration order; GetEditor returns the first match, so earlier editors have
        /// priority.
        /// </summary>
        private readonly List<IEditor> _editors = new List<IEditor>();
        /// <summary>
        /// Per-type resolution entries. GetEditingInfo reads them, and RegisterCustomEditor
        /// back-fills entries whose editor is missing; the field and property dictionaries below
        /// work the same way.
        /// </summary>
        private readonly Dictionary<Type, EditingInfo> _infosForType
            = new Dictionary<Type, EditingInfo>();
        private readonly Dictionary<FieldInfo, EditingInfo> _infosForField
            = new Dictionary<FieldInfo, EditingInfo>();
        private readonly Dictionary<PropertyInfo, EditingInfo> _infosForProperty
            = new Dictionary<PropertyInfo, EditingInfo>();

        #endregion

        #region Properties

        public bool AllowPopouts { get; set; }
        /// <summary>
        /// Every constructor sets this to true. It controls member order in GetSortedMembers of the
        /// creator that actually builds the automatic GUI, which is the base creator when a request
        /// was delegated.
        /// </summary>
        public bool SortAlphabetically { get; set; }

        #endregion

        #region Function_Constructors

        /// <summary>
        /// The public constructors and MakeWithoutDefaults all end here. registerDefaults is false
        /// for the base-creator constructor and for MakeWithoutDefaults.
        /// </summary>
        protected EditorCreator(bool registerDefaults)
        {
            SortAlphabetically = true;

            if (registerDefaults)
            {
                IEnumerable<IEditor> defaultEditors
                    = DefaultEditorAttribute.GetDefaultEditors();
                foreach (IEditor editor in defaultEditors)
                {
                    RegisterCustomEditor(editor);
                }
            }
        }
        /// <summary>
        /// Appends the editor, so it only takes requests that no earlier editor accepts. Entries
        /// already stored in the three dictionaries keep any editor they have; only those still
        /// without one are offered to the new editor.
        /// </summary>
        public void RegisterCustomEditor(IEditor editor)
        {
            _editors.Add(editor);

            // Update already-created editors.
            foreach (KeyValuePair<Type, EditingInfo> keyValPair in _infosForType)
            {
                Type type = keyValPair.Key;
                EditingInfo info = keyValPair.Value;

                // The null test keeps the first-match rule, so an entry resolved by an earlier
                // editor is never taken over by a later one.
                if (info.Editor == null && editor.CanEdit(this, type))
                {
                    info.Editor = editor;
                }
            }
            foreach (KeyValuePair<FieldInfo, EditingInfo> keyValPair in _infosForField)
            {
                FieldInfo field = keyValPair.Key;
                EditingInfo info = keyValPair.Value;

                if (info.Editor == null && editor.CanEdit(this, field))
                {
                    info.Editor = editor;
                }
            }
            foreach (KeyValuePair<PropertyInfo, EditingInfo> keyValPair in _infosForProperty)
            {
                PropertyInfo property = keyValPair.Key;
                EditingInfo info = keyValPair.Value;

                if (info.Editor == null && editor.CanEdit(this, property))
                {
                    info.Editor = editor;
                }
            }
        }

        #endregion

        #region Function_CreateGui

        /// <summary>
        /// A null object is shown as typeof(object), so the window caption then reads Object.
        /// </summary>
        public WindowBox CreateWindowBox(object obj)
        {
            return this.CreateWindowBox(
                (obj == null) ? typeof(object) : obj.GetType(),
                obj);
        }
        /// <summary>
        /// Builds a 250 by 250 window that holds the object's editor. The editor is refreshed from
        /// obj after every input to the window, and a save button is added to the title bar when a
        /// saver is found for the object.
        /// </summary>
        public WindowBox CreateWindowBox(Type type, object obj)
        {
            if (type == null) { throw new ArgumentNullException("type"); }

            GuiUpdater onUpdate;

            var window = new WindowBox(true, true)
            {
                Caption = type.Name,
                Size = new IntVector2D(250, 250),

                LayoutMode = LayoutMode.Stretched,
                LayoutStretchedMode = LayoutStretchedMode.TopToBottom,

                AutoScrollbars = true,

                BorderPadding = new BorderPadding(2, 2, 2, 2)
            };

            // New values reported by the top-level editor are dropped. For a reference-type
            // object, the member callbacks have already written into obj itself.
            ValueChangedCallback valueChanged = (newObj) => { };

            GuiFormFactor formFactor;
            // ReadOnly is passed down, but when the automatic GUI is built, CreateAutoGui clears
            // it for reference types. A class instance therefore still gets editable members,
            // while a value-type object stays read-only. The returned form factor is not used.
            IGui child = CreateGui(type, obj,
                EditorFlags.ReadOnly, valueChanged,
                out onUpdate, out formFactor);

            IArrangeable childAssb = child as IArrangeable;
            if (childAssb != null) { childAssb.Visible = true; }
            window.Add(child);


            // The updater re-reads every member from obj after each input event, so the controls
            // also show changes made by invoked methods.
            window.AfterInput += (sender, e) =>
            {
                onUpdate(obj);
            };

            //Create the save button.
            if (obj != null)
            {
                // The saver is looked up from both the instance and the passed type; without one,
                // no button is added. Save receives null as its third argument.
                IObjectSaver saver = ObjectSaverAttribute.GetObjectSaver(obj, type);
                if (saver != null)
                {
                    Button saveButton = new Button()
                    {
                        Text = "Save",
                        Size = new IntVector2D(50, 0),

                        DockMode = DockMode.Right,
                        DrawFlags = DrawFlags.Center
                    };
                    EventHandler<EventArgs> onSave = (sender, e) =>
                    {
                        saver.Save(obj, type, null);
                    };
                    saveButton.Clicked += onSave;

                    // Index 1 places the button after the title box's first child rather than at
                    // its start.
                    window.TitleBox.Insert(1, saveButton);
                }
            }

            return window;
        }

        /// <summary>
        /// Overloads that take only a value use its runtime type, or typeof(object) for null. Every
        /// public overload starts the form factor at Inline and builds the top-level editor
        /// directly, not through the CreateOnVisible wrapper used for nested members. The skip
        /// flags let a caller get the fallback GUI even when a registered editor or an IEditable
        /// implementation would claim the request.
        /// </summary>
        public IGui CreateGui(object value, EditorFlags flags, ValueChangedCallback onValueChanged,
            out GuiUpdater onUpdate, out GuiFormFactor formFactor,
            bool skipCustomEditor = false, bool skipSelfEditor = false)
        {
            formFactor = GuiFormFactor.Inline;
            return CreateGui(this, (value == null) ? typeof(object) : value.GetType(),
                             value, flags, onValueChanged, out onUpdate, ref formFactor,
                             false, skipCustomEditor, skipSelfEditor);
        }
        /// <summary>
        /// Same as the overload above, but the form factor is discarded.
        /// </summary>
        public IGui CreateGui(object value, EditorFlags flags, ValueChangedCallback onValueChanged,
                              out GuiUpdater onUpdate,
                              bool skipCustomEditor = false, bool skipSelfEditor = false)
        {
            GuiFormFactor formFactor;
            return CreateGui(value, flags, onValueChanged,
                             out onUpdate, out formFactor,
                             skipCustomEditor, skipSelfEditor);
        }

        /// <summary>
        /// Taking the type explicitly means a null value still gets the editor of its declared type
        /// instead of falling back to typeof(object).
        /// </summary>
        public IGui CreateGui(Type type, object value, EditorFlags flags, ValueChangedCallback onValueChanged,
                              out GuiUpdater onUpdate, out GuiFormFactor formFactor,
                              bool skipCustomEditor = false, bool skipSelfEditor = false)
        {
            formFactor = GuiFormFactor.Inline;
            return CreateGui(this, type, value,
                             flags, onValueChanged, out onUpdate, ref formFactor,
                             false, skipCustomEditor, skipSelfEditor);
        }
        public IGui CreateGui(Type type, object value, EditorFlags flags, ValueChangedCallback onValueChanged,
                              out GuiUpdater onUpdate,
                              bool skipCustomEditor = false, bool skipSelfEditor = false)
        {
            GuiFormFactor formFactor;
            return CreateGui(type, value, flags, onValueChanged,
                              out onUpdate, out formFactor,
                              skipCustomEditor, skipSelfEditor);
        }

        /// <summary>
        /// Field and property overloads resolve editors against the member itself. An editor's
        /// CanEdit can therefore accept one member without accepting every value of that member's
        /// type.
        /// </summary>
        public IGui CreateGui(FieldInfo field, object value, EditorFlags flags, ValueChangedCallback onValueChanged,
                              out GuiUpdater onUpdate, out GuiFormFactor formFactor,
                              bool skipCustomEditor = false, bool skipSelfEditor = false)
        {
            formFactor = GuiFormFactor.Inline;
            return CreateGui(this, field, value,
                             flags, onValueChanged, out onUpdate, ref formFactor,
                             false, skipCustomEditor, skipSelfEditor);
        }
        public IGui CreateGui(FieldInfo field, object value, EditorFlags flags, ValueChangedCallback onValueChanged,
                              out GuiUpdater onUpdate,
                              bool skipCustomEditor = false, bool skipSelfEditor = false)
        {
            GuiFormFactor formFactor;
            return this.CreateGui(field, value, flags, onValueChanged,
                                  out onUpdate, out formFactor,
                                  skipCustomEditor, skipSelfEditor);
        }

        public IGui CreateGui(PropertyInfo property, object value, EditorFlags flags, ValueChangedCallback onValueChanged,
                              out GuiUpdater onUpdate, out GuiFormFactor formFactor,
                              bool skipCustomEditor = false, bool skipSelfEditor = false)
        {
            formFactor = GuiFormFactor.Inline;
            return this.CreateGui(this, property, value,
                                  flags, onValueChanged, out onUpdate, ref formFactor,
                                  false, skipCustomEditor, skipSelfEditor);
        }
        public IGui CreateGui(PropertyInfo property, object value, EditorFlags flags, ValueChangedCallback onValueChanged,
                              out GuiUpdater onUpdate,
                              bool skipCustomEditor = false, bool skipSelfEditor = false)
        {
            GuiFormFactor formFactor;
            return CreateGui(property, value, flags, onValueChanged,
                              out onUpdate, out formFactor,
                              skipCustomEditor, skipSelfEditor);
        }


        /// <summary>
        /// Accepts everything unconditionally, so when this creator is registered as an editor it
        /// ends the editor search for any request that reaches it.
        /// </summary>
        bool IEditor.CanEdit(EditorCreator ec, Type type) { return true; }
        bool IEditor.CanEdit(EditorCreator ec, FieldInfo field) { return true; }
        bool IEditor.CanEdit(EditorCreator ec, PropertyInfo property) { return true; }

        /// <summary>
        /// The ec argument is ignored, so nested members are resolved through this creator, its
        /// editors and its base. The skip flags and createOnVisible are all passed as false.
        /// </summary>
        IGui IEditor.CreateGui(EditorCreator ec,
                               Type type, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged,
                               out GuiUpdater onUpdate,
                               ref GuiFormFactor formFactor)
        {
            return CreateGui(this, type, curValue, flags, onValueChanged,
                             out onUpdate, ref formFactor,
                             false, false, false);
        }

        IGui IEditor.CreateGui(EditorCreator ec,
                               FieldInfo field, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged,
                               out GuiUpdater onUpdate,
                               ref GuiFormFactor formFactor)
        {
            return CreateGui(this, field, curValue, flags, onValueChanged,
                             out onUpdate, ref formFactor,
                             false, false, false);
        }

        IGui IEditor.CreateGui(EditorCreator ec,
                               PropertyInfo property, object curValue, EditorFlags flags,
                               ValueChangedCallback onValueChanged,
                               out GuiUpdater onUpdate,
                               ref GuiFormFactor formFactor)
        {
            return CreateGui(this, property, curValue, flags, onValueChanged,
                             out onUpdate, ref formFactor,
                             false, false, false);
        }

        /// <summary>
        /// Core resolution for a type request. ec is the creator the request started from and is
        /// passed unchanged through every step. When a base creator builds an automatic GUI, its
        /// members are still resolved through the original creator's editors first.
        /// </summary>
        private IGui CreateGui(EditorCreator ec, Type type, object value,
                               EditorFlags flags, ValueChangedCallback onValueChanged,
                               out GuiUpdater onUpdate, ref GuiFormFactor formFactor,
                               bool createOnVisible, bool skipCustomEditor, bool skipSelfEditor)
        {
            // Looks up or computes which registered editor claims the type and whether the value
            // can draw itself.
            var editingInfo = GetEditingInfo(type);

            // skipCustomEditor bypasses this creator's editor. Because it is passed on, it also
            // bypasses the base creator's editors.
            if (editingInfo.Editor != null && !skipCustomEditor)
            {
                return editingInfo.Editor.CreateGui(ec, type, value,
                                                    flags, onValueChanged,
                                                    out onUpdate, ref formFactor);
            }
            else if (_baseCreator != null)
            {
                // When a base is present, self-editing and the automatic GUI are left entirely to
                // the base, which receives the same ec, flags and skip settings.
                return _baseCreator.CreateGui(ec, type, value,
                                              flags, onValueChanged,
                                              out onUpdate, ref formFactor,
                                              createOnVisible, skipCustomEditor, skipSelfEditor);
            }
            else if (editingInfo.IsSelfEditable && !skipSelfEditor)
            {
                // Only a value type that implements IEditable reaches here. The value is cast and
                // asked to build its own GUI with the same context, flags and callback.
                return ((IEditable)value).CreateGui(ec, flags, onValueChanged,
                                                    out onUpdate, ref formFactor);
            }

            //Editor creator just uses Gui defaults.
            formFactor = type.IsValueType ? GuiFormFactor.SmallRectangle : GuiFormFactor.LargeRectangle;

            //Create the on-visible or Nullable versions of editors for this class
            if (createOnVisible)
            {
                // Nested member editors arrive with createOnVisible true and get the nullable GUI
                // wrapped in EditorHelpers.CreateOnVisible. Just before this, formFactor was set
                // from the type: a struct without an editor becomes SmallRectangle, a class
                // becomes LargeRectangle.
                return EditorHelpers.CreateOnVisible(ec, value,
                                                     (object nullableValue, out GuiUpdater onNullableUpdate) =>
                                                        EditorHelpers.CreateNullableGui(ec, nullableValue, type,
                                                                                        (object autoValue, out GuiUpdater onAutoUpdate) =>
                                                                                           CreateAutoGui(ec, autoValue, flags,
                                                                                                         onValueChanged, out onAutoUpdate),
                                                                                        onValueChanged, out onNullableUpdate,
                                                                                        flags),
                                                     out onUpdate);
            }
            else
            {
                // Top-level requests use the nullable wrapper directly. CreateAutoGui is handed to
                // it as the builder for the member box, with the same flags and callback.
                return EditorHelpers.CreateNullableGui(ec, value, type,
                                                       (object autoValue, out GuiUpdater onAutoUpdate) =>
                                                        CreateAutoGui(ec, autoValue, flags,
                                                                      onValueChanged, out onAutoUpdate),
                                                       onValueChanged, out onUpdate,
                                                       flags);
            }
        }
        /// <summary>
        /// Mirrors the type version, but editors are asked about the field itself. FieldType
        /// decides self-editing and the form factor, and the IEditable overload that receives the
        /// field is used.
        /// </summary>
        private IGui CreateGui(EditorCreator ec, FieldInfo field, object value,
                               EditorFlags flags, ValueChangedCallback onValueChanged,
                               out GuiUpdater onUpdate, ref GuiFormFactor formFactor,
                               bool createOnVisible, bool skipCustomEditor, bool skipSelfEditor)
        {
            var editingInfo = GetEditingInfo(field);

            if (editingInfo.Editor != null && !skipCustomEditor)
            {
                return editingInfo.Editor.CreateGui(ec, field, value,
                                                    flags, onValueChanged,
                                                    out onUpdate, ref formFactor);
            }
            else if (_baseCreator != null)
            {
                return _baseCreator.CreateGui(ec, field, value,
                                              flags, onValueChanged,
                                              out onUpdate, ref formFactor,
                                              createOnVisible, skipCustomEditor, skipSelfEditor);
            }
            else if (editingInfo.IsSelfEditable && !skipSelfEditor)
            {
                return ((IEditable)value).CreateGui(ec, field, flags, onValueChanged,
                                                    out onUpdate, ref formFactor);
            }

            //Editor creator just uses Gui defaults.
            formFactor = field.FieldType.IsValueType ? GuiFormFactor.SmallRectangle : GuiFormFactor.LargeRectangle;

            //Create the on-visible or Nullable versions of editors for this class
            if (createOnVisible)
            {
                return EditorHelpers.CreateOnVisible(ec, value,
                                                     (object nullableValue, out GuiUpdater onNullableUpdate) =>
                                                        EditorHelpers.CreateNullableGui(ec, nullableValue, field.FieldType,
                                                                                        (object autoValue, out GuiUpdater onAutoUpdate) =>
                                                                                           CreateAutoGui(ec, autoValue, flags,
                                                                                                         onValueChanged, out onAutoUpdate),
                                                                                        onValueChanged, out onNullableUpdate,
                                                                                        flags),
                                                     out onUpdate);
            }
            else
            {
                return EditorHelpers.CreateNullableGui(ec, value, field.FieldType,
                                                       (object autoValue, out GuiUpdater onAutoUpdate) =>
                                                         CreateAutoGui(ec, autoValue, flags,
                                                                       onValueChanged, out onAutoUpdate),
                                                       onValueChanged, out onUpdate,
                                                       flags);
            }
        }
        /// <summary>
        /// Property counterpart of the field version: editors are asked about the property, and
        /// PropertyType decides self-editing and the form factor.
        /// </summary>
        private IGui CreateGui(EditorCreator ec, PropertyInfo property, object value,
                               EditorFlags flags, ValueChangedCallback onValueChanged,
                               out GuiUpdater onUpdate, ref GuiFormFactor formFactor,
                               bool createOnVisible, bool skipCustomEditor, bool skipSelfEditor)
        {
            var editingInfo = GetEditingInfo(property);

            if (editingInfo.Editor != null && !skipCustomEditor)
            {
                return editingInfo.Editor.CreateGui(ec, property, value,
                                                    flags, onValueChanged,
                                                    out onUpdate, ref formFactor);
            }
            else if (_baseCreator != null)
            {
                return _baseCreator.CreateGui(ec, property, value,
                                              flags, onValueChanged,
                                              out onUpdate, ref formFactor,
                                              createOnVisible, skipCustomEditor, skipSelfEditor);
            }
            else if (editingInfo.IsSelfEditable && !skipSelfEditor)
            {
                return ((IEditable)value).CreateGui(ec, property, flags, onValueChanged,
                                                    out onUpdate, ref formFactor);
            }

            //Editor creator just uses Gui defaults.
            formFactor = property.PropertyType.IsValueType ? GuiFormFactor.SmallRectangle : GuiFormFactor.LargeRectangle;

            //Create the on-visible or Nullable versions of editors for this class
            if (createOnVisible)
            {
                return EditorHelpers.CreateOnVisible(ec, value,
                                                     (object nullableValue, out GuiUpdater onNullableUpdate) =>
                                                        EditorHelpers.CreateNullableGui(ec, nullableValue, property.PropertyType,
                                                                                        (object autoValue, out GuiUpdater onAutoUpdate) =>
                                                                                           CreateAutoGui(ec, autoValue, flags,
                                                                                                         onValueChanged, out onAutoUpdate),
                                                                                        onValueChanged, out onNullableUpdate,
                                                                                        flags),
                                                     out onUpdate);
            }
            else
            {
                return EditorHelpers.CreateNullableGui(ec, value, property.PropertyType,
                                                       (object autoValue, out GuiUpdater onAutoUpdate) =>
                                                         CreateAutoGui(ec, autoValue, flags,
                                                                       onValueChanged, out onAutoUpdate),
                                                       onValueChanged, out onUpdate,
                                                       flags);
            }
        }


        /// <summary>
        /// Builds a top-to-bottom box with one labelled editor for each shown member of obj's
        /// runtime type and collects each member's updater. It returns an updater that re-reads all
        /// members from a new instance. Field and property editors are requested through ec with
        /// createOnVisible true, so nested values go back through the full resolution order.
        /// </summary>
        private IGui CreateAutoGui(EditorCreator ec, object obj, EditorFlags flags,
                                   ValueChangedCallback onValueChanged,
                                   out GuiUpdater onUpdate)
        {
            //We can assume that the value given to us is not null, and is not of any
            //    specialized type.
            Type type = obj.GetType();

            //ExplicitEditable types, by default, should only create editors for members with
            //    the EditableAttribute.
            bool isExplicitEditable =   (type.GetCustomAttribute(typeof(ExplicitEditableAttribute)) != null);

            //The value to pass around when updating the edited object.
            Wrapper<object> objWrapper = new Wrapper<object>(obj);

            //Class guis cannot be read-only, since the entire point of these guis is to let
            //    you change the contents of the type.
            if (!type.IsValueType) { flags &= ~EditorFlags.ReadOnly; }

            var mainBox = new Box()
            {
                DrawFlags = DrawFlags.None,

                LayoutMode = LayoutMode.Stretched,
                LayoutStretchedMode = LayoutStretchedMode.TopToBottom,

                AutoHeight = true,
                ClipChildren = false,
                ControlPadding = new ControlPadding(1, 1),

                DockMode = DockMode.Top
            };

            // Pairs each shown member with its updater, in display order, for the returned
            // onUpdate; members that produce no element are not added.
            var infosForMembers = new List<Pair<MemberInfo, GuiUpdater>>();
            // Members arrive de-duplicated by name across the inheritance chain and, by default,
            // sorted.
            IEnumerable<MemberInfo> members = GetSortedMembers(type);
            foreach (MemberInfo member in members)
            {
                // Either attribute exempts the member from the default filtering below; on
                // explicit-editable types, one of them is required.
                EditableAttribute ea = (EditableAttribute)Attribute.GetCustomAttribute(member, typeof(EditableAttribute));
                InvokableAttribute ia = (InvokableAttribute)Attribute.GetCustomAttribute(member, typeof(InvokableAttribute));

                //A few restrictions need to be observed (unless overridden explicitly by ea members):
                //    -A field can't be non-public.
                //    -A property can't be non-gettable.
                if (ea == null && ia == null)
                {
                    if (isExplicitEditable)
                    {
                        continue;
                    }

                    // Constructors, events, nested types and methods without InvokableAttribute
                    // are not filtered here, but they produce no element further down.
                    if (member is FieldInfo)
                    {
                        FieldInfo field = (FieldInfo)member;
                        if (!field.IsPublic) { continue; }

                        //Make sure it's not supposed to be serialized like a value.
                        if (Attribute.IsDefined(field, typeof(ObjectSaverAttribute)))
                        {
                            continue;
                        }
                    }
                    else if (member is PropertyInfo &&
                             ((PropertyInfo)member).GetGetMethod() == null)
                    {
                        // GetGetMethod without arguments returns only a public getter, so
                        // properties with a private getter or none are skipped.
                        continue;
                    }
                }


                //Combine the flags from params and from the editable member's attributes.
                ea = ea ?? EditableAttribute.Default;

                // Only the ReadOnly bit of the incoming flags carries over. Nullable and
                // ElementsNullable come only from the member's own attribute or
                // EditableAttribute.Default. For a reference-type object ReadOnly was cleared
                // above, so it is set here only by ForceReadOnly, or further down by a member that
                // cannot be written.
                EditorFlags curFlags = EditorFlags.None;
                if ((flags & EditorFlags.ReadOnly) != 0 || ea.ForceReadOnly)
                {
                    curFlags |= EditorFlags.ReadOnly;
                }
                if (ea.Nullable)
                {
                    curFlags |= EditorFlags.Nullable;
                }
                if (ea.ElementsNullable)
                {
                    curFlags |= EditorFlags.ElementsNullable;
                }

                //Create the editor GUI.
                GuiFormFactor curFormFactor = GuiFormFactor.Inline;
                GuiUpdater curUpdate = null;
                IGui curElement = null;
                // Stays null for methods, and that null is what WrapGui receives for invoker
                // buttons.
                object memberValue = null;
                if (member is FieldInfo)
                {
                    // Worked case for a struct Point with field X: editing X to 5 calls
                    // fieldValueChanged(5). That sets X on the boxed Point held by objWrapper and
                    // then passes the whole box to onValueChanged, so the owner of the Point can
                    // store the changed copy.
                    FieldInfo field = (FieldInfo)member;

                    //If this is a value type, we need to trigger an object change,
                    //    so that the user sets the property.
                    ValueChangedCallback fieldValueChanged = GetFieldValueChangedCallback(field, ea.ForceWritable, objWrapper, onValueChanged);

                    //Update the value type memember object.
                    memberValue = field.GetValue(obj);

                    // readonly fields are shown read-only unless ForceWritable is set on the
                    // member's attribute.
                    if (IsReadOnly(field, ea.ForceWritable))
                    {
                        curFlags |= EditorFlags.ReadOnly;
                    }

                    // ec, not this, resolves the field, so the originating creator's editors get
                    // the first claim even when this creator is acting as a base.
                    curElement = ec.CreateGui(ec, field, memberValue, curFlags, fieldValueChanged,
                                              out curUpdate, ref curFormFactor, true, false, false);
                }
                else if (member is PropertyInfo)
                {
                    // Indexed properties and properties that cannot be read produce no element.
                    PropertyInfo property = (PropertyInfo)member;

                    //Skip write-only properties.
                    if (property.CanRead && property.GetIndexParameters().Length == 0)
                    {
                        //If this is a value type, we need to trigger an object change,
                        //    so that the user sets the property.
                        ValueChangedCallback propValueChanged = GetPropertyValueChangedCallback(property, ea.ForceWritable, objWrapper, onValueChanged);

                        //Update the value type memember object.
                        memberValue = property.GetValue(obj, null);

                        // With ForceWritable a non-public setter counts; a property with no setter
                        // at all is always read-only.
                        if (IsReadOnly(property, ea.ForceWritable))
                        {
                            curFlags |= EditorFlags.ReadOnly;
                        }

                        curElement = ec.CreateGui(ec, property, memberValue, curFlags, propValueChanged,
                                                  out curUpdate, ref curFormFactor, true, false, false);
                    }
                }
                else if (member is MethodInfo && ia != null)
                {
                    MethodInfo method = (MethodInfo)member;

                    // Invokable methods must take no parameters. A method with any parameters
                    // aborts the whole GUI with an exception instead of being skipped. Methods
                    // that carry only EditableAttribute fail the InvokableAttribute test above and
                    // produce no element.
                    if (method.GetParameters().Length > 0)
                    {
                        throw new InvalidOperationException("An InvokableAttribute was applied to method '" +
                                                                method + "' which has more than zero parameters.");
                    }

                    curElement = CreateInvokerButton(method, ia, obj,
                                                     out curUpdate,
                                                     ref curFormFactor);
                }

                // Members left without an element, such as indexed properties, add neither a row
                // nor an updater, which keeps infosForMembers in step with the rows.
                if (curElement != null)
                {
                    //Wrap the child editor in a label.
                    string label = ea.Name ?? member.Name;
                    // WrapGui gets the form factor the member's editor reported through
                    // curFormFactor, so each row's framing follows its editor; invoker buttons
                    // report None.
                    IGui wrappedElement = EditorHelpers.WrapGui(this, memberValue,
                                                                curFormFactor, curElement, label);
                    mainBox.Add(wrappedElement);

                    infosForMembers.Add(new Pair<MemberInfo, GuiUpdater>(member, curUpdate));
                }
            }

            // Must be called with the current instance after the object is replaced or changed
            // elsewhere. objWrapper is shared with every member callback, so setting it first
            // makes later edits write into curObj rather than into the instance this box was built
            // for.
            onUpdate = (curObj) =>
                {
                    //Update the object wrapper value so that the callback is calling the right instance.
                    objWrapper.Value = curObj;

                    foreach (Pair<MemberInfo, GuiUpdater> pair in infosForMembers)
                    {
                        MemberInfo member = pair.First;
                        GuiUpdater update = pair.Second;

                        if (member is FieldInfo)
                        {
                            // Each child receives the member's current value read from curObj, not
                            // the whole object.
                            update.Invoke(((FieldInfo)member).GetValue(curObj));
                        }
                        else if (member is PropertyInfo)
                        {
                            update.Invoke(((PropertyInfo)member).GetValue(curObj, null));
                        }
                        else if (member is MethodInfo)
                        {
                            // Invoker updaters take the whole object, because that is the target
                            // the button invokes its method on.
                            update.Invoke(curObj);
                        }

                    }
                };

            return mainBox;
        }


        /// <summary>
        /// Collects instance members, public and non-public, from the type and from each base type.
        /// Keys are member names, method names in angle brackets, or an Editable or Invokable Name
        /// when one is set. The first member seen under a key wins. Since the derived type is
        /// walked first, a derived member hides a base member with the same key, and overloads of
        /// one method collapse to a single entry.
        /// </summary>
        private IEnumerable<MemberInfo> GetSortedMembers(Type type)
        {
            //A dictionary is used over a simple list for the convenience of eliminating
            //    duplicate members defined in parent classes.
            var members = new Dictionary<string, MemberInfo>();

            while (type != null)
            {
                // Without DeclaredOnly, inherited members show up again at each level of the walk;
                // the key check below drops the repeats.
                foreach (MemberInfo member in type.GetMembers(BindingFlags.Instance |
                                                              BindingFlags.Public |
                                                              BindingFlags.NonPublic))
                {
                    var editableAtt = (EditableAttribute)Attribute.GetCustomAttribute(member, typeof(EditableAttribute));
                    var invokableAtt = (InvokableAttribute)Attribute.GetCustomAttribute(member, typeof(InvokableAttribute));
                    
                    //The name of the member, as it would be used by an explicity 'Editable' attribute.
                    string memberName = member.Name;

                    //Don't allow name collisions in a sorted list, for writing clarity and being able to uniquely identify
                    //    a member in that list. Knowing name collisions are disallowed, wrap a method's name in '<' and '>'.
                    //Don't allow the 'Name' attribute to confuse re-dictionary's uniqueness.
                    if (member is MethodInfo)
                    {
                        // A method Foo gets the key <Foo>, so it can sit beside a property or
                        // field called Foo.
                        memberName = "<" + memberName + ">";
                    }
                    // An attribute name replaces the key outright, without brackets, so it can
                    // collide with another member's name, and whichever member is enumerated first
                    // is kept. Example: a field _x named X by its EditableAttribute and a property
                    // X in the same type yield one entry.
                    if (editableAtt != null && editableAtt.Name != null)
                    {
                        memberName = editableAtt.Name;
                    }
                    else if (invokableAtt != null && invokableAtt.Name != null)
                    {
                        memberName = invokableAtt.Name;
                    }

                    if (!members.ContainsKey(memberName))
                    {
                        members.Add(memberName, member);
                    }
                }

                // Walking up through BaseType also picks up private members of base classes, which
                // GetMembers on the derived type does not return.
                type = type.BaseType;
            }

            // Ordering uses the key, not the member name, so renamed members sort by their
            // attribute name and methods by their bracketed name. When sorting is off, members
            // come in the dictionary's enumeration order.
            if(SortAlphabetically)
                return members.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value);
            else
                return members.Select(kvp => kvp.Value);
        }
        /// <summary>
        /// Creates a button that calls the parameterless method on the current object and reports
        /// None as its form factor. The button text is the Invokable name, or otherwise the method
        /// name in angle brackets, matching its key in GetSortedMembers.
        /// </summary>
        private static IGui CreateInvokerButton(MethodInfo method, InvokableAttribute ia,
                                                object obj, out GuiUpdater onUpdate, ref GuiFormFactor formFactor)
        {
            formFactor = GuiFormFactor.None;

            var btn = new Button()
            {
                Size = new IntVector2D(0, 24),
                Text = ia.Name ?? "<" + method.Name + ">"
            };

            // The click handler captures obj as a variable, so the updater below redirects later
            // clicks to a new instance. An exception thrown by the method surfaces from Invoke
            // wrapped in TargetInvocationException.
            btn.Clicked += (send, arg) => method.Invoke(obj, null);

            onUpdate = (newObj) => { obj = newObj; };
            return btn;
        }

        /// <summary>
        /// Only readonly (init-only) fields count as read-only, and ForceWritable overrides that.
        /// </summary>
        private static bool IsReadOnly(FieldInfo field, bool forceWritable)
        {
            return field.IsInitOnly && !forceWritable;
        }
        private static bool IsReadOnly(PropertyInfo property, bool forceWritable)
        {
            // GetSetMethod(true) also returns a non-public setter, so ForceWritable makes
            // properties with a private setter editable; with false, only a public setter counts.
            return property.GetSetMethod(forceWritable) == null;
        }


        /// <summary>
        /// Builds the callback through which a field editor reports new values. It writes into the
        /// instance currently held by the wrapper, then always reports that whole instance to the
        /// parent callback, even when the field is read-only and nothing was written.
        /// </summary>
        private static ValueChangedCallback GetFieldValueChangedCallback(FieldInfo field, bool forceWritable,
                                                                         Wrapper<object> obj, ValueChangedCallback onValueChanged)
        {
            return (newValue) =>
                {
                    if(!IsReadOnly(field, forceWritable))
                    {
                        field.SetValue(obj.Value, newValue);
                    }
                    onValueChanged(obj.Value);
                };
        }
        /// <summary>
        /// Property version of the field callback: a read-only property skips the write, but the
        /// parent still receives the unchanged object.
        /// </summary>
        private static ValueChangedCallback GetPropertyValueChangedCallback(PropertyInfo property, bool forceWritable,
                                                                            Wrapper<object> obj, ValueChangedCallback onValueChanged)
        {
            return (newValue) =>
                {
                    if (!IsReadOnly(property, forceWritable))
                    {
                        property.SetValue(obj.Value, newValue, null);
                    }
                    onValueChanged(obj.Value);
                };
        }

        /// <summary>
        /// Returns the stored entry for the type when the dictionary has one. Otherwise it computes
        /// a new entry from the current editor list, so editors registered since the last request
        /// are taken into account.
        /// </summary>
        private EditingInfo GetEditingInfo(Type type)
        {
            EditingInfo info;

            if (_infosForType.TryGetValue(type, out info))
            {
                return info;
            }
            else
            {
                return new EditingInfo()
                {
                    Editor = GetEditor(type),
                    IsSelfEditable = type.IsValueType &&
                                     typeof(IEditable).IsAssignableFrom(type)
                };
            }
        }
        /// <summary>
        /// Field counterpart: self-editing depends on the declared FieldType, not on the runtime
        /// type of the value.
        /// </summary>
        private EditingInfo GetEditingInfo(FieldInfo field)
        {
            EditingInfo info;

            if (_infosForField.TryGetValue(field, out info))
            {
                return info;
            }
            else
            {
                return new EditingInfo()
                {
                    Editor = GetEditor(field),
                    IsSelfEditable = field.FieldType.IsValueType &&
                                     typeof(IEditable).IsAssignableFrom(field.FieldType)
                };
            }
        }
        /// <summary>
        /// Property counterpart: self-editing depends on the declared PropertyType, not on the
        /// runtime type of the value.
        /// </summary>
        private EditingInfo GetEditingInfo(PropertyInfo property)
        {
            EditingInfo info;

            if (_infosForProperty.TryGetValue(property, out info))
            {
                return info;
            }
            else
            {
                return new EditingInfo()
                {
                    Editor = GetEditor(property),
                    IsSelfEditable = property.PropertyType.IsValueType &&
                                     typeof(IEditable).IsAssignableFrom(property.PropertyType)
                };
            }
        }

        /// <summary>
        /// Priority follows registration order. Defaults added by the constructor come before later
        /// custom editors, so a custom editor for a type that a default editor already accepts is
        /// not chosen here. Returns null when no editor accepts.
        /// </summary>
        private IEditor GetEditor(Type type)
        {
            return _editors.FirstOrDefault(e => e.CanEdit(this, type));
        }
        private IEditor GetEditor(FieldInfo field)
        {
            return _editors.FirstOrDefault(e => e.CanEdit(this, field));
        }
        private IEditor GetEditor(PropertyInfo property)
        {
            return _editors.FirstOrDefault(e => e.CanEdit(this, property));
        }

        #endregion
    }
}
