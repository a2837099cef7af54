namespace Halfling.IO
{
	public partial class Path
	{
		/// <summary>The path, as <see cref="ModifyPath"/> left it.</summary>
		private string _path;
	}
}
