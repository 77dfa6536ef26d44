/*
 * Drives the Basic calculator through tapped keys and reads back what is shown, covering chaining,
 * percent, tax, clearing, memory, the clipboard, history and settings. The settings helper checks
 * that the settings page is open before its gestures run and returns to the calculator afterwards.
 * The last two tests call the memory entry type and the decimal-places converter directly.
 */
using System;
using System.Globalization;
using CalculatorLibrary;
using TranslationLibrary;
using Xunit;

namespace Calculator.Tests
{
    /// <summary>The Basic calculator, its history page and its settings tab.</summary>
    public class BasicTests : PhoneTest
    {
        /// <summary>Opens the settings tab, runs the gestures there, and goes back to the calculator.</summary>
        void InSettings(Action gestures)
        {
            Tap("settings");
            // The first line of the shown screen is the page name with '=' decoration around it,
            // and the trims strip that decoration.
            Assert.Equal("SettingsPage", Phone.Show().Split('\n')[0].Trim('=', ' ', '\r'));
            gestures();
            Assert.Null(Phone.Back());
        }

        /// <summary>Types a tax rate, then taps elsewhere so that the box loses the focus.</summary>
        void TypeTax(string text)
        {
            Assert.Null(Phone.Type("taxTextBox", text));
            // The box applies its entry only when it loses the focus, so tapping another control
            // commits the typed rate.
            Tap("displayMode");
        }

        [Fact]
        public void DigitsPointAndSignMakeTheNumber()
        {
            // Reading of ± comes last, so the sign applies to the whole 1234.5. Trailing zeros
            // that were typed stay visible, as the second check shows.
            Tap("1", "2", "3", "4", ".", "5", "±");
            Assert.Equal("-1,234.5", Shown("display"));
            Tap("±", "0", "0");
            Assert.Equal("1,234.500", Shown("display"));
        }

        [Fact]
        public void ChainFollowsOperatorPrecedenceUnlessItIsOff()
        {
            Tap("2", "+", "3", "×", "4", "=");
            Assert.Equal("14", Shown("display"));
            Assert.Equal(" 2 + 3 × 4 =", Shown("history"));

            // A weaker operator in place of a stronger one lets what came before be reduced.
            Tap("8", "-", "2", "×", "+");
            // Replacing × with + reduces 8 - 2 to 6 at once. Picking × again then shows that
            // reduced part in brackets.
            Assert.Equal("6", Shown("display"));
            Tap("×");
            Assert.Equal(" (8 - 2) ×", Shown("history"));
            Tap("+", "1", "=");
            Assert.Equal("7", Shown("display"));

            // Unticking precedence makes the chain run left to right: (2 + 3) × 4 = 20 instead of
            // 14.
            InSettings(() => Tap("opPrecCheckBox"));
            Tap("2", "+", "3", "×", "4", "=");
            Assert.Equal("20", Shown("display"));
        }

        [Fact]
        public void PercentTakesTheLastOperandOrTheLastAnswer()
        {
            // With a pending 50 +, typing 10% gives 10% of 50, which is 5, and = then gives 55.
            // With no pending operator, 10% takes 10% of the last answer 55, which is 5.5.
            Tap("5", "0", "+", "1", "0", "%");
            Assert.Equal("5", Shown("display"));
            Tap("=");
            Assert.Equal("55", Shown("display"));
            Tap("1", "0", "%");
            Assert.Equal("5.5", Shown("display"));
        }

        [Fact]
        public void TaxIsAddedAndRemovedAtTheRateOfTheSettingsTab()
        {
            // The default rate of 20 turns 100 into 120 and shows the 20 added.
            Tap("1", "0", "0", "+tax");
            Assert.Equal("120", Shown("display"));
            Assert.Equal("tax = 20", Shown("taxTextBlock").Trim());
            Tap("-tax");
            Assert.Equal("100", Shown("display"));

            InSettings(() => TypeTax("10"));
            Tap("C", "1", "0", "0", "+tax");
            Assert.Equal("110", Shown("display"));
        }

        [Fact]
        public void ClearKeysAndUndo()
        {
            // After tapping the display, clearForward drops the first digit of 1234 and
            // clearBackward drops the last, leaving 23.
            Tap("1", "2", "3", "4", "display", "clearForward", "clearBackward");
            Assert.Equal("23", Shown("display"));
            Tap("clearError");
            Assert.Equal("0", Shown("display"));

            // Undo returns to the state before =, with 3 as the entry and " 2 +" still pending.
            Tap("2", "+", "3", "=", "display", "undo");
            Assert.Equal("3", Shown("display"));
            Assert.Equal(" 2 +", Shown("history"));
            Tap("display", "C");
            Assert.Equal("0", Shown("display"));
            Assert.Equal("", Shown("history"));
        }

