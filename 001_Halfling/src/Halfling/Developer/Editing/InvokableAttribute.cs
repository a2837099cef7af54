/*
 * Marks a method, with an optional display name and tooltip.
 */
using System;

namespace Halfling.Developer.Editing
{
	[AttributeUsage(AttributeTargets.Method)]
	public class InvokableAttribute : Attribute
	{
		public string Name { get; set; }
		public string ToolTip { get; set; }
	}
}
