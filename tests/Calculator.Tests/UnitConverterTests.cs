/*
 * Tests the unit converter through the phone, and in UnitRulesTests the unit tables and the
 * decimal-places word converter directly. Each UnitConverterTests test starts on the converter,
 * whose units begin as °C to °F, and checks the display, the converted value, history, memory,
 * constants and settings. Restarts show which of these are stored.
 */
using System.Linq;
using CalculatorLibrary;
using TranslationLibrary;
using Xunit;

namespace Calculator.Tests
{
    public class UnitConverterTests : PhoneTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with the converter
        /// opened from the hub.
        /// </summary>
        public UnitConverterTests()
        {
            OpenFromHub("converter");
        }

        [Fact]
        public void TheTypedValueShowsConvertedIntoTheOtherUnit()
        {
            Tap("1", "0", "0");
            Assert.Equal("100 °C", Shown("display"));
            Assert.Equal("212 °F", Shown("convertToDisplay"));

            Tap(".", "5", "EXP", "1", "±");
            // 100.5E-1 is 10.05 °C, and 10.05 × 1.8 + 32 gives 50.09 °F.
            Assert.Equal("100.5E-1 °C", Shown("display"));
            Assert.Equal("50.09 °F", Shown("convertToDisplay"));
        }

        [Fact]
        public void ADigitThatTakesTheNumberPastTheDoubleRangeIsRefused()
        {
            // A ninth key would make the exponent 3089, past the double range, so it is dropped
            // and the display stays at 1E+308.
            Tap("1", "EXP", "3", "0", "8", "9");
            Assert.Equal("1E+308 °C", Shown("display"));
        }

        [Fact]
        public void ArithmeticKeepsTheConversionInTheHistory()
        {
            // Pressing + right after × replaces the operator, so 8 - 2 is worked out to 6 and the
            // sum goes on as 8 - 2 + 1 = 7.
            Tap("8", "-", "2", "×", "+");
            Assert.Equal("6 °C", Shown("display"));
            Tap("1", "=");
            Assert.Equal("7 °C", Shown("display"));
            // Operator precedence is on at first, so 2 + 3 × 4 gives 14, not 20.
            Tap("2", "+", "3", "×", "4", "=");
            Assert.Equal(" 2 + 3 × 4 =", Shown("history"));
            Assert.Equal("14 °C", Shown("display"));

            Tap("recent");
            // The recent list puts the newest sum first, each with its conversion: 14 °C is 57.2
            // °F and 7 °C is 44.6 °F.
            Assert.Equal("[2 + 3 × 4 = 14 14 °C = 57.2 °F | 8 - 2 + 1 = 7 7 °C = 44.6 °F]", Shown("historyListBox"));
        }

        [Fact]
        public void UnitsAreChosenFilteredSearchedAndSwapped()
        {
            // Picking metre as the source unit also sets metre as the target until another target
            // is chosen.
            Tap("convertFrom1", "view all", "metre");
            Assert.Equal("metre", Shown("convertTo1"));

            Tap("convertTo1", "filter");
            Assert.Contains("foot 1 m = 3.2808398950131'", Shown("filteredUnitsListSelector"));
            Tap("foot", "3");
            // 3 m at 3.2808398950131 feet per metre gives 9.8425196850394 feet; swapping gives 3
            // ft = 0.9144 m, and kilometre turns that into 0.0009144 km.
            Assert.Equal("9.8425196850394'", Shown("convertToDisplay"));

            Tap("switchUnits");
            Assert.Equal("0.9144 m", Shown("convertToDisplay"));

            Tap("convertTo1", "search");
            Assert.Null(Phone.Type("searchTextBox", "kilo"));
            Tap("kilometre");
            Assert.Equal("0.0009144 km", Shown("convertToDisplay"));
        }

        [Fact]
        public void ConstantsAreInsertedAndFavouritesKept()
        {
            Tap("const", "speed of light in vacuum");
            // The constant's value fills the display in the current unit with digit grouping; in
            // the history a constant appears by its symbol, as h here.
            Assert.Equal("299,792,458 °C", Shown("display"));

            Tap("const");
            Assert.Null(Phone.Hold("speed of light in vacuum"));
            Tap("add to favourites", "search");
            Assert.Null(Phone.Type("searchTextBox", "planck"));
            Tap("Planck constant", "×", "2", "=");
            Assert.Equal(" h × 2 =", Shown("history"));

            Restart();
            OpenFromHub("converter");
            Tap("const", "favourites");
            // Favourites survive a restart; holding one offers delete, which empties the list.
            Assert.Equal("[speed of light in vacuum c m·s⁻¹]", Shown("favouritesListBox"));
            Assert.Null(Phone.Hold("speed of light in vacuum"));
            Tap("delete");
            Assert.Equal("[]", Shown("favouritesListBox"));
        }

