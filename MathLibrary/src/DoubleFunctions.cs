using System;
using System.Collections.Generic;
using System.Windows;

namespace MathLibrary
{
    /// <summary>
    /// Double-precision arithmetic for the calculator; every entry point returns NaN when an input
    /// is NaN instead of throwing.
    /// </summary>
    public class DoubleFunctions
    {
        /// <summary>
        /// Performs a mathematical operation on two double precision floating point numbers.
        /// </summary>
        /// <param name="operation">The operation being performed.</param>
        /// <param name="operand1">The first operand (the one before the operator).</param>
        /// <param name="operand2">The second operand (the one after the operator).</param>
        /// <returns>The result. If one of the operands is not a number, NaN will be returned.</returns>
        public static double Operation(string operation, double operand1, double operand2)
        {
            // Return NaN if one of the operands is not a number
            if (operand1.ToString() == "NaN" || operand2.ToString() == "NaN")
            {
                return Double.NaN;
            }

            // Return the result of the operation
            switch (operation)
            {
                case "+": return operand1 + operand2;

                case "-": return operand1 - operand2;

                case "×": return operand1 * operand2;

                case "÷": return operand1 / operand2;

                case "xⁿ": return Pow(operand1, operand2);

                // The nth root is taken as operand1 raised to 1/operand2, so a zero degree gives a
                // power of infinity.
                case "root": return Math.Pow(operand1, 1 / operand2);

                // The base is the second operand, so "8 logₓ 2" gives 3.
                case "logₓ": return Math.Log(operand1, operand2);

                case "mod": return operand1 % operand2;

                case "ⁿCᵣ":

                    // Both operands are floored before the range check, so 5.9 ⁿCᵣ 2.1 is computed
                    // as 5 ⁿCᵣ 2 = 10.
                    operand1 = Math.Floor(operand1);
                    operand2 = Math.Floor(operand2);

                    if (operand1 >= operand2 && operand1 >= 0 && operand2 >= 0)
                    {
                        // Past 170 Factorial returns infinity, so a large n gives infinity divided
                        // by infinity, which is NaN.
                        return Factorial(operand1) / (Factorial(operand2) * Factorial(operand1 - operand2));
                    }
                    else
                    {
                        return Double.NaN;
                    }

                case "ⁿPᵣ":

                    operand1 = Math.Floor(operand1);
                    operand2 = Math.Floor(operand2);

                    if (operand1 >= operand2 && operand1 >= 0 && operand2 >= 0)
                    {
                        // Example: 5 ⁿPᵣ 2 = 120 / 6 = 20.
                        return Factorial(operand1) / Factorial(operand1 - operand2);
                    }
                    else
                    {
                        return Double.NaN;
                    }

                default:

                    // An unknown operator yields 0, not NaN.
                    return 0;
            }
        }

        /// <summary>
        /// Performs a mathematical function that has a single operand after it.
        /// </summary>
        /// <param name="function">The function being performed.</param>
        /// <param name="argument">The argument of the function.</param>
        /// <returns>The result. If the argument is not a number, NaN will be returned.</returns>
        public static double PostFunction(string function, double argument)
        {
            // Return NaN if the argument is not a number
            if (argument.ToString() == "NaN")
            {
                return Double.NaN;
            }

            // Return the result of the function
            switch (function)
            {
                case "x²": return argument * argument;

                case "x³": return Math.Pow(argument, 3);

                case "x⁻¹": return 1 / argument;

                case "n!":

                    // The argument is floored first, so 4.7! is 4! = 24; negative arguments fall
                    // through to 1.
                    argument = Math.Floor(argument);
                    return argument = Factorial(argument);
            }

            // An unrecognised function leaves the argument unchanged.
            return argument;
        }

