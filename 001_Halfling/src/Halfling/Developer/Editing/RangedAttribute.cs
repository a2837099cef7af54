/*
 * Attaches a numeric range to a property or field; the bounds are fixed at construction, while the
 * slider options stay settable.
 */
using System;

namespace Halfling.Developer.Editing
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class RangedAttribute : Attribute
	{
		public double MinValue { get; private set; }
		public double MaxValue { get; private set; }
		public bool HasSlider { get; set; }
		public double SliderInterval { get; set; }


		public RangedAttribute(double minValue, double maxValue)
		{
			MinValue = minValue;
			MaxValue = maxValue;
		}
	}
}
