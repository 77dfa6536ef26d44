/*
 * Checks the text helpers of the calculator library. NumberToString turns a double into display
 * text from a mode name, a count of decimal places and a flag that drops trailing zeros.
 * SetDigitGrouping puts the culture's group separator into the integer part of such text. The
 * culture is fixed to en-GB so that the separators in the expected text are the same on every
 * machine.
 */
using System.Globalization;
using CalculatorLibrary;
using Xunit;

namespace Calculator.Tests
{
    public class FormatRulesTests
    {
        static readonly CultureInfo EnGb = new CultureInfo("en-GB");

        [Fact]
        public void NumberToStringFollowsTheDisplayMode()
        {
            Assert.Equal("3.33", Methods.NumberToString(10.0 / 3, "Fixed point", 2, false));
            Assert.Equal("2.50", Methods.NumberToString(2.5, "Fixed point", 2, false));
            // The final true drops trailing zeros, so the 2.50 from the line above becomes 2.5.
            Assert.Equal("2.5", Methods.NumberToString(2.5, "Fixed point", 2, true));
            Assert.Equal("1.23E+3", Methods.NumberToString(1234, "Scientific", 2, false));
            Assert.Equal("12.345E+3", Methods.NumberToString(12345, "Engineering", 3, false));
            // Auto mode does not use the places argument here: 1/3 still shows fourteen threes,
            // not three digits.
            Assert.Equal("0.33333333333333", Methods.NumberToString(1.0 / 3, "Auto", 3, false));
            Assert.Equal("Infinity", Methods.NumberToString(double.PositiveInfinity, "Fixed point", 2, false));
        }

        [Fact]
        public void FixedDigitsStopAtFifteenSignificantDigitsAsOnThePhone()
        {
            // Three integer digits plus fourteen places make seventeen digits. Only the first
            // fifteen are significant, and the expected text is zero beyond them, so the binary
            // rounding error in 123.4 never appears.
            Assert.Equal("123.40000000000000", Methods.NumberToString(123.4, "Fixed point", 14, false));
            Assert.Equal("123.40000000000000E+3", Methods.NumberToString(123400, "Engineering", 14, false));
        }

        [Fact]
        public void DigitGroupingLeavesSignFractionAndExponentAlone()
        {
            Assert.Equal("1,234,567.25", Methods.SetDigitGrouping("1234567.25", true, EnGb));
            Assert.Equal("-123,456", Methods.SetDigitGrouping("-123456", true, EnGb));
            // Only the integer part before the decimal point is grouped; the fraction and the E+10
            // exponent are unchanged.
            Assert.Equal("1,234.5E+10", Methods.SetDigitGrouping("1234.5E+10", true, EnGb));
            Assert.Equal("1234567", Methods.SetDigitGrouping("1234567", false, EnGb));
            // Text containing a space, such as a mixed fraction, is expected back unchanged.
            Assert.Equal("1 3/4", Methods.SetDigitGrouping("1 3/4", true, EnGb));
            // Under de-DE the roles swap. The input's '.' is read as the decimal point, the groups
            // are separated by '.', and ',' separates the fraction.
            Assert.Equal("1.234.567,5", Methods.SetDigitGrouping("1234567.5", true, new CultureInfo("de-DE")));
        }
    }
}
