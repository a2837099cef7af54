/*
 * Delegate that takes one parser Token and returns a boolean decision.
 */
using Halfling.Parsing;

namespace Halfling.ObjectText
{
    public delegate bool StopRule(Token token);
}
