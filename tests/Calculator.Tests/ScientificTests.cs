/*
 * Exercises the scientific calculator through the phone's gestures. Areas covered are number entry
 * with exponents, fractions and degrees-minutes-seconds, brackets and the order of operators, the
 * function pad, angle units, constants and favourites, memory statistics, swapped keys, clearing
 * and undo, the clipboard, restarts, history and display settings. The constructor opens the
 * calculator on top of the fresh install that PhoneTest launches, so every test begins on its
 * keypad. The final facts call DoubleFunctions, DoubleMath, Methods and Constants directly for
 * domains, edge values and operator comparison.
 */
using System.Collections.Generic;
using System.Linq;
using CalculatorLibrary;
using MathLibrary;
using Xunit;

namespace Calculator.Tests
{
    /// <summary>The scientific calculator, opened from the hub, with its history page and settings tab.</summary>
    public class ScientificTests : PhoneTest
    {
        public ScientificTests()
        {
            // This runs after the base constructor has wiped the store and launched the app.
            OpenFromHub("scientific");
        }

        /// <summary>Opens the function pad with the shift key and taps one of its keys.</summary>
        void Fn(string key)
        {
            Tap("fn", key);
        }

        [Fact]
        public void NumbersTakeAnExponentAFractionOrDegreesMinutesSeconds()
        {
            // 1.5 EXP 3 is 1.5 × 10³ = 1,500.
            Tap("1", ".", "5", "EXP", "3", "=");
            Assert.Equal("1,500", Shown("display"));

            // "a b/c" separates the whole part, numerator and denominator: 1 3/4 = 1.75.
            Tap("1", "a b/c", "3", "a b/c", "4");
            Assert.Equal("1 3/4", Shown("display"));
            Tap("=");
            Assert.Equal("1.75", Shown("display"));

            // 12°30'36" = 12 + 30/60 + 36/3600 = 12.51.
            Tap("1", "2");
            Fn("° ' \"");
            Tap("3", "0");
            Fn("° ' \"");
            Tap("3", "6", "=");
            Assert.Equal(" 12°30'36\" =", Shown("history"));
            Assert.Equal("12.51", Shown("display"));
        }

        [Fact]
        public void ExpressionsKeepBracketsAndTwoArgumentOperatorsAndEqualsClosesWhatIsOpen()
        {
            Tap("2", "xⁿ", "1", "0", "=");
            Assert.Equal("1,024", Shown("display"));
            // (−2)⁻² = 1 / 4 = 0.25.
            Tap("2", "±", "xⁿ", "2", "±", "=");
            Assert.Equal("0.25", Shown("display"));

            Tap("(", "2", "+", "3", ")", "×", "4", "=");
            Assert.Equal("20", Shown("display"));

            // As in the programmer calculator, '+' replaces the pending '×', 8 − 2 becomes 6, and
            // then 6 + 1 = 7.
            Tap("8", "-", "2", "×", "+");
            Assert.Equal("6", Shown("display"));
            Tap("1", "=");
            Assert.Equal("7", Shown("display"));

            // mod entered inside the bracket takes 7 as its first argument. "=" closes the open
            // bracket: 2 × (7 mod 3 + 1) = 2 × 2 = 4.
            Tap("2", "×", "(", "7");
            Fn("mod");
            Tap("3", "+", "1", "=");
            Assert.Equal(" 2 × (mod(7, 3) + 1) =", Shown("history"));
            Assert.Equal("4", Shown("display"));
        }

        [Fact]
        public void TheShiftKeyOpensTheFunctionPadWhoseKeysApplyBeforeOrAfterTheirArgument()
        {
            // The pad's n! key sits in slot ff52 and goes away once it is used. 5! = 120.
            Tap("5", "fn");
            Assert.Equal("n!", Shown("ff52"));
            Tap("n!");
            Assert.Null(Shown("ff52"));
            Assert.Equal("120", Shown("display"));

            Tap("=");
            // log₁₀ is tapped before its argument: log₁₀ 1000 = 3.
            Fn("log₁₀");
            Tap("1", "0", "0", "0", "=");
            Assert.Equal("3", Shown("display"));

            // A function tapped after a closed bracket applies to the whole bracket. In the
            // default degrees, sin 30 = 0.5.
            Tap("(", "1", "5", "+", "1", "5", ")", "sin", "=");
            Assert.Equal(" sin(15 + 15) =", Shown("history"));
            Assert.Equal("0.5", Shown("display"));
        }

