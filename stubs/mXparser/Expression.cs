// Stand-in for MathParser.org-mXparser's Expression (org.mariuszgromada.math.mxparser), which no registry serves.
// Only the members Halfling calls, with a small evaluator of mXparser's syntax as ObjectText math uses it: numbers
// (1.5, 2e-3), arguments, pi and e, + - * / ^ (power, right-associative) # (modulo), unary signs, parentheses and the
// functions sin cos tan asin acos atan sinh cosh tanh sqrt abs exp ln log2 log10 floor ceil round sgn min max.
// (The served CodingSeb.ExpressionEvaluator was tried first: it reads '^' as XOR and rejects 2e-3, ceil and '#'.)
using System;
using System.Collections.Generic;
using System.Globalization;

namespace org.mariuszgromada.math.mxparser
{
	public class Expression
	{
		private string _expressionString;
		private readonly Dictionary<string, double> _arguments = new Dictionary<string, double>(StringComparer.Ordinal);
		private string _errorMessage = "";

		public Expression()
			: this("")
		{ }

		public Expression(string expressionString)
		{
			_expressionString = expressionString ?? "";
		}

		public void setExpressionString(string expressionString)
		{
			_expressionString = expressionString ?? "";
		}

		public string getExpressionString()
		{
			return _expressionString;
		}

		public void defineArgument(string argumentName, double argumentValue)
		{
			_arguments[argumentName] = argumentValue;
		}

		public string getErrorMessage()
		{
			return _errorMessage;
		}

		/// <summary>True if the expression can be calculated.</summary>
		public bool checkSyntax()
		{
			try
			{
				new Parser(_expressionString, _arguments).Parse();
				_errorMessage = "";
				return true;
			}
			catch (FormatException e)
			{
				// The message is this parser's own text, not mXparser's syntax report.
				_errorMessage = e.Message;
				return false;
			}
		}

		/// <summary>Calculates the expression; NaN if it cannot be (as mXparser does), with the reason in getErrorMessage().</summary>
		public double calculate()
		{
			try
			{
				double result = new Parser(_expressionString, _arguments).Parse();
				_errorMessage = "";
				return result;
			}
			catch (FormatException e)
			{
				_errorMessage = e.Message;
				return double.NaN;
			}
		}

		/// <summary>Recursive descent: sum := product (('+'|'-') product)*; product := unary (('*'|'/'|'#') unary)*;
		/// unary := ('+'|'-') unary | power; power := atom ('^' unary)?; atom := number | name | name '(' args ')' | '(' sum ')'.</summary>
		private class Parser
		{
			private readonly string _s;
			private readonly Dictionary<string, double> _args;
			private int _i;

			public Parser(string s, Dictionary<string, double> args)
			{
				_s = s;
				_args = args;
			}

			public double Parse()
			{
				double v = Sum();
				SkipSpaces();
				// Operators outside this grammar, such as mXparser's factorial ! or comparisons
				// like <, stop parsing here and make the whole expression an error.
				if (_i < _s.Length)
					throw new FormatException($"Unexpected '{_s[_i]}' at position {_i} in \"{_s}\".");
				return v;
			}

			private void SkipSpaces()
			{
				while (_i < _s.Length && char.IsWhiteSpace(_s[_i]))
					_i++;
			}

			private bool Take(char c)
			{
				SkipSpaces();
				if (_i < _s.Length && _s[_i] == c)
				{
					_i++;
					return true;
				}
				return false;
			}

			private double Sum()
			{
				double v = Product();
				while (true)
				{
					if (Take('+'))
						v += Product();
					else if (Take('-'))
						v -= Product();
					else
						return v;
				}
			}

			private double Product()
			{
				double v = Unary();
				while (true)
				{
					if (Take('*'))
						v *= Unary();
					else if (Take('/'))
						v /= Unary();
					else if (Take('#'))
						v %= Unary();
					else
						return v;
				}
			}

