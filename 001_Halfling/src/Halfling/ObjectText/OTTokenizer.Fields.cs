using Halfling.Parsing;

namespace Halfling.ObjectText
{
	public partial class OTTokenizer
	{
		private static readonly TokenizerFSM _fsm;
		private readonly Tokenizer _tok;

		/// <summary>The position of the next character to be read.</summary>
		public LineCharPosition Position { get { return _tok.Position; } }
	}
}
