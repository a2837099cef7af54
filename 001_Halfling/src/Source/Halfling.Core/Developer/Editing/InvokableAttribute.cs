/*
 * Marker attribute that can be applied only to methods and carries no data.
 */
using System;


namespace Halfling.Developer.Editing
{
  [AttributeUsage(AttributeTargets.Method)]
  public class InvokableAttribute : Attribute
  {
    public InvokableAttribute()
    {

    }
  }
}