        /// <summary>
        /// Applies a function written before its argument; degrees is "DEG", "GRAD" or anything
        /// else for radians, and it sets the scale used to convert inverse trig results back from
        /// radians.
        /// </summary>
        public static double PreFunction(string function, double argument, string degrees)
        {
            if (argument.ToString() == "NaN")
            {
                return Double.NaN;
            }

            double angleMultiplier;

            switch (degrees)
            {
                case "DEG":

                    // Inverse functions divide by this, so asin(1) = π/2 rad becomes 90 in DEG and
                    // 100 in GRAD.
                    angleMultiplier = (Math.PI / 180);
                    break;

                case "GRAD":

                    angleMultiplier = Math.PI / 200;
                    break;

                default:

                    angleMultiplier = 1;
                    break;
            }

            switch (function)
            {
                // Forward trig is routed through Sin and Cos, which take the angle unit themselves
                // and return an exact 0 at multiples of the half turn.
                case "sin": return argument = Sin(argument, degrees);

                case "cos": return argument = Cos(argument, degrees);

                // Because Cos returns exactly 0 at 90 degrees, tan 90 divides by zero and gives
                // infinity rather than a huge finite number.
                case "tan": return argument = Sin(argument, degrees) / Cos(argument, degrees);

                case "sin⁻¹": return argument = Math.Asin(argument) / angleMultiplier;

                case "cos⁻¹": return argument = Math.Acos(argument) / angleMultiplier;

                case "tan⁻¹": return argument = Math.Atan(argument) / angleMultiplier;

                case "cosec": return argument = 1 / Sin(argument, degrees);

                case "sec": return argument = 1 / Cos(argument, degrees);

                case "cot": return argument = Cos(argument, degrees) / Sin(argument, degrees);

                // The reciprocal inverses rely on cosec⁻¹(x) = sin⁻¹(1/x); arguments between -1
                // and 1 give NaN.
                case "cosec⁻¹": return argument = Math.Asin(1 / argument) / angleMultiplier;

                case "sec⁻¹": return argument = Math.Acos(1 / argument) / angleMultiplier;

                case "cot⁻¹": return argument = Math.Atan(1 / argument) / angleMultiplier;

                case "sinh": return argument = Math.Sinh(argument);

                case "cosh": return argument = Math.Cosh(argument);

                case "tanh": return argument = Math.Tanh(argument);

                // Inverse hyperbolics are written as logarithm identities, e.g. sinh⁻¹(x) = ln(x +
                // √(x² + 1)).
                case "sinh⁻¹": return argument = Math.Log(argument + Math.Sqrt(argument * argument + 1));

                case "cosh⁻¹": return argument = Math.Log(argument + Math.Sqrt(argument * argument - 1));

                case "tanh⁻¹": return argument = (Math.Log(1 + argument) - Math.Log(1 - argument)) / 2;

                case "cosech": return argument = 1 / Math.Sinh(argument);

                case "sech": return argument = 1 / Math.Cosh(argument);

                case "coth": return argument = 1 / Math.Tanh(argument);

                // The sign factor picks the branch that keeps the result's sign equal to the
                // argument's.
                case "cosech⁻¹": return argument = Math.Log((Math.Sign(argument) * Math.Sqrt(argument * argument + 1) + 1) / argument);

                case "sech⁻¹": return argument = Math.Log((Math.Sqrt(-argument * argument + 1) + 1) / argument);

                case "coth⁻¹": return argument = Math.Log((argument + 1) / (argument - 1)) / 2;

                case "√": return argument = Math.Sqrt(argument);

                // Goes through the local Pow so that negative numbers have a real cube root: ³√-8
                // gives -2, not NaN.
                case "³√": return argument = Pow(argument, 1.0 / 3);

                case "eⁿ": return argument = Math.Exp(argument);

                case "2ⁿ": return argument = Math.Pow(2, argument);

                case "8ⁿ": return argument = Math.Pow(8, argument);

                case "10ⁿ": return argument = Math.Pow(10, argument);

                case "16ⁿ": return argument = Math.Pow(16, argument);

                case "ln": return argument = Math.Log(argument);

                case "log₂": return argument = Math.Log(argument, 2);

                case "log₈": return argument = Math.Log(argument, 8);

                case "log₁₀": return argument = Math.Log10(argument);

                case "log₁₆": return argument = Math.Log(argument, 16);

                case "d→r": return argument = argument * (Math.PI / 180);

                case "r→d": return argument = argument * (180 / Math.PI);

                case "ceil": return argument = Math.Ceiling(argument);

                case "floor": return argument = Math.Floor(argument);

                // The fractional part is measured from the floor, so frac(-1.25) is 0.75.
                case "frac": return argument = argument - Math.Floor(argument);

                case "abs": return argument = Math.Abs(argument);

                case "negate": return argument = -argument;

                // An unknown function name returns the argument unchanged.
                default: return argument;
            }
        }

