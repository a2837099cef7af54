using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Halfling.Serialization.ObjectText;

namespace Halfling.ObjectText
{
	/// <summary>
	/// A node with a single value: "Name = value", "Name = \"text\"" or math in parentheses, "Name = (&amp;Other * 2)".
	/// </summary>
	public class OTFieldNode : OTBaseNode, IOTGroupedNode, IOTListedNode
	{
		private static readonly Regex s_bareValue = new Regex(@"^[A-Za-z0-9_.\-+%#]+$", RegexOptions.CultureInvariant);
		private static readonly Regex s_mathReference = new Regex(@"&((?:<[^>]*>)?(?:[A-Za-z0-9_.~^]|/(?=[A-Za-z0-9_.~^<]))+)", RegexOptions.CultureInvariant);

		[ThreadStatic]
		private static int t_evalDepth;

		private string _rawValue;

		OTGroupNode IGroupedNode.Parent => Parent as OTGroupNode;

		OTListNode IListedNode.Parent => Parent as OTListNode;

		public OTFieldNode(string name, string rawValue)
			: base(name)
		{
			_rawValue = rawValue ?? "";
		}

		public override OTNodeType NodeType => OTNodeType.Field;

		/// <summary>The value as written in the file (quotes, escapes and parentheses included).</summary>
		public string RawValue
		{
			get { return _rawValue; }
			set
			{
				_rawValue = value ?? throw new ArgumentNullException(nameof(value));
				FileRoot?.MarkDirty();
			}
		}

		/// <summary>True if the value is math in parentheses.</summary>
		public bool IsMath => _rawValue.StartsWith("(");

		/// <summary>True if the value is written in quotes.</summary>
		public bool IsQuoted => _rawValue.StartsWith("\"") || _rawValue.StartsWith("@\"");

		/// <summary>
		/// The value: unquoted and unescaped text, or the result of the math. Setting it quotes the text where needed.
		/// </summary>
		public string Value
		{
			get
			{
				if (IsMath)
					return Evaluate().ToString("R", CultureInfo.InvariantCulture);
				if (_rawValue.StartsWith("@\""))
					return _rawValue.Substring(2, _rawValue.Length - 3).Replace("\"\"", "\"");
				if (_rawValue.StartsWith("\""))
					return Unescape(_rawValue.Substring(1, _rawValue.Length - 2));
				return _rawValue;
			}
			set
			{
				RawValue = Encode(value ?? throw new ArgumentNullException(nameof(value)));
			}
		}

		#region Math

		/// <summary>
		/// Evaluates the math of the value; references to other fields ("&amp;path") stand for their numbers.
		/// </summary>
		public double Evaluate()
		{
			if (!IsMath)
				return double.Parse(Value, NumberStyles.Float, CultureInfo.InvariantCulture);

			t_evalDepth++;
			try
			{
				if (t_evalDepth > 64)
					throw new OTException($"The math of \"{PathWithFile}\" refers to itself.");
				var vars = new Dictionary<string, double>();
				string expression = s_mathReference.Replace(_rawValue, match =>
				{
					string path = match.Groups[1].Value;
					IOTNode target = OTReferenceNode.ResolveScoped(Parent, path);
					if (target is OTReferenceNode r)
						target = r.FindFinalTarget();
					var field = target as OTFieldNode;
					if (field == null)
						throw new OTException($"The math of \"{PathWithFile}\" refers to \"{path}\", which is not a field.");
					string var = "ref" + vars.Count.ToString(CultureInfo.InvariantCulture);
					vars[var] = field.Evaluate();
					return var;
				});

				double result;
				try
				{
					result = ExpressionEvaluator.CalcExpression(expression, vars);
				}
				catch (Exception e)
				{
					throw new OTException($"Could not evaluate the math \"{_rawValue}\" of \"{PathWithFile}\".", e);
				}
				if (double.IsNaN(result))
					throw new OTException($"The math \"{_rawValue}\" of \"{PathWithFile}\" is not a number.");
				return result;
			}
			finally
			{
				t_evalDepth--;
			}
		}

		#endregion

		#region Text

		internal override void WriteValue(StringBuilder sb)
		{
			sb.Append(_rawValue);
		}

		/// <summary>Writes a value as it has to stand in a file: bare where it can, else quoted.</summary>
		public static string Encode(string value)
		{
			if (value.Length > 0 && s_bareValue.IsMatch(value) && value != OTVoidNode.Keyword)
				return value;
			var sb = new StringBuilder("\"");
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '"': sb.Append("\\\""); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.Append('"').ToString();
		}

		internal static string Unescape(string text)
		{
			if (text.IndexOf('\\') < 0)
				return text;
			var sb = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c != '\\' || i == text.Length - 1)
				{
					sb.Append(c);
					continue;
				}
				char e = text[++i];
				switch (e)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case '0': sb.Append('\0'); break;
					case 'u':
						if (i + 4 < text.Length && int.TryParse(text.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code))
						{
							sb.Append((char)code);
							i += 4;
						}
						else sb.Append(e);
						break;
					default: sb.Append(e); break;
				}
			}
			return sb.ToString();
		}

		#endregion

		#region Replacing

		/// <summary>
		/// Replaces the node with a field of the same name that holds the value; returns the new field.
		/// </summary>
		public static OTFieldNode Replace(IOTNode node, string value)
		{
			return (OTFieldNode)ReplaceWithText(node, Encode(value ?? throw new ArgumentNullException(nameof(value))));
		}

		/// <summary>
		/// Replaces the node with the node that the value text defines, keeping the name and place.
		/// </summary>
		internal static OTBaseNode ReplaceWithText(IOTNode node, string valueText)
		{
			var n = node as OTBaseNode;
			if (n == null)
				throw new ArgumentNullException(nameof(node));
			OTParentNode parent = n.Parent;
			if (parent == null)
				throw new OTException($"\"{n.PathWithFile}\" has no parent: it cannot be replaced.");
			string text = n.IsListed ? valueText : n.RawName + " = " + valueText;
			return parent.ReplaceText(n, text)[0];
		}

		#endregion
	}
}
