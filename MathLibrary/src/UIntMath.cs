/*
 * Holds a pending unsigned expression as four parallel lists: bracket counts, operands, operator
 * names and chained prefix-function names. EvaluateExpression first applies the newest operand's
 * prefix functions through EvaluateFunction. It then repeatedly folds the last two operands with
 * UIntFunctions.Operation, clipping each result through CheckWordSize, for as long as
 * CompareOperators and CompareBrackets allow. The lists are shared, mutable state that every
 * evaluation shrinks in place, so they must be populated, by the constructor or by assigning the
 * properties and calling Reset, before any evaluation.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MathLibrary
{
    /// <summary>
    /// Unsigned counterpart of IntMath, with the same parallel-list layout where Bracket holds one
    /// more entry than the others.
    /// </summary>
    public class UIntMath
    {
        /// <summary>
        /// Stores references to the caller's lists rather than copies, so every fold and removal
        /// done here is visible through the caller's own list objects.
        /// </summary>
        public UIntMath(List<int> bracket, List<UInt64> operand, List<string> operation, List<string> function)
        {
            this.Bracket = bracket;
            this.Operand = operand;
            this.Operation = operation;
            this.Function = function;
        }
        /// <summary>
        /// Leaves all four lists null, so Reset and EvaluateExpression throw until the properties
        /// are assigned.
        /// </summary>
        public UIntMath()
        {
        }

        public List<int> Bracket { get; set; }
        public List<UInt64> Operand { get; set; }

        public List<string> Operation { get; set; }
        public List<string> Function { get; set; }

        /// <summary>
        /// Leaves exactly one starting entry in each list: bracket count 0, operand 0, and empty
        /// operator and function strings.
        /// </summary>
        public void Reset()
        {
            Bracket.Clear();
            Bracket.Add(0);
            Operand.Clear();
            Operand.Add(0);
            Operation.Clear();
            Operation.Add("");
            Function.Clear();
            Function.Add("");
        }

        /// <summary>
        /// Folds trailing operand pairs while the older operator binds at least as tightly and the
        /// brackets are balanced; it needs two or more operations.
        /// </summary>
        public void EvaluateExpression(bool operatorPrecedence, int wordLength)
        {
            // Index currentEntry - 1 is the newest entry, while Bracket[currentEntry] is read one
            // position further on, which relies on Bracket being the longer list.
            int currentEntry = Operation.Count;
            string functionResult; UInt64 result;

            // The newest operator is passed first and the older one second; a true result means
            // the older operator may be applied now.
            Boolean precedence = CompareOperators(Operation[currentEntry - 1], Operation[currentEntry - 2], operatorPrecedence);
            Boolean bracket = CompareBrackets(Bracket[currentEntry], Bracket[currentEntry - 1]);

            // The newest operand's pending prefix functions are resolved before any fold, so a
            // function such as √ binds to its own operand and not to a folded result.
            EvaluateFunction(Function[currentEntry - 1], Operand[currentEntry - 1], wordLength, out functionResult, out result);
            Function[currentEntry - 1] = functionResult;
            Operand[currentEntry - 1] = result;

            while (precedence == true && bracket == true && currentEntry >= 2)
            {
                // The pair is folded with the older operator, and the result is clipped to the
                // word length before the lists shrink.
                Operand[currentEntry - 2] = UIntFunctions.Operation(Operation[currentEntry - 2], Operand[currentEntry - 2], Operand[currentEntry - 1]);
                Operand[currentEntry - 2] = UIntMath.CheckWordSize(Operand[currentEntry - 2], wordLength);

                // The folded value still waits for the newer operator, so that operator moves down
                // into the older slot before the last entries are removed.
                Operation[currentEntry - 2] = Operation[currentEntry - 1];

                currentEntry--;
                Operation.RemoveAt(currentEntry);
                Operand.RemoveAt(currentEntry);
                // Bracket entries run one index ahead of the other lists.
                Bracket.RemoveAt(currentEntry + 1);
                Function.RemoveAt(currentEntry);

                EvaluateFunction(Function[currentEntry - 1], Operand[currentEntry - 1], wordLength, out functionResult, out result);
                Function[currentEntry - 1] = functionResult;
                Operand[currentEntry - 1] = result;
                // Once fewer than two entries remain, the flags keep their last values and the
                // currentEntry >= 2 test alone ends the loop.
                if (currentEntry >= 2)
                {
                    precedence = CompareOperators(Operation[currentEntry - 1], Operation[currentEntry - 2], operatorPrecedence);
                    bracket = CompareBrackets(Bracket[currentEntry], Bracket[currentEntry - 1]);
                }
            }
        }

        /// <summary>
        /// Applies the chained prefix functions from the rightmost inward until an opening bracket
        /// or an empty string, clipping after each step.
        /// </summary>
        public static void EvaluateFunction(string functionIn, UInt64 argument, int wordLength, out string functionOut, out UInt64 result)
        {
            string function = "";
            functionOut = functionIn;
            // Functions are stored space-separated with the innermost last. Tracing "√ 2ⁿ" with
            // argument 4: "2ⁿ" is taken first, giving 16, and "√" gives 4. Because LastIndexOf
            // then returns -1, Math.Max leaves an empty string, which stops the loop.
            while (!functionOut.EndsWith("(") && functionOut != "")
            {
                function = functionOut.Substring(functionOut.LastIndexOf(" ") + 1);
                argument = UIntFunctions.PreFunction(function, argument, wordLength);
                argument = UIntMath.CheckWordSize(argument, wordLength);
                functionOut = functionOut.Substring(0, Math.Max(functionOut.LastIndexOf(" "), 0));
            }
            result = argument;
        }

        /// <summary>
        /// The function-style operators (root, logₓ, mod, ⁿCᵣ, ⁿPᵣ) hold back an older arithmetic
        /// operator even when operatorPrecedence is false. With the flag false, the bitwise, "="
        /// and arithmetic group returns true and folds left to right. With it true, a newer And,
        /// Or, Xor or "=" folds anything older, so the bitwise operators bind loosest. For example,
        /// a newer "+" after an older "×" gives true, but a newer "×" after an older "+" gives
        /// false. Operator names not listed return true.
        /// </summary>
        public static bool CompareOperators(string operator1, string operator2, bool operatorPrecedence)
        {
            bool result = true;
            switch (operator1)
            {
                case "root":
                case "logₓ":
                case "mod":
                case "ⁿCᵣ":
                case "ⁿPᵣ":
                    if (operator2 == "+" || operator2 == "-" || operator2 == "×" || operator2 == "÷" || operator2 == "xⁿ")
                        result = false;
                    else
                        result = true;
                    break;
                case "And":
                case "Or":
                case "Xor":
                case "=":
                case "+":
                case "-":
                case "×":
                case "÷":
                case "xⁿ":
                    if (operatorPrecedence == true)
                    {
                        switch (operator1)
                        {
                            case "And":
                            case "Or":
                            case "Xor":
                            case "=":
                                result = true;
                                break;
                            case "+":
                            case "-":
                                if (operator2 == "And" || operator2 == "Or" || operator2 == "Xor")
                                    result = false;
                                else
                                    result = true;
                                break;
                            case "×":
                            case "÷":
                                if (operator2 == "And" || operator2 == "Or" || operator2 == "Xor" || operator2 == "+" || operator2 == "-")
                                    result = false;
                                else
                                    result = true;
                                break;
                            case "xⁿ":
                                if (operator2 == "And" || operator2 == "Or" || operator2 == "Xor" || operator2 == "+" || operator2 == "-" || operator2 == "×" || operator2 == "÷")
                                    result = false;
                                else
                                    result = true;
                                break;
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// True when the two counts cancel, for example 0 and 0, or 1 and -1.
        /// </summary>
        private bool CompareBrackets(int bracket1, int bracket2)
        {
            return bracket1 + bracket2 == 0;
        }

        /// <summary>
        /// Keeps only the low wordLength bits; with width 8, 300 is 100101100, which becomes
        /// 00101100, or 44.
        /// </summary>
        public static UInt64 CheckWordSize(UInt64 operand, int wordLength)
        {
            //get string length of binary representation
            Byte[] bytes = BitConverter.GetBytes(operand);
            BitArray bits = new BitArray(bytes);
            string binary = "";
            for (int i = 0; i < bits.Length; i++)
            {
                binary = (bits[i] ? "1" : "0") + binary;
            }
            // Leading zeros are stripped so that the length check compares significant bits only;
            // an all-zero value becomes "0" so the parse still works.
            while (binary.StartsWith("0"))
                binary = binary.Remove(0, 1);
            if (binary == "")
                binary = "0";
            if(binary.Length>wordLength)
                binary = binary.Remove(0, binary.Length - wordLength);
            // A word length other than 64, 32, 16 or 8 matches no case and returns the operand
            // unchanged, even though the string was already trimmed.
            switch (wordLength)
            {
                case 64:
                    operand = System.Convert.ToUInt64(binary, 2);
                    break;
                case 32:
                    operand = System.Convert.ToUInt32(binary, 2);
                    break;
                case 16:
                    operand = System.Convert.ToUInt16(binary, 2);
                    break;
                case 8:
                    operand = System.Convert.ToByte(binary, 2);
                    break;
            }
            return operand;
        }
    }
}
