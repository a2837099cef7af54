/*
 * Rewrites numeric expressions in a text value into computed numbers. EvaluateString runs three
 * passes in a fixed order, and each pass works on the previous pass's output. Degree values become
 * radians, exp terms become powers, and operator-and-number patterns go to mXparser, with those
 * results rounded away from zero. Input that matches nothing and has no leading brace comes back
 * unchanged, and leading braces are always stripped from the result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using org.mariuszgromada.math.mxparser;

namespace Halfling.Serialization.ObjectText
{
    static class ExpressionEvaluator
    {
        /// <summary>
        /// The whole pattern sits inside a lookahead. exp holds an operator word or symbol, or a
        /// {Ns} tag followed by text, and left holds the signed decimal after it, which may have an
        /// E or e exponent.
        /// </summary>
        private static Regex ExpressionRegex =
            new Regex(
                @"(?=((?<exp>(?:(?<=\s|\b)(?:((?<=\s|\b){(?:(?<=\s|\b)\d+?s\b)}).*?)|\-|plus|pass|throw_if|\+|\/|and|or|xor|\*|not|deg|\^|respectively|C|P|Bin|mod))(?=\s|\b))\s*(?<left>(?:(?<=\s|\b){(?:(?<=\s|\b)\d+?s\b)})?\-?\d+(\.\d+)?(E(\+|-)\d+)?(e(\+|-)\d+)?)\s*)",
                RegexOptions.Compiled);

        /// <summary>
        /// Matches exp with an optional {Ns} tag in group 2 and a number in left.
        /// </summary>
        private static Regex UnaryExpressionRegex =
            new Regex(@"(exp)\s*((?<=\s|\b){(?:(?<=\s|\b)\d+?s\b)})?\-?(?<left>\d+(\.\d+)?)\s*",
                RegexOptions.Compiled);

        /// <summary>
        /// Captures a number, possibly with an exponent, that is followed by deg.
        /// </summary>
        private static Regex DegreeRegex =
            new Regex(@"(?<num>(?:(?<=\s|\b){(?:(?<=\s|\b)\d+?s\b)})?\-?\d+(\.\d+)?(E(\+|-)\d+)?)\s*deg",
                RegexOptions.Compiled);

        /// <summary>
        /// Group 1 is the N inside a {Ns} tag.
        /// </summary>
        private static Regex SuffixRegex =
            new Regex(@"{(\d+?)s}",
                RegexOptions.Compiled);

        public static string EvaluateString(string input)
        {
            var stringMatch = ExpressionRegex.Match(input);
            var unaryMatch = UnaryExpressionRegex.Match(input);
            var degreeMatch = DegreeRegex.Match(input);

            // These three matches only decide this early exit; the passes below match again on the
            // rewritten text.
            if (!input.StartsWith("{") && !unaryMatch.Success && !stringMatch.Success && !degreeMatch.Success)
            {
                return input;
            }

            // Runs first so later passes see a plain number: value / 360 * 2π, so 180 deg becomes
            // 3.141592653589793, written in round-trip invariant form.
            var modified = DegreeRegex.Replace(input,
                match => (double.Parse(match.Groups["num"].Value, CultureInfo.InvariantCulture) / 360 * (Math.PI * 2))
                    .ToString("R", CultureInfo.InvariantCulture));

            var unaryModified = UnaryExpressionRegex.Replace(modified, match =>
            {
                var num = match.Groups[2].Value;
                var suffixMatch = SuffixRegex.Match(num);

                double multiplier;

                // With a tag the result is N raised to left, so {2s} with 3 gives 8; without one
                // it is e raised to left.
                if (suffixMatch.Success)
                    multiplier = Math.Pow(
                        double.Parse(suffixMatch.Groups[1].Value, CultureInfo.InvariantCulture),
                        double.Parse(match.Groups["left"].Value, CultureInfo.InvariantCulture));
                else
                    multiplier = Math.Exp(double.Parse(match.Groups["left"].Value, CultureInfo.InvariantCulture));

                return multiplier.ToString("R", CultureInfo.InvariantCulture);
            });
            
            // Each match is evaluated by mXparser from its left operand, its operator text and
            // group 3.
            var replaced = ExpressionRegex.Replace(unaryModified, match =>
            {
                var num = match.Groups[3].Value;
                var suffixMatch = SuffixRegex.Match(num);

                double multiplier;

                // A {Ns} tag in group 3 scales the result by N; otherwise the scale is 1.
                if (suffixMatch.Success)
                    multiplier = double.Parse(suffixMatch.Groups[1].Value, CultureInfo.InvariantCulture);
                else
                    multiplier = 1;

                Expression exp = new Expression();

                exp.setExpressionString(
                    $"{match.Groups["left"].Value} {match.Groups["exp"].Value} {num}");
                var succ = exp.checkSyntax();

                // A syntax failure is logged and yields an empty string for this match.
                if (!succ)
                {
                    Logger.ErrorS("expression",
                        $"Computing an expression failed. Expression: '{match.Groups["left"].Value} {match.Groups["exp"].Value} {num}'");
                    return "";
                }

                var preCalc = multiplier * exp.calculate();
                // Rounds away from zero: 2.3 becomes 3 and -2.3 becomes -3.
                var finalCalc = preCalc >= 0 ? Math.Ceiling(preCalc) : Math.Floor(preCalc);

                // NaN or infinity is logged and turned into 0 instead of being written out.
                if (double.IsNaN(finalCalc) || double.IsInfinity(finalCalc))
                {
                    Logger.ErrorS("expression", $"Computing an expression resulted in NaN/infinity. Expression: '{match.Groups["left"].Value} {match.Groups["exp"].Value} {num}'");
                    return "0";
                }
                
                return finalCalc.ToString("R");
            });
            
            // Leading braces are dropped, so {abc comes back as abc.
            return replaced.TrimStart('{');
        }
    }
}
