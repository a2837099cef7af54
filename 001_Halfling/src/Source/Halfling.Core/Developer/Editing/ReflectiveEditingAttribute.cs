using System;

namespace Halfling.Developer.Editing
{
  /// <summary>
  /// Opts a class into reflective editing support in Editor#; if the class inherits from a type that
  /// is also marked with this attribute, editing widgets will be produced for the inherited properties.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
  public class ReflectiveEditingAttribute : Attribute
  {
    public ReflectiveEditingAttribute()
    {
    }
  }
}
