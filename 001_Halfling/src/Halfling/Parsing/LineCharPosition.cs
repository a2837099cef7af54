using System;

namespace Halfling.Parsing
{
	/// <summary>
	/// A position in a text stream: zero-based character index, one-based line and column.
	/// </summary>
	public struct LineCharPosition
	{
		public LineCharPosition(int index, int line, int character)
		{
			Index = index;
			Line = line;
			Char = character;
		}

		public int Index { get; }
		public int Line { get; }
		public int Char { get; }

		public static LineCharPosition Start => new LineCharPosition(0, 1, 1);

		/// <summary>
		/// Gets the position after the specified character.
		/// </summary>
		public LineCharPosition Advance(char c)
		{
			return c == '\n'
				   ? new LineCharPosition(Index + 1, Line + 1, 1)
				   : new LineCharPosition(Index + 1, Line, Char + 1);
		}

		public override string ToString()
		{
			return string.Format("line {0}, char {1}", Line, Char);
		}
	}
}
