/*
 * Gives the calculator's whole-number results on 64-bit longs: binary operators, functions written
 * after or before an operand, and statistics over a list of stored values. And, Or, Xor and Not
 * work digit by digit on 64-character two's-complement strings, while ShL, ShR, RoL and RoR first
 * cut the value to the given word length. Most failing cases, such as a zero divisor, a NaN or an
 * out-of-range conversion, are caught, shown as a resource message in a message box and turned
 * into a result of 0. The private Factorial and Pow helpers are shared by the public methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MathLibrary
{
    /// <summary>
    /// Holds no state and every member is static, so calls can come in any order.
    /// </summary>
    public class IntFunctions
    {
        /// <summary>
        /// Performs a mathematical operation on two 64-bit signed binary integers.
        /// </summary>
        /// <param name="operation">The operation being performed.</param>
        /// <param name="operand1">The first operand (the one before the operator).</param>
        /// <param name="operand2">The second operand (the one after the operator).</param>
        /// <param name="wordLength">The word size in bits; ShL and ShR shift only its bits.</param>
        /// <returns>The result.</returns>
        public static long Operation(string operation, long operand1, long operand2, int wordLength)
        {
            long result;

            // Convert.ToString with base 2 writes a negative long as 64 two's-complement digits
            // and a non-negative one without leading zeros, so the padding gives both operands
            // exactly 64 digits, index 0 being the sign bit.
            string binaryOperand1 = Convert.ToString(operand1, 2);
            for (int i = binaryOperand1.Length; i < 64; i++)
                binaryOperand1 = "0" + binaryOperand1;

            string binaryOperand2 = Convert.ToString(operand2, 2);
            for (int i = binaryOperand2.Length; i < 64; i++)
                binaryOperand2 = "0" + binaryOperand2;

            string binaryResult = "";

            switch (operation)
            {
                case "And":
                    for (int i = 0; i < 64; i++)
                    {
                        // Example: 6 (…110) And 3 (…011) gives …010 = 2. Convert.ToInt64 with base
                        // 2 reads a leading 1 as a negative number, so -1 And -1 stays -1.
                        binaryResult = binaryResult + ((binaryOperand1.Substring(i, 1) == "1" && binaryOperand2.Substring(i, 1) == "1") ? "1" : "0");
                    }
                    return result = Convert.ToInt64(binaryResult, 2);

                case "Or":
                    for (int i = 0; i < 64; i++)
                    {
                        binaryResult = binaryResult + ((binaryOperand1.Substring(i, 1) == "1" || binaryOperand2.Substring(i, 1) == "1") ? "1" : "0");
                    }
                    return result = Convert.ToInt64(binaryResult, 2);

                case "Xor":
                    for (int i = 0; i < 64; i++)
                    {
                        // A digit is 1 where the two digits differ; 6 (…110) Xor 3 (…011) gives
                        // …101 = 5.
                        binaryResult = binaryResult + (((binaryOperand1.Substring(i, 1) == "1" && binaryOperand2.Substring(i, 1) == "0") || (binaryOperand1.Substring(i, 1) == "0" && binaryOperand2.Substring(i, 1) == "1")) ? "1" : "0");
                    }
                    return result = Convert.ToInt64(binaryResult, 2);

                case "+":
                    return result = operand1 + operand2;

                case "-":
                    return result = operand1 - operand2;

                case "×":
                    return result = operand1 * operand2;

                case "÷":
                    // Long division truncates toward zero, so 7 ÷ 2 is 3 and -7 ÷ 2 is -3; a zero
                    // divisor throws and gives 0 with the divide-by-zero message.
                    try
                    {
                        result = operand1 / operand2;
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.DivideByZero);
                    }
                    return result;

                case "xⁿ":
                    return result = Pow(operand1, operand2);

                case "root":
                    try
                    {
                        // Convert.ToInt64 rounds the double to the nearest whole number, so the
                        // root of 8 by 3 gives 2. It throws on NaN, as from an even root of a
                        // negative number, and on values past the long range, which lands in the
                        // catch.
                        result = Convert.ToInt64(Math.Pow((Convert.ToDouble(operand1)), (1 / Convert.ToDouble(operand2))));
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    return result;

                case "logₓ":
                    try
                    {
                        // The rounded logarithm: 100 to base 10 gives 2. A zero operand1 gives
                        // negative infinity and a negative one NaN, and Convert.ToInt64 refuses
                        // both.
                        result = Convert.ToInt64(Math.Log(Convert.ToDouble(operand1), Convert.ToDouble(operand2)));
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    return result;

                case "mod":
                    try
                    {
                        // The remainder keeps the sign of operand1, so -7 mod 3 is -1; a zero
                        // divisor throws into the catch.
                        result = operand1 % operand2;
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    return result;

                case "ⁿCᵣ":
                    // Factorial(20) is the last one that fits in a long, so larger arguments are
                    // refused.
                    if (operand1 >= operand2 && operand1 >= 0 && operand2 >= 0 && operand1 <= 20 && operand2 <= 20)
                    {
                        // Example with 5 and 2: 120 / (2 × 6) = 10.
                        return result = Factorial(operand1) / (Factorial(operand2) * Factorial(operand1 - operand2));                        
                    }
                    else
                    {
                        MessageBox.Show(MathResources.Undefined);
                        return result = 0;
                    }

                case "ⁿPᵣ":
                    if (operand1 >= operand2 && operand1 >= 0 && operand2 >= 0 && operand1 <= 20 && operand2 <= 20)
                    {
                        // Example with 5 and 2: 120 / 6 = 20.
                        return result = Factorial(operand1) / Factorial(operand1 - operand2);                        
                    }
                    else
                    {
                        MessageBox.Show(MathResources.Undefined);
                        return result = 0;
                    }


                case "ShL":
                case "ShR":

                    // Only the word's low bits are shifted, so a negative number in a short word
                    // gets zeros in its vacancies too.
                    binaryOperand1 = binaryOperand1.Substring(64 - wordLength).PadLeft(64, '0');
                    // A negative amount reverses the direction, so ShL by -2 gives the same as ShR
                    // by 2.
                    if ((operation == "ShL" && operand2 > 0) || (operation == "ShR" && operand2 < 0))
                    {
                        // An amount above 64 makes Substring throw and one beyond the int range
                        // makes Convert.ToInt32 throw, both ending in the catch; an amount of
                        // exactly 64 leaves all zeros. Example with word length 8: 3 (00000011)
                        // shifted left by 2 gives 12.
                        try
                        {
                            // To shift the binary number left, we remove the leftmost bits from the string and fill the vacancies on the right with zeroes.
                            binaryOperand1 = binaryOperand1.Substring(Math.Abs(Convert.ToInt32(operand2)));

                            for (int i = 0; i < Math.Abs(Convert.ToInt32(operand2)); i++)
                            {
                                binaryOperand1 = binaryOperand1 + "0";
                            }

                            // Convert the shifted string back to a number.
                            result = Convert.ToInt64(binaryOperand1, 2);
                        }
                        catch
                        {
                            result = 0;
                            MessageBox.Show(MathResources.Undefined);
                        }
                    }

                    else if ((operation == "ShL" && operand2 < 0) || (operation == "ShR" && operand2 > 0))
                    {
                        // With word length 8, -1 is first cut to 11111111 (255), so a right shift
                        // by 1 gives 127 and no sign is carried in.
                        try
                        {
                            // To shift the binary number right, we remove the rightmost bits from the string and pre-pend the vacancies with zeros.
                            binaryOperand1 = binaryOperand1.Remove(64 - Math.Abs(Convert.ToInt32(operand2)));

                            for (int i = 0; i < Math.Abs(Convert.ToInt32(operand2)); i++)
                            {
                                binaryOperand1 = "0" + binaryOperand1;
                            }

                            // Convert the shifted string back to a number.
                            result = Convert.ToInt64(binaryOperand1, 2);
                        }
                        catch
                        {
                            result = 0;
                            MessageBox.Show(MathResources.Undefined);
                        }
                    }

                    // If the shift amount is zero, the value remains the same.
                    else
                    {
                        result = operand1;
                    }

                    return result;

                default:
                    // Any operation not listed gives 0 without a message.
                    return result = 0;
            }
        }

        /// <summary>
        /// Performs a mathematical function that has a single operand after it.
        /// </summary>
        /// <param name="function">The function being performed.</param>
        /// <param name="argument">The argument of the function.</param>
        /// <returns>The result.</returns>
        public static long PostFunction(string function, long argument)
        {
            switch (function)
            {
                case "x²":

                    return argument = argument * argument;

                case "n!":

                    // 21! would not fit in a long, so larger arguments are refused.
                    if (argument > 20)
                    {
                        MessageBox.Show(MathResources.OutOfScope);
                        return 0;
                    }

                    // Negative arguments reach Factorial's base case and give 1.
                    return argument = Factorial(argument);

            }

            // A function not listed returns the argument unchanged.
            return argument;
        }

        /// <summary>
        /// wordLength is read only by RoL and RoR.
        /// </summary>
        public static long PreFunction(string function, long argument, int wordLength)
        {
            string binaryArgument;
            string result;
            string binArgument;
            int binLength;
            switch (function)
            {
                case "√":

                    try
                    {
                        // Rounds rather than truncating, so √15 ≈ 3.87 gives 4. A negative
                        // argument gives NaN, which Convert.ToInt64 refuses, so the result is 0
                        // with the message.
                        argument = Convert.ToInt64(Math.Sqrt(argument));
                    }
                    catch
                    {
                        argument = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }

                    return argument;

                case "2ⁿ":

                    // 2ⁿ of 10 gives 1024. A negative exponent goes through Math.Pow and is
                    // rounded, so -1 gives 0.5, which Convert rounds to the even 0.
                    return argument = Pow(2, argument);

                case "8ⁿ":

                    return argument = Pow(8, argument);

                case "10ⁿ":

                    return argument = Pow(10, argument);

                case "16ⁿ":

                    return argument = Pow(16, argument);

                case "log₂":

                    try
                    {
                        // log₂ 6 ≈ 2.58 rounds to 3 and log₂ 5 ≈ 2.32 to 2. Zero gives negative
                        // infinity and a negative argument NaN, and both fall into the catch.
                        argument = Convert.ToInt64(Math.Log(argument, 2));
                    }
                    catch
                    {
                        argument = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    return argument;

                case "log₈":

                    try
                    {
                        argument = Convert.ToInt64(Math.Log(argument, 8));
                    }
                    catch
                    {
                        argument = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    return argument;

                case "log₁₀":

                    try
                    {
                        argument = Convert.ToInt64(Math.Log10(argument));
                    }
                    catch
                    {
                        argument = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    return argument;

                case "log₁₆":

                    try
                    {
                        argument = Convert.ToInt64(Math.Log(argument, 16));
                    }
                    catch
                    {
                        argument = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    return argument;

                case "abs":

                    return argument = Math.Abs(argument);

                case "negate":

                    return argument = -argument;

                case "Not":
                    // All 64 bits are flipped whatever the word length, so 0 becomes -1 and 5
                    // becomes -6.
                    binaryArgument = Convert.ToString(argument, 2);
                    binLength = binaryArgument.Length;
                    for (int i = 0; i < 64 - binLength; i++)
                    {
                        binaryArgument = "0" + binaryArgument;
                    }

                    result = "";

                    for (int i = 0; i < binaryArgument.Length; i++)
                    {
                        result += (binaryArgument.Substring(i, 1) == "1") ? "0" : "1";
                    }
                    argument = Convert.ToInt64(result, 2);
                    return argument;

                case "RoL":
                case "RoR":
                    binArgument = Convert.ToString(argument, 2);
                    binLength = binArgument.Length;
                    // Pads to wordLength. A negative argument already has 64 digits, so it is cut
                    // down to the word's low bits, which alone take part in the rotation.
                    for (int i = 0; i < wordLength - binLength; i++)
                    {
                        binArgument = "0" + binArgument;
                    }
                    // Cuts the string to exactly wordLength digits, keeping the low end.
                    binArgument = binArgument.Substring(binArgument.Length - wordLength);
                    if (function == "RoL")
                    {
                        // RoL moves the top digit to the bottom: with word length 8, 129
                        // (10000001) becomes 3 (00000011).
                        binArgument = binArgument.Substring(1) + binArgument.Substring(0, 1);
                    }
                    else if (function == "RoR")
                    {
                        // RoR moves the bottom digit to the top, so 129 becomes 192 (11000000).
                        // Below a 64-bit word the string has fewer than 64 digits, so the result
                        // is never negative.
                        binArgument = binArgument.Substring(wordLength - 1) + binArgument.Substring(0, wordLength - 1);
                    }
                    argument = Convert.ToInt64(binArgument, 2);
                    return argument;

                default:
                    return argument;
            }
        }

        /// <summary>
        /// Reads memory for every statistic; only med changes the list.
        /// </summary>
        public static long MemoryFunction(string function, List<long> memory)
        {
            // result is a long, so every statistic below comes back as a whole number.
            long result = 0;

            // An empty list gives a count of 0; the integer mean and r.m.s. then divide by zero
            // into the divide-by-zero message.
            int i = memory.Count;

            // These are doubles, so the deviation cases work in floating point and round only when
            // converted at the end.
            double mean = 0;

            double standardDeviation = 0;

            switch (function)
            {
                case ("μ"):

                    for (int j = 0; j < i; j++)
                    {
                        result = result + memory[j];
                    }

                    try
                    {
                        // Integer division truncates: {1, 2} gives 3 / 2 = 1.
                        result = result / i;
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.DivideByZero);
                    }

                    return result;

                case ("r.m.s."):

                    for (int j = 0; j < i; j++)
                    {
                        result = result + (memory[j] * memory[j]);
                    }

                    try
                    {
                        // result / i is long division done before the square root: {1, 2} gives 5
                        // / 2 = 2, and √2 then rounds to 1.
                        result = Convert.ToInt64(Math.Sqrt(result / i));
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.DivideByZero);
                    }

                    return result;

                case ("σ"):

                    for (int j = 0; j < i; j++)
                    {
                        mean = mean + memory[j];
                    }

                    // Double division raises no exception; an empty list makes mean NaN.
                    mean = mean / i;

                    for (int j = 0; j < i; j++)
                    {
                        standardDeviation = standardDeviation + Math.Pow(memory[j] - mean, 2);
                    }

                    // Population deviation: {2, 4, 4, 4, 5, 5, 7, 9} has mean 5 and squared
                    // deviations summing to 32, so √(32 / 8) = 2.
                    return result = Convert.ToInt64(Math.Sqrt(standardDeviation / i));

                case ("σ²"):

                    for (int j = 0; j < i; j++)
                    {
                        mean = mean + memory[j];
                    }

                    mean = mean / i;

                    for (int j = 0; j < i; j++)
                    {
                        standardDeviation = standardDeviation + Math.Pow(memory[j] - mean, 2);
                    }

                    // For the same list, 32 / 8 gives a variance of 4.
                    return result = Convert.ToInt64(standardDeviation / i);

                case ("s"):

                    for (int j = 0; j < i; j++)
                    {
                        mean = mean + memory[j];
                    }

                    mean = mean / i;

                    for (int j = 0; j < i; j++)
                    {
                        standardDeviation = standardDeviation + Math.Pow(memory[j] - mean, 2);
                    }

                    try
                    {
                        // Sample deviation divides by i - 1. The double division does not throw,
                        // but a single entry gives 0 / 0 = NaN, which Convert.ToInt64 refuses, so
                        // the catch shows the divide-by-zero message. For the list above, √(32 /
                        // 7) ≈ 2.14 gives 2.
                        result = Convert.ToInt64(Math.Sqrt(standardDeviation / (i - 1)));
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.DivideByZero);
                    }

                    return result;

                case ("s²"):

                    for (int j = 0; j < i; j++)
                    {
                        mean = mean + memory[j];
                    }

                    mean = mean / i;

                    for (int j = 0; j < i; j++)
                    {
                        standardDeviation = standardDeviation + Math.Pow(memory[j] - mean, 2);
                    }

                    try
                    {
                        // For the same list, 32 / 7 ≈ 4.57 rounds to 5.
                        result = Convert.ToInt64(standardDeviation / (i - 1));
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.DivideByZero);
                    }

                    return result;

                case ("N"):

                    return result = i;

                case ("N-1"):

                    return result = i - 1;

                case ("∑x"):

                    for (int j = 0; j < i; j++)
                    {
                        result = result + memory[j];
                    }

                    return result;

                case ("∑x²"):

                    for (int j = 0; j < i; j++)
                    {
                        result = result + (memory[j] * memory[j]);
                    }

                    return result;

                case ("med"):

                    if (i == 0)
                    {
                        MessageBox.Show(MathResources.Undefined);
                        return result;
                    }

                    // List.Sort reorders the caller's own list in place, so memory stays sorted
                    // after this returns.
                    memory.Sort();

                    // An even count averages the two middle entries with integer division, so {1,
                    // 2, 3, 4} gives (2 + 3) / 2 = 2. An odd count takes the middle entry, so {5,
                    // 1, 3} sorts to {1, 3, 5} and gives 3.
                    if ((i / 2) * 2 == i)
                    {
                        result = (memory[(i / 2) - 1] + memory[i / 2]) / 2;
                    }
                    else
                    {
                        result = memory[i / 2];
                    }

                    return result;
            }

            // A function not listed gives 0.
            return result;
        }

        /// <summary>
        /// Gets the factorial of an integer.
        /// </summary>
        /// <param name="n">An integer for whcih to get the factorial.</param>
        /// <returns>The factorial of the given integer.</returns>
        private static long Factorial(long n)
        {
            // The recursion stops at 1, and 0 and negative n also return 1. Callers keep n at 20
            // or below, the largest n whose factorial fits in a long.
            if (n > 1)
            {
                return n * Factorial(n - 1);
            }

            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Performs a power operation (x^y).
        /// </summary>
        /// <param name="x">The number being raised to power y.</param>
        /// <param name="y">The power to raise the number x to.</param>
        /// <returns>The value of x to the power of y.</returns>
        private static long Pow(long x, long y)
        {
            // Return 1 if y is zero
            if (y == 0)
            {
                return 1;
            }

            else
            {
                try
                {
                    //If y is a root of an odd number and x is a negative number... [(-x)^(1/(2n+1)) is allowed where x and n are positive integers]
                    if (y < 1 && ((1 / y) % 2) != 0 && x < 0)
                    {
                        // Reached only when y is -1: y is whole and nonzero here, and for y ≤ -2
                        // the integer division 1 / y is 0, so the test fails. A negative x then
                        // gives -(1 / |x|) rounded, so -1 gives -1 and -4 gives 0.
                        return Convert.ToInt64(-Math.Pow(Math.Abs(x), y));
                    }

                    // A positive power is multiplied out in whole numbers, so results past 2^53 keep
                    // their low digits; one past the long range throws into the catch.
                    else if (y > 0)
                    {
                        // Exponentiation by squaring. For 3^5, e is 101 in binary: p takes 3, b
                        // becomes 9 and then 81, and p ends as 3 × 81 = 243. checked turns any
                        // overflow into an OverflowException.
                        long p = 1, b = x, e = y;
                        while (e > 0)
                        {
                            if ((e & 1) == 1)
                                p = checked(p * b);
                            e >>= 1;
                            // Squaring only while bits remain avoids an extra square that could
                            // overflow after the last needed factor.
                            if (e > 0)
                                b = checked(b * b);
                        }
                        return p;
                    }

                    //... else, return the value of x to the power of y 
                    else
                    {
                        // For negative y, Math.Pow gives a fraction that is rounded to the nearest
                        // long with halves to even, so 2 to the -1 is 0 and 1 to any power stays
                        // 1.
                        return Convert.ToInt64(Math.Pow(x, y));
                    }
                }
                catch
                {
                    // Catches the checked overflows and any failed conversion; the result is then
                    // 0.
                    MessageBox.Show(MathResources.OutOfScope);
                    return 0;
                }
            }
        }
    }
}
