/*
 * Checks the unit and currency tables on their own, without the phone: unit conversion through a
 * group's base, cross rates, the country-letter grouping of currencies and one currency prefix.
 */
using System.Linq;
using CalculatorLibrary;
using CurrencyLibrary;
using Xunit;

namespace Calculator.Tests
{
    public class CatalogueRulesTests
    {
        /// <summary>As the unit converter converts: into the group's base unit, then out of it.</summary>
        static double Convert(double value, string from, string to)
        {
            UnitItem a = Units.Dict[from], b = Units.Dict[to];
            // A value is scaled and shifted into the group's base, then shifted back and divided
            // out. For example, 100 TemperatureC should give 212 TemperatureF.
            return (value * a.Value + a.Offset - b.Offset) / b.Value;
        }

        [Fact]
        public void UnitsConvertThroughTheirGroupsBase()
        {
            Assert.Equal(212, Convert(100, "TemperatureC", "TemperatureF"), 9);
            Assert.Equal(9.8425196850394, Convert(3, "LengthMe", "LengthFo"), 9);
            // Every unit in a group names the same SIunit.
            Assert.All(Units.Dict.Values.GroupBy(u => u.Group), group => Assert.Single(group.Select(u => u.SIunit).Distinct()));
        }

        [Fact]
        public void CrossRatesDivideTheTargetRateByTheSourceRate()
        {
            // Rates are per US dollar, so 100 EUR is 100 / EUR dollars, and multiplying by the GBP
            // rate gives about 81.17 GBP.
            double eurToGbp = 100 / InitialRates.Dict["EUR"] * InitialRates.Dict["GBP"];
            Assert.Equal(81.17, eurToGbp, 2);
            Assert.Equal(InitialRates.Dict.Keys.OrderBy(k => k), Currencies.Dict.Keys.OrderBy(k => k));
        }

        [Fact]
        public void CurrenciesAreGroupedByTheFirstLetterOfTheirCountry()
        {
            var groups = new CurrenciesByFirstLetter(new CurrencyList());
            // There are 28 groups. Group 0 comes before "a", and the last group collects the codes
            // that have no country letter.
            Assert.Equal(28, groups.Count);
            Assert.Equal("a", groups[1].Key);
            Assert.Contains(groups.Single(g => g.Key == "u"), c => c.Code == "GBP");
            Assert.Equal(new[] { "BTC", "XAF", "XCD", "XDR", "XOF", "XPF" }, groups.Last().Select(c => c.Code).OrderBy(c => c));
            // The group sizes add up to the number of currencies, so each currency lands in
            // exactly one group.
            Assert.Equal(Currencies.Dict.Count, groups.Sum(g => g.Count));
        }

        [Fact]
        public void TheRupeePrefixIsTheSymbolAloneWithTheNegativeSignAfterIt()
        {
            Assert.Equal("₹", Currencies.Dict["INR"].PreSign);
            Assert.Equal("₹-", Currencies.Dict["INR"].NegativePreSign);
        }
    }
}
