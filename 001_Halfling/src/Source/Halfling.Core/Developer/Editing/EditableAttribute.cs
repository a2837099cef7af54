using System;

namespace Halfling.Developer.Editing
{
  /// <summary>
  /// Used to mark a field or property as supporting editing on a reflective editor.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class EditableAttribute : Attribute
  {
    /// <summary>
    /// Default, blank editable attribute.
    /// </summary>
    public readonly static EditableAttribute Default = new EditableAttribute();
  }
}
