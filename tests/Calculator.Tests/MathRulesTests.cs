/*
 * Drives the MathLibrary expression engines directly, with their four parallel lists of bracket
 * depths, operands, operations and functions. It checks operator precedence, wrapping of integer
 * results to a word size, and the NaN and infinite results of the double functions. The three
 * helpers turn a flat run of alternating operands and operators into the calls that
 * EvaluateExpression expects. After "=" each helper reads the result from slot 0.
 */
using System.Collections.Generic;
using MathLibrary;
using Xunit;

namespace Calculator.Tests
{
    /// <summary>
    /// The expression engines, fed as the calculators feed them: the first operator fills the
    /// first slot, each later one appends its operand and is evaluated at once, and "=" closes.
    /// </summary>
    public class MathRulesTests
    {
        /// <summary>
        /// After the first pair, Bracket holds one more entry than Operand. The Int and UInt
        /// helpers set up that same shape from the start with a two-entry Bracket list.
        /// </summary>
        static double Double(bool precedence, params object[] tokens)
        {
            var math = new DoubleMath(new List<int> { 0 }, new List<double> { 0 }, new List<string> { "" }, new List<string> { "" });
            for (int i = 0; i < tokens.Length; i += 2)
            {
                // An empty operation in slot 0 means that no operator has been entered yet.
                if (math.Operation[0] == "")
                {
                    math.Operand[0] = (double)tokens[i];
                    math.Operation[0] = (string)tokens[i + 1];
                    math.Bracket.Add(0);
                    continue;
                }
                math.Operand.Add((double)tokens[i]);
                math.Operation.Add((string)tokens[i + 1]);
                math.Bracket.Add(0);
                math.Function.Add("");
                // Evaluation runs after every appended pair, not once at the end. The "RAD" angle
                // unit has no effect, because none of these tokens is a trigonometric function.
                math.EvaluateExpression(precedence, "RAD");
            }
            return math.Operand[0];
        }

        /// <summary>
        /// tokens[0] and tokens[1] seed slot 0, so the loop starts with the second pair. Every
        /// evaluation is done within the given word length.
        /// </summary>
        static long Int(int wordLength, params object[] tokens)
        {
            var math = new IntMath(new List<int> { 0, 0 }, new List<long> { (long)tokens[0] }, new List<string> { (string)tokens[1] }, new List<string> { "" });
            for (int i = 2; i < tokens.Length; i += 2)
            {
                math.Operand.Add((long)tokens[i]);
                math.Operation.Add((string)tokens[i + 1]);
                math.Bracket.Add(0);
                math.Function.Add("");
                math.EvaluateExpression(true, wordLength);
            }
            return math.Operand[0];
        }

        static ulong UInt(int wordLength, params object[] tokens)
        {
            var math = new UIntMath(new List<int> { 0, 0 }, new List<ulong> { (ulong)tokens[0] }, new List<string> { (string)tokens[1] }, new List<string> { "" });
            for (int i = 2; i < tokens.Length; i += 2)
            {
                math.Operand.Add((ulong)tokens[i]);
                math.Operation.Add((string)tokens[i + 1]);
                math.Bracket.Add(0);
                math.Function.Add("");
                math.EvaluateExpression(true, wordLength);
            }
            return math.Operand[0];
        }

        [Fact]
        public void MultiplicationBindsTighterOnlyWithPrecedence()
        {
            // With precedence, 3 × 4 is worked out first: 2 + 12 = 14. Without precedence the keys
            // are taken left to right: (2 + 3) × 4 = 20.
            Assert.Equal(14, Double(true, 2.0, "+", 3.0, "×", 4.0, "="));
            Assert.Equal(20, Double(false, 2.0, "+", 3.0, "×", 4.0, "="));
            // xⁿ binds tighter still: 2⁴ = 16, then 3 × 16 = 48, then 2 + 48 = 50.
            Assert.Equal(2 + 3 * 16, Double(true, 2.0, "+", 3.0, "×", 2.0, "xⁿ", 4.0, "="));
        }

        [Fact]
        public void IntegerResultsWrapToTheWordSize()
        {
            // 127 + 1 = 128 does not fit in 8 signed bits, so it wraps to 128 − 256 = −128.
            Assert.Equal(-128, Int(8, 127L, "+", 1L, "="));
            // 12 And 10 is 1100 & 1010 = 1000 in binary, which is 8.
            Assert.Equal(8, Int(64, 12L, "And", 10L, "="));
            // 200 is above 127, so it wraps to 200 − 256 = −56.
            Assert.Equal(-56, IntMath.CheckWordSize(200, 8));
            // 255 + 1 = 256 needs a ninth bit, so 8 unsigned bits leave 0.
            Assert.Equal(0UL, UInt(8, 255UL, "+", 1UL, "="));
            // Only the low 16 bits of an all-ones value are kept, which gives 65535.
            Assert.Equal(65535UL, UIntMath.CheckWordSize(ulong.MaxValue, 16));
        }

        [Fact]
        public void FunctionsReportUndefinedResultsAsNaNOrInfinity()
        {
            // Dividing by zero is expected to give +Infinity, not an exception.
            Assert.Equal(double.PositiveInfinity, DoubleFunctions.Operation("÷", 1, 0));
            // Choosing 5 from 2 has no value, so the result is NaN.
            Assert.True(double.IsNaN(DoubleFunctions.Operation("ⁿCᵣ", 2, 5)));
            Assert.True(double.IsNaN(DoubleFunctions.Operation("+", double.NaN, 1)));
            // Both operands are cut to whole numbers, 5 and 2, before the combination is computed:
            // 5C2 = 10. Rounding them would give 6C2 = 15 instead.
            Assert.Equal(10, DoubleFunctions.Operation("ⁿCᵣ", 5.9, 2.1));
        }
    }
}
