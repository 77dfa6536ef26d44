/*
 * Holds a partially entered integer expression as parallel lists and folds its tail as far as
 * operator precedence and brackets allow. Operand[i] is a value, Operation[i] is the operator
 * after it, and Function[i] is a space-separated chain of prefix functions still waiting for it.
 * EvaluateExpression first applies those functions, then combines the last two operands through
 * IntFunctions.Operation. Each result passes through CheckWordSize so it stays within the chosen
 * word length.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace MathLibrary
{
    public class IntMath
    {
        /// <summary>
        /// Stores the lists by reference, so the caller sees every change that Reset and
        /// EvaluateExpression make.
        /// </summary>
        public IntMath(List<int> bracket, List<Int64> operand, List<string> operation, List<string> function)
        {
            this.Bracket = bracket;
            this.Operand = operand;
            this.Operation = operation;
            this.Function = function;
        }
        /// <summary>
        /// Leaves the lists null; they must be set before any other member is called.
        /// </summary>
        public IntMath()
        {
        }

        public List<int> Bracket { get; set; }
        public List<Int64> Operand { get; set; }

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
        /// Needs at least two Operation entries, and Bracket entries up to index Operation.Count.
        /// Example: Operand [2, 3, 4], Operation ["+", "×", "="] and brackets all 0. "=" lets "×"
        /// fold, so Operand[1] becomes the "×" result of 3 and 4 from IntFunctions.Operation, and
        /// Operation[1] takes "=". Then "+" folds into Operand[0], leaving one entry.
        /// </summary>
        public void EvaluateExpression(bool operatorPrecedence, int wordLength)
        {
            int currentEntry = Operation.Count;
            string functionResult; Int64 result;

            Boolean precedence = CompareOperators(Operation[currentEntry - 1], Operation[currentEntry - 2], operatorPrecedence);
            Boolean bracket = CompareBrackets(Bracket[currentEntry], Bracket[currentEntry - 1]);

            EvaluateFunction(Function[currentEntry - 1], Operand[currentEntry - 1], wordLength, out functionResult, out result);
            Function[currentEntry - 1] = functionResult;
            Operand[currentEntry - 1] = result;

            while (precedence == true && bracket == true && currentEntry >= 2)
            {
                Operand[currentEntry - 2] = IntFunctions.Operation(Operation[currentEntry - 2], Operand[currentEntry - 2], Operand[currentEntry - 1], wordLength);
                Operand[currentEntry - 2] = IntMath.CheckWordSize(Operand[currentEntry - 2], wordLength);

                // The newer operator takes the folded slot, because it now follows the combined
                // value and is the one compared next.
                Operation[currentEntry - 2] = Operation[currentEntry - 1];

                currentEntry--;
                Operation.RemoveAt(currentEntry);
                Operand.RemoveAt(currentEntry);
                // Bracket is offset by one from the other lists, so its matching entry sits at
                // currentEntry + 1.
                Bracket.RemoveAt(currentEntry + 1);
                Function.RemoveAt(currentEntry);

                // The previous operand is now last, so its pending functions run before the next
                // comparison.
                EvaluateFunction(Function[currentEntry - 1], Operand[currentEntry - 1], wordLength, out functionResult, out result);
                Function[currentEntry - 1] = functionResult;
                Operand[currentEntry - 1] = result;
                {
                    if (currentEntry >= 2)
                    {
                        precedence = CompareOperators(Operation[currentEntry - 1], Operation[currentEntry - 2], operatorPrecedence);
                        bracket = CompareBrackets(Bracket[currentEntry], Bracket[currentEntry - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// The chain is read from the right, so the most recently added function is applied first.
        /// It stops at an empty string or a trailing "(", leaving the rest for later. Example: "√
        /// 2ⁿ" applies 2ⁿ, shortens to "√", applies √ and ends with "". "abs ( √" applies only √
        /// and returns "abs (".
        /// </summary>
        public static void EvaluateFunction(string functionIn, Int64 argument, int wordLength, out string functionOut, out Int64 result)
        {
            string function = "";
            functionOut = functionIn;
            while (!functionOut.EndsWith("(") && functionOut != "")
            {
                function = functionOut.Substring(functionOut.LastIndexOf(" ") + 1);
                argument = IntFunctions.PreFunction(function, argument, wordLength);
                argument = IntMath.CheckWordSize(argument, wordLength);
                functionOut = functionOut.Substring(0, Math.Max(functionOut.LastIndexOf(" "), 0));
            }
            result = argument;
        }

        /// <summary>
        /// Returns false only when operator1, the newer operator, binds tighter than operator2 and
        /// must wait. root, logₓ, mod, ⁿCᵣ and ⁿPᵣ outrank the arithmetic operators whatever
        /// operatorPrecedence says. With operatorPrecedence false, the arithmetic and logic
        /// operators return true, giving left-to-right order, and unlisted strings such as "" also
        /// return true. Example: "×" after "+" with precedence on gives false, so 2 + 3 × waits for
        /// the next operand.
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
        /// True when the two bracket values add up to zero, as the zeros written by Reset do.
        /// </summary>
        private bool CompareBrackets(int bracket1, int bracket2)
        {
            return bracket1 + bracket2 == 0;
        }

        /// <summary>
        /// Keeps the low wordLength bits and reads them back as a signed value of that width, so
        /// overflow wraps into two's complement. Example with wordLength 8: 300 is 100101100, which
        /// is trimmed to 00101100 = 44. 200 is 11001000, which ToSByte reads as -56. Other word
        /// lengths return the operand unchanged.
        /// </summary>
        public static Int64 CheckWordSize(Int64 operand, int wordLength)
        {
            //get string length of binary representation
            string binary = System.Convert.ToString(operand, 2);
            if(binary.Length>wordLength)
                binary = binary.Remove(0, binary.Length - wordLength);
            switch (wordLength)
            {
                case 64:
                    operand = System.Convert.ToInt64(binary, 2);
                    break;
                case 32:
                    operand = System.Convert.ToInt32(binary, 2);
                    break;
                case 16:
                    operand = System.Convert.ToInt16(binary, 2);
                    break;
                case 8:
                    operand = System.Convert.ToSByte(binary, 2);
                    break;
            }
            return operand;
        }
    }
}
