using System;

namespace Halfling.ObjectText
{
	/// <summary>
	/// Lays out the text of a node.
	/// </summary>
	public interface IOTFormatter
	{
		void Format(IOTNode node);
	}

	/// <summary>
	/// The built-in formatters.
	/// </summary>
	public static class OTFormatters
	{
		/// <summary>One member per line, braces on their own lines, tab indentation; short lists stay on one line.</summary>
		public static readonly IOTFormatter HumanReadable = new HumanReadableFormatter();

		/// <summary>Everything on one line.</summary>
		public static readonly IOTFormatter Compact = new CompactFormatter();

		/// <summary>Leaves the text as it was written.</summary>
		public static readonly IOTFormatter None = new NoneFormatter();

		private class NoneFormatter : IOTFormatter
		{
			public void Format(IOTNode node)
			{
			}
		}

		private class HumanReadableFormatter : IOTFormatter
		{
			public void Format(IOTNode node)
			{
				var n = node as OTBaseNode;
				if (n == null)
					return;
				n.FormatHumanReadable(n.OwnIndent);
				n.FileRoot?.MarkDirty();
			}
		}

		private class CompactFormatter : IOTFormatter
		{
			public void Format(IOTNode node)
			{
				var n = node as OTBaseNode;
				if (n == null)
					return;
				n.FormatCompact();
				n.FileRoot?.MarkDirty();
			}
		}
	}
}
