using System;
using System.IO;
using System.Text;

namespace Halfling.Parsing
{
	/// <summary>
	/// Splits text into tokens with a <see cref="TokenizerFSM"/>.
	/// </summary>
	public class Tokenizer
	{
		private readonly TokenizerFSM _fsm;
		private readonly string _text;
		private readonly LineCharPosition _startPos;
		private int _index;
		private LineCharPosition _pos;

		public Tokenizer(TextReader reader, TokenizerFSM fsm)
			: this(reader, LineCharPosition.Start, fsm)
		{ }

		public Tokenizer(TextReader reader, LineCharPosition pos, TokenizerFSM fsm)
		{
			Reader = reader ?? throw new ArgumentNullException(nameof(reader));
			_fsm = fsm ?? throw new ArgumentNullException(nameof(fsm));
			_text = reader.ReadToEnd();
			_startPos = pos;
			_pos = pos;
		}

		public TextReader Reader { get; }

		/// <summary>The position of the next character to be read.</summary>
		public LineCharPosition Position => _pos;

		/// <summary>
		/// Reads the next token, or returns null at the end of the input.
		/// </summary>
		public Token Read()
		{
			if (_index >= _text.Length)
				return null;

			int start = _index;
			LineCharPosition startPos = _pos;
			var buffer = new StringBuilder();
			int state = 0;
			int firstState = -1;
			int endSteps = 0;

			while (true)
			{
				int next;
				bool atEnd = _index >= _text.Length;
				char c = atEnd ? '\0' : _text[_index];
				next = atEnd ? _fsm.States[state].FallbackId : _fsm.States[state].GetNext(c);

				if (next == -1)
					break;
				if (next == -2)
				{
					if (atEnd)
						throw new TokenizeException('\0', _pos);
					throw new TokenizeException(c, _pos);
				}

				State nextState = _fsm.States[next];
				if (firstState < 0)
					firstState = next;
				switch (nextState.Accepted)
				{
					case StateAction.Add:
						if (atEnd)
							break;
						buffer.Append(c);
						Step();
						break;

					case StateAction.Skip:
						if (!atEnd)
							Step();
						break;

					case StateAction.Back:
						// Step back over the last character taken: it belongs to the next token.
						if (buffer.Length > 0 && _index > start)
						{
							buffer.Length--;
							StepBack(start, startPos);
						}
						break;
				}
				state = next;

				if (atEnd && ++endSteps > _fsm.States.Length)
					break;
			}

			if (_index == start)
			{
				// Nothing consumed: take one character so that reading always moves on.
				buffer.Append(_text[_index]);
				Step();
			}
			return new Token(buffer.ToString(), startPos, firstState);
		}

		private void Step()
		{
			_pos = _pos.Advance(_text[_index]);
			_index++;
		}

		private void StepBack(int start, LineCharPosition startPos)
		{
			int target = _index - 1;
			_index = start;
			_pos = startPos;
			while (_index < target)
				Step();
		}
	}
}
