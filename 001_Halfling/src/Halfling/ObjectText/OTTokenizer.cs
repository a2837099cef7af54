using System.IO;

using Halfling.Parsing;

namespace Halfling.ObjectText
{
	public partial class OTTokenizer
	{
		public TextReader TextReader { get { return _tok.Reader; } }

		/// <summary>
		/// Runs once before the type is first used, so every instance shares one machine.
		/// Transition targets are array positions, so inserting or reordering states shifts every
		/// target.
		/// </summary>
		static OTTokenizer()
		{
			_fsm = new TokenizerFSM(
				states: new[]
				{
					// 0 - Lexical state
					new State(
						accepted: StateAction.Add,
						acceptId: 2,
						fallbackId: -1,
						transitions: new[]
						{
							new Transition(input => (input >= 'a' && input <= 'z') || (input >= 'A' && input <= 'Z') || (input >= '0' && input <= '9') || input == '_', 1),
							new Transition(input => input == ' ' || input == '\n' || input == '\r' || input == '\t' || input == '\\', 3),
							new Transition(input => input == '/', 6),
							new Transition(input => input == '"', 10),
							new Transition(input => input == '@', 13)
						}
					),

					// 1 - identifier
					new State(
						accepted: StateAction.Add,
						acceptId: -1,
						fallbackId: -1,
						transitions: new[]
						{
							new Transition(input => (input >= 'a' && input <= 'z') || (input >= 'A' && input <= 'Z') || (input >= '0' && input <= '9') || input == '_', 1)
						}
					),

					// 2
					new State(
						accepted: StateAction.Add,
						acceptId: -1,
						fallbackId: -1
					),

					// 3 - whitespace
					new State(
						accepted: StateAction.Add,
						acceptId: -1,
						fallbackId: -1,
						transitions: new[]
						{
							new Transition(input => input == ' ' || input == '\n' || input == '\r' || input == '\t' || input == '\\', 3),
							new Transition(input => input == '/', 4) // Pre-comment
						}
					),

					// 4 - pre-comment - sees whitespace and then a single '/'
					new State(
						accepted: StateAction.Add,
						acceptId: 5,
						fallbackId: 5,
						transitions: new[]
						{
							new Transition(input => input == '/', 7),
							new Transition(input => input == '*', 8)
						}
					),

					// 5 - step back
					new State(
						accepted: StateAction.Back,
						acceptId: -1,
						fallbackId: -1
					),

					// 6 - single '/'
					new State(
						accepted: StateAction.Add,
						acceptId: -1,
						fallbackId: -1,
						transitions: new[]
						{
							new Transition(input => input == '/', 7),
							new Transition(input => input == '*', 8)
						}
					),

					// 7 - single-line comment
					new State(
						accepted: StateAction.Add,
						acceptId: 7,
						fallbackId: -1,
						transitions: new[]
						{
							new Transition(input => input == '\n', 3)
						}
					),

					// 8 - * Multi-line comment
					new State(
						accepted: StateAction.Add,
						acceptId: 8,
						fallbackId: -1,
						transitions: new[]
						{
							new Transition(input => input == '*', 9)
						}
					),

					// 9 - '*' within multi-line comment
					new State(
						accepted: StateAction.Add,
						acceptId: 8,
						fallbackId: -1,
						transitions: new[]
						{
							new Transition(input => input == '/', 3),
							new Transition(input => input == '*', 9)
						}
					),

					// 10 - "
					new State(
						accepted: StateAction.Add,
						acceptId: 10,
						fallbackId: -2,
						transitions: new[]
						{
							new Transition(input => input == '"', 11),
							new Transition(input => input == '\\', 12),
							new Transition(input => input == '\n', -2)
						}
					),

					// 11
					new State(
						accepted: StateAction.Add,
						acceptId: -1,
						fallbackId: -1
					),

					// 12
					new State(
						accepted: StateAction.Add,
						acceptId: 10,
						fallbackId: -2,
						transitions: new[]
						{
							new Transition(input => input == '\n', -2)
						}
					),

					// 13 - @
					new State(
						accepted: StateAction.Add,
						acceptId: -1,
						fallbackId: -1,
						transitions: new[]
						{
							new Transition(input => input == '"', 14)
						}
					),

					// 14 - @"
					new State(
						accepted: StateAction.Add,
						acceptId: 14,
						fallbackId: -2,
						transitions: new[]
						{
							new Transition(input => input == '"', 13)
						}
					)
				}
			);
		}

		public OTTokenizer(TextReader reader)
		{
			// Uses the shared machine, and unlike the other constructor supplies no position.
			_tok = new Tokenizer(reader, _fsm);
		}

		public OTTokenizer(TextReader reader, LineCharPosition pos)
		{
			// Same as the constructor above, but hands pos on to the Tokenizer along with the
			// reader.
			_tok = new Tokenizer(reader, pos, _fsm);
		}

		public Token Read()
		{
			// Forwards to the inner tokenizer, so each call advances the reader that the
			// TextReader property exposes.
			return _tok.Read();
		}
	}
}
