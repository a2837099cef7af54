/*
 * Marks a property or field as editable and carries its display options; Default is a shared
 * instance holding the unmodified settings.
 */
using System;

namespace Halfling.Developer.Editing
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class EditableAttribute : Attribute
	{
		public static readonly EditableAttribute Default = new EditableAttribute();


		public string Name { get; set; }
		public bool ForceReadOnly { get; set; }
		public bool ForceWritable { get; set; }
		public bool Nullable { get; set; }
		public bool ElementsNullable { get; set; }
		public bool Polymorphic { get; set; }
		public bool ElementsPolymorphic { get; set; }
		public string ToolTip { get; set; }
		/// <summary>
		/// Text defaults to multi-line with no length limit.
		/// </summary>
		public bool MultiLine { get; set; } = true;
		public int MaxLength { get; set; } = int.MaxValue;


		public EditableAttribute()
		{
		}
	}
}
