namespace Halfling.Windows.Null
{
	public partial class NullWindow
	{
		private bool _closed;

		/// <summary>Gets the index of the adapter the window was created for.</summary>
		public override int AdapterIndex { get; }
	}
}