        [Fact]
        public void TheAngleUnitChangesWhatSinGives()
        {
            Tap("sin", "3", "0", "=");
            Assert.Equal("0.5", Shown("display"));

            // Index 1 picks radians, and sin of 30 radians ≈ −0.988.
            Assert.Null(Phone.Select("degModeListPicker", 1));
            Assert.Equal("RAD", Shown("degModeListPicker"));
            Tap("sin", "3", "0", "=");
            Assert.Equal("-0.98803162409286", Shown("display"));
        }

        [Fact]
        public void PiEAndTheLastAnswerAreKeysOfTheFunctionPad()
        {
            // π/2 × 2 = π, shown to fourteen significant digits.
            Fn("π/2");
            Tap("×", "2", "=");
            Assert.Equal("3.1415926535898", Shown("display"));

            // ans recalls the last result, π, and π + e ≈ 5.8598744820488.
            Fn("ans");
            Tap("+");
            Fn("e");
            Tap("=");
            Assert.Equal(" 3.1415926535898 + e =", Shown("history"));
            Assert.Equal("5.8598744820488", Shown("display"));
        }

        [Fact]
        public void TheDisplayTogglesShowTheSameNumberInAnotherForm()
        {
            // Both forms of 1234.25 show three places here: 1.234E+3 and 1,234.250.
            Tap("1", "2", "3", "4", ".", "2", "5", "=");
            Fn("F↔E");
            Assert.Equal("1.234E+3", Shown("display"));
            Fn("F↔E");
            Assert.Equal("1,234.250", Shown("display"));

            Tap("1", "2", ".", "5", "1", "=");
            // The toggle changes only the display: 12.51 shows as 12°30'36" while the history
            // keeps the decimal.
            Fn("d↔° ' \"");
            Assert.Equal("12°30'36\"", Shown("display"));
            Assert.Equal(" 12.51 =", Shown("history"));
        }

        [Fact]
        public void ConstantsAreInsertedSearchedAndKeptAsFavouritesTheConverterShares()
        {
            // The standard atmosphere is 101,325 Pa.
            Tap("const", "standard atmosphere");
            Assert.Equal("101,325", Shown("display"));

            Tap("const");
            Assert.Null(Phone.Hold("standard atmosphere"));
            Tap("add to favourites");
            Assert.Equal("added to favourites: standard atmosphere", Shown("toast"));
            Assert.Null(Phone.Hold("astronomical unit"));
            Tap("add to favourites");
            Assert.Null(Phone.Hold("Earth mass"));
            Tap("add to favourites", "favourites");
            // Favourites are sorted by name rather than kept in the order they were added.
            Assert.Equal("[astronomical unit au m | Earth mass Mₑ kg | standard atmosphere atm Pa]", Shown("favouritesListBox"));

            Assert.Null(Phone.Hold("Earth mass"));
            // The menu's delete removes Earth mass. Select mode then marks the other two for a
            // single delete.
            Tap("delete", "select", "astronomical unit", "standard atmosphere", "delete");
            Assert.Equal("[]", Shown("favouritesListBox"));
            // With no favourites left, select is disabled.
            Assert.Equal("view all | (disabled) select | search", Shown("app bar"));

            Tap("search");
            // The search ignores case, and it also matches the name that only contains the phrase.
            Assert.Null(Phone.Type("searchTextBox", "planck constant"));
            Assert.Equal("[Planck constant h J·s | reduced Planck constant ħ J·s]", Shown("searchConstantsListSelector"));
            Tap("Planck constant");
            Assert.Equal("6.62606957E-34", Shown("display"));

            Tap("const", "view all");
            Assert.Null(Phone.Hold("MRB constant"));
            Tap("add to favourites");
            // After going back to the hub, the converter's constants page shows the same
            // favourites, now only the MRB constant.
            Assert.Null(Phone.Select("calcPivot", 1));
            Tap("converter", "const", "favourites");
            Assert.Equal("[MRB constant M]", Shown("favouritesListBox"));
        }

        [Fact]
        public void StatisticsRunOverTheMemoryOrItsSelectedEntries()
        {
            // This stores 2, 4 and 9, whose mean is 15 / 3 = 5.
            foreach (string value in new[] { "2", "4", "9" })
                Tap(value, "=", "mem", "add", "mem");
            Tap("mem", "μ");
            Assert.Equal("5", Shown("display"));

            // Selecting entries 0 and 2, which are 2 and 9, limits μ to them: 11 / 2 = 5.5.
            Assert.Null(Phone.Select("memoryMultiselectList", 0));
            Assert.Null(Phone.Select("memoryMultiselectList", 2));
            Tap("μ");
            Assert.Equal("5.5", Shown("display"));

            // Delete removes the selected entries and leaves 4.
            Tap("delete");
            Assert.Equal("[4]", Shown("memoryMultiselectList"));
            Assert.StartsWith("add | subtract | select", Shown("app bar"));

            // After 1000 is stored, adding with entry 1 selected adds the displayed 1000 to that
            // entry, giving 2,000.
            Tap("mem", "1", "0", "0", "0", "mem", "add", "select");
            Assert.Null(Phone.Select("memoryMultiselectList", 1));
            Tap("add");
            Assert.Equal("[4 | 2,000]", Shown("memoryMultiselectList"));
        }

