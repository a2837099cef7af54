using System.Text;

namespace Halfling.Pooling
{
	public partial class TempStringBuilder
	{
		/// <summary>The pooled StringBuilder.</summary>
		public StringBuilder StringBuilder { get; private set; }
	}
}