        [Fact]
        public void RemovingADigitLeavesANumberThatParses()
        {
            // Zeros left in front are dropped, except the one before the point.
            Tap("1", "0", "0", "5", "display", "clearForward");
            Assert.Equal("5", Shown("display"));
            Tap("clearError", "0", ".", "0", "5", "display", "clearForward", "display", "+", "1", "=");
            Assert.Equal("1.05", Shown("display"));
            // A lone sign is no number: it becomes 0.
            Tap("5", "±", "display", "clearBackward");
            Assert.Equal("0", Shown("display"));
        }

        [Fact]
        public void MemoryStoresRecallsSortsDeletesAndClears()
        {
            // Memory entries are listed in the order they are added. M subtract stores the negated
            // entry, so 2 becomes -2.
            Tap("1", "0", "M", "add", "M", "C", "9", "M", "add", "M", "C", "2", "M", "subtract");
            Assert.Equal("[10 | 9 | -2]", Shown("memoryMultiselectList"));
            Tap("sort ascending");
            Assert.Equal("[-2 | 9 | 10]", Shown("memoryMultiselectList"));
            Tap("sort descending");
            Assert.Equal("[10 | 9 | -2]", Shown("memoryMultiselectList"));

            Tap("9");
            Assert.Equal("9", Shown("display"));
            // Typing a digit closes the memory list.
            Assert.Null(Shown("memoryMultiselectList"));

            Tap("M", "select");
            // Entries are deleted in two ways: by selecting index 2 (-2) in select mode, or
            // through the hold menu of an entry.
            Assert.Null(Phone.Select("memoryMultiselectList", 2));
            Tap("delete");
            Assert.Equal("[10 | 9]", Shown("memoryMultiselectList"));
            Assert.Null(Phone.Hold("10"));
            Tap("delete");
            Assert.Equal("[9]", Shown("memoryMultiselectList"));

            Restart();
            Tap("M");
            Assert.Equal("[9]", Shown("memoryMultiselectList"));
            Tap("clear memory");
            Assert.Equal("[]", Shown("memoryMultiselectList"));

            // Add with an entry selected adds the shown 1000 to it, giving 2,000.
            Tap("M", "1", "0", "0", "0", "M", "add", "select");
            Assert.Null(Phone.Select("memoryMultiselectList", 0));
            Tap("add");
            Assert.Equal("[2,000]", Shown("memoryMultiselectList"));
        }

        [Fact]
        public void DisplayIsCopiedAndPastedThroughItsHoldMenu()
        {
            Tap("1", "2", "3", "4", "5");
            // The copy keeps the group separator, and pasting it back still parses as 12,345.
            Assert.Null(Phone.Hold("display"));
            Tap("copy");
            Assert.Equal("12,345", Phone.ClipboardText);
            Tap("C");
            Assert.Null(Phone.Hold("display"));
            Tap("paste");
            Tap("+", "1", "=");
            Assert.Equal("12,346", Shown("display"));
        }

        [Fact]
        public void StateAndHistoryComeBackAfterARestart()
        {
            Tap("9", "×", "9", "=", "2", "+", "3");
            Restart();
            Assert.Equal("3", Shown("display"));
            Assert.Equal(" 2 +", Shown("history"));
            Tap("=");
            Assert.Equal("5", Shown("display"));
            // Completed calculations are listed newest first.
            Tap("recent");
            Assert.Equal("[2 + 3 = 5 | 9 × 9 = 81]", Shown("historyListBox"));
        }

        [Fact]
        public void HistoryPageReusesCopiesAndDeletes()
        {
            Tap("recent");
            Assert.Equal("no history", Shown("noHistory"));
            Assert.Null(Phone.Back());

            Tap("9", "×", "9", "=", "2", "+", "3", "=", "1", "+", "recent");
            Assert.Equal("[2 + 3 = 5 | 9 × 9 = 81]", Shown("historyListBox"));
            // Tapping an entry puts its result on the display, where it becomes the first operand
            // of the pending 1 +, so = gives 82.
            Tap("9 × 9 = 81");
            Assert.Equal("81", Shown("display"));
            Tap("=");
            Assert.Equal("82", Shown("display"));

            Tap("recent");
            Assert.Null(Phone.Hold("2 + 3 = 5"));
            Tap("copy");
            Assert.Equal("2 + 3 = 5", Phone.ClipboardText);
            Assert.Null(Phone.Hold("2 + 3 = 5"));
            Tap("delete");
            Assert.Equal("[1 + 81 = 82 | 9 × 9 = 81]", Shown("historyListBox"));
            Tap("delete");
            // Deleting all asks first. Answer 1 cancels and keeps the list, and answer 0 confirms
            // and empties it without touching the display.
            Assert.Null(Phone.Answer(1));
            Assert.Equal("[1 + 81 = 82 | 9 × 9 = 81]", Shown("historyListBox"));
            Tap("delete");
            Assert.Null(Phone.Answer(0));
            Assert.Equal("no history", Shown("noHistory"));
            Assert.Null(Phone.Back());
            Assert.Equal("82", Shown("display"));

            Tap("recent");
            Assert.Equal("[]", Shown("historyListBox"));
            DeleteTheLastHistoryEntry("1 + 1 = 2");
        }

