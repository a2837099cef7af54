namespace Halfling.Graphics
{
	// State of the list whose members are in HalflingCore/Graphics/_Support/GraphicsList.cs.
	public partial class GraphicsList<T>
	{
		private GraphicsArray<T> _array;
		private int _count;
		private bool _disposed;
	}
}
