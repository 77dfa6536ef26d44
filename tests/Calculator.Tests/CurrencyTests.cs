/*
 * Runs the currency converter on the phone, with RatesTest pointing the app's rates address at a
 * local server and restoring the shared built-in rates afterwards. A test starts that server only
 * when it needs a download, and stopping it returns the address to a port where nothing listens.
 * CurrencyRulesTests checks the reply type and the country keys directly. With the built-in rates
 * the default pair is GBP to CAD at £1 = $1.5912, and the server's rates make that 1.25 / 0.8 =
 * 1.5625.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CurrencyLibrary;
using Microsoft.Phone.Shell;
using Xunit;

namespace Calculator.Tests
{
    /// <summary>
    /// A phone test that may download rates. The app asks the stand-in rates server, which a test
    /// starts on a free 127.0.0.1 port with stubs/RatesServer/rates.json (per US dollar: GBP 0.8,
    /// CAD 1.25, EUR 0.9, the rest as built in); before that, a closed local port, so no test
    /// reaches another address. A download merges into the built-in rates (InitialRates.Dict,
    /// shared by the whole test run), so they are put back after each test.
    /// </summary>
    public abstract class RatesTest : PhoneTest
    {
        const string ServerVariable = "CALCULATOR_RATES_SERVER";
        /// <summary>
        /// The rates are copied when the test object is built, before any download in this test can
        /// merge new rates into the shared table.
        /// </summary>
        readonly Dictionary<string, double> builtInRates = new Dictionary<string, double>(InitialRates.Dict);
        protected RatesServer.Server Server;

        protected RatesTest()
        {
            // The app reads the server address from this variable. Pointing it at a released free
            // port makes any download attempt fail locally.
            Environment.SetEnvironmentVariable(ServerVariable, "http://127.0.0.1:" + FreePort() + "/");
        }

        static int FreePort()
        {
            // Port 0 lets the system choose an unused loopback port. The listener is stopped at
            // once, so the number can be handed to the server or left closed.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        protected void StartRatesServer(string ratesFile = "rates.json")
        {
            Server = new RatesServer.Server(FreePort(), Path.Combine(AppContext.BaseDirectory, ratesFile));
            // The variable is changed to the address the server reports, so requests after this
            // point reach the server.
            Environment.SetEnvironmentVariable(ServerVariable, Server.Address);
        }

        protected void StopRatesServer()
        {
            Server.Dispose();
        }

        public override void Dispose()
        {
            // The finally block clears the address and writes each copied rate back even if
            // disposing the server or the phone throws, so the next test sees the built-in values.
            try
            {
                Server?.Dispose();
                base.Dispose();
            }
            finally
            {
                Environment.SetEnvironmentVariable(ServerVariable, null);
                foreach (var rate in builtInRates)
                    InitialRates.Dict[rate.Key] = rate.Value;
            }
        }
    }

    public class CurrencyTests : RatesTest
    {
        public CurrencyTests()
        {
            OpenFromHub("currency");
        }

        [Fact]
        public void AnAmountShowsConvertedInEachCurrencysFormat()
        {
            Tap("1", "2", ".", "5", "±");
            // The converted amount is 12.5 × 1.5912 ≈ 19.89, and the minus sign comes before each
            // currency symbol.
            Assert.Equal("-£12.5", Shown("display"));
            Assert.Equal("-$19.89", Shown("convertToDisplay"));
        }

        [Fact]
        public void ArithmeticEndsInAHistoryEntryWithItsConversion()
        {
            Tap("2", "+", "3", "×", "4", "=");
            Assert.Equal("£14.00", Shown("display"));
            Assert.Equal(" 2 + 3 × 4 =", Shown("history"));
            Tap("8", "-", "2", "×", "+");
            Assert.Equal("£6.00", Shown("display"));
            Tap("1", "=");
            Assert.Equal("£7.00", Shown("display"));
            Tap("8", "÷", "2", "-", "5", "0", "%", "=");
            Assert.Equal("£2.00", Shown("display"));

            Tap("recent");
            // Each entry also converts its result at the built-in CAD rate, for example 2 × 1.5912
            // ≈ $3.18. Entries are listed newest first.
            Assert.Equal("[8 ÷ 2 - 50% = 2.00 £2.00 = $3.18 | 8 - 2 + 1 = 7.00 £7.00 = $11.14 | 2 + 3 × 4 = 14.00 £14.00 = $22.28]", Shown("historyListBox"));
        }

        [Fact]
        public void CurrenciesAreChosenFromTheGroupedListBySearchAndSwapped()
        {
            Tap("convertTo1");
            // The grouped list opens with a "#" header before "a", and each row shows £1 in that
            // currency.
            Assert.StartsWith("[# | a | Afghanistan, AFN £1 = 82.7047 Af |", Shown("currencyListBox"));
            Tap("United States, USD", "⇅");
            Assert.Equal("USD", Shown("convertFrom1"));
            // The swap makes USD the source, so $1 = 1 / 1.6084 ≈ £0.62.
            Assert.Equal("£0.62", Shown("convertToDisplay"));

            Tap("convertFrom1", "search");
            Assert.Null(Phone.Type("searchTextBox", "euro"));
            // The search matches on the currency name. EUR is shown in its own format, with a
            // comma as the point and the symbol after the number.
            Assert.Equal("[European Union, EUR $1 = 0,7659 €]", Shown("searchCurrenciesListSelector"));
            Tap("European Union, EUR");
            Assert.Equal("1,00 €", Shown("display"));
            Assert.Equal("£0.81", Shown("convertToDisplay"));
        }

        [Fact]
        public void FavouritesAreAddedUsedAndDeleted()
        {
            Tap("convertTo1");
            Assert.Null(Phone.Hold("Canada, CAD"));
            // The add item is disabled for Canada because Canada is already a favourite. After
            // Canada is deleted, the same item works and adds it back.
            Assert.Contains("menu: (disabled) add to favourites", Phone.Show());
            Assert.Null(Phone.Back());
            Tap("convertTo1", "fav", "add", "Japan, JPY");
            Assert.Contains("toast: added to favourites: Japan, JPY", Phone.Show());
            Tap("Japan, JPY");
            Assert.Equal("JPY", Shown("convertTo1"));

            Assert.Null(Phone.Hold("Canada, CAD"));
            Tap("delete", "select");
            Assert.Null(Phone.Select("favCurrencyListBox", 0));
            Assert.Null(Phone.Select("favCurrencyListBox", 1));
            Tap("delete");
            // Deleting the two selected favourites leaves only these two.
            Assert.Equal("[United Kingdom, GBP £1 = £1.0000 | United States, USD £1 = $1.6084]", Shown("favCurrencyListBox"));

            Tap("fav", "convertTo1");
            Assert.Null(Phone.Hold("Canada, CAD"));
            Tap("add to favourites");
            Assert.Contains("toast: added to favourites: Canada, CAD", Phone.Show());
            Restart();
            OpenFromHub("currency");
            Tap("fav");
            Assert.StartsWith("[Canada, CAD £1 = $1.5912 | United Kingdom", Shown("favCurrencyListBox"));
        }

        [Fact]
        public void SyncDownloadsTheRatesKeepsThemAndSurvivesAFailure()
        {
            Tap("convertTo1", "United States, USD", "1", "0", "0");
            Assert.Equal("$160.84", Shown("convertToDisplay"));

            StartRatesServer();
            Tap("update");
            // After the download, $100 is 100 × 1.25 / 0.8 = $125.00, and the rate is still in use
            // after a restart.
            Assert.Equal("$125.00", Shown("convertToDisplay"));
            Restart();
            OpenFromHub("currency");
            Assert.Equal("$125.00", Shown("convertToDisplay"));
            Assert.Matches("^updated [0-9]+ seconds? ago$", SystemTray.ProgressIndicator.Text);

            StopRatesServer();
            Tap("update");
            // Stopping the server leaves nothing listening at the address, so the update fails
            // with an error box and the downloaded rates stay in use.
            Assert.Contains("box: Error - Could not connect to the server.", Phone.Show());
            Assert.Null(Phone.Answer(0));
            Assert.Equal("$125.00", Shown("convertToDisplay"));
        }

        [Fact]
        public void TheTrayTellsHowOldTheBuiltInRatesAre()
        {
            int days = (DateTime.Now - new DateTime(2013, 1, 4, 12, 0, 0)).Days;
            // Before any download, the tray counts whole days since the time of the built-in
            // rates.
            Assert.Equal("updated " + days + " days ago", SystemTray.ProgressIndicator.Text);
            Assert.Contains("app bar: pin | settings | recent | update |", Phone.Show());
        }

        [Fact]
        public void TheLiveTileShowsTheChosenPair()
        {
            Tap("pin", "convertTo1", "United States, USD", "edit live tile", "live tile 1: GBP→CAD");
            string screen = Phone.Show();
            // Choosing USD while the converter is pinned rewrites live tile 1 with the new pair
            // and its rate.
            Assert.Contains("tile: /MainPage.xaml?parameter=currency [Currency] back: 12:00 04/01/2013 | GBP→USD / £1 = / $1.6084", screen);
            Assert.Contains("toast: live tile 1 updated: GBP→USD", screen);

            Restart();
            OpenFromHub("currency");
            Tap("edit live tile");
            Assert.Contains("menu: live tile 1: GBP→USD", Phone.Show());
        }

        [Fact]
        public void MemoryClipboardClearAndUndoAndTheStateIsKept()
        {
            Tap("5", "mem", "add", "mem", "C");
            Assert.Equal("£1.00", Shown("display"));
            Tap("mem", "5.00");
            Assert.Equal("£5.00", Shown("display"));

            Assert.Null(Phone.Hold("convertToDisplay"));
            Tap("copy");
            // The hold menu on the converted side copies 5 × 1.5912 ≈ $7.96, and pasting that text
            // into the source gives £7.96.
            Assert.Equal("$7.96", Phone.ClipboardText);
            Assert.Null(Phone.Hold("display"));
            Tap("paste");
            Assert.Equal("£7.96", Shown("display"));

            Tap("+", "2", "display", "CE");
            // CE clears the entry to £0, and undo brings back £7.96. Both that value and its
            // conversion are kept across the restart.
            Assert.Equal("£0", Shown("display"));
            Tap("display", "undo");
            Assert.Equal("£7.96", Shown("display"));

            Restart();
            OpenFromHub("currency");
            Assert.Equal("£7.96", Shown("display"));
            Assert.Equal("$12.66", Shown("convertToDisplay"));

            Tap("C", "1", "0", "0", "0", "mem", "add", "select");
            // Selecting the 1,000.00 entry and tapping add adds the shown 1000 to it, giving
            // 2,000.00.
            Assert.Null(Phone.Select("memoryMultiselectList", 1));
            Tap("add");
            Assert.Equal("[5.00 | 2,000.00]", Shown("memoryMultiselectList"));
        }

        [Fact]
        public void TheHistoryPageReusesCopiesAndDeletesEntries()
        {
            Tap("2", "=", "3", "=", "recent", "2 = 2.00");
            Assert.Equal("£2.00", Shown("display"));

            Tap("recent");
            Assert.Null(Phone.Hold("£3.00 = $4.77"));
            // This hold menu item puts the converted $4.77 (3 × 1.5912) back into the source
            // amount.
            Tap("use converted result");
            Assert.Equal("£4.77", Shown("display"));

            Tap("recent");
            Assert.Null(Phone.Hold("3 = 3.00"));
            Tap("copy");
            // Copying an entry joins its calculation and its conversion with a newline.
            Assert.Equal("3 = 3.00\n£3.00 = $4.77", Phone.ClipboardText);
            Assert.Null(Phone.Hold("3 = 3.00"));
            Tap("delete");
            Assert.Equal("[2 = 2.00 £2.00 = $3.18]", Shown("historyListBox"));
            Tap("delete");
            Assert.Null(Phone.Answer(0));
            Assert.Equal("no history", Shown("noHistory"));
            DeleteTheLastHistoryEntry("1 + 1 = 2.00");
        }

        [Fact]
        public void TheSettingsTabChangesTheFormatPrecedenceAndUpdateOnOpening()
        {
            Tap("settings");
            Assert.Null(Phone.Select("decPlacesSlider", 4));
            Assert.Equal("four", Shown("decPlacesTextBlock"));
            Tap("removeZerosCheckBox", "opPrecCheckBox", "digGroupCheckBox", "updateOnLoadCheckBox");
            Assert.Null(Phone.Back());
            // With precedence off the result is 1002 × 3 = 3006. Without grouping or trailing
            // zeros, and with four places, the conversion reads 3006 × 1.5912 = 4783.2351.
            Tap("1", "0", "0", "0", "+", "2", "×", "3", "=");
            Assert.Equal("£3006", Shown("display"));
            Assert.Equal("$4783.2351", Shown("convertToDisplay"));

            StartRatesServer();
            Restart();
            OpenFromHub("currency");
            // Update on opening is now ticked, so the restart downloads from the server and gives
            // 3006 × 1.5625 = 4696.875.
            Assert.Equal("$4696.875", Shown("convertToDisplay"));
        }

        [Fact]
        public void AReplyThatIsNotRatesLeavesTheRatesAsTheyWere()
        {
            // GBP is given as text instead of a number, so reading the reply fails and the
            // built-in rate of $1.59 stays.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "bad-rates.json"), "{\"GBP\": \"a pound\"}");
            StartRatesServer("bad-rates.json");
            Tap("update");
            Assert.Contains("box: Error - The exchange rates could not be read.", Phone.Show());
            Assert.Null(Phone.Answer(0));
            Assert.Equal("$1.59", Shown("convertToDisplay"));
        }
    }

    public class CurrencyRulesTests
    {
        [Fact]
        public void EveryCurrencyHasABuiltInRateAndAPropertyInTheReply()
        {
            // The reply type has one double property for each built-in rate and no property of any
            // other type.
            var replied = typeof(Rates).GetProperties().Where(p => p.PropertyType == typeof(double)).Select(p => p.Name);
            Assert.Equal(InitialRates.Dict.Keys.OrderBy(k => k), replied.OrderBy(k => k));
            Assert.Equal(typeof(Rates).GetProperties().Length, replied.Count());
        }

        [Fact]
        public void CountryKeysFoldAccentsAndSendOthersToTheFlag()
        {
            // Đ and Ł fold to d and l. Gold and Bitcoin, and Ångström under the code ABC, all get
            // the flag key instead of a letter.
            Assert.Equal("d", CurrencyItem.GetCountryKey(new CurrencyItem { Code = "VND", Country = "Đất" }));
            Assert.Equal("l", CurrencyItem.GetCountryKey(new CurrencyItem { Code = "PLN", Country = "Łąka" }));
            Assert.Equal("⚐", CurrencyItem.GetCountryKey(new CurrencyItem { Code = "XAU", Country = "Gold" }));
            Assert.Equal("⚐", CurrencyItem.GetCountryKey(new CurrencyItem { Code = "BTC", Country = "Bitcoin" }));
            Assert.Equal("⚐", CurrencyItem.GetCountryKey(new CurrencyItem { Code = "ABC", Country = "Ångström" }));
        }
    }
}