        [Fact]
        public void ASwappedKeyLayoutSurvivesARestartUntilTheSettingsResetIt()
        {
            Assert.Null(Phone.Hold("sin"));
            Tap("cos");
            Assert.Equal("cos", Shown("f10"));
            Assert.Equal("sin", Shown("f11"));

            Restart();
            OpenFromHub("scientific");
            Assert.Equal("cos", Shown("f10"));

            Tap("settings", "reset function keys");
            Assert.Null(Phone.Answer(0));
            Assert.Null(Phone.Back());
            Assert.Equal("sin", Shown("f10"));
        }

        [Fact]
        public void ClearUndoCopyAndPasteWorkAndTheStateComesBackAfterARestart()
        {
            // From 1234 the two clear keys drop a digit at each end, leaving 23. clearError then
            // leaves 0.
            Tap("1", "2", "3", "4", "display", "clearForward", "clearBackward");
            Assert.Equal("23", Shown("display"));
            Tap("clearError");
            Assert.Equal("0", Shown("display"));

            // Undo takes back the "+ 6" entry and returns the display to 81.
            Tap("8", "1", "+", "6", "display", "undo", "display");
            Assert.Equal("81", Shown("display"));
            Assert.Null(Phone.Hold("display"));
            Tap("copy", "C");
            Assert.Equal("81", Phone.ClipboardText);
            Assert.Null(Phone.Hold("display"));
            // The pending "81 + 1" is left unevaluated, so the restart has to bring it back.
            Tap("paste", "+", "1");

            Restart();
            OpenFromHub("scientific");
            Assert.Equal(" 81 +", Shown("history"));
            Tap("=");
            Assert.Equal("82", Shown("display"));
        }

        [Fact]
        public void TheHistoryPageListsReusesCopiesAndDeletes()
        {
            // The history page lists the newest entry first.
            Tap("2", "+", "3", "=", "4", "×", "5", "=", "recent");
            Assert.Equal("[4 × 5 = 20 | 2 + 3 = 5]", Shown("historyListBox"));
            Tap("2 + 3 = 5");
            Assert.Equal("5", Shown("display"));

            Tap("recent");
            Assert.Null(Phone.Hold("4 × 5 = 20"));
            Tap("copy");
            Assert.Equal("4 × 5 = 20", Phone.ClipboardText);
            Assert.Null(Phone.Hold("4 × 5 = 20"));
            Tap("delete");
            Assert.Equal("[2 + 3 = 5]", Shown("historyListBox"));

            // Delete-all asks for confirmation. Reopening the page then shows an empty list.
            Tap("delete");
            Assert.Null(Phone.Answer(0));
            Assert.Equal("no history", Shown("noHistory"));
            Assert.Null(Phone.Back());
            Tap("recent");
            Assert.Equal("[]", Shown("historyListBox"));
            DeleteTheLastHistoryEntry("1 + 1 = 2");
        }

        [Fact]
        public void TheSettingsTabChangesHowResultsAreShownAndWhetherPrecedenceHolds()
        {
            Tap("settings");
            // Mode index 1 is fixed point, and slider index 2 reads "two" places.
            Assert.Null(Phone.Select("displayMode", 1));
            Assert.Null(Phone.Select("decPlacesSlider", 2));
            Assert.Equal("two", Shown("decPlacesTextBlock"));
            Tap("digGroupCheckBox", "opPrecCheckBox");
            Assert.Null(Phone.Back());

            // With precedence off this is (1000 + 2) × 3 = 3006, shown with two places and no
            // grouping.
            Tap("1", "0", "0", "0", "+", "2", "×", "3", "=");
            Assert.Equal("3006.00", Shown("display"));

            Tap("settings", "removeZerosCheckBox");
            // Mode index 2 is scientific. With zeros removed, the same result shows again as
            // 3.006E+3, rounded to 3.01E+3, without being entered again.
            Assert.Null(Phone.Select("displayMode", 2));
            Assert.Null(Phone.Back());
            Assert.Equal("3.01E+3", Shown("display"));
        }