        [Fact]
        public void DisplaySettingsFormatTheResults()
        {
            Tap("1", "2", "3", "4", "5", "6", "7");
            Assert.Equal("1,234,567", Shown("display"));

            InSettings(() =>
            {
                // The slider stays hidden until display mode 1 is selected. Two places give 3.33
                // for 10 ÷ 3, and unticking grouping shows 308641.75 without commas.
                Assert.Null(Shown("decPlacesSlider"));
                Assert.Null(Phone.Select("displayMode", 1));
                Assert.Null(Phone.Select("decPlacesSlider", 2));
                Assert.Equal("two", Shown("decPlacesTextBlock"));
                Tap("digGroupCheckBox");
            });
            Tap("C", "1", "0", "÷", "3", "=");
            Assert.Equal("3.33", Shown("display"));
            Tap("1", "2", "3", "4", "5", "6", "7", "÷", "4", "=");
            Assert.Equal("308641.75", Shown("display"));

            // Ticking this box drops trailing zeros, so 10 ÷ 4 shows 2.5 rather than 2.50.
            InSettings(() => Tap("removeZerosCheckBox"));
            Tap("1", "0", "÷", "4", "=");
            Assert.Equal("2.5", Shown("display"));
        }

        [Fact]
        public void TaxBoxTidiesItsEntryAndRefusesABadOne()
        {
            Tap("settings");
            Assert.Equal("20", Shown("taxTextBox"));
            // The sign and the leading zeros are dropped, and the comma is taken as the point,
            // giving 7.5. A bare point gains a leading 0, and an empty entry becomes 0.
            TypeTax("-007,50");
            Assert.Equal("7.5", Shown("taxTextBox"));
            TypeTax(".5");
            Assert.Equal("0.5", Shown("taxTextBox"));
            TypeTax("");
            Assert.Equal("0", Shown("taxTextBox"));

            TypeTax("7.5");
            // An entry with two points cannot be read, so leaving the box raises an error box.
            // After it is dismissed, the last good rate of 7.5 is kept, and 200 plus 7.5% gives
            // 215.
            Assert.Null(Phone.Type("taxTextBox", "1..2"));
            Assert.Null(Phone.Tap("displayMode"));
            Assert.Contains("Error", Phone.Show());
            Assert.Null(Phone.Answer(0));
            Assert.Equal("7.5", Shown("taxTextBox"));

            Assert.Null(Phone.Back());
            Tap("2", "0", "0", "+tax");
            Assert.Equal("215", Shown("display"));
        }

        [Fact]
        public void MemoryEntriesCompareByValueOnly()
        {
            var nine = new DoubleMemory(9, "9");
            // Only the numeric value is compared, so the labels "9" and "nine" tie. A null entry
            // sorts first (result 1), and a value that is not a memory entry throws.
            Assert.True(nine.CompareTo(new DoubleMemory(10, "10")) < 0);
            Assert.Equal(0, nine.CompareTo(new DoubleMemory(9, "nine")));
            Assert.Equal(1, nine.CompareTo(null));
            Assert.Throws<ArgumentException>(() => nine.CompareTo(9.0));
        }

        [Fact]
        public void DecimalPlacesReadAsAWordFromZeroToFourteen()
        {
            var converter = new DecPlacesConverter();
            Func<object, object> word = v => converter.Convert(v, typeof(string), null, CultureInfo.CurrentCulture);
            // Values from 0 to 14 read as words. Anything outside that range, or null, falls back
            // to "three", and the converter cannot convert back.
            Assert.Equal("zero", word(0.0));
            Assert.Equal("fourteen", word(14.0));
            Assert.Equal("three", word(15.0));
            Assert.Equal("three", word(-1.0));
            Assert.Equal("three", word(null));
            Assert.Throws<NotSupportedException>(() => converter.ConvertBack("two", typeof(double), null, CultureInfo.CurrentCulture));
        }
    }
}
