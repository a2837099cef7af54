using System;

namespace Halfling.Developer.Editing
{
    /// <summary>
    /// Marks a member as having a constraint on possible values.
    /// On the field or property, tells a sub-environment it can use a gui widget with a max and min value attached to it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RangedAttribute : Attribute
    {
        public RangedAttribute(double minValue, double maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public double MinValue { get; }

        public double MaxValue { get; }
    }
}
