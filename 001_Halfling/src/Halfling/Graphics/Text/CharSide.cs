namespace Halfling.Graphics.Text
{
	public partial struct CaretLocation
	{
		/// <summary>
		/// A side of a character (where the caret is placed).
		/// </summary>
		public enum CharSide
		{
			Left,
			Right,
		}
	}
}
