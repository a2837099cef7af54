/*
 * Turns ObjectText source into a tree of nodes. The constructor tokenizes the whole text up front,
 * then recursive-descent methods move `_pos` over the token list. `ParseMembers` reads named
 * children and `ParseItems` reads unnamed ones; both call `ParseValue`, which recurses back into
 * them for '{' and '['. The whitespace, comments and separators between pieces are cut from the
 * original text into each node's `Leading`, `NameSeparator` or `Closing`, so that writing the
 * nodes back yields the input. `_valueStarts` records where each value began, so that `Between`
 * can cut the text between a name and its value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Halfling.Parsing;

namespace Halfling.ObjectText
{
	/// <summary>
	/// Builds ObjectText nodes from text read by <see cref="OTTokenizer"/>. Every piece of the text (whitespace and
	/// comments too) is kept in the nodes, so a file that is saved unchanged comes out as it went in.
	/// </summary>
	internal class OTParser
	{
		// OTTokenizer's start-of-token states.
		private const int IDENTIFIER = 1;
		/// <summary>
		/// Token kinds are told apart by comparing `Token.FirstState` with these numbers, so they
		/// have to match the state numbering of `OTTokenizer`.
		/// </summary>
		private const int WHITESPACE = 3;
		private const int STRING = 10;
		private const int VERBATIM = 13;

		private readonly string _text;
		private readonly string _fileName;
		private readonly List<Token> _tokens = new List<Token>();
		private int _pos;

		private OTParser(string text, string fileName)
		{
			_text = text;
			// Error messages use "(text)" when no file name is given.
			_fileName = fileName ?? "(text)";
			var tokenizer = new OTTokenizer(new StringReader(text));
			try
			{
				// `Read` returns null at the end of the input, which ends the loop.
				for (Token t = tokenizer.Read(); t != null; t = tokenizer.Read())
					_tokens.Add(t);
			}
			catch (TokenizeException e)
			{
				// The tokenizer's failure is rethrown with the file name and the line and column
				// of the character.
				throw new OTException($"{_fileName}: unexpected character at {e.Position}.", e);
			}
		}

		#region Entry points

		public static void ParseFile(OTFile file, string text)
		{
			var p = new OTParser(text, file.FilePathText);
			p.ParseMembers(file, '\0');
			if (!p.AtEnd)
				throw p.Error("unexpected '" + p.Current.Text + "'");
		}

		/// <summary>Parses text that defines children for a group (members) or a list (items); trailing whitespace is dropped.</summary>
		public static List<OTBaseNode> ParseFragment(string text, bool listed, string fileName)
		{
			var p = new OTParser(text, fileName);
			// The holder is a throwaway parent, so the parse rules can add children to it as
			// usual.
			OTParentNode holder = listed ? new OTListNode(null) : new OTGroupedGroupNode(null);
			if (listed)
				p.ParseItems(holder, '\0');
			else
				p.ParseMembers(holder, '\0');
			if (!p.AtEnd)
				throw p.Error("unexpected '" + p.Current.Text + "'");
			// The parsed children are copied out and detached from the holder. The first child's
			// leading text is cleared so that `InsertText` can set the separator that fits where
			// it is inserted.
			List<OTBaseNode> nodes = holder.Local.ToList();
			foreach (OTBaseNode n in nodes)
				n.SetParent(null);
			if (nodes.Count > 0)
				nodes[0].Leading = "";
			return nodes;
		}

		public static bool IsName(string name)
		{
			// For example, "a_1" is a name, but "a-b" and "" are not.
			return !string.IsNullOrEmpty(name) && name.All(c => char.IsLetterOrDigit(c) || c == '_');
		}

		public static string IndentOf(string line)
		{
			int i = 0;
			while (i < line.Length && (line[i] == ' ' || line[i] == '\t'))
				i++;
			return line.Substring(0, i);
		}

		#endregion

		#region Tokens

		private bool AtEnd => _pos >= _tokens.Count;

		private Token Current => _tokens[_pos];

		private static bool IsTrivia(Token t)
		{
			return t.FirstState == WHITESPACE || t.Text.StartsWith("//") || t.Text.StartsWith("/*");
		}

		private bool IsSymbol(char c)
		{
			// String tokens are excluded, so a quoted one-character text is never taken for
			// punctuation.
			return !AtEnd && !IsTrivia(Current) && Current.FirstState != STRING && Current.Text.Length == 1 && Current.Text[0] == c;
		}

		/// <summary>
		/// At the end this is the text length, so substrings taken at the end reach the last
		/// character.
		/// </summary>
		private int Offset => AtEnd ? _text.Length : Current.Position.Index;

		private string SkipTrivia()
		{
			int start = Offset;
			while (!AtEnd && IsTrivia(Current))
				_pos++;
			return _text.Substring(start, Offset - start);
		}

		/// <summary>Skips whitespace, comments and separators (',' and ';') before a child.</summary>
		private string SkipLeading()
		{
			int start = Offset;
			while (!AtEnd && (IsTrivia(Current) || IsSymbol(',') || IsSymbol(';')))
				_pos++;
			return _text.Substring(start, Offset - start);
		}

		/// <summary>Reads tokens that touch each other (no whitespace between) up to one of the stop characters.</summary>
		private string ReadGlued(string stops)
		{
			int start = Offset;
			while (!AtEnd && !IsTrivia(Current))
			{
				// For example, "a.b, c" with stops "," reads "a.b". Trivia also ends the read.
				if (Current.Text.Length == 1 && stops.IndexOf(Current.Text[0]) >= 0 && Current.FirstState != STRING)
					break;
				_pos++;
			}
			return _text.Substring(start, Offset - start);
		}

		private OTException Error(string message)
		{
			string where = AtEnd ? "the end" : Current.Position.ToString();
			return new OTException($"{_fileName}: {message} at {where}.");
		}

		private void Expect(char c)
		{
			if (!IsSymbol(c))
				throw Error($"expected '{c}'" + (AtEnd ? "" : $" but found '{Current.Text}'"));
			_pos++;
		}

		#endregion

		#region Grammar

		private void ParseMembers(OTParentNode parent, char close)
		{
			while (true)
			{
				string leading = SkipLeading();
				if (AtEnd || (close != '\0' && IsSymbol(close)))
				{
					// Running out of tokens is an error only inside brackets; at the top level it
					// ends the children normally.
					if (AtEnd && close != '\0')
						throw Error($"missing '{close}'");
					// The trivia before the closing bracket, or at the end of the text, becomes
					// `Closing`.
					parent.Closing = leading;
					return;
				}

				if (Current.FirstState != IDENTIFIER)
					throw Error($"expected a name but found '{Current.Text}'");
				string name = Current.Text;
				_pos++;

				// The offset is taken before the trivia is skipped, so that `NameSeparator` keeps
				// the whitespace and the '='.
				int afterName = Offset;
				SkipTrivia();
				OTBaseNode node;
				if (IsSymbol(':'))
				{
					_pos++;
					var bases = new List<string>();
					int endOfBases;
					while (true)
					{
						SkipTrivia();
						string b = ReadGlued(",{=;}");
						if (b.Length == 0)
							throw Error("expected the path of a base after ':'");
						bases.Add(b);
						// `endOfBases` is taken before the trailing trivia. For "X : A, B = {",
						// `InheritText` is " : A, B" and `NameSeparator` is " = ".
						endOfBases = Offset;
						SkipTrivia();
						if (IsSymbol(','))
						{
							_pos++;
							continue;
						}
						break;
					}
					if (IsSymbol('='))
					{
						_pos++;
						SkipTrivia();
					}
					if (!IsSymbol('{'))
						throw Error($"expected '{{' after the bases of \"{name}\"");
					// With '{' current and `listed` false, `ParseValue` builds a grouped group
					// node.
					var group = (OTGroupNode)ParseValue(name, false);
					group.Bases.AddRange(bases);
					group.InheritText = _text.Substring(afterName, endOfBases - afterName);
					group.NameSeparator = Between(endOfBases, group);
					node = group;
				}
				else if (IsSymbol('='))
				{
					_pos++;
					SkipTrivia();
					node = ParseValue(name, false);
					node.NameSeparator = Between(afterName, node);
				}
				else if (IsSymbol('{') || IsSymbol('['))
				{
					node = ParseValue(name, false);
					node.NameSeparator = Between(afterName, node);
				}
				else throw Error($"expected '=' or '{{' after \"{name}\"");

				node.Leading = leading;
				node.SetParent(parent);
				parent.Local.Add(node);
			}
		}

		// Value start offsets, kept to cut the text between a name and its value.
		private readonly Dictionary<OTBaseNode, int> _valueStarts = new Dictionary<OTBaseNode, int>();

		private string Between(int from, OTBaseNode node)
		{
			// This depends on `ParseValue` having recorded the value's start offset.
			int to = _valueStarts[node];
			return _text.Substring(from, to - from);
		}

		private void ParseItems(OTParentNode list, char close)
		{
			while (true)
			{
				string leading = SkipLeading();
				if (AtEnd || (close != '\0' && IsSymbol(close)))
				{
					if (AtEnd && close != '\0')
						throw Error($"missing '{close}'");
					list.Closing = leading;
					return;
				}
				OTBaseNode node = ParseValue(null, true);
				node.Leading = leading;
				node.SetParent(list);
				list.Local.Add(node);
			}
		}

		private OTBaseNode ParseValue(string name, bool listed)
		{
			if (AtEnd)
				throw Error("expected a value");
			int start = Offset;
			OTBaseNode node;

			if (IsSymbol('{'))
			{
				_pos++;
				// A group written as a list item becomes a listed group without a name.
				OTGroupNode group = listed ? new OTListedGroupNode() : new OTGroupedGroupNode(name);
				ParseMembers(group, '}');
				Expect('}');
				node = group;
			}
			else if (IsSymbol('['))
			{
				_pos++;
				var list = new OTListNode(name);
				ParseItems(list, ']');
				Expect(']');
				node = list;
			}
			else if (IsSymbol('&'))
			{
				_pos++;
				string target = ReadGlued(",;]}{[");
				if (target.Length == 0)
					throw Error("expected a path after '&'");
				node = new OTReferenceNode(name, target);
			}
			else if (IsSymbol('('))
			{
				// The depth counts open parentheses. For "(a (b))" it goes 1, 2, 1, 0, and the
				// whole span, inner trivia included, is kept as the field text.
				int depth = 0;
				do
				{
					if (AtEnd)
						throw Error("missing ')'");
					if (IsSymbol('('))
						depth++;
					else if (IsSymbol(')'))
						depth--;
					_pos++;
				}
				while (depth > 0);
				node = new OTFieldNode(name, _text.Substring(start, Offset - start));
			}
			else if (Current.FirstState == STRING || (Current.FirstState == VERBATIM && Current.Text.Length > 1))
			{
				string raw = Current.Text;
				_pos++;
				node = new OTFieldNode(name, raw);
			}
			else
			{
				// An unquoted value is read up to a bracket, a separator or '='. The keyword
				// "null" becomes a void node.
				string raw = ReadGlued(",;]}{[=");
				if (raw.Length == 0)
					throw Error($"unexpected '{Current.Text}'");
				node = raw == OTVoidNode.Keyword ? new OTVoidNode(name) : new OTFieldNode(name, raw);
			}
			_valueStarts[node] = start;
			return node;
		}

		#endregion
	}
}
