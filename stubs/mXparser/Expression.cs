// Stand-in for MathParser.org-mXparser's Expression (org.mariuszgromada.math.mxparser), which no registry serves.
// Only the members Halfling calls; the math is handed on to CodingSeb.ExpressionEvaluator.
using System;
using System.Collections.Generic;
using System.Globalization;
using CodingSeb.ExpressionEvaluator;

namespace org.mariuszgromada.math.mxparser
{
	public class Expression
	{
		private string _expressionString;
		private readonly Dictionary<string, double> _arguments = new Dictionary<string, double>();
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
			return !double.IsNaN(calculate());
		}

		/// <summary>Calculates the expression; NaN if it cannot be (as mXparser does).</summary>
		public double calculate()
		{
			var evaluator = new ExpressionEvaluator
			{
				OptionForceIntegerNumbersEvaluationsAsDoubleByDefault = true,
				CultureInfoForNumberParsing = (CultureInfo)CultureInfo.InvariantCulture.Clone(),
				OptionCaseSensitiveEvaluationActive = false,
			};
			foreach (KeyValuePair<string, double> argument in _arguments)
				evaluator.Variables[argument.Key] = argument.Value;
			evaluator.Variables["pi"] = Math.PI;
			evaluator.Variables["e"] = Math.E;

			try
			{
				object result = evaluator.Evaluate(_expressionString.Replace("^", "**"));
				_errorMessage = "";
				return Convert.ToDouble(result, CultureInfo.InvariantCulture);
			}
			catch (Exception ex)
			{
				_errorMessage = ex.Message;
				return double.NaN;
			}
		}
	}
}
