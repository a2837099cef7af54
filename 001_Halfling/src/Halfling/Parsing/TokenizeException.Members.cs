using System;

namespace Halfling.Parsing
{
	public partial class TokenizeException
	{
		/// <summary>The character that could not be read.</summary>
		public char Input { get; }

		/// <summary>Where the character stands.</summary>
		public LineCharPosition Position { get; }
	}
}