        [Fact]
        public void ConstantsHoldTheirOwnValuesUnderTheirOwnCodes()
        {
            // The MRB constant is compared to fifteen decimal places.
            Assert.Equal(0.1878596424620671, Constants.Dict["NumberMRB"].Value, 15);
            // Favourites are saved as codes and looked up again by them.
            Assert.All(Constants.Dict, pair => Assert.Equal(pair.Key, pair.Value.Code));
        }

        [Fact]
        public void PrefixFunctionsFollowTheAngleUnitAndKeepToTheirDomains()
        {
            // sin⁻¹ 1 is a right angle: 90°, 100 grad or π/2 rad.
            Assert.Equal(90, DoubleFunctions.PreFunction("sin⁻¹", 1, "DEG"), 12);
            Assert.Equal(100, DoubleFunctions.PreFunction("sin⁻¹", 1, "GRAD"), 12);
            Assert.Equal(System.Math.PI / 2, DoubleFunctions.PreFunction("sin⁻¹", 1, "RAD"), 12);
            // tan 90° is expected to be +Infinity, not a large finite number.
            Assert.Equal(double.PositiveInfinity, DoubleFunctions.PreFunction("tan", 90, "DEG"));
            // cosec⁻¹ needs |x| ≥ 1, so 0.5 gives NaN.
            Assert.True(double.IsNaN(DoubleFunctions.PreFunction("cosec⁻¹", 0.5, "DEG")));
            // The cube root keeps the sign of a negative input: ∛−8 = −2.
            Assert.Equal(-2, DoubleFunctions.PreFunction("³√", -8, "DEG"), 12);
            // −1.25 − floor(−1.25) = −1.25 + 2 = 0.75.
            Assert.Equal(0.75, DoubleFunctions.PreFunction("frac", -1.25, "DEG"));

            // Functions apply innermost first and stop at an open bracket.
            string left;
            double result;
            // With argument 0 in radians, cos 0 = 1 and then sin 1 ≈ 0.841. " ln(" with its
            // bracket is handed back unapplied.
            DoubleMath.EvaluateFunction(" ln( sin cos", 0, "RAD", out left, out result);
            Assert.Equal(" ln(", left);
            Assert.Equal(System.Math.Sin(1), result, 12);
        }

        [Fact]
        public void FactorialsAndStatisticsHandleTheirEdges()
        {
            // 4.7 is cut to 4, and 4! = 24. A negative input gives 1. 171! is beyond the double
            // range, since 170! ≈ 7.3 × 10³⁰⁶, so it gives Infinity.
            Assert.Equal(24, DoubleFunctions.PostFunction("n!", 4.7));
            Assert.Equal(1, DoubleFunctions.PostFunction("n!", -3));
            Assert.Equal(double.PositiveInfinity, DoubleFunctions.PostFunction("n!", 171));

            // A sample deviation needs at least two values, and a NaN value spreads to the mean.
            Assert.True(double.IsNaN(DoubleFunctions.MemoryFunction("s", new List<double> { 4 })));
            Assert.True(double.IsNaN(DoubleFunctions.MemoryFunction("μ", new List<double> { 1, double.NaN })));
            // With an even count the median is the mean of the middle two: (2 + 3) / 2 = 2.5.
            Assert.Equal(2.5, DoubleFunctions.MemoryFunction("med", new List<double> { 4, 1, 3, 2 }));
            // The product of −8, 1 and 1 is −8, and its cube root keeps the sign: −2.
            Assert.Equal(-2, DoubleFunctions.MemoryFunction("g.m.", new List<double> { -8, 1, 1 }), 12);

            // Mode returns every value tied for most frequent, here 1 and 2. An empty list gives
            // 0.
            Assert.Equal(new[] { 1.0, 2.0 }, Methods.Mode(new List<double> { 1, 2, 1, 3, 2 }));
            Assert.Equal(new[] { 0.0 }, Methods.Mode(new List<double>()));
        }

        [Fact]
        public void TwoArgumentFunctionsWaitForAPendingSumEvenWithoutPrecedence()
        {
            // With precedence off, mod against + gives false and mod against mod gives true. xⁿ
            // against × gives true only when precedence is off.
            Assert.False(DoubleMath.CompareOperators("mod", "+", false));
            Assert.True(DoubleMath.CompareOperators("mod", "mod", false));
            Assert.True(DoubleMath.CompareOperators("xⁿ", "×", false));
            Assert.False(DoubleMath.CompareOperators("xⁿ", "×", true));
        }
    }
}
