using System;
using Halfling.Collections;
using Halfling.Math;

namespace Halfling.Developer.Editing
{
  /// <summary>
  /// Used to annotate that a property has a certain range of values.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public partial class RangedAttribute : Attribute
  {
    public RangedAttribute(double minValue, double maxValue)
    {
      MinValue = minValue;
      MaxValue = maxValue;
    }
  }
}
