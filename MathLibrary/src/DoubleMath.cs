using System;
using System.Collections.Generic;
using System.Linq;

namespace MathLibrary
{
    /// <summary>
    /// Holds a chained expression as parallel lists, one entry per operand with its pending
    /// operator, bracket level and function text; Bracket carries one more entry than the others.
    /// </summary>
    public class DoubleMath
    {
        public DoubleMath(List<int> bracket, List<double> operand, List<string> operation, List<string> function)
        {
            this.Bracket = bracket;
            this.Operand = operand;
            this.Operation = operation;
            this.Function = function;
        }

        public DoubleMath()
        {
        }

        public List<int> Bracket { get; set; }

        public List<double> Operand { get; set; }

        public List<string> Operation { get; set; }

        public List<string> Function { get; set; }

        /// <summary>
        /// Leaves one empty entry in each list; the first operator then adds Bracket's second
        /// entry, giving the layout EvaluateExpression indexes.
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
        /// Reduces the expression from the end: operations run while the newest operator lets the
        /// previous one go and the brackets allow it. At least two entries are needed, or the
        /// indexes before the loop go out of range.
        /// </summary>
        public void EvaluateExpression(bool operatorPrecedence, string degMode)
        {
            int currentEntry = Operation.Count;
            string functionResult; 
            double result;

            bool EvaluateOperator = CompareOperators(Operation[currentEntry - 1],Operation[currentEntry - 2], operatorPrecedence);
            bool EvaluateBracket = CompareBrackets(Bracket[currentEntry], Bracket[currentEntry - 1]);

            // The function pending on the newest operand is applied before any operator uses that
            // operand.
            EvaluateFunction(Function[currentEntry - 1], Operand[currentEntry - 1], degMode, out functionResult, out result);

            Function[currentEntry - 1] = functionResult;
            Operand[currentEntry - 1] = result;

            while (EvaluateOperator && EvaluateBracket && currentEntry >= 2)
            {
                // apply the previous operator to the last two operands and carry the current operator back one entry
                Operand[currentEntry - 2] = DoubleFunctions.Operation(Operation[currentEntry - 2], Operand[currentEntry - 2], Operand[currentEntry - 1]);
                Operation[currentEntry - 2] = Operation[currentEntry - 1];

                // remove evaluated operator, operand, bracket & function
                currentEntry = currentEntry - 1;
                Operation.RemoveAt(currentEntry);
                Operand.RemoveAt(currentEntry);
                // Bracket is offset by one from the other lists, so the entry removed here is one
                // position further along.
                Bracket.RemoveAt(currentEntry + 1);
                Function.RemoveAt(currentEntry);

                // The merged operand may be the argument of an earlier pending function, which is
                // applied now.
                EvaluateFunction(Function[currentEntry - 1], Operand[currentEntry - 1], degMode, out functionResult, out result);

                Function[currentEntry - 1] = functionResult;
                Operand[currentEntry - 1] = result;

                if (currentEntry >= 2)
                {
                    EvaluateOperator = CompareOperators(Operation[currentEntry - 1], Operation[currentEntry - 2], operatorPrecedence);
                    EvaluateBracket = CompareBrackets(Bracket[currentEntry], Bracket[currentEntry - 1]);
                }
            }
        }

        /// <summary>
        /// Functions are held as space-separated names and applied innermost first, from the right
        /// end. The loop stops at a trailing "(" so functions outside an open bracket wait until it
        /// closes.
        /// </summary>
        public static void EvaluateFunction(string functionIn, double argument, string degrees, out string functionOut, out double result)
        {
            string function = "";

            functionOut = functionIn;

            while (!functionOut.EndsWith("(") && functionOut != "")
            {
                function = functionOut.Substring(functionOut.LastIndexOf(" ") + 1);
                argument = DoubleFunctions.PreFunction(function, argument, degrees);
                functionOut = functionOut.Substring(0, Math.Max(functionOut.LastIndexOf(" "), 0));
            }

            result = argument;
        }

        /// <summary>
        /// Compares two input mathematical operators
        /// </summary>
        /// <param name="operator1">The operator before the operand for which the result is to be calculated</param>
        /// <param name="operator2">The operator before the previous operand</param>
        /// <param name="operatorPrecedence">Tells whether the operator precedence setting is on or off</param>
        public static bool CompareOperators(string operator1, string operator2, bool operatorPrecedence)
        {
            // Operators not listed below, such as an empty string, always allow the previous
            // operator to run.
            bool evaluateExpression = true;

            switch (operator1)
            {
                // Operators that bind tighter than the basic arithmetic operators
                case ("root"):
                case ("logₓ"):
                case ("mod"):
                case ("ⁿCᵣ"):
                case ("ⁿPᵣ"):

                    // ...if the preceding operator is one with lower precedence, postpone its evaluation;
                    // otherwise evaluate the expression on the current row
                    if (operator2 == "+" || operator2 == "-" || operator2 == "×" || operator2 == "÷" || operator2 == "xⁿ")
                    {
                        evaluateExpression = false;
                    }

                    else
                    {
                        evaluateExpression = true;
                    }
                    break;

                // Without operator precedence these operators are evaluated from left to right;
                // with it, 'xⁿ' binds tighter than multiplicatives, which bind tighter than additives
                case ("+"):
                case ("-"):
                case ("="):
                case ("×"):
                case ("÷"):
                case ("xⁿ"):

                    // With precedence off, every operator is applied strictly left to right.
                    if (operatorPrecedence == true)
                    {
                        switch (operator1)
                        {
                            // operator1 is additive, so the preceding operator is always evaluated
                            case ("+"):
                            case ("-"):
                            case ("="):

                                evaluateExpression = true;
                                break;

                            // operator1 is multiplicative, so if operator2 is additive, evaluate to false
                            // ...else evaluate to true
                            case ("×"):
                            case ("÷"):

                                if (operator2 == "+" || operator2 == "-")
                                {
                                    evaluateExpression = false;
                                }

                                else
                                {
                                    evaluateExpression = true;
                                }
                                break;

                            // operator1 is 'xⁿ' so when operator2 is additive or multiplicative, evaluate to false
                            // ...else evaluate to true
                            case ("xⁿ"):
                                
                                if (operator2 == "+" || operator2 == "-" || operator2 == "×" || operator2 == "÷")
                                {
                                    evaluateExpression = false;
                                }

                                else
                                {
                                    evaluateExpression = true;
                                }
                                break;
                        }
                    }
                    break; 
            }

            return evaluateExpression;
        }

        /// <summary>
        /// Evaluation is allowed only when the two bracket values add up to zero.
        /// </summary>
        private bool CompareBrackets(int bracket1, int bracket2)
        {
            int bracketInt;

            if (bracket1 + bracket2 == 0)
            {
                bracketInt = 1;
            }
            else
            {
                bracketInt = 0;
            }
            return bracketInt == 1;
        }        
    }
}
