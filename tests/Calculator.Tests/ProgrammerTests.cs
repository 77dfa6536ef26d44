/*
 * Exercises the programmer calculators through the phone's gestures. Each theory runs once signed
 * and once unsigned. It checks the decimal, hex, octal and binary displays, operations and their
 * error boxes, the bit and ASCII keys, memory statistics, the clipboard, swapped function keys,
 * clear and undo, history, and what survives a restart. The facts at the end call IntFunctions and
 * UIntFunctions directly for rotations, shifts and integer statistics. Every test starts from the
 * fresh install that PhoneTest launches, and Open must run before any key is tapped.
 */
using System.Collections.Generic;
using MathLibrary;
using Xunit;

namespace Calculator.Tests
{
    /// <summary>
    /// The programmer calculators: Programmer (signed) and UProgrammer (unsigned), their history
    /// pages and their settings tab. A theory's flag says which calculator it runs in.
    /// </summary>
    public class ProgrammerTests : PhoneTest
    {
        /// <summary>Opens the programmer tile, first unchecking signed in its settings tab for the unsigned one.</summary>
        void Open(bool signed)
        {
            OpenFromHub("programmer");
            // A fresh install opens the signed calculator, as the −128 → 127 range in the
            // word-size test shows. The unsigned one is reached by clearing the check box.
            if (!signed)
            {
                Tap("settings", "signedCheckBox");
                Assert.Null(Phone.Back());
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void EntryInOneBaseShowsInAllFourDisplays(bool signed)
        {
            Open(signed);
            // 255 is 0xff, 0o377 and 1111 1111. The binary display groups bits in fours.
            Tap("2", "5", "5");
            Assert.Equal("ff", Shown("hexDisplay"));
            Assert.Equal("377", Shown("octDisplay"));
            Assert.Equal("1111 1111", Shown("binDisplay"));

            // Once the base is hex, A is appended to ff, and 0xffa = 4090. The hex display groups
            // digits in pairs from the right.
            Tap("HEX", "A");
            Assert.Equal("4,090", Shown("display"));
            Assert.Equal("f fa", Shown("hexDisplay"));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void OperationsEvaluateAndDivisionByZeroShowsABox(bool signed)
        {
            Open(signed);
            // 12 And 10 = 1100 & 1010 = 1000, which is 8.
            Tap("1", "2", "And", "1", "0", "=");
            Assert.Equal("8", Shown("display"));
            Tap("9", "×", "(", "2", "+", "1", ")", "=");
            Assert.Equal("27", Shown("display"));
            // A '+' straight after '×' takes its place. The pending 8 − 2 is worked out to 6, and
            // the following "1 =" gives 6 + 1 = 7.
            Tap("8", "-", "2", "×", "+");
            Assert.Equal("6", Shown("display"));
            Tap("1", "=");
            Assert.Equal("7", Shown("display"));

            // Answering the division-by-zero box leaves 0 on the display.
            Tap("7", "÷", "0", "=");
            Assert.Contains("Division by zero", Shown("box"));
            Assert.Null(Phone.Answer(0));
            Assert.Equal("0", Shown("display"));

            // 3³⁹ = 4,052,555,153,018,976,267. This is about 4.05 × 10¹⁸, which is still below the
            // signed 64-bit limit of about 9.22 × 10¹⁸, so both calculators show it whole.
            Tap("3", "fn", "xⁿ", "3", "9", "=");
            Assert.Equal("4,052,555,153,018,976,267", Shown("display"));
            Tap("7", "0", "fn", "ⁿCᵣ", "2", "=");
            Assert.Contains("Error", Shown("box"));
            Assert.Null(Phone.Answer(0));
            // 20! ≈ 2.43 × 10¹⁸ is the largest factorial that fits 64 bits. 21! ≈ 5.1 × 10¹⁹ does
            // not fit, so 21 brings up the range box.
            Tap("2", "1", "fn", "n!");
            Assert.Contains("Must be between 0 and 20!", Shown("box"));
            Assert.Null(Phone.Answer(0));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void TappingABitFlipsIt(bool signed)
        {
            Open(signed);
            // Setting bits 0 and 3 gives 1 + 8 = 9. Tapping b03 again clears that bit and leaves
            // binary 1.
            Tap("bits", "b00", "b03");
            Assert.Equal("9", Shown("display"));
            Tap("b03");
            Assert.Equal("1", Shown("binDisplay"));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void AsciiKeysAndTypedTextEnterCharacterCodes(bool signed)
        {
            Open(signed);
            // 'A' is 0x41. After switching to the extended set, 'ÿ' is 0xff and is appended as a
            // second byte.
            Tap("ascii", "A");
            Assert.Equal("41", Shown("hexDisplay"));
            Tap("extendedRadioButton", "ÿ");
            Assert.Equal("41 ff", Shown("hexDisplay"));

            // Typing into the text box replaces the whole value, one byte per character: 'H' 0x48,
            // 'i' 0x69, '!' 0x21.
            Assert.Null(Phone.Type("asciiTextBox", "Hÿ"));
            Assert.Equal("48 ff", Shown("hexDisplay"));
            Assert.Null(Phone.Type("asciiTextBox", "Hi"));
            Assert.Equal("48 69", Shown("hexDisplay"));
            Assert.Null(Phone.Type("asciiTextBox", "Hi!"));
            Assert.Equal("48 69 21", Shown("hexDisplay"));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void MemoryKeepsValuesAndGivesStatistics(bool signed)
        {
            Open(signed);
            // This stores 5, 3 and 10 in memory. Their mean is 18 / 3 = 6.
            Tap("5", "mem", "add", "mem", "clear", "3", "mem", "add", "mem", "clear", "1", "0", "mem", "add");
            Tap("μ");
            Assert.Equal("6", Shown("display"));
            // Sample standard deviation: the deviations −1, −3 and 4 square to 1 + 9 + 16 = 26.
            // Dividing by 2 gives 13, and √13 ≈ 3.61 is shown as the integer 4.
            Tap("mem", "mem", "s");
            Assert.Equal("4", Shown("display"));

            // The memory list is expected to come back after a quit and relaunch.
            Restart();
            OpenFromHub("programmer");
            Tap("mem");
            Assert.Equal("[5 | 3 | 10]", Shown("memoryMultiselectList"));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void CopyFromADisplayAndPasteWhatFitsTheWord(bool signed)
        {
            Open(signed);
            Tap("2", "5", "5");
            // Holding the hex display copies its own text, "ff". Holding the binary display pastes
            // that text, and the value comes back as 255.
            Assert.Null(Phone.Hold("hexDisplay"));
            Tap("copy");
            Assert.Equal("ff", Phone.ClipboardText);
            Tap("clear");
            Assert.Null(Phone.Hold("binDisplay"));
            Tap("paste");
            Assert.Equal("255", Shown("display"));

            Tap("settings");
            // Picker index 3 is the 8-bit word. A signed 8-bit word tops out at 127, so 0xff no
            // longer fits and paste is disabled; the unsigned word still holds 255.
            Assert.Null(Phone.Select("wordSize", 3));
            Assert.Null(Phone.Back());
            Assert.Null(Phone.Hold("display"));
            Assert.Equal(signed ? "copy | (disabled) paste" : "copy | paste", Shown("menu"));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void FunctionKeysSwapKeepAndReset(bool signed)
        {
            Open(signed);
            // Holding one function key and then tapping another swaps the two, so f00 and f13
            // trade Not and RoL.
            Assert.Null(Phone.Hold("f00"));
            Tap("f13");
            Assert.Equal("Not", Shown("f00"));
            Assert.Equal("RoL", Shown("f13"));

            Restart();
            OpenFromHub("programmer");
            Assert.Equal("Not", Shown("f00"));
            // The reset asks for confirmation, and answering with button 0 restores the default
            // layout.
            Tap("settings", "reset function keys");
            Assert.Null(Phone.Answer(0));
            Assert.Null(Phone.Back());
            Assert.Equal("RoL", Shown("f00"));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void ClearKeysUndoAndStateAfterARestart(bool signed)
        {
            Open(signed);
            // Undo from the display menu takes back "=". The history keeps "123 +" and the display
            // shows 4 again.
            Tap("1", "2", "3", "+", "4", "=", "display", "undo");
            Assert.Equal(" 123 +", Shown("history"));
            Assert.Equal("4", Shown("display"));
            Tap("CE");
            Assert.Equal("0", Shown("display"));

            // Starting from hex 10a, the clearForward step leaves a. Typing 1 and then
            // clearBackward also ends on a.
            Tap("HEX", "1", "0", "A", "display", "clearForward", "display");
            Assert.Equal("a", Shown("hexDisplay"));
            Tap("1", "display", "clearBackward", "display");
            Assert.Equal("a", Shown("hexDisplay"));

            // The pending "123 +" and the hex a come back after the restart, and "=" gives 123 +
            // 10 = 133.
            Restart();
            OpenFromHub("programmer");
            Assert.Equal("a", Shown("hexDisplay"));
            Tap("=");
            Assert.Equal("133", Shown("display"));
        }

        [Fact]
        public void WordSizeWrapsAndUncheckingSignedOpensTheUnsignedCalculator()
        {
            OpenFromHub("programmer");
            Tap("settings");
            // Index 3 selects the 8-bit word, whose signed range is −128 → 127.
            Assert.Null(Phone.Select("wordSize", 3));
            Assert.Equal("-128 → 127", Shown("rangeTextBlock"));
            Assert.Null(Phone.Back());
            // 12² = 144 does not fit, so it wraps to 144 − 256 = −112.
            Tap("1", "2", "shift", "x²");
            Assert.Equal("-112", Shown("display"));
            // 6! = 720, and 720 − 2 × 256 = 208. Read as signed, that is 208 − 256 = −48.
            Tap("6", "shift", "n!");
            Assert.Equal("-48", Shown("display"));
            Tap("1", "2", "7", "+", "1", "=");
            Assert.Equal("-128", Shown("display"));
            // −128 has no positive counterpart in 8 bits. Negating it gives 128, which wraps back
            // to −128.
            Tap("±");
            Assert.Equal("-128", Shown("display"));

            // Clearing signed switches to the unsigned calculator and keeps the 8-bit word, now 0
            // → 255.
            Tap("settings", "signedCheckBox");
            Assert.Equal("0 → 255", Shown("rangeTextBlock"));
            Assert.Null(Phone.Back());
            // 255 + 1 = 256 wraps to 0.
            Tap("2", "5", "5", "+", "1", "=");
            Assert.Equal("0", Shown("display"));
            // 20² = 400, and 400 − 256 = 144.
            Tap("2", "0", "shift", "x²");
            Assert.Equal("144", Shown("display"));
            // In the unsigned word, 720 keeps its low byte, 208, without a sign.
            Tap("6", "shift", "n!");
            Assert.Equal("208", Shown("display"));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void PrecedenceAndGroupingCanBeTurnedOff(bool signed)
        {
            Open(signed);
            // Both boxes start checked, as the grouped "4,090" and the precedence of × elsewhere
            // show, so these taps turn both off.
            Tap("settings", "opPrecCheckBox", "digGroupCheckBox");
            Assert.Null(Phone.Back());
            // Taken left to right: (1000 + 3) × 4 = 4012, shown with no group separator.
            Tap("1", "0", "0", "0", "+", "3", "×", "4", "=");
            Assert.Equal("4012", Shown("display"));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void HistoryReusesCopiesAndDeletes(bool signed)
        {
            Open(signed);
            // The history page lists the newest entry first.
            Tap("5", "+", "3", "=", "2", "×", "5", "=", "recent");
            Assert.Equal("[2 × 5 = 10 | 5 + 3 = 8]", Shown("historyListBox"));
            Tap("5 + 3 = 8");
            Assert.Equal("8", Shown("display"));

            Tap("recent");
            Assert.Null(Phone.Hold("2 × 5 = 10"));
            Tap("copy");
            Assert.Equal("2 × 5 = 10", Phone.ClipboardText);
            Assert.Null(Phone.Hold("2 × 5 = 10"));
            // The first delete comes from the held entry's menu. The second is the app bar's
            // delete-all, which asks for confirmation.
            Tap("delete");
            Assert.Equal("[5 + 3 = 8]", Shown("historyListBox"));
            Tap("delete");
            Assert.Null(Phone.Answer(0));
            Assert.Equal("no history", Shown("noHistory"));
            DeleteTheLastHistoryEntry("1 + 1 = 2");
        }

        [Fact]
        public void RotationsTurnOnlyTheWordsBits()
        {
            // −128 is 1000 0000 in 8 bits. Rotating right gives 0100 0000, which is 64.
            Assert.Equal(64, IntMath.CheckWordSize(IntFunctions.PreFunction("RoR", -128, 8), 8));
            // −65 is 1011 1111 in 8 bits. Rotating left moves the top 1 to bit 0, giving 0111
            // 1111, which is 127.
            Assert.Equal(127, IntMath.CheckWordSize(IntFunctions.PreFunction("RoL", -65, 8), 8));
            // In a 64-bit word, rotating 1 right lands it on the sign bit, which is long.MinValue.
            Assert.Equal(long.MinValue, IntFunctions.PreFunction("RoR", 1, 64));
            // 0x81 is 1000 0001. Rotated left within 8 bits it becomes 0000 0011, which is 3.
            Assert.Equal(3UL, UIntFunctions.PreFunction("RoL", 0x81, 8));
            Assert.Equal(0x8000UL, UIntFunctions.PreFunction("RoR", 1, 16));
        }

        [Fact]
        public void ShiftsTurnANegativeCountRoundAndFillWithZeros()
        {
            // A negative count shifts the other way: ShL by −1 turns 5 into 2, and ShR by −1 turns
            // 5 into 10.
            Assert.Equal(2, IntFunctions.Operation("ShL", 5, -1, 64));
            Assert.Equal(10, IntFunctions.Operation("ShR", 5, -1, 64));
            Assert.Equal(5, IntFunctions.Operation("ShL", 5, 0, 64));
            // −1 is all ones. A right shift by 60 fills the top with zeros and leaves only the low
            // 4 bits, which is 15.
            Assert.Equal(15, IntFunctions.Operation("ShR", -1, 60, 64));
            // Zero-filling 1000 0000 gives 0100 0000 = 64, where a sign-filling shift would give
            // −64.
            Assert.Equal(64, IntMath.CheckWordSize(IntFunctions.Operation("ShR", -128, 1, 8), 8));
        }

        [Fact]
        public void StatisticsRoundToIntegers()
        {
            var values = new List<long> { 5, 3, 10 };
            // With the deviations of 5, 3 and 10 from their mean squaring to 26: σ² = 26 / 3 ≈
            // 8.67, shown as 9, and s² = 26 / 2 = 13.
            Assert.Equal(6, IntFunctions.MemoryFunction("μ", values));
            Assert.Equal(9, IntFunctions.MemoryFunction("σ²", values));
            Assert.Equal(13, IntFunctions.MemoryFunction("s²", values));
            Assert.Equal(5, IntFunctions.MemoryFunction("med", values));
            // The median of 1, 2, 3 and 4 is 2.5, and in integers it comes out as 2.
            Assert.Equal(2, IntFunctions.MemoryFunction("med", new List<long> { 4, 1, 3, 2 }));

            var unsigned = new List<ulong> { 5, 3, 10 };
            Assert.Equal(6UL, UIntFunctions.MemoryFunction("μ", unsigned));
            // √13 ≈ 3.61 is given as 4.
            Assert.Equal(4UL, UIntFunctions.MemoryFunction("s", unsigned));
            Assert.Equal(5UL, UIntFunctions.MemoryFunction("med", unsigned));
        }
    }
}
