using Halfling.Gui.Quick;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Halfling.Developer.Editing
{
  /// <summary>
  /// Defines ways of overriding default editing forms. A different kind of of form factor will be used
  /// when an editor indicates it providers a specific one.
  /// </summary>
  public enum EditorFormFactor
  {
    /// <summary>
    /// All editors will request this.
    ///
    /// When used, the editor will presumably open a window to perform it's editing operation and return the
    /// modified value.
    /// </summary>
    Normal,

    /// <summary>
    /// Used by editors wanting to occupy the entire inspector for editing operations.
    /// 
    /// When used, the editor will presumably still receive editing input even if the inspector loses
    /// focus.
    /// 
    /// Use with caution, inspectors should remain avaliable.
    /// </summary>
    Maximize,

    /// <summary>
    /// Used by editors wanting to take over editing operations for a whole UI instance (such as a custom
    /// dialog or form input screen.)
    /// 
    /// When used, the editor will presumably still receive editing input even if the inspector loses
    /// focus.
    /// 
    /// Use with caution, inspectors should remain avaliable.
    /// </summary>
    Window,

    /// <summary>
    /// Used by editors wanting to take additional space in the inspector for editing operations.
    ///
    /// When used, the editor will presumably open a window to perform it's editing operation and return the
    /// modified value.
    /// </summary>
    Inline,

    Custom,
  }

  /// <summary>
  /// Base class API for any object that can edit a specific type for the reflective editor.
  /// </summary>
  public interface IEditor
  {
    /// <summary>
    /// Checks to see if this editor is applicable for the given object/property.
    /// </summary>
    /// <param name="type">Type of value being edited.</param>
    /// <param name="member">If non-null, the member that will produce a value of 'type'. Otherwise, the
    /// editor is instead editing an instance of 'type' in a collection, or in a non-property context.</param>
    /// <returns>True if this type editor can edit this property.</returns>
    bool CanEdit(EditorFactory ef, Type type, MemberInfo member);

    /// <summary>
    /// If this editor needs to be displayed in a different form factor, such as a fullscreen modal or an inline
    /// editing session, these modifications should be non-default on this method. Those custom form factors
    /// may use information given to it in 'flags'.
    /// 
    /// It's also advised the simple, console-based editing operation is provided for an editor so it may be used
    /// if an editing end-user so desires it.
    /// </summary>
    /// <param name="type">Type of value being edited.</param>
    /// <param name="member">If non-null, the member that will produce a value of 'type'. Otherwise, the
    /// editor is instead editing an instance of 'type' in a collection, or in a non-property context.</param>
    /// <param name="curValue">Value if the current instance being edited.</param>
    /// <param name="curPath">The formatted path to the current value.</param>
    /// <param name="flags">Editing flags</param>
    EditorFormFactor GetEditorFormFactor(EditorFactory ef, Type type, MemberInfo member, 
      object curValue, string curPath, EditorFlags flags);

    /// <summary>
    /// Called when the editor should be editing a specific kind of object 
    /// </summary>
    /// <param name="type">Type of value being edited.</param>
    /// <param name="member">If non-null, the member that will produce a value of 'type'. Otherwise, the
    /// editor is instead editing an instance of 'type' in a collection, or in a non-property context.</param>
    object OnEditorGui(QuickGui gui, EditorFactory ef, Type type, MemberInfo member,
      object curValue, string curPath, EditorFlags flags);
  }

  /// <summary>
  /// Used to annotate a specific type that will be interfaced with when editor chooses it's editors.
  /// 
  /// If not provided for a given object, the editor will need a private reference to use,
  /// given that it has some known behavior or basis to create the desired editor.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
  [MeansImplicitUse]
  public class DefaultEditorAttribute : Attribute
  {
    public static IEnumerable<IEditor> GetDefaultEditors()
    {
      foreach (var i in Util.GetTypesWithAttribute<DefaultEditorAttribute>(typeof(IEditor)))
      {
        var type = i.Item1;

        IEditor instance;

        lock (_editorInstances)
        {
          if (!_editorInstances.TryGetValue(type, out instance))
          {
            instance = (IEditor)Activator.CreateInstance(type);
            _editorInstances.Add(type, instance);
          }
        }

        yield return instance;
      }
    }

    public DefaultEditorAttribute()
    {

    }

    static DefaultEditorAttribute()
    {
      _editorInstances = new Dictionary<Type, IEditor>();
    }

    private static Dictionary<Type, IEditor> _editorInstances;
  }

  /// <summary>
  /// Used to indicate to the type editor that subclasses of this type can be created if matching this editor.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
  public class EditorInstantiateSubclassesAttribute : Attribute
  {
    public EditorInstantiateSubclassesAttribute()
    {

    }
  }

  /// <summary>
  /// Base class for any typed editor.
  /// </summary>
  /// <typeparam name="TValue"></typeparam>
  public abstract partial class EditorBase<TValue> : IEditor
  {
    bool IEditor.CanEdit(EditorFactory ef, Type type, MemberInfo member)
    {
      return type == typeof(TValue);
    }

    EditorFormFactor IEditor.GetEditorFormFactor(EditorFactory ef, Type type, MemberInfo member,
        object curValue, string curPath, EditorFlags flags)
    {
      return GetEditorFormFactor(ef, member, (TValue)curValue, curPath, flags);
    }

    object IEditor.OnEditorGui(QuickGui gui, EditorFactory ef, Type type, MemberInfo member,
        object curValue, string curPath, EditorFlags flags)
    {
      return OnEditorGui(gui, ef, member, (TValue)curValue, curPath, flags);
    }

    protected virtual EditorFormFactor GetEditorFormFactor(EditorFactory ef, MemberInfo member,
        TValue curValue, string curPath, EditorFlags flags)
    {
      return EditorFormFactor.Inline;
    }
  }
}