			private double Unary()
			{
				if (Take('-'))
					return -Unary();
				if (Take('+'))
					return Unary();
				return Power();
			}

			private double Power()
			{
				double v = Atom();
				if (Take('^'))
					return Math.Pow(v, Unary());
				return v;
			}

			private double Atom()
			{
				SkipSpaces();
				if (_i >= _s.Length)
					throw new FormatException($"Unexpected end of \"{_s}\".");
				char c = _s[_i];
				if (Take('('))
				{
					double v = Sum();
					if (!Take(')'))
						throw new FormatException($"Missing ')' in \"{_s}\".");
					return v;
				}
				if (char.IsDigit(c) || c == '.')
					return Number();
				if (char.IsLetter(c) || c == '_')
				{
					int start = _i;
					while (_i < _s.Length && (char.IsLetterOrDigit(_s[_i]) || _s[_i] == '_'))
						_i++;
					string name = _s.Substring(start, _i - start);
					if (Take('('))
					{
						var args = new List<double>();
						if (!Take(')'))
						{
							do
								args.Add(Sum());
							while (Take(','));
							if (!Take(')'))
								throw new FormatException($"Missing ')' after the arguments of {name} in \"{_s}\".");
						}
						return Call(name, args);
					}
					if (_args.TryGetValue(name, out double value))
						return value;
					if (name == "pi")
						return Math.PI;
					if (name == "e")
						return Math.E;
					throw new FormatException($"Unknown argument '{name}' in \"{_s}\".");
				}
				throw new FormatException($"Unexpected '{c}' at position {_i} in \"{_s}\".");
			}

			private double Number()
			{
				int start = _i;
				while (_i < _s.Length && (char.IsDigit(_s[_i]) || _s[_i] == '.'))
					_i++;
				if (_i < _s.Length && (_s[_i] == 'e' || _s[_i] == 'E'))
				{
					int save = _i++;
					if (_i < _s.Length && (_s[_i] == '+' || _s[_i] == '-'))
						_i++;
					if (_i < _s.Length && char.IsDigit(_s[_i]))
					{
						while (_i < _s.Length && char.IsDigit(_s[_i]))
							_i++;
					}
					else _i = save;
				}
				string text = _s.Substring(start, _i - start);
				if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
					throw new FormatException($"Bad number '{text}' in \"{_s}\".");
				return v;
			}

			private double Call(string name, List<double> a)
			{
				double One()
				{
					if (a.Count != 1)
						throw new FormatException($"{name} takes one argument.");
					return a[0];
				}
				switch (name)
				{
					case "sin": return Math.Sin(One());
					case "cos": return Math.Cos(One());
					case "tan": return Math.Tan(One());
					case "asin": return Math.Asin(One());
					case "acos": return Math.Acos(One());
					case "atan": return Math.Atan(One());
					case "sinh": return Math.Sinh(One());
					case "cosh": return Math.Cosh(One());
					case "tanh": return Math.Tanh(One());
					case "sqrt": return Math.Sqrt(One());
					case "abs": return Math.Abs(One());
					case "exp": return Math.Exp(One());
					case "ln": return Math.Log(One());
					case "log2": return Math.Log(One(), 2);
					case "log10":
					case "lg": return Math.Log10(One());
					case "floor": return Math.Floor(One());
					case "ceil": return Math.Ceiling(One());
					case "round": return Math.Round(One(), MidpointRounding.AwayFromZero);
					case "sgn": return Math.Sign(One());
					case "min":
					case "max":
						if (a.Count == 0)
							throw new FormatException($"{name} needs arguments.");
						double r = a[0];
						foreach (double x in a)
							r = name == "min" ? Math.Min(r, x) : Math.Max(r, x);
						return r;
					default:
						// Any other name, such as mXparser's if or two-argument log, is an error
						// here. In that case calculate gives NaN where mXparser would compute a
						// value.
						throw new FormatException($"Unknown function '{name}' in \"{_s}\".");
				}
			}
		}
	}
}