        [Fact]
        public void MemoryClearUndoCopyAndPasteThenAllIsBackAfterARestart()
        {
            Tap("1", "2", "5", "mem", "add", "mem", "display", "clearBackward", "clearForward");
            Assert.Equal("2 °C", Shown("display"));
            Tap("clearError", "7", "+", "3", "=", "display", "undo");
            // Undo takes back the = step, leaving 3 on the display and 7 + pending in the history.
            Assert.Equal("3 °C", Shown("display"));
            Assert.Equal(" 7 +", Shown("history"));

            Tap("display", "C");
            Assert.Null(Phone.Hold("convertToDisplay"));
            Tap("copy");
            // Copy on the converted display takes its text with the unit; after pasting and
            // switching to metre and foot, the value and units come back after a restart.
            Assert.Equal("33.8 °F", Phone.ClipboardText);
            Assert.Null(Phone.Hold("display"));
            Tap("paste", "convertFrom1", "view all", "metre", "convertTo1", "foot");

            Restart();
            OpenFromHub("converter");
            Assert.Equal("33.8 m", Shown("display"));
            Assert.Equal("110.89238845144'", Shown("convertToDisplay"));
            Tap("mem");
            // Memory entries survive a restart, so the 125 stored at the start is still listed.
            Assert.Equal("[125]", Shown("memoryMultiselectList"));

            Tap("mem", "C", "1", "0", "0", "0", "mem", "select");
            Assert.Null(Phone.Select("memoryMultiselectList", 0));
            Tap("add");
            Assert.Equal("[1,125]", Shown("memoryMultiselectList"));
        }

        [Fact]
        public void TheHistoryPageReusesCopiesAndDeletes()
        {
            Tap("2", "+", "3", "=", "5", "0", "×", "2", "=", "recent", "2 + 3 = 5");
            Assert.Equal("5 °C", Shown("display"));

            Tap("recent");
            Assert.Null(Phone.Hold("2 + 3 = 5"));
            Tap("use result");
            // Use result takes the converted value: 5 °C is 41 °F, so 41 goes on the display.
            Assert.Equal("41 °C", Shown("display"));

            Tap("recent");
            Assert.Null(Phone.Hold("50 × 2 = 100"));
            Tap("copy");
            // Copying a history entry gives two lines, the sum and its conversion.
            Assert.Equal("50 × 2 = 100\n100 °C = 212 °F", Phone.ClipboardText);
            Assert.Null(Phone.Hold("50 × 2 = 100"));
            Tap("delete");
            Assert.Equal("[2 + 3 = 5 5 °C = 41 °F]", Shown("historyListBox"));

            Tap("delete");
            // Deleting all history asks first; answering the first button clears it.
            Assert.Null(Phone.Answer(0));
            Assert.Equal("no history", Shown("noHistory"));
            DeleteTheLastHistoryEntry("1 + 1 = 2");
        }

        [Fact]
        public void TheSettingsTabFormatsTheConverter()
        {
            Tap("settings");
            // Toggling the three boxes here turns operator precedence and digit grouping off,
            // since both start on, as the earlier tests show.
            Assert.Null(Phone.Select("displayMode", 1));
            Assert.Null(Phone.Select("decPlacesSlider", 2));
            Assert.Equal("two", Shown("decPlacesTextBlock"));
            Tap("removeZerosCheckBox", "opPrecCheckBox", "digGroupCheckBox");
            Assert.Null(Phone.Back());

            Tap("1", "2", "3", "4", "+", "2", "×", "3", "=");
            // Without precedence 1234 + 2 × 3 runs left to right, 1236 × 3 = 3708, shown without a
            // comma; 3708 ÷ 7 = 529.714… is cut to two places, 529.71.
            Assert.Equal("3708 °C", Shown("display"));
            Tap("÷", "7", "=");
            Assert.Equal("529.71 °C", Shown("display"));
        }
    }

    public class UnitRulesTests
    {
        [Fact]
        public void ImperialUnitsAgreeAcrossGroups()
        {
            // Imperial length, acceleration and velocity share one factor.
            Assert.Equal(Units.Dict["LengthI"].Value, Units.Dict["AccI"].Value);
            Assert.Equal(Units.Dict["LengthI"].Value, Units.Dict["VelocityI"].Value);
            // The third argument compares to 15 decimal places; MassSc must be 20 and MassPo 7000
            // times MassGrain.
            Assert.Equal(Units.Dict["MassSc"].Value, 20 * Units.Dict["MassGrain"].Value, 15);
            Assert.Equal(Units.Dict["MassPo"].Value, 7000 * Units.Dict["MassGrain"].Value, 15);
        }

        [Fact]
        public void EveryUnitSitsInTheOneGroupItsCodeNamesWithTheGroupsDefault()
        {
            var groups = new UnitsByCategory();
            // The group sizes must add up to the number of units, and each unit's Group must match
            // the group holding it.
            Assert.Equal(17, groups.Count);
            Assert.Equal(Units.Dict.Count, groups.Sum(g => g.Count));
            Assert.All(groups, g => Assert.All(g, u => Assert.Equal(g.Code, u.Group)));
            Assert.All(groups, g => Assert.Contains(g.Default, g));
        }

        [Fact]
        public void DecimalPlacesAreNamedFromZeroToFourteenElseThree()
        {
            // Values 0 to 14 map to their English words; 15 and null fall back to three.
            var words = new DecPlacesConverter();
            Assert.Equal("zero", words.Convert(0.0, typeof(string), null, null));
            Assert.Equal("fourteen", words.Convert(14.0, typeof(string), null, null));
            Assert.Equal("three", words.Convert(15.0, typeof(string), null, null));
            Assert.Equal("three", words.Convert(null, typeof(string), null, null));
        }
    }
}
