/*
 * Implements unsigned 64-bit calculator operations, each selected by its symbol string: binary
 * operators, postfix and prefix functions, and statistics over a list of stored values. Bitwise
 * work (And, Or, Xor, shifts, Not, rotations) goes through 64-character binary strings, most
 * significant digit first, built from BitConverter bytes and a BitArray. Where a case catches a
 * failure or checks its range, it shows a MathResources message box and yields 0 instead of
 * throwing. Pow reports overflow itself, while callers keep Factorial to arguments of 20 or less.
 */
using System;
using System.Windows;
using System.Collections;
using System.Collections.Generic;


namespace MathLibrary
{
    public class UIntFunctions
    {
        public static UInt64 Operation(string operation, UInt64 operand1, UInt64 operand2)
        {
            UInt64 result;
            Byte[] arr1 = BitConverter.GetBytes(operand1);
            BitArray ba1 = new BitArray(arr1);
            string operand1b = "";
            // Prepending each bit puts BitArray index 0 at the right end, giving 64 digits with
            // the most significant first. On a little-endian platform, index 0 is the lowest bit.
            for (int i = 0; i < ba1.Length; i++)
            {
                operand1b = (ba1[i] ? "1" : "0") + operand1b;
            }

            Byte[] arr2 = BitConverter.GetBytes(operand2);
            BitArray ba2 = new BitArray(arr2);
            string operand2b = "";
            for (int i = 0; i < ba2.Length; i++)
            {
                operand2b = (ba2[i] ? "1" : "0") + operand2b;
            }
            string resultb = "";

            switch (operation)
            {
                case "And":
                    // Both strings always have 64 digits, so digit j of each is compared directly.
                    // Example on the low four bits: 1100 And 1010 gives 1000, Or gives 1110, and
                    // Xor gives 0110.
                    for (int j = 0; j < 64; j++)
                    {
                        resultb += ((operand1b.Substring(j,1) == "1") && (operand2b.Substring(j,1) == "1")) ? "1" : "0";
                    }
                    result = System.Convert.ToUInt64(resultb, 2); 
                    break;

                case "Or":
                    for (int j = 0; j < 64; j++)
                    {
                        resultb +=  ((operand1b.Substring(j,1) == "1") || (operand2b.Substring(j,1) == "1")) ? "1" : "0";
                        
                    }
                    result = System.Convert.ToUInt64(resultb, 2);
                    break;

                case "Xor":
                    for (int j = 0; j < 64; j++)
                    {
                        resultb += (((operand1b.Substring(j, 1) == "1") && (operand2b.Substring(j, 1) == "0")) || ((operand1b.Substring(j, 1) == "0") && (operand2b.Substring(j, 1) == "1"))) ? "1" : "0";
                    }
                    result = System.Convert.ToUInt64(resultb, 2);
                    break;

                case "+":
                    result = operand1 + operand2;
                    break;

                case "-":
                    result = operand1 - operand2;
                    break;

                case "×":
                    result = operand1 * operand2;
                    break;

                case "÷":
                    try
                    {
                        // Division by zero throws, and the bare catch turns it into 0 with a
                        // message. Otherwise the quotient is truncated, so 7 ÷ 2 is 3.
                        result = operand1 / operand2;
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.DivideByZero);
                    }
                    break;

                case "xⁿ":
                    result = UIntFunctions.Pow(operand1, operand2);
                    break;

                case "root":
                    try
                    {
                        // operand1 is raised to 1 / operand2 in double arithmetic, and Convert
                        // rounds to the nearest integer, so 26 root 3 ≈ 2.96 gives 3. An index of
                        // 0 makes the exponent infinite. Any result that cannot convert, such as
                        // infinity, throws into the message.
                        result = System.Convert.ToUInt64(Math.Pow(System.Convert.ToDouble(operand1), 1 / System.Convert.ToDouble(operand2)));
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    break;

                case "logₓ":
                    try
                    {
                        // Logarithm of operand1 to base operand2, rounded to nearest, so 8 logₓ 2
                        // gives 3. A log of 0 is negative infinity and a base of 1 gives NaN;
                        // neither converts, so both end in the message.
                        result = System.Convert.ToUInt64(Math.Log(System.Convert.ToDouble(operand1), System.Convert.ToDouble(operand2)));
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    break;

                case "mod":
                    try
                    {
                        // A zero divisor throws and ends in the message with 0.
                        result = operand1 % operand2;
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    break;

                // Computes n! / (r! (n − r)!), so 5 ⁿCᵣ 2 is 120 / (2 × 6) = 10. An r larger than
                // n, or either value above 20, gives 0 with a message.
                case "ⁿCᵣ":
                    // The limit of 20 matches the one used for n!, since a UInt64 factorial wraps
                    // above 20!.
                    if (operand1 >= operand2 && operand1 >= 0 && operand2 >= 0 && operand1 <=20 && operand2 <=20)
                        result = UIntFunctions.Factorial(operand1) / (UIntFunctions.Factorial(operand2) * UIntFunctions.Factorial(operand1 - operand2));
                    else
                    {
                        MessageBox.Show(MathResources.Undefined);
                        result = 0;
                    }
                    break;

                // Computes n! / (n − r)! under the same limits, so 5 ⁿPᵣ 2 is 120 / 6 = 20.
                case "ⁿPᵣ":
                    if (operand1 >= operand2 && operand1 >= 0 && operand2 >= 0 && operand1 <= 20 && operand2 <= 20)
                        result = Factorial(operand1) / Factorial(operand1 - operand2);
                    else
                    {
                        MessageBox.Show(MathResources.Undefined);
                        result = 0;
                    }
                    break;

                case "ShL":
                case "ShR":
                    // operand2 is unsigned, so a positive count sends ShL to the first branch and
                    // ShR to the second, and a count of 0 returns operand1 unchanged. Shifts act
                    // on all 64 digits; this method takes no word length.
                    if ((operation == "ShL" && operand2 > 0) || (operation == "ShR" && operand2 < 0))
                    {
                      try
                      {
                        // Dropping count digits from the left and appending count zeros shifts
                        // left, so ...0101 ShL 1 becomes ...1010. A count of 64 yields 0. A larger
                        // count makes Substring throw, or Convert throws above Int32.MaxValue, and
                        // both end in the message.
                        operand1b = operand1b.Substring(Math.Abs(System.Convert.ToInt32(operand2)));
                        for (int j = 0; j < Math.Abs(System.Convert.ToInt32(operand2)); j++)
                            operand1b = operand1b + "0";
                        result = System.Convert.ToUInt64(operand1b, 2);
                      }
                      catch
                      {
                          result = 0;
                          MessageBox.Show(MathResources.Undefined);
                      }
                    }
                    else if((operation == "ShL" && operand2 < 0) || (operation == "ShR" && operand2 > 0))
                    {
                      try
                      {
                        // Keeping the first 64 − count digits and prefixing count zeros shifts
                        // right, so ...1010 ShR 1 becomes ...0101. Counts above 64 make Remove
                        // throw into the message.
                        operand1b = operand1b.Remove(64 - Math.Abs(System.Convert.ToInt32(operand2)));
                        for (int j = 0; j < Math.Abs(System.Convert.ToInt32(operand2)); j++)
                            operand1b = "0" + operand1b;
                        result = System.Convert.ToUInt64(operand1b, 2);
                      }
                      catch
                      {
                          result = 0;
                          MessageBox.Show(MathResources.Undefined);
                      }
                    }
                    else
                       result = operand1;
                    break;

                default:
                    result = 0;
                    break;
            }
            return result;
        }

        /// <summary>
        /// x² wraps on overflow; n! above 20 returns 0 with an out-of-range message.
        /// </summary>
        public static UInt64 PostFunction(string function, UInt64 argument)
        {
            // Any other function name returns the argument unchanged.
            switch (function)
            {
                case "x²":
                    return argument * argument;

                case "n!":
                    if (argument <= 20)
                        return Factorial(argument);
                    else
                    {
                        MessageBox.Show(MathResources.OutOfScope);
                        return 0;
                    }
            }
            return argument;
        }

        public static UInt64 PreFunction(string function, UInt64 argument, int wordLength)
        {
            switch (function)
            {
                case "√":
                    try
                    {
                        // Sqrt works in double and Convert rounds to nearest, so √10 ≈ 3.16 gives
                        // 3 and √15 ≈ 3.87 gives 4.
                        argument = System.Convert.ToUInt64(System.Math.Sqrt(argument));
                    }
                    catch
                    {
                        argument = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    break;
                case "2ⁿ":
                    // Powers go through Pow, which returns 0 with a message when the result
                    // exceeds UInt64, as 2ⁿ of 64 does.
                    argument = UIntFunctions.Pow(2, argument);
                    break;
                case "8ⁿ":
                    argument = UIntFunctions.Pow(8, argument);
                    break;
                case "10ⁿ":
                    argument = UIntFunctions.Pow(10, argument);
                    break;
                case "16ⁿ":
                    argument = UIntFunctions.Pow(16, argument);
                    break;
                case "log₂":
                    try
                    {
                        // The log of 0 is negative infinity, which Convert cannot turn into a
                        // UInt64, so 0 ends in the message. Other results round to nearest: log₂
                        // of 5 ≈ 2.32 gives 2, and log₂ of 6 ≈ 2.58 gives 3.
                        argument = System.Convert.ToUInt64(System.Math.Log(argument, 2));
                    }
                    catch
                    {
                        argument = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    break;
                case "log₈":
                    try
                    {
                        argument = System.Convert.ToUInt64(System.Math.Log(argument, 8));
                    }
                    catch
                    {
                        argument = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    break;
                case "log₁₀":
                    try
                    {
                        argument = System.Convert.ToUInt64(Math.Log10(argument));
                    }
                    catch
                    {
                        argument = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    break;
                case "log₁₆":
                    try
                    {
                        argument = System.Convert.ToUInt64(System.Math.Log(argument, 16));
                    }
                    catch
                    {
                        argument = 0;
                        MessageBox.Show(MathResources.Undefined);
                    }
                    break;
                // An unsigned value has no sign, so abs and negate return it as it is.
                case "abs":
                    return argument;

                case "negate":
                    return argument;

                // Inverts all 64 digits without trimming to wordLength, so Not of 0 is
                // UInt64.MaxValue.
                case "Not":
                    Byte[] arr1 = BitConverter.GetBytes(argument);
                    BitArray ba1 = new BitArray(arr1);
                    string argumentb = "";
                    for (int i = 0; i < ba1.Length; i++)
                    {
                        argumentb = (ba1[i] ? "1" : "0") + argumentb;
                    }

                    string argumentbr = "";
                    for (int j = 0; j < argumentb.Length; j++)
                    {
                        argumentbr += argumentb.Substring(j, 1) == "1" ? "0" : "1";
                    }
                    argument = System.Convert.ToUInt64(argumentbr, 2);
                    break;

                case "RoL":
                case "RoR":
                    Byte[] arr2 = BitConverter.GetBytes(argument);
                    BitArray ba2 = new BitArray(arr2);
                    string argumentb2 = "";
                    for (int i = 0; i < ba2.Length; i++)
                    {
                        argumentb2 = (ba2[i] ? "1" : "0") + argumentb2;
                    }

                    // Dropping the top 64 − wordLength digits leaves exactly wordLength digits, so
                    // the rotation wraps within the word.
                    if (wordLength != 64)
                    {
                        argumentb2 = argumentb2.Remove(0, 64 - wordLength);
                    }

                    switch (function)
                    {
                        case "RoL":
                            // RoL moves the leading digit to the end, and RoR moves the last digit
                            // to the front. Example with wordLength 8: 10000001 (129) becomes
                            // 00000011 (3) by RoL and 11000000 (192) by RoR.
                            argumentb2 = argumentb2.Substring(1) + argumentb2.Substring(0, 1);
                            break;

                        case "RoR":
                            argumentb2 = argumentb2.Substring(wordLength-1) + argumentb2.Substring(0, wordLength-1);
                            break;
                    }
                    argument = System.Convert.ToUInt64(argumentb2, 2);
                    break;
            }
            return argument;
        }

        /// <summary>
        /// Statistics over stored values; an empty list divides by zero, and for μ and r.m.s. that
        /// throws into a divide-by-zero message because those use integer division.
        /// </summary>
        public static UInt64 MemoryFunction(string function, List<UInt64>memory)
        {
            UInt64 result=0;
            // n is the number of stored values, and every statistic walks memory[0] to memory[n −
            // 1].
            UInt32 n = Convert.ToUInt32(memory.Count);
            double avg=0;
            double sum=0;
            switch (function)
            {
                case "μ":
                    for (int i = 0; i < n; i++)
                        result += memory[i];
                    try
                    {
                        result = result / n;
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.DivideByZero);
                    }
                    break;

                case "r.m.s.":
                    for (int i = 0; i < n; i++)
                        result += memory[i]*memory[i];
                    try
                    {
                        // The sum of squares is divided as an integer before the square root, so
                        // [1, 2] gives 5 / 2 = 2 and then 1.
                        result = Convert.ToUInt64(Math.Sqrt(result / n));
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.DivideByZero);
                    }
                    break;

                // σ and σ² divide the squared deviations by n, while s and s² divide by n − 1.
                // Example: [2, 4, 4, 4, 5, 5, 7, 9] has mean 5 and squared deviations summing to
                // 32, so σ² = 4 and σ = 2. s² = 32 / 7 ≈ 4.57 rounds to 5, and s ≈ 2.14 rounds to
                // 2.
                case "σ":
                    for (int i = 0; i < n; i++)
                        avg += memory[i];
                    avg /= n;
                    for (int i = 0; i < n; i++)
                        sum += Math.Pow(memory[i] - avg, 2);
                    result=Convert.ToUInt64(Math.Sqrt(sum/n));
                    break;

                case "σ²":
                    for (int i = 0; i < n; i++)
                        avg += memory[i];
                    avg /= n;
                    for (int i = 0; i < n; i++)
                        sum += Math.Pow(memory[i] - avg, 2);
                    result = Convert.ToUInt64(sum / n);
                    break;

                case "s":
                    for (int i = 0; i < n; i++)
                        avg += memory[i];
                    avg /= n;
                    for (int i = 0; i < n; i++)
                        sum += Math.Pow(memory[i] - avg, 2);
                    try
                    {
                        // With one value, both the sum and n − 1 are 0, so the quotient is NaN.
                        // Convert then throws, and the divide-by-zero message appears.
                        result = Convert.ToUInt64(Math.Sqrt(sum / (n - 1)));
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.DivideByZero);
                    }
                    break;

                case "s²":
                    for (int i = 0; i < n; i++)
                        avg += memory[i];
                    avg /= n;
                    for (int i = 0; i < n; i++)
                        sum += Math.Pow(memory[i] - avg, 2);
                    try
                    {
                        result = Convert.ToUInt64(sum / (n - 1));
                    }
                    catch
                    {
                        result = 0;
                        MessageBox.Show(MathResources.DivideByZero);
                    }
                    break;

                case "N":
                    result = n;
                    break;
       
                case "N-1":
                    result = n-1;
                    break;

                case "∑x":
                    for (int i = 0; i < n; i++)
                        result += memory[i];
                    break;

                case "∑x²":
                    for (int i = 0; i < n; i++)
                        result += memory[i]*memory[i];
                    break;

                case "med":
                    // An empty list shows the message and returns the initial 0.
                    if (n == 0)
                    {
                        MessageBox.Show(MathResources.Undefined);
                        break;
                    }
                    // Sort reorders the caller's list in place, so the stored values stay sorted
                    // afterwards.
                    memory.Sort();
                    // An even count averages the two middle values with integer division, so [1,
                    // 2, 3, 10] gives (2 + 3) / 2 = 2. An odd count takes the middle value, so [1,
                    // 5, 9] gives 5.
                    if (2 * (n / 2) == n)
                        result = (memory[Convert.ToInt32(n) / 2 - 1] + memory[Convert.ToInt32(n) / 2]) / 2;
                    else
                        result = memory[Convert.ToInt32(n) / 2];
                    break;
            }
            return result;
        }
        /// <summary>
        /// Recursive product n × (n − 1) × … × 2, with 0 and 1 both giving 1, so 5 gives 120.
        /// </summary>
        private static UInt64 Factorial(UInt64 n)
        {
            if (n > 1)
                return n * Factorial(n - 1);
            else
                return 1;
        }

        /// <summary>
        /// The y &lt; 1 branch can only be taken when y is 0, which returns earlier, so the integer
        /// squaring path is the one used; results beyond UInt64 throw into the out-of-range
        /// message.
        /// </summary>
        private static UInt64 Pow(UInt64 x, UInt64 y)
        {
            // Any base to the power 0 returns 1, including 0 to the power 0.
            if (y == 0)
                return 1;
            else
            {
                try
                {
                    if (y<1 && 1/y % 2 != 0 && x<0)
                        return Convert.ToUInt64(-Math.Pow(x, y));
                    else
                    {
                        // Exponentiation by squaring: p takes in b for each set bit of e, while b
                        // squares at every step. Example 3⁵ with e = 101: p = 3 and b = 9, then b
                        // = 81, then p = 243.
                        UInt64 p = 1, b = x, e = y;
                        while (e > 0)
                        {
                            if ((e & 1) == 1)
                                p = checked(p * b);
                            e >>= 1;
                            // Skipping the last squaring stops a checked overflow from firing when
                            // p already fits. For 2³² the final b would be 2⁶⁴, which would throw
                            // even though the answer fits.
                            if (e > 0)
                                b = checked(b * b);
                        }
                        return p;
                    }
                }
                catch
                {
                    MessageBox.Show(MathResources.OutOfScope);
                    return 0;
                }
            }
        }
    }
}
