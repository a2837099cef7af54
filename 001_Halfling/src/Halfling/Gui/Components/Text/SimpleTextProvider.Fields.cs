/*
 * Holds the stored text and the sender object of a simple text provider.
 */
namespace Halfling.Gui.Components.Text
{
	public partial class SimpleTextProvider : ITextProvider
	{
		#region Fields

		private string _text;
		private readonly object _sender;

		#endregion
	}
}
