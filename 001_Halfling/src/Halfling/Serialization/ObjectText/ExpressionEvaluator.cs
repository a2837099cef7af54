using org.mariuszgromada.math.mxparser;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Halfling.Serialization.ObjectText
{
    /// <summary>
    /// Helper class that evaluates a string containing a mathematical expression using MXParser library.
    /// </summary>
    internal static partial class ExpressionEvaluator
    {
        /// <summary>
        /// Evaluates the expression in <paramref name="input"/> using the default variables in <paramref name="varsAndConsts"/> and returns the result.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="varsAndConsts"></param>
        /// <returns></returns>
        public static double CalcExpression(string input, IDictionary<string, double> varsAndConsts)
        {
            string newPlainText = Regex.Replace(input, @"([0-9]+(\.[0-9]*)?)d", match => (double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) / 360.0d * (2 * Math.PI)).ToString("R", CultureInfo.InvariantCulture));
            var expression = new Expression(newPlainText);
            foreach (var kvp in varsAndConsts)
            {
                expression.defineArgument(kvp.Key.ToString().Replace(".", "_"), kvp.Value);
            }
            return expression.calculate();

        }
    }
}
