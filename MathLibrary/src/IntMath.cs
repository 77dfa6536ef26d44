using System;
using System.Collections.Generic;
using System.Windows;

namespace MathLibrary
{
    /// <summary>
    /// Evaluates a chained signed expression held in four parallel lists; Operand, Operation and
    /// Function share an index, while Bracket holds one more entry than the others.
    /// </summary>
    public class IntMath
    {
        public IntMath(List<int> bracket, List<Int64> operand, List<string> operation, List<string> function)
        {
            this.Bracket = bracket;
            this.Operand = operand;
            this.Operation = operation;
            this.Function = function;
        }
        public IntMath()
        {
        }

        public List<int> Bracket { get; set; }
        public List<Int64> Operand { get; set; }

        public List<string> Operation { get; set; }
        public List<string> Function { get; set; }

        /// <summary>
        /// Leaves one empty slot in each list, so a new expression always starts from operand 0
        /// with no pending operation or function.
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
        /// Needs at least two operations; with fewer, the first comparison reads index -1 and
        /// throws.
        /// </summary>
        public void EvaluateExpression(bool operatorPrecedence, int wordLength)
        {
            int bi = Operation.Count;
            string of; Int64 ro;

            // The newest operator is compared with the one before it to decide whether the earlier
            // pair can be folded now.
            Boolean precedence = CompareOperators(Operation[bi - 1], Operation[bi - 2], operatorPrecedence);
            Boolean bracket = CompareBrackets(Bracket[bi], Bracket[bi - 1]);

            EvaluateFunction(Function[bi - 1], Operand[bi - 1], wordLength, out of, out ro);
            Function[bi - 1] = of;
            Operand[bi - 1] = ro;

            // Each pass folds the last two operands into one and shrinks every list by one entry,
            // stopping on a higher-binding older operator, an unbalanced bracket or a single
            // remaining slot.
            while (precedence == true && bracket == true && bi >= 2)
            {
                Operand[bi - 2] = IntFunctions.Operation(Operation[bi - 2], Operand[bi - 2], Operand[bi - 1], wordLength);
                Operand[bi - 2] = IntMath.CheckWordSize(Operand[bi - 2], wordLength);

                // The newer operator is carried down, so it applies to the folded result and the
                // next operand.
                Operation[bi - 2] = Operation[bi - 1];

                bi--;
                Operation.RemoveAt(bi);
                Operand.RemoveAt(bi);
                // Bracket is offset by one from the other lists, so its matching entry sits at bi
                // + 1.
                Bracket.RemoveAt(bi + 1);
                Function.RemoveAt(bi);

                EvaluateFunction(Function[bi - 1], Operand[bi - 1], wordLength, out of, out ro);
                Function[bi - 1] = of;
                Operand[bi - 1] = ro;
                {
                    if (bi >= 2)
                    {
                        precedence = CompareOperators(Operation[bi - 1], Operation[bi - 2], operatorPrecedence);
                        bracket = CompareBrackets(Bracket[bi], Bracket[bi - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the prefix functions in a space-separated chain from the rightmost inward,
        /// stopping at an opening bracket or an empty string; with "√ log₂" the log₂ runs first,
        /// then √.
        /// </summary>
        public static void EvaluateFunction(string functionIn, Int64 argument, int wordLength, out string functionOut, out Int64 result)
        {
            string fun = "";
            functionOut = functionIn;
            while (!functionOut.EndsWith("(") && functionOut != "")
            {
                fun = functionOut.Substring(functionOut.LastIndexOf(" ") + 1);
                argument = IntFunctions.PreFunction(fun, argument, wordLength);
                argument = IntMath.CheckWordSize(argument, wordLength);
                functionOut = functionOut.LastIndexOf(" ") >= 0 ? functionOut.Substring(0, functionOut.LastIndexOf(" ")) : "";
            }
            result = argument;
        }

        /// <summary>
        /// Returns true when the earlier operator may be applied before the newer one; operators
        /// not listed always return true.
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
                    // Without precedence, every listed operator folds left to right.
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
        /// Brackets count as balanced when the two entries cancel, such as 1 and -1 or 0 and 0.
        /// </summary>
        private bool CompareBrackets(int bracket1, int bracket2)
        {
            bool result=bracket1+bracket2==0;
            return result;
        }

        /// <summary>
        /// Convert.ToString gives the two's-complement bits for negative values, so keeping the low
        /// wordLength bits and parsing them as the narrower signed type sign-extends; with width 8,
        /// 200 gives 11001000, which becomes -56.
        /// </summary>
        public static Int64 CheckWordSize(Int64 operand, int wordLength)
        {
            //get string length of binary representation
            string operand2 = System.Convert.ToString(operand, 2);
            if(operand2.Length>wordLength)
                operand2 = operand2.Remove(0, operand2.Length - wordLength);
            switch (wordLength)
            {
                case 64:
                    operand = System.Convert.ToInt64(operand2, 2);
                    break;
                case 32:
                    operand = System.Convert.ToInt32(operand2, 2);
                    break;
                case 16:
                    operand = System.Convert.ToInt16(operand2, 2);
                    break;
                case 8:
                    operand = System.Convert.ToSByte(operand2, 2);
                    break;
            }
            return operand;
        }
    }
}
