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
        public UIntMath(List<int> bracket, List<UInt64> operand, List<string> operation, List<string> function)
        {
            this.Bracket = bracket;
            this.Operand = operand;
            this.Operation = operation;
            this.Function = function;
        }
        public UIntMath()
        {
        }

        public List<int> Bracket { get; set; }
        public List<UInt64> Operand { get; set; }

        public List<string> Operation { get; set; }
        public List<string> Function { get; set; }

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
            int bi = Operation.Count;
            string of; UInt64 ro;

            Boolean precedence = CompareOperators(Operation[bi - 1], Operation[bi - 2], operatorPrecedence);
            Boolean bracket = CompareBrackets(Bracket[bi], Bracket[bi - 1]);

            EvaluateFunction(Function[bi - 1], Operand[bi - 1], wordLength, out of, out ro);
            Function[bi - 1] = of;
            Operand[bi - 1] = ro;

            while (precedence == true && bracket == true && bi >= 2)
            {
                // The pair is folded with the older operator, and the result is clipped to the
                // word length before the lists shrink.
                Operand[bi - 2] = UIntFunctions.Operation(Operation[bi - 2], Operand[bi - 2], Operand[bi - 1]);
                Operand[bi - 2] = UIntMath.CheckWordSize(Operand[bi - 2], wordLength);

                Operation[bi - 2] = Operation[bi - 1];

                bi--;
                Operation.RemoveAt(bi);
                Operand.RemoveAt(bi);
                // Bracket entries run one index ahead of the other lists.
                Bracket.RemoveAt(bi + 1);
                Function.RemoveAt(bi);

                EvaluateFunction(Function[bi - 1], Operand[bi - 1], wordLength, out of, out ro);
                Function[bi - 1] = of;
                Operand[bi - 1] = ro;
                if (bi >= 2)
                {
                    precedence = CompareOperators(Operation[bi - 1], Operation[bi - 2], operatorPrecedence);
                    bracket = CompareBrackets(Bracket[bi], Bracket[bi - 1]);
                }
            }
        }

        /// <summary>
        /// Applies the chained prefix functions from the rightmost inward until an opening bracket
        /// or an empty string, clipping after each step.
        /// </summary>
        public static void EvaluateFunction(string functionIn, UInt64 argument, int wordLength, out string functionOut, out UInt64 result)
        {
            string fun = "";
            functionOut = functionIn;
            while (!functionOut.EndsWith("(") && functionOut != "")
            {
                fun = functionOut.Substring(functionOut.LastIndexOf(" ") + 1);
                argument = UIntFunctions.PreFunction(fun, argument, wordLength);
                argument = UIntMath.CheckWordSize(argument, wordLength);
                functionOut = functionOut.LastIndexOf(" ") >= 0 ? functionOut.Substring(0, functionOut.LastIndexOf(" ")) : "";
            }
            result = argument;
        }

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

        private bool CompareBrackets(int bracket1, int bracket2)
        {
            bool result = bracket1 + bracket2 == 0;
            return result;
        }

        /// <summary>
        /// Keeps only the low wordLength bits; with width 8, 300 is 100101100, which becomes
        /// 00101100, or 44.
        /// </summary>
        public static UInt64 CheckWordSize(UInt64 operand, int wordLength)
        {
            //get string length of binary representation
            Byte[] arr2 = BitConverter.GetBytes(operand);
            BitArray ba2 = new BitArray(arr2);
            string operand2 = "";
            for (int i = 0; i < ba2.Length; i++)
            {
                operand2 = (ba2[i] ? "1" : "0") + operand2;
            }
            // Leading zeros are stripped so that the length check compares significant bits only;
            // an all-zero value becomes "0" so the parse still works.
            while (operand2.StartsWith("0"))
                operand2 = operand2.Remove(0, 1);
            if (operand2 == "")
                operand2 = "0";
            if(operand2.Length>wordLength)
                operand2 = operand2.Remove(0, operand2.Length - wordLength);
            switch (wordLength)
            {
                case 64:
                    operand = System.Convert.ToUInt64(operand2, 2);
                    break;
                case 32:
                    operand = System.Convert.ToUInt32(operand2, 2);
                    break;
                case 16:
                    operand = System.Convert.ToUInt16(operand2, 2);
                    break;
                case 8:
                    operand = System.Convert.ToByte(operand2, 2);
                    break;
            }
            return operand;
        }
    }
}
