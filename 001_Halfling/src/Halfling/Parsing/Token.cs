using System;

namespace Halfling.Parsing
{
	/// <summary>
	/// A piece of text read by a <see cref="Tokenizer"/>.
	/// </summary>
	public class Token
	{
		public Token(string text, LineCharPosition position, int firstState)
		{
			Text = text;
			Position = position;
			FirstState = firstState;
		}

		/// <summary>The text of the token.</summary>
		public string Text { get; }

		/// <summary>Where the token starts.</summary>
		public LineCharPosition Position { get; }

		/// <summary>The state that the tokenizer entered on the token's first character; tells what kind of token it is.</summary>
		public int FirstState { get; }

		public override string ToString()
		{
			return Text;
		}
	}
}
