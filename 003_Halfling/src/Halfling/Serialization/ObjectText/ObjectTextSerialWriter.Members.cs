namespace Halfling.Serialization.ObjectText
{
	public partial class ObjectTextSerialWriter
	{
		/// <summary>The node written to (for tracking objects met more than once).</summary>
		public override object DestKey => _root.MakeAtPath(_path);
	}
}