        /// <summary>
        /// Statistics over the stored values; any NaN entry makes the whole result NaN.
        /// </summary>
        public static double MemoryFunction(string function, List<double> memory)
        {
            foreach (double item in memory)
            {
                if (item.ToString() == "NaN")
                {
                    return double.NaN;
                }
            }

            double result = 0;

            // With an empty list the count is 0, so the means and deviations divide by zero and
            // give NaN.
            int i = memory.Count;

            double mean = 0;

            switch (function)
            {
                case "μ":

                    for (int j = 0; j < i; j++)
                    {
                        result = result + memory[j];
                    }

                    return result = result / i;

                // Root mean square: for 3 and 4, √((9 + 16) / 2) ≈ 3.54.
                case "r.m.s.":

                    for (int j = 0; j < i; j++)
                    {
                        result = result + (memory[j] * memory[j]);
                    }

                    return result = Math.Sqrt(result / i);

                // Population deviation divides by N; the "s" cases below use N-1 for the sample
                // deviation.
                case "σ":

                    for (int j = 0; j < i; j++)
                    {
                        mean = mean + memory[j];
                    }

                    mean = mean / i;

                    for (int j = 0; j < i; j++)
                    {
                        result = result + Math.Pow(memory[j] - mean, 2);
                    }

                    return result = Math.Sqrt(result / i);

                case "σ²":

                    for (int j = 0; j < i; j++)
                    {
                        mean = mean + memory[j];
                    }

                    mean = mean / i;

                    for (int j = 0; j < i; j++)
                    {
                        result = result + Math.Pow(memory[j] - mean, 2);
                    }

                    return result = result / i;

                // With a single value N-1 is 0, giving 0/0 = NaN.
                case "s":

                    for (int j = 0; j < i; j++)
                    {
                        mean = mean + memory[j];
                    }

                    mean = mean / i;

                    for (int j = 0; j < i; j++)
                    {
                        result = result + Math.Pow(memory[j] - mean, 2);
                    }

                    return result = Math.Sqrt(result / (i - 1));

                case "s²":

                    for (int j = 0; j < i; j++)
                    {
                        mean = mean + memory[j];
                    }

                    mean = mean / i;

                    for (int j = 0; j < i; j++)
                    {
                        result = result + Math.Pow(memory[j] - mean, 2);
                    }

                    return result = result / (i - 1);

                case "N":

                    return result = i;

                case "N-1":

                    return result = i - 1;

                case "∑x":

                    for (int j = 0; j < i; j++)
                    {
                        result = result + memory[j];
                    }

                    return result;

                case "∑x²":

                    for (int j = 0; j < i; j++)
                    {
                        result = result + (memory[j] * memory[j]);
                    }

                    return result;

                case "∑x⁻¹":

                    for (int j = 0; j < i; j++)
                    {
                        result = result + (1 / memory[j]);
                    }

                    return result;

                case "∏x":

                    result = 1;

                    for (int j = 0; j < i; j++)
                    {
                        result = result * memory[j];
                    }

                    return result;

                case "med":

                    // Sorts the caller's list in place, so the stored order changes.
                    memory.Sort();

                    // For an even count the two middle values are averaged: 1, 2, 3, 4 gives 2.5.
                    if (i == 0)
                    {
                        result = double.NaN;
                    }
                    else if ((i / 2) * 2 == i)
                    {
                        result = (memory[(i / 2) - 1] + memory[i / 2]) / 2;
                    }
                    else
                    {
                        result = memory[i / 2];
                    }

                    return result;

                case "g.m.":

                    result = 1;

                    for (int j = 0; j < i; j++)
                    {
                        result = result * memory[j];
                    }

                    // Geometric mean as the Nth root of the product; the local Pow allows an
                    // odd-count root of a negative product.
                    return result = Pow(result, 1 / (double)(i));

                case "h.m.":

                    for (int j = 0; j < i; j++)
                    {
                        result = result + (1 / memory[j]);
                    }

                    // Harmonic mean: for 1 and 2, 2 / (1 + 0.5) = 1.333….
                    return result = i / result;
            }

            return result;
        }

        /// <summary>
        /// Gets the factorial of an integer.
        /// </summary>
        /// <param name="n">An integer for whcih to get the factorial.</param>
        /// <returns>The factorial of the given integer.</returns>
        private static double Factorial(double n)
        {
            if (n.ToString() == "NaN")
            {
                return double.NaN;
            }

            // 171! exceeds the double range, so anything above 170 is returned as infinity without
            // recursing.
            if (n > 170)
            {
                return n = double.PositiveInfinity;
            }
            else if (n > 1)
            {
                return n * Factorial(n - 1);
            }
            else
            {
                // Any n of 1 or less, including negative values, gives 1.
                return 1;
            }
        }

        /// <summary>
        /// Performs a power operation. (x^y). This method was created to overcome the problems with roots of negative numbers.
        /// </summary>
        /// <param name="x">The number being raised to power y.</param>
        /// <param name="y">The power to raise the number x to.</param>
        /// <returns>The value of x to the power of y.</returns>
        private static double Pow(double x, double y)
        {
            // Return NaN if x or y is not a number
            if (x.ToString() == "NaN" || y.ToString() == "NaN")
            {
                return Double.NaN;
            }

            // Return 1 if y is zero
            if (y == 0)
            {
                return 1;
            }

            // If y is a root of an odd number and x is a negative number... [(-x)^(1/(2n+1)) is allowed where x and n are positive integers]
            if (y < 1 && (Math.Round(1 / y) % 2) != 0 && 1 / Math.Round(1 / y) == y && x < 0)
            {
                return -Math.Pow(Math.Abs(x), y);
            }

            // ... else, return the value of x to the power of y 
            else
            {
                return Math.Pow(x, y);
            }
        }

        /// <summary>
        /// Gets the sine of angle x, where argument x is is inserted in degrees or radians.
        /// </summary>
        /// <param name="x">The angle of which the sin function is called.</param>
        /// <param name="mode">The unit that the input is expressed in. RAD = radians, DEG = degrees, GRAD = gradians.</param>
        /// <returns>The sine of angle x.</returns>
        private static double Sin(double x, string mode)
        {
            if (x.ToString() == "NaN")
            {
                return double.NaN;
            }

            double piMultiplier;

            switch (mode)
            {
                case "DEG":

                    piMultiplier = 180;
                    break;

                case "GRAD":

                    piMultiplier = 200;
                    break;

                default:

                    piMultiplier = Math.PI;
                    break;
            }

            // Exact multiples of the half turn return 0, so sin 180 in DEG is exactly 0 rather
            // than about 1.2e-16.
            if (x % piMultiplier == 0)
            {
                return 0;
            }
            else
            {
                // The angle is scaled to radians: in DEG, x·π/180.
                return Math.Sin((x * Math.PI) / piMultiplier);
            }
        }

        /// <summary>
        /// Gets the cosine of angle x, where argument x is is inserted in degrees or radians.
        /// </summary>
        /// <param name="x">The angle of which the cos function is called.</param>
        /// <param name="mode">The unit that the input is expressed in. RAD = radians, DEG = degrees, GRAD = gradians.</param>
        /// <returns>The cosine of angle x.</returns>
        private static double Cos(double x, string mode)
        {
            if (x.ToString() == "NaN")
            {
                return Double.NaN;
            }

            double piMultiplier;

            switch (mode)
            {
                case "DEG":

                    piMultiplier = 180;
                    break;

                case "GRAD":

                    piMultiplier = 200;
                    break;

                default:

                    piMultiplier = Math.PI;
                    break;
            }

            // Shifting by a quarter turn finds the zeros of cosine: in DEG, 90 + 90 = 180 is a
            // multiple of 180, so cos 90 returns exactly 0.
            if ((x + piMultiplier / 2) % piMultiplier == 0)
            {
                return 0;
            }
            else
            {
                return Math.Cos((x * Math.PI) / piMultiplier);
            }
        }
    }
}
